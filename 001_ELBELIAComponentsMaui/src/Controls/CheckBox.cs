/*
 * Draws a check box on a GraphicsView that is its own drawable: a rounded square and a tick,
 * painted from three private colors. Pointer enter, exit and press handlers animate the back and
 * border colors toward the palette for the current IsChecked value, and a tap flips IsChecked and
 * raises CheckedChanged. The parameterless OnPropertyChanged picks target colors from IsChecked
 * and the hover flag, animating them once the view is loaded and assigning them directly before
 * that. Each animation repaints through Invalidate in one of its callbacks, and Draw reads only
 * the private colors, never the bindable ones.
 */
using System;
using System.Linq;

using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

using ELBELIA.Components.Maui.Interfaces;
using ELBELIA.Components.Maui.Extensions;
using ELBELIA.Debug;

using HG = Microsoft.Maui.Graphics;
using IElement = ELBELIA.Components.Maui.Interfaces.IElement;

namespace ELBELIA.Components.Maui.Controls
{
    /// <summary>
    /// Implementing IDrawable on the view itself lets the constructor hand itself to GraphicsView
    /// as the Drawable, so Draw has direct access to the private colors and bindable sizes.
    /// </summary>
    public class CheckBox : GraphicsView, IDrawable, IElement
    {
        #region public event

        /// <summary>
        /// Raised only by the tap handler, after the toggle, carrying the new IsChecked value;
        /// assigning IsChecked from code does not raise it.
        /// </summary>
        public event EventHandler< bool > CheckedChanged;

        #endregion

        #region private member

        /// <summary>
        /// These three are the colors actually painted. They trail the bindable colors: handlers
        /// move them toward a target over 200 ms, so mid-animation they hold in-between values.
        /// </summary>
        private HG.Color m_BorderColor = Colors.Transparent;
        private HG.Color m_TickColor = Colors.Transparent;
        private HG.Color m_BackColor = Colors.Transparent;
        /// <summary>
        /// Set by pointer enter and cleared by pointer exit; read by OnPropertyChanged to choose
        /// hover colors over rest colors.
        /// </summary>
        private bool m_bHover;

        #endregion

        #region public bindable property

        public static readonly new BindableProperty IsCheckedProperty = IElement.CreateProperty(
            nameof( IsChecked ), typeof( bool ), typeof( CheckBox ), false
        );

        /// <summary>
        /// The tick has a single color, shown only when checked; OnPropertyChanged targets
        /// transparent for the unchecked state.
        /// </summary>
        public static readonly BindableProperty TickColorProperty = IElement.CreateProperty(
            nameof( TickColor ), typeof( Color ), typeof( CheckBox ), Colors.White
        );

        /// <summary>
        /// Twelve box colors follow: checked or unchecked, crossed with rest, hover and press, each
        /// with a back and a border color.
        /// </summary>
        public static readonly BindableProperty CheckedBackColorProperty = IElement.CreateProperty(
            nameof( CheckedBackColor ), typeof( Color ), typeof( CheckBox ), Color.FromRgba( "#40258E" )
        );

        public static readonly BindableProperty CheckedBorderColorProperty = IElement.CreateProperty(
            nameof( CheckedBorderColor ), typeof( Color ), typeof( CheckBox ), Color.FromRgba( "#8862FF" )
        );

        public static readonly BindableProperty CheckedHoverBackColorProperty = IElement.CreateProperty(
            nameof( CheckedHoverBackColor ), typeof( Color ), typeof( CheckBox ), Color.FromRgba( "#6506FF59" )
        );

        public static readonly BindableProperty CheckedHoverBorderColorProperty = IElement.CreateProperty(
            nameof( CheckedHoverBorderColor ), typeof( Color ), typeof( CheckBox ), Colors.White
        );

        public static readonly BindableProperty CheckedPressBackColorProperty = IElement.CreateProperty(
            nameof( CheckedPressBackColor ), typeof( Color ), typeof( CheckBox ), Color.FromRgba( "#392279" )
        );

        public static readonly BindableProperty CheckedPressBorderColorProperty = IElement.CreateProperty(
            nameof( CheckedPressBorderColor ), typeof( Color ), typeof( CheckBox ), Color.FromRgba( "#8862FF" )
        );

        public static readonly BindableProperty UncheckedBackColorProperty = IElement.CreateProperty(
            nameof( UncheckedBackColor ), typeof( Color ), typeof( CheckBox ), Color.FromRgba( "#262533" )
        );

