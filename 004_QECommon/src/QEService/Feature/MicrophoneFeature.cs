using static FeatureRoute.FRBSControlFeature;
using System;
using System.Collections.Generic;
using System.Drawing;
using QEAD;
using QECommon;
using QECommon.Feature;
using QEDebug;

namespace QEService.Feature
{
  /// <summary>
  /// Holds no state of its own. The nested classes group the adapters by setting, and then by the
  /// HID protocol version of the device.
  /// </summary>
  class MicrophoneFeature
  {
    public class Availability
    {
      /// <summary>
      /// Read-only HIDV3 adapter that copies the device's microphone-availability flag into
      /// MicrophoneInfo.Available on the RC device model, both at registration and on every later
      /// HID change.
      /// </summary>
      public class HIDV3: 
        FeatureTemplate.ReadonlyUnmanagedHIDV3Service<HIDV3_STATE, HIDV3MicAvailabilityProp, HIDV3MicAvailabilityProp.Service>
      {
        public HIDV3( 
          ServiceIPC ipc,
          HIDV3Device hid,
          RCDevice rcDevice, 
          params SetResp<HIDV3_STATE>[] pListeners ) : 
          base( ipc, hid, pListeners, null )
        {
          // Kept for Register, Unregister and OnHIDPropertyChanged, which all work on
          // m_RCDevice.DeviceInformation.MicrophoneInfo.
          m_RCDevice = rcDevice;
        }

        public override bool Register()
        {
          // The base must register first: the initial Available value is read from
          // m_PropertyService further down. When this returns false, nothing on the RC device is
          // touched.
          if( !base.Register() )
          {
            return false;
          }

          var deviceInfo = m_RCDevice.DeviceInformation;
          // MicrophoneInfo is shared by several adapters on the same RCDevice, each filling a
          // different field. It is created only when absent so that fields already set by another
          // adapter are kept.
          if( deviceInfo.MicrophoneInfo is null )
          {
            deviceInfo.MicrophoneInfo = new RCDevice.DeviceInfo.Microphone();
          }
          // The bool On flag is converted to the int the RC value holds. Local changes are routed
          // to RCDevice.OnLocalMicAvailableChanged so the device model can report them.
          m_RCDevice.DeviceInformation.MicrophoneInfo.Available = new RCDevice.DeviceInfo.IntValue( m_RCDevice.GetMessageOwner() )
          {
            Value = BYTE.Convert( m_PropertyService.Get().On ),
            OnLocalValueChanged = m_RCDevice.OnLocalMicAvailableChanged
          };
          return true;
        }

        public override void Unregister()
        {
          // Destroys and drops the whole shared MicrophoneInfo, including the Status, Sidetone,
          // Gain and other fields set by other adapters. Those adapters rebuild their fields only
          // on their own next Register or OnProfileStarted.
          m_RCDevice.DeviceInformation.MicrophoneInfo?.Destroy();
          m_RCDevice.DeviceInformation.MicrophoneInfo = null;
          base.Unregister();
        }

        protected override void OnHIDPropertyChanged( in HIDV3_STATE value )
        {
          base.OnHIDPropertyChanged( in value );
          // The null-conditional chain makes this a no-op after Unregister or before Register,
          // when MicrophoneInfo or Available is missing.
          m_RCDevice.DeviceInformation.MicrophoneInfo?.Available?.LocalValueChanged( BYTE.Convert( value.On ) );
        }

        private readonly RCDevice m_RCDevice;
      }
    }

    public class State
    {
      public class ReadOnly
      {
        /// <summary>
        /// Mirrors the device's mic on/off byte from an HIDV1 device onto IPC. It can also apply
        /// the byte to the system capture session's mute, and it reflects the byte into the RC
        /// status and availability fields. Nothing outside the device changes the value here.
        /// </summary>
        public class HIDV1:
        FeatureTemplate.ReadWriteNotifyHIDV1Service<byte, MicrophoneStateProp, MicrophoneStateProp.Service, HIDV1MicrophoneStateProp, HIDV1MicrophoneStateProp.Service>,
          IAudioFeature
        {
          /// <summary>
          /// When bSoundCardSyncWithDevice is false, this adapter never touches the capture
          /// session's mute; the RC fields are still updated.
          /// </summary>
          public HIDV1( 
                ServiceIPC ipc, 
                HIDV1Device hid, 
                CaptureSessionFeature captureSessionFeature,
                RCDevice rcDevice,
                bool bSoundCardSyncWithDevice = true,
                int hidLength = 0, 
                SetResp<byte> pListener = null ) : 
            base( ipc, hid, hidLength, null, pListener )
          {
            m_CaptureSessionFeature = captureSessionFeature;
            m_RCDevice = rcDevice;
            m_bSoundCardSyncWithDevice = bSoundCardSyncWithDevice; 
          }

          public override bool Register()
          {
            if( !base.Register() )
            {
              return false;
            }

            RCDevice.DeviceInfo deviceInfo = m_RCDevice.DeviceInformation;
            if( deviceInfo.MicrophoneInfo is null )
            {
              deviceInfo.MicrophoneInfo = new RCDevice.DeviceInfo.Microphone();
            }
            // Status starts from the current IPC value, and Visible is 0 here, whereas the
            // read-write adapters set it to 1. OnRCMicStatusChanged also reports visible = 0, so
            // the two stay consistent.
            m_RCDevice.DeviceInformation.MicrophoneInfo.Status = new RCDevice.DeviceInfo.MicrophoneStatus
            {
              Status = new RCDevice.DeviceInfo.IntValue( m_RCDevice.GetMessageOwner() )
              {
                Value = m_IPCPropertyService.Get(),
                OnLocalValueChanged = OnRCMicStatusChanged
              },

              Visible = new RCDevice.DeviceInfo.IntValue( m_RCDevice.GetMessageOwner() )
              {
                Value = 0
              },
            };


            // Available is seeded from the same mic-state byte as Status. It gets no
            // OnLocalValueChanged of its own, because OnRCMicStatusChanged already forwards
            // availability for both fields.
            m_RCDevice.DeviceInformation.MicrophoneInfo.Available = new RCDevice.DeviceInfo.IntValue( m_RCDevice.GetMessageOwner() )
            {
              Value = m_IPCPropertyService.Get(),
            };
            return true;
          }


          public override void Unregister()
          {
            m_RCDevice.DeviceInformation.MicrophoneInfo?.Destroy();
            m_RCDevice.DeviceInformation.MicrophoneInfo = null;
            base.Unregister();
          }

          protected override void OnHIDPropertyChanged( in byte value )
          {
            base.OnHIDPropertyChanged( in value );
            // Reads m_IPCPropertyService after the base call instead of using the argument. The
            // converted bool is negated to give the mute flag, so a byte that converts to true
            // unmutes the capture session.
            if( m_bSoundCardSyncWithDevice )
            {
              m_CaptureSessionFeature.SetMute( !BYTE.Convert( m_IPCPropertyService.Get() ) );
            }

            // Both RC fields receive the raw byte. Status's local callback, OnRCMicStatusChanged,
            // then reports both status and availability to RCDevice.
            m_RCDevice.DeviceInformation.MicrophoneInfo?.Status?.Status?.LocalValueChanged( value );
            m_RCDevice.DeviceInformation.MicrophoneInfo?.Available?.LocalValueChanged( value );
          }

          public bool OnAudioDeviceConnected( string audioDeviceID, uint mediaInterface, bool bCapture )
          {
            // A newly connected capture device gets the headset's current mute state. This is
            // skipped while the HID device is closed, because the IPC value may then be stale. The
            // method always reports success.
            if( m_bSoundCardSyncWithDevice && IsHIDDeviceOpened() )
            {
              m_CaptureSessionFeature.SetMute( !BYTE.Convert( m_IPCPropertyService.Get() ) );
            }
            return true;
          }

          public void OnAudioDeviceDisconnected( string audioDeviceID, bool bCapture )
          {
          }

          /// <summary>
          /// A single local status change reports the status with visible 0 and also reports the
          /// same value as availability, so both remote fields move together.
          /// </summary>
          private void OnRCMicStatusChanged( in int value )
          {
            m_RCDevice.OnLocalMicStatusChanged( new RCDeviceJson.DeviceInfo.MicrophoneStatus
            {
              status = value,
              visible = 0
            } );
            m_RCDevice.OnLocalMicAvailableChanged( value );
          }


          private readonly CaptureSessionFeature m_CaptureSessionFeature;
          private RCDevice m_RCDevice;
          private readonly bool m_bSoundCardSyncWithDevice;
        }

      }


      public class ReadWrite
      {
        /// <summary>
        /// Microphone mute that lives only in the profile and the system capture session, with no
        /// HID device. The stored byte means mic-on, and IsMuted returns its negation.
        /// </summary>
        public class SystemMute :
            IAudioFeature              
        {

          public SystemMute(
            IProfile profile,
            MessageOwner messageOwner,
            RCDevice rcDevice,
            CaptureSessionFeature captureSessionFeature, 
            bool bDefaultValue = false,
            SetResp<bool> pListener = null )
          {
            m_Profile = profile;
            m_MessageOwner = messageOwner;
            m_RCDevice = rcDevice;
            m_CaptureSessionFeature = captureSessionFeature;
            m_bDefaultValue = bDefaultValue;
            m_State = pListener;
            m_MicrophoneStateProf = new MicrophoneStateProf();
          }


          public bool Register()
          {
            // The profile default is the negation of bDefaultValue, so the default of false (not
            // muted) stores the mic-on byte. The capture-session mute notification is registered
            // after the profile because its handler writes to the profile.
            m_MicrophoneStateProf.Register( m_Profile, BYTE.Convert( !m_bDefaultValue ), OnProfilePropertyChanged, false, m_MessageOwner, true );
            m_CaptureSessionFeature.RegisterMuteNotification( OnCaptureSessionMuteChanged );
            return true;
          }

          public void Unregister()
          {
            // Teardown runs in the reverse order of Register, so no mute notification can write to
            // a profile that has already been unregistered.
            m_CaptureSessionFeature.UnregisterMuteNotification( OnCaptureSessionMuteChanged );
            m_MicrophoneStateProf.Unregister();
          }

          /// <summary>
          /// Must run after Register, since the initial Status value is read from the profile.
          /// Visible is 1, and both remote and local callbacks are wired so the RC side can change
          /// the mute.
          /// </summary>
          public void OnProfileStarted()
          {
            RCDevice.DeviceInfo deviceInfo = m_RCDevice.DeviceInformation;
            if( deviceInfo.MicrophoneInfo is null )
            {
              deviceInfo.MicrophoneInfo = new RCDevice.DeviceInfo.Microphone();
            }
            m_RCDevice.DeviceInformation.MicrophoneInfo.Status = new RCDevice.DeviceInfo.MicrophoneStatus
            {
              Status = new RCDevice.DeviceInfo.IntValue( m_RCDevice.GetMessageOwner() )
              {
                Value = m_MicrophoneStateProf.Get(),
                OnRemoteValueChanged = OnRCRemoteMicStatusChanged,
                OnLocalValueChanged = OnRCLocalMicStatusChanged
              },

              Visible = new RCDevice.DeviceInfo.IntValue( m_RCDevice.GetMessageOwner() )
              {
                Value = 1
              }
            };
          }

          public void OnProfileStopped()
          {
            m_RCDevice.DeviceInformation.MicrophoneInfo?.Destroy();
            m_RCDevice.DeviceInformation.MicrophoneInfo = null;
          }

          public bool IsMuted()
          {
            return !BYTE.Convert( m_MicrophoneStateProf.Get() );
          }

          public bool OnAudioDeviceConnected( string audioDeviceID, uint mediaInterface, bool bCapture )
          {
            bool bMute;
            // Pulls the mute state from the capture session once a device connects and feeds it
            // through the same path as a mute notification. When GetMuteState fails, nothing
            // changes.
            if( m_CaptureSessionFeature.GetMuteState( out bMute ) )
            {
              OnCaptureSessionMuteChanged( bMute );
            }
            return true;
          }

          public void OnAudioDeviceDisconnected( string audioDeviceID, bool bCapture )
          {
          }

          /// <summary>
          /// The capture session is the source here. The profile stores the mic-on byte, so bMute
          /// true stores the converted false. The RC status gets the same byte, and the listener
          /// receives the mute flag itself.
          /// </summary>
          private void OnCaptureSessionMuteChanged( bool bMute )
          {
            m_MicrophoneStateProf.Set( BYTE.Convert( !bMute ) );
            m_RCDevice.DeviceInformation.MicrophoneInfo?.Status?.Status?.LocalValueChanged( BYTE.Convert( !bMute ) );
            m_State?.Invoke( bMute );
          }

          /// <summary>
          /// The profile is the source here. The mute flag is the converted byte negated. It goes
          /// to the capture session and the listener, while the RC status receives the raw byte.
          /// </summary>
          private void OnProfilePropertyChanged( in byte value )
          {
            bool bMute = !BYTE.Convert( value );
            m_CaptureSessionFeature.SetMute( bMute );
            m_RCDevice.DeviceInformation.MicrophoneInfo?.Status?.Status?.LocalValueChanged( value );
            m_State?.Invoke( bMute );
          }

          /// <summary>
          /// The remote int is read as a bool, stored as the mic-on byte, and the capture session
          /// is muted when that bool is false. For example, value 1 stores mic-on, calls
          /// SetMute(false) and invokes the listener with false.
          /// </summary>
          private void OnRCRemoteMicStatusChanged( in int value )
          {
            bool bMute = Convert.ToBoolean( value );
            m_MicrophoneStateProf.Set( BYTE.Convert( bMute ) );
            m_CaptureSessionFeature.SetMute( !bMute );
            m_State?.Invoke( !bMute );
          }

          private void OnRCLocalMicStatusChanged( in int value )
          {
            // Forwards a local status change to RCDevice with visible 1, matching the Visible
            // value set in OnProfileStarted.
            m_RCDevice.OnLocalMicStatusChanged( new RCDeviceJson.DeviceInfo.MicrophoneStatus
            {
              status = value,
              visible = 1
            } );
          }

          private readonly RCDevice m_RCDevice;
          private readonly MicrophoneStateProf m_MicrophoneStateProf;
          private readonly IProfile m_Profile;
          private readonly MessageOwner m_MessageOwner;

          private readonly CaptureSessionFeature m_CaptureSessionFeature;
          private readonly bool m_bDefaultValue;
          private readonly SetResp<bool> m_State;
        }

