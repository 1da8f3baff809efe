/*
 * Declares HID-side types: a DSP settings struct with fixed field order, enums for product
 * category, color, room, spatial mode and connection type, and interfaces for EQ reset, HID
 * open/close/refresh and gesture control.
 */
using System;
using QECommon;
using System.Runtime.InteropServices;

namespace QEService.Feature
{
    public delegate void OnControlItemChangedAction(GESTURE_CONTROL_ITEM item);

    [StructLayout(LayoutKind.Sequential)]
    public struct MIC_DSP
    {
        /// <summary>
        /// Sequential layout keeps these seven floats in declared order, 28 bytes in all, so
        /// reordering fields changes what native code reads.
        /// </summary>
        public float ReductionLow;
        public float ReductionMid;
        public float ReductionHigh;
        public float NoiseGateLow;
        public float NoiseGateMid;
        public float NoiseGateHigh;
        public float NoiseGateBaseDB;
    }

    /// <summary>
    /// The value arrives as a read-only reference, so large structs are not copied per notification
    /// and handlers cannot reassign it.
    /// </summary>
    public delegate void OnRCValueChanged<_ValueType>(in _ValueType value);

    /// <summary>
    /// Values pack a product family in the upper 16 bits and a variant in the lower bits; members
    /// without an initializer take the previous value plus one.
    /// </summary>
    public enum RCCategoryID : int
    {
        PAIRING = 0,
        PAIRED = 0x00000001,
        DEVICE_INFO = 0x00000002,

        //  Head Phone Categories
        QUANTUM_300 = 1 << 16,
        QUANTUM_350T = 2 << 16,
        /// <summary>
        /// Equals (2 &lt;&lt; 16) + 1, that is 131073, the variant after QUANTUM_350T in family 2.
        /// </summary>
        QUANTUM_350B,
        QUANTUM_360 = 3 << 16,
        QUANTUM_360X,
        QUANTUM_360P,
        QUANTUM_360XB,
        QUANTUM_400 = 4 << 16,
        QUANTUM_400B,
        QUANTUM_50C = 5 << 16,
        QUANTUM_600 = 6 << 16,
        QUANTUM_610 = 7 << 16,
        QUANTUM_650 = 8 << 16,
        QUANTUM_650X,
        QUANTUM_800 = 9 << 16,
        QUANTUM_810 = 10 << 16,
        QUANTUM_910 = 11 << 16,
        QUANTUM_910X,
        QUANTUM_910XB,
        QUANTUM_910P,
        QUANTUM_950 = 12 << 16,
        QUANTUM_950X,
        QUANTUM_ONE = 13 << 16,
        QUANTUM_ONEP1,
        QUANTUM_STREAM = 14 << 16,
        QUANTUM_STREAM_STUDIO = 15 << 16,
        QUANTUM_STREAM_TALK = 16 << 16,
        QUANTUM_STREAM_WIRELESS = 17 << 16,
        QUANTUM_TWS = 18 << 16,
        QUANTUM_TWS_AIR,
        QUANTUM_AUX = 19 << 16,
        QUANTUM_AUX_50,
        QUANTUM_AUX_50N,
        QUANTUM_AUX_50C,
        QUANTUM_AUX_100,
        QUANTUM_AUX_100P,
        QUANTUM_AUX_100X,
        QUANTUM_AUX_100N,
        QUANTUM_AUX_100M2,
        QUANTUM_AUX_200,
        QUANTUM_AUX_250 ,
        QUANTUM_AUX_120 ,
        /// <summary>
        /// Counting from QUANTUM_AUX, this is offset 12, so its value is (19 &lt;&lt; 16) + 12 =
        /// 1245196; inserting a member above it shifts every later AUX value.
        /// </summary>
        QUANTUM_AUX_255 ,
        QUANTUM_AMBIENT_LIGHT = 20 << 16,
        QUANTUM_520 = 21 << 16,
        QUANTUM_520X,
        QUANTUM_850 = 22 << 16,
    };
    /// <summary>
    /// Values are explicit, so entries can be reordered without changing them; byte storage caps
    /// them at 255.
    /// </summary>
    public enum RCDeviceColor : byte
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
        YELLOW = 24,
        ROSE = 25,
        SQUAD = 26,
        TURQUOISE = 27,
        PEACH_ORANGE = 28,
        BLACK_GRAY = 29,
        BLACK_LIME = 30,
        ORANGE = 31,
        COPPER = 32,
        CYAN = 33,
        RED_BLUE = 34,
        BLUE_GREEN = 35,
        BLUE_PINK = 36,
        TEAL = 37,
        GUN_METAL = 38,
        LIME = 39
    }

    public enum RCRoomType : byte
    {
        PRECISE = 0,
        BALANCED,
        IMMERSE
    };

    /// <summary>
    /// OFF is a bit of its own, not zero, so it can be combined with the other bits, and a value of
    /// 0 matches no named flag.
    /// </summary>
    [Flags]
    public enum RCSpatialFlags : byte
    {
        OFF         = 0b0001,
        FIXED       = 0b0010,
        HEAD_TRACKER= 0b0100,
        DTS         = 0b1000
    };

    /// <summary>
    /// Unlike RCSpatialFlags, these are plain sequential values 0 to 3, not marked as bit flags.
    /// </summary>
    public enum RCSpatialSoundType : byte
    {
        SPATIAL_SOUND_OFF = 0,
        SPATIAL_SOUND_STATIC,
        SPATIAL_SOUND_DYNAMIC,
        SPATIAL_SOUND_DTS,
    };

    public enum RCConnectType : byte
    {
        UNKNOWN = 0,
        UAC = 1,
        WIRELESS = 2,
        BT = 3,
        AUX = 4,
    };

    public interface IEQFeature : QECommon.Feature.IFeature
    {
        void Reset();
    }

    public interface IHIDFeature : IProductFeature, QECommon.Feature.IFeature
    {
        bool OnHIDOpened();

        void OnHIDClosed();

        void Refresh();
    }

    internal interface IHIDV3GestureControlService
    {
        /// <summary>
        /// Register takes the IPC channel, device, gesture profile and an identifier, plus the
        /// callback that receives each gesture item; Unregister takes the same channel and device.
        /// </summary>
        void Register(ServiceIPC serviceIPC, HIDV3Device device, GestureControlListProf gestureControlListProf, ushort identifier, Action<GESTURE_CONTROL_ITEM> inputAction);
        void Unregister(ServiceIPC serviceIPC, HIDV3Device device);
        void Enable();
        void Disable();
        void Refresh();
        GESTURE_CONTROL_ITEM GetItem();
        void SetAction(GestureActionType eAction, GESTURE_CONTROL_ACTION_RAW_DATA rawData);
    }
}
