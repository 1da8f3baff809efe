using System.Runtime.InteropServices;
using System.Text.Json.Serialization;

namespace QECommon
{
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
    public struct HX_SPATIAL_SOUND_TYPE
    {
        [JsonInclude] public SpatialSoundType eCur;
        [JsonInclude] public SpatialSoundType ePrev;

        public static bool operator ==(HX_SPATIAL_SOUND_TYPE left, HX_SPATIAL_SOUND_TYPE right) => left.Equals(right);

        public static bool operator !=(HX_SPATIAL_SOUND_TYPE left, HX_SPATIAL_SOUND_TYPE right) => !left.Equals(right);

        public override readonly bool Equals(object obj) => obj is HX_SPATIAL_SOUND_TYPE other && eCur == other.eCur && ePrev == other.ePrev;

        public override readonly int GetHashCode() => HashCode.Combine(eCur, ePrev);

        public readonly bool CurTypeValid()
        {
            return Enum.IsDefined(eCur);
        }
    }
}
