/*
 * Carries the PC power state from the client process to the service process over one IPC channel
 * named by IPC_PATH. The client creates a PowerStateListener whose callback writes each new state
 * into PCPowerStateProp. Each time ServiceConnectedProp changes, the client also resends the
 * listener's current state, so a service that connects later still receives it. The service
 * registers both props, starts its IPC, and passes each reported eState to the callback given to
 * Start. On both sides Start verifies that the object is not already started, and Stop does
 * nothing unless Start succeeded.
 */
using QEDebug;
using QEMISC;

namespace QECommon.Feature
{
    /// <summary>
    /// OSC power state listen feature. Client side runs PowerStateListener and forwards transitions over IPC.
    /// Service side triggers the onPowerStateChanged callback with the latest client state.
    /// </summary>
    public class OSCPowerStateListenFeature
    {
        /// <summary>
        /// Both Service and Client start their IPC on this same path, which is what pairs the two
        /// sides.
        /// </summary>
        private const string IPC_PATH = "QE_OSC_POWER_STATE_LISTEN";

        /// <summary>
        /// Service side.
        /// </summary>
        public class Service : IPropListened<PCPowerStateProp, POWER_STATE>
        {
            private readonly ServiceIPC m_IPC = new ServiceIPC();
            private readonly PCPowerStateProp.Service m_PCPowerStateProp = new PCPowerStateProp.Service();
            private readonly ServiceConnectedProp.Service m_ServiceConnectedProp = new ServiceConnectedProp.Service();
            /// <summary>
            /// Non-null only after a successful Start; Stop uses it as the started flag.
            /// </summary>
            private QEIPC.Service? m_pIPCService;
            private System.Action<QEPowerState>? m_pOnPowerStateChanged;

            /// <summary>
            /// Start the service-side listener. onPowerStateChanged is invoked each time the client reports a new state.
            /// </summary>
            public bool Start(QEIPC.Service ipcService, System.Action<QEPowerState> onPowerStateChanged)
            {
                QEDebug.QE.Verify(m_pIPCService == null);
                QEDebug.QE.Verify(m_pOnPowerStateChanged == null);
                m_pIPCService = ipcService;
                m_pOnPowerStateChanged = onPowerStateChanged;

                // Props are registered before the IPC starts. If the start fails, both are
                // unregistered and the fields cleared, so Start can be called again.
                m_PCPowerStateProp.Register(m_IPC, this);
                m_ServiceConnectedProp.Register(m_IPC, null, 0);

                if (!m_IPC.Start(m_pIPCService, IPC_PATH))
                {
                    QEDebug.Log.Error($"IPC service start failed. path={IPC_PATH}");
                    m_ServiceConnectedProp.Unregister(m_IPC);
                    m_PCPowerStateProp.Unregister(m_IPC);
                    m_pOnPowerStateChanged = null;
                    m_pIPCService = null;
                    return false;
                }

                return true;
            }

            /// <summary>
            /// Stop the service-side listener.
            /// </summary>
            public void Stop()
            {
                // Stop unregisters the connected prop, stops the IPC, and only then unregisters
                // the power state prop.
                if (m_pIPCService != null)
                {
                    m_ServiceConnectedProp.Unregister(m_IPC);
                    m_IPC.Stop();
                    m_PCPowerStateProp.Unregister(m_IPC);
                    m_pOnPowerStateChanged = null;
                    m_pIPCService = null;
                }
            }

            // ilink paired
            public void OnChanged(in POWER_STATE value)
                => m_pOnPowerStateChanged?.Invoke(value.eState);
        }

        /// <summary>
        /// Client side.
        /// </summary>
        public class Client : IPropListened<ServiceConnectedProp, byte>
        {
            private readonly ClientIPC m_IPC = new ClientIPC();
            private readonly PCPowerStateProp.Client m_PCPowerStateProp = new PCPowerStateProp.Client();
            private readonly ServiceConnectedProp.Client m_ServiceConnectedProp = new ServiceConnectedProp.Client();
            private readonly QEMISC.PowerStateListener m_PowerStateListener = new QEMISC.PowerStateListener();
            /// <summary>
            /// Non-null only after a successful Start; Stop uses it as the started flag.
            /// </summary>
            private QEIPC.Client? m_pIPCClient;

            /// <summary>
            /// Start the client-side kernel listener and IPC.
            /// </summary>
            public bool Start(QEIPC.Client ipcClient)
            {
                QEDebug.QE.Verify(m_pIPCClient == null);
                QEDebug.QE.Verify(ipcClient != null);
                m_pIPCClient = ipcClient;

                // The listener is created before the IPC starts, so an IPC failure must destroy it
                // again.
                if (!m_PowerStateListener.Create(OnPowerStateChanged))
                {
                    QEDebug.Log.Error("Failed to create ScreenCap device for Ambient Light.");
                    m_pIPCClient = null;
                    return false;
                }

                if (!m_IPC.Start(m_pIPCClient, IPC_PATH))
                {
                    QEDebug.Log.Error($"IPC client start failed. path={IPC_PATH}");
                    m_PowerStateListener.Destroy();
                    m_pIPCClient = null;
                    return false;
                }

                // The subscription is made only after the IPC is running.
                m_ServiceConnectedProp.Subscribe(m_IPC, this);
                return true;
            }

            /// <summary>
            /// Stop the client-side kernel listener and IPC.
            /// </summary>
            public void Stop()
            {
                if (m_pIPCClient != null)
                {
                    m_ServiceConnectedProp.Unsubscribe(m_IPC);

                    m_IPC.Stop();

                    m_PowerStateListener.Destroy();
                    m_pIPCClient = null;
                }
            }

            // ilink paired
            public void OnChanged(in byte value)
            {
                // Reads the listener's current state instead of a cached value, so the service
                // receives the latest state whenever the connected prop changes.
                m_PCPowerStateProp.Set(m_IPC, new POWER_STATE() { eState = m_PowerStateListener.GetCurrentPowerState() });
            }

            /// <summary>
            /// Listener callback that sends each transition to the service as it happens.
            /// </summary>
            private void OnPowerStateChanged(QEPowerState eState)
            {
                m_PCPowerStateProp.Set(m_IPC, new POWER_STATE() { eState = eState });
            }
        }
    }
}
