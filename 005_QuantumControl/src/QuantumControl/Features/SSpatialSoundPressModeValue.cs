/*
 * Draws a single fixed green-coloured arc for the press mode; SetSpatialSoundMode accepts a mode
 * but leaves the drawing unchanged.
 */
#define QE_DEBUG_L1

using QECommon;
using QEDebug;
using QESUI;

namespace QuantumControl.Features
{
    public class SSpatialSoundPressModeValue : SUIClass<SSpatialSoundPressModeValue>
    {
        public void SetSpatialSoundMode(HIDV3SpatialSoundMode mode)
        {
        }

        private class SIdle : SUIConstructState<SIdle, EmptyParam>
        {
            protected override bool OnEnter(in EmptyParam?  pParam)
            {
                var pArc = this.AddArc(0, null);
                if (pArc == null)
                {
                    Log.Error("Failed to create spatial sound press mode outer arc.");
                    return false;
                }

                // The 324 by 324 box at (18, 18) spans 18 to 342, the same box that
                // SSpatialSoundValue uses for its arcs.
                float x = 18f;
                float y = 18f;
                float w = 324f;
                float h = 324f;

                // The arc starts at 1.5 and sweeps 177, so it ends at 178.5, just under a half
                // circle.
                float startAngle = 1.5f;
                float sweepAngle = 177f;

                pArc.X = x;
                pArc.Y = y;
                pArc.Width = w;
                pArc.Height = h;
                pArc.StartAngle = startAngle;
                pArc.SweepAngle = sweepAngle;
                pArc.BorderWidth = 12;
                pArc.BorderColor = new SUICOLOR(51, 205, 83, 229);
                pArc.LineCap = LineCap.QESUI_LC_FLAT;
                return true;
            }
        }

    }
}
