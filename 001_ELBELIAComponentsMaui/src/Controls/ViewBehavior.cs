/*
 * Places a separate content view beside a MAUI View and keeps it there by setting the content's
 * translation whenever the geometry changes. When the view loads or Content changes,
 * RefreshContent resolves a host layout, moves the content into it and subscribes to size and
 * property changes of the content, the host, the window and each ancestor from the view's parent
 * up to the host. Every such event funnels into RequestPositionUpdate, which runs
 * UpdateContentPosition at once and again after short delays. With DismissOnOutsideTap set, a
 * transparent BoxView is kept under the content so a tap elsewhere hides it. Unloading or
 * detaching pulls the content out and drops the subscriptions.
 */
using ELBELIA.Debug;
using Microsoft.Maui.Layouts;
using System;
using System.Collections.Generic;
using System.Linq;
using Path = Microsoft.Maui.Controls.Shapes.Path;
using Point = Microsoft.Maui.Graphics.Point;

namespace ELBELIA.Components.Maui.Controls;

[System.Diagnostics.CodeAnalysis.SuppressMessage( "Interoperability", "CA1416:Validate platform compatibility" )]
/// <summary>
/// Hover bubble behavior.
/// </summary>
[ContentProperty("Content")]
public class ViewBehavior : Behavior<View>
{
    /// <summary>
    /// Elements carrying OnAncestorLayoutChanged and OnAncestorPropertyChanged handlers, from the
    /// attached view's parent up to and including the host. Keeping them lets
    /// UnregisterAncestorEvents remove exactly those handlers.
    /// </summary>
    private readonly List<VisualElement> m_ObservedAncestors = [];
    private View? m_pAttachedView;
    /// <summary>
    /// Layout that Content lives in. It is cached once resolved so that positioning does not walk
    /// the tree again, and it is cleared by UnregisterHostEvents.
    /// </summary>
    private Layout? m_pContentHost;
    /// <summary>
    /// Created lazily by EnsureDismissOverlay and then reused. RemoveDismissOverlay takes it out of
    /// its parent but keeps the instance.
    /// </summary>
    private BoxView? m_pDismissOverlay;
    private Window? m_pWindow;
    /// <summary>
    /// True while the two delayed position passes are pending. It stops a burst of events from
    /// stacking up more delayed passes.
    /// </summary>
    private bool m_bPositionUpdateScheduled;

    protected override void OnAttachedTo(View view)
    {
        base.OnAttachedTo(view);

        m_pAttachedView = view;
        view.Loaded += OnAttachedViewLoaded;
        view.Unloaded += OnAttachedViewUnloaded;
        view.SizeChanged += OnAttachedViewLayoutChanged;
        view.PropertyChanged += OnAttachedViewPropertyChanged;

        // If the view is already loaded when the behavior is attached, the content is placed right
        // away. Otherwise OnAttachedViewLoaded places it.
        if ( view.IsLoaded )
        {
            RefreshContent( null, Content);
        }
    }

    protected override void OnDetachingFrom(View view)
    {
        view.Loaded -= OnAttachedViewLoaded;
        view.Unloaded -= OnAttachedViewUnloaded;
        view.SizeChanged -= OnAttachedViewLayoutChanged;
        view.PropertyChanged -= OnAttachedViewPropertyChanged;
        UnregisterWindowEvents();
        UnregisterAncestorEvents();
        // With a null new value, RefreshContent pulls the content out and runs
        // ReleaseHostedContent. The calls after it then find little or nothing left to undo.
        RefreshContent( Content, null);
        UnregisterHostEvents();
        RemoveDismissOverlay();
        m_pContentHost = null;
        m_pAttachedView = null;
        base.OnDetachingFrom(view);
    }

    private void OnAttachedViewLoaded( object? sender, EventArgs e )
    {
        RegisterWindowEvents();
        // A null old value means DetachContent does nothing, and Content is only moved into the
        // host.
        RefreshContent( null, Content );
    }

