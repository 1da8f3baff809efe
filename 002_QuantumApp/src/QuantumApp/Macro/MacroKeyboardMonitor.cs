using System.Diagnostics;
using QECommon;

namespace QuantumApp.Macro
{
    /// <summary>
    /// Turns the key presses and releases that the platform's keyboard input hands to Input into
    /// macro actions while started: a KEY_DELAY with the milliseconds since the previous key, then
    /// the KEY_PRESS or KEY_RELEASE of the key.
    /// </summary>
    public class MacroKeyboardMonitor
    {
        private static event Action<string, bool> s_KeyInput;

        public event Action<MACRO_ACTION> MacroActionGenerated;

        private bool m_bStarted;
        private long m_LastKeyTimestamp;

        /// <summary>
        /// Called by the platform's keyboard input for every key pressed or released.
        /// </summary>
        public static void Input(string key, bool bPressed)
        {
            s_KeyInput?.Invoke(key, bPressed);
        }

        public bool Start()
        {
            if (!m_bStarted)
            {
                m_LastKeyTimestamp = 0;
                s_KeyInput += OnKeyInput;
                m_bStarted = true;
            }
            return true;
        }

        public void Stop()
        {
            s_KeyInput -= OnKeyInput;
            m_bStarted = false;
        }

        private void OnKeyInput(string key, bool bPressed)
        {
            long now = Stopwatch.GetTimestamp();
            if (m_LastKeyTimestamp != 0)
            {
                MacroActionGenerated?.Invoke(new MACRO_ACTION
                {
                    Type = MacroActionType.KEY_DELAY,
                    IntValue = (int)Stopwatch.GetElapsedTime(m_LastKeyTimestamp, now).TotalMilliseconds
                });
            }
            m_LastKeyTimestamp = now;
            MacroActionGenerated?.Invoke(new MACRO_ACTION
            {
                Type = bPressed ? MacroActionType.KEY_PRESS : MacroActionType.KEY_RELEASE,
                StringValue = key
            });
        }
    }
}