        public static readonly BindableProperty UncheckedBorderColorProperty = IElement.CreateProperty(
            nameof( UncheckedBorderColor ), typeof( Color ), typeof( CheckBox ), Color.FromRgba( "#67658C" )
        );

        public static readonly BindableProperty UncheckedHoverBackColorProperty = IElement.CreateProperty(
            nameof( UncheckedHoverBackColor ), typeof( Color ), typeof( CheckBox ), Color.FromRgba( "#38374D" )
        );

        public static readonly BindableProperty UncheckedHoverBorderColorProperty = IElement.CreateProperty(
            nameof( UncheckedHoverBorderColor ), typeof( Color ), typeof( CheckBox ), Colors.White
        );

        public static readonly BindableProperty UncheckedPressBackColorProperty = IElement.CreateProperty(
            nameof( UncheckedPressBackColor ), typeof( Color ), typeof( CheckBox ), Color.FromRgba( "#201F2B" )
        );

        public static readonly BindableProperty UncheckedPressBorderColorProperty = IElement.CreateProperty(
            nameof( UncheckedPressBorderColor ), typeof( Color ), typeof( CheckBox ), Color.FromRgba( "#67658C" )
        );

        /// <summary>
        /// These reuse the BindableProperty instances from IBackElement rather than creating new
        /// ones, and the float getters at the end of the class read values through them.
        /// </summary>
        public static new readonly BindableProperty BorderWidthProperty = IBackElement.BorderWidthProperty;
        public static new readonly BindableProperty CornerRadiusProperty = IBackElement.CornerRadiusProperty;
        public static new readonly BindableProperty InternalPaddingProperty = IBackElement.InternalPaddingProperty;

        #endregion

        #region public

        /// <summary>
        /// The private colors are seeded straight to the unchecked palette with a transparent tick,
        /// so the first Draw shows an unchecked box without animating; setting IsChecked to its
        /// default false does not count as a change.
        /// </summary>
        public CheckBox()
        {
            Drawable = this;

            IsChecked = false;
            m_TickColor = Colors.Transparent;
            m_BorderColor = UncheckedBorderColor;
            m_BackColor = UncheckedBackColor;
            // With the 16×16 request this padding gives the tick a radius of 16/2 − 2 = 6 in
            // DrawTick.
            InternalPadding = 2;

            // DrawBackGround insets the box by this width on each side, so 0.5 leaves a 15×15
            // square.
            BorderWidth = 0.5F;

            WidthRequest = 16;
            HeightRequest = 16;
            CornerRadius = 4;

            // No release handler is attached, so after a press the press colors remain until the
            // pointer leaves or OnPropertyChanged sets new targets.
            PointerGestureRecognizer pgr = new PointerGestureRecognizer();
            pgr.PointerEntered += OnPointerEntered;
            pgr.PointerExited += OnPointerExited;
            pgr.PointerPressed += OnPointerPressed;

            TapGestureRecognizer tgr = new TapGestureRecognizer();
            tgr.Tapped += OnTapped;

            GestureRecognizers.Add( pgr );
            GestureRecognizers.Add( tgr );
        }

        /// <summary>
        /// Sets no colors itself; the tick color changes only in the parameterless
        /// OnPropertyChanged.
        /// </summary>
        void OnTapped( object sender, TappedEventArgs e )
        {
            IsChecked = !IsChecked;
            CheckedChanged?.Invoke( this, IsChecked );
        }

        /// <summary>
        /// Animates to the rest colors of the current state. The start colors are read now, so an
        /// unfinished hover or press animation continues from wherever it stopped.
        /// </summary>
        void OnPointerExited( object sender, PointerEventArgs e )
        {
            m_bHover = false;

            Animation animation = new Animation();
            // 背景色动画
            animation.Add( 0, 1,
                AnimationExtension.AnimationColorTo( m_BackColor,
                    IsChecked ? CheckedBackColor : UncheckedBackColor, Easing.CubicInOut, v =>
                    {
                        m_BackColor = v;
                    } )
            );
            // 边框色动画
            animation.Add( 0, 1,
                AnimationExtension.AnimationColorTo( m_BorderColor,
                    IsChecked ? CheckedBorderColor : UncheckedBorderColor, Easing.CubicInOut, v =>
                    {
                        // Only the border callback invalidates; both parts span the same 0 to 1
                        // range, so one repaint per frame also shows the new back color.
                        m_BorderColor = v;
                        Invalidate();
                    } ) );
            // Committing under a name aborts an earlier run of that same name; the hover, press
            // and tapped animations use other names and keep running alongside this one.
            animation.Commit( this, "ExitAnimation", length: 200, easing: Easing.CubicInOut );
        }

