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
        static PROPERTY_VALIDATOR RenderCurrentEqProfValidator = (ref ProfileItem profileItem, in string deviceId)
            => ObjectMapValid(ref profileItem, deviceId, QSparkSocket.EqProfileName.VSNR, "CurrenteqproFile_3D1BF440-5902-479D-B3DD-C6C3835DB506", s_RenderEqReanmedList, s_RenderEqRemapIDList);

        static PROPERTY_VALIDATOR CaptureCurrentEqProfValidator = (ref ProfileItem profileItem, in string deviceId)
            => ObjectMapValid(ref profileItem, deviceId, QSparkSocket.EqProfileName.MIC, "CurrenteqproFile_MIC_CF8A8EDD-062B-4135-9F2C-DB2CD6122B0F", s_CaptureEqReanmedList, s_CaptureEqRemapIDList);

        static PROPERTY_VALIDATOR CurrentLightProfValidator = (ref ProfileItem profileItem, in string deviceId)
            => ObjectMapValid(ref profileItem, deviceId, QSparkSocket.LightingProfileName.Name, "CurrentLightPro_ECB7DD91-AD39-4CCB-9F98-29E189BE2D1B", s_LightingReanmedList, s_LightingRemapIDList);
        static PROPERTY_VALIDATOR Lighting2DataSelectedListProfValidator = (ref ProfileItem profileItem, in string deviceId)
            => QSparkSocket.LightingProfileName.AddColorValidator(ref profileItem, deviceId, "Lighting2DataSelectedList_96DB64F2-FB2A-4EE2-B239-95F3194E2B6B");

        static PROPERTY_VALIDATOR LightingOnProfValidator = (ref ProfileItem profileItem, in string deviceId)
            => QSparkSocket.LightOnOffValidator(ref profileItem, deviceId, "LightingOnPro_3164D6A4-0DBB-420B-8730-EE01CFEF116E");
        static PROPERTY_VALIDATOR VUMeterStateProfValidator = (ref ProfileItem profileItem, in string deviceId)
            => QSparkSocket.LightOnOffValidator(ref profileItem, deviceId, QSparkSocket.LightingProfileName.VUMeterState);
        static PROPERTY_VALIDATOR BrightnessProfValidator = (ref ProfileItem profileItem, in string deviceId)
            => ProfileValidator.Brightness2HIDV2BrightnessProfValidator(ref profileItem, deviceId, QSparkSocket.LightingProfileName.Brightness, "BrightnessPro_2A52151C-01AD-41E8-BD8A-3EA8AF2DCBE3");
        static PROPERTY_VALIDATOR HIDV2BrightnessProfValidator = (ref ProfileItem profileItem, in string deviceId)
            => QSparkSocket.NumberValidator(ref profileItem, deviceId, QSparkSocket.DeviceCapabilityName.HIDV2Brightness, "HIDV2BrightnessPro_2A52151C-01AD-41E8-BD8A-3EA8AF2DCBE3");

        static PROPERTY_VALIDATOR HXSpatialSoundTypeProfValidator = (ref ProfileItem profileItem, in string deviceId)
            => QSparkSocket.EnumTypeValidator(ref profileItem, deviceId, QSparkSocket.DeviceCapabilityName.HXSpatialSoundType, "HXSpatialSoundTypePro_3AB6E256-DE58-490B-B956-B68C4BBBF5D0", QECommon.SpatialSoundType.DISABLE);
        static PROPERTY_VALIDATOR AESpatialSoundTypeProfValidator = (ref ProfileItem profileItem, in string deviceId)
            => QSparkSocket.EnumTypeValidator(ref profileItem, deviceId, QSparkSocket.DeviceCapabilityName.AESpatialSoundType, "AESpatialSoundTypePro_3B2D8B11-B59F-4859-A9F5-A5CFB02D6CDD", QECommon.AESpatialSoundType.Disable);
        static PROPERTY_VALIDATOR AERSceneTypeProfValidator = (ref ProfileItem profileItem, in string deviceId)
            => QSparkSocket.EnumTypeValidator(ref profileItem, deviceId, QSparkSocket.DeviceCapabilityName.AEScene, "AERSceneTypePro_3B2D8B11-B59F-4859-A9F5-A5CFB02D6CDD", QECommon.AESceneType.Sports);
        static PROPERTY_VALIDATOR HXRoomTypeProfValidator = (ref ProfileItem profileItem, in string deviceId)
            => QSparkSocket.EnumTypeValidator(ref profileItem, deviceId, QSparkSocket.DeviceCapabilityName.HXRoom, "HXRoomTypeProfPro_D741FC69-8189-450C-B23B-C9F41B9FF9B9", HXRoomType.Music);
        static PROPERTY_VALIDATOR HXHeadSizeDataProfValidator = (ref ProfileItem profileItem, in string deviceId)
            => ObjectValidator(ref profileItem, deviceId, QSparkSocket.DeviceCapabilityName.HXHeadSizeData, "HXHeadSizeDataPro_2E15C410-717B-450F-AB4E-F69F3B6F716F");

        static PROPERTY_VALIDATOR MicDRCProfValidator = (ref ProfileItem profileItem, in string deviceId)
            => QSparkSocket.NumberValidator(ref profileItem, deviceId, QSparkSocket.InputParamName.MicDRC, "");
        static PROPERTY_VALIDATOR PolarPatternProfValidator = (ref ProfileItem profileItem, in string deviceId)
            => QSparkSocket.NumberValidator(ref profileItem, deviceId, QSparkSocket.InputParamName.PolarPattern, "PolarPatternPro_58656DE1-2A4C-4512-B1F7-CE8E81AE842A");
        static PROPERTY_VALIDATOR HIDV2NoiseSuppressionStatusProfValidator = (ref ProfileItem profileItem, in string deviceId)
            => QSparkSocket.NumberValidator(ref profileItem, deviceId, QSparkSocket.DeviceCapabilityName.HIDV2NoiseSuppressionStatus, "HIDV2NoiseSuppressionStatusPro_171764b61-e151-4400-8545-4e72f8b2a292");
        static PROPERTY_VALIDATOR HIDV2SoundEffectProfValidator = (ref ProfileItem profileItem, in string deviceId)
            => QSparkSocket.NumberValidator(ref profileItem, deviceId, QSparkSocket.DeviceCapabilityName.HIDV2SoundEffect, "HIDV2SoundEffectPro_171764b61-e151-4400-8545-4e72f8b2a292");
        static PROPERTY_VALIDATOR MicNoiseGateProfValidator = (ref ProfileItem profileItem, in string deviceId)
            => QSparkSocket.NumberValidator(ref profileItem, deviceId, QSparkSocket.InputParamName.MicNoiseGate, "MicNoiseGatePro_D84036F6-208F-4E85-B0B9-A9AC3BEB2F23");
        static PROPERTY_VALIDATOR MicNoiseReductionProfValidator = (ref ProfileItem profileItem, in string deviceId)
            => QSparkSocket.EnumTypeValidator(ref profileItem, deviceId, QSparkSocket.InputParamName.MicNoiseReduction, "MicNoiseReductionPro_09B752B5-B2F6-4188-9673-4B03E9CFD507", MicNoiseReductionType.Disable);
        static PROPERTY_VALIDATOR HIDV3AutoPowerOffProfValidator = (ref ProfileItem profileItem, in string deviceId)
            => QSparkSocket.AutoPowerOffValidator(ref profileItem, deviceId, QSparkSocket.DeviceCapabilityName.HIDV3AutoPowerOff, "AutoPowerOffPro_C60E2A67-2292-4ABF-A296-B299CE559D36");
        static PROPERTY_VALIDATOR AutoPowerOffProfValidator = (ref ProfileItem profileItem, in string deviceId)
            => QSparkSocket.AutoPowerOffValidator(ref profileItem, deviceId, QSparkSocket.DeviceCapabilityName.AutoPowerOff, "AutoPowerOffPro_C60E2A67-2292-4ABF-A296-B299CE559D36");
        static PROPERTY_VALIDATOR HIDV2AutoOffProfValidator = (ref ProfileItem profileItem, in string deviceId)
            => ProfileValidator.AutoPowerOffValidator(ref profileItem, deviceId, QSparkSocket.DeviceCapabilityName.HIDV2AutoOff, "AutoPowerOffPro_C60E2A67-2292-4ABF-A296-B299CE559D36");

        static PROPERTY_VALIDATOR GestureControlListProfValidator = (ref ProfileItem profileItem, in string deviceId)
            => QSparkSocket.GestureControlListValidator(ref profileItem, deviceId, QSparkSocket.DeviceCapabilityName.GestureControlList, "GestureControlListPro_EF939CB2-5CD2-4E89-B62E-F3AF341F26AF");

        static PROPERTY_VALIDATOR BSControlModeProfValidator = (ref ProfileItem profileItem, in string deviceId)
            => ProfileValidator.BSControlModeValidator(ref profileItem, deviceId, QSparkSocket.DeviceCapabilityName.BSControlMode, "BaseStationControlMode_BEF04C81-7E54-40D9-A86B-9D8D994C9BEE");

        static PROPERTY_VALIDATOR BSClassicPressProfValidator = (ref ProfileItem profileItem, in string deviceId)
                    => ProfileValidator.BSClassicaValidator(ref profileItem, deviceId, QSparkSocket.DeviceCapabilityName.BSClassicPress, "BaseStationSelect_BEF04C81-7E54-40D9-A86B-9D8D994C9BEE");

        static PROPERTY_VALIDATOR BSClassicLongPressProfValidator = (ref ProfileItem profileItem, in string deviceId)
                    => ProfileValidator.BSClassicaValidator(ref profileItem, deviceId, QSparkSocket.DeviceCapabilityName.BSClassicLongPress, "BaseStationSelect_BEF04C81-7E54-40D9-A86B-9D8D994C9BEE");

        static PROPERTY_VALIDATOR BSClassicRotateProfValidator = (ref ProfileItem profileItem, in string deviceId)
            => ProfileValidator.BSClassicaValidator(ref profileItem, deviceId, QSparkSocket.DeviceCapabilityName.BSClassicRotate, "BaseStationSelect_BEF04C81-7E54-40D9-A86B-9D8D994C9BEE");

        static PROPERTY_VALIDATOR BSClassicPressRotateProfValidator = (ref ProfileItem profileItem, in string deviceId)
            => ProfileValidator.BSClassicaValidator(ref profileItem, deviceId, QSparkSocket.DeviceCapabilityName.BSClassicPressRotate, "BaseStationSelect_BEF04C81-7E54-40D9-A86B-9D8D994C9BEE");

        static PROPERTY_VALIDATOR BSClassicMacroSelectionProfValidator = (ref ProfileItem profileItem, in string deviceId)
                    => ProfileValidator.BSClassicaValidator(ref profileItem, deviceId, QSparkSocket.DeviceCapabilityName.BSClassicMacroSelection, "BaseStationSelect_BEF04C81-7E54-40D9-A86B-9D8D994C9BEE");
        static PROPERTY_VALIDATOR BSRadialItemsProfValidator = (ref ProfileItem profileItem, in string deviceId)
            => ProfileValidator.BSRadialItemsValidator(ref profileItem, deviceId, QSparkSocket.DeviceCapabilityName.BSRadialItems, "BaseStationSelect_BEF04C81-7E54-40D9-A86B-9D8D994C9BEE");
        static PROPERTY_VALIDATOR AEFootStepSelectedNameProfValidator = (ref ProfileItem profileItem, in string deviceId)
            => QSparkSocket.EnumTypeValidator(ref profileItem, deviceId, QSparkSocket.InputParamName.AEFootStepSelectedName, "AEFootStepSelectedNamePro_AFDE3170-F29E-47EF-AA9D-1C48F8109D9E", AEFootStepSelectedNameType.EnhanceAmbience);
        static PROPERTY_VALIDATOR AEFootStepEnableProfValidator = (ref ProfileItem profileItem, in string deviceId)
            => QSparkSocket.BoolNumberValidator(ref profileItem, deviceId, QSparkSocket.InputParamName.AEFootStepEnable, "AEFootStepEnablePro_E13530AC-ED03-4E67-BA23-F96677A916AC");
        static PROPERTY_VALIDATOR AEFootStepPercentProfValidator = (ref ProfileItem profileItem, in string deviceId)
            => QSparkSocket.NumberValidator(ref profileItem, deviceId, QSparkSocket.InputParamName.AEFootStepPercent, "AEFootStepPercentPro_B4EEFB9E-8CBB-4DC0-88C4-BC4E42CB5951");

        static PROPERTY_VALIDATOR CardLayoutOrderProfValidator = (ref ProfileItem profileItem, in string deviceId)
            => QSparkSocket.CardLayoutOrderValidator(ref profileItem, deviceId, QSparkSocket.DeviceCapabilityName.UICardLayoutOrder, "CardLayoutOrderPro_3162D48D-134E-45EA-B986-51CE671F8688");

        static PROPERTY_VALIDATOR CardLayoutOrderV2ProfValidator = (ref ProfileItem profileItem, in string deviceId)
            => QSparkSocket.CardLayoutOrderV2Validator(ref profileItem, deviceId, QSparkSocket.DeviceCapabilityName.UICardLayoutOrderV2, "CardLayoutOrderV2Pro_3162D48D-134E-45EA-B986-51CE671F8688");

        static PROPERTY_VALIDATOR OverlayEnableProfValidator = (ref ProfileItem profileItem, in string deviceId)
            => QSparkSocket.BoolNumberValidator(ref profileItem, deviceId, QSparkSocket.OverlayName.Enable, "OverlayEnablePro_7E345492-0806-4198-86BD-C1EC8CA5AD11");

        static PROPERTY_VALIDATOR OverlaySizeProfValidator = (ref ProfileItem profileItem, in string deviceId)
            => QSparkSocket.NumberValidator(ref profileItem, deviceId, QSparkSocket.OverlayName.Size, "OverlaySizePro_61850D0D-DEB5-4AF6-AAC7-F2214FC6E2CB");

        static PROPERTY_VALIDATOR OverlayOpacityProfValidator = (ref ProfileItem profileItem, in string deviceId)
            => QSparkSocket.NumberValidator(ref profileItem, deviceId, QSparkSocket.OverlayName.Opacity, "OverlayOpacityPro_6B3E5D87-B985-4321-A23E-C72C29081A0B");

        static PROPERTY_VALIDATOR OverlayDurationProfValidator = (ref ProfileItem profileItem, in string deviceId)
            => QSparkSocket.NumberValidator(ref profileItem, deviceId, QSparkSocket.OverlayName.Duration, "OverlayDurationPro_AA5F443B-7C4C-4CB6-B818-920354437C82");

        static PROPERTY_VALIDATOR OverlayPositionProfValidator = (ref ProfileItem profileItem, in string deviceId)
            => QSparkSocket.EnumTypeValidator(ref profileItem, deviceId, QSparkSocket.OverlayName.Position, "OverlaySPro_0FE3C397-C2B4-4EF4-90C3-8E38C7389C30", QSparkSocket.OverlayPositionType.BOTTOM_RIGHT);

        static readonly Dictionary<string, SharedValidator> SHARED_PROPERTY_VALIDATORS = new Dictionary<string, PROPERTY_VALIDATOR>
        {
            [QSparkSocket.EqProfileName.VSNR] = RenderCurrentEqProfValidator,
            [nameof(QEPersonalCeqFile.HD)] = RenderCurrentEqProfValidator,
            [QSparkSocket.EqProfileName.VCNS] = RenderCurrentEqProfValidator,
            [QSparkSocket.EqProfileName.MIC] = CaptureCurrentEqProfValidator,
            [nameof(QECommon.QEC940BPersonalEqProfile.Inductance)] = CaptureCurrentEqProfValidator,
            [nameof(QSparkSocket.LightingProfileName.Name)] = CurrentLightProfValidator,
            [nameof(QSparkSocket.LightingProfileName.Color)] = Lighting2DataSelectedListProfValidator,
            [nameof(QSparkSocket.LightingProfileName.SelectedLightList)] = Lighting2DataSelectedListProfValidator,
            [nameof(QSparkSocket.LightingProfileName.LightingOn)] = LightingOnProfValidator,
            [nameof(QSparkSocket.LightingProfileName.VUMeterState)] = VUMeterStateProfValidator,
            [nameof(QSparkSocket.LightingProfileName.Brightness)] = BrightnessProfValidator,
            [nameof(QSparkSocket.DeviceCapabilityName.HIDV2Brightness)] = HIDV2BrightnessProfValidator,
            [QSparkSocket.DeviceCapabilityName.HXSpatialSoundType] = HXSpatialSoundTypeProfValidator,
            [nameof(QSparkSocket.DeviceCapabilityName.AESpatialSoundType)] = AESpatialSoundTypeProfValidator,
            [nameof(QSparkSocket.DeviceCapabilityName.AEScene)] = AERSceneTypeProfValidator,
            [nameof(QSparkSocket.DeviceCapabilityName.RoomType)] = HXRoomTypeProfValidator,
            [nameof(QSparkSocket.DeviceCapabilityName.RoomType)] = HXRoomTypeProfValidator,
            [nameof(QSparkSocket.DeviceCapabilityName.HXHeadSizeData)] = HXHeadSizeDataProfValidator,
            [nameof(QSparkSocket.InputParamName.MicDRC)] = MicDRCProfValidator,
            [nameof(QSparkSocket.InputParamName.PolarPattern)] = PolarPatternProfValidator,
            [nameof(QSparkSocket.DeviceCapabilityName.HIDV2NoiseSuppressionStatus)] = HIDV2NoiseSuppressionStatusProfValidator,
            [nameof(QSparkSocket.DeviceCapabilityName.HIDV2SoundEffect)] = HIDV2SoundEffectProfValidator,
            [nameof(QSparkSocket.InputParamName.MicNoiseGate)] = MicNoiseGateProfValidator,
            [nameof(QSparkSocket.InputParamName.MicNoiseReduction)] = MicNoiseReductionProfValidator,
            [nameof(QSparkSocket.DeviceCapabilityName.HIDV3AutoPowerOff)] = HIDV3AutoPowerOffProfValidator,
            [nameof(QSparkSocket.DeviceCapabilityName.AutoPowerOff)] = AutoPowerOffProfValidator,
            [nameof(QSparkSocket.DeviceCapabilityName.HIDV2AutoOff)] = HIDV2AutoOffProfValidator,
            [QSparkSocket.DeviceCapabilityName.GestureControlList] = GestureControlListProfValidator,

            [nameof(QSparkSocket.DeviceCapabilityName.BSClassicPress)] = BSClassicPressProfValidator,
            [nameof(QSparkSocket.DeviceCapabilityName.BSClassicLongPress)] = BSClassicLongPressProfValidator,
            [nameof(QSparkSocket.DeviceCapabilityName.BSClassicRotate)] = BSClassicRotateProfValidator,
            [nameof(QSparkSocket.DeviceCapabilityName.BSClassicPressRotate)] = BSClassicPressRotateProfValidator,
            [nameof(QSparkSocket.DeviceCapabilityName.BSClassicMacroSelection)] = BSClassicMacroSelectionProfValidator,
            [nameof(QSparkSocket.DeviceCapabilityName.BSControlMode)] = BSControlModeProfValidator,
            [nameof(QSparkSocket.DeviceCapabilityName.BSRadialItems)] = BSRadialItemsProfValidator,
            [nameof(QSparkSocket.InputParamName.AEFootStepSelectedName)] = AEFootStepSelectedNameProfValidator,
            [nameof(QSparkSocket.InputParamName.AEFootStepEnable)] = AEFootStepEnableProfValidator,
            [nameof(QSparkSocket.InputParamName.AEFootStepPercent)] = AEFootStepPercentProfValidator,
            [nameof(QSparkSocket.DeviceCapabilityName.UICardLayoutOrder)] = CardLayoutOrderProfValidator,
            [nameof(QSparkSocket.DeviceCapabilityName.UICardLayoutOrderV2)] = CardLayoutOrderV2ProfValidator,
            [nameof(QSparkSocket.OverlayName.Enable)] = OverlayEnableProfValidator,
            [nameof(QSparkSocket.OverlayName.Size)] = OverlaySizeProfValidator,
            [nameof(QSparkSocket.OverlayName.Opacity)] = OverlayOpacityProfValidator,
            [nameof(QSparkSocket.OverlayName.Duration)] = OverlayDurationProfValidator,
            [nameof(QSparkSocket.OverlayName.Position)] = OverlayPositionProfValidator
        }.ToDictionary(kvp => kvp.Key, GetSharedValidator);

        static Dictionary<string, string> s_RenderEqReanmedList = null;
        static Dictionary<string, string> s_CaptureEqReanmedList = null;
        static readonly Dictionary<string, string> s_LightingReanmedList = new Dictionary<string, string>() { { "Blue_Red", "Electric Blue" } };
        static Dictionary<string, string> s_RenderEqRemapIDList = null;
        static Dictionary<string, string> s_CaptureEqRemapIDList = null;
        static Dictionary<string, string> s_LightingRemapIDList = null;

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

        private static SharedValidator GetSharedValidator(KeyValuePair<string, PROPERTY_VALIDATOR> item) =>
            GlobalValidator.Create(GetSummaryForSharedValidator(item.Key), item.Value);

        private static Func<ProfileItem, TokenType, bool> GetSummaryForSharedValidator(string name) =>
            (profileItem, tokenType) =>
                ((int)profileItem.TokenType & (int)tokenType) != 0 &&
                StringComparer.OrdinalIgnoreCase.Equals(profileItem.Name, name);

        private static readonly GlobalValidator[] GLOBAL_PROPERTY_VALIDATORS = new GlobalValidator[1]
        {
            GlobalValidator.Create((profileItem, tokenType) => (int)tokenType == (int)profileItem.TokenType && (int)tokenType == (int)TokenType.GLOBAL_TOKEN, UseProfile.LoadAdditionalProfileItem)
        };
        private static readonly Dictionary<string, GlobalValidator> STANDALONE_PROPERTY_VALIDATORS = new GlobalValidator[1]
        {
            GlobalValidator.Create(nameof(QEPersonalCeqFile.HD), (profileItem, tokenType) => QSparkSocket.QECommonListAssignment<QEPersonalCeqFile>(ref profileItem, "StandaloneCeqFile"))
        }.ToDictionary(item => item.Name, StringComparer.OrdinalIgnoreCase);

        public static bool ShouldSkipProperty(in PROPERTY_ITEM item)
        {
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
                return false;
            }
            if (value.ValueKind == JsonValueKind.Null || value.ValueKind == JsonValueKind.Undefined) return true;
            return false;
        }


        class AUTO_POWER_OFF_INTERNAL
        {
            public bool Enable { get; set; }
            public short Duration { get; set; } = 30;
        }

        private static bool TryDeserializeOrCast<T>(object raw, out T result)
        {
            result = default;

            if (raw == null)
            {
				QEDebug.Log.Warning($"Raw data is null, skip merge, name:{typeof(T).Name}");
                return false;
            }

            if (raw is T typed)
            {
                result = typed;
                return true;
            }

            if (raw is JsonElement je && je.ValueKind != JsonValueKind.Null && je.ValueKind != JsonValueKind.Undefined)
            {
                try
                {
                    var obj = JsonSerializer.Deserialize<T>(je);
                    if (obj != null)
                    {
                        result = obj;
                        return true;
                    }
                }
                catch (Exception ex)
                {
                    QEDebug.Log.Warning($"TryDeserializeOrCast<{typeof(T).Name}> failed: {ex.Message}");
                }
            }
			QEDebug.Log.Warning($"Unsupport type. name {typeof(T).Name}");
            return false;
        }


        private static GestureControlType GetstureConvert(RemoteGestureAction remoteAction)
        {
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
                default:
                    QEDebug.Log.Error($"Undefined gesture control type={remoteAction}");
                    return GestureControlType.UNDEFINE;
            }
        }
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
                default:
                    QEDebug.QE.Verify(false, $"Undefined gesture control type={localAction}");
                    return RemoteGestureAction.UNDEFINE;
            }
        }

    }
}
