/*
 * Hosts a base-station overlay. QBaseStation creates a 360 by 360 native window and an SUIWindow
 * rooted at OverlayWindow. Its SProductOnline state starts IPC feature clients for one device and
 * passes almost every product or overlay notification to OverlayWindow.Interface through
 * CallMethod. OverlayWindow switches between SEnabled and SDisabled, which both implement
 * IOperation and mostly push the same data into Content, but only SEnabled calls Content.Show
 * after visible changes. Content owns scaling, placement and a show, fade and hide cycle driven by
 * a duration timer, while ContentView picks which child view is placed. Monitor changes and size,
 * position or monitor updates all end in RefreshMonitorList, which recomputes the scale and moves
 * the window.
 */
using QESUI;
using QEIPC;
using static QECommon.UtilPath;
using static QECommon.Feature.IOverlayControlListened;
using QECommon;
using static QESUI.SUIPlacer;
using QuantumControl.Extensions;
using QECommon.Feature;
using System.Security.Cryptography;
using System.Xml.Linq;
using QuantumControl.Features;
using FeatureRoute;
using static FeatureRoute.FRBSControlFeature;
using Client = QEIPC.Client;

namespace QuantumControl.Products
{
	/// <summary>
	/// Owns the native OSC window and the SUIWindow drawn into it. The two are created together in
	/// OnCreate and torn down in reverse order in OnDestroy. The nested SProductOnline state
	/// reaches the window through Class.m_Window.
	/// </summary>
	public class QBaseStation : SUIClass<QBaseStation>
	{
		/// <summary>
		/// Initial native window size. Content's scale and move math uses a literal 360 as the
		/// unscaled overlay edge, which matches these two values.
		/// </summary>
		private const int							DEFAULT_WINDOW_WIDTH = 360;
		private const int							DEFAULT_WINDOW_HEIGHT = 360;
		/// <summary>
		/// Upper bound for overlay size times monitor scale in Content.UpdateWindowScale. For
		/// example, size 3.0 on a monitor with scale 2.0 gives 6.0, which is clamped to 4.5 before
		/// the screen-fit check runs.
		/// </summary>
		private const float							MAX_SCALE = 4.5f;

		/// <summary>
		/// Platform window that the SUIWindow renders into. It has to exist before m_Window.Create,
		/// because its handle is passed there.
		/// </summary>
		private readonly QEMISC.OSCWindow			m_NativeWindow = new QEMISC.OSCWindow();
		private readonly SUIWindow					m_Window = new SUIWindow();

		/// <summary>
		/// Creates the native window at (0,0) with the default size, then binds the SUIWindow to
		/// that handle with OverlayWindow as the root object. If binding fails, the native window
		/// is destroyed again and false is returned, so a failed create leaves neither window
		/// behind.
		/// </summary>
		protected override bool OnCreate()
		{
			QEDebug.Log.Info( "QBaseStation OnCreate " );

			if (!m_NativeWindow.Create( 0, 0, DEFAULT_WINDOW_WIDTH, DEFAULT_WINDOW_HEIGHT ))
			{
				QEDebug.Log.Error( "Create OSC Window failed." );
				return false;
			}

			if (!m_Window.Create( Engine, m_NativeWindow.GetHandle(), OverlayWindow.ID ))
			{
				QEDebug.Log.Error( "engine show window failed." );
				m_NativeWindow.Destory();
				return false;
			}
			// Makes the SUIWindow visible. What is actually drawn is then decided by
			// OverlayWindow's enabled state and by Content's fade states, which call Window.Show
			// themselves.
			m_Window.Show();
			QEDebug.Log.Info( "QBaseStation OnCreate Done " );
			return true;
		}

		/// <summary>
		/// Reverse of creation order: the SUIWindow bound to the native handle goes first, then the
		/// native window itself.
		/// </summary>
		protected override void OnDestroy()
		{
			m_Window.Destroy();
			m_NativeWindow.Destory();
		}

		/// <summary>
		/// Replaces the window's dynamic text with the map for the given language code.
		/// SProductOnline.OnEnter performs the same switch once at startup, using the code read
		/// from the profile.
		/// </summary>
		public void SwitchLanguage( String LanguageCode )
		{
			m_Window.SwitchDynamicText( MultilingualUtils.GetDynamicTextMap( LanguageCode ).ToArray() );
		}