        void OnPointerEntered( object sender, PointerEventArgs e )
        {
            // Set before animating, so an OnPropertyChanged call during the animation already
            // targets hover colors.
            m_bHover = true;

            Animation animation = new Animation();
            animation.Add( 0, 1,
                AnimationExtension.AnimationColorTo( m_BackColor,
                    IsChecked ? CheckedHoverBackColor : UncheckedHoverBackColor, Easing.CubicInOut, v =>
                    {
                        m_BackColor = v;
                    } ) );
            animation.Add( 0, 1,
                AnimationExtension.AnimationColorTo( m_BorderColor,
                    IsChecked ? CheckedHoverBorderColor : UncheckedHoverBorderColor, Easing.CubicInOut, v =>
                    {
                        m_BorderColor = v;
                        Invalidate();
                    } ) );
            // A second enter before this finishes restarts it from the current in-between colors.
            animation.Commit( this, "HoverAnimation", length: 200, easing: Easing.CubicInOut );
        }

        /// <summary>
        /// Leaves m_bHover unchanged, so a later OnPropertyChanged still picks hover colors while
        /// the pointer remains inside.
        /// </summary>
        void OnPointerPressed( object sender, PointerEventArgs e )
        {
            Animation animation = new Animation();
            animation.Add( 0, 1,
                AnimationExtension.AnimationColorTo( m_BackColor,
                    IsChecked ? CheckedPressBackColor : UncheckedPressBackColor, Easing.CubicInOut, v =>
                    {
                        m_BackColor = v;
                    } ) );
            animation.Add( 0, 1,
                AnimationExtension.AnimationColorTo( m_BorderColor,
                    IsChecked ? CheckedPressBorderColor : UncheckedPressBorderColor, Easing.CubicInOut, v =>
                    {
                        m_BorderColor = v;
                        Invalidate();
                    } ) );
            animation.Commit( this, "PressAnimation", length: 200, easing: Easing.CubicInOut );
        }

        /// <summary>
        /// Press colors are never a target here. Example: checked and hovered gives
        /// CheckedHoverBackColor, CheckedHoverBorderColor and TickColor; unchecked and not hovered
        /// gives UncheckedBackColor, UncheckedBorderColor and transparent.
        /// </summary>
        public void OnPropertyChanged()
        {
            
            Color backColor = IsChecked
                ? ( m_bHover ? CheckedHoverBackColor : CheckedBackColor )
                : ( m_bHover ? UncheckedHoverBackColor : UncheckedBackColor );

            Color borderColor = IsChecked
                ? ( m_bHover ? CheckedHoverBorderColor : CheckedBorderColor )
                : ( m_bHover ? UncheckedHoverBorderColor : UncheckedBorderColor );

            // Unchecked fades the tick to transparent instead of skipping it, because DrawTick
            // strokes the path on every Draw.
            Color tickColor = IsChecked ? TickColor : Colors.Transparent;
            
            // Before the view is loaded the targets are assigned at once; afterwards they blend
            // over 200 ms and the tick callback invalidates each frame.
            if ( IsLoaded )
            {
                Animation animation = new Animation();
                animation.Add( 0, 1,
                    AnimationExtension.AnimationColorTo( m_BackColor, backColor, Easing.CubicInOut, v => { m_BackColor = v; } )
                );
                animation.Add( 0, 1,
                    AnimationExtension.AnimationColorTo( m_BorderColor, borderColor, Easing.CubicInOut, v => { m_BorderColor = v; } )
                );
                animation.Add( 0, 1,
                    AnimationExtension.AnimationColorTo( m_TickColor, tickColor, Easing.CubicInOut, v =>
                    {
                        m_TickColor = v;
                        Invalidate();
                    } )
                );
                animation.Commit( this, "TappedAnimation", length: 200, easing: Easing.CubicInOut );
            }
            else
            {
                m_BackColor = backColor;
                m_BorderColor = borderColor;
                m_TickColor = tickColor;
            }
            
            // In the loaded branch the fields still hold the old colors at this point, so this
            // repaint shows them until the animation callbacks advance.
            Invalidate();
        }

