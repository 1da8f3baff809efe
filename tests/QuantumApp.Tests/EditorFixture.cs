using MacroEditorExample;
using QECommon;
using QEMISC;
using QEService;
using Xunit;

// One service at a time in this process: the test classes run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace QuantumApp.Tests;

/// <summary>
/// Starts the service in-process as its program does (Service.Initialize, then Service.Start), on a
/// data folder of its own.
/// </summary>
public class ServiceFixture : IDisposable, IServicePowerEventListener
{
    private Service m_Service;

    public ServiceFixture()
    {
        Environment.SetEnvironmentVariable("QE_SERVICE_DATA_ROOT", Directory.CreateTempSubdirectory("QuantumApp.Tests").FullName);
        StartService();
    }

    private void StartService()
    {
        m_Service = new Service();
        Assert.Equal(Service.ProgramExitCode.SUCCESS, m_Service.Initialize());
        Assert.Equal(Service.ProgramExitCode.SUCCESS, m_Service.Start(this));
    }

    /// <summary>Stops the service and starts it again, as a restart of its program does.</summary>
    public void RestartService()
    {
        m_Service.Stop();
        m_Service.Uninitialize();
        StartService();
    }

    /// <summary>Waits until the condition holds, at most five seconds.</summary>
    public static bool WaitFor(Func<bool> condition)
    {
        var end = DateTime.UtcNow.AddSeconds(5);
        while (!condition() && DateTime.UtcNow < end)
            Thread.Sleep(20);
        return condition();
    }

    public void Register(Action<QEPowerState> onPowerStateChanged)
    {
    }

    public void Unregister(Action<QEPowerState> onPowerStateChanged)
    {
    }

    public virtual void Dispose()
    {
        m_Service.Stop();
        m_Service.Uninitialize();
    }
}

/// <summary>The service, then the app with its macro page open, connected to it.</summary>
public sealed class EditorFixture : ServiceFixture
{
    public EditorHost Editor { get; }

    public EditorFixture()
    {
        Editor = new EditorHost();
        Editor.OpenMacroPage();
    }

    /// <summary>The macro list as the service hands it to a second client, once it satisfies the condition.</summary>
    public (List<MACRO_ITEM> items, string selected) ServiceList(Func<List<MACRO_ITEM>, bool> condition)
    {
        var (items, selected, satisfied) = Editor.ServiceList(condition);
        Assert.True(satisfied, "the service's list never showed the change");
        return (items, selected);
    }

    public override void Dispose()
    {
        ((IWindow)Editor.Window).Destroying();
        base.Dispose();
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

    public MacroChannel()
    {
        m_Client = EditorHost.Connect("QE_MACRO_TEST");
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
