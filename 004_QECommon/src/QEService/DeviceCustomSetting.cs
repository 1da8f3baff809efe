/*
 * Maps per-device custom settings to and from JSON through System.Text.Json attributes, as a tree
 * of nested classes under one root. Each group of settings is its own nested class, and its leaves
 * are IntValue or StringValue wrappers, or TimestampValueBase<T> subclasses that carry arrays or
 * records. Most groups and leaves are nullable and marked to be skipped when null, so a payload
 * can carry any subset of groups and leave the rest out. The JSON key strings are public
 * constants, so other code can build or read the same keys without repeating literals.
 */
using System.Text.Json.Serialization;

namespace QEService
{
    /// <summary>
    /// Root object of one device's settings document; each property below is one top-level JSON
    /// key, and only DeviceName is written unconditionally.
    /// </summary>
    public class DeviceCustomSetting : ExtData
    {
        /// <summary>
        /// Public key constants used both by the attributes below and by callers that address keys
        /// directly; changing a value renames the JSON key and stops older payloads from matching.
        /// </summary>
        public const string DEVICE_NAME = "name";
        public const string SPATIAL_SOUND = "spatial_sound";
        public const string EQUALIZER = "equalizer";
        public const string MICROPHONE = "microphone";
        public const string LIGHTING_LIST = "lighting";
        public const string AMBIENT_SOUND_CONTROL = "ambient_sound_control";
        public const string POWER = "power";
        public const string GESTURE = "gesture";
        public const string BS_CONTROL = "bs_control";
        public const string OVERLAY_INDICATION = "overlay_indication";
        public const string CARD_LAYOUT = "card_layouts";
        public const string FOOT_STEP = "foot_step";

        /// <summary>
        /// Defaults to an empty string, not null, and has no ignore condition, so the "name" key is
        /// written even when no name was ever set.
        /// </summary>
        [JsonPropertyName(DEVICE_NAME)]
        public string DeviceName { get; set; } = "";

