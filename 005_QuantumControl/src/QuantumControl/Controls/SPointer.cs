/*
 * Draws one highlighted arc segment on a half circle divided into equal slots, and animates it
 * between slots. SwitchValue sets the slot count and the index and resets the step, while
 * OnPointerSelectionChanged sets a step that shifts and narrows the segment. TryGetArcForState
 * turns count, index and step into start and sweep angles. SIdle draws those angles directly;
 * SMovingState animates from the last stored angles to the new ones and then re-enters SIdle. The
 * stored m_StartAngle and m_SweepAngle link each transition to the next.
 */
using System;
using QESUI;
using QECommon;

namespace QuantumControl.Controls
{
    public class SPointer : SUIClass<SPointer>
    {
        private const float CENTER_X = 180f;
        private const float CENTER_Y = 180f;
        private const float OUTER_RADIUS = 162f;
        private const float INNER_RADIUS = 141f;
        private const float EXCESSIVE_ANGLE = 8.0f;
        /// <summary>
        /// Together with OUTER_RADIUS, this sets the angular gap between slots, about 1.415
        /// degrees.
        /// </summary>
        private const float GAP_CHORD = 4f;
        /// <summary>
        /// Slots are laid out only between MIN_ANGLE and MAX_ANGLE, a range of 177.6 degrees.
        /// </summary>
        private const float MIN_ANGLE = 2;
        private const float MAX_ANGLE = 179.6f;

        //////////////////////////////////////////////////////////////////////
        /// State's variable
        //////////////////////////////////////////////////////////////////////
        private int m_Count = 0;
        private int m_BaseIndex = 0;
        private int m_Step = 0;
        /// <summary>
        /// Angles of the arc currently drawn. SMovingState animates from these, and SwitchValue
        /// checks m_SweepAngle to choose between a direct draw and an animation.
        /// </summary>
        private float m_StartAngle = 0;
        private float m_SweepAngle = 0;

        /// <summary>
        /// Returns false with both outputs at 0 when there are no slots or when the gaps alone
        /// would fill the range.
        /// </summary>
        private bool TryGetArcForState(int baseIndex, int step, out float startAngle, out float sweepAngle)
        {
            startAngle = 0.0f;
            sweepAngle = 0.0f;

            if (m_Count <= 0)
            {
                QEDebug.Log.Error("Failed to compute pointer arc state because count is not positive.");
                return false;
            }

            // Out-of-range indexes snap to the first or last slot; with 4 slots, index 7 becomes 3
            // and -1 becomes 0.
            int clampedIndex = Math.Clamp(baseIndex, 0, m_Count - 1);
            // This is the angle a 4-unit chord spans on radius 162, in degrees: 2·asin(4/324) is
            // about 1.415.
            float outerAngle = 2.0f * (float)Math.Asin(GAP_CHORD / (2.0f * OUTER_RADIUS)) * 180.0f / (float)Math.PI;
            float arcRange = MAX_ANGLE - MIN_ANGLE;
            float totalMinimum = m_Count * outerAngle;

            // Each slot needs one gap, so about 125 slots fill the range; a count of 126 or more
            // fails here.
            if (totalMinimum >= arcRange)
            {
                QEDebug.Log.Error("Failed to compute pointer arc state because arc layout is invalid.");
                return false;
            }

            // Example with 4 slots: (177.6 − 4·1.415) / 4 gives about 42.99 degrees per slot, and
            // index 1 at step 0 starts at 2 + 1·44.40 = 46.40.
            float defaultAngle = (arcRange - totalMinimum) / m_Count;
            float baseStartAngle, baseSweepAngle;

            if (step == 0)
            {
                baseStartAngle = MIN_ANGLE + (float)clampedIndex * (defaultAngle + outerAngle);
                baseSweepAngle = 0.0f;
            }
            else
            {
                float offsetAngle;

                if (step > 0)
                {
                    // A positive step moves the start forward 8 degrees per step and trims the
                    // sweep by 6 per step; step 1 in the example gives start 54.40 and sweep
                    // 36.99.
                    offsetAngle = EXCESSIVE_ANGLE * (float)step;
                    baseStartAngle = MIN_ANGLE + (float)clampedIndex * (defaultAngle + outerAngle) + offsetAngle;
                    baseSweepAngle = -offsetAngle + 2 * step;
                }
                else
                {
                    // A negative step moves the start back 2 degrees per step and trims the sweep
                    // by 8 per step; step −1 gives start 44.40 and sweep 34.99.
                    offsetAngle = 2 * step;
                    baseStartAngle = MIN_ANGLE + (float)clampedIndex * (defaultAngle + outerAngle) + offsetAngle;
                    baseSweepAngle = EXCESSIVE_ANGLE * (float)step;
                }
            }

            startAngle = baseStartAngle;
            sweepAngle = defaultAngle + baseSweepAngle;
            return true;
        }

