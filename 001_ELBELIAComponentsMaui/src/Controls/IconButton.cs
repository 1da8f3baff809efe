/*
 * Draws a bitmap icon on a SkiaSharp canvas over a rounded background and border, animates their
 * colors as the pointer enters, leaves, presses and releases, and turns a completed release into a
 * command call, a Clicked event and, for the LIGHTING type, a toggle of Selected. The canvas and
 * pointer recognizer exist only between Loaded and Unloaded. Pointer handlers and RefreshState all
 * write the same three current-color fields, which the paint handler reads. While the release
 * animation runs, other pointer events only record target colors, and the release's finish
 * callback applies them.
 */
#nullable enable

using ELBELIA.Components.Maui.Extensions;
using ELBELIA.Components.Maui.Interfaces;
using ELBELIA.Debug;
using Microsoft.Maui;
using Microsoft.Maui.Controls; // BindableProperty, ContentView, PointerEventArgs
using Microsoft.Maui.Graphics; // Color
using System.Windows.Input; // ICommand
using SkiaSharp;
using SkiaSharp.Views.Maui;
using SkiaSharp.Views.Maui.Controls;
using IElement = ELBELIA.Components.Maui.Interfaces.IElement;

namespace ELBELIA.Components.Maui.Controls
{
    /// <summary>
    /// The drawn state lives in the three m_*Color fields rather than in bindable properties.
    /// Handlers change those fields and request a repaint; painting only reads them.
    /// </summary>
    public class IconButton : ContentView, IIconButton
    {
        /// <summary>
        /// Picks which color set each pointer event animates to: NORMAL and LIGHTING use hover,
        /// press and selected colors for background and border, NOBG keeps background and border
        /// transparent and changes only the icon color, and only LIGHTING toggles Selected on
        /// release.
        /// </summary>
        public enum ButtonTypes
        {
            NORMAL,
            LIGHTING,
            NOBG
        };

        /// <summary>
        /// Changing the type recolors the button at once through RefreshState, since the resting
        /// colors of LIGHTING differ from those of NORMAL and NOBG.
        /// </summary>
        public static readonly BindableProperty ButtonTypeProperty = BindableProperty.Create( nameof( ButtonType ), typeof( ButtonTypes ), typeof( IconButton ), ButtonTypes.NORMAL, propertyChanged: ( bindable, oldvalue, newvalue ) =>
        {
            HMDebug.Verify( bindable is IconButton );
            ( (IconButton)bindable ).RefreshState();
        } );

        /// <summary>
        /// Two-way, so the toggle a LIGHTING button makes on release flows back to a bound source.
        /// Any change, from code or binding, recolors through RefreshState.
        /// </summary>
        public static readonly BindableProperty SelectedProperty = BindableProperty.Create( nameof( Selected ), typeof( bool ), typeof( IconButton ), false, BindingMode.TwoWay, propertyChanged: ( bindable, oldvalue, newvalue ) =>
        {
            HMDebug.Verify( bindable is IconButton );
            ( (IconButton)bindable ).RefreshState();
        } );

        /// <summary>
        /// Read only by RefreshState, as the resting background of NORMAL and NOBG buttons;
        /// LIGHTING uses its enable, selected and disable colors instead.
        /// </summary>
        public static readonly BindableProperty BackColorProperty = IElement.CreateProperty( nameof( BackColor ), typeof( Microsoft.Maui.Graphics.Color ), typeof( IconButton ), Microsoft.Maui.Graphics.Colors.Transparent );

        /// <summary>
        /// The default of 8 on every side is the gap between the control's edge and the icon, and
        /// it also sets the control's requested size.
        /// </summary>
        public static readonly BindableProperty PaddingProperty = BindableProperty.Create( nameof(Padding), typeof( Thickness ), typeof( IconButton ), new Thickness( 8.0 ), propertyChanged: ( bindable, oldvalue, newvalue ) =>
        {
            HMDebug.Verify( bindable is IconButton );
            IconButton pButton = (IconButton)bindable;
            HMDebug.Verify( newvalue is Thickness );
            Thickness bPadding = (Thickness)newvalue;
            // With no bitmap there is no size to compute; LoadImage applies the current padding
            // when a bitmap arrives.
            if( pButton.m_pBitmap == null ) return;
            // Both operands of the division are integers, so it truncates: a 48-pixel-wide bitmap
            // at ScaleFactor 2 with padding 8 gives 8 + 24 + 8 = 40, and a 49-pixel one gives the
            // same 40.
            pButton.WidthRequest = bPadding.Left + pButton.m_pBitmap.Width / pButton.ScaleFactor + bPadding.Right;
            pButton.HeightRequest = bPadding.Top + pButton.m_pBitmap.Height / pButton.ScaleFactor + bPadding.Bottom;
            pButton.m_pImageButtonView?.InvalidateSurface();
        } );

        /// <summary>
        /// UnloadImage has to come first because LoadImage expects no bitmap to be held; the
        /// repaint only happens once a canvas exists, between Loaded and Unloaded.
        /// </summary>
        public static readonly BindableProperty SourceProperty = BindableProperty.Create( nameof( Source ), typeof( string ), typeof( IconButton ), string.Empty, propertyChanged: ( bindable, oldvalue, newvalue ) =>
        {
            HMDebug.Verify( bindable is IconButton );
            ( (IconButton)bindable ).UnloadImage();
            ( (IconButton)bindable ).LoadImage();
            ( (IconButton)bindable ).m_pImageButtonView?.InvalidateSurface();
        } );

