using MacroEditorExample;
using QEClient;
using QECommon;
using QEService;
using Xunit;

namespace QuantumApp.Tests;

/// <summary>
/// Starts the service's macro job in-process, as the service joins it (its macro profile, its IPC
/// service on the port that the shared config publishes, MacroService registered and started on it),
/// then the app with its macro page open, connected to it.
/// </summary>
public sealed class EditorFixture : IDisposable, IConfigListener
{
    private readonly QEConfig.Service m_Config = new();
    private readonly QEIPC.Service m_IPCService = new();
    private readonly MacroService m_MacroService = new();

    public EditorHost Editor { get; }

    public EditorFixture()
    {
        string logFolder = Path.Combine(Path.GetTempPath(), "QuantumApp.Tests");
        Directory.CreateDirectory(logFolder);
        QEDebug.Log.Initialize(Path.Combine(logFolder, "service.log"), "QuantumService");
        Assert.True(QESHM.Global.Initialize(Path.Combine(logFolder, "shm.log")));
        Assert.True(QEIPC.Global.Initialize(Path.Combine(logFolder, "ipc.log")));
        Assert.True(m_Config.Initialize());
        ushort port = m_Config.IPCPort;
        Assert.True(m_IPCService.Create(ref port));
        m_Config.IPCPort = port;
        Assert.True(m_MacroService.Register(new DeviceProfile()));
        Assert.True(m_MacroService.Start(m_IPCService));

        Editor = new EditorHost();
        Editor.OpenMacroPage();
    }

    /// <summary>
    /// The macro list as the service hands it to a second client, once it satisfies the condition;
    /// and the macro that client selected.
    /// </summary>
    public (List<MACRO_ITEM> items, string selected) ServiceList(Func<List<MACRO_ITEM>, bool> condition)
    {
        var ipc = new QEIPC.Client();
        var client = new MacroClient();
        var config = new QEConfig.Client();
        config.Initialize();
        try
        {
            Assert.True(config.Start(this));
            Assert.True(ipc.Create(config.IPCPort, Guid.NewGuid().ToString("N")[..16], "QE_APP_TEST", true));
            Assert.True(client.Start(ipc));
            var viewModel = client.GetEditPageViewModel();
            Assert.True(Editor.WaitFor(() => condition(viewModel.MacrosData)), "the service's list never showed the change");
            return (viewModel.MacrosData.ToList(), viewModel.SelectedMacroName);
        }
        finally
        {
            client.Stop();
            ipc.Destroy();
            config.Stop();
            config.Uninitialize();
        }
    }

    public void OnIPCPortChanged(ushort ipcPort)
    {
    }

    public void Dispose()
    {
        ((IWindow)Editor.Window).Destroying();
        m_MacroService.Stop(m_IPCService);
        m_MacroService.Unregister();
        m_IPCService.Destroy();
        m_Config.Uninitialize();
    }
}