        /// <summary>
        /// WhenWritingNull drops the key from output while the group is null; on reading, a missing
        /// key leaves the property null, so callers must null-check each group before use.
        /// </summary>
        [JsonPropertyName(SPATIAL_SOUND), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public SpatialSoundInfo? SpatialSound { get; set; }

        [JsonPropertyName(EQUALIZER), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public EqInfo? Equalizer { get; set; }

        [JsonPropertyName(MICROPHONE), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public MicrophoneInfo? Microphone { get; set; }

        /// <summary>
        /// The constant is named LIGHTING_LIST but its key is "lighting", and the property holds a
        /// single LightingInfo object rather than a list.
        /// </summary>
        [JsonPropertyName(LIGHTING_LIST), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public LightingInfo? Lighting { get; set; }

        [JsonPropertyName(AMBIENT_SOUND_CONTROL), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public AmbientSoundControlInfo? ASCInfo { get; set; }

        [JsonPropertyName(POWER), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public PowerInfo? PowerStatus { get; set; }

        [JsonPropertyName(GESTURE), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public GestureInfo? GestureInfos { get; set; }

        [JsonPropertyName(BS_CONTROL), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public BSControlInfo? BSControlInfos { get; set; }

        [JsonPropertyName(OVERLAY_INDICATION), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public OverlayIndicationInfo? OverlayIndication { get; set; }

        [JsonPropertyName(CARD_LAYOUT), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public CardLayoutInfo? CardLayoutInfos { get; set; }

        [JsonPropertyName(FOOT_STEP), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public FootStepInfo? FootStep { get; set; }

        // Classes

        public class SpatialSoundInfo : ExtData
        {
            /// <summary>
            /// These key names are scoped to this class, so the same STATUS name in other nested
            /// classes does not clash even though the strings match.
            /// </summary>
            public const string STATUS = "status";
            public const string ROOM_SIZE = "room_size";
            public const string HEAD_DIAMETER = "head_diameter";

            [JsonPropertyName(STATUS), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
            public IntValue? Status { get; set; }

            [JsonPropertyName(ROOM_SIZE), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
            public IntValue? RoomSize { get; set; }

            [JsonPropertyName(HEAD_DIAMETER), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
            public IntValue? HeadDiameter { get; set; }
        }

        /// <summary>
        /// Unlike most leaves, Selected is non-nullable and starts as a fresh StringValue, so a
        /// deserialized EqInfo keeps that default when "selected_id" is absent, and it is written
        /// unless code sets it to null.
        /// </summary>
        public class EqInfo : ExtData
        {
            public const string SELECTED = "selected_id";

            [JsonPropertyName(SELECTED), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
            public StringValue Selected { get; set; } = new StringValue();
        }

        public class MicrophoneInfo : ExtData
        {
            public const string DYNAMIC_RANGE_CONTROL = "dynamic_range_control";
            public const string NOISE_GATE = "noise_gate";
            public const string NOISE_REDUCTION = "noise_reduction";
            public const string POLAR_PATTERN = "polar_pattern";
            public const string NOISE_SUPPRESSION = "noise_suppression";
            public const string SOUND_EFFECT = "sound_effect";
            /// <summary>
            /// The microphone equalizer sits inside the microphone group, so its key
            /// "microphone_equalizer" appears under "microphone" and not at the root.
            /// </summary>
            public const string MICROPHONE_EQUALIZER = "microphone_equalizer";

            /// <summary>
            /// DRC, NG and NR map to the dynamic range control, noise gate and noise reduction keys
            /// named in the constants above.
            /// </summary>
            [JsonPropertyName(DYNAMIC_RANGE_CONTROL), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
            public IntValue? DRC { get; set; }

            [JsonPropertyName(NOISE_GATE), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
            public IntValue? NG { get; set; }

            [JsonPropertyName(NOISE_REDUCTION), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
            public IntValue? NR { get; set; }

            [JsonPropertyName(POLAR_PATTERN), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
            public IntValue? PolarPattern { get; set; }

            [JsonPropertyName(NOISE_SUPPRESSION), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
            public IntValue? NoiseSuppression { get; set; }

            [JsonPropertyName(SOUND_EFFECT), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
            public IntValue? SoundEffect { get; set; }

            [JsonPropertyName(MICROPHONE_EQUALIZER), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
            public MicrophoneEqInfo? MicrophoneEqualizer { get; set; }

            /// <summary>
            /// Same shape and same "selected_id" key as EqInfo, but a separate type, so changes to
            /// one do not carry over to the other.
            /// </summary>
            public class MicrophoneEqInfo : ExtData
            {
                public const string SELECTED = "selected_id";

                [JsonPropertyName(SELECTED), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
                public StringValue Selected { get; set; } = new StringValue();
            }
        }

        public class LightingInfo : ExtData
        {
            public const string STATUS = "status";
            public const string SELECTED = "selected_id";
            public const string BRIGHTNESS = "brightness";
            public const string VUMETER = "vumeter";

            [JsonPropertyName(STATUS), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
            public IntValue? Status { get; set; }

            [JsonPropertyName(SELECTED), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
            public StringValue? Selected { get; set; }

            [JsonPropertyName(BRIGHTNESS), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
            public IntValue? Brightness { get; set; }

            [JsonPropertyName(VUMETER), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
            public IntValue? VUmeter { get; set; }

            /// <summary>
            /// This key is a literal instead of a constant like its siblings, so searches for the
            /// key constants will not find it.
            /// </summary>
            [JsonPropertyName("info2_selected"), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
            public Light2SelectedInfo? Light2Selected { get; set; }

            /// <summary>
            /// The payload type is an array of Info records, so one setting holds several
            /// group/effect pairs at once, for example
            /// [{"group":0,"effect":2},{"group":1,"effect":5}].
            /// </summary>
            public class Light2SelectedInfo : TimestampValueBase<Light2SelectedInfo.Info[]>
            {
                public class Info : ExtData
                {
                    /// <summary>
                    /// Group and Effect are plain ints with no ignore condition, so both are always
                    /// written, with 0 when unset.
                    /// </summary>
                    [JsonPropertyName("group")]
                    public int Group { get; set; }

                    [JsonPropertyName("effect")]
                    public int Effect { get; set; }
                }
            }
        }
        /// <summary>
        /// Status is non-nullable with no ignore condition, so whenever this group is present its
        /// "status" key is written, using a default IntValue if none was assigned.
        /// </summary>
        public class AmbientSoundControlInfo : ExtData
        {
            public const string STATUS = "status";

            [JsonPropertyName(STATUS)]
            public IntValue Status { get; set; } = new IntValue();
        }

        public class PowerInfo : ExtData
        {
            /// <summary>
            /// The property name AutoPowerOff differs from its key "auto_power_off_level"; the key
            /// is the only thing that must match stored JSON.
            /// </summary>
            [JsonPropertyName("auto_power_off_level")]
            public IntValue AutoPowerOff { get; set; } = new IntValue();
        }

        /// <summary>
        /// Does not derive from ExtData, unlike most types here; it is the macro payload nested
        /// inside BSControlFeatureInfo.Content.
        /// </summary>
        public class BSControlContentInfo
        {
            [JsonPropertyName("type")]
            public QECommon.MacroType Type { get; set; }

            [JsonPropertyName("action_info")]
            public QECommon.MACRO_ACTION ActionInfo { get; set; }

            /// <summary>
            /// Defaults to string.Empty, so a missing "display_name" on reading leaves an empty
            /// string rather than null.
            /// </summary>
            [JsonPropertyName("display_name")]
            public string DisplayName { get; set; } = string.Empty;
        }

        /// <summary>
        /// Explicit numbers fix each member's value, so reordering members does not renumber them;
        /// ints outside 0 to 13 cast to this enum produce unnamed values.
        /// </summary>
        public enum ProfileGestureActionType
        {
            UNDEFINE = 0,
            DIAL1 = 1,
            DIAL2 = 2,
            BUTTON_SHORT_PRESS_1 = 3,
            BUTTON_LONG_PRESS_1 = 4,
            BUTTON_DOUBLE_CLICK_1 = 5,
            BUTTON_SHORT_PRESS_2 = 6,
            BUTTON_LONG_PRESS_2 = 7,
            BUTTON_DOUBLE_CLICK_2 = 8,
            BASE_STATION_ROTATE = 9,
            BASE_STATION_SHORT_PRESS = 10,
            BASE_STATION_LONG_PRESS = 11,
            BASE_STATION_ROTATE_PRESS = 12,
            BASE_STATION_SEQUENTIAL = 13,
        }
        /// <summary>
        /// Values are assigned by hand and 7 to 9 are skipped, so the dial effects end at 6 and the
        /// button effects start at 10.
        /// </summary>
        public enum ProfileGestureEffectType
        {
            NONE = 0,
            DIAL_GAME_CHAT_BALANCE = 1,
            DIAL_VOLUME = 2,
            DIAL_EQ_PRESET_SELECTION = 3,
            DIAL_MICROPHONE_VOLUME = 4,
            DIAL_CHANGE_VOLUME_EFFECT = 5,
            DIAL_CHANGE_SIDETONE = 6,

            BUTTON_MICROPHONE = 10,
            BUTTON_AMBIENT_LED = 11,
            BUTTON_SPATIAL_SOUND = 12,
            BUTTON_ANC_AA_OFF = 13,
            BUTTON_SEQUENTUAL_FEATURES = 14,
            BUTTON_MACRO = 15,
            BUTTON_RECENTER = 16,

            /// <summary>
            /// Members from 17 onward continue the same number range, so each integer maps to
            /// exactly one member across all groups.
            /// </summary>
            ANC_STATUS = 17,
            AA_STATUS = 18,
            ANC_AMBIENT_OFF = 19,
            ANC_OFF = 20,
            ANC_AMBIENT = 21,
            AMBIENT_OFF = 22,

            VOLUME_CONTROL = 23,
            PLAY_BACK = 24,
            PLAY_BACK_VAC = 25,
        }


        /// <summary>
        /// Settings starts as a fresh Setting and has no ignore condition, so a present gesture
        /// group always writes a "settings" key.
        /// </summary>
        public class GestureInfo : ExtData
        {
            [JsonPropertyName("settings")]
            public Setting Settings { get; set; } = new Setting();

            public class Setting : TimestampValueBase<Setting.Info[]>
            {
                public class Info : ExtData
                {
                    /// <summary>
                    /// Action and Effect are stored as plain ints, so the JSON carries raw numbers
                    /// and nothing in this file ties them to the gesture enums above.
                    /// </summary>
                    [JsonPropertyName("action")]
                    public int Action { get; set; }

                    [JsonPropertyName("effect")]
                    public int Effect { get; set; }
                }
            }
        }

        /// <summary>
        /// Groups the base station control entries; every member is nullable and skipped when null,
        /// so a payload may update just one of them.
        /// </summary>
        public class BSControlInfo
        {
            public const string BS_CONTROL_MODE = "bs_control_mode";
            public const string BS_CONTROL_PRESS = "bs_control_press";
            public const string BS_CONTROL_SHORT_PRESS = "bs_control_short_press";
            public const string BS_CONTROL_LONG_PRESS = "bs_control_long_press";
            public const string BS_CONTROL_ROTATE = "bs_control_rotate";
            /// <summary>
            /// The constant is named PRESS_ROTATE but its key string is "bs_control_rotate_press";
            /// the string is what must match stored JSON.
            /// </summary>
            public const string BS_CONTROL_PRESS_ROTATE = "bs_control_rotate_press";
            public const string BS_CONTROL_MACRO_SELECTION = "bs_control_macro_selection";
            public const string BS_CONTROL_RADIAL_ITEAMS = "bs_control_radial_items";

            [JsonPropertyName(BS_CONTROL_MODE), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
            public IntValue? BSControlMode { get; set; }

            [JsonPropertyName(BS_CONTROL_PRESS), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
            public BSControlItemInfo? BSControlPress { get; set; }

            [JsonPropertyName(BS_CONTROL_SHORT_PRESS), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
            public BSControlItemInfo? BSControlShortPress { get; set; }

            [JsonPropertyName(BS_CONTROL_LONG_PRESS), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
            public BSControlItemInfo? BSControlLongPress { get; set; }

            [JsonPropertyName(BS_CONTROL_ROTATE), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
            public BSControlItemInfo? BSControlRotate { get; set; }

            [JsonPropertyName(BS_CONTROL_PRESS_ROTATE), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
            public BSControlItemInfo? BSControlPressRotate { get; set; }

            [JsonPropertyName(BS_CONTROL_MACRO_SELECTION), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
            public StringValue? BSControlMacroSelection { get; set; }

            [JsonPropertyName(BS_CONTROL_RADIAL_ITEAMS), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
            public BSRadialItemsInfo? BSControlRadialItems { get; set; }

            /// <summary>
            /// Each control slot holds one Info record, not an array, wrapped by TimestampValueBase
            /// with Info as its payload type.
            /// </summary>
            public class BSControlItemInfo : TimestampValueBase<BSControlItemInfo.Info>
            {
                public class Info : ExtData
                {
                    [JsonPropertyName("enable")]
                    public int Enable;

                    /// <summary>
                    /// The feature object is written under the key "provider_type", and the same
                    /// key then appears again as an int inside that object, for example
                    /// {"provider_type":{"provider_type":1,"feature_id":3,...}}.
                    /// </summary>
                    [JsonPropertyName("provider_type")]
                    public BSControlFeatureInfo FeatureInfo { get; set; } = new BSControlFeatureInfo();
                }
            }
            /// <summary>
            /// Plain class with no ExtData base; it is reused both for a single slot's feature and
            /// as the element type of the radial item array.
            /// </summary>
            public class BSControlFeatureInfo
            {
                [JsonPropertyName("provider_type")]
                public int ProviderType { get; set; }

                [JsonPropertyName("feature_id")]
                public int FeatureID { get; set; }

                /// <summary>
                /// Content starts as a new BSControlContentInfo, so reading a feature without
                /// "content" still yields a non-null object with an empty DisplayName.
                /// </summary>
                [JsonPropertyName("content")]
                public BSControlContentInfo Content { get; set; } = new BSControlContentInfo();
            }
            /// <summary>
            /// Has no members of its own; everything comes from TimestampValueBase with an array of
            /// BSControlFeatureInfo, one per radial item.
            /// </summary>
            public class BSRadialItemsInfo : TimestampValueBase<BSControlFeatureInfo[]>
            {

            }
        }

        /// <summary>
        /// All five overlay values are separate nullable IntValue leaves, so each can be sent or
        /// omitted independently of the others.
        /// </summary>
        public class OverlayIndicationInfo : ExtData
        {
            public const string STATUS = "status";
            public const string SIZE = "size";
            public const string BACKGROUND_OPACITY = "background_opacity";
            public const string SUSTAIN_DURATION = "sustain_duration";
            public const string POSITION = "position";

            [JsonPropertyName(STATUS), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
            public IntValue? Status { get; set; }

            [JsonPropertyName(SIZE), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
            public IntValue? Size { get; set; }

            [JsonPropertyName(BACKGROUND_OPACITY), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
            public IntValue? BackgroundOpacity { get; set; }

            [JsonPropertyName(SUSTAIN_DURATION), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
            public IntValue? SustainDuration { get; set; }

            [JsonPropertyName(POSITION), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
            public IntValue? Position { get; set; }
        }

        /// <summary>
        /// Shares the "settings" key and array shape with GestureInfo, but its records carry
        /// placement fields instead of action and effect pairs.
        /// </summary>
        public class CardLayoutInfo : ExtData
        {
            [JsonPropertyName("settings")]
            public Setting Settings { get; set; } = new Setting();

            public class Setting : TimestampValueBase<Setting.Info[]>
            {
                /// <summary>
                /// Each record places one card on a grid; for example Row 1, Column 2, Width 2,
                /// Height 1 describes a card two cells wide in the second row, going by these key
                /// names alone.
                /// </summary>
                public class Info : ExtData
                {
                    public const string TYPE = "type";
                    public const string ROW = "row";
                    public const string COLUMN = "column";
                    public const string WIDTH = "width";
                    public const string HEIGHT = "height";

                    /// <summary>
                    /// These five ints have no ignore condition, so every one is written for each
                    /// card, with 0 when unset.
                    /// </summary>
                    [JsonPropertyName(TYPE)]
                    public int Type { get; set; }

                    [JsonPropertyName(ROW)]
                    public int Row { get; set; }

                    [JsonPropertyName(COLUMN)]
                    public int Column { get; set; }

                    [JsonPropertyName(WIDTH)]
                    public int Width { get; set; }

                    [JsonPropertyName(HEIGHT)]
                    public int Height { get; set; }
                }
            }
        }

        /// <summary>
        /// Three independent nullable leaves; Enabled is read from and written to the key "enable",
        /// not "enabled".
        /// </summary>
        public class FootStepInfo : ExtData
        {
            /// <summary>
            /// This NAME shares the string "name" with DEVICE_NAME on the root, but it is read only
            /// inside the "foot_step" object, so the two do not collide.
            /// </summary>
            public const string NAME = "name";
            public const string ENABLE = "enable";
            public const string PERCENT = "percent";

            [JsonPropertyName(NAME), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
            public StringValue? Name { get; set; }

            [JsonPropertyName(ENABLE), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
            public IntValue? Enabled { get; set; }

            [JsonPropertyName(PERCENT), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
            public IntValue? Percent { get; set; }
        }
    }
}
