
/*
 * Ties the eight light preset property types to the generic lighting preset feature, with a nested
 * Service built from each property's Service type plus three profile types, and a nested Client
 * built from each property's Client type. The property types are listed in the same order in every
 * type argument list, so adding or reordering one means changing all three lists together.
 */
namespace QECommon.Feature
{
    //lightColor
    class LightPresetFeature : LightingPresetFeature<
        LightPresetsProp, 
        LightCurrentPresetProp, 
        LightCopyPresetProp,
        LightRemovePresetProp,
        LightUpdatePresetProp,
        LightSwitchPresetProp,
        LightResetPresetProp,
        LightRenamePresetProp
        >
    {
        public class Service : LightingPresetFeature<LightPresetsProp, LightCurrentPresetProp, LightCopyPresetProp, LightRemovePresetProp, LightUpdatePresetProp, LightSwitchPresetProp, LightResetPresetProp, LightRenamePresetProp>.BaseService<LightPresetsProp.Service, LightCurrentPresetProp.Service, LightCopyPresetProp.Service, LightRemovePresetProp.Service, LightUpdatePresetProp.Service, LightSwitchPresetProp.Service, LightResetPresetProp.Service, LightRenamePresetProp.Service,
            LightPresetProf, CurrentLightProf, ProfileLightingActionInfoProf>
        {
            /// <summary>
            /// The value 95 is passed unchanged to the base service, which decides how it is used.
            /// </summary>
            public Service() : base(95)
            {
            }
        }

        /// <summary>
        /// The client derives from PresetFeature over LIGHTING_PRESET_DATA and names
        /// LightPresetFeature as its own feature type.
        /// </summary>
        public class Client : PresetFeature<LIGHTING_PRESET_DATA, LightPresetsProp, LightCurrentPresetProp, LightCopyPresetProp, LightRemovePresetProp, LightUpdatePresetProp, LightSwitchPresetProp, LightResetPresetProp, LightRenamePresetProp>.BaseClient<LightPresetsProp.Client, LightCurrentPresetProp.Client, LightCopyPresetProp.Client, LightRemovePresetProp.Client, LightUpdatePresetProp.Client, LightSwitchPresetProp.Client, LightResetPresetProp.Client, LightRenamePresetProp.Client,
            LightPresetFeature>
        {
            /// <summary>
            /// The listener goes straight to the base client, and this class adds no behaviour of
            /// its own.
            /// </summary>
            public Client(IPresetFeatureClientListend<LightPresetFeature, LIGHTING_PRESET_DATA> listener) : base(listener)
            {
            }
        }
    }
}
