/*
 * Merges profile properties for render EQ, capture EQ, extended render-EQ data and two kinds of
 * lighting with a DeviceSharedSetting, in either direction given by SyncProfileMergeType. Each
 * validator receives the whole property array and the property being merged by reference. It reads
 * or rewrites the matching part of the shared settings and leaves the merged result in
 * currentProperty. The two EQ paths hand the list merge to EqualizerSharedValidator and keep its
 * rename and ID-remap results in static lists. The render path then prunes and renames keys in the
 * extended-data property, while the lighting path fills its own static rename and remap lists.
 */
using QECommon;
using QEService;

namespace UserProfile
{
    partial class ProfileValidator
    {
        static void RenderEqSharedValidator(ref PROPERTY_ITEM[] localPropertys, ref PROPERTY_ITEM currentProperty, DeviceSharedSetting shareSettings, SyncProfileMergeType type, string productName)
        {
            QEDebug.QE.Verify(currentProperty.Value is EQUALIZER_PRESET_DATA[], $"Invalid type: {currentProperty.Value}");

            // Copies the preset array into a list so the REMOTE filter and
            // EqualizerSharedValidator can replace it; the result goes back into the property as
            // an array further down.
            List<EQUALIZER_PRESET_DATA> remoteData = ((EQUALIZER_PRESET_DATA[])currentProperty.Value).ToList();
            if (type == SyncProfileMergeType.REMOTE)
            {
                // 以 remote to local 因為清理雲端資料庫後重新執行時，會帶上舊的custom設定送到手機，此時若沒有清理手機上的custom設定，會導致脆上的設定檔被塞爆
                List<EQUALIZER_PRESET_DATA> newRemoteData = new();
                // Only presets flagged IsSystem pass, so no custom preset from currentProperty
                // reaches the merge in REMOTE mode.
                newRemoteData.AddRange(remoteData.Where(property => property.IsSystem));

                remoteData = newRemoteData;
            }

            var remoteConfig = shareSettings.Equalizer;
            // Results come back through ref remoteData and remoteConfig, the out removedList, and
            // the ref static rename and remap lists that are read after the call.
            EqualizerSharedValidator(
                "RenderEQ",
                ref localPropertys,
                ref remoteData,
                ref remoteConfig,
                type,
                "ProfileRenderEqActionInfoProf",
                productName,
                ref s_RenderEqReanmedList,
                ref s_RenderEqRemapIDList,
                out var removedList
            );

            // remoteConfig is a separate variable, so it is stored back in case the call replaced
            // it.
            shareSettings.Equalizer = remoteConfig;

            currentProperty.Value = remoteData.ToArray();

            // Keys of the extended render-EQ map are preset names, so presets removed or renamed
            // by the merge are mirrored there; only the first property with that name is updated.
            if (removedList.Count > 0 || s_RenderEqReanmedList.Count > 0)
            {
                for (int i = 0; i < localPropertys.Length; i++)
                {
                    var item = localPropertys[i];
                    if (item.Name != "AirohaExRenderEqExDataProf")
                        continue;

                    QEDebug.QE.Verify(item.Value is Dictionary<string, AIROHA_EQ_EX_DATA>);
                    var eqMap = (Dictionary<string, AIROHA_EQ_EX_DATA>)item.Value;
                    // Builds a new dictionary without the keys found in removedList; the
                    // dictionary object held by the property is not modified.
                    eqMap = eqMap.Where(data => !removedList.Contains(data.Key)).ToDictionary(data => data.Key, data => data.Value);

                    // Each pair maps old name to new name, e.g. "Bass" to "Bass 2" moves that
                    // entry under "Bass 2" and overwrites any entry already under that key.
                    foreach (var pair in s_RenderEqReanmedList)
                    {
                        if (eqMap.TryGetValue(pair.Key, out var value))
                        {
                            eqMap.Remove(pair.Key);
                            eqMap[pair.Value] = value;
                        }
                    }

                    item.Value = eqMap;
                    // Stores the item back into its array slot so the updated map is seen through
                    // localPropertys.
                    localPropertys[i] = item;

                    break;
                }
            }
        }