    private void OnAttachedViewUnloaded( object? sender, EventArgs e )
    {
        UnregisterWindowEvents();
        // Content stays set on the behavior and only its place in the tree is undone, so a later
        // Loaded puts it back.
        RefreshContent( Content, null);
    }

    private void OnAttachedViewLayoutChanged( object? sender, EventArgs e ) => RequestPositionUpdate();

    private void OnAttachedViewPropertyChanged( object? sender, System.ComponentModel.PropertyChangedEventArgs e )
    {
        // Only geometry changes move the anchor points, so other property notifications are
        // ignored to avoid needless passes.
        if ( e.PropertyName == nameof( View.X ) ||
             e.PropertyName == nameof( View.Y ) ||
             e.PropertyName == nameof( View.Width ) ||
             e.PropertyName == nameof( View.Height ) )
        {
            RequestPositionUpdate();
        }
    }

    private void OnContentLayoutChanged(object? sender, EventArgs e)
    {
        RequestPositionUpdate();
    }

    private void OnContentPropertyChanged( object? sender, System.ComponentModel.PropertyChangedEventArgs e )
    {
        // Size changes of the content arrive through SizeChanged. Here only visibility matters,
        // because it drives the overlay.
        if ( e.PropertyName != nameof( VisualElement.IsVisible ) )
        {
            return;
        }

        UpdateDismissOverlayState();

        // Only a tip that has just become visible needs placing. A hidden one is left where it is.
        if ( Content?.IsVisible == true )
        {
            RequestPositionUpdate();
        }
    }

    private void OnHostLayoutSizeChanged(object? sender, EventArgs e)
    {
        RequestPositionUpdate();
        // A host size change alters both the anchor coordinates and the area the overlay must
        // cover.
        UpdateDismissOverlayBounds();
    }

    private void OnWindowSizeChanged( object? sender, EventArgs e )
    {
        RequestPositionUpdate();
        UpdateDismissOverlayBounds();
    }

    private void OnAncestorLayoutChanged( object? sender, EventArgs e ) => RequestPositionUpdate();

    private void OnAncestorPropertyChanged( object? sender, System.ComponentModel.PropertyChangedEventArgs e )
    {
        if ( e.PropertyName == nameof( View.X ) ||
             e.PropertyName == nameof( View.Y ) ||
             e.PropertyName == nameof( View.Width ) ||
             e.PropertyName == nameof( View.Height ) )
        {
            RequestPositionUpdate();
        }
    }

    private void RegisterWindowEvents()
    {
        var window = m_pAttachedView?.Window;
        // Re-registering the same window would attach a second SizeChanged handler.
        if ( window is null || ReferenceEquals( m_pWindow, window ) )
        {
            return;
        }

        UnregisterWindowEvents();
        m_pWindow = window;
        m_pWindow.SizeChanged += OnWindowSizeChanged;
    }

    private void UnregisterWindowEvents()
    {
        if ( m_pWindow is null )
        {
            return;
        }

        m_pWindow.SizeChanged -= OnWindowSizeChanged;
        m_pWindow = null;
    }

    private void RequestPositionUpdate()
    {
        // Without a dispatcher, the update runs synchronously and no follow-up passes are
        // scheduled.
        var dispatcher = m_pAttachedView?.Dispatcher;
        if ( dispatcher is null )
        {
            UpdateContentPosition();
            return;
        }

        // Calls from another thread re-enter on the dispatcher's thread, so every layout change
        // happens there.
        if ( dispatcher.IsDispatchRequired )
        {
            dispatcher.Dispatch( RequestPositionUpdate );
            return;
        }

        UpdateContentPosition();

        if ( m_bPositionUpdateScheduled )
        {
            return;
        }

        // The follow-up passes run about 16 ms later and then 33 ms after that, roughly 49 ms in
        // all. They catch layout values that settle after the current event. While they are
        // pending, further requests only do the immediate pass.
        m_bPositionUpdateScheduled = true;
        _ = dispatcher.DispatchDelayed( TimeSpan.FromMilliseconds( 16 ), () =>
        {
            UpdateContentPosition();
            _ = dispatcher.DispatchDelayed( TimeSpan.FromMilliseconds( 33 ), () =>
            {
                UpdateContentPosition();
                m_bPositionUpdateScheduled = false;
            } );
        } );
    }

