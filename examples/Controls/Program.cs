// Example: one page holding each control of the ELBELIA and ObdeTix libraries, driven as a user would on the host stand-in.
// Usage: dotnet run --project examples/Controls [-- OUTPUT_FOLDER]   (the PNG renderings go there, default controls-out beside the program)
using System.Collections.ObjectModel;
using ControlsExample;
using ELBELIA.Components.Maui.Controls;
using ELBELIA.Components.Maui.Models;
using Microsoft.Maui.Layouts;
using ObdeTix.Maui;
using SkiaSharp;
using SkiaSharp.Views.Maui;
using SkiaSharp.Views.Maui.Controls;
using CheckBox = ELBELIA.Components.Maui.Controls.CheckBox;
using ImageButton = ELBELIA.Components.Maui.Controls.ImageButton;
using Slider = ELBELIA.Components.Maui.Controls.Slider;

// The first argument, when given, is the output folder for the PNG files.
var output = args.Length > 0 ? args[0] : Path.Combine(AppContext.BaseDirectory, "controls-out");
Directory.CreateDirectory(output);
var host = new Host();
// The blank PNG's full path is used as the image source of every image-showing control below.
var icon = BlankIcon(Path.GetFullPath(Path.Combine(output, "icon.png")));

// The controls, with their values.
var combo = new HMComboBox { ItemsSource = new ObservableCollection<ItemModel> { new("Low"), new("Mid"), new("High") }, SelectedKey = "Low", WidthRequest = 240 };
// Only the first item is a folder, so both the folder and the file templates are used.
var treeItems = new ObservableCollection<TreeItem<string>> { new("Profiles") { IsFolder = true }, new("Macro A"), new("Macro B") };
var tree = new TreeView
{
    ItemsSource = treeItems,
    FolderTemplate = new DataTemplate(() => Row()),
    FileTemplate = new DataTemplate(() => Row()),
    HeightRequest = 160,
};
// A grid of 80×40 tiles. It is touched and rubber-band selected later.
var switchable = new SwitchableView
{
    ItemsSource = new List<string> { "One", "Two", "Three", "Four" },
    ItemTemplate = new DataTemplate(() => Row()),
    ViewType = SwitchableViewType.GRID, ItemWidth = 80, ItemHeight = 40, HeightRequest = 120,
};
// CurrentModel is matched to the third value of each model, so "game" starts selected.
var selector = new SelectorButton
{
    ItemsSource = new List<SelectorButtonModel> { new("Game", icon, "game"), new("Movie", icon, "movie"), new("Music", icon, "music") },
    CurrentModel = "game", HeightRequest = 60, WidthRequest = 360,
};
var tabs = new TabView { ItemsSource = [new TabViewModel("General", new ContentView()), new TabViewModel("Audio", new ContentView())], TabHeight = 40, HeightRequest = 120, WidthRequest = 400 };
var slider = new Slider { Minimum = 0, Maximum = 100, Value = 20, HeightRequest = 30, WidthRequest = 300 };
var levelSlider = new LevelSlider { ItemsSource = new List<LevelSliderModel> { new("Low", "1"), new("Mid", "2"), new("High", "3") }, CurrentModel = "1", HeightRequest = 60, WidthRequest = 300 };
var iconLevel = new IconLevelSlider { Minimum = 0, Maximum = 10, Value = 4, HeightRequest = 60, WidthRequest = 300 };
var bubbles = new LevelSliderWithBubbles { Minimum = 0, Maximum = 10, Value = 7, HeightRequest = 60, WidthRequest = 300 };
var switchButton = new HMSwitchButton { IsToggle = false, HeightRequest = 24, WidthRequest = 48 };
var mixSwitch = new HMMixSwitchButton { IsToggle = true, HeightRequest = 24, WidthRequest = 48 };
var gradientSwitch = new HMSwitchButtonWithGradient { IsToggle = true, HeightRequest = 24, WidthRequest = 48 };
var checkBox = new CheckBox { IsChecked = false, HeightRequest = 24, WidthRequest = 24 };
var classic = new ClassicButton { HeightRequest = 40, WidthRequest = 160 };
var simple = new SimpleButton { Type = SimpleButtonType.LOTTIE_WITH_TEXT, Text = "Save", Source = "click.json", BindingContext = "save", HeightRequest = 40, WidthRequest = 160 };
var iconButton = new IconButton { Source = icon, HeightRequest = 40, WidthRequest = 40 };
var imageButton = new ImageButton { HeightRequest = 40, WidthRequest = 40 };
var gif = new Gif { Source = icon, IsRunning = true, HeightRequest = 60, WidthRequest = 60 };
var image = new HMImage { Source = icon, HeightRequest = 60, WidthRequest = 60 };
var animator = new ImageAnimator { Source = icon, Speed = 2, HeightRequest = 60, WidthRequest = 60 };
var safeImage = new SafeImage { Source = icon, HeightRequest = 60, WidthRequest = 60 };
var scroll = new HMScrollView { MainArea = new VerticalStackLayout { Row(), Row(), Row() }, HeightRequest = 60, WidthRequest = 300 };
var progress = new CircularProgressBar { Maximum = 100, HeightRequest = 80, WidthRequest = 80 };
var levelBox = new LevelBox { Minimum = 0, Maximum = 4, Value = 3, HeightRequest = 40, WidthRequest = 120 };
// The switchable view is the rubber band's content, which is why it is left out of the stack list
// below.
var rubberBand = new RubberBandSelectionView { MainContent = switchable, HeightRequest = 120 };
// The menu is not added to any layout. Its step checks whether showing it puts it under the root.
var menu = new HMContextMenu();
var lottie = new ObdeTixView { Source = "loading.json", RepeatCount = 2, HeightRequest = 40, WidthRequest = 40 };
var bubbleTarget = new Label { Text = "Hover me", HeightRequest = 30 };
// A zero delay and a 100 ms fade let the bubble show within the 300 ms run of its step.
var hover = new HoverBubbleBehavior { Text = "A tip", FadeInTime = 100, FadeInDelayTime = 0 };
bubbleTarget.Behaviors.Add(hover);
bubbleTarget.Behaviors.Add(new ViewBehavior());