        /// <summary>
        /// Rebuilds the extended render-EQ map, keyed by preset name, by comparing each entry's
        /// LastTimestamp with the shared Equalizer entry of the same name. The newer side wins, and
        /// a shared entry's null fields fall back to the local values. Names come from the
        /// render-EQ preset list and the shared list, so map keys found in neither are dropped.
        /// </summary>
        static void AirohaRenderEqExSharedValidator(ref PROPERTY_ITEM[] localPropertys, ref PROPERTY_ITEM currentProperty, DeviceSharedSetting shareSettings, SyncProfileMergeType type, string productName)
        {
            QEDebug.QE.Verify(currentProperty.Value is Dictionary<string, AIROHA_EQ_EX_DATA>);
            var airohaRenderEqExMap = (Dictionary<string, AIROHA_EQ_EX_DATA>)currentProperty.Value;

            // First throws when no RenderEqPresetProf property exists; the preset array is used
            // only for its names.
            var localRenderEqProperty = localPropertys.Where(property => property.Name == "RenderEqPresetProf").First();
            QEDebug.QE.Verify(localRenderEqProperty.Value is EQUALIZER_PRESET_DATA[]);

            // DistinctBy keeps the first entry of each name so ToDictionary does not throw on
            // duplicates; a null Equalizer or EqualizerList gives an empty remote map.
            var localDataMap = ((EQUALIZER_PRESET_DATA[])localRenderEqProperty.Value).DistinctBy(data => data.Name).ToDictionary(data => data.Name, data => data);
            var remoteDataMap = (shareSettings.Equalizer?.EqualizerList ?? Array.Empty<DeviceSharedSetting.EQSettings.EQInfo>()).DistinctBy(data => data.Name).ToDictionary(data => data.Name, data => data);

            // A HashSet collects the union of local and remote names, so a name present on both
            // sides is processed once.
            HashSet<string> nameList = new();
            foreach (var name in localDataMap.Select(data => data.Key))
            {
                nameList.Add(name);
            }

            foreach (var name in remoteDataMap.Select(data => data.Key))
            {
                nameList.Add(name);
            }

            var tmpMap = new Dictionary<string, AIROHA_EQ_EX_DATA>();
            foreach (var name in nameList)
            {
                var isLocalExist = airohaRenderEqExMap.TryGetValue(name, out var localData);
                var isRemoteExist = remoteDataMap.TryGetValue(name, out var remoteData);

                if (isLocalExist && isRemoteExist)
                {
                    QEDebug.QE.Verify(remoteData != null);
                    // Ties go to local: local 100 against remote 100 keeps local, while remote 150
                    // builds a new entry stamped 150.
                    if (localData.LastTimestamp >= remoteData.LastUpdateTime)
                    {
                        tmpMap[name] = localData;
                    }
                    else
                    {
                        tmpMap[name] = new AIROHA_EQ_EX_DATA
                        {
                            Calibration = remoteData.Calibration ?? localData.Calibration,
                            LastTimestamp = remoteData.LastUpdateTime,
                            LeftTotalGain = remoteData.LeftGain ?? localData.LeftTotalGain,
                            RightTotalGain = remoteData.RightGain ?? localData.RightTotalGain,
                            SampleRate = (uint)(remoteData.SampleRate ?? localData.SampleRate),
                        };
                    }
                }
                else if (isLocalExist)
                {
                    // A name with no shared entry keeps its local extended data unchanged.
                    tmpMap[name] = localData;
                }
                else if (isRemoteExist)
                {
                    QEDebug.QE.Verify(remoteData != null);
                    // A name known only to the shared settings gets an entry built from the shared
                    // values and their update time.
                    tmpMap[name] = new AIROHA_EQ_EX_DATA
                    {
                        Calibration = remoteData.Calibration ?? localData.Calibration,
                        LastTimestamp = remoteData.LastUpdateTime,
                        LeftTotalGain = remoteData.LeftGain ?? localData.LeftTotalGain,
                        RightTotalGain = remoteData.RightGain ?? localData.RightTotalGain,
                        SampleRate = (uint)(remoteData.SampleRate ?? localData.SampleRate),
                    };
                }
                else
                {
                    // Reached for a preset name that has neither an extended entry nor a shared
                    // entry, so no entry is created for it.
                    continue;
                }
            }

            // The property gets the new dictionary; the previous map object is left as it was.
            currentProperty.Value = tmpMap;
        }

