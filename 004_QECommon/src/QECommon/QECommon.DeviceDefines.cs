using System.Runtime.InteropServices;
using System.Text.Json.Serialization;
using QECommon;

namespace QECommon;

/// <summary>
/// DongleState
/// </summary>
public enum DongleState : byte
{
    DONGLE_MODE = 1,
    UAC_MODE,
}

/// <summary>
///  LEDGroup
/// </summary>
public enum LEDGroup : byte
{
    DEFAULT_LOGO,
    DEFAULT_RING,
    DEFAULT_NOTCH,

    MICROPHONE_MUTE_LOGO = 0x10, // 16
    MICROPHONE_MUTE_RING,
    MICROPHONE_MUTE_NOTCH,
    MICROPHONE_VOLUME_LOGO,
    MICROPHONE_VOLUME_RING,
    MICROPHONE_VOLUME_NOTCH,
    HEADPHONE_VOLUME_LOGO,
    HEADPHONE_VOLUME_RING,
    HEADPHONE_VOLUME_NOTCH,
    VU_METER_LOGO,
    VU_METER_RING,
    VU_METER_NOTCH,
}

/// <summary>
/// LightingEffect
/// </summary>
public enum LightingEffect : byte
{
    BREATHING,
    SOLID,
    WAVE,
    GLITCH,
    SPIN_CLOCKWISE,
    SPIN_COUNTER_CLOCKWISE,
    RISE
}

/// <summary>
/// LightingStatusCode
/// </summary>
public enum LightingStatusCode : byte
{
    OFF,
    ON,
    NOT_READY = 0xFF
};

/// <summary>
/// FirmwareChipID
/// </summary>
public enum FirmwareChipID : byte
{
    IC1,
    IC2,
    IC3,
    IC4,
}


/// <summary>
/// FirmwareStatusCode
/// </summary>
public enum FirmwareStatusCode : byte
{
    IDLE,
    PENDING,
    DOWNLOAD_IN_PROGRESS,
    DOWNLOAD_COMPLETE,
    VERIFYING_FIRMWARE,
    FIRMWARE_VERIFIED,
    UPDATE_IN_PROGRESS,
    UPDATE_DONE,
    UPDATE_FAILED,
    FORCE_MCU_UPGRADE
}

/// <summary>
/// FirmwareErrorCode
/// </summary>
public enum FirmwareErrorCode : byte
{
    SUCCESS,
    CRC_FAILED,
    FIRMWARE_SIZE_EXCEEDED,
    FIRMWARE_DATA_LOST,
    INCORRECT_PRODUCT_NAME,
    MCU_COMMUNICATION_TIMEOUT,
    MCU_RESPONSE_ERROR,
    MCU_FIRMWARE_INVALID,
}

public delegate nint GetDeviceHandle();
public delegate void ExecuteResp();
public delegate void ExecuteResp<_ValueType>(in _ValueType value);
public delegate _ValueType GetResp<_ValueType>();
public delegate _ValueType[] GetListResp<_ValueType>();

public enum HostApplicationNotification : byte
{
    FIRMWARE_UPGRADE_SUCCESS = 0x00,
    SURROUND_AVAILABLE_7_1 = 0x01,
    RESET_MICROPHONE_SETTINGS = 0x02,
}

public enum FeatureExcute
{
    EXCUTE,
    START,
    STOP
}

/// <summary>
/// 耳塞佩戴状态
/// </summary>
public enum EarbudInEarStatus : byte
{
    NO_EARBUDS,
    LEFT_EARBUD,
    RIGHT_EARBUD,
    BOTH_EARBUDS
}

/// <summary>
/// 专属手势控制类型
/// </summary>
public enum GestureControlType : byte
{
    UNDEFINE,
    DIAL_1, // 数值调节
    DIAL_2,
    BUTTON_SHORT_PRESS = 0x10, // 按钮短按
    BUTTON_LONG_PRESS,         // 按钮长按
    BUTTON_DOUBLE_PRESS,       // 按钮双击
    BUTTON2_SHORT_PRESS = 0x20, // 按钮2 短按
    BUTTON2_LONG_PRESS,         // 按钮2 长按
    BUTTON2_DOUBLE_PRESS,       // 按钮2 双击
    BASE_STATION_ROTATE = 0x30, // 底座旋转
    BASE_STATION_SHORT_PRESS, // 底座短按
    BASE_STATION_LONG_PRESS, // 底座长按
    BASE_STATION_PRESS_AND_ROTATE, // 底座按压+旋转
    BASE_STATION_SEQUENTIAL_FEATURE // 底座顺序功能
}

