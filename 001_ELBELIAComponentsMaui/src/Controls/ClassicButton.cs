/*
 * A clickable button built on Border: an inner Label shows the text, and the fill and stroke
 * colors animate between default, hover and pressed color sets. Pointer and tap recognizers are
 * attached in Loaded and detached in Unloaded. Their handlers check IsEnabled and then start one
 * of three named animations, and each animation aborts the others first. m_BackColor and
 * m_BorderColor carry the colors reached at the end of one animation into the start of the next. A
 * tap raises Clicked and then runs Command if it allows execution, while OnPropertyChanged
 * forwards Text, font and IsEnabled changes to the label or the colors.
 */
using System; 
using ELBELIA.Debug;
using System.Windows.Input;
using Microsoft.Maui.Controls;
using ELBELIA.Components.Maui.Interfaces;
using ELBELIA.Components.Maui.Extensions;
using IElement = ELBELIA.Components.Maui.Interfaces.IElement;

namespace ELBELIA.Components.Maui.Controls
{
    /// <summary>
    /// Border supplies the BackgroundColor fill and the Stroke brush that the animations drive, and
    /// the Label set as Content carries the text.
    /// </summary>
    public class ClassicButton : Microsoft.Maui.Controls.Border, IElement
    {
        /// <summary>
        /// Backing Field for the Command dependency property.
        /// </summary>
        public static readonly Microsoft.Maui.Controls.BindableProperty CommandProperty = ICommandElement.CommandProperty;
        public static readonly Microsoft.Maui.Controls.BindableProperty CommandParameterProperty = ICommandElement.CommandParameterProperty;
        /// <summary>
        /// All six color properties default to White, so until they are set every transition
        /// animates from White to White and hovering or pressing shows no visible change.
        /// </summary>
        public static readonly Microsoft.Maui.Controls.BindableProperty DefaultBackgroundColorProperty = IElement.CreateProperty( "DefaultBackgroundColor", typeof( Microsoft.Maui.Graphics.Color ), typeof( ClassicButton ), Microsoft.Maui.Graphics.Colors.White );
        public static readonly Microsoft.Maui.Controls.BindableProperty DefaultBorderColorProperty = IElement.CreateProperty( "DefaultBorderColor", typeof( Microsoft.Maui.Graphics.Color ), typeof( ClassicButton ), Microsoft.Maui.Graphics.Colors.White );
        public static readonly Microsoft.Maui.Controls.BindableProperty HoverBackgroundColorProperty = IElement.CreateProperty( "HoverBackgroundColor", typeof( Microsoft.Maui.Graphics.Color ), typeof( ClassicButton ), Microsoft.Maui.Graphics.Colors.White );
        public static readonly Microsoft.Maui.Controls.BindableProperty HoverBorderColorProperty = IElement.CreateProperty( "HoverBorderColor", typeof( Microsoft.Maui.Graphics.Color ), typeof( ClassicButton ), Microsoft.Maui.Graphics.Colors.White);
        public static readonly Microsoft.Maui.Controls.BindableProperty PressBackgroundColorProperty = IElement.CreateProperty( "PressBackgroundColor", typeof( Microsoft.Maui.Graphics.Color ), typeof( ClassicButton ), Microsoft.Maui.Graphics.Colors.White );
        public static readonly Microsoft.Maui.Controls.BindableProperty PressBorderColorProperty = IElement.CreateProperty( "PressBorderColor", typeof( Microsoft.Maui.Graphics.Color ), typeof( ClassicButton ), Microsoft.Maui.Graphics.Colors.White);
        /// <summary>
        /// FontStyle, FontFamily and Text default to null. The name strings given here match the
        /// nameof checks in OnPropertyChanged, which is how their changes reach the label.
        /// </summary>
        public static readonly Microsoft.Maui.Controls.BindableProperty FontStyleProperty = IElement.CreateProperty( "FontStyle", typeof( Microsoft.Maui.Controls.Style ), typeof( ClassicButton ), default );
        public static readonly Microsoft.Maui.Controls.BindableProperty FontFamilyProperty = IElement.CreateProperty( "FontFamily", typeof( string ), typeof( ClassicButton ), default );
        public static readonly Microsoft.Maui.Controls.BindableProperty TextProperty = IElement.CreateProperty( "Text", typeof( string ), typeof( ClassicButton ), default );

