/*
 * Draws three arcs, one per ambient sound control state, with the arc for the current state in its
 * own color, and keeps a pointer child object in step with that state. OnCreate creates the
 * pointer and OnDestroy releases it. SetAmbientSoundControl gives the pointer the section count
 * and the state's integer, stores the state in m_State and re-enters SIdle. SIdle rebuilds every
 * arc from m_State and then places the pointer's graph resource.
 */
#define QE_DEBUG_L1

using System;
using QECommon;
using QESUI;
using QuantumControl.Controls;

namespace QuantumControl.Features
{
    public class SAmbientSoundControlValue
        : SUIClass<SAmbientSoundControlValue>
    {
        // The ambient sound control is divided into three sections.
        private const int AMBIENT_COUNT = 3;

        protected override bool OnCreate()
        {
            m_pPointer = Window.CreateObject<SPointer>(SPointer.ID);

            if (m_pPointer == null)
            {
                QEDebug.Log.Error("Failed to create ambient sound control pointer.");
                return false;
            }

            return true;
        }

        protected override void OnDestroy()
        {
            if (m_pPointer != null)
            {
                Window.DestroyObject(m_pPointer);
                m_pPointer = null;
            }
        }

        /// <summary>
        /// m_State has to be set before Enter, because SIdle reads it while building the arcs.
        /// </summary>
        public void SetAmbientSoundControl(AmbientSoundControlState value)
        {
            if (m_pPointer != null)
            {
                m_pPointer.SwitchValue(AMBIENT_COUNT, (int)value);
            }

            m_State = value;
            Enter(SIdle.ID);
        }

        /// <summary>
        /// Only the pointer hears about selection changes; the arcs are not redrawn.
        /// </summary>
        public void FeaturePointer(in FEATURE_SELECTION value)
        {
            if (m_pPointer != null)
            {
                m_pPointer.OnPointerSelectionChanged(in value);
            }
        }

        private class SIdle
            : SUIConstructState<SIdle, EmptyParam>
        {
            protected override bool OnEnter(in EmptyParam? pParam)
            {
                // Compute the position values of the three sections.
                float Angle_ = 2 * (float)Math.Asin(0.0123456791043281555175781);
                // The gap between arcs is twice the arcsine of the constant above, turned from
                // radians into degrees.
                Angle_ = Angle_ * 180 / (float)Math.PI;

                // The three gaps must leave room inside 177.6 degrees, or the sweep computed next
                // would be zero or negative.
                if (AMBIENT_COUNT * Angle_ >= 177.6f)
                {
                    QEDebug.Log.Error("Ambient sound control arc layout is invalid.");
                    return false;
                }

                // With a gap of g degrees each arc sweeps (177.6 - 3g) / 3 and arc i starts at 2 +
                // i * (sweep + g), so the three arcs and the two gaps between them cover 177.6 - g
                // degrees starting at 2.
                float SweepAngle = (177.6f - AMBIENT_COUNT * Angle_) / AMBIENT_COUNT;
                float X = 18;
                float Y = 18;
                // All arcs share one 324 by 324 box at (18, 18) and differ only in start angle and
                // color.
                float Width = 324;
                float Height = 324;

                for (int i = 0; i < AMBIENT_COUNT; ++i)
                {
                    float StartAngle = 2 + i * (SweepAngle + Angle_);
                    float Index = SweepAngle;
                    SUICOLOR Color = new SUICOLOR(51, 205, 83, 229);

                    // The arc whose index equals the state's integer value gets the highlight
                    // color; a state value outside 0 to 2 highlights none.
                    if (i == (int)Class.m_State)
                    {
                        Color = new SUICOLOR(205, 83, 229);
                    }

                    SUIArc pOuterArc = AddArc(0, null);

                    if (pOuterArc == null)
                    {
                        QEDebug.Log.Error("Failed to create ambient sound control outer arc.");
                        return false;
                    }

                    pOuterArc.X = X;
                    pOuterArc.Y = Y;
                    pOuterArc.Width = Width;
                    pOuterArc.Height = Height;
                    pOuterArc.StartAngle = StartAngle;
                    pOuterArc.SweepAngle = Index;
                    pOuterArc.BorderWidth = 12;
                    pOuterArc.BorderColor = Color;
                    pOuterArc.LineCap = LineCap.QESUI_LC_FLAT;
                }

                // Without a pointer the arcs alone are drawn and the entry still succeeds.
                if (Class.m_pPointer != null)
                {
                    SUILocator pLocator = base.AddLocator(0);

                    if (pLocator == null)
                    {
                        QEDebug.Log.Error("Failed to create ambient sound control pointer locator.");
                        return false;
                    }

                    pLocator.Resource = Class.m_pPointer.GetGraphResource();
                }

                return true;
            }
        }

        /// <summary>
        /// Written by SetAmbientSoundControl and read by SIdle to choose the highlighted arc.
        /// </summary>
        private AmbientSoundControlState m_State;

        private SPointer m_pPointer;
    }
}