/// <summary>
/// 专属手势action 类型
/// </summary>
public enum GestureActionType : byte
{
    NONE = 0, // 无
    DIAL_GAME_CHAT_BALANCE = 0x01, // 游戏聊天平衡
    DIAL_VOLUME, // 音量
    DIAL_EQ_PRESERT_SELECTION, // EQ切换
    DIAL_MIC_VOLUME, // 麦克风音量调节
    DIAL_CHANGE_VOICE_EFFECT, // 切换变声效果
    DIAL_CHANGE_SIDETONE, // 切换底噪
    BUTTON_MICROPHONE = 0x10, // 麦克风开关
    BUTTON_AMBIENT_LED, // Led开关
    BUTTON_SPATIAL_SOUND, // 空间音效开关
    BUTTON_ANC_AA_OFF, // ANC/AA 模式开关（已弃用）
    BUTTON_SEQUENTIAL_FEATURES, // 底座顺序功能
    BUTTON_MACRO, // 底座宏操作
    BUTTON_RECENTER, // 底座回中
    BUTTON_ANC_OFF, // ANC开关
    BUTTON_AA_OFF // AA开关
}

/// <summary>
/// HIDV3专属手势action 类型
/// </summary>
public enum HIDV3GestureActionType : byte
{
    NONE = 0, // 无
    DIAL_VOLUME = 0xB0, // 音量
    DIAL_GAME_CHAT_BALANCE = 0xB1, // 游戏聊天平衡
    DIAL_EQ_PRESERT_SELECTION = 0xB2, // EQ切换
    DIAL_MIC_VOLUME = 0xB3, // 麦克风音量调节
    DIAL_CHANGE_VOICE_EFFECT = 0xB4, // 切换变声效果
    DIAL_CHANGE_SIDETONE = 0xB5, // 切换底噪
    BUTTON_ANC_OFF = 0x0C, // ANC开关
    BUTTON_AA_OFF = 0x0D, // AA开关
    BUTTON_MICROPHONE = 0xC0, // 麦克风开关
    BUTTON_AMBIENT_LED = 0xC1, // Led开关
    BUTTON_SPATIAL_SOUND = 0xC2, // 空间音效开关
    BUTTON_ANC_AA_OFF = 0x09, // ANC/AA 模式开关
    BUTTON_SEQUENTIAL_FEATURES = 0xC4, // 底座顺序功能
    BUTTON_MACRO = 0xC5, // 底座宏操作
    BUTTON_RECENTER = 0xC6 // 底座回中
}

/// <summary>
/// 专属手势按钮触发动作
/// </summary>
public enum HIDV1GestureButtonAction : byte
{
    NONE,
    MICROPHONE_CONTROL,
    AMBIENT_LED_CONTROL,
}

/// <summary>
/// HIDV1所有的手势控制类型
/// </summary>
public enum HIDV1GestureControlType : byte
{
    MUTE_BUTTON_SHORT_PRESS,
    MUTE_BUTTON_LONG_PRESS,
    GAME_CHAT_BALANCE_DIAL,
    VOLUME_DIAL,
}

/// <summary>
/// 专属手势触发Dial命令
/// </summary>
public enum HIDV1GestureDialAction : byte
{
    NONE,
    GAME_CHAT_BALANCE_CONTROL,
    VOLUME_CONTROL,
}

/// <summary>
/// 按钮状态（麦克风静音）
/// </summary>
public enum HIDV2OpenStatus : byte
{
    OFF,
    ON,
    INVALID_VALUE = 0xFF
}

/// <summary>
/// 启用状态
/// </summary>
public enum HIDV2EnableStatus : byte
{
    DISABLE,
    ENABLE,
    INVALID_VALUE = 0xFF
}

/// <summary>
/// 电池状态
/// </summary>
public enum HIDV2BatteryStatus : byte
{
    NOT_IN_CHARGING,
    IN_CHARGING,
    INVALID_VALUE = 0xFF
}

internal enum HIDV2GetMICNotificationPayloadType
{
    GET = 0x01,     // 查询
    INPUT = 0x02,  // 按键
}

public enum HIDV2SoundEffect : byte
{
    NATURAL,
    BRIGHT = 3,
    POWERFUL
}

public struct HM_SPEC_EQ
{
    public EQUALIZER_DATA Data;
    public EqualizerCategoryType CategoryID;
}

