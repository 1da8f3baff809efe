/*
 * Shows a tooltip-style bubble next to a view: a Frame holding a Label, bound to this behavior's
 * bindable properties, is added to an ancestor AbsoluteLayout found by name when the view loads
 * and removed when it unloads. Pointer enter and exit on the view call Show and Hide, which fade
 * the frame's opacity. Show first runs UpdatePosition, which moves the frame by translation,
 * either to ShowPoint or beside the side of the view picked by TipPosition. While the frame's
 * opacity is above zero, changes to the root's size, scrolling in ancestor ScrollViews and changes
 * to the view's geometry run UpdatePosition again. The root, the subscribed scroll views, the
 * recognizer and the enabled flag are shared state set in OnElementLoaded and cleared in
 * OnElementUnloaded, so positioning only has an effect between those two events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Layouts;
using static ELBELIA.Debug.HMDebug;

namespace ELBELIA.Components.Maui.Controls
{
    public class HoverBubbleBehavior : Behavior<View>
    {
        /// <summary>
        /// When true, OnElementLoaded adds a pointer recognizer that shows and hides the bubble on
        /// hover; when false, the caller must call Show and Hide. It is read only in
        /// OnElementLoaded, so changing it after load has no effect until the next load.
        /// </summary>
        public bool m_bSelfMonitor = true;

        //---------------------------------------------------------------------
        // Functions
        //---------------------------------------------------------------------
        void UpdateSizeConstraints()
        {
            // Caps the frame at MaxWidth, and caps the label at what is left after its margin on
            // both sides and the frame's horizontal padding, floored at 0. Example: MaxWidth 320,
            // Margin 8, padding 0 gives 320 - 16 - 0 = 304. Runs from the constructor and whenever
            // Margin, MaxWidth or FramePadding changes.
            m_Frame.MaximumWidthRequest = MaxWidth;
            m_Label.MaximumWidthRequest = Math.Max( 0, MaxWidth - Margin * 2 - FramePadding.HorizontalThickness );
        }

        /// <summary>
        /// Works out the bubble's top-left corner in root coordinates and writes it to the frame's
        /// TranslationX and TranslationY.
        /// </summary>
        void UpdatePosition()
        {
            Verify( m_pBaseView != null );
            // Before load or after unload there is no root to place the bubble in, so nothing is
            // moved.
            if ( m_pRoot == null )
            {
                return;
            }

            // The base view's position inside the root; every placement below is offset from it.
            var fromRoot = m_pBaseView!.GetRelativeLocation( m_pRoot );
            var cx = 0d;
            var cy = 0d;
            // The frame's unconstrained desired size, used to push the bubble fully above or to
            // the left of its anchor.
            var rect = GetRect();
            // ShowPoint takes priority over TipPosition and is relative to the base view: the
            // bubble's left edge sits at its x, and its bottom edge sits Gap above its y. Example:
            // view at (100,200), ShowPoint (10,5), bubble height 30, Gap 6 gives cx 110 and cy
            // 200+5-30-6 = 169. Vertical flipping is not applied on this path, but the clamping
            // below still is.
            if ( ShowPoint is not null )
            {
                cx = fromRoot.X + ShowPoint.Value.X;
                cy = fromRoot.Y + ShowPoint.Value.Y - rect.Height - Gap;
            }
            else
            {
                // Compute self view Rectangle
                ( m_TopCenter, m_LeftCenter, m_RightCenter, m_BottomCenter ) =
                    m_pBaseView!.GetViewRectangleSideCenters( fromRoot.X, fromRoot.Y );

                // TOP and BOTTOM put the bubble's left edge at the side's center x. The _CENTER
                // cases subtract half the width to center it. LEFT and RIGHT place its top edge at
                // the side center's y. BOTTOM_LEFT aligns it with the view's left edge. Example
                // TOP_CENTER: top center (150,200), bubble 80x30, Gap 6 gives cx 110 and cy 164.
                switch ( TipPosition )
                {
                    // Only a value outside the enum gets here; cx and cy stay 0.
                    default:
                        Verify( false );
                        break;
                    case TIP_POSITION.TOP:
                        cx = m_TopCenter.X;
                        cy = m_TopCenter.Y - rect.Height - Gap;
                        break;
                    case TIP_POSITION.TOP_CENTER:
                        cx = m_TopCenter.X - rect.Width / 2;
                        cy = m_TopCenter.Y - rect.Height - Gap;
                        break;
                    case TIP_POSITION.BOTTOM:
                        cx = m_BottomCenter.X;
                        cy = m_BottomCenter.Y + Gap;
                        break;
                    case TIP_POSITION.LEFT:
                        cx = m_LeftCenter.X - rect.Width - Gap;
                        cy = m_LeftCenter.Y;
                        break;
                    case TIP_POSITION.RIGHT:
                        cx = m_RightCenter.X + Gap;
                        cy = m_RightCenter.Y;
                        break;
                    case TIP_POSITION.BOTTOM_CENTER:
                        cx = m_BottomCenter.X - GetRect().Width / 2;
                        cy = m_BottomCenter.Y + Gap;
                        break;
                    case TIP_POSITION.BOTTOM_LEFT:
                        cx = fromRoot.X;
                        cy = m_BottomCenter.Y + Gap;
                        break;
                }

                // Only vertical flips are made, and only between the above and below positions;
                // LEFT and RIGHT are never moved here. A downward bubble goes above if it would
                // pass the root's bottom and the above position starts at or below 0. An upward
                // bubble goes below if its top is negative and the below position fits.
                if ( AutoAdjustPosition )
                {
                    var bUp = TipPosition == TIP_POSITION.TOP
                        || TipPosition == TIP_POSITION.TOP_CENTER;
                    var bDown = TipPosition == TIP_POSITION.BOTTOM
                        || TipPosition == TIP_POSITION.BOTTOM_CENTER
                        || TipPosition == TIP_POSITION.BOTTOM_LEFT;

                    // The two flip candidates, computed with the same formulas as the TOP and
                    // BOTTOM cases.
                    var cy1 = m_TopCenter.Y - rect.Height - Gap;
                    var cy2 = m_BottomCenter.Y + Gap;

                    // Example: root height 600, bottom center y 580, bubble height 30, Gap 6 gives
                    // cy 586 and 586+30 = 616 > 600. With top center y 550, cy1 = 514 ≥ 0, so the
                    // bubble moves above.
                    if ( bDown && cy + rect.Height > m_pRoot.Height
                        && cy1 >= 0 )
                    {
                        // Move to top
                        cy = cy1;
                    }
                    else if ( bUp && cy < 0
                        && cy2 + rect.Height <= m_pRoot.Height )
                    {
                        // Move to bottom
                        cy = cy2;
                    }
                }
            }

            // X is always clamped into [0, root width - bubble width]. Example: root 400, bubble
            // 80, cx 350 gives 320. If the bubble is wider than the root, Min gives a negative
            // value and Max pins the left edge at 0.
            m_Frame.TranslationX = Math.Max( Math.Min( cx, m_pRoot.Width - rect.Width ), 0 );
            // Y is clamped into the root only when AutoAdjustPosition is on; otherwise the
            // computed cy is used as is, even if it lies outside the root.
            m_Frame.TranslationY = AutoAdjustPosition
                ? Math.Max( Math.Min( cy, m_pRoot.Height - rect.Height ), 0 )
                : cy;

            // Asks the layout system to measure the frame again, through the IView interface.
            Verify( m_Frame is IView );
            ( (IView)m_Frame ).InvalidateMeasure();
        }

        /// <summary>
        /// Positions the bubble at the view's current location before fading in, so a bubble that
        /// was last shown elsewhere does not appear at a stale spot.
        /// </summary>
        public void Show()
        {
            UpdatePosition();

            // With no flags, the frame's AbsoluteLayout bounds are read as absolute values rather
            // than proportions of the root.
            AbsoluteLayout.SetLayoutFlags( m_Frame, AbsoluteLayoutFlags.None );

            // Stops a running fade-out so two animations do not both drive Opacity.
            m_Frame.AbortAnimation( "FadeOut" );

            var animation = new Animation();
            // The opacity child animation covers only the second half (0.5 to 1) of the timeline,
            // so the first half is a wait. It starts from the current opacity, so a half-faded
            // bubble resumes instead of jumping to 0.
            animation.Add( 0.5, 1
                , new Animation(
                    ( v ) => m_Frame.Opacity = v
                    , m_Frame.Opacity, 1
                    , Easing.Linear )
            );
            // Total length is FadeInDelayTime + FadeInTime milliseconds at 16 ms per frame. With
            // the defaults, 200 + 200 = 400 ms, and opacity starts rising at 200 ms. The wait is
            // always half the total whatever the ratio: delay 100 and time 300 also wait 200 ms.
            animation.Commit( m_Frame, "FadeIn"
                , rate: 16
                , length: ( FadeInDelayTime + FadeInTime )
                , Easing.CubicInOut );
        }

        /// <summary>
        /// Fades the bubble out. The frame stays in the root with opacity 0, which is what the
        /// Opacity &gt; 0 checks elsewhere treat as hidden.
        /// </summary>
        public void Hide()
        {
            // Cancels a fade-in that is still running so it cannot raise the opacity again after
            // this fade-out starts.
            m_Frame.AbortAnimation( "FadeIn" );

            // Fades from the current opacity to 0 over the whole FadeOutDelayTime + FadeOutTime
            // span, with no idle part. The defaults give 0 + 200 = 200 ms.
            new Animation(
                v => m_Frame.Opacity = v,
                m_Frame.Opacity, 0,
                Easing.Linear
            )
            .Commit( m_Frame, "FadeOut",
                16, FadeOutDelayTime + FadeOutTime,
                Easing.CubicInOut );
        }

        /// <summary>
        /// Measures the frame with infinite width and height, so the size comes from its content
        /// and its own requests and limits. The rectangle's origin is always (0,0); callers use
        /// only Width and Height.
        /// </summary>
        public Rect GetRect()
        {
            var w = 0.0;
            var h = 0.0;

            var request = m_Frame.Measure( Double.PositiveInfinity,
                Double.PositiveInfinity );
            w = request.Width;
            h = request.Height;

            return new Rect( 0, 0, w, h );
        }

        //------------------------------------------------------------------------------
        protected override void OnAttachedTo( View bindable )
        {
            base.OnAttachedTo( bindable );
            // Stored before OnAttached so that the Loaded handler and UpdatePosition can reach the
            // view.
            m_pBaseView = bindable;

            OnAttached( bindable );
        }

        //------------------------------------------------------------------------------
        protected override void OnDetachingFrom( View bindable )
        {
            base.OnDetachingFrom( bindable );

            // Removes the event subscriptions and, if the bubble is still loaded, runs the unload
            // cleanup.
            OnDetaching( bindable );
        }

        void OnAttached( View bindable )
        {
            AttachSubviews( bindable );
        }

        void OnDetaching( View bindable )
        {
            DettachSubviews( bindable );
        }

        /// <summary>
        /// Only subscribes to events. The frame cannot be added yet, because finding the root needs
        /// the view's ancestor tree, which is walked on Loaded.
        /// </summary>
        void AttachSubviews( View bindable )
        {
            bindable.Loaded += OnElementLoaded;
            bindable.Unloaded += OnElementUnloaded;
            bindable.PropertyChanged += OnViewPropertyChanged;
        }

        void DettachSubviews( View bindable )
        {
            bindable.Loaded -= OnElementLoaded;
            bindable.Unloaded -= OnElementUnloaded;
            bindable.PropertyChanged -= OnViewPropertyChanged;
            // A set root means the view is still loaded. The unload cleanup runs now so the frame,
            // the recognizer and the scroll subscriptions do not outlive the behavior. m_pBaseView
            // is cleared afterwards because that cleanup uses it to remove the recognizer.
            if ( m_pRoot != null )
            {
                OnElementUnloaded( bindable, EventArgs.Empty );
            }
            m_pBaseView = null;
        }

        /// <summary>
        /// Finds the root, inserts the bubble, hooks repositioning and, if self-monitoring, hooks
        /// hover.
        /// </summary>
        void OnElementLoaded( object? sender, EventArgs e )
        {
            Verify( sender is not null );
            Verify( m_pBaseView is not null );

            // Searches the view's ancestors for an element named RootLayoutName. It must be an
            // AbsoluteLayout, because the bubble is placed by translation inside it.
            var rootLayout = m_pBaseView!.GetParentVisualElementByName( RootLayoutName );
            Verify( rootLayout is not null, $"No parent VisualElement '{RootLayoutName}' found", "" );
            Verify( rootLayout is AbsoluteLayout );
            m_pRoot = (AbsoluteLayout)rootLayout!;
            m_pRoot.Children.Add( m_Frame );
            // Root resizes move the side centers and the clamping bounds, so the bubble is placed
            // again.
            m_pRoot.SizeChanged += OnLayoutChanged;
            // Needs m_pBaseView to walk up to ancestor ScrollViews; it does nothing unless
            // AutoAdjustPosition is on.
            RegisterScrollEvents();
            // Takes the current enabled state here; OnViewPropertyChanged keeps it current
            // afterwards.
            m_bEnabled = m_pBaseView.IsEnabled;
            if ( m_bSelfMonitor )
            {
                PointerGestureRecognizer recognizer = new PointerGestureRecognizer();
                recognizer.PointerEntered += ( object? s, PointerEventArgs m )
                    =>
                    {
                        // A disabled view never shows its bubble on hover.
                        if ( m_bEnabled )
                        {
                            Show();
                        }
                    };

                recognizer.PointerExited += ( object? s, PointerEventArgs m )
                    =>
                    {
                        if ( m_bEnabled )
                        {
                            Hide();
                        }
                    };

                m_pBaseView.GestureRecognizers.Add( recognizer );
                // Kept so that unload removes exactly this recognizer. Each load adds one and each
                // unload removes it, so repeated load and unload cycles do not stack up handlers.
                m_pRecognizer = recognizer;
            }
        }

        /// <summary>
        /// Undoes OnElementLoaded. Setting m_pRoot to null at the end makes UpdatePosition do
        /// nothing and tells DettachSubviews that the cleanup is done.
        /// </summary>
        void OnElementUnloaded( object? sender, EventArgs e )
        {
            Verify( m_pRoot is not null );
            Verify( m_Frame is not null );
            UnregisterScrollEvents();
            if ( m_pRecognizer != null )
            {
                // Reached from DettachSubviews before m_pBaseView is cleared; the null check
                // covers a view that is already gone.
                m_pBaseView?.GestureRecognizers.Remove( m_pRecognizer );
                m_pRecognizer = null;
            }
            m_pRoot!.SizeChanged -= OnLayoutChanged;
            m_pRoot.Children.Remove( m_Frame );
            m_pRoot = null;
        }

        /// <summary>
        /// Subscribes to every ScrollView ancestor, not only the nearest, since scrolling any of
        /// them moves the view. The guard skips the walk when auto-adjust is off, there is no view,
        /// or the list is already filled, so calls from both load and the property callback do not
        /// subscribe twice.
        /// </summary>
        void RegisterScrollEvents()
        {
            if ( !AutoAdjustPosition || m_pBaseView == null || m_ScrollViews.Count > 0 )
            {
                return;
            }

            Element? parent = m_pBaseView.Parent;
            while ( parent != null )
            {
                if ( parent is ScrollView scrollView )
                {
                    scrollView.Scrolled += OnScrollViewScrolled;
                    m_ScrollViews.Add( scrollView );
                }
                parent = parent.Parent;
            }
        }

        void UnregisterScrollEvents()
        {
            foreach ( var scrollView in m_ScrollViews )
            {
                scrollView.Scrolled -= OnScrollViewScrolled;
            }
            // Emptying the list lets RegisterScrollEvents subscribe again later.
            m_ScrollViews.Clear();
        }

        void OnScrollViewScrolled( object? sender, ScrolledEventArgs e )
        {
            // Only a visible or fading bubble is moved; a hidden one is placed fresh by Show.
            if ( m_Frame.Opacity > 0 )
            {
                UpdatePosition();
            }
        }

        void OnLayoutChanged( object? sender, EventArgs e )
        {
            if ( m_Frame.Opacity > 0 )
            {
                UpdatePosition();
            }
        }

        /// <summary>
        /// Tracks the view's enabled state and follows changes to its geometry.
        /// </summary>
        private void OnViewPropertyChanged( object? sender, PropertyChangedEventArgs e )
        {
            Verify( sender is View );

            var view = (View)sender!;
            if ( e.PropertyName == nameof( VisualElement.IsEnabled ) )
            {
                m_bEnabled = view.IsEnabled;
                // Disabling hides the bubble at once. Enabling does not show it; the next
                // pointer-enter does.
                if ( !m_bEnabled )
                {
                    Hide();
                }
            }
            else if ( e.PropertyName == nameof( VisualElement.X ) ||
                e.PropertyName == nameof( VisualElement.Y ) ||
                e.PropertyName == nameof( VisualElement.Width ) ||
                e.PropertyName == nameof( VisualElement.Height ) ||
                e.PropertyName == nameof( VisualElement.TranslationX ) ||
                e.PropertyName == nameof( VisualElement.TranslationY ) )
            {
                // A moved, resized or translated view shifts the anchor, so a visible bubble
                // follows it.
                if ( m_Frame.Opacity > 0 )
                {
                    UpdatePosition();
                }
            }
        }

        /// <summary>
        /// IsVisible becomes true when the formatted text has at least one span or the plain text
        /// is not empty. The formatted text is checked first. Example: Text "" and AttributedText
        /// null give false. Runs on every change of Text or AttributedText.
        /// </summary>
        static void UpdateIsVisible( BindableObject bindable, object oldVal, object newVal )
        {
            Verify( bindable is HoverBubbleBehavior );

            HoverBubbleBehavior behavior = (HoverBubbleBehavior)bindable;

            var bIsVisible = false;
            if ( behavior.AttributedText is not null &&
                behavior.AttributedText.Spans.Count > 0 )
            {
                bIsVisible = true;
            }
            else if ( behavior.Text != null &&
                behavior.Text.Length > 0 )
            {
                bIsVisible = true;
            }

            behavior.IsVisible = bIsVisible;
        }

        #region Properties
        /// <summary>
        /// Fade timings are in milliseconds and are added together as the Commit length in Show and
        /// Hide.
        /// </summary>
        public static readonly BindableProperty FadeInDelayTimeProperty =
            BindableProperty.Create( nameof( FadeInDelayTime ), typeof( uint ),
                typeof( HoverBubbleBehavior ), 200u );

        public uint FadeInDelayTime
        {
            get
            {
                Verify( GetValue( FadeInDelayTimeProperty ) is uint );
                return (uint)( GetValue( FadeInDelayTimeProperty ) );
            }
            set { SetValue( FadeInDelayTimeProperty, value ); }
        }

        public static readonly BindableProperty FadeInTimeProperty =
            BindableProperty.Create( nameof( FadeInTime ), typeof( uint ),
                typeof( HoverBubbleBehavior ), 200u );

        public uint FadeInTime
        {
            get
            {
                Verify( GetValue( FadeInTimeProperty ) is uint );
                return (uint)( GetValue( FadeInTimeProperty ) );
            }
            set { SetValue( FadeInTimeProperty, value ); }
        }

        public static readonly BindableProperty FadeOutDelayTimeProperty =
            BindableProperty.Create( nameof( FadeOutDelayTime ), typeof( uint ),
                typeof( HoverBubbleBehavior ), 0u );

        public uint FadeOutDelayTime
        {
            get
            {
                Verify( GetValue( FadeOutDelayTimeProperty ) is uint );
                return (uint)( GetValue( FadeOutDelayTimeProperty ) );
            }
            set { SetValue( FadeOutDelayTimeProperty, value ); }
        }

        public static readonly BindableProperty FadeOutTimeProperty =
            BindableProperty.Create( nameof( FadeOutTime ), typeof( uint ),
                typeof( HoverBubbleBehavior ), 200u );

        public uint FadeOutTime
        {
            get
            {
                Verify( GetValue( FadeOutTimeProperty ) is uint );
                return (uint)( GetValue( FadeOutTimeProperty ) );
            }
            set { SetValue( FadeOutTimeProperty, value ); }
        }

        /// <summary>
        /// Picks the side of the view and the alignment that UpdatePosition uses when ShowPoint is
        /// null.
        /// </summary>
        public enum TIP_POSITION
        {
            TOP = 0,
            TOP_CENTER = 1,
            BOTTOM = 2,
            LEFT = 3,
            RIGHT = 4,
            BOTTOM_CENTER = 5,
            BOTTOM_LEFT = 6,
        }

        public static readonly BindableProperty TipPositionProperty =
            BindableProperty.Create( nameof( TipPosition ), typeof( TIP_POSITION ),
                typeof( HoverBubbleBehavior ), TIP_POSITION.TOP );

        public TIP_POSITION TipPosition
        {
            get
            {
                Verify( GetValue( TipPositionProperty ) is TIP_POSITION );
                return (TIP_POSITION)( GetValue( TipPositionProperty ) );
            }
            set { SetValue( TipPositionProperty, value ); }
        }

        /// <summary>
        /// When turned on, it subscribes to scroll views and places the bubble again if attached;
        /// UpdatePosition itself returns early when not loaded. When turned off, it unsubscribes.
        /// RegisterScrollEvents reads AutoAdjustPosition, which already holds the new value inside
        /// this callback.
        /// </summary>
        public static readonly BindableProperty AutoAdjustPositionProperty =
            BindableProperty.Create( nameof( AutoAdjustPosition ), typeof( bool ),
                typeof( HoverBubbleBehavior ), false
            , propertyChanged: ( bindable, oldValue, newValue ) =>
              {
                  Verify( bindable is HoverBubbleBehavior );
                  var behavior = (HoverBubbleBehavior)bindable;
                  if ( (bool)newValue )
                  {
                      behavior.RegisterScrollEvents();
                      if ( behavior.m_pBaseView != null )
                      {
                          behavior.UpdatePosition();
                      }
                  }
                  else
                  {
                      behavior.UnregisterScrollEvents();
                  }
              } );

        public bool AutoAdjustPosition
        {
            get
            {
                Verify( GetValue( AutoAdjustPositionProperty ) is bool );
                return (bool)( GetValue( AutoAdjustPositionProperty ) );
            }
            set { SetValue( AutoAdjustPositionProperty, value ); }
        }

        /// <summary>
        /// Distance between the bubble and the view side or ShowPoint it sits against; it is
        /// unsigned, so it cannot overlap the anchor.
        /// </summary>
        public static readonly BindableProperty GapProperty =
            BindableProperty.Create( nameof( Gap ), typeof( uint ),
                typeof( HoverBubbleBehavior ), 6u );

        public uint Gap
        {
            get
            {
                Verify( GetValue( GapProperty ) is uint );
                return (uint)( GetValue( GapProperty ) );
            }
            set { SetValue( GapProperty, value ); }
        }

        /// <summary>
        /// Bound to the label's Text; each change recomputes IsVisible.
        /// </summary>
        public static readonly BindableProperty TextProperty =
            BindableProperty.Create( nameof( Text ), typeof( string ),
                typeof( HoverBubbleBehavior ), null
                , propertyChanged: UpdateIsVisible );

        public string? Text
        {
            get { return (string?)( GetValue( TextProperty ) ); }
            set { SetValue( TextProperty, value ); }
        }

        /// <summary>
        /// Bound to the label's FormattedText; each change recomputes IsVisible.
        /// </summary>
        public static readonly BindableProperty AttributedTextProperty =
            BindableProperty.Create( nameof( AttributedText ), typeof( FormattedString ),
                typeof( HoverBubbleBehavior ), null
                , propertyChanged: UpdateIsVisible );

        public FormattedString? AttributedText
        {
            get { return (FormattedString?)( GetValue( AttributedTextProperty ) ); }
            set { SetValue( AttributedTextProperty, value ); }
        }


        /// <summary>
        /// Set by UpdateIsVisible from the text properties.
        /// </summary>
        public static readonly BindableProperty IsVisibleProperty =
            BindableProperty.Create( nameof( IsVisible ), typeof( bool ),
                typeof( HoverBubbleBehavior ), defaultValue: false );
        public bool IsVisible
        {
            get
            {
                Verify( GetValue( IsVisibleProperty ) is bool );
                return (bool)( GetValue( IsVisibleProperty ) );
            }
            set { SetValue( IsVisibleProperty, value ); }
        }

        public static readonly BindableProperty TextColorProperty =
            BindableProperty.Create( nameof( TextColor ), typeof( Color ),
                typeof( HoverBubbleBehavior )
                , Color.FromRgba( "#EAE8FC" ));
        public Color TextColor
        {
            get
            {
                Verify( GetValue( TextColorProperty ) is Color );
                return (Color)( GetValue( TextColorProperty ) );
            }
            set { SetValue( TextColorProperty, value ); }
        }

        public static readonly BindableProperty BorderColorProperty =
            BindableProperty.Create( nameof( BorderColor ), typeof( Color ),
                typeof( HoverBubbleBehavior )
                , Color.FromRgba( "#38374D" ) );
        public Color BorderColor
        {
            get
            {
                Verify( GetValue( BorderColorProperty ) is Color );
                return (Color)( GetValue( BorderColorProperty ) );
            }
            set { SetValue( BorderColorProperty, value ); }
        }

        public static readonly BindableProperty BackgroundColorProperty =
            BindableProperty.Create( nameof( BackgroundColor ), typeof( Color ),
                typeof( HoverBubbleBehavior )
                , Color.FromRgba( "#38374D" ) );
        public Color BackgroundColor
        {
            get
            {
                Verify( GetValue( BackgroundColorProperty ) is Color );
                return (Color)( GetValue( BackgroundColorProperty ) );
            }
            set { SetValue( BackgroundColorProperty, value ); }
        }

        public static readonly BindableProperty FontSizeProperty =
            BindableProperty.Create( nameof( FontSize ), typeof( float ),
                typeof( HoverBubbleBehavior ), 12f );
        public float FontSize
        {
            get
            {
                Verify( GetValue( FontSizeProperty ) is float );
                return (float)( GetValue( FontSizeProperty ) );
            }
            set { SetValue( FontSizeProperty, value ); }
        }

        public static readonly BindableProperty FontFamilyProperty =
            BindableProperty.Create( nameof( FontFamily ), typeof( string ),
                typeof( HoverBubbleBehavior )
                , defaultValue: string.Empty );
        public string FontFamily
        {
            get
            {
                Verify( GetValue( FontFamilyProperty ) is string );
                return (string)( GetValue( FontFamilyProperty ) );
            }
            set { SetValue( FontFamilyProperty, value ); }
        }

        public static readonly BindableProperty FontAttributesProperty =
            BindableProperty.Create( nameof( FontAttributes ), typeof( FontAttributes ),
                typeof( HoverBubbleBehavior ), FontAttributes.None );
        public FontAttributes FontAttributes
        {
            get
            {
                Verify( GetValue( FontAttributesProperty ) is FontAttributes );
                return (FontAttributes)( GetValue( FontAttributesProperty ) );
            }
            set { SetValue( FontAttributesProperty, value ); }
        }

        public static readonly BindableProperty BorderThicknessProperty =
            BindableProperty.Create( nameof( BorderThickness ), typeof( double ),
                typeof( HoverBubbleBehavior ), 1d );
        public double BorderThickness
        {
            get
            {
                Verify( GetValue( BorderThicknessProperty ) is double );
                return (double)( GetValue( BorderThicknessProperty ) );
            }
            set { SetValue( BorderThicknessProperty, value ); }
        }

        public static readonly BindableProperty CornerRadiusProperty =
            BindableProperty.Create( nameof( CornerRadius ), typeof( float ),
                typeof( HoverBubbleBehavior ), 4f );
        public float CornerRadius
        {
            get
            {
                Verify( GetValue( CornerRadiusProperty ) is float );
                return (float)( GetValue( CornerRadiusProperty ) );
            }
            set { SetValue( CornerRadiusProperty, value ); }
        }

        /// <summary>
        /// Applied through binding as the label's uniform margin, and counted twice in the label's
        /// maximum width.
        /// </summary>
        public static readonly BindableProperty MarginProperty =
            BindableProperty.Create( nameof( Margin ), typeof( double ),
                typeof( HoverBubbleBehavior ), 8d
                , propertyChanged: UpdateSizeConstraints );
        public double Margin
        {
            get
            {
                Verify( GetValue( MarginProperty ) is double );
                return (double)( GetValue( MarginProperty ) );
            }
            set { SetValue( MarginProperty, value ); }
        }

        /// <summary>
        /// Any change places the bubble again at once; setting it back to null returns to
        /// TipPosition placement.
        /// </summary>
        public static readonly BindableProperty ShowPointProperty =
            BindableProperty.Create( nameof( ShowPoint ), typeof( Point? ),
                typeof( HoverBubbleBehavior ), null
                , propertyChanged: ( bindable, oldValue, newValue ) =>
                {
                    Verify( bindable is HoverBubbleBehavior );
                    ( (HoverBubbleBehavior)bindable ).UpdatePosition();
                } );
        public Point? ShowPoint
        {
            get
            {
                Verify( GetValue( ShowPointProperty ) is Point ||
                    GetValue( ShowPointProperty ) is null );
                return (Point?)( GetValue( ShowPointProperty ) );
            }
            set { SetValue( ShowPointProperty, value ); }
        }

        /// <summary>
        /// Caps the frame's width; a change recomputes the label cap.
        /// </summary>
        public static readonly BindableProperty MaxWidthProperty =
            BindableProperty.Create( nameof( MaxWidth ), typeof( float ),
                typeof( HoverBubbleBehavior ), 320f
                , propertyChanged: UpdateSizeConstraints );
        public float MaxWidth
        {
            get
            {
                Verify( GetValue( MaxWidthProperty ) is float );
                return (float)( GetValue( MaxWidthProperty ) );
            }
            set { SetValue( MaxWidthProperty, value ); }
        }

        /// <summary>
        /// Bound to the frame's WidthRequest; -1 is the MAUI value for no explicit request, so the
        /// frame sizes to its content.
        /// </summary>
        public static readonly BindableProperty WidthRequestProperty =
            BindableProperty.Create( nameof( WidthRequest ), typeof( double ),
                typeof( HoverBubbleBehavior ), -1d );
        public double WidthRequest
        {
            get
            {
                Verify( GetValue( WidthRequestProperty ) is double );
                return (double)( GetValue( WidthRequestProperty ) );
            }
            set { SetValue( WidthRequestProperty, value ); }
        }

        /// <summary>
        /// Read only when the view loads, so a change takes effect on the next load.
        /// </summary>
        public static readonly BindableProperty RootLayoutNameProperty =
            BindableProperty.Create( nameof( RootLayoutName ), typeof( string ),
                typeof( HoverBubbleBehavior ), "AbsLayout" );
        public string RootLayoutName
        {
            get
            {
                Verify( GetValue( RootLayoutNameProperty ) is string );
                return (string)( GetValue( RootLayoutNameProperty ) );
            }
            set { SetValue( RootLayoutNameProperty, value ); }
        }

        /// <summary>
        /// Bound to the frame's padding and subtracted from the label's width cap.
        /// </summary>
        public static readonly BindableProperty FramePaddingProperty =
            BindableProperty.Create( nameof( FramePadding ), typeof( Thickness ),
                typeof( HoverBubbleBehavior ), new Thickness( 0, 0 )
                , propertyChanged: UpdateSizeConstraints );
        public Thickness FramePadding
        {
            get
            {
                Verify( GetValue( FramePaddingProperty ) is Thickness );
                return (Thickness)( GetValue( FramePaddingProperty ) );
            }
            set { SetValue( FramePaddingProperty, value ); }
        }

        /// <summary>
        /// Static form used as a property-changed callback; it forwards to the instance method.
        /// </summary>
        static void UpdateSizeConstraints( BindableObject bindableObject, object oldValue, object newValue )
        {
            Verify( bindableObject is HoverBubbleBehavior );

            HoverBubbleBehavior behavior = (HoverBubbleBehavior)bindableObject;
            behavior.UpdateSizeConstraints();
        }

        /// <summary>
        /// Layout options and text alignments for the label inside the frame, passed through
        /// binding.
        /// </summary>
        public static readonly BindableProperty TextHorizontalOptionsProperty =
            BindableProperty.Create( nameof( TextHorizontalOptions ), typeof( LayoutOptions ),
                typeof( HoverBubbleBehavior ), LayoutOptions.Center );
        public LayoutOptions TextHorizontalOptions
        {
            get
            {
                Verify( GetValue( TextHorizontalOptionsProperty ) is LayoutOptions );
                return (LayoutOptions)( GetValue( TextHorizontalOptionsProperty ) );
            }
            set { SetValue( TextHorizontalOptionsProperty, value ); }
        }

        public static readonly BindableProperty TextVerticalOptionsProperty =
            BindableProperty.Create( nameof( TextVerticalOptions ), typeof( LayoutOptions ),
                typeof( HoverBubbleBehavior ), LayoutOptions.Center );
        public LayoutOptions TextVerticalOptions
        {
            get
            {
                Verify( GetValue( TextVerticalOptionsProperty ) is LayoutOptions );
                return (LayoutOptions)( GetValue( TextVerticalOptionsProperty ) );
            }
            set { SetValue( TextVerticalOptionsProperty, value ); }
        }

        public static readonly BindableProperty TextHorizontalAlignmentProperty =
            BindableProperty.Create( nameof( TextHorizontalAlignment ), typeof( TextAlignment ),
                typeof( HoverBubbleBehavior ), TextAlignment.Start );
        public TextAlignment TextHorizontalAlignment
        {
            get
            {
                Verify( GetValue( TextHorizontalAlignmentProperty ) is TextAlignment );
                return (TextAlignment)( GetValue( TextHorizontalAlignmentProperty ) );
            }
            set { SetValue( TextHorizontalAlignmentProperty, value ); }
        }

        public static readonly BindableProperty TextVerticalAlignmentProperty =
            BindableProperty.Create( nameof( TextVerticalAlignment ), typeof( TextAlignment ),
                typeof( HoverBubbleBehavior ), TextAlignment.Start );
        public TextAlignment TextVerticalAlignment
        {
            get
            {
                Verify( GetValue( TextVerticalAlignmentProperty ) is TextAlignment );
                return (TextAlignment)( GetValue( TextVerticalAlignmentProperty ) );
            }
            set { SetValue( TextVerticalAlignmentProperty, value ); }
        }
        #endregion

        /// <summary>
        /// Created once per behavior and reused across every load and unload cycle.
        /// </summary>
        Frame m_Frame = new();
        Label m_Label = new();
        /// <summary>
        /// Not null only between OnElementLoaded and OnElementUnloaded.
        /// </summary>
        AbsoluteLayout? m_pRoot;
        /// <summary>
        /// Side centers of the view in root coordinates, stored by the last TipPosition placement
        /// and read again by the vertical flip.
        /// </summary>
        Point m_TopCenter;
        Point m_LeftCenter;
        Point m_RightCenter;
        Point m_BottomCenter;
        /// <summary>
        /// Scroll views currently subscribed; a non-empty list means registration is done.
        /// </summary>
        List<ScrollView> m_ScrollViews = new List<ScrollView>();
        /// <summary>
        /// Mirror of the view's IsEnabled, read by the hover handlers.
        /// </summary>
        bool m_bEnabled = false;
        View? m_pBaseView;
        PointerGestureRecognizer? m_pRecognizer;

        public HoverBubbleBehavior()
        {
            // With the behavior as binding context, each binding by property name resolves to this
            // behavior's bindable properties.
            m_Label.BindingContext = this;

            m_Label.SetBinding( Label.TextProperty, new Binding( nameof( HoverBubbleBehavior.Text ) ) );
            m_Label.SetBinding( Label.FormattedTextProperty, new Binding( nameof( HoverBubbleBehavior.AttributedText ) ) );
            m_Label.SetBinding( Label.FontAttributesProperty, new Binding( nameof( HoverBubbleBehavior.FontAttributes ) ) );
            m_Label.SetBinding( Label.FontFamilyProperty, new Binding( nameof( HoverBubbleBehavior.FontFamily ) ) );
            m_Label.SetBinding( Label.FontSizeProperty, new Binding( nameof( HoverBubbleBehavior.FontSize ) ) );
            m_Label.SetBinding( Label.TextColorProperty, new Binding( nameof( HoverBubbleBehavior.TextColor ) ) );
            m_Label.SetBinding( Label.HorizontalTextAlignmentProperty,
                new Binding( nameof( HoverBubbleBehavior.TextHorizontalAlignment ) ) );
            m_Label.SetBinding( Label.VerticalTextAlignmentProperty,
                new Binding( nameof( HoverBubbleBehavior.TextVerticalAlignment ) ) );
            m_Label.SetBinding( Label.MarginProperty, new Binding( nameof( HoverBubbleBehavior.Margin ) ) );
            m_Label.SetBinding( Label.HorizontalOptionsProperty,
                new Binding( nameof( HoverBubbleBehavior.TextHorizontalOptions ) ) );
            m_Label.SetBinding( Label.VerticalOptionsProperty,
                new Binding( nameof( HoverBubbleBehavior.TextVerticalOptions ) ) );

            // Starts fully transparent, which the Opacity > 0 checks treat as hidden.
            m_Frame.Opacity = 0;
            m_Frame.Content = m_Label;
            m_Frame.BindingContext = this;
            // Keeps the bubble from taking pointer or touch input meant for views beneath it.
            m_Frame.InputTransparent = true;

            m_Frame.SetBinding( VisualElement.WidthRequestProperty, new Binding( nameof( WidthRequest ) ) );
            m_Frame.SetBinding( Frame.CornerRadiusProperty, new Binding( nameof( CornerRadius ) ) );
            m_Frame.SetBinding( Microsoft.Maui.Controls.Compatibility.Layout.PaddingProperty, new Binding( nameof( FramePadding ) ) );
            m_Frame.SetBinding( VisualElement.BackgroundColorProperty, new Binding( nameof( BackgroundColor ) ) );
            // Applies the initial size caps, because property-changed callbacks do not run for
            // default values.
            UpdateSizeConstraints();
        }
    }
}