        /// <summary>
        /// Read-write mic on/off for HIDV1 devices. The byte (read as mic-on) is kept equal across
        /// profile, HID and IPC, and is optionally applied to the capture session. Handles button
        /// actions for CAPTURE_MIC_ON_OFF, and tells overlay listeners and the sidetone adapter
        /// through events.
        /// </summary>
        public class HIDV1:
        FeatureTemplate.ReadWriteNotifyProfileHIDV1Service<byte, MicrophoneStateProf, MicrophoneStateProp, MicrophoneStateProp.Service, HIDV1MicrophoneStateProp, HIDV1MicrophoneStateProp.Service>,
          IAudioFeature
        {
          /// <summary>
          /// OnStateChanged receives the mute flag, which is the negated mic-on byte.
          /// AssociationChanged fires when an action turns the mic off while sidetone is enabled.
          /// ResetGain fires when an action turns the mic on while the last captured volume is 0.
          /// </summary>
          public event Action<bool> OnStateChanged;
          public event Action AssociationChanged;
          public event Action ResetGain;

          public HIDV1( 
            IProfile profile, 
            MessageOwner messageOwner, 
            RCDevice rcDevice, 
            ServiceIPC ipc, 
            HIDV1Device hid , 
            CaptureSessionFeature captureSessionFeature, 
            bool bSoundCardSyncWithDevice = true,
            int hidLength = 0, 
            SetResp<byte> onChanged = null, 
            FeatureRoute.FRBSControlFeature.FRBSProvider crossControlProvider = null ) :
            base( profile, messageOwner, ipc, hid, hidLength, 1, null, onChanged, crossControlProvider, BSControlFeature.CAPTURE_MIC_ON_OFF )
          {
            m_CaptureSessionFeature = captureSessionFeature;
            m_RCDevice = rcDevice;
            m_bSoundCardSyncWithDevice = bSoundCardSyncWithDevice;
            // Starts at 1.0, so no ResetGain is raised before the first capture-volume
            // notification arrives.
            m_CurVolume = 1.0f;
          }


          public override bool Register()
          {
            if( !base.Register() )
            {
              return false;
            }
            // The volume notification keeps m_CurVolume current for the ResetGain checks and for
            // the overlay volume updates.
            m_CaptureSessionFeature.RegisterVolumeNotification( OnCaptureSessionVolumeChanged );
            return true;
          }


          public override void Unregister()
          {
            // Drops all external subscribers so that later actions or delayed applies call nothing
            // outside, and a re-registered instance starts with none.
            OnStateChanged = null;
            ResetGain = null;
            AssociationChanged = null;
            m_CaptureSessionFeature.UnregisterVolumeNotification( OnCaptureSessionVolumeChanged );
            base.Unregister();
          }


          protected override void OnProfilePropertyChanged( in byte value )
          {
            base.OnProfilePropertyChanged( in value );
            // Reads the profile after the base call, not the argument, to set the capture mute;
            // then it updates the overlay.
            m_CaptureSessionFeature.SetMute( !BYTE.Convert( m_ProfileProperty.Get() ) );
            OnValueChanged( value );
          }

          public override void OnProfileStarted()
          {
            // The base runs first. Status is then seeded from the profile byte, widened to int,
            // with both remote and local callbacks wired.
            base.OnProfileStarted();
            RCDevice.DeviceInfo deviceInfo = m_RCDevice.DeviceInformation;
            if( deviceInfo.MicrophoneInfo is null )
            {
              deviceInfo.MicrophoneInfo = new RCDevice.DeviceInfo.Microphone();
            }
            m_RCDevice.DeviceInformation.MicrophoneInfo.Status = new RCDevice.DeviceInfo.MicrophoneStatus
            {
              Status = new RCDevice.DeviceInfo.IntValue( m_RCDevice.GetMessageOwner() )
              {
                Value = Convert.ToInt32( m_ProfileProperty.Get() ),
                OnRemoteValueChanged = OnRCRemoteMicStatusChanged,
                OnLocalValueChanged = OnRCLocalMicStatusChanged
              },

              Visible = new RCDevice.DeviceInfo.IntValue( m_RCDevice.GetMessageOwner() )
              {
                Value = 1
              }
            };
          }


          public override void OnProfileStopped()
          {
            m_RCDevice.DeviceInformation.MicrophoneInfo?.Destroy();
            m_RCDevice.DeviceInformation.MicrophoneInfo = null;
            base.OnProfileStopped();
          }

          /// <summary>
          /// Remote writes go through the base SetProperty, which handles the stores. The overlay
          /// is told directly, since SetProperty is not shown to do that.
          /// </summary>
          private void OnRCRemoteMicStatusChanged( in int value )
          {
            byte status = ( byte )value;
            SetProperty( status );
            OnValueChanged( status );
          }

          private void OnRCLocalMicStatusChanged( in int value )
          {
            m_RCDevice.OnLocalMicStatusChanged( new RCDeviceJson.DeviceInfo.MicrophoneStatus
            {
              status = value,
              visible = 1
            } );
          }

          /// <summary>
          /// Central reaction to a changed byte. It applies the capture mute (when sync is on) from
          /// the IPC value, sends the raw byte to the RC status, and raises OnStateChanged with the
          /// mute flag.
          /// </summary>
          protected override void OnPropertyChanged( in byte state )
          {
            if( m_bSoundCardSyncWithDevice )
            {
              m_CaptureSessionFeature.SetMute( !BYTE.Convert( m_IPCPropertyService.Get() ) );
            }
            m_RCDevice.DeviceInformation.MicrophoneInfo?.Status?.Status?.LocalValueChanged( state );
            OnStateChanged?.Invoke( !BYTE.Convert( state ) );
          }


          protected override void OnIPCPropertyChanged( in byte value )
          {
            base.OnIPCPropertyChanged( in value );
            OnValueChanged( value );
          }

          public bool OnAudioDeviceConnected( string audioDeviceID, uint mediaInterface, bool bCapture )
          {
            // Reuses OnPropertyChanged with the current IPC value, so a newly attached capture
            // device and the RC status both pick up the headset's state; only done while the HID
            // device is open.
            if( m_bSoundCardSyncWithDevice && IsHIDDeviceOpened() )
            {
              OnPropertyChanged( m_IPCPropertyService.Get() );
            }
            return true;
          }

          public void OnAudioDeviceDisconnected( string audioDeviceID, bool bCapture )
          {
          }


          /// <summary>
          /// When bAction is false, this only re-sends the current state and volume to the overlay.
          /// Value 0 toggles at once; any other value stages a target and restarts the delay, and
          /// OnDelayAction applies it later. For example, with the profile on, no delay running and
          /// value 0: the mic turns off, the sidetone association fires when enabled, all three
          /// stores get off, and OnStateChanged receives true.
          /// </summary>
          public override void OnFeatureRouteAction( int value, bool bAction )
          {
            bool bCurrentMute = BYTE.Convert( m_ProfileProperty.Get() );
            if( !bAction )
            {
              OnValueChanged( BYTE.Convert( bCurrentMute ) );
              OnVolumeChanged( m_CurVolume );
              return;
            }
            bool bActive = value == 0;
            if( IsValidAction( value ) )
            {
              bool bValue;
              if( bActive )
              {
                // While a staged target is pending, a value-0 press toggles from that target
                // rather than from the stored value, so the toggle follows what the overlay is
                // currently showing.
                bCurrentMute = IsDelayRunning() ? m_DelayActionValue : bCurrentMute;
                bValue = !bCurrentMute;
                if( m_bSideToneEnabled && !bValue )
                {
                  NotifyAssociationChanged();
                  AssociationChanged?.Invoke();
                }
                else if( ( m_CurVolume == 0.0f && bValue ) )
                {
                  ResetGain?.Invoke();
                }
                // Profile, HID and IPC are written in this order, so all three stores hold the new
                // value before listeners are told.
                m_ProfileProperty.Set( BYTE.Convert( bValue ) );
                m_HIDPropertyService.Set( BYTE.Convert( bValue ) );
                m_IPCPropertyService.Notify( BYTE.Convert( bValue ) );
                OnStateChanged?.Invoke( !bValue );
              }
              else
              {
                // A positive value stages mic-on and a negative value stages mic-off. The overlay
                // below shows the staged value before it is applied.
                bValue = value > 0;
                m_DelayActionValue = bValue;
                ResetDelayAction();
              }
              OnValueChanged( BYTE.Convert( bValue ) );
              OnVolumeChanged( m_CurVolume );
            }
          }

          protected override void OnActionTimeout()
          {
            // When the delay window ends, the association and ResetGain conditions are re-checked
            // against the stored value, the overlay is refreshed with it, and the control state is
            // reset to NONE.
            bool bCurrentMute = BYTE.Convert( m_ProfileProperty.Get() );
            if( m_bSideToneEnabled && !bCurrentMute )
            {
              NotifyAssociationChanged();
              AssociationChanged?.Invoke();
            }
            else if( m_CurVolume == 0.0f && bCurrentMute )
            {
              ResetGain?.Invoke();
            }
            OnValueChanged( BYTE.Convert( bCurrentMute ) );
            OnVolumeChanged( m_CurVolume );
            OnActionProcessing( BSControlState.NONE );
          }


          /// <summary>
          /// The overlay always receives HIDV3_STATE, with On set to the negated byte (the mute
          /// flag), so it sees the same shape as from the HIDV3 adapter.
          /// </summary>
          private void OnValueChanged( in byte value )
          {
            Log.Info( $"Send to Overlay Microphone Mute Status changed: {!BYTE.Convert( value )}" );
            HIDV3_STATE status = new HIDV3_STATE
            {
              On = !BYTE.Convert( value )
            };
            // The listener list is locked while it is iterated, so other code that locks the same
            // list cannot change it mid-loop.
            lock( m_NotifyListeners )
            {
              foreach( IOverlayControlPropertyListened listener in m_NotifyListeners )
              {
                listener.OnDeviceMuteStatusChanged( m_ProviderType, status );
              }
            }
          }

          private void OnVolumeChanged( in float volume )
          {
            lock( m_NotifyListeners )
            {
              foreach( IOverlayControlPropertyListened listener in m_NotifyListeners )
              {
                listener.OnMicVolumeChanged( m_ProviderType, volume );
              }
            }
          }


          private void OnCaptureSessionVolumeChanged( float volume )
          {
            m_CurVolume = volume;
          }


          /// <summary>
          /// Applies the staged target only when it differs from the stored value. It uses the same
          /// association and ResetGain rules, and the same store order, as the immediate path.
          /// </summary>
          protected override void OnDelayAction()
          {
            if( BYTE.Convert( m_ProfileProperty.Get() ) != m_DelayActionValue )
            {
              if( m_bSideToneEnabled && !m_DelayActionValue )
              {
                NotifyAssociationChanged();
                AssociationChanged?.Invoke();
              }
              else if( ( m_CurVolume == 0.0f && m_DelayActionValue ) )
              {
                ResetGain?.Invoke();
              }
              m_ProfileProperty.Set( BYTE.Convert( m_DelayActionValue ) );
              m_HIDPropertyService.Set( BYTE.Convert( m_DelayActionValue ) );
              m_IPCPropertyService.Notify( BYTE.Convert( m_DelayActionValue ) );
              OnValueChanged( BYTE.Convert( m_DelayActionValue ) );
              OnVolumeChanged( m_CurVolume );
              OnStateChanged?.Invoke( !m_DelayActionValue );
            }
          }

          /// <summary>
          /// Called when another feature forces the mute state. Muting writes 0 only if the profile
          /// holds 1, and unmuting writes 1 only if it holds 0, so any other byte is left alone.
          /// Neither the overlay nor OnStateChanged is told from here.
          /// </summary>
          public void OnAssociationChanged( bool bMute )
          {
            if( bMute )
            {
              if (m_ProfileProperty.Get() == 1)
              {
                m_ProfileProperty.Set((byte)0);
                m_HIDPropertyService.Set((byte)0);
                m_IPCPropertyService.Notify((byte)0);
              }
              return;
            }
            if( m_ProfileProperty.Get() == 0 )
            {
              m_ProfileProperty.Set((byte)1);
              m_HIDPropertyService.Set((byte)1);
              m_IPCPropertyService.Notify((byte)1);
            }
          }

          public void OnSideToneEnabledChanged( bool bEnabled )
          {
            // m_bSideToneEnabled is volatile, so action handlers read the latest value written
            // from any thread.
            m_bSideToneEnabled = bEnabled;
          }

          /// <summary>
          /// The SIDETONE flag tells overlay listeners that the mute change affected the sidetone
          /// feature.
          /// </summary>
          private void NotifyAssociationChanged()
          {
            FEATURE_ASSOCIATION association = new FEATURE_ASSOCIATION
            {
              ProviderType = m_ProviderType,
              Feature = m_FeatureID,
              Flag = AssociationFlag.SIDETONE
            };
            lock( m_NotifyListeners )
            {
              foreach( IOverlayControlPropertyListened listener in m_NotifyListeners )
              {
                listener.OnFeatureAssociationChanged( association );
              }
            }
          }

          private readonly CaptureSessionFeature m_CaptureSessionFeature;
          private RCDevice m_RCDevice;
          private readonly bool m_bSoundCardSyncWithDevice;
          /// <summary>
          /// The last volume reported by the capture session. The ResetGain checks test it for
          /// exactly 0.0.
          /// </summary>
          private float m_CurVolume;
          /// <summary>
          /// The staged mic-on target, valid only while the delay timer runs.
          /// </summary>
          private bool m_DelayActionValue;
          private volatile bool m_bSideToneEnabled;
        }

