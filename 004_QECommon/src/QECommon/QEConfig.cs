/*
 * Shares a small configuration record, an IPC port and a local web service URL, between a Service
 * side that writes it and a Client side that reads it. Both sides pass the same shared-memory name
 * to their base classes and start from port 5712. The Service's setters change the record and call
 * Flush. The Client takes in a new record through its Verify override and applies each field
 * through its setters, so only changed values are logged, and a port change is forwarded to the
 * IConfigListener supplied to Start.
 */
using System.Runtime.InteropServices;
using QEDebug;

namespace QECommon
{
    public class QEConfig : ConfigTemplate<QEConfig.CONFIG_INFO>
    {
        /// <summary>
        /// Packed with Unicode strings. The URL is marshaled into a fixed 256-character field,
        /// which includes the terminator, so at most 255 characters fit.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
        public struct CONFIG_INFO
        {
            public volatile UInt16 IPCPort;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string LocalWebServiceUrl;
        }

        private const string SHARE_MEMORY_NAME = "QE_CONFIG_MEMORY";
        private const UInt16 DEFAULT_IPC_PROT = 5712;

        public class Client : BaseClient
        {
            private IConfigListener m_pConfigListener;

            public Client():base(SHARE_MEMORY_NAME)
            {
                m_ConfigInfo.IPCPort = DEFAULT_IPC_PROT;
            }

            public bool Start(IConfigListener pConfigListener)
            {
                QE.Verify(pConfigListener != null);
                QE.Verify(m_pConfigListener == null);

                // The listener is stored only after the base start succeeds, so a failed start
                // leaves the client not started.
                if (!Start())
                {
                    return false;
                }

                m_pConfigListener = pConfigListener;

                return true;
            }

            public override void Stop()
            {
                base.Stop();
                m_pConfigListener = null;
            }

            /// <summary>
            /// "Started" is tracked by whether a listener is held, not by base-class state.
            /// </summary>
            public bool IsStarted()
            {
                return m_pConfigListener != null;
            }

            /// <summary>
            /// Routes each field through the setters so that unchanged values are ignored and the
            /// listener is notified only of real changes.
            /// </summary>
            override protected void Verify(CONFIG_INFO newData)
            {
                IPCPort = newData.IPCPort;
                LocalWebServiceUrl = newData.LocalWebServiceUrl;
            }

            public UInt16 IPCPort
            {
                get { return m_ConfigInfo.IPCPort; }
                private set { if (m_ConfigInfo.IPCPort != value)
                    {
                        Log.Info($"IPC port change from {m_ConfigInfo.IPCPort} to {value}");
                        // A port change requires a listener; it must arrive only after
                        // Start(listener).
                        QE.Verify(m_pConfigListener != null);
                        m_ConfigInfo.IPCPort = value;
                        // The stored value is updated before the callback, so the listener reading
                        // IPCPort sees the new port.
                        m_pConfigListener.OnIPCPortChanged(value);
                    } }
            }

            public string LocalWebServiceUrl
            {
                get { return m_ConfigInfo.LocalWebServiceUrl; }
                set
                {
                    if (m_ConfigInfo.LocalWebServiceUrl != value)
                    {
                        Log.Info("Local web service url change from " + m_ConfigInfo.LocalWebServiceUrl + " to " + value);
                        QE.Verify(m_pConfigListener != null);
                        // Unlike the port, a URL change is only logged and stored, with no
                        // listener callback.
                        m_ConfigInfo.LocalWebServiceUrl = value;
                    }
                }
            }
        }

        public class Service : BaseService
        {
            public Service():base(SHARE_MEMORY_NAME)
            {
                m_ConfigInfo.IPCPort = DEFAULT_IPC_PROT;
            }

            public UInt16 IPCPort
            {
                get { return m_ConfigInfo.IPCPort; }
                set
                {
                    if (m_ConfigInfo.IPCPort != value)
                    {
                        Log.Info($"IPC port change from {m_ConfigInfo.IPCPort} to {value}");
                        m_ConfigInfo.IPCPort = value;
                        // Flush runs only when a value actually changed.
                        Flush();
                    }
                }
            }

            public string LocalWebServiceUrl
            {
                get { return m_ConfigInfo.LocalWebServiceUrl; }
                set
                {
                    if (m_ConfigInfo.LocalWebServiceUrl != value)
                    {
                        Log.Info("Local web service url change from " + m_ConfigInfo.LocalWebServiceUrl + " to " + value);
                        m_ConfigInfo.LocalWebServiceUrl = value;
                        Flush();
                    }
                }
            }
        }
    }
}