        /// <summary>
        /// These fields expose the BindableProperty objects declared on IIconButton under this
        /// class's own XxxProperty names, so XAML and SetValue calls on IconButton reach the same
        /// stored values.
        /// </summary>
        public static readonly BindableProperty CornerRadiusProperty = IIconButton.CornerRadiusProperty;
        public static readonly BindableProperty BorderWidthProperty = IIconButton.BorderWidthProperty;
        public static readonly BindableProperty ScaleFactorProperty = IIconButton.ScaleFactorProperty;

        /// <summary>
        /// Icon tint per state; the paint handler applies the current one to the bitmap's opaque
        /// pixels.
        /// </summary>
        public static readonly BindableProperty EnableIconColorProperty = IIconButton.EnableIconColorProperty;
        public static readonly BindableProperty DisableIconColorProperty = IIconButton.DisableIconColorProperty;
        public static readonly BindableProperty HoverIconColorProperty = IIconButton.HoverIconColorProperty;
        public static readonly BindableProperty SelectedIconColorProperty = IIconButton.SelectedIconColorProperty;
        public static readonly BindableProperty PressIconColorProperty = IIconButton.PressIconColorProperty;

        public static readonly BindableProperty EnableBackColorProperty = IIconButton.EnableBackColorProperty;
        public static readonly BindableProperty DisableBackColorProperty = IIconButton.DisableBackColorProperty;
        public static readonly BindableProperty HoverBackColorProperty = IIconButton.HoverBackColorProperty;
        public static readonly BindableProperty SelectedBackColorProperty = IIconButton.SelectedBackColorProperty;
        public static readonly BindableProperty PressBackColorProperty = IIconButton.PressBackColorProperty;

        public static readonly BindableProperty EnableBorderColorProperty = IIconButton.EnableBorderColorProperty;
        public static readonly BindableProperty DisableBorderColorProperty = IIconButton.DisableBorderColorProperty;
        public static readonly BindableProperty HoverBorderColorProperty = IIconButton.HoverBorderColorProperty;
        public static readonly BindableProperty SelectedBorderColorProperty = IIconButton.SelectedBorderColorProperty;
        public static readonly BindableProperty PressBorderColorProperty = IIconButton.PressBorderColorProperty;

        /// <summary>
        /// Executed on completed releases and, when Selected becomes true, from OnPropertyChanged;
        /// CanExecute is checked each time.
        /// </summary>
        public static readonly BindableProperty CommandProperty = ICommandElement.CommandProperty;
        public static readonly BindableProperty CommandParameterProperty = ICommandElement.CommandParameterProperty;

        /// <summary>
        /// bState receives the value of Selected after a release, so for LIGHTING it is the state
        /// just toggled to.
        /// </summary>
        public delegate void ClickedHandler( bool bState );

        /// <summary>
        /// Raised only from the release animation's finish callback, after any command execution.
        /// </summary>
        public event ClickedHandler? Clicked;
        
        /// <summary>
        /// Created in OnLoaded and cleared in OnUnloaded, so every InvalidateSurface call is
        /// null-conditional to stay harmless before loading or after unloading.
        /// </summary>
        private SKCanvasView? m_pImageButtonView = null;
        /// <summary>
        /// The decoded icon, replaced whenever Source changes; while it is null the paint handler
        /// draws nothing.
        /// </summary>
        private SKBitmap? m_pBitmap = null;
        private PointerGestureRecognizer? m_pPointerGesture = null;
        /// <summary>
        /// Together with the next two fields, the colors actually painted; animation setters,
        /// RefreshState and the release finish callback all write them.
        /// </summary>
        private Microsoft.Maui.Graphics.Color? m_IconColor = Microsoft.Maui.Graphics.Colors.Transparent;
        private Microsoft.Maui.Graphics.Color? m_BackColor = Microsoft.Maui.Graphics.Colors.Transparent;
        private Microsoft.Maui.Graphics.Color? m_BorderColor = Microsoft.Maui.Graphics.Colors.Transparent;
        /// <summary>
        /// True from the start of a release animation until its finish callback runs; while set,
        /// enter, exit and press events only record colors.
        /// </summary>
        private bool m_bIsReleasing = false;
        /// <summary>
        /// Together with the next two fields, the colors the release finish callback applies. Each
        /// event during the release overwrites them, so only the last recorded target is shown.
        /// </summary>
        private Microsoft.Maui.Graphics.Color? m_DelayIconColor = Microsoft.Maui.Graphics.Colors.Transparent;
        private Microsoft.Maui.Graphics.Color? m_DelayBackColor = Microsoft.Maui.Graphics.Colors.Transparent;
        private Microsoft.Maui.Graphics.Color? m_DelayBorderColor = Microsoft.Maui.Graphics.Colors.Transparent;

        /// <summary>
        /// Visual parts are built on Loaded, not here, so a view that is unloaded and loaded again
        /// gets a fresh canvas and recognizer each time.
        /// </summary>
        public IconButton()
        {
            this.Loaded += this.OnLoaded;
            this.Unloaded += this.OnUnloaded;
        }

        /// <summary>
        /// Runs on the finalizer thread, so the bitmap's native memory is released even if Unloaded
        /// never ran.
        /// </summary>
        ~IconButton()
        {
            this.UnloadImage();
            this.Unloaded -= this.OnUnloaded;
            this.Loaded -= this.OnLoaded;
        }