// The page: a named absolute layout at its root, as the app's pages have, for menus and bubbles.
var stack = new VerticalStackLayout { Spacing = 8 };
// The menu is not listed here, since it is placed only when shown.
foreach (var view in new View[] { combo, tree, rubberBand, selector, tabs, slider, levelSlider, iconLevel, bubbles, switchButton, mixSwitch,
             gradientSwitch, checkBox, classic, simple, iconButton, imageButton, gif, image, animator, safeImage, scroll, progress, levelBox,
             lottie, bubbleTarget })
    stack.Add(view);
var root = new AbsoluteLayout { stack };
// Proportional size with bounds (0, 0, 1, 1) makes the stack fill the root.
AbsoluteLayout.SetLayoutFlags(stack, AbsoluteLayoutFlags.SizeProportional);
AbsoluteLayout.SetLayoutBounds(stack, new Rect(0, 0, 1, 1));
var page = new ContentPage { Content = root };
var names = new Microsoft.Maui.Controls.Internals.NameScope();
Microsoft.Maui.Controls.Internals.NameScope.SetNameScope(page, names);
((Microsoft.Maui.Controls.Internals.INameScope)names).RegisterName("AbsLayout", root);
// The tab view is shown before the host's first layout pass.
tabs.Show();
// 2600 pixels of height leaves room for all controls stacked with 8-pixel spacing.
host.Show(page, 900, 2600);
// Lets startup work queued on the dispatcher run before the steps.
host.Run(300);

