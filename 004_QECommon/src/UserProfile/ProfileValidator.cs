/*
 * Builds the tables that decide which profile properties are merged for which device type. Each
 * PROPERTY_VALIDATOR pairs a local property name with a remote setting name and a DeviceValidator
 * delegate, and m_DeviceValidatorList maps a lowercase device-type key to the array of validators
 * that apply to it. Validators built through FromRegistry hand their work to the TryMerge of the
 * Registry entry with a matching name. Shared, global and standalone validator collections sit
 * beside this table. Helpers filter out items with no usable value, turn raw values into typed
 * objects and map gesture enums in both directions.
 */
#define QE_DEBUG_L1
#undef QE_DEBUG_L2


using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using QECommon;


namespace UserProfile
{
    partial class ProfileValidator
    {
        private const int VOLUME_RATE = 100;
        private const int HEAD_DIAMETER_RATE = 10;
        /// <summary>
        /// Each field holds the local property name, the remote name given as the second argument,
        /// and the delegate that merges the two. Static fields initialize in textual order, and all
        /// of them finish before any instance exists, so the instance field m_DeviceValidatorList
        /// can reference every one of them. The remote strings are stored verbatim in
        /// RemotePropertyName, so editing one rebinds the validator to a different remote name.
        /// </summary>
        static PROPERTY_VALIDATOR RenderCurrentEqProfValidator = Validator(RenderCurrentEqProf.NAME, "CurrenteqproFile_3D1BF440-5902-479D-B3DD-C6C3835DB506", Sync_RenderEqID);
        static PROPERTY_VALIDATOR CaptureCurrentEqProfValidator = Validator(CaptureCurrentEqProf.NAME, "CurrenteqproFile_MIC_CF8A8EDD-062B-4135-9F2C-DB2CD6122B0F", SyncCaptureEqPresetProf);
        static PROPERTY_VALIDATOR CurrentLightProfValidator = Validator(CurrentLightProf.NAME, "CurrentLightPro_ECB7DD91-AD39-4CCB-9F98-29E189BE2D1B", SyncLightPresetProf);
        /// <summary>
        /// Only the two base-station lists, q950bs and q950xbs, use this validator, in place of the
        /// CurrentLightProf validator that other lighting devices use.
        /// </summary>
        static PROPERTY_VALIDATOR Lighting2DataSelectedListProfValidator = Validator(Lighting2DataSelectedListProf.NAME, "Lighting2DataSelectedList_96DB64F2-FB2A-4EE2-B239-95F3194E2B6B", SyncLighting2DataDeviceEffectListProf);
        static PROPERTY_VALIDATOR LightingOnProfValidator = Validator(LightingOnProf.NAME, "LightingOnPro_3164D6A4-0DBB-420B-8730-EE01CFEF116E", SyncLightingOnProf);
        /// <summary>
        /// Built with an empty remote name. MicDRCProfValidator is the only other validator here
        /// built that way.
        /// </summary>
        static PROPERTY_VALIDATOR VUMeterStateProfValidator = Validator(VUMeterStateProf.NAME, "", SyncVUMeterStateProf);
        /// <summary>
        /// BrightnessProfValidator appears only in the qstreamstudio list, and the HIDV2 brightness
        /// validator on the next line appears only in qstreamwireless. The two share a trailing
        /// identifier but have different prefixes, so their remote names differ.
        /// </summary>
        static PROPERTY_VALIDATOR BrightnessProfValidator = Validator(LightingBirghtnessProf.NAME, "BrightnessPro_2A52151C-01AD-41E8-BD8A-3EA8AF2DCBE3", SyncLightingBirghtnessProf);
        static PROPERTY_VALIDATOR HIDV2BrightnessProfValidator = Validator(HIDV2BrightnessProf.NAME, "HIDV2BrightnessPro_2A52151C-01AD-41E8-BD8A-3EA8AF2DCBE3", SyncHidV2Brightness);
        static PROPERTY_VALIDATOR HXSpatialSoundTypeProfValidator = Validator(HXSpatialSoundTypeProf.NAME, "HXSpatialSoundTypePro_3AB6E256-DE58-490B-B956-B68C4BBBF5D0", SyncHxSpatialSoundType);
        /// <summary>
        /// The AE spatial and AER scene validators appear only in the qaux list. Every other
        /// headphone-style list uses the HX spatial, head-size and room validators instead.
        /// </summary>
        static PROPERTY_VALIDATOR AESpatialSoundTypeProfValidator = Validator(AESpatialSoundTypeProf.NAME, "AESpatialSoundTypePro_3B2D8B11-B59F-4859-A9F5-A5CFB02D6CDD", SyncAeSpatialSoundType);
        static PROPERTY_VALIDATOR AERSceneTypeProfValidator = Validator(AERSceneTypeProf.NAME, "AERSceneTypePro_3B2D8B11-B59F-4859-A9F5-A5CFB02D6CDD", SyncAeSceneType);
        static PROPERTY_VALIDATOR HXRoomTypeProfValidator = Validator(HXRoomTypeProf.NAME, "HXRoomTypeProfPro_D741FC69-8189-450C-B23B-C9F41B9FF9B9", SyncHxRoomType);
        static PROPERTY_VALIDATOR HXHeadSizeDataProfValidator = Validator(HXHeadSizeDataProf.NAME, "HXHeadSizeDataPro_2E15C410-717B-450F-AB4E-F69F3B6F716F", SyncHxHeadSizeData);
        static PROPERTY_VALIDATOR MicDRCProfValidator = Validator(DRCProf.NAME, "", SyncDrc);
        /// <summary>
        /// Used only by qstream and qstreamstudio.
        /// </summary>
        static PROPERTY_VALIDATOR PolarPatternProfValidator = Validator(PolarPatternProf.NAME, "PolarPatternPro_58656DE1-2A4C-4512-B1F7-CE8E81AE842A", SyncPolarPattern);
        static PROPERTY_VALIDATOR HIDV2NoiseSuppressionStatusProfValidator = Validator(HIDV2NoiseSuppressionStatusProf.NAME, "HIDV2NoiseSuppressionStatusPro_171764b61-e151-4400-8545-4e72f8b2a292", SyncHidV2NoiseSuppressionStatus);
        static PROPERTY_VALIDATOR HIDV2SoundEffectProfValidator = Validator(HIDV2SoundEffectProf.NAME, "HIDV2SoundEffectPro_171764b61-e151-4400-8545-4e72f8b2a292", SyncHidV2SoundEffect);
        static PROPERTY_VALIDATOR MicNoiseGateProfValidator = Validator(NoiseGateProf.NAME, "MicNoiseGatePro_D84036F6-208F-4E85-B0B9-A9AC3BEB2F23", SyncNoiseGate);
        static PROPERTY_VALIDATOR MicNoiseReductionProfValidator = Validator(NoiseReductionProf.NAME, "MicNoiseReductionPro_09B752B5-B2F6-4188-9673-4B03E9CFD507", SyncNoiseReduction);
        /// <summary>
        /// These three auto-power-off validators carry the identical remote name and differ only in
        /// local name and merge delegate. Each device list holds at most one of them, so no device
        /// merges that remote name twice through different delegates.
        /// </summary>
        static PROPERTY_VALIDATOR HIDV3AutoPowerOffProfValidator = Validator(HIDV3AutoPowerOffProf.NAME, "AutoPowerOffPro_C60E2A67-2292-4ABF-A296-B299CE559D36", SyncHidV3AutoPowerOff);
        static PROPERTY_VALIDATOR AutoPowerOffProfValidator = Validator(AutoPowerOffProf.NAME, "AutoPowerOffPro_C60E2A67-2292-4ABF-A296-B299CE559D36", SyncAutoPowerOff);
        static PROPERTY_VALIDATOR HIDV2AutoOffProfValidator = Validator(HIDV2AutoOffProf.NAME, "AutoPowerOffPro_C60E2A67-2292-4ABF-A296-B299CE559D36", SyncHidV2AutoOff);
        static PROPERTY_VALIDATOR GestureControlListProfValidator = Validator(GestureControlListProf.NAME, "GestureControlListPro_EF939CB2-5CD2-4E89-B62E-F3AF341F26AF", SyncGesture);
        /// <summary>
        /// Base-station control mode has its own remote name. The six validators that follow all
        /// share a single remote name and differ only by local name and delegate.
        /// </summary>
        static PROPERTY_VALIDATOR BSControlModeProfValidator = Validator(BSControlModeProf.NAME, "BaseStationControlMode_BEF04C81-7E54-40D9-A86B-9D8D994C9BEE", SyncBSControlMode);
        static PROPERTY_VALIDATOR BSClassicPressProfValidator = Validator(BSClassicPressProf.NAME, "BaseStationSelect_BEF04C81-7E54-40D9-A86B-9D8D994C9BEE", SyncBSClassicPress);
        static PROPERTY_VALIDATOR BSClassicLongPressProfValidator = Validator(BSClassicLongPressProf.NAME, "BaseStationSelect_BEF04C81-7E54-40D9-A86B-9D8D994C9BEE", SyncBSClassicLongPress);
        static PROPERTY_VALIDATOR BSClassicRotateProfValidator = Validator(BSClassicRotateProf.NAME, "BaseStationSelect_BEF04C81-7E54-40D9-A86B-9D8D994C9BEE", SyncBSClassicRotate);
        /// <summary>
        /// From here through OverlaySizeProfValidator, each delegate comes from FromRegistry rather
        /// than a named method, so the merge logic is the TryMerge of the Registry entry whose Name
        /// equals the given PropertyName constant. If no entry has that name, First throws
        /// InvalidOperationException, but only when the delegate runs, not when this field is
        /// initialized.
        /// </summary>
        static PROPERTY_VALIDATOR BSClassicPressRotateProfValidator = Validator(BSClassicPressRotateProf.NAME, "BaseStationSelect_BEF04C81-7E54-40D9-A86B-9D8D994C9BEE", FromRegistry(PropertyName.BSClassicPressRotateProf));
        static PROPERTY_VALIDATOR BSClassicMacroSelectionProfValidator = Validator(BSClassicMacroSelectionProf.NAME, "BaseStationSelect_BEF04C81-7E54-40D9-A86B-9D8D994C9BEE", FromRegistry(PropertyName.BSClassicMacroSelectionProf));
        static PROPERTY_VALIDATOR BSRadialItemsProfValidator = Validator(BSRadialItemsProf.NAME, "BaseStationSelect_BEF04C81-7E54-40D9-A86B-9D8D994C9BEE", FromRegistry(PropertyName.BSRadialItemsProf));
        /// <summary>
        /// The three foot-step validators appear together in every device list that uses any of
        /// them.
        /// </summary>
        static PROPERTY_VALIDATOR AEFootStepSelectedNameProfValidator = Validator(AEFootStepSelectedNameProf.NAME, "AEFootStepSelectedNamePro_AFDE3170-F29E-47EF-AA9D-1C48F8109D9E", FromRegistry(PropertyName.AEFootStepSelectedNameProf));
        static PROPERTY_VALIDATOR AEFootStepEnableProfValidator = Validator(AEFootStepEnableProf.NAME, "AEFootStepEnablePro_E13530AC-ED03-4E67-BA23-F96677A916AC", FromRegistry(PropertyName.AEFootStepEnableProf));
        static PROPERTY_VALIDATOR AEFootStepPercentProfValidator = Validator(AEFootStepPercentProf.NAME, "AEFootStepPercentPro_B4EEFB9E-8CBB-4DC0-88C4-BC4E42CB5951", FromRegistry(PropertyName.AEFootStepPercentProf));
        static PROPERTY_VALIDATOR CardLayoutOrderProfValidator = Validator(CardLayoutOrderProf.NAME, "CardLayoutOrderPro_3162D48D-134E-45EA-B986-51CE671F8688", FromRegistry(PropertyName.CardLayoutOrderProf));
        /// <summary>
        /// Looks up the registry entry named PropertyName.CardLayoutOrderProf, the same entry
        /// CardLayoutOrderProfValidator uses, while keeping its own local and remote names. Only
        /// qaux, q950bs and q950xbs use this V2 validator; the other lists use
        /// CardLayoutOrderProfValidator.
        /// </summary>
        static PROPERTY_VALIDATOR CardLayoutOrderV2ProfValidator = Validator(CardLayoutOrderV2Prof.NAME, "CardLayoutOrderV2Pro_3162D48D-134E-45EA-B986-51CE671F8688", FromRegistry(PropertyName.CardLayoutOrderProf));
        /// <summary>
        /// The overlay validators appear only in the two base-station lists.
        /// </summary>
        static PROPERTY_VALIDATOR OverlayEnableProfValidator = Validator(OverlayEnableProf.NAME, "OverlayEnablePro_7E345492-0806-4198-86BD-C1EC8CA5AD11", FromRegistry(PropertyName.OverlayEnableProf));
        static PROPERTY_VALIDATOR OverlaySizeProfValidator = Validator(OverlaySizeProf.NAME, "OverlaySizePro_61850D0D-DEB5-4AF6-AAC7-F2214FC6E2CB", FromRegistry(PropertyName.OverlaySizeProf));
        /// <summary>
        /// The last three overlay validators call dedicated Validate methods rather than going
        /// through FromRegistry.
        /// </summary>
        static PROPERTY_VALIDATOR OverlayOpacityProfValidator = Validator(OverlayOpacityProf.NAME, "OverlayOpacityPro_6B3E5D87-B985-4321-A23E-C72C29081A0B", ValidateOverlayOpacity);
        static PROPERTY_VALIDATOR OverlayDurationProfValidator = Validator(OverlayDurationProf.NAME, "OverlayDurationPro_AA5F443B-7C4C-4CB6-B818-920354437C82", ValidateOverlayDuration);
        static PROPERTY_VALIDATOR OverlayPositionProfValidator = Validator(OverlayPositionProf.NAME, "OverlaySPro_0FE3C397-C2B4-4EF4-90C3-8E38C7389C30", ValidateOverlayPosition);

