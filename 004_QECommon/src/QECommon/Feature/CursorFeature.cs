/*
 * Service keeps one flag fed by IsCursorModifiedProp messages and, when any client disconnects
 * while the flag is set, clears it and fires CursorResetNotifyProp; OSCClient receives that notify
 * and reloads the system cursors through SystemParametersInfoW. Both sides must use IPC_PATH to
 * meet. Each side registers its property before starting IPC and, if the start fails, undoes that
 * registration in reverse order.
 */
#define QE_DEBUG_L1
using QEDebug;

namespace QECommon.Feature
{
    /// <summary>
    /// Cursor feature. A client that changes the system cursor tells the service so; when a client leaves while the
    /// cursor is changed, the service asks the overlay program, which runs in the user's session, to reset it.
    /// </summary>
    public class CursorFeature
    {
        private const string IPC_PATH = "QE_CURSOR";

        public class Service : QEIPC.IClientConnectionListener
        {
            private readonly ServiceIPC m_IPC = new ServiceIPC();
            private readonly IsCursorModifiedProp.Service m_IsCursorModifiedProp = new IsCursorModifiedProp.Service();
            private readonly CursorResetNotifyProp.Service m_CursorResetNotifyProp = new CursorResetNotifyProp.Service();
            /// <summary>
            /// One flag serves all clients; it is volatile so that a write in the IPC callback is
            /// visible to the disconnect handler if the two run on different threads.
            /// </summary>
            private volatile bool m_bModified;

            public bool Start(QEIPC.Service ipcService)
            {
                m_IsCursorModifiedProp.Register(m_IPC, OnCursorModified);
                m_CursorResetNotifyProp.Register(m_IPC);
                if (!m_IPC.Start(ipcService, IPC_PATH))
                {
                    Log.Error("IPC service start failed. path=" + IPC_PATH);
                    m_CursorResetNotifyProp.Unregister();
                    m_IsCursorModifiedProp.Unregister(m_IPC);
                    return false;
                }

                // Bound only after IPC starts, so a failed Start leaves no listener.
                ipcService.BindClientConnectionListener(this);
                return true;
            }

            public void Stop(QEIPC.Service ipcService)
            {
                // Returns when IPC never started, so a second call, or a call after a failed
                // Start, does nothing.
                if (!m_IPC.IsStarted())
                {
                    return;
                }

                // Unbinding first keeps a disconnect during teardown from firing a reset.
                ipcService.UnbindClientConnectionListener(this);
                m_IPC.Stop();
                m_CursorResetNotifyProp.Unregister();
                m_IsCursorModifiedProp.Unregister(m_IPC);
            }

            private void OnCursorModified(in byte value)
            {
                // The latest value from any client overwrites the flag.
                m_bModified = BYTE.Convert(value);
            }

            public void OnClientConnected(string id, string info)
            {
            }

            public void OnClientDisconnected(string id, string info)
            {
                // The client id is not checked, so any client's departure resets a cursor that
                // another client changed.
                if (m_bModified)
                {
                    m_bModified = false;
                    Log.Info($"Client {id} left with the cursor changed, reset it.");
                    m_CursorResetNotifyProp.Execute();
                }
            }
        }

        /// <summary>
        /// The overlay program's side: resets the system cursor when the service asks.
        /// </summary>
        public class OSCClient
        {
            private const uint SPI_SETCURSORS = 0x0057;

            [System.Runtime.InteropServices.DllImport("user32")]
            private static extern int SystemParametersInfoW(uint uiAction, uint uiParam, IntPtr pvParam, uint fWinIni);

            private readonly ClientIPC m_IPC = new ClientIPC();
            private readonly CursorResetNotifyProp.Client m_CursorResetNotifyProp = new CursorResetNotifyProp.Client();

            public bool Register(QEIPC.Client ipcClient)
            {
                // The handler is bound before IPC starts, so a notify that comes at once finds it
                // in place.
                m_CursorResetNotifyProp.Bind(OnCursorReset);
                m_CursorResetNotifyProp.Register(m_IPC);
                if (!m_IPC.Start(ipcClient, IPC_PATH))
                {
                    Log.Error("IPC client start failed. path=" + IPC_PATH);
                    m_CursorResetNotifyProp.Unregister(m_IPC);
                    m_CursorResetNotifyProp.Unbind();
                    return false;
                }

                return true;
            }

            public void Unregister(QEIPC.Client ipcClient)
            {
                if (!m_IPC.IsStarted())
                {
                    return;
                }

                m_IPC.Stop();
                m_CursorResetNotifyProp.Unregister(m_IPC);
                m_CursorResetNotifyProp.Unbind();
            }

            private void OnCursorReset()
            {
                // SPI_SETCURSORS with zero flags reloads the system cursors without writing the
                // user profile or broadcasting; a zero return means failure.
                if (SystemParametersInfoW(SPI_SETCURSORS, 0, IntPtr.Zero, 0) == 0)
                {
                    Log.Error("Reset the system cursor failed.");
                }
            }
        }
    }
}
