/*
 * Exercises each custom control on a page shown by the host, feeding it taps, drags, pans, touches
 * and pointer events, then checking the events it raised and its state. Show builds every page the
 * same way: the views are stacked in a vertical layout that fills a named absolute layout.
 * Overlays such as menus, drop-downs and hover bubbles are searched for under that root layout.
 * After input, the host is run for a while so timers and animations can finish before the
 * assertions. Tests in the assembly run one at a time.
 */
using System.Collections.ObjectModel;
using ControlsExample;
using ELBELIA.Components.Maui.Controls;
using ELBELIA.Components.Maui.Models;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Layouts;
using SkiaSharp;
using SkiaSharp.Views.Maui;
using SkiaSharp.Views.Maui.Controls;
using Xunit;
using CheckBox = ELBELIA.Components.Maui.Controls.CheckBox;
using Slider = ELBELIA.Components.Maui.Controls.Slider;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Maui.Tests;

/// <summary>Each control family on a page of the host stand-in, driven through its own gestures.</summary>
public class ControlTests
{
    /// <summary>
    /// A new host for each test, since xUnit creates a class instance for each test.
    /// </summary>
    private readonly Host m_Host = new();
    /// <summary>
    /// The root layout of the page last shown; overlays are searched for and checked against it.
    /// </summary>
    private AbsoluteLayout m_Root;

    /// <summary>A page as the app's: the views stacked on a named absolute layout.</summary>
    private void Show(params View[] views)
    {
        var stack = new VerticalStackLayout();
        foreach (var view in views)
            stack.Add(view);
        m_Root = new AbsoluteLayout { stack };
        // Size-proportional flags with bounds 0,0,1,1 make the stack fill the whole absolute
        // layout.
        AbsoluteLayout.SetLayoutFlags(stack, AbsoluteLayoutFlags.SizeProportional);
        AbsoluteLayout.SetLayoutBounds(stack, new Rect(0, 0, 1, 1));
        var page = new ContentPage { Content = m_Root };
        var names = new NameScope();
        NameScope.SetNameScope(page, names);
        ((INameScope)names).RegisterName("AbsLayout", m_Root);
        // The page is 600 by 800, and 200 ms of host time lets the first layout finish.
        m_Host.Show(page, 600, 800);
        m_Host.Run(200);
    }

    /// <summary>
    /// A fixed 80 by 30 label, used as the template for rows and tiles.
    /// </summary>
    private static View Row() => new Label { HeightRequest = 30, WidthRequest = 80 };

    [Fact]
    public void ComboBoxOpensItsMenuAndSelectsTheTappedItem()
    {
        // Three items, so the menu can open; the one-item test below checks that it does not.
        var combo = new HMComboBox { ItemsSource = new ObservableCollection<ItemModel> { new("Low"), new("Mid"), new("High") }, SelectedKey = "Low", WidthRequest = 240 };
        var selected = new List<string>();
        combo.SelectionChanged += (_, model) => selected.Add(model.Name);
        Show(combo);

        // The combo's first GraphicsView is the part that is tapped to open the menu.
        m_Host.Tap(Host.Find<GraphicsView>(combo).First());
        m_Host.Run(1000);
        Assert.True(combo.IsOpened());
        // The drop-down items are searched under the root layout rather than the combo, so the
        // menu is shown on the page's root.
        var items = Host.Find<HMComboBox.DropDownItem>(m_Root).ToList();
        Assert.Equal(3, items.Count);

        // A drag at 10,10 inside the third item selects High.
        m_Host.Drag(items[2], new Point(10, 10));
        m_Host.Run(1000);

        // Exactly one selection event, and closing removes every drop-down item from the root.
        Assert.Equal(["High"], selected);
        Assert.Equal("High", combo.SelectedKey);
        Assert.False(combo.IsOpened());
        Assert.Empty(Host.Find<HMComboBox.DropDownItem>(m_Root));
    }

    [Fact]
    public void ComboBoxWithOneItemDoesNotOpen()
    {
        var combo = new HMComboBox { ItemsSource = new ObservableCollection<ItemModel> { new("Only") }, SelectedKey = "Only" };
        Show(combo);

        m_Host.Tap(Host.Find<GraphicsView>(combo).First());

        Assert.False(combo.IsOpened());
    }

