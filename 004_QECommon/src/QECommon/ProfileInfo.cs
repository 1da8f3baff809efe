/*
 * Plain classes that System.Text.Json fills from legacy profile files: a shared card layout order,
 * plus product-specific settings in three subclasses. [JsonInclude] is what lets these public
 * fields take part, since the serializer skips fields by default.
 */
using System;
using System.Text.Json.Serialization;

namespace QECommon
{
    // Settings of a legacy profile file, read once by the profile upgrade (ProfileInfoProf, AirohaEqExProfileInfoProf, ProfileInfoBaseStationExProf).
    public class ProfileInfoBase
    {
        /// <summary>
        /// This starts as an empty array, so a file without this key still yields a non-null order.
        /// </summary>
        [JsonInclude] public CARD_INFO[] CardLayoutOrder = Array.Empty<CARD_INFO>();
    }

    public class ProfileInfo : ProfileInfoBase
    {
        [JsonInclude] public EQUALIZER_PRESET_DATA[] RenderEqData = Array.Empty<EQUALIZER_PRESET_DATA>();
        /// <summary>
        /// The name fields start as new STRING objects rather than null.
        /// </summary>
        [JsonInclude] public STRING RenderEqName = new STRING( "" );
        [JsonInclude] public EQUALIZER_PRESET_DATA[] CaptureEqData = Array.Empty<EQUALIZER_PRESET_DATA>();
        [JsonInclude] public STRING CaptureEqName = new STRING( "" );
        [JsonInclude] public LIGHTING_PRESET_DATA[] LightData = Array.Empty<LIGHTING_PRESET_DATA>();
        [JsonInclude] public STRING LightName = new STRING( "" );
        /// <summary>
        /// Value fields from here down keep false, zero or the enum's zero value when the file
        /// omits them.
        /// </summary>
        [JsonInclude] public bool LightState;
        [JsonInclude] public HX_SPATIAL_SOUND_TYPE SpatialSoundType;
        [JsonInclude] public HX_HEAD_SIZE_DATA HeadSize;
        [JsonInclude] public HX_ROOM_TYPE RoomType;
        [JsonInclude] public HX_CALIBRATION_FILE CalibrationFile;
        [JsonInclude] public bool MicrophoneState;
        [JsonInclude] public float MicrophoneVolume;
        [JsonInclude] public SIDETONE_LEVEL SidetoneLevel;
        [JsonInclude] public POLAR_PATTERN PolarPattern;
        [JsonInclude] public AE_SPATIAL_SOUND_TYPE AESpatialSoundType;
        [JsonInclude] public AE_SCENE_TYPE AESceneType;
    }

    public class ProfileInfoAirohaEqEx : ProfileInfoBase
    {
        [JsonInclude] public EQUALIZER_PRESET_DATA_EX<AIROHA_EQ_EX_DATA>[] AirohaExRenderEqData = Array.Empty<EQUALIZER_PRESET_DATA_EX<AIROHA_EQ_EX_DATA>>();
    }

    public class ProfileInfoBaseStationEx : ProfileInfoBase
    {
        /// <summary>
        /// This is a struct, so default(LIGHTING2_INFO) leaves EffectList null.
        /// </summary>
        public struct LIGHTING2_INFO
        {
            [JsonInclude] public LIGHTING2_EFFECT[] EffectList;
            [JsonInclude] public bool IsLightingOn;
        }

        /// <summary>
        /// It is built with an empty EffectList, so a file that omits Lighting2 still gives a
        /// non-null list.
        /// </summary>
        [JsonInclude] public LIGHTING2_INFO Lighting2 = new LIGHTING2_INFO() { EffectList = Array.Empty<LIGHTING2_EFFECT>() };
    }
}
