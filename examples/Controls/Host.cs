// Host stand-in: what a MAUI platform host gives the controls (a UI thread with its dispatcher, an animation ticker,
// a context and layout passes for the page, pointer input), so that the controls run in a console program and in tests.
using System.Collections.Concurrent;
using System.Reflection;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Animations;
using Microsoft.Maui.Handlers;
using SkiaSharp;
using SkiaSharp.Views.Maui;
using SkiaSharp.Views.Maui.Controls;

namespace ControlsExample;

/// <summary>The UI thread: work queued from any thread runs on the thread that created the host, while it pumps.</summary>
public sealed class LoopDispatcher : IDispatcher, IDispatcherProvider
{
    private readonly BlockingCollection<Action> m_Queue = new();
    private readonly int m_ThreadId = Environment.CurrentManagedThreadId;

    public bool IsDispatchRequired => Environment.CurrentManagedThreadId != m_ThreadId;

    public bool Dispatch(Action action)
    {
        m_Queue.Add(action);
        return true;
    }

    public bool DispatchDelayed(TimeSpan delay, Action action)
    {
        Task.Delay(delay).ContinueWith(_ => m_Queue.Add(action));
        return true;
    }

    public IDispatcherTimer CreateTimer() => new LoopTimer(this);

    public IDispatcher GetForCurrentThread() => IsDispatchRequired ? null : this;

    /// <summary>Runs the queued work for the given time.</summary>
    public void Run(TimeSpan duration)
    {
        var end = DateTime.UtcNow + duration;
        for (var left = duration; left > TimeSpan.Zero; left = end - DateTime.UtcNow)
        {
            if (m_Queue.TryTake(out var action, left))
                action();
        }
    }
}

public sealed class LoopTimer(LoopDispatcher dispatcher) : IDispatcherTimer
{
    private Timer m_Timer;

    public TimeSpan Interval { get; set; }
    public bool IsRepeating { get; set; } = true;
    public bool IsRunning => m_Timer != null;
    public event EventHandler Tick;

    public void Start()
    {
        Stop();
        var period = Interval > TimeSpan.Zero ? Interval : TimeSpan.FromMilliseconds(1);
        m_Timer = new Timer(_ => dispatcher.Dispatch(OnTick), null, period, IsRepeating ? period : Timeout.InfiniteTimeSpan);
    }

    public void Stop()
    {
        m_Timer?.Dispose();
        m_Timer = null;
    }

    private void OnTick()
    {
        if (!IsRunning)
            return;
        if (!IsRepeating)
            Stop();
        Tick?.Invoke(this, EventArgs.Empty);
    }
}

/// <summary>The animation ticker: fires on the UI thread at 60 frames a second.</summary>
public sealed class LoopTicker(LoopDispatcher dispatcher) : Ticker
{
    private readonly IDispatcherTimer m_Timer = CreateTimer(dispatcher);
    private bool m_Running;

    public override bool IsRunning => m_Running;

    public override void Start()
    {
        m_Running = true;
        m_Timer.Tick += OnTick;
        m_Timer.Start();
    }

    public override void Stop()
    {
        m_Running = false;
        m_Timer.Tick -= OnTick;
        m_Timer.Stop();
    }

    private void OnTick(object sender, EventArgs e) => Fire?.Invoke();

    private static IDispatcherTimer CreateTimer(LoopDispatcher dispatcher)
    {
        var timer = dispatcher.CreateTimer();
        timer.Interval = TimeSpan.FromMilliseconds(16);
        return timer;
    }
}

public sealed class HostContext : IMauiContext
{
    public IServiceProvider Services { get; init; }
    public IMauiHandlersFactory Handlers => null;
}

/// <summary>A platform view stand-in for every element: measures explicit sizes and text, runs the cross-platform layouts.</summary>
public sealed class HostHandler : ViewHandler<IView, object>
{
    private static readonly CommandMapper<IView, HostHandler> Commands = new()
    {
        [nameof(IGraphicsView.Invalidate)] = (handler, view, args) => handler.Draw(),
    };

