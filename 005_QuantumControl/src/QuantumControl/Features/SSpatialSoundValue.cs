/*
 * Draws three arc segments, one for each spatial sound mode in MODE_LIST order, with the current
 * mode in its own colour and a pointer object over them. SetSpatialSoundMode moves the pointer to
 * the mode's index, stores the mode and rebuilds SIdle. FeaturePointer forwards a selection change
 * to the same pointer.
 */
#define QE_DEBUG_L1

using QECommon;
using QEDebug;
using QESUI;
using QuantumControl.Controls;
using System;

namespace QuantumControl.Features
{
    public class SSpatialSoundValue : SUIClass<SSpatialSoundValue>
    {
        /// <summary>
        /// Passed to the pointer as the number of positions. It has to stay equal to MODE_LIST's
        /// length and to the literal 3 used by SIdle's loop.
        /// </summary>
        private const int ITEM_COUNT = 3;

        /// <summary>
        /// Index i here is arc i: OFF is the first arc from angle 2, then FIXED, then
        /// HEAD_TRACKING.
        /// </summary>
        private static readonly HIDV3SpatialSoundMode[] MODE_LIST = new HIDV3SpatialSoundMode[]
        {
            HIDV3SpatialSoundMode.OFF,
            HIDV3SpatialSoundMode.FIXED,
            HIDV3SpatialSoundMode.HEAD_TRACKING,
        };

        private HIDV3SpatialSoundMode m_Mode;

        private SPointer? m_pPointer;

        protected override bool OnCreate()
        {
            m_pPointer = Window.CreateObject<SPointer>(SPointer.ID);
            if (m_pPointer == null)
            {
                Log.Error("Failed to create spatial sound pointer.");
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

        public void SetSpatialSoundMode(HIDV3SpatialSoundMode mode)
        {
            if (m_pPointer != null)
                m_pPointer.SwitchValue(ITEM_COUNT, Array.FindIndex(MODE_LIST, soundMode => soundMode == mode));

            // m_Mode must be set before Enter, because SIdle reads it to pick the highlighted arc.
            m_Mode = mode;
            Enter(SIdle.ID);
        }

        public void FeaturePointer(in FEATURE_SELECTION value)
        {
            if (m_pPointer != null)
                m_pPointer.OnPointerSelectionChanged(in value);
        }

        private class SIdle : SUIConstructState<SIdle, EmptyParam>
        {
            protected override bool OnEnter(in QESUI.EmptyParam?  pParam)
            {
                 const float ARC_WIDTH = 12f;
                 const float ARC_END_GUARD_ANGLE = 2f;//预留左右边角弧度数量
                const float ARC_ANGLE = 177.6f;
 float ARC_COORDINATE = 18f;
                const float ARC_SIZE = 324f;
                // The gap is the angle that the 12 stroke width subtends on a radius of three
                // times 324. That is 2·asin(12/972) ≈ 1.415 degrees, so the three gaps reserve
                // about 4.24 in total.
                float arcGapAngle = 2f * (float)Math.Asin(ARC_WIDTH / (ARC_SIZE * 3f)) * 180f / (float)Math.PI;
                float arcGapTotal = 3f * arcGapAngle;
                if (arcGapTotal >= ARC_ANGLE)
                {
                    Log.Error("Spatial sound arc layout is invalid.");
                    return false;
                }

                // (177.6 − 4.24) / 3 ≈ 57.79 per arc. Starts come out at 2, about 61.20 and about
                // 120.40, so the last arc ends near 178.19.
                float arcAngle = (ARC_ANGLE - arcGapTotal) / 3f;
                for (int i = 0; i < 3; i++)
                {
                    float startAngle = ARC_END_GUARD_ANGLE + i * (arcAngle + arcGapAngle);
                    float sweepAngle = arcAngle;
                    var borderColor = new SUICOLOR(51, 205, 83, 229);
                    // Only the arc whose MODE_LIST entry equals m_Mode gets the second colour. If
                    // m_Mode is not in the list, every arc keeps the first colour.
                    if (MODE_LIST[i] == Class.m_Mode)
                        borderColor = new SUICOLOR(205, 83, 229);

                    var pArc = this.AddArc(0, null);
                    if (pArc == null)
                    {
                        Log.Error("Failed to create spatial sound outer arc.");
                        return false;
                    }
                    pArc.X = ARC_COORDINATE;
                    pArc.Y = ARC_COORDINATE;
                    pArc.Width = ARC_SIZE;
                    pArc.Height = ARC_SIZE;
                    pArc.StartAngle = startAngle;
                    pArc.SweepAngle = sweepAngle;
                    pArc.BorderWidth = 12;
                    pArc.BorderColor = borderColor;
                    pArc.LineCap = LineCap.QESUI_LC_FLAT;
                }

                // The pointer locator is added after the arcs and is skipped, not failed, when the
                // pointer was never created.
                if (Class.m_pPointer != null)
                {
                    var pLocator = this.AddLocator(0, null);
                    if (pLocator == null)
                    {
                        Log.Error("Failed to create spatial sound pointer locator.");
                        return false;
                    }

                    pLocator.Resource = Class.m_pPointer.GetGraphResource();
                }
                return true;
            }
        }
    }
}
