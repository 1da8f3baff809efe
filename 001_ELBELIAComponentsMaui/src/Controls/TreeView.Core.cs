using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Layouts;

namespace ELBELIA.Components.Maui.Controls;

public sealed partial class TreeView<T> : ContentView, IDisposable, ITreeViewCore
{
    private const int MaximumRealizedRows = 160;
    private const double OverscanHeight = 768;

    internal const uint StructureAnimationDuration = 240;

    private readonly AbsoluteLayout m_RootLayout;
    private readonly ScrollView m_ScrollView;
    private readonly AbsoluteLayout m_Viewport;
    private readonly BoxView m_DropIndicator;
    private readonly SolidColorBrush m_DropIndicatorBrush;
    private readonly CustomVerticalScrollBar m_VerticalScrollBar;
    private readonly List<TreeViewVisibleItem<T>> m_VisibleItems = new();
    private readonly List<double> m_RowOffsets = new();
    private readonly Dictionary<TreeItem<T>, TreeViewRow<T>> m_RealizedRows = new();
    private readonly Stack<TreeViewRow<T>> m_RecycledRows = new();
    private readonly HashSet<TreeViewRow<T>> m_RecycledRowSet = new();
    private readonly List<TreeViewRow<T>> m_AllRows = new();
    private readonly HashSet<TreeItem<T>> m_ViewportWantedItems = new();
    private readonly List<KeyValuePair<TreeItem<T>, TreeViewRow<T>>> m_RowsToRecycle = new();
    private readonly HashSet<TreeItem<T>> m_TrackedItems = new();
    private readonly Dictionary<TreeItem<T>, List<TreeViewSourceEntry<T>>> m_Children = new();
    private readonly List<TreeViewSourceEntry<T>> m_Roots = new();

    private ObservableCollection<TreeItem<T>>? m_ItemsSource;
    private DataTemplate? m_FolderTemplate;
    private DataTemplate? m_FileTemplate;
    private bool m_IsDragEnabled = true;
    private bool m_IsDropReorderEnabled = true;
    private TreeItem<T>? m_DraggedItem;
    private TreeItem<T>? m_DropTargetItem;
    private TreeItem<T>? m_IndicatorTargetItem;
    private TreeDropPosition m_DropPosition;
    private TreeDropPosition m_IndicatorDropPosition;
    private double m_RootItemSpacing = 6;
    private double m_ChildItemIndent = 28;
    private double? m_FolderRowHeight;
    private double? m_FileRowHeight;
    private bool m_ShowRootDivider;
    private Color m_RootDividerColor = Color.FromArgb("#2B3042");
    private double m_RootDividerThickness = 1;
    private Thickness m_RootDividerMargin = Thickness.Zero;
    private Color m_HighlightColor = Color.FromArgb("#EAE8FC");
    private double m_DropIndicatorThickness = 4;
    private Thickness m_DropIndicatorMargin = new(6, 0);
    private Color m_FolderDropHighlightColor = Color.FromArgb("#EAE8FC");
    private double m_FolderDropHighlightThickness = 2;
    private bool m_TreatFolderAsGroup;
    private double m_ContentMaxWidth;
    private Thickness m_ContentMargin = Thickness.Zero;
    private bool m_VerticalScrollBarVisible = true;
    private double m_VerticalScrollBarWidth = 12;
    private Color m_VerticalScrollBarTrackColor = Color.FromArgb("#171722");
    private Color m_VerticalScrollBarThumbColor = Color.FromArgb("#4A4962");
    private double m_VerticalScrollBarCornerRadius;
    private Thickness m_VerticalScrollBarMargin = new(0, 8, 4, 8);
    private double m_VerticalScrollBarMinimumThumbHeight = 36;
    private bool m_IsApplyingModelChange;
    private bool m_IsRefreshingViewport;
    private bool m_ViewportRefreshQueued;
    private bool m_IsDisposed;
    private bool m_IsToggling;
    private bool m_RowLayoutDirty = true;
    private int m_RealizedFirstIndex = -1;
    private int m_RealizedLastIndex = -1;
    private TreeItem<T>? m_ExpandingFolder;
    private TreeItem<T>? m_DropAppearingItem;
    private IReadOnlyDictionary<TreeItem<T>, double>? m_PendingPlacementOffsets;
    private bool m_ProjectionHasFolderItems;
    private bool m_ProjectionHasFileItems;
    private int m_StructureOperationVersion;

    public TreeView()
    {
        m_RootLayout = new AbsoluteLayout
        {
            HorizontalOptions = LayoutOptions.Fill,
            VerticalOptions = LayoutOptions.Fill,
            BackgroundColor = Colors.Transparent
        };

        m_Viewport = new AbsoluteLayout
        {
            HorizontalOptions = LayoutOptions.Fill,
            VerticalOptions = LayoutOptions.Start,
            BackgroundColor = Colors.Transparent
        };
        m_DropIndicator = new BoxView { InputTransparent = true, IsVisible = false, ZIndex = 10 };
        m_DropIndicatorBrush = new SolidColorBrush(m_HighlightColor);
        m_DropIndicator.Background = m_DropIndicatorBrush;
        AbsoluteLayout.SetLayoutFlags(m_DropIndicator, AbsoluteLayoutFlags.None);
        m_Viewport.Children.Add(m_DropIndicator);
        m_ScrollView = new ScrollView
        {
            Orientation = ScrollOrientation.Vertical,
            HorizontalOptions = LayoutOptions.Fill,
            VerticalOptions = LayoutOptions.Fill,
            HorizontalScrollBarVisibility = ScrollBarVisibility.Never,
            VerticalScrollBarVisibility = ScrollBarVisibility.Never,
            BackgroundColor = Colors.Transparent,
            Content = m_Viewport
        };
        m_ScrollView.Scrolled += OnScrolled;
        m_ScrollView.SizeChanged += OnScrollViewSizeChanged;
        AbsoluteLayout.SetLayoutBounds(m_ScrollView, new Rect(0, 0, 1, 1));
        AbsoluteLayout.SetLayoutFlags(m_ScrollView, AbsoluteLayoutFlags.All);
        m_RootLayout.Children.Add(m_ScrollView);
        m_VerticalScrollBar = new CustomVerticalScrollBar(this) { ZIndex = 20 };
        AbsoluteLayout.SetLayoutBounds(m_VerticalScrollBar, new Rect(1, 0, -1, 1));
        AbsoluteLayout.SetLayoutFlags(
            m_VerticalScrollBar,
            AbsoluteLayoutFlags.PositionProportional | AbsoluteLayoutFlags.HeightProportional);
        m_RootLayout.Children.Add(m_VerticalScrollBar);
        Content = m_RootLayout;
    }

    public ObservableCollection<TreeItem<T>>? ItemsSource
    {
        get => m_ItemsSource;
        set
        {
            if (ReferenceEquals(m_ItemsSource, value))
            {
                return;
            }

            DetachItemsSource();
            m_ItemsSource = value;
            AttachItemsSource();
            RebuildProjection(preserveAnchor: false);
        }
    }

    public DataTemplate? FolderTemplate
    {
        get => m_FolderTemplate;
        set
        {
            if (ReferenceEquals(m_FolderTemplate, value))
            {
                return;
            }

            m_FolderTemplate = value;
            InvalidateTemplateMeasurements();
        }
    }

    public DataTemplate? FileTemplate
    {
        get => m_FileTemplate;
        set
        {
            if (ReferenceEquals(m_FileTemplate, value))
            {
                return;
            }

            m_FileTemplate = value;
            InvalidateTemplateMeasurements();
        }
    }

    public bool IsDragEnabled
    {
        get => m_IsDragEnabled;
        set
        {
            if (m_IsDragEnabled == value)
            {
                return;
            }

            m_IsDragEnabled = value;
            if (!m_IsDragEnabled)
            {
                ClearDragState();
            }

            UpdateRealizedInteractionState();
        }
    }

    public bool IsDropReorderEnabled
    {
        get => m_IsDropReorderEnabled;
        set
        {
            if (m_IsDropReorderEnabled == value)
            {
                return;
            }

            m_IsDropReorderEnabled = value;
            ClearDragState();
            UpdateRealizedInteractionState();
        }
    }