        /// <summary>
        /// Follows the render EQ flow against MicrophoneEqualizer and the capture static lists,
        /// without updating any extended-data map afterwards.
        /// </summary>
        static void CaptureEqSharedValidator(ref PROPERTY_ITEM[] localPropertys, ref PROPERTY_ITEM currentProperty, DeviceSharedSetting shareSettings, SyncProfileMergeType type, string productName)
        {
            QEDebug.QE.Verify(currentProperty.Value is EQUALIZER_PRESET_DATA[], $"Invalid type: {currentProperty.Value}");

            List<EQUALIZER_PRESET_DATA> remoteData = ((EQUALIZER_PRESET_DATA[])currentProperty.Value).ToList();
            if (type == SyncProfileMergeType.REMOTE)
            {
                // 以 remote to local 因為清理雲端資料庫後重新執行時，會帶上舊的custom設定送到手機，此時若沒有清理手機上的custom設定，會導致脆上的設定檔被塞爆
                List<EQUALIZER_PRESET_DATA> newRemoteData = new();
                newRemoteData.AddRange(remoteData.Where(property => property.IsSystem));

                remoteData = newRemoteData;
            }

            var remoteConfig = shareSettings.MicrophoneEqualizer;
            EqualizerSharedValidator(
                "CaptureEQ",
                ref localPropertys,
                ref remoteData,
                ref remoteConfig,
                type,
                "ProfileCaptureEqActionInfoProf",
                productName,
                ref s_CaptureEqReanmedList,
                ref s_CaptureEqRemapIDList,
                out var removedList
            );

            shareSettings.MicrophoneEqualizer = remoteConfig;

            currentProperty.Value = remoteData.ToArray();
        }

        /// <summary>
        /// Turns custom lighting presets into shared LightSettings, one per name, skipping system
        /// presets.
        /// </summary>
        static DeviceSharedSetting.LightingInfo.LightSettings[] ConvertLightingList(LIGHTING_PRESET_DATA[] datas)
        {
            List<DeviceSharedSetting.LightingInfo.LightSettings> settings = new();
            var nameToIndex = new Dictionary<string, int>();

            // OrderBy is stable and ascending, so the preset created last is written last: A@1,
            // B@2, A@3 gives [A@3, B@2], with A kept in its first slot.
            datas = datas.OrderBy(data => data.CreatedTimestamp).ToArray();
            foreach (var data in datas)
            {
                if (data.IsSystem == true)
                    continue;

                var info = CreateSharedLightInfo(data);
                if (nameToIndex.TryGetValue(data.Name, out var searchIndex))
                {
                    // deployId重複, 取最新的
                    settings[searchIndex] = info;
                }
                else
                {
                    nameToIndex.Add(data.Name, settings.Count);
                    settings.Add(info);
                }
            }

            return settings.ToArray();
        }

