/*
 * Exposes headset calibration on one IPC channel and forwards its commands to whichever HID device
 * is attached. Register publishes the command and status properties and starts the channel.
 * DeviceReady and DeviceUnready then attach or detach a single HIDV1 or HIDV3 device under
 * m_HIDLock, registering that device's properties on the same channel. Command callbacks check
 * which device is present and write to it, while HIDV3 signal-detect input flows back out through
 * OnDeviceAudioSignalDetectInput. Capture and render audio endpoints are tracked separately and
 * announced only as a complete pair.
 */
namespace QEService
{
  using QECommon;
  using QEIPC;
  using ServiceIPC = QECommon.ServiceIPC;

  // IPC path=QE_CALIBRATION
  internal partial class ProductManager
  {
    public class CalibrationService : IClientConnectionListener
                                    , ICommandListened<QECommon.CalibrationStartProp>
                                    , ICommandListened<QECommon.CalibrationStopProp>
                                    , ICommandListened<QECommon.CalibrationLeftEarPlaybackProp>
                                    , ICommandListened<QECommon.CalibrationRightEarPlaybackProp>
                                    , ICommandListened<QECommon.CalibrationRequestAudioSignalDetectProp>
    {
      /// <summary>
      /// Channel path passed to ServiceIPC.Start in Register.
      /// </summary>
      private const string IPC_CALIBRATION_PATH = "QE_CALIBRATION";

      /// <summary>
      /// At most one of these is non-null at a time, as the Verify checks in both DeviceReady
      /// overloads require; every command branches on which one is set.
      /// </summary>
      private QECommon.HIDV1Device? m_pHIDV1Device;
      private QECommon.HIDV3Device? m_pHIDV3Device;

      private readonly QECommon.ServiceIPC                        m_IPC         = new ServiceIPC();

      // protect product and m_IPC
      private readonly object                                     m_HIDLock     = new object();

      private readonly QECommon.CalibrationDeviceReadyProp.Service m_CalibrationDeviceReadyProp = new QECommon.CalibrationDeviceReadyProp.Service();
      private readonly QECommon.CalibrationStartProp      .Service m_CalibrationStartProp       = new QECommon.CalibrationStartProp      .Service();
      private readonly QECommon.CalibrationStopProp       .Service m_CalibrationStopProp        = new QECommon.CalibrationStopProp       .Service();
      private readonly QECommon.CalibrationLeftEarPlaybackProp .Service m_CalibrationLeftEarPlaybackProp = new QECommon.CalibrationLeftEarPlaybackProp.Service();
      private readonly QECommon.CalibrationRightEarPlaybackProp.Service m_CalibrationRightEarPlaybackProp= new QECommon.CalibrationRightEarPlaybackProp.Service();

      private readonly QECommon.CalibrationAudioDeviceReadyProp  .Service m_CalibrationAudioDeviceReadyProp   = new QECommon.CalibrationAudioDeviceReadyProp  .Service();
      private readonly QECommon.CalibrationAudioDeviceUnreadyProp.Service m_CalibrationAudioDeviceUnreadyProp = new QECommon.CalibrationAudioDeviceUnreadyProp.Service();
      private readonly QECommon.CalibrationAudioSignalDetectProp .Service m_CalibrationAudioSignalDetectProp  = new QECommon.CalibrationAudioSignalDetectProp .Service();
      private readonly QECommon.CalibrationRequestAudioSignalDetectProp .Service m_CalibrationRequestAudioSignalDetectProp = new QECommon.CalibrationRequestAudioSignalDetectProp .Service();

      private readonly QECommon.HIDV3HeadTrackingCalibrationStateProp.Service m_HIDV3HeadTrackingCalibrationStateProp = new QECommon.HIDV3HeadTrackingCalibrationStateProp.Service();
      private readonly QECommon.HIDV3MicrophoneCalibrationModeProp   .Service m_HIDV3MicrophoneCalibrationModeProp    = new QECommon.HIDV3MicrophoneCalibrationModeProp   .Service();
      private readonly QECommon.HIDV3AudioSignalDetectProp           .Service m_HIDV3AudioSignalDetectProp            = new QECommon.HIDV3AudioSignalDetectProp           .Service();

      private readonly QECommon.CalibrationModeProp.Service m_HIDV1CalibrationModeProp = new QECommon.CalibrationModeProp.Service();

      /// <summary>
      /// Current capture/render pair; a slot is null or empty while that endpoint is absent.
      /// </summary>
      private QECommon.CALIBRATION_DEVICE_INFO m_DeviceInfo;

      /// <summary>
      /// The manager argument is not stored.
      /// </summary>
      public CalibrationService( ProductManager manager )
      {
      }

      // call when initialize
      public bool Register( QEIPC.Service ipcService )
      {
        QEDebug.QE.Verify( ipcService != null             );
        // Properties must be registered before the channel starts, so Register may run only while
        // the channel is stopped.
        QEDebug.QE.Verify( false == m_IPC.IsStarted() );

        // Both byte properties, device-ready and signal-detect, start with value 0.
        byte value = 0x00;
        m_CalibrationDeviceReadyProp              .Register( m_IPC, null, value );
        m_CalibrationStartProp                    .Register( m_IPC, this        );
        m_CalibrationStopProp                     .Register( m_IPC, this        );
        m_CalibrationLeftEarPlaybackProp          .Register( m_IPC, this        );
        m_CalibrationRightEarPlaybackProp         .Register( m_IPC, this        );
        {
          CALIBRATION_DEVICE_INFO info;
          info = new CALIBRATION_DEVICE_INFO();
          m_CalibrationAudioDeviceReadyProp       .Register( m_IPC, null, info  );
        }
        {
          CALIBRATION_DEVICE_INFO info;
          info = new CALIBRATION_DEVICE_INFO();
          m_CalibrationAudioDeviceUnreadyProp     .Register( m_IPC, null, info  );
        }

        m_CalibrationAudioSignalDetectProp        .Register( m_IPC, null, value );
        m_CalibrationRequestAudioSignalDetectProp .Register( m_IPC, this        );
        // The listener is bound before Start. If Start fails, it is unbound and every property is
        // unregistered in reverse registration order before returning false.
        ipcService.BindClientConnectionListener( this );
        if( false == m_IPC.Start( ipcService, IPC_CALIBRATION_PATH ) ) {
          ipcService.UnbindClientConnectionListener( this );
          m_CalibrationRequestAudioSignalDetectProp .Unregister( m_IPC );
          m_CalibrationAudioSignalDetectProp        .Unregister( m_IPC );
          m_CalibrationAudioDeviceUnreadyProp    .Unregister( m_IPC );
          m_CalibrationAudioDeviceReadyProp      .Unregister( m_IPC );
          m_CalibrationRightEarPlaybackProp      .Unregister( m_IPC );
          m_CalibrationLeftEarPlaybackProp       .Unregister( m_IPC );
          m_CalibrationStopProp                  .Unregister( m_IPC );
          m_CalibrationStartProp                 .Unregister( m_IPC );
          m_CalibrationDeviceReadyProp           .Unregister( m_IPC );
          QEDebug.Log.Error( "calibration ipc start failed. " + IPC_CALIBRATION_PATH );
          return false;
        }
        return true;
      }

      // call when shutdown
      public void Unregister( QEIPC.Service ipcService )
      {
        QEDebug.QE.Verify( ipcService != null );
        // The channel is stopped before the properties are taken down, the reverse of Register's
        // order.
        m_IPC.Stop();
        ipcService.UnbindClientConnectionListener( this );
        m_CalibrationRequestAudioSignalDetectProp .Unregister( m_IPC );
        m_CalibrationAudioSignalDetectProp        .Unregister( m_IPC );
        m_CalibrationAudioDeviceUnreadyProp    .Unregister( m_IPC );
        m_CalibrationAudioDeviceReadyProp      .Unregister( m_IPC );
        m_CalibrationRightEarPlaybackProp      .Unregister( m_IPC );
        m_CalibrationLeftEarPlaybackProp       .Unregister( m_IPC );
        m_CalibrationStopProp                  .Unregister( m_IPC );
        m_CalibrationStartProp                 .Unregister( m_IPC );
        m_CalibrationDeviceReadyProp           .Unregister( m_IPC );
      }

      // call when device ready
      public void DeviceReady( in QECommon.HIDV1Device hid )
      {
        lock( m_HIDLock ) {
          // Only one HID device may be attached; a second DeviceReady without an intervening
          // DeviceUnready fails these checks.
          QEDebug.QE.Verify( m_pHIDV1Device == null );
          QEDebug.QE.Verify( m_pHIDV3Device == null );
          m_pHIDV1Device = hid;
          // The HIDV1 path registers only the calibration mode property and leaves the
          // device-ready flag untouched, unlike the HIDV3 path.
          m_HIDV1CalibrationModeProp.Register( m_IPC, m_pHIDV1Device, null );
          m_HIDV1CalibrationModeProp.Enable();
        }
      }

      // call when device ready
      public void DeviceReady( in QECommon.HIDV3Device hid )
      {
        lock( m_HIDLock ) {
          QEDebug.QE.Verify( m_pHIDV1Device == null );
          QEDebug.QE.Verify( m_pHIDV3Device == null );
          m_pHIDV3Device = hid;
          // All three HIDV3 properties are registered before any of them is enabled.
          m_HIDV3HeadTrackingCalibrationStateProp.Register( m_IPC, m_pHIDV3Device, null, HIDV3Device.DIRECT, false, 0u );
          m_HIDV3MicrophoneCalibrationModeProp   .Register( m_IPC, m_pHIDV3Device, null, HIDV3Device.DIRECT, false, 0u );
          {
            byte value = 0x00;
            // Device input for this property is routed to OnDeviceAudioSignalDetectInput, which
            // republishes it on the IPC property.
            m_HIDV3AudioSignalDetectProp           .Register( m_IPC, m_pHIDV3Device, null, value, HIDV3Device.DIRECT, 0u, OnDeviceAudioSignalDetectInput, null, null );
          }
          m_HIDV3HeadTrackingCalibrationStateProp.Enable();
          m_HIDV3MicrophoneCalibrationModeProp   .Enable();
          m_HIDV3AudioSignalDetectProp           .Enable();
          // Publishing 1 announces an attached HIDV3 device; DeviceUnready publishes 0 on the same
          // property.
          m_CalibrationDeviceReadyProp.Notify( 0x01 );
        }
      }

      // call when device not ready
      public void DeviceUnready()
      {
        lock( m_HIDLock ) {
          QEDebug.QE.Verify( null != m_IPC );
          // The attached device decides the teardown; if neither is set, the Verify in the else
          // branch fails.
          if( null != m_pHIDV1Device ) {
            QEDebug.QE.Verify( null == m_pHIDV3Device );
            m_HIDV1CalibrationModeProp             .Disable();
            m_HIDV1CalibrationModeProp             .Unregister( m_IPC );
            m_pHIDV1Device                            = null;
          }
          else {
            QEDebug.QE.Verify( null != m_pHIDV3Device );
            // Disables run in reverse of the enable order in DeviceReady, and all disables happen
            // before any unregister.
            m_HIDV3AudioSignalDetectProp           .Disable();
            m_HIDV3MicrophoneCalibrationModeProp   .Disable();
            m_HIDV3HeadTrackingCalibrationStateProp.Disable();
            m_HIDV3AudioSignalDetectProp           .Unregister( m_IPC, m_pHIDV3Device );
            m_HIDV3MicrophoneCalibrationModeProp   .Unregister( m_IPC );
            m_HIDV3HeadTrackingCalibrationStateProp.Unregister( m_IPC );
            // The ready flag drops to 0 before the device reference is cleared.
            m_CalibrationDeviceReadyProp           .Notify( 0x00 );
            m_pHIDV3Device                            = null;
          }
        }
      }

      /// <summary>
      /// Fills one slot of the pair, which must be empty, and announces the pair once both slots
      /// are set. Example: capture "A" alone publishes nothing; a following render "B" publishes
      /// {A, B} once.
      /// </summary>
      public void AudioDeviceReady( string audioDeviceID, bool bCapture )
      {
        if( bCapture ) {
          QEDebug.QE.Verify( string.IsNullOrEmpty( m_DeviceInfo.CaptureDevicePath ) );
          m_DeviceInfo.CaptureDevicePath = audioDeviceID;
        }
        else {
          QEDebug.QE.Verify( string.IsNullOrEmpty( m_DeviceInfo.RenderDevicePath ) );
          m_DeviceInfo.RenderDevicePath = audioDeviceID;
        }
        if( false == string.IsNullOrEmpty( m_DeviceInfo.CaptureDevicePath ) &&
            false == string.IsNullOrEmpty( m_DeviceInfo.RenderDevicePath  ) ) {
          m_CalibrationAudioDeviceReadyProp.Notify( m_DeviceInfo );
        }
      }

      public void AudioDeviceUnready( string audioDeviceID, bool bCapture )
      {
        // The pair is copied before a slot is cleared so the notification carries both endpoints
        // as they were. Example: with {A, B} set, removing render publishes {A, B} and leaves {A,
        // empty}; removing capture afterwards publishes nothing because the pair was already
        // incomplete.
        CALIBRATION_DEVICE_INFO readyInfo = m_DeviceInfo;
        bool bWasReady = false == string.IsNullOrEmpty( m_DeviceInfo.CaptureDevicePath ) &&
                         false == string.IsNullOrEmpty( m_DeviceInfo.RenderDevicePath  );
        if( bCapture ) {
          QEDebug.QE.Verify( string.IsNullOrEmpty( m_DeviceInfo.CaptureDevicePath ) == false );
          m_DeviceInfo.CaptureDevicePath = string.Empty;
        }
        else {
          QEDebug.QE.Verify( string.IsNullOrEmpty( m_DeviceInfo.RenderDevicePath ) == false );
          m_DeviceInfo.RenderDevicePath = string.Empty;
        }
        if( bWasReady ) {
          m_CalibrationAudioDeviceUnreadyProp.Notify( readyInfo );
        }
      }

      /// <summary>
      /// The channel is started in Register, so this only reports whether that succeeded.
      /// </summary>
      public bool Start()
      {
        return m_IPC.IsStarted();
      }

      public void Stop()
      {
        m_IPC.Stop();
      }

      /// <summary>
      /// Receives the HIDV3 device's signal-detect value and republishes it unchanged on the IPC
      /// property.
      /// </summary>
      private void OnDeviceAudioSignalDetectInput( in byte value )
      {
        m_CalibrationAudioSignalDetectProp.Notify( value );
      }

      /// <summary>
      /// Start has an effect only with a HIDV3 device; with a HIDV1 device or none attached the
      /// command is ignored.
      /// </summary>
      void ICommandListened<QECommon.CalibrationStartProp>.OnExecute()
      {
        lock( m_HIDLock ) {
          if( null != m_pHIDV3Device ) {
            m_HIDV3HeadTrackingCalibrationStateProp.Set( new HIDV3_OPERATION_STATUS( true, HIDV3Status.SUCCESS ) );
          }
        }
      }

      /// <summary>
      /// Stop covers both device kinds: a HIDV1 device gets calibration mode OFF, a HIDV3 device
      /// gets a head-tracking state whose flag is false.
      /// </summary>
      void ICommandListened<QECommon.CalibrationStopProp>.OnExecute()
      {
        lock( m_HIDLock ) {
          if( null != m_pHIDV1Device ) {
            QEDebug.QE.Verify( m_pHIDV3Device == null );
            CALIBRATION_MODE mode;
            mode.eValue = QECommon.CalibrationMode.OFF;
            m_HIDV1CalibrationModeProp.Set( mode );
          }
          else {
            if( null != m_pHIDV3Device ) {
              m_HIDV3HeadTrackingCalibrationStateProp.Set( new HIDV3_OPERATION_STATUS( false, HIDV3Status.SUCCESS ) );
            }
          }
        }
      }

      /// <summary>
      /// The left-ear command writes microphone calibration mode 1; the right-ear command below
      /// writes 2. Both apply only to HIDV3 devices.
      /// </summary>
      void ICommandListened<QECommon.CalibrationLeftEarPlaybackProp>.OnExecute()
      {
        lock( m_HIDLock ) {
          if( null != m_pHIDV3Device ) {
            byte value = 0x01;
            m_HIDV3MicrophoneCalibrationModeProp.Set( value );
          }
        }
      }

      void ICommandListened<QECommon.CalibrationRightEarPlaybackProp>.OnExecute()
      {
        lock( m_HIDLock ) {
          if( null != m_pHIDV3Device ) {
            byte value = 0x02;
            m_HIDV3MicrophoneCalibrationModeProp.Set( value );
          }
        }
      }

      /// <summary>
      /// Only HIDV3 devices carry the signal-detect property; with none attached the request is
      /// dropped.
      /// </summary>
      void ICommandListened<QECommon.CalibrationRequestAudioSignalDetectProp>.OnExecute()
      {
        lock( m_HIDLock ) {
          if( null != m_pHIDV3Device ) {
            m_HIDV3AudioSignalDetectProp.Refresh();
          }
        }
      }

      // IClientConnectionListener
      void IClientConnectionListener.OnClientConnected( string id, string info )
      {
      }
      /// <summary>
      /// Both connection callbacks are empty, so clients connecting or disconnecting change no
      /// calibration state.
      /// </summary>
      void IClientConnectionListener.OnClientDisconnected( string id, string info )
      {
      }
    }
  }
}