        /// <summary>
        /// The Verify checks expect Loaded and Unloaded to alternate. Each load wires four pointer
        /// events and the paint handler to new objects; OnUnloaded detaches exactly these.
        /// </summary>
        private void OnLoaded(object? pObject, EventArgs e)
        {
            HMDebug.Verify( m_pImageButtonView == null );
            HMDebug.Verify( m_pPointerGesture == null );
            m_pImageButtonView = new SKCanvasView();
            m_pPointerGesture = new PointerGestureRecognizer();
            m_pImageButtonView.PaintSurface += this.OnImageButtonViewPaintSurface;
            m_pPointerGesture.PointerEntered += this.OnPointerEntered;
            m_pPointerGesture.PointerExited += this.OnPointerExited;
            m_pPointerGesture.PointerPressed += this.OnPointerPressed;
            m_pPointerGesture.PointerReleased += this.OnPointerReleased;
            this.GestureRecognizers.Add( m_pPointerGesture );
            // The canvas fills the whole ContentView, so the paint handler's surface matches this
            // control's Bounds.
            this.Content = m_pImageButtonView;
            // Sets the resting colors and requests the first paint now that a canvas exists.
            this.RefreshState();
        }

        /// <summary>
        /// Undoes OnLoaded in reverse: content and recognizer are removed before their handlers are
        /// detached, and the fields are cleared so the next OnLoaded passes its checks.
        /// </summary>
        private void OnUnloaded( Object? pObject, EventArgs e )
        {
            HMDebug.Verify( m_pImageButtonView != null );
            HMDebug.Verify( m_pPointerGesture != null );
            this.Content = null;
            this.GestureRecognizers.Remove( m_pPointerGesture );
            m_pPointerGesture.PointerReleased -= this.OnPointerReleased;
            m_pPointerGesture.PointerPressed -= this.OnPointerPressed;
            m_pPointerGesture.PointerExited -= this.OnPointerExited;
            m_pPointerGesture.PointerEntered -= this.OnPointerEntered;
            m_pImageButtonView.PaintSurface -= this.OnImageButtonViewPaintSurface;
            m_pPointerGesture = null;
            m_pImageButtonView = null;
        }

        /// <summary>
        /// Lets outside code recolor the button from its current property values, the same as a
        /// change to ButtonType or Selected does.
        /// </summary>
        public void OnPropertyChanged()
        {
            RefreshState();
        }

        /// <summary>
        /// Handles base properties that have no propertyChanged callback here: enabling, disabling,
        /// restyling or showing the button all recolor it.
        /// </summary>
        protected override void OnPropertyChanged( string? propertyName )
        {
            base.OnPropertyChanged( propertyName );
            if( propertyName == nameof( IsEnabled ) || propertyName == nameof( Style ) || propertyName == nameof( IsVisible ) )
            {
                RefreshState();
            }
            // Selecting the button runs the command here. Example: a LIGHTING release toggles
            // Selected from false to true, this branch executes Command, and the release callback
            // then skips its own call so the command runs once; toggling back to false leaves it
            // to the release callback.
            if( propertyName == nameof( Selected ) && Command != null && Command.CanExecute( CommandParameter ) == true )
            {
                if( Selected == true )
                {
                    Command.Execute( CommandParameter );
                }
            }
        }

        /// <summary>
        /// Each of the four pointer handlers ignores input while disabled, so the disabled colors
        /// from RefreshState stay in place.
        /// </summary>
        private void OnPointerExited( object? sender, PointerEventArgs e )
        {
            if( IsEnabled == false ) return;

            Microsoft.Maui.Graphics.Color? bIconColor = Microsoft.Maui.Graphics.Colors.Transparent;
            Microsoft.Maui.Graphics.Color? bBackColor = Microsoft.Maui.Graphics.Colors.Transparent;
            Microsoft.Maui.Graphics.Color? bBorderColor = Microsoft.Maui.Graphics.Colors.Transparent;
            // On leaving, NORMAL and LIGHTING return to their resting colors, chosen by Selected.
            // Example: a selected LIGHTING button returns to SelectedBackColor and
            // SelectedBorderColor.
            switch( ButtonType )
            {
                case ButtonTypes.LIGHTING:
                    bIconColor = Selected == true ? SelectedIconColor : EnableIconColor;
                    bBackColor = Selected == true ? SelectedBackColor : EnableBackColor;
                    bBorderColor = Selected == true ? SelectedBorderColor : EnableBorderColor;
                    break;
                case ButtonTypes.NORMAL:
                    bIconColor = Selected == true ? SelectedIconColor : EnableIconColor;
                    bBackColor = Selected == true ? SelectedBackColor : EnableBackColor;
                    bBorderColor = Selected == true ? SelectedBorderColor : EnableBorderColor;
                    break;
                // NOBG never paints a background or border, so only the icon color varies.
                case ButtonTypes.NOBG:
                    bIconColor = EnableIconColor;
                    bBackColor = Microsoft.Maui.Graphics.Colors.Transparent;
                    bBorderColor = Microsoft.Maui.Graphics.Colors.Transparent;
                    break;
                default:
                    HMDebug.Verify( false );
                    break;
            }

            // If some button is currently click-animating,
            // it is recommended to store the state here, and the effect will take effect after the animation is completed.
            if( m_bIsReleasing == true )
            {
                m_DelayIconColor = bIconColor;
                m_DelayBackColor = bBackColor;
                m_DelayBorderColor = bBorderColor;
                return;
            }

            // Stopping the running animation leaves the current fields at their interpolated
            // values, and the new animation starts from them, so a quick enter-then-leave reverses
            // without jumping.
            CancelAllAnimation();
            Animation pAnimation = new Animation();
            // Each of the three sub-animations spans the whole 0 to 1 range, so icon, background
            // and border change in step.
            pAnimation.Add( 0, 1, AnimationExtension.AnimationColorTo( m_IconColor, bIconColor, Easing.CubicInOut, (Microsoft.Maui.Graphics.Color? v) => { m_IconColor = v; } ) );
            pAnimation.Add( 0, 1, AnimationExtension.AnimationColorTo( m_BackColor, bBackColor, Easing.CubicInOut, (Microsoft.Maui.Graphics.Color? v) => { m_BackColor = v; } ) );
            // Only the border setter requests a repaint, which covers all three colors since they
            // advance together.
            pAnimation.Add( 0, 1, AnimationExtension.AnimationColorTo( m_BorderColor, bBorderColor, Easing.CubicInOut, (Microsoft.Maui.Graphics.Color? v) => { m_BorderColor = v; m_pImageButtonView?.InvalidateSurface(); } ) );
            // A frame every 10 ms over 200 ms. The name must match one in CancelAllAnimation and
            // IsRunning so it can be stopped and detected.
            pAnimation.Commit( this, "ExitAnimation", 10, 200, Easing.CubicInOut );
        }