    public double RootItemSpacing
    {
        get => m_RootItemSpacing;
        set
        {
            var validated = Math.Max(0, value);
            if (Math.Abs(m_RootItemSpacing - validated) < double.Epsilon)
            {
                return;
            }

            m_RootItemSpacing = validated;
            RebuildProjection(preserveAnchor: true);
        }
    }

    public double ChildItemIndent
    {
        get => m_ChildItemIndent;
        set
        {
            var validated = Math.Max(0, value);
            if (Math.Abs(m_ChildItemIndent - validated) < double.Epsilon)
            {
                return;
            }

            m_ChildItemIndent = validated;
            RebindRealizedRows();
        }
    }

    public bool ShowRootDivider
    {
        get => m_ShowRootDivider;
        set
        {
            if (m_ShowRootDivider == value)
            {
                return;
            }

            m_ShowRootDivider = value;
            RebindRealizedRows();
        }
    }

    public Color RootDividerColor
    {
        get => m_RootDividerColor;
        set
        {
            if (ReferenceEquals(m_RootDividerColor, value))
            {
                return;
            }

            m_RootDividerColor = value;
            RebindRealizedRows();
        }
    }

    public double RootDividerThickness
    {
        get => m_RootDividerThickness;
        set
        {
            var validated = Math.Max(0, value);
            if (Math.Abs(m_RootDividerThickness - validated) < double.Epsilon)
            {
                return;
            }

            m_RootDividerThickness = validated;
            RebindRealizedRows();
        }
    }

    public Thickness RootDividerMargin
    {
        get => m_RootDividerMargin;
        set
        {
            if (m_RootDividerMargin.Equals(value))
            {
                return;
            }

            m_RootDividerMargin = value;
            RebindRealizedRows();
        }
    }

    public Color HighlightColor
    {
        get => m_HighlightColor;
        set
        {
            if (ReferenceEquals(m_HighlightColor, value))
            {
                return;
            }

            m_HighlightColor = value;
            UpdateDropTargetVisuals();
        }
    }

    public double DropIndicatorThickness
    {
        get => m_DropIndicatorThickness;
        set
        {
            m_DropIndicatorThickness = Math.Max(0, value);
            UpdateDropTargetVisuals();
        }
    }

    public Thickness DropIndicatorMargin
    {
        get => m_DropIndicatorMargin;
        set
        {
            m_DropIndicatorMargin = value;
            UpdateDropTargetVisuals();
        }
    }

    public Color FolderDropHighlightColor
    {
        get => m_FolderDropHighlightColor;
        set
        {
            if (ReferenceEquals(m_FolderDropHighlightColor, value))
            {
                return;
            }

            m_FolderDropHighlightColor = value;
            UpdateDropTargetVisuals();
        }
    }

    public double FolderDropHighlightThickness
    {
        get => m_FolderDropHighlightThickness;
        set
        {
            m_FolderDropHighlightThickness = Math.Max(0, value);
            UpdateDropTargetVisuals();
        }
    }

    public bool TreatFolderAsGroup
    {
        get => m_TreatFolderAsGroup;
        set
        {
            if (m_TreatFolderAsGroup == value)
            {
                return;
            }

            m_TreatFolderAsGroup = value;
            RebuildProjection(preserveAnchor: true);
        }
    }

    public double ContentMaxWidth
    {
        get => m_ContentMaxWidth;
        set
        {
            var validated = Math.Max(0, value);
            if (Math.Abs(m_ContentMaxWidth - validated) < double.Epsilon)
            {
                return;
            }

            m_ContentMaxWidth = validated;
            InvalidateTemplateMeasurements();
        }
    }

    public Thickness ContentMargin
    {
        get => m_ContentMargin;
        set
        {
            if (m_ContentMargin.Equals(value))
            {
                return;
            }

            m_ContentMargin = value;
            InvalidateTemplateMeasurements();
        }
    }

    public bool VerticalScrollBarVisible
    {
        get => m_VerticalScrollBarVisible;
        set
        {
            if (m_VerticalScrollBarVisible == value)
            {
                return;
            }

            m_VerticalScrollBarVisible = value;
            UpdateVerticalScrollBar();
        }
    }

    public double VerticalScrollBarWidth
    {
        get => m_VerticalScrollBarWidth;
        set
        {
            var validated = Math.Max(0, value);
            if (Math.Abs(m_VerticalScrollBarWidth - validated) < double.Epsilon)
            {
                return;
            }

            m_VerticalScrollBarWidth = validated;
            UpdateVerticalScrollBar();
        }
    }

    public Color VerticalScrollBarTrackColor
    {
        get => m_VerticalScrollBarTrackColor;
        set
        {
            if (ReferenceEquals(m_VerticalScrollBarTrackColor, value))
            {
                return;
            }

            m_VerticalScrollBarTrackColor = value;
            UpdateVerticalScrollBar();
        }
    }

    public Color VerticalScrollBarThumbColor
    {
        get => m_VerticalScrollBarThumbColor;
        set
        {
            if (ReferenceEquals(m_VerticalScrollBarThumbColor, value))
            {
                return;
            }

            m_VerticalScrollBarThumbColor = value;
            UpdateVerticalScrollBar();
        }
    }

    public double VerticalScrollBarCornerRadius
    {
        get => m_VerticalScrollBarCornerRadius;
        set
        {
            var validated = Math.Max(0, value);
            if (Math.Abs(m_VerticalScrollBarCornerRadius - validated) < double.Epsilon)
            {
                return;
            }

            m_VerticalScrollBarCornerRadius = validated;
            UpdateVerticalScrollBar();
        }
    }

    public Thickness VerticalScrollBarMargin
    {
        get => m_VerticalScrollBarMargin;
        set
        {
            if (m_VerticalScrollBarMargin.Equals(value))
            {
                return;
            }

            m_VerticalScrollBarMargin = value;
            UpdateVerticalScrollBar();
        }
    }

    public double VerticalScrollBarMinimumThumbHeight
    {
        get => m_VerticalScrollBarMinimumThumbHeight;
        set
        {
            var validated = Math.Max(0, value);
            if (Math.Abs(m_VerticalScrollBarMinimumThumbHeight - validated) < double.Epsilon)
            {
                return;
            }

            m_VerticalScrollBarMinimumThumbHeight = validated;
            UpdateVerticalScrollBar();
        }
    }

    public event EventHandler<TreeItemEventArgs<T>>? ItemInvoked;
    public event EventHandler<TreeItemEventArgs<T>>? FolderToggled;
    public event EventHandler<TreeItemDropEventArgs<T>>? ItemDropped;
    public event EventHandler<TreeItemDragCompletedEventArgs<T>>? ItemDragCompleted;

    event EventHandler<TreeItemHostEventArgs>? ITreeViewCore.ItemInvoked
    {
        add => m_HostItemInvoked += value;
        remove => m_HostItemInvoked -= value;
    }

    event EventHandler<TreeItemHostEventArgs>? ITreeViewCore.FolderToggled
    {
        add => m_HostFolderToggled += value;
        remove => m_HostFolderToggled -= value;
    }

    event EventHandler<TreeItemDropHostEventArgs>? ITreeViewCore.ItemDropped
    {
        add => m_HostItemDropped += value;
        remove => m_HostItemDropped -= value;
    }

    event EventHandler<TreeItemDragCompletedHostEventArgs>? ITreeViewCore.ItemDragCompleted
    {
        add => m_HostItemDragCompleted += value;
        remove => m_HostItemDragCompleted -= value;
    }

    Task ITreeViewCore.SetFolderExpandedAsync(object item, bool isExpanded)
        => item is TreeItem<T> treeItem
            ? SetFolderExpandedAsync(treeItem, isExpanded)
            : throw new ArgumentException($"Expected TreeItem<{typeof(T).Name}>.", nameof(item));

    Task ITreeViewCore.ScrollItemIntoViewAsync(object item, bool animated)
        => item is TreeItem<T> treeItem
            ? ScrollItemIntoViewAsync(treeItem, animated)
            : throw new ArgumentException($"Expected TreeItem<{typeof(T).Name}>.", nameof(item));

    private event EventHandler<TreeItemHostEventArgs>? m_HostItemInvoked;
    private event EventHandler<TreeItemHostEventArgs>? m_HostFolderToggled;
    private event EventHandler<TreeItemDropHostEventArgs>? m_HostItemDropped;
    private event EventHandler<TreeItemDragCompletedHostEventArgs>? m_HostItemDragCompleted;

