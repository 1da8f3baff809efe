/*
 * Shares one struct of configuration between processes through named shared memory sized by
 * Marshal.SizeOf. BaseService opens the block if it already exists and loads it, or otherwise
 * creates it and writes its current value; it writes again on every Set. BaseClient opens an
 * existing block and reads it once in Initialize. After Start it polls the block from a worker
 * thread every second, retrying the open if that failed, and WriteableBaseClient also writes
 * through. Stop and Uninitialize must run before finalization, as the finalizers check.
 */
using System;
using System.Threading;
using System.Runtime.InteropServices;
using QEDebug;
using QESHM;

namespace QECommon
{
    public class ConfigTemplate<_ValueType> where _ValueType : struct
    {
        /// <summary>
        /// Milliseconds the poll waits on the stop event between passes.
        /// </summary>
        private const int SHARE_MEMORY_WAIT_TIMEOUT = 1000;

        public class BaseClient
        {
            protected readonly string m_ShareMemoryName;
            protected readonly ShareMemory m_ShareMemory;
            private Thread m_pThread;
            /// <summary>
            /// AutoReset, so one Set releases one wait; Start resets it so that a stop signalled
            /// earlier does not end the new thread at once.
            /// </summary>
            protected readonly EventWaitHandle m_hStop;
            protected _ValueType m_ConfigInfo;

            public BaseClient(string shareMemoryName)
            {
                m_ShareMemoryName = shareMemoryName;
                m_ShareMemory = new ShareMemory();
                m_hStop = new EventWaitHandle(false, EventResetMode.AutoReset);
            }

            ~BaseClient()
            {
                QE.Verify(!m_ShareMemory.IsOpened());
                QE.Verify(m_pThread == null);
            }

            /// <summary>
            /// Opening fails when no service has created the block yet; then only a warning is
            /// logged, and m_ConfigInfo keeps its default until the poll thread opens and reads the
            /// block.
            /// </summary>
            public void Initialize()
            {
                QE.Verify(m_ShareMemoryName.Length != 0);
                QE.Verify(m_pThread == null);
                QE.Verify(!m_ShareMemory.IsOpened());

                if (!m_ShareMemory.Open( (uint)Marshal.SizeOf<_ValueType>(), m_ShareMemoryName))
                {
                    Log.Warning("client open share memory failed. Name=" + m_ShareMemoryName);
                    return;
                }

                m_ShareMemory.Read( ref m_ConfigInfo );
            }

            public void Uninitialize()
            {
                QE.Verify(m_pThread == null);
                if (m_ShareMemory.IsOpened())
                {
                    m_ShareMemory.Close();
                }
            }

            /// <summary>
            /// Only one poll thread may run at a time, and Stop must come before Uninitialize.
            /// </summary>
            public virtual bool Start()
            {
                QE.Verify(m_pThread == null);

                try
                {
                    m_hStop.Reset();
                    m_pThread = new Thread(ProcessProc);
                    m_pThread.Start();
                }
                catch (Exception exception)
                {
                    Log.Error("client global config start failed." + exception.Message);
                    m_pThread?.Join();
                    m_pThread = null;
                    return false;
                }

                return true;
            }

            /// <summary>
            /// Signals the stop event and waits for the current pass to finish.
            /// </summary>
            public virtual void Stop()
            {
                if (m_pThread != null)
                {
                    m_hStop.Set();
                    m_pThread.Join();
                    m_pThread = null;
                }
            }

            /// <summary>
            /// Returns a copy of the last value read, taken under the same lock the poll thread
            /// uses to store it.
            /// </summary>
            public _ValueType Get()
            {
                lock ( this )
                {
                    return m_ConfigInfo;
                }
            }

            /// <summary>
            /// Hook run on each freshly read value before it is stored; the base does nothing.
            /// </summary>
            protected virtual void Verify( _ValueType newData )
            {
            }

