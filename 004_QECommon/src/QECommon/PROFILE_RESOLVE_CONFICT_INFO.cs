/*
 * Carries local and cloud last-time values as two packed 64-bit fields, with no custom marshaling
 * methods.
 */
using System.Runtime.InteropServices;
using System.Text.Json.Serialization;

namespace QECommon
{
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
    public struct PROFILE_RESOLVE_CONFICT_INFO
    {
        [JsonInclude] public long LocalLastTime;
        [JsonInclude] public long CloudLastTime;
    }
}
