/*
 * A recyclable row for TreeView<T>. It hosts one item's template inside a two-row grid: a top
 * spacer that can hold a root divider, then a surface border overlaid by drop indicators and a
 * folder highlight. The tree calls Bind or Update when data changes, Place to position the row
 * (sliding from its previous top), PrepareForReuse when recycling it, and Dispose when dropping
 * it. Tap, drag and drop gestures are forwarded to the owning tree. m_BindVersion is a shared
 * counter: resets and collapse or drop-out animations bump it, so a delayed appear animation
 * started for an earlier binding exits without running.
 */
using System;
using System.Threading.Tasks;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Layouts;

namespace ELBELIA.Components.Maui.Controls;

/// <summary>
/// The owner supplies template content, colors, sizes and drag rules, and receives every tap, drag
/// and drop from this row.
/// </summary>
internal sealed class TreeViewRow<T> : ContentView, IDisposable
{
    /// <summary>
    /// One static transparent brush is used to hide strokes and backgrounds, so hiding them never
    /// allocates a brush.
    /// </summary>
    private static readonly Brush s_TransparentBrush = new SolidColorBrush(Colors.Transparent);
    private readonly TreeView<T> m_Owner;
    private readonly Grid m_Layout;
    private readonly Grid m_TopSpacing;
    private readonly BoxView m_RootDivider;
    /// <summary>
    /// The brushes are kept as fields so color changes mutate Color in place instead of replacing
    /// the Background or Stroke.
    /// </summary>
    private readonly SolidColorBrush m_RootDividerBrush;
    private readonly Border m_Surface;
    private readonly Border m_FolderDropHighlight;
    private readonly SolidColorBrush m_FolderDropHighlightBrush;
    private readonly ContentView m_TemplateHost;
    private readonly BoxView m_TopIndicator;
    private readonly BoxView m_BottomIndicator;
    private readonly SolidColorBrush m_IndicatorBrush;
    private readonly TapGestureRecognizer m_TapGesture;
    private readonly DragGestureRecognizer m_DragGesture;
    private readonly DropGestureRecognizer m_DropGesture;
    private View? m_TemplateContent;
    /// <summary>
    /// Records whether the cached template was built for a folder; it is null while nothing is
    /// cached, so the first Bind always builds content.
    /// </summary>
    private bool? m_TemplateContentIsFolder;
    private TreeViewVisibleItem<T>? m_VisibleItem;
    /// <summary>
    /// Values captured from the template's own Border, so ApplyGroupedAppearance rebuilds from them
    /// on each bind instead of stacking its changes.
    /// </summary>
    private Thickness m_OriginalPadding;
    private Thickness m_OriginalMargin;
    private CornerRadius m_OriginalCornerRadius;
    private bool m_HasTemplateBorder;
    private bool m_HasRoundRectangle;
    private bool m_IsDisposed;
    /// <summary>
    /// Bumped by ResetTemplate, PlayCollapseAsync and PlayDropOutAsync; PlayAppearAsync compares
    /// against it to detect that its binding is stale.
    /// </summary>
    private int m_BindVersion;

