/*
 * Builds, once at type initialization, the static default-profile data for every supported product
 * key and for a set of named presets. Each entry pairs a property name with a boxed default value.
 * Custom entries add an optional Verify callback and a reset flag; shared entries also carry
 * restore and notify flags. Small factory methods at the end of the class produce the recurring
 * property names with fixed flags, and the per-product table mixes their results with the DEFAULT_
 * fields declared above it. A per-product set of shared property names is then derived from that
 * table, so the order of the static fields matters.
 */
using System.Collections.Generic;
using System.Linq;
using QECommon;
using static FeatureRoute.FRBSControlFeature;

namespace QEService
{
    /// <summary>
    /// Everything here is static readonly and is initialized once, top to bottom. CUSTOM_SETTING
    /// and SHARED_SETTING are structs, so each table slot that names a DEFAULT_ field holds a copy
    /// of that field's value as it stood when the table initializer ran. A field declared below the
    /// table would still be default(struct) at that point, with no Property set.
    /// </summary>
    public static class ProductDefaultProfile
    {
        /// <summary>
        /// A per-profile setting: a property name with its default value, an optional Verify
        /// callback that judges a stored value against that default, and an RFSReset flag.
        /// Instances come from this constructor directly or from the factory methods near the end
        /// of the class.
        /// </summary>
        public struct CUSTOM_SETTING
        {
            /// <summary>
            /// The only writable field of the struct. An element held in one of the table arrays
            /// can have its Property assigned in place, while Verify and RFSReset keep the values
            /// given at construction.
            /// </summary>
            public QECommon.PROPERTY_ITEM Property;

            /// <summary>
            /// Null on every CUSTOM_SETTING built in this class except those made by
            /// CARD_LAYOUT_ORDER and CARD_LAYOUT_ORDER_V2, which attach CardLayoutOrderVerify.
            /// </summary>
            public readonly ProductDefaultProfile.Verify Verify;

            /// <summary>
            /// Defaults to false. It is set only through the fourth positional constructor
            /// argument, so new(name, value, null, true) marks the setting with reset on, and
            /// new(name, value, null, false) spells out the default.
            /// </summary>
            public readonly bool RFSReset;

            /// <summary>
            /// Parameter order is name, value, verify, reset. The value parameter is typed object,
            /// so bytes, floats, uints and the setting structs are boxed here. The literal's own
            /// type is what gets stored: 1 is boxed as int, while (byte)1 is boxed as byte.
            /// </summary>
            public CUSTOM_SETTING(string name, object value, ProductDefaultProfile.Verify pVerify = null, bool bRFSReset = false)
            {
                // Neither name nor value is checked, so a null passes straight into the
                // PROPERTY_ITEM.
                Property = new QECommon.PROPERTY_ITEM(name, value);
                Verify = pVerify;
                RFSReset = bRFSReset;
            }

        }

        /// <summary>
        /// The kind of setting listed in the SharedSettings half of a product's presets. Besides
        /// name, value, Verify and RFSReset, it carries EnableRestore and NotifyProfileDataChange,
        /// both defaulting to true in the constructors.
        /// </summary>
        public struct SHARED_SETTING
        {

            /// <summary>
            /// Writable, like CUSTOM_SETTING.Property. The four flags below are readonly and fixed
            /// at construction.
            /// </summary>
            public QECommon.PROPERTY_ITEM Property;

            /// <summary>
            /// Defaults to true. The EQ, lighting and action list factories pass true. Every
            /// DEFAULT_ shared field in this class passes false except DEFAULT_AUX_BIND_STATUS.
            /// </summary>
            public readonly bool EnableRestore;

            /// <summary>
            /// Defaults to false. Among the shared fields here, only DEFAULT_MIC_VOLUME,
            /// DEFAULT_MIC_VOLUME_STREAM and DEFAULT_SIDETONE_SOFTWARE set it.
            /// </summary>
            public readonly bool RFSReset;

            /// <summary>
            /// Defaults to true. RENDER_EQ_LIST, CAPTURE_EQ_LIST, LIGHTING_LIST and LIGHTING2_LIST
            /// keep it true. ACTION and the extended render-EQ map factory pass false.
            /// DEFAULT_AUX_BIND_STATUS is the one DEFAULT_ shared field with it on.
            /// </summary>
            public readonly bool NotifyProfileDataChange;

            /// <summary>
            /// Null on every SHARED_SETTING built in this class; no shared entry here supplies a
            /// callback.
            /// </summary>
            public readonly ProductDefaultProfile.Verify Verify;

            /// <summary>
            /// Positional order is name, value, verify, restore, notify, reset. For example,
            /// new(name, v, null, false, false, true) means restore off, notify off and reset on.
            /// The field initializers above and the factories below all rely on this order.
            /// </summary>
            public SHARED_SETTING(string name, object value, ProductDefaultProfile.Verify pVerify = null, bool bEnableRestore = true, bool bNotifyProfileDataChange = true, bool bRFSReset = false)
            {
                // The value is boxed to object, as in CUSTOM_SETTING, so the stored type is the
                // argument's static type at the call site.
                Property = new QECommon.PROPERTY_ITEM(name, value);
                EnableRestore = bEnableRestore;
                NotifyProfileDataChange = bNotifyProfileDataChange;
                Verify = pVerify;
                RFSReset = bRFSReset;
            }

            /// <summary>
            /// Takes an already built PROPERTY_ITEM instead of a name and value. The flag defaults
            /// match the other constructor, so the two overloads differ only in where Property
            /// comes from.
            /// </summary>
            public SHARED_SETTING(in QECommon.PROPERTY_ITEM item, ProductDefaultProfile.Verify pVerify = null, bool bEnableRestore = true, bool bNotifyProfileDataChange = true, bool bRFSReset = false)
            {
                // The item is stored as it was passed; no new PROPERTY_ITEM is made.
                Property = item;
                EnableRestore = bEnableRestore;
                NotifyProfileDataChange = bNotifyProfileDataChange;
                Verify = pVerify;
                RFSReset = bRFSReset;
            }

        }

        /// <summary>
        /// Pairs a product's custom and shared setting arrays. The readonly modifier fixes which
        /// arrays are held, not their elements, so slots in either array stay assignable.
        /// </summary>
        public readonly struct PROPERTY_PRESETS
        {
            /// <summary>
            /// Holds the per-profile settings. Each table entry in this class sets either a card
            /// layout order (V1 or V2 property name) or a capture EQ name as its first element.
            /// </summary>
            public readonly ProductDefaultProfile.CUSTOM_SETTING[] CustomSettings;

            /// <summary>
            /// Holds the shared settings. DEFAULT_SHERA_NAME_LIST reads only the Property.Name of
            /// each element.
            /// </summary>
            public readonly ProductDefaultProfile.SHARED_SETTING[] SharedSettings;

            /// <summary>
            /// Both arrays are stored by reference, with no copy and no null check. Every call in
            /// this class passes array literals.
            /// </summary>
            public PROPERTY_PRESETS(ProductDefaultProfile.CUSTOM_SETTING[] customSettings, ProductDefaultProfile.SHARED_SETTING[] sharedSettings)
            {
                CustomSettings = customSettings;
                SharedSettings = sharedSettings;
            }
        }

        /// <summary>
        /// The callback shape used by both setting kinds. It receives the default item and a
        /// candidate item, both as readonly references, and returns whether the candidate is
        /// accepted against the default. CardLayoutOrderVerify is the one implementation in this
        /// class.
        /// </summary>
        public delegate bool Verify(in QECommon.PROPERTY_ITEM defaultValue, in QECommon.PROPERTY_ITEM value);

        /// <summary>
        /// Used only by the two base-station entries, q950bs and q950xbs, together with the three
        /// First flags below. All four have restore, notify and reset off.
        /// </summary>
        public static readonly SHARED_SETTING DEFAULT_BASE_STATION_OVERLAY_FRAME = new("OverlayFrameProf", new OVERLAY_FRAME(), null, false, false, false);

        /// <summary>
        /// The Classic, Radial and Macro First flags share the boxed value (byte)1 and the all-off
        /// flags. Each has its own property name, so they are kept as separate values.
        /// </summary>
        public static readonly SHARED_SETTING DEFAULT_BASE_STATION_CLASSIC_FIRST = new("BSIsClassicFirstProf", (byte)1, null, false, false, false);

        public static readonly SHARED_SETTING DEFAULT_BASE_STATION_RADIAL_FIRST = new("BSIsRadialFirstProf", (byte)1, null, false, false, false);

        public static readonly SHARED_SETTING DEFAULT_BASE_STATION_MACRO_FIRST = new("BSIsMacroFirstProf", (byte)1, null, false, false, false);

        /// <summary>
        /// The one DEFAULT_ shared field with restore and notify on. Its AUX_BIND starts unbound,
        /// with type UNKNOWN_DEVICE and Color 0u. Only the qaux entry lists it.
        /// </summary>
        public static readonly SHARED_SETTING DEFAULT_AUX_BIND_STATUS = new("AUXBindStatusV2Prof", new AUX_BIND { Type = AuxDeviceType.UNKNOWN_DEVICE, bBind = false, Color = 0u }, null, true, true, false);

        /// <summary>
        /// The calibration usage, calibration file and recenter rotation defaults appear together
        /// in q850, the q910 family, q950, q950x and qone. The recenter-confirmed default below
        /// joins them in all of these except qone.
        /// </summary>
        public static readonly SHARED_SETTING DEFAULT_CALIBRATION_USAGE = new("HXCalibrationUsageProf", default(HX_CALIBRATION_USAGE), null, false, false, false);

        public static readonly SHARED_SETTING DEFAULT_CALIBRATION_FILE = new("HXCalibrationFileProf", new HX_CALIBRATION_FILE { fileName = "" }, null, false, false, false);

        /// <summary>
        /// The value is whatever HEAD_TRACKING_DATA.INIT_ROTATION holds when this class
        /// initializes. Restore, notify and reset are all off.
        /// </summary>
        public static readonly SHARED_SETTING DEFAULT_RENCENTR_ROTATION = new("RecenterRotationProf", HEAD_TRACKING_DATA.INIT_ROTATION, null, false, false, false);

        /// <summary>
        /// The literal 0 is boxed as int, not byte like the neighbouring flag defaults, so unboxing
        /// this value as a byte throws InvalidCastException.
        /// </summary>
        public static readonly SHARED_SETTING DEFAULT_RENCENTER_CONFIRMED = new("RecenterConfirmedProf", 0, null, false, false, false);

        /// <summary>
        /// Listed only under qstream. qstreamstudio, which has the same custom layout, starts its
        /// VU meter ON and has no first-switch entry.
        /// </summary>
        public static readonly SHARED_SETTING DEFAULT_VUMETER_FIRST_SWITCH = new("VUMeterStateFistSwitchProf", (byte)1, null, false, false, false);

        /// <summary>
        /// Shares the property name MicDeviceVolumeProf with DEFAULT_MIC_VOLUME_STREAM, and no
        /// product entry lists both. qstream, qstreamtalk and qstreamstudio take the 0.88f variant.
        /// Every other product that lists a mic volume, qstreamwireless included, takes this 1f
        /// one.
        /// </summary>
        public static readonly SHARED_SETTING DEFAULT_MIC_VOLUME = new("MicDeviceVolumeProf", 1f, null, false, false, true);

        /// <summary>
        /// Carries the same flags as DEFAULT_MIC_VOLUME, with reset on and restore and notify off;
        /// only the float differs.
        /// </summary>
        public static readonly SHARED_SETTING DEFAULT_MIC_VOLUME_STREAM = new("MicDeviceVolumeProf", 0.88f, null, false, false, true);

        /// <summary>
        /// Listed by qaux, q50c, q300 and the four stream-class entries; the other headset entries
        /// omit MicrophoneStateProf.
        /// </summary>
        public static readonly SHARED_SETTING DEFAULT_MIC_STATE = new("MicrophoneStateProf", (byte)1, null, false, false, false);

        /// <summary>
        /// Both mute defaults use the property name HIDV3MicMuteProf. q850, q950 and q950x list
        /// this plain one.
        /// </summary>
        public static readonly SHARED_SETTING DEFAULT_MIC_MUTE_STATUS_HIDV3 = new("HIDV3MicMuteProf", new HIDV3_STATE(false), null, false, false, false);

        /// <summary>
        /// The object initializer runs after the HIDV3_STATE(false) constructor, so Info ends up
        /// 127 whatever the constructor set. q520, q520x, q650 and q650x list this variant.
        /// </summary>
        public static readonly SHARED_SETTING DEFAULT_MIC_MUTE_STATUS2_HIDV3 = new("HIDV3MicMuteProf", new HIDV3_STATE(false) { Info = 127 }, null, false, false, false);

