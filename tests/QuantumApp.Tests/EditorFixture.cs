using MacroEditorExample;
using QECommon;
using QEMISC;
using QEService;
using Xunit;

namespace QuantumApp.Tests;

[CollectionDefinition("Service")]
public sealed class ServiceCollection : ICollectionFixture<EditorFixture>
{
}

/// <summary>
/// Starts the service in-process as its program does (Service.Initialize, then Service.Start), then
/// the app with its macro page open, connected to it.
/// </summary>
public sealed class EditorFixture : IDisposable, IServicePowerEventListener
{
    private Service m_Service;
    private readonly HashSet<string> m_StoredMacros;

    public EditorHost Editor { get; }

    public EditorFixture()
    {
        Environment.SetEnvironmentVariable("QE_SERVICE_DATA_ROOT", Directory.CreateTempSubdirectory("QuantumApp.Tests").FullName);
        StartService();
        Editor = new EditorHost();
        Editor.OpenMacroPage();
        using var channel = new MacroChannel(Editor);
        m_StoredMacros = channel.StoredItems().Select(m => m.Name).ToHashSet();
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
        // The service keeps its macros: the macros of this run go again.
        using (var channel = new MacroChannel(Editor))
        {
            foreach (var item in channel.StoredItems().Where(m => !m_StoredMacros.Contains(m.Name)))
                channel.Item(MacroOperateType.DELETE, item);
            Editor.WaitFor(() => channel.StoredItems().All(m => m_StoredMacros.Contains(m.Name)));
        }
        ((IWindow)Editor.Window).Destroying();
        StopService();
    }
}

/// <summary>A client of the service's QE_MACRO channel, subscribed to the macro list and tree.</summary>
public sealed class MacroChannel : IDisposable
{
    private sealed class Subscriber<P, T> : IPropListListened<P, T> where T : struct
    {
        public void OnChanged(in T[] valueList)
        {
        }
    }

    private readonly QEIPC.Client m_Client;
    private readonly ClientIPC m_IPC = new();
    public readonly MacroItemListProp.Client Items = new();
    public readonly MacroTreeNodeListProp.Client Nodes = new();
    private readonly MacroItemOperateProp.Client m_ItemOperate = new();
    private readonly MacroNodeOperateProp.Client m_NodeOperate = new();

    public MacroChannel(EditorHost editor)
    {
        m_Client = editor.Connect("QE_MACRO_TEST");
        Assert.True(m_IPC.Start(m_Client, "QE_MACRO"));
        Assert.True(Items.Subscribe(m_IPC, new Subscriber<MacroItemListProp, MACRO_ITEM>()));
        Assert.True(Nodes.Subscribe(m_IPC, new Subscriber<MacroTreeNodeListProp, MACRO_TREE_NODE>()));
    }

    public void Item(MacroOperateType type, MACRO_ITEM item) => m_ItemOperate.Set(m_IPC, new MACRO_ITEM_OPERATE { Type = type, Item = item });

    public void Node(MacroNodeOperateType type, MACRO_TREE_NODE node, string relativeId = "") =>
        m_NodeOperate.Set(m_IPC, new MACRO_NODE_OPERATE { Type = type, Node = node, ParentId = "", RelativeNodeId = relativeId });

    /// <summary>The service's list, asked for and waited on.</summary>
    public MACRO_ITEM[] StoredItems()
    {
        MACRO_ITEM[] items = [];
        Assert.True(Items.GetSync(m_IPC, ref items, 2000));
        return items;
    }

    public MACRO_TREE_NODE? Folder(string id) => Nodes.Get().Where(n => n.Id == id).Select(n => (MACRO_TREE_NODE?)n).FirstOrDefault();

    public void Dispose()
    {
        Items.Unsubscribe(m_IPC);
        Nodes.Unsubscribe(m_IPC);
        m_IPC.Stop();
        m_Client.Destroy();
    }
}