    public TreeViewRow(TreeView<T> owner)
    {
        m_Owner = owner;
        HorizontalOptions = LayoutOptions.Fill;
        BackgroundColor = Colors.Transparent;
        AbsoluteLayout.SetLayoutFlags(this, AbsoluteLayoutFlags.None);

        m_RootDividerBrush = new SolidColorBrush(owner.RootDividerColor);
        m_RootDivider = new BoxView
        {
            InputTransparent = true,
            HorizontalOptions = LayoutOptions.Fill,
            VerticalOptions = LayoutOptions.Center,
            IsVisible = false,
            Background = m_RootDividerBrush
        };
        // The spacer sits in row 0 with an Auto height, so while hidden with a zero height it
        // takes no space above the surface.
        m_TopSpacing = new Grid
        {
            InputTransparent = true,
            IsVisible = false,
            HeightRequest = 0,
            Children = { m_RootDivider }
        };

        m_TemplateHost = new ContentView
        {
            HorizontalOptions = LayoutOptions.Fill
        };
        m_Surface = new Border
        {
            HorizontalOptions = LayoutOptions.Fill,
            Stroke = s_TransparentBrush,
            StrokeThickness = 0,
            Padding = 0,
            Content = m_TemplateHost
        };

        m_FolderDropHighlightBrush = new SolidColorBrush(owner.FolderDropHighlightColor);
        m_FolderDropHighlight = new Border
        {
            InputTransparent = true,
            HorizontalOptions = LayoutOptions.Fill,
            VerticalOptions = LayoutOptions.Fill,
            Stroke = s_TransparentBrush,
            StrokeThickness = 0,
            IsVisible = false,
            ZIndex = 2
        };

        m_IndicatorBrush = new SolidColorBrush(owner.HighlightColor);
        m_TopIndicator = new BoxView
        {
            IsVisible = false,
            InputTransparent = true,
            VerticalOptions = LayoutOptions.Start,
            HorizontalOptions = LayoutOptions.Fill,
            ZIndex = 1,
            Background = m_IndicatorBrush
        };
        m_BottomIndicator = new BoxView
        {
            IsVisible = false,
            InputTransparent = true,
            VerticalOptions = LayoutOptions.End,
            HorizontalOptions = LayoutOptions.Fill,
            ZIndex = 1,
            Background = m_IndicatorBrush
        };

        // Both rows are Auto-sized; the surface, indicators and folder highlight all share row 1
        // and are stacked by ZIndex.
        m_Layout = new Grid
        {
            HorizontalOptions = LayoutOptions.Fill,
            RowDefinitions =
            {
                new RowDefinition { Height = GridLength.Auto },
                new RowDefinition { Height = GridLength.Auto }
            }
        };
        m_Layout.Add(m_TopSpacing);
        m_Layout.Add(m_Surface);
        Grid.SetRow(m_Surface, 1);
        m_Layout.Add(m_TopIndicator);
        Grid.SetRow(m_TopIndicator, 1);
        m_Layout.Add(m_BottomIndicator);
        Grid.SetRow(m_BottomIndicator, 1);
        m_Layout.Add(m_FolderDropHighlight);
        Grid.SetRow(m_FolderDropHighlight, 1);

        m_TapGesture = new TapGestureRecognizer();
        m_TapGesture.Tapped += OnTapped;
        GestureRecognizers.Add(m_TapGesture);

        m_DragGesture = new DragGestureRecognizer();
        m_DragGesture.DragStarting += OnDragStarting;
        m_DragGesture.DropCompleted += OnDropCompleted;
        // Drag starts only from the surface, while taps and drops are accepted on the whole row,
        // spacer included.
        m_Surface.GestureRecognizers.Add(m_DragGesture);

        m_DropGesture = new DropGestureRecognizer
        {
            AllowDrop = true
        };
        m_DropGesture.DragOver += OnDragOver;
        m_DropGesture.DragLeave += OnDragLeave;
        m_DropGesture.Drop += OnDrop;
        GestureRecognizers.Add(m_DropGesture);

        Content = m_Layout;
    }

    /// <summary>
    /// ResetTemplate bumps the version before it is read, so a later appear animation belongs to
    /// this binding alone. A cached template is reused only when the folder flag matches.
    /// </summary>
    public void Bind(TreeViewVisibleItem<T> visibleItem, double availableWidth, bool animateAppearance = true)
    {
        ResetTemplate();
        int bindVersion = m_BindVersion;
        m_VisibleItem = visibleItem;
        BindingContext = visibleItem.Item;
        ApplyVisualState(visibleItem, availableWidth);

        bool isFolder = visibleItem.Item.IsFolder;
        // For example, a row last showing a file and now bound to a folder builds new content,
        // while binding another file reuses the cached view.
        if (m_TemplateContent == null || m_TemplateContentIsFolder != isFolder)
        {
            DiscardCachedTemplate();
            m_TemplateContent = m_Owner.CreateItemContent(visibleItem.Item);
            m_TemplateContentIsFolder = isFolder;
            CaptureTemplateAppearance(m_TemplateContent);
        }

        m_TemplateContent.BindingContext = visibleItem.Item;
        ApplyGroupedAppearance(visibleItem);
        m_TemplateHost.Content = m_TemplateContent;
        IsVisible = true;

        // The row fades in only when the item asks for it and the caller allows it; otherwise it
        // stays fully opaque as ResetTemplate left it.
        if (visibleItem.AnimateOnBind && animateAppearance)
        {
            Opacity = 0;
            _ = PlayAppearAsync(bindVersion, visibleItem.AppearanceDelay);
        }

        UpdateInteractionState();
    }