        /// <summary>
        /// Built with the first argument true and a level of 50. It is listed by q850, q950 and
        /// q950x, the same entries that take the plain mute default.
        /// </summary>
        public static readonly SHARED_SETTING DEFAULT_GAME_CHAT_BALANCE_HIDV3 = new("HIDV3GameChatBalanceProf", new HIDV3_STATUS_LEVEL(true, 50), null, false, false, false);

        /// <summary>
        /// The boxed type is byte. Only qstreamstudio lists it.
        /// </summary>
        public static readonly SHARED_SETTING DEFAULT_AUDIO_VOICE_BALANCE = new("AudioVoiceBalanceProf", (byte)7, null, false, false, false);

        /// <summary>
        /// This and the field below share the property name ANCStateProf and differ only in eValue:
        /// ANC here, OFF in the _TWS field.
        /// </summary>
        public static readonly SHARED_SETTING DEFAULT_ANC_HIDV1 = new("ANCStateProf", new ANC_STATE { eValue = ANCState.ANC }, null, false, false, false);

        public static readonly SHARED_SETTING DEFAULT_ANC_HIDV1_TWS = new("ANCStateProf", new ANC_STATE { eValue = ANCState.OFF }, null, false, false, false);

        /// <summary>
        /// The one sidetone default. It has reset on and is listed by qaux, q50c and q300.
        /// </summary>
        public static readonly SHARED_SETTING DEFAULT_SIDETONE_SOFTWARE = new("SoftwareSidetoneLevelProf", new SIDETONE_LEVEL { eValue = SidetoneLevel.OFF }, null, false, false, true);

        /// <summary>
        /// Matches what CAPTURE_EQ(QUANTUM_DEFAULT_CAPTURE_EQ_PRESET) produces in name, value and
        /// flags. The stream entries call that factory, while the headset entries use this field.
        /// </summary>
        public static readonly CUSTOM_SETTING DEFAULT_MIC_EQ = new("CaptureCurrentEqProf", QECommon.EqDefaultPresets.QUANTUM_DEFAULT_CAPTURE_EQ_PRESET, null, false);
        /// <summary>
        /// Reset on. The q800 and q810 entries, the q850, q910 and q950 families, qone, the qtws
        /// family, qstreamwireless and both base-station entries omit the noise gate.
        /// </summary>
        public static readonly CUSTOM_SETTING DEFAULT_MIC_NG = new("NoiseGateProf", new QECommon.NOISEGATE_LEVEL { eValue = NoiseGateLevel.LOW }, null, true);

        /// <summary>
        /// Reset on. Starts OFF. It is absent from the qtws family, qstreamwireless and the
        /// base-station entries.
        /// </summary>
        public static readonly CUSTOM_SETTING DEFAULT_MIC_NR = new("NoiseReductionProf", new QECommon.NOISEREDUCTION_LEVEL { eValue = NoiseReductionLevel.OFF }, null, true);

        /// <summary>
        /// Boxed as byte 0, with reset on.
        /// </summary>
        public static readonly CUSTOM_SETTING DEFAULT_MIC_DRC = new("DRCProf", (byte)0, null, true);

        /// <summary>
        /// The three footstep defaults box different types: 50u here is a uint, the enable flag
        /// below is an int from the bare literal 1, and the selected name is a string. Anything
        /// unboxing them must use those exact types.
        /// </summary>
        public static readonly CUSTOM_SETTING DEFAULT_FOOTSTEP_PERCENT = new("AEFootStepPercentProf", 50u, null, true);

        public static readonly CUSTOM_SETTING DEFAULT_FOOTSTEP_ENABLE = new("AEFootStepEnableProf", 1, null, true);

        /// <summary>
        /// The presets in PRESET_PROFILE_DATA_LIST override this property with their own names,
        /// also with reset on.
        /// </summary>
        public static readonly CUSTOM_SETTING DEFAULT_FOOTSTEP_SELECTED_NAME = new("AEFootStepSelectedNameProf", "DEFAULT", null, true);

        /// <summary>
        /// This and DEFAULT_FW_HX_SPATIAL_SOUND_TYPE share a name and value and differ only in
        /// RFSReset, true here and false there.
        /// </summary>
        public static readonly CUSTOM_SETTING DEFAULT_HX_SPATIAL_SOUND_TYPE = new("HXSpatialSoundTypeProf", new HX_SPATIAL_SOUND_TYPE { eCur = SpatialSoundType.SPATIAL_SOUND_OFF },null, true);

        /// <summary>
        /// The reset-off variant, used by q850, q910, q910p, q910x, q910xb, q950 and q950x. The
        /// other HX-capable entries take the field above.
        /// </summary>
        public static readonly CUSTOM_SETTING DEFAULT_FW_HX_SPATIAL_SOUND_TYPE = new("HXSpatialSoundTypeProf", new HX_SPATIAL_SOUND_TYPE { eCur = SpatialSoundType.SPATIAL_SOUND_OFF }, null, false);

        /// <summary>
        /// Room type and head size are default-constructed structs with reset off. The Dota 2
        /// preset reuses the head-size field and overrides the room type.
        /// </summary>
        public static readonly CUSTOM_SETTING DEFAULT_HX_ROOM_TYPE = new("HXRoomTypeProf", new HX_ROOM_TYPE(), null, false);

        public static readonly CUSTOM_SETTING DEFAULT_HX_HEAD_SIZE = new("HXHeadSizeDataProf", new HX_HEAD_SIZE_DATA(), null, false);

        /// <summary>
        /// The AE spatial and scene pair is listed only by qaux, in place of the HX trio the other
        /// headsets carry.
        /// </summary>
        public static readonly CUSTOM_SETTING DEFAULT_AE_SPATIAL_SOUND_TYPE = new("AESpatialSoundTypeProf", new AE_SPATIAL_SOUND_TYPE { eCur = SpatialSoundType.SPATIAL_SOUND_OFF }, null, true);

        public static readonly CUSTOM_SETTING DEFAULT_AE_SCENE_TYPE = new("AERSceneTypeProf", new AE_SCENE_TYPE { eType = RoomType.PRECISE }, null, false);

        /// <summary>
        /// Built without flags, so verify is null and reset is false. It is listed by the q360
        /// family, q600, q610, q800, q810, the q910 family and the qtws family.
        /// </summary>
        public static readonly CUSTOM_SETTING DEFAULT_AUTO_POWER_OFF_HIDV1 = new("AutoPowerOffProf", (byte)6);

        /// <summary>
        /// Starts DISABLE with TimeDuration 30. Only qstreamwireless lists it.
        /// </summary>
        public static readonly CUSTOM_SETTING DEFAULT_AUTO_POWER_OFF_HIDV2 = new("HIDV2AutoOffProf", new HIDV2_AUTO_OFF { eState = HIDV2EnableStatus.DISABLE, TimeDuration = 30 }, null, false);

        /// <summary>
        /// Built with true and 1800. It is listed by q520, q520x, q650, q650x, q850, q950 and
        /// q950x.
        /// </summary>
        public static readonly CUSTOM_SETTING DEFAULT_AUTO_POWER_OFF_HIDV3 = new("HIDV3AutoPowerOffProf", new HIDV3_AUTO_POWER_OFF(true, 1800), null, false);

        /// <summary>
        /// Boxed as byte, with no flags. Every entry that carries a LIGHTING current-preset setting
        /// also lists this one, and the two base-station entries list it without LIGHTING.
        /// </summary>
        public static readonly CUSTOM_SETTING DEFAULT_LIGHTING_ON = new("LightingOnProf", (byte)1);

        /// <summary>
        /// Listed by qstream and qstreamstudio only.
        /// </summary>
        public static readonly CUSTOM_SETTING DEFAULT_POLAR_PATTERN = new("PolarPatternProf", new POLAR_PATTERN(PolarPattern.CARDIOID));

        /// <summary>
        /// Reset off. Only the base-station entries list it, alongside their shared
        /// Lighting2DataListProf list.
        /// </summary>
        public static readonly CUSTOM_SETTING DEFAULT_BASE_STATION_LIGHTING2_SELECTED = new("Lighting2DataSelectedListProf", LightDefaultPresets.BASE_STATION_DEFAULT_EFFECTS);
        /// <summary>
        /// Of the overlay defaults, only this enable flag has reset on; size 0.75f, opacity 100,
        /// duration 3 and position RIGHT_BOTTOM all have reset off.
        /// </summary>
        public static readonly CUSTOM_SETTING DEFAULT_BASE_STATION_OVERLAY_ENABLE = new("OverlayEnableProf", new OVERLAY_ENABLE { Enable = true }, null, true);

        public static readonly CUSTOM_SETTING DEFAULT_BASE_STATION_OVERLAY_SIZE = new("OverlaySizeProf", new OVERLAY_SIZE { Size = 0.75f }, null, false);

        public static readonly CUSTOM_SETTING DEFAULT_BASE_STATION_OVERLAY_OPACITY = new("OverlayOpacityProf", new OVERLAY_OPACITY { Opacity = 100 }, null, false);

        public static readonly CUSTOM_SETTING DEFAULT_BASE_STATION_OVERLAY_DURATION = new("OverlayDurationProf", new OVERLAY_DURATION { Duration = 3 }, null, false);

        public static readonly CUSTOM_SETTING DEFAULT_BASE_STATION_OVERLAY_POSITION = new("OverlayPositionProf", new OVERLAY_POSITION { Position = OverlayPosition.RIGHT_BOTTOM }, null, false);

        /// <summary>
        /// Reset on. The base-station entries pair it with four per-device classic-control
        /// defaults, this macro selection and a radial items list, all with reset on.
        /// </summary>
        public static readonly CUSTOM_SETTING DEFAULT_BASE_STATION_CONTROL_MODE = new("BSControlModeProf", new CONTROL_MODE { Mode = FeatureRoute.FRBSControlFeature.BSControlMode.CLASSIC }, null, true);
        /// <summary>
        /// Holds a default-constructed STRING, reset on.
        /// </summary>
        public static readonly CUSTOM_SETTING DEFAULT_BASE_STATION_CONTROL_MACRO_SELECTION = new ("BSClassicMacroSelectionProf", new STRING(), null, true);

        /// <summary>
        /// This field and the HIDV2 brightness and noise-suppression fields below belong to
        /// qstreamwireless, the one entry built from HIDV2 settings.
        /// </summary>
        public static readonly CUSTOM_SETTING DEFAULT_SOUND_EFFECT_HIDV2 = new("HIDV2SoundEffectProf", new HIDV2_SOUND_EFFECT { Effect = 0, State = 1 }, null, false);

        /// <summary>
        /// Boxed as byte 100. qstream and qstreamstudio list it next to LightingOnProf.
        /// </summary>
        public static readonly CUSTOM_SETTING DEFAULT_BRIGHTNESS = new("LightingBirghtnessProf", (byte)100, null, false);

        public static readonly CUSTOM_SETTING DEFAULT_BRIGHTNESS_HIDV2 = new("HIDV2BrightnessProf", new HIDV2_LED_BRIGHTNESS { eState = HIDV2OpenStatus.ON, BrightNessLevel = 100 }, null, false);

        public static readonly CUSTOM_SETTING DEFAULT_NOISE_SUPPRESSION_HIDV2 = new ("HIDV2NoiseSuppressionStatusProf", new HIDV2_NOISE_SUPPRESSION_STATUS{eState = HIDV2OpenStatus.OFF, Level = 50}, null, false);