        /// <summary>
        /// Read-write mic mute for HIDV3 devices. Here HIDV3_STATE.On means muted, which is the
        /// opposite sense of the HIDV1 byte, so the RC status receives !On. Values are kept in step
        /// across profile and property service; button actions and the sidetone association follow
        /// the HIDV1 adapter's pattern.
        /// </summary>
        public class HIDV3:
        FeatureTemplate.ReadWriteHIDV3Service<HIDV3_STATE, HIDV3MicMuteProf, HIDV3MicMuteProp, HIDV3MicMuteProp.Service>
        {
          /// <summary>
          /// OnStateChanged, declared further down, is a public field of this delegate type rather
          /// than an event; it receives On, the mute flag.
          /// </summary>
          public delegate void StateChange( bool value );
          public event Action ResetGain;

          public HIDV3( ServiceIPC ipc, HIDV3Device hid, IProfile profile, MessageOwner messageOwner, RCDevice rcDevice ):
           base( ipc, hid, profile, messageOwner, featureID: BSControlFeature.CAPTURE_MIC_ON_OFF ) 
          {
             m_RCDevice = rcDevice;
          }
          public override void OnProfileStarted()
          {
            base.OnProfileStarted();
            RCDevice.DeviceInfo deviceInfo = m_RCDevice.DeviceInformation;
            if( deviceInfo.MicrophoneInfo is null )
            {
              deviceInfo.MicrophoneInfo = new RCDevice.DeviceInfo.Microphone();
            }
            // The RC status is mic-on, so it is seeded from the negated On flag.
            m_RCDevice.DeviceInformation.MicrophoneInfo.Status = new RCDevice.DeviceInfo.MicrophoneStatus
            {
              Status = new RCDevice.DeviceInfo.IntValue( m_RCDevice.GetMessageOwner() )
              {
                Value = BYTE.Convert( !m_ProfileProperty.Get().On ),
                OnRemoteValueChanged = OnRCRemoteMicStatusChanged,
                OnLocalValueChanged = OnRCLocalMicStatusChanged
              },

              Visible = new RCDevice.DeviceInfo.IntValue( m_RCDevice.GetMessageOwner() )
              {
                Value = 1
              }
            };
          }

          public override void OnProfileStopped()
          {
            m_RCDevice.DeviceInformation.MicrophoneInfo?.Destroy();
            m_RCDevice.DeviceInformation.MicrophoneInfo = null;
            base.OnProfileStopped();
          }

          public override void Unregister()
          {
            // OnStateChanged is cleared before the base teardown and ResetGain after it, so
            // neither is called from now on.
            OnStateChanged = null;
            base.Unregister();
            ResetGain = null;
          }
          

          public void OnAvailabilityChanged( in HIDV3_STATE state )
          {
            // Availability reported by Availability.HIDV3 enables or disables this feature for
            // button actions.
            SetAvailable( state.On );
          }


          private void OnRCRemoteMicStatusChanged( in int value )
          {
            // The remote value is mic-on, so it is negated into On; for example, 1 becomes On =
            // false (unmuted).
            SetProperty( new HIDV3_STATE( !Convert.ToBoolean( value ) ) );
          }

          private void OnRCLocalMicStatusChanged( in int value )
          {
            m_RCDevice.OnLocalMicStatusChanged( new RCDeviceJson.DeviceInfo.MicrophoneStatus
            {
              status = value,
              visible = 1
            } );
          }

          /// <summary>
          /// Same scheme as the HIDV1 adapter, with On as the mute flag. Value 0 flips On and
          /// writes profile, then property Set and Notify. A nonzero value stages muted for
          /// negative values and unmuted for positive ones, which matches HIDV1, where a positive
          /// value means mic-on.
          /// </summary>
          public override void OnFeatureRouteAction( int value, bool bAction )
          {
            HIDV3_STATE state = m_ProfileProperty.Get();
            if( !bAction )
            {
              OnValueChanged( state );
              OnMicVolumeChanged( m_CurVolume );
              return;
            }
            bool bActive = value == 0;
            if( IsValidAction( value ) )
            {
              if( bActive )
              {
                // Tested before the flip. !On means the press is about to mute, which triggers the
                // sidetone association. On with zero volume means it is about to unmute, which
                // resets gain.
                if( m_bSideToneEnabled && !state.On )
                {
                  NotifyAssociationChanged();
                }
                else if( ( m_CurVolume == 0.0f && state.On ) )
                {
                  ResetGain?.Invoke();
                }
                state.On = !state.On;
                m_ProfileProperty.Set( state );
                m_PropertyService.Set( state );
                m_PropertyService.Notify( state );
              }
              else
              {
                // Starts from the staged state while the delay runs, so fields other than On are
                // carried over from it; On is then overwritten.
                state = IsDelayRunning() ? m_DelayActionValue : state;
                state.On = value < 0;
                m_DelayActionValue = state;
                ResetDelayAction();
              }
              OnValueChanged( state );
              OnMicVolumeChanged( m_CurVolume );
            }
          }

          protected override void OnActionTimeout()
          {
            // Unlike the HIDV1 adapter, the timeout only re-sends the stored state and volume and
            // resets the control state; it makes no association or ResetGain checks.
            HIDV3_STATE state = m_ProfileProperty.Get();
            OnValueChanged( state );
            OnMicVolumeChanged( m_CurVolume );
            OnActionProcessing( BSControlState.NONE );
          }

          protected override void OnHIDPropertyChanged( in HIDV3_STATE value )
          {
            // In these three change handlers the overlay is told before the base handler runs.
            OnValueChanged( value );
            base.OnHIDPropertyChanged( value );
          }

          protected override void OnIPCPropertyChanged( in HIDV3_STATE value )
          {
            OnValueChanged( value );
            base.OnIPCPropertyChanged( value );
          }

          protected override void OnProfilePropertyChanged( in HIDV3_STATE value )
          {
            OnValueChanged( value );
            base.OnProfilePropertyChanged( value );
          }


          private void OnValueChanged( in HIDV3_STATE value )
          {
            lock( m_NotifyListeners )
            {
              foreach( IOverlayControlPropertyListened listener in m_NotifyListeners )
              {
                listener.OnDeviceMuteStatusChanged( m_ProviderType, value );
              }
            }
          }

          /// <summary>
          /// This is the only place m_CurVolume is written. Until the first call it stays 0, which
          /// the ResetGain checks treat as zero volume.
          /// </summary>
          public void OnMicVolumeChanged( in float volume )
          {
            m_CurVolume = volume;
            lock( m_NotifyListeners )
            {
              foreach( IOverlayControlPropertyListened listener in m_NotifyListeners )
              {
                listener.OnMicVolumeChanged( m_ProviderType, m_CurVolume );
              }
            }
          }

          /// <summary>
          /// Forces On to the requested value only when it differs, writing profile and property
          /// service; calls that do not change the state do nothing.
          /// </summary>
          public void OnAssociationChanged( bool bMute )
          {
            if( !bMute && m_ProfileProperty.Get().On )
            {
              HIDV3_STATE status = new HIDV3_STATE( false );
              m_ProfileProperty.Set( status );
              m_PropertyService.Set( status );
              m_PropertyService.Notify( status );
            }
            else if( bMute && !m_ProfileProperty.Get().On )
            {
              HIDV3_STATE status = new HIDV3_STATE( true );
              m_ProfileProperty.Set( status );
              m_PropertyService.Set( status );
              m_PropertyService.Notify( status );
            }
          }

          protected override void OnPropertyChanged( in HIDV3_STATE state )
          {
            // The RC status is the mic-on int, so On true sends 0 and On false sends 1.
            m_RCDevice.DeviceInformation.MicrophoneInfo?.Status?.Status?.LocalValueChanged( Convert.ToInt32( !state.On ) );
            OnStateChanged?.Invoke( state.On );
          }

          protected override void OnDelayAction()
          {
            // Compares the whole staged struct with the profile value through Equals. Staged On
            // (muting) triggers the sidetone association; staged unmute with zero volume triggers
            // ResetGain.
            if( !m_DelayActionValue.Equals( m_ProfileProperty.Get() ) )
            {
              if( m_bSideToneEnabled && m_DelayActionValue.On )
              {
                NotifyAssociationChanged();
              }
              else if( m_CurVolume == 0.0f && !m_DelayActionValue.On )
              {
                ResetGain?.Invoke();
              }
              m_ProfileProperty.Set( m_DelayActionValue );
              m_PropertyService.Set( m_DelayActionValue );
              m_PropertyService.Notify( m_DelayActionValue );

              OnValueChanged( m_DelayActionValue );
              OnMicVolumeChanged( m_CurVolume );
            }
          }

          public void OnSideToneEnabledChanged( bool bEnabled )
          {
            m_bSideToneEnabled = bEnabled;
          }

          private void NotifyAssociationChanged()
          {
            var association = new FEATURE_ASSOCIATION
            {
              ProviderType = m_ProviderType,
              Feature = m_FeatureID,
              Flag = AssociationFlag.SIDETONE
            };
            lock( m_NotifyListeners )
            {
              foreach( IOverlayControlPropertyListened listener in m_NotifyListeners )
              {
                listener.OnFeatureAssociationChanged( association );
              }
            }
          }

          public StateChange OnStateChanged;

          private RCDevice m_RCDevice;
          private float m_CurVolume;

          private HIDV3_STATE m_DelayActionValue;
          private volatile bool m_bSideToneEnabled;
        }

      }
    }


    public class SideTone
    {
      /// <summary>
      /// Software sidetone level kept in the profile and exposed over IPC and to the RC device,
      /// with no HID device.
      /// </summary>
      public class Software: IFeature,
        IPropListened<SoftwareSidetoneLevelProp, SIDETONE_LEVEL>
      {
        public Software(
          ServiceIPC ipc,
          IProfile profile, 
          MessageOwner messageOwner, 
          RCDevice rcDevice)
        {
          m_IPC = ipc;
          m_Profile = profile;
          m_MessageOwner = messageOwner;
          m_RCDevice = rcDevice;
          m_SidetoneLevelProp = new SoftwareSidetoneLevelProp.Service();
          m_SidetoneLevelProf = new SoftwareSidetoneLevelProf();
        }


        public bool Register()
        {
          // Registers the profile with a default level, then registers the IPC property with this
          // object as listener, so IPC-side changes reach OnChanged.
          m_SidetoneLevelProf.Register( m_Profile, default, OnProfilePropertyChanged, false, m_MessageOwner, true );
          m_SidetoneLevelProp.Register( m_IPC, m_SidetoneLevelProf, this );
          return true;
        }

        public void Unregister()
        {
          m_SidetoneLevelProp.Unregister( m_IPC );
          m_SidetoneLevelProf.Unregister();
        }

        public void OnProfileStarted()
        {
          // Re-publishes the loaded profile level over IPC before the RC field is created.
          m_SidetoneLevelProp.Notify( m_SidetoneLevelProf.Get() );
          RCDevice.DeviceInfo deviceInfo = m_RCDevice.DeviceInformation;
          if( deviceInfo.MicrophoneInfo is null )
          {
            deviceInfo.MicrophoneInfo = new RCDevice.DeviceInfo.Microphone();
          }
          m_RCDevice.DeviceInformation.MicrophoneInfo.Sidetone = new RCDevice.DeviceInfo.IntValue( m_RCDevice.GetMessageOwner() );
          // The RC field holds the level's enum value as a byte widened to int.
          m_RCDevice.DeviceInformation.MicrophoneInfo.Sidetone.Value = ( byte )m_SidetoneLevelProf.Get().eValue;
          m_RCDevice.DeviceInformation.MicrophoneInfo.Sidetone.OnRemoteValueChanged = OnRCSidetoneChanged;
          m_RCDevice.DeviceInformation.MicrophoneInfo.Sidetone.OnLocalValueChanged = m_RCDevice.OnLocalMicSideToneChanged;
        }

        public void OnProfileStopped()
        {
          m_RCDevice.DeviceInformation.MicrophoneInfo?.Destroy();
          m_RCDevice.DeviceInformation.MicrophoneInfo = null;
        }


        /// <summary>
        /// A profile change goes out over IPC and to the RC field.
        /// </summary>
        private void OnProfilePropertyChanged( in SIDETONE_LEVEL level )
        {
          m_SidetoneLevelProp.Notify( level );
          m_RCDevice.DeviceInformation.MicrophoneInfo?.Sidetone?.LocalValueChanged( level.ToByte() );
        }


        /// <summary>
        /// This handler writes only the RC field, not the profile.
        /// </summary>
        void IPropListened<SoftwareSidetoneLevelProp, SIDETONE_LEVEL>.OnChanged( in SIDETONE_LEVEL value )
        {
          Log.Info( $"Sidetone Level changed: {value}" );
          m_RCDevice.DeviceInformation.MicrophoneInfo?.Sidetone?.LocalValueChanged( value.ToByte() );
        }

        /// <summary>
        /// The remote int is cast to byte and turned into a level through FromByte, then stored in
        /// the profile and published over IPC. The RC field is not echoed back.
        /// </summary>
        private void OnRCSidetoneChanged( in int value )
        {
          var level = new SIDETONE_LEVEL();
          byte rawValue = ( byte )value;
          level.eValue = level.FromByte( rawValue );
          m_SidetoneLevelProf.Set( level );
          m_SidetoneLevelProp.Notify( level );
        }


        private readonly SoftwareSidetoneLevelProp.Service m_SidetoneLevelProp;
        private readonly SoftwareSidetoneLevelProf m_SidetoneLevelProf;

        private readonly ServiceIPC m_IPC;
        private readonly IProfile m_Profile;
        private readonly MessageOwner m_MessageOwner;
        private RCDevice m_RCDevice;
      }

