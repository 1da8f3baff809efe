/*
 * Hosts a generic TreeView<T> core inside a non-generic MAUI view, with T picked at runtime from
 * the element type of ItemsSource. Each bindable property change and each binding-context change
 * runs EnsureCore. EnsureCore resolves T by reflection, creates or keeps the matching core, and
 * pushes a snapshot of every property to it through Apply. The core's four events are re-raised
 * with this view as sender, so subscribers keep their handlers when the core is swapped. SetTree
 * lets a caller supply the core directly, and Dispose clears ItemsSource and disposes whichever
 * core is attached.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Layouts;

namespace ELBELIA.Components.Maui.Controls
{
	/// <summary>
	/// Owns at most one core at a time. The core is always also the Content, and the host is
	/// subscribed to its events for exactly as long as it is held in m_Core.
	/// </summary>
	public sealed class TreeView : ContentView, IDisposable
	{
		/// <summary>
		/// Typed as object so any collection can be bound, but a non-null value must implement
		/// IEnumerable&lt;TreeItem&lt;T&gt;&gt; for some T, or EnsureCore throws
		/// InvalidOperationException from the property-changed callback.
		/// </summary>
		public static readonly BindableProperty ItemsSourceProperty =
			BindableProperty.Create(
				nameof(ItemsSource),
				typeof(object),
				typeof(TreeView),
				default,
				BindingMode.OneWay,
				propertyChanged: OnConfigurationChanged);

		public static readonly BindableProperty FolderTemplateProperty =
			BindableProperty.Create(
				nameof(FolderTemplate),
				typeof(DataTemplate),
				typeof(TreeView),
				default,
				BindingMode.OneWay,
				propertyChanged: OnConfigurationChanged);

		public static readonly BindableProperty FileTemplateProperty =
			BindableProperty.Create(
				nameof(FileTemplate),
				typeof(DataTemplate),
				typeof(TreeView),
				default,
				BindingMode.OneWay,
				propertyChanged: OnConfigurationChanged);

		/// <summary>
		/// Both drag flags default to true, so drag and reorder are on unless turned off.
		/// </summary>
		public static readonly BindableProperty IsDragEnabledProperty =
			BindableProperty.Create(
				nameof(IsDragEnabled),
				typeof(bool),
				typeof(TreeView),
				true,
				BindingMode.OneWay,
				propertyChanged: OnConfigurationChanged);

		public static readonly BindableProperty IsDropReorderEnabledProperty =
			BindableProperty.Create(
				nameof(IsDropReorderEnabled),
				typeof(bool),
				typeof(TreeView),
				true,
				BindingMode.OneWay,
				propertyChanged: OnConfigurationChanged);

		public static readonly BindableProperty RootItemSpacingProperty =
			BindableProperty.Create(
				nameof(RootItemSpacing),
				typeof(double),
				typeof(TreeView),
				6d,
				BindingMode.OneWay,
				propertyChanged: OnConfigurationChanged);

		public static readonly BindableProperty ChildItemIndentProperty =
			BindableProperty.Create(
				nameof(ChildItemIndent),
				typeof(double),
				typeof(TreeView),
				28d,
				BindingMode.OneWay,
				propertyChanged: OnConfigurationChanged);

		public static readonly BindableProperty ShowRootDividerProperty =
			BindableProperty.Create(
				nameof(ShowRootDivider),
				typeof(bool),
				typeof(TreeView),
				false,
				BindingMode.OneWay,
				propertyChanged: OnConfigurationChanged);

		public static readonly BindableProperty RootDividerColorProperty =
			BindableProperty.Create(
				nameof(RootDividerColor),
				typeof(Color),
				typeof(TreeView),
				Color.FromArgb("#2B3042"),
				BindingMode.OneWay,
				propertyChanged: OnConfigurationChanged);

		public static readonly BindableProperty RootDividerThicknessProperty =
			BindableProperty.Create(
				nameof(RootDividerThickness),
				typeof(double),
				typeof(TreeView),
				1d,
				BindingMode.OneWay,
				propertyChanged: OnConfigurationChanged);

		public static readonly BindableProperty RootDividerMarginProperty =
			BindableProperty.Create(
				nameof(RootDividerMargin),
				typeof(Thickness),
				typeof(TreeView),
				Thickness.Zero,
				BindingMode.OneWay,
				propertyChanged: OnConfigurationChanged);

		public static readonly BindableProperty HighlightColorProperty =
			BindableProperty.Create(
				nameof(HighlightColor),
				typeof(Color),
				typeof(TreeView),
				Color.FromArgb("#EAE8FC"),
				BindingMode.OneWay,
				propertyChanged: OnConfigurationChanged);

		public static readonly BindableProperty DropIndicatorThicknessProperty =
			BindableProperty.Create(
				nameof(DropIndicatorThickness),
				typeof(double),
				typeof(TreeView),
				4d,
				BindingMode.OneWay,
				propertyChanged: OnConfigurationChanged);

		public static readonly BindableProperty DropIndicatorMarginProperty =
			BindableProperty.Create(
				nameof(DropIndicatorMargin),
				typeof(Thickness),
				typeof(TreeView),
				new Thickness(6, 0),
				BindingMode.OneWay,
				propertyChanged: OnConfigurationChanged);

		public static readonly BindableProperty FolderDropHighlightColorProperty =
			BindableProperty.Create(
				nameof(FolderDropHighlightColor),
				typeof(Color),
				typeof(TreeView),
				Color.FromArgb("#EAE8FC"),
				BindingMode.OneWay,
				propertyChanged: OnConfigurationChanged);

		public static readonly BindableProperty FolderDropHighlightThicknessProperty =
			BindableProperty.Create(
				nameof(FolderDropHighlightThickness),
				typeof(double),
				typeof(TreeView),
				2d,
				BindingMode.OneWay,
				propertyChanged: OnConfigurationChanged);

		public static readonly BindableProperty TreatFolderAsGroupProperty =
			BindableProperty.Create(
				nameof(TreatFolderAsGroup),
				typeof(bool),
				typeof(TreeView),
				false,
				BindingMode.OneWay,
				propertyChanged: OnConfigurationChanged);

		public static readonly BindableProperty ContentMaxWidthProperty =
			BindableProperty.Create(
				nameof(ContentMaxWidth),
				typeof(double),
				typeof(TreeView),
				0d,
				BindingMode.OneWay,
				propertyChanged: OnConfigurationChanged);

		public static readonly BindableProperty ContentMarginProperty =
			BindableProperty.Create(
				nameof(ContentMargin),
				typeof(Thickness),
				typeof(TreeView),
				Thickness.Zero,
				BindingMode.OneWay,
				propertyChanged: OnConfigurationChanged);

		public static readonly BindableProperty VerticalScrollBarVisibleProperty =
			BindableProperty.Create(
				nameof(VerticalScrollBarVisible),
				typeof(bool),
				typeof(TreeView),
				true,
				BindingMode.OneWay,
				propertyChanged: OnConfigurationChanged);

		public static readonly BindableProperty VerticalScrollBarWidthProperty =
			BindableProperty.Create(
				nameof(VerticalScrollBarWidth),
				typeof(double),
				typeof(TreeView),
				10d,
				BindingMode.OneWay,
				propertyChanged: OnConfigurationChanged);

		public static readonly BindableProperty VerticalScrollBarTrackColorProperty =
			BindableProperty.Create(
				nameof(VerticalScrollBarTrackColor),
				typeof(Color),
				typeof(TreeView),
				Color.FromArgb("#171722"),
				BindingMode.OneWay,
				propertyChanged: OnConfigurationChanged);

		public static readonly BindableProperty VerticalScrollBarThumbColorProperty =
			BindableProperty.Create(
				nameof(VerticalScrollBarThumbColor),
				typeof(Color),
				typeof(TreeView),
				Color.FromArgb("#4A4962"),
				BindingMode.OneWay,
				propertyChanged: OnConfigurationChanged);

		public static readonly BindableProperty VerticalScrollBarCornerRadiusProperty =
			BindableProperty.Create(
				nameof(VerticalScrollBarCornerRadius),
				typeof(double),
				typeof(TreeView),
				0d,
				BindingMode.OneWay,
				propertyChanged: OnConfigurationChanged);

		public static readonly BindableProperty VerticalScrollBarMarginProperty =
			BindableProperty.Create(
				nameof(VerticalScrollBarMargin),
				typeof(Thickness),
				typeof(TreeView),
				new Thickness(0, 8, 4, 8),
				BindingMode.OneWay,
				propertyChanged: OnConfigurationChanged);

		public static readonly BindableProperty VerticalScrollBarMinimumThumbHeightProperty =
			BindableProperty.Create(
				nameof(VerticalScrollBarMinimumThumbHeight),
				typeof(double),
				typeof(TreeView),
				24d,
				BindingMode.OneWay,
				propertyChanged: OnConfigurationChanged);

		/// <summary>
		/// Raised from this host, not from the core, with the core's event args passed through
		/// unchanged.
		/// </summary>
		public event EventHandler<TreeItemHostEventArgs>? ItemInvoked;
		public event EventHandler<TreeItemHostEventArgs>? FolderToggled;
		public event EventHandler<TreeItemDropHostEventArgs>? ItemDropped;
		public event EventHandler<TreeItemDragCompletedHostEventArgs>? ItemDragCompleted;

		/// <summary>
		/// Current core, or null when there is no ItemsSource and no supplied core, or after
		/// Dispose.
		/// </summary>
		private ITreeViewCore? m_Core;
		/// <summary>
		/// The T of the current core; EnsureCore compares it with the resolved type to decide
		/// whether the core must be rebuilt.
		/// </summary>
		private Type? m_DataType;
		private bool m_IsDisposed;
		/// <summary>
		/// True after SetTree, so a null ItemsSource keeps the supplied core instead of clearing
		/// it; ClearCore resets it to false.
		/// </summary>
		private bool m_IsCoreSupplied;

		public object? ItemsSource
		{
			get => GetValue(ItemsSourceProperty);
			set => SetValue(ItemsSourceProperty, value);
		}

		public DataTemplate? FolderTemplate
		{
			get => (DataTemplate?)GetValue(FolderTemplateProperty);
			set => SetValue(FolderTemplateProperty, value);
		}

		public DataTemplate? FileTemplate
		{
			get => (DataTemplate?)GetValue(FileTemplateProperty);
			set => SetValue(FileTemplateProperty, value);
		}

		public bool IsDragEnabled
		{
			get => (bool)GetValue(IsDragEnabledProperty);
			set => SetValue(IsDragEnabledProperty, value);
		}

		public bool IsDropReorderEnabled
		{
			get => (bool)GetValue(IsDropReorderEnabledProperty);
			set => SetValue(IsDropReorderEnabledProperty, value);
		}

		public double RootItemSpacing
		{
			get => (double)GetValue(RootItemSpacingProperty);
			set => SetValue(RootItemSpacingProperty, value);
		}

		public double ChildItemIndent
		{
			get => (double)GetValue(ChildItemIndentProperty);
			set => SetValue(ChildItemIndentProperty, value);
		}

		public bool ShowRootDivider
		{
			get => (bool)GetValue(ShowRootDividerProperty);
			set => SetValue(ShowRootDividerProperty, value);
		}

		public Color RootDividerColor
		{
			get => (Color)GetValue(RootDividerColorProperty);
			set => SetValue(RootDividerColorProperty, value);
		}

		public double RootDividerThickness
		{
			get => (double)GetValue(RootDividerThicknessProperty);
			set => SetValue(RootDividerThicknessProperty, value);
		}

		public Thickness RootDividerMargin
		{
			get => (Thickness)GetValue(RootDividerMarginProperty);
			set => SetValue(RootDividerMarginProperty, value);
		}

		public Color HighlightColor
		{
			get => (Color)GetValue(HighlightColorProperty);
			set => SetValue(HighlightColorProperty, value);
		}

		public double DropIndicatorThickness
		{
			get => (double)GetValue(DropIndicatorThicknessProperty);
			set => SetValue(DropIndicatorThicknessProperty, value);
		}

		public Thickness DropIndicatorMargin
		{
			get => (Thickness)GetValue(DropIndicatorMarginProperty);
			set => SetValue(DropIndicatorMarginProperty, value);
		}

		public Color FolderDropHighlightColor
		{
			get => (Color)GetValue(FolderDropHighlightColorProperty);
			set => SetValue(FolderDropHighlightColorProperty, value);
		}

		public double FolderDropHighlightThickness
		{
			get => (double)GetValue(FolderDropHighlightThicknessProperty);
			set => SetValue(FolderDropHighlightThicknessProperty, value);
		}

		public bool TreatFolderAsGroup
		{
			get => (bool)GetValue(TreatFolderAsGroupProperty);
			set => SetValue(TreatFolderAsGroupProperty, value);
		}

		public double ContentMaxWidth
		{
			get => (double)GetValue(ContentMaxWidthProperty);
			set => SetValue(ContentMaxWidthProperty, value);
		}

		public Thickness ContentMargin
		{
			get => (Thickness)GetValue(ContentMarginProperty);
			set => SetValue(ContentMarginProperty, value);
		}

		public bool VerticalScrollBarVisible
		{
			get => (bool)GetValue(VerticalScrollBarVisibleProperty);
			set => SetValue(VerticalScrollBarVisibleProperty, value);
		}

		public double VerticalScrollBarWidth
		{
			get => (double)GetValue(VerticalScrollBarWidthProperty);
			set => SetValue(VerticalScrollBarWidthProperty, value);
		}

		public Color VerticalScrollBarTrackColor
		{
			get => (Color)GetValue(VerticalScrollBarTrackColorProperty);
			set => SetValue(VerticalScrollBarTrackColorProperty, value);
		}

		public Color VerticalScrollBarThumbColor
		{
			get => (Color)GetValue(VerticalScrollBarThumbColorProperty);
			set => SetValue(VerticalScrollBarThumbColorProperty, value);
		}

		public double VerticalScrollBarCornerRadius
		{
			get => (double)GetValue(VerticalScrollBarCornerRadiusProperty);
			set => SetValue(VerticalScrollBarCornerRadiusProperty, value);
		}

		public Thickness VerticalScrollBarMargin
		{
			get => (Thickness)GetValue(VerticalScrollBarMarginProperty);
			set => SetValue(VerticalScrollBarMarginProperty, value);
		}

		public double VerticalScrollBarMinimumThumbHeight
		{
			get => (double)GetValue(VerticalScrollBarMinimumThumbHeightProperty);
			set => SetValue(VerticalScrollBarMinimumThumbHeightProperty, value);
		}

		/// <summary>
		/// Runs EnsureCore after the base call, so the core is created, replaced or reconfigured
		/// from the property values current at that point.
		/// </summary>
		protected override void OnBindingContextChanged()
		{
			base.OnBindingContextChanged();
			EnsureCore();
		}

		/// <summary>
		/// ReplaceCore goes through ClearCore, which resets m_IsCoreSupplied, so the flag must be
		/// set after it. If ItemsSource later resolves to the same T, the supplied core is kept. A
		/// different T replaces and disposes it.
		/// </summary>
		public void SetTree<T>(TreeView<T> treeView)
		{
			ArgumentNullException.ThrowIfNull(treeView);

			if (m_IsDisposed)
			{
				throw new ObjectDisposedException(nameof(TreeView));
			}

			ReplaceCore(treeView, typeof(T));
			m_IsCoreSupplied = true;
			ApplyConfiguration();
		}

		/// <summary>
		/// EnsureCore may build the core first. A completed task comes back when there is still no
		/// core, for example no ItemsSource and no supplied tree, or after Dispose.
		/// </summary>
		public Task SetFolderExpandedAsync<T>(TreeItem<T> item, bool isExpanded)
		{
			ArgumentNullException.ThrowIfNull(item);
			EnsureCore();
			return m_Core?.SetFolderExpandedAsync(item, isExpanded) ?? Task.CompletedTask;
		}

		/// <summary>
		/// Same flow as SetFolderExpandedAsync. EnsureCore can throw here if ItemsSource holds an
		/// unsupported collection.
		/// </summary>
		public Task ScrollItemIntoViewAsync<T>(TreeItem<T> item, bool animated = true)
		{
			ArgumentNullException.ThrowIfNull(item);
			EnsureCore();
			return m_Core?.ScrollItemIntoViewAsync(item, animated) ?? Task.CompletedTask;
		}

		/// <summary>
		/// The flag is set before ClearValue, so the property-changed callback it triggers hits
		/// EnsureCore's disposed check and does nothing. ClearCore then disposes the core,
		/// including one given through SetTree. Repeated calls return at once.
		/// </summary>
		public void Dispose()
		{
			if (m_IsDisposed)
			{
				return;
			}

			m_IsDisposed = true;
			ClearValue(ItemsSourceProperty);
			ClearCore();
		}

		/// <summary>
		/// Shared by every bindable property. It ignores the old and new values, so any single
		/// change rebuilds and applies the whole configuration.
		/// </summary>
		private static void OnConfigurationChanged(BindableObject bindable, object oldValue, object newValue)
		{
			((TreeView)bindable).EnsureCore();
		}

		/// <summary>
		/// Decision order: disposed means do nothing. A null ItemsSource either reconfigures a
		/// supplied core or clears the core. Otherwise the element type is resolved, and the core
		/// is rebuilt only when missing or when its T differs. Example: switching from
		/// List&lt;TreeItem&lt;string&gt;&gt; to List&lt;TreeItem&lt;int&gt;&gt; disposes
		/// TreeView&lt;string&gt; and creates TreeView&lt;int&gt;. A second
		/// List&lt;TreeItem&lt;string&gt;&gt; keeps the existing core and only reapplies
		/// configuration.
		/// </summary>
		private void EnsureCore()
		{
			if (m_IsDisposed)
			{
				return;
			}

			if (ItemsSource == null)
			{
				// The supplied core stays attached and receives a configuration whose ItemsSource
				// is null.
				if (m_IsCoreSupplied)
				{
					ApplyConfiguration();
				}
				else
				{
					ClearCore();
				}
				return;
			}

			var dataType = ResolveDataType(ItemsSource);
			if (dataType == null)
			{
				throw new InvalidOperationException("TreeView ItemsSource must implement IEnumerable<TreeItem<T>>.");
			}

			if (m_Core == null || m_DataType != dataType)
			{
				// Needs a public parameterless constructor on TreeView<T>. ReplaceCore later casts
				// the instance to View, so it must be a View as well as an ITreeViewCore.
				var coreType = typeof(TreeView<>).MakeGenericType(dataType);
				if (Activator.CreateInstance(coreType) is not ITreeViewCore core)
				{
					throw new InvalidOperationException($"Unable to create {coreType.Name}.");
				}

				ReplaceCore(core, dataType);
			}

			ApplyConfiguration();
		}

		/// <summary>
		/// Passing the already attached core returns early, which keeps its handlers from being
		/// subscribed twice and keeps it from being disposed. Any other previous core is
		/// unsubscribed and disposed by ClearCore before the new one is wired.
		/// </summary>
		private void ReplaceCore(ITreeViewCore core, Type dataType)
		{
			if (ReferenceEquals(m_Core, core))
			{
				return;
			}

			ClearCore();

			m_Core = core;
			m_DataType = dataType;
			m_Core.ItemInvoked += OnItemInvoked;
			m_Core.FolderToggled += OnFolderToggled;
			m_Core.ItemDropped += OnItemDropped;
			m_Core.ItemDragCompleted += OnItemDragCompleted;
			// Setting Content is what puts the core into the visual tree; it happens after
			// subscribing, so no event is missed once it is displayed.
			Content = (View)m_Core;
		}

		/// <summary>
		/// Sends a full snapshot rather than the changed value, so the core always sees every
		/// property together. The constructor arguments are positional, so a new property must be
		/// inserted at the position its constructor parameter has.
		/// </summary>
		private void ApplyConfiguration()
		{
			if (m_Core == null)
			{
				return;
			}

			m_Core.Apply(new TreeViewConfiguration(
				ItemsSource,
				FolderTemplate,
				FileTemplate,
				IsDragEnabled,
				IsDropReorderEnabled,
				RootItemSpacing,
				ChildItemIndent,
				ShowRootDivider,
				RootDividerColor,
				RootDividerThickness,
				RootDividerMargin,
				HighlightColor,
				DropIndicatorThickness,
				DropIndicatorMargin,
				FolderDropHighlightColor,
				FolderDropHighlightThickness,
				TreatFolderAsGroup,
				ContentMaxWidth,
				ContentMargin,
				VerticalScrollBarVisible,
				VerticalScrollBarWidth,
				VerticalScrollBarTrackColor,
				VerticalScrollBarThumbColor,
				VerticalScrollBarCornerRadius,
				VerticalScrollBarMargin,
				VerticalScrollBarMinimumThumbHeight));
		}

		/// <summary>
		/// With no core, it still sets Content to null. Otherwise handlers are removed before
		/// Dispose, so the host holds no subscriptions on a disposed core. It also resets the type
		/// and the supplied flag, which makes a later EnsureCore build a fresh core.
		/// </summary>
		private void ClearCore()
		{
			if (m_Core == null)
			{
				Content = null;
				return;
			}

			m_Core.ItemInvoked -= OnItemInvoked;
			m_Core.FolderToggled -= OnFolderToggled;
			m_Core.ItemDropped -= OnItemDropped;
			m_Core.ItemDragCompleted -= OnItemDragCompleted;
			m_Core.Dispose();
			m_Core = null;
			m_DataType = null;
			m_IsCoreSupplied = false;
			Content = null;
		}

		/// <summary>
		/// All four forwarders replace the sender with this host, which is the object callers
		/// subscribe to.
		/// </summary>
		private void OnItemInvoked(object? sender, TreeItemHostEventArgs e)
		{
			ItemInvoked?.Invoke(this, e);
		}

		private void OnFolderToggled(object? sender, TreeItemHostEventArgs e)
		{
			FolderToggled?.Invoke(this, e);
		}

		private void OnItemDropped(object? sender, TreeItemDropHostEventArgs e)
		{
			ItemDropped?.Invoke(this, e);
		}

		private void OnItemDragCompleted(object? sender, TreeItemDragCompletedHostEventArgs e)
		{
			ItemDragCompleted?.Invoke(this, e);
		}

		/// <summary>
		/// Checks every implemented interface plus the runtime type. It returns the first
		/// IEnumerable&lt;&gt; whose element is a closed TreeItem&lt;&gt;, and yields that item's
		/// type argument. Example: ObservableCollection&lt;TreeItem&lt;Note&gt;&gt; matches through
		/// IEnumerable&lt;TreeItem&lt;Note&gt;&gt; and returns Note, while List&lt;object&gt; or a
		/// non-generic IEnumerable returns null. GetInterfaces has no guaranteed order, so a source
		/// with two such interfaces may resolve to either.
		/// </summary>
		private static Type? ResolveDataType(object source)
		{
			foreach (var interfaceType in source.GetType().GetInterfaces().Append(source.GetType()))
			{
				// The non-generic IEnumerable and every other interface are skipped here.
				if (!interfaceType.IsGenericType || interfaceType.GetGenericTypeDefinition() != typeof(IEnumerable<>))
				{
					continue;
				}

				var itemType = interfaceType.GetGenericArguments()[0];
				// Element types that are not TreeItem<> are skipped, so IEnumerable<object> does
				// not match even if the objects are tree items.
				if (!itemType.IsGenericType || itemType.GetGenericTypeDefinition() != typeof(TreeItem<>))
				{
					continue;
				}

				return itemType.GetGenericArguments()[0];
			}

			return null;
		}
	}
}
