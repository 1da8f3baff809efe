/*
 * Limits an action to run at most once per given number of seconds; an interval of 0 runs it on
 * every call.
 */
using System;

namespace QECommon
{
    public class LogIntervalProcessor
    {
        private DateTime m_LogOutputTime;
        private readonly uint m_Interval;
        public LogIntervalProcessor()
        {
            m_Interval = 0;
        }
        public LogIntervalProcessor(uint interval)
        {
            m_Interval = interval;
        }

        /// <summary>
        /// m_LogOutputTime starts at DateTime's default, so the first timed call runs. With
        /// interval 5, calls at 0, 3 and 6 s run, skip and run.
        /// </summary>
        public bool OutputLog(Action action)
        {
            if (m_Interval == 0)
            {
                action.Invoke();
                return true;
            }
            else if ((DateTime.Now - m_LogOutputTime).TotalSeconds > m_Interval)
            {
                action.Invoke();
                m_LogOutputTime = DateTime.Now;
                return true;
            }
            return false;
        }
    }
}
