/*
 * Draws one colored arc for the microphone press mode. SetEnable and Muted each store their flag
 * and re-enter SIdle, which rebuilds the arc with the color those two flags select.
 */
namespace QuantumControl.Features
{
    using QESUI;
    using static QESUI.Layout;

    /// <summary>
    /// Value arc used by microphone state press mode.
    /// </summary>
    public class SMicrophoneStatePressModeValue
        : SUIClass<SMicrophoneStatePressModeValue>
    {
        /// <summary>
        /// Set whether microphone state press mode is controllable.
        /// </summary>
        public void SetEnable(bool bEnable)
        {
            m_bReady = bEnable;
            Enter(SIdle.ID);
        }

        /// <summary>
        /// Set mute state.
        /// </summary>
        public void Muted(bool bMuted)
        {
            m_bMuted = bMuted;
            Enter(SIdle.ID);
        }
        /// <summary>
        /// Idle state.
        /// </summary>
        private class SIdle : SUIConstructState<SIdle>
        {
            protected override bool OnEnter(in EmptyParam? pParam)
            {
                // The 324 box placed at 18 spans 18 to 342 on both axes, so it is centered on 180.
                float xPosition = 18;
                float yPosition = 18;
                float width = 324;
                float height = 324;

                var pArcL = AddArc();

                if (pArcL == null)
                {
                    QEDebug.Log.Error("Failed to create microphone state press mode arc.");
                    return false;
                }

                pArcL.X = xPosition;
                pArcL.Y = yPosition;
                pArcL.Width = width;
                pArcL.Height = height;
                // The arc starts at 2 and sweeps 180 - 2*2 = 176 degrees, ending at 178, which
                // leaves a 2-degree gap at each end of the half circle.
                pArcL.StartAngle = 2f;
                pArcL.SweepAngle = 180 - 2 * 2;
                pArcL.BorderWidth = 12;
                // When ready, the arc takes the muted or unmuted color, the same RGB values
                // SContent uses for OFF and ON. When not ready, it uses a separate four-argument
                // color whatever m_bMuted holds.
                pArcL.BorderColor = Class.m_bReady
                    ? (Class.m_bMuted ? new SUICOLOR(0xC1, 0x38, 0x08) : new SUICOLOR(0x6A, 0xFF, 0xA6))
                    : new SUICOLOR(0x66, 0xC1, 0x38, 0x08);
                pArcL.LineCap = LineCap.QESUI_LC_FLAT;

                return true;
            }
        }

        private bool m_bReady = true;
        private bool m_bMuted = false;
    }
}