		/// <summary>
		/// Active while one device is online. OnEnter picks the display language and starts the
		/// product and control feature clients. The listener callbacks below turn product and
		/// overlay notifications into calls on OverlayWindow.Interface, each deferred through
		/// CallMethod. Offline and disconnect notifications move the machine to the finish states
		/// SProductOffline and SIPCDisconnected.
		/// </summary>
		private class SProductOnline : SUIConstructState<SProductOnline, CONSTRUCT_PARAM >, 
			QECommon.Feature.OSCProductFeature.IOSCProductListened, QECommon.Feature.IOverlayIndicationListened, QECommon.Feature.IOverlayControlListened
		{

			/// <summary>
			/// Profile reader used only inside OnEnter to load the saved language. After a
			/// successful read it is stopped again and the property is unregistered.
			/// </summary>
			private readonly QEService.DeviceProfile m_Profile = new QEService.DeviceProfile();
			/// <summary>
			/// Language property bound to m_Profile during OnEnter. It is registered with the
			/// default code before the profile starts.
			/// </summary>
			private readonly CurrentLanguageCodeProp m_CurrentLanguageCodeProp = new CurrentLanguageCodeProp();

			/// <summary>
			/// Assigned in OnEnter after a successful Start and cleared in OnLeave. OnEnter
			/// verifies it is null on entry, so entering again without leaving trips that check.
			/// </summary>
			private		QECommon.Feature.OSCProductFeature.Client	m_pProductFeature;
			/// <summary>
			/// Created in OnEnter and registered on the product client's IPC handle. Its
			/// OverlayHiden method is the callback handed to the overlay for the end of a timed
			/// display.
			/// </summary>
			private		QECommon.Feature.OSCControlFeature.Client	m_pControlFeature;

			/// <summary>
			/// Language used when Client.ini cannot be read. It is also the value first registered
			/// on the language property.
			/// </summary>
			const string DEFAULT_LANGUAGE_CODE = "en";

			/// <summary>
			/// Preconditions: a parameter is present, DeviceID is non-empty, and no feature clients
			/// are left over. The steps run in order: resolve the language, apply the dynamic text,
			/// start the product client on the given IPC client, register the control client on the
			/// product client's IPC handle, then hook the overlay-hidden callback. A failed product
			/// start returns false before any control client exists.
			/// </summary>
			protected override bool OnEnter( in CONSTRUCT_PARAM? pParam )
			{
				QEDebug.QE.Verify( pParam != null );
				QEDebug.QE.Verify( m_pProductFeature == null );
				QEDebug.QE.Verify( m_pControlFeature == null );
				QEDebug.QE.Verify( !String.IsNullOrEmpty( pParam.Value.DeviceID ) );
				String CurLanguageCode = DEFAULT_LANGUAGE_CODE;
				// The default is registered before Start. After a successful read, the property's
				// current value replaces it. Otherwise CurLanguageCode stays at the default.
				m_CurrentLanguageCodeProp.Register( m_Profile, CurLanguageCode );
				// The profile file is Client.ini in the application data folder.
				bool bReadLanguageSuccess = m_Profile.Start( Path.Combine( GetAppDataFolder(), "Client.ini" ) );
				// On a failed read the language remains the default code. The profile is only
				// stopped and the property unregistered on the success path.
				if (bReadLanguageSuccess)
				{
					CurLanguageCode = m_CurrentLanguageCodeProp.Get();
					m_CurrentLanguageCodeProp.Unregister();
					m_Profile.Stop();
				}
				// Applies the resolved language to the window before either feature client is
				// started.
				Class.m_Window.SwitchDynamicText( MultilingualUtils.GetDynamicTextMap( CurLanguageCode ).ToArray() );

				m_pProductFeature = new QECommon.Feature.OSCProductFeature.Client( pParam.Value.DeviceID, this );
				// On failure the reference is cleared and the DeviceID is logged. OnEnter then
				// returns false without creating the control client.
				if (!m_pProductFeature.Start( pParam.Value.IPCClient ))
				{
					QEDebug.Log.Error( "OSCQ950Feature start failed. DeviceID:"+ pParam.Value.DeviceID );
					m_pProductFeature = null;
					return false;
				}

				m_pControlFeature = new QECommon.Feature.OSCControlFeature.Client( this );
				// Registration uses the product client's IPC handle, so it follows the successful
				// Start above.
				m_pControlFeature.Register( m_pProductFeature.IPCHandle );

				// Hands the control client's OverlayHiden method to the root OverlayWindow, which
				// passes it on to Content. Content invokes it when SShow's display timer fires.
				// The call is wrapped in CallMethod like every other window access in this state.
				CallMethod( () => {
					Class.m_Window.GetRootObject<OverlayWindow>().RegisterOverlayHiden( m_pControlFeature.OverlayHiden );
				} );
				return true;
			}

			/// <summary>
			/// Undoes OnEnter in reverse order. The overlay-hidden callback is unhooked first, so
			/// Content drops its reference to the control client before that client is
			/// unregistered. The product client is stopped last.
			/// </summary>
			protected override void OnLeave()
			{
				QEDebug.QE.Verify( m_pProductFeature != null );
				QEDebug.QE.Verify( m_pControlFeature != null );
				CallMethod( Class.m_Window.GetRootObject<OverlayWindow>().UnregisterOverlayHiden );
				m_pControlFeature.Unregister();
				m_pProductFeature.Stop();
				m_pProductFeature = null;
			}

			/// <summary>
			/// Each callback copies its in parameter into a local, because C# lambdas cannot
			/// capture in, ref or out parameters. The deferred CallMethod delegate uses that copy.
			/// Here the enable flag selects OverlayWindow's SEnabled or SDisabled state.
			/// </summary>
			public void OnEnableChanged( in OVERLAY_ENABLE value )
			{
				OVERLAY_ENABLE enable = value;
				CallMethod( () => {
					Class.m_Window.GetRootObject<OverlayWindow>().Enable( in enable );
				} );
			}

			/// <summary>
			/// Leaves this state for the finish state SProductOffline, which has no behaviour of
			/// its own.
			/// </summary>
			public void OnProductOffline()
			{
				QEDebug.Log.Info("IOSCProductListened.OnProductOffline()");
				this.Enter(SProductOffline.ID);
			}

			/// <summary>
			/// Leaves this state for the finish state SIPCDisconnected when the IPC service
			/// connection is lost.
			/// </summary>
			public void OnServiceDisconnected()
			{
				QEDebug.Log.Info("IOSCProductListened.OnServiceDisconnected()");
				this.Enter(SIPCDisconnected.ID);
			}

			/// <summary>
			/// Content only stores the size. It takes effect in the next scale computation, which
			/// SEnabled and SDisabled trigger at once through RefreshMonitorList.
			/// </summary>
			public void OnOverlaySizeChanged( in OVERLAY_SIZE value )
			{
				OVERLAY_SIZE size = value;
				CallMethod( () => { Class.m_Window.GetRootObject<OverlayWindow>().Interface.SetSize( in size ); } );
			}

			/// <summary>
			/// Opacity is passed through Content to the page animator, the error tips view and the
			/// status view alike.
			/// </summary>
			public void OnOpacityChanged( in OVERLAY_OPACITY value )
			{
				OVERLAY_OPACITY opacity = value;
				CallMethod( () => { Class.m_Window.GetRootObject<OverlayWindow>().Interface.SetOpacity( in opacity ); } );
			}

			/// <summary>
			/// Duration sets how long SShow keeps the overlay before fading out. Content multiplies
			/// the value by 1000 before using it as the timer interval.
			/// </summary>
			public void OnDurationChanged( in OVERLAY_DURATION value )
			{
				OVERLAY_DURATION duration = value;
				CallMethod( () => { Class.m_Window.GetRootObject<OverlayWindow>().Interface.SetDuration( in duration ); } );
			}

			/// <summary>
			/// Position chooses one of the nine anchor cases in Content.MoveOverlayWindow. The
			/// window is moved right away by RefreshMonitorList.
			/// </summary>
			public void OnPositionChanged( in OVERLAY_POSITION value )
			{
				OVERLAY_POSITION pos = value;
				CallMethod( () => { Class.m_Window.GetRootObject<OverlayWindow>().Interface.MoveWindow( in pos ); } );
			}

			/// <summary>
			/// Only the frame's Name is used later. It chooses which monitor from the listener's
			/// list RefreshMonitorList lays the overlay out on.
			/// </summary>
			public void OnFrameChanged( in OVERLAY_FRAME value )
			{
				OVERLAY_FRAME frame = value;
				CallMethod( () => { Class.m_Window.GetRootObject<OverlayWindow>().Interface.SwitchMonitor( in frame ); } );
			}
			/// <summary>
			/// Content selection notifications are accepted but produce no overlay change.
			/// </summary>
			public void OnContentSelChanged( in OVERLAY_CONTENT value )
			{
			}

			/// <summary>
			/// The provider type travels with every per-product value, so the overlay updates only
			/// that product's controls.
			/// </summary>
			public void OnGameChatBalanceChanged( in PRODUCT_VOICE_BALANCE value )
			{
				Byte level = value.Value;
				BSControlProviderType providerType = value.ProviderType;
				CallMethod( () => { Class.m_Window.GetRootObject<OverlayWindow>().Interface.SetGameChatBalance( providerType, in level ); } );
			}

			/// <summary>
			/// Volume arrives as a float and is turned into an integer percentage in
			/// ContentView.SetMicVolume.
			/// </summary>
			public void OnMicVolumeChanged( in PRODUCT_VOLUME value )
			{
				Single level = value.Volume;
				BSControlProviderType providerType = value.ProviderType;
				CallMethod( () => { Class.m_Window.GetRootObject<OverlayWindow>().Interface.SetMicVolume( providerType, in level ); } );
			}

			/// <summary>
			/// The raw mute byte is converted to a Boolean with BYTE.Convert before it is deferred.
			/// </summary>
			public void OnMicMuteStatusChanged( in PRODUCT_MUTE value )
			{
				Boolean bMuted = BYTE.Convert( value.Value );
				BSControlProviderType providerType = value.ProviderType;
				CallMethod( () => { Class.m_Window.GetRootObject<OverlayWindow>().Interface.SetMicMute( providerType, in bMuted ); } );
			}

			/// <summary>
			/// Same conversion as the microphone mute, targeting the render (playback) mute
			/// control.
			/// </summary>
			public void OnRenderMuteStatusChanged( in PRODUCT_MUTE value )
			{
				Boolean bMuted = BYTE.Convert( value.Value );
				BSControlProviderType providerType = value.ProviderType;
				CallMethod( () => { Class.m_Window.GetRootObject<OverlayWindow>().Interface.SetRenderMute( providerType, in bMuted ); } );
			}

			/// <summary>
			/// Render volume goes through ContentView's float-to-integer conversion to both the
			/// page animator and the status view.
			/// </summary>
			public void OnRenderVolumeChanged( in PRODUCT_VOLUME value )
			{
				Single level = value.Volume;
				BSControlProviderType providerType = value.ProviderType;
				CallMethod( () => { Class.m_Window.GetRootObject<OverlayWindow>().Interface.SetRenderVolume( providerType, in level ); } );
			}

			/// <summary>
			/// Sidetone level is passed as a byte, unchanged, to the page animator.
			/// </summary>
			public void OnSidetoneChanged( in PRODUCT_SIDETONE value )
			{
				Byte level = value.Value;
				BSControlProviderType providerType = value.ProviderType;
				CallMethod( () => { Class.m_Window.GetRootObject<OverlayWindow>().Interface.SetSidetone( providerType, in level ); } );
			}

			/// <summary>
			/// The whole equalizer structure is copied so the deferred call sees its name and data
			/// as they were at notification time.
			/// </summary>
			public void OnEqualizerChanged( in OVERLAY_EQUALIZER value )
			{
				OVERLAY_EQUALIZER equalizer = value;
				BSControlProviderType providerType = value.ProviderType;
				CallMethod( () => { Class.m_Window.GetRootObject<OverlayWindow>().Interface.SetEqualizer( providerType, in equalizer ); } );
			}

			/// <summary>
			/// Same handling as the output equalizer, routed to the microphone equalizer setter.
			/// </summary>
			public void OnMicEqualizerChanged( in OVERLAY_EQUALIZER value )
			{
				OVERLAY_EQUALIZER equalizer = value;
				BSControlProviderType providerType = value.ProviderType;
				CallMethod( () => { Class.m_Window.GetRootObject<OverlayWindow>().Interface.SetMicEqualizer( providerType, in equalizer ); } );
			}

			/// <summary>
			/// Spatial sound mode is forwarded as the raw HID mode value.
			/// </summary>
			public void OnSpatialSoundModeChanged( in SPATIAL_SOUND_MODE value )
			{
				HIDV3SpatialSoundMode mode = value.Mode;
				BSControlProviderType providerType = value.ProviderType;
				CallMethod( () => { Class.m_Window.GetRootObject<OverlayWindow>().Interface.SetSpatialSoundMode( providerType, in mode ); } );
			}

			/// <summary>
			/// ANC and ambient-awareness notifications share one ambient control. True maps to
			/// ANC_ON here and false maps to OFF, so whichever of the two callbacks arrives last
			/// sets the displayed state.
			/// </summary>
			public void OnANCChanged( in PRODUCT_AMBIENT value )
			{
				Boolean bEnabled = BYTE.Convert( value.Value );
				BSControlProviderType providerType = value.ProviderType;
				CallMethod( () => { Class.m_Window.GetRootObject<OverlayWindow>().Interface.SetAmbientSoundControl( providerType, bEnabled ? AmbientSoundControlState.ANC_ON : AmbientSoundControlState.OFF ); } );
			}

			/// <summary>
			/// Same mapping as ANC, but true gives AA_ON. A false AA notification therefore
			/// displays OFF even if ANC had been shown as on.
			/// </summary>
			public void OnAAChanged( in PRODUCT_AMBIENT value )
			{
				Boolean bEnabled = BYTE.Convert( value.Value );
				BSControlProviderType providerType = value.ProviderType;
				CallMethod( () => { Class.m_Window.GetRootObject<OverlayWindow>().Interface.SetAmbientSoundControl( providerType, bEnabled ? AmbientSoundControlState.AA_ON : AmbientSoundControlState.OFF ); } );
			}

			/// <summary>
			/// The booster flag is converted from its byte form and passed to the page animator's
			/// switch.
			/// </summary>
			public void OnFootstepBoosterChanged( in PRODUCT_FOOTSTEP_BOOSTER value )
			{
				Boolean bEnabled = BYTE.Convert( value.Value );
				BSControlProviderType providerType = value.ProviderType;
				CallMethod( () => { Class.m_Window.GetRootObject<OverlayWindow>().Interface.FootstepBoosterSwitch( providerType, in bEnabled ); } );
			}

			/// <summary>
			/// A battery percentage from 1 to 10 makes Content switch to the status page and show
			/// the overlay. This happens even while SDisabled is active.
			/// </summary>
			public void OnBatteryStatusChanged( in BATTERY_STATUS value )
			{
				BATTERY_STATUS status = value;
				BSControlProviderType providerType = value.ProviderType;
				CallMethod( () => { Class.m_Window.GetRootObject<OverlayWindow>().Interface.SetBatteryStatus( providerType, in status ); } );
			}
			/// <summary>
			/// Audio-voice balance is passed as a byte level, like the game-chat balance above.
			/// </summary>
			public void OnAudioVoiceBalanceChanged( in PRODUCT_VOICE_BALANCE value )
			{
				Byte level = value.Value;
				BSControlProviderType providerType = value.ProviderType;
				CallMethod( () => { Class.m_Window.GetRootObject<OverlayWindow>().Interface.SetAudioVoiceBalance( providerType, in level ); } );
			}
			/// <summary>
			/// The polar pattern value is forwarded together with its provider type.
			/// </summary>
			public void OnPolarPatternChanged( in PRODUCT_POLAR_PATTERN value )
			{
				POLAR_PATTERN polarPattern = value.Value;
				BSControlProviderType providerType = value.ProviderType;
				CallMethod( () => { Class.m_Window.GetRootObject<OverlayWindow>().Interface.SetPolarPattern( providerType, in polarPattern ); } );
			}
			/// <summary>
			/// Page requests pass through SEnabled's CLASSIC-mode provider filter before they reach
			/// ContentView.
			/// </summary>
			public void OnPageShowChanged( in OVERLAY_PAGE_SHOW value )
			{
				OVERLAY_PAGE_SHOW pageInfo = value;
				CallMethod( () => { Class.m_Window.GetRootObject<OverlayWindow>().Interface.ShowPage( in pageInfo ); } );
			}

			/// <summary>
			/// Feature selection reaches the page animator. SEnabled also shows the overlay
			/// afterwards.
			/// </summary>
			public void OnFetureSelectionChanged( in FEATURE_SELECTION value )
			{
				FEATURE_SELECTION featureValue = value;
				CallMethod( () => { Class.m_Window.GetRootObject<OverlayWindow>().Interface.FetureSelection( in featureValue ); } );
			}

			/// <summary>
			/// Radial item lists only update the animator and never show the overlay.
			/// </summary>
			public void OnRadialItemsChanged( in RADIAL_ITEMS value )
			{
				RADIAL_ITEMS items = value;
				CallMethod( () => { Class.m_Window.GetRootObject<OverlayWindow>().Interface.RadialItems( in items ); } );
			}

			/// <summary>
			/// The mode is stored twice further down: in OverlayWindow for OnFeatureExcute and in
			/// ContentView for Reset.
			/// </summary>
			public void OnControlModeChanged( in CONTROL_MODE value )
			{
				CONTROL_MODE mode = value;
				CallMethod( () => { Class.m_Window.GetRootObject<OverlayWindow>().Interface.ControlModeChange( in mode ); } );
			}
			/// <summary>
			/// Updates the ready state of every provider at once. Content logs each entry before
			/// forwarding.
			/// </summary>
			public void OnBSProvidersChanged( in BS_PROVIDERS value )
			{
				BS_PROVIDERS providers = value;
				CallMethod( () => { Class.m_Window.GetRootObject<OverlayWindow>().Interface.UpdateProductsState( in providers ); } );
			}

			/// <summary>
			/// Applies one status in a fixed order: volume, color, readiness, then the page. The
			/// page is ERROR when the product is not online and STATUS otherwise. In SEnabled the
			/// page switch also shows the overlay, so putting it last means the overlay appears
			/// with volume and color already updated.
			/// </summary>
			public void OnProductStatusChanged( in PRODUCT_STATUS value )
			{
				BSControlProviderType providerType = value.ProviderType;
				Single volume = value.Volume;
				Boolean bProductReady = BYTE.Convert( value.Online );
				Byte colorID = value.ColorID;
				QEDebug.Log.Info( $"Product status changed, product:{providerType}  ready:{bProductReady}, volume:{volume}, colorID:{colorID}" );

				CallMethod( () => {
					Class.m_Window.GetRootObject<OverlayWindow>().Interface.SetRenderVolume( providerType, in volume );
					Class.m_Window.GetRootObject<OverlayWindow>().Interface.SetProductColor( providerType, in colorID );
					Class.m_Window.GetRootObject<OverlayWindow>().Interface.UpdateProductState( providerType, bProductReady );
					Class.m_Window.GetRootObject<OverlayWindow>().Interface.SwitchPage( bProductReady ? ViewType.STATUS : ViewType.ERROR, providerType );
				} );
			}
			/// <summary>
			/// The payload is ignored. An invalid feature selection only triggers the alert, which
			/// SDisabled drops.
			/// </summary>
			public void OnInvalidFeatureChanged( in FEATURE_SELECTION value )
			{
				CallMethod( () => { Class.m_Window.GetRootObject<OverlayWindow>().Interface.TriggerAlert(); } );
			}

			/// <summary>
			/// The pointer travels with its provider type. SEnabled shows the overlay after moving
			/// it.
			/// </summary>
			public void OnFeaturePointerChanged( in FEATURE_SELECTION value )
			{
				FEATURE_SELECTION pointerValue = value;
				BSControlProviderType providerType = value.ProviderType;
				CallMethod( () => { Class.m_Window.GetRootObject<OverlayWindow>().Interface.FeaturePointer( providerType, in pointerValue ); } );
			}

			/// <summary>
			/// A plain volume change uses the same render-volume path as the volume inside a full
			/// status update.
			/// </summary>
			public void OnProductVolumeChanged( in PRODUCT_VOLUME value )
			{
				QEDebug.Log.Info( $"Product volume changed, product:{value.ProviderType}  volume:{value.Volume}" );
				Single volume = value.Volume;
				BSControlProviderType providerType = value.ProviderType;
				CallMethod( () => { Class.m_Window.GetRootObject<OverlayWindow>().Interface.SetRenderVolume( providerType, in volume ); } );
			}

			/// <summary>
			/// Color is forwarded as a byte ID and only reaches the status view.
			/// </summary>
			public void OnProductColorChanged( in PRODUCT_COLOR value )
			{
				QEDebug.Log.Info( $"Product color changed, product:{value.ProviderType}  colorID:{value.Value}" );
				Byte colorID = value.Value;
				BSControlProviderType providerType = value.ProviderType;
				CallMethod( () => { Class.m_Window.GetRootObject<OverlayWindow>().Interface.SetProductColor( providerType, in colorID ); } );
			}

			/// <summary>
			/// The availability of a single feature for one product is passed to the page animator.
			/// </summary>
			public void OnFeatureAvailabilityChanged( in PRODUCT_FEATURE_STATE value )
			{
				BSControlProviderType providerType = value.ProviderType;
				FEATURE_STATE featureState = value.FeatureState;
				CallMethod( () => { Class.m_Window.GetRootObject<OverlayWindow>().Interface.UpdateFeatureState( providerType, in featureState ); } );
			}

			/// <summary>
			/// Association notices are shown in SEnabled and dropped entirely in SDisabled.
			/// </summary>
			public void OnFeatureAssociationChanged( in FEATURE_ASSOCIATION value )
			{
				FEATURE_ASSOCIATION association = value;
				CallMethod( () => { Class.m_Window.GetRootObject<OverlayWindow>().Interface.AssociationNotify( in association ); } );
			}
			/// <summary>
			/// Executed-feature notices update the animator. SEnabled shows the overlay for them
			/// only in RADIAL mode.
			/// </summary>
			public void OnFeatureExcuteChanged( in FEATURE_EXCUTE value )
			{
				FEATURE_EXCUTE excuteValue = value;
				CallMethod( () => { Class.m_Window.GetRootObject<OverlayWindow>().Interface.OnFeatureExcute( in excuteValue ); } );
			}
			/// <summary>
			/// Paired-product info feeds the battery view: level, charging flag, and whether the
			/// battery view is placed at all.
			/// </summary>
			public void OnPairedProductInfoChanged( in PAIRED_PRODUCT_INFO value )
			{
				PAIRED_PRODUCT_INFO info = value;
				CallMethod( () => { Class.m_Window.GetRootObject<OverlayWindow>().Interface.OnPairedProductInfo( in info ); } );
			}

		}