    private void OnDismissOverlayTapped( object? sender, TappedEventArgs e )
    {
        // Hiding Content also raises IsVisible through OnContentPropertyChanged. The explicit call
        // still updates the overlay when Content is null.
        if ( Content is not null )
        {
            Content.IsVisible = false;
        }

        UpdateDismissOverlayState();
    }

    /// <summary>
    /// Updates the content position within the attached view.
    /// </summary>
    private void UpdateContentPosition()
    {
        // Works in the host's coordinate space. It computes a target top-left corner for Content
        // from the attached view's side centers, then turns it into a translation.
        if ( m_pAttachedView is null || Content is null )
        {
            return;
        }

        var contentHost = m_pContentHost ?? ResolveContentHostLayout();
        if ( contentHost is null )
        {
            return;
        }

        // The translation is only meaningful relative to the host, so content placed elsewhere, or
        // not yet placed, is left alone.
        if ( !contentHost.Children.Contains( Content ) )
        {
            return;
        }

        // The attached view's origin in host coordinates, from which the extension method derives
        // the center point of each side.
        Point pointInHost = m_pAttachedView.GetRelativeLocation(contentHost);
        var (top, left, right, bottom) = m_pAttachedView.GetViewRectangleSideCenters( pointInHost.X, pointInHost.Y );
        double contentWidth = Content.Width;
        double contentHeight = Content.Height;
        // A view that has not been laid out can report a negative size (MAUI uses -1). Clamping to
        // 0 keeps the offsets anchored on the side center.
        if ( contentWidth < 0 )
        {
            contentWidth = 0;
        }
        if ( contentHeight < 0 )
        {
            contentHeight = 0;
        }
        double translateX;
        double translateY;


        // Example for TOP: with the top center at (100, 40), content of 80×30 and Gap 6,
        // translateX = 100 − 40 = 60 and translateY = 40 − 30 − 6 = 4, which centers the content
        // above the view.
        switch ( Position )
        {
            case HoverBubbleBehavior.TIP_POSITION.TOP:
                translateX = top.X - ( contentWidth / 2 );
                translateY = top.Y - contentHeight - Gap;
                break;
            case HoverBubbleBehavior.TIP_POSITION.BOTTOM:
                translateX = bottom.X - ( contentWidth / 2 );
                translateY = bottom.Y + Gap;
                break;
            case HoverBubbleBehavior.TIP_POSITION.LEFT:
                translateX = left.X - contentWidth - Gap;
                translateY = left.Y - ( contentHeight / 2 );
                break;
            case HoverBubbleBehavior.TIP_POSITION.RIGHT:
                translateX = right.X + Gap;
                translateY = right.Y - ( contentHeight / 2 );
                break;
            // BOTTOM_CENTER yields the same target as BOTTOM.
            case HoverBubbleBehavior.TIP_POSITION.BOTTOM_CENTER:
                translateX = bottom.X - ( contentWidth / 2 );
                translateY = bottom.Y + Gap;
                break;
            case HoverBubbleBehavior.TIP_POSITION.BOTTOM_LEFT:
                // The content's left edge lines up with the attached view's left edge instead of
                // being centered.
                translateX = pointInHost.X;
                translateY = bottom.Y + Gap;
                break;
            default:
                // An unrecognized position leaves the current translation unchanged.
                HMDebug.Verify( false );
                return;
        }

        // Translation is added to the laid-out position, so subtracting Content.X and Content.Y
        // makes the final position equal to the target. Example: Content.X 10 and target 60 give
        // TranslationX 50.
        Content.TranslationX = translateX - Content.X;
        Content.TranslationY = translateY - Content.Y;
    }