/// <summary>
/// 滤波器类型
/// </summary>
public enum EqualizerBandType
{
    TYPE_BYPASS,
    TYPE_HIGH_PASS1,
    TYPE_LOW_PASS1,
    TYPE_PEAK,
    TYPE_HIGH_SHELF1,
    TYPE_LOW_SHELF1
}

/// <summary>
/// 滤波器类型
/// </summary>
public enum HIDV3EQBandType : byte
{
    LOW_SHELF,
    PEAKING,
    HIGH_SHELF,
    LPF,
    HPF,
    PASS_THROUGH,
    BPF0,
    BPF1,
    NOTCH,
    APF,
    QTY
}

/// <summary>
/// 均衡器分类
/// </summary>
public enum EqualizerCategoryType : byte
{
    FLAT,
    JAZZ,
    VOCAL,
    BASS,
    ROCK,
    PIANO,
    CLUB,
    STUDIO,
    BASS_BOOST = 0x50, // 80            /** Equalizer category for bass boost */
    BASS_CUT, // 81 /** Equalizer category for bass cut */
    HIGH_END_BOOST, // 82 /** Equalizer category for high end boost */
    LONG_SESSION, // 83            /** Equalizer category for listening for a longer time */
    FPS, // 84 /** Equalizer category for enhancing footsteps and directions */
    CLARITY, // 85 /** Equalizer category for having a good speech from the product */
    CINEMATIC, // 86 /** Equalizer category for immersing the user in the entertainment content */
    MOBA, // 87 /** Equalizer category for optimizing settings for MOBA games */
    RPG, // 88           /** Equalizer category for optimizing settings for RPG games */
    LN3_IMMERSION, // 89           /** Nyquist IMMERSION Product Equalizers */
    LN3_THRILL, // 90           /** Nyquist THRILL Product Equalizers */
    CS2, // 91           /** EQ for CS2 and other FPS games */
    LOL, // 92           /** EQ for League of Legends */
    DOTA_2, // 93           /** EQ for DOTA 2 */
    FORTNITE, // 94           /** EQ for FORTNITE Game */
    VALORANT, // 95           /** EQ for VALORANT Game */
    WOW, // 96           /** EQ for WOW Game */
    PUBG = 98, // 98           /** EQ for PUBG Game */
    GTA_5, // 99           /** EQ for GTA 5 Game */
    APEX_LEGENDS = 0x68, // 104           /** EQ for APEX Game */
    OVERWATCH_2 = 0x65, // 101           /** EQ for OVERWATCH2 Game */
    ESCAPE_FROM_TARKOV, // 102           /** Eqscape from Tarkov */
    CUSTOM_EQ = 193,     //             /** Equalizer category for the custom equalizer at the C file */
    EQ_C10 = 194,        //             /** Custom equalizer category of the Q910 products */
    EQ_C19 = 195,        //             /** Custom equalizer category of the Q350/Q360 products */
    CURRENT_EQ = 0xFF, // 255         /** Equalizer current band category. Default : FLAT // cpp */
    CUSTOM_FOR_HM_SPEC = 0xE6,
    CUSTOM_FOR_AIROHA = 0x67
}

public static class MicrophoneDefaultReductionLevel
{
    public const NoiseReductionLevel DEFAULT_NOISE_REDUCTION = NoiseReductionLevel.OFF;
}

public static class MicrophoneDefaultSideTone
{
    public const SidetoneLevel DEFAULT_VALUE = SidetoneLevel.OFF;
}

/// <summary>
/// 宏动作类型
/// </summary>
public enum MacroActionType
{
    KEY_PRESS = 1,
    KEY_RELEASE,
    KEY_DELAY,
    BASIC_URL = 10,
    BASIC_APP,
    BASIC_HOTKEY,
    MEDIA_PLAY_PAUSE = 20,
    MEDIA_NEXT,
    MEDIA_PREVIOUS,
    MEDIA_VOLUME_UP,
    MEDIA_VOLUME_DOWN,
    MEDIA_MUTE,
    SYSTEM_MOUSE_SCROLL = 30,
    SYSTEM_SCREENSHOT,
    SYSTEM_XBOX_GAMEBAR,
    SYSTEM_SEARCH,
    MOUSE_PRESS = 40,
    MOUSE_RELEASE,
    MOUSE_WHEEL,
    MOUSE_DELAY,
    REDIRECT_URL = BASIC_URL,
    REDIRECT_APP = BASIC_APP,
    MEDIA_PLAY = MEDIA_PLAY_PAUSE
}