        /// <summary>
        /// Maps each lowercase product key to its PROPERTY_PRESETS. The collection initializer
        /// calls Add for each pair, so a repeated key throws while the class initializes, and keys
        /// stay sorted by string comparison. Where an array has an explicit length such as [12],
        /// the compiler requires exactly that many elements, so adding an entry means updating the
        /// count or removing it. Entries with extended render-EQ data list both the plain preset
        /// list, projected by Select to each item's Data, and the name-keyed extended map, built
        /// from the same source array.
        /// </summary>
        public static readonly SortedList<string, PROPERTY_PRESETS> DEFAULT_PROFILE_DATA_LIST = new SortedList<string, PROPERTY_PRESETS>
        {
            {
                "qaux",
                new PROPERTY_PRESETS(new CUSTOM_SETTING[8]
                {
                    CARD_LAYOUT_ORDER_V2(CardLayoutOrder.QAUX_DEFAULT_CARD_LAYOUT_ORDER),
                    RENDER_EQ(QECommon.EqDefaultPresets.AUX_DEFAULT_RENDER_EQ_PRESET),
                    DEFAULT_MIC_EQ,
                    DEFAULT_MIC_NG,
                    DEFAULT_MIC_NR,
                    DEFAULT_MIC_DRC,
                    DEFAULT_AE_SPATIAL_SOUND_TYPE,
                    DEFAULT_AE_SCENE_TYPE
                }, new SHARED_SETTING[8]
                {
                    DEFAULT_MIC_VOLUME,
                    DEFAULT_MIC_STATE,
                    RENDER_EQ_LIST(QECommon.EqDefaultPresets.AUX_DEFAULT_RENDER_EQ_PRESETS),
                    CAPTURE_EQ_LIST(QECommon.EqDefaultPresets.QUANTUM_DEFAULT_CAPTURE_EQ_PRESETS),
                    DEFAULT_AUX_BIND_STATUS,
                    ACTION("ProfileRenderEqActionInfoProf"),
                    ACTION("ProfileCaptureEqActionInfoProf"),
                    DEFAULT_SIDETONE_SOFTWARE
                })
            },
            {
                "q50c",
                new PROPERTY_PRESETS(new CUSTOM_SETTING[12]
                {
                    CARD_LAYOUT_ORDER(CardLayoutOrder.Q50C_DEFAULT_CARD_LAYOUT_ORDER),
                    RENDER_EQ(QECommon.EqDefaultPresets.Q50C_DEFAULT_RENDER_EQ_PRESET),
                    DEFAULT_MIC_EQ,
                    DEFAULT_HX_SPATIAL_SOUND_TYPE,
                    DEFAULT_HX_HEAD_SIZE,
                    DEFAULT_HX_ROOM_TYPE,
                    DEFAULT_MIC_NG,
                    DEFAULT_MIC_NR,
                    DEFAULT_MIC_DRC,
                    DEFAULT_FOOTSTEP_ENABLE,
                    DEFAULT_FOOTSTEP_SELECTED_NAME,
                    DEFAULT_FOOTSTEP_PERCENT
                }, new SHARED_SETTING[7]
                {
                    DEFAULT_MIC_VOLUME,
                    DEFAULT_MIC_STATE,
                    RENDER_EQ_LIST(QECommon.EqDefaultPresets.Q50C_DEFAULT_RENDER_EQ_PRESETS),
                    CAPTURE_EQ_LIST(QECommon.EqDefaultPresets.QUANTUM_DEFAULT_CAPTURE_EQ_PRESETS),
                    ACTION("ProfileRenderEqActionInfoProf"),
                    ACTION("ProfileCaptureEqActionInfoProf"),
                    DEFAULT_SIDETONE_SOFTWARE
                })
            },
            {
                "q300",
                new PROPERTY_PRESETS(new CUSTOM_SETTING[12]
                {
                    CARD_LAYOUT_ORDER(CardLayoutOrder.Q300_DEFAULT_CARD_LAYOUT_ORDER),
                    RENDER_EQ(QECommon.EqDefaultPresets.Q300_DEFAULT_RENDER_EQ_PRESET),
                    DEFAULT_MIC_EQ,
                    DEFAULT_HX_SPATIAL_SOUND_TYPE,
                    DEFAULT_HX_HEAD_SIZE,
                    DEFAULT_HX_ROOM_TYPE,
                    DEFAULT_MIC_NG,
                    DEFAULT_MIC_NR,
                    DEFAULT_MIC_DRC,
                    DEFAULT_FOOTSTEP_ENABLE,
                    DEFAULT_FOOTSTEP_SELECTED_NAME,
                    DEFAULT_FOOTSTEP_PERCENT
                }, new SHARED_SETTING[7]
                {
                    DEFAULT_MIC_VOLUME,
                    DEFAULT_MIC_STATE,
                    RENDER_EQ_LIST(QECommon.EqDefaultPresets.Q300_DEFAULT_RENDER_EQ_PRESETS),
                    CAPTURE_EQ_LIST(QECommon.EqDefaultPresets.QUANTUM_DEFAULT_CAPTURE_EQ_PRESETS),
                    ACTION("ProfileRenderEqActionInfoProf"),
                    ACTION("ProfileCaptureEqActionInfoProf"),
                    DEFAULT_SIDETONE_SOFTWARE
                })
            },
            {
                "q350",
                new PROPERTY_PRESETS(new CUSTOM_SETTING[]
                {
                    CARD_LAYOUT_ORDER(CardLayoutOrder.Q350_SERIES_DEFAULT_CARD_LAYOUT_ORDER),
                    RENDER_EQ(QECommon.EqDefaultPresets.Q350_SERIES_DEFAULT_RENDER_EQ_PRESET),
                    DEFAULT_MIC_EQ,
                    DEFAULT_HX_SPATIAL_SOUND_TYPE,
                    DEFAULT_HX_HEAD_SIZE,
                    DEFAULT_HX_ROOM_TYPE,
                    DEFAULT_MIC_NG,
                    DEFAULT_MIC_NR,
                    DEFAULT_MIC_DRC,
                    DEFAULT_FOOTSTEP_ENABLE,
                    DEFAULT_FOOTSTEP_SELECTED_NAME,
                    DEFAULT_FOOTSTEP_PERCENT
                }, new SHARED_SETTING[]
                {
                    DEFAULT_MIC_VOLUME,
                    RENDER_EQ_LIST(QECommon.EqDefaultPresets.Q350T_DEFAULT_RENDER_EQ_PRESETS),
                    CAPTURE_EQ_LIST(QECommon.EqDefaultPresets.QUANTUM_DEFAULT_CAPTURE_EQ_PRESETS),
                    ACTION("ProfileRenderEqActionInfoProf"),
                    ACTION("ProfileCaptureEqActionInfoProf")
                })
            },
            {
                "q350b",
                new PROPERTY_PRESETS(new CUSTOM_SETTING[]
                {
                    CARD_LAYOUT_ORDER(CardLayoutOrder.Q350_SERIES_DEFAULT_CARD_LAYOUT_ORDER),
                    RENDER_EQ(QECommon.EqDefaultPresets.Q350_SERIES_DEFAULT_RENDER_EQ_PRESET),
                    DEFAULT_MIC_EQ,
                    DEFAULT_HX_SPATIAL_SOUND_TYPE,
                    DEFAULT_HX_HEAD_SIZE,
                    DEFAULT_HX_ROOM_TYPE,
                    DEFAULT_MIC_NG,
                    DEFAULT_MIC_NR,
                    DEFAULT_MIC_DRC,
                    DEFAULT_FOOTSTEP_ENABLE,
                    DEFAULT_FOOTSTEP_SELECTED_NAME,
                    DEFAULT_FOOTSTEP_PERCENT
                }, new SHARED_SETTING[]
                {
                    DEFAULT_MIC_VOLUME,
                    RENDER_EQ_LIST(QECommon.EqDefaultPresets.Q350B_DEFAULT_RENDER_EQ_PRESETS),
                    CAPTURE_EQ_LIST(QECommon.EqDefaultPresets.QUANTUM_DEFAULT_CAPTURE_EQ_PRESETS),
                    ACTION("ProfileRenderEqActionInfoProf"),
                    ACTION("ProfileCaptureEqActionInfoProf")
                })
            },
            {
                "q360",
                new PROPERTY_PRESETS(new CUSTOM_SETTING[]
                {
                    CARD_LAYOUT_ORDER(CardLayoutOrder.Q360_SERIES_DEFAULT_CARD_LAYOUT_ORDER),
                    RENDER_EQ(QECommon.EqDefaultPresets.Q360_SERIES_DEFAULT_RENDER_EQ_PRESET),
                    DEFAULT_MIC_EQ,
                    DEFAULT_AUTO_POWER_OFF_HIDV1,
                    DEFAULT_HX_SPATIAL_SOUND_TYPE,
                    DEFAULT_HX_HEAD_SIZE,
                    DEFAULT_HX_ROOM_TYPE,
                    DEFAULT_MIC_NG,
                    DEFAULT_MIC_NR,
                    DEFAULT_MIC_DRC,
                    DEFAULT_FOOTSTEP_ENABLE,
                    DEFAULT_FOOTSTEP_SELECTED_NAME,
                    DEFAULT_FOOTSTEP_PERCENT,
                    GESTURE(QECommon.GesturePreset.Q360_SERIES_DEFAULT_GESTURE_VALUE)
                }, new SHARED_SETTING[]
                {
                    DEFAULT_MIC_VOLUME,
                    RENDER_EQ_LIST(QECommon.EqDefaultPresets.Q360_SERIES_DEFAULT_RENDER_EQ_PRESETS),
                    CAPTURE_EQ_LIST(QECommon.EqDefaultPresets.QUANTUM_DEFAULT_CAPTURE_EQ_PRESETS),
                    ACTION("ProfileRenderEqActionInfoProf"),
                    ACTION("ProfileCaptureEqActionInfoProf")
                })
            },
            {
                "q360p",
                new PROPERTY_PRESETS(new CUSTOM_SETTING[]
                {
                    CARD_LAYOUT_ORDER(CardLayoutOrder.Q360_SERIES_DEFAULT_CARD_LAYOUT_ORDER),
                    RENDER_EQ(QECommon.EqDefaultPresets.Q360_SERIES_DEFAULT_RENDER_EQ_PRESET),
                    DEFAULT_MIC_EQ,
                    DEFAULT_AUTO_POWER_OFF_HIDV1,
                    DEFAULT_HX_SPATIAL_SOUND_TYPE,
                    DEFAULT_HX_HEAD_SIZE,
                    DEFAULT_HX_ROOM_TYPE,
                    DEFAULT_MIC_NG,
                    DEFAULT_MIC_NR,
                    DEFAULT_MIC_DRC,
                    DEFAULT_FOOTSTEP_ENABLE,
                    DEFAULT_FOOTSTEP_SELECTED_NAME,
                    DEFAULT_FOOTSTEP_PERCENT,
                    GESTURE(QECommon.GesturePreset.Q360_SERIES_DEFAULT_GESTURE_VALUE)
                }, new SHARED_SETTING[]
                {
                    DEFAULT_MIC_VOLUME,
                    RENDER_EQ_LIST(QECommon.EqDefaultPresets.Q360_SERIES_DEFAULT_RENDER_EQ_PRESETS),
                    CAPTURE_EQ_LIST(QECommon.EqDefaultPresets.QUANTUM_DEFAULT_CAPTURE_EQ_PRESETS),
                    ACTION("ProfileRenderEqActionInfoProf"),
                    ACTION("ProfileCaptureEqActionInfoProf")
                })
            },
            {
                "q360x",
                new PROPERTY_PRESETS(new CUSTOM_SETTING[]
                {
                    CARD_LAYOUT_ORDER(CardLayoutOrder.Q360_SERIES_DEFAULT_CARD_LAYOUT_ORDER),
                    RENDER_EQ(QECommon.EqDefaultPresets.Q360_SERIES_DEFAULT_RENDER_EQ_PRESET),
                    DEFAULT_MIC_EQ,
                    DEFAULT_AUTO_POWER_OFF_HIDV1,
                    DEFAULT_HX_SPATIAL_SOUND_TYPE,
                    DEFAULT_HX_HEAD_SIZE,
                    DEFAULT_HX_ROOM_TYPE,
                    DEFAULT_MIC_NG,
                    DEFAULT_MIC_NR,
                    DEFAULT_MIC_DRC,
                    DEFAULT_FOOTSTEP_ENABLE,
                    DEFAULT_FOOTSTEP_SELECTED_NAME,
                    DEFAULT_FOOTSTEP_PERCENT,
                    GESTURE(QECommon.GesturePreset.Q360_SERIES_DEFAULT_GESTURE_VALUE)
                }, new SHARED_SETTING[]
                {
                    DEFAULT_MIC_VOLUME,
                    RENDER_EQ_LIST(QECommon.EqDefaultPresets.Q360_SERIES_DEFAULT_RENDER_EQ_PRESETS),
                    CAPTURE_EQ_LIST(QECommon.EqDefaultPresets.QUANTUM_DEFAULT_CAPTURE_EQ_PRESETS),
                    ACTION("ProfileRenderEqActionInfoProf"),
                    ACTION("ProfileCaptureEqActionInfoProf")
                })
            },
            {
                "q400",
                new PROPERTY_PRESETS(new CUSTOM_SETTING[14]
                {
                    CARD_LAYOUT_ORDER(CardLayoutOrder.Q400_SERIES_DEFAULT_CARD_LAYOUT_ORDER),
                    RENDER_EQ(QECommon.EqDefaultPresets.Q400_SERIES_DEFAULT_RENDER_EQ_PRESET),
                    DEFAULT_MIC_EQ,
                    DEFAULT_HX_SPATIAL_SOUND_TYPE,
                    DEFAULT_HX_HEAD_SIZE,
                    DEFAULT_HX_ROOM_TYPE,
                    DEFAULT_MIC_NG,
                    DEFAULT_MIC_NR,
                    DEFAULT_MIC_DRC,
                    DEFAULT_FOOTSTEP_ENABLE,
                    DEFAULT_FOOTSTEP_SELECTED_NAME,
                    DEFAULT_FOOTSTEP_PERCENT,
                    DEFAULT_LIGHTING_ON,
                    LIGHTING(QECommon.LightDefaultPresets.Q400_SERIES_DEFAULT_LIGHTING_PRESET)
                }, new SHARED_SETTING[7]
                {
                    DEFAULT_MIC_VOLUME,
                    RENDER_EQ_LIST(QECommon.EqDefaultPresets.Q400_SERIES_DEFAULT_RENDER_EQ_PRESETS),
                    CAPTURE_EQ_LIST(QECommon.EqDefaultPresets.QUANTUM_DEFAULT_CAPTURE_EQ_PRESETS),
                    LIGHTING_LIST(QECommon.LightDefaultPresets.Q400_SERIES_DEFAULT_LIGHTING_PRESETS),
                    ACTION("ProfileRenderEqActionInfoProf"),
                    ACTION("ProfileCaptureEqActionInfoProf"),
                    ACTION("ProfileLightingActionInfoProf")
                })
            },
            {
                "q520",
                new PROPERTY_PRESETS(new CUSTOM_SETTING[14]
                {
                    CARD_LAYOUT_ORDER(CardLayoutOrder.Q520_SERIES_DEFAULT_CARD_LAYOUT_ORDER),
                    RENDER_EQ(QECommon.EqDefaultPresets.Q520_SERIES_DEFAULT_RENDER_EQ_PRESET),
                    DEFAULT_MIC_EQ,
                    DEFAULT_AUTO_POWER_OFF_HIDV3,
                    DEFAULT_HX_SPATIAL_SOUND_TYPE,
                    DEFAULT_HX_HEAD_SIZE,
                    DEFAULT_HX_ROOM_TYPE,
                    DEFAULT_MIC_NG,
                    DEFAULT_MIC_NR,
                    DEFAULT_MIC_DRC,
                    DEFAULT_FOOTSTEP_ENABLE,
                    DEFAULT_FOOTSTEP_SELECTED_NAME,
                    DEFAULT_FOOTSTEP_PERCENT,
                    GESTURE(QECommon.GesturePreset.Q520_SERIES_DEFAULT_GESTURE_VALUE)
                }, new SHARED_SETTING[7]
                {
                    DEFAULT_MIC_MUTE_STATUS2_HIDV3,
                    DEFAULT_MIC_VOLUME,
                    RENDER_EQ_LIST(QECommon.EqDefaultPresets.Q520_SERIES_DEFAULT_RENDER_EQ_PRESETS.Select((EQUALIZER_PRESET_DATA_EX<AIROHA_EQ_EX_DATA> item) => item.Data).ToArray()),
                    AIROHA_RENDER_EQ_EX_LIST(QECommon.EqDefaultPresets.Q520_SERIES_DEFAULT_RENDER_EQ_PRESETS),
                    CAPTURE_EQ_LIST(QECommon.EqDefaultPresets.QUANTUM_DEFAULT_CAPTURE_EQ_PRESETS),
                    ACTION("ProfileRenderEqActionInfoProf"),
                    ACTION("ProfileCaptureEqActionInfoProf")
                })
            },
            {
                "q520x",
                new PROPERTY_PRESETS(new CUSTOM_SETTING[14]
                {
                    CARD_LAYOUT_ORDER(CardLayoutOrder.Q520_SERIES_DEFAULT_CARD_LAYOUT_ORDER),
                    RENDER_EQ(QECommon.EqDefaultPresets.Q520_SERIES_DEFAULT_RENDER_EQ_PRESET),
                    DEFAULT_MIC_EQ,
                    DEFAULT_AUTO_POWER_OFF_HIDV3,
                    DEFAULT_HX_SPATIAL_SOUND_TYPE,
                    DEFAULT_HX_HEAD_SIZE,
                    DEFAULT_HX_ROOM_TYPE,
                    DEFAULT_MIC_NG,
                    DEFAULT_MIC_NR,
                    DEFAULT_MIC_DRC,
                    DEFAULT_FOOTSTEP_ENABLE,
                    DEFAULT_FOOTSTEP_SELECTED_NAME,
                    DEFAULT_FOOTSTEP_PERCENT,
                    GESTURE(QECommon.GesturePreset.Q520_SERIES_DEFAULT_GESTURE_VALUE)
                }, new SHARED_SETTING[7]
                {
                    DEFAULT_MIC_MUTE_STATUS2_HIDV3,
                    DEFAULT_MIC_VOLUME,
                    RENDER_EQ_LIST(QECommon.EqDefaultPresets.Q520_SERIES_DEFAULT_RENDER_EQ_PRESETS.Select((EQUALIZER_PRESET_DATA_EX<AIROHA_EQ_EX_DATA> item) => item.Data).ToArray()),
                    AIROHA_RENDER_EQ_EX_LIST(QECommon.EqDefaultPresets.Q520_SERIES_DEFAULT_RENDER_EQ_PRESETS),
                    CAPTURE_EQ_LIST(QECommon.EqDefaultPresets.QUANTUM_DEFAULT_CAPTURE_EQ_PRESETS),
                    ACTION("ProfileRenderEqActionInfoProf"),
                    ACTION("ProfileCaptureEqActionInfoProf")
                })
            },
            {
                "q600",
                new PROPERTY_PRESETS(new CUSTOM_SETTING[15]
                {
                    CARD_LAYOUT_ORDER(CardLayoutOrder.Q600_SERIES_DEFAULT_CARD_LAYOUT_ORDER),
                    RENDER_EQ(QECommon.EqDefaultPresets.Q600_SERIES_DEFAULT_RENDER_EQ_PRESET),
                    DEFAULT_MIC_EQ,
                    DEFAULT_AUTO_POWER_OFF_HIDV1,
                    DEFAULT_HX_SPATIAL_SOUND_TYPE,
                    DEFAULT_HX_HEAD_SIZE,
                    DEFAULT_HX_ROOM_TYPE,
                    DEFAULT_MIC_NG,
                    DEFAULT_MIC_NR,
                    DEFAULT_MIC_DRC,
                    DEFAULT_FOOTSTEP_ENABLE,
                    DEFAULT_FOOTSTEP_SELECTED_NAME,
                    DEFAULT_FOOTSTEP_PERCENT,
                    DEFAULT_LIGHTING_ON,
                    LIGHTING(QECommon.LightDefaultPresets.Q600_SERIES_DEFAULT_LIGHTING_PRESET)
                }, new SHARED_SETTING[7]
                {
                    DEFAULT_MIC_VOLUME,
                    RENDER_EQ_LIST(QECommon.EqDefaultPresets.Q600_SERIES_DEFAULT_RENDER_EQ_PRESETS),
                    CAPTURE_EQ_LIST(QECommon.EqDefaultPresets.QUANTUM_DEFAULT_CAPTURE_EQ_PRESETS),
                    LIGHTING_LIST(QECommon.LightDefaultPresets.Q600_SERIES_DEFAULT_LIGHTING_PRESETS),
                    ACTION("ProfileRenderEqActionInfoProf"),
                    ACTION("ProfileCaptureEqActionInfoProf"),
                    ACTION("ProfileLightingActionInfoProf")
                })
            },
            {
                "q610",
                new PROPERTY_PRESETS(new CUSTOM_SETTING[15]
                {
                    CARD_LAYOUT_ORDER(CardLayoutOrder.Q610_DEFAULT_CARD_LAYOUT_ORDER),
                    RENDER_EQ(QECommon.EqDefaultPresets.Q610_DEFAULT_RENDER_EQ_PRESET),
                    DEFAULT_MIC_EQ,
                    DEFAULT_AUTO_POWER_OFF_HIDV1,
                    DEFAULT_HX_SPATIAL_SOUND_TYPE,
                    DEFAULT_HX_HEAD_SIZE,
                    DEFAULT_HX_ROOM_TYPE,
                    DEFAULT_MIC_NG,
                    DEFAULT_MIC_NR,
                    DEFAULT_MIC_DRC,
                    DEFAULT_FOOTSTEP_ENABLE,
                    DEFAULT_FOOTSTEP_SELECTED_NAME,
                    DEFAULT_FOOTSTEP_PERCENT,
                    DEFAULT_LIGHTING_ON,
                    LIGHTING(QECommon.LightDefaultPresets.Q610_DEFAULT_LIGHTING_PRESET)
                }, new SHARED_SETTING[7]
                {
                    DEFAULT_MIC_VOLUME,
                    RENDER_EQ_LIST(QECommon.EqDefaultPresets.Q610_DEFAULT_RENDER_EQ_PRESETS),
                    CAPTURE_EQ_LIST(QECommon.EqDefaultPresets.QUANTUM_DEFAULT_CAPTURE_EQ_PRESETS),
                    LIGHTING_LIST(QECommon.LightDefaultPresets.Q610_DEFAULT_LIGHTING_PRESETS),
                    ACTION("ProfileRenderEqActionInfoProf"),
                    ACTION("ProfileCaptureEqActionInfoProf"),
                    ACTION("ProfileLightingActionInfoProf")
                })
            },
            {
                "q650",
                new PROPERTY_PRESETS(new CUSTOM_SETTING[]
                {
                    CARD_LAYOUT_ORDER(CardLayoutOrder.Q650_SERIES_DEFAULT_CARD_LAYOUT_ORDER),
                    RENDER_EQ(QECommon.EqDefaultPresets.Q650_SERIES_DEFAULT_RENDER_EQ_PRESET),
                    DEFAULT_MIC_EQ,
                    DEFAULT_AUTO_POWER_OFF_HIDV3,
                    DEFAULT_HX_SPATIAL_SOUND_TYPE,
                    DEFAULT_HX_HEAD_SIZE,
                    DEFAULT_HX_ROOM_TYPE,
                    DEFAULT_MIC_NG,
                    DEFAULT_MIC_NR,
                    DEFAULT_MIC_DRC,
                    DEFAULT_FOOTSTEP_ENABLE,
                    DEFAULT_FOOTSTEP_SELECTED_NAME,
                    DEFAULT_FOOTSTEP_PERCENT,
                    GESTURE(QECommon.GesturePreset.Q650_SERIES_DEFAULT_GESTURE_VALUE)
                }, new SHARED_SETTING[]
                {
                    DEFAULT_MIC_MUTE_STATUS2_HIDV3,
                    DEFAULT_MIC_VOLUME,
                    RENDER_EQ_LIST(QECommon.EqDefaultPresets.Q650_SERIES_DEFAULT_RENDER_EQ_PRESETS.Select((EQUALIZER_PRESET_DATA_EX<AIROHA_EQ_EX_DATA> item) => item.Data).ToArray()),
                    AIROHA_RENDER_EQ_EX_LIST(QECommon.EqDefaultPresets.Q650_SERIES_DEFAULT_RENDER_EQ_PRESETS),
                    CAPTURE_EQ_LIST(QECommon.EqDefaultPresets.QUANTUM_DEFAULT_CAPTURE_EQ_PRESETS),
                    ACTION("ProfileRenderEqActionInfoProf"),
                    ACTION("ProfileCaptureEqActionInfoProf")
                })
            },
            {
                "q650x",
                new PROPERTY_PRESETS(new CUSTOM_SETTING[]
                {
                    CARD_LAYOUT_ORDER(CardLayoutOrder.Q650_SERIES_DEFAULT_CARD_LAYOUT_ORDER),
                    RENDER_EQ(QECommon.EqDefaultPresets.Q650_SERIES_DEFAULT_RENDER_EQ_PRESET),
                    DEFAULT_MIC_EQ,
                    DEFAULT_AUTO_POWER_OFF_HIDV3,
                    DEFAULT_HX_SPATIAL_SOUND_TYPE,
                    DEFAULT_HX_HEAD_SIZE,
                    DEFAULT_HX_ROOM_TYPE,
                    DEFAULT_MIC_NG,
                    DEFAULT_MIC_NR,
                    DEFAULT_MIC_DRC,
                    DEFAULT_FOOTSTEP_ENABLE,
                    DEFAULT_FOOTSTEP_SELECTED_NAME,
                    DEFAULT_FOOTSTEP_PERCENT,
                    GESTURE(QECommon.GesturePreset.Q650_SERIES_DEFAULT_GESTURE_VALUE)
                }, new SHARED_SETTING[]
                {
                    DEFAULT_MIC_MUTE_STATUS2_HIDV3,
                    DEFAULT_MIC_VOLUME,
                    RENDER_EQ_LIST(QECommon.EqDefaultPresets.Q650_SERIES_DEFAULT_RENDER_EQ_PRESETS.Select((EQUALIZER_PRESET_DATA_EX<AIROHA_EQ_EX_DATA> item) => item.Data).ToArray()),
                    AIROHA_RENDER_EQ_EX_LIST(QECommon.EqDefaultPresets.Q650_SERIES_DEFAULT_RENDER_EQ_PRESETS),
                    CAPTURE_EQ_LIST(QECommon.EqDefaultPresets.QUANTUM_DEFAULT_CAPTURE_EQ_PRESETS),
                    ACTION("ProfileRenderEqActionInfoProf"),
                    ACTION("ProfileCaptureEqActionInfoProf")
                })
            },
            {
                "q800",
                new PROPERTY_PRESETS(new CUSTOM_SETTING[14]
                {
                    CARD_LAYOUT_ORDER(CardLayoutOrder.Q800_SERIES_DEFAULT_CARD_LAYOUT_ORDER),
                    RENDER_EQ(QECommon.EqDefaultPresets.Q800_SERIES_DEFAULT_RENDER_EQ_PRESET),
                    DEFAULT_MIC_EQ,
                    DEFAULT_AUTO_POWER_OFF_HIDV1,
                    DEFAULT_HX_SPATIAL_SOUND_TYPE,
                    DEFAULT_HX_HEAD_SIZE,
                    DEFAULT_HX_ROOM_TYPE,
                    DEFAULT_MIC_NR,
                    DEFAULT_MIC_DRC,
                    DEFAULT_FOOTSTEP_ENABLE,
                    DEFAULT_FOOTSTEP_SELECTED_NAME,
                    DEFAULT_FOOTSTEP_PERCENT,
                    DEFAULT_LIGHTING_ON,
                    LIGHTING(QECommon.LightDefaultPresets.Q800_SERIES_DEFAULT_LIGHTING_PRESET)
                }, new SHARED_SETTING[7]
                {
                    DEFAULT_MIC_VOLUME,
                    RENDER_EQ_LIST(QECommon.EqDefaultPresets.Q800_SERIES_DEFAULT_RENDER_EQ_PRESETS),
                    CAPTURE_EQ_LIST(QECommon.EqDefaultPresets.QUANTUM_DEFAULT_CAPTURE_EQ_PRESETS),
                    LIGHTING_LIST(QECommon.LightDefaultPresets.Q800_SERIES_DEFAULT_LIGHTING_PRESETS),
                    ACTION("ProfileRenderEqActionInfoProf"),
                    ACTION("ProfileCaptureEqActionInfoProf"),
                    ACTION("ProfileLightingActionInfoProf")
                })
            },
            {
                "q810",
                new PROPERTY_PRESETS(new CUSTOM_SETTING[14]
                {
                    CARD_LAYOUT_ORDER(CardLayoutOrder.Q810_DEFAULT_CARD_LAYOUT_ORDER),
                    RENDER_EQ(QECommon.EqDefaultPresets.Q810_DEFAULT_RENDER_EQ_PRESET),
                    DEFAULT_MIC_EQ,
                    DEFAULT_AUTO_POWER_OFF_HIDV1,
                    DEFAULT_HX_SPATIAL_SOUND_TYPE,
                    DEFAULT_HX_HEAD_SIZE,
                    DEFAULT_HX_ROOM_TYPE,
                    DEFAULT_MIC_NR,
                    DEFAULT_MIC_DRC,
                    DEFAULT_FOOTSTEP_ENABLE,
                    DEFAULT_FOOTSTEP_SELECTED_NAME,
                    DEFAULT_FOOTSTEP_PERCENT,
                    DEFAULT_LIGHTING_ON,
                    LIGHTING(QECommon.LightDefaultPresets.Q810_DEFAULT_LIGHTING_PRESET)
                }, new SHARED_SETTING[7]
                {
                    DEFAULT_MIC_VOLUME,
                    RENDER_EQ_LIST(QECommon.EqDefaultPresets.Q810_DEFAULT_RENDER_EQ_PRESETS),
                    CAPTURE_EQ_LIST(QECommon.EqDefaultPresets.QUANTUM_DEFAULT_CAPTURE_EQ_PRESETS),
                    LIGHTING_LIST(QECommon.LightDefaultPresets.Q810_DEFAULT_LIGHTING_PRESETS),
                    ACTION("ProfileRenderEqActionInfoProf"),
                    ACTION("ProfileCaptureEqActionInfoProf"),
                    ACTION("ProfileLightingActionInfoProf")
                })
            },
            {
                "q850",
                new PROPERTY_PRESETS(new CUSTOM_SETTING[13]
                {
                    CARD_LAYOUT_ORDER(CardLayoutOrder.Q850_SERIES_DEFAULT_CARD_LAYOUT_ORDER),
                    RENDER_EQ(QECommon.EqDefaultPresets.Q850_SERIES_DEFAULT_RENDER_EQ_PRESET),
                    DEFAULT_MIC_EQ,
                    DEFAULT_AUTO_POWER_OFF_HIDV3,
                    DEFAULT_FW_HX_SPATIAL_SOUND_TYPE,
                    DEFAULT_HX_HEAD_SIZE,
                    DEFAULT_HX_ROOM_TYPE,
                    DEFAULT_MIC_NR,
                    DEFAULT_MIC_DRC,
                    DEFAULT_FOOTSTEP_ENABLE,
                    DEFAULT_FOOTSTEP_SELECTED_NAME,
                    DEFAULT_FOOTSTEP_PERCENT,
                    GESTURE(QECommon.GesturePreset.Q850_SERIES_DEFAULT_GESTURE_VALUE)
                }, new SHARED_SETTING[12]
                {
                    DEFAULT_MIC_MUTE_STATUS_HIDV3,
                    DEFAULT_MIC_VOLUME,
                    DEFAULT_GAME_CHAT_BALANCE_HIDV3,
                    RENDER_EQ_LIST(QECommon.EqDefaultPresets.Q850_SERIES_DEFAULT_RENDER_EQ_PRESETS.Select((EQUALIZER_PRESET_DATA_EX<AIROHA_EQ_EX_DATA> item) => item.Data).ToArray()),
                    AIROHA_RENDER_EQ_EX_LIST(QECommon.EqDefaultPresets.Q850_SERIES_DEFAULT_RENDER_EQ_PRESETS),
                    CAPTURE_EQ_LIST(QECommon.EqDefaultPresets.QUANTUM_DEFAULT_CAPTURE_EQ_PRESETS),
                    DEFAULT_CALIBRATION_USAGE,
                    DEFAULT_CALIBRATION_FILE,
                    DEFAULT_RENCENTR_ROTATION,
                    DEFAULT_RENCENTER_CONFIRMED,
                    ACTION("ProfileRenderEqActionInfoProf"),
                    ACTION("ProfileCaptureEqActionInfoProf")
                })
            },
            {
                "q910",
                new PROPERTY_PRESETS(new CUSTOM_SETTING[]
                {
                    CARD_LAYOUT_ORDER(CardLayoutOrder.Q910_SERIES_DEFAULT_CARD_LAYOUT_ORDER),
                    RENDER_EQ(QECommon.EqDefaultPresets.Q910_SERIES_DEFAULT_RENDER_EQ_PRESET),
                    DEFAULT_MIC_EQ,
                    DEFAULT_AUTO_POWER_OFF_HIDV1,
                    DEFAULT_FW_HX_SPATIAL_SOUND_TYPE,
                    DEFAULT_HX_HEAD_SIZE,
                    DEFAULT_HX_ROOM_TYPE,
                    DEFAULT_MIC_NR,
                    DEFAULT_MIC_DRC,
                    DEFAULT_FOOTSTEP_ENABLE,
                    DEFAULT_FOOTSTEP_SELECTED_NAME,
                    DEFAULT_FOOTSTEP_PERCENT,
                    DEFAULT_LIGHTING_ON,
                    LIGHTING(QECommon.LightDefaultPresets.Q910_SERIES_DEFAULT_LIGHTING_PRESET),
                    GESTURE(QECommon.GesturePreset.Q910_SERIES_DEFAULT_GESTURE_VALUE)
                }, new SHARED_SETTING[]
                {
                    DEFAULT_MIC_VOLUME,
                    RENDER_EQ_LIST(QECommon.EqDefaultPresets.Q910_SERIES_DEFAULT_RENDER_EQ_PRESETS),
                    CAPTURE_EQ_LIST(QECommon.EqDefaultPresets.QUANTUM_DEFAULT_CAPTURE_EQ_PRESETS),
                    LIGHTING_LIST(QECommon.LightDefaultPresets.Q910_DEFAULT_LIGHTING_PRESETS),
                    DEFAULT_CALIBRATION_USAGE,
                    DEFAULT_CALIBRATION_FILE,
                    DEFAULT_RENCENTR_ROTATION,
                    DEFAULT_RENCENTER_CONFIRMED,
                    ACTION("ProfileRenderEqActionInfoProf"),
                    ACTION("ProfileCaptureEqActionInfoProf"),
                    ACTION("ProfileLightingActionInfoProf")
                })
            },
            {
                "q910p",
                new PROPERTY_PRESETS(new CUSTOM_SETTING[]
                {
                    CARD_LAYOUT_ORDER(CardLayoutOrder.Q910_SERIES_DEFAULT_CARD_LAYOUT_ORDER),
                    RENDER_EQ(QECommon.EqDefaultPresets.Q910_SERIES_DEFAULT_RENDER_EQ_PRESET),
                    DEFAULT_MIC_EQ,
                    DEFAULT_AUTO_POWER_OFF_HIDV1,
                    DEFAULT_FW_HX_SPATIAL_SOUND_TYPE,
                    DEFAULT_HX_HEAD_SIZE,
                    DEFAULT_HX_ROOM_TYPE,
                    DEFAULT_MIC_NR,
                    DEFAULT_MIC_DRC,
                    DEFAULT_FOOTSTEP_ENABLE,
                    DEFAULT_FOOTSTEP_SELECTED_NAME,
                    DEFAULT_FOOTSTEP_PERCENT,
                    DEFAULT_LIGHTING_ON,
                    LIGHTING(QECommon.LightDefaultPresets.Q910_SERIES_DEFAULT_LIGHTING_PRESET),
                    GESTURE(QECommon.GesturePreset.Q910_SERIES_DEFAULT_GESTURE_VALUE)
                }, new SHARED_SETTING[]
                {
                    DEFAULT_MIC_VOLUME,
                    RENDER_EQ_LIST(QECommon.EqDefaultPresets.Q910_SERIES_DEFAULT_RENDER_EQ_PRESETS),
                    CAPTURE_EQ_LIST(QECommon.EqDefaultPresets.QUANTUM_DEFAULT_CAPTURE_EQ_PRESETS),
                    LIGHTING_LIST(QECommon.LightDefaultPresets.Q910P_DEFAULT_LIGHTING_PRESETS),
                    DEFAULT_CALIBRATION_USAGE,
                    DEFAULT_CALIBRATION_FILE,
                    DEFAULT_RENCENTR_ROTATION,
                    DEFAULT_RENCENTER_CONFIRMED,
                    ACTION("ProfileRenderEqActionInfoProf"),
                    ACTION("ProfileCaptureEqActionInfoProf"),
                    ACTION("ProfileLightingActionInfoProf")
                })
            },
            {
                "q910x",
                new PROPERTY_PRESETS(new CUSTOM_SETTING[]
                {
                    CARD_LAYOUT_ORDER(CardLayoutOrder.Q910_SERIES_DEFAULT_CARD_LAYOUT_ORDER),
                    RENDER_EQ(QECommon.EqDefaultPresets.Q910_SERIES_DEFAULT_RENDER_EQ_PRESET),
                    DEFAULT_MIC_EQ,
                    DEFAULT_AUTO_POWER_OFF_HIDV1,
                    DEFAULT_FW_HX_SPATIAL_SOUND_TYPE,
                    DEFAULT_HX_HEAD_SIZE,
                    DEFAULT_HX_ROOM_TYPE,
                    DEFAULT_MIC_NR,
                    DEFAULT_MIC_DRC,
                    DEFAULT_FOOTSTEP_ENABLE,
                    DEFAULT_FOOTSTEP_SELECTED_NAME,
                    DEFAULT_FOOTSTEP_PERCENT,
                    DEFAULT_LIGHTING_ON,
                    LIGHTING(QECommon.LightDefaultPresets.Q910_SERIES_DEFAULT_LIGHTING_PRESET),
                    GESTURE(QECommon.GesturePreset.Q910_SERIES_DEFAULT_GESTURE_VALUE)
                }, new SHARED_SETTING[]
                {
                    DEFAULT_MIC_VOLUME,
                    RENDER_EQ_LIST(QECommon.EqDefaultPresets.Q910_SERIES_DEFAULT_RENDER_EQ_PRESETS),
                    CAPTURE_EQ_LIST(QECommon.EqDefaultPresets.QUANTUM_DEFAULT_CAPTURE_EQ_PRESETS),
                    LIGHTING_LIST(QECommon.LightDefaultPresets.Q910X_DEFAULT_LIGHTING_PRESETS),
                    DEFAULT_CALIBRATION_USAGE,
                    DEFAULT_CALIBRATION_FILE,
                    DEFAULT_RENCENTR_ROTATION,
                    DEFAULT_RENCENTER_CONFIRMED,
                    ACTION("ProfileRenderEqActionInfoProf"),
                    ACTION("ProfileCaptureEqActionInfoProf"),
                    ACTION("ProfileLightingActionInfoProf")
                })
            },
            {
                "q910xb",
                new PROPERTY_PRESETS(new CUSTOM_SETTING[]
                {
                    CARD_LAYOUT_ORDER(CardLayoutOrder.Q910_SERIES_DEFAULT_CARD_LAYOUT_ORDER),
                    RENDER_EQ(QECommon.EqDefaultPresets.Q910_SERIES_DEFAULT_RENDER_EQ_PRESET),
                    DEFAULT_MIC_EQ,
                    DEFAULT_AUTO_POWER_OFF_HIDV1,
                    DEFAULT_FW_HX_SPATIAL_SOUND_TYPE,
                    DEFAULT_HX_HEAD_SIZE,
                    DEFAULT_HX_ROOM_TYPE,
                    DEFAULT_MIC_NR,
                    DEFAULT_MIC_DRC,
                    DEFAULT_FOOTSTEP_ENABLE,
                    DEFAULT_FOOTSTEP_SELECTED_NAME,
                    DEFAULT_FOOTSTEP_PERCENT,
                    DEFAULT_LIGHTING_ON,
                    LIGHTING(QECommon.LightDefaultPresets.Q910_SERIES_DEFAULT_LIGHTING_PRESET),
                    GESTURE(QECommon.GesturePreset.Q910_SERIES_DEFAULT_GESTURE_VALUE)
                }, new SHARED_SETTING[]
                {
                    DEFAULT_MIC_VOLUME,
                    RENDER_EQ_LIST(QECommon.EqDefaultPresets.Q910_SERIES_DEFAULT_RENDER_EQ_PRESETS),
                    CAPTURE_EQ_LIST(QECommon.EqDefaultPresets.QUANTUM_DEFAULT_CAPTURE_EQ_PRESETS),
                    LIGHTING_LIST(QECommon.LightDefaultPresets.Q910XB_DEFAULT_LIGHTING_PRESETS),
                    DEFAULT_CALIBRATION_USAGE,
                    DEFAULT_CALIBRATION_FILE,
                    DEFAULT_RENCENTR_ROTATION,
                    DEFAULT_RENCENTER_CONFIRMED,
                    ACTION("ProfileRenderEqActionInfoProf"),
                    ACTION("ProfileCaptureEqActionInfoProf"),
                    ACTION("ProfileLightingActionInfoProf")
                })
            },
            {
                "q950",
                new PROPERTY_PRESETS(new CUSTOM_SETTING[13]
                {
                    CARD_LAYOUT_ORDER(CardLayoutOrder.Q950_SERIES_DEFAULT_CARD_LAYOUT_ORDER),
                    RENDER_EQ(QECommon.EqDefaultPresets.Q950_SERIES_DEFAULT_RENDER_EQ_PRESET),
                    DEFAULT_MIC_EQ,
                    DEFAULT_AUTO_POWER_OFF_HIDV3,
                    DEFAULT_FW_HX_SPATIAL_SOUND_TYPE,
                    DEFAULT_HX_HEAD_SIZE,
                    DEFAULT_HX_ROOM_TYPE,
                    DEFAULT_MIC_NR,
                    DEFAULT_MIC_DRC,
                    DEFAULT_FOOTSTEP_ENABLE,
                    DEFAULT_FOOTSTEP_SELECTED_NAME,
                    DEFAULT_FOOTSTEP_PERCENT,
                    GESTURE(QECommon.GesturePreset.Q950_SERIES_DEFAULT_GESTURE_VALUE)
                }, new SHARED_SETTING[12]
                {
                    DEFAULT_MIC_MUTE_STATUS_HIDV3,
                    DEFAULT_MIC_VOLUME,
                    DEFAULT_GAME_CHAT_BALANCE_HIDV3,
                    RENDER_EQ_LIST(QECommon.EqDefaultPresets.Q950_SERIES_DEFAULT_RENDER_EQ_PRESETS.Select((EQUALIZER_PRESET_DATA_EX<AIROHA_EQ_EX_DATA> item) => item.Data).ToArray()),
                    AIROHA_RENDER_EQ_EX_LIST(QECommon.EqDefaultPresets.Q950_SERIES_DEFAULT_RENDER_EQ_PRESETS),
                    CAPTURE_EQ_LIST(QECommon.EqDefaultPresets.QUANTUM_DEFAULT_CAPTURE_EQ_PRESETS),
                    DEFAULT_CALIBRATION_USAGE,
                    DEFAULT_CALIBRATION_FILE,
                    DEFAULT_RENCENTR_ROTATION,
                    DEFAULT_RENCENTER_CONFIRMED,
                    ACTION("ProfileRenderEqActionInfoProf"),
                    ACTION("ProfileCaptureEqActionInfoProf")
                })
            },
            {
                "q950bs",
                new PROPERTY_PRESETS(new CUSTOM_SETTING[]
                {
                    CARD_LAYOUT_ORDER_V2(CardLayoutOrder.BASE_STATION_DEFAULT_CARD_LAYOUT_ORDER),
                    DEFAULT_LIGHTING_ON,
                    DEFAULT_BASE_STATION_LIGHTING2_SELECTED,
                    DEFAULT_BASE_STATION_OVERLAY_ENABLE,
                    DEFAULT_BASE_STATION_OVERLAY_SIZE,
                    DEFAULT_BASE_STATION_OVERLAY_OPACITY,
                    DEFAULT_BASE_STATION_OVERLAY_DURATION,
                    DEFAULT_BASE_STATION_OVERLAY_POSITION,
                    DEFAULT_BASE_STATION_CONTROL_MODE,
                    new ("BSClassicPressProf", FeatureRoute.FRBSControlFeature.GetBSControlUserProfileDefaultValue("Q950BaseStation", BSConrolType.BS_PRESS), null, true),
                    new ("BSClassicLongPressProf", FeatureRoute.FRBSControlFeature.GetBSControlUserProfileDefaultValue("Q950BaseStation", BSConrolType.BS_LONG_PRESS), null, true),
                    new ("BSClassicRotateProf", FeatureRoute.FRBSControlFeature.GetBSControlUserProfileDefaultValue("Q950BaseStation", BSConrolType.BS_ROTATE), null, true),
                    new ("BSClassicPressRotateProf", FeatureRoute.FRBSControlFeature.GetBSControlUserProfileDefaultValue("Q950BaseStation", BSConrolType.BS_PRESS_ROTATE), null, true),
                    DEFAULT_BASE_STATION_CONTROL_MACRO_SELECTION,
                    new ("BSRadialItemsProf", GesturePreset.BASE_STATION_950_DEFAULT_GESTURE_RADIAL_ITEAMS, null, true)
                }, new SHARED_SETTING[]
                {
                    new SHARED_SETTING("Lighting2DataListProf", QECommon.LightDefaultPresets.BASE_STATION_DEFAULT_LIGHTING_PRESETS, null, true),
                    DEFAULT_BASE_STATION_OVERLAY_FRAME,
                    DEFAULT_BASE_STATION_CLASSIC_FIRST,
                    DEFAULT_BASE_STATION_RADIAL_FIRST,
                    DEFAULT_BASE_STATION_MACRO_FIRST
                })
            },
            {
                "q950x",
                new PROPERTY_PRESETS(new CUSTOM_SETTING[13]
                {
                    CARD_LAYOUT_ORDER(CardLayoutOrder.Q950_SERIES_DEFAULT_CARD_LAYOUT_ORDER),
                    RENDER_EQ(QECommon.EqDefaultPresets.Q950_SERIES_DEFAULT_RENDER_EQ_PRESET),
                    DEFAULT_MIC_EQ,
                    DEFAULT_AUTO_POWER_OFF_HIDV3,
                    DEFAULT_FW_HX_SPATIAL_SOUND_TYPE,
                    DEFAULT_HX_HEAD_SIZE,
                    DEFAULT_HX_ROOM_TYPE,
                    DEFAULT_MIC_NR,
                    DEFAULT_MIC_DRC,
                    DEFAULT_FOOTSTEP_ENABLE,
                    DEFAULT_FOOTSTEP_SELECTED_NAME,
                    DEFAULT_FOOTSTEP_PERCENT,
                    GESTURE(QECommon.GesturePreset.Q950_SERIES_DEFAULT_GESTURE_VALUE)
                }, new SHARED_SETTING[12]
                {
                    DEFAULT_MIC_MUTE_STATUS_HIDV3,
                    DEFAULT_MIC_VOLUME,
                    DEFAULT_GAME_CHAT_BALANCE_HIDV3,
                    RENDER_EQ_LIST(QECommon.EqDefaultPresets.Q950_SERIES_DEFAULT_RENDER_EQ_PRESETS.Select((EQUALIZER_PRESET_DATA_EX<AIROHA_EQ_EX_DATA> item) => item.Data).ToArray()),
                    AIROHA_RENDER_EQ_EX_LIST(QECommon.EqDefaultPresets.Q950_SERIES_DEFAULT_RENDER_EQ_PRESETS),
                    CAPTURE_EQ_LIST(QECommon.EqDefaultPresets.QUANTUM_DEFAULT_CAPTURE_EQ_PRESETS),
                    DEFAULT_CALIBRATION_USAGE,
                    DEFAULT_CALIBRATION_FILE,
                    DEFAULT_RENCENTR_ROTATION,
                    DEFAULT_RENCENTER_CONFIRMED,
                    ACTION("ProfileRenderEqActionInfoProf"),
                    ACTION("ProfileCaptureEqActionInfoProf")
                })
            },
            {
                "q950xbs",
                new PROPERTY_PRESETS(new CUSTOM_SETTING[]
                {
                    CARD_LAYOUT_ORDER_V2(CardLayoutOrder.BASE_STATION_DEFAULT_CARD_LAYOUT_ORDER),
                    DEFAULT_LIGHTING_ON,
                    DEFAULT_BASE_STATION_LIGHTING2_SELECTED,
                    DEFAULT_BASE_STATION_OVERLAY_ENABLE,
                    DEFAULT_BASE_STATION_OVERLAY_SIZE,
                    DEFAULT_BASE_STATION_OVERLAY_OPACITY,
                    DEFAULT_BASE_STATION_OVERLAY_DURATION,
                    DEFAULT_BASE_STATION_OVERLAY_POSITION,
                    DEFAULT_BASE_STATION_CONTROL_MODE,
                    new ("BSClassicPressProf", FeatureRoute.FRBSControlFeature.GetBSControlUserProfileDefaultValue("Q950XBaseStation", BSConrolType.BS_PRESS), null, true),
                    new ("BSClassicLongPressProf", FeatureRoute.FRBSControlFeature.GetBSControlUserProfileDefaultValue("Q950XBaseStation", BSConrolType.BS_LONG_PRESS), null, true),
                    new ("BSClassicRotateProf", FeatureRoute.FRBSControlFeature.GetBSControlUserProfileDefaultValue("Q950XBaseStation", BSConrolType.BS_ROTATE), null, true),
                    new ("BSClassicPressRotateProf", FeatureRoute.FRBSControlFeature.GetBSControlUserProfileDefaultValue("Q950XBaseStation", BSConrolType.BS_PRESS_ROTATE), null, true),
                    DEFAULT_BASE_STATION_CONTROL_MACRO_SELECTION,
                    new ("BSRadialItemsProf", GesturePreset.BASE_STATION_950X_DEFAULT_GESTURE_RADIAL_ITEAMS, null, true)
                }, new SHARED_SETTING[5]
                {
                    LIGHTING2_LIST(QECommon.LightDefaultPresets.BASE_STATION_DEFAULT_LIGHTING_PRESETS),
                    DEFAULT_BASE_STATION_OVERLAY_FRAME,
                    DEFAULT_BASE_STATION_CLASSIC_FIRST,
                    DEFAULT_BASE_STATION_RADIAL_FIRST,
                    DEFAULT_BASE_STATION_MACRO_FIRST
                })
            },
            {
                "qone",
                new PROPERTY_PRESETS(new CUSTOM_SETTING[13]
                {
                    CARD_LAYOUT_ORDER(CardLayoutOrder.QONE_SERIES_DEFAULT_CARD_LAYOUT_ORDER),
                    RENDER_EQ(QECommon.EqDefaultPresets.QONE_SERIES_DEFAULT_RENDER_EQ_PRESET),
                    DEFAULT_MIC_EQ,
                    DEFAULT_HX_SPATIAL_SOUND_TYPE,
                    DEFAULT_HX_HEAD_SIZE,
                    DEFAULT_HX_ROOM_TYPE,
                    DEFAULT_MIC_NR,
                    DEFAULT_MIC_DRC,
                    DEFAULT_FOOTSTEP_ENABLE,
                    DEFAULT_FOOTSTEP_SELECTED_NAME,
                    DEFAULT_FOOTSTEP_PERCENT,
                    DEFAULT_LIGHTING_ON,
                    LIGHTING(QECommon.LightDefaultPresets.QONE_DEFAULT_LIGHTING_PRESET)
                }, new SHARED_SETTING[10]
                {
                    DEFAULT_MIC_VOLUME,
                    RENDER_EQ_LIST(QECommon.EqDefaultPresets.QONE_SERIES_DEFAULT_RENDER_EQ_PRESETS),
                    CAPTURE_EQ_LIST(QECommon.EqDefaultPresets.QUANTUM_DEFAULT_CAPTURE_EQ_PRESETS),
                    LIGHTING_LIST(QECommon.LightDefaultPresets.QONE_DEFAULT_LIGHTING_PRESETS),
                    DEFAULT_CALIBRATION_USAGE,
                    DEFAULT_CALIBRATION_FILE,
                    DEFAULT_RENCENTR_ROTATION,
                    ACTION("ProfileRenderEqActionInfoProf"),
                    ACTION("ProfileCaptureEqActionInfoProf"),
                    ACTION("ProfileLightingActionInfoProf")
                })
            },
            {
                "qstream",
                new PROPERTY_PRESETS(new CUSTOM_SETTING[10]
                {
                    CARD_LAYOUT_ORDER(CardLayoutOrder.QSTREAM_DEFAULT_CARD_LAYOUT_ORDER),
                    CAPTURE_EQ(QECommon.EqDefaultPresets.QUANTUM_DEFAULT_CAPTURE_EQ_PRESET),
                    DEFAULT_MIC_NG,
                    DEFAULT_MIC_NR,
                    DEFAULT_MIC_DRC,
                    DEFAULT_LIGHTING_ON,
                    DEFAULT_BRIGHTNESS,
                    LIGHTING(QECommon.LightDefaultPresets.QSTREAM_DEFAULT_LIGHTING_PRESET),
                    DEFAULT_POLAR_PATTERN,
                    VUMETER(VUMeterState.OFF)
                }, new SHARED_SETTING[7]
                {
                    DEFAULT_MIC_STATE,
                    DEFAULT_MIC_VOLUME_STREAM,
                    CAPTURE_EQ_LIST(QECommon.EqDefaultPresets.QUANTUM_DEFAULT_CAPTURE_EQ_PRESETS),
                    LIGHTING_LIST(QECommon.LightDefaultPresets.QSTREAM_DEFAULT_LIGHTING_PRESETS),
                    ACTION("ProfileCaptureEqActionInfoProf"),
                    ACTION("ProfileLightingActionInfoProf"),
                    DEFAULT_VUMETER_FIRST_SWITCH
                })
            },
            {
                "qstreamtalk",
                new PROPERTY_PRESETS(new CUSTOM_SETTING[5]
                {
                    CARD_LAYOUT_ORDER(CardLayoutOrder.QSTREAM_TLAK_DEFAULT_CARD_LAYOUT_ORDER),
                    CAPTURE_EQ(QECommon.EqDefaultPresets.QUANTUM_DEFAULT_CAPTURE_EQ_PRESET),
                    DEFAULT_MIC_NG,
                    DEFAULT_MIC_NR,
                    DEFAULT_MIC_DRC
                }, new SHARED_SETTING[4]
                {
                    DEFAULT_MIC_STATE,
                    DEFAULT_MIC_VOLUME_STREAM,
                    CAPTURE_EQ_LIST(QECommon.EqDefaultPresets.QUANTUM_DEFAULT_CAPTURE_EQ_PRESETS),
                    ACTION("ProfileCaptureEqActionInfoProf")
                })
            },
            {
                "qstreamstudio",
                new PROPERTY_PRESETS(new CUSTOM_SETTING[10]
                {
                    CARD_LAYOUT_ORDER(CardLayoutOrder.QSTREAM_STUDIO_DEFAULT_CARD_LAYOUT_ORDER),
                    CAPTURE_EQ(QECommon.EqDefaultPresets.QUANTUM_DEFAULT_CAPTURE_EQ_PRESET),
                    DEFAULT_MIC_NG,
                    DEFAULT_MIC_NR,
                    DEFAULT_MIC_DRC,
                    DEFAULT_LIGHTING_ON,
                    DEFAULT_BRIGHTNESS,
                    LIGHTING(QECommon.LightDefaultPresets.QSTUDIO_DEFAULT_LIGHTING_PRESET),
                    DEFAULT_POLAR_PATTERN,
                    VUMETER(VUMeterState.ON)
                }, new SHARED_SETTING[7]
                {
                    DEFAULT_MIC_STATE,
                    DEFAULT_MIC_VOLUME_STREAM,
                    DEFAULT_AUDIO_VOICE_BALANCE,
                    CAPTURE_EQ_LIST(QECommon.EqDefaultPresets.QUANTUM_DEFAULT_CAPTURE_EQ_PRESETS),
                    LIGHTING_LIST(QECommon.LightDefaultPresets.QSTUDIO_DEFAULT_LIGHTING_PRESETS),
                    ACTION("ProfileCaptureEqActionInfoProf"),
                    ACTION("ProfileLightingActionInfoProf")
                })
            },
            {
                "qstreamwireless",
                new PROPERTY_PRESETS(new CUSTOM_SETTING[5]
                {
                    CARD_LAYOUT_ORDER(CardLayoutOrder.QSTREAM_WIRELESS_DEFAULT_CARD_LAYOUT_ORDER),
                    DEFAULT_AUTO_POWER_OFF_HIDV2,
                    DEFAULT_SOUND_EFFECT_HIDV2,
                    DEFAULT_BRIGHTNESS_HIDV2,
                    DEFAULT_NOISE_SUPPRESSION_HIDV2
                }, new SHARED_SETTING[4]
                {
                    DEFAULT_MIC_STATE,
                    DEFAULT_MIC_VOLUME,
                    CAPTURE_EQ_LIST(QECommon.EqDefaultPresets.QUANTUM_DEFAULT_CAPTURE_EQ_PRESETS),
                    ACTION("ProfileCaptureEqActionInfoProf")
                })
            },
            {
                "qtws",
                new PROPERTY_PRESETS(new CUSTOM_SETTING[11]
                {
                    CARD_LAYOUT_ORDER(CardLayoutOrder.QTWS_SERIES_DEFAULT_CARD_LAYOUT_ORDER),
                    RENDER_EQ(QECommon.EqDefaultPresets.QTWS_SERIES_DEFAULT_RENDER_EQ_PRESET),
                    DEFAULT_MIC_EQ,
                    DEFAULT_AUTO_POWER_OFF_HIDV1,
                    DEFAULT_HX_SPATIAL_SOUND_TYPE,
                    DEFAULT_HX_HEAD_SIZE,
                    DEFAULT_HX_ROOM_TYPE,
                    DEFAULT_MIC_DRC,
                    DEFAULT_FOOTSTEP_ENABLE,
                    DEFAULT_FOOTSTEP_SELECTED_NAME,
                    DEFAULT_FOOTSTEP_PERCENT
                }, new SHARED_SETTING[5]
                {
                    DEFAULT_MIC_VOLUME,
                    RENDER_EQ_LIST(QECommon.EqDefaultPresets.QTWS_SERIES_DEFAULT_RENDER_EQ_PRESETS),
                    CAPTURE_EQ_LIST(QECommon.EqDefaultPresets.QUANTUM_DEFAULT_CAPTURE_EQ_PRESETS),
                    ACTION("ProfileRenderEqActionInfoProf"),
                    ACTION("ProfileCaptureEqActionInfoProf")
                })
            },
            {
                "qtwscn",
                new PROPERTY_PRESETS(new CUSTOM_SETTING[11]
                {
                    CARD_LAYOUT_ORDER(CardLayoutOrder.QTWS_SERIES_DEFAULT_CARD_LAYOUT_ORDER),
                    RENDER_EQ(QECommon.EqDefaultPresets.QTWS_SERIES_DEFAULT_RENDER_EQ_PRESET),
                    DEFAULT_MIC_EQ,
                    DEFAULT_AUTO_POWER_OFF_HIDV1,
                    DEFAULT_HX_SPATIAL_SOUND_TYPE,
                    DEFAULT_HX_HEAD_SIZE,
                    DEFAULT_HX_ROOM_TYPE,
                    DEFAULT_MIC_DRC,
                    DEFAULT_FOOTSTEP_ENABLE,
                    DEFAULT_FOOTSTEP_SELECTED_NAME,
                    DEFAULT_FOOTSTEP_PERCENT
                }, new SHARED_SETTING[5]
                {
                    DEFAULT_MIC_VOLUME,
                    RENDER_EQ_LIST(QECommon.EqDefaultPresets.QTWS_SERIES_DEFAULT_RENDER_EQ_PRESETS),
                    CAPTURE_EQ_LIST(QECommon.EqDefaultPresets.QUANTUM_DEFAULT_CAPTURE_EQ_PRESETS),
                    ACTION("ProfileRenderEqActionInfoProf"),
                    ACTION("ProfileCaptureEqActionInfoProf")
                })
            },
            {
                "qtwsair",
                new PROPERTY_PRESETS(new CUSTOM_SETTING[11]
                {
                    CARD_LAYOUT_ORDER(CardLayoutOrder.QTWS_SERIES_DEFAULT_CARD_LAYOUT_ORDER),
                    RENDER_EQ(QECommon.EqDefaultPresets.QTWS_SERIES_DEFAULT_RENDER_EQ_PRESET),
                    DEFAULT_MIC_EQ,
                    DEFAULT_AUTO_POWER_OFF_HIDV1,
                    DEFAULT_HX_SPATIAL_SOUND_TYPE,
                    DEFAULT_HX_HEAD_SIZE,
                    DEFAULT_HX_ROOM_TYPE,
                    DEFAULT_MIC_DRC,
                    DEFAULT_FOOTSTEP_ENABLE,
                    DEFAULT_FOOTSTEP_SELECTED_NAME,
                    DEFAULT_FOOTSTEP_PERCENT
                }, new SHARED_SETTING[5]
                {
                    DEFAULT_MIC_VOLUME,
                    RENDER_EQ_LIST(QECommon.EqDefaultPresets.QTWS_SERIES_DEFAULT_RENDER_EQ_PRESETS),
                    CAPTURE_EQ_LIST(QECommon.EqDefaultPresets.QUANTUM_DEFAULT_CAPTURE_EQ_PRESETS),
                    ACTION("ProfileRenderEqActionInfoProf"),
                    ACTION("ProfileCaptureEqActionInfoProf")
                })
            }
        };

