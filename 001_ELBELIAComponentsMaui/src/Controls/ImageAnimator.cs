/*
 * Spins an HMImage by stepping its Rotation from a dispatcher timer while Run is true. Start saves
 * the current opacity, input transparency and angle, dims the view to RUNNING_OPACITY, makes it
 * ignore input and starts the timer. Stop halts the timer and restores the saved values, including
 * the starting angle. Speed and Direction are read on each tick, and FrameRate is also read when
 * the timer is created; changing any of them while running replaces the timer. Taps are raised as
 * Clicked only while the view is not input transparent.
 */
using System;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Dispatching;
using ELBELIA.Debug;

namespace ELBELIA.Components.Maui.Controls
{
	public sealed class ImageAnimator : HMImage
	{
		/// <summary>
		/// The opacity shown while spinning. Stop restores whatever opacity was in place before
		/// Start.
		/// </summary>
		private const double RUNNING_OPACITY = 0.5;
		public event EventHandler				Clicked;

		/// <summary>
		/// Milliseconds for one full turn. 0 is treated as 1 ms by GetEffectiveRotationDurationMS.
		/// </summary>
		public static readonly BindableProperty SpeedProperty 			= BindableProperty.Create(
																					nameof(Speed),
																					typeof(uint),
																					typeof(ImageAnimator),
																					(uint) 1000,
																					BindingMode.OneWay,
																					propertyChanged: OnAnimationPropertyChanged);

		/// <summary>
		/// Timer ticks per second. Values below 1 are treated as 1.
		/// </summary>
		public static readonly BindableProperty FrameRateProperty 		= BindableProperty.Create(
																					nameof(FrameRate),
																					typeof(double),
																					typeof(ImageAnimator),
																					(double) 60.0,
																					BindingMode.OneWay,
																					propertyChanged: OnAnimationPropertyChanged );

		/// <summary>
		/// Setting Run starts or stops spinning at once, even before the view is loaded. OnLoaded
		/// also starts it when Run is already true.
		/// </summary>
		public static readonly BindableProperty RunProperty 			= BindableProperty.Create(
																					nameof(Run),
																					typeof(bool),
																					typeof(ImageAnimator),
																					false,
																					BindingMode.OneWay,
																					propertyChanged: OnRunChanged );

		/// <summary>
		/// CLOCKWISE adds degrees on each tick; any other value subtracts them.
		/// </summary>
		public static readonly BindableProperty DirectionProperty 		= BindableProperty.Create(
																					nameof(Direction),
																					typeof(ImageRotationDirection),
																					typeof(ImageAnimator),
																					ImageRotationDirection.CLOCKWISE,
																					BindingMode.OneWay,
																					propertyChanged: OnAnimationPropertyChanged );

		private IDispatcherTimer								m_pTimer;
		private readonly TapGestureRecognizer					m_pTapGestureRecognizer = new ();
		/// <summary>
		/// Guards Start and Stop against repeated calls, and tells property changes whether the
		/// timer must be rebuilt.
		/// </summary>
		private	bool											m_bIsRunning;
		private double											m_CurrentAngle;
		/// <summary>
		/// The Rotation before Start. Stop returns to it, so the image ends at the angle where it
		/// began spinning.
		/// </summary>
		private double											m_InitialAngle;
		private double											m_PreviousOpacity = 1.0;
		private bool											m_bPreviousInputTransparent;

		public uint Speed
		{
			get
			{
				HMDebug.Verify( GetValue( SpeedProperty ) is uint );
				return (uint) GetValue( SpeedProperty );
			}
			set
			{
				SetValue( SpeedProperty, value );
			}
		}

		public double FrameRate
		{
			get
			{
				HMDebug.Verify( GetValue( FrameRateProperty ) is double );
				return (double) GetValue( FrameRateProperty );
			}
			set
			{
				SetValue( FrameRateProperty, value );
			}
		}

		public bool Run
		{
			get
			{
				HMDebug.Verify( GetValue( RunProperty ) is bool );
				return (bool) GetValue( RunProperty );
			}
			set
			{
				SetValue( RunProperty, value );
			}
		}

		public ImageRotationDirection Direction
		{
			get
			{
				HMDebug.Verify( GetValue( DirectionProperty ) is ImageRotationDirection );
				return (ImageRotationDirection) GetValue( DirectionProperty );
			}
			set
			{
				SetValue( DirectionProperty, value );
			}
		}

		public ImageAnimator()
		{
			Loaded		+= OnLoaded;
			Unloaded	+= OnUnloaded;
		}

		/// <summary>
		/// The tap recognizer is added on each load and removed in OnUnloaded, so it is present
		/// once per loaded period. Start returns early if Run already started spinning before the
		/// load.
		/// </summary>
		private void OnLoaded( object pSender, EventArgs e )
		{
			m_pTapGestureRecognizer.Tapped	+= OnTapped;
			this.GestureRecognizers.Add( m_pTapGestureRecognizer );

			if( Run )
				Start();
		}

