/*
 * Holds the shared vocabulary for product models and device settings as constants and small types,
 * with no logic or state of its own. Per-model string tables give identifiers, on-screen names,
 * profile keys, equalizer and limiter configuration file names and firmware package names. Enums
 * name setting levels and states, and most structs pair a setting value with a
 * BSControlProviderType. Pack = 1 layouts, MarshalAs fixed sizes and JsonInclude fix how the
 * structs look as raw bytes and as JSON. Tables are linked only by the constant names that other
 * code looks up, so adding a model means adding its entry to each table that covers it.
 */
using Microsoft.AspNetCore.Http;
using QEIPC;
using QEMISC;
using System;
using System.IO;
using System.IO.Compression;
using System.Net.Http.Json;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace QECommon
{
    /// <summary>
    /// The value is passed with in, so a struct payload arrives as a read-only reference without a
    /// copy and the handler cannot reassign it; the QEIPC.Target is passed as the client alongside
    /// it.
    /// </summary>
    public delegate void NotifyAction<_ValueType>(QEIPC.Target client, in _ValueType value);

    /// <summary>
    /// The input arrives as a read-only reference and cannot be changed in place, so any adjusted
    /// value reaches the caller only through the return value.
    /// </summary>
    public delegate _ValueType Validator<_ValueType>(in _ValueType value);

    /// <summary>
    /// These are exact identifier strings. Proxy, UACProxy and BaseStation entries are separate
    /// strings, so "Q950Proxy" never equals "Q950" and code matching on the plain model name does
    /// not match its variants.
    /// </summary>
    public static class ProductNames
    {
        /// <summary>
        /// Unlike the other entries, this value does not follow the Q-plus-model-number pattern,
        /// and one constant here stands for the many QAUX_ display names below.
        /// </summary>
        public const string QAUX_PRODUCT_NAME = "AUX_DEVICE";
        public const string Q50_PRODUCT_NAME = "Q50";
        public const string Q50N_PRODUCT_NAME = "Q50N";
        public const string Q50C_PRODUCT_NAME = "Q50C";
        public const string Q100_PRODUCT_NAME = "Q100";
        public const string Q100P_PRODUCT_NAME = "Q100P";
        public const string Q100X_PRODUCT_NAME = "Q100X";
        public const string Q100N_PRODUCT_NAME = "Q100N";
        public const string Q100M2_PRODUCT_NAME = "Q100M2";
        public const string Q120_PRODUCT_NAME = "Q120";
        public const string Q200_PRODUCT_NAME = "Q200";
        public const string Q250_PRODUCT_NAME = "Q250";
        public const string Q255_PRODUCT_NAME = "Q255";
        public const string Q300_PRODUCT_NAME = "Q300";
        /// <summary>
        /// Q350B and Q350T are distinct names, but the display table has a single Q350 entry, and
        /// the profile table maps Q350T to "q350" and Q350B to "q350b".
        /// </summary>
        public const string Q350B_PRODUCT_NAME = "Q350B";
        public const string Q350T_PRODUCT_NAME = "Q350T";
        public const string Q360_PRODUCT_NAME = "Q360";
        public const string Q360P_PRODUCT_NAME = "Q360P";
        public const string Q360X_PRODUCT_NAME = "Q360X";
        public const string Q360XB_PRODUCT_NAME = "Q360XB";
        public const string Q400_PRODUCT_NAME = "Q400";
        public const string Q400B_PRODUCT_NAME = "Q400B";
        public const string Q520_PRODUCT_NAME = "Q520";
        public const string Q520_PROXY_PRODUCT_NAME = "Q520Proxy";
        public const string Q520_UAC_PROXY_PRODUCT_NAME = "Q520UACProxy";
        public const string Q520X_PRODUCT_NAME = "Q520X";
        public const string Q520X_PROXY_PRODUCT_NAME = "Q520XProxy";
        public const string Q520X_UAC_PROXY_PRODUCT_NAME = "Q520XUACProxy";
        public const string Q600_PRODUCT_NAME = "Q600";
        public const string Q610_PRODUCT_NAME = "Q610";
        public const string Q650_PRODUCT_NAME = "Q650";
        public const string Q650_PROXY_PRODUCT_NAME = "Q650Proxy";
        public const string Q650_UAC_PROXY_PRODUCT_NAME = "Q650UACProxy";
        public const string Q650X_PRODUCT_NAME = "Q650X";
        public const string Q650X_PROXY_PRODUCT_NAME = "Q650XProxy";
        public const string Q650X_UAC_PROXY_PRODUCT_NAME = "Q650XUACProxy";
        public const string Q800_PRODUCT_NAME = "Q800";
        public const string Q810_PRODUCT_NAME = "Q810";
        public const string Q850_PRODUCT_NAME = "Q850";
        public const string Q850_PROXY_PRODUCT_NAME = "Q850Proxy";
        public const string Q850_UAC_PROXY_PRODUCT_NAME = "Q850UACProxy";
        public const string Q910_PRODUCT_NAME = "Q910";
        public const string Q910P_PRODUCT_NAME = "Q910P";
        public const string Q910X_PRODUCT_NAME = "Q910X";
        public const string Q910XB_PRODUCT_NAME = "Q910XB";
        public const string Q950_PRODUCT_NAME = "Q950";
        public const string Q950_PROXY_PRODUCT_NAME = "Q950Proxy";
        public const string Q950_BS_PRODUCT_NAME = "Q950BaseStation";
        public const string Q950X_PRODUCT_NAME = "Q950X";
        public const string Q950X_PROXY_PRODUCT_NAME = "Q950XProxy";
        public const string Q950X_BS_PRODUCT_NAME = "Q950XBaseStation";
        public const string QONE_PRODUCT_NAME = "QOne";
        public const string QONEP1_PRODUCT_NAME = "QOne_P1";
        public const string QSTREAM_PRODUCT_NAME = "QStream";
        public const string QSTREAMTALK_PRODUCT_NAME = "QStreamTalk";
        public const string QSTREAMSTUDIO_PRODUCT_NAME = "QStreamStudio";
        public const string QSTREAMWIRELESS_PRODUCT_NAME = "QStreamWireless";
        public const string QTWS_PRODUCT_NAME = "QTWS";
        public const string QTWSCN_PRODUCT_NAME = "QTWSCN";
        public const string QTWSAIR_PRODUCT_NAME = "QTWSAir";
    }

    /// <summary>
    /// User-facing text, not one-to-one with ProductNames. Q50C_DISPLAY_NAME and
    /// QAUX_50C_DISPLAY_NAME hold identical text, so looking a model up from its display string is
    /// ambiguous for that pair.
    /// </summary>
    public static class ProductDisplayNames
    {
        /// <summary>
        /// The only entry that is not tied to a model number.
        /// </summary>
        public const string BASE_STATION_NAME = "Base Station";
        public const string Q50C_DISPLAY_NAME = "DRADETIA Quantum 50C";
        public const string Q300_DISPLAY_NAME = "DRADETIA Quantum 300";
        public const string Q350_DISPLAY_NAME = "DRADETIA Quantum 350";
        public const string Q360_DISPLAY_NAME = "DRADETIA Quantum 360";
        public const string Q360P_DISPLAY_NAME = "DRADETIA Quantum 360P";
        public const string Q360X_DISPLAY_NAME = "DRADETIA Quantum 360X";
        public const string Q400_DISPLAY_NAME = "DRADETIA Quantum 400";
        public const string Q520_DISPLAY_NAME = "DRADETIA Quantum 520";
        public const string Q520X_DISPLAY_NAME = "DRADETIA Quantum 520X";
        public const string Q600_DISPLAY_NAME = "DRADETIA Quantum 600";
        public const string Q610_DISPLAY_NAME = "DRADETIA Quantum 610";
        public const string Q650_DISPLAY_NAME = "DRADETIA Quantum 650";
        public const string Q650X_DISPLAY_NAME = "DRADETIA Quantum 650X";
        public const string Q800_DISPLAY_NAME = "DRADETIA Quantum 800";
        public const string Q810_DISPLAY_NAME = "DRADETIA Quantum 810";
        public const string Q850_DISPLAY_NAME = "DRADETIA Quantum 850";
        public const string Q910_DISPLAY_NAME = "DRADETIA Quantum 910";
        public const string Q910P_DISPLAY_NAME = "DRADETIA Quantum 910P";
        public const string Q910X_DISPLAY_NAME = "DRADETIA Quantum 910X";
        public const string Q950_DISPLAY_NAME = "DRADETIA Quantum 950";
        public const string Q950X_DISPLAY_NAME = "DRADETIA Quantum 950X";
        public const string QONE_DISPLAY_NAME = "DRADETIA Quantum One";
        public const string QSTREAM_DISPLAY_NAME = "DRADETIA Quantum Stream";
        public const string QSTREAM_TALK_DISPLAY_NAME = "DRADETIA Quantum Stream Talk";
        public const string QSTREAM_STUDIO_DISPLAY_NAME = "DRADETIA Quantum Stream Studio";
        public const string QSTREAM_WIRELESS_DISPLAY_NAME = "DRADETIA Quantum Stream Wireless";
        public const string QTWS_DISPLAY_NAME = "DRADETIA Quantum TWS";
        public const string QTWS_AIR_DISPLAY_NAME = "DRADETIA Quantum TWS Air";
        public const string QAUX_50_DISPLAY_NAME = "DRADETIA Quantum 50";
        public const string QAUX_50C_DISPLAY_NAME = "DRADETIA Quantum 50C";
        public const string QAUX_50N_DISPLAY_NAME = "DRADETIA Quantum 50N";
        public const string QAUX_100_DISPLAY_NAME = "DRADETIA Quantum 100";
        public const string QAUX_100M2_DISPLAY_NAME = "DRADETIA Quantum 100M2";
        /// <summary>
        /// The 100N, 100P and 100X names end in " CONSOLE" unlike their neighbours, so code that
        /// matches on a suffix must allow for it.
        /// </summary>
        public const string QAUX_100N_DISPLAY_NAME = "DRADETIA Quantum 100N CONSOLE";
        public const string QAUX_100P_DISPLAY_NAME = "DRADETIA Quantum 100P CONSOLE";
        public const string QAUX_100X_DISPLAY_NAME = "DRADETIA Quantum 100X CONSOLE";
        public const string QAUX_120_DISPLAY_NAME = "DRADETIA Quantum 120";
        public const string QAUX_200_DISPLAY_NAME = "DRADETIA Quantum 200";
        public const string QAUX_250_DISPLAY_NAME = "DRADETIA Quantum 250";
        public const string QAUX_255_DISPLAY_NAME = "DRADETIA Quantum 255";
        /// <summary>
        /// The only QAUX_ entry without a model number.
        /// </summary>
        public const string QAUX_OTHER_DISPLAY_NAME = "Aux Headsets";
    }

    /// <summary>
    /// Profile keys are the lower-cased product names for most models, for example "Q910XB" becomes
    /// "q910xb". The exceptions are Q350T, which maps to "q350"; QAUX, "qaux" against "AUX_DEVICE";
    /// and the base stations, "q950bs" against "Q950BaseStation".
    /// </summary>
    public static class ProductProfileNames
    {
        public const string QAUX_PROFILE_NAME = "qaux";
        public const string Q50C_PROFILE_NAME = "q50c";
        public const string Q300_PROFILE_NAME = "q300";
        public const string Q350B_PROFILE_NAME = "q350b";
        public const string Q350T_PROFILE_NAME = "q350";
        public const string Q360_PROFILE_NAME = "q360";
        public const string Q360P_PROFILE_NAME = "q360p";
        public const string Q360X_PROFILE_NAME = "q360x";
        public const string Q400_PROFILE_NAME = "q400";
        public const string Q520_PROFILE_NAME = "q520";
        public const string Q520X_PROFILE_NAME = "q520x";
        public const string Q600_PROFILE_NAME = "q600";
        public const string Q610_PROFILE_NAME = "q610";
        public const string Q650_PROFILE_NAME = "q650";
        public const string Q650X_PROFILE_NAME = "q650x";
        public const string Q800_PROFILE_NAME = "q800";
        public const string Q810_PROFILE_NAME = "q810";
        public const string Q850_PROFILE_NAME = "q850";
        public const string Q910_PROFILE_NAME = "q910";
        public const string Q910P_PROFILE_NAME = "q910p";
        public const string Q910X_PROFILE_NAME = "q910x";
        public const string Q910XB_PROFILE_NAME = "q910xb";
        public const string Q950_PROFILE_NAME = "q950";
        public const string Q950_BS_PROFILE_NAME = "q950bs";
        public const string Q950X_PROFILE_NAME = "q950x";
        public const string Q950X_BS_PROFILE_NAME = "q950xbs";
        public const string QONE_PROFILE_NAME = "qone";
        public const string QSTREAM_PROFILE_NAME = "qstream";
        public const string QSTREAMTALK_PROFILE_NAME = "qstreamtalk";
        public const string QSTREAMSTUDIO_PROFILE_NAME = "qstreamstudio";
        public const string QSTREAMWIRELESS_PROFILE_NAME = "qstreamwireless";
        public const string QTWS_PROFILE_NAME = "qtws";
        public const string QTWSCN_PROFILE_NAME = "qtwscn";
        public const string QTWSAIR_PROFILE_NAME = "qtwsair";
    }

    /// <summary>
    /// Several models share one file. Q360XB and Q360X both use "EqConfig-Q360X.xml", Q910XB shares
    /// Q910X's file, and QTWS and QTWSCN both use "EqConfig-TWS.xml", so editing one of these files
    /// changes both models. The TWS files drop the leading Q that the other files keep.
    /// </summary>
    public static class ProductHXEQFile
    {
        /// <summary>
        /// The only name without a model suffix.
        /// </summary>
        public const string DEFAULT = "EqConfig.xml";
        public const string Q50C = "EqConfig-Q50C.xml";
        public const string Q300 = "EqConfig-Q300.xml";
        public const string Q350 = "EqConfig-Q350.xml";
        public const string Q360 = "EqConfig-Q360.xml";
        public const string Q360P = "EqConfig-Q360P.xml";
        public const string Q360X = "EqConfig-Q360X.xml";
        public const string Q360XB = "EqConfig-Q360X.xml";
        public const string Q600 = "EqConfig-Q600.xml";
        public const string Q400 = "EqConfig-Q400.xml";
        public const string Q610 = "EqConfig-Q610.xml";
        public const string QONE = "EqConfig-QOne.xml";
        public const string Q520 = "EqConfig-Q520.xml";
        public const string Q520X = "EqConfig-Q520X.xml";
        public const string Q650 = "EqConfig-Q650.xml";
        public const string Q650X = "EqConfig-Q650X.xml";
        public const string Q800 = "EqConfig-Q800.xml";
        public const string Q810 = "EqConfig-Q810.xml";
        public const string Q850 = "EqConfig-Q850.xml";
        public const string Q910 = "EqConfig-Q910.xml";
        public const string Q910P = "EqConfig-Q910P.xml";
        public const string Q910X = "EqConfig-Q910X.xml";
        public const string Q910XB = "EqConfig-Q910X.xml";
        public const string Q950 = "EqConfig-Q950.xml";
        public const string Q950X = "EqConfig-Q950X.xml";
        public const string QTWS = "EqConfig-TWS.xml";
        public const string QTWSCN = "EqConfig-TWS.xml";
        public const string QTWSAIR = "EqConfig-TWSAir.xml";
    }

    /// <summary>
    /// Unlike the equalizer table, Q360XB and Q910XB have their own limiter files here, while QTWS
    /// and QTWSCN still share "QELimiter-QTWS.xml".
    /// </summary>
    public static class ProductAELimiterConfigFile
    {
        public const string DEFAULT = "QELimiter.xml";
        public const string Q50C = "QELimiter-Q50C.xml";
        public const string Q300 = "QELimiter-Q300.xml";
        public const string Q350 = "QELimiter-Q350.xml";
        public const string Q360 = "QELimiter-Q360.xml";
        public const string Q360P = "QELimiter-Q360P.xml";
        public const string Q360X = "QELimiter-Q360X.xml";
        public const string Q360XB = "QELimiter-Q360XB.xml";
        public const string Q400 = "QELimiter-Q400.xml";
        public const string Q600 = "QELimiter-Q600.xml";
        public const string Q610 = "QELimiter-Q610.xml";
        public const string QONE = "QELimiter-QOne.xml";
        public const string Q520 = "QELimiter-Q520.xml";
        public const string Q520X = "QELimiter-Q520X.xml";
        public const string Q650 = "QELimiter-Q650.xml";
        public const string Q650X = "QELimiter-Q650X.xml";
        public const string Q800 = "QELimiter-Q800.xml";
        public const string Q810 = "QELimiter-Q810.xml";
        public const string Q850 = "QELimiter-Q850.xml";
        public const string Q910 = "QELimiter-Q910.xml";
        public const string Q910P = "QELimiter-Q910P.xml";
        public const string Q910X = "QELimiter-Q910X.xml";
        public const string Q910XB = "QELimiter-Q910XB.xml";
        public const string Q950 = "QELimiter-Q950.xml";
        public const string Q950X = "QELimiter-Q950X.xml";
        public const string QTWS = "QELimiter-QTWS.xml";
        public const string QTWSCN = "QELimiter-QTWS.xml";
        public const string QTWSAIR = "QELimiter-QTWSAir.xml";
    }

    /// <summary>
    /// These are upper-case with a space, so for the same model they never equal the ProductNames
    /// value: "QUANTUM 360X" against "Q360X". The table covers only the four 360 variants.
    /// </summary>
    public static class ProductFOTAPackageName
    {
        public const string Q360 = "QUANTUM 360";
        public const string Q360P = "QUANTUM 360P";
        public const string Q360X = "QUANTUM 360X";
        public const string Q360XB = "QUANTUM 360XB";
    }

    /// <summary>
    /// Defaults are plain ints. QSTREAM, QSTREAMTALK and QSTREAMSTUDIO use 88, while
    /// QSTREAMWIRELESS and every other entry use 100. Some entries are per model and others per
    /// series.
    /// </summary>
    public static class MicrophoneDefaultVolume
    {
        public const int Q50C_DEFAULT_VALUE = 100;
        public const int Q300_DEFAULT_VALUE = 100;
        public const int Q350_SERIES_DEFAULT_VALUE = 100;
        public const int Q360_SERIES_DEFAULT_VALUE = 100;
        public const int Q400_SERIES_DEFAULT_VALUE = 100;
        public const int Q520_SERIES_DEFAULT_VALUE = 100;
        public const int Q600_SERIES_DEFAULT_VALUE = 100;
        public const int Q610_DEFAULT_VALUE = 100;
        public const int Q650_SERIES_DEFAULT_VALUE = 100;
        public const int Q800_SERIES_DEFAULT_VALUE = 100;
        public const int Q810_DEFAULT_VALUE = 100;
        public const int Q850_SERIES_DEFAULT_VALUE = 100;
        public const int Q910_SERIES_DEFAULT_VALUE = 100;
        public const int Q950_SERIES_DEFAULT_VALUE = 100;
        public const int QONE_SERIES_DEFAULT_VALUE = 100;
        public const int QSTREAM_DEFAULT_VALUE = 88;
        public const int QSTREAMTALK_DEFAULT_VALUE = 88;
        public const int QSTREAMSTUDIO_DEFAULT_VALUE = 88;
        public const int QSTREAMWIRELESS_DEFAULT_VALUE = 100;
        public const int QTWS_SERIES_DEFAULT_VALUE = 100;
        public const int QAUX_DEFAULT_VALUE = 100;
    }

    /// <summary>
    /// Each value includes its leading hyphen and exact casing, so a raw command-line argument has
    /// to match the whole string.
    /// </summary>
    public static class MiscDefaultPreset
    {
        public const string APP_LAUNCH_ARG_NAVAGATE_TO_SETTING = "-Setting";
        public const string APP_LAUNCH_ARG_DEVICE = "-Device";
        public const string APP_LAUNCH_ARG_NEW_INSTALL = "-Install";
        public const string APP_LAUNCH_ARG_UPGRADE = "-Upgrade";
        public const string APP_LAUNCH_AUTO_START = "-AutoStart";
    }

    /// <summary>
    /// Values are 0, 33, 66 and 100 rather than 0 to 3. Casting a position index such as 1 yields
    /// an unnamed value for which Enum.IsDefined is false, so mapping from an index needs an
    /// explicit table.
    /// </summary>
    public enum NoiseCancelingLevel : byte
    {
        OFF = 0,
        LOW = 33,
        MEDIUM = 66,
        HIGH = 100
    }

    /// <summary>
    /// Same 0 to 3 numbering as NoiseReductionLevel and SidetoneLevel, so a numeric cast between
    /// those three keeps matching names. A cast to NoiseCancelingLevel does not: LOW here is 1,
    /// while LOW there is 33.
    /// </summary>
    public enum NoiseGateLevel : byte
    {
        OFF = 0,
        LOW = 1,
        MEDIUM = 2,
        HIGH = 3
    }

    public enum NoiseReductionLevel : byte
    {
        OFF = 0,
        LOW = 1,
        MEDIUM = 2,
        HIGH = 3
    }

    /// <summary>
    /// BASE_STATION takes the implicit value 1.
    /// </summary>
    public enum OTAUpgradeComponentsType : byte
    {
        ALL = 0,
        BASE_STATION
    }

    /// <summary>
    /// Only 0, 8 and 9 are named; a cast from any other int gives an unnamed value.
    /// </summary>
    public enum OverlayContentSel
    {
        NONE = 0,
        PRODUCT_STATUS = 8,
        TIP_VIEW = 9,
    }

    /// <summary>
    /// Press and Release are aliases for 2 and 3. Enum.Parse of "Press" yields OPERATION_START, but
    /// ToString on 2 may return either name because .NET does not define which duplicate it picks,
    /// so compare values, not strings.
    /// </summary>
    public enum OverlayOperationMode
    {
        PRESS = 0,
        ROTATE = 1,
        OPERATION_START = 2,
        OPERATION_END = 3,
        Press = OPERATION_START,
        Release = OPERATION_END,
    }

    /// <summary>
    /// Numbering starts at 1, so default(OverlayPosition) and a zero-initialized struct field hold
    /// 0, which has no name. Values run in column groups of three, top to bottom: (value - 1) / 3
    /// gives the column and (value - 1) % 3 the row. RIGHT_BOTTOM, 9, gives column 2 and row 2.
    /// </summary>
    public enum OverlayPosition : byte
    {
        LEFT_TOP = 1,
        LEFT_CENTER = 2,
        LEFT_BOTTOM = 3,
        TOP_CENTER = 4,
        CENTER = 5,
        BOTTOM_CENTER = 6,
        RIGHT_TOP = 7,
        RIGHT_CENTER = 8,
        RIGHT_BOTTOM = 9,
    }

    /// <summary>
    /// Values are not consecutive. (OverlaySize)1 is unnamed, so converting from a level number
    /// needs an explicit map, for example level 5 to 150.
    /// </summary>
    public enum OverlaySize
    {
        Level1 = 25,
        Level2 = 50,
        Level3 = 75,
        Level4 = 100,
        Level5 = 150,
        Level6 = 200
    }

    public enum PageShowMode
    {
        SELECTION = 0,
        CONFIG = 1,
    }

    /// <summary>
    /// A separate type from the POLAR_PATTERN used by PRODUCT_POLAR_PATTERN below; values do not
    /// convert between them automatically.
    /// </summary>
    public enum PolarPattern : byte
    {
        CARDIOID = 0,
        OMNIDIRECTIONAL = 1,
        STEREO = 2,
        BIDIRECTIONAL = 3
    }

    /// <summary>
    /// SWITCH, REMOVE and FACTORY take the implicit values 1, 2 and 3.
    /// </summary>
    public enum PresetResetType
    {
        DEFAULT = 0,
        SWITCH,
        REMOVE,
        FACTORY
    }

    public enum ProfileActionType : byte
    {
        ADD = 0,
        DELETE = 1
    }

    public enum ProfileSwitchStatus : byte
    {
        UNDEFINED = 0,
        NOT_SAVE = 1,
        SAVE = 2
    }

    /// <summary>
    /// ACTIVE is 5 and so sorts after SYNC_FAILD. An ordering test such as &gt;= SYNCED also
    /// matches SYNC_FAILD and ACTIVE, so compare against specific values.
    /// </summary>
    public enum ProfileSyncState : byte
    {
        NOT_LOGIN = 0,
        NOT_ACTIVE = 1,
        SYNCING = 2,
        SYNCED = 3,
        SYNC_FAILD = 4,
        ACTIVE = 5
    }

    public enum RemoteControlStatus : byte
    {
        IDLE = 0,
        PAIRED = 1,
        OFFLINE = 2,
    }

    public enum RoomType
    {
        PRECISE = 0,
        BALANCED = 1,
        IMMERSE = 2,
    }

    /// <summary>
    /// These are sparse byte codes, so a range check cannot validate them; Enum.IsDefined can.
    /// </summary>
    public enum SensorConfig : byte
    {
        ROTATION_VECTOR = 0x05,
        GAME_ROTATION_VECTOR = 0x08,
        ARVR_STABILIZED_ROTATION_VECTOR = 0x28,
        ARVR_STABILIZED_GAME_ROTATION_VECTOR = 0x29,
    }

    /// <summary>
    /// The default value is UNRELIABLE.
    /// </summary>
    public enum SensorDataAccuracy : byte
    {
        UNRELIABLE = 0,
        LOW = 1,
        MEDIUM = 2,
        HIGHT = 3
    }

    public enum SidetoneLevel : byte
    {
        OFF = 0,
        LOW = 1,
        MEDIUM = 2,
        HIGH = 3
    }

    /// <summary>
    /// Shares values 0 to 3 with SurroundSoundState but is int-backed. SurroundSoundState's 4 and 5
    /// have no counterpart here, so casting them gives unnamed values.
    /// </summary>
    public enum SpatialSoundType
    {
        SPATIAL_SOUND_OFF = 0,
        SPATIAL_SOUND_STATIC = 1,
        SPATIAL_SOUND_DYNAMIC = 2,
        SPATIAL_SOUND_DTS = 3,
    }

    public enum StandaloneMicrophoneVolume : byte
    {
        LOW = 0,
        MID = 1,
        HIGH = 2
    }

    /// <summary>
    /// The LOCAL_ variants (4 and 5) extend past the four values that also exist in
    /// SpatialSoundType.
    /// </summary>
    public enum SurroundSoundState : byte
    {
        OFF = 0,
        STATIC_SURROUND = 1,
        DYNAMIC_SURROUND = 2,
        DTS = 3,
        LOCAL_STATIC_SURROUND = 4,
        LOCAL_DYNAMIC_SURROUND = 5,
    }

    /// <summary>
    /// MERGE is 0 and so is the default.
    /// </summary>
    public enum SyncProfileMergeType
    {
        MERGE = 0,
        LOCAL,
        REMOTE,
    }

    public enum UpgradeMode
    {
        UPDATE_PUBLIC = 0,
        UPDATE_TEST,
        UPDATE_DEV
    }

    /// <summary>
    /// OFF is 1, not 0, so a zero or false test means UNKNOWN, not off.
    /// </summary>
    public enum VUMeterState : byte
    {
        UNKNOWN = 0,
        OFF = 1,
        ON = 2
    }

    /// <summary>
    /// Carries neither a StructLayout attribute nor any JsonInclude, and System.Text.Json skips
    /// public fields under default options, so this struct serializes as an empty object unless
    /// fields are enabled. OperationMode may hold the Press or Release aliases.
    /// </summary>
    public struct OVERLAY_PAGE_SHOW
    {
        public FeatureRoute.FRBSControlFeature.BSControlMode Mode;
        public FeatureRoute.FRBSControlFeature.BSControlProviderType ProviderType;
        public FeatureRoute.FRBSControlFeature.BSControlFeature Feature;
        public OverlayOperationMode OperationMode;
        public PageShowMode PageMode;
        public int Index;
    }

    public struct OVERLAY_CONTENT
    {
        public OverlayContentSel ContentSel;
    }

    /// <summary>
    /// Without MarshalAs the bool would marshal as a 4-byte Win32 BOOL; I1 keeps it to one byte.
    /// JsonInclude makes System.Text.Json read and write the field, which it otherwise skips.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct OVERLAY_ENABLE
    {
        [MarshalAs(UnmanagedType.I1)]
        [JsonInclude]
        public bool Enable;
    }

    /// <summary>
    /// A single byte, so the opacity runs from 0 to 255.
    /// </summary>
    public struct OVERLAY_OPACITY
    {
        [JsonInclude]
        public byte Opacity;
    }

    /// <summary>
    /// A single byte, so the duration runs from 0 to 255.
    /// </summary>
    public struct OVERLAY_DURATION
    {
        [JsonInclude]
        public byte Duration;
    }

    /// <summary>
    /// Each string is marshaled into an inline 256-character slot that also holds the terminating
    /// null. Under the default Ansi character set the struct is 512 bytes, with the device IDs side
    /// by side.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct PAIRED_IDENTIFY_INFO
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string DongleDeviceID;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string HeadsetDeviceID;
    }

    /// <summary>
    /// Three bytes in total, and Pack = 1 leaves no padding between them.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct PAIRED_PRODUCT_INFO
    {
        public byte IsOnline;
        public byte IsCharging;
        public byte BatteryPercentage;
    }

    public struct REMOTE_CONTROL_STATUS
    {
        public RemoteControlStatus Value;
    }

    /// <summary>
    /// Like the other PRODUCT_ structs, pairs a BSControlProviderType with a value. Pack = 1 places
    /// the value byte right after ProviderType, so the total size depends on ProviderType's
    /// underlying type.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct PRODUCT_AMBIENT
    {
        public FeatureRoute.FRBSControlFeature.BSControlProviderType ProviderType;
        public byte Value;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct PRODUCT_COLOR
    {
        public FeatureRoute.FRBSControlFeature.BSControlProviderType ProviderType;
        public byte Value;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct PRODUCT_FEATURE_STATE
    {
        public FeatureRoute.FRBSControlFeature.BSControlProviderType ProviderType;
        /// <summary>
        /// FEATURE_STATE is defined outside this file.
        /// </summary>
        public FEATURE_STATE FeatureState;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct PRODUCT_FOOTSTEP_BOOSTER
    {
        public FeatureRoute.FRBSControlFeature.BSControlProviderType ProviderType;
        public byte Value;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct PRODUCT_MUTE
    {
        public FeatureRoute.FRBSControlFeature.BSControlProviderType ProviderType;
        public byte Value;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct PRODUCT_POLAR_PATTERN
    {
        public FeatureRoute.FRBSControlFeature.BSControlProviderType ProviderType;
        /// <summary>
        /// Uses POLAR_PATTERN, not the PolarPattern enum declared above.
        /// </summary>
        public POLAR_PATTERN Value;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct PRODUCT_SIDETONE
    {
        public FeatureRoute.FRBSControlFeature.BSControlProviderType ProviderType;
        public byte Value;
    }

    /// <summary>
    /// Because of Pack = 1, Volume follows Online directly and can sit at an unaligned offset. The
    /// marshaled size is the size of ProviderType plus 1 + 4 + 1 bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct PRODUCT_STATUS
    {
        public FeatureRoute.FRBSControlFeature.BSControlProviderType ProviderType;
        public byte Online;
        public float Volume;
        public byte ColorID;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct PRODUCT_VOICE_BALANCE
    {
        public FeatureRoute.FRBSControlFeature.BSControlProviderType ProviderType;
        public byte Value;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct PRODUCT_VOLUME
    {
        public FeatureRoute.FRBSControlFeature.BSControlProviderType ProviderType;
        /// <summary>
        /// Volume is a float here and in PRODUCT_STATUS, while the other PRODUCT_ values are bytes.
        /// </summary>
        public float Volume;
    }

    /// <summary>
    /// Has no StructLayout attribute, and Mode uses HIDV3SpatialSoundMode rather than
    /// SpatialSoundType.
    /// </summary>
    public struct SPATIAL_SOUND_MODE
    {
        public FeatureRoute.FRBSControlFeature.BSControlProviderType ProviderType;
        public HIDV3SpatialSoundMode Mode;
    }

    /// <summary>
    /// Gets its byte form by implementing ICustomMarshalType rather than through layout attributes;
    /// all three members hand the work to FieldMarshaler.
    /// </summary>
    public struct SPECIAL_EQ : ICustomMarshalType<SPECIAL_EQ>
    {
        public uint bEnable;
        public float PreGain;
        public EQUALIZER_DATA Data;

        /// <summary>
        /// As a readonly member it does not modify the struct.
        /// </summary>
        public readonly int GetLength() => FieldMarshaler.Len(this);

        /// <summary>
        /// p is passed by ref, so a position update made by FieldMarshaler reaches the caller.
        /// </summary>
        public readonly void MarshalValue(ref nint p) => FieldMarshaler.Write(this, ref p);

        /// <summary>
        /// Reads a new value from p and ignores this instance's fields, so it can be called on
        /// default(SPECIAL_EQ).
        /// </summary>
        public readonly SPECIAL_EQ UnmarshalValue(ref nint p) => FieldMarshaler.Read<SPECIAL_EQ>(ref p);
    }

    /// <summary>
    /// A struct is sequential by default even without StructLayout. The names get 128-character
    /// slots, but bSubscribe has no MarshalAs and so marshals as a 4-byte BOOL, unlike
    /// OVERLAY_ENABLE.
    /// </summary>
    public struct UPDATE_USER_INFO
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        [JsonInclude]
        public string FirstName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        [JsonInclude]
        public string LastName;
        [JsonInclude]
        public bool bSubscribe;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct OTA_FINISHED_NOTIFICATION_INFO
    {
        /// <summary>
        /// FOTAState is byte-backed, so this struct is one byte.
        /// </summary>
        public FOTA.FOTAState State;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct OTA_UPGRADE_COMPONENTS_TYPE
    {
        /// <summary>
        /// Kept as a raw byte rather than OTAUpgradeComponentsType, so a cast is needed in both
        /// directions; both named values, 0 and 1, fit.
        /// </summary>
        [JsonInclude]
        public byte Info;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct POWER_STATE
    {
        public QEPowerState eState;
    }

    public struct PROFILE_ITEM
    {
        /// <summary>
        /// Holds a runtime Type object next to a numeric ID.
        /// </summary>
        public Type ValueType;
        public int ID;
    }

    public struct PROPERTY_INFO
    {
        public string Name;
        public Type ValueType;
    }

    /// <summary>
    /// pResponse defaults to null, so a caller that omits it passes null and handlers must check
    /// before invoking it.
    /// </summary>
    public delegate void OnProfilePropertyChangedWithResponse<_ValueType>(in _ValueType data, Action pResponse = null);

    public delegate void OnProfilePropertyChanged<_ValueType>(in _ValueType data);

    /// <summary>
    /// in on an array stops only reassignment of the parameter; the elements can still be written.
    /// </summary>
    public delegate void SetListResp<_ValueType>(in _ValueType[] valueList);

    public delegate void SetResp<_ValueType>(in _ValueType value);

    /// <summary>
    /// Receives the profile object directly, not by in reference.
    /// </summary>
    public delegate void OnProfileChanged(IProfile profile);
}

namespace QECommon.FOTA
{
    /// <summary>
    /// Values are implicit, 0 for FOTA_READY up to 21 for FOTA_DEVICE_DISCONNECTED. Inserting a
    /// member shifts every later value and so changes the byte carried by
    /// OTA_FINISHED_NOTIFICATION_INFO.
    /// </summary>
    public enum FOTAState : byte
    {
        FOTA_READY,
        FOTA_UNSUCCESSFULLY,
        FOTA_DAMAGE,
        FOTA_LOW_PC_POWER,
        FOTA_LOW_DEVICE_POWER,
        FOTA_DOWNLOADING,
        FOTA_DOWNLOAD_TIMEOUT,
        FOTA_NETWORK_ERROR,
        FOTA_FIRMWARE_READY,
        FOTA_STARTING,
        FOTA_STARTED,
        FOTA_MULTI_DEVICE_CONFLICT,
        FOTA_WAIT_NEXT_GROUP,
        FOTA_GROUP_FINISHED,
        FOTA_WAIT_RECONNECT,
        FOTA_WAIT_REPLUG,
        FOTA_WAIT_RECONNECT_WIRELESS,
        FOTA_UPDATING_MCU,
        FOTA_UPDATE_MCU_FINISHED,
        FOTA_FINISHED,
        FOTA_ERROR,
        FOTA_DEVICE_DISCONNECTED
    }

    /// <summary>
    /// Implicit values 0 to 4, int-backed; CHIP_DONGLE is the default.
    /// </summary>
    public enum ChipGroupType
    {
        CHIP_DONGLE = 0,
        CHIP_HEADSET,
        CHIP_WIRED_USB,
        CHIP_EARBUDS,
        CHIP_PROXY
    };
}
