/*
 * Packed struct holding a previous and a current SurroundSoundState, with static helpers that map
 * between SpatialSoundType and SurroundSoundState.
 */
using System.Runtime.InteropServices;
using System.Text.Json.Serialization;

namespace QECommon
{
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
    public struct SURROUND_SOUND
    {
        [JsonInclude] public SurroundSoundState ePreviousState;
        [JsonInclude] public SurroundSoundState eCurrentState;

        public static SurroundSoundState ToSurroundType(SpatialSoundType type, bool bSupportDTS)
        {
            // DTS maps to DTS only when bSupportDTS is true. Otherwise it, like any unlisted type,
            // becomes OFF.
            return type switch
            {
                SpatialSoundType.SPATIAL_SOUND_STATIC => SurroundSoundState.STATIC_SURROUND,
                SpatialSoundType.SPATIAL_SOUND_DYNAMIC => SurroundSoundState.DYNAMIC_SURROUND,
                SpatialSoundType.SPATIAL_SOUND_DTS when bSupportDTS => SurroundSoundState.DTS,
                _ => SurroundSoundState.OFF,
            };
        }

        public static SpatialSoundType ToSpatialSoundType(SurroundSoundState state, bool bSupportDTS)
        {
            // Both LOCAL_ states map to the same spatial type as their plain forms, so
            // LOCAL_STATIC_SURROUND goes to SPATIAL_SOUND_STATIC and comes back as
            // STATIC_SURROUND, not as itself.
            return state switch
            {
                SurroundSoundState.STATIC_SURROUND or SurroundSoundState.LOCAL_STATIC_SURROUND => SpatialSoundType.SPATIAL_SOUND_STATIC,
                SurroundSoundState.DYNAMIC_SURROUND or SurroundSoundState.LOCAL_DYNAMIC_SURROUND => SpatialSoundType.SPATIAL_SOUND_DYNAMIC,
                SurroundSoundState.DTS when bSupportDTS => SpatialSoundType.SPATIAL_SOUND_DTS,
                _ => SpatialSoundType.SPATIAL_SOUND_OFF,
            };
        }
    }
}