    private Layout? ResolveContentHostLayout()
    {
        if ( m_pAttachedView is null )
        {
            return null;
        }

        // A non-empty name, "AbsLayout" by default, means an AbsoluteLayout host is wanted.
        if ( !string.IsNullOrEmpty( RootLayoutName ) )
        {
            // The named ancestor is used only if it is an AbsoluteLayout. Otherwise the nearest
            // AbsoluteLayout ancestor is used, and if there is none the result is null and no
            // content is placed.
            if ( m_pAttachedView.GetParentVisualElementByName( RootLayoutName ) is AbsoluteLayout layout )
            {
                return layout;
            }

            return FindAncestorAbsoluteLayout( m_pAttachedView );
        }

        // An empty name makes the direct parent the host, whatever kind of Layout it is.
        return m_pAttachedView.Parent as Layout;
    }

    private void RegisterHostEvents(Layout layout)
    {
        // The same host keeps its existing subscriptions.
        if ( ReferenceEquals( m_pContentHost, layout ) )
        {
            return;
        }

        UnregisterHostEvents();
        m_pContentHost = layout;
        m_pContentHost.SizeChanged += OnHostLayoutSizeChanged;
        // The ancestor chain depends on the host, so it is walked again for the new one.
        RegisterAncestorEvents();
    }

    private void UnregisterHostEvents()
    {
        if ( m_pContentHost is null )
        {
            return;
        }

        m_pContentHost.SizeChanged -= OnHostLayoutSizeChanged;
        m_pContentHost = null;
    }

    private void RegisterAncestorEvents()
    {
        UnregisterAncestorEvents();

        if ( m_pAttachedView is null || m_pContentHost is null )
        {
            return;
        }

        // The walk starts at the attached view's parent. If the host is never met, it continues to
        // the root.
        VisualElement? ancestor = m_pAttachedView.Parent as VisualElement;
        while ( ancestor is not null )
        {
            ancestor.SizeChanged += OnAncestorLayoutChanged;
            ancestor.PropertyChanged += OnAncestorPropertyChanged;
            m_ObservedAncestors.Add( ancestor );

            // Positions are computed in host coordinates, so elements above the host are not
            // watched.
            if ( ReferenceEquals( ancestor, m_pContentHost ) )
            {
                break;
            }

            ancestor = ancestor.Parent as VisualElement;
        }
    }

    private void UnregisterAncestorEvents()
    {
        foreach ( var ancestor in m_ObservedAncestors )
        {
            ancestor.SizeChanged -= OnAncestorLayoutChanged;
            ancestor.PropertyChanged -= OnAncestorPropertyChanged;
        }

        m_ObservedAncestors.Clear();
    }

    private void EnsureDismissOverlay()
    {
        // The overlay exists only when enabled and once a host is known.
        if ( !DismissOnOutsideTap || m_pContentHost is null )
        {
            return;
        }

        if ( m_pDismissOverlay is null )
        {
            // Transparent but not input-transparent, so it catches taps without being seen. It
            // starts hidden until the tip shows.
            m_pDismissOverlay = new BoxView
            {
                BackgroundColor = Colors.Transparent,
                IsVisible = false,
                InputTransparent = false
            };

            var tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += OnDismissOverlayTapped;
            m_pDismissOverlay.GestureRecognizers.Add( tapGestureRecognizer );
        }

        // The instance is kept even when the host is not loaded yet, so a later call can add it.
        if ( !m_pContentHost.IsLoaded )
        {
            return;
        }

        if ( !m_pContentHost.Children.Contains( m_pDismissOverlay ) )
        {
            m_pContentHost.Children.Add( m_pDismissOverlay );
        }

        UpdateDismissOverlayBounds();
    }

