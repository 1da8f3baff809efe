/*
 * Runs the SUIAdapter message loop on a dedicated worker thread. Push, SendMessage and timer ticks
 * append entries under a lock to a FIFO linked list and signal m_MsgEvent. MessageProcess waits on
 * the stop and message events, then calls OnMessage or OnTimeout for one message per wake-up.
 * Timers are System.Threading.Timer objects whose ticks run on pool threads and are queued as
 * messages, so OnTimeout always runs on the worker thread. The base class starts the thread with
 * OnInternalStart and stops it with OnInternalStop, which also drops whatever is still queued.
 */
using System.Runtime.InteropServices;
using QECommon;
using QEDebug;
using HTIMER = System.IntPtr;

namespace QESUI
{
    public class QESUIAdapter : SUIAdapter
    {
        private Thread? m_pThread;
        /// <summary>
        /// Manual reset: the stop event stays set until OnInternalStop resets it after the worker
        /// has exited.
        /// </summary>
        private readonly EventWaitHandle m_StopEvent = new EventWaitHandle( initialState: false, EventResetMode.ManualReset );
        /// <summary>
        /// Manual reset: the event stays signalled while the queue is non-empty. Push sets it, and
        /// Pop resets it only when the last entry is removed, so the worker wakes once per queued
        /// message.
        /// </summary>
        private readonly EventWaitHandle m_MsgEvent = new EventWaitHandle( initialState: false, EventResetMode.ManualReset );
        /// <summary>
        /// Indices of the two events in the WaitHandle array built in MessageProcess. They are also
        /// passed to ClearMessage as the reason a message is released.
        /// </summary>
        private const int EVENT_STOP = 0;
        private const int EVENT_MSG = 1;

        private struct SUI_MESSAGE
        {
            public bool bTimerMsg;
            public UInt32 MsgID;
            public nint Param1, Param2;

            public SUI_MESSAGE( UInt32 msgID, nint param1, nint param2, bool bTimer )
            {
                bTimerMsg = bTimer;
                MsgID = msgID;
                Param1 = param1;
                Param2 = param2;
            }
        };
        private readonly LinkedList<SUI_MESSAGE> m_MessageList = new LinkedList<SUI_MESSAGE>();
        private const int MSG_TIMER = 0;//该ID值被保留,上层调用时不能直接使用
        /// <summary>
        /// A timer object identifies itself by its GCHandle. The handle's IntPtr is the timer
        /// handle returned to the base class, and StopTimer uses that handle to get back to this
        /// object.
        /// </summary>
        private class QESUITimer
        {
			private Timer? m_pTimer;
            private OnTimerDelegate? m_pOnTimerDelegate;
			private GCHandle m_GCHandle;
            private nint m_Param = HTIMER.Zero;

            public delegate void OnTimerDelegate( nint param );
			
            public QESUITimer()
            {
            }

            /// <summary>
            /// Does nothing except check that Stop already released the handle, the Timer and the
            /// delegate.
            /// </summary>
            ~QESUITimer()
            {
                QE.Verify( !m_GCHandle.IsAllocated );
                QE.Verify( m_pTimer == null );
                QE.Verify( m_pOnTimerDelegate == null );
            }

            /// <summary>
            /// interval is used as both the due time and the period in milliseconds. For example,
            /// 500 gives ticks at about 500, 1000, 1500 ms and so on, until Stop is called. On
            /// failure the method returns zero.
            /// </summary>
            public nint Start( UInt32 interval, nint param, OnTimerDelegate onTimerDelegate )
            {
                QE.Verify( !m_GCHandle.IsAllocated );
                try
                {
                    QE.Verify( m_pTimer == null );
                    m_pOnTimerDelegate = onTimerDelegate;
                    m_Param = param;
                    // StartTimer keeps no reference to the new object, so this handle is what
                    // keeps it and its Timer from being collected while the timer runs.
                    m_GCHandle = GCHandle.Alloc( this );
                    m_pTimer = new Timer( OnTimer, null, interval, interval );
                }
                catch ( Exception e )
                {
                    QEDebug.Log.Error( e.ToString() );
                    // Undoes the partial start, so the object holds nothing and the caller
                    // receives a zero handle meaning failure.
                    m_pOnTimerDelegate = null;
                    m_Param = HTIMER.Zero;
                    QE.Verify( m_GCHandle.IsAllocated );
                    m_GCHandle.Free();
                    return HTIMER.Zero;
                }

                return GCHandle.ToIntPtr( m_GCHandle );
            }

            /// <summary>
            /// Does nothing when the timer was never started or is already stopped.
            /// </summary>
            public void Stop()
            {
                if ( m_GCHandle.IsAllocated )
                {
                    QE.Verify( m_pTimer != null );
                    using ( var done = new ManualResetEvent( false ) )
                    {
                        // Dispose(WaitHandle) signals done once any running callbacks have
                        // finished, and returns false if the timer was already disposed, which is
                        // why the wait is conditional. Waiting first ensures no OnTimer call sees
                        // the fields cleared below.
                        if ( m_pTimer.Dispose( done ) )
                        {
                            done.WaitOne();
                        }
                    }
                    m_pTimer = null;
                    m_pOnTimerDelegate = null;
                    m_Param = HTIMER.Zero;
                    // Freeing the handle last removes the only root, so the object can then be
                    // collected.
                    m_GCHandle.Free();
                }
            }