		/// <summary>
		/// Finish state entered when the product goes offline. It has no behaviour of its own.
		/// </summary>
		private class SProductOffline : SUIFinishState<SProductOffline, EmptyParam>
		{
		}

		/// <summary>
		/// Finish state entered when the IPC service disconnects.
		/// </summary>
		private class SIPCDisconnected : SUIFinishState<SIPCDisconnected, EmptyParam>
		{
		}


		/// <summary>
		/// Chooses what ContentView places. ERROR and STATUS select the error tips and status
		/// views, PAGE_MENU selects the page animator, and NONE places nothing.
		/// </summary>
		public enum ViewType
		{
			NONE,
			ERROR,
			STATUS,
			PAGE_MENU
		};

		/// <summary>
		/// Argument for SProductOnline.OnEnter: the IPC client the product feature starts on, and
		/// the device ID, which must be non-empty.
		/// </summary>
		public struct CONSTRUCT_PARAM
		{
			public Client	IPCClient;
			public String	DeviceID;
		}

		/// <summary>
		/// Operations that OverlayWindow exposes through Interface. SEnabled and SDisabled each
		/// implement all of them, so the same call from SProductOnline behaves according to whether
		/// the overlay is enabled.
		/// </summary>
		public interface IOperation
		{
			void SetSize( in OVERLAY_SIZE value );
			void SetOpacity( in OVERLAY_OPACITY value );
			void SetDuration( in OVERLAY_DURATION value );
			void MoveWindow( in OVERLAY_POSITION value );
			void SwitchMonitor( in OVERLAY_FRAME value );
			void SwitchPage( ViewType value, BSControlProviderType type );
			void SetBatteryStatus( BSControlProviderType type, in BATTERY_STATUS value );
			void ShowPage( in OVERLAY_PAGE_SHOW value );
			void FetureSelection( in FEATURE_SELECTION value );
			void RadialItems( in RADIAL_ITEMS value );
			void UpdateProductsState( in BS_PROVIDERS value );
			void UpdateProductState( BSControlProviderType type, Boolean bReady );
			void UpdateFeatureState( BSControlProviderType type, in FEATURE_STATE value );
			void TriggerAlert();
			void ControlModeChange( in CONTROL_MODE value );
			void FeaturePointer( BSControlProviderType type, in FEATURE_SELECTION value );
			void AssociationNotify( in FEATURE_ASSOCIATION value );
			void OnFeatureExcute( in FEATURE_EXCUTE value );
			void OnPairedProductInfo( in PAIRED_PRODUCT_INFO value );

			void SetGameChatBalance( BSControlProviderType type, in Byte value );
			void SetMicVolume( BSControlProviderType type, in Single value );
			void SetMicMute( BSControlProviderType type, in Boolean value );
			void FootstepBoosterSwitch( BSControlProviderType type, in Boolean value );
			void SetRenderVolume( BSControlProviderType type, in Single value );
			void SetRenderMute( BSControlProviderType type, in Boolean value );
			void SetSidetone( BSControlProviderType type, in Byte value );
			void SetEqualizer( BSControlProviderType type, in OVERLAY_EQUALIZER value );
			void SetMicEqualizer( BSControlProviderType type, in OVERLAY_EQUALIZER value );
			void SetSpatialSoundMode( BSControlProviderType type, in HIDV3SpatialSoundMode value );
			void SetAmbientSoundControl( BSControlProviderType type, in AmbientSoundControlState value );
			void SetAudioVoiceBalance( BSControlProviderType type, in Byte value );
			void SetPolarPattern( BSControlProviderType type, in POLAR_PATTERN value );
			void SetProductColor( BSControlProviderType type, in Byte value );
			
		}

		/// <summary>
		/// Show and Hide requests for Content. SShow, SFadeIn, SHide and SFadeOut each implement
		/// them differently, so a request becomes a fade, a restart or nothing depending on which
		/// of them handles it.
		/// </summary>
		public interface IStateOperation
		{
			void Show();
			void Hide();
		}


		/// <summary>
		/// Root object of the SUIWindow. It owns Content and a monitor listener, keeps the locator
		/// that places Content in the window, and switches between SEnabled and SDisabled on
		/// Enable.
		/// </summary>
		public class OverlayWindow : SUIInterfaceClass<OverlayWindow, IOperation>
		{
			/// <summary>
			/// Created in OnCreate. Each state operation checks it before use.
			/// </summary>
			private Content? m_pContentView;
			/// <summary>
			/// Locator assigned in SEnabled or SDisabled OnEnter. RefreshMonitorList writes the
			/// computed scale into it, so an enable state must have been entered before a monitor
			/// refresh.
			/// </summary>
			private SUILocator? m_pContent;
			/// <summary>
			/// Reports monitor changes by calling RefreshMonitorList, and supplies the monitor list
			/// that function reads.
			/// </summary>
			private readonly QEMISC.OSCMonitorListener m_Monitor = new QEMISC.OSCMonitorListener();
			/// <summary>
			/// Last control mode seen. Only SEnabled.OnFeatureExcute reads it, to show the overlay
			/// in RADIAL mode.
			/// </summary>
			private BSControlMode m_CurrentMode = BSControlMode.CLASSIC;

			/// <summary>
			/// Creates Content first, then the monitor listener with RefreshMonitorList as its
			/// callback. If the listener fails, Content is destroyed again and false is returned.
			/// </summary>
			protected override bool OnCreate()
			{
				m_pContentView = Window.CreateObject<Content>( Content.ID );
				if (m_pContentView == null)
				{
					QEDebug.Log.Error( "Failed to create base station overlay content view." );
					return false;
				}

				if (!m_Monitor.Create( RefreshMonitorList ))
				{
					QEDebug.Log.Error( "Failed to create base station overlay monitor." );
					Window.DestroyObject( m_pContentView );
					return false;
				}

				return true;
			}

			/// <summary>
			/// The listener is destroyed before the Content its callback writes into.
			/// </summary>
			protected override void OnDestroy()
			{
				QEDebug.QE.Verify( m_pContentView != null );
				m_Monitor.Destroy();
				Window.DestroyObject( m_pContentView );
				m_pContentView = null;
			}

			/// <summary>
			/// Recomputes scale and position. Content picks the monitor whose name matches the
			/// current frame, or the first one. The locator takes the resulting scale, and the
			/// window is moved within that monitor. A null monitor list leaves everything
			/// unchanged. Called by the monitor listener and after size, position or monitor
			/// changes in SEnabled and SDisabled.
			/// </summary>
			private void RefreshMonitorList()
			{
				List<QEMISC.MONITOR>? monitorList = m_Monitor.GetMonitors();
				if (monitorList == null)
				{
					return;
				}

				// Logs each monitor's geometry and scale.
				foreach (QEMISC.MONITOR monitor in monitorList)
				{
					QEDebug.Log.Info( $"pMonitorList, name:{monitor.Name}  x:{monitor.Frame.Origin.X}  y:{monitor.Frame.Origin.Y}  width:{monitor.Frame.Size.Width}  height:{monitor.Frame.Size.Height}  scale:{monitor.Scale}" );
				}

				// m_pContent only exists once Enable has entered SEnabled or SDisabled.
				QEDebug.QE.Verify( m_pContentView != null );
				QEDebug.QE.Verify( m_pContent != null );
				// The scale must be computed before the move, because MoveOverlayWindow reads the
				// window scale that UpdateWindowScale stores.
				float scale = m_pContentView.UpdateWindowScale( monitorList, out int x, out int y, out uint screenWidth, out uint screenHeight );
				m_pContent.Scale = scale;
				m_pContentView.MoveOverlayWindow( x, y, screenWidth, screenHeight );
			}

			/// <summary>
			/// A true flag enters SEnabled and a false flag enters SDisabled. Each entry builds a
			/// fresh content locator.
			/// </summary>
			public void Enable( in OVERLAY_ENABLE value )
			{
				if (value.Enable)
				{
					Enter( SEnabled.ID );
				}
				else
				{
					Enter( SDisabled.ID );
				}
			}

			/// <summary>
			/// Does nothing before Content exists. Otherwise Content keeps the action for SShow's
			/// timer.
			/// </summary>
			public void RegisterOverlayHiden( Action onOverlayHiden )
			{
				if (m_pContentView != null)
				{
					m_pContentView.RegisterOverlayHiden( onOverlayHiden );
				}
			}

			/// <summary>
			/// Clears Content's stored action so the timer no longer invokes it.
			/// </summary>
			public void UnregisterOverlayHiden()
			{
				if (m_pContentView != null)
				{
					m_pContentView.UnregisterOverlayHiden();
				}
			}

			/// <summary>
			/// Placement, scaling and timed visibility of the overlay. It stores size, position,
			/// monitor frame and duration from IOperation calls, owns a ContentView, and cycles
			/// through SShow, SFadeIn, SHide and SFadeOut.
			/// </summary>
			public class Content : SUIInterfaceClass<Content, IStateOperation>
			{
				/// <summary>
				/// Holds the error tips, battery, status and page animator views. In SIdle it
				/// places the view chosen by m_ViewType, plus the battery view when enabled.
				/// Setters return quietly when their target view is missing.
				/// </summary>
				public class ContentView : SUIClass<ContentView>
				{
					/// <summary>
					/// NONE until a page is switched. GetShowView returns null for it, and SIdle
					/// then places nothing.
					/// </summary>
					private ViewType m_ViewType = ViewType.NONE;
					/// <summary>
					/// Set from the paired product's online flag. It starts false, so the battery
					/// view is only placed after BatteryEnabled(true).
					/// </summary>
					private bool m_bBatteryEnabled;
					private Views.SErrorTipsView? m_pErrorTipsView;
					private Views.SBattery? m_pBattery;
					private Views.SStatusView? m_pStatusView;
					private Views.PageAnimator? m_pPageAnimator;
					/// <summary>
					/// Copy of the control mode, read only by Reset.
					/// </summary>
					private BSControlMode m_ControlMode;

