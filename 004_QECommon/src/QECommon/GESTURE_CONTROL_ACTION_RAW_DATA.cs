using System.Runtime.InteropServices;
using System.Text.Json.Serialization;

namespace QECommon
{
    /// <summary>
    /// Extra action data of a gesture control, fixed size as the device keeps it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
    public struct GESTURE_CONTROL_ACTION_RAW_DATA
    {
        [JsonInclude] public byte DataCount;
        [JsonInclude] [MarshalAs(UnmanagedType.ByValArray, SizeConst = RAW_DATA_SIZE)] public byte[] rawData;

        public const int RAW_DATA_SIZE = 8;

        public GESTURE_CONTROL_ACTION_RAW_DATA()
        {
            DataCount = 0;
            rawData = new byte[RAW_DATA_SIZE];
        }
    }
}
