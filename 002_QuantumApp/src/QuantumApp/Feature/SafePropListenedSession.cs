using Microsoft.Maui.Dispatching;

namespace QuantumApp.Feature
{
    public interface ISafePropListenedSession
    {
        /// <summary>
        /// True while a value from the service is being applied.
        /// </summary>
        bool IsInOperation();

        void SafeExecuteInOperation(Action action);
    }

    /// <summary>
    /// Applies values that arrive from the service on the thread that created the session (the
    /// UI thread), and marks the time they are applied, so edits raised by that update are told
    /// apart from the user's own.
    /// </summary>
    public class SafePropListenedSession : ISafePropListenedSession
    {
        private readonly IDispatcher m_Dispatcher = Dispatcher.GetForCurrentThread();
        private int m_OperationDepth;

        public bool IsInOperation()
        {
            return m_OperationDepth > 0;
        }

        public void SafeExecuteInOperation(Action action)
        {
            if (m_Dispatcher == null || !m_Dispatcher.IsDispatchRequired)
            {
                Execute(action);
                return;
            }
            m_Dispatcher.Dispatch(() => Execute(action));
        }

        private void Execute(Action action)
        {
            m_OperationDepth++;
            try
            {
                action();
            }
            finally
            {
                m_OperationDepth--;
            }
        }
    }
}