					/// <summary>
					/// Creates the four child views in a fixed order. Any failure logs and returns
					/// false.
					/// </summary>
					protected override bool OnCreate()
					{
						m_pErrorTipsView = Window.CreateObject<Views.SErrorTipsView>( Views.SErrorTipsView.ID );
						if (m_pErrorTipsView == null)
						{
							QEDebug.Log.Error( "Failed to create error tips view." );
							return false;
						}

						m_pBattery = Window.CreateObject<Views.SBattery>( Views.SBattery.ID );
						if (m_pBattery == null)
						{
							QEDebug.Log.Error( "Failed to create battery view." );
							return false;
						}

						m_pStatusView = Window.CreateObject<Views.SStatusView>( Views.SStatusView.ID );
						if (m_pStatusView == null)
						{
							QEDebug.Log.Error( "Failed to create status view." );
							return false;
						}

						m_pPageAnimator = Window.CreateObject<Views.PageAnimator>( Views.PageAnimator.ID );
						if (m_pPageAnimator == null)
						{
							QEDebug.Log.Error( "Failed to create page animator view." );
							return false;
						}

						m_ViewType = ViewType.NONE;
						return true;
					}

					/// <summary>
					/// Destroys the child views in reverse creation order, skipping any that were
					/// never created.
					/// </summary>
					protected override void OnDestroy()
					{
						if (m_pPageAnimator != null)
						{
							Window.DestroyObject( m_pPageAnimator );
						}
						if (m_pStatusView != null)
						{
							Window.DestroyObject( m_pStatusView );
						}
						if (m_pBattery != null)
						{
							Window.DestroyObject( m_pBattery );
						}
						if (m_pErrorTipsView != null)
						{
							Window.DestroyObject( m_pErrorTipsView );
						}
					}

					/// <summary>
					/// Called from SHide. It clears association notices and, only in RADIAL mode,
					/// resets the animator's view.
					/// </summary>
					public void Reset()
					{
						if (m_pPageAnimator != null)
						{
							m_pPageAnimator.ResetAssociationNotify();
							if (m_ControlMode == BSControlMode.RADIAL)
							{
								m_pPageAnimator.ResetView();
							}
						}
					}

					/// <summary>
					/// Re-entering SIdle rebuilds the locators for the current view type. The show
					/// and fade states call this right before taking the graph resource.
					/// </summary>
					public void Update()
					{
						Enter( SIdle.ID );
					}

					/// <summary>
					/// Storing the flag and re-entering SIdle adds or removes the battery layer
					/// right away.
					/// </summary>
					public void BatteryEnabled( Boolean bEnabled )
					{
						m_bBatteryEnabled = bEnabled;
						Enter( SIdle.ID );
					}

					/// <summary>
					/// Only the battery view's stored level changes. Whether it is placed is
					/// decided by BatteryEnabled.
					/// </summary>
					public void SetBatteryLevel( Byte level )
					{
						if (m_pBattery == null)
						{
							return;
						}

						m_pBattery.SetLevel( level );
					}

					/// <summary>
					/// The charging flag is passed straight to the battery view, if it exists.
					/// </summary>
					public void SetCharging( Boolean isCharging )
					{
						if (m_pBattery == null)
						{
							return;
						}

						m_pBattery.SetCharging( isCharging );
					}

					/// <summary>
					/// Opacity is applied to all three page views independently. A missing view is
					/// skipped.
					/// </summary>
					public void SetOpacity( in OVERLAY_OPACITY value )
					{
						if (m_pPageAnimator != null)
						{
							m_pPageAnimator.SetOpacity( in value );
						}
						if (m_pErrorTipsView != null)
						{
							m_pErrorTipsView.SetOpacity( in value );
						}
						if (m_pStatusView != null)
						{
							m_pStatusView.SetOpacity( in value );
						}
					}

					/// <summary>
					/// RADIAL with SELECTION builds a FEATURE_SELECTION from the page's feature,
					/// provider and index, applies it, and opens the primary menu. Otherwise only a
					/// CONFIG page with a real provider and a feature other than NONE updates the
					/// animator and opens the secondary menu for the page's mode. Any other
					/// combination changes nothing. m_ViewType becomes PAGE_MENU only when the
					/// animator exists.
					/// </summary>
					public void ShowPage( in OVERLAY_PAGE_SHOW value )
					{
						if (value.Mode == BSControlMode.RADIAL && value.PageMode == PageShowMode.SELECTION)
						{
							FEATURE_SELECTION info = new FEATURE_SELECTION
							{
								Feature = value.Feature,
								ProviderType = value.ProviderType,
								Index = value.Index
							};
							this.FetureSelection( in info );
							if (m_pPageAnimator != null)
							{
								m_ViewType = ViewType.PAGE_MENU;
								m_pPageAnimator.SwitchToPrimaryMenuView();
							}
						}
						else
						{
							if (value.PageMode == PageShowMode.CONFIG && value.ProviderType != BSControlProviderType.TYPE_EMPTY && value.Feature != BSControlFeature.NONE)
							{
								if (m_pPageAnimator != null)
								{
									m_ViewType = ViewType.PAGE_MENU;
									m_pPageAnimator.UpdateView( in value );
									m_pPageAnimator.SwitchToSecondaryMenuView( value.Mode );
								}
							}
						}
					}

					/// <summary>
					/// Passes the selection to the animator. ShowPage also uses this for radial
					/// selection pages.
					/// </summary>
					public void FetureSelection( in FEATURE_SELECTION value )
					{
						if (m_pPageAnimator == null)
						{
							return;
						}
						m_pPageAnimator.FetureSelection( in value );
					}

					public void RadialItems( in RADIAL_ITEMS value )
					{
						if (m_pPageAnimator == null)
						{
							return;
						}
						m_pPageAnimator.RadialItems( in value );
					}

					/// <summary>
					/// Forwards the full provider map to the animator. Content has already logged
					/// each entry.
					/// </summary>
					public void UpdateProductsState( in BS_PROVIDERS value )
					{
						if (m_pPageAnimator == null)
						{
							return;
						}
						m_pPageAnimator.UpdateProductsState( in value );

					}

					public void UpdateProductState( BSControlProviderType type, Boolean bReady )
					{
						if (m_pPageAnimator == null)
						{
							return;
						}
						m_pPageAnimator.UpdateProductState( type, bReady );
					}

					public void UpdateFeatureState( BSControlProviderType type, in FEATURE_STATE value )
					{
						if (m_pPageAnimator == null)
						{
							return;
						}
						m_pPageAnimator.UpdateFeatureState( type, in value );
					}

					public void TriggerAlert()
					{
						if (m_pPageAnimator == null)
						{
							return;
						}
						m_pPageAnimator.TriggerAlert();
					}

					/// <summary>
					/// Only records the mode. It has no visible effect until Reset runs.
					/// </summary>
					public void ControlModeChange( in CONTROL_MODE value )
					{
						m_ControlMode = value.Mode;
					}

					/// <summary>
					/// ERROR configures the error tips view for the product. Any other value
					/// configures the status view. The type is stored either way and takes effect
					/// the next time SIdle runs.
					/// </summary>
					public void SwitchPage( ViewType value, BSControlProviderType type )
					{
						if (m_pErrorTipsView == null || m_pStatusView == null)
						{
							return;
						}
						if (value == ViewType.ERROR)
						{
							m_pErrorTipsView.ConfigProduct( type );
						}
						else
						{
							m_pStatusView.ConfigProduct( type );
						}
						m_ViewType = value;
					}

					/// <summary>
					/// A percentage from 1 to 10 also forces the status page: 10 switches it, while
					/// 11 and 0 do not. The status view receives every value.
					/// </summary>
					public void SetBatteryStatus( BSControlProviderType type, in BATTERY_STATUS value )
					{
						if (m_pStatusView == null)
						{
							return;
						}
						m_pStatusView.SetBatteryStatus( type, in value );
						if (value.BatteryPercentage <= 10 && value.BatteryPercentage > 0)
						{
							m_ViewType = ViewType.STATUS;
						}

					}

					public void SetGameChatBalance( BSControlProviderType type, Byte value )
					{
						if (m_pPageAnimator == null)
						{
							return;
						}
						m_pPageAnimator.SetGameChatBalance( type, value );
					}

					/// <summary>
					/// Converts the float volume to an integer by multiplying by 100 and adding 0.5
					/// before truncation. So 0.734 gives 73.9, stored as 73, and 0.736 gives 74.1,
					/// stored as 74.
					/// </summary>
					public void SetMicVolume( BSControlProviderType type, float value )
					{
						if (m_pPageAnimator == null)
						{
							return;
						}
						int iValue = (int)(value * 100.0f + 0.5f);
						m_pPageAnimator.SetMicVolume( type, iValue );
					}

					public void SetMicMute( BSControlProviderType type, Boolean bMuted )
					{
						if (m_pPageAnimator == null)
						{
							return;
						}
						m_pPageAnimator.SetMicMute( type, bMuted );
					}

					public void FootstepBoosterSwitch( BSControlProviderType type, Boolean bState )
					{
						if (m_pPageAnimator == null)
						{
							return;
						}
						m_pPageAnimator.FootstepBoosterSwitch( type, bState );
					}

					/// <summary>
					/// Uses the same rounding as SetMicVolume and sends the one integer to both the
					/// animator and the status view. The call is skipped if either view is missing.
					/// </summary>
					public void SetRenderVolume( BSControlProviderType type, float value )
					{
						if (m_pPageAnimator == null || m_pStatusView == null)
						{
							return;
						}
						int iValue = (int)(value * 100.0f + 0.5f);
						m_pPageAnimator.SetRenderVolume( type, iValue );
						m_pStatusView.SetRenderVolume( type, iValue );
					}

					/// <summary>
					/// Color goes only to the status view. The call is skipped if the animator or
					/// the status view is missing.
					/// </summary>
					public void SetProductColor( BSControlProviderType type, Byte value )
					{
						if (m_pPageAnimator == null || m_pStatusView == null)
						{
							return;
						}
						m_pStatusView.SetProductColor( type, value );
					}

					public void SetRenderMute( BSControlProviderType type, Boolean bMuted )
					{
						if (m_pPageAnimator == null)
						{
							return;
						}
						m_pPageAnimator.SetRenderMute( type, bMuted );
					}

					public void SetSidetone( BSControlProviderType type, Byte value )
					{
						if (m_pPageAnimator == null)
						{
							return;
						}
						m_pPageAnimator.SetSidetone( type, value );
					}

					public void SetEqualizer( BSControlProviderType type, in OVERLAY_EQUALIZER value )
					{
						if (m_pPageAnimator == null)
						{
							return;
						}
						m_pPageAnimator.SetEqualizer( type, in value );
					}

					public void SetMicEqualizer( BSControlProviderType type, in OVERLAY_EQUALIZER value )
					{
						if (m_pPageAnimator == null)
						{
							return;
						}
						m_pPageAnimator.SetMicEqualizer( type, in value );
					}

					public void SetSpatialSoundMode( BSControlProviderType type, HIDV3SpatialSoundMode value )
					{
						if (m_pPageAnimator == null)
						{
							return;
						}
						m_pPageAnimator.SetSpatialSoundMode( type, value );
					}

					public void SetAmbientSoundControl( BSControlProviderType type, AmbientSoundControlState value )
					{
						if (m_pPageAnimator == null)
						{
							return;
						}

						m_pPageAnimator.SetAmbientSoundControl( type, value );
					}

					public void SetAudioVoiceBalance( BSControlProviderType type, Byte value )
					{
						if (m_pPageAnimator == null)
						{
							return;
						}
						m_pPageAnimator.SetAudioVoiceBalance( type, value );
					}