        /// <summary>
        /// For each product key, builds the set of Property.Name values in its SharedSettings; a
        /// name repeated within one array appears once. The field must stay below
        /// DEFAULT_PROFILE_DATA_LIST, because static initializers run top to bottom and the table
        /// would otherwise still be null, making ToDictionary throw ArgumentNullException. For
        /// example, the qtws entry yields five names: MicDeviceVolumeProf, RenderEqPresetProf,
        /// CaptureEqPresetProf and its two action names.
        /// </summary>
        public static readonly Dictionary<string, HashSet<string>> DEFAULT_SHERA_NAME_LIST = DEFAULT_PROFILE_DATA_LIST.ToDictionary((KeyValuePair<string, PROPERTY_PRESETS> item) => item.Key, (KeyValuePair<string, PROPERTY_PRESETS> item) => new HashSet<string>(item.Value.SharedSettings.Select((SHARED_SETTING subItem) => subItem.Property.Name)));

        /// <summary>
        /// Maps each preset key to a short array of CUSTOM_SETTING overrides. Every array starts
        /// with a RENDER_EQ entry, and most keys name that render preset after themselves, while
        /// one selects FLAT. Several add a footstep selected name with reset on. One key also sets
        /// mic state, mute and volume, which the product table keeps as shared settings; here they
        /// are plain custom settings with no flags. As in the product table, a repeated key or a
        /// wrong explicit array length fails.
        /// </summary>
        public static readonly SortedList<string, CUSTOM_SETTING[]> PRESET_PROFILE_DATA_LIST = new SortedList<string, CUSTOM_SETTING[]>
        {
            {
                "CS2",
                new CUSTOM_SETTING[2]
                {
                    RENDER_EQ(new QECommon.STRING("CS2")),
                    new CUSTOM_SETTING("AEFootStepSelectedNameProf", "Counter_Strike2",null, true)
                }
            },
            {
                "LOL",
                new CUSTOM_SETTING[1]
                {
                    RENDER_EQ(new QECommon.STRING("LOL"))
                }
            },
            {
                "Dota 2",
                new CUSTOM_SETTING[6]
                {
                    RENDER_EQ(new QECommon.STRING("Dota 2")),
                    new CUSTOM_SETTING("HXSpatialSoundTypeProf", new HX_SPATIAL_SOUND_TYPE { eCur = SpatialSoundType.SPATIAL_SOUND_STATIC }),
                    DEFAULT_HX_HEAD_SIZE,
                    new CUSTOM_SETTING("HXRoomTypeProf", new HX_ROOM_TYPE { eRoomType = RoomType.BALANCED }),
                    new CUSTOM_SETTING("AESpatialSoundTypeProf", new AE_SPATIAL_SOUND_TYPE { eCur = SpatialSoundType.SPATIAL_SOUND_STATIC }),
                    new CUSTOM_SETTING("AERSceneTypeProf", new AE_SCENE_TYPE { eType = RoomType.BALANCED })
                }
            },
            {
                "Fortnite",
                new CUSTOM_SETTING[7]
                {
                    RENDER_EQ(new QECommon.STRING("Fortnite")),
                    new CUSTOM_SETTING("MicrophoneStateProf", (byte)0),
                    new CUSTOM_SETTING("HIDV3MicMuteProf", new HIDV3_STATE(true)),
                    new CUSTOM_SETTING("MicDeviceVolumeProf", 1f),
                    DEFAULT_HX_SPATIAL_SOUND_TYPE,
                    DEFAULT_FOOTSTEP_ENABLE,
                    new CUSTOM_SETTING("AEFootStepSelectedNameProf", "Fortnite", null, true)
                }
            },
            {
                "Valorant",
                new CUSTOM_SETTING[2]
                {
                    RENDER_EQ(new QECommon.STRING("Valorant")),
                    new CUSTOM_SETTING("AEFootStepSelectedNameProf", "VALORANT", null, true)
                }
            },
            {
                "WoW",
                new CUSTOM_SETTING[1]
                {
                    RENDER_EQ(new QECommon.STRING("WoW"))
                }
            },
            {
                "E-Sports Live",
                new CUSTOM_SETTING[2]
                {
                    RENDER_EQ(new QECommon.STRING("FLAT")),
                    new CUSTOM_SETTING("NoiseReductionProf", new NOISEREDUCTION_LEVEL { eValue = NoiseReductionLevel.HIGH })
                }
            },
            {
                "PUBG",
                new CUSTOM_SETTING[2]
                {
                    RENDER_EQ(new QECommon.STRING("PUBG")),
                    new CUSTOM_SETTING("AEFootStepSelectedNameProf", "PUBG_Battlegrounds", null, true)
                }
            },
            {
                "GTA 5",
                new CUSTOM_SETTING[1]
                {
                    RENDER_EQ(new QECommon.STRING("GTA 5"))
                }
            },
            {
                "Apex Legends",
                new CUSTOM_SETTING[2]
                {
                    RENDER_EQ(new QECommon.STRING("Apex Legends")),
                    new CUSTOM_SETTING("AEFootStepSelectedNameProf", "Apex_Legends", null, true)
                }
            },
            {
                "Overwatch 2",
                new CUSTOM_SETTING[2]
                {
                    RENDER_EQ(new QECommon.STRING("Overwatch 2")),
                    new CUSTOM_SETTING("AEFootStepSelectedNameProf", "Overwatch2", null, true)
                }
            },
            {
                "Escape from Tarkov",
                new CUSTOM_SETTING[2]
                {
                    RENDER_EQ(new QECommon.STRING("Escape from Tarkov")),
                    new CUSTOM_SETTING("AEFootStepSelectedNameProf", "Escape_from_Tarkov", null, true)
                }
            }
        };