            /// <summary>
            /// Each pass reads and stores the value, or retries the open. The do-while runs one
            /// pass before the first wait, and WaitOne returning true on the stop signal ends the
            /// loop. Here the read happens outside the lock, so only the store is guarded.
            /// </summary>
            protected virtual void ListenProc()
            {
                _ValueType data = new _ValueType();
                do
                {
                    if ( m_ShareMemory.IsOpened() )
                    {
                        m_ShareMemory.Read( ref data );
                        Verify( data );
                        lock ( this )
                        {
                            m_ConfigInfo = data;
                        }
                    }
                    else
                    {
                        QE.Verify( m_ShareMemoryName.Length != 0 );
                        m_ShareMemory.Open(
                            (uint)Marshal.SizeOf<_ValueType>(),
                            m_ShareMemoryName );
                    }
                }
                while ( !m_hStop.WaitOne( SHARE_MEMORY_WAIT_TIMEOUT ) );
            }

            private void ProcessProc()
            {
                ListenProc();
            }
        }

        public class WriteableBaseClient : BaseClient
        {
            public WriteableBaseClient(string shareMemoryName) : base(shareMemoryName) { }

            /// <summary>
            /// Stores the value and writes it together under the lock; the block must already be
            /// open.
            /// </summary>
            public void Set(in _ValueType configInfo)
            {
                lock(this)
                {
                    QE.Verify( m_ShareMemory.IsOpened() );
                    m_ConfigInfo = configInfo;
                    m_ShareMemory.Write(in configInfo);
                }
            }

            /// <summary>
            /// Unlike the base, the read and the store sit in the lock shared with Set. A Set
            /// therefore cannot fall between a read and its store and be overwritten in
            /// m_ConfigInfo by the older shared value.
            /// </summary>
            protected override void ListenProc()
            {
                _ValueType data = new _ValueType();
                do
                {
                    lock ( this )
                    {
                        if ( m_ShareMemory.IsOpened() )
                        {
                            m_ShareMemory.Read( ref data );
                            Verify( data );
                            m_ConfigInfo = data;
                        }
                        else
                        {
                            QE.Verify( m_ShareMemoryName.Length != 0 );
                            m_ShareMemory.Open(
                                (uint)Marshal.SizeOf<_ValueType>(),
                                m_ShareMemoryName );
                        }
                    }
                }
                while ( !m_hStop.WaitOne( SHARE_MEMORY_WAIT_TIMEOUT ) );
            }
        }

        public class BaseService
        {
            private readonly string m_ShareMemoryName;
            private readonly ShareMemory m_ShareMemory;
            protected _ValueType m_ConfigInfo;

            public BaseService(string shareMemoryName)
            {
                m_ShareMemoryName = shareMemoryName;
                m_ShareMemory = new ShareMemory();
            }

            ~BaseService()
            {
                QE.Verify(!m_ShareMemory.IsOpened());
            }

            /// <summary>
            /// Returns false only when the block can be neither opened nor created. Opening first
            /// keeps any value already in shared memory, while a new block receives the current
            /// m_ConfigInfo.
            /// </summary>
            public bool Initialize()
            {
                QE.Verify(m_ShareMemoryName.Length != 0);
                QE.Verify(!m_ShareMemory.IsOpened());

                if (m_ShareMemory.Open((uint)Marshal.SizeOf<_ValueType>(), m_ShareMemoryName))
                {
                    Refresh();
                }
                else if (m_ShareMemory.Create((uint)Marshal.SizeOf<_ValueType>(), m_ShareMemoryName))
                {
                    Flush();
                }
                else
                {
                    Log.Error("server create share memory failed.");
                    return false;
                }

                return true;
            }

            public void Uninitialize()
            {
                m_ShareMemory.Close();
            }

            public void Set(in _ValueType value)
            {
                m_ConfigInfo = value;
                Flush();
            }

            /// <summary>
            /// Returns the local copy; writes made by other processes show up only after Refresh.
            /// </summary>
            public _ValueType Get()
            {
                return m_ConfigInfo;
            }

            public void Refresh()
            {
                m_ShareMemory.Read(ref m_ConfigInfo);
            }

            protected void Flush()
            {
                m_ShareMemory.Write(in m_ConfigInfo);
            }
        }

    }
}