    [Fact]
    public void ContextMenuShowsBelowItsAnchorAndClosesAfterItsHideTransition()
    {
        var anchor = new Label { HeightRequest = 30, WidthRequest = 100 };
        // A 50-high label sits above the anchor, so the anchor's Y is 50.
        Show(new Label { HeightRequest = 50 }, anchor);
        var menu = new HMContextMenu { HasHideTransition = true };
        int transitions = 0;
        // The hide transition counts its calls and then calls Close itself, the way a finished
        // animation would. That inner Close must complete the close rather than run the transition
        // again, so the count stays 1.
        menu.HideTransition = () => { transitions++; menu.Close(); };
        object closed = null;
        menu.Closed += (sender, _) => closed = sender;
        menu.SetView(new Label { WidthRequest = 120, HeightRequest = 40 });

        // Offset 0 and the anchor's height place the menu right under the anchor.
        menu.Show(anchor, ContextMenuDirection.BOTTOM, new Point(0, anchor.Height));
        m_Host.Run();

        Assert.True(menu.bOpend);
        Assert.Same(m_Root, menu.Parent);
        // With the anchor 30 high the expected top is 50 + 30 = 80, and the size is the menu
        // view's requested 120 by 40.
        Assert.Equal(new Rect(anchor.X, 50 + anchor.Height, 120, 40), menu.Bounds);

        // One Close call runs the transition once and leaves the menu closed, detached from the
        // root and without content.
        menu.Close();

        Assert.Equal(1, transitions);
        Assert.False(menu.bOpend);
        Assert.Same(menu, closed);
        Assert.DoesNotContain(menu, m_Root.Children);
        Assert.Null(menu.Content);
    }

    [Fact]
    public void TreeInvokesTheTappedItemAndTogglesFolders()
    {
        // The folder is expanded and its children are marked as loaded, so its child row shows
        // without any loading.
        var folder = new TreeItem<string>("Profiles") { IsFolder = true, IsExpanded = true, ChildrenLoaded = true };
        var child = new TreeItem<string>("Macro A") { Parent = folder };
        var tree = new TreeView
        {
            ItemsSource = new ObservableCollection<TreeItem<string>> { folder, child, new("Macro B") },
            FolderTemplate = new DataTemplate(Row),
            FileTemplate = new DataTemplate(Row),
            TreatFolderAsGroup = true,
            HeightRequest = 200,
        };
        var invoked = new List<object>();
        tree.ItemInvoked += (_, e) => invoked.Add(e.Item);
        Show(tree);

        // Rows are found by type-name prefix. Three rows means the expanded folder, its child and
        // the top-level Macro B all show.
        var rows = Host.Find<View>(tree).Where(v => v.GetType().Name.StartsWith("TreeViewRow")).ToList();
        Assert.Equal(3, rows.Count);
        // The child's row is matched by its binding context, and tapping it must invoke only that
        // item.
        m_Host.Tap(rows.First(r => r.BindingContext == child));

        Assert.Equal([child], invoked);
    }