    public void Update(TreeViewVisibleItem<T> visibleItem, double availableWidth)
    {
        // Binding a different item falls back to a full Bind; the same item only gets its visuals
        // and flags refreshed, keeping the template.
        if (m_VisibleItem?.Item != visibleItem.Item)
        {
            Bind(visibleItem, availableWidth);
            return;
        }

        m_VisibleItem = visibleItem;
        ApplyVisualState(visibleItem, availableWidth);
        ApplyGroupedAppearance(visibleItem);
        UpdateInteractionState();

        if (visibleItem.AnimateOnBind)
        {
            Opacity = 0;
            _ = PlayAppearAsync(m_BindVersion, visibleItem.AppearanceDelay);
        }
    }

    public bool IsBoundTo(TreeItem<T> item)
    {
        return m_VisibleItem?.Item == item;
    }

    /// <summary>
    /// Requested sizes are clamped at zero, while the layout bounds get the raw values. With
    /// previousTop 100 and top 140, delta is -40: the row is drawn at its old spot and animates
    /// down to 0. Moves under half a unit are not animated.
    /// </summary>
    public void Place(double left, double top, double width, double height, double? previousTop = null)
    {
        HeightRequest = Math.Max(0, height);
        WidthRequest = Math.Max(0, width);
        AbsoluteLayout.SetLayoutBounds(this, new Rect(left, top, width, height));

        if (!previousTop.HasValue)
            return;

        double delta = previousTop.Value - top;
        if (Math.Abs(delta) < 0.5)
            return;

        this.CancelAnimations();
        TranslationY = delta;
        this.TranslateTo(0, 0, TreeView<T>.StructureAnimationDuration, Easing.CubicOut);
    }

    /// <summary>
    /// The version bump stops any pending appear animation from fading the row back in while it
    /// collapses. A row with no template content returns at once.
    /// </summary>
    public async Task PlayCollapseAsync()
    {
        if (m_TemplateContent == null)
            return;

        m_BindVersion++;
        this.CancelAnimations();
        if (m_IsDisposed)
            return;

        await this.FadeTo(0, TreeView<T>.StructureAnimationDuration, Easing.CubicIn);
    }

    /// <summary>
    /// Like PlayCollapseAsync but without the disposed check, returning the fade task directly to
    /// the caller.
    /// </summary>
    public Task PlayDropOutAsync()
    {
        if (m_TemplateContent == null)
            return Task.CompletedTask;

        m_BindVersion++;
        this.CancelAnimations();
        return this.FadeTo(0, TreeView<T>.StructureAnimationDuration, Easing.CubicIn);
    }

    /// <summary>
    /// A HeightRequest of -1 drops the explicit height; the row is hidden until its next Bind,
    /// which also sets IsVisible again.
    /// </summary>
    public void PrepareForReuse()
    {
        this.CancelAnimations();
        ResetTemplate();
        BindingContext = null;
        HeightRequest = -1;
        Opacity = 1;
        TranslationY = 0;
        IsVisible = false;
        SetDropIndicator(TreeDropPosition.None);
    }

    /// <summary>
    /// The next Bind will ask the owner for fresh content and capture its appearance again.
    /// </summary>
    public void ClearTemplateCache()
    {
        ResetTemplate();
        DiscardCachedTemplate();
    }

