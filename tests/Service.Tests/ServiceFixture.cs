using System.Runtime.InteropServices;
using QECommon;
using QEMISC;
using QEService;
using Xunit;

namespace Service.Tests;

[CollectionDefinition("Service")]
public sealed class ServiceCollection : ICollectionFixture<ServiceFixture>
{
}

/// <summary>
/// The service started in-process as its program starts it (Initialize, then Start with a power-event
/// listener; Stop and Uninitialize at the end), with a shared-memory scope, a temp folder and a device
/// list of its own. Tests add and remove device list lines and connect clients to it on 127.0.0.1.
/// </summary>
public sealed class ServiceFixture : IDisposable, IServicePowerEventListener, IConfigListener
{
    [DllImport("libc")]
    private static extern int setenv(string name, string value, int overwrite);

    private readonly QEService.Service m_Service = new();
    private readonly object m_ListLock = new();
    private Action<QEPowerState>? m_pOnPowerStateChanged;

    /// <summary>The folder of this run: TMPDIR (with the service's log folder) and the device list.</summary>
    public string Folder { get; }

    /// <summary>The device list file that QE_DEVICE_LIST names (format: README, "The device list").</summary>
    public string DeviceListPath { get; }

    /// <summary>The service's log file.</summary>
    public string LogPath => Path.Combine(Folder, "tmp", "QuantumENGINE", "QuantumServer.log");

    public ServiceFixture()
    {
        Folder = Directory.CreateTempSubdirectory("Service.Tests").FullName;
        DeviceListPath = Path.Combine(Folder, "devices.txt");
        File.WriteAllText(DeviceListPath, "");
        Directory.CreateDirectory(Path.Combine(Folder, "tmp"));
        // The native stand-ins read these from the process environment, .NET from its own copy: set both.
        SetEnvironment("QE_SHM_SCOPE", (Environment.GetEnvironmentVariable("QE_SHM_SCOPE") ?? "") + "ServiceTests");
        SetEnvironment("TMPDIR", Path.Combine(Folder, "tmp"));
        SetEnvironment("QE_DEVICE_LIST", DeviceListPath);
        SetEnvironment("QE_SERVICE_DATA_ROOT", Path.Combine(Folder, "data"));

        QEService.Service.ProgramExitCode exitCode = m_Service.Initialize();
        Assert.Equal(QEService.Service.ProgramExitCode.SUCCESS, exitCode);
        exitCode = m_Service.Start(this);
        if (exitCode != QEService.Service.ProgramExitCode.SUCCESS)
        {
            m_Service.Uninitialize();
        }
        Assert.Equal(QEService.Service.ProgramExitCode.SUCCESS, exitCode);
    }

    internal static void SetEnvironment(string name, string value)
    {
        Environment.SetEnvironmentVariable(name, value);
        Assert.Equal(0, setenv(name, value, 1));
    }

    /// <summary>Adds a line to the device list (the stand-ins see it within about 50 ms).</summary>
    public void AddDevice(string line)
    {
        lock (m_ListLock)
        {
            File.AppendAllText(DeviceListPath, line + "\n");
        }
    }

    /// <summary>Removes the device list lines that hold the given path (the device leaves).</summary>
    public void RemoveDevice(string path)
    {
        lock (m_ListLock)
        {
            var lines = File.ReadAllLines(DeviceListPath)
                .Where(l => !l.Split(' ', '\t', StringSplitOptions.RemoveEmptyEntries).Contains(path));
            File.WriteAllText(DeviceListPath, string.Concat(lines.Select(l => l + "\n")));
        }
    }

    /// <summary>
    /// A client of the service as the program's clients make one: the port read from the shared config,
    /// then registered on 127.0.0.1. The caller destroys it.
    /// </summary>
    public QEIPC.Client Connect(string info = "QE_SERVICE_TEST")
    {
        var config = new QEConfig.Client();
        config.Initialize();
        try
        {
            Assert.True(config.Start(this));
            var client = new QEIPC.Client();
            Assert.True(client.Create(config.IPCPort, Guid.NewGuid().ToString("N")[..16], info, true));
            return client;
        }
        finally
        {
            config.Stop();
            config.Uninitialize();
        }
    }

    /// <summary>Waits until the condition holds, at most the timeout.</summary>
    public static bool WaitFor(Func<bool> condition, int timeoutMs = 5000)
    {
        var until = DateTime.UtcNow.AddMilliseconds(timeoutMs);
        while (!condition())
        {
            if (DateTime.UtcNow > until)
            {
                return false;
            }
            Thread.Sleep(20);
        }
        return true;
    }

    public void Register(Action<QEPowerState> onPowerStateChanged)
    {
        m_pOnPowerStateChanged += onPowerStateChanged;
    }

    public void Unregister(Action<QEPowerState> onPowerStateChanged)
    {
        m_pOnPowerStateChanged -= onPowerStateChanged;
    }

    public void OnIPCPortChanged(ushort ipcPort)
    {
    }

    public void Dispose()
    {
        m_Service.Stop();
        m_Service.Uninitialize();
    }
}
