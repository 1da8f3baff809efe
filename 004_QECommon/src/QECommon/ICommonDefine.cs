/*
 * Holds the shared vocabulary of the service: headset models, connection kinds, feature flags,
 * card and colour codes, and account records. The account structs use Unicode sequential layout
 * with Pack = 1 and fixed ByValTStr buffers, so each has a fixed byte size for native exchange.
 * JsonInclude on their public fields makes System.Text.Json serialize them, since it skips fields
 * by default.
 */
using System;
using System.Timers;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Text.Json.Serialization;
using Microsoft.Win32;
using System.Security.Cryptography;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using Windows.Win32;
using Windows.Win32.Foundation;

namespace QECommon
{
    /// <summary>
    /// Values after UNKNOWN_DEVICE are implicit: DRADETIA_QUANTUM_50 is 1 and DRADETIA_QUANTUM_255
    /// is 12. Inserting a member mid-list shifts every later value.
    /// </summary>
    public enum AuxDeviceType
    {
        UNKNOWN_DEVICE = 0,

        DRADETIA_QUANTUM_50,
        DRADETIA_QUANTUM_50N,
        DRADETIA_QUANTUM_50C,
        DRADETIA_QUANTUM_100,
        DRADETIA_QUANTUM_100P,
        DRADETIA_QUANTUM_100X,
        DRADETIA_QUANTUM_100N,
        DRADETIA_QUANTUM_100M2,
        DRADETIA_QUANTUM_200,
        DRADETIA_QUANTUM_250,
        DRADETIA_QUANTUM_120,
        DRADETIA_QUANTUM_255,
    }

    /// <summary>
    /// The implicit values are USB 1, DONGLE 2 and AUX 3.
    /// </summary>
    public enum DeviceConnectType
    {
        UNDEFINED = 0,
        USB,
        DONGLE,
        AUX,
    }

    /// <summary>
    /// Each member is its own bit, so members combine; for example, MUTE_STATE | ANC is 5.
    /// </summary>
    [Flags]
    public enum AssociationFlag : uint
    {
        NONE = 0,
        MUTE_STATE = 1,
        SIDETONE = 2,
        ANC = 4
    }

    public enum ANCState : byte
    {
        OFF = 0,
        ANC = 1,
        TALK_THROUGH = 2,
        AMBIENT_AWARE = 3,
    }

    /// <summary>
    /// The in modifier passes the value by read-only reference, so a listener cannot reassign the
    /// caller's value.
    /// </summary>
    public delegate void CommandListened<ValueType>(in ValueType value);
    public delegate bool AsyncExecuteReady();

    public struct BATTERY_STATUS
    {
        public FeatureRoute.FRBSControlFeature.BSControlProviderType ProviderType;
        public byte IsCharging;
        public byte BatteryPercentage;
    }

    /// <summary>
    /// The explicit byte values run from 0 to 11 with no gaps.
    /// </summary>
    public enum CardType : byte
    {
        EQ = 0,
        MIC_EQ = 1,
        SPATIAL_SOUND = 2,
        MICROPHONE = 3,
        LIGHTING = 4,
        AMBIENT_SOUND_CONTROL = 5,
        SOURCE_SWITCH = 6,
        CONTROL = 7,
        SUPPORT = 8,
        GAME_CHAT_BALANCE = 9,
        OVERLAY_INDICATION = 10,
        FOOT_STEP = 11,
    }

    public enum CardLayoutOrderType : byte
    {
        V1 = 0,
        V2 = 1,
    }

    public enum BluetoothState : byte
    {
        IDLE = 0,
        CONNECTED = 1,
        PAIRING = 2,
    }

    /// <summary>
    /// OFF takes 0 here, so LEFT_SIDE is 1 and RIGHT_SIDE is 2, one above QEChannelSide, where left
    /// is 0.
    /// </summary>
    public enum CalibrationMode : byte
    {
        OFF = 0,
        LEFT_SIDE = 1,
        RIGHT_SIDE = 2,
    }

    public enum ColorID : byte
    {
        BLACK = 0,
        WHITE = 1,
        BLUE = 2,
        RED = 3,
        GREEN = 4,
        PURPLE = 5,
        GOLD_SILVER = 6,
        SILVER = 7,
        GREY = 8,
        BEIGE = 9,
        PINK = 10,
        CHROME = 11,
        ROSE_GOLD = 12,
        CORAL = 13,
        GHOST_BLACK = 14,
        GHOST_PURPLE = 15,
        GHOST_WHITE = 16,
        MINT = 17,
        BLACK_TOMORROW_LAND = 18,
        CHAMPAIGN_GOLD = 19,
        BROWN = 20,
        SQUARE_BLACK = 21,
        SQUARE_WHITE = 22,
        SQUARE_BROWN = 23,
    }