        /// <summary>
        /// Hovering shows the hover colors whether or not the button is selected; for NOBG,
        /// background and border stay transparent.
        /// </summary>
        private void OnPointerEntered( object? sender, PointerEventArgs e )
        {
            if( IsEnabled == false ) return;

            Microsoft.Maui.Graphics.Color? bIconColor = Microsoft.Maui.Graphics.Colors.Transparent;
            Microsoft.Maui.Graphics.Color? bBackColor = Microsoft.Maui.Graphics.Colors.Transparent;
            Microsoft.Maui.Graphics.Color? bBorderColor = Microsoft.Maui.Graphics.Colors.Transparent;
            switch( ButtonType )
            {
                case ButtonTypes.LIGHTING:
                case ButtonTypes.NORMAL:
                    bIconColor = HoverIconColor;
                    bBackColor = HoverBackColor;
                    bBorderColor = HoverBorderColor;
                    break;
                case ButtonTypes.NOBG:
                    bIconColor = HoverIconColor;
                    bBackColor = Microsoft.Maui.Graphics.Colors.Transparent;
                    bBorderColor = Microsoft.Maui.Graphics.Colors.Transparent;
                    break;
                default:
                    HMDebug.Verify( false );
                    break;
            }

            // If some button is currently click-animating,
            // it is recommended to store the state here, and the effect will take effect after the animation is completed.
            if( m_bIsReleasing == true )
            {
                m_DelayIconColor = bIconColor;
                m_DelayBackColor = bBackColor;
                m_DelayBorderColor = bBorderColor;
                return;
            }

            CancelAllAnimation();
            Animation pAnimation = new Animation();
            pAnimation.Add( 0, 1, AnimationExtension.AnimationColorTo( m_IconColor, bIconColor, Easing.CubicInOut, (Microsoft.Maui.Graphics.Color? v) => { m_IconColor = v; } ) );
            pAnimation.Add( 0, 1, AnimationExtension.AnimationColorTo( m_BackColor, bBackColor, Easing.CubicInOut, ( Microsoft.Maui.Graphics.Color? v ) => { m_BackColor = v; } ) );
            pAnimation.Add( 0, 1, AnimationExtension.AnimationColorTo( m_BorderColor, bBorderColor, Easing.CubicInOut, (Microsoft.Maui.Graphics.Color? v) => { m_BorderColor = v; m_pImageButtonView?.InvalidateSurface(); } ) );
            pAnimation.Commit( this, "HoverAnimation", 10, 200, Easing.CubicInOut );
        }

        /// <summary>
        /// Pressing shows the press colors; the release handler later decides what the button
        /// settles to.
        /// </summary>
        private void OnPointerPressed( object? sender, PointerEventArgs e )
        {
            if( IsEnabled == false ) return;

            Microsoft.Maui.Graphics.Color? bIconColor = Microsoft.Maui.Graphics.Colors.Transparent;
            Microsoft.Maui.Graphics.Color? bBackColor = Microsoft.Maui.Graphics.Colors.Transparent;
            Microsoft.Maui.Graphics.Color? bBorderColor = Microsoft.Maui.Graphics.Colors.Transparent;
            switch( ButtonType )
            {
                case ButtonTypes.LIGHTING:
                case ButtonTypes.NORMAL:
                    bIconColor = PressIconColor;
                    bBackColor = PressBackColor;
                    bBorderColor = PressBorderColor;
                    break;
                case ButtonTypes.NOBG:
                    bIconColor = PressIconColor;
                    bBackColor = Microsoft.Maui.Graphics.Colors.Transparent;
                    bBorderColor = Microsoft.Maui.Graphics.Colors.Transparent;
                    break;
                default:
                    HMDebug.Verify( false );
                    break;
            }

            // If some button is currently click-animating,
            // it is recommended to store the state here, and the effect will take effect after the animation is completed.
            if( m_bIsReleasing == true )
            {
                m_DelayIconColor = bIconColor;
                m_DelayBackColor = bBackColor;
                m_DelayBorderColor = bBorderColor;
                return;
            }

            CancelAllAnimation();
            Animation pAnimation = new Animation();
            pAnimation.Add( 0, 1, AnimationExtension.AnimationColorTo( m_IconColor, bIconColor, Easing.CubicInOut, ( Microsoft.Maui.Graphics.Color? v ) => { m_IconColor = v; } ) );
            pAnimation.Add( 0, 1, AnimationExtension.AnimationColorTo( m_BackColor, bBackColor, Easing.CubicInOut, ( Microsoft.Maui.Graphics.Color? v ) => { m_BackColor = v; } ) );
            pAnimation.Add( 0, 1, AnimationExtension.AnimationColorTo( m_BorderColor, bBorderColor, Easing.CubicInOut, ( Microsoft.Maui.Graphics.Color? v ) => { m_BorderColor = v; m_pImageButtonView?.InvalidateSurface(); } ) );
            pAnimation.Commit( this, "PressedAnimation", 10, 200, Easing.CubicInOut );
        }

