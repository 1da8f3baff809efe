/*
 * Mic voice setting made of only a HIDV2OpenStatus, carried by HIDV2MicVoiceSettingsProp.
 */
using System.Runtime.InteropServices;
using System.Text.Json.Serialization;

namespace QECommon
{
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
    public struct HIDV2_MIC_VOICE_SETTINGS
    {
        [JsonInclude] public HIDV2OpenStatus eState;
    }
}
