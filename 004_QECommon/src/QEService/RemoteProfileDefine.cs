/*
 * Defines the JSON data classes for a remote profile document read and written with
 * System.Text.Json: a RemoteProfileInfo root that holds the selected profile, device-wide shared
 * settings (EQ, microphone EQ, lighting, aux), user profiles and macros. Most classes derive from
 * ExtData, so JSON members they do not declare are kept on read and written back out.
 * TimestampValueBase pairs a value with its own modify_timestamp, which is the unit
 * CustomProfileInfo.SyncConfig merges by, newest wins. EQInfo, LightSettings and CustomProfileInfo
 * expose their id, name and timestamps through plain ISyncRawData accessors.
 */
using QECommon;
using System.Collections.Generic;
using System.Text.Json.Serialization;
using System.IO.Compression;
using System;

namespace QEService
{
    /// <summary>
    /// With [JsonExtensionData], any JSON property with no matching declared property lands in this
    /// dictionary on read and is emitted again on write. The empty initializer means a new instance
    /// has an empty dictionary rather than null.
    /// </summary>
    public class ExtData
    {
        [JsonExtensionData]
        public Dictionary<string, Object> ExtensionData { get; set; } = new();
    }

    /// <summary>
    /// Wraps one value with its own modify_timestamp, so two copies of a field can be compared by
    /// age on their own.
    /// </summary>
    public abstract class TimestampValueBase<T> : ExtData
    {
        [JsonPropertyName("modify_timestamp")]
        public long LastUpdateTime { get; set; }

        /// <summary>
        /// Zero means "use the current local time". SetLastUpdateTime(0) stores
        /// UtilTime.GetLoaclTime(), while SetLastUpdateTime(1700) stores 1700 unchanged. No other
        /// value is treated specially.
        /// </summary>
        public void SetLastUpdateTime(long timestamp)
        {
            if (timestamp == 0)
            {
                LastUpdateTime = UtilTime.GetLoaclTime();
            }
            else
            {
                LastUpdateTime = timestamp;
            }
        }

        /// <summary>
        /// For an unconstrained T, T? on a value type is just T. So IntValue.Value is a plain int
        /// defaulting to 0, and only reference types such as string can hold null here.
        /// </summary>
        [JsonPropertyName("value")]
        public T? Value { get; set; }
    }

    public sealed class IntValue : TimestampValueBase<int>
    {
    }

    /// <summary>
    /// The constructor sets Value to an empty string, so a new instance reads as "" rather than
    /// null. A JSON null for "value" still overwrites it.
    /// </summary>
    public sealed class StringValue : TimestampValueBase<string>
    {
        public StringValue()
        {
            Value = "";
        }
    }