      /// <summary>
      /// Sidetone level for HIDV1 devices, cycled by button actions over byte values 0 to 3. When
      /// sidetone is turned on, it clears the mic-test flag over IPC and, if the mic is muted, asks
      /// the mute adapter to unmute.
      /// </summary>
      public class HIDV1:
      FeatureTemplate.ReadWriteNotifyProfileHIDV1Service<SIDETONE_LEVEL, SidetoneLevelProf, SidetoneLevelProp, SidetoneLevelProp.Service, HIDV1SidetoneLevelProp, HIDV1SidetoneLevelProp.Service>
      {
        public event Action<bool> AssociationChanged;
        public event Action<bool> OnSideToneEnabledChanged;

        public HIDV1( ServiceIPC ipc, HIDV1Device hid, IProfile profile, MessageOwner messageOwner, RCDevice rcDevice, int hidLength = 0,
          FeatureRoute.FRBSControlFeature.FRBSProvider crossControlProvider = null ) :
          base( profile, messageOwner, ipc, hid, hidLength, pProvider: crossControlProvider, featureID: BSControlFeature.SIDETONE_CONTROL )
        {
          m_RCDevice = rcDevice;
          // Published over IPC from Register. It is notified with 0 when sidetone becomes enabled
          // or the mic becomes muted.
          m_MicTestRunningProp = new MicTestRunningProp.Service();
        }

        public override bool Register()
        {
          if( !base.Register() )
          {
            return false;
          }
          m_MicTestRunningProp.Register( m_IPC, null, null, 0 );
          return true;
        }


        public override void Unregister()
        {
          m_MicTestRunningProp.Unregister( m_IPC );
          base.Unregister();
          AssociationChanged = null;
          OnSideToneEnabledChanged = null;
        }
      
        public override void OnProfileStarted()
        {
          base.OnProfileStarted();
          RCDevice.DeviceInfo deviceInfo = m_RCDevice.DeviceInformation;
          if( deviceInfo.MicrophoneInfo is null )
          {
            deviceInfo.MicrophoneInfo = new RCDevice.DeviceInfo.Microphone();
          }
          m_RCDevice.DeviceInformation.MicrophoneInfo.Sidetone = new RCDevice.DeviceInfo.IntValue( m_RCDevice.GetMessageOwner() );
          m_RCDevice.DeviceInformation.MicrophoneInfo.Sidetone.Value = m_ProfileProperty.Get().ToByte();
          m_RCDevice.DeviceInformation.MicrophoneInfo.Sidetone.OnRemoteValueChanged = OnRCSidetoneChanged;
          m_RCDevice.DeviceInformation.MicrophoneInfo.Sidetone.OnLocalValueChanged = m_RCDevice.OnLocalMicSideToneChanged;
        }

        public override void OnProfileStopped()
        {
          m_RCDevice.DeviceInformation.MicrophoneInfo?.Destroy();
          m_RCDevice.DeviceInformation.MicrophoneInfo = null;
          base.OnProfileStopped();
        }

        /// <summary>
        /// value &lt; 0 steps back; 0 and positive values step forward. A value-0 press wraps
        /// around the range, while a staged press stops at its ends. For example, level 3 with
        /// value 0 gives 4, which wraps to 0; level 3 staged with +1 gives 4, which is held at 3;
        /// level 0 staged with -1 is held at 0.
        /// </summary>
        public override void OnFeatureRouteAction( int value, bool bAction )
        {
          var soundAction = value < 0 ? BSFeatureSwitch.PREVIOUS : BSFeatureSwitch.NEXT;
          SIDETONE_LEVEL level = m_ProfileProperty.Get();
          if( !bAction )
          {
            OnValueChanged( level );
            return;
          }
          if( !IsValidAction( value ) )
          {
            return;
          }
          bool bActive = value == 0;
          // A staged press starts from the pending target while the delay runs, so repeated
          // presses accumulate.
          level = bActive ? level : IsDelayRunning() ? m_DelayActionValue : level;
          int levelValue = level.ToByte();
          switch( soundAction )
          {
            case BSFeatureSwitch.PREVIOUS:
              levelValue--;
              break;
            case BSFeatureSwitch.NEXT:
              levelValue++;
              break;
          }
          if( levelValue < 0 )
          {
            levelValue = bActive ? 3 : 0;
          }
          else if( levelValue > 3 )
          {
            levelValue = bActive ? 0 : 3;
          }
          byte rawValue = ( byte )levelValue;
          level.FromByte( rawValue );

          if( bActive )
          {
            // Turning sidetone on clears the mic-test flag. If the mic is muted, it raises a
            // MUTE_STATE association and invokes AssociationChanged(false), the same argument the
            // mute adapters' OnAssociationChanged handles by unmuting.
            if( level.eValue != SidetoneLevel.OFF )
            {
              m_MicTestRunningProp.Notify( 0 );
              if( m_bMute )
              {
                NotifyAssociationChanged();
                AssociationChanged?.Invoke( false );
              }
            }
            // HID, profile and IPC are written in this order, and then the RC field gets the new
            // level.
            m_HIDPropertyService.Set( in level );
            m_ProfileProperty.Set( in level );
            m_IPCPropertyService.Notify( in level );
            m_RCDevice.DeviceInformation.MicrophoneInfo?.Sidetone?.LocalValueChanged( level.ToByte() );
          }
          else
          {
            m_DelayActionValue = level;
            ResetDelayAction();
          }
          OnValueChanged( level );
        }

        protected override void OnActionTimeout()
        {
          // Re-sends the stored level to the overlay and resets the control state to NONE,
          // dropping any staged display.
          SIDETONE_LEVEL status = m_ProfileProperty.Get();
          OnValueChanged( status );
          OnActionProcessing( BSControlState.NONE );
        }


        /// <summary>
        /// HID and IPC changes update the RC field here. Profile changes only reach the overlay and
        /// the base handler.
        /// </summary>
        protected override void OnHIDPropertyChanged( in SIDETONE_LEVEL value )
        {
          OnValueChanged( value );
          base.OnHIDPropertyChanged( value );
          m_RCDevice.DeviceInformation.MicrophoneInfo?.Sidetone?.LocalValueChanged( value.ToByte() );
        }

        protected override void OnProfilePropertyChanged( in SIDETONE_LEVEL value )
        {
          OnValueChanged( value );
          base.OnProfilePropertyChanged( value );
        }

        protected override void OnIPCPropertyChanged( in SIDETONE_LEVEL value )
        {
          OnValueChanged( value );
          base.OnIPCPropertyChanged( value );
          m_RCDevice.DeviceInformation.MicrophoneInfo?.Sidetone?.LocalValueChanged( value.ToByte() );
        }

        /// <summary>
        /// Raises the enabled event for any level other than OFF. The level is converted through
        /// ValidatorSideTone so the overlay receives HIDV3_STATUS_LEVEL, as it does from the HIDV3
        /// adapter.
        /// </summary>
        private void OnValueChanged( in SIDETONE_LEVEL value )
        {
          OnSideToneEnabledChanged?.Invoke( value.eValue != SidetoneLevel.OFF );
          HIDV3_STATUS_LEVEL level = HIDV3_STATUS_LEVEL.ValidatorSideTone( value.eValue );
          lock( m_NotifyListeners )
          {
            foreach( IOverlayControlPropertyListened listener in m_NotifyListeners )
            {
              listener.OnSidetoneChanged( m_ProviderType, level );
            }
          }
        }


        /// <summary>
        /// state is the mute adapter's mic-on byte, so it is negated to store muted. Becoming muted
        /// also clears the mic-test flag.
        /// </summary>
        public void OnMicMuteStatusChanged( in byte state )
        {
          m_bMute = !BYTE.Convert( state );
          if( m_bMute )
          {
            m_MicTestRunningProp.Notify( 0 );
          }
        }


        private void OnRCSidetoneChanged( in int value )
        {
          // The remote int is narrowed to byte and cast straight to the enum, so the RC value is
          // taken as a SidetoneLevel value.
          var level = new SIDETONE_LEVEL
          {
            eValue = ( SidetoneLevel )( byte )value
          };
          SetProperty( level );
          OnValueChanged( level );
        }


        protected override void OnDelayAction()
        {
          // Applies the staged level unconditionally, without comparing it to the profile, using
          // the same enable and association rules as the immediate path.
          if( m_DelayActionValue.eValue != SidetoneLevel.OFF )
          {
            m_MicTestRunningProp.Notify( 0 );
            if( m_bMute )
            {
              NotifyAssociationChanged();
              AssociationChanged?.Invoke( false );
            }
          }
          m_HIDPropertyService.Set( in m_DelayActionValue );
          m_ProfileProperty.Set( in m_DelayActionValue );
          m_IPCPropertyService.Notify( in m_DelayActionValue );
          m_RCDevice.DeviceInformation.MicrophoneInfo?.Sidetone?.LocalValueChanged( m_DelayActionValue.ToByte() );

          OnSideToneEnabledChanged?.Invoke( m_DelayActionValue.eValue != SidetoneLevel.OFF );
        }


        private void NotifyAssociationChanged()
        {
          FEATURE_ASSOCIATION association = new FEATURE_ASSOCIATION
          {
            ProviderType = m_ProviderType,
            Feature = m_FeatureID,
            Flag = AssociationFlag.MUTE_STATE
          };
          lock( m_NotifyListeners )
          {
            foreach( IOverlayControlPropertyListened listener in m_NotifyListeners )
            {                
              listener.OnFeatureAssociationChanged( association );
            }
          }
        }

        /// <summary>
        /// Forces OFF into profile, HID, IPC and RC and reports sidetone disabled. The overlay is
        /// not told from here.
        /// </summary>
        public void OnAssociationChanged()
        {
          Log.Info( "Sidetone association changed, reset sidetone level to OFF." );
          SIDETONE_LEVEL level = new SIDETONE_LEVEL
          {
            eValue = SidetoneLevel.OFF
          };
          m_ProfileProperty.Set( level );
          m_HIDPropertyService.Set( level );
          m_IPCPropertyService.Notify( level );
          m_RCDevice.DeviceInformation.MicrophoneInfo?.Sidetone?.LocalValueChanged( level.ToByte() );

          OnSideToneEnabledChanged?.Invoke( false );
        }

        private volatile bool m_bMute;
        private readonly MicTestRunningProp.Service m_MicTestRunningProp;
        private RCDevice m_RCDevice;

        private SIDETONE_LEVEL m_DelayActionValue;
      }
    