        /// <summary>
        /// Finishes a click: animates to the type's post-release colors, then in the finish
        /// callback toggles LIGHTING's Selected, runs the command and raises Clicked. Releases that
        /// arrive while one is still animating only update the colors it will settle on.
        /// </summary>
        private void OnPointerReleased( object? sender, PointerEventArgs e )
        {
            if( IsEnabled == false ) return;

            Microsoft.Maui.Graphics.Color? bIconColor = Microsoft.Maui.Graphics.Colors.Transparent;
            Microsoft.Maui.Graphics.Color? bBackColor = Microsoft.Maui.Graphics.Colors.Transparent;
            Microsoft.Maui.Graphics.Color? bBorderColor = Microsoft.Maui.Graphics.Colors.Transparent;
            switch( ButtonType )
            {
                // LIGHTING animates toward the selected colors regardless of current state; after
                // the toggle, RefreshState sets the final resting colors.
                case ButtonTypes.LIGHTING:
                    bIconColor = SelectedIconColor;
                    bBackColor = SelectedBackColor;
                    bBorderColor = SelectedBorderColor;
                    break;
                // NORMAL settles on hover colors, because the pointer is still over the button
                // when it is released.
                case ButtonTypes.NORMAL:
                    bIconColor = HoverIconColor;
                    bBackColor = HoverBackColor;
                    bBorderColor = HoverBorderColor;
                    break;
                case ButtonTypes.NOBG:
                    bIconColor = HoverIconColor;
                    bBackColor = Microsoft.Maui.Graphics.Colors.Transparent;
                    bBorderColor = Microsoft.Maui.Graphics.Colors.Transparent;
                    break;
                default:
                    HMDebug.Verify( false );
                    break;
            }

            // Save the color of storage before updating the animation
            m_DelayIconColor = bIconColor;
            m_DelayBackColor = bBackColor;
            m_DelayBorderColor = bBorderColor;

            // The release animation is allowed to be played only after at least one animation is completed.
            if( m_bIsReleasing == true ) return;
            // Set before the animation starts so that enter, exit and press events from now on
            // only record their colors.
            m_bIsReleasing = true;

            CancelAllAnimation();
            Animation pAnimation = new Animation();
            // Linear easing per color, with CubicInOut applied to the whole animation in Commit.
            pAnimation.Add( 0, 1, AnimationExtension.AnimationColorTo( m_IconColor, bIconColor, Easing.Linear, (Microsoft.Maui.Graphics.Color? v) => { m_IconColor = v; } ) );
            pAnimation.Add( 0, 1, AnimationExtension.AnimationColorTo( m_BackColor, bBackColor, Easing.Linear, ( Microsoft.Maui.Graphics.Color? v ) => { m_BackColor = v; } ) );
            pAnimation.Add( 0, 1, AnimationExtension.AnimationColorTo( m_BorderColor, bBorderColor, Easing.Linear, ( Microsoft.Maui.Graphics.Color? v ) => { m_BorderColor = v; m_pImageButtonView?.InvalidateSurface(); } ) );
            // The finish callback holds all click side effects, so a click counts only when the
            // release animation ends, not when the pointer lifts.
            pAnimation.Commit( this, "ReleasedAnimation", 10, 200, Easing.CubicInOut, ( v, c ) =>
            {
                // Cleared before Selected is toggled, since that toggle recolors the button and
                // may run the command from OnPropertyChanged.
                m_bIsReleasing = false;

                // Read and update the color stored on hold.
                m_IconColor = m_DelayIconColor;
                m_BackColor = m_DelayBackColor;
                m_BorderColor = m_DelayBorderColor;
                m_pImageButtonView?.InvalidateSurface();

                // Setting Selected goes through SelectedProperty, so RefreshState overwrites the
                // background and border just restored and OnPropertyChanged sees the change.
                if( this.ButtonType == ButtonTypes.LIGHTING )
                {
                    Selected = !Selected;
                }

                // For a LIGHTING button that just became selected, OnPropertyChanged has already
                // executed the command, so it is skipped here. NORMAL and NOBG run it on every
                // release where CanExecute is true.
                if( Command != null && Command.CanExecute( CommandParameter ) == true && !( this.ButtonType == ButtonTypes.LIGHTING && Selected == true ) ) Command.Execute( CommandParameter );
                // Raised even when no command is set or CanExecute is false.
                Clicked?.Invoke( Selected );
            } );
        }