		/// <summary>
		/// Stopping restores opacity, input and rotation. Run stays true, so the next load starts
		/// spinning again.
		/// </summary>
		private void OnUnloaded( object pSender, EventArgs args )
		{
			Stop();

			m_pTapGestureRecognizer.Tapped	-= OnTapped;
			this.GestureRecognizers.Remove( m_pTapGestureRecognizer );
		}

		private static void OnRunChanged( BindableObject bindable, object oldValue, object newValue )
		{
			HMDebug.Verify( bindable is ImageAnimator );
			HMDebug.Verify( newValue is bool );

			var pImageAnimator = (ImageAnimator) bindable;

			if( (bool) newValue )
			{
				pImageAnimator.Start();
			}
			else
			{
				pImageAnimator.Stop();
			}
		}

		/// <summary>
		/// Only a running animator is rebuilt; otherwise the new values are picked up by the next
		/// Start.
		/// </summary>
		private static void OnAnimationPropertyChanged( BindableObject bindable, object oldValue, object newValue )
		{
			HMDebug.Verify( bindable is ImageAnimator );
			var pImageAnimator = (ImageAnimator) bindable;

			if( pImageAnimator.m_bIsRunning )
				pImageAnimator.RestartTimer();
		}

		/// <summary>
		/// Stopping before starting keeps two timers from ticking at once.
		/// </summary>
		private void RestartTimer()
		{
			StopTimer();
			StartTimer();
		}

		private void Start()
		{
			if( m_bIsRunning )
				return;

			// These values are saved before Opacity and InputTransparent change; otherwise Stop
			// would restore the running values.
			m_PreviousOpacity			= Opacity;
			m_bPreviousInputTransparent	= InputTransparent;
			m_InitialAngle				= Rotation;
			m_CurrentAngle				= m_InitialAngle;
	
			Opacity						= RUNNING_OPACITY;
			InputTransparent			= true;

			// The animator is marked running before StartTimer. If no dispatcher is found, it
			// counts as running with no timer until Stop.
			m_bIsRunning				= true;

			StartTimer();
		}

		private void Stop()
		{
			if( m_bIsRunning == false )
				return;

			StopTimer();
			m_bIsRunning				= false;

			// Resume from the angle we began to run
			m_CurrentAngle				= m_InitialAngle;
			Rotation					= m_InitialAngle;

			Opacity						= m_PreviousOpacity;
			InputTransparent			= m_bPreviousInputTransparent;
		}

		private void StartTimer()
		{
			// Falls back to the application dispatcher when the view has none of its own.
			var dispatcher 				= Dispatcher ?? Application.Current?.Dispatcher;
			if( dispatcher == null )
				return;

			m_pTimer					= dispatcher.CreateTimer();
			// FrameRate 60 gives an interval of 1/60 s, about 16.7 ms. The clamp keeps the divisor
			// at 1 or more.
			m_pTimer.Interval			= TimeSpan.FromSeconds( 1.0 / GetEffectiveFrameRate() );
			m_pTimer.Tick				+= OnTick;
			m_pTimer.Start();
		}

		private void StopTimer()
		{
			if( m_pTimer == null )
				return;

			m_pTimer.Stop();
			m_pTimer.Tick -= OnTick;
			m_pTimer = null;
		}

		private void OnTick( object pSender, EventArgs e )
		{
			double directionMultiplier = Direction == ImageRotationDirection.CLOCKWISE ? 1.0 : -1.0;
			// Degrees per tick = 360 / (ticks per second × seconds per turn). Speed 1000 and
			// FrameRate 60 give 360 / 60 = 6 degrees, so one turn takes 60 ticks, about one
			// second.
			double degreesPerFrame = 360.0 / (GetEffectiveFrameRate() * (GetEffectiveRotationDurationMS() / 1000.0));
			// C# % keeps the sign of the dividend, so a counter-clockwise step from 0 gives -6.
			// Adding 360 turns it into 354, which keeps the angle in [0, 360).
			m_CurrentAngle = (m_CurrentAngle + directionMultiplier * degreesPerFrame) % 360.0;
			if( m_CurrentAngle < 0.0 )
				m_CurrentAngle += 360.0;

			Rotation = m_CurrentAngle;
		}

		private double GetEffectiveFrameRate()
		{
			return FrameRate > 1.0 ? FrameRate : 1.0;
		}

		private double GetEffectiveRotationDurationMS()
		{
			return Speed > 0u ? Speed : 1.0;
		}

		/// <summary>
		/// Start sets InputTransparent, so taps raise no Clicked while the image is spinning.
		/// </summary>
		private void OnTapped( object pSender, TappedEventArgs e )
		{
			if( InputTransparent == false )
				Clicked?.Invoke( this, e );
		}

	}
}