        /// <summary>
        /// Merges lighting presets with shared Lighting. LOCAL overwrites the shared list with the
        /// device's custom presets. Any other type merges through SyncRawDataList.Merge, records
        /// renames, and rebuilds the property from system presets plus the merged settings.
        /// </summary>
        static void LightingSharedValidator(ref PROPERTY_ITEM[] localPropertys, ref PROPERTY_ITEM currentProperty, DeviceSharedSetting shareSettings, SyncProfileMergeType type, string productName)
        {
            QEDebug.QE.Verify(currentProperty.Value is LIGHTING_PRESET_DATA[], $"Invalid type: {currentProperty.Value}");

            var remoteData = (LIGHTING_PRESET_DATA[])currentProperty.Value;
            // Stays empty in REMOTE mode, so that merge gets no action list.
            var localActionList = Array.Empty<PROFILE_ACTION_ITEM_INFO>();

            if (type == SyncProfileMergeType.REMOTE)
            {
                // 以 remote to local 因為清理雲端資料庫後重新執行時，會帶上舊的custom設定送到手機，此時若沒有清理手機上的custom設定，會導致脆上的設定檔被塞爆
                List<LIGHTING_PRESET_DATA> newRemoteData = new();
                newRemoteData.AddRange(remoteData.Where(property => property.IsSystem));
                
                remoteData = newRemoteData.ToArray();
            }
            else
            {
                // Only the first matching property is read; when none exists, the action list
                // stays empty.
                var localActionInfoProperty = localPropertys.Where(item => item.Name == "ProfileLightingActionInfoProf").ToArray();
                if (localActionInfoProperty.Length > 0)
                {
                    QEDebug.QE.Verify(localActionInfoProperty[0].Value is PROFILE_ACTION_ITEM_INFO[]);
                    localActionList = (PROFILE_ACTION_ITEM_INFO[])localActionInfoProperty[0].Value;
                }
            }

            // ConvertLightingList skips system presets, so after the REMOTE filter this list is
            // always empty.
            var deviceList = ConvertLightingList(remoteData);

            var remoteConfig = shareSettings;
            // Lighting is created when missing, because both branches below write LightingList.
            remoteConfig.Lighting ??= new DeviceSharedSetting.LightingInfo();

            // Cleared on every call; only the non-LOCAL branch refills it.
            s_LightingRemapIDList.Clear();

            // In LOCAL mode, currentProperty is not changed.
            if (type == SyncProfileMergeType.LOCAL)
            {
                shareSettings.Lighting.LightingList = deviceList;
            }
            else
            {
                // Maps each system preset name to its Id; ToDictionary throws if two system
                // presets share a name.
                var systemNameToIDList = remoteData.Where(data => data.IsSystem).Select(data => (data.Name, data.Id)).ToDictionary();
                // LimitCustomCount subtracts the number of system presets from HEAD_DIAMETER_RATE,
                // so each system preset takes one slot from the custom allowance.
                MERGE_CONFIG<DeviceSharedSetting.LightingInfo.LightSettings> mergeOption = new()
                {
                    LocalDataList = deviceList,
                    RemoteDataList = shareSettings.Lighting.LightingList ?? Array.Empty<DeviceSharedSetting.LightingInfo.LightSettings>(),
                    RemovedList = new List<DeviceSharedSetting.LightingInfo.LightSettings>(),
                    SystemNameToIDList = systemNameToIDList,
                    ActionList = localActionList,
                    Title = "Lighting",
                    LimitCustomCount = HEAD_DIAMETER_RATE - systemNameToIDList.Count,
                    MergeType = type
                };
                shareSettings.Lighting.LightingList = SyncRawDataList.Merge(mergeOption);
                // The remap list is read from mergeOption after Merge and replaces the list
                // cleared above.
                s_LightingRemapIDList = mergeOption.RemoteIDRemapList;

                s_LightingReanmedList.Clear();

                // Maps each preset Id to its pre-merge name, keeping the first name per Id; a
                // merged item whose name differs records old name to new name.
                var nameMap = remoteData.DistinctBy(data => data.Id).Select(data => (data.Id, data.Name)).ToDictionary();
                foreach (var item in shareSettings.Lighting.LightingList)
                {
                    QEDebug.QE.Verify(item.ID != null);
                    if (nameMap.TryGetValue(item.ID, out var name))
                    {
                        QEDebug.QE.Verify(name != null);
                        QEDebug.QE.Verify(item.Name != null);

                        if (item.Name != name)
                        {
                            s_LightingReanmedList.Add(name, item.Name);
                        }
                    }
                }

                // backList starts with the presets whose names are system names. Each merged
                // setting is then folded in by Id, matched against the last entry with that Id.
                var backList = remoteData.Where(data => systemNameToIDList.ContainsKey(data.Name)).ToList();
                foreach (var setting in shareSettings.Lighting.LightingList)
                {
                    QEDebug.QE.Verify(setting.ID != null);
                    QEDebug.QE.Verify(setting.Name != null);

                    bool isSystem = systemNameToIDList.ContainsKey(setting.Name);

                    var newValue = BuildFromRemoteLight(setting, setting.ID, false, isSystem);

                    int index = backList.FindLastIndex(data => data.Id == setting.ID);

                    if (index == -1)
                    {
                        // An Id not yet in backList is appended.
                        backList.Add(newValue);
                    }
                    else if (isSystem == true)
                    {
                        // A system setting whose data differs from the stored system preset is
                        // appended beside it, so the stored system preset stays untouched; equal
                        // data adds nothing.
                        if (backList[index].IsSystem == true)
                        {
                            if (backList[index].DataEquals(newValue) == false)
                            {
                                backList.Add(newValue);
                            }
                        }
                        else
                        {
                            // A non-system entry carrying a system-named setting's Id is replaced
                            // by the system version.
                            backList[index] = newValue;
                        }
                    }
                    else
                    {
                        // A custom setting replaces the entry with its Id.
                        backList[index] = newValue;
                    }
                }

                currentProperty.Value = backList.ToArray();
            }
        }

        /// <summary>
        /// Makes one LightSettings per entry, in input order, all stamped with updateTimestamp and
        /// CreatedTime 0. State is 1 unless the effect is EMPTY.
        /// </summary>
        static DeviceSharedSetting.LightingInfo.LightSettings[] ConvertLighting2List(LIGHTING2_DATA[] datas, long updateTimestamp)
        {
            List<DeviceSharedSetting.LightingInfo.LightSettings> settings = new();

            foreach (var data in datas)
            {
                DeviceSharedSetting.LightingInfo.LightSettings info = new()
                {
                    CreatedTime = 0,
                    LastUpdateTime = updateTimestamp,
                    Info2 = new DeviceSharedSetting.LightingInfo.LightSettings.Light2Info
                    {
                        Group = (byte)data.Group,
                        Effect = (byte)data.Effect,
                        Color = data.Color,
                        Speed = data.AnimationSpeed,
                        Brightness = data.Brightness,
                        State = data.Effect != HIDV3LEDEffect.EMPTY ? 1 : 0,
                    },
                };

                settings.Add(info);
            }

            return settings.ToArray();
        }