    [Fact]
    public void SwitchableViewSelectsTheTouchedTileThenTheRubberBandedTiles()
    {
        var views = new List<IReadOnlyList<View>>();
        var switchable = new SwitchableView
        {
            ItemsSource = new List<string> { "One", "Two", "Three" },
            ItemTemplate = new DataTemplate(Row),
            ViewType = SwitchableViewType.GRID,
        };
        // SelectionViewsChanged is a property, so this assignment is its only handler; every list
        // it passes is kept and the latest one is checked.
        switchable.SelectionViewsChanged = selection => views.Add(selection);
        // The switchable view sits inside the rubber band view, so a pan over it can select by
        // rectangle.
        var rubberBand = new RubberBandSelectionView { MainContent = switchable, HeightRequest = 160 };
        Show(rubberBand);

        // Touches go to the single canvas inside, and the template labels' bounds are used as the
        // coordinates on it.
        var canvas = Host.Find<SKCanvasView>(switchable).Single();
        var tiles = Host.Find<Label>(switchable).ToList();
        m_Host.Touch(canvas, SKTouchAction.Pressed, new SKPoint((float)tiles[1].Bounds.Center.X, (float)tiles[1].Bounds.Center.Y));
        // A release at an empty point, after a press on the second tile's centre, leaves that tile
        // selected.
        m_Host.Touch(canvas, SKTouchAction.Released, SKPoint.Empty);

        Assert.Equal([1], switchable.SelectedIndices);
        Assert.Same(tiles[1], Assert.Single(views.Last()));
        Assert.Equal("Two", switchable.CurrentItem);

        // Panning from 2,2 to the second tile's bottom-right corner spans the first two tiles;
        // with two tiles selected, CurrentItem becomes null.
        m_Host.Pan(rubberBand, new Point(2, 2), new Point(tiles[1].Bounds.Right, tiles[1].Bounds.Bottom));

        Assert.Equal([0, 1], switchable.SelectedIndices.Order());
        Assert.True(views.Last().ToHashSet().SetEquals(tiles.Take(2)));
        Assert.Null(switchable.CurrentItem);
    }

    [Fact]
    public void SwitchableViewKeepsTheSelectedItemWhenAnItemIsInsertedBeforeIt()
    {
        var items = new ObservableCollection<string> { "One", "Two", "Three" };
        var switchable = new SwitchableView { ItemsSource = items, ItemTemplate = new DataTemplate(Row), ViewType = SwitchableViewType.GRID, HeightRequest = 160 };
        Show(switchable);

        var tile = Host.Find<Label>(switchable).ElementAt(1).Bounds;
        m_Host.Touch(Host.Find<SKCanvasView>(switchable).Single(), SKTouchAction.Pressed, new SKPoint((float)tile.Center.X, (float)tile.Center.Y));
        // Inserting at 0 moves Two from index 1 to index 2, and the selection must move with the
        // item.
        items.Insert(0, "Zero");
        m_Host.Run();

        Assert.Equal([2], switchable.SelectedIndices);
        Assert.Equal("Two", switchable.CurrentItem);
    }

    [Fact]
    public void SelectorButtonSelectsTheTappedModelAndSkipsDisabledOnes()
    {
        // An 8 by 8 PNG is written to the temp folder and used as every model's icon.
        var icon = Path.Combine(Path.GetTempPath(), "selector-icon.png");
        using (var bitmap = new SKBitmap(8, 8))
        using (var data = bitmap.Encode(SKEncodedImageFormat.Png, 100))
            File.WriteAllBytes(icon, data.ToArray());
        var selector = new SelectorButton
        {
            ItemsSource = new List<SelectorButtonModel> { new("Game", icon, "game"), new("Movie", icon, "movie") { IsEnabled = false }, new("Music", icon, "music") },
            CurrentModel = "game", HeightRequest = 60, WidthRequest = 360,
        };
        var changed = new List<string>();
        var refused = new List<string>();
        selector.SelectionModelChanged += (_, model) => changed.Add(model);
        selector.DisabledModelTapped += (_, model) => refused.Add(model);
        Show(selector);

        // On the 360-wide button with three models, x 180 falls in the middle third (the disabled
        // Movie) and x 300 in the last third (Music).
        m_Host.Tap(selector, new Point(180, 12));
        m_Host.Tap(selector, new Point(300, 12));

        // The tap on the disabled model raises only DisabledModelTapped and keeps the selection,
        // so changed holds just music.
        Assert.Equal(["movie"], refused);
        Assert.Equal(["music"], changed);
        Assert.Equal("music", selector.CurrentModel);
    }

