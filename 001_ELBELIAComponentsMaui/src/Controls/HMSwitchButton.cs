/*
 * Draws a toggle switch on its own canvas: a rounded track with a one-unit border, and a
 * pill-shaped knob whose bounds live in m_CircleRect. Draw paints only the cached m_ colour
 * fields, which follow the bindable colours and are tweened towards the hover colours while the
 * pointer is over the view. A pointer press widens the knob and sets m_bPressed. A tap made while
 * that flag is set flips IsToggle. That change raises Toggled, slides the knob through Toggle and
 * runs Command; pointer exit clears the flag and shrinks the knob again.
 */
using System.Windows.Input;

using ELBELIA.Components.Maui.Extensions;
using ELBELIA.Components.Maui.Interfaces;
using ELBELIA.Debug;
using IElement = ELBELIA.Components.Maui.Interfaces.IElement;

namespace ELBELIA.Components.Maui.Controls;

public class HMSwitchButton : GraphicsView, IDrawable, ISwitchButton, IElement
{
	#region constructors
	public HMSwitchButton()
	{
		// The view is its own drawable, so every Invalidate call comes back to Draw below.
		Drawable = this;
		// Size and load both rebuild m_CircleRect, because Width and Height are not usable until
		// layout has run.
		SizeChanged += OnSizeChanged;
		Loaded += OnLoaded;

		var pointerGestureRecognizer = new PointerGestureRecognizer();
		pointerGestureRecognizer.PointerEntered += OnPointerEntered;
		pointerGestureRecognizer.PointerPressed += OnPointerPressed;
		pointerGestureRecognizer.PointerExited += OnPointerExited;

		var tapGestureRecognizer = new TapGestureRecognizer();
		tapGestureRecognizer.Tapped += OnTapped;

		GestureRecognizers.Add( tapGestureRecognizer );
		GestureRecognizers.Add( pointerGestureRecognizer );

		// Draw never reads the bindable colours directly, so the caches must start from their
		// defaults.
		m_OnColor			= OnColor;
		m_OffColor			= OffColor;
		m_OnBackColor		= OnBackColor;
		m_OffBackColor		= OffBackColor;
		m_OnBorderColor		= OnBorderColor;
		m_OffBorderColor	= OffBorderColor;

		// Grows the knob from its resting width W/2 - 2*Space by up to W/5; with W=50 and
		// Space=2.5 it grows from 20 to 30. When on, X is recomputed so the right edge stays at W
		// - Space (30 wide gives X=17.5); when off, X is kept and the knob grows to the right.
		m_ZoomInCircleAnimation = new Animation( value => {
			m_CircleRect.Width	= (float)( value * Width / 5.0f ) + Width / 2.0f - Space * 2.0f;
			m_CircleRect.X		= IsToggle ? Width - m_CircleRect.Width - Space : m_CircleRect.X;
			Invalidate();
		}, 0.0, 1.0 );

		m_ZoomOutCircleAnimation = new Animation( value => {
			m_CircleRect.Width	= (float)( value * Width / 5.0f ) + Width / 2.0f - Space * 2.0f;
			m_CircleRect.X		= IsToggle ? Width - m_CircleRect.Width - Space : m_CircleRect.X;
			Invalidate();
		}, 1.0, 0.0 );

		// Both child animations span the whole run: one shrinks the knob from its pressed width
		// back to rest, the other slides X from Space to W - Space - width (2.5 to 27.5 for W=50,
		// width 20). Only the X child calls Invalidate.
		var switchToOnAnimation = new Animation();
		switchToOnAnimation.Add( 0.0, 1.0, new Animation( value => {
			m_CircleRect.Width = (float)( value * Width / 5.0f ) + Width / 2.0f - Space * 2.0f;
		}, 1.0, 0.0 ) );

		switchToOnAnimation.Add( 0.0, 1.0, new Animation( value => {
			m_CircleRect.X = (float)( value * ( Width - Space * 2.0f - m_CircleRect.Width ) ) + Space;
			m_CircleRect.Y = Space;
			Invalidate();
		} ) );

		m_SwitchToOnAnimation = switchToOnAnimation;

		// Same as the on animation but with X running from 1 to 0, so the knob slides from the
		// right edge back to Space.
		var switchToOffAnimation = new Animation();
		switchToOffAnimation.Add( 0.0, 1.0, new Animation( value => {
			m_CircleRect.Width = (float)( value * Width / 5.0f ) + Width / 2.0f - Space * 2.0f;
		}, 1.0, 0.0 ) );

		switchToOffAnimation.Add( 0.0, 1.0, new Animation( value => {
			m_CircleRect.X = (float)( value * ( Width - Space * 2.0f - m_CircleRect.Width ) ) + Space;
			m_CircleRect.Y = Space;
			Invalidate();
		}, 1.0, 0.0 ) );

		m_SwitchToOffAnimation = switchToOffAnimation;
	}
	#endregion
	#region computed properties
	public Color OnBorderColor
	{
		get	{
			HMDebug.Verify( GetValue( OnBorderColorProperty ) is Color );
			return (Color)GetValue( OnBorderColorProperty );
		}
		set => SetValue( OnBorderColorProperty, value );
	}