        /// <summary>
        /// Sets the resting colors at once, with no animation, and requests a repaint. It runs on
        /// load and on changes to the type, Selected, IsEnabled, Style or IsVisible.
        /// </summary>
        private void RefreshState()
        {
            switch( ButtonType )
            {
                case ButtonTypes.LIGHTING:
                    // LIGHTING: disabled wins over selected, then selected over enabled. Example:
                    // enabled and selected gives SelectedBackColor; disabled and selected gives
                    // DisableBackColor. The icon color ignores Selected.
                    m_BackColor = IsEnabled == true ? ( Selected == true ? SelectedBackColor : EnableBackColor ) : DisableBackColor;
                    m_BorderColor = IsEnabled == true ? ( Selected == true ? SelectedBorderColor : EnableBorderColor ) : DisableBorderColor;
                    m_IconColor = IsEnabled == true ? EnableIconColor : DisableIconColor;
                    break;
                case ButtonTypes.NORMAL:
                case ButtonTypes.NOBG:
                    // NORMAL and NOBG rest on BackColor with no border, and only the icon reflects
                    // IsEnabled.
                    m_BackColor = BackColor;
                    m_BorderColor = Microsoft.Maui.Graphics.Colors.Transparent;
                    m_IconColor = IsEnabled == true ? EnableIconColor : DisableIconColor;
                    break;
                default:
                    HMDebug.Verify( false );
                    break;
            }
            m_pImageButtonView?.InvalidateSurface();
        }

        /// <summary>
        /// Stops every named animation of this control so that the next one is the only writer of
        /// the color fields.
        /// </summary>
        private void CancelAllAnimation()
        {
            this.AbortAnimation( "ExitAnimation" );
            this.AbortAnimation( "HoverAnimation" );
            this.AbortAnimation( "PressedAnimation" );
            this.AbortAnimation( "ReleasedAnimation" );
        }

        /// <summary>
        /// True while any of the four color animations is running; the names must stay in sync with
        /// Commit and CancelAllAnimation.
        /// </summary>
        public bool IsRunning()
        {
            return this.AnimationIsRunning( "ExitAnimation" )
                || this.AnimationIsRunning( "HoverAnimation" )
                || this.AnimationIsRunning( "PressedAnimation" )
                || this.AnimationIsRunning( "ReleasedAnimation" );
        }

        /// <summary>
        /// Draws background, border, then the tinted icon, in device-independent units. The icon
        /// goes at the padding offset with size bitmap pixels divided by ScaleFactor: padding 8 and
        /// a 48-pixel bitmap at factor 2 give the rectangle from 8 to 32 on each axis.
        /// </summary>
        private void OnImageButtonViewPaintSurface( object? pObject, SKPaintSurfaceEventArgs e )
        {
            // Nothing is drawn until a bitmap is loaded.
            if( m_pBitmap == null || this.Bounds.Width < 0 ) return;
            SKCanvas pSurface = e.Surface.Canvas;
            // Info.Rect is in pixels while Bounds is in device-independent units. Example: a
            // 200-pixel surface for a 100-unit view gives fScale 2, the canvas is scaled by 2, and
            // the round rectangle with BorderWidth 2 spans from 0/2+2 = 2 to 200/2-2 = 98.
            SKRect bSurfaceRect = e.Info.Rect;
            // Clears the previous frame, since transparent colors would otherwise show the last
            // drawing through.
            pSurface.Clear();

            // Calculate zoom ratio
            float fScale = (float)( bSurfaceRect.Width / this.Bounds.Width );

            // Setting the vector canvas zoom ratio
            pSurface.Scale( fScale );

            // Setting the drawing area taking into account corners and border lines
            SKRect bRoundRect = new SKRect(
                (float)( ( bSurfaceRect.Left / fScale ) + BorderWidth ),
                (float)( ( bSurfaceRect.Top / fScale ) + BorderWidth ),
                (float)( ( bSurfaceRect.Right / fScale ) - BorderWidth ),
                (float)( ( bSurfaceRect.Bottom / fScale ) - BorderWidth )
                );

            // Set brush style
            SKPaint pPaint = new SKPaint
            {
                IsAntialias = true,
                FilterQuality = SKFilterQuality.High,
            };

            // Drawing round-rectangle background
            pPaint.Style = SKPaintStyle.Fill;
            // Dereferenced without a null check, unlike m_IconColor below, so these two fields
            // must hold a color whenever a paint happens.
            pPaint.Color = m_BackColor!.ToSKColor();
            pSurface.DrawRoundRect( bRoundRect, CornerRadius, CornerRadius, pPaint );

            // draw round-rectangle border
            pPaint.Color = m_BorderColor!.ToSKColor();
            pPaint.Style = SKPaintStyle.Stroke;
            // Skia centers a stroke on the path, so half the border width lies outside the round
            // rectangle, within the BorderWidth inset.
            pPaint.StrokeWidth = BorderWidth;
            pSurface.DrawRoundRect( bRoundRect, CornerRadius, CornerRadius, pPaint );

            // Set paintcolor and blend mode
            if( m_IconColor != null )
            {
                // SrcIn keeps the bitmap's alpha and replaces its color with the icon color,
                // tinting the whole icon with a single color.
                pPaint.Color = m_IconColor.ToSKColor();
                // The filter is a native object, disposed after drawing.
                pPaint.ColorFilter = SKColorFilter.CreateBlendMode( pPaint.Color, SKBlendMode.SrcIn );
            }
            else
            {
                // With no icon color the bitmap is drawn in its own colors with a fresh paint,
                // since the old one carries the last stroke color and style.
                pPaint.Dispose();
                pPaint = new SKPaint();
            }

            // Drawing bitmap
            pSurface.DrawBitmap( m_pBitmap, new SKRect( (float)Padding.Left, (float)Padding.Top, (float)( Padding.Left + m_pBitmap.Width / ScaleFactor ), (float)( Padding.Top + m_pBitmap.Height / ScaleFactor ) ), pPaint );
            // Both the filter and the paint wrap native objects created during this paint.
            pPaint.ColorFilter?.Dispose();
            pPaint.Dispose();
        }

