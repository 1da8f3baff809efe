namespace QECommon.Feature
{
    /// <summary>
    /// Base-station side OSC device wrapper. Owns the lifecycle and liveness of a single
    /// consumer OSC product (e.g. Q950).
    /// </summary>
    public class OSCProductFeature
    {
        /// <summary>
        /// Product-side service. Layered on top of OSCIndicationFeature.Service and exposes
        /// the product-only OFFLINE prop on top of the shared at/gear/duration/position/frame surface.
        /// </summary>
        public class Service : IFeature
        {
            private ServiceIPC m_IPC;
            private IProfile m_Profile;
            private MessageOwner m_MessageOwner;

            /// <summary>
            /// Product offline prop. Service fires it to command the product to lose its
            /// connection; the client observes the disconnect and drops its
            /// service reference.
            /// </summary>
            private readonly OSCProductOfflineProp.Service m_OfflineProp;

            /// <summary>The shared indication service (at/gear/duration/position/frame props).</summary>
            private readonly OSCIndicationFeature.Service m_IndicationFeature;

            /// <summary>Construct an OSC product service bound to the given IPC channel.</summary>
            public Service(ServiceIPC ipc, IProfile profile, MessageOwner messageOwner)
            {
                m_IPC = ipc;
                m_Profile = profile;
                m_MessageOwner = messageOwner;
                m_OfflineProp = new OSCProductOfflineProp.Service();
                m_IndicationFeature = new OSCIndicationFeature.Service();
            }

            /// <summary>Register both product and indication props on the IPC channel.</summary>
            public bool Register()
            {
                m_OfflineProp.Register(m_IPC);
                m_IndicationFeature.Register(m_IPC, m_Profile, m_MessageOwner);
                return true;
            }

            /// <summary>Unregister props from the IPC channel.</summary>
            public void Unregister()
            {
                m_IndicationFeature.Unregister(m_IPC);
                m_OfflineProp.Unregister();
            }

            /// <summary>Trigger a product offline (disconnect); the client observes the disconnect and drops its service reference.</summary>
            public void ProductOffline() => m_OfflineProp.Execute();

            /// <summary>Push current profile values to props once the profile session is active.</summary>
            public void OnProfileStarted() => m_IndicationFeature.OnReady();

            public void Reset() => m_IndicationFeature.Reset();
        }

        /// <summary>
        /// Product-side listener. Extends the basic OSC indication callbacks with a product
        /// disconnect notification.
        /// </summary>
        public interface IOSCProductListened : IOverlayIndicationListened
        {
            /// <summary>
            /// Fired when the product reports an offline disconnect; the client should drop
            /// its service reference.
            /// </summary>
            void OnProductOffline();
            void OnServiceDisconnected();
        }

        /// <summary>
        /// Product-side client. Adds the OFFLINE prop on top of the shared OSC indication
        /// client surface so the dongle can command the product to go offline by disconnect.
        /// </summary>
        public class Client : OSCIndicationFeature.Client, QEIPC.IServiceConnectionListened
        {
            private readonly OSCProductOfflineProp.Client m_OfflineProp;
            private readonly IOSCProductListened m_Listener;
            private readonly ClientIPC m_IPC;
            private readonly string m_DeviceID;
            private QEIPC.Client? m_pIPCClient;

            public ClientIPC IPCHandle { get { return m_IPC; } }

            /// <summary>
            /// Construct an OSC product client bound to the given IPC device ID.
            /// </summary>
            public Client(string deviceID, IOSCProductListened listener) : base(listener)
            {
                m_OfflineProp = new OSCProductOfflineProp.Client();
                m_Listener = listener;
                m_IPC = new ClientIPC();
                m_DeviceID = deviceID;
            }

            /// <summary>IServiceConnectionListened: service connected.</summary>
            public void OnServiceConnected()
            {
            }

            /// <summary>IServiceConnectionListened: service disconnected.</summary>
            public void OnServiceDisconnected()
            {
                m_Listener.OnServiceDisconnected();
            }

            /// <summary>
            /// Start the IPC channel and subscribe all OSC indication + offline props.
            /// </summary>
            public bool Start(QEIPC.Client ipcClient)
            {
                QEDebug.QE.Verify(m_pIPCClient == null);
                QEDebug.QE.Verify(ipcClient != null);
                m_pIPCClient = ipcClient;
                m_pIPCClient.BindServiceConnectionListener(this);

                if (!m_IPC.Start(m_pIPCClient, m_DeviceID))
                {
                    QEDebug.Log.Error($"IPC client start failed. path={m_DeviceID}");
                    m_pIPCClient.UnbindServiceConnectionListener(this);
                    m_pIPCClient = null;
                    return false;
                }

                m_OfflineProp.Bind(OnProductOffline);
                m_OfflineProp.Register(m_IPC);
                Register(m_IPC);

                return true;
            }

            /// <summary>Unsubscribe OSC indication + offline props and stop IPC.</summary>
            public void Stop()
            {
                if (m_pIPCClient != null)
                {
                    m_pIPCClient.UnbindServiceConnectionListener(this);

                    Unregister(m_IPC);
                    m_OfflineProp.Unregister(m_IPC);

                    m_IPC.Stop();
                    m_pIPCClient = null;
                }
            }

            private void OnProductOffline() => m_Listener.OnProductOffline();
        }
    }
}
