/*
 * Auto-off setting laid out as a packed enable state followed by one duration byte;
 * HIDV2AutoOffProf stores it as a profile value.
 */
using System.Runtime.InteropServices;
using System.Text.Json.Serialization;

namespace QECommon
{
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
    public struct HIDV2_AUTO_OFF
    {
        [JsonInclude] public HIDV2EnableStatus eState;
        [JsonInclude] public byte TimeDuration;
    }
}