        /// <summary>
        /// Syncs the second-generation lighting list with shared Lighting by pairing entries on
        /// Group and Effect. The shared list is rebuilt from the device data unless every entry
        /// pairs and at least one pair is newer than the property. In that case, the shared color,
        /// brightness and speed are copied into the device data.
        /// </summary>
        private static void Lighting2DataListSharedValidator(ref PROPERTY_ITEM[] localPropertys, ref PROPERTY_ITEM currentProperty, DeviceSharedSetting shareSettings, SyncProfileMergeType type, string productName)
        {
            QEDebug.QE.Verify(currentProperty.Value is LIGHTING2_DATA[], $"Invalid type: {currentProperty.Value}");

            var localData = (LIGHTING2_DATA[])currentProperty.Value;

            shareSettings.Lighting ??= new DeviceSharedSetting.LightingInfo();
            // Both levels are created when missing so the length check below can read the list.
            shareSettings.Lighting.LightingList ??= Array.Empty<DeviceSharedSetting.LightingInfo.LightSettings>();
            var remoteData = shareSettings.Lighting.LightingList;

            // Different counts cannot be paired one to one, so the shared list is rebuilt from the
            // device data, stamped with the property's timestamp.
            if (remoteData.Length != localData.Length)
            {
                shareSettings.Lighting.LightingList = ConvertLighting2List(localData, currentProperty.LastTimestamp);
            }
            else
            {
                bool isShareSettingsInfoFound = true;
                bool isLatestFound = false;
                long panelUpdateTimestamp = 0;

                // Pairs each local entry with the first remote entry that has the same Group and
                // Effect. Reaching a null remote or a null Info2 during the scan, or leaving a
                // local entry unpaired, marks the shared list unusable. panelUpdateTimestamp keeps
                // the newest pair time above the property's timestamp.
                for (int i = 0; i < localData.Length; i++)
                {
                    var local = localData[i];
                    bool found = false;
                    for (int j = 0; j < remoteData.Length; j++)
                    {
                        var remote = remoteData[j];

                        if (remote == null || remote.Info2 == null)
                        {
                            isShareSettingsInfoFound = false;
                            break;
                        }

                        if (remote.Info2.Group == (byte)local.Group && remote.Info2.Effect == (byte)local.Effect)
                        {
                            found = true;

                            // A pair that is not newer still counts as found but does not raise
                            // the timestamp.
                            if (remote.LastUpdateTime <= currentProperty.LastTimestamp)
                            {
                                break;
                            }

                            isLatestFound = true;
                            panelUpdateTimestamp = Math.Max(panelUpdateTimestamp, remote.LastUpdateTime);

                            break;
                        }
                    }

                    if (isShareSettingsInfoFound == false || found == false)
                    {
                        isShareSettingsInfoFound = false;
                        break;
                    }
                }

                // For example, a property at 100 with pairs at 90 and 120 takes the shared values
                // and is stamped 120, while pairs at 90 and 100 rebuild the shared list.
                if (isShareSettingsInfoFound == false || isLatestFound == false)
                {
                    shareSettings.Lighting.LightingList = ConvertLighting2List(localData, currentProperty.LastTimestamp);
                }
                else
                {
                    // Values are copied from every pair, including pairs older than the property.
                    for (int i = 0; i < localData.Length; i++)
                    {
                        var local = localData[i];
                        for (int j = 0; j < remoteData.Length; j++)
                        {
                            var remote = remoteData[j];
                            QEDebug.QE.Verify(remote != null);
                            QEDebug.QE.Verify(remote.Info2 != null);

                            if (remote.Info2.Group == (byte)local.Group && remote.Info2.Effect == (byte)local.Effect)
                            {
                                local.Color = remote.Info2.Color;
                                local.Brightness = (byte)remote.Info2.Brightness;
                                local.AnimationSpeed = (byte)remote.Info2.Speed;
                                // The modified entry is written back into localData so the array
                                // holds the new values.
                                localData[i] = local;
                                break;
                            }
                        }
                    }

                    // Replaces the caller's item through ref with a new item holding a copy of the
                    // merged array and the newest pair time.
                    currentProperty = new PROPERTY_ITEM
                    {
                        Name = currentProperty.Name,
                        Value = localData.ToArray(),
                        LastTimestamp = panelUpdateTimestamp
                    };
                }
            }

            // Logged for both outcomes, with the count of device entries.
            QEDebug.Log.Info($"Merge {currentProperty.Name} done, count={localData.Length}");
        }
    }
}