        //////////////////////////////////////////////////////////////////////
        /// States
        //////////////////////////////////////////////////////////////////////
        private class SIdle : SUIConstructState<SIdle, EmptyParam>
        {
            protected override bool OnEnter(in EmptyParam? pParam)
            {
                SUIArc? pArc = AddArc(0, null);
                if (pArc is null)
                {
                    QEDebug.Log.Error("Failed to create pointer arc.");
                    return false;
                }

                // The stored angles are updated only after a successful computation.
                if (!Class.TryGetArcForState(Class.m_BaseIndex, Class.m_Step, out float startAngle, out float sweepAngle))
                {
                    return true;
                }

                Class.m_StartAngle = startAngle;
                Class.m_SweepAngle = sweepAngle;

                // The box is centred on CENTER_X and CENTER_Y with INNER_RADIUS, so it spans 39 to
                // 321 on each axis.
                pArc.X = CENTER_X - INNER_RADIUS;
                pArc.Y = CENTER_Y - INNER_RADIUS;
                pArc.Width = INNER_RADIUS * 2;
                pArc.Height = INNER_RADIUS * 2;
                pArc.StartAngle = startAngle;
                pArc.SweepAngle = sweepAngle;
                pArc.BorderWidth = 4;
                pArc.BorderColor = new SUICOLOR(136, 98, 255);
                pArc.LineCap = QESUI.LineCap.QESUI_LC_FLAT;

                return true;
            }
        }

        private class SMovingState : SUIState<SMovingState, EmptyParam>
        {
            protected override bool OnEnter(in EmptyParam? pParam)
            {
                // These are read before TryGetArcForState overwrites them, because they are the
                // animation's starting point.
                float originalStartingAngle = Class.m_StartAngle;
                float originalSweepAngle = Class.m_SweepAngle;

                if (!Class.TryGetArcForState(Class.m_BaseIndex, Class.m_Step, out float currentStartingAngle, out float currentSweepAngle))
                {
                    return true;
                }

                Class.m_StartAngle = currentStartingAngle;
                Class.m_SweepAngle = currentSweepAngle;

                // OnFinish, handed to AddArc, re-enters SIdle, which rebuilds a static arc at the
                // stored final angles.
                SUIArc? pArc = AddArc(300, OnFinish);
                if (pArc is null)
                {
                    QEDebug.Log.Error("Failed to create moving pointer arc.");
                    return false;
                }

                pArc.X = CENTER_X - INNER_RADIUS;
                pArc.Y = CENTER_Y - INNER_RADIUS;
                pArc.Width = INNER_RADIUS * 2;
                pArc.Height = INNER_RADIUS * 2;
                pArc.BorderWidth = 4;
                pArc.BorderColor = new SUICOLOR(136, 98, 255);
                pArc.LineCap = QESUI.LineCap.QESUI_LC_FLAT;

                pArc.StartAngle = originalStartingAngle;
                pArc.SweepAngle = originalSweepAngle;

                // Both angles ease with CubicInOut from the old values to the new ones; the plain
                // assignments above set the first frame.
                pArc.BindStartAngle(new ANIMATION_FLOAT(originalStartingAngle, currentStartingAngle, SUIEasing.CubicInOut));
                pArc.BindSweepAngle(new ANIMATION_FLOAT(originalSweepAngle, currentSweepAngle, SUIEasing.CubicInOut));

                return true;
            }

            private void OnFinish()
            {
                this.Enter<SIdle>();
            }
        }

        //////////////////////////////////////////////////////////////////////
        /// APIs
        //////////////////////////////////////////////////////////////////////
        public void SwitchValue(int sumCount, int index)
        {
            // A new count or index always clears the step, so the segment goes back to full slot
            // width.
            m_Count = sumCount;
            m_BaseIndex = index;
            m_Step = 0;

            // m_SweepAngle is still 0 before any successful computation, so the first call draws
            // directly and later calls animate.
            if (m_SweepAngle == 0)
            {
                Enter<SIdle>();
            }
            else
            {
                Enter<SMovingState>();
            }
        }

        /////////////////////////////////////////
        /// Observers
        /////////////////////////////////////////
        public void OnPointerSelectionChanged(in FEATURE_SELECTION value)
        {
            // Selection changes are ignored until SwitchValue has supplied a slot count.
            if (m_Count == 0)
            {
                return;
            }

            // The step is not clamped; TryGetArcForState applies it to the current index.
            m_Step = value.Value;
            this.Enter<SMovingState>();
        }
    }
}