        /// <summary>
        /// Length in milliseconds of every color transition, passed as the length argument to
        /// Commit.
        /// </summary>
        private const int                                   ANIMATION_DURATION = 300;
        private readonly Microsoft.Maui.Controls.Label      m_Label = new();
        /// <summary>
        /// Start colors for the next transition. Each Execute method interpolates from these, and
        /// its finished callback writes the colors reached back into them. They stay Transparent
        /// until OnLoaded copies the default colors in.
        /// </summary>
        private Microsoft.Maui.Graphics.Color               m_BorderColor = Microsoft.Maui.Graphics.Colors.Transparent;
        private Microsoft.Maui.Graphics.Color               m_BackColor = Microsoft.Maui.Graphics.Colors.Transparent;
        /// <summary>
        /// Tracks whether the pointer is over the button. It is updated even while the button is
        /// disabled, so a tap or re-enabling can choose between hover and default colors.
        /// </summary>
        private bool                                        m_bHovered;
        private readonly Microsoft.Maui.Controls.PointerGestureRecognizer m_PointerGestureRecognizer = new();
        private readonly Microsoft.Maui.Controls.TapGestureRecognizer m_TapGestureRecognizer = new();

        public ClassicButton()
        {
            Content = m_Label;
            // The label gets 5 units of horizontal padding and none vertically, with text centered
            // both ways, and it fills the border as its content.
            m_Label.Padding = new Microsoft.Maui.Thickness( 5, 0 );
            m_Label.HorizontalTextAlignment = Microsoft.Maui.TextAlignment.Center;
            m_Label.VerticalTextAlignment = Microsoft.Maui.TextAlignment.Center;

            // Gesture wiring is deferred to Loaded and undone in Unloaded, so the handlers are
            // attached only while the control is loaded.
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
        }

        private void OnUnloaded( object sender, EventArgs e )
        {
            // Stops all three named transitions before the recognizers are detached, so no running
            // animation keeps writing colors after unload.
            CancelAnimation();

            // Each removal mirrors an addition in OnLoaded. A later Loaded can then add the
            // recognizers and handlers again without attaching them twice.
            GestureRecognizers.Remove( m_TapGestureRecognizer );
            m_TapGestureRecognizer.Tapped -= OnPointerReleased;

            GestureRecognizers.Remove( m_PointerGestureRecognizer );
            m_PointerGestureRecognizer.PointerPressed -= OnPointerPressed;
            m_PointerGestureRecognizer.PointerExited -= OnPointerExited;
            m_PointerGestureRecognizer.PointerEntered -= OnPointerEntered;
        }

        private void OnLoaded( object sender, EventArgs e )
        {
            // Colors are set directly rather than animated, because the Execute methods return
            // early until IsLoaded is true. This also seeds the start colors for the first
            // transition.
            BackgroundColor = DefaultBackgroundColor;
            Stroke = DefaultBorderColor;

            m_BackColor = DefaultBackgroundColor;
            m_BorderColor = DefaultBorderColor;

            m_PointerGestureRecognizer.PointerEntered += OnPointerEntered;
            m_PointerGestureRecognizer.PointerExited += OnPointerExited;
            m_PointerGestureRecognizer.PointerPressed += OnPointerPressed;
            GestureRecognizers.Add( m_PointerGestureRecognizer );

            // The tap recognizer, not a pointer-release event, drives OnPointerReleased.
            m_TapGestureRecognizer.Tapped += OnPointerReleased;
            GestureRecognizers.Add( m_TapGestureRecognizer );
        }

        private void OnPointerReleased( object pSender, Microsoft.Maui.Controls.TappedEventArgs e )
        {
            if( IsEnabled == false )
                return;

            // Leaves the pressed colors. If the pointer is still over the button it animates to
            // the hover colors and raises Entered; otherwise it animates to the default colors and
            // raises Exited. An empty PointerEventArgs is passed because the tap supplies only
            // TappedEventArgs.
            if( m_bHovered )
                ExecuteEnterAnimation( pSender, new Microsoft.Maui.Controls.PointerEventArgs() );
            else
                ExecuteExitAnimation( pSender, new Microsoft.Maui.Controls.PointerEventArgs() );

            // Clicked fires before Command runs and receives the TappedEventArgs.
            Clicked?.Invoke( pSender, e );

            // Comparing with true skips a null Command: null?.CanExecute yields null, which is not
            // true.
            if( Command?.CanExecute( CommandParameter ) == true )
                Command.Execute( CommandParameter );
        }