	public Color OnHoverBorderColor
	{
		get	{
			HMDebug.Verify( GetValue( OnHoverBorderColorProperty ) is Color );
			return (Color)GetValue( OnHoverBorderColorProperty );
		}
		set => SetValue( OnHoverBorderColorProperty, value );
	}

	public Color OffBorderColor
	{
		get	{
			HMDebug.Verify( GetValue( OffBorderColorProperty ) is Color );
			return (Color)GetValue( OffBorderColorProperty );
		}
		set => SetValue( OffBorderColorProperty, value );
	}

	public Color OffHoverBorderColor
	{
		get	{
			HMDebug.Verify( GetValue( OffHoverBorderColorProperty ) is Color );
			return (Color)GetValue( OffHoverBorderColorProperty );
		}
		set => SetValue( OffHoverBorderColorProperty, value );
	}

	public float Space
	{
		get	{
			HMDebug.Verify( GetValue( SpaceProperty ) is float );
			return (float)GetValue( SpaceProperty );
		}
		set => SetValue( SpaceProperty, value );
	}

	public bool CanToggle
	{
		get	{
			HMDebug.Verify( GetValue( CanToggleProperty ) is bool );
			return (bool)GetValue( CanToggleProperty );
		}
		set => SetValue( CanToggleProperty, value );
	}

	public bool IsToggle
	{
		get	{
			HMDebug.Verify( GetValue( IsToggleProperty ) is bool );
			return (bool)GetValue( IsToggleProperty );
		}
		set => SetValue( IsToggleProperty, value );
	}

	public Color OnBackColor
	{
		get	{
			HMDebug.Verify( GetValue( OnBackColorProperty ) is Color );
			return (Color)GetValue( OnBackColorProperty );
		}
		set => SetValue( OnBackColorProperty, value );
	}

	public Color OnBackHilightedColor
	{
		get	{
			HMDebug.Verify( GetValue( OnBackHilightedColorProperty ) is Color );
			return (Color)GetValue( OnBackHilightedColorProperty );
		}
		set => SetValue( OnBackHilightedColorProperty, value );
	}

	public Color OffBackColor
	{
		get	{
			HMDebug.Verify( GetValue( OffBackColorProperty ) is Color );
			return (Color)GetValue( OffBackColorProperty );
		}
		set => SetValue( OffBackColorProperty, value );
	}

	public Color OffBackHilightedColor
	{
		get	{
			HMDebug.Verify( GetValue( OffBackHilightedColorProperty ) is Color );
			return (Color)GetValue( OffBackHilightedColorProperty );
		}
		set => SetValue( OffBackHilightedColorProperty, value );
	}

	public Color OnColor
	{
		get	{
			HMDebug.Verify( GetValue( OnColorProperty ) is Color );
			return (Color)GetValue( OnColorProperty );
		}
		set => SetValue( OnColorProperty, value );
	}

	public Color OnHilightedColor
	{
		get	{
			HMDebug.Verify( GetValue( OnHilightedColorProperty ) is Color );
			return (Color)GetValue( OnHilightedColorProperty );
		}
		set => SetValue( OnHilightedColorProperty, value );
	}

	public Color OffColor
	{
		get	{
			HMDebug.Verify( GetValue( OffColorProperty ) is Color );
			return (Color)GetValue( OffColorProperty );
		}
		set => SetValue( OffColorProperty, value );
	}

	public Color OffHilightedColor
	{
		get	{
			HMDebug.Verify( GetValue( OffHilightedColorProperty ) is Color );
			return (Color)GetValue( OffHilightedColorProperty );
		}
		set => SetValue( OffHilightedColorProperty, value );
	}

	public ICommand? Command
	{
		get	{
			HMDebug.Verify( GetValue( CommandProperty ) is ICommand ||
							GetValue( CommandProperty ) == null );
			return (ICommand?)GetValue( CommandProperty );
		}
		set => SetValue( CommandProperty, value );
	}