    [Fact]
    public void TabViewPicksTheReleasedTabAndDrawsItsIndicatorUnderIt()
    {
        var audio = new ContentView();
        // Two tabs on a 400-wide view, with a 40-high tab strip.
        var tabs = new TabView { ItemsSource = [new TabViewModel("General", new ContentView()), new TabViewModel("Audio", audio)], TabHeight = 40, HeightRequest = 120, WidthRequest = 400 };
        var picked = new List<int>();
        tabs.CurrentTabChanged = picked.Add;
        tabs.Show();
        Show(tabs);

        var canvas = Host.Find<SKCanvasView>(tabs).Single();
        // A drag at x 300 falls in the second half of the 400-wide strip and picks Audio; the host
        // then runs past the animation's duration plus 500 ms.
        m_Host.Drag(canvas, new Point(300, 20));
        m_Host.Run((int)tabs.AnimationDuration + 500);

        Assert.Equal(1, tabs.CurrentIndex);
        Assert.Equal([1], picked);
        // The picked tab's content becomes the content of the tab view's single scroll view.
        Assert.Same(audio, Host.Find<ScrollView>(tabs).Single().Content);
        using var pixels = Render(canvas);
        var indicator = tabs.SelectTabColor.ToSKColor();
        // Row 39 is the last pixel row of the 40-high strip: under the picked tab at x 300 it has
        // the indicator colour, and under the first tab at x 100 it does not.
        Assert.Equal(indicator, pixels.GetPixel(300, 39));
        Assert.NotEqual(indicator, pixels.GetPixel(100, 39));
    }

    [Fact]
    public void SlidersFollowTheDraggedThumb()
    {
        // A range of 0 to 100 over 300 pixels: the press at x 150 reports 50 first, and dragging
        // past the right edge to x 400 ends at the maximum of 100.
        var slider = new Slider { Minimum = 0, Maximum = 100, StepValue = 1, Value = 20, HeightRequest = 30, WidthRequest = 300 };
        var levels = new LevelSlider { ItemsSource = new List<LevelSliderModel> { new("Low", "1"), new("Mid", "2"), new("High", "3") }, CurrentModel = "1", HeightRequest = 60, WidthRequest = 300 };
        var values = new List<float>();
        var models = new List<string>();
        slider.ValueChanged += (_, value) => values.Add(value);
        levels.SelectionModelChanged += (_, model) => models.Add(model);
        Show(slider, levels);

        m_Host.Drag(slider, new Point(150, 15), new Point(400, 15));
        // A lone release at x 290 with no press before it must not change the level. Only the drag
        // ending at x 150, the middle of three levels across 300 pixels, picks 2.
        m_Host.Pointer(levels, "SendPointerReleased", new Point(290, 30));
        m_Host.Drag(levels, new Point(10, 30), new Point(150, 30));

        Assert.Equal(50, values[0]);
        Assert.Equal(100, slider.Value);
        Assert.Equal("2", levels.CurrentModel);
        Assert.Equal(["2"], models);
    }

    [Fact]
    public void SwitchButtonAndCheckBoxToggleOnTapOnlyWhenAllowed()
    {
        // on leaves CanToggle at its default, while locked sets it to false; both start untoggled.
        var on = new HMSwitchButton { IsToggle = false, HeightRequest = 24, WidthRequest = 48 };
        var locked = new HMSwitchButton { IsToggle = false, CanToggle = false, HeightRequest = 24, WidthRequest = 48 };
        var check = new CheckBox { IsChecked = false, HeightRequest = 24, WidthRequest = 24 };
        var tapped = new List<bool>();
        var checks = new List<bool>();
        on.ToggleTapped += (_, e) => tapped.Add(e.Value);
        check.CheckedChanged += (_, value) => checks.Add(value);
        Show(on, locked, check);

        m_Host.Tap(on);
        m_Host.Tap(locked);
        // Two taps on the check box: checked and then unchecked, each raising CheckedChanged.
        m_Host.Tap(check);
        m_Host.Tap(check);

        Assert.True(on.IsToggle);
        Assert.Equal([true], tapped);
        Assert.False(locked.IsToggle);
        Assert.Equal([true, false], checks);
        Assert.False(check.IsChecked);
    }