        /// <summary>
        /// Reads Source as an embedded resource through MainAssembly and decodes it, then sizes the
        /// control to padding plus bitmap pixels over ScaleFactor, the same formula as the Padding
        /// callback.
        /// </summary>
        private void LoadImage()
        {
            HMDebug.Verify( m_pBitmap == null );
            // The stream is only needed for decoding; the decoded bitmap is independent of it, so
            // it can be closed at once.
            using( Stream bFileSTream = MainAssembly.GetResourceFileStream( Source ) )
            {
                m_pBitmap = SKBitmap.Decode( bFileSTream );
                WidthRequest = Padding.Left + m_pBitmap.Width / ScaleFactor + Padding.Right;
                HeightRequest = Padding.Top + m_pBitmap.Height / ScaleFactor + Padding.Bottom;
            }
        }

        /// <summary>
        /// Safe to call with no bitmap loaded; clearing the field lets LoadImage and the paint
        /// handler see that none is held.
        /// </summary>
        private void UnloadImage()
        {
            m_pBitmap?.Dispose();
            m_pBitmap = null;
        }

        /// <summary>
        /// Each property below reads and writes its BindableProperty, so styles, bindings and the
        /// propertyChanged callbacks all apply.
        /// </summary>
        public ButtonTypes ButtonType
        {
            get
            {
                HMDebug.Verify( GetValue( ButtonTypeProperty ) is ButtonTypes );
                return (ButtonTypes)GetValue( ButtonTypeProperty );
            }
            set
            {
                SetValue( ButtonTypeProperty, value );
            }
        }

        /// <summary>
        /// Written by LIGHTING releases as well as by callers; either way the button is recolored
        /// and, on becoming true, the command may run.
        /// </summary>
        public bool Selected
        {
            get
            {
                HMDebug.Verify( GetValue( SelectedProperty ) is bool );
                return (bool)GetValue( SelectedProperty );
            }
            set
            {
                SetValue( SelectedProperty, value );
            }
        }

        /// <summary>
        /// Resting background for NORMAL and NOBG only.
        /// </summary>
        public Microsoft.Maui.Graphics.Color BackColor
        {
            get
            {
                HMDebug.Verify( GetValue( BackColorProperty ) is Microsoft.Maui.Graphics.Color );
                return (Microsoft.Maui.Graphics.Color)GetValue( BackColorProperty );
            }
            set
            {
                SetValue( BackColorProperty, value );
            }
        }

        /// <summary>
        /// Stored in this class's own PaddingProperty, which is what sizing and painting read.
        /// </summary>
        public Thickness Padding
        {
            get
            {
                HMDebug.Verify( GetValue( PaddingProperty ) is Thickness );
                return (Thickness)GetValue( PaddingProperty );
            }
            set
            {
                SetValue( PaddingProperty, value );
            }
        }

        /// <summary>
        /// A resource name passed to MainAssembly.GetResourceFileStream; each set reloads and
        /// resizes the icon.
        /// </summary>
        public string Source
        {
            get
            {
                HMDebug.Verify( GetValue( SourceProperty ) is string );
                return (string)GetValue( SourceProperty );
            }
            set
            {
                SetValue( SourceProperty, value );
            }
        }

        /// <summary>
        /// A float, passed as both radii of the rounded rectangle in device-independent units.
        /// </summary>
        public float CornerRadius
        {
            get
            {
                HMDebug.Verify( GetValue( CornerRadiusProperty ) is float );
                return (float)GetValue( CornerRadiusProperty );
            }
            set
            {
                SetValue( CornerRadiusProperty, value );
            }
        }

        /// <summary>
        /// A float, used both as the inset of the rounded rectangle and as the stroke width.
        /// </summary>
        public float BorderWidth
        {
            get
            {
                HMDebug.Verify( GetValue( BorderWidthProperty ) is float );
                return (float)GetValue( BorderWidthProperty );
            }
            set
            {
                SetValue( BorderWidthProperty, value );
            }
        }

        /// <summary>
        /// An int, so the size divisions above truncate; it divides bitmap pixels into
        /// device-independent units for drawing and size requests.
        /// </summary>
        public int ScaleFactor
        {
            get
            {
                HMDebug.Verify( GetValue( ScaleFactorProperty ) is int );
                return (int)GetValue( ScaleFactorProperty );
            }
            set
            {
                SetValue( ScaleFactorProperty, value );
            }
        }

        /// <summary>
        /// Unlike the other colors this one may be null, which the paint handler allows: the icon
        /// is then drawn untinted.
        /// </summary>
        public Microsoft.Maui.Graphics.Color EnableIconColor
        {
            get
            {
                HMDebug.Verify( GetValue( EnableIconColorProperty ) is Microsoft.Maui.Graphics.Color || GetValue( EnableIconColorProperty ) is null );
                return (Microsoft.Maui.Graphics.Color)GetValue( EnableIconColorProperty );
            }
            set
            {
                SetValue( EnableIconColorProperty, value );
            }
        }

        public Microsoft.Maui.Graphics.Color DisableIconColor
        {
            get
            {
                HMDebug.Verify( GetValue( DisableIconColorProperty ) is Microsoft.Maui.Graphics.Color );
                return (Microsoft.Maui.Graphics.Color)GetValue( DisableIconColorProperty );
            }
            set
            {
                SetValue( DisableIconColorProperty, value );
            }
        }

        public Microsoft.Maui.Graphics.Color HoverIconColor
        {
            get
            {
                HMDebug.Verify( GetValue( HoverIconColorProperty ) is Microsoft.Maui.Graphics.Color );
                return (Microsoft.Maui.Graphics.Color)GetValue( HoverIconColorProperty );
            }
            set
            {
                SetValue( HoverIconColorProperty, value );
            }
        }