        private void OnPointerPressed( object pSender, Microsoft.Maui.Controls.PointerEventArgs e )
        {
            if ( IsEnabled == false )
                return;

            // Pressed is raised here rather than inside the animation method, so it is skipped
            // while disabled and fires before the press colors start.
            Pressed?.Invoke( pSender, e );

            ExecutePressAnimation( pSender, e );
        }

        private void OnPointerExited( object pSender, Microsoft.Maui.Controls.PointerEventArgs e )
        {
            // The hover flag is set before the enabled check so it stays accurate while disabled.
            m_bHovered = false;

            if( IsEnabled == false )
                return;

            ExecuteExitAnimation( pSender, e );
        }

        private void OnPointerEntered( object? pSender, Microsoft.Maui.Controls.PointerEventArgs e )
        {
            m_bHovered = true;

            if( IsEnabled == false )
                return;

            ExecuteEnterAnimation( pSender, e );
        }

        /// <summary>
        /// Aborts all three animation keys used by the Execute methods, so only one transition
        /// writes BackgroundColor and Stroke at a time. Each Execute method calls this before
        /// committing its own transition.
        /// </summary>
        private void CancelAnimation()
        {
            this.AbortAnimation( "DefaultAnimation" );
            this.AbortAnimation( "HoverAnimation" );
            this.AbortAnimation( "PressAnimation" );
        }

        private void ExecuteEnterAnimation( object? pSender, Microsoft.Maui.Controls.PointerEventArgs e )
        {
            if( IsLoaded == false )
                return;

            // Entered is raised here, so it also fires from the tap-release and re-enable paths,
            // not only from pointer entry, and never before the control is loaded.
            Entered?.Invoke( pSender, e );

            CancelAnimation();

            Microsoft.Maui.Controls.Animation _AnimationSet = new();
            // Both child animations span 0 to 1 of the parent, so fill and stroke change together
            // over the full duration. For example, with the defaults left at White and
            // HoverBackgroundColor set, the fill moves from White to the hover color in 300 ms.
            _AnimationSet.Add( 0, 1,
                AnimationExtension.AnimationColorTo( m_BackColor, HoverBackgroundColor, Microsoft.Maui.Easing.CubicInOut, pValue =>
                {
                    BackgroundColor = pValue;
                } ) );

            _AnimationSet.Add( 0, 1,
                AnimationExtension.AnimationColorTo( m_BorderColor, HoverBorderColor, Microsoft.Maui.Easing.CubicInOut, pValue =>
                {
                    Stroke = pValue;
                } ) );

            // Commits under the key "HoverAnimation" with a 10 ms frame rate. The finished
            // callback records the colors reached. Stroke is a brush, so it is converted back to a
            // Color, and a null Stroke is recorded as Transparent.
            _AnimationSet.Commit( this, "HoverAnimation", 10, ANIMATION_DURATION, Microsoft.Maui.Easing.CubicInOut, ( d, v ) =>
            {
                m_BackColor = BackgroundColor;
                m_BorderColor = Stroke != null ? Stroke.ToColor() : Microsoft.Maui.Graphics.Colors.Transparent;
            } );
        }

        private void ExecuteExitAnimation( object? pSender, Microsoft.Maui.Controls.PointerEventArgs e )
        {
            if( IsLoaded == false )
                return;

            // Exited is raised here, so it also fires after a tap while the pointer is outside and
            // whenever the button becomes disabled.
            Exited?.Invoke( pSender, e );

            CancelAnimation();

            Microsoft.Maui.Controls.Animation _AnimationSet = new();
            // Same structure as the enter transition, but the targets are the default colors and
            // the key is "DefaultAnimation".
            _AnimationSet.Add( 0, 1,
                AnimationExtension.AnimationColorTo( m_BackColor, DefaultBackgroundColor, Microsoft.Maui.Easing.CubicInOut, pValue =>
                {
                    BackgroundColor = pValue;
                } ) );

            _AnimationSet.Add( 0, 1,
                AnimationExtension.AnimationColorTo( m_BorderColor, DefaultBorderColor, Microsoft.Maui.Easing.CubicInOut, pValue =>
                {
                    Stroke = pValue;
                } ) );

            _AnimationSet.Commit( this, "DefaultAnimation", 10, ANIMATION_DURATION, Microsoft.Maui.Easing.CubicInOut, ( d, v ) =>
            {
                m_BackColor = BackgroundColor;
                m_BorderColor = Stroke != null ? Stroke.ToColor() : Microsoft.Maui.Graphics.Colors.Transparent;
            } );
        }

