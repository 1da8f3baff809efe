/*
 * A packed record holding an aux device type, a bind flag and a color value.
 */
using System.Runtime.InteropServices;
using System.Text.Json.Serialization;

namespace QECommon
{
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
    public struct AUX_BIND
    {
        [JsonInclude] public AuxDeviceType Type;
        /// <summary>
        /// MarshalAs I1 stores bBind as one byte rather than the default four-byte bool.
        /// </summary>
        [JsonInclude] [MarshalAs(UnmanagedType.I1)] public bool bBind;
        [JsonInclude] public uint Color;
    }
}