    [Fact]
    public void ButtonsRaiseClickedWhenEnabled()
    {
        // A LOTTIE_WITH_TEXT button with a Source; the last assertion expects that Source on the
        // animation view inside it.
        var simple = new SimpleButton { Type = SimpleButtonType.LOTTIE_WITH_TEXT, Text = "Save", Source = "click.json", BindingContext = "save", HeightRequest = 40, WidthRequest = 160 };
        var classic = new ClassicButton { HeightRequest = 40, WidthRequest = 160 };
        var disabled = new ClassicButton { IsEnabled = false, HeightRequest = 40, WidthRequest = 160 };
        var icon = new IconButton { HeightRequest = 40, WidthRequest = 40 };
        var unbound = new SimpleButton { Text = "Open", HeightRequest = 40, WidthRequest = 160 };
        var clicked = new List<object>();
        simple.Clicked += (_, _) => clicked.Add(simple);
        unbound.Clicked += (_, _) => clicked.Add(unbound);
        classic.Clicked += (_, _) => clicked.Add(classic);
        disabled.Clicked += (_, _) => clicked.Add(disabled);
        // IconButton's Clicked takes a one-argument handler, unlike the other buttons.
        icon.Clicked += _ => clicked.Add(icon);
        Show(simple, classic, disabled, unbound, icon);

        // Each button is tapped at 5,5 inside its own bounds, in the order of the expected list.
        foreach (var button in new View[] { simple, classic, disabled, unbound, icon })
            m_Host.Tap(button, new Point(5, 5));
        m_Host.Run(400);

        // Only the disabled button is missing, and the order follows the taps; unbound has no
        // BindingContext and still raises Clicked.
        Assert.Equal([simple, classic, unbound, icon], clicked);
        Assert.Equal("click.json", Host.Find<ObdeTix.Maui.ObdeTixView>(simple).Single().Source);
    }

    [Fact]
    public void LightingIconButtonRunsItsCommandOncePerClick()
    {
        int runs = 0;
        // A LIGHTING icon button whose command counts its runs.
        var icon = new IconButton { ButtonType = IconButton.ButtonTypes.LIGHTING, Command = new Command(() => runs++), HeightRequest = 40, WidthRequest = 40 };
        Show(icon);

        m_Host.Tap(icon, new Point(5, 5));
        m_Host.Run(400);

        // One click leaves it selected and has run the command exactly once.
        Assert.True(icon.Selected);
        Assert.Equal(1, runs);
    }

    [Fact]
    public void HoverBubbleShowsOverItsTargetWhileThePointerIsOnIt()
    {
        var target = new Label { Text = "Hover me", HeightRequest = 30 };
        // No delay and a 100 ms fade, so each 400 ms run covers a whole fade in or fade out.
        target.Behaviors.Add(new HoverBubbleBehavior { Text = "A tip", FadeInDelayTime = 0, FadeInTime = 100 });
        Show(new Label { HeightRequest = 50 }, target);
        // The bubble is found under the root layout as the parent of the label that carries its
        // text, and it starts fully transparent.
        var bubble = (VisualElement)Host.Find<Label>(m_Root).Single(label => label.Text == "A tip").Parent;
        Assert.Equal(0, bubble.Opacity);

        // Pointer events are raised by naming the sending method on the target view.
        m_Host.Pointer(target, "SendPointerEntered", new Point(5, 5));
        m_Host.Run(400);
        Assert.Equal(1, bubble.Opacity);

        m_Host.Pointer(target, "SendPointerExited", new Point(5, 5));
        m_Host.Run(400);
        Assert.Equal(0, bubble.Opacity);
    }

    /// <summary>
    /// Captures the canvas's pixels by hooking PaintSurface, asking for a repaint and then
    /// unhooking. If no paint happens before the handler is removed, null is returned.
    /// </summary>
    private static SKBitmap Render(SKCanvasView canvas)
    {
        SKBitmap bitmap = null;
        void Copy(object sender, SKPaintSurfaceEventArgs e)
        {
            bitmap = new SKBitmap(e.Info);
            // Copies the surface into a bitmap with the same image info and row stride.
            e.Surface.ReadPixels(e.Info, bitmap.GetPixels(), e.Info.RowBytes, 0, 0);
        }
        canvas.PaintSurface += Copy;
        canvas.InvalidateSurface();
        canvas.PaintSurface -= Copy;
        return bitmap;
    }
}