	public object? CommandParameter
	{
		get	{
			return GetValue( CommandParameterProperty );
		}
		set => SetValue( CommandParameterProperty, value );
	}
	#endregion
	#region events
	public Action?										Clicked;
	public event EventHandler<ToggledEventArgs>?		ToggleTapped;
	public event EventHandler<ToggledEventArgs>?		Toggled;
	#endregion
	#region methods
	/// <summary>
	/// Before the view is loaded this does nothing; OnLoaded then places the knob directly through
	/// RefreshCircleRect. Reset lets the stored animation be committed again. The commit uses a 16
	/// ms tick over 100 ms.
	/// </summary>
	protected virtual void Toggle()
	{
		if( !IsLoaded )
		{
			return;
		}
		if( IsToggle )
		{
			m_SwitchToOnAnimation.Reset();
			m_SwitchToOnAnimation.Commit( this, "SwitchStateOn", 16, 100 );
		}
		else
		{
			m_SwitchToOffAnimation.Reset();
			m_SwitchToOffAnimation.Commit( this, "SwitchStateOff", 16, 100 );
		}
	}

	/// <summary>
	/// Clicked fires on every tap, even when CanToggle is false. The state flips only when a
	/// pointer press came first, so a tap without m_bPressed set changes nothing.
	/// </summary>
	protected virtual void OnTapped( object? sender, TappedEventArgs e )
	{
		Clicked?.Invoke();

		if( !CanToggle )
		{
			return;
		}

		if( m_bPressed )
		{
			// Stops the zoom-in so it does not keep resizing the knob while the slide animation
			// runs.
			this.AbortAnimation( "ZoomInCircle" );
			m_bPressed = false;
			IsToggle = !IsToggle;
			InvalidateTapped();
		}
	}

	/// <summary>
	/// ToggleTapped is raised only for user taps. Toggled is raised for every IsToggle change,
	/// including changes from bindings and code.
	/// </summary>
	protected void InvalidateTapped()
	{
		ToggleTapped?.Invoke( this, new ToggledEventArgs( IsToggle ) );
	}

	void OnPointerEntered( object? sender, PointerEventArgs e )
	{
		if( !CanToggle )
		{
			return;
		}

		// Tweens the cached colours towards their hover values over 200 ms.
		CreateColorAnimation( true ).Commit( this, "EnterAnimation", 16, 200 );
	}

	void OnPointerPressed( object? sender, PointerEventArgs e )
	{
		if( !CanToggle )
		{
			return;
		}

		// The flag guards against restarting the zoom while the press is still held.
		if( !m_bPressed )
		{
			m_bPressed = true;
			m_ZoomInCircleAnimation.Reset();
			m_ZoomInCircleAnimation?.Commit( this, "ZoomInCircle", 16, 50 );
		}
	}

	void OnPointerExited( object? sender, PointerEventArgs e )
	{
		if( !CanToggle )
		{
			return;
		}

		// Leaving the view cancels a pending press, so a later tap will not toggle until the
		// pointer is pressed again.
		if( m_bPressed )
		{
			m_bPressed = false;
			m_ZoomOutCircleAnimation.Reset();
			m_ZoomOutCircleAnimation?.Commit( this, "ZoomOutCircle", 16, 50 );
		}
		CreateColorAnimation( false ).Commit( this, "ExitAnimation", 16, 200 );
	}
	#endregion
	#region fields
	/// <summary>
	/// Knob bounds in view coordinates, written by RefreshCircleRect and by the animations, and
	/// read by Draw.
	/// </summary>
	protected Rect			m_CircleRect;

	protected	bool			m_bPressed;
	readonly	Animation		m_SwitchToOnAnimation;
	readonly	Animation		m_SwitchToOffAnimation;
	readonly	Animation		m_ZoomInCircleAnimation;
	readonly	Animation		m_ZoomOutCircleAnimation;