      /// <summary>
      /// Sidetone for HIDV3 devices, using HIDV3_STATUS_LEVEL with an Enable flag and a Level.
      /// Besides mic mute, an enabled ASC also triggers the association when sidetone is turned on.
      /// </summary>
      public class HIDV3:
      FeatureTemplate.ReadWriteHIDV3Service<HIDV3_STATUS_LEVEL, HIDV3SidetoneProf, HIDV3SidetoneProp, HIDV3SidetoneProp.Service>
      {
        public event Action<bool> AssociationChanged;
        public event Action<bool> OnSideToneEnabledChanged;

        public HIDV3( ServiceIPC ipc, HIDV3Device hid, IProfile profile, MessageOwner messageOwner, RCDevice rcDevice, FeatureRoute.FRBSControlFeature.FRBSProvider pProvider = null ) :
          base( ipc, hid, profile, messageOwner, pProvider: pProvider, featureID: BSControlFeature.SIDETONE_CONTROL )
        {
          m_RCDevice = rcDevice;
          m_MicTestRunningProp = new MicTestRunningProp.Service();
        }

        public override bool Register()
        {
          if( !base.Register() )
          {
            return false;
          }
          m_MicTestRunningProp.Register( m_IPC, null, null, 0 );
          return true;
        }


        public override void Unregister()
        {
          m_MicTestRunningProp.Unregister( m_IPC );
          base.Unregister();
          AssociationChanged = null;
          OnSideToneEnabledChanged = null;
        }
      
        public override void OnProfileStarted()
        {
          base.OnProfileStarted();
          RCDevice.DeviceInfo deviceInfo = m_RCDevice.DeviceInformation;
          if( deviceInfo.MicrophoneInfo is null )
          {
            deviceInfo.MicrophoneInfo = new RCDevice.DeviceInfo.Microphone();
          }
          m_RCDevice.DeviceInformation.MicrophoneInfo.Sidetone = new RCDevice.DeviceInfo.IntValue( m_RCDevice.GetMessageOwner() );
          m_RCDevice.DeviceInformation.MicrophoneInfo.Sidetone.Value = m_ProfileProperty.Get().Level;
          m_RCDevice.DeviceInformation.MicrophoneInfo.Sidetone.OnRemoteValueChanged = OnRCSidetoneChanged;
          m_RCDevice.DeviceInformation.MicrophoneInfo.Sidetone.OnLocalValueChanged = m_RCDevice.OnLocalMicSideToneChanged;
        }

        public override void OnProfileStopped()
        {
          m_RCDevice.DeviceInformation.MicrophoneInfo?.Destroy();
          m_RCDevice.DeviceInformation.MicrophoneInfo = null;
          base.OnProfileStopped();
        }

        /// <summary>
        /// Every stored change updates the RC field from Level and reports Enable to subscribers.
        /// </summary>
        protected override void OnPropertyChanged( in HIDV3_STATUS_LEVEL value )
        {
          base.OnPropertyChanged( value );
          m_RCDevice.DeviceInformation.MicrophoneInfo?.Sidetone?.LocalValueChanged( value.Level );
          OnSideToneEnabledChanged?.Invoke( value.Enable );
        }

        private void OnRCSidetoneChanged( in int value )
        {
          // A nonzero remote value enables sidetone at that level; for example, 0 becomes (false,
          // 0) and 2 becomes (true, 2).
          SetProperty( new HIDV3_STATUS_LEVEL( value != 0, ( byte )value ) );
        }


        public void OnAvailabilityChanged( in HIDV3_STATE state )
        {
          // When the feature becomes unavailable, it is disabled and the level is forced to
          // (false, 0) in the profile and on IPC. The device is not written.
          SetAvailable( state.On );
          if( !state.On )
          {
            HIDV3_STATUS_LEVEL status = new HIDV3_STATUS_LEVEL( false, 0 );
            m_ProfileProperty.Set( status );
            m_PropertyService.Notify( status );
          }
        }

        public void OnAssociationChanged()
        {
          // Writes OFF through the property service only; the profile is not set here.
          Log.Info( "Sidetone association changed, reset sidetone level to OFF." );
          HIDV3_STATUS_LEVEL level = HIDV3_STATUS_LEVEL.ValidatorSideTone( SidetoneLevel.OFF );
          m_PropertyService.Set( level );
          m_PropertyService.Notify( level );
        }

        /// <summary>
        /// Here On comes from the HIDV3 mute adapter and already means muted, so it is stored
        /// without negation.
        /// </summary>
        public void OnMicMuteStatusChanged( in HIDV3_STATE state )
        {
          m_bMute = state.On;
          if( m_bMute )
          {
            m_MicTestRunningProp.Notify( 0 );
          }
        }

        public void OnASCChanged( bool bEnabled )
        {
          Log.Info( "ASC changed, new state: " + bEnabled.ToString() );
          // Only stored; it is read when sidetone is enabled, to decide whether to raise the
          // association and whether to add the ANC flag.
          m_bASCEnabled = bEnabled;
        }


        /// <summary>
        /// Moves one step through OFF, LOW, MEDIUM and HIGH; value 0 counts as forward. A value-0
        /// press wraps between HIGH and OFF, while a staged press stays at OFF or HIGH. For
        /// example, value-0 presses from MEDIUM go HIGH, then OFF, then LOW.
        /// </summary>
        public override void OnFeatureRouteAction( int value, bool bAction )
        {
          if( !bAction )
          {
            HIDV3_STATUS_LEVEL status = m_ProfileProperty.Get();
            OnValueChanged( status );
            return;
          }
          if( !IsValidAction( value ) )
          {
            return;
          }
          bool bActive = value == 0;
          var soundAction = value < 0 ? BSFeatureSwitch.PREVIOUS : BSFeatureSwitch.NEXT;
          // A staged press starts from the pending target while the delay runs, so repeated
          // presses accumulate.
          HIDV3_STATUS_LEVEL level = bActive ? m_ProfileProperty.Get() : IsDelayRunning() ? m_DelayActionValue : m_ProfileProperty.Get();
          SidetoneLevel sidetone = HIDV3_STATUS_LEVEL.ConvertToAppSidetone( level );
          switch( sidetone )
          {
            case SidetoneLevel.OFF:
              {
                if( soundAction == BSFeatureSwitch.PREVIOUS )
                {
                  if( bActive )
                  {
                    sidetone = SidetoneLevel.HIGH;
                  }
                }
                else if( soundAction == BSFeatureSwitch.NEXT )
                {
                  sidetone = SidetoneLevel.LOW;
                }
                break;
              }
            case SidetoneLevel.LOW:
              {
                if( soundAction == BSFeatureSwitch.PREVIOUS )
                {
                  sidetone = SidetoneLevel.OFF;
                }
                else if( soundAction == BSFeatureSwitch.NEXT )
                {
                  sidetone = SidetoneLevel.MEDIUM;
                }
                break;
              }
            case SidetoneLevel.MEDIUM:
              {
                if( soundAction == BSFeatureSwitch.PREVIOUS )
                {
                  sidetone = SidetoneLevel.LOW;
                }
                else if( soundAction == BSFeatureSwitch.NEXT )
                {
                  sidetone = SidetoneLevel.HIGH;
                }
                break;
              }
            case SidetoneLevel.HIGH:
              {
                if( soundAction == BSFeatureSwitch.PREVIOUS )
                {
                  sidetone = SidetoneLevel.MEDIUM;
                }
                else if( soundAction == BSFeatureSwitch.NEXT )
                {
                  if( bActive )
                  {
                    sidetone = SidetoneLevel.OFF;
                  }
                }
                break;
              }
          }
          // Converts the chosen app level back to the device form, whose Enable flag drives the
          // checks below.
          HIDV3_STATUS_LEVEL sidetoneStatus = HIDV3_STATUS_LEVEL.ValidatorSideTone( sidetone );
          if( bActive )
          {
            if( sidetoneStatus.Enable )
            {
              m_MicTestRunningProp.Notify( 0 );
              if( m_bMute || m_bASCEnabled )
              {
                NotifyAssociationChanged();
                AssociationChanged?.Invoke( false );
              }
            }
            // The immediate path writes only the property service and sends no overlay update
            // itself.
            m_PropertyService.Set( sidetoneStatus );
          }
          else
          {
            // The staged path shows the overlay the target at once, then restarts the delay
            // window.
            m_DelayActionValue = sidetoneStatus;
            OnValueChanged( sidetoneStatus );
            ResetDelayAction();
          }
        }

        protected override void OnActionTimeout()
        {
          HIDV3_STATUS_LEVEL status = m_ProfileProperty.Get();
          OnValueChanged( status );
          OnActionProcessing( BSControlState.NONE );
        }


        protected override void OnHIDPropertyChanged( in HIDV3_STATUS_LEVEL value )
        {
          OnValueChanged( value );
          base.OnHIDPropertyChanged( value );
        }

        protected override void OnIPCPropertyChanged( in HIDV3_STATUS_LEVEL value )
        {
          OnValueChanged( value );
          base.OnIPCPropertyChanged( value );
        }

        protected override void OnProfilePropertyChanged( in HIDV3_STATUS_LEVEL value )
        {
          OnValueChanged( value );
          base.OnProfilePropertyChanged( value );
        }

        private void OnValueChanged( in HIDV3_STATUS_LEVEL value )
        {
          lock( m_NotifyListeners )
          {
            foreach( IOverlayControlPropertyListened listener in m_NotifyListeners )
            {
              listener.OnSidetoneChanged( m_ProviderType, value );
            }
          }
        }

        /// <summary>
        /// Combines the reasons in one flag value; for example, a muted mic with ASC enabled sends
        /// MUTE_STATE | ANC.
        /// </summary>
        private void NotifyAssociationChanged()
        {
          var flag = AssociationFlag.NONE;
          if( m_bMute )
          {
            flag |= AssociationFlag.MUTE_STATE;
          }
          if( m_bASCEnabled )
          {
            flag |= AssociationFlag.ANC;
          }
          var association = new FEATURE_ASSOCIATION
          {
            ProviderType = m_ProviderType,
            Feature = m_FeatureID,
            Flag = flag
          };
          lock( m_NotifyListeners )
          {
            foreach( IOverlayControlPropertyListened listener in m_NotifyListeners )
            {
              listener.OnFeatureAssociationChanged( association );
            }
          }
        }

        protected override void OnDelayAction()
        {
          // Applies the staged status unconditionally, with the same enable and association rules
          // as the immediate path.
          if( m_DelayActionValue.Enable )
          {
            m_MicTestRunningProp.Notify( 0 );
            if( m_bMute || m_bASCEnabled )
            {
              NotifyAssociationChanged();
              AssociationChanged?.Invoke( false );
            }
          }
          m_PropertyService.Set( m_DelayActionValue );
        }

        private volatile bool m_bMute;
        private volatile bool m_bASCEnabled;
        private readonly MicTestRunningProp.Service m_MicTestRunningProp;
        private RCDevice m_RCDevice;

        private HIDV3_STATUS_LEVEL m_DelayActionValue;
      }
    }
    

    public class GameChatBalance
    {
      public class ReadWrite
      {
        /// <summary>
        /// Game/chat balance for HIDV3 devices. Level is held between 0 and 100 in profile and
        /// property service, and mirrored to the RC GameChatBalance field and the overlay.
        /// </summary>
        public class HIDV3:
        FeatureTemplate.ReadWriteHIDV3Service<HIDV3_STATUS_LEVEL, HIDV3GameChatBalanceProf, HIDV3GameChatBalanceProp, HIDV3GameChatBalanceProp.Service>
        {
          public HIDV3( ServiceIPC ipc, HIDV3Device hid, IProfile profile, MessageOwner messageOwner, RCDevice rcDevice ) :
            base( ipc, hid, profile, messageOwner, featureID: BSControlFeature.RENDER_GC_BALANCE )
          {
            m_RCDevice = rcDevice;
          }

          public override void OnProfileStarted()
          {
            base.OnProfileStarted();
            RCDevice.DeviceInfo deviceInfo = m_RCDevice.DeviceInformation;
            // The balance field sits directly on DeviceInformation, not in MicrophoneInfo; it is
            // created only when absent and is then refreshed with the profile level and callbacks.
            if( deviceInfo.GameChatBalance is null )
            {
              deviceInfo.GameChatBalance = new RCDevice.DeviceInfo.IntValue( m_RCDevice.GetMessageOwner() );
            }
            m_RCDevice.DeviceInformation.GameChatBalance.Value = m_ProfileProperty.Get().Level;
            m_RCDevice.DeviceInformation.GameChatBalance.OnRemoteValueChanged = OnRCGameChatBalanceChanged;
            m_RCDevice.DeviceInformation.GameChatBalance.OnLocalValueChanged = m_RCDevice.OnLocalGameChangeBalanceChanged;
          }

          public override void OnProfileStopped()
          {
            // Tears down only the GameChatBalance field, so microphone fields owned by other
            // adapters are left alone.
            m_RCDevice.DeviceInformation.GameChatBalance?.Destroy();
            m_RCDevice.DeviceInformation.GameChatBalance = null;
            base.OnProfileStopped();
          }

          protected override void OnPropertyChanged( in HIDV3_STATUS_LEVEL value )
          {
            base.OnPropertyChanged( value );
            m_RCDevice.DeviceInformation.GameChatBalance?.LocalValueChanged( value.Level );
          }


          public override void OnFeatureRouteAction( int value, bool bAction )
          {
            // The action value is negated before it is added, so a positive value lowers Level.
            // For example, Level 50 with value 3 gives 47, and Level 2 with value 5 gives -3,
            // which is clamped to 0. There is no staging: every action is applied at once.
            value = -value;
            HIDV3_STATUS_LEVEL status = m_ProfileProperty.Get();
            if( !bAction )
            {
              OnValueChanged( status );
              return;
            }
            status.Level = ( byte )Math.Clamp( (int)( status.Level + value ), 0, 100 );
            m_ProfileProperty.Set( status );
            // After storing, the profile is refreshed and the value goes to the property service,
            // the RC field and the overlay.
            m_ProfileProperty.Refresh();
            m_PropertyService.Set( status );
            m_PropertyService.Notify( status );
            m_RCDevice.DeviceInformation.GameChatBalance?.LocalValueChanged( status.Level );
            OnValueChanged( status );
          }

          protected override void OnHIDPropertyChanged( in HIDV3_STATUS_LEVEL value )
          {
            OnValueChanged( value );
            base.OnHIDPropertyChanged( value );
          }

          protected override void OnIPCPropertyChanged( in HIDV3_STATUS_LEVEL value )
          {
            OnValueChanged( value );
            base.OnIPCPropertyChanged( value );
          }

          protected override void OnProfilePropertyChanged( in HIDV3_STATUS_LEVEL value )
          {
            OnValueChanged( value );
            base.OnProfilePropertyChanged( value );
          }

          private void OnValueChanged( in HIDV3_STATUS_LEVEL value )
          {
            lock( m_NotifyListeners )
            {
              foreach( IOverlayControlPropertyListened listener in m_NotifyListeners )
              {
                listener.OnGameChatBalanceChanged( m_ProviderType, value );
              }
            }
          }

          private void OnRCGameChatBalanceChanged( in int value )
          {
            // A remote value always marks the balance enabled. The int is narrowed to byte without
            // being clamped to 0..100.
            HIDV3_STATUS_LEVEL status = new HIDV3_STATUS_LEVEL( true, ( byte )value );
            SetProperty( status );
            OnValueChanged( status );
          }
          
          private RCDevice m_RCDevice;
        }
      }