    void ITreeViewCore.Apply(TreeViewConfiguration configuration)
    {
        FolderTemplate = configuration.FolderTemplate;
        FileTemplate = configuration.FileTemplate;
        IsDragEnabled = configuration.IsDragEnabled;
        IsDropReorderEnabled = configuration.IsDropReorderEnabled;
        RootItemSpacing = configuration.RootItemSpacing;
        ChildItemIndent = configuration.ChildItemIndent;
        ShowRootDivider = configuration.ShowRootDivider;
        RootDividerColor = configuration.RootDividerColor;
        RootDividerThickness = configuration.RootDividerThickness;
        RootDividerMargin = configuration.RootDividerMargin;
        HighlightColor = configuration.HighlightColor;
        DropIndicatorThickness = configuration.DropIndicatorThickness;
        DropIndicatorMargin = configuration.DropIndicatorMargin;
        FolderDropHighlightColor = configuration.FolderDropHighlightColor;
        FolderDropHighlightThickness = configuration.FolderDropHighlightThickness;
        TreatFolderAsGroup = configuration.TreatFolderAsGroup;
        ContentMaxWidth = configuration.ContentMaxWidth;
        ContentMargin = configuration.ContentMargin;
        VerticalScrollBarVisible = configuration.VerticalScrollBarVisible;
        VerticalScrollBarWidth = configuration.VerticalScrollBarWidth;
        VerticalScrollBarTrackColor = configuration.VerticalScrollBarTrackColor;
        VerticalScrollBarThumbColor = configuration.VerticalScrollBarThumbColor;
        VerticalScrollBarCornerRadius = configuration.VerticalScrollBarCornerRadius;
        VerticalScrollBarMargin = configuration.VerticalScrollBarMargin;
        VerticalScrollBarMinimumThumbHeight = configuration.VerticalScrollBarMinimumThumbHeight;
        if (configuration.ItemsSource is null)
        {
            ItemsSource = null;
        }
        else if (configuration.ItemsSource is ObservableCollection<TreeItem<T>> typedItemsSource)
        {
            ItemsSource = typedItemsSource;
        }
        else
        {
            throw new InvalidOperationException($"TreeView expected ObservableCollection<TreeItem<{typeof(T).Name}>>.");
        }
    }

    public void Dispose()
    {
        if (m_IsDisposed)
        {
            return;
        }

        m_IsDisposed = true;
        m_StructureOperationVersion++;
        m_ScrollView.Scrolled -= OnScrolled;
        m_ScrollView.SizeChanged -= OnScrollViewSizeChanged;
        m_VerticalScrollBar.Dispose();
        DetachItemsSource();
        ClearDragState();
        ReleaseRealizedRows(recycle: false);
        foreach (var row in m_AllRows)
        {
            row.Dispose();
        }

        m_AllRows.Clear();
        m_RecycledRows.Clear();
        m_RecycledRowSet.Clear();
        m_Viewport.Children.Clear();
        m_VisibleItems.Clear();
        m_RowOffsets.Clear();
        m_Children.Clear();
        m_Roots.Clear();
        m_ScrollView.Content = null;
        m_RootLayout.Children.Clear();
        Content = null;
    }

    internal async Task HandleRowTapAsync(TreeItem<T> item)
    {
        if (m_IsDisposed)
        {
            return;
        }

        if (!item.IsFolder)
        {
            ItemInvoked?.Invoke(this, new TreeItemEventArgs<T>(item));
            m_HostItemInvoked?.Invoke(this, new TreeItemHostEventArgs(item, item.Data));
            return;
        }

        await SetFolderExpandedAsync(item, !item.IsExpanded || !item.ChildrenLoaded);
    }

    internal async Task SetFolderExpandedAsync(
        TreeItem<T> item,
        bool isExpanded,
        bool preserveAnchor = true)
    {
        if (m_IsDisposed
            || !item.IsFolder
            || (item.IsExpanded == isExpanded && item.ChildrenLoaded == isExpanded))
        {
            return;
        }

        if (m_IsToggling)
        {
            return;
        }

        m_IsToggling = true;

        var operationVersion = ++m_StructureOperationVersion;
        try
        {
            if (!isExpanded && item.IsExpanded && item.ChildrenLoaded)
            {
                var collapsingRows = m_VisibleItems
                    .Where(visibleItem => ReferenceEquals(visibleItem.Item.Parent, item))
                    .Select(visibleItem => m_RealizedRows.GetValueOrDefault(visibleItem.Item))
                    .Where(row => row is not null)
                    .Select(row => row!.PlayCollapseAsync())
                    .ToArray();
                if (collapsingRows.Length > 0)
                {
                    await Task.WhenAll(collapsingRows);
                }

                if (!IsCurrentStructureOperation(operationVersion))
                {
                    return;
                }
            }

            m_PendingPlacementOffsets = isExpanded
                ? CaptureRealizedRowOffsets()
                : null;
            SetExpandedState(item, isExpanded, childrenLoaded: isExpanded);
            m_ExpandingFolder = isExpanded ? item : null;
            RebuildProjection(
                preserveAnchor,
                rebuildIndex: false,
                releaseRealizedRows: false);

            RefreshViewportImmediately();
            FolderToggled?.Invoke(this, new TreeItemEventArgs<T>(item));
            m_HostFolderToggled?.Invoke(this, new TreeItemHostEventArgs(item, item.Data));
        }
        finally
        {
            m_IsToggling = false;
        }
    }

    internal async Task ScrollItemIntoViewAsync(TreeItem<T> item, bool animated)
    {
        if (m_IsDisposed)
        {
            return;
        }

        var ancestors = new Stack<TreeItem<T>>();
        for (var parent = item.Parent; parent is not null; parent = parent.Parent)
        {
            ancestors.Push(parent);
        }

        var expandedAncestor = false;
        while (ancestors.Count > 0)
        {
            var ancestor = ancestors.Pop();
            expandedAncestor |= !ancestor.IsExpanded || !ancestor.ChildrenLoaded;
            await SetFolderExpandedAsync(ancestor, true, false);
        }

        if (expandedAncestor)
        {
            await WaitForViewportHeightAsync(GetVerticalScrollContentHeight());
        }

        if (m_IsDisposed
            || !TryFindVisibleIndex(item, out var visibleIndex)
            || m_ScrollView.Height <= 0)
        {
            return;
        }

        var target = m_VisibleItems[visibleIndex];
        var viewportTop = m_ScrollView.ScrollY;
        var viewportBottom = viewportTop + m_ScrollView.Height;
        var destination = target.Offset < viewportTop
            ? target.Offset
            : target.Offset + target.Extent > viewportBottom
                ? target.Offset + target.Extent - m_ScrollView.Height
                : viewportTop;
        var maximumScroll = Math.Max(
            0,
            GetVerticalScrollContentHeight() - m_ScrollView.Height);
        await m_ScrollView.ScrollToAsync(0, Math.Clamp(destination, 0, maximumScroll), animated);
    }

    internal bool CanStartDrag(TreeItem<T> item)
        => m_IsDragEnabled && (m_IsDropReorderEnabled || !item.IsFolder);

    internal void BeginDrag(TreeItem<T> item)
    {
        if (!CanStartDrag(item))
        {
            return;
        }

        m_DraggedItem = item;
        SetDropTarget(null, TreeDropPosition.None);
    }

    internal void EndDrag(TreeItem<T> item)
    {
        ItemDragCompleted?.Invoke(this, new TreeItemDragCompletedEventArgs<T>(item));
        m_HostItemDragCompleted?.Invoke(this, new TreeItemDragCompletedHostEventArgs(item, item.Data));
        ClearDragState();
    }

    internal bool HandleDragOver(TreeItem<T> target, Point? point, double height)
    {
        if (!m_IsDropReorderEnabled || m_DraggedItem is null || ReferenceEquals(m_DraggedItem, target))
        {
            SetDropTarget(null, TreeDropPosition.None);
            return false;
        }

        var position = ResolveDropPosition(target, point, height);
        if (!CanDrop(m_DraggedItem, target, position))
        {
            SetDropTarget(null, TreeDropPosition.None);
            return false;
        }

        SetDropTarget(target, position);
        return true;
    }

    internal void HandleDragLeave(TreeItem<T> target)
    {
        if (ReferenceEquals(target, m_DropTargetItem))
        {
            SetDropTarget(null, TreeDropPosition.None);
        }
    }