    public HostHandler(IMauiContext context) : base(new PropertyMapper<IView>(), Commands)
    {
        SetMauiContext(context);
    }

    /// <summary>The drawing pass of a graphics view: its drawable draws into a recording canvas of the view's size.</summary>
    private void Draw()
    {
        if (VirtualView is IGraphicsView view && view.Frame.Width > 0 && view.Frame.Height > 0)
            view.Drawable?.Draw(HostCanvas.Create((float)view.Frame.Width, (float)view.Frame.Height), new RectF(0, 0, (float)view.Frame.Width, (float)view.Frame.Height));
    }

    protected override object CreatePlatformView() => new object();

    public override Size GetDesiredSize(double widthConstraint, double heightConstraint)
    {
        var view = VirtualView;
        var measured = Size.Zero;
        if (view is ICrossPlatformLayout layout)
            measured = layout.CrossPlatformMeasure(widthConstraint, heightConstraint);
        else if (view is IText text && !string.IsNullOrEmpty(text.Text))
        {
            using var font = new SKFont(SKTypeface.Default, (float)(text.Font.Size > 0 ? text.Font.Size : 14));
            measured = new Size(font.MeasureText(text.Text), font.Spacing);
        }
        double width = view.Width >= 0 ? view.Width : measured.Width;
        double height = view.Height >= 0 ? view.Height : measured.Height;
        return new Size(Math.Clamp(width, Math.Max(0, view.MinimumWidth), view.MaximumWidth),
            Math.Clamp(height, Math.Max(0, view.MinimumHeight), view.MaximumHeight));
    }

    public override void PlatformArrange(Rect frame)
    {
        if (VirtualView is ICrossPlatformLayout layout)
            layout.CrossPlatformArrange(new Rect(0, 0, frame.Width, frame.Height));
        Draw();
    }
}

/// <summary>A recording canvas that measures text with SkiaSharp, as a platform canvas does.</summary>
public class HostCanvas : DispatchProxy
{
    private PictureCanvas m_Canvas;

    public static ICanvas Create(float width, float height)
    {
        var canvas = Create<ICanvas, HostCanvas>();
        ((HostCanvas)(object)canvas).m_Canvas = new PictureCanvas(0, 0, width, height);
        return canvas;
    }

    protected override object Invoke(MethodInfo method, object[] args)
    {
        if (method.Name != nameof(ICanvas.GetStringSize))
            return method.Invoke(m_Canvas, args);
        using var font = new SKFont(SKTypeface.Default, (float)args[2]);
        return new SizeF(font.MeasureText((string)args[0] ?? string.Empty), font.Spacing);
    }
}

/// <summary>A canvas that paints onto a SkiaSharp raster canvas, as a platform canvas does: the fills, strokes and lines of the graphics views.</summary>
public class RasterCanvas : DispatchProxy
{
    private SKCanvas m_Canvas;
    private Color m_FillColor = Colors.White, m_StrokeColor = Colors.Black;
    private float m_StrokeSize = 1;
    private LineCap m_LineCap;

    public static ICanvas Create(SKCanvas target)
    {
        var canvas = Create<ICanvas, RasterCanvas>();
        ((RasterCanvas)(object)canvas).m_Canvas = target;
        return canvas;
    }

    protected override object Invoke(MethodInfo method, object[] args)
    {
        switch (method.Name)
        {
            case "set_FillColor": m_FillColor = (Color)args[0]; break;
            case "set_StrokeColor": m_StrokeColor = (Color)args[0]; break;
            case "set_StrokeSize": m_StrokeSize = (float)args[0]; break;
            case "set_StrokeLineCap": m_LineCap = (LineCap)args[0]; break;
            case nameof(ICanvas.FillRectangle): Paint(false, paint => m_Canvas.DrawRect(Rect(args), paint)); break;
            case nameof(ICanvas.DrawRectangle): Paint(true, paint => m_Canvas.DrawRect(Rect(args), paint)); break;
            case nameof(ICanvas.FillRoundedRectangle) when args.Length == 5:
                Paint(false, paint => m_Canvas.DrawRoundRect(Rect(args), (float)args[4], (float)args[4], paint));
                break;
            case nameof(ICanvas.DrawRoundedRectangle) when args.Length == 5:
                Paint(true, paint => m_Canvas.DrawRoundRect(Rect(args), (float)args[4], (float)args[4], paint));
                break;
            case nameof(ICanvas.DrawLine):
                Paint(true, paint => m_Canvas.DrawLine((float)args[0], (float)args[1], (float)args[2], (float)args[3], paint));
                break;
        }
        return method.ReturnType.IsValueType && method.ReturnType != typeof(void) ? Activator.CreateInstance(method.ReturnType) : null;
    }