        public Microsoft.Maui.Graphics.Color SelectedIconColor
        {
            get
            {
                HMDebug.Verify( GetValue( SelectedIconColorProperty ) is Microsoft.Maui.Graphics.Color );
                return (Microsoft.Maui.Graphics.Color)GetValue( SelectedIconColorProperty );
            }
            set
            {
                SetValue( SelectedIconColorProperty, value );
            }
        }

        public Microsoft.Maui.Graphics.Color PressIconColor
        {
            get
            {
                HMDebug.Verify( GetValue( PressIconColorProperty ) is Microsoft.Maui.Graphics.Color );
                return (Microsoft.Maui.Graphics.Color)GetValue( PressIconColorProperty );
            }
            set
            {
                SetValue( PressIconColorProperty, value );
            }
        }

        public Microsoft.Maui.Graphics.Color EnableBackColor
        {
            get
            {
                HMDebug.Verify( GetValue( EnableBackColorProperty ) is Microsoft.Maui.Graphics.Color );
                return (Microsoft.Maui.Graphics.Color)GetValue( EnableBackColorProperty );
            }
            set
            {
                SetValue( EnableBackColorProperty, value );
            }
        }

        public Microsoft.Maui.Graphics.Color DisableBackColor
        {
            get
            {
                HMDebug.Verify( GetValue( DisableBackColorProperty ) is Microsoft.Maui.Graphics.Color );
                return (Microsoft.Maui.Graphics.Color)GetValue( DisableBackColorProperty );
            }
            set
            {
                SetValue( DisableBackColorProperty, value );
            }
        }

        public Microsoft.Maui.Graphics.Color HoverBackColor
        {
            get
            {
                HMDebug.Verify( GetValue( HoverBackColorProperty ) is Microsoft.Maui.Graphics.Color );
                return (Microsoft.Maui.Graphics.Color)GetValue( HoverBackColorProperty );
            }
            set
            {
                SetValue( HoverBackColorProperty, value );
            }
        }

        public Microsoft.Maui.Graphics.Color SelectedBackColor
        {
            get
            {
                HMDebug.Verify( GetValue( SelectedBackColorProperty ) is Microsoft.Maui.Graphics.Color );
                return (Microsoft.Maui.Graphics.Color)GetValue( SelectedBackColorProperty );
            }
            set
            {
                SetValue( SelectedBackColorProperty, value );
            }
        }

        public Microsoft.Maui.Graphics.Color PressBackColor
        {
            get
            {
                HMDebug.Verify( GetValue( PressBackColorProperty ) is Microsoft.Maui.Graphics.Color );
                return (Microsoft.Maui.Graphics.Color)GetValue( PressBackColorProperty );
            }
            set
            {
                SetValue( PressBackColorProperty, value );
            }
        }

        public Microsoft.Maui.Graphics.Color EnableBorderColor
        {
            get
            {
                HMDebug.Verify( GetValue( EnableBorderColorProperty ) is Microsoft.Maui.Graphics.Color );
                return (Microsoft.Maui.Graphics.Color)GetValue( EnableBorderColorProperty );
            }
            set
            {
                SetValue( EnableBorderColorProperty, value );
            }
        }

        public Microsoft.Maui.Graphics.Color DisableBorderColor
        {
            get
            {
                HMDebug.Verify( GetValue( DisableBorderColorProperty ) is Microsoft.Maui.Graphics.Color );
                return (Microsoft.Maui.Graphics.Color)GetValue( DisableBorderColorProperty );
            }
            set
            {
                SetValue( DisableBorderColorProperty, value );
            }
        }

        public Microsoft.Maui.Graphics.Color HoverBorderColor
        {
            get
            {
                HMDebug.Verify( GetValue( HoverBorderColorProperty ) is Microsoft.Maui.Graphics.Color );
                return (Microsoft.Maui.Graphics.Color)GetValue( HoverBorderColorProperty );
            }
            set
            {
                SetValue( HoverBorderColorProperty, value );
            }
        }

        public Microsoft.Maui.Graphics.Color SelectedBorderColor
        {
            get
            {
                HMDebug.Verify( GetValue( SelectedBorderColorProperty ) is Microsoft.Maui.Graphics.Color );
                return (Microsoft.Maui.Graphics.Color)GetValue( SelectedBorderColorProperty );
            }
            set
            {
                SetValue( SelectedBorderColorProperty, value );
            }
        }

        public Microsoft.Maui.Graphics.Color PressBorderColor
        {
            get
            {
                HMDebug.Verify( GetValue( PressBorderColorProperty ) is Microsoft.Maui.Graphics.Color );
                return (Microsoft.Maui.Graphics.Color)GetValue( PressBorderColorProperty );
            }
            set
            {
                SetValue( PressBorderColorProperty, value );
            }
        }

        /// <summary>
        /// May be null, in which case releases and selection only raise Clicked.
        /// </summary>
        public ICommand? Command
        {
            get
            {
                HMDebug.Verify( GetValue( CommandProperty ) is ICommand || GetValue( CommandProperty ) == null );
                return (ICommand?)GetValue( CommandProperty );
            }
            set
            {
                SetValue( CommandProperty, value );
            }
        }

        /// <summary>
        /// Passed unchanged to CanExecute and Execute; may be null.
        /// </summary>
        public object? CommandParameter
        {
            get
            {
                return (object)GetValue( CommandParameterProperty );
            }
            set
            {
                SetValue( CommandParameterProperty, value );
            }
        }
    }
}