					public void SetPolarPattern( BSControlProviderType type, POLAR_PATTERN value )
					{
						if (m_pPageAnimator == null)
						{
							return;
						}
						m_pPageAnimator.SetPolarPattern( type, value );
					}

					public void FeaturePointer( BSControlProviderType type, in FEATURE_SELECTION value )
					{
						if (m_pPageAnimator == null)
						{
							return;
						}
						m_pPageAnimator.FeaturePointer( type, in value );
					}

					public void AssociationNotify( in FEATURE_ASSOCIATION value )
					{
						if (m_pPageAnimator == null)
						{
							return;
						}
						m_pPageAnimator.AssociationNotify( in value );
					}

					public void OnFeatureExcute( in FEATURE_EXCUTE value )
					{
						if (m_pPageAnimator == null)
						{
							return;
						}
						m_pPageAnimator.OnFeatureExcute( in value );
					}


					/// <summary>
					/// Returns the graph resource of the view chosen by m_ViewType. It returns null
					/// when that view is missing, or for NONE, which also logs a warning.
					/// </summary>
					public SUIGraphRes? GetShowView()
					{
						switch (m_ViewType)
						{
						case ViewType.ERROR:
							if (m_pErrorTipsView != null)
							{
								return m_pErrorTipsView.GetGraphResource();
							}
							break;
						case ViewType.STATUS:
							if (m_pStatusView != null)
							{
								return m_pStatusView.GetGraphResource();
							}
							break;
						case ViewType.PAGE_MENU:
							if (m_pPageAnimator != null)
							{
								return m_pPageAnimator.GetGraphResource();
							}
							break;
						default:
							QEDebug.Log.Warning( "Unsupported page!" );
							break;
						}

						return null;
					}

					/// <summary>
					/// Construct state whose OnEnter builds this frame's locators. Update and
					/// BatteryEnabled re-enter it to redo the layout.
					/// </summary>
					private class SIdle : SUIConstructState<SIdle, EmptyParam>
					{
						protected override bool OnEnter( in EmptyParam? pParam )
						{
							SUIGraphRes? pShowView = Class.GetShowView();
							// Having no view to show is not an error: the state is entered with
							// nothing placed, and the battery layer is skipped too.
							if (pShowView == null)
							{
								return true;
							}

							SUILocator? pLocator = AddLocator( placeholder: 0 );
							if (pLocator == null) 
							{
								QEDebug.Log.Error( "Failed to create base station page content locator." );
								return false;
							}

							pLocator.Resource = pShowView;
							// The battery layer is added only when enabled. A missing battery view
							// then fails the state.
							if (Class.m_bBatteryEnabled)
							{
								if (Class.m_pBattery == null) 
								{
									QEDebug.Log.Error( "Failed to update base station battery overlay because battery view is unavailable." );
									return false;
								}

								var pBatteryLocator = AddLocator( placeholder: 0 );
								if (pBatteryLocator == null) 
								{
									QEDebug.Log.Error( "Failed to create base station battery locator." );
									return false;
								}
								pBatteryLocator.Resource = Class.m_pBattery.GetGraphResource();
							}

							return true;
						}
					}

				}

				/// <summary>
				/// Highest battery percentage that forces the overlay into view. Zero is excluded
				/// by the callers.
				/// </summary>
				private const Byte LOW_BATTERY_LEVEL = 10;
				/// <summary>
				/// Set by RegisterOverlayHiden and invoked after SShow's timer enters SFadeOut.
				/// When it is null, nobody is notified.
				/// </summary>
				private Action? m_pOnOverlayHidenAction = null;
				/// <summary>
				/// Display time after SetDuration's multiplication by 1000. A value of 0 makes
				/// SShow go straight to SHide after showing the window.
				/// </summary>
				private UInt32 m_Duration = 0;
				/// <summary>
				/// Anchor used by MoveOverlayWindow until MoveWindow stores another.
				/// </summary>
				private OverlayPosition m_CurrentPosition = OverlayPosition.RIGHT_BOTTOM;
				private ContentView? m_pContentView;
				/// <summary>
				/// Padding built from 64. Its sides are subtracted from the screen size when
				/// fitting the scale and when anchoring the window.
				/// </summary>
				private readonly THICKNESS m_Padding = new THICKNESS( 64 );

				/// <summary>
				/// Creates the ContentView and resets duration and position to their defaults.
				/// </summary>
				protected override bool OnCreate()
				{
					m_pContentView = Window.CreateObject<ContentView>( ContentView.ID );
					if (m_pContentView == null) 
					{
						QEDebug.Log.Error( "Failed to create base station content view." );
						return false;
					}

					m_Duration = 0;
					m_CurrentPosition = OverlayPosition.RIGHT_BOTTOM;

					return true;
				}

				protected override void OnDestroy()
				{
					if (m_pContentView != null)
					{
						Window.DestroyObject( m_pContentView );
					}
				}

				/// <summary>
				/// Goes through Interface, the IStateOperation side of this class, so the result
				/// depends on which display state handles it.
				/// </summary>
				public void Show()
				{
					Interface.Show();
				}
				/// <summary>
				/// Like Show: the handling state decides whether to fade out or ignore the request.
				/// </summary>
				public void Hide()
				{
					Interface.Hide();
				}

				/// <summary>
				/// Only stores the size. The next UpdateWindowScale multiplies it into the scale.
				/// </summary>
				public void SetSize( in OVERLAY_SIZE value )
				{
					QEDebug.Log.Info( $"Set overlay size:{value.Size}" );
					m_OverlaySize = value.Size;
				}

				public float GetWindowScale()
				{
					return (float)m_WindowScale;
				}

				/// <summary>
				/// Only stores the anchor. The next MoveOverlayWindow applies it.
				/// </summary>
				public void MoveWindow( in OVERLAY_POSITION value )
				{
					QEDebug.Log.Info( $"Move window:{value.Position}" );
					m_CurrentPosition = value.Position;
				}

				/// <summary>
				/// Stores the frame, but only its Name is used. The position and size come from the
				/// matching monitor in the listener's list.
				/// </summary>
				public void SwitchMonitor( in OVERLAY_FRAME value )
				{
					QEDebug.Log.Info( $"Switch monitor, name:{value.Name}  x:{value.X}  y:{value.Y}  width:{value.Width}  height:{value.Height}" );
					m_CurrentWindowFrame = value;
				}

				/// <summary>
				/// Default frame. If its name matches no listed monitor, UpdateWindowScale falls
				/// back to the first one.
				/// </summary>
				private QECommon.OVERLAY_FRAME m_CurrentWindowFrame = new QECommon.OVERLAY_FRAME();

				public void SetDuration( in OVERLAY_DURATION value )
				{
					QEDebug.Log.Info( $"Set duration:{value.Duration}" );
					// Unsigned multiplication by 1000, so a duration of 3 is stored as 3000.
					m_Duration = value.Duration * 1000u;
				}

				public void SetOpacity( in OVERLAY_OPACITY value )
				{
					QEDebug.Log.Info( $"Set overlay opacity:{value.Opacity}" );
					if (m_pContentView != null)
					{
						m_pContentView.SetOpacity( in value );
					}
				}

				/// <summary>
				/// Multiplier on the monitor scale. 1.0 leaves the monitor's own scale unchanged.
				/// </summary>
				private float m_OverlaySize = 1.0f;
				/// <summary>
				/// Last computed scale. GetWindowScale and MoveOverlayWindow read it.
				/// </summary>
				private double m_WindowScale = 1.0f;

				/// <summary>
				/// Picks the monitor named by the current frame, or the first one, and returns its
				/// origin and size through the out parameters. The scale is overlay size times
				/// monitor scale, capped at MAX_SCALE. If a 360-unit square at that scale no longer
				/// fits inside the padded screen, the scale is reduced to the largest value that
				/// fits both dimensions.
				/// </summary>
				public float UpdateWindowScale( List<QEMISC.MONITOR> monitorList, out int x, out int y, out uint screenWidth, out uint screenHeight )
				{
					// The list must contain at least one monitor, because index 0 is the fallback.
					QEDebug.QE.Verify( monitorList.Count() > 0 );

					QEMISC.MONITOR monitor = monitorList[ 0 ];
					double newScale = monitor.Scale;
					x = (int)monitor.Frame.Origin.X;
					y = (int)monitor.Frame.Origin.Y;
					screenWidth = (uint)monitor.Frame.Size.Width;
					screenHeight = (uint)monitor.Frame.Size.Height;
					// Starts at index 1 because index 0 is already loaded as the default. The
					// first later monitor whose name matches the frame wins.
					for (int i = 1; i < monitorList.Count(); i++)
					{
						monitor = monitorList[ i ];
						if (monitor.Name == m_CurrentWindowFrame.Name)
						{
							newScale = monitor.Scale;
							x = (int)monitor.Frame.Origin.X;
							y = (int)monitor.Frame.Origin.Y;
							screenWidth = (uint)monitor.Frame.Size.Width;
							screenHeight = (uint)monitor.Frame.Size.Height;
							break;
						}
					}

					// For example, with size 2.0 and monitor scale 1.5 this gives 3.0. On a 1920
					// by 1080 screen with each padding side at 64, 3.0 times 360 is 1080, which
					// exceeds the 952 available height.
					m_WindowScale = Math.Min( m_OverlaySize * newScale, MAX_SCALE );
					if (m_WindowScale * 360 > screenHeight - m_Padding.Top - m_Padding.Bottom || m_WindowScale * 360 > screenWidth - m_Padding.Left - m_Padding.Right)
					{
						// Continuing that example, the scale becomes min(952/360, 1792/360), about
						// 2.64, so the square fills the padded height.
						m_WindowScale = Math.Min( (screenHeight - m_Padding.Top - m_Padding.Bottom) / 360.0f, (screenWidth - m_Padding.Left - m_Padding.Right) / 360.0f );
					}

					return (float)m_WindowScale;
				}

				/// <summary>
				/// Window size is 360 times the stored scale, capped by the padded screen size,
				/// then anchored by m_CurrentPosition and offset by the monitor origin. For
				/// example, scale 2.0 on a 1920 by 1080 monitor at (0,0) with 64 padding gives w =
				/// h = 720. RIGHT_BOTTOM then puts it at (1920-720-64, 1080-720-64) = (1136, 296).
				/// </summary>
				public void MoveOverlayWindow( int x, int y, uint screenWidth, uint screenHeight )
				{
					uint w = (uint)Math.Min( 360 * m_WindowScale, screenWidth - m_Padding.Left - m_Padding.Right );
					uint h = (uint)Math.Min( 360 * m_WindowScale, screenHeight - m_Padding.Top - m_Padding.Bottom );

					// Left and right anchors add padding on that side, while centre anchors split
					// the remaining space evenly. Top and bottom follow the same rule vertically.
					switch (m_CurrentPosition)
					{
					case OverlayPosition.LEFT_TOP:
						x += (int)m_Padding.Left;
						y += (int)m_Padding.Top;
						break;
					case OverlayPosition.LEFT_CENTER:
						x += (int)m_Padding.Left;
						y += (int)((screenHeight - h) / 2);
						break;
					case OverlayPosition.LEFT_BOTTOM:
						x += (int)m_Padding.Left;
						y += (int)(screenHeight - h - m_Padding.Bottom);
						break;
					case OverlayPosition.TOP_CENTER:
						x +=  (int)((screenWidth - w) / 2);
						y += (int)m_Padding.Top;
						break;
					case OverlayPosition.CENTER:
						x += (int)((screenWidth - w) / 2);
						y += (int)((screenHeight - h) / 2);
						break;
					case OverlayPosition.BOTTOM_CENTER:
						x += (int)((screenWidth - w) / 2);
						y += (int)(screenHeight - h - m_Padding.Bottom);
						break;
					case OverlayPosition.RIGHT_TOP:
						x += (int)(screenWidth - w - m_Padding.Right);
						y += (int)m_Padding.Top;
						break;
					case OverlayPosition.RIGHT_CENTER:
						x += (int)(screenWidth - w - m_Padding.Right);
						y += (int)((screenHeight - h) / 2);
						break;
					case OverlayPosition.RIGHT_BOTTOM:
						x += (int)(screenWidth - w - m_Padding.Right);
						y += (int)(screenHeight - h - m_Padding.Bottom);
						break;
					default:
						// An unknown position trips verification and leaves the window at the
						// monitor origin.
						QEDebug.QE.Verify(false);
						break;
					}
					QEDebug.Log.Info( $"Move overlay window,  x:{x}  y:{y}  width:{w}  height:{h}  overlaySize:{m_OverlaySize}  m_WindowScale：{m_WindowScale}  screenWidth:{screenWidth}  screenHeight:{screenHeight}" );
					Window.Move( x, y, w, h );
				}

