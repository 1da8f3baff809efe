/*
 * Shows an ItemsSource as a vertical list or a wrapped grid inside a scroll view, creating item
 * views from ItemTemplate only for rows near the viewport and placing them at precomputed
 * rectangles in an AbsoluteLayout. A transparent SkiaSharp canvas stacked over that layout takes
 * touch and pointer input, hit-tests it against the same rectangles, and drives hover, single,
 * shift-range and rubber-band selection. InvalidateLayout is the central step: property changes,
 * resizes and collection changes rebuild m_ItemRects first, and sizing, realization, hit-testing
 * and rubber-band checks all read those rectangles. Scrolling widens or shifts the realized index
 * range, recycling released views through a bounded stack. Selection lives in SelectedIndices and
 * m_LastSelectedIndex, mirrored to the two-way CurrentItem only when exactly one item is selected,
 * and the visual tree exists only between Loaded and Unloaded.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Layouts;
using ELBELIA.Debug;
using SkiaSharp;
using SkiaSharp.Views.Maui;
using SkiaSharp.Views.Maui.Controls;
using Point = Microsoft.Maui.Graphics.Point;
using Rect = Microsoft.Maui.Graphics.Rect;

namespace ELBELIA.Components.Maui.Controls;

/// <summary>
/// Implements IRubberBand through OnRubberBandChange and OnRubberBandIsVisibleChanged, which
/// receive the band in the coordinates this view's X and Y are measured in.
/// </summary>
public class SwitchableView : ContentView, IRubberBand
{

    /// <summary>
    /// Length in milliseconds of the hover hit-test pause after ViewType changes, compared against
    /// Environment.TickCount64.
    /// </summary>
    private const int ViewTypePointerSuppressMs = 100;
    /// <summary>
    /// Extra distance above and below the viewport whose items are also realized, so a short scroll
    /// shows views that already exist.
    /// </summary>
    private const float ViewportRealizationBufferPx = 240f;
    /// <summary>
    /// Upper bound on how close a viewport edge may get to an edge of the realized range before a
    /// scroll triggers a new realization pass; see ShouldRefreshRealizedRangeOnScroll.
    /// </summary>
    private const float ViewportRealizationRefreshThresholdPx = 96f;
    /// <summary>
    /// Cap on pooled views; views released beyond it are dropped rather than kept.
    /// </summary>
    private const int MaxRecycledItemViews = 48;

	public static readonly BindableProperty ViewTypeProperty =
		BindableProperty.Create(
			propertyName: "ViewType",
			returnType: typeof(SwitchableViewType),
			declaringType: typeof(SwitchableView),
			defaultValue: SwitchableViewType.LIST,
			defaultBindingMode: BindingMode.OneWay,
			propertyChanged: (b, o, n) =>
			{
				var pSelf = (SwitchableView)b;
				// Switching between list and grid moves every rectangle, so hover is cleared and
				// hit-testing paused briefly before the rebuild.
				pSelf.SuppressPointerHitTestTemporarily();
				pSelf.InvalidateLayout();
			}
			);

	public static readonly BindableProperty GridMinItemWidthProperty =
		BindableProperty.Create(nameof(GridMinItemWidth), typeof(float), typeof(SwitchableView), -1f, BindingMode.OneWay, propertyChanged: (b, o, n) =>
		{
			var pSelf = (SwitchableView)b;
			// Any explicit size change discards the cached auto size (-1 marks it unknown), so the
			// new value or the 80-unit fallback is used on the next rebuild.
			pSelf.m_AutoItemSize = new Size(-1, -1);
			pSelf.InvalidateLayout();
			});

	public static readonly BindableProperty GridMaxItemWidthProperty =
		BindableProperty.Create(nameof(GridMaxItemWidth), typeof(float), typeof(SwitchableView), -1f, BindingMode.OneWay, propertyChanged: (b, o, n) =>
		{
			var pSelf = (SwitchableView)b;
			pSelf.m_AutoItemSize = new Size(-1, -1);
			pSelf.InvalidateLayout();
			});

	/// <summary>
	/// GridMaxColumns caps the fitted column count and, when positive, also sets how many columns
	/// the grid item width is split into.
	/// </summary>
	public static readonly BindableProperty GridMaxColumnsProperty =
		BindableProperty.Create(nameof(GridMaxColumns), typeof(int), typeof(SwitchableView), 1, BindingMode.OneWay, propertyChanged: (b, o, n) =>
		{
			((SwitchableView)b).InvalidateLayout();
			});

	public static readonly BindableProperty ItemWidthProperty =
		BindableProperty.Create(nameof(ItemWidth), typeof(float), typeof(SwitchableView), -1f, BindingMode.OneWay, propertyChanged: (b, o, n) =>
		{
			var pSelf = (SwitchableView)b;
			pSelf.m_AutoItemSize = new Size(-1, -1);
			pSelf.InvalidateLayout();
			});

	public static readonly BindableProperty ItemHeightProperty =
		BindableProperty.Create(nameof(ItemHeight), typeof(float), typeof(SwitchableView), -1f, BindingMode.OneWay, propertyChanged: (b, o, n) =>
		{
			var pSelf = (SwitchableView)b;
			pSelf.m_AutoItemSize = new Size(-1, -1);
			pSelf.InvalidateLayout();
			});

	public static readonly BindableProperty ItemPaddingProperty =
		BindableProperty.Create(nameof(ItemPadding), typeof(float), typeof(SwitchableView), 8f, BindingMode.OneWay, propertyChanged: (b, o, n) =>
		{
			((SwitchableView)b).InvalidateLayout();
			});

	public static readonly BindableProperty ColumnSpacingProperty =
		BindableProperty.Create(nameof(ColumnSpacing), typeof(float), typeof(SwitchableView), 8f, BindingMode.OneWay, propertyChanged: (b, o, n) =>
		{
			((SwitchableView)b).InvalidateLayout();
			});

	public static readonly BindableProperty RowSpacingProperty =
		BindableProperty.Create(nameof(RowSpacing), typeof(float), typeof(SwitchableView), 8f, BindingMode.OneWay, propertyChanged: (b, o, n) =>
		{
			((SwitchableView)b).InvalidateLayout();
			});

	public static readonly BindableProperty RubberBandFillColorProperty =
		BindableProperty.Create(nameof(RubberBandFillColor), typeof(Color), typeof(SwitchableView), Color.FromRgba(0, 120, 215, 40), BindingMode.OneWay, propertyChanged: (b, o, n) =>
		{
			((SwitchableView)b).m_pCanvas?.InvalidateSurface();
		});

	public static readonly BindableProperty RubberBandBorderColorProperty =
		BindableProperty.Create(nameof(RubberBandBorderColor), typeof(Color), typeof(SwitchableView), Color.FromRgba(0, 120, 215, 180), BindingMode.OneWay, propertyChanged: (b, o, n) =>
		{
			((SwitchableView)b).m_pCanvas?.InvalidateSurface();
		});

	/// <summary>
	/// Replacing the list instance goes through OnItemsSourceChanged; edits inside an observable
	/// list arrive through OnItemsSourceCollectionChanged instead.
	/// </summary>
	public static readonly BindableProperty ItemsSourceProperty =
		BindableProperty.Create(nameof(ItemsSource), typeof(IList), typeof(SwitchableView), null, BindingMode.OneWay, propertyChanged: (b, oldValue, newValue) =>
		{
			((SwitchableView)b).OnItemsSourceChanged((IList)oldValue, (IList)newValue);
		});

	public static readonly BindableProperty ItemTemplateProperty =
		BindableProperty.Create(
			propertyName: nameof(ItemTemplate),
			returnType: typeof(DataTemplate),
			declaringType: typeof(SwitchableView),
			defaultValue: null,
			defaultBindingMode: BindingMode.OneWay,
			propertyChanged: (b, o, n) =>
			{
				var pSelf = (SwitchableView)b;
				pSelf.m_AutoItemSize = new Size(-1, -1);
				// Existing views were created from the previous template, so the dirty flag makes
				// EnsureItemViews discard them all.
				pSelf.m_bItemViewsDirty = true;
				pSelf.InvalidateLayout();
			}
			);

	/// <summary>
	/// No change callback: the flag is read when a press, a CurrentItem change or an outside
	/// pointer press is handled.
	/// </summary>
	public static readonly BindableProperty ShiftHotkeyProperty =
		BindableProperty.Create(
			propertyName: nameof(ShiftHotkey),
			returnType: typeof(bool),
			declaringType: typeof(SwitchableView),
			defaultValue: false,
			defaultBindingMode: BindingMode.OneWay);

	/// <summary>
	/// Two-way so a binding can both drive and receive the selection; writes made from
	/// ApplyCurrentSelectionState are ignored by OnCurrentItemChanged.
	/// </summary>
	public static readonly BindableProperty CurrentItemProperty =
		BindableProperty.Create(
			propertyName: nameof(CurrentItem),
			returnType: typeof(object),
			declaringType: typeof(SwitchableView),
			defaultValue: null,
			defaultBindingMode: BindingMode.TwoWay,
			propertyChanged: static (b, _, newValue) => ((SwitchableView)b).OnCurrentItemChanged());

	private SKCanvasView m_pCanvas;
	private HMScrollView m_pScrollView;
	private AbsoluteLayout m_pItemsLayout;
	private INotifyCollectionChanged m_pObservableItemsSource;
	private PointerGestureRecognizer m_pCanvasPointer;
	/// <summary>
	/// Environment.TickCount64 value until which hover hit-tests are skipped.
	/// </summary>
	private long m_PointerSuppressUntilTickMs;
	/// <summary>
	/// Reentrancy guard, so a nested call made while views are being added or removed returns
	/// without touching the realized range.
	/// </summary>
	private bool m_bUpdatingRealizedViews;
	/// <summary>
	/// Set through IRubberBand; while true, scrolling reapplies the stored band because the same
	/// on-screen band now covers different content.
	/// </summary>
	private bool m_bRubberBandIsVisible = false;
	private bool m_bApplyingSelection;
	private Rect m_RubberBandBounds;
	/// <summary>
	/// Indices into ItemsSource, kept in step with inserts and removals by ShiftSelectedIndices.
	/// </summary>
	public HashSet<int> SelectedIndices { get; private set; } = new();
	/// <summary>
	/// One slot per ItemsSource item, null where no view is realized; slot i always pairs with
	/// m_ItemRects[i].
	/// </summary>
	private readonly List<View> m_ItemViews = new();
	private readonly Stack<View> m_RecycledItemViews = new();
    /// <summary>
    /// Measured item size for templates without an explicit size; -1 in a dimension means unknown
    /// and the 80-unit fallback applies.
    /// </summary>
    private Size m_AutoItemSize = new Size(-1, -1);
	/// <summary>
	/// Surface pixels per layout unit, updated on each paint and used to convert touch positions.
	/// </summary>
	private float m_Scale = 1f;
	/// <summary>
	/// Item rectangles in items-layout coordinates, rebuilt by InvalidateLayout; empty until this
	/// view has a positive width.
	/// </summary>
	private List<SKRect> m_ItemRects = new();
	/// <summary>
	/// Anchor for shift-range selection and the index mirrored into CurrentItem; -1 when nothing is
	/// selected.
	/// </summary>
	private int m_LastSelectedIndex = -1;
	/// <summary>
	/// When true, the next EnsureItemViews discards every view and rebuilds the slot list, and
	/// scroll handling does nothing meanwhile.
	/// </summary>
	private bool m_bItemViewsDirty = true;
	private int m_HoveredIndex = -1;
	/// <summary>
	/// Inclusive range of indices whose views are realized, or -1 at both ends when none are.
	/// </summary>
	private int m_RealizedStartIndex = -1;
	private int m_RealizedEndIndex = -1;
	/// <summary>
	/// Reused buffer for RaiseSelectionChangedEvents; it is copied to an array before being handed
	/// out.
	/// </summary>
	private readonly List<View> m_SelectionViewsScratch = new();

	/// <summary>
	/// Receives the realized views of the selection, or an empty list when a press lands outside
	/// this view.
	/// </summary>
	public Action<IReadOnlyList<View>> SelectionViewsChanged;

	public SwitchableView()
	{
		// The visual tree and all subscriptions are built in OnLoaded and torn down in OnUnloaded,
		// so a reused instance rebuilds them on each load.
		Loaded += OnLoaded;
		Unloaded += OnUnloaded;
	}

	public SwitchableViewType ViewType
	{
		get => (SwitchableViewType)GetValue(ViewTypeProperty);
		set => SetValue(ViewTypeProperty, value);
	}

	public float GridMinItemWidth
	{
		get => (float)GetValue(GridMinItemWidthProperty);
		set => SetValue(GridMinItemWidthProperty, value);
	}

	public float GridMaxItemWidth
	{
		get => (float)GetValue(GridMaxItemWidthProperty);
		set => SetValue(GridMaxItemWidthProperty, value);
	}

	public int GridMaxColumns
	{
		get => (int)GetValue(GridMaxColumnsProperty);
		set => SetValue(GridMaxColumnsProperty, value);
	}

	public float ItemWidth
	{
		get => (float)GetValue(ItemWidthProperty);
		set => SetValue(ItemWidthProperty, value);
	}

	public float ItemHeight
	{
		get => (float)GetValue(ItemHeightProperty);
		set => SetValue(ItemHeightProperty, value);
	}

	public float ItemPadding
	{
		get => (float)GetValue(ItemPaddingProperty);
		set => SetValue(ItemPaddingProperty, value);
	}

	public float ColumnSpacing
	{
		get => (float)GetValue(ColumnSpacingProperty);
		set => SetValue(ColumnSpacingProperty, value);
	}

	public float RowSpacing
	{
		get => (float)GetValue(RowSpacingProperty);
		set => SetValue(RowSpacingProperty, value);
	}

	public Color RubberBandFillColor
	{
		get => (Color)GetValue(RubberBandFillColorProperty);
		set => SetValue(RubberBandFillColorProperty, value);
	}

	public Color RubberBandBorderColor
	{
		get => (Color)GetValue(RubberBandBorderColorProperty);
		set => SetValue(RubberBandBorderColorProperty, value);
	}

	public IList ItemsSource
	{
		get => (IList)GetValue(ItemsSourceProperty);
		set => SetValue(ItemsSourceProperty, value);
	}

	public DataTemplate ItemTemplate
	{
		get => (DataTemplate)GetValue(ItemTemplateProperty);
		set => SetValue(ItemTemplateProperty, value);
	}

	public bool ShiftHotkey
	{
		get => (bool)GetValue(ShiftHotkeyProperty);
		set => SetValue(ShiftHotkeyProperty, value);
	}

	public object CurrentItem
	{
		get => GetValue(CurrentItemProperty);
		set => SetValue(CurrentItemProperty, value);
	}

	private void OnLoaded(object pSender, EventArgs e)
	{
        // The canvas and the items layout get the same 32-unit right margin so their coordinates
        // line up; GetLayoutWidthForRects subtracts it from the width.
        var padding = new Thickness(0, 0, 32, 0);
		m_pCanvas = new SKCanvasView
		{
			EnableTouchEvents = true,
            BackgroundColor = Colors.Transparent,
            Margin = padding,
		};
		m_pCanvas.PaintSurface += OnPaintSurface;
		m_pCanvas.Touch += OnCanvasTouch;
		m_pCanvasPointer = new PointerGestureRecognizer();
		m_pCanvasPointer.PointerEntered += OnCanvasPointerChanged;
		m_pCanvasPointer.PointerMoved += OnCanvasPointerChanged;
		m_pCanvasPointer.PointerExited += OnCanvasPointerExited;
		// Pointer events drive hover only; presses and releases come through the canvas Touch
		// event.
		m_pCanvas.GestureRecognizers.Add(m_pCanvasPointer);

		m_pItemsLayout = new AbsoluteLayout
		{
			Margin = padding,
		};

		var pGridLayout = new Grid
		{
		};
		pGridLayout.Add(m_pItemsLayout);
		// The canvas is added after the items layout, so it sits on top in the same cell and
		// receives input over the items.
		pGridLayout.Add(m_pCanvas);

		m_pScrollView = new HMScrollView
		{
			HorizontalOptions = new LayoutOptions(LayoutAlignment.Fill, true),
			VerticalOptions = new LayoutOptions(LayoutAlignment.Fill, true),
			HorizontalScrollBarVisible = false,
			VerticalScrollBarVisible = true,
			MainArea = pGridLayout
		};

		Content = m_pScrollView;
		// Detaching first keeps a repeated load from subscribing to the same collection twice.
		DetachItemsSourceCollectionChanged();
		AttachItemsSourceCollectionChanged(ItemsSource);
		m_pScrollView.RegisterScroll(OnScrollChanged);
		SizeChanged += OnSizeChanged;

        // Every earlier InvalidateLayout call returned early while m_pCanvas was null, so the
        // first real layout happens here.
        InvalidateLayout();
	}

	private void OnUnloaded(object pSender, EventArgs e)
	{
		// Dropping Content releases the visual tree; the fields are nulled at the end so later
		// InvalidateLayout calls do nothing until the next load.
		Content = null;
		DetachItemsSourceCollectionChanged();
		SizeChanged -= OnSizeChanged;
		m_pScrollView?.UnRegisterScroll(OnScrollChanged);

		if (m_pCanvas != null)
		{
			if (m_pCanvasPointer != null)
			{
				m_pCanvasPointer.PointerEntered -= OnCanvasPointerChanged;
				m_pCanvasPointer.PointerMoved -= OnCanvasPointerChanged;
				m_pCanvasPointer.PointerExited -= OnCanvasPointerExited;
				m_pCanvas.GestureRecognizers.Remove(m_pCanvasPointer);
				m_pCanvasPointer = null;
			}

			m_pCanvas.PaintSurface -= OnPaintSurface;
			m_pCanvas.Touch -= OnCanvasTouch;
		}

		SetHoveredIndex(-1);
		// Releases every realized view and empties the pool; SelectedIndices and CurrentItem are
		// kept.
		ClearItemViews();

		m_pCanvas = null;
		m_pScrollView = null;
		m_pItemsLayout = null;
	}

	protected override void InvalidateLayout()
	{
		// Nothing exists to lay out before OnLoaded or after OnUnloaded.
		if (m_pCanvas == null)
			return;

		// Rectangles come first: UpdateSurfaceSizeRequests, EnsureItemViews and LayoutItemViews
		// all read m_ItemRects.
		m_ItemRects = BuildItemRects();
		UpdateSurfaceSizeRequests();
		EnsureItemViews();
		LayoutItemViews();
		m_pCanvas.InvalidateSurface();
	}

	/// <summary>
	/// Clears the reported selection views when a press lands outside this view's own bounds,
	/// unless ShiftHotkey is set; SelectedIndices itself is left as is.
	/// </summary>
	public void OnPointerPressed(object pSender, PointerEventArgs e)
	{
		var pointerPosition = e.GetPosition(this) ?? Microsoft.Maui.Graphics.Point.Zero;
		if (ShiftHotkey ||
		    new Rect(0, 0, Width, Height).Contains(pointerPosition))
			return;

		SelectionViewsChanged?.Invoke(Array.Empty<View>());
	}

	public async Task ScrollToBottomAsync()
	{
		if (m_pScrollView == null)
			return;

		// Layout is brought up to date on the dispatcher first, so the target offset comes from
		// current rectangles.
		await m_pScrollView.Dispatcher.DispatchAsync(() =>
		{
			if (m_bItemViewsDirty)
				InvalidateLayout();
			ForceLayout();
			m_pScrollView?.ForceLayout();
		});
		// Yielding returns control to the dispatcher between the forced layout and reading
		// m_ItemRects.
		await Task.Yield();
		// Target is the last rectangle's bottom plus the bottom padding; ten rows of height 80
		// with spacing and padding 8 end at 880, giving 888.
		double contentHeight = m_ItemRects.Count > 0 ? m_ItemRects[^1].Bottom + ItemPadding : 0;
		await m_pScrollView.ScrollToAsync(0, contentHeight, true);
		await Task.Yield();
		// The second call repeats the same offset without animation after another yield.
		await m_pScrollView.ScrollToAsync(0, contentHeight, false);
	}

	private void SuppressPointerHitTestTemporarily()
	{
		// Hover hit-tests are skipped until this moment; a TickCount64 of 5000 gives a deadline of
		// 5100.
		m_PointerSuppressUntilTickMs = Environment.TickCount64 + ViewTypePointerSuppressMs;
		SetHoveredIndex(-1);
	}

	private bool IsPointerHitTestSuppressed()
	{
		return Environment.TickCount64 < m_PointerSuppressUntilTickMs;
	}

	private void UpdateSurfaceSizeRequests()
	{
		if (m_pCanvas == null)
			return;

		// The surface is at least as tall as the viewport, so the canvas covers the whole visible
		// area even below the last item.
		float contentHeight = m_ItemRects.Count > 0 ? m_ItemRects[^1].Bottom + ItemPadding : 0;
		float viewportHeight = Height > 0 ? (float)Height : 0;
		float surfaceHeight = Math.Max(contentHeight, viewportHeight);
		// This is -1 before the first measure, which leaves the width request unset.
		double layoutWidth = GetLayoutWidthForRects();
		m_pCanvas.WidthRequest = layoutWidth;
		m_pCanvas.HeightRequest = surfaceHeight;
		if (m_pItemsLayout != null)
		{
			m_pItemsLayout.WidthRequest = layoutWidth;
			m_pItemsLayout.HeightRequest = surfaceHeight;
		}
	}

	private float GetLayoutWidthForRects()
	{
		// Returns -1 until the view has a width; callers treat any non-positive width as no
		// layout.
		if (Width <= 0)
			return -1;

		if (m_pItemsLayout == null)
			return (float)Width;

		// Example: Width 432 with the 32-unit right margin gives 400.
		float layoutHorizontalMargins = (float)m_pItemsLayout.Margin.HorizontalThickness;
		return Math.Max(0, (float)Width - layoutHorizontalMargins);
	}

	/// <summary>
	/// Keeps m_ItemViews at one slot per item; when nothing changed it only updates the realized
	/// range, otherwise it discards all views and restarts with empty slots.
	/// </summary>
	private void EnsureItemViews()
	{
		if (ItemsSource == null || m_pItemsLayout == null || ItemTemplate == null)
		{
			ClearItemViews();
			return;
		}

		// A count mismatch also forces a rebuild, covering source changes that did not set the
		// dirty flag.
		if (!m_bItemViewsDirty && m_ItemViews.Count == ItemsSource.Count)
		{
			UpdateRealizedItemViews();
			return;
		}

		ClearItemViews();
		for (int i = 0; i < ItemsSource.Count; ++i)
		{
			// Placeholder slots; views are created only for the realized range.
			m_ItemViews.Add(null);
		}
		m_bItemViewsDirty = false;
		UpdateRealizedItemViews();
	}

	/// <summary>
	/// Unlike ClearRealizedItemView, views are not returned to the pool, and the pool itself is
	/// emptied, so views from a replaced template are not reused.
	/// </summary>
	private void ClearItemViews()
	{
		SetHoveredIndex(-1);
		foreach (var pItemView in m_ItemViews)
		{
			if (pItemView != null)
			{
				pItemView.SizeChanged -= OnItemViewSizeChanged;
				pItemView.BindingContext = null;
				m_pItemsLayout?.Children.Remove(pItemView);
			}
		}

		m_ItemViews.Clear();
		m_RecycledItemViews.Clear();
		m_RealizedStartIndex = -1;
		m_RealizedEndIndex = -1;
	}

	/// <summary>
	/// Repositions every realized view after the rectangles change; null slots are skipped.
	/// </summary>
	private void LayoutItemViews()
	{
		if (m_pItemsLayout == null)
			return;

		for (int i = 0; i < m_ItemViews.Count; ++i)
		{
			var pItemView = m_ItemViews[i];
			if (pItemView == null)
				continue;

			SetItemViewLayout(pItemView, i);
		}
	}

	/// <summary>
	/// Moves the realized range toward the range from GetRealizedIndexRange. With bAllowTrim false,
	/// as on scroll, the range only grows and views outside the new range stay; with it true, views
	/// leaving the range are released. Example: realized 10..30, next 15..35: views 31..35 are
	/// realized, then with trimming 10..14 are released, and without it the range becomes 10..35.
	/// </summary>
	private void UpdateRealizedItemViews(bool bAllowTrim = true)
	{
		if (m_bUpdatingRealizedViews || ItemsSource == null || m_pItemsLayout == null || ItemTemplate == null)
			return;

		m_bUpdatingRealizedViews = true;
		try
		{
			var (nextStartIndex, nextEndIndex) = GetRealizedIndexRange();
			bool bHasNextRange = nextStartIndex >= 0 && nextEndIndex >= nextStartIndex;
			if (!bHasNextRange)
			{
				// No visible items: with trimming everything realized is released, otherwise the
				// old range stays.
				if (bAllowTrim)
				{
					ClearRealizedRange(m_RealizedStartIndex, m_RealizedEndIndex);
					m_RealizedStartIndex = -1;
					m_RealizedEndIndex = -1;
				}
			}
			else if (m_RealizedStartIndex < 0 || m_RealizedEndIndex < m_RealizedStartIndex)
			{
				// First realization after a reset lays out the whole new range.
				RealizeRange(nextStartIndex, nextEndIndex);
				m_RealizedStartIndex = nextStartIndex;
				m_RealizedEndIndex = nextEndIndex;
				LayoutRealizedRange(m_RealizedStartIndex, m_RealizedEndIndex);
			}
			else if (nextStartIndex != m_RealizedStartIndex || nextEndIndex != m_RealizedEndIndex)
			{
				int currentStartIndex = m_RealizedStartIndex;
				int currentEndIndex = m_RealizedEndIndex;
				bool bRealizeTop = nextStartIndex < currentStartIndex;
				bool bRealizeBottom = nextEndIndex > currentEndIndex;

				if (bRealizeTop)
				{
					RealizeRange(nextStartIndex, Math.Min(currentStartIndex - 1, nextEndIndex));
				}

				if (bRealizeBottom)
				{
					RealizeRange(Math.Max(nextStartIndex, currentEndIndex + 1), nextEndIndex);
				}

				// A disjoint jump forces trimming so a far scroll keeps no views in between;
				// realized 10..30 with next 50..70 realizes 50..70 and then releases 10..30.
				bAllowTrim |= nextStartIndex > currentEndIndex + 1 || nextEndIndex < currentStartIndex - 1;
				m_RealizedStartIndex = bAllowTrim ? nextStartIndex : Math.Min(currentStartIndex, nextStartIndex);
				m_RealizedEndIndex = bAllowTrim ? nextEndIndex : Math.Max(currentEndIndex, nextEndIndex);
				if (bAllowTrim)
				{
					LayoutRealizedRange(m_RealizedStartIndex, m_RealizedEndIndex);
				}
				else
				{
					// Without trimming, only the newly realized edges are laid out again.
					if (bRealizeTop)
						LayoutRealizedRange(nextStartIndex, Math.Min(currentStartIndex - 1, nextEndIndex));
					if (bRealizeBottom)
						LayoutRealizedRange(Math.Max(nextStartIndex, currentEndIndex + 1), nextEndIndex);
				}

				if (bAllowTrim && nextStartIndex > currentStartIndex)
				{
					ClearRealizedRange(currentStartIndex, Math.Min(nextStartIndex - 1, currentEndIndex));
				}

				if (bAllowTrim && nextEndIndex < currentEndIndex)
				{
					ClearRealizedRange(Math.Max(nextEndIndex + 1, currentStartIndex), currentEndIndex);
				}
			}

			// Hover is dropped when its index leaves the new range, even if that view is kept.
			if (m_HoveredIndex >= 0 && (!bHasNextRange || m_HoveredIndex < nextStartIndex || m_HoveredIndex > nextEndIndex))
				SetHoveredIndex(-1);
		}
		finally
		{
			// The guard is reset even if realization throws.
			m_bUpdatingRealizedViews = false;
		}
	}

	private void RealizeRange(int startIndex, int endIndex)
	{
		if (startIndex < 0 || endIndex < startIndex)
			return;

		for (int i = startIndex; i <= endIndex; ++i)
		{
			EnsureRealizedItemView(i);
		}
	}

	private void ClearRealizedRange(int startIndex, int endIndex)
	{
		if (startIndex < 0 || endIndex < startIndex)
			return;

		for (int i = startIndex; i <= endIndex; ++i)
		{
			ClearRealizedItemView(i);
		}
	}

	/// <summary>
	/// Out-of-range and unrealized slots are skipped, so callers may pass ranges wider than what
	/// exists.
	/// </summary>
	private void LayoutRealizedRange(int startIndex, int endIndex)
	{
		if (startIndex < 0 || endIndex < startIndex)
			return;

		for (int i = startIndex; i <= endIndex; ++i)
		{
			if (i >= m_ItemViews.Count)
				continue;

			var pItemView = m_ItemViews[i];
			if (pItemView == null)
				continue;

			SetItemViewLayout(pItemView, i);
		}
	}

	/// <summary>
	/// Creates or reuses a view for one index, binds it to ItemsSource[index] and places it; an
	/// existing view only gets its position updated, and indices without a rectangle are skipped.
	/// </summary>
	private void EnsureRealizedItemView(int index)
	{
		if (ItemsSource == null || m_pItemsLayout == null || ItemTemplate == null)
			return;

		if (index < 0 || index >= ItemsSource.Count || index >= m_ItemRects.Count)
			return;

		View pItemView = m_ItemViews[index];
		if (pItemView == null)
		{
			pItemView = RentItemView();
			pItemView.BindingContext = ItemsSource[index];
			// Size changes of realized views repaint the canvas; the handler is removed whenever
			// the view is released.
			pItemView.SizeChanged += OnItemViewSizeChanged;
			m_ItemViews[index] = pItemView;
			m_pItemsLayout.Add(pItemView);
		}

		SetItemViewLayout(pItemView, index);
	}

	/// <summary>
	/// Returns a realized view to the pool after unhooking it, switching off hover and clearing its
	/// binding context so it holds no reference to its item.
	/// </summary>
	private void ClearRealizedItemView(int index)
	{
		if (index < 0 || index >= m_ItemViews.Count)
			return;

		var pItemView = m_ItemViews[index];
		if (pItemView == null)
			return;

		pItemView.SizeChanged -= OnItemViewSizeChanged;
		(pItemView as ISwitchableViewHoverAwareItem)?.SetPointerHover(false);
		pItemView.BindingContext = null;
		m_pItemsLayout?.Children.Remove(pItemView);
		m_ItemViews[index] = null;
		if (m_RecycledItemViews.Count < MaxRecycledItemViews)
			m_RecycledItemViews.Push(pItemView);
	}

	/// <summary>
	/// Pooled views are reused last in, first out; the caller sets BindingContext.
	/// </summary>
	private View RentItemView()
	{
		if (m_RecycledItemViews.TryPop(out var pItemView))
			return pItemView;

		return (View)ItemTemplate.CreateContent();
	}

	/// <summary>
	/// Returns the inclusive index range covering the viewport plus ViewportRealizationBufferPx
	/// above and below, or (-1, -1) when nothing can be shown. Example: scrollTop 1000 and viewport
	/// 600 give 760..1840; with padding 8 and row stride 88 that is rows 8..21, which in a
	/// three-column grid are indices 24..65, clamped to the last item.
	/// </summary>
	private (int startIndex, int endIndex) GetRealizedIndexRange()
	{
		if (ItemsSource == null || m_ItemRects.Count == 0 || m_pScrollView == null)
			return (-1, -1);

		m_pScrollView.GetScrollInfo(out double _, out double scrollTop, out double _, out double viewportHeightValue);
		// Falls back to the scroll view's height, then this view's height, when the scroll info
		// reports no viewport.
		if (viewportHeightValue <= 0)
			viewportHeightValue = m_pScrollView.Height > 0 ? m_pScrollView.Height : Height;

		float visibleTop = Math.Max(0, (float)scrollTop - ViewportRealizationBufferPx);
		float visibleBottom = Math.Max(visibleTop, (float)(scrollTop + viewportHeightValue) + ViewportRealizationBufferPx);
		float layoutWidth = GetLayoutWidthForRects();
		float rowPadding = ItemPadding;
		float rowStride = GetEffectiveItemHeight() + RowSpacing;

		if (ItemsSource.Count > 0 && layoutWidth > 0 && rowStride > 0)
		{
			int gridStartRow = Math.Max(0, (int)Math.Floor((visibleTop - rowPadding) / rowStride));
			// The end row is rounded up so a partly visible row counts.
			int gridEndRow = Math.Max(gridStartRow, (int)Math.Ceiling((visibleBottom - rowPadding) / rowStride));

			if (ViewType == SwitchableViewType.GRID)
			{
				float gridContentWidth = Math.Max(0, layoutWidth - rowPadding * 2);
				int gridColumnCount = GetGridColumnCount(gridContentWidth);
				int gridStartIndex = Math.Min(ItemsSource.Count - 1, gridStartRow * gridColumnCount);
				// (endRow + 1) * columns - 1 is the last index in the end row.
				int gridEndIndex = Math.Min(ItemsSource.Count - 1, ((gridEndRow + 1) * gridColumnCount) - 1);
				return (gridStartIndex, gridEndIndex);
			}

			int listStartIndex = Math.Min(ItemsSource.Count - 1, gridStartRow);
			int listEndIndex = Math.Min(ItemsSource.Count - 1, gridEndRow);
			return (listStartIndex, listEndIndex);
		}

		// Scan used when the arithmetic path cannot run; rectangles are in vertical order, so it
		// stops at the first one below the range.
		int startIndex = -1;
		int endIndex = -1;
		for (int i = 0; i < m_ItemRects.Count; ++i)
		{
			SKRect rect = m_ItemRects[i];
			if (rect.Bottom < visibleTop)
				continue;
			if (rect.Top > visibleBottom)
				break;

			if (startIndex < 0)
				startIndex = i;
			endIndex = i;
		}

		return (startIndex, endIndex);
	}

	/// <summary>
	/// Places a view at its rectangle in absolute units; an index without a rectangle gets an empty
	/// rectangle at the origin.
	/// </summary>
	private void SetItemViewLayout(View view, int index)
	{
		var pRect = index < m_ItemRects.Count ? m_ItemRects[index] : default;
		AbsoluteLayout.SetLayoutBounds(
			view,
			new Rect(
				pRect.Left,
				pRect.Top,
				pRect.Width,
				pRect.Height));
		AbsoluteLayout.SetLayoutFlags(view, AbsoluteLayoutFlags.None);
		// Width and height requests repeat the bounds so the template is measured at the slot
		// size.
		view.WidthRequest = pRect.Width;
		view.HeightRequest = pRect.Height;
		view.HorizontalOptions = LayoutOptions.Fill;
		view.VerticalOptions = LayoutOptions.Fill;
	}

	/// <summary>
	/// Repaints and optionally writes CurrentItem: the item at m_LastSelectedIndex when exactly one
	/// index is selected, otherwise null.
	/// </summary>
	private void ApplyCurrentSelectionState(bool bUpdateCurrentItem)
	{
		m_pCanvas?.InvalidateSurface();

		if (bUpdateCurrentItem)
		{
			// The current item follows the selection: its change must not reselect (a rubber band keeps several items).
			m_bApplyingSelection = true;
			SetValue(CurrentItemProperty, SelectedIndices.Count == 1 && m_LastSelectedIndex >= 0 && m_LastSelectedIndex < ItemsSource.Count ? ItemsSource[m_LastSelectedIndex] : null);
			m_bApplyingSelection = false;
		}
	}

	/// <summary>
	/// An out-of-range index, including -1 from a missed hit test, clears the selection without
	/// touching CurrentItem; a valid index is added to the existing set rather than replacing it.
	/// </summary>
	private void SelectIndex(int index, bool bUpdateCurrentItem)
	{
		if (index < 0 || index >= ItemsSource.Count)
		{
			SelectedIndices.Clear();
			m_LastSelectedIndex = -1;
			ApplyCurrentSelectionState(false);
			return;
		}

		SelectedIndices.Add(index);
		m_LastSelectedIndex = index;
		ApplyCurrentSelectionState(bUpdateCurrentItem);
	}

	/// <summary>
	/// Restores a selection after the source changes: the index of CurrentItem if it is still
	/// present, without writing it back, otherwise the first item, which then becomes CurrentItem;
	/// an empty source clears CurrentItem.
	/// </summary>
	private void EnsureCurrentSelection()
	{
		if (ItemsSource == null || ItemsSource.Count == 0)
		{
			SelectIndex(-1, true);
			return;
		}

		int currentIndex = CurrentItem != null ? ItemsSource.IndexOf(CurrentItem) : -1;
		if (currentIndex >= 0)
		{
			SelectIndex(currentIndex, false);
			return;
		}

		SelectIndex(0, true);
	}

	/// <summary>
	/// Computes one rectangle per item in items-layout coordinates, inset by ItemPadding. List rows
	/// take the full inner width and grid cells wrap after the fitted column count. Example list:
	/// layout width 416 gives inner width 400, and with height 80 and spacing 8 item 2 spans y
	/// 184..264.
	/// </summary>
	private List<SKRect> BuildItemRects()
	{
		if (ItemsSource == null)
			return new List<SKRect>();

		var rects = new List<SKRect>(ItemsSource.Count);
		float width = GetLayoutWidthForRects();
		if (ItemsSource.Count == 0 || width <= 0)
			return rects;

		float padding = ItemPadding;
		float columnSpacing = ColumnSpacing;
		float rowSpacing = RowSpacing;
		float availableWidth = Math.Max(0, width - padding * 2);
		float itemHeight = GetEffectiveItemHeight();

		if (ViewType == SwitchableViewType.GRID)
		{
			int cols = GetGridColumnCount(availableWidth);
			// Cells wrap after cols columns, but their width splits the row across GridMaxColumns
			// when it is positive, then is raised to at least the minimum item width.
			int maximumCols = GridMaxColumns > 0 ? GridMaxColumns : cols;
			float itemW = GetGridLayoutItemWidth(availableWidth, maximumCols);
			for (int i = 0; i < ItemsSource.Count; ++i)
			{
				int col = i % cols;
				int row = i / cols;
				float x = padding + col * (itemW + columnSpacing);
				float y = padding + row * (itemHeight + rowSpacing);
				rects.Add(new SKRect(x, y, x + itemW, y + itemHeight));
			}
		}
		else
		{
			float itemW = availableWidth;
			// In list mode only the available width limits the row; GridMaxItemWidth is not
			// applied.
			itemW = GetEffectiveMaxItemWidth(itemW, availableWidth);
			for (int i = 0; i < ItemsSource.Count; ++i)
			{
				float x = padding;
				float y = padding + i * (itemHeight + rowSpacing);
				rects.Add(new SKRect(x, y, x + itemW, y + itemHeight));
			}
		}

		return rects;
	}

	/// <summary>
	/// Auto-sizing applies only with a template and a non-positive explicit size.
	/// </summary>
	private bool ShouldAutoSizeWidth() => ItemTemplate != null && ItemWidth <= 0;
	private bool ShouldAutoSizeHeight() => ItemTemplate != null && ItemHeight <= 0;

	/// <summary>
	/// Counts how many columns of targetItemWidth fit, including spacing between them, capped at
	/// the item count; 400 wide with spacing 8 and target 120 gives 408 / 128 = 3.19, so 3.
	/// </summary>
	private int GetTableColumnCount(float availableWidth, float targetItemWidth)
	{
		if (availableWidth <= 0 || ItemsSource.Count == 0)
			return 1;

		float desiredItemWidth = targetItemWidth > 0 ? targetItemWidth : availableWidth;
		return Math.Min(Math.Max(1, (int)((availableWidth + ColumnSpacing) / (desiredItemWidth + ColumnSpacing))), ItemsSource.Count);
	}

	/// <summary>
	/// Takes the minimum width from GridMinItemWidth or the item width, caps the count by
	/// GridMaxColumns, and never returns less than one.
	/// </summary>
	private int GetGridColumnCount(float availableWidth)
	{
		float minItemWidth = GetEffectiveGridMinItemWidth(availableWidth);
		int columnCount = GetTableColumnCount(availableWidth, minItemWidth);
		if (GridMaxColumns > 0)
			columnCount = Math.Min(columnCount, GridMaxColumns);
		return Math.Max(1, columnCount);
	}

	/// <summary>
	/// Splits the width evenly after spacing: 400 across 3 columns with spacing 8 gives (400 - 16)
	/// / 3 = 128.
	/// </summary>
	private float GetTableItemWidth(float availableWidth, int cols)
	{
		if (cols <= 1)
			return availableWidth;

		float totalSpacing = (cols - 1) * ColumnSpacing;
		return Math.Max(0, (availableWidth - totalSpacing) / cols);
	}

	private float GetGridLayoutItemWidth(float availableWidth, int layoutCols)
	{
		float itemW = GetTableItemWidth(availableWidth, Math.Max(1, layoutCols));
		itemW = GetEffectiveMaxItemWidth(itemW, availableWidth, true);
		// The final clamp lets the minimum width win over GridMaxItemWidth when the two conflict.
		return Math.Max(GetEffectiveGridMinItemWidth(availableWidth), Math.Min(itemW, availableWidth));
	}

	/// <summary>
	/// With auto-sizing, the measured width or 80; otherwise ItemWidth, or the whole available
	/// width when unset.
	/// </summary>
	private float GetEffectiveItemWidth(float availableWidth)
	{
		if (ShouldAutoSizeWidth())
			return m_AutoItemSize.Width > 0 ? (float)m_AutoItemSize.Width : 80f;
		return ItemWidth > 0 ? ItemWidth : availableWidth;
	}

	/// <summary>
	/// Never wider than availableWidth.
	/// </summary>
	private float GetEffectiveGridMinItemWidth(float availableWidth)
	{
		if (GridMinItemWidth > 0)
			return Math.Min(GridMinItemWidth, availableWidth);

		float itemWidth = GetEffectiveItemWidth(availableWidth);
		return itemWidth > 0 ? Math.Min(itemWidth, availableWidth) : availableWidth;
	}

	/// <summary>
	/// Clamps by GridMaxItemWidth only when asked, then by availableWidth unless it is left at
	/// infinity.
	/// </summary>
	private float GetEffectiveMaxItemWidth(
		float itemWidth,
		float availableWidth = float.PositiveInfinity,
		bool bApplyGridMaxItemWidth = false)
	{
		float effectiveWidth = itemWidth;
		if (bApplyGridMaxItemWidth && GridMaxItemWidth > 0)
			effectiveWidth = Math.Min(effectiveWidth, GridMaxItemWidth);
		if (!float.IsPositiveInfinity(availableWidth))
			effectiveWidth = Math.Min(effectiveWidth, availableWidth);
		return effectiveWidth;
	}

	/// <summary>
	/// Always positive: the measured height, the explicit ItemHeight, or 80, so row strides stay
	/// positive unless RowSpacing is negative.
	/// </summary>
	private float GetEffectiveItemHeight()
	{
		if (ShouldAutoSizeHeight())
			return m_AutoItemSize.Height > 0 ? (float)m_AutoItemSize.Height : 80f;
		return ItemHeight > 0 ? ItemHeight : 80f;
	}

	/// <summary>
	/// Only clears and scales the surface; m_Scale is surface pixels over the canvas width, so a
	/// surface twice as wide in pixels as in layout units gives 2.
	/// </summary>
	private void OnPaintSurface(object pSender, SKPaintSurfaceEventArgs e)
	{
		var pCanvas = e.Surface.Canvas;
		pCanvas.Clear();
		if (m_pCanvas == null || m_pCanvas.Width <= 0)
			return;

		m_Scale = e.Info.Width / (float)m_pCanvas.Width;
		pCanvas.Scale(m_Scale);
	}

	/// <summary>
	/// Converts touch positions to layout units with m_Scale and reports selection changes on
	/// release or cancel.
	/// </summary>
	private void OnCanvasTouch(object pSender, SKTouchEventArgs e)
	{
		if (!IsEnabled)
			return;

		SKPoint location = m_Scale > 0
			? new SKPoint(e.Location.X / m_Scale, e.Location.Y / m_Scale)
			: e.Location;
		// Marking the event handled keeps SkiaSharp delivering the rest of the gesture to this
		// canvas.
		e.Handled = true;
		switch (e.ActionType)
		{
			case SKTouchAction.Pressed:
				OnTouchPressed(pSender, e, location);
				break;
			case SKTouchAction.Released:
			case SKTouchAction.Cancelled:
				RaiseSelectionChangedEvents();
				break;
		}
	}

	/// <summary>
	/// Rebuilds the selection on each press. With ShiftHotkey, the range between the anchor
	/// m_LastSelectedIndex and the hit index is selected and the anchor is kept, so anchor 3 and
	/// hit 7 select 3..7. Otherwise only the hit item is selected, and a miss clears the selection.
	/// </summary>
	private void OnTouchPressed(object pSender, SKTouchEventArgs e, SKPoint logicalLocation)
	{
		SelectedIndices.Clear();
		if (ShiftHotkey)
		{
			switch (ViewType)
			{
				case SwitchableViewType.GRID:
				case SwitchableViewType.LIST:
					{
						int itemIndex = HitTest(logicalLocation);
						if (itemIndex >= 0)
						{
							int startOfRange = Math.Min(m_LastSelectedIndex, itemIndex);
							int endOfRange = Math.Max(m_LastSelectedIndex, itemIndex);
							for (int selectedIndex = startOfRange; selectedIndex <= endOfRange; ++selectedIndex)
							{
								SelectedIndices.Add(selectedIndex);
							}
						}
						break;
					}
				default:
					HMDebug.Verify(false, "Unexpected SwitchableViewType in OnTouchPressed");
					break;
			}
		}
		else
		{
			int itemIndex = HitTest(logicalLocation);
			SelectIndex(itemIndex, true);
		}
	}

	/// <summary>
	/// Reports only selected items whose views are realized; selected items outside the realized
	/// range are left out.
	/// </summary>
	private void RaiseSelectionChangedEvents()
	{
		if (SelectionViewsChanged == null)
			return;

		m_SelectionViewsScratch.Clear();
		foreach (int selectedIndex in SelectedIndices)
		{
			if (selectedIndex < 0 || selectedIndex >= m_ItemViews.Count)
				continue;

			var pItemView = m_ItemViews[selectedIndex];
			if (pItemView != null)
				m_SelectionViewsScratch.Add(pItemView);
		}
		// The scratch list is copied so the reported list is unaffected by the next call.
		SelectionViewsChanged?.Invoke(new ReadOnlyArray<View>(m_SelectionViewsScratch.ToArray()));
	}

	/// <summary>
	/// Maps a point in layout units to an index by arithmetic on the row stride and column pitch,
	/// then confirms it with the item's selection rectangle, so points in padding or spacing return
	/// -1. Example list with padding 8 and stride 88: y 100 gives row 1, inside 96..176; y 90 gives
	/// row 0, whose rectangle ends at 88, so -1.
	/// </summary>
	private int HitTest(SKPoint pt)
	{
		if (m_ItemRects.Count == 0)
			return -1;

		float width = GetLayoutWidthForRects();
		float padding = ItemPadding;
		float rowStride = GetEffectiveItemHeight() + RowSpacing;
		if (width <= 0 || rowStride <= 0 || pt.Y < padding)
			return -1;

		int itemIndex = -1;
		if (ViewType == SwitchableViewType.GRID)
		{
			float availableWidth = Math.Max(0, width - padding * 2);
			int cols = GetGridColumnCount(availableWidth);
			int maximumCols = GridMaxColumns > 0 ? GridMaxColumns : cols;
			// Column pitch is the cell width plus spacing, matching how BuildItemRects steps x.
			float itemW = GetGridLayoutItemWidth(availableWidth, maximumCols) + ColumnSpacing;
			if (cols <= 0 || itemW <= 0 || pt.X < padding)
				return -1;

			int row = Math.Max(0, (int)Math.Floor((pt.Y - padding) / rowStride));
			int col = Math.Max(0, (int)Math.Floor((pt.X - padding) / itemW));
			if (col >= cols)
				return -1;

			itemIndex = row * cols + col;
		}
		else
		{
			itemIndex = Math.Max(0, (int)Math.Floor((pt.Y - padding) / rowStride));
		}

		if (itemIndex < 0 || itemIndex >= m_ItemRects.Count)
			return -1;

		return GetSelectionRect(itemIndex).Contains(pt) ? itemIndex : -1;
	}

	/// <summary>
	/// Uses a realized view's actual bounds when it has a size, so hit-testing follows where the
	/// view ended up; otherwise the computed rectangle.
	/// </summary>
	private SKRect GetSelectionRect(int index)
	{
		if (index < 0 || index >= m_ItemRects.Count)
			return default;

		var pRect = m_ItemRects[index];
		if (ItemTemplate != null && index < m_ItemViews.Count)
		{
			var pItemView = m_ItemViews[index];
			if (pItemView != null && pItemView.Width > 0 && pItemView.Height > 0)
				pRect = new SKRect((float)pItemView.X, (float)pItemView.Y, (float)(pItemView.X + pItemView.Width), (float)(pItemView.Y + pItemView.Height));
		}
		return pRect;
	}

	private void OnItemViewSizeChanged(object sender, EventArgs e)
	{
		m_pCanvas?.InvalidateSurface();
	}

	/// <summary>
	/// Skipped while views are being rebuilt or while the viewport is still well inside the
	/// realized range; otherwise reapplies a visible rubber band and grows the realized range
	/// without trimming.
	/// </summary>
	private void OnScrollChanged(object sender, ScrolledEventArgs e)
	{
		if (m_bItemViewsDirty || !ShouldRefreshRealizedRangeOnScroll())
			return;

		if (m_bRubberBandIsVisible)
		{
			OnRubberBandChange(m_RubberBandBounds);
		}
		UpdateRealizedItemViews(false);
	}

	/// <summary>
	/// Decides whether a scroll has brought a viewport edge near an edge of the realized range. The
	/// margin is at most 96 units and at most half the slack between the realized height and the
	/// viewport. Example: realized 0..1500 with viewport 600 gives min(96, 450) = 96, so a refresh
	/// happens when the top is at or above 96 or the bottom reaches 1404.
	/// </summary>
	private bool ShouldRefreshRealizedRangeOnScroll()
	{
		if (m_pScrollView == null || m_RealizedStartIndex < 0 || m_RealizedEndIndex < m_RealizedStartIndex)
			return true;
		// A range reaching past the rectangle list forces a refresh rather than indexing past its
		// end.
		if (m_RealizedEndIndex >= m_ItemRects.Count)
			return true;

		m_pScrollView.GetScrollInfo(out double _, out double scrollTop, out double _, out double viewportHeightValue);
		if (viewportHeightValue <= 0)
			viewportHeightValue = m_pScrollView.Height > 0 ? m_pScrollView.Height : Height;
		if (viewportHeightValue <= 0)
			return true;

		float visibleTop = (float)scrollTop;
		float visibleBottom = visibleTop + (float)viewportHeightValue;
		var pFirstRect = m_ItemRects[m_RealizedStartIndex];
		var pEndRect = m_ItemRects[m_RealizedEndIndex];
		float realizedTop = pFirstRect.Top;
		float realizedBottom = pEndRect.Bottom;
		float refreshThreshold = Math.Min(
			ViewportRealizationRefreshThresholdPx,
			Math.Max(0, (realizedBottom - realizedTop - (float)viewportHeightValue) * 0.5f));
		return visibleTop <= realizedTop + refreshThreshold || visibleBottom >= realizedBottom - refreshThreshold;
	}

	/// <summary>
	/// Hover follows the pointer over the canvas; hit-testing is skipped while disabled, during the
	/// pause after a view-type change, or when the position is unknown.
	/// </summary>
	private void OnCanvasPointerChanged(object sender, PointerEventArgs e)
	{
		if (m_pCanvas == null)
			return;

		if (!IsEnabled)
		{
			SetHoveredIndex(-1);
			return;
		}

		if (IsPointerHitTestSuppressed())
		{
			SetHoveredIndex(-1);
			return;
		}

		var pointerPosition = e.GetPosition(m_pCanvas);
		if (!pointerPosition.HasValue)
		{
			SetHoveredIndex(-1);
			return;
		}

		// Pointer positions are relative to the canvas in layout units, so no m_Scale conversion
		// is applied here.
		int itemIndex = HitTest(new SKPoint((float)pointerPosition.Value.X, (float)pointerPosition.Value.Y));
		SetHoveredIndex(itemIndex);
	}

	private void OnCanvasPointerExited(object sender, PointerEventArgs e)
	{
		SetHoveredIndex(-1);
	}

	/// <summary>
	/// Moves the hover flag from the old view to the new one through ISwitchableViewHoverAwareItem;
	/// unrealized slots and views without that interface are skipped.
	/// </summary>
	private void SetHoveredIndex(int index)
	{
		if (index == m_HoveredIndex)
			return;

		if (m_HoveredIndex >= 0 && m_HoveredIndex < m_ItemViews.Count)
		{
			(m_ItemViews[m_HoveredIndex] as ISwitchableViewHoverAwareItem)?.SetPointerHover(false);
		}

		m_HoveredIndex = index;
		if (m_HoveredIndex >= 0 && m_HoveredIndex < m_ItemViews.Count)
		{
			(m_ItemViews[m_HoveredIndex] as ISwitchableViewHoverAwareItem)?.SetPointerHover(true);
		}
	}

	private void OnSizeChanged(object sender, EventArgs e) => InvalidateLayout();

	/// <summary>
	/// Applies an external CurrentItem change to the selection. It is ignored while ShiftHotkey is
	/// set and while ApplyCurrentSelectionState writes it; null clears the selection, and an item
	/// not in the source leaves SelectedIndices empty.
	/// </summary>
	private void OnCurrentItemChanged()
	{
		if (ShiftHotkey || m_bApplyingSelection)
			return;

		if (ItemsSource == null || ItemsSource.Count == 0 || CurrentItem == null)
		{
			SelectIndex(-1, false);
			return;
		}

		SelectedIndices.Clear();

		int currentIndex = ItemsSource.IndexOf(CurrentItem);
		if (currentIndex >= 0)
			SelectIndex(currentIndex, false);
	}

	/// <summary>
	/// Swaps collection subscriptions and resets selection, auto size and views for a new list.
	/// Auto-selection runs only when replacing an existing list, not on the first assignment from
	/// null.
	/// </summary>
	private void OnItemsSourceChanged(IList pOldItemsSource, IList pNewItemsSource)
	{
		if (pOldItemsSource == pNewItemsSource)
			return;

		DetachItemsSourceCollectionChanged();
		AttachItemsSourceCollectionChanged(pNewItemsSource);
		SelectedIndices.Clear();
		m_LastSelectedIndex = -1;
		m_AutoItemSize = new Size(-1, -1);
		m_bItemViewsDirty = true;
		InvalidateLayout();

		if (pOldItemsSource != null)
			EnsureCurrentSelection();
	}

	private void AttachItemsSourceCollectionChanged(IList itemsSource)
	{
		// Only observable lists are tracked; for a plain IList, changes show only when ItemsSource
		// is assigned again.
		if (itemsSource is INotifyCollectionChanged pObservableItemsSource)
		{
			m_pObservableItemsSource = pObservableItemsSource;
			m_pObservableItemsSource.CollectionChanged += OnItemsSourceCollectionChanged;
		}
	}

	private void DetachItemsSourceCollectionChanged()
	{
		if (m_pObservableItemsSource != null)
		{
			m_pObservableItemsSource.CollectionChanged -= OnItemsSourceCollectionChanged;
			m_pObservableItemsSource = null;
		}
	}

	/// <summary>
	/// Keeps selection indices aligned with inserts and removals, drops indices past the new end,
	/// rebuilds all views, then settles CurrentItem. Replace, move and reset do not shift indices;
	/// only indices past the end are dropped.
	/// </summary>
	private void OnItemsSourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
	{
		if (e.Action == NotifyCollectionChangedAction.Add && e.NewStartingIndex >= 0 && e.NewItems != null)
			ShiftSelectedIndices(e.NewStartingIndex, e.NewItems.Count);
		else if (e.Action == NotifyCollectionChangedAction.Remove && e.OldStartingIndex >= 0 && e.OldItems != null)
			ShiftSelectedIndices(e.OldStartingIndex, -e.OldItems.Count);

		if (SelectedIndices.RemoveWhere(index => index < 0 || index >= ItemsSource.Count) > 0)
		{
			// The anchor falls back to the highest remaining selected index.
			m_LastSelectedIndex = SelectedIndices.Count > 0 ? SelectedIndices.Max() : -1;
		}
		else if (m_LastSelectedIndex >= ItemsSource.Count)
		{
			m_LastSelectedIndex = ItemsSource.Count - 1;
		}

		m_AutoItemSize = new Size(-1, -1);
		m_bItemViewsDirty = true;
		InvalidateLayout();

		if (ItemsSource.Count == 0)
		{
			SelectIndex(-1, true);
			return;
		}

		// A CurrentItem still in the list is left as is; otherwise the remaining anchor becomes
		// current, and with no anchor the first item is selected.
		if (CurrentItem != null && ItemsSource.IndexOf(CurrentItem) >= 0)
		{
			ApplyCurrentSelectionState(false);
			return;
		}

		if (m_LastSelectedIndex >= 0)
		{
			ApplyCurrentSelectionState(true);
			return;
		}

		EnsureCurrentSelection();
	}

	/// <summary>
	/// Inserted ranges push later indices up; removed ranges collapse onto startIndex and later
	/// indices move down. Removing 2 at 5 keeps 3, turns 5 and 6 into 5 and 9 into 7; inserting 3
	/// at 2 keeps 1 and turns 2 into 5.
	/// </summary>
	private void ShiftSelectedIndices(int startIndex, int delta)
	{
		int Shift(int index) => index < startIndex ? index : (delta < 0 && index < startIndex - delta) ? startIndex : index + delta;
		var shifted = SelectedIndices.Select(Shift).ToList();
		SelectedIndices.Clear();
		SelectedIndices.UnionWith(shifted);
		m_LastSelectedIndex = Shift(m_LastSelectedIndex);
	}

	public void OnRubberBandChange(Rect selectionBounds)
	{
		if (selectionBounds.Width < 0 && selectionBounds.Height < 0)
			return; // do not respond to a pointer press event, hit tests should derive from touch events, so double checks are not required.
		// The last accepted bounds are stored so a scroll can reapply them.
		m_RubberBandBounds = selectionBounds;
		UpdateSelectItemByRubberBand(selectionBounds);
	}
	public void OnRubberBandIsVisibleChanged(bool bIsVisible)
	{
		// Only recorded here; OnScrollChanged reads it.
		m_bRubberBandIsVisible = bIsVisible;
	}

	/// <summary>
	/// Converts the band into items-layout coordinates by subtracting this view's position and
	/// adding the scroll offset, then selects exactly the items whose rectangles it touches and
	/// deselects the rest. Example: a band at y 150 on a view at Y 50 scrolled by 400 tests y 500.
	/// Selection is reported immediately rather than on release.
	/// </summary>
	private void UpdateSelectItemByRubberBand(Rect selectionBounds)
	{
		var localSelectionBounds = new Rect(
			selectionBounds.X - X,
			selectionBounds.Y - Y,
			selectionBounds.Width,
			selectionBounds.Height);
		if (m_pScrollView != null)
		{
			m_pScrollView.GetScrollInfo(out double scrollLeft, out double scrollTop, out double _, out double _);
			localSelectionBounds = new Rect(
				localSelectionBounds.X + scrollLeft,
				localSelectionBounds.Y + scrollTop,
				localSelectionBounds.Width,
				localSelectionBounds.Height);
		}
		for (int i = 0; i < m_ItemRects.Count; ++i)
		{
			var itemBounds = m_ItemRects[i];
			if (localSelectionBounds.IntersectsWith(new Rect(itemBounds.Left, itemBounds.Top, itemBounds.Width, itemBounds.Height)))
				SelectedIndices.Add(i);
			else
				SelectedIndices.Remove(i);
		}
		// The anchor moves only when the band selects exactly one item; CurrentItem then becomes
		// that item, and any other count sets it to null.
		if (SelectedIndices.Count == 1)
			m_LastSelectedIndex = SelectedIndices.First();
		ApplyCurrentSelectionState(true);
		RaiseSelectionChangedEvents();
	}
}
