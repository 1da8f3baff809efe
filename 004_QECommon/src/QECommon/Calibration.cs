/*
 * Defines the data shapes and register-bound property types for calibration over IPC. It has enums
 * for calibration mode and device operation status, marshalled structs for the audio device pair
 * and the status payloads, and one nested Service class per property or command. Each Service
 * binds a register ID to a RawProperty, Command, HIDV1Property or HIDV3Property base. The
 * calibration service creates these and registers them on its IPC channel or on an attached HID
 * device.
 */
namespace QECommon {
  using System.Runtime.InteropServices;

  public enum CalibrationMode {
    OFF           = 0x00,
    COLLECT       = 0x01,
    APPLY         = 0x02,
    APPLY_DEFAULT = 0x03,
    INTENSITY     = 0x04,
    COMFORT       = 0x05,
    EXPLICIT      = 0x06,
  }

  /// <summary>
  /// Backed by ushort, so inside HIDV3_OPERATION_STATUS it takes two bytes.
  /// </summary>
  public enum HIDV3Status : ushort {
    SUCCESS = 0x0000,
    FAILED  = 0x0001,
    INVALID = 0x0002,
    BUSY    = 0x0003,
  }

  // 校准使用的音频设备对，包括：
  // 采集设备和播放设备
  [StructLayout( LayoutKind.Sequential, Pack = 1 )]
  public struct CALIBRATION_DEVICE_INFO {
    /// <summary>
    /// A null or empty path means that side is absent; the service announces the pair only when
    /// both paths are non-empty.
    /// </summary>
    public string? CaptureDevicePath;
    public string? RenderDevicePath;
  }

  public class CalibrationDeviceReadyProp {
    public class Service : RawProperty<byte> {
      public Service( uint registerID ) : base( registerID ) { }
    }
  }

  public class CalibrationStartProp {
    public class Service : Command {
      public Service( uint registerID ) : base( registerID ) { }
    }
  }

  public class CalibrationStopProp {
    public class Service : Command {
      public Service( uint registerID ) : base( registerID ) { }
    }
  }

  public class CalibrationLeftEarPlaybackProp {
    public class Service : Command {
      public Service( uint registerID ) : base( registerID ) { }
    }
  }

  public class CalibrationRightEarPlaybackProp {
    public class Service : Command {
      public Service( uint registerID ) : base( registerID ) { }
    }
  }

  // 各个产品的音频设备已就绪。
  public class CalibrationAudioDeviceReadyProp {
    public class Service : RawProperty<CALIBRATION_DEVICE_INFO> {
      public Service( uint registerID ) : base( registerID ) { }
    }
  }

  // 各个产品的音频设备已失效。
  public class CalibrationAudioDeviceUnreadyProp {
    public class Service : RawProperty<CALIBRATION_DEVICE_INFO> {
      public Service( uint registerID ) : base( registerID ) { }
    }
  }

  public class CalibrationAudioSignalDetectProp {
    public class Service : RawProperty<byte> {
      public Service( uint registerID ) : base( registerID ) { }
    }
  }

  public class CalibrationRequestAudioSignalDetectProp {
    public class Service : Command {
      public Service( uint registerID ) : base( registerID ) { }
    }
  }

  [StructLayout( LayoutKind.Sequential, Pack = 1 )]
  public struct HIDV3_OPERATION_STATUS {
    /// <summary>
    /// I1 marshals the bool as one byte; with Pack = 1 the struct is three bytes: the flag, then
    /// the two-byte status.
    /// </summary>
    [MarshalAs( UnmanagedType.I1 )]
    public bool s;

    public HIDV3Status status;
    public HIDV3_OPERATION_STATUS( bool inStatus, HIDV3Status inValue ) {
      this.s      = inStatus;
      this.status = inValue;
    }
  }

  public class HIDV3HeadTrackingCalibrationStateProp {
    public class Service : HIDV3Property<HIDV3_OPERATION_STATUS> {
      public Service( uint registerID ) : base( registerID ) { }
    }
  }

  public class HIDV3MicrophoneCalibrationModeProp {
    public class Service : HIDV3Property<byte> {
      public Service( uint registerID ) : base( registerID ) { }
    }
  }

  public class HIDV3AudioSignalDetectProp {
    public class Service : HIDV3Property<byte> {
      public Service( uint registerID ) : base( registerID ) { }
    }
  }

  /// <summary>
  /// Wraps the enum in a sequential struct; the enum's default int backing makes the payload four
  /// bytes.
  /// </summary>
  [StructLayout( LayoutKind.Sequential, Pack = 1 )]
  public struct CALIBRATION_MODE {
    public CalibrationMode eValue;
  }

  public class CalibrationModeProp {
    public class Service : HIDV1Property<CALIBRATION_MODE> {
      public Service( uint registerID ) : base( registerID ) { }
    }
  }
}
