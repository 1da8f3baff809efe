/*
 * Draws the two-choice polar pattern selector: two arc segments along a half circle, one per
 * MODE_LIST entry, with the entry that matches the current pattern highlighted, and an SPointer
 * child layered on top. SetPolarPattern moves the pointer to the matching index and rebuilds the
 * arcs. FeaturePointer forwards selection changes to the pointer.
 */
namespace QuantumControl.Features
{
    using System;

    using QECommon;
    using QESUI;
    using global::QuantumControl.Controls;

    /// <summary>
    /// Value arc used by polar pattern tail mode.
    /// </summary>
    public class SPolarPatternFor2Value
       : SUIClass<SPolarPatternFor2Value>
    {
        /// <summary>
        /// Must equal MODE_LIST's length, because SIdle reads MODE_LIST[i] for each i below
        /// ITEM_COUNT. SetPolarPattern passes the literal 2 to the pointer.
        /// </summary>
        private const int ITEM_COUNT = 2;
        /// <summary>
        /// The order sets each pattern's slot: index 0 is the arc nearest the start angle.
        /// </summary>
        private static readonly PolarPattern[] MODE_LIST =
            [
                PolarPattern.CARDIOID,
                PolarPattern.OMNIDIRECTIONAL
            ];

        protected override bool OnCreate()
        {
            m_pPointer = Window.CreateObject<SPointer>(SPointer.ID);
            if (m_pPointer == null)
            {
                QEDebug.Log.Error("Failed to create polar pattern 2-value pointer.");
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

        public void SetPolarPattern(POLAR_PATTERN value)
        {
            if (m_pPointer != null)
            {
                // FindIndex returns -1 for any pattern not in MODE_LIST, such as STEREO, and that
                // -1 is passed to the pointer unchanged.
                m_pPointer.SwitchValue(2, Array.FindIndex(MODE_LIST, soundMode => soundMode == value.eValue));
            }
            // SIdle reads this to pick the highlighted arc. When nothing in MODE_LIST matches,
            // every arc keeps the base color.
            m_Mode = value.eValue;
            Enter(SIdle.ID);
        }
        public void FeaturePointer(in FEATURE_SELECTION value)
        {
            if (m_pPointer != null)
            {
                m_pPointer.OnPointerSelectionChanged(value);
            }
        }
        private class SIdle : SUIConstructState<SIdle>
        {
            protected override bool OnEnter(in EmptyParam? pParam)
            {
                // Since 0.012345679 is about 8/648, arcAngle = 2·asin(8/648), which is about 1.415
                // degrees of gap per segment.
                float arcAngle = 2 * (float)Math.Asin(0.012345679104328156d) * 180.0f / (float)Math.PI; // Arc angle covering 16 pixels at distance 648.
                const float totalAngle = 177.6f;

                // Guards against a zero or negative segment size. With two items the gaps take
                // about 2.83 of the 177.6 degrees.
                if (ITEM_COUNT * arcAngle >= totalAngle)
                {
                    QEDebug.Log.Error("Polar pattern 2-value arc layout is invalid.");
                    return false;
                }

                // (177.6 - 2.83) / 2 gives about 87.39 degrees per segment.
                float itemAngle = (totalAngle - ITEM_COUNT * arcAngle) / ITEM_COUNT;
                float xPosition = 18;
                float yPosition = 18;
                float width = 324;
                float height = 324;

                for (int i = 0; i < ITEM_COUNT; i++)
                {
                    // itemAngle + arcAngle is exactly 177.6 / 2 = 88.8, so the segments start at 2
                    // and 90.8. The last one ends near 178.19, so one gap's worth of angle is left
                    // unused after it.
                    float startAngle = 2 + i * (itemAngle + arcAngle);
                    float sweepAngle = itemAngle;
                    var color = new SUICOLOR(0x33, 0xA6, 0x6F, 255);
                    if (MODE_LIST[i] == Class.m_Mode)
                    {
                        color = new SUICOLOR(0xA6, 0x6F, 0xFF);
                    }


                    var pArcL = AddArc();

                    if (pArcL == null)
                    {
                        QEDebug.Log.Error("Failed to create polar pattern 2-value outer arc.");
                        return false;
                    }

                    pArcL.X = xPosition;
                    pArcL.Y = yPosition;
                    pArcL.Width = width;
                    pArcL.Height = height;
                    pArcL.StartAngle = startAngle;
                    pArcL.SweepAngle = sweepAngle;
                    pArcL.BorderWidth = 12;
                    pArcL.BorderColor = color;
                    pArcL.LineCap = LineCap.QESUI_LC_FLAT;
                }

                // The pointer locator is added after the arcs. If the pointer is null, the arcs
                // are still drawn and the state still succeeds.
                if (Class.m_pPointer != null)
                {
                    var pPointerLoc = AddLocator();
                    if (pPointerLoc == null)
                    {
                        QEDebug.Log.Error("Failed to create polar pattern 2-value pointer locator.");
                        return false;
                    }

                    pPointerLoc.Resource = Class.m_pPointer.GetGraphResource();
                }

                return true;
            }
        }
        private SPointer? m_pPointer;
        private PolarPattern m_Mode;
    }
}