            /// <summary>
            /// Runs on a thread-pool thread. It only forwards m_Param to the delegate; in the
            /// adapter that delegate queues a timer message.
            /// </summary>
            private void OnTimer( object? obj )
            {
                QE.Verify( m_pOnTimerDelegate != null );
                QE.Verify( m_GCHandle.IsAllocated );
                m_pOnTimerDelegate( m_Param );
            }
        }
        public QESUIAdapter()
        {
        }

        ~QESUIAdapter()
        {
        }

        protected override bool SendMessage( UInt32 messageID, nint param1, nint param2 )
        {
            return Push( messageID, param1, param2 );
        }

        protected override nint StartTimer( UInt32 timerLength, nint param )
        {
            // A new timer object per call; the returned handle is the only way to reach it later.
            QESUITimer pTimer = new QESUITimer();
            return pTimer.Start( timerLength, param, OnTimer );
        }

        protected override void StopTimer( nint hTimer )
        {
            QE.Verify( hTimer != HTIMER.Zero );
            // hTimer must be a value returned by StartTimer that has not yet been stopped.
            var pTimer = ClassConvert.IntPtrToClass<QESUITimer>( hTimer );
            pTimer.Stop();
        }

        protected override bool OnInternalStart()
        {
            QE.Verify( m_pThread == null );
            QE.Verify( m_MessageList.Count == 0 );
            try
            {
                // The worker thread runs MessageProcess until the stop event is set.
                m_pThread = new Thread( MessageProcess );
                m_pThread.Start();
            }
            catch ( Exception e )
            {
                QEDebug.Log.Error( " Start Thread failed. " + e.ToString() );
                m_pThread = null;
                return false;
            }

            return true;

        }

        protected override void OnInternalStop()
        {
            if ( m_pThread != null )
            {
                // Set, join, then reset, so that a thread started later does not see a stale stop
                // signal.
                m_StopEvent.Set();
                m_pThread.Join();
                m_StopEvent.Reset();
                m_pThread = null;
                // The worker's Clear call on stop has already emptied the queue.
                QE.Verify( m_MessageList.Count == 0 );
            }
        }

        private void OnTimer( nint param )
        {
            // Param1 carries the caller's timer param, which OnTimeout receives; Param2 is unused.
            Push( MSG_TIMER, param, HTIMER.Zero, true );
        }

        /// <summary>
        /// Push may be called from any thread. It returns false only when enqueuing throws.
        /// </summary>
        public bool Push( UInt32 messageID, nint param1, nint param2, bool bTimer = false )
        {
            lock ( m_MessageList )
            {
                try
                {
                    m_MessageList.AddLast( new SUI_MESSAGE( messageID, param1, param2, bTimer ) );
                    m_MsgEvent.Set();
                }
                catch ( Exception e )
                {
                    QEDebug.Log.Error( e.ToString() );
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Called only by the worker after m_MsgEvent fired, so the queue holds at least one entry.
        /// </summary>
        private SUI_MESSAGE Pop()
        {
            lock ( m_MessageList )
            {
                QE.Verify( m_MessageList.Count != 0 );
                try
                {
                    var message = m_MessageList.First();
                    m_MessageList.RemoveFirst();
                    // The reset happens inside the same lock as Push, so a message added
                    // concurrently cannot lose its signal between the count check and the reset.
                    if ( m_MessageList.Count == 0 )
                    {
                        m_MsgEvent.Reset();
                    }
                    return message;
                }
                catch ( Exception e )
                {
                    QEDebug.Log.Error( e.ToString() );
                    QE.Verify( false );
                }
                return new SUI_MESSAGE();
            }
        }

        /// <summary>
        /// Runs on the worker during stop. Queued non-timer messages never reach OnMessage, so each
        /// is released through ClearMessage with EVENT_STOP; timer messages are dropped without a
        /// callback.
        /// </summary>
        private void Clear()
        {
            lock ( m_MessageList )
            {
                foreach ( var message in m_MessageList )
                {
                    if ( !message.bTimerMsg )
                    {
                        ClearMessage( EVENT_STOP, message.MsgID, message.Param1, message.Param2 );
                    }
                }
                m_MessageList.Clear();
                m_MsgEvent.Reset();
            }
        }

        private void MessageProcess()
        {
            // The order of this array must match EVENT_STOP (0) and EVENT_MSG (1).
            WaitHandle[] wait_handle_array =
            [
                m_StopEvent,
                m_MsgEvent
            ];
            OnStart();
            while ( true )
            {
                // When both events are set, WaitAny returns the lowest index, so stop wins over
                // pending messages, which Clear then releases.
                int IRet = WaitHandle.WaitAny( wait_handle_array );
                switch ( IRet )
                {
                    case EVENT_STOP:
                        OnStop();
                        Clear();
                        return;
                    case EVENT_MSG:
                        SUI_MESSAGE msg = Pop();
                        // Timer messages go to OnTimeout and skip ClearMessage.
                        if ( msg.bTimerMsg )
                        {
                            QE.Verify( msg.MsgID == MSG_TIMER );
                            OnTimeout( msg.Param1 );
                            break;
                        }
                        OnMessage( msg.MsgID, msg.Param1, msg.Param2 );
                        // Each ordinary message is released with EVENT_MSG right after OnMessage
                        // handles it.
                        ClearMessage( EVENT_MSG, msg.MsgID, msg.Param1, msg.Param2 );
                        break;
                    default:
                        QE.Verify( false );
                        break;
                }
            }
        }
    }
}