    /// <summary>
    /// Owner settings are read on every call, so changes to colors and sizes show without
    /// rebinding. For every position the top and bottom bars are hidden and the surface stroke
    /// cleared; the only marker shown here is the folder outline for Inside on a folder item.
    /// </summary>
    public void SetDropIndicator(TreeDropPosition position)
    {
        double indicatorThickness = Math.Max(0, m_Owner.DropIndicatorThickness);
        Thickness indicatorMargin = m_Owner.DropIndicatorMargin;
        bool showFolderInsideHighlight = position == TreeDropPosition.Inside && m_VisibleItem?.Item.IsFolder == true;

        m_TopIndicator.HeightRequest = indicatorThickness;
        m_BottomIndicator.HeightRequest = indicatorThickness;
        m_TopIndicator.Margin = indicatorMargin;
        m_BottomIndicator.Margin = indicatorMargin;
        m_IndicatorBrush.Color = m_Owner.HighlightColor;

        m_TopIndicator.IsVisible = false;
        m_BottomIndicator.IsVisible = false;
        m_TopIndicator.TranslationY = 0;
        m_BottomIndicator.TranslationY = 0;
        m_Surface.Stroke = s_TransparentBrush;
        m_Surface.StrokeThickness = 0;

        m_FolderDropHighlightBrush.Color = m_Owner.FolderDropHighlightColor;
        m_FolderDropHighlight.Stroke = showFolderInsideHighlight ? m_FolderDropHighlightBrush : s_TransparentBrush;
        m_FolderDropHighlight.StrokeThickness = showFolderInsideHighlight ? m_Owner.FolderDropHighlightThickness : 0;
        // The outline is inset by half its thickness, e.g. a thickness of 2 gives a margin of 1 on
        // each side.
        m_FolderDropHighlight.Margin = showFolderInsideHighlight
            ? new Thickness(m_Owner.FolderDropHighlightThickness / 2)
            : Thickness.Zero;
        // The highlight copies the template's corner radius into a new shape, so its outline
        // follows a rounded template.
        m_FolderDropHighlight.StrokeShape = m_TemplateContent is Border templateBorder &&
                                           templateBorder.StrokeShape is RoundRectangle rowShape
            ? new RoundRectangle { CornerRadius = rowShape.CornerRadius }
            : null;
        m_FolderDropHighlight.IsVisible = showFolderInsideHighlight;
    }

    /// <summary>
    /// Dragging needs a bound item that the owner accepts, and dropping follows the owner's reorder
    /// flag. Both are reevaluated on each Bind and Update.
    /// </summary>
    public void UpdateInteractionState()
    {
        TreeItem<T>? item = m_VisibleItem?.Item;
        m_DragGesture.CanDrag = item != null && m_Owner.CanStartDrag(item);
        m_DropGesture.AllowDrop = m_Owner.IsDropReorderEnabled;
    }

    /// <summary>
    /// Repeated calls do nothing. After disposal the row has no content or recognizers, and
    /// PlayAppearAsync exits.
    /// </summary>
    public void Dispose()
    {
        if (m_IsDisposed)
            return;

        m_IsDisposed = true;
        PrepareForReuse();
        DiscardCachedTemplate();
        GestureRecognizers.Clear();
        m_Surface.GestureRecognizers.Clear();
        Content = null;
    }

    /// <summary>
    /// Indentation has two modes. Without TreatFolderAsGroup, child items are indented by surface
    /// padding. In group mode ApplyGroupedAppearance indents inside the template border instead.
    /// The root divider shows only for a top-level item with spacing above it.
    /// </summary>
    private void ApplyVisualState(TreeViewVisibleItem<T> visibleItem, double availableWidth)
    {
        m_TemplateHost.Opacity = 1;
        m_TopSpacing.HeightRequest = visibleItem.TopSpacing;
        m_TopSpacing.IsVisible = visibleItem.TopSpacing > 0;
        m_RootDivider.HeightRequest = m_Owner.RootDividerThickness;
        m_RootDividerBrush.Color = m_Owner.RootDividerColor;
        m_RootDivider.Margin = m_Owner.RootDividerMargin;
        m_RootDivider.IsVisible = m_Owner.ShowRootDivider && visibleItem.TopSpacing > 0 && visibleItem.Item.Parent == null;
        m_Surface.Padding = visibleItem.Item.Parent != null && !m_Owner.TreatFolderAsGroup
            ? new Thickness(m_Owner.ChildItemIndent, 0, 0, 0)
            : Thickness.Zero;
        SetDropIndicator(TreeDropPosition.None);
    }

