/*
 * Owns the config client, IPC client and macro client for the app's whole lifetime and ties them
 * to app events. OnStart sets up the log, shared memory and IPC logging in that order. Each step
 * runs only if the one before it succeeded, so any failure logs an error and leaves the app
 * unconnected. Once the config client has started, Connect opens the IPC client on the configured
 * port and hands it to the macro client. Disconnect undoes this in reverse: macro client first,
 * then IPC, then optionally config.
 */
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using QEClient;
using QECommon;

namespace QuantumApp
{
    /// <summary>
    /// The app: one window showing the main page. At start it connects the macro client to the
    /// service (the port comes from the service's shared config), and stops it when the window
    /// closes.
    /// </summary>
    public class App : Application, IConfigListener
    {
        private readonly QEConfig.Client m_Config = new QEConfig.Client();
        private readonly QEIPC.Client m_IPCClient = new QEIPC.Client();
        private readonly MacroClient m_MacroClient = new MacroClient();

        public App()
        {
            Resources.Add(nameof(QEConverter.InverseBool), new QEConverter.InverseBool());
            // Initialized here, before CreateWindow passes the same instance to MainPage.
            m_MacroClient.Initialize();
        }

        public MacroClient MacroClient => m_MacroClient;

        protected override Window CreateWindow(IActivationState activationState)
        {
            var window = new Window(new MainPage(m_MacroClient)) { Title = "Quantum" };
            // Closing the window runs the full Disconnect, which also stops and uninitializes the
            // config client.
            window.Destroying += (_, _) => Disconnect();
            return window;
        }

        protected override void OnStart()
        {
            string logFolder = UtilPath.GetLogFolder();
            if (!QEDebug.Log.Initialize(Path.Combine(logFolder, "QuantumApp.log"), "QuantumApp", QEDebug.Log.OutputType.ONLY_FILE, 5 * 1024 * 1024))
            {
                QEDebug.Log.Error("QuantumApp log initialize failed!");
            }
            else if (!QESHM.Global.Initialize(Path.Combine(logFolder, "QuantumAppSHM.log")))
            {
                QEDebug.Log.Error("QE SHM initialize failed!");
            }
            else if (!QEIPC.Global.Initialize(Path.Combine(logFolder, "QuantumAppIPC.log")))
            {
                QEDebug.Log.Error("QE ipc log initialize failed!");
            }
            else
            {
                m_Config.Initialize();
                // This object is passed as the listener, so port changes arrive in
                // OnIPCPortChanged.
                if (!m_Config.Start(this))
                {
                    QEDebug.Log.Error("QE client config start failed!");
                }
                else
                {
                    Connect();
                }
            }
        }

        public void OnIPCPortChanged(ushort ipcPort)
        {
            // The service restarted on another port: the client reconnects there.
            Dispatcher.Dispatch(() =>
            {
                // Passes false so the config client, which reports port changes, keeps running.
                // Connect then reads the new port from m_Config.IPCPort.
                Disconnect(false);
                Connect();
            });
        }

        private void Connect()
        {
            // The process id is written as 16 upper-case hex digits; for example, process id 4660
            // gives "0000000000001234".
            if (!m_IPCClient.Create(m_Config.IPCPort, Environment.ProcessId.ToString("X16"), IPCPath.APPLICATION_IPC_PATH, true))
            {
                QEDebug.Log.Error($"IPC client create failed. {m_Config.IPCPort}");
            }
            else if (!m_MacroClient.Start(m_IPCClient))
            {
                // A failed macro start destroys the IPC client again, so IsCreated is false and a
                // later Connect can create it afresh.
                m_IPCClient.Destroy();
            }
        }

        private void Disconnect(bool bStopConfig = true)
        {
            // The macro client stops before the IPC client it uses is destroyed.
            m_MacroClient.Stop();
            if (m_IPCClient.IsCreated())
            {
                m_IPCClient.Destroy();
            }
            if (bStopConfig && m_Config.IsStarted())
            {
                m_Config.Stop();
                m_Config.Uninitialize();
            }
        }
    }
}
