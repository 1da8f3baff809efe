/*
 * Converts profile data between the local QECommon structures and the QEService shared and custom
 * setting records, and merges equalizer presets between the two sides. Paired mappers translate
 * gesture actions and EQ band types in both directions. Builder methods turn local EQ, lighting
 * and card-layout data into remote records and rebuild local presets from remote ones.
 * CustomPropertysValidator runs the per-product validators in m_DeviceValidatorList against local
 * properties. EqualizerSharedValidator chains the helpers: it flattens local custom presets with
 * ConvertEqualizerList and merges them with the remote list through SyncRawDataList.Merge. It then
 * rebuilds the local list with BuildFromRemoteEq and reports renamed, remapped and removed presets
 * through its ref and out arguments.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace UserProfile
{
    /// <summary>
    /// The ProfileValidator class is responsible for validating, converting, and managing user profile data, including shared and custom settings, equalizer settings, lighting settings, and gesture mappings.
    /// It ensures the integrity and correctness of profile data across different product types by performing necessary validation and conversion operations.
    /// </summary>
    /// <remarks>
    /// This class supports the following functionalities:
    /// - Validation of shared and custom profile settings.
    /// - Conversion between different data structures and enumerations.
    /// - Handling of lighting, equalizer, and gesture setting operations.
    /// It is a critical component of the user profile feature, ensuring data consistency and compatibility across Quantum headset.
    /// </remarks>
    internal partial class ProfileValidator
    {
        /// <summary>
        /// Maps a remote gesture effect to the local action of the same name, one case per member.
        /// An unlisted remote value is logged as an error and the caller's current localEffect is
        /// returned, so an unknown value from the remote side leaves the local setting unchanged
        /// instead of resetting it.
        /// </summary>
        private static QECommon.GestureActionType GetstureConvert(RemoteGestureEffect remoteEffect, QECommon.GestureActionType localEffect)
        {
            switch (remoteEffect)
            {
                case RemoteGestureEffect.NONE:
                    return QECommon.GestureActionType.NONE;
                case RemoteGestureEffect.DIAL_GAME_CHAT_BALANCE:
                    return QECommon.GestureActionType.DIAL_GAME_CHAT_BALANCE;
                case RemoteGestureEffect.DIAL_VOLUME:
                    return QECommon.GestureActionType.DIAL_VOLUME;
                case RemoteGestureEffect.DIAL_EQ_PRESERT_SELECTION:
                    return QECommon.GestureActionType.DIAL_EQ_PRESERT_SELECTION;
                case RemoteGestureEffect.DIAL_MIC_VOLUME:
                    return QECommon.GestureActionType.DIAL_MIC_VOLUME;
                case RemoteGestureEffect.DIAL_CHANGE_VOICE_EFFECT:
                    return QECommon.GestureActionType.DIAL_CHANGE_VOICE_EFFECT;
                case RemoteGestureEffect.DIAL_CHANGE_SIDETONE:
                    return QECommon.GestureActionType.DIAL_CHANGE_SIDETONE;
                case RemoteGestureEffect.BUTTON_MICROPHONE:
                    return QECommon.GestureActionType.BUTTON_MICROPHONE;
                case RemoteGestureEffect.BUTTON_AMBIENT_LED:
                    return QECommon.GestureActionType.BUTTON_AMBIENT_LED;
                case RemoteGestureEffect.BUTTON_SPATIAL_SOUND:
                    return QECommon.GestureActionType.BUTTON_SPATIAL_SOUND;
                case RemoteGestureEffect.BUTTON_ANC_AA_OFF:
                    return QECommon.GestureActionType.BUTTON_ANC_AA_OFF;
                case RemoteGestureEffect.BUTTON_SEQUENTIAL_FEATURES:
                    return QECommon.GestureActionType.BUTTON_SEQUENTIAL_FEATURES;
                case RemoteGestureEffect.BUTTON_MACRO:
                    return QECommon.GestureActionType.BUTTON_MACRO;
                case RemoteGestureEffect.BUTTON_RECENTER:
                    return QECommon.GestureActionType.BUTTON_RECENTER;
                case RemoteGestureEffect.BUTTON_ANC_OFF:
                    return QECommon.GestureActionType.BUTTON_ANC_OFF;
                case RemoteGestureEffect.BUTTON_AA_OFF:
                    return QECommon.GestureActionType.BUTTON_AA_OFF;
                default:
                    QEDebug.Log.Error($"Undefined gesture effect type={remoteEffect}");
                    return localEffect;
            }
        }

        /// <summary>
        /// Reverse of the mapping above, used when writing to the remote side. An unlisted local
        /// value fails a Verify check and falls back to RemoteGestureEffect.NONE, since there is no
        /// earlier remote value to keep.
        /// </summary>
        private static RemoteGestureEffect GetstureConvert(QECommon.GestureActionType localEffect)
        {
            switch (localEffect)
            {
                case QECommon.GestureActionType.NONE:
                    return RemoteGestureEffect.NONE;
                case QECommon.GestureActionType.DIAL_GAME_CHAT_BALANCE:
                    return RemoteGestureEffect.DIAL_GAME_CHAT_BALANCE;
                case QECommon.GestureActionType.DIAL_VOLUME:
                    return RemoteGestureEffect.DIAL_VOLUME;
                case QECommon.GestureActionType.DIAL_EQ_PRESERT_SELECTION:
                    return RemoteGestureEffect.DIAL_EQ_PRESERT_SELECTION;
                case QECommon.GestureActionType.DIAL_MIC_VOLUME:
                    return RemoteGestureEffect.DIAL_MIC_VOLUME;
                case QECommon.GestureActionType.DIAL_CHANGE_VOICE_EFFECT:
                    return RemoteGestureEffect.DIAL_CHANGE_VOICE_EFFECT;
                case QECommon.GestureActionType.DIAL_CHANGE_SIDETONE:
                    return RemoteGestureEffect.DIAL_CHANGE_SIDETONE;
                case QECommon.GestureActionType.BUTTON_MICROPHONE:
                    return RemoteGestureEffect.BUTTON_MICROPHONE;
                case QECommon.GestureActionType.BUTTON_AMBIENT_LED:
                    return RemoteGestureEffect.BUTTON_AMBIENT_LED;
                case QECommon.GestureActionType.BUTTON_SPATIAL_SOUND:
                    return RemoteGestureEffect.BUTTON_SPATIAL_SOUND;
                case QECommon.GestureActionType.BUTTON_ANC_AA_OFF:
                    return RemoteGestureEffect.BUTTON_ANC_AA_OFF;
                case QECommon.GestureActionType.BUTTON_SEQUENTIAL_FEATURES:
                    return RemoteGestureEffect.BUTTON_SEQUENTIAL_FEATURES;
                case QECommon.GestureActionType.BUTTON_MACRO:
                    return RemoteGestureEffect.BUTTON_MACRO;
                case QECommon.GestureActionType.BUTTON_RECENTER:
                    return RemoteGestureEffect.BUTTON_RECENTER;
                case QECommon.GestureActionType.BUTTON_ANC_OFF:
                    return RemoteGestureEffect.BUTTON_ANC_OFF;
                case QECommon.GestureActionType.BUTTON_AA_OFF:
                    return RemoteGestureEffect.BUTTON_AA_OFF;
                default:
                    QEDebug.QE.Verify(false, $"Undefined gesture effect type={localEffect}");
                    return RemoteGestureEffect.NONE;
            }
        }

        /// <summary>
        /// Accepts a remote card layout only if it has as many cards as the local one and every
        /// remote card type occurs somewhere in the local list. Row, column and size are not
        /// compared, and card order does not matter.
        /// </summary>
        private static bool IsRemoteCardLayoutValid(in QECommon.CARD_INFO[] localDataList, QEService.DeviceCustomSetting.CardLayoutInfo.Setting.Info[] remoteDataList)
        {
            // A length mismatch rejects the layout at once; for example 4 local cards against 3
            // remote cards returns false without any type search.
            if (remoteDataList.Length != localDataList.Length)
            {
                return false;
            }

            for (int remoteIndex = 0; remoteIndex < remoteDataList.Length; ++remoteIndex)
            {
                // The remote Type is stored as an int, so it goes through byte before the enum
                // cast to be comparable with the local CardType value.
                var remote = (QECommon.CardType)(byte)remoteDataList[remoteIndex].Type;
                bool found = false;
                for (int localIndex = 0; localIndex < localDataList.Length; ++localIndex)
                {
                    if (localDataList[localIndex].Type.eValue == remote)
                    {
                        found = true;
                        break;
                    }
                }
                if (!found)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Builds one remote Info per local card in the same order, copying type, position and size
        /// as ints. Convert.ToInt32 on the enum yields its numeric value, which
        /// IsRemoteCardLayoutValid later casts back through byte. An empty local array gives an
        /// empty remote array.
        /// </summary>
        private static QEService.DeviceCustomSetting.CardLayoutInfo.Setting.Info[] CreateRemoteCardLayout(in QECommon.CARD_INFO[] localDataList)
        {
            QEService.DeviceCustomSetting.CardLayoutInfo.Setting.Info[] remoteDataList = new QEService.DeviceCustomSetting.CardLayoutInfo.Setting.Info[localDataList.Length];
            for (int localIndex = 0; localIndex < localDataList.Length; ++localIndex)
            {
                var local = localDataList[localIndex];

                remoteDataList[localIndex] = new QEService.DeviceCustomSetting.CardLayoutInfo.Setting.Info()
                {
                    Type = Convert.ToInt32(local.Type.eValue),
                    Row = Convert.ToInt32(local.Row),
                    Column = Convert.ToInt32(local.Column),
                    Width = Convert.ToInt32(local.Width),
                    Height = Convert.ToInt32(local.Height)
                };
            }

            return remoteDataList;
        }

        /// <summary>
        /// Validates and updates the custom properties of a device based on shared and custom settings.
        /// </summary>
        /// <remarks>
        /// This method checks the provided shared and custom settings against the defined property validators for the specified product.
        /// If no validators are found for the product, an error is logged and the method returns false. Only valid properties are updated.
        /// Any exceptions during validation are caught and logged as warnings, ensuring that the process continues for other properties.
        /// </remarks>
        /// <param name="localSharedPropertys">
        /// A reference to an array of shared properties that will be updated or read by the validation process.
        /// </param>
        /// <param name="localPropertys">
        /// A reference to an array of custom properties specific to the device, which may be updated based on validation rules.
        /// </param>
        /// <param name="productName">
        /// The name of the product, used to identify which set of validators to apply.
        /// </param>
        /// <param name="shareSettings">
        /// The shared settings of the device that are used during the validation process.
        /// </param>
        /// <param name="customSettings">
        /// The custom settings of the device that are used alongside shared settings for validation.
        /// </param>
        public bool CustomPropertysValidator(ref QECommon.PROPERTY_ITEM[] localSharedPropertys, ref QECommon.PROPERTY_ITEM[] localPropertys, string productName, QEService.DeviceSharedSetting shareSettings, QEService.DeviceCustomSetting customSettings)
        {
            // The product name is the lookup key, so it must match the key under which the
            // validators were registered exactly.
            if (!m_DeviceValidatorList.TryGetValue(productName, out PROPERTY_VALIDATOR[] validationList))
            {
                QEDebug.Log.Error("PropertysValidator:No custom validator found for product " + productName);
                return false;
            }
            var sharedPropertyMap = new Dictionary<string, int>();
            for (int index = 0; index < localSharedPropertys.Length; ++index)
            {
                sharedPropertyMap[localSharedPropertys[index].Name] = index;
            }
            // Validators run in their registration order, and each can modify
            // localSharedPropertys, so a later validator sees the changes made by earlier ones.
            foreach (var setting in validationList)
            {
                for (int localProgertySettingIndex = 0; localProgertySettingIndex < localPropertys.Length; ++localProgertySettingIndex)
                {
                    // Only the first local property with the validator's name is handled, because
                    // of the break; a validator whose name matches no local property is skipped
                    // without any log.
                    if (localPropertys[localProgertySettingIndex].Name == setting.LocalPropertyName)
                    {
                        try
                        {
                            // The matching array element is passed by ref, so the validator writes
                            // its result straight into localPropertys; the shared array is passed
                            // by ref as well and may be replaced.
                            setting.Validator(ref localSharedPropertys, ref localPropertys[localProgertySettingIndex], shareSettings, customSettings);
                        }
                        catch (Exception ex)
                        {
                            QEDebug.Log.Warning($"[Validator] Exception. {productName} Property={setting.LocalPropertyName}, Message={ex.Message}");
                        }
                        break;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Copies frequency, gain and Q unchanged and stores the band type as the int value of the
        /// RemoteEqType chosen by GetEqType.
        /// </summary>
        private static QEService.DeviceSharedSetting.EQSettings.EQInfo.BandInfo CreateSharedBandInfo(QECommon.EQUALIZER_PARAMETER band)
        {
            return new QEService.DeviceSharedSetting.EQSettings.EQInfo.BandInfo()
            {
                Frequency = band.Frequency,
                Gain = band.Gain,
                Q = band.Q,
                Type = (int)GetEqType(band.BandType)
            };
        }

        /// <summary>
        /// Only the first DataCount entries of DataList become bands, so DataCount must not exceed
        /// DataList's length. LeftGain, RightGain and Calibration are always 0 and SampleRate
        /// always 48000, whatever the preset holds; CategoryID is left unset here and filled in by
        /// ConvertEqualizerList.
        /// </summary>
        private static QEService.DeviceSharedSetting.EQSettings.EQInfo CreateSharedEqInfo(QECommon.EQUALIZER_PRESET_DATA eq)
        {
            return new QEService.DeviceSharedSetting.EQSettings.EQInfo()
            {
                LastUpdateTime = eq.LastTimestamp,
                CreatedTime = eq.CreatedTimestamp,
                ID = eq.Id,
                Name = eq.Name,
                LeftGain = 0,
                RightGain = 0,
                Calibration = 0,
                SampleRate = 48000,
                Bands = Enumerable.Range(0, eq.DataCount).Select(groupIdx => CreateSharedBandInfo(eq.DataList[groupIdx])).ToArray()
            };
        }

        /// <summary>
        /// Any local band type without a case maps to PEAKING. The six listed types round-trip
        /// through the overload below, for example TYPE_BYPASS goes to BPF0 and back to
        /// TYPE_BYPASS.
        /// </summary>
        public static RemoteEqType GetEqType(QECommon.EqualizerBandType type)
        {
            return type switch
            {
                QECommon.EqualizerBandType.TYPE_BYPASS => RemoteEqType.BPF0,
                QECommon.EqualizerBandType.TYPE_HIGH_PASS1 => RemoteEqType.HIGHT_PASS_FILTER,
                QECommon.EqualizerBandType.TYPE_LOW_PASS1 => RemoteEqType.LOW_PASS_FILTER,
                QECommon.EqualizerBandType.TYPE_PEAK => RemoteEqType.PEAKING,
                QECommon.EqualizerBandType.TYPE_HIGH_SHELF1 => RemoteEqType.HIGHT_SHELF,
                QECommon.EqualizerBandType.TYPE_LOW_SHELF1 => RemoteEqType.LOW_SHELF,
                _ => RemoteEqType.PEAKING,
            };
        }

        /// <summary>
        /// A remote code matching no listed RemoteEqType member, such as an unexpected int from
        /// BandInfo.Type, falls back to TYPE_PEAK, mirroring the default above.
        /// </summary>
        public static QECommon.EqualizerBandType GetEqType(RemoteEqType type)
        {
            return type switch
            {
                RemoteEqType.BPF0 => QECommon.EqualizerBandType.TYPE_BYPASS,
                RemoteEqType.HIGHT_PASS_FILTER => QECommon.EqualizerBandType.TYPE_HIGH_PASS1,
                RemoteEqType.LOW_PASS_FILTER => QECommon.EqualizerBandType.TYPE_LOW_PASS1,
                RemoteEqType.PEAKING => QECommon.EqualizerBandType.TYPE_PEAK,
                RemoteEqType.HIGHT_SHELF => QECommon.EqualizerBandType.TYPE_HIGH_SHELF1,
                RemoteEqType.LOW_SHELF => QECommon.EqualizerBandType.TYPE_LOW_SHELF1,
                _ => QECommon.EqualizerBandType.TYPE_PEAK,
            };
        }

        /// <summary>
        /// Rebuilds a local preset from a remote record. A missing name or an empty or null band
        /// list returns default with a warning, so callers get an empty struct rather than an
        /// exception. The id argument is used instead of remote.ID.
        /// </summary>
        private static QECommon.EQUALIZER_PRESET_DATA BuildFromRemoteEq(QEService.DeviceSharedSetting.EQSettings.EQInfo remote, string id, bool bSystem, bool bModify)
        {
            if (remote == null ||
                string.IsNullOrEmpty(remote.Name) ||
                remote.Bands == null ||
                remote.Bands.Length == 0)
            {
                QEDebug.Log.Warning("BuildFromRemoteEq: remote eq invalid, return default.");
                return default;
            }

            var convertedBands = new QECommon.EQUALIZER_PARAMETER[remote.Bands.Length];

            for (int i = 0; i < remote.Bands.Length; ++i)
            {
                var remoteBand = remote.Bands[i];
                // Each band's int Type is cast to RemoteEqType before mapping, so unknown codes
                // land on the TYPE_PEAK default.
                convertedBands[i] = new QECommon.EQUALIZER_PARAMETER
                {
                    Frequency = remoteBand.Frequency,
                    Gain = remoteBand.Gain,
                    Q = remoteBand.Q,
                    BandType = GetEqType((RemoteEqType)remoteBand.Type)
                };
            }

            // The last constructor argument is always false; IsModify is then set from bModify,
            // and both timestamps are copied from the remote record after construction.
            QECommon.EQUALIZER_PRESET_DATA result = new QECommon.EQUALIZER_PRESET_DATA(
                remote.Name,
                id,
                convertedBands,
                bSystem,
                false
            );
            {
                result.IsModify = bModify;
                result.LastTimestamp = remote.LastUpdateTime;
                result.CreatedTimestamp = remote.CreatedTime;
            }
            return result;
        }

        /// <summary>
        /// Packs the colour into one uint with the top byte fixed at 0xFF, followed by red, green
        /// and blue; R=0x12, G=0x34, B=0x56 gives 0xFF123456. BuildFromRemoteLight reads the three
        /// low bytes back and ignores the top one.
        /// </summary>
        private static QEService.DeviceSharedSetting.LightingInfo.LightSettings.GROUP_INFO.KEY_FRAME CreateSharedKeyFrame(QECommon.LIGHTING_KEY_FRAME frame)
        {
            return new QEService.DeviceSharedSetting.LightingInfo.LightSettings.GROUP_INFO.KEY_FRAME()
            {
                Color = (0xFFu << 24) | ((uint)frame.RValue << 16) | ((uint)frame.GValue << 8) | frame.BValue,
                Effect = Convert.ToInt32(frame.Effect),
                StartSegment = frame.StartSegment
            };
        }

        /// <summary>
        /// Only the first DataCount key frames of the group are written, and the LED group enum is
        /// stored as its numeric value.
        /// </summary>
        private static QEService.DeviceSharedSetting.LightingInfo.LightSettings.GROUP_INFO CreateSharedGroupInfo(QECommon.LIGHTING_PARAMETER group)
        {
            return new QEService.DeviceSharedSetting.LightingInfo.LightSettings.GROUP_INFO()
            {
                Group = Convert.ToInt32(group.LightAnimation.eLedGroup),
                Speed = group.LightAnimation.AnimationSpeed,
                KeyFrames = Enumerable.Range(0, group.DataCount).Select(groupIdx => CreateSharedKeyFrame(group.KeyFrames[groupIdx])).ToArray()
            };
        }

        /// <summary>
        /// SyncAllLights becomes 1 for true and 0 for false through Convert.ToInt32; groups are
        /// limited to the first DataCount entries of DataList.
        /// </summary>
        private static QEService.DeviceSharedSetting.LightingInfo.LightSettings CreateSharedLightInfo(QECommon.LIGHTING_PRESET_DATA light)
        {
            return new QEService.DeviceSharedSetting.LightingInfo.LightSettings()
            {
                LastUpdateTime = light.LastTimestamp,
                CreatedTime = light.CreatedTimestamp,
                ID = light.Id,
                Name = light.Name,
                SyncAllLights = Convert.ToInt32(light.SyncAllLights),
                Groups = Enumerable.Range(0, light.DataCount).Select(groupIdx => CreateSharedGroupInfo(light.DataList[groupIdx])).ToArray()
            };
        }

        /// <summary>
        /// Lighting counterpart of BuildFromRemoteEq: an unnamed record or one without groups
        /// yields default with a warning, and id replaces remote.ID.
        /// </summary>
        private static QECommon.LIGHTING_PRESET_DATA BuildFromRemoteLight(QEService.DeviceSharedSetting.LightingInfo.LightSettings remote, string id, bool bSystem, bool bModify)
        {
            if (remote == null ||
                string.IsNullOrEmpty(remote.Name) ||
                remote.Groups == null ||
                remote.Groups.Length == 0)
            {
                QEDebug.Log.Warning("Remote data is invalid. skip create local data and return default.");
                return default;
            }

            QEDebug.QE.Verify(remote.Name != null);
            QEDebug.QE.Verify(remote.Groups != null && remote.Groups.Length > 0);

            int GroupSize = remote.Groups.Length;

            QECommon.LIGHTING_PARAMETER[] convertedGroups = new QECommon.LIGHTING_PARAMETER[GroupSize];
            for (int groupIdx = 0; groupIdx < GroupSize; groupIdx++)
            {
                var remoteGroup = remote.Groups[groupIdx];

                QEDebug.QE.Verify(remoteGroup.KeyFrames != null && remoteGroup.KeyFrames.Length > 0);

                int KeyFrameSize = remoteGroup.KeyFrames.Length;

                QECommon.LIGHTING_KEY_FRAME[] keyFrames = new QECommon.LIGHTING_KEY_FRAME[KeyFrameSize];
                for (int keyFrameIdx = 0; keyFrameIdx < KeyFrameSize; keyFrameIdx++)
                {
                    var remoteFrame = remoteGroup.KeyFrames[keyFrameIdx];

                    // Each key frame takes its group's LED group and an ID equal to its array
                    // position, so frames are numbered 0, 1, 2 in order. Colour bytes are unpacked
                    // with masks and shifts, e.g. 0xFF123456 gives R=0x12, G=0x34, B=0x56.
                    keyFrames[keyFrameIdx] = new QECommon.LIGHTING_KEY_FRAME
                    {
                        eLedGroup = (QECommon.LEDGroup)(byte)remoteGroup.Group,
                        KeyFrameID = (byte)keyFrameIdx,
                        RValue = (byte)((remoteFrame.Color & 0x00FF0000) >> 16),
                        GValue = (byte)((remoteFrame.Color & 0x0000FF00) >> 8),
                        BValue = (byte)(remoteFrame.Color & 0x000000FF),
                        Effect = (QECommon.LightingEffect)(byte)remoteFrame.Effect,
                        StartSegment = (byte)remoteFrame.StartSegment
                    };
                }

                // Unlike the plain byte casts used for the other fields, which keep only the low 8
                // bits, Convert.ToByte throws OverflowException if Speed lies outside 0 to 255.
                convertedGroups[groupIdx] = new QECommon.LIGHTING_PARAMETER(
                    (QECommon.LEDGroup)(byte)remoteGroup.Group,
                    Convert.ToByte(remoteGroup.Speed),
                    keyFrames
                );
            }

            // SyncAllLights is turned back into a bool with any nonzero value meaning true; as
            // with EQ, the last constructor argument is false and IsModify and the timestamps are
            // set afterwards.
            QECommon.LIGHTING_PRESET_DATA result = new QECommon.LIGHTING_PRESET_DATA(
                remote.Name,
                id,
                Convert.ToBoolean(remote.SyncAllLights),
                convertedGroups,
                bSystem,
                false
            );
            {
                result.IsModify = bModify;
                result.LastTimestamp = remote.LastUpdateTime;
                result.CreatedTimestamp = remote.CreatedTime;
            }
            return result;
        }

        /// <summary>
        /// Produces the remote list of custom presets. System presets are skipped, every entry is
        /// tagged with the product's custom EQ category ID, and presets sharing a name collapse
        /// into one entry.
        /// </summary>
        private static QEService.DeviceSharedSetting.EQSettings.EQInfo[] ConvertEqualizerList(QECommon.EQUALIZER_PRESET_DATA[] datas, string productName)
        {
            var validEqList = new List<QEService.DeviceSharedSetting.EQSettings.EQInfo>();
            var tempEqMap = new Dictionary<string, int>();
            // The result of GetCustomEQID passes through byte before being stored as the int
            // CategoryID of every entry.
            int customEqId = (byte)QEService.EqCustomIDMapper.GetCustomEQID(productName);
            // Sorting by creation time first makes the newest preset win a name clash, while the
            // entry stays where the name first appeared; A created at 1, B at 2 and A at 3 give
            // [A(3), B(2)].
            datas = datas.OrderBy(data => data.CreatedTimestamp).ToArray();
            foreach (var sourceData in datas)
            {
                if (sourceData.IsSystem)
                {
                    continue;
                }
                var validateData = CreateSharedEqInfo(sourceData);
                validateData.CategoryID = customEqId;

                if (tempEqMap.TryGetValue(sourceData.Name, out int listIndex))
                {
                    validEqList[listIndex] = validateData;
                }
                else
                {
                    tempEqMap.Add(sourceData.Name, validEqList.Count);
                    validEqList.Add(validateData);
                }
            }
            return validEqList.ToArray();
        }

        /// <summary>
        /// Reports whether a category ID is one of three fixed values; EqualizerSharedValidator
        /// uses it to choose how a non-system copy of a system-named preset is kept.
        /// </summary>
        private static bool IsCustomEQ(int id)
        {
            switch (id)
            {
                case 103:
                case 193:
                case 230:
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Merges local and remote equalizer presets according to type. LOCAL pushes local custom
        /// presets to eqSettings and stops; any other mode runs SyncRawDataList.Merge and rebuilds
        /// equalizerList from the merged result. renamedSettings receives old-to-new name pairs,
        /// remapIDList the merge's ID remap and removedSettings the names the merge dropped.
        /// </summary>
        private static void EqualizerSharedValidator(string title, ref QECommon.PROPERTY_ITEM[] localSharedPropertys, ref List<QECommon.EQUALIZER_PRESET_DATA> equalizerList, ref QEService.DeviceSharedSetting.EQSettings eqSettings, QECommon.SyncProfileMergeType type, string actionName, string productName, ref Dictionary<string, string> renamedSettings, ref Dictionary<string, string> remapIDList, out HashSet<string> removedSettings)
        {
            renamedSettings.Clear();

            // localEqList is built from this snapshot before any filtering, so it always holds
            // every local custom preset.
            QECommon.EQUALIZER_PRESET_DATA[] rawData = equalizerList.ToArray();

            QEService.DeviceSharedSetting.EQSettings.EQInfo[] localEqList = ConvertEqualizerList(rawData, productName);
            QECommon.PROFILE_ACTION_ITEM_INFO[] actionList = [];
            // In REMOTE mode only local system presets are kept for the later steps, so local
            // custom presets take no part in ID lookup or rename detection, and the action list
            // stays empty.
            if (type == QECommon.SyncProfileMergeType.REMOTE)
            {
                List<QECommon.EQUALIZER_PRESET_DATA> properties = new List<QECommon.EQUALIZER_PRESET_DATA>();
                properties.AddRange(rawData.Where(property => property.IsSystem));
                rawData = properties.ToArray();
            }
            else
            {
                // Otherwise the first shared property named actionName supplies the recorded
                // actions; with no such property the action list stays empty.
                var actionProperty = localSharedPropertys.Where(item => item.Name == actionName).ToArray();
                if (actionProperty.Length > 0)
                {
                    QEDebug.QE.Verify(actionProperty[0].Value is QECommon.PROFILE_ACTION_ITEM_INFO[]);
                    actionList = (QECommon.PROFILE_ACTION_ITEM_INFO[])actionProperty[0].Value;
                }
            }

            eqSettings ??= new QEService.DeviceSharedSetting.EQSettings();

            remapIDList.Clear();
            // LOCAL overwrites the remote list and returns before the merge, leaving equalizerList
            // untouched and both remapIDList and renamedSettings empty.
            if (type is QECommon.SyncProfileMergeType.LOCAL)
            {
                eqSettings.EqualizerList = localEqList;
                removedSettings = [];
                return;
            }
            // Maps each system preset's name to its ID; ToDictionary throws ArgumentException if
            // two system presets share a name, so those names must be unique.
            Dictionary<string, string> systemNameToIDList = rawData.Where(data => data.IsSystem).Select(data => (data.Name, data.Id)).ToDictionary();
            // LimitCustomCount leaves room for the system presets within a total of 30; with 6
            // system presets, 24 custom ones are allowed. A null remote list is treated as empty.
            MERGE_CONFIG<QEService.DeviceSharedSetting.EQSettings.EQInfo> config = new()
            {
                LocalDataList = localEqList,
                RemoteDataList = eqSettings.EqualizerList ?? [],
                SystemNameToIDList = systemNameToIDList,
                ActionList = actionList,
                Title = title,
                LimitCustomCount = 30 - systemNameToIDList.Count,
                MergeType = type
            };
            List<QEService.DeviceSharedSetting.EQSettings.EQInfo> eqInfos = SyncRawDataList.Merge(config).ToList();
            // The caller's remapIDList variable is replaced by the dictionary the merge produced,
            // so the instance cleared above is not what the caller receives.
            remapIDList = config.RemoteIDRemapList;

            //Mark renamed settings
            Dictionary<string, string> localIDToNameMap = rawData.DistinctBy(data => data.Id).Select(data => (data.Id, data.Name)).ToDictionary();
            // Only IDs already present in rawData are checked, using the first preset's name when
            // IDs repeat. A merged entry that keeps an ID but carries another name is recorded as
            // old name to new name; Bass renamed Bass2 under the same ID adds Bass → Bass2.
            foreach (var validEq in eqInfos)
            {
                if (localIDToNameMap.TryGetValue(validEq.ID, out string? name))
                {
                    QEDebug.QE.Verify(name != null);
                    if (validEq.Name != name)
                    {
                        renamedSettings.Add(name, validEq.Name);
                    }
                }
            }

            // The rebuilt list starts from local presets whose names match a system preset,
            // including the system presets and any custom preset with such a name; other local
            // custom presets return only through the merged list.
            List<QECommon.EQUALIZER_PRESET_DATA> presets = rawData.Where(data =>
            {
                return systemNameToIDList.ContainsKey(data.Name);
            }).ToList();
            for (int eqIndex = 0; eqIndex < eqInfos.Count; ++eqIndex)
            {
                var equalizer = eqInfos[eqIndex];
                bool bIsSystem = systemNameToIDList.ContainsKey(equalizer.Name);
                // The rebuilt preset is never flagged as system; its IsModify is true exactly when
                // its name matches a system preset.
                var sourceData = BuildFromRemoteEq(equalizer, equalizer.ID, false, bIsSystem);
                //find target
                int firstIndex = presets.FindLastIndex(data => data.Id == equalizer.ID);
                // An ID not yet in the list is appended as a new preset.
                if (firstIndex == -1)
                {
                    presets.Add(sourceData);
                }
                else if (bIsSystem)
                {
                    // The match is the system original. Different data is added as a separate
                    // non-system copy beside it. Identical data only refreshes the original's
                    // LastTimestamp and is dropped from eqInfos, so it is not written to the
                    // remote list.
                    if (presets[firstIndex].IsSystem)
                    {
                        if (!presets[firstIndex].DataEquals(sourceData))
                        {
                            sourceData.IsSystem = false;
                            presets.Add(sourceData);
                        }
                        else
                        {
                            QECommon.EQUALIZER_PRESET_DATA temp = presets[firstIndex];
                            temp.LastTimestamp = sourceData.LastTimestamp;
                            presets[firstIndex] = temp;
                            // Removal shifts the next entry into eqIndex, so the index steps back
                            // to visit it.
                            eqInfos.RemoveAt(eqIndex);
                            eqIndex--;
                        }
                    }
                    else if (!IsCustomEQ(equalizer.CategoryID))
                    {
                        // A non-system copy matched and its category is not one of the custom IDs,
                        // so the first preset with this ID should be the system original. Data
                        // equal to it refreshes its timestamp and removes the copy; different data
                        // replaces the copy.
                        int systemIndex = presets.FindIndex(data => data.Id == equalizer.ID);
                        QEDebug.QE.Verify(systemIndex != -1);
                        QEDebug.QE.Verify(presets[systemIndex].IsSystem);
                        if (presets[systemIndex].DataEquals(sourceData))
                        {
                            QECommon.EQUALIZER_PRESET_DATA temp = presets[systemIndex];
                            temp.LastTimestamp = sourceData.LastTimestamp;
                            presets[systemIndex] = temp;
                            // systemIndex lies before firstIndex, so removing the copy does not
                            // move the system entry just updated.
                            presets.RemoveAt(firstIndex);
                        }
                        else
                        {
                            sourceData.IsSystem = false;
                            presets[firstIndex] = sourceData;
                        }
                    }
                    else
                    {
                        // For a custom-category copy the copy is replaced without comparing it to
                        // the system original.
                        sourceData.IsSystem = false;
                        presets[firstIndex] = sourceData;
                    }
                }
                else
                {
                    // A preset whose name matches no system preset replaces the local entry with
                    // its ID in place.
                    presets[firstIndex] = sourceData;
                }
            }

            // The remote list receives the merged entries minus those that matched an unchanged
            // system preset, and the caller's list is replaced by the rebuilt presets.
            eqSettings.EqualizerList = eqInfos.ToArray();
            equalizerList = presets;
            removedSettings = [.. config.RemovedList.Select(data => data.Name)];
        }
    }
}
