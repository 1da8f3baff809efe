// Host's part for the macro editor: starts the app from MauiProgram on the host stand-in, opens its
// window and the macro page, and acts on the page as a user would (taps, buttons, text, keys).
using System.Reflection;
using ControlsExample;
using ELBELIA.Components.Maui.Controls;
using Microsoft.Extensions.DependencyInjection;
using QEClient;
using QECommon;
using QuantumApp;
using QuantumApp.Controls;
using QuantumApp.Macro;

namespace MacroEditorExample;

public sealed class EditorHost
{
    public Host Host { get; } = new();
    public App App { get; }
    public Window Window { get; }
    public MainPage MainPage { get; }
    public MacroEditPageView Page { get; private set; }
    public MacroEditPageViewModel ViewModel => App.MacroClient.GetEditPageViewModel();

    private HashSet<VisualElement> m_Loaded = new();
    private readonly SynchronizationContext m_Context;

    public EditorHost()
    {
        m_Context = new LoopContext(Host.Dispatcher);
        var mauiApp = MauiProgram.CreateMauiApp();
        App = (App)mauiApp.Services.GetRequiredService<IApplication>();
        Window = (Window)((IApplication)App).CreateWindow(new ActivationState(Host.Context));
        MainPage = (MainPage)Window.Page;
        Host.Show(MainPage, 1440, 900);
        // The platform reports the window as created: the app starts and connects to the service.
        ((IWindow)Window).Created();
        Run();
    }

    public void OpenMacroPage()
    {
        MainPage.OpenMacroEditor();
        Page = (MacroEditPageView)MainPage.RouterView.CurrentPage;
        Run();
    }

    private sealed class LoopContext(LoopDispatcher dispatcher) : SynchronizationContext
    {
        public override void Post(SendOrPostCallback d, object state) => dispatcher.Dispatch(() => d(state));
    }

    /// <summary>Runs the UI thread until the condition holds (or the time is out).</summary>
    public bool WaitFor(Func<bool> condition, int milliseconds = 5000)
    {
        var end = DateTime.UtcNow.AddMilliseconds(milliseconds);
        while (!condition())
        {
            if (DateTime.UtcNow > end)
                return false;
            Run(20);
        }
        return true;
    }

    /// <summary>
    /// The macro list as the service hands it to a second client, once it satisfies the condition (or
    /// the time is out); and the macro that client selected.
    /// </summary>
    public (List<MACRO_ITEM> items, string selected, bool satisfied) ServiceList(Func<List<MACRO_ITEM>, bool> condition)
    {
        var ipc = Connect("QE_MACRO_LIST");
        var client = new MacroClient();
        try
        {
            if (!client.Start(ipc))
                throw new InvalidOperationException("the macro channel did not start");
            var viewModel = client.GetEditPageViewModel();
            bool satisfied = WaitFor(() => condition(viewModel.MacrosData));
            return (viewModel.MacrosData.ToList(), viewModel.SelectedMacroName, satisfied);
        }
        finally
        {
            client.Stop();
            ipc.Destroy();
        }
    }

    /// <summary>A client of the service on the port that the shared config publishes; the caller destroys it.</summary>
    public static QEIPC.Client Connect(string info)
    {
        var ipc = new QEIPC.Client();
        var config = new QEConfig.Client();
        config.Initialize();
        try
        {
            if (!config.Start(new PortListener()) || !ipc.Create(config.IPCPort, Guid.NewGuid().ToString("N")[..16], info, true))
                throw new InvalidOperationException("no service to connect to");
            return ipc;
        }
        finally
        {
            config.Stop();
            config.Uninitialize();
        }
    }

    private sealed class PortListener : IConfigListener
    {
        public void OnIPCPortChanged(ushort ipcPort)
        {
        }
    }

    /// <summary>The rows of the macro list, made from its item template as the platform list does.</summary>
    public List<MacroItemView> Rows()
    {
        var list = Page.FindByName<HMCollectionView>("MacroItemList");
        foreach (var old in ((IElementController)list).LogicalChildren.ToList())
            list.RemoveLogicalChild(old);
        var rows = new List<MacroItemView>();
        foreach (var item in (IEnumerable<MacroItemModel>)list.ItemsSource)
        {
            var row = (MacroItemView)list.ItemTemplate.CreateContent();
            row.BindingContext = item;
            list.AddLogicalChild(row);
            rows.Add(row);
        }
        Run();
        return rows;
    }

    public MacroItemView Row(string displayName) => Rows().Single(r => r.MacroDisplayName == displayName);

    public T Find<T>(Element root = null) where T : Element => Host.Find<T>(root ?? MainPage).Last();

    public void Tap(View view)
    {
        SynchronizationContext.SetSynchronizationContext(m_Context);
        Host.Tap(view);
        Run();
    }

    /// <summary>Runs the UI thread; then, as the platform does, the views that entered the window get
    /// Loaded and those that left it Unloaded.</summary>
    public void Run(int milliseconds = 50)
    {
        // The UI thread's synchronization context: awaits in handlers come back through the dispatcher.
        SynchronizationContext.SetSynchronizationContext(m_Context);
        Host.Run(milliseconds);
        var now = Host.Find<VisualElement>(MainPage).ToHashSet();
        foreach (var view in m_Loaded.Except(now))
            Send(view, "SendUnloaded");
        foreach (var view in now.Except(m_Loaded))
            Send(view, "SendLoaded");
        m_Loaded = now;
    }

    private static void Send(VisualElement view, string name) =>
        typeof(VisualElement).GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic, System.Type.EmptyTypes)!.Invoke(view, null);

    /// <summary>Clicks the button with this text inside the given view.</summary>
    public void Click(Element root, string text)
    {
        var button = Host.Find<Button>(root).First(b => b.Text == text && b.IsVisible);
        SynchronizationContext.SetSynchronizationContext(m_Context);
        ((IButtonController)button).SendClicked();
        Run();
    }

    public void Type(Element root, string text)
    {
        var entry = Host.Find<Entry>(root).First(e => e.IsVisible);
        entry.Text = text;
        SynchronizationContext.SetSynchronizationContext(m_Context);
        entry.SendCompleted();
        Run();
    }

    public void Keys(params (string key, bool pressed)[] keys)
    {
        foreach (var (key, pressed) in keys)
            MacroKeyboardMonitor.Input(key, pressed);
        Run();
    }

    public void CreateMacro(MacroType type)
    {
        Tap(Page.FindByName<Border>("CreateNewButtonBorder"));
        var popup = Find<MacroPopup>();
        if (type == MacroType.REDIRECT)
            Tap(popup.FindByName<Border>("UrlBorder"));
        Tap(popup.FindByName<SimpleButton>("ConfirmBtn"));
    }

    public View Editor => Page.FindByName<ContentView>("ItemContentView").Content;

    /// <summary>Presses the page's back button.</summary>
    public void Back() => Click(Page, "<");
}