    internal async Task HandleDropAsync(TreeItem<T> target, Point? point, double height)
    {
        if (!m_IsDropReorderEnabled || m_DraggedItem is null)
        {
            ClearDragState();
            return;
        }

        var dragged = m_DraggedItem;
        var operationVersion = ++m_StructureOperationVersion;
        var position = ResolveDropPosition(target, point, height);
        if (!CanDrop(dragged, target, position))
        {
            ClearDragState();
            return;
        }

        var draggedRows = GetVisibleDragRows(dragged);
        if (draggedRows.Length > 0)
        {
            await Task.WhenAll(draggedRows.Select(row => row.PlayDropOutAsync()));
            if (!IsCurrentStructureOperation(operationVersion)
                || !m_RealizedRows.TryGetValue(dragged, out var realizedRow)
                || !realizedRow.IsBoundTo(dragged))
            {
                ClearDragState();
                return;
            }

            RecycleRow(dragged, realizedRow);
        }

        var previousOffsets = CaptureRealizedRowOffsets();
        var wasChild = ApplyDrop(dragged, target, position);
        m_PendingPlacementOffsets = previousOffsets;
        m_DropAppearingItem = dragged;
        RebuildProjection(
            preserveAnchor: false,
            rebuildIndex: true,
            releaseRealizedRows: false);
        RefreshViewportImmediately();
        ItemDropped?.Invoke(this, new TreeItemDropEventArgs<T>(
            dragged,
            target,
            position,
            wasChild));
        m_HostItemDropped?.Invoke(
            this,
            new TreeItemDropHostEventArgs(
                dragged,
                target,
                dragged.Data,
                target.Data,
                position,
                wasChild));
        ClearDragState();
        await Task.CompletedTask;
    }

    internal View CreateItemContent(TreeItem<T> item)
    {
        var template = item.IsFolder ? m_FolderTemplate : m_FileTemplate;
        if (template is null)
        {
            return CreateFallbackTemplate(item.IsFolder);
        }

        var content = template.CreateContent() as View
            ?? throw new InvalidOperationException("TreeView templates must create View instances.");
        content.BindingContext = item;
        return content;
    }

    private void AttachItemsSource()
    {
        if (m_ItemsSource is null)
        {
            return;
        }

        m_ItemsSource.CollectionChanged += OnItemsSourceCollectionChanged;
        RebuildIndex();
    }

    private void DetachItemsSource()
    {
        if (m_ItemsSource is not null)
        {
            m_ItemsSource.CollectionChanged -= OnItemsSourceCollectionChanged;
        }

        foreach (var item in m_TrackedItems)
        {
            item.PropertyChanged -= OnItemPropertyChanged;
        }

        m_TrackedItems.Clear();
        m_Children.Clear();
        m_Roots.Clear();
    }

    private void RebuildIndex()
    {
        m_Children.Clear();
        m_Roots.Clear();
        if (m_ItemsSource is null)
        {
            return;
        }

        var membershipUnchanged = m_TrackedItems.Count == m_ItemsSource.Count;
        if (membershipUnchanged)
        {
            foreach (var item in m_ItemsSource)
            {
                if (!m_TrackedItems.Contains(item))
                {
                    membershipUnchanged = false;
                    break;
                }
            }
        }

        if (!membershipUnchanged)
        {
            foreach (var item in m_TrackedItems)
            {
                item.PropertyChanged -= OnItemPropertyChanged;
            }

            m_TrackedItems.Clear();
        }

        for (var index = 0; index < m_ItemsSource.Count; index++)
        {
            var item = m_ItemsSource[index];
            if (m_TrackedItems.Add(item))
            {
                item.PropertyChanged += OnItemPropertyChanged;
            }

            var entry = new TreeViewSourceEntry<T>(item, index);
            if (item.Parent is null)
            {
                m_Roots.Add(entry);
            }
            else
            {
                if (!m_Children.TryGetValue(item.Parent, out var siblings))
                {
                    siblings = new List<TreeViewSourceEntry<T>>();
                    m_Children.Add(item.Parent, siblings);
                }

                siblings.Add(entry);
            }
        }

        m_Roots.Sort(TreeViewSourceEntry<T>.Comparer);
        foreach (var siblings in m_Children.Values)
        {
            siblings.Sort(TreeViewSourceEntry<T>.Comparer);
        }

        m_IsApplyingModelChange = true;
        try
        {
            foreach (var item in m_ItemsSource)
            {
                item.ChildCount = item.IsFolder && m_Children.TryGetValue(item, out var children)
                    ? children.Count
                    : 0;
            }
        }
        finally
        {
            m_IsApplyingModelChange = false;
        }
    }

    private void RebuildProjection(
        bool preserveAnchor,
        bool rebuildIndex = true,
        bool releaseRealizedRows = true)
    {
        if (m_IsDisposed)
        {
            return;
        }

        var anchor = preserveAnchor ? CaptureScrollAnchor() : null;
        if (rebuildIndex)
        {
            RebuildIndex();
        }

        if (releaseRealizedRows)
        {
            ReleaseRealizedRows(recycle: true);
        }

        m_RowLayoutDirty = true;
        m_VisibleItems.Clear();
        m_ProjectionHasFolderItems = false;
        m_ProjectionHasFileItems = false;
        for (var rootIndex = 0; rootIndex < m_Roots.Count; rootIndex++)
        {
            var root = m_Roots[rootIndex].Item;
            if (root.IsFolder)
            {
                m_ProjectionHasFolderItems = true;
            }
            else
            {
                m_ProjectionHasFileItems = true;
            }

            var topSpacing = rootIndex == 0 ? 0 : m_RootItemSpacing;
            var group = m_Children.GetValueOrDefault(root);
            var hasGroupChildren = group is not null && group.Count > 0;
            var isGrouped = m_TreatFolderAsGroup && hasGroupChildren;
            var showsGroupChildren = root.IsFolder && root.IsExpanded && root.ChildrenLoaded && hasGroupChildren;
            var rootAnimates = IsDropAppearingItem(root);
            m_VisibleItems.Add(new TreeViewVisibleItem<T>(
                root,
                topSpacing,
                isEmbedded: false,
                showsDivider: isGrouped && showsGroupChildren,
                rootAnimates,
                appearanceDelay: rootAnimates ? StructureAnimationDuration : 0));
            if (showsGroupChildren)
            {
                for (var childIndex = 0; childIndex < group!.Count; childIndex++)
                {
                    if (group[childIndex].Item.IsFolder)
                    {
                        m_ProjectionHasFolderItems = true;
                    }
                    else
                    {
                        m_ProjectionHasFileItems = true;
                    }

                    var childAnimates = ReferenceEquals(root, m_ExpandingFolder);
                    var childAppears = IsDropAppearingItem(group[childIndex].Item);
                    m_VisibleItems.Add(new TreeViewVisibleItem<T>(
                        group[childIndex].Item,
                        0,
                        isGrouped,
                        isGrouped && childIndex < group.Count - 1,
                        childAnimates || childAppears,
                        childAppears ? StructureAnimationDuration : 0));
                }
            }
        }

        if (!RecalculateOffsets(
                anchor,
                restoreScrollPosition: true))
        {
            return;
        }

        QueueViewportRefresh();
    }

    private bool RecalculateOffsets(
        TreeViewScrollAnchor<T>? anchor,
        bool restoreScrollPosition = true)
    {
        if (!EnsureTemplateMeasurements(out _))
        {
            return false;
        }

        m_RowOffsets.Clear();
        double offset = m_ContentMargin.Top;
        m_RowOffsets.Add(offset);
        foreach (var visibleItem in m_VisibleItems)
        {
            visibleItem.ContentHeight = GetContentHeight(visibleItem.Item);
            visibleItem.Offset = offset;
            visibleItem.Extent = visibleItem.TopSpacing + visibleItem.ContentHeight;
            offset += visibleItem.Extent;
            m_RowOffsets.Add(offset);
        }

        var totalHeight = GetVerticalScrollContentHeight();
        UpdateViewportHeight(totalHeight);
        UpdateVerticalScrollBar();
        if (restoreScrollPosition
            && anchor is not null
            && TryFindVisibleIndex(anchor.Item, out var index))
        {
            var offsetWithinItem = anchor.OffsetWithinItem;
            var maximumScroll = Math.Max(
                0,
                totalHeight - m_ScrollView.Height);
            var destination = Math.Clamp(
                m_VisibleItems[index].Offset + offsetWithinItem,
                0,
                maximumScroll);
            _ = m_ScrollView.ScrollToAsync(0, destination, false);
        }

        return true;
    }