/// <summary>
/// 宏节点拖放位置
/// </summary>
public enum MacroNodeDropPosition
{
    NONE,
    BEFORE,
    AFTER,
    INTO_FOLDER
}

/// <summary>
/// 宏节点操作类型
/// </summary>
public enum MacroNodeOperateType
{
    ADD = 1,
    MODIFY,
    DELETE,
    MOVE
}

/// <summary>
/// 宏操作类型
/// </summary>
public enum MacroOperateType
{
    ADD = 1,
    MODIFY,
    DELETE,
    START,
    STOP
}

/// <summary>
/// 宏类型
/// </summary>
public enum MacroType
{
    NONE,
    KEY_BOARD,
    SOFTWARE_BASIC,
    SOFTWARE_MEDIA,
    SOFTWARE_SYSTEM,
    EVENT_MOUSE,
    REDIRECT,
    Action = NONE,
    KeyboardMacro = KEY_BOARD,
    URLMacro = REDIRECT
}

public struct EQUALIZER_SCALER
{
    public short MinDataScale;
    public short MaxDataScale;
    public short MinDeviceScale;
    public short MaxDeviceScale;
}

/// <summary>
/// HIDV2专属手势Control
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct GESTURE_ROTATE_INFO
{
    [JsonInclude] public byte MaxIndex; // 最大索引值不能为0
    [JsonInclude] public byte CurrentIndex;
}

/// <summary>
/// 热插拔状态
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct FEATURE_STATE
{
    public FeatureRoute.FRBSControlFeature.BSControlFeature Feature;
    public byte Ready;
}

/// <summary>
/// B/S 数据结构
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct FEATURE_SELECTION
{
    public FeatureRoute.FRBSControlFeature.BSControlProviderType ProviderType;
    public FeatureRoute.FRBSControlFeature.BSControlFeature Feature;
    public FeatureRoute.FRBSControlFeature.BSControlFeature FeatureID { readonly get => Feature; set => Feature = value; }
    public Int32 Value;
    public Int32 Index;
}

