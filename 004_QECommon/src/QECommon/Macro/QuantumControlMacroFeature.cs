/*
 * Carries macro start and stop operations from a Service to a Client over IPC, using a shared
 * operate property on one fixed path. The Service registers the property and calls Set from
 * Operate, and the Client binds OnMacroOperateChanged to its side, which starts or stops items on
 * a MacroItemRunner. Each side must be started once with an IPC object and stopped before it is
 * collected, which the finalizers verify. A failed Start undoes its registration and clears the
 * stored IPC reference so Start can be called again.
 */
using System;

namespace QECommon.Macro
{
    public class QuantumControlMacroFeature
    {
        /// <summary>
        /// Service and Client both start on this path, so they must agree for operations to reach
        /// the client.
        /// </summary>
        private const string IPC_PATH = "QE_OSC_MACRO";

        // Service implementation
        public class Service
        {
            private QEIPC.Service? m_pIPCService;
            private readonly ServiceIPC m_IPC = new();
            private readonly OSCMacroItemOperateProp.Service m_ItemOperateProp = new();

            /// <summary>
            /// Fails verification if the object is collected while still holding an IPC service,
            /// meaning Stop was never called after a successful Start.
            /// </summary>
            ~Service()
            {
                QEDebug.QE.Verify(m_pIPCService is null);
            }

            public Boolean Start(QEIPC.Service ipcService)
            {
                // Calling Start again without a Stop in between fails this verification.
                QEDebug.QE.Verify(m_pIPCService is null);
                m_pIPCService = ipcService;

                m_ItemOperateProp.Register(m_IPC);
                if (!m_IPC.Start(m_pIPCService, IPC_PATH))
                {
                    QEDebug.Log.Error("IPC service start failed. path=" + IPC_PATH);
                    m_pIPCService = null;
                    m_ItemOperateProp.Unregister();
                    return (false);
                }

                return (true);
            }

            public void Stop()
            {
                // Stop does nothing when not started, so a second call has no effect.
                if (m_pIPCService is not null)
                {
                    m_IPC.Stop();
                    m_ItemOperateProp.Unregister();

                    m_pIPCService = null;
                }
            }

            public Boolean IsStarted()
            {
                // Reports the IPC object's state rather than whether an IPC service is stored.
                return (m_IPC.IsStarted());
            }

            /// <summary>
            /// The Client side handles the operation in OnMacroOperateChanged.
            /// </summary>
            public void Operate(MacroOperateType type, in MACRO_ITEM item)
            {
                MACRO_ITEM_OPERATE op = new(type, item);
                m_ItemOperateProp.Set(in op);
            }
        }

        // Client implementation
        public class Client
        {
            private QEIPC.Client? m_pIPCClient;

            private ClientIPC m_IPC = new();
            private readonly OSCMacroItemOperateProp.Client m_ItemOperateProp = new();
            private readonly MacroItemRunner m_MacroItemRunner = new();

            ~Client()
            {
                QEDebug.QE.Verify(m_pIPCClient is null);
            }

            public Boolean Start(QEIPC.Client ipcClient)
            {
                QEDebug.QE.Verify(m_pIPCClient is null);
                m_pIPCClient = ipcClient;

                // The callback is bound and the property registered before the IPC starts, and the
                // failure path unregisters and unbinds in reverse order.
                m_ItemOperateProp.Bind(OnMacroOperateChanged);
                m_ItemOperateProp.Register(m_IPC);
                if (!m_IPC.Start(m_pIPCClient, IPC_PATH))
                {
                    QEDebug.Log.Error("IPC client start failed. path=" + IPC_PATH);
                    m_pIPCClient = null;
                    m_ItemOperateProp.Unregister(m_IPC);
                    m_ItemOperateProp.Unbind();
                    return (false);
                }

                return (true);
            }

            public void Stop()
            {
                if (m_pIPCClient is null)
                {
                    return;
                }

                m_IPC.Stop();
                m_ItemOperateProp.Unregister(m_IPC);
                m_ItemOperateProp.Unbind();
                m_pIPCClient = null;

                // The runner is stopped only after the IPC side is torn down and the callback
                // unbound.
                m_MacroItemRunner.Stop(string.Empty);
            }

            public Boolean IsStarted()
            {
                return (m_IPC.IsStarted());
            }

            private void OnMacroOperateChanged(in MACRO_ITEM_OPERATE op)
            {
                QEDebug.Log.Info("Macro operation changed. Type=" + op.Type + ", Name=" + op.Item.Name);
                // Types other than START and STOP are logged but otherwise ignored.
                switch (op.Type)
                {
                    case MacroOperateType.START:
                        m_MacroItemRunner.Start(op.Item);
                        break;

                    case MacroOperateType.STOP:
                        m_MacroItemRunner.Stop(op.Item.Name);
                        break;
                }
            }
        }
    }
}
