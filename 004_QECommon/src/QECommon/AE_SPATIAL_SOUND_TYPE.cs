/*
 * Holds the current and previous SpatialSoundType in a packed struct, checks the current one and
 * maps a type onto a QESE spatial mode.
 */
using System.Runtime.InteropServices;
using System.Text.Json.Serialization;

namespace QECommon
{
    /// <summary>
    /// Pack = 1 keeps eCur and ePrev back to back in declaration order, so swapping them changes
    /// the binary layout.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
    public struct AE_SPATIAL_SOUND_TYPE
    {
        [JsonInclude] public SpatialSoundType eCur;
        [JsonInclude] public SpatialSoundType ePrev;

        public readonly bool CurTypeValid()
        {
            // Only eCur is checked; ePrev may hold any value and still pass.
            return eCur is SpatialSoundType.SPATIAL_SOUND_OFF or SpatialSoundType.SPATIAL_SOUND_STATIC or SpatialSoundType.SPATIAL_SOUND_DYNAMIC;
        }

        public static QESE.AESpkSpatialMode ToAESpatialMode(SpatialSoundType type)
        {
            // SPATIAL_SOUND_OFF and any unnamed value both fall through to MODE_BYPASS.
            return type switch
            {
                SpatialSoundType.SPATIAL_SOUND_STATIC => QESE.AESpkSpatialMode.MODE_STATIC_SURROUND,
                SpatialSoundType.SPATIAL_SOUND_DYNAMIC => QESE.AESpkSpatialMode.MODE_DYNAMIC_SURROUND,
                _ => QESE.AESpkSpatialMode.MODE_BYPASS,
            };
        }
    }
}