        private void ExecutePressAnimation( object? pSender, Microsoft.Maui.Controls.PointerEventArgs e )
        {
            if( IsLoaded == false )
                return;

            // No event is raised here; the caller raises Pressed before this runs.
            CancelAnimation();

            Microsoft.Maui.Controls.Animation _AnimationSet = new();
            _AnimationSet.Add( 0, 1,
                AnimationExtension.AnimationColorTo( m_BackColor, PressBackgroundColor, Microsoft.Maui.Easing.CubicInOut, pValue =>
                {
                    BackgroundColor = pValue;
                } ) );

            _AnimationSet.Add( 0, 1,
                AnimationExtension.AnimationColorTo( m_BorderColor, PressBorderColor, Microsoft.Maui.Easing.CubicInOut, pValue =>
                {
                    Stroke = pValue;
                } ) );

            _AnimationSet.Commit( this, "PressAnimation", 10, ANIMATION_DURATION, Microsoft.Maui.Easing.CubicInOut, ( d, v ) =>
            {
                m_BackColor = BackgroundColor;
                m_BorderColor = Stroke != null ? Stroke.ToColor() : Microsoft.Maui.Graphics.Colors.Transparent;
            } );
        }
        protected override void OnPropertyChanged( string? propertyName = null )
        {
            base.OnPropertyChanged( propertyName );

            // When disabled, the whole border drops to 0.5 opacity and the label is set to 0.95,
            // and the colors animate to the default set. When re-enabled with the pointer over the
            // button, the hover colors return; otherwise the colors stay at the default set
            // already reached. For example, disabling while hovered fades to the defaults, and if
            // the pointer then leaves, re-enabling starts no animation.
            if( propertyName == nameof( IsEnabled ) )
            {
                Opacity = IsEnabled ? 1 : 0.5f;
                m_Label.Opacity = IsEnabled ? 1 : 0.95f;
                if( IsEnabled == false )
                {
                    ExecuteExitAnimation( this, new Microsoft.Maui.Controls.PointerEventArgs() );
                }
                else if( m_bHovered )
                {
                    ExecuteEnterAnimation( this, new Microsoft.Maui.Controls.PointerEventArgs() );
                }
            }
            else if( propertyName == nameof( Text ) )
            {
                m_Label.Text = Text;
            }
            else if( propertyName == nameof( FontFamily ) )
            {
                m_Label.FontFamily = FontFamily;
            }
            else if( propertyName == nameof( FontStyle ) )
            {
                m_Label.Style = FontStyle;
                // Applying the style can change the label's font. When the label's FontFamily then
                // equals this one literal name, its padding becomes 5 left, 5 top, 5 right and 0
                // bottom, replacing the constructor's padding.
                if( m_Label.FontFamily == "Bahnschrift" )
                    m_Label.Padding = new Microsoft.Maui.Thickness( 5, 5, 5, 0 );
            }
        }

        #region properties
        /// <summary>
        /// Gets or sets the command to invoke when this button is pressed.
        /// </summary>
        public ICommand? Command
        {
            get
            {
                // The stored value is checked to be an ICommand or null before it is cast.
                HMDebug.Verify( GetValue( CommandProperty ) is ICommand || GetValue( CommandProperty ) == null );
                return (ICommand?)GetValue( CommandProperty );
            }

            set
            {
                SetValue( CommandProperty, value );
            }
        }

        /// <summary>
        /// Gets or sets a parameter to be passed to the Command property.
        /// </summary>
        public object? CommandParameter
        {
            get
            {
                return GetValue( CommandParameterProperty );
            }