        /// <summary>
        /// Maps a shared property name to the SharedValidator that handles it. It uses the default
        /// comparer, which is ordinal and case-sensitive, unlike the case-insensitive
        /// STANDALONE_PROPERTY_VALIDATORS. The index-style initializer assigns through the indexer,
        /// so a repeated key would silently replace the earlier entry instead of throwing as Add
        /// would.
        /// </summary>
        static readonly Dictionary<string, SharedValidator> SHARED_PROPERTY_VALIDATORS = new Dictionary<string, SharedValidator>
        {
            [RenderEqPresetProf.NAME] = RenderEqSharedValidator,
            [AirohaExRenderEqExDataProf.NAME] = AirohaRenderEqExSharedValidator,
            [CaptureEqPresetProf.NAME] = CaptureEqSharedValidator,
            [LightPresetProf.NAME] = LightingSharedValidator,
            [Lighting2DataListProf.NAME] = Lighting2DataListSharedValidator,
            [AUXBindStatusProf.NAME] = AuxBindStatusSharedValidator,
        };

        /// <summary>
        /// The rename and remap tables start as null, except the lighting rename table. Indexing or
        /// enumerating one of the null tables before something assigns it throws
        /// NullReferenceException, so readers have to allow for null.
        /// </summary>
        static Dictionary<string, string> s_RenderEqReanmedList = null;
        static Dictionary<string, string> s_CaptureEqReanmedList = null;
        /// <summary>
        /// Holds a single mapping from the key Blue_Red to Electric Blue. Being readonly fixes only
        /// the reference, so entries can still be added or removed at run time.
        /// </summary>
        static readonly Dictionary<string, string> s_LightingReanmedList = new Dictionary<string, string>() { { "Blue_Red", "Electric Blue" } };
        static Dictionary<string, string> s_RenderEqRemapIDList = null;
        static Dictionary<string, string> s_CaptureEqRemapIDList = null;
        static Dictionary<string, string> s_LightingRemapIDList = null;