    private TreeViewScrollAnchor<T>? CaptureScrollAnchor()
    {
        if (m_VisibleItems.Count == 0 || m_RowOffsets.Count != m_VisibleItems.Count + 1)
        {
            return null;
        }

        var index = FindVisibleIndexAtOffset(m_ScrollView.ScrollY);
        var item = m_VisibleItems[index];
        return new TreeViewScrollAnchor<T>(item.Item, m_ScrollView.ScrollY - item.Offset);
    }

    private double GetContentHeight(TreeItem<T> item)
    {
        return item.IsFolder ? m_FolderRowHeight!.Value : m_FileRowHeight!.Value;
    }

    private double GetContentWidth(double viewportWidth)
    {
        var availableWidth = Math.Max(0, viewportWidth - m_ContentMargin.Left - m_ContentMargin.Right);
        return m_ContentMaxWidth > 0
            ? Math.Min(availableWidth, m_ContentMaxWidth)
            : availableWidth;
    }

    private double GetContentLeft(double viewportWidth)
    {
        var availableWidth = Math.Max(0, viewportWidth - m_ContentMargin.Left - m_ContentMargin.Right);
        return m_ContentMargin.Left + Math.Max(0, availableWidth - GetContentWidth(viewportWidth)) / 2;
    }

    private void OnScrolled(object? sender, ScrolledEventArgs e)
    {
        RefreshViewportImmediately();
        UpdateVerticalScrollBar();
    }

    private void OnScrollViewSizeChanged(object? sender, EventArgs e)
    {
        if ((!AreTemplateMeasurementsReady()
                && EnsureTemplateMeasurements(out var geometryChanged))
            && geometryChanged)
        {
            RecalculateOffsets(null, restoreScrollPosition: false);
        }

        if (m_RowOffsets.Count > 0)
        {
            UpdateViewportHeight(GetVerticalScrollContentHeight());
        }

        m_RowLayoutDirty = true;
        UpdateVerticalScrollBar();
        RefreshViewportImmediately();
    }

    private void UpdateViewportHeight(double contentHeight)
    {
        m_Viewport.HeightRequest = Math.Max(
            contentHeight,
            Math.Max(m_ScrollView.Height, 0));
    }

    private void UpdateVerticalScrollBar()
    {
        var contentHeight = GetVerticalScrollContentHeight();
        m_VerticalScrollBar.WidthRequest = m_VerticalScrollBarWidth;
        m_VerticalScrollBar.IsVisible = m_VerticalScrollBarVisible
            && m_VerticalScrollBarWidth > 0
            && contentHeight > m_ScrollView.Height + 0.5;
        m_VerticalScrollBar.Invalidate();
    }

    private double GetVerticalScrollContentHeight()
    {
        return m_RowOffsets.Count == 0
            ? 0
            : m_RowOffsets[^1] + m_ContentMargin.Bottom;
    }

    private Task WaitForViewportHeightAsync(double contentHeight)
    {
        if (m_Viewport.Height + 0.5 >= contentHeight)
        {
            return Task.CompletedTask;
        }

        var completionSource = new TaskCompletionSource(
            TaskCreationOptions.RunContinuationsAsynchronously);
        EventHandler? sizeChanged = null;
        sizeChanged = (_, _) =>
        {
            if (m_Viewport.Height + 0.5 < contentHeight)
            {
                return;
            }

            m_Viewport.SizeChanged -= sizeChanged;
            completionSource.TrySetResult();
        };
        m_Viewport.SizeChanged += sizeChanged;

        // Closes the race between the initial Height read and subscription.
        if (m_Viewport.Height + 0.5 >= contentHeight)
        {
            m_Viewport.SizeChanged -= sizeChanged;
            completionSource.TrySetResult();
        }

        return completionSource.Task;
    }

    private void ScrollVerticallyByThumbDelta(
        double pressedScrollY,
        double pointerDeltaY,
        double trackHeight,
        double thumbHeight)
    {
        var contentHeight = GetVerticalScrollContentHeight();
        var viewportHeight = Math.Max(0, m_ScrollView.Height);
        var maximumScroll = Math.Max(0, contentHeight - viewportHeight);
        var maximumThumbTravel = Math.Max(0, trackHeight - thumbHeight);
        if (maximumScroll <= 0 || maximumThumbTravel <= 0)
        {
            return;
        }

        var destination = Math.Clamp(
            pressedScrollY + pointerDeltaY * maximumScroll / maximumThumbTravel,
            0,
            maximumScroll);
        _ = m_ScrollView.ScrollToAsync(0, destination, false);
    }

    private void RefreshViewportImmediately()
    {
        if (m_IsDisposed)
        {
            return;
        }

        if (m_IsRefreshingViewport)
        {
            QueueViewportRefresh();
            return;
        }

        RefreshViewport();
    }

    private void QueueViewportRefresh()
    {
        if (m_IsDisposed || m_ViewportRefreshQueued)
        {
            return;
        }

        m_ViewportRefreshQueued = true;
        Dispatcher.Dispatch(() =>
        {
            m_ViewportRefreshQueued = false;
            RefreshViewport();
        });
    }

    private void RefreshViewport()
    {
        if (m_IsDisposed || m_IsRefreshingViewport)
        {
            return;
        }

        if (m_VisibleItems.Count == 0)
        {
            ReleaseRealizedRows(recycle: true);
            m_PendingPlacementOffsets = null;
            return;
        }

        if (m_RowOffsets.Count != m_VisibleItems.Count + 1
            && !RecalculateOffsets(null, restoreScrollPosition: false))
        {
            return;
        }

        var viewportHeight = m_ScrollView.Height;
        var viewportWidth = m_ScrollView.Width;
        var contentLeft = GetContentLeft(viewportWidth);
        var contentWidth = GetContentWidth(viewportWidth);
        if (viewportHeight <= 0 || viewportWidth <= 0)
        {
            return;
        }

        var pendingOffsets = m_PendingPlacementOffsets;
        m_PendingPlacementOffsets = null;
        var geometryChanged = m_RowLayoutDirty || pendingOffsets is not null;
        m_RowLayoutDirty = false;
        m_IsRefreshingViewport = true;
        try
        {
            var realizedTop = Math.Max(0, m_ScrollView.ScrollY - OverscanHeight);
            var realizedBottom = m_ScrollView.ScrollY + viewportHeight + OverscanHeight;
            var firstIndex = FindVisibleIndexAtOffset(realizedTop);
            var lastIndex = FindVisibleIndexAtOffset(realizedBottom);
            lastIndex = Math.Min(lastIndex, firstIndex + MaximumRealizedRows - 1);
            var visibleTop = FindVisibleIndexAtOffset(m_ScrollView.ScrollY);
            var visibleBottom = FindVisibleIndexAtOffset(
                m_ScrollView.ScrollY + viewportHeight);
            if (!geometryChanged
                && pendingOffsets is null
                && firstIndex == m_RealizedFirstIndex
                && lastIndex == m_RealizedLastIndex
                && m_RealizedRows.Count == lastIndex - firstIndex + 1)
            {
                UpdateDropTargetVisuals();
                return;
            }

            m_ViewportWantedItems.Clear();
            for (var index = firstIndex; index <= lastIndex; index++)
            {
                m_ViewportWantedItems.Add(m_VisibleItems[index].Item);
            }

            m_RowsToRecycle.Clear();
            foreach (var entry in m_RealizedRows)
            {
                if (!m_ViewportWantedItems.Contains(entry.Key))
                {
                    m_RowsToRecycle.Add(entry);
                }
            }

            foreach (var entry in m_RowsToRecycle)
            {
                RecycleRow(entry.Key, entry.Value);
            }

            for (var index = firstIndex; index <= lastIndex; index++)
            {
                var visibleItem = m_VisibleItems[index];
                if (!m_RealizedRows.TryGetValue(visibleItem.Item, out var row))
                {
                    row = RentRow();
                    m_RealizedRows.Add(visibleItem.Item, row);
                    var shouldAnimate = visibleItem.AnimateOnBind
                        && index >= visibleTop
                        && index <= visibleBottom;
                    row.Bind(visibleItem, contentWidth, shouldAnimate);
                    row.Place(contentLeft, visibleItem.Offset, contentWidth, visibleItem.Extent);
                }
                else if (geometryChanged)
                {
                    row.Update(visibleItem, contentWidth);
                    double? previousOffset = pendingOffsets is not null
                        && pendingOffsets.TryGetValue(visibleItem.Item, out var value)
                            ? value
                            : null;
                    row.Place(
                        contentLeft,
                        visibleItem.Offset,
                        contentWidth,
                        visibleItem.Extent,
                        previousOffset);
                }
            }

            m_RealizedFirstIndex = firstIndex;
            m_RealizedLastIndex = lastIndex;
            UpdateDropTargetVisuals();
            if (m_ExpandingFolder is not null || m_DropAppearingItem is not null)
            {
                foreach (var visibleItem in m_VisibleItems)
                {
                    if (visibleItem.AnimateOnBind)
                    {
                        visibleItem.AnimateOnBind = false;
                        visibleItem.AppearanceDelay = 0;
                    }
                }

                m_ExpandingFolder = null;
                m_DropAppearingItem = null;
            }
        }
        finally
        {
            m_IsRefreshingViewport = false;
        }
    }

