using System;
using System.Collections.Generic;
using System.Threading;
using QEDebug;

namespace QECommon
{
    /// <summary>
    /// One work thread that runs the posted messages in order. Messages posted before Start wait for it;
    /// Stop lets the queued messages finish and ends the thread.
    /// </summary>
    public class MessageProcessor
    {
        private readonly Queue<(Action action, Action release)> m_Queue = new Queue<(Action, Action)>();
        private Thread m_Thread;
        private bool m_bStopping;

        public bool Start()
        {
            lock (m_Queue)
            {
                if (m_Thread != null)
                {
                    return false;
                }
                m_bStopping = false;
                m_Thread = new Thread(Run) { IsBackground = true, Name = "MessageProcessor" };
                m_Thread.Start();
                return true;
            }
        }

        /// <summary>
        /// Ends the work thread once the queued messages are done; waits for it unless bAsync or called on it.
        /// </summary>
        public void Stop(bool bAsync = false)
        {
            Thread thread;
            lock (m_Queue)
            {
                thread = m_Thread;
                if (thread == null)
                {
                    return;
                }
                m_bStopping = true;
                Monitor.PulseAll(m_Queue);
            }
            if (!bAsync)
            {
                WaitStop();
            }
        }

        public void WaitStop()
        {
            var thread = m_Thread;
            if (thread != null && thread != Thread.CurrentThread)
            {
                thread.Join();
            }
        }

        public bool IsStarted()
        {
            lock (m_Queue)
            {
                return m_Thread != null && !m_bStopping;
            }
        }

        public bool IsWorkThread()
        {
            return m_Thread == Thread.CurrentThread;
        }

        /// <summary>
        /// Queues a message; release runs after it (or at once when the message is refused).
        /// </summary>
        public bool Post(Action action, Action release = null)
        {
            lock (m_Queue)
            {
                if (m_bStopping)
                {
                    return false;
                }
                m_Queue.Enqueue((action, release));
                Monitor.PulseAll(m_Queue);
                return true;
            }
        }

        private void Run()
        {
            while (true)
            {
                (Action action, Action release) item;
                lock (m_Queue)
                {
                    while (m_Queue.Count == 0 && !m_bStopping)
                    {
                        Monitor.Wait(m_Queue);
                    }
                    if (m_Queue.Count == 0)
                    {
                        m_Thread = null;
                        // Messages refused from now on; a later Start begins again.
                        return;
                    }
                    item = m_Queue.Dequeue();
                }
                try
                {
                    item.action?.Invoke();
                }
                catch (Exception e)
                {
                    Log.Error($"Message processing failed: {e}");
                }
                finally
                {
                    item.release?.Invoke();
                }
            }
        }
    }

    /// <summary>
    /// Runs the messages of one owner on a message processor while the owner is enabled; without a processor they run at once.
    /// </summary>
    public class MessageOwner
    {
        private MessageProcessor m_MessageProcessor;
        private volatile bool m_bEnabled;

        public MessageOwner()
        {
        }

        public MessageOwner(MessageProcessor messageProcessor)
        {
            m_MessageProcessor = messageProcessor;
        }

        public void Setup(MessageProcessor messageProcessor)
        {
            QE.Verify(m_MessageProcessor == null);
            m_MessageProcessor = messageProcessor;
        }

        public bool IsAsync => m_MessageProcessor != null;

        public void EnableOwner()
        {
            m_bEnabled = true;
        }

        public void DisableOwner()
        {
            m_bEnabled = false;
        }

        public bool IsWorkThread()
        {
            return m_MessageProcessor == null || m_MessageProcessor.IsWorkThread();
        }

        public void AsyncExecute(Action action, Action release = null)
        {
            if (m_MessageProcessor == null)
            {
                if (m_bEnabled && CanExecute())
                {
                    action();
                }
                release?.Invoke();
                return;
            }

            if (!m_bEnabled || !m_MessageProcessor.Post(() => { if (m_bEnabled && CanExecute()) action(); }, release))
            {
                release?.Invoke();
            }
        }

        protected virtual bool CanExecute()
        {
            return true;
        }
    }

    /// <summary>
    /// Message owner whose messages run only while its lifecycle says it is running.
    /// </summary>
    public class SafeMessageOwner : MessageOwner
    {
        private readonly Func<bool> m_IsRunning;

        public SafeMessageOwner(Func<bool> isRunning, MessageProcessor messageProcessor) : base(messageProcessor)
        {
            m_IsRunning = isRunning;
        }

        protected override bool CanExecute()
        {
            return m_IsRunning();
        }
    }

    /// <summary>
    /// Lifecycle of a message processor's owner: running from PreStart until PreStop.
    /// </summary>
    public class MessageProcessorLifecycleHelper
    {
        private enum State { STOPPED, STARTING, RUNNING, STOPPING }

        private volatile State m_State = State.STOPPED;

        public void PreStart() { m_State = State.STARTING; }

        public void Start() { m_State = State.RUNNING; }

        public void PreStop() { m_State = State.STOPPING; }

        public void Stop() { m_State = State.STOPPED; }

        public bool IsRunning()
        {
            var state = m_State;
            return state == State.STARTING || state == State.RUNNING;
        }
    }
}