// The user's jobs.
Step("combo box: open and pick \"Mid\"", () =>
{
    combo.SelectionChanged += (_, model) => Console.WriteLine($"  SelectionChanged {model.Name}");
    // Tapping the combo's first graphics view opens the drop-down. The 1000 ms run gives it time
    // to open.
    host.Tap(Host.Find<GraphicsView>(combo).First());
    host.Run(1000);
    // Index 1 is "Mid", the second item.
    var item = Host.Find<HMComboBox.DropDownItem>(root).ElementAt(1);
    // With one point, Drag presses and releases at the same spot.
    host.Drag(item, new Point(10, 10));
    host.Run(1000);
    Console.WriteLine($"  SelectedKey={combo.SelectedKey} open={combo.IsOpened()}");
});
Step("tree: invoke \"Macro A\"", () =>
{
    tree.ItemInvoked += (_, e) => Console.WriteLine($"  ItemInvoked {((TreeItem<string>)e.Item).Data}");
    // A row is found by its type name prefix and the tree item bound to it.
    var row = Host.Find<View>(tree).First(v => v.GetType().Name.StartsWith("TreeViewRow") && v.BindingContext is TreeItem<string> { Data: "Macro A" });
    host.Tap(row);
    host.Run(300);
});
Step("switchable view: touch the second tile", () =>
{
    var canvas = Host.Find<SKCanvasView>(switchable).First();
    // The centre of the second tile's label bounds is used as the touch point on the canvas.
    var second = Host.Find<Label>(switchable).ElementAt(1).Bounds;
    host.Touch(canvas, SKTouchAction.Pressed, new SKPoint((float)second.Center.X, (float)second.Center.Y));
    host.Touch(canvas, SKTouchAction.Released, new SKPoint(0, 0));
    Console.WriteLine($"  SelectedIndices={string.Join(",", switchable.SelectedIndices)}");
});
Step("switch button: tap", () =>
{
    switchButton.Toggled += (_, e) => Console.WriteLine($"  Toggled {e.Value}");
    host.Tap(switchButton);
    Console.WriteLine($"  IsToggle={switchButton.IsToggle}");
});
Step("slider: drag to three quarters", () =>
{
    slider.ValueChanged += (_, value) => Console.WriteLine($"  ValueChanged {value}");
    // On a 300-wide slider from 0 to 100, x 225 is three quarters: 225 / 300 × 100 = 75.
    host.Drag(slider, new Point(30, 15), new Point(150, 15), new Point(225, 15));
    Console.WriteLine($"  Value={slider.Value}");
});
Step("level slider: drag to the last level", () =>
{
    levelSlider.SelectionModelChanged += (_, model) => Console.WriteLine($"  SelectionModelChanged {model}");
    // x 295 is at the right end of the 300-wide slider, where the last of the three levels lies.
    host.Drag(levelSlider, new Point(10, 30), new Point(295, 30));
    Console.WriteLine($"  CurrentModel={levelSlider.CurrentModel}");
});
Step("tab view: pick \"Audio\"", () =>
{
    // With two tabs across 400 pixels, x 300 falls in the right half, where "Audio" is expected.
    host.Drag(Host.Find<SKCanvasView>(tabs).First(), new Point(300, 20));
    Console.WriteLine($"  CurrentIndex={tabs.CurrentIndex}");
});
Step("selector button: tap \"Music\"", () =>
{
    selector.SelectionModelChanged += (_, model) => Console.WriteLine($"  SelectionModelChanged {model}");
    // Across 360 pixels, three items take 120 each, and x 300 falls in the third one, "Music".
    host.Tap(selector, new Point(300, 12));
    Console.WriteLine($"  CurrentModel={selector.CurrentModel}");
});
Step("check box: tap", () =>
{
    checkBox.CheckedChanged += (_, value) => Console.WriteLine($"  CheckedChanged {value}");
    host.Tap(checkBox);
    Console.WriteLine($"  IsChecked={checkBox.IsChecked}");
});
Step("buttons: click each", () =>
{
    // One counter shared by all three handlers. Each button adds one when clicked.
    int clicks = 0;
    simple.Clicked += (_, _) => clicks++;
    classic.Clicked += (_, _) => clicks++;
    iconButton.Clicked += _ => clicks++;
    foreach (var button in new View[] { simple, classic, iconButton })
        host.Tap(button, new Point(5, 5));
    // Lets click animations run before the count and the simple button's animation source are
    // read.
    host.Run(400);
    Console.WriteLine($"  clicks={clicks} animation={Host.Find<ObdeTixView>(simple).FirstOrDefault()?.Source}");
});
Step("context menu: show under the check box, then close", () =>
{
    menu.SetView(new Label { Text = "Rename", WidthRequest = 120, HeightRequest = 30 });
    // Offsetting by the check box's height places the menu just below it.
    menu.Show(checkBox, ContextMenuDirection.BOTTOM, new Point(0, checkBox.Height));
    host.Run();
    Console.WriteLine($"  open={menu.bOpend} in page={menu.Parent == root} at {menu.Bounds}");
    // Closing is checked the same way: the menu should no longer be open or under the root.
    menu.Close();
    host.Run();
    Console.WriteLine($"  open={menu.bOpend} in page={menu.Parent == root}");
});
Step("rubber band: drag a selection over the first two tiles", () =>
{
    var second = Host.Find<Label>(switchable).ElementAt(1).Bounds;
    // The pan ends at the second tile's bottom-right corner. The PNG is saved while the mouse is
    // still held, so the band is drawn.
    host.Pan(rubberBand, new Point(2, 2), new Point(second.Right, second.Bottom),
        () => host.SavePng(Host.Find<SKCanvasView>(rubberBand).Last(), Path.Combine(output, "rubberband.png")));
    // Sorted, so the printed order does not depend on the order of selection.
    Console.WriteLine($"  SelectedIndices={string.Join(",", switchable.SelectedIndices.Order())}");
});
Step("hover bubble: point at its target", () =>
{
    // Pointer entry alone is expected to start the bubble.
    host.Pointer(bubbleTarget, "SendPointerEntered", new Point(5, 5));
    host.Run(300);
    // The bubble label is found by its text anywhere under the root.
    var tip = Host.Find<Label>(root).First(l => l.Text == "A tip");
    Console.WriteLine($"  bubble \"{tip.Text}\" shown={((VisualElement)tip.Parent).Opacity > 0.99} at {hover.GetRect()}");
});
// Only the value is set here. The progress ring is painted to a PNG below.
Step("progress: 65 %", () => progress.Progress = 65);