        /// <summary>
        /// One of the two factories in this class that attaches a Verify callback. It writes
        /// CardLayoutOrderProf; qaux and the base-station entries use the V2 factory instead.
        /// </summary>
        public static CUSTOM_SETTING CARD_LAYOUT_ORDER(QECommon.CARD_INFO[] cards)
        {
            // The cards array becomes the default value that CardLayoutOrderVerify later casts.
            // Verify relies on this value being a CARD_INFO[].
            return new CUSTOM_SETTING("CardLayoutOrderProf", cards, CardLayoutOrderVerify);
        }

        /// <summary>
        /// Same construction and callback as CARD_LAYOUT_ORDER, under the property name
        /// CardLayoutOrderV2Prof, so the two layouts are stored independently.
        /// </summary>
        public static CUSTOM_SETTING CARD_LAYOUT_ORDER_V2(QECommon.CARD_INFO[] cards)
        {
            return new CUSTOM_SETTING("CardLayoutOrderV2Prof", cards, CardLayoutOrderVerify);
        }

        /// <summary>
        /// Accepts a candidate only when it is a CARD_INFO[] of the same length as the default
        /// array. Card identity and order are not compared. Example: with a 6-card default, a
        /// stored 6-card array in any order returns true, a 5-card array returns false, and a null
        /// or a string returns false at the first test.
        /// </summary>
        public static bool CardLayoutOrderVerify(in QECommon.PROPERTY_ITEM defaultValue, in QECommon.PROPERTY_ITEM value)
        {
            // The is test is false for null as well as for any other type, so a missing value is
            // rejected here before any cast.
            if (!(value.Value is QECommon.CARD_INFO[]))
            {
                return false;
            }

            // The default side is cast without a type test. This relies on the setting having been
            // built by one of the two layout factories, whose value is the CARD_INFO[] they were
            // given.
            QECommon.CARD_INFO[] defaultCards = (QECommon.CARD_INFO[])defaultValue.Value;
            QECommon.CARD_INFO[] cards = (QECommon.CARD_INFO[])value.Value;
            // Length is the only property compared; a candidate that passes here is accepted as
            // is.
            if (defaultCards.Length != cards.Length)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Stores a render preset name as RenderCurrentEqProf with no verify and reset off. In the
        /// product table it pairs with RENDER_EQ_LIST, which carries the presets that name refers
        /// to.
        /// </summary>
        public static CUSTOM_SETTING RENDER_EQ(in QECommon.STRING name)
        {
            return new CUSTOM_SETTING("RenderCurrentEqProf", name);
        }

        /// <summary>
        /// Same shape as RENDER_EQ under CaptureCurrentEqProf, the property name DEFAULT_MIC_EQ
        /// also uses.
        /// </summary>
        public static CUSTOM_SETTING CAPTURE_EQ(in QECommon.STRING name)
        {
            return new CUSTOM_SETTING("CaptureCurrentEqProf", name);
        }

        /// <summary>
        /// The EQ and lighting list factories all use restore on, notify on and reset off. They
        /// differ only in property name and element type.
        /// </summary>
        public static SHARED_SETTING RENDER_EQ_LIST(in QECommon.EQUALIZER_PRESET_DATA[] value)
        {
            return new SHARED_SETTING("RenderEqPresetProf", value, null, true, true, false);
        }

        /// <summary>
        /// Builds a name-keyed map of extended EQ data. Entries whose Data.Name is null or empty
        /// are skipped, and the rest are keyed by Data.Name with ExData as the value. Two entries
        /// with the same non-empty name make ToDictionary throw ArgumentException during class
        /// initialization. The setting has restore on and notify off.
        /// </summary>
        public static SHARED_SETTING AIROHA_RENDER_EQ_EX_LIST(in QECommon.EQUALIZER_PRESET_DATA_EX<QECommon.AIROHA_EQ_EX_DATA>[] value)
        {
            // Example: a source array whose names are A, empty and B gives the paired
            // RENDER_EQ_LIST three presets but gives this map only the two keys A and B.
            return new SHARED_SETTING("AirohaExRenderEqExDataProf", value.Where((QECommon.EQUALIZER_PRESET_DATA_EX<QECommon.AIROHA_EQ_EX_DATA> item) => !string.IsNullOrEmpty(item.Data.Name)).ToDictionary((QECommon.EQUALIZER_PRESET_DATA_EX<QECommon.AIROHA_EQ_EX_DATA> item) => item.Data.Name, (QECommon.EQUALIZER_PRESET_DATA_EX<QECommon.AIROHA_EQ_EX_DATA> item) => item.ExData), null, true, false, false);
        }

        /// <summary>
        /// Every CAPTURE_EQ_LIST call in the product table passes
        /// QUANTUM_DEFAULT_CAPTURE_EQ_PRESETS, so all products that list capture presets share one
        /// default set.
        /// </summary>
        public static SHARED_SETTING CAPTURE_EQ_LIST(in QECommon.EQUALIZER_PRESET_DATA[] value)
        {
            return new SHARED_SETTING("CaptureEqPresetProf", value, null, true, true, false);
        }

        /// <summary>
        /// The gesture array is stored as passed, with no verify and reset off. The q360 family
        /// shares one gesture preset, as do the q520 pair, the q650 pair and the q910 family.
        /// </summary>
        public static CUSTOM_SETTING GESTURE(QECommon.GESTURE_CONTROL_ITEM[] items)
        {
            return new CUSTOM_SETTING("GestureControlListProf", items);
        }

        /// <summary>
        /// Stores the current lighting preset name as CurrentLightProf, with reset off. It pairs
        /// with LIGHTING_LIST in each entry that has both.
        /// </summary>
        public static CUSTOM_SETTING LIGHTING(in QECommon.STRING name)
        {
            return new CUSTOM_SETTING("CurrentLightProf", name);
        }

        public static SHARED_SETTING LIGHTING_LIST(in QECommon.LIGHTING_PRESET_DATA[] value)
        {
            return new SHARED_SETTING("LightPresetProf", value, null, true, true, false);
        }

        /// <summary>
        /// Produces the same name and flags as the q950bs entry's inline new
        /// SHARED_SETTING("Lighting2DataListProf", ..., null, true), which relies on the
        /// constructor defaults for notify and reset.
        /// </summary>
        public static SHARED_SETTING LIGHTING2_LIST(in QECommon.LIGHTING2_DATA[] value)
        {
            return new SHARED_SETTING("Lighting2DataListProf", value, null, true, true, false);
        }

        /// <summary>
        /// Creates an empty action list under the given name, with restore on and notify and reset
        /// off. Each product entry that lists a render EQ, capture EQ or lighting preset list also
        /// lists the matching action name.
        /// </summary>
        public static SHARED_SETTING ACTION(string name)
        {
            // Array.Empty returns one cached empty array per element type, so every ACTION setting
            // holds the same instance.
            return new SHARED_SETTING(name, System.Array.Empty<QECommon.PROFILE_ACTION_ITEM_INFO>(), null, true, false, false);
        }

        /// <summary>
        /// Wraps the state in a VUMETER_STATE under VUMeterStateProf, with reset off. qstream
        /// starts it OFF and qstreamstudio starts it ON.
        /// </summary>
        public static CUSTOM_SETTING VUMETER(in QECommon.VUMeterState state)
        {
            return new CUSTOM_SETTING("VUMeterStateProf", new QECommon.VUMETER_STATE { eValue = state });
        }
    }
}