	/// <summary>
	/// These caches are what Draw paints. During hover tweens they hold values between the base and
	/// hover colours.
	/// </summary>
	protected Color			m_OnColor;
	protected Color			m_OffColor;
	protected Color			m_OnBackColor;
	protected Color			m_OffBackColor;
	protected Color			m_OnBorderColor;
	protected Color			m_OffBorderColor;
	#endregion
	#region IDrawable
	/// <summary>
	/// Uses dirtyRect as the track bounds with a corner radius of Width/4. The border is inset by
	/// half a unit so the 1-unit stroke stays inside the bounds. The knob radius of Height/2 gives
	/// it round ends.
	/// </summary>
	public virtual void Draw( ICanvas canvas, RectF dirtyRect )
	{
		canvas.FillColor	= IsToggle ? m_OnBackColor : m_OffBackColor;
		canvas.FillRoundedRectangle( dirtyRect, Width / 4.0f );
		canvas.StrokeColor	= IsToggle ? m_OnBorderColor : m_OffBorderColor;
		canvas.StrokeSize	= 1;
		canvas.DrawRoundedRectangle( dirtyRect.X + 0.5f, dirtyRect.Y + 0.5f, dirtyRect.Width - 1.0f, dirtyRect.Height - 1.0f, (float)( Width / 4.0f ) );
		canvas.FillColor	= IsToggle ? m_OnColor : m_OffColor;
		canvas.FillRoundedRectangle( m_CircleRect, m_CircleRect.Height / 2.0f );
	}
	#endregion
	#region IElement
	protected override void OnPropertyChanged( string? propertyName )
	{
		base.OnPropertyChanged( propertyName );
		if( propertyName == "IsToggle" )
		{
			if( Command != null )
			{
				// The command receives CommandParameter when set, otherwise the new boxed IsToggle
				// value.
				object parameter = CommandParameter ?? IsToggle;
				if( Command.CanExecute( parameter ) )
				{
					Command.Execute( parameter );
				}
			}
		}
		else if( propertyName == "IsEnabled" )
		{
			// A disabled switch is drawn at half opacity.
			Opacity = IsEnabled ? 1.0f : 0.5f;
		}
		else if( propertyName == "OnColor" || propertyName == "OffColor"
		|| propertyName == "OnBackColor" || propertyName == "OffBackColor"
		|| propertyName == "OnBorderColor" || propertyName == "OffBorderColor" )
		{
			// All six caches are recopied from the bindable values, which discards any hover tween
			// in progress. The hover and highlighted colours are not listed here, because
			// CreateColorAnimation reads them only when an animation is built.
			m_OnColor			= OnColor;
			m_OffColor			= OffColor;
			m_OnBackColor		= OnBackColor;
			m_OffBackColor		= OffBackColor;
			m_OnBorderColor		= OnBorderColor;
			m_OffBorderColor	= OffBorderColor;
			Invalidate();
		}
	}

	/// <summary>
	/// Only redraws from the current caches; it does not recopy the colours.
	/// </summary>
	public void OnPropertyChanged()
	{
		Invalidate();
	}
	#endregion
	#region private methods
	void OnSizeChanged( object? sender, EventArgs e )
	{
		RefreshCircleRect();
	}

	void OnLoaded( object? pSender, EventArgs e )
	{
		RefreshCircleRect();
	}

	/// <summary>
	/// Each child tweens one cached colour from its current value to the hover or base target with
	/// CubicInOut easing, so an interrupted tween continues from where it stopped. Only the last
	/// child calls Invalidate, and that one call per tick redraws for all six.
	/// </summary>
	Animation CreateColorAnimation( bool bHover )
	{
		var animation = new Animation();
		animation.Add( 0.0, 1.0, m_OnColor.AnimationColorTo( bHover ? OnHilightedColor : OnColor, Easing.CubicInOut, value => m_OnColor = value ) );
		animation.Add( 0.0, 1.0, m_OffColor.AnimationColorTo( bHover ? OffHilightedColor : OffColor, Easing.CubicInOut, value => m_OffColor = value ) );
		animation.Add( 0.0, 1.0, m_OnBackColor.AnimationColorTo( bHover ? OnBackHilightedColor : OnBackColor, Easing.CubicInOut, value => m_OnBackColor = value ) );
		animation.Add( 0.0, 1.0, m_OnBorderColor.AnimationColorTo( bHover ? OnHoverBorderColor : OnBorderColor, Easing.CubicInOut, value => m_OnBorderColor = value ) );
		animation.Add( 0.0, 1.0, m_OffBorderColor.AnimationColorTo( bHover ? OffHoverBorderColor : OffBorderColor, Easing.CubicInOut, value => m_OffBorderColor = value ) );
		animation.Add( 0.0, 1.0, m_OffBackColor.AnimationColorTo( bHover ? OffBackHilightedColor : OffBackColor, Easing.CubicInOut, value => { m_OffBackColor = value; Invalidate(); } ) );
		return animation;
	}