            set
            {
                SetValue( CommandParameterProperty, value );
            }
        }

        /// <summary>
        /// Gets or sets the Default Background Color property. This is a bindable property.
        /// </summary>
        public Microsoft.Maui.Graphics.Color DefaultBackgroundColor
        {
            get
            {
                HMDebug.Verify( GetValue( DefaultBackgroundColorProperty ) is Microsoft.Maui.Graphics.Color );
                return (Microsoft.Maui.Graphics.Color)GetValue( DefaultBackgroundColorProperty );
            }

            set
            {
                SetValue( DefaultBackgroundColorProperty, value );
            }
        }

        /// <summary>
        /// Gets or sets the Default Border Color property. This is a bindable property.
        /// </summary>
        public Microsoft.Maui.Graphics.Color DefaultBorderColor
        {
            get
            {
                HMDebug.Verify( GetValue( DefaultBorderColorProperty ) is Microsoft.Maui.Graphics.Color );
                return (Microsoft.Maui.Graphics.Color)GetValue( DefaultBorderColorProperty );
            }

            set
            {
                SetValue( DefaultBorderColorProperty, value );
            }
        }

        /// <summary>
        /// Gets or sets the Background Color property for when this button is on hover. This is a bindable property.
        /// </summary>
        public Microsoft.Maui.Graphics.Color HoverBackgroundColor
        {
            get
            {
                HMDebug.Verify( GetValue( HoverBackgroundColorProperty ) is Microsoft.Maui.Graphics.Color );
                return (Microsoft.Maui.Graphics.Color)GetValue( HoverBackgroundColorProperty );
            }

            set
            {
                SetValue( HoverBackgroundColorProperty, value );
            }
        }

        /// <summary>
        /// Gets or sets the Border Color property for when this button is on hover. This is a bindable property.
        /// </summary>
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

        /// <summary>
        /// Gets or sets the Background Color property for when this button is pressed. This is a bindable property.
        /// </summary>
        public Microsoft.Maui.Graphics.Color PressBackgroundColor
        {
            get
            {
                HMDebug.Verify( GetValue( PressBackgroundColorProperty ) is Microsoft.Maui.Graphics.Color );
                return (Microsoft.Maui.Graphics.Color)GetValue( PressBackgroundColorProperty );
            }

            set
            {
                SetValue( PressBackgroundColorProperty, value );
            }
        }

        /// <summary>
        /// Gets or sets the Border Color property for when this button is pressed. This is a bindable property.
        /// </summary>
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
        /// Gets or sets text label FontStyle property. This is a bindable property.
        /// </summary>
        public Microsoft.Maui.Controls.Style? FontStyle
        {
            get
            {
                HMDebug.Verify( GetValue( FontStyleProperty ) is Microsoft.Maui.Controls.Style );
                return (Microsoft.Maui.Controls.Style)GetValue( FontStyleProperty );
            }

            set
            {
                SetValue( FontStyleProperty, value );
            }
        }

        /// <summary>
        /// Forwarded to the label's FontFamily by OnPropertyChanged.
        /// </summary>
        public string? FontFamily
        {
            get
            {
                HMDebug.Verify( GetValue( FontFamilyProperty ) is string );
                return (string?)GetValue( FontFamilyProperty );
            }

            set
            {
                SetValue( FontFamilyProperty, value );
            }
        }

        /// <summary>
        /// Gets or sets the text label Text property. This is a bindable property.
        /// </summary>
        public string? Text
        {
            get
            {
                HMDebug.Verify( GetValue( TextProperty ) is string );
                return (string?)GetValue( TextProperty );
            }

            set
            {
                SetValue( TextProperty, value );
            }
        }
        #endregion
        #region events
        /// <summary>
        /// Clicked follows a tap while enabled and is raised before Command executes. Pressed comes
        /// from the pointer-pressed recognizer.
        /// </summary>
        public event EventHandler? Clicked;
        public event EventHandler? Pressed;
        /// <summary>
        /// Entered and Exited are raised by the enter and exit animation methods. They therefore
        /// also fire on tap release and on IsEnabled changes, but only while loaded.
        /// </summary>
        public event EventHandler? Entered;
        public event EventHandler? Exited;
        #endregion
    }
}
