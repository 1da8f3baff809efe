/*
 * Runs the service from the console. Setup goes Initialize, power listener, Start, then the
 * console loop; shutdown goes Stop, Destroy and Uninitialize, in reverse order. ServiceHost is the
 * power event source handed to Start, and states from the listener go to every delegate registered
 * with it.
 */
using QEMISC;
using QEService;

namespace QuantumService
{
    /// <summary>
    /// The service's start: initializes and starts QEService.Service, reads the console until "exit",
    /// then stops it. It hears the PC's power state and hands it to the service's listeners.
    /// </summary>
    internal class ServiceHost : IServicePowerEventListener
    {
        private readonly PowerStateListener m_PowerStateListener = new PowerStateListener();
        /// <summary>
        /// Guards the delegate, so Register, Unregister and the power callback can run on different
        /// threads.
        /// </summary>
        private readonly object m_Lock = new object();
        private Action<QEPowerState>? m_pOnPowerStateChanged;

        public void Register(Action<QEPowerState> onPowerStateChanged)
        {
            lock (m_Lock)
            {
                m_pOnPowerStateChanged += onPowerStateChanged;
            }
        }

        public void Unregister(Action<QEPowerState> onPowerStateChanged)
        {
            lock (m_Lock)
            {
                m_pOnPowerStateChanged -= onPowerStateChanged;
            }
        }

        private void OnPowerStateChanged(QEPowerState state)
        {
            Action<QEPowerState>? pOnPowerStateChanged;
            lock (m_Lock)
            {
                // The delegate is copied under the lock and invoked outside it, so slow handlers
                // don't hold up Register or Unregister on other threads.
                pOnPowerStateChanged = m_pOnPowerStateChanged;
            }
            pOnPowerStateChanged?.Invoke(state);
        }

        public static int Main(string[] args)
        {
            ServiceHost host = new ServiceHost();
            Service service = new Service();

            Service.ProgramExitCode exitCode = service.Initialize();
            // A failed Initialize returns its code as the process exit code, with nothing yet to
            // undo.
            if (exitCode != Service.ProgramExitCode.SUCCESS)
            {
                Console.Error.WriteLine($"Service initialize failed: {exitCode}");
                return (int)exitCode;
            }

            // A listener that fails to create is only logged; the service still starts, just
            // without power events.
            if (!host.m_PowerStateListener.Create(host.OnPowerStateChanged))
            {
                Console.Error.WriteLine("Power state listener create failed.");
            }

            exitCode = service.Start(host);
            if (exitCode != Service.ProgramExitCode.SUCCESS)
            {
                Console.Error.WriteLine($"Service start failed: {exitCode}");
                host.m_PowerStateListener.Destroy();
                service.Uninitialize();
                return (int)exitCode;
            }

            Console.WriteLine("Service started. Type \"exit\" to stop.");
            Program.Run(args);

            service.Stop();
            host.m_PowerStateListener.Destroy();
            service.Uninitialize();
            Console.WriteLine("Service stopped.");
            return (int)Service.ProgramExitCode.SUCCESS;
        }
    }
}