      public class ReadOnly
      {
        /// <summary>
        /// Device-driven game/chat balance byte for HIDV1, published over IPC; it adds nothing to
        /// the base service.
        /// </summary>
        public class HIDV1:
        FeatureTemplate.ReadWriteNotifyHIDV1Service<byte, GameChatBalanceProp, GameChatBalanceProp.Service, HIDV1GameChatBalanceProp, HIDV1GameChatBalanceProp.Service>
        {
          public HIDV1( 
                ServiceIPC ipc,
                HIDV1Device hid,
                int hidLength = 0, 
                SetResp<byte> pListener = null ) : 
            base( ipc, hid, hidLength, null, pListener )
          {
          }
        }

        /// <summary>
        /// Read-only HIDV3 game/chat balance, starting from the default status.
        /// </summary>
        public class HIDV3: 
          FeatureTemplate.ReadOnlyHIDV3Service<HIDV3_STATUS_LEVEL, HIDV3GameChatBalanceProp, HIDV3GameChatBalanceProp.Service>
        {
          public HIDV3( 
                ServiceIPC ipc,
                HIDV3Device hid,
                SetResp<HIDV3_STATUS_LEVEL> pListener = null ) :
            base( ipc, hid, default, pListener, true )
          {

          }
        }
      }
    }
    

    public class AudioVoiceBalance
    {
      /// <summary>
      /// Returns the audio and voice colours for the RC device model. A false result means they
      /// could not be obtained.
      /// </summary>
      public delegate bool GetAudioVoiceMonitorColorsDelegate( out Color audioColor, out Color voiceColor );

      /// <summary>
      /// Audio/voice monitor balance for HIDV1 devices: a byte from 0 to 16 kept in profile, HID
      /// and IPC and changed by button actions. It also mirrors capture mute to the overlay and
      /// publishes the value and colours to RC.
      /// </summary>
      public class HIDV1:
      FeatureTemplate.ReadWriteNotifyProfileHIDV1Service<byte, AudioVoiceBalanceProf, AudioVoiceBalanceProp, AudioVoiceBalanceProp.Service, HIDV1GameChatBalanceProp, HIDV1GameChatBalanceProp.Service>
      {
        public HIDV1( IProfile profile, MessageOwner messageOwner, RCDevice rcDevice, ServiceIPC ipc, HIDV1Device hid,
          CaptureSessionFeature captureSessionFeature, GetAudioVoiceMonitorColorsDelegate getAudioVoiceMonitorColors,
          int hidLength = 0, byte defaultValue = 0, FeatureRoute.FRBSControlFeature.FRBSProvider crossControlProvider = null ) :
          base( profile, messageOwner, ipc, hid, hidLength, defaultValue, pProvider: crossControlProvider, featureID: BSControlFeature.AUDIO_VOICE_MONITOR )
        {
          m_RCDevice = rcDevice;
          m_CaptureSessionFeature = captureSessionFeature;
          m_GetAudioVoiceMonitorColors = getAudioVoiceMonitorColors;
        }

        public override bool Register()
        {
          if( !base.Register() )
          {
            return false;
          }
          // The capture mute is tracked only to tell overlay listeners, because balance actions
          // unmute the session.
          m_CaptureSessionFeature.RegisterMuteNotification( OnCaptureSessionMuteChanged );
          return true;
        }

        public override void Unregister()
        {
          m_CaptureSessionFeature.UnregisterMuteNotification( OnCaptureSessionMuteChanged );
          base.Unregister();
        }
      
        public override void OnProfileStarted()
        {
          base.OnProfileStarted();
          // The colours returned here seed the RC monitor entry. ToArgb packs each colour into an
          // int, which is then reinterpreted as uint.
          QEDebug.QE.Verify( m_GetAudioVoiceMonitorColors( out var audioColor, out var voiceColor ), "Get audio voice monitor colors failed" );
          RCDevice.DeviceInfo deviceInfo = m_RCDevice.DeviceInformation;
          if( deviceInfo.MicrophoneInfo is null )
          {
            deviceInfo.MicrophoneInfo = new RCDevice.DeviceInfo.Microphone();
          }
          RCDevice.DeviceInfo.Microphone microphone = m_RCDevice.DeviceInformation.MicrophoneInfo;
          // The entry is created only when absent, so if it already exists its value and colours
          // are not refreshed here.
          if( microphone.AudioVoiceMonitor is null )
          {
            microphone.AudioVoiceMonitor = new RCDevice.DeviceInfo.AudioVoiceMonitor
            {
              AudioColor = new RCDevice.DeviceInfo.UintValue( m_RCDevice.GetMessageOwner() )
              {
                Value = ( uint )audioColor.ToArgb()
              },
              VoiceColor = new RCDevice.DeviceInfo.UintValue( m_RCDevice.GetMessageOwner() )
              {
                Value = ( uint )voiceColor.ToArgb()
              },
              Value = new RCDevice.DeviceInfo.IntValue( m_RCDevice.GetMessageOwner() )
              {
                Value = m_ProfileProperty.Get(),
                OnLocalValueChanged = OnMicAudioVoiceMonitorChanged,
                OnRemoteValueChanged = OnRCAudioVoiceMonitorChanged
              }
            };
          }
        }

        public override void OnProfileStopped()
        {
          m_RCDevice.DeviceInformation.MicrophoneInfo?.Destroy();
          m_RCDevice.DeviceInformation.MicrophoneInfo = null;
          base.OnProfileStopped();
        }

        private void OnCaptureSessionMuteChanged( bool bMute )
        {
          lock( m_NotifyListeners )
          {
            foreach( IOverlayControlPropertyListened listener in m_NotifyListeners )
            {
              listener.OnDeviceMuteStatusChanged( m_ProviderType, new HIDV3_STATE
              {
                On = bMute
              } );
            }
          }
        }

        /// <summary>
        /// Any action first unmutes the capture session, then adds the value and clamps the result
        /// to 0..16. For example, 15 + 3 gives 16, and 2 - 5 gives 0. All stores, the overlay and
        /// RC are updated at once, with no staging.
        /// </summary>
        public override void OnFeatureRouteAction( int value, bool bAction )
        {
          byte level = m_ProfileProperty.Get();
          if( !bAction )
          {
            OnValueChanged( level );
            return;
          }
          m_CaptureSessionFeature.SetMute( false );
          
          level = ( byte )Math.Clamp( level + value, 0, 16 );
          m_ProfileProperty.Set( level );
          m_HIDPropertyService.Set( level );
          m_IPCPropertyService.Notify( level );
          OnValueChanged( level );
          m_RCDevice.DeviceInformation.MicrophoneInfo?.AudioVoiceMonitor?.Value?.LocalValueChanged( level );
        }


        protected override void OnHIDPropertyChanged( in byte value )
        {
          base.OnHIDPropertyChanged( value );
          OnValueChanged( value );
          m_RCDevice.DeviceInformation.MicrophoneInfo?.AudioVoiceMonitor?.Value?.LocalValueChanged( value );
        }


        /// <summary>
        /// A local value change is sent with the colours currently held in DeviceInfoJson; they are
        /// null when that path is missing.
        /// </summary>
        private void OnMicAudioVoiceMonitorChanged( in int value )
        {
          RCDeviceJson.DeviceInfo.AudioVoiceMonitor audioVoiceMonitor = new RCDeviceJson.DeviceInfo.AudioVoiceMonitor
          {
            audio_color = m_RCDevice.DeviceInfoJson.content?.microphone?.audio_voice_monitor?.audio_color,
            voice_color = m_RCDevice.DeviceInfoJson.content?.microphone?.audio_voice_monitor?.voice_color,
            value = value
          };
          m_RCDevice.OnLocalMicAudioVoiceMonitorChanged( audioVoiceMonitor );
        }

        public void OnMicAudioVoiceMonitorColorsChanged()
        {
          // Colour changes are sent only when the delegate succeeds, keeping the current value
          // from DeviceInfoJson.
          if( m_GetAudioVoiceMonitorColors( out Color audioColor, out Color voiceColor ) )
          {
            RCDeviceJson.DeviceInfo.AudioVoiceMonitor audioVoiceMonitor = new RCDeviceJson.DeviceInfo.AudioVoiceMonitor
            {
              audio_color = ( uint )audioColor.ToArgb(),
              voice_color = ( uint )voiceColor.ToArgb(),
              value = m_RCDevice.DeviceInfoJson.content?.microphone?.audio_voice_monitor?.value
            };
            m_RCDevice.OnLocalMicAudioVoiceMonitorChanged( audioVoiceMonitor );
          }
        }

        protected override void OnProfilePropertyChanged( in byte value )
        {
          base.OnProfilePropertyChanged( value );
          OnValueChanged( value );
        }

        protected override void OnIPCPropertyChanged( in byte value )
        {
          base.OnIPCPropertyChanged( value );
          OnValueChanged( value );
          m_RCDevice.DeviceInformation.MicrophoneInfo?.AudioVoiceMonitor?.Value?.LocalValueChanged( value );
        }

        private void OnValueChanged( in byte value )
        {
          Log.Info( $"Send to Overlay Audio Voice Balance changed: {value}" );
          lock( m_NotifyListeners )
          {
            foreach( IOverlayControlPropertyListened listener in m_NotifyListeners )
            {
              listener.OnAudioVoiceBalanceChanged( m_ProviderType, value );
            }
          }
        }

        private void OnRCAudioVoiceMonitorChanged( in int value )
        {
          // Convert.ToByte throws OverflowException for values outside 0..255 rather than
          // truncating them.
          SetProperty( Convert.ToByte( value ) );
        }

        private RCDevice m_RCDevice;
        private CaptureSessionFeature m_CaptureSessionFeature;
        private GetAudioVoiceMonitorColorsDelegate m_GetAudioVoiceMonitorColors;
      }

    }


    public class PolarPattern
    {
      /// <summary>
      /// Each flag bit is 1 shifted by the matching QECommon.PolarPattern value, so a set of
      /// supported patterns fits in one mask; ALL is the union of the four.
      /// </summary>
      [Flags]
      public enum Flag
      {
        CARDIOID = ( 1 << ( int )QECommon.PolarPattern.CARDIOID ),
        OMNIDIRECTIONAL = ( 1 << ( int )QECommon.PolarPattern.OMNIDIRECTIONAL ),
        STEREO = ( 1 << ( int )QECommon.PolarPattern.STEREO ),
        BIDIRECTIONAL = ( 1 << ( int )QECommon.PolarPattern.BIDIRECTIONAL ),
        ALL = CARDIOID | OMNIDIRECTIONAL | STEREO | BIDIRECTIONAL
      }

      /// <summary>
      /// Unknown values are logged and shown as "Cardioid", so callers always get a name.
      /// </summary>
      public static string GetPolarPatternName( in QECommon.PolarPattern pattern )
      {
        switch( pattern )
        {
          case QECommon.PolarPattern.CARDIOID:
            return "Cardioid";
          case QECommon.PolarPattern.OMNIDIRECTIONAL:
            return "Omnidirectional";
          case QECommon.PolarPattern.STEREO:
            return "Stereo";
          case QECommon.PolarPattern.BIDIRECTIONAL:
            return "Bidirectional";
          default:
          {
            Log.Error( $"Unexpected pattern: {pattern}" );
            return "Cardioid";
          }
        }
      }


      /// <summary>
      /// Matching is exact and case-sensitive. Unknown or null names fall to the default branch and
      /// map to CARDIOID.
      /// </summary>
      public static QECommon.PolarPattern GetPolarPatternByName( in string patternName )
      {
        switch( patternName )
        {
          case "Cardioid":
            return QECommon.PolarPattern.CARDIOID;
          case "Omnidirectional":
            return QECommon.PolarPattern.OMNIDIRECTIONAL;
          case "Stereo":
            return QECommon.PolarPattern.STEREO;
          case "Bidirectional":
            return QECommon.PolarPattern.BIDIRECTIONAL;
          default:
          {
            Log.Error( "Unexpected pattern name: " + patternName );
            return QECommon.PolarPattern.CARDIOID;
          }
        }
      }


      /// <summary>
      /// Names are added in a fixed order (cardioid, omnidirectional, stereo, bidirectional), the
      /// same order BuildSupportedPatterns uses, so list positions line up with the
      /// supported-pattern indices.
      /// </summary>
      public static List<string> GetPolarPatternNames( in Flag patterns )
      {
        var patternNames = new List<string>();
        if( patterns.HasFlag( Flag.CARDIOID ) )
        {
          patternNames.Add( GetPolarPatternName( QECommon.PolarPattern.CARDIOID ) );
        }
        if( patterns.HasFlag( Flag.OMNIDIRECTIONAL ) )
        {
          patternNames.Add( GetPolarPatternName( QECommon.PolarPattern.OMNIDIRECTIONAL ) );
        }
        if( patterns.HasFlag( Flag.STEREO ) )
        {
          patternNames.Add( GetPolarPatternName( QECommon.PolarPattern.STEREO ) );
        }
        if( patterns.HasFlag( Flag.BIDIRECTIONAL ) )
        {
          patternNames.Add( GetPolarPatternName( QECommon.PolarPattern.BIDIRECTIONAL ) );
        }
        return patternNames;
      }