        /// <summary>
        /// The key is a lowercase device-type string, and the value lists the validators used for
        /// that device in array order. A SortedList built without a comparer uses
        /// Comparer&lt;string&gt;.Default, which is case-sensitive, so a lookup only matches with
        /// the same lowercase spelling. As an instance field, each ProfileValidator gets its own
        /// table, but every array references the same static validator objects. As with the shared
        /// table, a repeated key in the initializer replaces the earlier array.
        /// </summary>
        private readonly SortedList<string, PROPERTY_VALIDATOR[]> m_DeviceValidatorList = new SortedList<string, PROPERTY_VALIDATOR[]>
        {
            ["qaux"] = new PROPERTY_VALIDATOR[] {
                RenderCurrentEqProfValidator,
                CaptureCurrentEqProfValidator,
                MicNoiseGateProfValidator,
                MicNoiseReductionProfValidator,
                MicDRCProfValidator,

                AESpatialSoundTypeProfValidator,
                AERSceneTypeProfValidator,
                CardLayoutOrderV2ProfValidator,
            },

            ["q50c"] = new PROPERTY_VALIDATOR[] {
                RenderCurrentEqProfValidator,
                CaptureCurrentEqProfValidator,
                MicNoiseGateProfValidator,
                MicNoiseReductionProfValidator,
                MicDRCProfValidator,

                HXSpatialSoundTypeProfValidator,
                HXHeadSizeDataProfValidator,
                HXRoomTypeProfValidator,
                CardLayoutOrderProfValidator,

                AEFootStepSelectedNameProfValidator,
                AEFootStepEnableProfValidator,
                AEFootStepPercentProfValidator,
            },

            ["q300"] = new PROPERTY_VALIDATOR[] {
                RenderCurrentEqProfValidator,
                CaptureCurrentEqProfValidator,
                MicNoiseGateProfValidator,
                MicNoiseReductionProfValidator,
                MicDRCProfValidator,

                HXSpatialSoundTypeProfValidator,
                HXHeadSizeDataProfValidator,
                HXRoomTypeProfValidator,
                CardLayoutOrderProfValidator,

                AEFootStepSelectedNameProfValidator,
                AEFootStepEnableProfValidator,
                AEFootStepPercentProfValidator,
            },


            ["q350"] = new PROPERTY_VALIDATOR[] {
                RenderCurrentEqProfValidator,
                CaptureCurrentEqProfValidator,
                MicNoiseGateProfValidator,
                MicNoiseReductionProfValidator,
                MicDRCProfValidator,

                HXSpatialSoundTypeProfValidator,
                HXHeadSizeDataProfValidator,
                HXRoomTypeProfValidator,
                AutoPowerOffProfValidator,
                CardLayoutOrderProfValidator,

                AEFootStepSelectedNameProfValidator,
                AEFootStepEnableProfValidator,
                AEFootStepPercentProfValidator,
            },

            ["q350b"] = new PROPERTY_VALIDATOR[] {
                RenderCurrentEqProfValidator,
                CaptureCurrentEqProfValidator,
                MicNoiseGateProfValidator,
                MicNoiseReductionProfValidator,
                MicDRCProfValidator,

                HXSpatialSoundTypeProfValidator,
                HXHeadSizeDataProfValidator,
                HXRoomTypeProfValidator,
                AutoPowerOffProfValidator,
                CardLayoutOrderProfValidator,

                AEFootStepSelectedNameProfValidator,
                AEFootStepEnableProfValidator,
                AEFootStepPercentProfValidator,
            },

            ["q360"] = new PROPERTY_VALIDATOR[] {
                RenderCurrentEqProfValidator,
                CaptureCurrentEqProfValidator,
                MicNoiseGateProfValidator,
                MicNoiseReductionProfValidator,
                MicDRCProfValidator,

                HXSpatialSoundTypeProfValidator,
                HXHeadSizeDataProfValidator,
                HXRoomTypeProfValidator,
                AutoPowerOffProfValidator,
                GestureControlListProfValidator,
                CardLayoutOrderProfValidator,

                AEFootStepSelectedNameProfValidator,
                AEFootStepEnableProfValidator,
                AEFootStepPercentProfValidator,
            },

            ["q360p"] = new PROPERTY_VALIDATOR[] {
                RenderCurrentEqProfValidator,
                CaptureCurrentEqProfValidator,
                MicNoiseGateProfValidator,
                MicNoiseReductionProfValidator,
                MicDRCProfValidator,

                HXSpatialSoundTypeProfValidator,
                HXHeadSizeDataProfValidator,
                HXRoomTypeProfValidator,
                AutoPowerOffProfValidator,
                GestureControlListProfValidator,
                CardLayoutOrderProfValidator,

                AEFootStepSelectedNameProfValidator,
                AEFootStepEnableProfValidator,
                AEFootStepPercentProfValidator,
            },
            ["q360x"] = new PROPERTY_VALIDATOR[] {
                RenderCurrentEqProfValidator,
                CaptureCurrentEqProfValidator,
                MicNoiseGateProfValidator,
                MicNoiseReductionProfValidator,
                MicDRCProfValidator,

                HXSpatialSoundTypeProfValidator,
                HXHeadSizeDataProfValidator,
                HXRoomTypeProfValidator,
                AutoPowerOffProfValidator,
                GestureControlListProfValidator,
                CardLayoutOrderProfValidator,

                AEFootStepSelectedNameProfValidator,
                AEFootStepEnableProfValidator,
                AEFootStepPercentProfValidator,
            },

            ["q400"] = new PROPERTY_VALIDATOR[] {
                RenderCurrentEqProfValidator,
                CaptureCurrentEqProfValidator,
                CurrentLightProfValidator,
                LightingOnProfValidator,
                MicNoiseGateProfValidator,
                MicNoiseReductionProfValidator,
                MicDRCProfValidator,

                HXSpatialSoundTypeProfValidator,
                HXHeadSizeDataProfValidator,
                HXRoomTypeProfValidator,
                CardLayoutOrderProfValidator,

                AEFootStepSelectedNameProfValidator,
                AEFootStepEnableProfValidator,
                AEFootStepPercentProfValidator,
            },
            ["q520"] = new PROPERTY_VALIDATOR[] {
                RenderCurrentEqProfValidator,
                CaptureCurrentEqProfValidator,
                MicNoiseGateProfValidator,
                MicNoiseReductionProfValidator,
                MicDRCProfValidator,
                HIDV3AutoPowerOffProfValidator,

                HXSpatialSoundTypeProfValidator,
                HXHeadSizeDataProfValidator,
                HXRoomTypeProfValidator,
                GestureControlListProfValidator,
                CardLayoutOrderProfValidator,

                AEFootStepSelectedNameProfValidator,
                AEFootStepEnableProfValidator,
                AEFootStepPercentProfValidator,
            },
            ["q520x"] = new PROPERTY_VALIDATOR[] {
                RenderCurrentEqProfValidator,
                CaptureCurrentEqProfValidator,
                MicNoiseGateProfValidator,
                MicNoiseReductionProfValidator,
                MicDRCProfValidator,
                HIDV3AutoPowerOffProfValidator,

                HXSpatialSoundTypeProfValidator,
                HXHeadSizeDataProfValidator,
                HXRoomTypeProfValidator,
                GestureControlListProfValidator,
                CardLayoutOrderProfValidator,

                AEFootStepSelectedNameProfValidator,
                AEFootStepEnableProfValidator,
                AEFootStepPercentProfValidator,
            },

            ["q600"] = new PROPERTY_VALIDATOR[] {
                RenderCurrentEqProfValidator,
                CaptureCurrentEqProfValidator,
                CurrentLightProfValidator,
                LightingOnProfValidator,
                MicNoiseGateProfValidator,
                MicNoiseReductionProfValidator,
                MicDRCProfValidator,

                HXSpatialSoundTypeProfValidator,
                HXHeadSizeDataProfValidator,
                HXRoomTypeProfValidator,
                CardLayoutOrderProfValidator,

                AEFootStepSelectedNameProfValidator,
                AEFootStepEnableProfValidator,
                AEFootStepPercentProfValidator,
            },

            ["q610"] = new PROPERTY_VALIDATOR[] {
                RenderCurrentEqProfValidator,
                CaptureCurrentEqProfValidator,
                CurrentLightProfValidator,
                LightingOnProfValidator,
                MicNoiseGateProfValidator,
                MicNoiseReductionProfValidator,
                MicDRCProfValidator,

                HXSpatialSoundTypeProfValidator,
                HXHeadSizeDataProfValidator,
                HXRoomTypeProfValidator,
                AutoPowerOffProfValidator,
                CardLayoutOrderProfValidator,

                AEFootStepSelectedNameProfValidator,
                AEFootStepEnableProfValidator,
                AEFootStepPercentProfValidator,
            },

            ["q650"] = new PROPERTY_VALIDATOR[] {
                RenderCurrentEqProfValidator,
                CaptureCurrentEqProfValidator,
                MicNoiseGateProfValidator,
                MicNoiseReductionProfValidator,
                MicDRCProfValidator,
                HIDV3AutoPowerOffProfValidator,

                HXSpatialSoundTypeProfValidator,
                HXHeadSizeDataProfValidator,
                HXRoomTypeProfValidator,
                GestureControlListProfValidator,
                CardLayoutOrderProfValidator,

                AEFootStepSelectedNameProfValidator,
                AEFootStepEnableProfValidator,
                AEFootStepPercentProfValidator,
            },
            ["q650x"] = new PROPERTY_VALIDATOR[] {
                RenderCurrentEqProfValidator,
                CaptureCurrentEqProfValidator,
                MicNoiseGateProfValidator,
                MicNoiseReductionProfValidator,
                MicDRCProfValidator,
                HIDV3AutoPowerOffProfValidator,

                HXSpatialSoundTypeProfValidator,
                HXHeadSizeDataProfValidator,
                HXRoomTypeProfValidator,
                GestureControlListProfValidator,
                CardLayoutOrderProfValidator,

                AEFootStepSelectedNameProfValidator,
                AEFootStepEnableProfValidator,
                AEFootStepPercentProfValidator,
            },

            ["q800"] = new PROPERTY_VALIDATOR[] {
                RenderCurrentEqProfValidator,
                CaptureCurrentEqProfValidator,
                CurrentLightProfValidator,
                LightingOnProfValidator,
                MicNoiseReductionProfValidator,
                MicDRCProfValidator,

                HXSpatialSoundTypeProfValidator,
                HXHeadSizeDataProfValidator,
                HXRoomTypeProfValidator,
                CardLayoutOrderProfValidator,

                AEFootStepSelectedNameProfValidator,
                AEFootStepEnableProfValidator,
                AEFootStepPercentProfValidator,
            },

            ["q810"] = new PROPERTY_VALIDATOR[] {
                RenderCurrentEqProfValidator,
                CaptureCurrentEqProfValidator,
                CurrentLightProfValidator,
                LightingOnProfValidator,
                MicNoiseReductionProfValidator,
                MicDRCProfValidator,

                HXSpatialSoundTypeProfValidator,
                HXHeadSizeDataProfValidator,
                HXRoomTypeProfValidator,
                AutoPowerOffProfValidator,
                CardLayoutOrderProfValidator,

                AEFootStepSelectedNameProfValidator,
                AEFootStepEnableProfValidator,
                AEFootStepPercentProfValidator,
            },

            ["q850"] = new PROPERTY_VALIDATOR[] {
                RenderCurrentEqProfValidator,
                CaptureCurrentEqProfValidator,
                MicNoiseGateProfValidator,
                MicNoiseReductionProfValidator,
                MicDRCProfValidator,
                HIDV3AutoPowerOffProfValidator,

                HXSpatialSoundTypeProfValidator,
                HXHeadSizeDataProfValidator,
                HXRoomTypeProfValidator,
                GestureControlListProfValidator,
                CardLayoutOrderProfValidator,

                AEFootStepSelectedNameProfValidator,
                AEFootStepEnableProfValidator,
                AEFootStepPercentProfValidator,
            },

            ["q910"] = new PROPERTY_VALIDATOR[] {
                RenderCurrentEqProfValidator,
                CaptureCurrentEqProfValidator,
                CurrentLightProfValidator,
                LightingOnProfValidator,
                MicNoiseReductionProfValidator,
                MicDRCProfValidator,
                AutoPowerOffProfValidator,

                HXSpatialSoundTypeProfValidator,
                HXHeadSizeDataProfValidator,
                HXRoomTypeProfValidator,
                GestureControlListProfValidator,
                CardLayoutOrderProfValidator,

                AEFootStepSelectedNameProfValidator,
                AEFootStepEnableProfValidator,
                AEFootStepPercentProfValidator,
            },

            ["q910p"] = new PROPERTY_VALIDATOR[] {
                RenderCurrentEqProfValidator,
                CaptureCurrentEqProfValidator,
                CurrentLightProfValidator,
                LightingOnProfValidator,
                MicNoiseReductionProfValidator,
                MicDRCProfValidator,
                AutoPowerOffProfValidator,

                HXSpatialSoundTypeProfValidator,
                HXHeadSizeDataProfValidator,
                HXRoomTypeProfValidator,
                GestureControlListProfValidator,
                CardLayoutOrderProfValidator,

                AEFootStepSelectedNameProfValidator,
                AEFootStepEnableProfValidator,
                AEFootStepPercentProfValidator,
            },

            ["q910x"] = new PROPERTY_VALIDATOR[] {
                RenderCurrentEqProfValidator,
                CaptureCurrentEqProfValidator,
                CurrentLightProfValidator,
                LightingOnProfValidator,
                MicNoiseReductionProfValidator,
                MicDRCProfValidator,
                AutoPowerOffProfValidator,

                HXSpatialSoundTypeProfValidator,
                HXHeadSizeDataProfValidator,
                HXRoomTypeProfValidator,
                GestureControlListProfValidator,
                CardLayoutOrderProfValidator,

                AEFootStepSelectedNameProfValidator,
                AEFootStepEnableProfValidator,
                AEFootStepPercentProfValidator,
            },

            ["q950"] = new PROPERTY_VALIDATOR[] {
                RenderCurrentEqProfValidator,
                CaptureCurrentEqProfValidator,
                MicNoiseReductionProfValidator,
                MicDRCProfValidator,
                HIDV3AutoPowerOffProfValidator,

                HXSpatialSoundTypeProfValidator,
                HXHeadSizeDataProfValidator,
                HXRoomTypeProfValidator,
                GestureControlListProfValidator,
                CardLayoutOrderProfValidator,

                AEFootStepSelectedNameProfValidator,
                AEFootStepEnableProfValidator,
                AEFootStepPercentProfValidator,
            },

            ["q950x"] = new PROPERTY_VALIDATOR[] {
                RenderCurrentEqProfValidator,
                CaptureCurrentEqProfValidator,
                MicNoiseReductionProfValidator,
                MicDRCProfValidator,

                HXSpatialSoundTypeProfValidator,
                HXHeadSizeDataProfValidator,
                HXRoomTypeProfValidator,
                HIDV3AutoPowerOffProfValidator,
                GestureControlListProfValidator,
                CardLayoutOrderProfValidator,

                AEFootStepSelectedNameProfValidator,
                AEFootStepEnableProfValidator,
                AEFootStepPercentProfValidator,
            },

            ["q950bs"] = new PROPERTY_VALIDATOR[] {
                // Lighting
                Lighting2DataSelectedListProfValidator,
                LightingOnProfValidator,

                // Overlay
                OverlayEnableProfValidator,
                OverlaySizeProfValidator,
                OverlayOpacityProfValidator,
                OverlayDurationProfValidator,
                OverlayPositionProfValidator,

                CardLayoutOrderV2ProfValidator,

                BSControlModeProfValidator,
                BSClassicPressProfValidator,
                BSClassicLongPressProfValidator,
                BSClassicRotateProfValidator,
                BSClassicPressRotateProfValidator,
                BSClassicMacroSelectionProfValidator,
                BSRadialItemsProfValidator,
            },
            ["q950xbs"] = new PROPERTY_VALIDATOR[] {
                // Lighting
                Lighting2DataSelectedListProfValidator,
                LightingOnProfValidator,
                
                // Overlay
                OverlayEnableProfValidator,
                OverlaySizeProfValidator,
                OverlayOpacityProfValidator,
                OverlayDurationProfValidator,
                OverlayPositionProfValidator,

                CardLayoutOrderV2ProfValidator,

                BSControlModeProfValidator,
                BSClassicPressProfValidator,
                BSClassicLongPressProfValidator,
                BSClassicRotateProfValidator,
                BSClassicPressRotateProfValidator,
                BSClassicMacroSelectionProfValidator,
                BSRadialItemsProfValidator,
            },

            ["qone"] = new PROPERTY_VALIDATOR[] {
                RenderCurrentEqProfValidator,
                CaptureCurrentEqProfValidator,
                CurrentLightProfValidator,
                LightingOnProfValidator,
                MicNoiseReductionProfValidator,
                MicDRCProfValidator,

                HXSpatialSoundTypeProfValidator,
                HXHeadSizeDataProfValidator,
                HXRoomTypeProfValidator,
                GestureControlListProfValidator,
                CardLayoutOrderProfValidator,

                AEFootStepSelectedNameProfValidator,
                AEFootStepEnableProfValidator,
                AEFootStepPercentProfValidator,
            },

            ["qstream"] = new PROPERTY_VALIDATOR[] {
                CaptureCurrentEqProfValidator,
                CurrentLightProfValidator,
                LightingOnProfValidator,
                LightingOnProfValidator,
                VUMeterStateProfValidator,
                MicNoiseGateProfValidator,
                MicNoiseReductionProfValidator,
                MicDRCProfValidator,
                PolarPatternProfValidator,
                CardLayoutOrderProfValidator,
            },

            ["qstreamtalk"] = new PROPERTY_VALIDATOR[] {
                CaptureCurrentEqProfValidator,
                MicNoiseGateProfValidator,
                MicNoiseReductionProfValidator,
                MicDRCProfValidator,
                CardLayoutOrderProfValidator,
            },
            ["qstreamstudio"] = new PROPERTY_VALIDATOR[] {
                CaptureCurrentEqProfValidator,
                CurrentLightProfValidator,
                LightingOnProfValidator,
                BrightnessProfValidator,
                VUMeterStateProfValidator,
                MicNoiseGateProfValidator,
                MicNoiseReductionProfValidator,
                MicDRCProfValidator,
                PolarPatternProfValidator,
                CardLayoutOrderProfValidator,
            },
            ["qstreamwireless"] = new PROPERTY_VALIDATOR[] {
                CaptureCurrentEqProfValidator,
                HIDV2BrightnessProfValidator,
                HIDV2NoiseSuppressionStatusProfValidator,
                HIDV2SoundEffectProfValidator,
                HIDV2AutoOffProfValidator,
                CardLayoutOrderProfValidator,
            },

            ["qtws"] = new PROPERTY_VALIDATOR[] {
                RenderCurrentEqProfValidator,
                CaptureCurrentEqProfValidator,
                MicDRCProfValidator,
                AutoPowerOffProfValidator,
                HXSpatialSoundTypeProfValidator,
                HXHeadSizeDataProfValidator,
                HXRoomTypeProfValidator,
                CardLayoutOrderProfValidator,

                AEFootStepSelectedNameProfValidator,
                AEFootStepEnableProfValidator,
                AEFootStepPercentProfValidator,
            },
            ["qtwsair"] = new PROPERTY_VALIDATOR[] {
                RenderCurrentEqProfValidator,
                CaptureCurrentEqProfValidator,                
                MicDRCProfValidator,
                AutoPowerOffProfValidator,
                HXSpatialSoundTypeProfValidator,
                HXHeadSizeDataProfValidator,
                HXRoomTypeProfValidator,
                CardLayoutOrderProfValidator,

                AEFootStepSelectedNameProfValidator,
                AEFootStepEnableProfValidator,
                AEFootStepPercentProfValidator,

            }
        };

