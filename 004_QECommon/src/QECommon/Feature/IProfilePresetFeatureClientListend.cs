/*
 * Specializes the generic preset listener to PROFILE_PRESET_DATA, adding callbacks for profile
 * data, profile settings and the current backup setting.
 */
using FeatureRoute;
using QECommon.Feature;

namespace QECommon.Feature
{
    internal interface IProfilePresetFeatureClientListend : IPresetFeatureClientListend<ProfilePresetFeature, PROFILE_PRESET_DATA>
    {
        void OnProfileDataChanged(in byte value);
        void OnProfileSettingChanged(in PROFILE_PRESET_DATA value);
        void OnProfileCurrentBackupSettingChanged(in PROFILE_PRESET_DATA value);
    }
}
