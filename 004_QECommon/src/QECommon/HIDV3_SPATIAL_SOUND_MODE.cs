/*
 * Device spatial sound mode with two converters: one maps the application's current
 * HX_SPATIAL_SOUND_TYPE to a device mode, and the other replaces any unusable device mode with
 * OFF.
 */
using System.Runtime.InteropServices;
using System.Text.Json.Serialization;

namespace QECommon
{
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
    public struct HIDV3_SPATIAL_SOUND_MODE
    {
        [JsonInclude] public HIDV3SpatialSoundMode Mode;

        /// <summary>
        /// Only eCur is read: static maps to FIXED, dynamic to HEAD_TRACKING, and every other
        /// application value, including ones added later, maps to OFF.
        /// </summary>
        public static HIDV3_SPATIAL_SOUND_MODE ConvertToDeviceSptailSoundType(in HX_SPATIAL_SOUND_TYPE type)
        {
            return new HIDV3_SPATIAL_SOUND_MODE
            {
                Mode = type.eCur switch
                {
                    SpatialSoundType.SPATIAL_SOUND_STATIC => HIDV3SpatialSoundMode.FIXED,
                    SpatialSoundType.SPATIAL_SOUND_DYNAMIC => HIDV3SpatialSoundMode.HEAD_TRACKING,
                    _ => HIDV3SpatialSoundMode.OFF,
                }
            };
        }

        /// <summary>
        /// Both an undeclared numeric mode and IGNORE_VALUE fall back to OFF, while any other
        /// declared mode is returned unchanged.
        /// </summary>
        public static HIDV3_SPATIAL_SOUND_MODE Validator(in HIDV3_SPATIAL_SOUND_MODE value)
        {
            return Enum.IsDefined(value.Mode) && value.Mode != HIDV3SpatialSoundMode.IGNORE_VALUE
                ? value : new HIDV3_SPATIAL_SOUND_MODE { Mode = HIDV3SpatialSoundMode.OFF };
        }
    }
}