				/// <summary>
				/// This method and the setters below log the incoming values and then pass them to
				/// ContentView, returning quietly if it does not exist.
				/// </summary>
				public void ShowPage( in OVERLAY_PAGE_SHOW value )
				{
					QEDebug.Log.Info( $"Show page, Mode:{value.Mode}   ProviderType:{value.ProviderType}   Feature:{value.Feature}   OperationMode:{value.OperationMode}" );
					if (m_pContentView == null)
					{
						return;
					}
					m_pContentView.ShowPage( in value );
				}

				public void FetureSelection( in FEATURE_SELECTION value )
				{
					if (m_pContentView == null)
					{
						return;
					}
					m_pContentView.FetureSelection( in value );
				}

				public void RadialItems( in RADIAL_ITEMS value )
				{
					QEDebug.Log.Info( $"Update radial items, count:{value.Features.Count()}" );
					if (m_pContentView == null)
					{
						return;
					}
					m_pContentView.RadialItems( in value );
				}

				public void UpdateProductsState( in BS_PROVIDERS value )
				{
					QEDebug.Log.Info( $"Update products state, count:{value.Providers.Count()}" );
					foreach (var item in value.Providers)
					{
						QEDebug.Log.Info( $"product:{item.Key}  ready:{item.Value}" );
					}
					if (m_pContentView == null)
					{
						return;
					}
					m_pContentView.UpdateProductsState( in value );
				}

				public void UpdateProductState( BSControlProviderType type, Boolean bReady )
				{
					QEDebug.Log.Info( $"Update product state,  product:{type}  reday:{bReady}" );
					if (m_pContentView == null)
					{
						return;
					}
					m_pContentView.UpdateProductState( type, bReady );
				}

				public void UpdateFeatureState( BSControlProviderType type, in FEATURE_STATE value )
				{
					QEDebug.Log.Info( $"Update feature state, product:{type}  feature:{value.Feature}  ready:{value.Ready}" );
					if (m_pContentView == null)
					{
						return;
					}
					m_pContentView.UpdateFeatureState( type, in value );
				}

				public void TriggerAlert()
				{
					QEDebug.Log.Info( "Trigger Alert!!!" );
					if (m_pContentView == null)
					{
						return;
					}
					m_pContentView.TriggerAlert();
				}

				public void ControlModeChange( in CONTROL_MODE value )
				{
					QEDebug.Log.Info( $"Control mode change, mode:{value.Mode}" );
					if (m_pContentView == null)
					{
						return;
					}
					m_pContentView.ControlModeChange( in value );
				}

				public void SwitchPage( ViewType value, BSControlProviderType type )
				{
					QEDebug.Log.Info( $"Switch page:{value} product:{type} " );
					if (m_pContentView == null)
					{
						return;
					}
					m_pContentView.SwitchPage( value, type );
				}

				/// <summary>
				/// ContentView may switch to the status page for low battery. Content then calls
				/// Show as well, and this happens on SDisabled's path too, since both enable states
				/// forward battery status here.
				/// </summary>
				public void SetBatteryStatus( BSControlProviderType type, in BATTERY_STATUS value )
				{
					QEDebug.Log.Info( $"Set battery level:{value.BatteryPercentage}" );
					if (m_pContentView == null)
					{
						return;
					}

					m_pContentView.SetBatteryStatus( type, in value );

					// Same 1 to 10 range as ContentView, so the page switch and the show happen
					// together.
					if (value.BatteryPercentage <= LOW_BATTERY_LEVEL && value.BatteryPercentage > 0)
					{
						Show();
					}
				}

				public void SetGameChatBalance( BSControlProviderType type, Byte value )
				{
					QEDebug.Log.Info( $"game chat balance changed, balance:{value}" );
					if (m_pContentView == null)
					{
						return;
					}
					m_pContentView.SetGameChatBalance( type, value );
				}

				public void SetMicVolume( BSControlProviderType type, Single value )
				{
					QEDebug.Log.Info( $"microphone volume changed, volume:{value}" );
					if (m_pContentView == null)
					{
						return;
					}
					m_pContentView.SetMicVolume( type, value );
				}

				public void SetMicMute( BSControlProviderType type, Boolean bMuted )
				{
					QEDebug.Log.Info( $"microphone mic mute state changed, volume:{bMuted}" );
					if (m_pContentView == null)
					{
						return;
					}
					m_pContentView.SetMicMute( type, bMuted );
				}

				public void FootstepBoosterSwitch( BSControlProviderType type, Boolean bState )
				{
					QEDebug.Log.Info( $"footstep booster switch state changed, state:{bState}" );
					if (m_pContentView == null)
					{
						return;
					}
					m_pContentView.FootstepBoosterSwitch(type, bState);
				}

				public void SetRenderVolume( BSControlProviderType type, Single value )
				{
					QEDebug.Log.Info( $"render volume changed, volume:{value}" );
					if (m_pContentView == null)
					{
						return;
					}
					m_pContentView.SetRenderVolume( type, value );
				}

				public void SetProductColor( BSControlProviderType type, Byte value )
				{
					QEDebug.Log.Info( $"product color changed, value:{value}" );
					if (m_pContentView == null)
					{
						return;
					}
					m_pContentView.SetProductColor( type, value );
				}

				public void SetRenderMute( BSControlProviderType type, Boolean bMuted )
				{
					QEDebug.Log.Info( $"render mute state changed, volume:{bMuted}" );
					if (m_pContentView == null)
					{
						return;
					}
					m_pContentView.SetRenderMute( type, bMuted );
				}

				public void SetSidetone( BSControlProviderType type, Byte value )
				{
					QEDebug.Log.Info( $"sidetone changed, value:{value}" );
					if (m_pContentView == null)
					{
						return;
					}
					m_pContentView.SetSidetone( type, value );
				}

				public void SetEqualizer( BSControlProviderType type, in OVERLAY_EQUALIZER value )
				{
					QEDebug.Log.Info( $"equalizer changed, Name:{value.Name}  count:{value.DataCount}" );
					if (m_pContentView == null)
					{
						return;
					}
					m_pContentView.SetEqualizer( type, in value );
				}

				public void SetMicEqualizer( BSControlProviderType type, in OVERLAY_EQUALIZER value )
				{
					QEDebug.Log.Info( $"mic equalizer changed, Name:{value.Name}  count:{value.DataCount}" );
					if (m_pContentView == null)
					{
						return;
					}
					m_pContentView.SetMicEqualizer( type, in value );
				}

				public void SetSpatialSoundMode( BSControlProviderType type, HIDV3SpatialSoundMode value )
				{
					QEDebug.Log.Info( $"spatial sound mode changed, mode:{value}" );
					if (m_pContentView == null)
					{
						return;
					}
					m_pContentView.SetSpatialSoundMode( type, value );
				}

				public void SetAmbientSoundControl( BSControlProviderType type, AmbientSoundControlState value )
				{
					QEDebug.Log.Info( $"ambient sound control changed, type:{type} state:{value}" );
					if (m_pContentView == null)
					{
						return;
					}
					m_pContentView.SetAmbientSoundControl( type, value );
				}

				public void SetAudioVoiceBalance( BSControlProviderType type, Byte value )
				{
					QEDebug.Log.Info( $"audio voice balance changed, balance:{value}" );
					if (m_pContentView == null)
					{
						return;
					}
					m_pContentView.SetAudioVoiceBalance( type, value );
				}

				public void SetPolarPattern( BSControlProviderType type, POLAR_PATTERN value )
				{
					QEDebug.Log.Info( $"polar pattern changed, pattern:{value.eValue}" );
					if (m_pContentView == null)
					{
						return;
					}
					m_pContentView.SetPolarPattern( type, value );
				}

				public void FeaturePointer( BSControlProviderType type, in FEATURE_SELECTION value )
				{
					if (m_pContentView == null)
					{
						return;
					}
					m_pContentView.FeaturePointer( type, in value );
				}

				public void AssociationNotify( in FEATURE_ASSOCIATION value )
				{
					QEDebug.Log.Info( $"Association notify, ProviderType:{value.ProviderType}  Feature:{value.Feature}  Flag:{value.Flag}" );
					if (m_pContentView == null)
					{
						return;
					}
					m_pContentView.AssociationNotify( in value );
				}

				public void OnFeatureExcute( in FEATURE_EXCUTE value )
				{
					QEDebug.Log.Info( $"Feature excute changed, product:{value.ProviderType}  feature:{value.Feature}  wheelIndex:{value.WheelIndex}  excuteFlag:{value.ExcuteFlag}  id:{value.ID}" );
					if (m_pContentView == null)
					{
						return;
					}
					m_pContentView.OnFeatureExcute( in value );
				}


				/// <summary>
				/// Level and charging are stored first. BatteryEnabled comes last because it
				/// re-enters SIdle and rebuilds the layout with the battery view.
				/// </summary>
				public void OnPairedProductInfo( in PAIRED_PRODUCT_INFO value )
				{
					QEDebug.Log.Info( $"Paired product info received, BatteryPercentage:{value.BatteryPercentage}  IsCharging:{value.IsCharging}  IsOnline:{value.IsOnline}" );
					if (m_pContentView == null)
					{
						return;
					}


					m_pContentView.SetBatteryLevel( value.BatteryPercentage );
					m_pContentView.SetCharging( BYTE.Convert(value.IsCharging) );
					m_pContentView.BatteryEnabled( BYTE.Convert(value.IsOnline) );
				}


				/// <summary>
				/// Keeps a single action. A later registration replaces the previous one.
				/// </summary>
				public void RegisterOverlayHiden( Action onOverlayHiden )
				{
					m_pOnOverlayHidenAction = onOverlayHiden;
				}

				public void UnregisterOverlayHiden()
				{
					m_pOnOverlayHidenAction = null;
				}

				/// <summary>
				/// Places the content view, shows the window, then either arms a repeating timer of
				/// m_Duration that enters SFadeOut and invokes the hidden callback, or, when the
				/// duration is zero, goes straight to SHide. Show while already in this state
				/// re-enters SShow, so layout and timer are set up again. Hide starts a fade-out.
				/// </summary>
				private class SShow : SUIConstructState<SShow, EmptyParam>, IStateOperation
				{
					protected override bool OnEnter( in EmptyParam? pParam )
					{
						QEDebug.Log.Info( "SShow state enter!" );
						// Without a content view there is nothing to display, so the state moves
						// to SHide instead of failing.
						if (Class.m_pContentView == null)
						{
							Enter( SHide.ID );
							return true;
						}

						SUILocator? pLocator = AddLocator( placeholder: 0 );
						if (pLocator == null) 
						{
							QEDebug.Log.Error( "Failed to create base station show-state content locator." );
							return false;
						}

						// Update runs first so the resource reflects the current view type and
						// battery layer.
						Class.m_pContentView.Update();
						pLocator.Resource = Class.m_pContentView.GetGraphResource();

						Window.Show();
						if (Class.m_Duration > 0)
						{
							BindTimer( Class.m_Duration, () =>
							{
								// The fade-out is entered before the callback is invoked.
								Enter( SFadeOut.ID );
								Class.m_pOnOverlayHidenAction?.Invoke();
							}, repeat: true );
						}
						else
						{
							Enter( SHide.ID );
						}

						return true;
					}

					protected override void OnLeave()
					{
							QEDebug.Log.Info( "SShow state leave!" );
					}

					void IStateOperation.Show()
					{
						Enter( SShow.ID );
					}

					void IStateOperation.Hide()
					{
						Enter( SFadeOut.ID );
					}
				}