// Each drawn control painted once through the canvas stand-in; of the icon level slider, its graphics view that draws the level.
foreach (var (name, view) in new (string, View)[] { ("switchable", switchable), ("tabs", tabs), ("progress", progress),
             ("iconlevel", Host.Find<GraphicsView>(iconLevel).First()), ("iconbutton", iconButton), ("image", image), ("gif", gif) })
{
    // A graphics view is painted directly. Any other control is painted through its first canvas
    // view, if it has one.
    View canvas = view as GraphicsView ?? (View)Host.Find<SKCanvasView>(view).FirstOrDefault();
    // A canvas that has no size after layout cannot be painted, so it is reported and skipped.
    if (canvas == null || canvas.Width <= 0 || canvas.Height <= 0)
    {
        Console.WriteLine($"{name}: no canvas laid out");
        continue;
    }
    var file = Path.Combine(output, name + ".png");
    if (canvas is GraphicsView graphics)
        host.SavePng(graphics, file);
    else
        host.SavePng((SKCanvasView)canvas, file);
    Console.WriteLine($"{name}: {canvas.Width}x{canvas.Height} -> {file}");
}

// Reads every control's value back, including those no step touched, to show they kept their
// initial settings.
Console.WriteLine("values read back:");
Console.WriteLine($"  combo={combo.SelectedKey} switchable={string.Join(",", switchable.SelectedIndices.Order())} selector={selector.CurrentModel} tab={tabs.CurrentIndex}");
Console.WriteLine($"  slider={slider.Value} level={levelSlider.CurrentModel} iconLevel={iconLevel.Value} switch={switchButton.IsToggle} mix={mixSwitch.IsToggle}");
Console.WriteLine($"  gradient={gradientSwitch.IsToggle} check={checkBox.IsChecked} progress={progress.Progress} lottie={lottie.Source}x{lottie.RepeatCount}");
Console.WriteLine($"  bubbles={bubbles.Value} levelBox={levelBox.Value} gif={gif.IsRunning} image={image.Source == icon} animator={animator.Run}");

// A blank placeholder icon (the app ships its own images as resources).
static string BlankIcon(string path)
{
    // A 24×24 bitmap encoded to PNG at quality 100.
    using var bitmap = new SKBitmap(24, 24);
    using var data = bitmap.Encode(SKEncodedImageFormat.Png, 100);
    File.WriteAllBytes(path, data.ToArray());
    return path;
}

// A fixed 80×30 label used as the tree, grid and scroll rows.
static View Row() => new Label { HeightRequest = 30, WidthRequest = 80 };

// Prints the step's name, then runs it.
static void Step(string name, Action job)
{
    Console.WriteLine(name);
    try
    {
        // An exception is printed and does not stop the steps after it.
        job();
    }
    catch (Exception ex)
    {
        Console.WriteLine($"  failed: {ex}");
    }
}