    /// <summary>
    /// Only a Border template keeps padding and margin, and only a RoundRectangle shape keeps its
    /// corner radius; other content leaves both flags false.
    /// </summary>
    private void CaptureTemplateAppearance(View content)
    {
        m_HasTemplateBorder = content is Border;
        m_HasRoundRectangle = false;
        if (content is not Border border)
            return;

        m_OriginalPadding = border.Padding;
        m_OriginalMargin = border.Margin;
        if (border.StrokeShape is not RoundRectangle rounded)
            return;

        m_HasRoundRectangle = true;
        m_OriginalCornerRadius = rounded.CornerRadius;
    }

    /// <summary>
    /// Originals are restored first, and then the connected sides lose their rounding. With radius
    /// 8 on each corner, ConnectTop true and ConnectBottom false, the corners become (0,0,8,8). The
    /// surface gets the same shape so both outlines match. A grouped child adds the indent to the
    /// original left padding: 12 plus 20 gives 32, and it never accumulates across binds.
    /// </summary>
    private void ApplyGroupedAppearance(TreeViewVisibleItem<T> visibleItem)
    {
        if (!m_HasTemplateBorder || m_TemplateContent is not Border border)
            return;

        border.Padding = m_OriginalPadding;
        border.Margin = m_OriginalMargin;
        if (m_HasRoundRectangle)
        {
            CornerRadius corners = new(
                visibleItem.ConnectTop ? 0 : m_OriginalCornerRadius.TopLeft,
                visibleItem.ConnectTop ? 0 : m_OriginalCornerRadius.TopRight,
                visibleItem.ConnectBottom ? 0 : m_OriginalCornerRadius.BottomLeft,
                visibleItem.ConnectBottom ? 0 : m_OriginalCornerRadius.BottomRight);
            border.StrokeShape = new RoundRectangle { CornerRadius = corners };
            m_Surface.StrokeShape = new RoundRectangle { CornerRadius = corners };
        }

        if (m_Owner.TreatFolderAsGroup && visibleItem.Item.Parent != null)
        {
            border.Padding = new Thickness(
                border.Padding.Left + m_Owner.ChildItemIndent,
                border.Padding.Top,
                border.Padding.Right,
                border.Padding.Bottom);
        }
    }

    /// <summary>
    /// Returns the row to neutral visuals but keeps the cached template. Clearing m_VisibleItem
    /// makes every gesture handler ignore events until the next bind.
    /// </summary>
    private void ResetTemplate()
    {
        // This invalidates any pending appear animation before the row can be
        // recycled, preventing a stale continuation from fading in a new item.
        m_BindVersion++;

        // Animations may have left the template faded or shifted, so these values are put back
        // before it is shown for another item.
        if (m_TemplateContent != null)
        {
            m_TemplateContent.CancelAnimations();
            m_TemplateContent.Opacity = 1;
            m_TemplateContent.TranslationY = 0;
            m_TemplateContent.BindingContext = null;
        }

        m_VisibleItem = null;
        Opacity = 1;
        m_Surface.Padding = Thickness.Zero;
        m_Surface.Background = s_TransparentBrush;
        m_Surface.Stroke = s_TransparentBrush;
        m_Surface.StrokeThickness = 0;
        m_Surface.StrokeShape = null;
        m_FolderDropHighlight.Stroke = s_TransparentBrush;
        m_FolderDropHighlight.StrokeThickness = 0;
        m_FolderDropHighlight.StrokeShape = null;
        m_FolderDropHighlight.Margin = Thickness.Zero;
        m_FolderDropHighlight.IsVisible = false;
        m_TopSpacing.HeightRequest = 0;
        m_TopSpacing.IsVisible = false;
        m_RootDivider.IsVisible = false;
    }