    private TreeViewRow<T> RentRow()
    {
        if (m_RecycledRows.TryPop(out var row))
        {
            m_RecycledRowSet.Remove(row);
            return row;
        }

        var newRow = new TreeViewRow<T>(this);
        m_AllRows.Add(newRow);
        m_Viewport.Children.Add(newRow);
        return newRow;
    }

    private void RecycleRow(TreeItem<T> item, TreeViewRow<T> row)
    {
        if (!m_RealizedRows.TryGetValue(item, out var boundRow)
            || !ReferenceEquals(boundRow, row))
        {
            return;
        }

        m_RealizedRows.Remove(item);
        row.PrepareForReuse();
        if (m_RealizedRows.Count + m_RecycledRows.Count < GetRowPoolCapacity()
            && m_RecycledRowSet.Add(row))
        {
            m_RecycledRows.Push(row);
        }
        else
        {
            RemoveRow(row);
        }
    }

    private int GetRowPoolCapacity()
        => Math.Min(MaximumRealizedRows, m_ItemsSource?.Count ?? 0);

    private void RemoveRow(TreeViewRow<T> row)
    {
        m_AllRows.Remove(row);
        m_Viewport.Children.Remove(row);
        row.Dispose();
    }

    private void ReleaseRealizedRows(bool recycle)
    {
        foreach (var entry in m_RealizedRows.ToArray())
        {
            if (recycle)
            {
                RecycleRow(entry.Key, entry.Value);
            }
            else
            {
                m_RealizedRows.Remove(entry.Key);
                m_Viewport.Children.Remove(entry.Value);
                entry.Value.PrepareForReuse();
                entry.Value.Dispose();
            }
        }

        m_RealizedRows.Clear();
        m_RealizedFirstIndex = -1;
        m_RealizedLastIndex = -1;
    }

    private void RebindRealizedRows()
    {
        foreach (var entry in m_RealizedRows)
        {
            if (TryFindVisibleIndex(entry.Key, out var index))
            {
                entry.Value.Update(m_VisibleItems[index], GetContentWidth(m_ScrollView.Width));
            }
        }
    }

    private Dictionary<TreeItem<T>, double> CaptureRealizedRowOffsets()
    {
        var offsets = new Dictionary<TreeItem<T>, double>(m_RealizedRows.Count);
        foreach (var entry in m_RealizedRows)
        {
            if (TryFindVisibleIndex(entry.Key, out var index))
            {
                offsets.Add(
                    entry.Key,
                    m_VisibleItems[index].Offset + entry.Value.TranslationY);
            }
        }

        return offsets;
    }

    private void UpdateRealizedInteractionState()
    {
        foreach (var row in m_RealizedRows.Values)
        {
            row.UpdateInteractionState();
        }
    }

    private void InvalidateTemplateMeasurements()
    {
        m_FolderRowHeight = null;
        m_FileRowHeight = null;
        foreach (var row in m_RealizedRows.Values)
        {
            row.ClearTemplateCache();
        }

        foreach (var row in m_RecycledRows)
        {
            row.ClearTemplateCache();
        }

        ReleaseRealizedRows(recycle: true);
        if (RecalculateOffsets(null, restoreScrollPosition: false))
        {
            m_RowLayoutDirty = true;
        }

        QueueViewportRefresh();
    }

    private void OnItemsSourceCollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        if (m_IsDisposed || m_IsApplyingModelChange)
        {
            return;
        }