        /// <summary>
        /// Every validator field above is built through this factory, with its arguments in the
        /// fixed order local name, remote name, delegate.
        /// </summary>
        private static PROPERTY_VALIDATOR Validator(string localPropertyName, string remotePropertyName, DeviceValidator validator) =>
            new PROPERTY_VALIDATOR { LocalPropertyName = localPropertyName, RemotePropertyName = remotePropertyName, Validator = validator };

        /// <summary>
        /// The merge of the property's sync entry, looked up when it runs.
        /// </summary>
        private static DeviceValidator FromRegistry(string name) =>
            (ref PROPERTY_ITEM[] localSharedPropertys, ref PROPERTY_ITEM localPropertys, QEService.DeviceSharedSetting shareSettings, QEService.DeviceCustomSetting customSettings) =>
                Registry.First(entry => entry.Name == name).TryMerge(ref localSharedPropertys, ref localPropertys, shareSettings, customSettings);

        /// <summary>
        /// Kept apart from the per-device table. This array holds the macro validator and then the
        /// macro-tree-node validator. Being readonly fixes only the array reference; its elements
        /// can still be replaced.
        /// </summary>
        private static readonly GlobalValidator[] GLOBAL_PROPERTY_VALIDATORS = new GlobalValidator[]
        {
            MacroGlobalValidator,
            MacroTreeNodeGlobalValidator,
        };
        /// <summary>
        /// Starts empty and uses OrdinalIgnoreCase, so a key added as "Foo" is also found by "foo"
        /// or "FOO".
        /// </summary>
        private static readonly Dictionary<string, GlobalValidator> STANDALONE_PROPERTY_VALIDATORS = new Dictionary<string, GlobalValidator>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Returns true when an item carries nothing usable: no name, a null Value, or a
        /// JsonElement whose kind is Null or Undefined. Any other value returns false, even an
        /// empty string, an empty collection or zero. For example, Name "X" with a Value parsed
        /// from the JSON text null has Null kind and returns true, while Name "X" with a boxed 0
        /// returns false.
        /// </summary>
        public static bool ShouldSkipProperty(in PROPERTY_ITEM item)
        {
            // Checked first so that the type test below never sees a null Value.
            if (string.IsNullOrEmpty(item.Name) || item.Value == null)
            {
                return true;
            }
            JsonElement value;
            var v = item.Value;

            if (v is JsonElement element)  // Result: element is strongly typed as JsonElement
            {
                value = element;  // As cast succeeded
            }
            else
            {
                // Values that are not a JsonElement are never skipped here; only JSON null and
                // Undefined count as empty.
                return false;
            }
            // Undefined is the kind of default(JsonElement), so an uninitialized element is
            // treated the same as an explicit JSON null.
            if (value.ValueKind == JsonValueKind.Null || value.ValueKind == JsonValueKind.Undefined) return true;
            return false;
        }