    /// <summary>
    /// Each ByValTStr buffer is inline and holds SizeConst UTF-16 chars including the terminator,
    /// so at most 127 chars of a 128-char field survive marshalling. The size is 4 × 256 + 128
    /// bytes for the strings, plus 4 for the bool, giving 1156 bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode, Pack = 1)]
    public struct ACCOUNT_USER_INFO
    {
        [JsonInclude, MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        public string CustomerId;

        [JsonInclude, MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        public string CustomerNo;

        [JsonInclude, MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        public string FirstName;

        [JsonInclude, MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        public string LastName;

        [JsonInclude, MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string CountryCode;

        [JsonInclude]
        public bool bSubscribe;
    };

    /// <summary>
    /// Two 128-char inline buffers make this 512 bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode, Pack = 1)]
    public struct ACCOUNT_LOGIN_INFO
    {
        [JsonInclude, MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        public string Account;

        [JsonInclude, MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        public string Password;
    };

    /// <summary>
    /// This struct has the same shape as ACCOUNT_USER_INFO, with Account and Password in the first
    /// two slots, so it is also 1156 bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode, Pack = 1)]
    public struct ACCOUNT_REGISTRATION_INFO
    {
        [JsonInclude, MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        public string Account;

        [JsonInclude, MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        public string Password;

        [JsonInclude, MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        public string FirstName;

        [JsonInclude, MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        public string LastName;

        [JsonInclude, MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string CountryCode;

        [JsonInclude]
        public bool bSubscribe;
    };

    /// <summary>
    /// The layout is two 256-byte IDs, two 1024-byte token buffers and three 8-byte integers,
    /// giving 2584 bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode, Pack = 1)]
    public struct ACCOUNT_TOKEN_INFO
    {
        [JsonInclude, MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        public string CustomerId;

        [JsonInclude, MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        public string Account;

        [JsonInclude, MarshalAs(UnmanagedType.ByValTStr, SizeConst = 512)]
        public string RefreshToken;

        [JsonInclude]
        public Int64 RefreshExpires;

        [JsonInclude, MarshalAs(UnmanagedType.ByValTStr, SizeConst = 512)]
        public string AccessToken;

        [JsonInclude]
        public Int64 AccessExpires;

        [JsonInclude]
        public Int64 LastRefreshTime;
    };

    /// <summary>
    /// The implicit values run from IDLE 0 to LOGGING_OUT 10.
    /// </summary>
    public enum AccountStatus
    {
        IDLE = 0,
        REGISTERING,
        ACTIVATING,
        LOGGING,
        UPDATING,
        REFRESHING,
        AUTO_LOGGING,
        RESETTING_PASSWORD,
        CHECK_ACCOUNT_EXISTS,
        CHECK_ACCOUNT_SUPPORTED,
        LOGGING_OUT
    }

    /// <summary>
    /// The implicit values run from NO_ERROR 0 to REFRESH_TOKEN_TIMEOUT 12.
    /// </summary>
    public enum AccountError
    {
        NO_ERROR = 0,
        HTTP_TIMEOUT,
        HTTP_NET_RES_ERROR,
        HTTP_SERVER_RES_ERROR,
        BUSINESS_ERROR,
        REGISTER_ACCOUNT_EXISTS,
        LOGIN_ACCOUNT_PASSWORD_ERROR,
        LOGIN_ACCOUNT_UNACTIVATED,
        LOGIN_ACCOUNT_UNEXISTS,
        RESET_PASSWORD_ACCOUNT_ERROR,
        ACCOUNT_OPERATE_ERROR,
        API_KEY_EMPTY_ERROR,
        REFRESH_TOKEN_TIMEOUT,
        HTTP_TIMED_OUT = HTTP_TIMEOUT,
        CLOUD_API_ERROR = HTTP_SERVER_RES_ERROR,
    }

    /// <summary>
    /// The current flags sit beside ePreStatus, its error and a 256-char message. The enums marshal
    /// as four-byte ints.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode, Pack = 1)]
    public struct ACCOUNT_STATE_INFO
    {
        [JsonInclude]
        public AccountStatus eStatus;

        [JsonInclude]
        public bool bExists;

        [JsonInclude]
        public bool bActivated;

        [JsonInclude]
        public bool bLoggedIn;

        [JsonInclude]
        public bool bAccountSupported;

        [JsonInclude, MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        public string Account;

        [JsonInclude]
        public AccountStatus ePreStatus;

        [JsonInclude]
        public AccountError ePreStatusError;

        [JsonInclude, MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string PreStatusMsg;
    }

    /// <summary>
    /// Without StructLayout this struct has no fixed native size. System.Text.Json writes Timestamp
    /// as an ISO 8601 string, and LogPath is null in a default instance.
    /// </summary>
    public struct DUMP_FILE_INFO_EX
    {
        [JsonInclude]
        public int SessionID;

        [JsonInclude]
        public DUMP_FILE_INFO Info;

        [JsonInclude]
        public DateTime Timestamp;

        [JsonInclude]
        public string LogPath;
    };

    public enum AddGameResp : byte
    {
        SUCESS = 0,
        DUPLICATE = 1,
    }

    /// <summary>
    /// Without an access modifier this enum is internal to the assembly.
    /// </summary>
    enum DevInfoPayloadType : byte
    {
        SET = 0,
        GET = 1,
        NOTIFY = 2,
    }
}