	void RefreshCircleRect()
	{
		// When on, X = W/2 + Space, so the right edge lands at W - Space; with W=50 and Space=2.5
		// this gives X=27.5, width 20 and height H-5.
		m_CircleRect = new Rect( IsToggle ? Width + Space - Width / 2.0 : Space, Space, Width / 2.0f - Space * 2.0f, Height - Space * 2.0f );

		// Before layout, or when Space is too large for the size, the width or height is not
		// positive. The knob then collapses to an empty rect and nothing is redrawn.
		if( m_CircleRect.Width <= 0
		|| m_CircleRect.Height <= 0 )
		{
			m_CircleRect = Rect.Zero;
		}
		else
		{
			Invalidate();
		}
	}
	#endregion
	#region static members
	public static readonly	BindableProperty	OnBorderColorProperty				= IElement.CreateProperty( "OnBorderColor",			typeof( Color ),	typeof( HMSwitchButton ),	Colors.Transparent );
	public static readonly	BindableProperty	OnHoverBorderColorProperty			= IElement.CreateProperty( "OnHoverBorderColor",	typeof( Color ),	typeof( HMSwitchButton ),	Color.FromRgba( "#8862FF" ) );
	public static readonly	BindableProperty	OffBorderColorProperty				= IElement.CreateProperty( "OffBorderColor",		typeof( Color ),	typeof( HMSwitchButton ),	Color.FromRgba( "#8380B280" ) );
	public static readonly	BindableProperty	OffHoverBorderColorProperty			= IElement.CreateProperty( "OffHoverBorderColor",	typeof( Color ),	typeof( HMSwitchButton ),	Color.FromRgba( "#8380B2" ) );

	/// <summary>
	/// Changing Space recomputes the knob at once, since the padding enters both its position and
	/// its size.
	/// </summary>
	public static readonly	BindableProperty	SpaceProperty						= BindableProperty.Create(	"Space",
																														typeof( float ),
																														typeof( HMSwitchButton ),
																														2.5f,
																														propertyChanged:
																															( bindable, oldValue, newValue ) => {
																																HMDebug.Verify( bindable is HMSwitchButton );
																																( (HMSwitchButton)bindable ).RefreshCircleRect();
																															} );

	public static readonly	BindableProperty	CanToggleProperty					= BindableProperty.Create(	"CanToggle",
																														typeof( bool ),
																														typeof( HMSwitchButton ),
																														true,
																														BindingMode.TwoWay );

	/// <summary>
	/// Two-way, so user taps write back to the bound source. The callback raises Toggled with the
	/// new value, then starts the slide animation.
	/// </summary>
	public static readonly	BindableProperty	IsToggleProperty					= BindableProperty.Create(	"IsToggle",
																														typeof( bool ),
																														typeof( HMSwitchButton ),
																														false,
																														BindingMode.TwoWay,
																														propertyChanged:
																															( bindable, oldValue, newValue ) => {
																																HMDebug.Verify( bindable is HMSwitchButton );
																																( (HMSwitchButton)bindable ).Toggled?.Invoke( bindable, new ToggledEventArgs( (bool)newValue ) );
																																( (HMSwitchButton)bindable ).Toggle();
																															} );

	/// <summary>
	/// These reuse the BindableProperty instances declared on ISwitchButton, so both names refer to
	/// the same property.
	/// </summary>
	public static readonly	BindableProperty	OnBackColorProperty					= ISwitchButton.OnBackColorProperty;
	public static readonly	BindableProperty	OnBackHilightedColorProperty		= ISwitchButton.OnBackHilightedColorProperty;

	public static readonly	BindableProperty	OffBackColorProperty				= ISwitchButton.OffBackColorProperty;
	public static readonly	BindableProperty	OffBackHilightedColorProperty		= ISwitchButton.OffBackHilightedColorProperty;

	public static readonly	BindableProperty	OnColorProperty						=ISwitchButton.OnColorProperty;
	public static readonly	BindableProperty	OnHilightedColorProperty			= ISwitchButton.OnHilightedColorProperty;

	public static readonly	BindableProperty	OffColorProperty					= ISwitchButton.OffColorProperty;
	public static readonly	BindableProperty	OffHilightedColorProperty			= ISwitchButton.OffHilightedColorProperty;

	/// <summary>
	/// Command and its parameter reuse the ICommandElement properties in the same way.
	/// </summary>
	public static readonly	BindableProperty	CommandProperty						= ICommandElement.CommandProperty;
	public static readonly	BindableProperty	CommandParameterProperty			= ICommandElement.CommandParameterProperty;
	#endregion
}