      /// <summary>
      /// Microphone polar pattern for HIDV1 devices. Button actions cycle it through the device's
      /// supported patterns, and the names are published to RC for remote selection.
      /// </summary>
      public class HIDV1:
        FeatureTemplate.ReadWriteNotifyProfileHIDV1Service<POLAR_PATTERN, PolarPatternProf, PolarPatternProp, PolarPatternProp.Service, HIDV1PolarPatternProp, HIDV1PolarPatternProp.Service>
      {
        public HIDV1( IProfile profile, MessageOwner messageOwner, RCDevice rcDevice, ServiceIPC ipc, HIDV1Device hid, Flag flag, FeatureRoute.FRBSControlFeature.FRBSProvider pProvider = null ) :
          base( profile, messageOwner, ipc, hid, pProvider: pProvider, featureID: BSControlFeature.POLAR_PATTERN )
        {
          m_RCDevice = rcDevice;
          m_Flag = flag;
          // Built once from the flag. Button actions and the staged delay value use indices into
          // this array, not pattern values.
          m_SupportedPatterns = BuildSupportedPatterns( flag );
        }

        public override void OnProfileStarted()
        {
          base.OnProfileStarted();
          RCDevice.DeviceInfo deviceInfo = m_RCDevice.DeviceInformation;
          if( deviceInfo.MicrophoneInfo is null )
          {
            deviceInfo.MicrophoneInfo = new RCDevice.DeviceInfo.Microphone();
          }
          m_RCDevice.DeviceInformation.MicrophoneInfo.PolarPatternNameList = new RCDevice.DeviceInfo.StringListValue( m_RCDevice.GetMessageOwner() );
          m_RCDevice.DeviceInformation.MicrophoneInfo.ActivePolarPatternName = new RCDevice.DeviceInfo.StringValue( m_RCDevice.GetMessageOwner() );
          // The RC list comes from the same flag as m_SupportedPatterns, so the names offered
          // match the patterns that can be cycled.
          m_RCDevice.DeviceInformation.MicrophoneInfo.PolarPatternNameList.Value = PolarPattern.GetPolarPatternNames( m_Flag );
          m_RCDevice.DeviceInformation.MicrophoneInfo.PolarPatternNameList.OnLocalValueChanged = m_RCDevice.OnLocalPolarPatternNameListChanged;
          m_RCDevice.DeviceInformation.MicrophoneInfo.ActivePolarPatternName.Value = PolarPattern.GetPolarPatternName( m_ProfileProperty.Get().eValue );
          m_RCDevice.DeviceInformation.MicrophoneInfo.ActivePolarPatternName.OnRemoteValueChanged = OnRCActivePolarPatternNameChanged;
          m_RCDevice.DeviceInformation.MicrophoneInfo.ActivePolarPatternName.OnLocalValueChanged = m_RCDevice.OnLocalActivePolarPatternNameChanged;
        }


        public override void OnProfileStopped()
        {
          m_RCDevice.DeviceInformation.MicrophoneInfo?.Destroy();
          m_RCDevice.DeviceInformation.MicrophoneInfo = null;
          base.OnProfileStopped();
        }

        /// <summary>
        /// Steps the index by one, forward for value 0 or more. A value-0 press wraps and a staged
        /// press stays at the ends. For example, with flag CARDIOID|STEREO the array is [CARDIOID,
        /// STEREO]: from STEREO, value 0 gives index 2, which wraps to 0 (CARDIOID); a staged +1
        /// from STEREO stays at index 1.
        /// </summary>
        public override void OnFeatureRouteAction( int value, bool bAction )
        {
          POLAR_PATTERN pattern = m_ProfileProperty.Get();
          if( !bAction )
          {
            OnValueChanged( pattern );
            return;
          }
          if( !IsValidAction( value ) )
          {
            return;
          }
          // With an empty flag there is nothing to index, so the action is refused before any
          // array access.
          if( m_SupportedPatterns.Length == 0 )
          {
            Log.Error( " No supported polar pattern, cannot switch." );
            return;
          }
          bool bActive = value == 0;
          int valueIndex = !bActive && IsDelayRunning() ? m_DelayActionValue : Array.IndexOf(m_SupportedPatterns, pattern.eValue);
          // A stored pattern missing from the supported set (index -1) is treated as index 0
          // before stepping.
          if( valueIndex < 0 )
          {
            valueIndex = 0;
          }

          valueIndex += value >= 0 ? 1 : -1;
          if( valueIndex >= m_SupportedPatterns.Length )
          {
            if( bActive )
            {
              valueIndex = 0;
            }
            else
            {
              valueIndex = m_SupportedPatterns.Length - 1;
            }
          }
          else if( valueIndex < 0 )
          {
            if( bActive )
            {
              valueIndex = m_SupportedPatterns.Length - 1;
            }
            else
            {
              valueIndex = 0;
            }
          }
          pattern.eValue = m_SupportedPatterns[valueIndex];
          if( bActive )
          {
            m_HIDPropertyService.Set( pattern );
            m_ProfileProperty.Set( pattern );
            m_IPCPropertyService.Notify( pattern );
            m_RCDevice.DeviceInformation.MicrophoneInfo?.ActivePolarPatternName?.LocalValueChanged( PolarPattern.GetPolarPatternName( pattern.eValue ) );
          }
          else
          {
            // Stores the array index, not the pattern. OnDelayAction maps it back through
            // m_SupportedPatterns.
            m_DelayActionValue = valueIndex;
            ResetDelayAction();
          }
          OnValueChanged( pattern );
        }

        protected override void OnActionTimeout()
        {
          POLAR_PATTERN pattern = m_ProfileProperty.Get();
          OnValueChanged( pattern );
          OnActionProcessing( BSControlState.NONE );
        }

        /// <summary>
        /// Only used by the constructor, whose result fixes the cycle order for this instance.
        /// </summary>
        private static QECommon.PolarPattern[] BuildSupportedPatterns( Flag flag )
        {
          var supportPatterns = new List<QECommon.PolarPattern>();
          if( flag.HasFlag( Flag.CARDIOID ) )
          {
            supportPatterns.Add( QECommon.PolarPattern.CARDIOID );
          }
          if( flag.HasFlag( Flag.OMNIDIRECTIONAL ) )
          {
            supportPatterns.Add( QECommon.PolarPattern.OMNIDIRECTIONAL );
          }
          if( flag.HasFlag( Flag.STEREO ) )
          {
            supportPatterns.Add( QECommon.PolarPattern.STEREO );
          }
          if( flag.HasFlag( Flag.BIDIRECTIONAL ) )
          {
            supportPatterns.Add( QECommon.PolarPattern.BIDIRECTIONAL );
          }
          return supportPatterns.ToArray();
        }
        
        protected override void OnHIDPropertyChanged( in POLAR_PATTERN value )
        {
          base.OnHIDPropertyChanged( value );
          OnValueChanged( value );
          m_RCDevice.DeviceInformation.MicrophoneInfo?.ActivePolarPatternName?.LocalValueChanged( PolarPattern.GetPolarPatternName( value.eValue ) );
        }

        protected override void OnProfilePropertyChanged( in POLAR_PATTERN value )
        {
          base.OnProfilePropertyChanged( value );
          OnValueChanged( value );
          m_RCDevice.DeviceInformation.MicrophoneInfo?.ActivePolarPatternName?.LocalValueChanged( PolarPattern.GetPolarPatternName( value.eValue ) );
        }

        protected override void OnIPCPropertyChanged( in POLAR_PATTERN value )
        {
          base.OnIPCPropertyChanged( value );
          OnValueChanged( value );
          m_RCDevice.DeviceInformation.MicrophoneInfo?.ActivePolarPatternName?.LocalValueChanged( PolarPattern.GetPolarPatternName( value.eValue ) );
        }

        /// <summary>
        /// Send Microphone polar pattern changed notify to Overlay UI.
        /// </summary>
        private void OnValueChanged( in POLAR_PATTERN value )
        {
          lock( m_NotifyListeners )
          {
            if( m_NotifyListeners.Count > 0 )
            {
              Log.Info( $"Send to Overlay Polar Pattern changed: {value.eValue}" );
            }
            foreach( IOverlayControlPropertyListened listener in m_NotifyListeners )
            {
              listener.OnPolarPatternChanged( m_ProviderType, value );
            }
          }
        }

        private void OnRCActivePolarPatternNameChanged( in string value )
        {
          // Unknown names map to CARDIOID through GetPolarPatternByName, so any remote string
          // results in a valid pattern.
          POLAR_PATTERN pattern = new POLAR_PATTERN
          {
            eValue = PolarPattern.GetPolarPatternByName( value )
          };
          SetProperty( pattern );
          OnValueChanged( pattern );
        }


        protected override void OnDelayAction()
        {
          POLAR_PATTERN value = m_ProfileProperty.Get();
          // The staged index is applied only if it differs from the stored pattern, and then it
          // goes to HID, profile, IPC and RC.
          if( value.eValue != m_SupportedPatterns[m_DelayActionValue] )
          {
            value.eValue = m_SupportedPatterns[m_DelayActionValue];
            m_HIDPropertyService.Set( value );
            m_ProfileProperty.Set( value );
            m_IPCPropertyService.Notify( value );
            m_RCDevice.DeviceInformation.MicrophoneInfo?.ActivePolarPatternName?.LocalValueChanged( PolarPattern.GetPolarPatternName( value.eValue ) );
          }
        }


        private readonly    PolarPattern.Flag               m_Flag;
        private readonly    QECommon.PolarPattern[]         m_SupportedPatterns;
        private int                                         m_DelayActionValue;
        private RCDevice m_RCDevice;
      }

    }
    