        protected override void OnPropertyChanged( string propertyName )
        {
            base.OnPropertyChanged( propertyName );

            // Disabled state is shown only through opacity: 1 when enabled, 0.5 when disabled.
            if ( propertyName == "IsEnabled" )
            {
                Opacity = IsEnabled ? 1 : 0.5;
            }
        }

        #endregion

        #region draw

        /// <summary>
        /// Background first, then tick, so the tick is stroked on top of the fill and border.
        /// </summary>
        public void Draw( ICanvas canvas, RectF dirtyRect )
        {
            DrawBackGround( canvas, dirtyRect );
            DrawTick( canvas, dirtyRect );
        }

        private void DrawBackGround( ICanvas canvas, in RectF dirtyRect )
        {
            RectF rectangle = dirtyRect;

            canvas.FillColor = m_BackColor;
            canvas.StrokeSize = BorderWidth;
            canvas.StrokeColor = m_BorderColor;

            // Example: a 16×16 rect at the origin with BorderWidth 0.5 becomes (0.5, 0.5, 15, 15);
            // the stroke is centered on that edge, so it covers 0.25 to 0.75 and stays inside the
            // view.
            rectangle.X += BorderWidth;
            rectangle.Y += BorderWidth;
            rectangle.Width -= BorderWidth * 2;
            rectangle.Height -= BorderWidth * 2;

            // Fill before stroke so the border line is painted over the fill's edge.
            canvas.FillRoundedRectangle( rectangle, CornerRadius );
            canvas.DrawRoundedRectangle( rectangle, CornerRadius );
        }

        private void DrawTick( ICanvas canvas, in RectF dirtyRect )
        {
            PathF pathF = new();

            // The tick is laid out around the rect's center; all three points derive from it,
            // radius and InternalPadding.
            float centerX = dirtyRect.Left + dirtyRect.Width / 2;
            float centerY = dirtyRect.Top + dirtyRect.Height / 2;
            // Radius is zero when the smaller side equals twice InternalPadding and negative below
            // that.
            float radius = Math.Min( dirtyRect.Width, dirtyRect.Height ) / 2 - InternalPadding;

            // The short stroke runs from left of center down to below center. For 16×16 with
            // padding 2: center (8, 8), radius 6, start (8 − 3 − 2, 8) = (3, 8), middle (8 − 2, 8
            // + 3) = (6, 11).
            float startX = centerX - radius / 2 - InternalPadding;
            float startY = centerY;
            float middleX = centerX - InternalPadding;
            float middleY = centerY + radius / 2;
            pathF.MoveTo( startX, startY );
            pathF.LineTo( middleX, middleY );

            // π/5 is 36°. Canvas y grows downward and endY subtracts, so the long stroke rises to
            // the upper right.
            var angle = MathF.PI / 5;

            // End point lies on the circle of that radius around the center: for the 16×16
            // example, (8 + 6·cos 36°, 8 − 6·sin 36°) ≈ (12.85, 4.47).
            float endX = (float)( centerX + radius * Math.Cos( angle ) );
            float endY = (float)( centerY - radius * Math.Sin( angle ) );
            pathF.LineTo( endX, endY );

            canvas.StrokeColor = m_TickColor;
            // Tick width is fixed at 1 regardless of BorderWidth; the round join softens the
            // corner at the middle point.
            canvas.StrokeSize = 1;
            canvas.StrokeLineJoin = LineJoin.Round;
            canvas.DrawPath( pathF );
        }

        #endregion

        #region property

        /// <summary>
        /// Every getter below checks the stored value's type through HMDebug.Verify and then
        /// unboxes; a value of another type still fails at the cast.
        /// </summary>
        public bool IsChecked {
            get
            {
                HMDebug.Verify( GetValue( IsCheckedProperty ) is bool );
                return (bool)GetValue( IsCheckedProperty );
            }
            // Does not raise CheckedChanged; only the tap handler does.
            set => SetValue( IsCheckedProperty, value );
        }

        public Color TickColor {
            get
            {
                HMDebug.Verify( GetValue( TickColorProperty ) is Color );
                return (Color)GetValue( TickColorProperty );
            }
            set => SetValue( TickColorProperty, value );
        }

