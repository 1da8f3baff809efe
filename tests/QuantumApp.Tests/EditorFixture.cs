using MacroEditorExample;
using QECommon;
using QEMISC;
using QEService;
using Xunit;

namespace QuantumApp.Tests;

/// <summary>
/// Starts the service in-process as its program does (Service.Initialize, then Service.Start), then
/// the app with its macro page open, connected to it.
/// </summary>
public sealed class EditorFixture : IDisposable, IServicePowerEventListener
{
    private Service m_Service;

    public EditorHost Editor { get; }

    public EditorFixture()
    {
        StartService();
        Editor = new EditorHost();
        Editor.OpenMacroPage();
    }

    private void StartService()
    {
        m_Service = new Service();
        Assert.Equal(Service.ProgramExitCode.SUCCESS, m_Service.Initialize());
        Assert.Equal(Service.ProgramExitCode.SUCCESS, m_Service.Start(this));
    }

    private void StopService()
    {
        m_Service.Stop();
        m_Service.Uninitialize();
    }

    /// <summary>Stops the service and starts it again, as a restart of its program does.</summary>
    public void RestartService()
    {
        StopService();
        StartService();
    }

    /// <summary>The macro list as the service hands it to a second client, once it satisfies the condition.</summary>
    public (List<MACRO_ITEM> items, string selected) ServiceList(Func<List<MACRO_ITEM>, bool> condition)
    {
        var (items, selected, satisfied) = Editor.ServiceList(condition);
        Assert.True(satisfied, "the service's list never showed the change");
        return (items, selected);
    }

    public void Register(Action<QEPowerState> onPowerStateChanged)
    {
    }

    public void Unregister(Action<QEPowerState> onPowerStateChanged)
    {
    }

    public void Dispose()
    {
        ((IWindow)Editor.Window).Destroying();
        StopService();
    }
}
