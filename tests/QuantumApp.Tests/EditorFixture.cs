using System.Diagnostics;
using Xunit;
using MacroEditorExample;
using QEClient;
using QECommon;

namespace QuantumApp.Tests;

/// <summary>
/// Runs the service as its own process (from its build output, which the solution builds), then the app with its
/// macro page open, connected to it.
/// </summary>
public sealed class EditorFixture : IDisposable, IConfigListener
{
    private readonly Process m_Service;

    public EditorHost Editor { get; }

    public EditorFixture()
    {
        string output = AppContext.BaseDirectory;
        string serviceDll = Path.GetFullPath(Path.Combine(output, "../../../../../004_QECommon/service/bin",
            new DirectoryInfo(output).Parent!.Name, new DirectoryInfo(output).Name, "QuantumService.dll"));
        m_Service = Process.Start(new ProcessStartInfo("dotnet", $"\"{serviceDll}\"")
        {
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            WorkingDirectory = Path.GetDirectoryName(serviceDll)!,
        })!;
        var started = new ManualResetEventSlim();
        m_Service.OutputDataReceived += (_, e) =>
        {
            if (e.Data?.StartsWith("Service started") == true)
                started.Set();
        };
        m_Service.BeginOutputReadLine();
        if (!started.Wait(TimeSpan.FromSeconds(60)))
            throw new InvalidOperationException("the service did not start");

        Editor = new EditorHost();
        Editor.OpenMacroPage();
        Editor.WaitFor(() => Editor.ViewModel.MacrosData.Count > 0, 2000);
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
        m_Service.StandardInput.WriteLine("exit");
        if (!m_Service.WaitForExit(10000))
            m_Service.Kill();
    }
}