        /// <summary>
        /// Holds an enable flag and a duration. A new instance starts with Enable false and
        /// Duration 30.
        /// </summary>
        class AUTO_POWER_OFF_INTERNAL
        {
            public bool Enable { get; set; }
            /// <summary>
            /// Duration is a short, with a range of -32768 to 32767. The initializer supplies 30
            /// whenever nothing else assigns the property. A JSON object without Duration that is
            /// deserialized into this type therefore also ends up with 30.
            /// </summary>
            public short Duration { get; set; } = 30;
        }

        /// <summary>
        /// Produces a T from raw and returns true in two cases: raw already is a T, or raw is a
        /// non-null JsonElement that System.Text.Json deserializes into a non-null T. Every other
        /// case logs a warning and returns false, leaving result at default. No numeric or other
        /// conversion is attempted, so a boxed long never becomes an int.
        /// </summary>
        private static bool TryDeserializeOrCast<T>(object raw, out T result)
        {
            // The out parameter must be assigned on every path. It starts at default and stays
            // there whenever the method returns false.
            result = default;

            // A null raw value returns before any type test. The warning names the target type,
            // because raw has no type to report.
            if (raw == null)
            {
				QEDebug.Log.Warning($"Raw data is null, skip merge, name:{typeof(T).Name}");
                return false;
            }

            // When the caller already holds the object, no JSON work is done.
            if (raw is T typed)
            {
                result = typed;
                return true;
            }

            // JSON null and Undefined are excluded up front. For a value-type T, deserializing
            // JSON null would throw, and for a reference type it would yield null.
            if (raw is JsonElement je && je.ValueKind != JsonValueKind.Null && je.ValueKind != JsonValueKind.Undefined)
            {
                try
                {
                    // Default options match property names case-sensitively. With T =
                    // AUTO_POWER_OFF_INTERNAL, the JSON {"Enable":true} yields Enable true and
                    // Duration 30. The JSON {"enable":true} still succeeds, but leaves Enable
                    // false.
                    var obj = JsonSerializer.Deserialize<T>(je);
                    // For a value-type T this check always passes; it only filters out a null
                    // produced for a reference type.
                    if (obj != null)
                    {
                        result = obj;
                        return true;
                    }
                }
                catch (Exception ex)
                {
                    // A type mismatch, such as a string where T expects a number, throws
                    // JsonException. The exception is logged, and control then falls through to
                    // the generic warning below, so such a failure logs two warnings.
                    QEDebug.Log.Warning($"TryDeserializeOrCast<{typeof(T).Name}> failed: {ex.Message}");
                }
            }
			// Reached by every failure after the null check: raw of another type, a JSON null or
			// Undefined element, a null deserialization result, or a caught exception.
			QEDebug.Log.Warning($"Unsupport type. name {typeof(T).Name}");
            return false;
        }