    public class Gain
    {
      /// <summary>
      /// Microphone gain of the system capture session, stored in the profile as a float from 0 to
      /// 1 and shown to RC as an int percentage. Button actions change it by 0.02 per tick, mute
      /// the session at 0 and unmute it otherwise.
      /// </summary>
      public class SystemGain : FeatureRoute.FRBSControlFeature.FRBSProvider.FRBSFeature,
        IAudioFeature
      {
        private const float DEFAULT_SCALE = 100.0f;
        private const float VOLUME_STEP_PER_TICK = 0.02f;


        public SystemGain(
          IProfile profile,
          MessageOwner messageOwner,
          RCDevice rcDevice,
          CaptureSessionFeature captureSessionFeature, 
          float defaultValue = DEFAULT_SCALE,
          SetResp<float> pListener = null,
          FeatureRoute.FRBSControlFeature.FRBSProvider crossControlProvider = null,
          bool bMonitorSystemMute = true,
          Action<bool> onResetGainCallback = null) : 
          base( BSControlFeature.CAPTURE_MIC_GAIN, crossControlProvider )
        {
          m_Profile = profile;
          m_MessageOwner = messageOwner;
          m_RCDevice = rcDevice;
          m_CaptureSessionFeature = captureSessionFeature;
          // The default is given as a percentage and scaled into 0..1; for example, 100 becomes
          // 1.0 and 50 becomes 0.5.
          m_DefaultValue = defaultValue / DEFAULT_SCALE;
          m_SyncVolume = pListener;
          m_bMonitorSystemMute = bMonitorSystemMute;
          m_Association = onResetGainCallback;
          m_MicDeviceVolumeProf = new MicDeviceVolumeProf();
        }


        public bool Register()
        {
          // The profile is registered before the capture notifications because OnVolumeChanged
          // reads and writes it.
          m_MicDeviceVolumeProf.Register( m_Profile, m_DefaultValue, OnProfilePropertyChanged, false, m_MessageOwner, true );
          m_CaptureSessionFeature.RegisterVolumeNotification( OnVolumeChanged );
          // Mute is tracked only when bMonitorSystemMute is set; otherwise m_bMute changes only
          // through button actions.
          if( m_bMonitorSystemMute )
          {
            m_CaptureSessionFeature.RegisterMuteNotification( OnMuteChanged );
          }
          OnFeatureRegister();
          return true;
        }

        public void Unregister()
        {
          m_CaptureSessionFeature.UnregisterVolumeNotification( OnVolumeChanged );
          if( m_bMonitorSystemMute )
          {
            m_CaptureSessionFeature.UnregisterMuteNotification( OnMuteChanged );
          }
          m_MicDeviceVolumeProf.Unregister();
          OnFeatureUnregister();
        }


        public void OnAvailabilityChanged( in HIDV3_STATE state )
        {
          SetAvailable( state.On );
        }

        public void OnProfileStarted()
        {
          RCDevice.DeviceInfo deviceInfo = m_RCDevice.DeviceInformation;
          if( deviceInfo.MicrophoneInfo is null )
          {
            deviceInfo.MicrophoneInfo = new RCDevice.DeviceInfo.Microphone();
          }
          RCDevice.DeviceInfo.Microphone microphone = m_RCDevice.DeviceInformation.MicrophoneInfo;
          if( microphone.Gain is null )
          {
            microphone.Gain = new RCDevice.DeviceInfo.IntValue( m_RCDevice.GetMessageOwner() );
          }
          // The stored 0..1 volume is scaled to a percentage and truncated; for example, 0.37
          // becomes 37.
          m_RCDevice.DeviceInformation.MicrophoneInfo.Gain.Value = ( int )( m_MicDeviceVolumeProf.Get() * DEFAULT_SCALE );
          m_RCDevice.DeviceInformation.MicrophoneInfo.Gain.OnRemoteValueChanged = OnRCMicVolumeChanged;
          m_RCDevice.DeviceInformation.MicrophoneInfo.Gain.OnLocalValueChanged = m_RCDevice.OnLocalMicVolumeChanged;
        }


        public void OnProfileStopped()
        {
          m_RCDevice.DeviceInformation.MicrophoneInfo?.Destroy();
          m_RCDevice.DeviceInformation.MicrophoneInfo = null;
        }

        public bool OnAudioDeviceConnected( string audioDeviceID, uint mediaInterface, bool bCapture )
        {
          // The volume is read later through the message owner's async execution instead of inside
          // the connection callback.
          m_MessageOwner.AsyncExecute( () =>
        {
          if( m_CaptureSessionFeature.GetVolume( out float volume ) )
          {
            OnVolumeChanged( volume );
          }
        } );
          return true;
        }


        public void OnAudioDeviceDisconnected( string audioDeviceID, bool bCapture )
        {
        }

        private void OnVolumeChanged( float value )
        {
          // Compares values rounded to 2 decimals, so small differences are not written back. For
          // example, 0.501 and 0.499 both round to 0.50. The listener and overlay are notified
          // either way.
          if( Math.Round( value, 2 ) != Math.Round( m_MicDeviceVolumeProf.Get(), 2 ) )
          {
            m_MicDeviceVolumeProf.Set( value );
            m_RCDevice.DeviceInformation.MicrophoneInfo?.Gain?.LocalValueChanged( ( int )( value * DEFAULT_SCALE ) );
          }
          m_SyncVolume?.Invoke( value );
          OnValueChanged( value );
        }


        public void OnMuteChanged( bool bMute )
        {
          m_bMute = bMute;
          NotifyCurrentMuteStatus();
        }


        private void NotifyCurrentMuteStatus()
        {
          // Every overlay listener gets On = m_bMute, the current mute state.
          lock( m_NotifyListeners )
          {
            foreach( IOverlayControlPropertyListened listener in m_NotifyListeners )
            {
              Log.Info( $" Send to overlay Mic mute state  {m_bMute}" );
              listener.OnDeviceMuteStatusChanged( m_ProviderType, new HIDV3_STATE
              {
                On = m_bMute
              } );
            }
          }
        }

        private void NotifyAssociationChanged()
        {
          var association = new FEATURE_ASSOCIATION
          {
            ProviderType = m_ProviderType,
            Feature = m_FeatureID,
            Flag = AssociationFlag.MUTE_STATE
          };
          lock( m_NotifyListeners )
          {
            foreach( IOverlayControlPropertyListened listener in m_NotifyListeners )
            {
              listener.OnFeatureAssociationChanged( association );
            }
          }
        }


        private void OnProfilePropertyChanged( in float value )
        {
          // A profile change is applied to the capture session and then sent to the overlay and
          // RC.
          m_CaptureSessionFeature.SetVolume( value );
          OnValueChanged( value );
          m_RCDevice.DeviceInformation.MicrophoneInfo?.Gain?.LocalValueChanged( ( int )( value * DEFAULT_SCALE ) );
        }

        /// <summary>
        ///  Send Microphone Volume status changed notify to Overlay UI.
        /// </summary>
        private void OnValueChanged( in float value )
        {
          lock( m_NotifyListeners )
          {
            foreach( IOverlayControlPropertyListened listener in m_NotifyListeners )
            {
              Log.Info( $" Send to overlay Mic volume {value}" );
              listener.OnMicVolumeChanged( m_ProviderType, value );
            }
          }
        }

        public override void OnFeatureRouteAction( int value, bool bAction )
        {
          // Does nothing while no capture device is open.
          if( m_CaptureSessionFeature.IsDeviceOpened() )
          {
            m_CaptureSessionFeature.GetVolume( out float volume );
            if( !bAction )
            {
              NotifyCurrentMuteStatus();
              OnValueChanged( volume );
              return;
            }
            // Each tick adds value × 0.02, and the result is clamped to 0..1. For example, 0.5
            // with value 3 gives 0.56, and 0.1 with value -10 gives -0.1, which is clamped to 0
            // and mutes the mic.
            float newVolume = volume + ( value * VOLUME_STEP_PER_TICK );
            newVolume = Math.Clamp( newVolume, 0.0f, 1.0f );
            // Reaching zero is treated as a mute request: association notice, callback true,
            // volume 0, mute state sent to the overlay, then the capture session is muted.
            if( ( newVolume == 0.0f ) )
            {
              Log.Info( $"Mute microphone as volume change action triggered and volume is 0." );
              NotifyAssociationChanged();
              m_Association?.Invoke( true );
              m_CaptureSessionFeature.SetVolume( newVolume );
              OnMuteChanged(true);
              m_CaptureSessionFeature.SetMute( true );
              return;
            }
            // Raising the gain from a muted state reports the association and invokes the callback
            // with false before the session is unmuted.
            if( m_bMute )
            {
              Log.Info( $"Unmute microphone as volume change action triggered." );
              NotifyAssociationChanged();
              m_Association?.Invoke( false );
            }
            m_CaptureSessionFeature.SetMute( false );
            m_CaptureSessionFeature.SetVolume( newVolume );
            OnMuteChanged(false);
            OnValueChanged( newVolume );
          }
        }


        protected override void OnActionTimeout()
        {
          if( m_CaptureSessionFeature.IsDeviceOpened() )
          {
            m_CaptureSessionFeature.GetVolume( out float volume );
            NotifyCurrentMuteStatus();
            OnValueChanged( volume );
            OnActionProcessing( BSControlState.NONE );
          }
        }

        public override void OnRegisterOverlayNotify( IOverlayControlPropertyListened listener )
        {
          // A newly registered overlay listener receives the current capture volume at once, if a
          // device is open.
          if( m_CaptureSessionFeature.IsDeviceOpened() )
          {
            m_CaptureSessionFeature.GetVolume( out float volume );
            listener.OnMicVolumeChanged( m_ProviderType, volume );
          }
          base.OnRegisterOverlayNotify( listener );
        }

        private void OnRCMicVolumeChanged( in int value )
        {
          // The remote percentage is narrowed to byte and scaled; for example, 75 becomes 0.75. It
          // is written to profile, capture session and listener, but not echoed back to RC.
          float volume = (byte) value / DEFAULT_SCALE;
          m_MicDeviceVolumeProf.Set( volume );
          m_CaptureSessionFeature.SetVolume( volume );
          m_SyncVolume?.Invoke( volume );
        }


        public void OnResetGain()
        {
          Log.Info( "Reset microphone gain to default value." );
          // Sets only the capture session volume to 0.5. The profile and RC follow only through
          // the volume notification registered in Register.
          m_CaptureSessionFeature.SetVolume( 0.5f );
        }

        private readonly IProfile                                         m_Profile;
        private readonly Action<bool>                                     m_Association;
        private readonly MicDeviceVolumeProf                              m_MicDeviceVolumeProf;
        private readonly CaptureSessionFeature                            m_CaptureSessionFeature;
        private readonly float                                            m_DefaultValue;
        private readonly MessageOwner                                     m_MessageOwner;
        private RCDevice                                                  m_RCDevice;
        private readonly SetResp<float>                                   m_SyncVolume;
        private readonly bool                                             m_bMonitorSystemMute;
        private volatile bool                                             m_bMute;
      }


      /// <summary>
      ///  Read only mic gain
      /// </summary>
      public class HIDV1: 
        FeatureTemplate.ReadNotifyHIDV1Service< MICROPHONE_GAIN_DATA, MicrophoneGainProp, MicrophoneGainProp.Service>
      {
        public HIDV1( 
                ServiceIPC ipc,
                HIDV1Device hid,
                int hidLength = 0, 
                SetResp<MICROPHONE_GAIN_DATA> pListener = null ) : 
            base( ipc, hid, hidLength, null, pListener, null )
          {

          }
      }


      /// <summary>
      ///  Read only mic gain, queried from the device after a delay once a refresh is requested.
      /// </summary>
      public class HIDV1Delay: 
        FeatureTemplate.ReadNotifyHIDV1Service< MICROPHONE_GAIN_DATA, MicrophoneGainProp, MicrophoneGainProp.Service>
      {
        /// <summary>
        /// Delay in milliseconds, used as the System.Timers.Timer interval.
        /// </summary>
        private const int                                           MIC_GAIN_REQUEST_INTERVAL = 3000;
        private readonly HIDV1Device                                m_HID;
        private readonly System.Timers.Timer                        m_GetMicGainTimer = new System.Timers.Timer();

        public HIDV1Delay( 
                ServiceIPC ipc,
                HIDV1Device hid,
                int hidLength = 0, 
                int delayTime = MIC_GAIN_REQUEST_INTERVAL,
                SetResp<MICROPHONE_GAIN_DATA> pListener = null ) : 
            base( ipc, hid, hidLength, null, pListener, null  )
          {
            m_HID = hid;
            m_GetMicGainTimer.Interval = delayTime;
            // AutoReset is false, so each Refresh arms a single delayed request.
            m_GetMicGainTimer.AutoReset = false;
            m_GetMicGainTimer.Elapsed += RequestMicGain;
          }

        
        public override void Refresh()
        {
          m_GetMicGainTimer.Start();
        }

        public override void OnHIDClosed()
        {
          m_GetMicGainTimer.Stop();
          base.OnHIDClosed();
        }


        /// <summary>
        /// Elapsed runs on a thread-pool thread. The base refresh is skipped when the HID device
        /// has been closed in the meantime.
        /// </summary>
        private void RequestMicGain(object sender, System.Timers.ElapsedEventArgs e)
        {
          m_GetMicGainTimer.Stop();
          if( m_HID.IsOpened() )
          {
            base.Refresh();
          }
        }
      }
    }

    /// <summary>
    /// Polls the capture session's level every 50 ms while syncing is switched on, and passes each
    /// reading to the listener.
    /// </summary>
    public class SystemLevelSync :
      IFeature
    {
      public SystemLevelSync( CaptureSessionFeature captureSessionFeature, Action<float>  pListener = null )
      {
        m_GetMicLevelTimer.Interval = MIC_LEVEL_REQUEST_INTERVAL;
        // The timer repeats, since AutoReset is left at its default. Ticks while the capture
        // session is not started are skipped.
        m_GetMicLevelTimer.Elapsed += ( sender, e ) =>
        {
          if( captureSessionFeature.IsStarted() )
          {
            captureSessionFeature.GetLevel( out var level );
            pListener?.Invoke( level );
          }
        };
      }
      
      public bool Register()
      {
        // Polling does not start here; only SyncAction(true) starts the timer.
        return true;
      }

      public void Unregister()
      {
        m_GetMicLevelTimer.Stop();
      }

      public void SyncAction( bool bSync )
      {
        if( bSync )
        {
          m_GetMicLevelTimer.Start();
        }
        else
        {
          m_GetMicLevelTimer.Stop();
        }
      }

      private const int                                   MIC_LEVEL_REQUEST_INTERVAL = 50;
      private readonly System.Timers.Timer                m_GetMicLevelTimer = new System.Timers.Timer();
    }

    public class CalibrationMode
    {
      /// <summary>
      /// Write-only HIDV3 calibration-mode byte with no state of its own.
      /// </summary>
      public class HIDV3:
        FeatureTemplate.WriteOnlyUnmangedHIDV3<byte, HIDV3MicrophoneCalibrationModeProp,  HIDV3MicrophoneCalibrationModeProp.Service>
      {
        public HIDV3( 
          ServiceIPC ipc,
          HIDV3Device hid ) : 
          base( ipc, hid, null )
      {
          
      }
      }
    }

    public class VoiceSetting
    {
      /// <summary>
      /// HIDV2 mic voice settings; the same listener is passed for both listener parameters of the
      /// base.
      /// </summary>
      public class HIDV2:
        FeatureTemplate.ReadWriteNotifyHIDV2DeviceInfoService<HIDV2_MIC_VOICE_SETTINGS, HIDV2MicVoiceSettingsProp, HIDV2MicVoiceSettingsProp.Service>
      {
        public HIDV2( 
                ServiceIPC ipc,
                HIDV2Device hid,
                SetResp<HIDV2_MIC_VOICE_SETTINGS> pListener = null ) :
            base( ipc, hid, pListener, pListener )
          {

          }
      }
    }

    public class SignalStrength
    {
      /// <summary>
      /// HIDV2 mic signal-strength notifications, mirrored into DeviceInformation.SignalStrength on
      /// the RC device.
      /// </summary>
      public class HIDV2:
        FeatureTemplate.ReadNotifyHIDV2MicNotifycationService<Byte, HIDV2MicSignalStrengthProp, HIDV2MicSignalStrengthProp.Service>
      {
        public HIDV2( ServiceIPC ipc, HIDV2Device hid, RCDevice rcDevice ) :
          base( ipc, hid, null )
        {
          m_RCDevice = rcDevice;
        }


        public override bool Register()
        {
          if( !base.Register() )
          {
            return false;
          }
          // Created at Register from the current property value, independent of any profile start
          // or stop, and updated on every property change.
          m_RCDevice.DeviceInformation.SignalStrength = new RCDevice.DeviceInfo.IntValue( m_RCDevice.GetMessageOwner() )
          {
            Value = m_PropertyService.Get(),
            OnLocalValueChanged = m_RCDevice.OnLocalSignalStrengthChanged
          };
          return true;
        }

        public override void Unregister()
        {
          m_RCDevice.DeviceInformation.SignalStrength?.Destroy();
          base.Unregister();
        }

        protected override void OnPropertyChanged( in byte value )
        {
          base.OnPropertyChanged( value );
          m_RCDevice.DeviceInformation.SignalStrength?.LocalValueChanged( value );
        }

        private RCDevice m_RCDevice;
      }
    }
  }
}