        ++m_StructureOperationVersion;
        RebuildProjection(preserveAnchor: true);
    }

    private void OnItemPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (m_IsDisposed || m_IsApplyingModelChange || sender is not TreeItem<T> item)
        {
            return;
        }

        if (e.PropertyName == nameof(TreeItem<T>.IsExpanded))
        {
            m_IsApplyingModelChange = true;
            try
            {
                item.ChildrenLoaded = item.IsExpanded;
            }
            finally
            {
                m_IsApplyingModelChange = false;
            }

            m_ExpandingFolder = item.IsExpanded ? item : null;
        }

        if (e.PropertyName == nameof(TreeItem<T>.Parent)
            || e.PropertyName == nameof(TreeItem<T>.SortIndex)
            || e.PropertyName == nameof(TreeItem<T>.IsExpanded)
            || e.PropertyName == nameof(TreeItem<T>.ChildrenLoaded)
            || e.PropertyName == nameof(TreeItem<T>.IsFolder))
        {
            ++m_StructureOperationVersion;
            var relationshipChanged = e.PropertyName == nameof(TreeItem<T>.Parent)
                || e.PropertyName == nameof(TreeItem<T>.SortIndex)
                || e.PropertyName == nameof(TreeItem<T>.IsFolder);
            RebuildProjection(preserveAnchor: true, rebuildIndex: relationshipChanged, releaseRealizedRows: false);
        }
    }

    private TreeDropPosition ResolveDropPosition(TreeItem<T> target, Point? point, double height)
    {
        if (height <= 0 || m_DraggedItem is null)
        {
            return TreeDropPosition.None;
        }

        var y = point?.Y ?? height / 2;
        var edge = Math.Min(16, height / 2);
        if (y <= edge)
        {
            return TreeDropPosition.Before;
        }

        if (y >= height - edge)
        {
            if (!m_DraggedItem.IsFolder
                && target.IsFolder
                && target.IsExpanded
                && target.ChildrenLoaded)
            {
                return TreeDropPosition.Inside;
            }

            return TreeDropPosition.After;
        }

        if (m_DraggedItem.IsFolder || !target.IsFolder || target.Parent is not null)
        {
            return TreeDropPosition.None;
        }

        return TreeDropPosition.Inside;
    }

    private TreeViewRow<T>[] GetVisibleDragRows(TreeItem<T> dragged)
    {
        return m_RealizedRows
            .Where(entry =>
                ReferenceEquals(entry.Key, dragged)
                || (dragged.IsFolder && ReferenceEquals(entry.Key.Parent, dragged)))
            .Select(entry => entry.Value)
            .ToArray();
    }

    private bool IsDropAppearingItem(TreeItem<T> item)
    {
        return ReferenceEquals(item, m_DropAppearingItem)
            || (m_DropAppearingItem?.IsFolder == true
                && ReferenceEquals(item.Parent, m_DropAppearingItem));
    }

    private bool CanDrop(TreeItem<T> dragged, TreeItem<T> target, TreeDropPosition position)
    {
        if (position == TreeDropPosition.None || ReferenceEquals(dragged, target))
        {
            return false;
        }

        if (dragged.IsFolder)
        {
            if (dragged.Parent is not null || position == TreeDropPosition.Inside)
            {
                return false;
            }

            return target.Parent is null
                || (position == TreeDropPosition.After && IsLastChild(target));
        }

        return position != TreeDropPosition.Inside || (target.IsFolder && target.Parent is null);
    }

    private bool ApplyDrop(TreeItem<T> dragged, TreeItem<T> target, TreeDropPosition position)
    {
        m_IsApplyingModelChange = true;
        try
        {
            var originalParent = dragged.Parent;
            var wasChild = false;
            if (dragged.IsFolder)
            {
                var rootTarget = target.Parent ?? target;
                MoveToRoot(dragged, rootTarget, position == TreeDropPosition.After);
            }
            else if (position == TreeDropPosition.Inside)
            {
                MoveIntoFolder(dragged, target);
            }
            else if (target.Parent is not null)
            {
                MoveRelativeToChild(dragged, target, position == TreeDropPosition.After);
            }
            else
            {
                wasChild = originalParent is not null;
                MoveToRoot(dragged, target, position == TreeDropPosition.After);
            }

            return wasChild;
        }
        finally
        {
            m_IsApplyingModelChange = false;
        }
    }

    private void MoveToRoot(TreeItem<T> item, TreeItem<T> target, bool after)
    {
        var destination = m_Roots.Select(entry => entry.Item).Where(candidate => !ReferenceEquals(candidate, item)).ToList();
        var oldGroup = item.Parent is null ? null : GetChildren(item.Parent).Where(candidate => !ReferenceEquals(candidate, item)).ToList();
        var index = destination.IndexOf(target);
        if (index < 0)
        {
            return;
        }

        item.Parent = null;
        destination.Insert(after ? index + 1 : index, item);
        NormalizeSortIndexes(destination);
        if (oldGroup is not null)
        {
            NormalizeSortIndexes(oldGroup);
        }
    }

    private void MoveIntoFolder(TreeItem<T> item, TreeItem<T> folder)
    {
        var oldParent = item.Parent;
        var oldGroup = oldParent is null
            ? m_Roots.Select(entry => entry.Item).Where(candidate => !ReferenceEquals(candidate, item)).ToList()
            : GetChildren(oldParent).Where(candidate => !ReferenceEquals(candidate, item)).ToList();
        var group = GetChildren(folder).Where(candidate => !ReferenceEquals(candidate, item)).ToList();

        item.Parent = folder;
        group.Insert(0, item);
        NormalizeSortIndexes(group);
        if (!ReferenceEquals(oldParent, folder))
        {
            NormalizeSortIndexes(oldGroup);
        }
    }

    private void MoveRelativeToChild(TreeItem<T> item, TreeItem<T> target, bool after)
    {
        var parent = target.Parent;
        if (parent is null)
        {
            return;
        }

        var oldParent = item.Parent;
        var oldGroup = oldParent is null
            ? m_Roots.Select(entry => entry.Item).Where(candidate => !ReferenceEquals(candidate, item)).ToList()
            : GetChildren(oldParent).Where(candidate => !ReferenceEquals(candidate, item)).ToList();
        var group = GetChildren(parent).Where(candidate => !ReferenceEquals(candidate, item)).ToList();
        var index = group.IndexOf(target);
        if (index < 0)
        {
            return;
        }

        item.Parent = parent;
        group.Insert(after ? index + 1 : index, item);
        NormalizeSortIndexes(group);
        if (!ReferenceEquals(oldParent, parent))
        {
            NormalizeSortIndexes(oldGroup);
        }
    }

    private IEnumerable<TreeItem<T>> GetChildren(TreeItem<T> parent)
        => m_Children.TryGetValue(parent, out var children)
            ? children.Select(child => child.Item)
            : Array.Empty<TreeItem<T>>();

    private void NormalizeSortIndexes(IReadOnlyList<TreeItem<T>> items)
    {
        for (var i = 0; i < items.Count; i++)
        {
            items[i].SortIndex = i;
        }
    }

    private bool IsLastChild(TreeItem<T> item)
        => item.Parent is not null
            && m_Children.TryGetValue(item.Parent, out var children)
            && children.Count > 0
            && ReferenceEquals(children[^1].Item, item);

    private void SetExpandedState(TreeItem<T> item, bool isExpanded, bool childrenLoaded)
    {
        m_IsApplyingModelChange = true;
        try
        {
            item.IsExpanded = isExpanded;
            item.ChildrenLoaded = childrenLoaded;
        }
        finally
        {
            m_IsApplyingModelChange = false;
        }
    }

    private void SetDropTarget(TreeItem<T>? target, TreeDropPosition position)
    {
        if (ReferenceEquals(m_DropTargetItem, target) && m_DropPosition == position)
        {
            return;
        }

        if (m_IndicatorTargetItem is not null
            && m_RealizedRows.TryGetValue(m_IndicatorTargetItem, out var previousVisualRow))
        {
            previousVisualRow.SetDropIndicator(TreeDropPosition.None);
        }

        m_DropTargetItem = target;
        m_DropPosition = position;
        m_IndicatorTargetItem = ResolveIndicatorTarget(target, position);
        m_IndicatorDropPosition = m_IndicatorTargetItem is null
            ? TreeDropPosition.None
            : ReferenceEquals(target, m_IndicatorTargetItem)
                ? position
                : TreeDropPosition.Before;
        UpdateDropTargetVisuals();
    }

    private void UpdateDropTargetVisuals()
    {
        if (m_IndicatorTargetItem is not null
            && m_RealizedRows.TryGetValue(m_IndicatorTargetItem, out var visualRow))
        {
            visualRow.SetDropIndicator(
                m_IndicatorDropPosition == TreeDropPosition.Inside
                    ? TreeDropPosition.Inside
                    : TreeDropPosition.None);
        }

        var thickness = Math.Max(0, m_DropIndicatorThickness);
        if (m_IndicatorTargetItem is null
            || m_IndicatorDropPosition is TreeDropPosition.None or TreeDropPosition.Inside
            || thickness <= 0
            || !TryFindVisibleIndex(m_IndicatorTargetItem, out var index))
        {
            m_DropIndicator.IsVisible = false;
            return;
        }

        var visibleItem = m_VisibleItems[index];
        var y = GetDropIndicatorCenter(visibleItem, m_IndicatorDropPosition);
        m_DropIndicator.HeightRequest = thickness;
        m_DropIndicator.Margin = new Thickness(
            m_DropIndicatorMargin.Left,
            0,
            m_DropIndicatorMargin.Right,
            0);
        m_DropIndicatorBrush.Color = m_HighlightColor;
        AbsoluteLayout.SetLayoutBounds(
            m_DropIndicator,
            new Rect(
                GetContentLeft(m_ScrollView.Width),
                y - thickness / 2,
                GetContentWidth(m_ScrollView.Width),
                thickness));
        m_DropIndicator.IsVisible = true;
    }

    private static double GetDropIndicatorCenter(
        TreeViewVisibleItem<T> visibleItem,
        TreeDropPosition position)
    {
        return position == TreeDropPosition.Before
            ? visibleItem.Offset + visibleItem.TopSpacing / 2
            : visibleItem.Offset + visibleItem.Extent;
    }

    private TreeItem<T>? ResolveIndicatorTarget(TreeItem<T>? target, TreeDropPosition position)
    {
        if (target is null
            || position != TreeDropPosition.After
            || !TryFindVisibleIndex(target, out var index))
        {
            return target;
        }

        for (var nextIndex = index + 1; nextIndex < m_VisibleItems.Count; nextIndex++)
        {
            var next = m_VisibleItems[nextIndex].Item;
            if (ReferenceEquals(next.Parent, target.Parent))
            {
                return next;
            }

            if (next.Parent is null)
            {
                return next;
            }
        }

        return target;
    }

    private void ClearDragState()
    {
        SetDropTarget(null, TreeDropPosition.None);
        m_DraggedItem = null;
        m_IndicatorTargetItem = null;
        m_IndicatorDropPosition = TreeDropPosition.None;
        m_DropIndicator.IsVisible = false;
    }

    private bool IsCurrentStructureOperation(int operationVersion)
        => !m_IsDisposed && operationVersion == m_StructureOperationVersion;

    private bool TryFindVisibleIndex(TreeItem<T> item, out int index)
    {
        for (index = 0; index < m_VisibleItems.Count; index++)
        {
            if (ReferenceEquals(m_VisibleItems[index].Item, item))
            {
                return true;
            }
        }

        index = -1;
        return false;
    }

    private int FindVisibleIndexAtOffset(double offset)
    {
        if (m_VisibleItems.Count == 0 || m_RowOffsets.Count != m_VisibleItems.Count + 1)
        {
            return -1;
        }

        var first = 0;
        var last = m_VisibleItems.Count - 1;
        while (first <= last)
        {
            var middle = first + (last - first) / 2;
            if (m_RowOffsets[middle + 1] <= offset)
            {
                first = middle + 1;
            }
            else if (m_RowOffsets[middle] > offset)
            {
                last = middle - 1;
            }
            else
            {
                return middle;
            }
        }

        return Math.Clamp(first, 0, m_VisibleItems.Count - 1);
    }

    private bool AreTemplateMeasurementsReady()
    {
        return (!m_ProjectionHasFolderItems || m_FolderRowHeight is not null)
            && (!m_ProjectionHasFileItems || m_FileRowHeight is not null);
    }

    private bool EnsureTemplateMeasurements(out bool geometryChanged)
    {
        geometryChanged = false;
        var contentWidth = GetContentWidth(m_ScrollView.Width);
        var folderItem = m_ProjectionHasFolderItems
            ? m_VisibleItems.First(visibleItem => visibleItem.Item.IsFolder)
            : null;
        if (m_FolderRowHeight is null && folderItem is not null)
        {
            var measured = MeasureTemplateHeight(folderItem, contentWidth);
            if (measured is null)
            {
                return false;
            }

            m_FolderRowHeight = measured.Value;
            geometryChanged = true;
        }

        var fileItem = m_ProjectionHasFileItems
            ? m_VisibleItems.First(visibleItem => !visibleItem.Item.IsFolder)
            : null;
        if (m_FileRowHeight is null && fileItem is not null)
        {
            var measured = MeasureTemplateHeight(fileItem, contentWidth);
            if (measured is null)
            {
                return false;
            }

            m_FileRowHeight = measured.Value;
            geometryChanged = true;
        }

        return true;
    }

    private double? MeasureTemplateHeight(
        TreeViewVisibleItem<T> visibleItem,
        double availableWidth)
    {
        var content = CreateItemContent(visibleItem.Item);
        var attached = false;
        try
        {
            if (content.HeightRequest > 0)
            {
                return content.HeightRequest;
            }

            if (availableWidth <= 0)
            {
                return null;
            }

            if (content.Handler is null)
            {
                if (m_Viewport.Handler is null)
                {
                    return null;
                }

                content.Opacity = 0;
                content.InputTransparent = true;
                m_Viewport.Children.Add(content);
                attached = true;
                if (content.Handler is null)
                {
                    return null;
                }
            }

            var indent = visibleItem.Item.Parent is null || m_TreatFolderAsGroup
                ? 0
                : m_ChildItemIndent;
            var measured = content.Measure(Math.Max(0, availableWidth - indent), double.PositiveInfinity);
            var height = measured.Height;
            return height > 0 ? height : null;
        }
        finally
        {
            content.BindingContext = null;
            if (attached)
            {
                m_Viewport.Children.Remove(content);
                content.Handler?.DisconnectHandler();
            }
        }
    }

    private static View CreateFallbackTemplate(bool folder)
    {
        return new Border
        {
            BackgroundColor = folder ? Color.FromArgb("#1D1B28") : Color.FromArgb("#262334"),
            Padding = new Thickness(16, 12),
            StrokeThickness = 0,
            Content = new Label
            {
                Text = folder ? "Folder" : "File",
                TextColor = Colors.White
            }
        };
    }

    private sealed class CustomVerticalScrollBar : GraphicsView, IDrawable, IDisposable
    {
        private readonly TreeView<T> m_Owner;
        private readonly PointerGestureRecognizer m_PointerRecognizer = new();
        private bool m_IsPressed;
        private bool m_IsDisposed;
        private double m_PressedScrollY;
        private double m_PressedPointerY;

        public CustomVerticalScrollBar(TreeView<T> owner)
        {
            m_Owner = owner;
            Drawable = this;

            m_PointerRecognizer.PointerPressed += OnPointerPressed;
            m_PointerRecognizer.PointerMoved += OnPointerMoved;
            m_PointerRecognizer.PointerReleased += OnPointerReleased;
            GestureRecognizers.Add(m_PointerRecognizer);
        }

        public void Draw(ICanvas canvas, RectF dirtyRect)
        {
            var scrollableContentHeight = m_Owner.GetVerticalScrollContentHeight();
            var viewportHeight = Math.Max(0, m_Owner.m_ScrollView.Height);
            if (scrollableContentHeight <= viewportHeight || viewportHeight <= 0)
            {
                return;
            }

            var margin = m_Owner.VerticalScrollBarMargin;
            var trackWidth = Math.Max(0, Width - margin.Left - margin.Right);
            var trackHeight = Math.Max(0, Height - margin.Top - margin.Bottom);
            if (trackWidth <= 0 || trackHeight <= 0)
            {
                return;
            }

            var thumbHeight = GetThumbHeight(trackHeight, viewportHeight, scrollableContentHeight);
            var maximumScroll = Math.Max(0, scrollableContentHeight - viewportHeight);
            var maximumThumbTravel = Math.Max(0, trackHeight - thumbHeight);
            var thumbTop = maximumScroll <= 0 || maximumThumbTravel <= 0
                ? 0
                : maximumThumbTravel * Math.Clamp(m_Owner.m_ScrollView.ScrollY / maximumScroll, 0, 1);
            var radius = (float)Math.Min(
                m_Owner.VerticalScrollBarCornerRadius,
                Math.Min(trackWidth, thumbHeight) / 2);
            var track = new RectF(
                (float)margin.Left,
                (float)margin.Top,
                (float)trackWidth,
                (float)trackHeight);
            var thumb = new RectF(
                (float)margin.Left,
                (float)(margin.Top + thumbTop),
                (float)trackWidth,
                (float)thumbHeight);

            canvas.FillColor = m_Owner.VerticalScrollBarTrackColor;
            canvas.FillRoundedRectangle(track, radius);
            canvas.FillColor = m_Owner.VerticalScrollBarThumbColor;
            canvas.FillRoundedRectangle(thumb, radius);
        }

        public void Dispose()
        {
            if (m_IsDisposed)
            {
                return;
            }

            m_IsDisposed = true;
            m_IsPressed = false;
            m_PointerRecognizer.PointerPressed -= OnPointerPressed;
            m_PointerRecognizer.PointerMoved -= OnPointerMoved;
            m_PointerRecognizer.PointerReleased -= OnPointerReleased;
            GestureRecognizers.Remove(m_PointerRecognizer);
        }

        private void OnPointerPressed(object? sender, PointerEventArgs e)
        {
            if (m_IsDisposed || e.GetPosition(this) is not { } point)
            {
                return;
            }

#if WINDOWS
            e.PlatformArgs?.Sender.CapturePointer(
                e.PlatformArgs.PointerRoutedEventArgs.Pointer);
#endif
            m_PressedScrollY = m_Owner.m_ScrollView.ScrollY;
            m_PressedPointerY = point.Y;
            m_IsPressed = true;
        }

        private void OnPointerMoved(object? sender, PointerEventArgs e)
        {
            if (!m_IsPressed || e.GetPosition(this) is not { } point)
            {
                return;
            }

            var contentHeight = m_Owner.GetVerticalScrollContentHeight();
            var viewportHeight = Math.Max(0, m_Owner.m_ScrollView.Height);
            var trackHeight = Math.Max(
                0,
                Height - m_Owner.VerticalScrollBarMargin.Top - m_Owner.VerticalScrollBarMargin.Bottom);
            var thumbHeight = GetThumbHeight(trackHeight, viewportHeight, contentHeight);
            m_Owner.ScrollVerticallyByThumbDelta(
                m_PressedScrollY,
                point.Y - m_PressedPointerY,
                trackHeight,
                thumbHeight);
        }

        private void OnPointerReleased(object? sender, PointerEventArgs e)
        {
            m_IsPressed = false;
#if WINDOWS
            e.PlatformArgs?.Sender.ReleasePointerCapture(
                e.PlatformArgs.PointerRoutedEventArgs.Pointer);
#endif
        }

        private double GetThumbHeight(
            double trackHeight,
            double viewportHeight,
            double contentHeight)
        {
            if (trackHeight <= 0 || viewportHeight <= 0 || contentHeight <= 0)
            {
                return 0;
            }

            return Math.Clamp(
                Math.Max(
                    m_Owner.VerticalScrollBarMinimumThumbHeight,
                    trackHeight * viewportHeight / contentHeight),
                0,
                trackHeight);
        }
    }
}