				/// <summary>
				/// Fades the content's opacity from 0 to 1 using the 250 passed to
				/// AddOpacityStylist. Its completion callback enters SShow, which starts the
				/// duration timer. Show during the fade is ignored, and Hide switches to a
				/// fade-out.
				/// </summary>
				private class SFadeIn : SUIState<SFadeIn, EmptyParam>, IStateOperation
				{
					protected override bool OnEnter( in EmptyParam? pParam )
					{
						QEDebug.Log.Info( "SFadeIn state enter!" );
						if (Class.m_pContentView == null)
						{
							Enter( SHide.ID );
							return true;
						}

						SUIOpacityStylist? pOpacityStylist = AddOpacityStylist( 250, () => Enter( SShow.ID ) );
						if (pOpacityStylist == null) 
						{
							QEDebug.Log.Error( "Failed to create base station fade-in opacity stylist." );
							return false;
						}

						// The content is refreshed before its resource is bound to the stylist, so
						// the fade animates the current page.
						Class.m_pContentView.Update();
						pOpacityStylist.Resource = Class.m_pContentView.GetGraphResource();
						pOpacityStylist.BindOpacity( new ANIMATION_FLOAT( 0.0f, 1.0f ) );

						Window.Show();

						return true;
					}

					protected override void OnLeave()
					{
						QEDebug.Log.Info( "SFadeIn state leave!" );
					}

					void IStateOperation.Show()
					{
					}

					void IStateOperation.Hide()
					{
						Enter( SFadeOut.ID );
					}
				}

				/// <summary>
				/// Hides the window and resets the content view's menu state. Show starts a
				/// fade-in, and Hide is ignored because the overlay is already hidden.
				/// </summary>
				private class SHide : SUIState<SHide, EmptyParam>, IStateOperation
				{
					protected override bool OnEnter( in EmptyParam? pParam )
					{
						QEDebug.Log.Info( "SHide state enter!" );
						Window.Show( false );
						if (Class.m_pContentView != null)
						{
							Class.m_pContentView.Reset();
						}
						return true;
					}

					protected override void OnLeave()
					{
						QEDebug.Log.Info( "SHide state leave!" );
					}

					public void Show()
					{
						Enter( SFadeIn.ID );
					}

					public void Hide()
					{
					}
				}

				/// <summary>
				/// Mirror of SFadeIn, fading from 1 to 0 and ending in SHide. Show reverses into
				/// SFadeIn, and Hide is ignored. The window stays shown during the fade so the
				/// animation is visible.
				/// </summary>
				private class SFadeOut : SUIState<SFadeOut, EmptyParam>, IStateOperation
				{
					protected override bool OnEnter( in EmptyParam? pParam )
					{
						QEDebug.Log.Info( "SFadeOut state enter!" );
						if (Class.m_pContentView == null)
						{
							Enter( SHide.ID );
							return true;
						}

						SUIOpacityStylist? pOpacityStylist = AddOpacityStylist( 250, () => Enter( SHide.ID ) );
						if (pOpacityStylist == null) 
						{
							QEDebug.Log.Error( "Failed to create base station fade-out opacity stylist." );
							return false;
						}

						Class.m_pContentView.Update();
						pOpacityStylist.Resource = Class.m_pContentView.GetGraphResource();
						pOpacityStylist.BindOpacity( new ANIMATION_FLOAT( 1.0f, 0.0f ) );

						Window.Show();

						return true;
					}

					protected override void OnLeave()
					{
						QEDebug.Log.Info( "SFadeOut state leave!" );
					}

					public void Show()
					{
						Enter( SFadeIn.ID );
					}

					public void Hide()
					{
					}
				}
			}

			/// <summary>
			/// Enabled overlay. It places Content at its current scale and shows it. Operations
			/// that change what the user sees forward their data and then call Content.Show,
			/// bringing the overlay up for the configured duration. Volume, balance, mute,
			/// equalizer, battery and similar updates only forward data.
			/// </summary>
			private class SEnabled : SUIState<SEnabled, EmptyParam>, IOperation
			{
				protected override bool OnEnter( in EmptyParam? pParam )
				{
					QEDebug.Log.Info( "SEnabled state enter" );
					QEDebug.QE.Verify( Class.m_pContentView != null );
						// m_pContent is replaced on every entry. RefreshMonitorList later writes
						// the scale into whichever locator was set last.
						Class.m_pContent = AddLocator( placeholder: 0 );
						if (Class.m_pContent == null) 
						{
							QEDebug.Log.Error( "Failed to create base station enabled-state content locator." );
							return false;
						}
						Class.m_pContent.Resource = Class.m_pContentView.GetGraphResource();
						Class.m_pContent.Scale = Class.m_pContentView.GetWindowScale();

						Class.m_pContentView.Show();

					return true;
				}
				protected override void OnLeave()
				{
					QEDebug.Log.Info( "SEnabled state leave" );
				}

				/// <summary>
				/// The size is stored before RefreshMonitorList so the new scale is computed from
				/// it. The overlay is then shown at the updated size and position.
				/// </summary>
				void IOperation.SetSize( in OVERLAY_SIZE value )
				{
					if (Class.m_pContentView == null)
					{
						return;
					}
					Class.m_pContentView.SetSize( in value );

					Class.RefreshMonitorList();

					Class.m_pContentView.Show();
				}

				/// <summary>
				/// Opacity changes are shown immediately so the new value is visible.
				/// </summary>
				void IOperation.SetOpacity( in OVERLAY_OPACITY value )
				{
					if (Class.m_pContentView == null)
					{
						return;
					}
					Class.m_pContentView.SetOpacity( in value );
					Class.m_pContentView.Show();

				}
				void IOperation.SetDuration( in OVERLAY_DURATION value )
				{
					if (Class.m_pContentView == null)
					{
						return;
					}
					Class.m_pContentView.SetDuration( in value );
					Class.m_pContentView.Show();
				}

				/// <summary>
				/// The anchor is stored before the refresh so MoveOverlayWindow uses it.
				/// </summary>
				void IOperation.MoveWindow( in OVERLAY_POSITION value )
				{
					if (Class.m_pContentView == null)
					{
						return;
					}
					Class.m_pContentView.MoveWindow( in value );
					Class.RefreshMonitorList();
					Class.m_pContentView.Show();
				}

				/// <summary>
				/// The frame name is stored before the refresh so UpdateWindowScale picks the new
				/// monitor.
				/// </summary>
				void IOperation.SwitchMonitor( in OVERLAY_FRAME value )
				{
					if (Class.m_pContentView == null)
					{
						return;
					}
					Class.m_pContentView.SwitchMonitor( in value );
					Class.RefreshMonitorList();
					Class.m_pContentView.Show();
				}

				/// <summary>
				/// In CLASSIC mode, only the five listed provider types reach ContentView and show
				/// the overlay; other providers are logged and dropped. Other modes pass
				/// unfiltered.
				/// </summary>
				void IOperation.ShowPage( in OVERLAY_PAGE_SHOW value )
				{
					if (Class.m_pContentView == null)
					{
						return;
					}

					if (value.Mode == FeatureRoute.FRBSControlFeature.BSControlMode.CLASSIC)
					{
						switch (value.ProviderType)
						{
							case FeatureRoute.FRBSControlFeature.BSControlProviderType.TYPE_Q950:
							case FeatureRoute.FRBSControlFeature.BSControlProviderType.TYPE_Q950X:
							case FeatureRoute.FRBSControlFeature.BSControlProviderType.TYPE_QSTREAM:
							case FeatureRoute.FRBSControlFeature.BSControlProviderType.TYPE_QSTREAM_TALK:
							case FeatureRoute.FRBSControlFeature.BSControlProviderType.TYPE_QSTREAM_STUDIO:
								break; // 支持的类型，继续执行后续逻辑
							default:
								QEDebug.Log.Info($"Unsupported page!, Mode:{value.Mode}   ProviderType:{value.ProviderType}   Feature:{value.Feature}   OperationMode:{value.OperationMode}");
								return;   // 不支持的类型，直接返回
						}
					}

					Class.m_pContentView.ShowPage( in value );
					Class.m_pContentView.Show();
				}

				void IOperation.FetureSelection( in FEATURE_SELECTION value )
				{
					if (Class.m_pContentView == null)
					{
						return;
					}
					Class.m_pContentView.FetureSelection( in value );
					Class.m_pContentView.Show();
				}

				/// <summary>
				/// Radial items, product and feature states only update data and do not show the
				/// overlay.
				/// </summary>
				void IOperation.RadialItems( in RADIAL_ITEMS value )
				{
					if (Class.m_pContentView == null)
					{
						return;
					}
					Class.m_pContentView.RadialItems( in value );
				}

				void IOperation.UpdateProductsState( in BS_PROVIDERS value )
				{
					if (Class.m_pContentView == null)
					{
						return;
					}
					Class.m_pContentView.UpdateProductsState( in value );
				}

				void IOperation.UpdateProductState( BSControlProviderType type, Boolean bReady )
				{
					if (Class.m_pContentView == null)
					{
						return;
					}
					Class.m_pContentView.UpdateProductState( type, bReady );
				}

				void IOperation.UpdateFeatureState( BSControlProviderType type, in FEATURE_STATE value )
				{
					if (Class.m_pContentView == null)
					{
						return;
					}
					Class.m_pContentView.UpdateFeatureState( type, in value );
				}

				void IOperation.TriggerAlert()
				{
					if (Class.m_pContentView == null)
					{
						return;
					}
					Class.m_pContentView.TriggerAlert();
					Class.m_pContentView.Show();
				}

				/// <summary>
				/// Updates both copies of the mode: OverlayWindow's, for OnFeatureExcute, and
				/// ContentView's, for Reset.
				/// </summary>
				void IOperation.ControlModeChange( in CONTROL_MODE value )
				{
					if (Class.m_pContentView == null)
					{
						return;
					}
					Class.m_CurrentMode = value.Mode;
					Class.m_pContentView.ControlModeChange( in value );
				}

				/// <summary>
				/// Page switches from product status updates show the overlay after the page is
				/// configured.
				/// </summary>
				void IOperation.SwitchPage( ViewType value, BSControlProviderType type )
				{
					if (Class.m_pContentView == null)
					{
						return;
					}
					Class.m_pContentView.SwitchPage( value, type );
					Class.m_pContentView.Show();
				}

				/// <summary>
				/// No Show here, but Content.SetBatteryStatus shows the overlay itself for levels 1
				/// to 10.
				/// </summary>
				void IOperation.SetBatteryStatus( BSControlProviderType type, in BATTERY_STATUS value )
				{
					if (Class.m_pContentView == null)
					{
						return;
					}
					Class.m_pContentView.SetBatteryStatus( type, in value );
				}

				void IOperation.SetGameChatBalance( BSControlProviderType type, in Byte value )
				{
					if (Class.m_pContentView == null)
					{
						return;
					}
					Class.m_pContentView.SetGameChatBalance( type, value );
				}

				void IOperation.SetMicVolume( BSControlProviderType type, in Single value )
				{
					if (Class.m_pContentView == null)
					{
						return;
					}
					Class.m_pContentView.SetMicVolume( type, value );
				}

				void IOperation.SetMicMute( BSControlProviderType type, in Boolean value )
				{
					if (Class.m_pContentView == null)
					{
						return;
					}
					Class.m_pContentView.SetMicMute( type, value );
				}

				void IOperation.FootstepBoosterSwitch( BSControlProviderType type, in Boolean value )
				{
					if (Class.m_pContentView == null)
					{
						return;
					}
					Class.m_pContentView.FootstepBoosterSwitch( type, value );
				}

				void IOperation.SetRenderVolume( BSControlProviderType type, in Single value )
				{
					if (Class.m_pContentView == null)
					{
						return;
					}
					Class.m_pContentView.SetRenderVolume( type, value );
				}

				void IOperation.SetProductColor( BSControlProviderType type, in Byte value )
				{
					if (Class.m_pContentView == null)
					{
						return;
					}
					Class.m_pContentView.SetProductColor( type, value );
				}

				void IOperation.SetRenderMute( BSControlProviderType type, in Boolean bMuted )
				{
					if (Class.m_pContentView == null)
					{
						return;
					}
					Class.m_pContentView.SetRenderMute( type, bMuted );
				}

				void IOperation.SetSidetone( BSControlProviderType type, in Byte value )
				{
					if (Class.m_pContentView == null)
					{
						return;
					}
					Class.m_pContentView.SetSidetone( type, value );
				}