        public Color CheckedBackColor {
            get
            {
                HMDebug.Verify( GetValue( CheckedBackColorProperty ) is Color );
                return (Color)GetValue( CheckedBackColorProperty );
            }
            set => SetValue( CheckedBackColorProperty, value );
        }

        public Color CheckedBorderColor {
            get
            {
                HMDebug.Verify( GetValue( CheckedBorderColorProperty ) is Color );
                return (Color)GetValue( CheckedBorderColorProperty );
            }
            set => SetValue( CheckedBorderColorProperty, value );
        }

        public Color CheckedHoverBackColor {
            get
            {
                HMDebug.Verify( GetValue( CheckedHoverBackColorProperty ) is Color );
                return (Color)GetValue( CheckedHoverBackColorProperty );
            }
            set => SetValue( CheckedHoverBackColorProperty, value );
        }

        public Color CheckedHoverBorderColor {
            get
            {
                HMDebug.Verify( GetValue( CheckedHoverBorderColorProperty ) is Color );
                return (Color)GetValue( CheckedHoverBorderColorProperty );
            }
            set => SetValue( CheckedHoverBorderColorProperty, value );
        }

        public Color CheckedPressBackColor {
            get
            {
                HMDebug.Verify( GetValue( CheckedPressBackColorProperty ) is Color );
                return (Color)GetValue( CheckedPressBackColorProperty );
            }
            set => SetValue( CheckedPressBackColorProperty, value );
        }

        public Color CheckedPressBorderColor {
            get
            {
                HMDebug.Verify( GetValue( CheckedPressBorderColorProperty ) is Color );
                return (Color)GetValue( CheckedPressBorderColorProperty );
            }
            set => SetValue( CheckedPressBorderColorProperty, value );
        }

        public Color UncheckedBackColor {
            get
            {
                HMDebug.Verify( GetValue( UncheckedBackColorProperty ) is Color );
                return (Color)GetValue( UncheckedBackColorProperty );
            }
            set => SetValue( UncheckedBackColorProperty, value );
        }

        public Color UncheckedBorderColor {
            get
            {
                HMDebug.Verify( GetValue( UncheckedBorderColorProperty ) is Color );
                return (Color)GetValue( UncheckedBorderColorProperty );
            }
            set => SetValue( UncheckedBorderColorProperty, value );
        }

        public Color UncheckedHoverBackColor {
            get
            {
                HMDebug.Verify( GetValue( UncheckedHoverBackColorProperty ) is Color );
                return (Color)GetValue( UncheckedHoverBackColorProperty );
            }
            set => SetValue( UncheckedHoverBackColorProperty, value );
        }

        public Color UncheckedHoverBorderColor {
            get
            {
                HMDebug.Verify( GetValue( UncheckedHoverBorderColorProperty ) is Color );
                return (Color)GetValue( UncheckedHoverBorderColorProperty );
            }
            set => SetValue( UncheckedHoverBorderColorProperty, value );
        }

        public Color UncheckedPressBackColor {
            get
            {
                HMDebug.Verify( GetValue( UncheckedPressBackColorProperty ) is Color );
                return (Color)GetValue( UncheckedPressBackColorProperty );
            }
            set => SetValue( UncheckedPressBackColorProperty, value );
        }

        public Color UncheckedPressBorderColor {
            get
            {
                HMDebug.Verify( GetValue( UncheckedPressBorderColorProperty ) is Color );
                return (Color)GetValue( UncheckedPressBorderColorProperty );
            }
            set => SetValue( UncheckedPressBorderColorProperty, value );
        }

        /// <summary>
        /// Must hold a float because the getter unboxes to float; the constructor's 0.5F, 4 and 2
        /// all go through float setters.
        /// </summary>
        public new float BorderWidth {
            get
            {
                HMDebug.Verify( GetValue( BorderWidthProperty ) is float );
                return (float)GetValue( BorderWidthProperty );
            }
            set => SetValue( BorderWidthProperty, value );
        }

        public new float CornerRadius {
            get
            {
                HMDebug.Verify( GetValue( CornerRadiusProperty ) is float );
                return (float)GetValue( CornerRadiusProperty );
            }
            set => SetValue( CornerRadiusProperty, value );
        }

        public new float InternalPadding {
            get
            {
                HMDebug.Verify( GetValue( InternalPaddingProperty ) is float );
                return (float)GetValue( InternalPaddingProperty );
            }
            set => SetValue( InternalPaddingProperty, value );
        }

        #endregion
    }
}