    private void RemoveDismissOverlay()
    {
        if ( m_pDismissOverlay is null )
        {
            return;
        }

        // The overlay is removed from whichever layout currently holds it.
        if ( m_pDismissOverlay.Parent is Layout parentLayout && parentLayout.Children.Contains( m_pDismissOverlay ) )
        {
            parentLayout.Children.Remove( m_pDismissOverlay );
        }
    }

    private void UpdateDismissOverlayBounds()
    {
        if ( m_pDismissOverlay is null || m_pContentHost is null )
        {
            return;
        }

        // In an AbsoluteLayout, proportional bounds (0, 0, 1, 1) with All flags make the overlay
        // cover the whole host.
        if ( m_pContentHost is AbsoluteLayout absoluteLayout )
        {
            AbsoluteLayout.SetLayoutFlags( m_pDismissOverlay, AbsoluteLayoutFlags.All );
            AbsoluteLayout.SetLayoutBounds( m_pDismissOverlay, new Rect( 0, 0, 1, 1 ) );
            return;
        }

        // Other layouts get Fill options. How much they cover then depends on the layout type.
        m_pDismissOverlay.HorizontalOptions = LayoutOptions.Fill;
        m_pDismissOverlay.VerticalOptions = LayoutOptions.Fill;
    }

    private void UpdateDismissOverlayState()
    {
        // Turning the option off removes the overlay from the tree.
        if ( !DismissOnOutsideTap )
        {
            RemoveDismissOverlay();
            return;
        }

        EnsureDismissOverlay();
        if ( m_pDismissOverlay is null )
        {
            return;
        }

        // The overlay is visible exactly when the tip is.
        bool isTipVisible = Content?.IsVisible == true;
        m_pDismissOverlay.IsVisible = isTipVisible;

        // Ensure overlay draws BELOW tip but ABOVE main content
        if ( isTipVisible && m_pContentHost is not null ) {
            // Removing and re-adding moves the overlay to the end of Children, which places it
            // above earlier children in drawing order.
            if (m_pContentHost.Children.Contains(m_pDismissOverlay)) {
                m_pContentHost.Children.Remove(m_pDismissOverlay);
            }
            m_pContentHost.Children.Add(m_pDismissOverlay);

            if ( Content is not null && m_pContentHost.Children.Contains( Content ) )
                {
                    // Force tip to draw AFTER overlay
                    m_pContentHost.Children.Remove( Content );
                    // Content is re-added after the overlay so it stays above it and remains
                    // tappable.
                    m_pContentHost.Children.Add( Content );

                    // Moving Content in the tree re-measures its whole subtree.
                    InvalidateVisualTreeMeasure( Content );
                }

                m_pContentHost.InvalidateMeasure();
                RequestPositionUpdate();
        }
    }


    /// <summary>
    /// Recursive: children are invalidated before their parent.
    /// </summary>
    private static void InvalidateVisualTreeMeasure(IVisualTreeElement element)
    {
        // 1. Handle Children first (Bottom-Up)
        foreach ( var child in element.GetVisualChildren() )
        {
            InvalidateVisualTreeMeasure( child );
        }

        // 2. Check if the current element is a Visual View and invalidate it
        if ( element is IView view )
        {
            view.InvalidateMeasure();
        }
    }

    private static AbsoluteLayout? FindAncestorAbsoluteLayout(Element? element)
    {       
        // The search starts at the parent, so the element itself never counts even if it is an
        // AbsoluteLayout.
        for ( Element? current = element?.Parent; current is not null; current = current.Parent )
        {
            if ( current is AbsoluteLayout result )
            {
                return result;
            }
        }

        return null;
    }

