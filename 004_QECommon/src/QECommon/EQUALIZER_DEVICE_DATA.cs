using System.Runtime.InteropServices;
using System.Text.Json.Serialization;

namespace QECommon
{
    /// <summary>
    /// Gains of the bands in the device scale, as the HID report carries them.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
    public struct EQUALIZER_DEVICE_DATA
    {
        [JsonInclude] public byte BandCount;
        [JsonInclude] [MarshalAs(UnmanagedType.ByValArray, SizeConst = MAX_BAND_COUNT)] public sbyte[] BandData;

        public const int MAX_BAND_COUNT = 10;

        public EQUALIZER_DEVICE_DATA()
        {
            BandCount = 0;
            BandData = new sbyte[MAX_BAND_COUNT];
        }
    }
}