    /// <summary>
    /// The template is detached from the host only while it is still hosted. Clearing the flags
    /// makes the next Bind build content and capture its appearance anew.
    /// </summary>
    private void DiscardCachedTemplate()
    {
        // Stop any in-progress animation before releasing the template view.
        if (m_TemplateContent != null)
        {
            m_TemplateContent.CancelAnimations();
            m_TemplateContent.BindingContext = null;
            if (m_TemplateHost.Content == m_TemplateContent)
                m_TemplateHost.Content = null;
        }

        m_TemplateContent = null;
        m_TemplateContentIsFolder = null;
        m_HasTemplateBorder = false;
        m_HasRoundRectangle = false;
    }

    /// <summary>
    /// The version check after the delay is what makes the bumps work. If a row binds at version 5
    /// with a 100 ms delay and is recycled meanwhile (version 6), it returns and never fades in the
    /// old item.
    /// </summary>
    private async Task PlayAppearAsync(int bindVersion, uint delay)
    {
        if (delay > 0)
            await Task.Delay(TimeSpan.FromMilliseconds(delay));

        if (m_IsDisposed || bindVersion != m_BindVersion)
            return;

        await this.FadeTo(1, TreeView<T>.StructureAnimationDuration, Easing.CubicOut);
    }

    /// <summary>
    /// This async void handler catches exceptions from the owner's tap handling, so none escape the
    /// gesture event. Unbound rows ignore taps.
    /// </summary>
    private async void OnTapped(object? sender, TappedEventArgs e)
    {
        if (m_VisibleItem == null)
            return;

        try
        {
            await m_Owner.HandleRowTapAsync(m_VisibleItem.Item);
        }
        catch (Exception)
        {
            // Tap callback errors should not escape into the platform gesture pipeline.
        }
    }

    /// <summary>
    /// Cancelling the drag here stops the platform from starting it on an unbound row or an item
    /// the owner refuses.
    /// </summary>
    private void OnDragStarting(object? sender, DragStartingEventArgs e)
    {
        if (m_VisibleItem == null || !m_Owner.CanStartDrag(m_VisibleItem.Item))
        {
            e.Cancel = true;
            return;
        }

        m_Owner.BeginDrag(m_VisibleItem.Item);
        // The drag payload text falls back to "TreeItem" when Data is null or its ToString returns
        // null.
        e.Data.Text = m_VisibleItem.Item.Data?.ToString() ?? "TreeItem";
    }

    private void OnDropCompleted(object? sender, DropCompletedEventArgs e)
    {
        if (m_VisibleItem != null)
            m_Owner.EndDrag(m_VisibleItem.Item);
    }

    /// <summary>
    /// The owner picks the drop zone from the pointer position and the larger of the row and
    /// template heights. A yes maps to Copy, and a no maps to None, refusing the drop.
    /// </summary>
    private void OnDragOver(object? sender, DragEventArgs e)
    {
        if (m_VisibleItem == null)
            return;

        Point? position = e.GetPosition(this);
        double rowHeight = Math.Max(Height, m_TemplateHost.Height);
        bool canAccept = m_Owner.HandleDragOver(m_VisibleItem.Item, position, rowHeight);
        e.AcceptedOperation = canAccept ? DataPackageOperation.Copy : DataPackageOperation.None;
    }

    private void OnDragLeave(object? sender, EventArgs e)
    {
        if (m_VisibleItem != null)
            m_Owner.HandleDragLeave(m_VisibleItem.Item);
    }

    /// <summary>
    /// Uses the same height rule as OnDragOver, so the owner resolves the same zone on drop as it
    /// did while hovering.
    /// </summary>
    private async void OnDrop(object? sender, DropEventArgs e)
    {
        if (m_VisibleItem == null)
            return;

        try
        {
            await m_Owner.HandleDropAsync(m_VisibleItem.Item, e.GetPosition(this), Math.Max(Height, m_TemplateHost.Height));
        }
        catch (Exception)
        {
            // Drop callback errors should not escape into the platform gesture pipeline.
        }
    }
}