    private static SKRect Rect(object[] args) => SKRect.Create((float)args[0], (float)args[1], (float)args[2], (float)args[3]);

    /// <summary>A fill in the fill colour or a stroke in the stroke colour; nothing without a colour or with a stroke of no width.</summary>
    private void Paint(bool stroke, Action<SKPaint> draw)
    {
        var color = stroke ? m_StrokeColor : m_FillColor;
        if (color == null || (stroke && m_StrokeSize <= 0))
            return;
        using var paint = new SKPaint
        {
            IsAntialias = true,
            Color = color.ToSKColor(),
            Style = stroke ? SKPaintStyle.Stroke : SKPaintStyle.Fill,
            StrokeWidth = m_StrokeSize,
            StrokeCap = m_LineCap switch { LineCap.Round => SKStrokeCap.Round, LineCap.Square => SKStrokeCap.Square, _ => SKStrokeCap.Butt },
        };
        draw(paint);
    }
}

/// <summary>Shows a page in a window of a given size and drives it as a platform would.</summary>
public sealed class Host
{
    private static readonly BindingFlags Internal = BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic;

    public LoopDispatcher Dispatcher { get; } = new();
    public HostContext Context { get; }
    public Page Page { get; private set; }
    public Window Window { get; private set; }
    public Size Size { get; private set; }

    /// <summary>Makes the calling thread the UI thread; controls are created after this.</summary>
    public Host()
    {
        DispatcherProvider.SetCurrent(Dispatcher);
        typeof(MainThread).GetMethod("SetCustomImplementation", Internal)!
            .Invoke(null, [(Func<bool>)(() => !Dispatcher.IsDispatchRequired), (Action<Action>)(a => Dispatcher.Dispatch(a))]);
        var services = new ServiceCollection();
        services.AddSingleton<IDispatcher>(Dispatcher);
        services.AddSingleton<IAnimationManager>(new AnimationManager(new LoopTicker(Dispatcher)));
        Context = new HostContext { Services = services.BuildServiceProvider() };
    }

    /// <summary>Opens the page in a window of the given size.</summary>
    public void Show(Page page, double width, double height)
    {
        Page = page;
        Size = new Size(width, height);
        Page.DescendantAdded += (_, e) => Attach(e.Element);
        Attach(Page);
        Window = new Window(Page);
        Layout();
    }

    /// <summary>A layout pass over the whole page, as the platform runs after each change.</summary>
    public void Layout()
    {
        ((IView)Page).Measure(Size.Width, Size.Height);
        ((IView)Page).Arrange(new Rect(Point.Zero, Size));
    }

    /// <summary>Lets queued work, timers and animations run, then lays the page out again.</summary>
    public void Run(int milliseconds = 50)
    {
        Dispatcher.Run(TimeSpan.FromMilliseconds(milliseconds));
        Layout();
    }

    /// <summary>A mouse click (press, release, tap) at a point in the view's own coordinates.</summary>
    public void Tap(View view, Point point = default)
    {
        Pointer(view, "SendPointerPressed", point);
        Pointer(view, "SendPointerReleased", point);
        Func<IElement, Point?> position = relative => Position(view, point, relative);
        foreach (var tap in view.GestureRecognizers.OfType<TapGestureRecognizer>().ToList())
            typeof(TapGestureRecognizer).GetMethod("SendTapped", Internal)!.Invoke(tap, [view, position]);
        Run();
    }