				void IOperation.SetEqualizer( BSControlProviderType type, in OVERLAY_EQUALIZER value )
				{
					if (Class.m_pContentView == null)
					{
						return;
					}
					Class.m_pContentView.SetEqualizer( type, in value );
				}

				void IOperation.SetMicEqualizer( BSControlProviderType type, in OVERLAY_EQUALIZER value )
				{
					if (Class.m_pContentView == null)
					{
						return;
					}
					Class.m_pContentView.SetMicEqualizer( type, in value );
				}

				void IOperation.SetSpatialSoundMode( BSControlProviderType type, in HIDV3SpatialSoundMode value )
				{
					if (Class.m_pContentView == null)
					{
						return;
					}
					Class.m_pContentView.SetSpatialSoundMode( type, value );
				}

				void IOperation.SetAmbientSoundControl( BSControlProviderType type, in AmbientSoundControlState value )
				{
					if (Class.m_pContentView == null)
					{
						return;
					}
					Class.m_pContentView.SetAmbientSoundControl( type, value );
				}

				void IOperation.SetAudioVoiceBalance( BSControlProviderType type, in Byte value )
				{
					if (Class.m_pContentView == null)
					{
						return;
					}
					Class.m_pContentView.SetAudioVoiceBalance( type, value );
				}

				void IOperation.SetPolarPattern( BSControlProviderType type, in POLAR_PATTERN value )
				{
					if (Class.m_pContentView == null)
					{
						return;
					}
					Class.m_pContentView.SetPolarPattern( type, value );
				}

				/// <summary>
				/// Pointer moves and association notices both show the overlay after forwarding.
				/// </summary>
				void IOperation.FeaturePointer( BSControlProviderType type, in FEATURE_SELECTION value )
				{
					if (Class.m_pContentView == null)
					{
						return;
					}
					Class.m_pContentView.FeaturePointer( type, in value );
					Class.m_pContentView.Show();
				}

				void IOperation.AssociationNotify( in FEATURE_ASSOCIATION value )
				{
					if (Class.m_pContentView == null)
					{
						return;
					}
					Class.m_pContentView.AssociationNotify( in value );
					Class.m_pContentView.Show();
				}

				/// <summary>
				/// Executed features are always forwarded, but the overlay is shown only in RADIAL
				/// mode.
				/// </summary>
				void IOperation.OnFeatureExcute( in FEATURE_EXCUTE value )
				{
					if (Class.m_pContentView == null)
					{
						return;
					}
					Class.m_pContentView.OnFeatureExcute( in value );
					if (Class.m_CurrentMode == BSControlMode.RADIAL)
					{
						Class.m_pContentView.Show();
					}
				}

				void IOperation.OnPairedProductInfo( in PAIRED_PRODUCT_INFO value )
				{
					if (Class.m_pContentView == null)
					{
						return;
					}
					Class.m_pContentView.OnPairedProductInfo( in value );
				}
			}

			/// <summary>
			/// Disabled overlay. Content stays laid out and updated but is hidden on entry, and no
			/// operation here calls Show. TriggerAlert and AssociationNotify are ignored. Content
			/// can still show itself for low battery.
			/// </summary>
			private class SDisabled : SUIConstructState<SDisabled, EmptyParam>, IOperation
			{
				/// <summary>
				/// Unlike SEnabled, a missing content view fails entry with false rather than only
				/// being verified.
				/// </summary>
				protected override bool OnEnter( in EmptyParam? pParam )
				{
					QEDebug.Log.Info( "Sdisabled state enter" );
					if (Class.m_pContentView == null) 
					{
						QEDebug.Log.Error( "Failed to disable base station overlay because content view is unavailable." );
						return false;
					}

					Class.m_pContent = AddLocator( placeholder: 0 );
					if (Class.m_pContent == null) 
					{
						QEDebug.Log.Error( "Failed to create base station disabled-state content locator." );
						return false;
					}

					Class.m_pContent.Resource = Class.m_pContentView.GetGraphResource();
					Class.m_pContent.Scale = Class.m_pContentView.GetWindowScale();

					// Hiding goes through Content's display state, so a visible overlay fades out
					// rather than vanishing.
					Class.m_pContentView.Hide();

					return true;
				}

				protected override void OnLeave()
				{
					QEDebug.Log.Info( "Sdisabled state leave" );
				}

				/// <summary>
				/// Geometry is still recomputed, so the stored scale and window position stay
				/// current while hidden.
				/// </summary>
				void IOperation.SetSize( in OVERLAY_SIZE value )
				{
					if (Class.m_pContentView == null)
					{
						return;
					}
					Class.m_pContentView.SetSize( in value );

					Class.RefreshMonitorList();
				}

				void IOperation.SetOpacity( in OVERLAY_OPACITY value )
				{
					if (Class.m_pContentView == null)
					{
						return;
					}
					Class.m_pContentView.SetOpacity( in value );
				}
				void IOperation.SetDuration( in OVERLAY_DURATION value )
				{
					if (Class.m_pContentView == null)
					{
						return;
					}
					Class.m_pContentView.SetDuration( in value );
				}

				void IOperation.MoveWindow( in OVERLAY_POSITION value )
				{
					if (Class.m_pContentView == null)
					{
						return;
					}
					Class.m_pContentView.MoveWindow( in value );
					Class.RefreshMonitorList();
				}

				void IOperation.SwitchMonitor( in OVERLAY_FRAME value )
				{
					if (Class.m_pContentView == null)
					{
						return;
					}
					Class.m_pContentView.SwitchMonitor( in value );
					Class.RefreshMonitorList();
				}

				/// <summary>
				/// Pages are forwarded without SEnabled's CLASSIC provider filter.
				/// </summary>
				void IOperation.ShowPage( in OVERLAY_PAGE_SHOW value )
				{
					if (Class.m_pContentView == null)
					{
						return;
					}
					Class.m_pContentView.ShowPage( in value );
				}

				void IOperation.FetureSelection( in FEATURE_SELECTION value )
				{
					if (Class.m_pContentView == null)
					{
						return;
					}
					Class.m_pContentView.FetureSelection( in value );
				}

				void IOperation.RadialItems( in RADIAL_ITEMS value )
				{
					if (Class.m_pContentView == null)
					{
						return;
					}
					Class.m_pContentView.RadialItems( in value );
				}

				void IOperation.UpdateProductsState( in BS_PROVIDERS value )
				{
					if (Class.m_pContentView == null)
					{
						return;
					}
					Class.m_pContentView.UpdateProductsState( in value );
				}

				void IOperation.UpdateProductState( BSControlProviderType type, Boolean bReady )
				{
					if (Class.m_pContentView == null)
					{
						return;
					}
					Class.m_pContentView.UpdateProductState( type, bReady );
				}

				void IOperation.UpdateFeatureState( BSControlProviderType type, in FEATURE_STATE value )
				{
					if (Class.m_pContentView == null)
					{
						return;
					}
					Class.m_pContentView.UpdateFeatureState( type, in value );
				}
				/// <summary>
				/// Alerts are dropped while disabled.
				/// </summary>
				void IOperation.TriggerAlert()
				{
				}

				/// <summary>
				/// The mode is still tracked while disabled, so RADIAL handling is correct after
				/// re-enabling.
				/// </summary>
				void IOperation.ControlModeChange( in CONTROL_MODE value )
				{
					if (Class.m_pContentView == null)
					{
						return;
					}
					Class.m_CurrentMode = value.Mode;
					Class.m_pContentView.ControlModeChange( in value );
				}

				void IOperation.SwitchPage( ViewType value, BSControlProviderType type )
				{
					if (Class.m_pContentView == null)
					{
						return;
					}
					Class.m_pContentView.SwitchPage( value, type );
				}

				void IOperation.SetBatteryStatus( BSControlProviderType type, in BATTERY_STATUS value )
				{
					if (Class.m_pContentView == null)
					{
						return;
					}
					Class.m_pContentView.SetBatteryStatus( type, in value );
				}

				void IOperation.SetGameChatBalance( BSControlProviderType type, in Byte value )
				{
					if (Class.m_pContentView == null)
					{
						return;
					}
					Class.m_pContentView.SetGameChatBalance( type, value );
				}

				void IOperation.SetMicVolume( BSControlProviderType type, in Single value )
				{
					if (Class.m_pContentView == null)
					{
						return;
					}
					Class.m_pContentView.SetMicVolume( type, value );
				}

				void IOperation.SetMicMute( BSControlProviderType type, in Boolean value )
				{
					if (Class.m_pContentView == null)
					{
						return;
					}
					Class.m_pContentView.SetMicMute( type, value );
				}

				void IOperation.FootstepBoosterSwitch( BSControlProviderType type, in Boolean value )
				{
					if (Class.m_pContentView == null)
					{
						return;
					}
					Class.m_pContentView.FootstepBoosterSwitch( type, value );
				}

				void IOperation.SetRenderVolume( BSControlProviderType type, in Single value )
				{
					if (Class.m_pContentView == null)
					{
						return;
					}
					Class.m_pContentView.SetRenderVolume( type, value );
				}

				void IOperation.SetProductColor( BSControlProviderType type, in Byte value )
				{
					if (Class.m_pContentView == null)
					{
						return;
					}
					Class.m_pContentView.SetProductColor( type, value );
				}

				void IOperation.SetRenderMute( BSControlProviderType type, in Boolean bMuted )
				{
					if (Class.m_pContentView == null)
					{
						return;
					}
					Class.m_pContentView.SetRenderMute( type, bMuted );
				}

				void IOperation.SetSidetone( BSControlProviderType type, in Byte value )
				{
					if (Class.m_pContentView == null)
					{
						return;
					}
					Class.m_pContentView.SetSidetone( type, value );
				}

				void IOperation.SetEqualizer( BSControlProviderType type, in OVERLAY_EQUALIZER value )
				{
					if (Class.m_pContentView == null)
					{
						return;
					}
					Class.m_pContentView.SetEqualizer( type, in value );
				}

				void IOperation.SetMicEqualizer( BSControlProviderType type, in OVERLAY_EQUALIZER value )
				{
					if (Class.m_pContentView == null)
					{
						return;
					}
					Class.m_pContentView.SetMicEqualizer( type, in value );
				}

				void IOperation.SetSpatialSoundMode( BSControlProviderType type, in HIDV3SpatialSoundMode value )
				{
					if (Class.m_pContentView == null)
					{
						return;
					}
					Class.m_pContentView.SetSpatialSoundMode( type, value );
				}

				void IOperation.SetAmbientSoundControl( BSControlProviderType type, in AmbientSoundControlState value )
				{
					if (Class.m_pContentView == null)
					{
						return;
					}
					Class.m_pContentView.SetAmbientSoundControl( type, value );
				}

				void IOperation.SetAudioVoiceBalance( BSControlProviderType type, in Byte value )
				{
					if (Class.m_pContentView == null)
					{
						return;
					}
					Class.m_pContentView.SetAudioVoiceBalance( type, value );
				}

				void IOperation.SetPolarPattern( BSControlProviderType type, in POLAR_PATTERN value )
				{
					if (Class.m_pContentView == null)
					{
						return;
					}
					Class.m_pContentView.SetPolarPattern( type, value );
				}

				void IOperation.FeaturePointer( BSControlProviderType type, in FEATURE_SELECTION value )
				{
					if (Class.m_pContentView == null)
					{
						return;
					}
					Class.m_pContentView.FeaturePointer( type, in value );
				}

				/// <summary>
				/// Association notices are dropped while disabled.
				/// </summary>
				void IOperation.AssociationNotify( in FEATURE_ASSOCIATION value )
				{
				}

				void IOperation.OnFeatureExcute( in FEATURE_EXCUTE value )
				{
					if (Class.m_pContentView == null)
					{
						return;
					}
					Class.m_pContentView.OnFeatureExcute( in value );
				}
				/// <summary>
				/// Paired product info still updates the battery view and its layer while disabled.
				/// </summary>
				void IOperation.OnPairedProductInfo( in PAIRED_PRODUCT_INFO value )
				{
					if (Class.m_pContentView == null)
					{
						return;
					}
					Class.m_pContentView.OnPairedProductInfo( in value );

				}

			}

		}
	}
}