    private void DetachContent( View? content)
    {
        if ( content is null )
        {
            return;
        }

        // The handlers come off before removal so that events raised by leaving the tree do not
        // reposition old content.
        content.SizeChanged -= OnContentLayoutChanged;
        content.PropertyChanged -= OnContentPropertyChanged;

        if ( content.Parent is Layout parentLayout && parentLayout.Children.Contains( content ) )
        {
            parentLayout.Children.Remove( content );
        }
    }

    /// <summary>
    /// Tears down the overlay, ancestor and host subscriptions and clears the cached host.
    /// Content's own handlers are left to DetachContent.
    /// </summary>
    private void ReleaseHostedContent()
    {
        RemoveDismissOverlay();
        UnregisterAncestorEvents();
        UnregisterHostEvents();
    }

    private void RefreshContent( View? oldContent, View? newContent )
    {
        // Old content is unsubscribed and pulled out first so that it does not linger in the host
        // next to its replacement.
        DetachContent( oldContent );

        if ( newContent is null )
        {
            // Without content, nothing needs a host.
            ReleaseHostedContent();
            return;
        }

        var layout = m_pContentHost ?? ResolveContentHostLayout();
        if ( layout is null )
        {
            // With no host found, the new content is neither moved nor subscribed. A later Loaded
            // or Content change retries.
            return;
        }

        RegisterHostEvents( layout );

        if ( newContent is not null )
        {
            // A view can have only one parent, so it is taken out of its current layout before
            // being added.
            if ( newContent.Parent is Layout currentParentLayout && currentParentLayout.Children.Contains( newContent ) )
            {
                currentParentLayout.Children.Remove( newContent );
            }

            // When the host is the attached view's own parent, the content goes right after it in
            // Children. For example, the view at index 2 puts the content at 3. Other hosts append
            // it at the end.
            if ( ReferenceEquals( layout, m_pAttachedView?.Parent ) )
            {
                int attachedViewIndex = layout.Children.IndexOf( m_pAttachedView );
                if ( attachedViewIndex < 0 )
                {
                    layout.Children.Add( newContent );
                }
                else
                {
                    layout.Children.Insert( attachedViewIndex + 1, newContent );
                }
            }
            else
            {
                layout.Children.Add( newContent );
            }

            // Removing each handler before adding it prevents duplicate handlers when the same
            // content is refreshed again.
            newContent.SizeChanged -= OnContentLayoutChanged;
            newContent.SizeChanged += OnContentLayoutChanged;
            newContent.PropertyChanged -= OnContentPropertyChanged;
            newContent.PropertyChanged += OnContentPropertyChanged;
        }

        // Overlay order is settled before positioning, because UpdateDismissOverlayState may move
        // the content to the end of Children.
        UpdateDismissOverlayState();
        RequestPositionUpdate();
        HMDebug.Verify( layout is IView );
        layout.InvalidateMeasure();
    }

    #region // non-animatable property wrappers
    /// <summary>
    /// Gets or sets the name of the root layout of container view.
    /// The default is "AbsLayout"; an empty name means the direct parent view is root.
    /// </summary>
    public string RootLayoutName
    {
        get
        {
            // The property's default is a string, so this holds unless a non-string value is set.
            HMDebug.Verify( GetValue( RootLayoutNameProperty ) is string );
            return (string)GetValue( RootLayoutNameProperty );
        }

        set
        {
            SetValue( RootLayoutNameProperty, value );
        }
    }

    /// <summary>
    /// Gets or sets the position of the bubble pointer pin.
    /// </summary>
    public HoverBubbleBehavior.TIP_POSITION Position
    {
        get
        {
            HMDebug.Verify( GetValue( PositionProperty ) is HoverBubbleBehavior.TIP_POSITION );
            return (HoverBubbleBehavior.TIP_POSITION)GetValue( PositionProperty );
        }

        set
        {
            SetValue( PositionProperty, value );
        }
    }