    /// <summary>A mouse press, moves and release at points in the view's own coordinates.</summary>
    public void Drag(View view, params Point[] points)
    {
        Pointer(view, "SendPointerPressed", points[0]);
        foreach (var point in points.Skip(1))
            Pointer(view, "SendPointerMoved", point);
        Pointer(view, "SendPointerReleased", points[^1]);
        Run();
    }

    /// <summary>A mouse drag seen as a pan: press, pan to the end point, release; during runs while the mouse is held.</summary>
    public void Pan(View view, Point from, Point to, Action during = null)
    {
        var pans = view.GestureRecognizers.OfType<IPanGestureController>().ToList();
        Pointer(view, "SendPointerPressed", from);
        foreach (var pan in pans)
        {
            pan.SendPanStarted(view, 1);
            pan.SendPan(view, to.X - from.X, to.Y - from.Y, 1);
        }
        Run();
        during?.Invoke();
        foreach (var pan in pans)
            pan.SendPanCompleted(view, 1);
        Pointer(view, "SendPointerReleased", to);
        Run();
    }

    public void Pointer(View view, string send, Point point)
    {
        Func<IElement, Point?> position = relative => Position(view, point, relative);
        foreach (var recognizer in view.GestureRecognizers.OfType<PointerGestureRecognizer>().ToList())
            typeof(PointerGestureRecognizer).GetMethod(send, Internal)!.Invoke(recognizer, [view, position, null, ButtonsMask.Primary]);
    }

    /// <summary>A touch on a canvas view, at a point in pixels of its surface.</summary>
    public void Touch(SKCanvasView view, SKTouchAction action, SKPoint location)
    {
        view.OnTouch(new SKTouchEventArgs(1, action, location, action != SKTouchAction.Released));
        Run();
    }

    /// <summary>Paints the canvas view once and writes what it drew into a PNG file.</summary>
    public void SavePng(SKCanvasView view, string path)
    {
        void Save(object sender, SKPaintSurfaceEventArgs e) => WritePng(e.Surface, path);
        view.PaintSurface += Save;
        try
        {
            view.InvalidateSurface();
        }
        finally
        {
            view.PaintSurface -= Save;
        }
    }

    /// <summary>Paints the graphics view's drawing once onto a raster surface of its size and writes it into a PNG file.</summary>
    public void SavePng(GraphicsView view, string path)
    {
        using var surface = SKSurface.Create(new SKImageInfo((int)Math.Ceiling(view.Width), (int)Math.Ceiling(view.Height)));
        surface.Canvas.Clear();
        view.Drawable.Draw(RasterCanvas.Create(surface.Canvas), new RectF(0, 0, (float)view.Width, (float)view.Height));
        WritePng(surface, path);
    }

    private static void WritePng(SKSurface surface, string path)
    {
        using var image = surface.Snapshot();
        using var data = image.Encode(SKEncodedImageFormat.Png, 100);
        File.WriteAllBytes(path, data.ToArray());
    }

    public static IEnumerable<T> Find<T>(Element root) where T : Element =>
        ((IElementController)root).LogicalChildren.SelectMany(Find<T>).Prepend(root).OfType<T>();

    private void Attach(Element element)
    {
        if (element is VisualElement visual && visual.Handler == null)
            visual.Handler = new HostHandler(Context);
        foreach (var child in ((IElementController)element).LogicalChildren)
            Attach(child);
    }

    private static Point Position(View view, Point point, IElement relative)
    {
        Point target = Absolute(view, point), origin = Absolute(relative as VisualElement, Point.Zero);
        return new Point(target.X - origin.X, target.Y - origin.Y);
    }

    private static Point Absolute(VisualElement view, Point point)
    {
        for (Element e = view; e != null; e = e.Parent)
            if (e is VisualElement v)
                point = point.Offset(v.X + v.TranslationX, v.Y + v.TranslationY);
        return point;
    }
}