        /// <summary>
        /// Maps each remote gesture action to the local GestureControlType member with the same
        /// name. A value without a case, such as an integer cast into the enum, is logged as an
        /// error and becomes UNDEFINE, so callers always receive a named local member.
        /// </summary>
        private static GestureControlType GetstureConvert(RemoteGestureAction remoteAction)
        {
            // Cases are listed by name rather than cast numerically, so the mapping still holds if
            // the two enums number their members differently.
            switch (remoteAction)
            {
                case RemoteGestureAction.UNDEFINE: return GestureControlType.UNDEFINE;
                case RemoteGestureAction.DIAL_1: return GestureControlType.DIAL_1;
                case RemoteGestureAction.DIAL_2: return GestureControlType.DIAL_2;
                case RemoteGestureAction.BUTTON_SHORT_PRESS: return GestureControlType.BUTTON_SHORT_PRESS;
                case RemoteGestureAction.BUTTON_LONG_PRESS: return GestureControlType.BUTTON_LONG_PRESS;
                case RemoteGestureAction.BUTTON_DOUBLE_PRESS: return GestureControlType.BUTTON_DOUBLE_PRESS;
                case RemoteGestureAction.BUTTON2_SHORT_PRESS: return GestureControlType.BUTTON2_SHORT_PRESS;
                case RemoteGestureAction.BUTTON2_LONG_PRESS: return GestureControlType.BUTTON2_LONG_PRESS;
                case RemoteGestureAction.BUTTON2_DOUBLE_PRESS: return GestureControlType.BUTTON2_DOUBLE_PRESS;
                case RemoteGestureAction.BASE_STATION_ROTATE: return GestureControlType.BASE_STATION_ROTATE;
                case RemoteGestureAction.BASE_STATION_SHORT_PRESS: return GestureControlType.BASE_STATION_SHORT_PRESS;
                case RemoteGestureAction.BASE_STATION_LONG_PRESS: return GestureControlType.BASE_STATION_LONG_PRESS;
                case RemoteGestureAction.BASE_STATION_PRESS_AND_ROTATE: return GestureControlType.BASE_STATION_PRESS_AND_ROTATE;
                case RemoteGestureAction.BASE_STATION_SEQUENTIAL_FEATURE: return GestureControlType.BASE_STATION_SEQUENTIAL_FEATURE;
                // A member added to RemoteGestureAction needs a case here too. Otherwise it lands
                // in this default and comes back as UNDEFINE.
                default:
                    QEDebug.Log.Error($"Undefined gesture control type={remoteAction}");
                    return GestureControlType.UNDEFINE;
            }
        }
        /// <summary>
        /// Reverse of the overload above; C# picks between the two by the enum type of the
        /// argument. For a round trip to return the starting value, both switches must list the
        /// same members. For example, local DIAL_2 maps to remote DIAL_2 and back to local DIAL_2.
        /// </summary>
        private static RemoteGestureAction GetstureConvert(GestureControlType localAction)
        {
            switch (localAction)
            {
                case GestureControlType.UNDEFINE: return RemoteGestureAction.UNDEFINE;
                case GestureControlType.DIAL_1: return RemoteGestureAction.DIAL_1;
                case GestureControlType.DIAL_2: return RemoteGestureAction.DIAL_2;
                case GestureControlType.BUTTON_SHORT_PRESS: return RemoteGestureAction.BUTTON_SHORT_PRESS;
                case GestureControlType.BUTTON_LONG_PRESS: return RemoteGestureAction.BUTTON_LONG_PRESS;
                case GestureControlType.BUTTON_DOUBLE_PRESS: return RemoteGestureAction.BUTTON_DOUBLE_PRESS;
                case GestureControlType.BUTTON2_SHORT_PRESS: return RemoteGestureAction.BUTTON2_SHORT_PRESS;
                case GestureControlType.BUTTON2_LONG_PRESS: return RemoteGestureAction.BUTTON2_LONG_PRESS;
                case GestureControlType.BUTTON2_DOUBLE_PRESS: return RemoteGestureAction.BUTTON2_DOUBLE_PRESS;
                case GestureControlType.BASE_STATION_ROTATE: return RemoteGestureAction.BASE_STATION_ROTATE;
                case GestureControlType.BASE_STATION_SHORT_PRESS: return RemoteGestureAction.BASE_STATION_SHORT_PRESS;
                case GestureControlType.BASE_STATION_LONG_PRESS: return RemoteGestureAction.BASE_STATION_LONG_PRESS;
                case GestureControlType.BASE_STATION_PRESS_AND_ROTATE: return RemoteGestureAction.BASE_STATION_PRESS_AND_ROTATE;
                case GestureControlType.BASE_STATION_SEQUENTIAL_FEATURE: return RemoteGestureAction.BASE_STATION_SEQUENTIAL_FEATURE;
                // An unhandled local value is reported through QEDebug.QE.Verify with a false
                // condition rather than the error log used above. If execution continues past that
                // call, the method returns UNDEFINE.
                default:
                    QEDebug.QE.Verify(false, $"Undefined gesture control type={localAction}");
                    return RemoteGestureAction.UNDEFINE;
            }
        }

    }
}