    /// <summary>
    /// Gets or sets the gap between the bubble and its attached control.
    /// </summary>
    public uint Gap
    {
        get
        {
            HMDebug.Verify( GetValue( GapProperty ) is uint );
            // The gap is unsigned, so the content can sit away from the view but never overlap it.
            return (uint)GetValue( GapProperty );
        }

        set
        {
            SetValue( GapProperty, value );
        }
    }

    /// <summary>
    /// Gets or sets whether tapping outside the tip dismisses it.
    /// </summary>
    public bool DismissOnOutsideTap
    {
        get
        {
            HMDebug.Verify( GetValue( DismissOnOutsideTapProperty ) is bool );
            return (bool)GetValue( DismissOnOutsideTapProperty );
        }

        set
        {
            SetValue( DismissOnOutsideTapProperty, value );
        }
    }

    /// <summary>
    /// Gets or sets the content host displayed by the behavior.
    /// </summary>
    public View? Content
    {
        get
        {
            var content = GetValue( ContentProperty );
            HMDebug.Verify( content is null || content is View );
            return (View?)content;
        }

        set
        {
            SetValue( ContentProperty, value );
        }
    }

    /// <summary>
    /// The root layout bindable property.
    /// </summary>
    public static readonly BindableProperty RootLayoutNameProperty =
        BindableProperty.Create(nameof(RootLayoutName), typeof(string), typeof(ViewBehavior), "AbsLayout",
            propertyChanged: (bindable, _, _) =>
            {
                // Host resolution depends on this name. The cached host and its subscriptions are
                // dropped first, so RefreshContent resolves it again.
                HMDebug.Verify( bindable is ViewBehavior );
                var behavior = (ViewBehavior)bindable;
                behavior.ReleaseHostedContent();
                // Passing the same view as old and new detaches Content and unsubscribes it, then
                // places it in the newly resolved host.
                behavior.RefreshContent( behavior.Content, behavior.Content );
            });

    /// <summary>
    /// The position bindable property.
    /// </summary>
    public static readonly BindableProperty PositionProperty =
        BindableProperty.Create(nameof(Position), typeof(HoverBubbleBehavior.TIP_POSITION), typeof(ViewBehavior), HoverBubbleBehavior.TIP_POSITION.TOP,
            propertyChanged: (bindable, _, _) =>
            {
                // Only the immediate positioning pass runs here, with no delayed follow-ups.
                HMDebug.Verify( bindable is ViewBehavior );
                ((ViewBehavior)bindable).UpdateContentPosition();
            });

    /// <summary>
    /// The gap bindable property.
    /// </summary>
    public static readonly BindableProperty GapProperty =
        BindableProperty.Create(nameof(Gap), typeof(uint), typeof(ViewBehavior), (uint)0,
            propertyChanged: (bindable, _, _) =>
            {
                HMDebug.Verify( bindable is ViewBehavior );
                ((ViewBehavior)bindable).UpdateContentPosition();
            });

    /// <summary>
    /// The dismiss-on-outside-tap bindable property.
    /// </summary>
    public static readonly BindableProperty DismissOnOutsideTapProperty =
        BindableProperty.Create(nameof(DismissOnOutsideTap), typeof(bool), typeof(ViewBehavior), false,
            propertyChanged: (bindable, _, _) =>
            {
                // Turning the option on adds the overlay and turning it off removes it.
                HMDebug.Verify( bindable is ViewBehavior );
                ((ViewBehavior)bindable).UpdateDismissOverlayState();
            });

    /// <summary>
    /// The content bindable property.
    /// </summary>
    public static readonly BindableProperty ContentProperty =
        BindableProperty.Create(nameof(Content), typeof(View), typeof(ViewBehavior), null,
            propertyChanged: (bindable, oldValue, newValue) =>
            {
                // Every change to Content moves the old view out and the new one into the host.
                HMDebug.Verify( bindable is ViewBehavior );
                ((ViewBehavior)bindable).RefreshContent( oldValue as View, newValue as View );
            });
    #endregion
}