[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct FEATURE_ASSOCIATION
{
    public FeatureRoute.FRBSControlFeature.BSControlProviderType ProviderType;
    public FeatureRoute.FRBSControlFeature.BSControlFeature Feature;
    public AssociationFlag Flag;
}


/// <summary>
/// HIDV3 CommandSet
/// </summary>
public enum HIDV3Command : ushort
{
    DEV_INFO_GET = 1,
    DEV_INFO_SET = 2,
    DEV_INFO_NOTIFY_TO_APP = 3,
    DEV_INFO_NOTIFY_TO_DEVICE = 4,
    OTA_START = 0x0101,
    OTA_SEND_DATA = 0x0102,
    OTA_STOP = 0x0103,
    OTA_NOTIFY = 0x0104,
    ANALYTICS_DATA_GET = 0x0201,
    ANALYTICS_DATA_CLEAN = 0x02ff,
}

/// <summary>
/// V3 DED表相关
/// </summary>
public enum HIDV3Status : byte
{
    FAIL = 0x01,
    SUCCESS = 0x02,
    IGNORE_VALUE = 0x7F,
};

public enum HIDV3LEDGroup : byte
{
    HEADPHONE_LOGO = 0x00,
    HEADPHONE_RING,
    HEADPHONE_NOTCH,

    MICROPHONE_MUTE_LOGO = 0x10,
    MICROPHONE_MUTE_RING,
    MICROPHONE_MUTE_NOTCH,

    MICROPHONE_VOLUME_LOGO = 0x20,
    MICROPHONE_VOLUME_RING,
    MICROPHONE_VOLUME_NOTCH,

    HEADPHONE_VOLUME_LOGO = 0x30,
    HEADPHONE_VOLUME_RING,
    HEADPHONE_VOLUME_NOTCH,

    VU_METER_LOGO = 0x40,
    VU_METER_RING,
    VU_METER_NOTCH,

    BASE_STATION_BOOT = 0x50,
    BASE_STATION_IDLE
};

public enum HIDV3LEDEffect : byte
{
    BREATHING = 0x00,
    SOLID,
    WAVE,
    GLITCH,
    SPIN_CLICKWISE,
    SPIN_COUNTERCLICKWISE,
    RISE,
    LABORATORY = 0x40,
    ENGINE_INITIATION,
    QUANTUM_COMPUTING,
    SPACE_TRAVEL,
    EMPTY = 0xFF,
};

public enum HIDV3LEDGroupState : byte
{
    INACTIVE = 0,
    ACTIVE,
    PREVIEW,
}

public enum HIDV3ColorID : byte
{
    BLACK = 0,
    WHITE,
    BLUE,

    RED,
    GREEN,
    PURPLE,

    GOLD_SILVER, // 6
    SILVER, // 7
    GREY,
    BEIGE,
    PINK,

    CHROME, // 11
    ROSE_GOLD, // 12
    CORAL, // 13
    GHOST_BLACK, // 14
    GHOST_PURPLE, // 15
    GHOST_WHITE, // 16
    MINT, // 17
    BLACK_TOMORROW_LAND, // 18
    CHAMPAIGN_GOLD, // 19
    BROWN, // 20
    SQUARE_BLACK, // 21
    SQUARE_WHITE, // 22
    SQUARE_BROWN, // 23
    YELLOW, // 24
    ROSE, // 25
    SQUAD, // 26
    TURQUOISE, // 27
    PEACH_ORANGE, // 28
    BLACK_GRAY, // 29
    BLACK_LIME, // 30
    ORANGE, // 31
    COPPER, // 32
    CYAN, // 33
}

public enum HIDV3AutoPowerOff : ushort
{
    OFF = 0x00,
    THIRTY_MINUTES = 0x0708,
    ONE_HOUR = 0x0E10,
    TWO_HOUR = 0x1C20,
}

public enum HIDV3BSOpreationType : byte
{
    BUTTON_PRESS = 0x01,
    BUTTON_RELEASE,
    KNOB_ROTATE,
}

public enum HIDV3BSRotateType : byte
{
    INVALID,
    LEFT,
    RIGHT,
}

/// <summary>
/// HIDv3矫正配置
/// </summary>
public enum HIDV3CalibrationMode : byte
{
    OFF,
    LEFT_SIDE,
    RIGHT_SIDE,
};

/// <summary>
/// HIDv3 Dongle Mode
/// </summary>
public enum HIDV3DongleState : byte
{
    DONGLE_MODE = 1,
    UAC_MODE,
}

/// <summary>
/// HIDv3 Side Tones
/// </summary>
public enum HIDV3Sidetone : byte
{
    OFF,
    LOW,
    MEDIUM,
    HIGH,
    MAX,
    IGNORE_VALUE = 0x7F
};

/// <summary>
/// HIDv3 Spatial Sound
/// </summary>
public enum HIDV3SpatialSoundMode : byte
{
    OFF,
    FIXED,
    HEAD_TRACKING,
    IGNORE_VALUE = 0x7F,
};


[StructLayout(LayoutKind.Sequential, Pack = 1)]
internal readonly struct HID_V3_DEV_INFO_FEATURE_HEAD
{
    public readonly UInt16 FeatureID;
    public readonly UInt16 FeatureLength;
}

/// <summary>
/// 经典设置HID结构体
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct HID_V3_SET_DEV_INFO_FEATURE_HEADER
{
    public UInt16 FeatureID;
    public UInt16 ValueLen;
};

[StructLayout(LayoutKind.Sequential, Pack = 1)]
internal readonly struct HID_V3_DEV_INFO_PAYLOAD_INFO
{
    public readonly HID_V3_DEV_INFO_STATUS_CODE StatusCode;
};

[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct HIDV3_POWER_STATE
{
    public byte value;
}


[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct HIDV3_DONGLE_STATE
{
    public HIDV3DongleState value;
};

[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct HIDV3_SYNC_TIME
{
    public byte Second;
    public byte Minute;
    public byte Hour;
    public byte DayOfWeek;
    public byte Day;
    public byte Month;
    public UInt16 Year;
    public byte TimeFormat;
}


/// <summary>
/// Focus Source Type to Track
/// </summary>
public enum FOCUS_SOURCE : byte
{
    GAME_DETECTION,
}

public enum HXCalibrationUsage
{
    HM_CALIBRATION_OFF,
    HM_CALIBRATION_ON
}

/// <summary>
/// 头部尺寸
/// </summary>
public enum HXHeadSizeType
{
    SMALL,
    MEDIUM,
    LARGE
}

public struct HX_CALIBRATION_USAGE
{
    [JsonInclude] public HXCalibrationUsage eUsage;
}
