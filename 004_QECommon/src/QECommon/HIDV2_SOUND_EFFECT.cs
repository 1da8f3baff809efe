/*
 * Sound effect setting as two packed bytes, a state and an effect, carried by HIDV2SoundEffectProp
 * and HIDV2SoundEffectProf.
 */
using System.Runtime.InteropServices;
using System.Text.Json.Serialization;

namespace QECommon
{
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
    public struct HIDV2_SOUND_EFFECT
    {
        [JsonInclude] public byte State;
        [JsonInclude] public byte Effect;
    }
}