    /// <summary>
    /// Remote profile information
    /// </summary>
    public class RemoteProfileInfo : ExtData
    {
        /// <summary>
        /// Held and written as an opaque string, with no parsing here. It is left out of the output
        /// when null.
        /// </summary>
        [JsonPropertyName("macro_info")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public string? MacroInfoCompressed { get; set; }

        /// <summary>
        /// User Defined Macros
        /// </summary>
        [JsonPropertyName("macro_tree_node_list")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public MacroTreeNodeList? MacroTreeNodes { get; set; }

        /// <summary>
        /// Defaults to an empty string, so it is written as "" when never set.
        /// </summary>
        [JsonPropertyName("customer_id")]
        public string CustomerID { get; set; } = "";

        /// <summary>
        /// Uses the same modify_timestamp key as the nested types, but here it is the timestamp of
        /// the whole document.
        /// </summary>
        [JsonPropertyName("modify_timestamp")]
        public long LastSyncTime { get; set; }

        /// <summary>
        /// Omitted from the JSON when null, so a document without "platform" round-trips without
        /// gaining one.
        /// </summary>
        [JsonPropertyName("platform")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public string? Platform { get; set; }

        /// <summary>
        /// Current profile index that user is using in this device.
        /// Only for web controller.
        /// </summary>
        [JsonPropertyName("selected_profile_id")]
        public StringValue SelectedProfile { get; set; } = new();

        /// <summary>
        /// Record current device settings that can be share on any profile.
        /// </summary>
        [JsonPropertyName("device_settings")]
        public DeviceSharedSetting[] DeviceSettings { get; set; } = Array.Empty<DeviceSharedSetting>();

        /// <summary>
        /// User defined profile list
        /// </summary>
        [JsonPropertyName("profiles")]
        public CustomProfileInfo[] ProfileList { get; set; } = Array.Empty<CustomProfileInfo>();
    }

    #region Macro Define
    /// <summary>
    /// Holds the macro definitions under "macro_items".
    /// </summary>
    public class MacroInfo : ExtData
    {
        [JsonPropertyName("macro_items")]
        public Macro MacroItems { get; set; } = new();

        /// <summary>
        /// A single modify_timestamp covers the whole Info array rather than each macro. Value is
        /// not initialized here, so it stays null until JSON or code sets it.
        /// </summary>
        public class Macro : TimestampValueBase<Macro.Info[]>
        {
            public class Info : ExtData
            {
                [JsonPropertyName("name")]
                public string Name { get; set; } = string.Empty;

                // App use this name to show for macro item.
                [JsonPropertyName("display_name")]
                [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
                public string DisplayName { get; set; } = string.Empty;

                [JsonPropertyName("type")]
                public int Type { get; set; }

                /// <summary>
                /// Stored as an int, not a bool, so the JSON keeps whatever integer the source
                /// wrote.
                /// </summary>
                [JsonPropertyName("is_loop")]
                public int IsLoop { get; set; }

                /// <summary>
                /// These nullable ints are omitted on write when null, so a macro that never had
                /// the field is written without it.
                /// </summary>
                [JsonPropertyName("is_standard_delays")]
                [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
                public int? IsStandardDelays { get; set; }

                [JsonPropertyName("standard_delays")]
                [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
                public int? StandardDelays { get; set; }

                /// <summary>
                /// Holds the macro's ordered actions and starts as an empty list.
                /// </summary>
                [JsonPropertyName("action_list")]
                public List<MacroAction> ActionList { get; set; } = new();
            }
        }
    }

    /// <summary>
    /// One recursive node type serves both folders and leaves; IsFolder tells them apart. A new
    /// node has an empty ChildList and empty strings for its text fields.
    /// </summary>
    public class MacroTreeNode : ExtData
    {
        [JsonPropertyName("id")]
        public string Id { get; set; } = string.Empty;

        [JsonPropertyName("name")]
        public string Name { get; set; } = string.Empty;

        [JsonPropertyName("icon_path")]
        public string IconPath { get; set; } = string.Empty;

        [JsonPropertyName("is_folder")]
        public bool IsFolder { get; set; }

        [JsonPropertyName("child_list")]
        public List<MacroTreeNode> ChildList { get; set; } = new();

    }

    /// <summary>
    /// The constructor sets Value to an empty array, so a new list holds no nodes rather than null.
    /// </summary>
    public sealed class MacroTreeNodeList : TimestampValueBase<MacroTreeNode[]>
    {
        public MacroTreeNodeList()
        {
            Value = Array.Empty<MacroTreeNode>();
        }
    }
    #endregion

    /// <summary>
    /// Unlike its neighbours, this does not derive from ExtData. Unknown JSON properties on an
    /// action are skipped on read and are not written back.
    /// </summary>
    public class MacroAction
    {
        [JsonPropertyName("action_type")]
        public int Type { get; set; }

        [JsonPropertyName("string_value")]
        public string StringValue { get; set; } = string.Empty;

        [JsonPropertyName("int_value")]
        public int IntValue { get; set; }
    }

    public class DeviceSharedSetting : ExtData
    {
        /// <summary>
        /// These constants equal the JsonPropertyName strings of the members below, so callers can
        /// name a shared-setting category by its JSON key.
        /// </summary>
        public const string DEVICE_NAME = "name";
        public const string RENDER_EQ = "equalizer";
        public const string MICROPHONE_EQ = "microphone_equalizer";
        public const string LIGHTING = "lighting";
        public const string AUX_SETTING = "aux_setting";

        [JsonPropertyName("name")]
        public string DeviceName { get; set; } = "";

        // device driver setting value on EQ category
        [JsonPropertyName("equalizer")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public EQSettings? Equalizer { get; set; }

        [JsonPropertyName("microphone_equalizer")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public EQSettings? MicrophoneEqualizer { get; set; }


        // device local setting value on Lighting category
        [JsonPropertyName("lighting")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public LightingInfo? Lighting { get; set; }

        // device local setting value
        [JsonPropertyName("aux_setting")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public AuxSettingInfo? AuxSettingInfos { get; set; }


        #region EQ Define
        /// <summary>
        /// Holds a device's equalizer presets under "settings"; an empty array means none.
        /// </summary>
        public class EQSettings : ExtData
        {
            /// <summary>
            /// Each preset carries its own id, name, creation time and modify_timestamp, returned
            /// unchanged by the ISyncRawData accessors below.
            /// </summary>
            public class EQInfo : ExtData, ISyncRawData
            {
                public class BandInfo : ExtData
                {
                    [JsonPropertyName("frequency")]
                    public float Frequency { get; set; }

                    [JsonPropertyName("type")]
                    public int Type { get; set; }

                    [JsonPropertyName("q")]
                    public float Q { get; set; }

                    [JsonPropertyName("gain")]
                    public float Gain { get; set; }
                }

                [JsonPropertyName("created_time")]
                public long CreatedTime { get; set; }

                [JsonPropertyName("modify_timestamp")]
                public long LastUpdateTime { get; set; }

                [JsonPropertyName("id")]
                public string ID { get; set; } = "";

                [JsonPropertyName("name")]
                public string Name { get; set; } = "";

                [JsonPropertyName("category_id")]
                public int CategoryID { get; set; }

                [JsonPropertyName("left_gain")]
                [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
                public float? LeftGain { get; set; }

                [JsonPropertyName("right_gain")]
                [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
                public float? RightGain { get; set; }

                [JsonPropertyName("calibration")]
                [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
                public float? Calibration { get; set; }

                [JsonPropertyName("sample_rate")]
                [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
                public float? SampleRate { get; set; }

                /// <summary>
                /// Holds the preset's filter bands and starts as an empty array.
                /// </summary>
                [JsonPropertyName("bands")]
                public BandInfo[] Bands { get; set; } = Array.Empty<BandInfo>();

                public string GetID()
                {
                    return ID;
                }

                /// <summary>
                /// Overwrites the id without any check, so an empty or duplicate id is accepted.
                /// </summary>
                public void SetID(string id)
                {
                    ID = id;
                }

                public string GetName()
                {
                    return Name;
                }

                public long GetCreatedTime()
                {
                    return CreatedTime;
                }

                public long GetLastUpdateTime()
                {
                    return LastUpdateTime;
                }
            }

            [JsonPropertyName("settings")]
            public EQInfo[] EqualizerList { get; set; } = Array.Empty<EQInfo>();
        }
        #endregion


        #region Lighting Define
        public class LightingInfo : ExtData
        {
            /// <summary>
            /// ID and Name are nullable here, unlike in EQInfo, so GetID and GetName check them
            /// before returning.
            /// </summary>
            public class LightSettings : ExtData, ISyncRawData
            {
                /// <summary>
                /// Light1.0 feature define parameters
                /// </summary>
                public class Light2Info : ExtData
                {
                    [JsonPropertyName("group")]
                    public int Group { get; set; }

                    [JsonPropertyName("state")]
                    public int State { get; set; }

                    [JsonPropertyName("effect")]
                    public int Effect { get; set; }

                    [JsonPropertyName("brightness")]
                    public int Brightness { get; set; }

                    [JsonPropertyName("speed")]
                    public int Speed { get; set; }

                    /// <summary>
                    /// Kept as a raw unsigned integer; nothing here splits it into channels.
                    /// </summary>
                    [JsonPropertyName("color")]
                    public uint Color { get; set; }
                }

                /// <summary>
                /// Light2.0 feature define parameters
                /// </summary>
                public class GROUP_INFO : ExtData
                {
                    /// <summary>
                    /// The nested key-frame type of a lighting group; a group with no frames holds
                    /// an empty array.
                    /// </summary>
                    public class KEY_FRAME : ExtData
                    {
                        [JsonPropertyName("color")]
                        public uint Color { get; set; }

                        [JsonPropertyName("effect")]
                        public int Effect { get; set; }

                        [JsonPropertyName("start_segment")]
                        public int StartSegment { get; set; }
                    }

                    [JsonPropertyName("group")]
                    public int Group { get; set; }

                    [JsonPropertyName("speed")]
                    public int Speed { get; set; }

                    [JsonPropertyName("key_frames")]
                    public KEY_FRAME[] KeyFrames { get; set; } = Array.Empty<KEY_FRAME>();
                }

                [JsonPropertyName("created_time")]
                public long CreatedTime { get; set; }

                [JsonPropertyName("modify_timestamp")]
                public long LastUpdateTime { get; set; }

                [JsonPropertyName("id")]
                [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
                public string? ID { get; set; }

                [JsonPropertyName("name")]
                [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
                public string? Name { get; set; }

                [JsonPropertyName("sync_all_lights")]
                [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
                public int? SyncAllLights { get; set; }

                [JsonPropertyName("info2")]
                [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
                public Light2Info? Info2 { get; set; }

                /// <summary>
                /// Left out of the JSON when null, so settings that use only Info2 write no
                /// "groups" member.
                /// </summary>
                [JsonPropertyName("groups")]
                [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
                public GROUP_INFO[]? Groups { get; set; }

                public string GetID()
                {
                    // Verifies that ID is set before returning it, because the property is
                    // nullable while the method returns a non-null string.
                    QEDebug.QE.Verify(ID != null);
                    return ID;
                }

                public void SetID(string id)
                {
                    ID = id;
                }

                public string GetName()
                {
                    // Verifies that Name is set before returning it, for the same reason as GetID.
                    QEDebug.QE.Verify(Name != null);
                    return Name;
                }

                public long GetCreatedTime()
                {
                    return CreatedTime;
                }

                public long GetLastUpdateTime()
                {
                    return LastUpdateTime;
                }
            }

            /// <summary>
            /// It starts as an empty array, so the null condition only omits it once code sets it
            /// to null; otherwise "settings": [] is written.
            /// </summary>
            [JsonPropertyName("settings")]
            [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
            public LightSettings[] LightingList { get; set; } = Array.Empty<LightSettings>();
        }
        #endregion

        #region AuxSetting Define
        /// <summary>
        /// Wraps a single Info with one modify_timestamp. Value is not initialized and stays null
        /// until set.
        /// </summary>
        public class AuxSettingInfo : TimestampValueBase<AuxSettingInfo.Info>
        {
            public class Info : ExtData
            {
                [JsonPropertyName("bind_status")]
                public int BindStatus { get; set; }

                [JsonPropertyName("color_id")]
                public int ColorId { get; set; }

                [JsonPropertyName("type")]
                public int Type { get; set; }

            }
        }
        #endregion
    }

    /// <summary>
    /// A user profile. Its name and colour each carry their own timestamp so SyncConfig can merge
    /// them separately, and its per-device settings travel as one array.
    /// </summary>
    public class CustomProfileInfo : ExtData, ISyncRawData
    {
        /// <summary>
        /// Colour value with its own timestamp; Value is a uint that defaults to 0.
        /// </summary>
        public sealed class ColorInfos : TimestampValueBase<uint>
        {
        }

        [JsonPropertyName("id")]
        public string ID { get; set; } = "";

        /// <summary>
        /// Record copy from which source profile ID
        /// </summary>
        [JsonPropertyName("source_id")]
        public string SourceID { get; set; } = "";

        [JsonPropertyName("created_time")]
        public long CreatedTime { get; set; }

        /// <summary>
        /// Record this profile last time modify
        /// </summary>
        [JsonPropertyName("modify_timestamp")]
        public long LastUpdateTime { get; set; }

        /// <summary>
        /// Record user set profile name.
        /// </summary>
        [JsonPropertyName("name")]
        public StringValue NameInfo { get; set; } = new();

        /// <summary>
        /// Color information
        /// </summary>
        [JsonPropertyName("color")]
        public ColorInfos ColorInfo { get; set; } = new();

        /// <summary>
        /// Record some profile features setting value on each device
        /// </summary>
        [JsonPropertyName("device_settings")]
        public DeviceCustomSetting[] DeviceSettings { get; set; } = Array.Empty<DeviceCustomSetting>();

        /// <summary>
        /// Each ISyncRawData accessor here returns or sets its field directly; GetName reads the
        /// value inside NameInfo, which is "" on a new instance.
        /// </summary>
        public string GetID()
        {
            return ID;
        }

        public void SetID(string id)
        {
            ID = id;
        }

        public string GetName()
        {
            return NameInfo.Value;
        }

        public long GetCreatedTime()
        {
            return CreatedTime;
        }

        public long GetLastUpdateTime()
        {
            return LastUpdateTime;
        }

        /// <summary>
        /// For any merge type other than LOCAL, this replaces DeviceSettings with the remote array.
        /// Arrays are reference types, so both objects then share one array instance. ID, name,
        /// colour and timestamps are left untouched, and LOCAL does nothing.
        /// </summary>
        public void CopyConfig(ISyncRawData remoteRawData, SyncProfileMergeType type)
        {
            if (type != SyncProfileMergeType.LOCAL)
            {
                // Verifies the remote object is a CustomProfileInfo. If it is not, the cast on the
                // next line throws InvalidCastException.
                QEDebug.QE.Verify(remoteRawData is CustomProfileInfo);
                var newProfileInfo = (CustomProfileInfo)remoteRawData;
                this.DeviceSettings = newProfileInfo.DeviceSettings;
            }
        }

        /// <summary>
        /// A two-way merge that also writes into remoteRawData, so after the call the name and
        /// colour are equal on both objects. DeviceSettings is left untouched here.
        /// </summary>
        public void SyncConfig(ISyncRawData remoteRawData)
        {
            QEDebug.QE.Verify(remoteRawData is CustomProfileInfo);
            var newProfileInfo = (CustomProfileInfo)remoteRawData;

            // if compare last update time and set remote last update time for less timestamp
            if (newProfileInfo.NameInfo.LastUpdateTime > NameInfo.LastUpdateTime)
            {
                // The newer remote name wins. For a local "A" at 100 and a remote "B" at 200,
                // local becomes "B" at 200.
                NameInfo.LastUpdateTime = newProfileInfo.NameInfo.LastUpdateTime;
                NameInfo.Value = newProfileInfo.NameInfo.Value;
            }
            else
            {
                // Otherwise the local value is pushed to the remote, and equal timestamps also
                // count as local wins. Local "A" at 150 against remote "B" at 150 leaves both as
                // "A" at 150.
                newProfileInfo.NameInfo.LastUpdateTime = NameInfo.LastUpdateTime;
                newProfileInfo.NameInfo.Value = NameInfo.Value;
            }

            // if compare last update time and set remote last update time for less timestamp
            if (newProfileInfo.ColorInfo.LastUpdateTime > ColorInfo.LastUpdateTime)
            {
                // The colour follows the same rule as the name: a strictly newer remote timestamp
                // copies the value and timestamp into this profile.
                ColorInfo.LastUpdateTime = newProfileInfo.ColorInfo.LastUpdateTime;
                ColorInfo.Value = newProfileInfo.ColorInfo.Value;
            }
            else
            {
                // On a tie or an older remote timestamp, the local colour and timestamp overwrite
                // the remote copy.
                newProfileInfo.ColorInfo.LastUpdateTime = ColorInfo.LastUpdateTime;
                newProfileInfo.ColorInfo.Value = ColorInfo.Value;
            }
        }
    }
}
