/*
 * Keeps a list of profile presets and the name of the current one. A service side stores them
 * through the profile and handles requests, and a client side sends requests over IPC and receives
 * change notifications. A preset name can have a saved entry and, behind it, a modified copy
 * (IsModify); lookups scan from the end, so the copy wins, and saving turns the copy back into the
 * saved entry. Product and device change reports feed one aggregate changed flag, and the first
 * turn to changed splits the current preset into a modified copy. A backup of the current preset
 * is the baseline that update, rename and reset compare against, while add, copy, remove and
 * rename also record action entries.
 */
#define QE_DEBUG_L1

using System;
using System.Collections.Generic;
using System.Linq;
using QEDebug;

namespace QECommon.Feature
{
    /// <summary>
    /// Binds the generic preset feature to the profile preset data type and its props; the nested
    /// Service holds the logic, and the nested Client forwards requests and notifications.
    /// </summary>
    internal class ProfilePresetFeature : PresetFeature<PROFILE_PRESET_DATA, ProfilePresetsProp, ProfileCurrentPresetProp, ProfileCopyPresetProp, ProfileRemovePresetProp, ProfileUpdatePresetProp, ProfileSwitchPresetProp, ProfileResetPresetProp, ProfileRenamePresetProp>
    {
        #region Service
        /// <summary>
        /// Each handler copies the stored preset array into a list, edits it, then writes it back
        /// to m_PresetsProf and publishes it through m_PresetsProp. A request that fails
        /// re-notifies the unchanged current name and list, so subscribers get the existing state
        /// again.
        /// </summary>
        public class Service : BaseService<ProfilePresetsProp.Service, ProfileCurrentPresetProp.Service, ProfileCopyPresetProp.Service, ProfileRemovePresetProp.Service, ProfileUpdatePresetProp.Service, ProfileSwitchPresetProp.Service, ProfileResetPresetProp.Service, ProfileRenamePresetProp.Service, ProfilePresetProf, CurrentProfileProf, ProfilePresetActionInfoProf>
        {
            #region Programming Interface
            /// <summary>
            /// Registers the base props first, then the add, save and restore handlers and the
            /// stored values with their defaults: device flag 0, an empty list of changed products,
            /// the current local time as the last-change time, and an empty preset as the backup.
            /// </summary>
            public override void Register(ServiceIPC ipc,
                                          IProfile profile,
                                          MessageOwner pMessageOwner,
                                          PROFILE_PRESET_DATA[] defaultPresets,
                                          in STRING defaultPreset,
                                          LISTENER? pListener = null)
            {
                // Asserts that no listener is attached yet, before base registration runs.
                QE.Verify(m_pListener == null, "", "");

                base.Register(ipc, profile, pMessageOwner, defaultPresets, defaultPreset, pListener);

                // Add
                m_ProfileAddPresetProp.Register(ipc, OnAddPreset);

                // Save
                m_ProfileSavePresetProp.Register(ipc, OnSavePreset);

                // Profile data has been changed
                m_ProfileDataChangedProf.Register(profile, (byte)0);

                // Product data has been changed
                m_ProfileProductDataChangedProf.Register(profile, new string[0]);

                // LocalProfileLastTimeProf
                m_LocalProfileLastTimeProf.Register(profile, UtilTime.GetLoaclTime());

                // ProfileDataChanged
                m_ProfileDataChangedProp.Register(ipc);

                // BackupCurrentProfileSetting
                m_BackupCurrentProfileSettingProf.Register(profile, new PROFILE_PRESET_DATA());
                m_ProfileBackupCurrentSettingProp.Register(ipc);

                // Profile preset update
                m_ProfilePresetUpdateProp.Register(ipc);

                // Profile preset reset
                m_ProfileRestorePresetProp.Register(ipc, OnRestorePreset);

                // Other should apply the same profile settings
                m_ProfileBackupCurrentSettingProp.Register(ipc);
            }

            /// <summary>
            /// Removes the extra props in reverse order of Register and calls base.Unregister last,
            /// so the base props stay registered while the extra ones are removed.
            /// </summary>
            public override void Unregister(ServiceIPC ipc)
            {
                m_ProfileBackupCurrentSettingProp.Unregister(ipc);
                m_ProfileRestorePresetProp.Unregister(ipc);
                m_ProfilePresetUpdateProp.Unregister();
                m_BackupCurrentProfileSettingProf.Unregister();
                m_ProfileProductDataChangedProf.Unregister();
                m_ProfileDataChangedProp.Unregister(ipc);
                m_LocalProfileLastTimeProf.Unregister();
                m_ProfileDataChangedProf.Unregister();
                m_ProfileSavePresetProp.Unregister(ipc);
                m_ProfileAddPresetProp.Unregister(ipc);
                base.Unregister(ipc);
            }

            /// <summary>
            /// Once the base is ready, publishes the aggregate flag computed from the stored device
            /// flag and product list, so subscribers see the state read from the profile.
            /// </summary>
            public override void OnReady()
            {
                base.OnReady();
                byte value = BYTE.Convert(IsProfileChanged());
                QEDebug.Log.Info($"[ProfileDataChange] {value}");
                m_ProfileDataChangedProp.Notify(value);

                // Seeds the baseline from the current preset only when the stored backup has no
                // Id; otherwise the stored backup stays the baseline.
                if (string.IsNullOrEmpty(m_BackupCurrentProfileSettingProf.Get().Id))
                {
                    m_BackupCurrentProfileSettingProf.Set(GetCurrenPreset());
                }
                m_ProfileBackupCurrentSettingProp.Notify(m_BackupCurrentProfileSettingProf.Get());
            }

            /// <summary>
            /// Handles one product's change state. The current preset is split into a modified copy
            /// only when this report turns the aggregate flag to changed. For example, with no
            /// products listed, "X changed" gives [X] and turns false into true; a later "Y
            /// changed" gives [X, Y] with no flip, so nothing is marked again.
            /// </summary>
            public void ProfileDataChanged(string productName, bool bChanged)
            {
                if (OnProductDataChanged(productName, bChanged))
                {
                    if (bChanged)
                    {
                        TryMarkCurrentPresetModified();
                    }
                }
            }

            /// <summary>
            /// Keeps the stored set of product names with unsaved changes. A new change adds the
            /// name, a cleared change removes it, and a report that leaves membership as it is gets
            /// ignored. Returns whether the published aggregate flag flipped, which stays false
            /// while other products or the device flag keep it on.
            /// </summary>
            private bool OnProductDataChanged(string productName, bool bChanged)
            {
                string[] productDataChangeds = m_ProfileProductDataChangedProf.Get();
                List<string> products = new List<string>(productDataChangeds);
                if(products.Contains(productName))
                {
                    if(!bChanged)
                    {
                        products.Remove(productName);
                        m_ProfileProductDataChangedProf.Set(products.ToArray());
                        return InvalidProfileDataChange();
                    }
                }
                else
                {
                    if(bChanged)
                    {
                        products.Add(productName);
                        m_ProfileProductDataChangedProf.Set(products.ToArray());
                        return InvalidProfileDataChange();
                    }
                }

                return false;
            }

            /// <summary>
            /// Device-wide counterpart of ProfileDataChanged: it stores the byte flag and marks the
            /// current preset only when the aggregate flag turns on.
            /// </summary>
            public void GlobalProfileDataChanged(bool bChanged)
            {
                if (OnProfileDataChanged(bChanged))
                {
                    if (bChanged)
                    {
                        TryMarkCurrentPresetModified();
                    }
                }
            }

            /// <summary>
            /// Writes the device flag only when the value differs, then lets
            /// InvalidProfileDataChange decide whether the aggregate flipped. Save, remove, rename,
            /// update and reset also call it; clearing the device part leaves the aggregate on
            /// while any product names remain.
            /// </summary>
            private bool OnProfileDataChanged(bool bChanged)
            {
                byte byChange = BYTE.Convert(bChanged);
                if (m_ProfileDataChangedProf.Get() != byChange)
                {
                    m_ProfileDataChangedProf.Set(byChange);
                    return InvalidProfileDataChange();
                }
                return false;
            }

            /// <summary>
            /// Scans from the end, so for a name with both a saved entry and a modified copy, the
            /// copy at the back is hit first. A system entry or an unmodified saved entry gets a
            /// new modified copy appended that keeps its Id and SourceId; an existing modified copy
            /// is overwritten in place. Returns false when no entry has the current name.
            /// </summary>
            private bool TryMarkCurrentPresetModified()
            {
                bool bChanged = false;
                PROFILE_PRESET_DATA currentData = GetCurrenPreset();
                var presets = new List<PROFILE_PRESET_DATA> (m_PresetsProp.Get());
                for (int i = presets.Count - 1; i >= 0; --i)
                {
                    if (presets[i].Name == currentData.Name)
                    {
                        bool bIsSystem = presets[i].IsSystem;
                        long loaclTime = UtilTime.GetLoaclTime();
                        // The clone keeps the current preset's settings, and its identity fields
                        // are then taken from the matched entry.
                        var data = currentData.Clone();
                        data.Id = presets[i].Id;
                        data.SourceId = presets[i].SourceId;
                        // The copy of a system preset becomes a user-side entry (IsSystem false)
                        // and gets a fresh creation time; a user preset keeps its own creation
                        // time.
                        if(bIsSystem)
                        {
                            data.CreatedTimestamp = loaclTime;
                        }
                        else
                        {
                            data.CreatedTimestamp = presets[i].CreatedTimestamp;
                        }
                        data.LastTimestamp = loaclTime;
                        data.NameTimestamp = loaclTime;
                        data.ColorTimestamp = loaclTime;
                        data.IsModify = true;
                        data.IsSystem = false;
                        // Reached for a system entry or an unmodified saved one. The original
                        // stays, and the copy goes to the back, where reverse lookups prefer it.
                        if (bIsSystem || !presets[i].IsModify)
                        {
                            presets.Add(data);

                            // Only a copy of a system preset is logged as an ADD action.
                            if(bIsSystem)
                            {
                                var info = new PROFILE_ACTION_ITEM_INFO()
                                {
                                    ID = data.Id,
                                    Name = data.Name,
                                    Action = ProfileActionType.ADD,
                                };
                                AddActionInfoProfile(info);
                            }
                        }
                        else
                        {
                            presets[i] = data;
                        }
                        // Stores the list through the profile, then refreshes m_PresetsProp with
                        // UpdateBuffer instead of the Notify that the request handlers use.
                        m_PresetsProf.Set(presets.ToArray());
                        m_PresetsProp.UpdateBuffer(presets.ToArray());

                        bChanged = true;
                        break;
                    }
                }
                return bChanged;
            }

            /// <summary>
            /// 设备配置状态
            /// </summary>
            public bool IsProfileChanged()
            {
                // The aggregate state is true when the device flag converts to true or at least
                // one product is listed. For example, flag 0 with [X] gives true, and flag 0 with
                // [] gives false.
                bool bDeviceSettingChanged = BYTE.Convert(m_ProfileDataChangedProf.Get());
                bool bProductSettingChaned = m_ProfileProductDataChangedProf.Get().Length > 0;
                return bDeviceSettingChanged || bProductSettingChaned;
            }

            /// <summary>
            /// Recomputes the aggregate flag and publishes it only when it differs from the value
            /// last held by m_ProfileDataChangedProp. The return value tells callers whether it
            /// flipped, and the first flip to true is what triggers TryMarkCurrentPresetModified.
            /// </summary>
            private bool InvalidProfileDataChange()
            {
                byte byChange = BYTE.Convert(IsProfileChanged());
                if (m_ProfileDataChangedProp.Get() != byChange)
                {
                    QEDebug.Log.Info($"[ProfileDataChange] {byChange}");
                    m_ProfileDataChangedProp.Notify(byChange);
                    return true;
                }
                return false;
            }

            /// <summary>
            /// 手动同步操作
            /// </summary>
            public void SyncProfileFinished()
            {
                // Takes the current preset as the new baseline, then re-publishes the backup, the
                // current name and the list, so clients receive the stored state as it stands
                // after the sync.
                m_BackupCurrentProfileSettingProf.Set(GetCurrenPreset());
                m_ProfileBackupCurrentSettingProp.Notify(m_BackupCurrentProfileSettingProf.Get());
                m_CurrentPresetProp.Notify(m_CurrentProf.Get());
                m_PresetsProp.Notify(m_PresetsProf.Get());
            }
            #endregion

            #region IClassFunctionDefinable
            public bool IsExceedLimited()
            {
                // Counts distinct names, so a saved entry and its modified copy count once. The
                // limit is exceeded only above 20: 20 distinct names returns false, and 21 returns
                // true.
                List<string> presets = m_PresetsProf.Get().Select(preset => preset.Name).Distinct().ToList();
                QEDebug.Log.Info($"[UserProfile] IsExceedLimited current preset count is {presets.Count}, max profile preset count is {20}.");
                if (presets.Count > 20)
                {
                    return true;
                }

                return false;
            }

            public long GetLocalProfileLastTime()
            {
                // Returns the local-time stamp that the add, copy, remove, save, switch and reset
                // handlers refresh.
                return m_LocalProfileLastTimeProf.Get();
            }

            public void SetLocalProfileLastTime(long value)
            {
                // Overwrites the stamp with the caller's value; no notification is sent.
                m_LocalProfileLastTimeProf.Set(value);
            }
            #endregion

            #region IPresetFeatureServiceListend
            /// <summary>
            /// 供同步服务直接调用的接口
            /// </summary>
            public void Switch(in string name)
            {
                // Lets in-process code switch presets through the base SwitchPreset without an IPC
                // request.
                SwitchPreset(name);
            }
             
            protected override bool ShouldForceNotifyPresetsChanged()
            {
                // Tells the base not to force presets-changed notifications for this feature.
                return false;
            }

            /// <summary>
            /// Rebuilds the stored list. Entries that fail Valid() are dropped with a warning,
            /// stored system entries are replaced by the default system presets, and valid user
            /// entries follow in their stored order. Always returns true, with the rebuilt list in
            /// resetPresets.
            /// </summary>
            protected override bool VerifyPreset(in PROFILE_PRESET_DATA[] presets, out PROFILE_PRESET_DATA[] resetPresets)
            {
                Dictionary<string, string> dicIdtoName = new Dictionary<string, string>();
                List<string> lstSystemName = new();
                foreach (PROFILE_PRESET_DATA preset in presets)
                {
                    if (!preset.Valid())
                    {
                        Log.Warning($"[Preset] Invalid profile detected, remove it! name={preset.Name}, id={preset.Id}, sourceId={preset.SourceId}");
                        continue;
                    }

                    if (preset.IsSystem)
                    {
                        lstSystemName.Add(preset.Name);
                        continue;
                    }

                    if (!dicIdtoName.ContainsKey(preset.Name))
                    {
                        dicIdtoName.Add(preset.Name, GetUniqueName(preset.Name, MAX_NAME_BYTE, DEFAULT_ENCODING, new (dicIdtoName.Values)));
                    }
                }

                PROFILE_PRESET_DATA[] defaultPresets = m_DefaultPresets;
                // Gives each default preset the LastTimestamp of the first stored entry with the
                // same name. For example, a stored entry named Game with LastTimestamp 500 makes
                // the default Game carry 500; defaults with no stored match keep their own value.
                for (int i = 0; i < defaultPresets.Length; ++i)
                {
                    var data = defaultPresets[i];
                    foreach (var p in presets)
                    {
                        if (data.Name == p.Name)
                        {
                            data.LastTimestamp = p.LastTimestamp;
                            defaultPresets[i] = data;
                            break;
                        }
                    }
                }

                List<PROFILE_PRESET_DATA> profileValues = new ();
                // Only defaults flagged IsSystem are kept, and they come first, so user presets
                // sit after all system ones whatever their stored positions were.
                profileValues.AddRange(defaultPresets.Where(p => p.IsSystem));
                profileValues.AddRange(presets.Where(p => !p.IsSystem && p.Valid()));
                resetPresets = profileValues.ToArray();
                return true;
            }

            /// <summary>
            /// No action is taken when the base reports a change of the current name.
            /// </summary>
            protected override void OnProfileCurrentChanged(in STRING current)
            {
            }

            protected override void OnProfilePresetsChanged(in PROFILE_PRESET_DATA[] values)
            {
            }

            /// <summary>
            /// Saves the current preset through the same path as a client save request.
            /// </summary>
            public void Save()
            {
                STRING profileName = m_CurrentProf.Get();
                OnSavePreset(profileName);
            }

            // 添加
            private void OnAddPreset(in USER_PROFILE_CREATION_PRESET value)
            {
                // Runs for add requests; the value carries the new name and color.
                PrintValue(@"Preset-Add", new STRING(value.Name));
                List<PROFILE_PRESET_DATA> values = new List<PROFILE_PRESET_DATA>(m_PresetsProf.Get());
                var data = GetPresetDataByName(value.Name);
                // Any entry with the same name blocks the add, whether it is a system entry, a
                // saved entry or a modified copy; the unchanged current name and list are
                // re-published instead.
                for(int i = 0;i< values.Count;i++)
                {
                    if (values[i].Name == value.Name)
                    {
                        QEDebug.Log.Warning("[ProfilePreset] Add failed, founded " + value.Name);

                        m_CurrentPresetProp.Notify(m_CurrentProf.Get());
                        m_PresetsProp.Notify(values.ToArray());
                        return;
                    }
                }

                // One timestamp feeds all four time fields, so a new preset starts with equal
                // creation, last, name and color times. SourceId is the empty Guid string, while
                // copies take a SourceId from GetSystemPresetId.
                long timestamp = UtilTime.GetLoaclTime();
                var preset = new PROFILE_PRESET_DATA
                {
                    Name = value.Name,
                    SourceId = Guid.Empty.ToString(),
                    Color = value.Color,
                    Id = Guid.NewGuid().ToString(),
                    LastTimestamp = timestamp,
                    NameTimestamp = timestamp,
                    ColorTimestamp = timestamp,
                    CreatedTimestamp = timestamp,
                };
                values.Add(preset);
                m_PresetsProf.Set(values.ToArray());

                // Publishes the list before notifying the listener and logging the ADD action,
                // then refreshes the local last-change time.
                m_PresetsProp.Notify(values.ToArray());
                m_pListener?.OnAddPreset?.Invoke(new STRING(value.Name));

                var info = new PROFILE_ACTION_ITEM_INFO()
                {
                    ID = preset.Id,
                    Name = preset.Name,
                    Action = ProfileActionType.ADD,
                };
                AddActionInfoProfile(info);
                m_LocalProfileLastTimeProf.Set(UtilTime.GetLoaclTime());
            }

            // 保存
            private void OnSavePreset(in STRING value)
            {
                // Handles a save request. For one name the loop tracks a saved entry (destIndex),
                // a modified copy (sourceIndex) and whether a system entry exists. For a user
                // preset, the copy overwrites the saved entry, keeping that entry's
                // CreatedTimestamp, and its own slot is removed. For a system preset, the copy
                // stays beside the system entry as a plain user entry.
                PrintValue(@"Preset-Save", value);
                List<PROFILE_PRESET_DATA> values = new List<PROFILE_PRESET_DATA>(m_PresetsProf.Get());

                var backupData = m_BackupCurrentProfileSettingProf.Get();

                int sourceIndex = -1;
                int destIndex = -1;
                bool bContains = false;
                bool bSystem = false;
                // Example: saving Game in [Game(system), Work, Game(modified)] sets bSystem at
                // index 0 and sourceIndex=2 at index 2, and the copy becomes an unmodified Game at
                // index 2. Saving Game in [Work, Game, Game(modified)] sets destIndex=1, then
                // merges index 2 into index 1 and removes index 2.
                for(int i = 0;i< values.Count;i++)
                {
                    var data = values[i];
                    if (data.Name == value.Name)
                    {
                        bContains = true;
                        if(data.IsSystem)
                        {
                            bSystem = true;
                            // A system entry is never a source or a destination; it only marks
                            // that the copy derives from a system preset.
                            continue;
                        }

                        if (data.IsModify)
                        {
                            sourceIndex = i;
                        }
                        else
                        {
                            destIndex = i;
                        }

                        // Acts as soon as a modified copy is seen. Copies are appended behind
                        // their saved entry, so destIndex is already set when a saved entry
                        // exists.
                        if (sourceIndex >= 0)
                        {
                            if (destIndex >= 0)
                            {
                                data = values[sourceIndex].Clone();
                                data.CreatedTimestamp = values[destIndex].CreatedTimestamp;
                                data.LastTimestamp = UtilTime.GetLoaclTime();
                                data.IsModify = false;
                                values[destIndex] = data;
                                values.RemoveAt(sourceIndex);

                                m_BackupCurrentProfileSettingProf.Set(data);
                                m_ProfileBackupCurrentSettingProp.Notify(data);
                            }
                            else if (bSystem)
                            {
                                data = values[sourceIndex].Clone();
                                data.LastTimestamp = UtilTime.GetLoaclTime();
                                data.IsModify = false;
                                values[sourceIndex] = data;
                            }

                            // Takes the saved preset as the baseline when the backup names a
                            // different preset; in the merge case the backup was already set
                            // above.
                            if (backupData.Name != data.Name)
                            {
                                m_BackupCurrentProfileSettingProf.Set(data);
                                m_ProfileBackupCurrentSettingProp.Notify(data);
                            }

                            // Saving clears only the device part of the flag; the aggregate stays
                            // on while product names are still listed.
                            OnProfileDataChanged(false);
                            var profileValues = values.ToArray();
                            m_PresetsProf.Set(profileValues);
                            m_PresetsProp.Notify(profileValues);
                            m_pListener?.OnPresetsChanged?.Invoke(profileValues);
                            m_LocalProfileLastTimeProf.Set(UtilTime.GetLoaclTime());

                            m_pListener?.OnSavePreset?.Invoke(value);
                            return;
                        }
                    }
                }

                // Reached when no modified copy exists. An unknown name re-publishes the unchanged
                // state and does not call the save listener.
                if (!bContains)
                {
                    QEDebug.Log.Warning($"[Preset] Not found {value.Name}, sourceIndex={sourceIndex}, destIndex={destIndex}.");
                    m_CurrentPresetProp.Notify(m_CurrentProf.Get());
                    m_PresetsProp.Notify(values.ToArray());
                    return;
                }

                // With only a saved entry, takes it as the baseline when the backup names another
                // preset, then clears the device flag and re-publishes without changing the list.
                if ((destIndex != -1) && 
                    (backupData.Name != values[destIndex].Name))
                {
                    var dataBackup = values[destIndex].Clone();
                    m_BackupCurrentProfileSettingProf.Set(dataBackup);
                    m_ProfileBackupCurrentSettingProp.Notify(dataBackup);
                }

                OnProfileDataChanged(false);

                m_CurrentPresetProp.Notify(m_CurrentProf.Get());
                m_PresetsProp.Notify(values.ToArray());
                m_LocalProfileLastTimeProf.Set(UtilTime.GetLoaclTime());

                m_pListener?.OnSavePreset?.Invoke(value);
            }

            /// <summary>
            /// Handles a copy request. It needs an existing source name and no entry that matches
            /// the target's Name, IsSystem and IsModify together. The new user preset's SourceId
            /// comes from GetSystemPresetId: the source's own Id when the source is a system
            /// preset, otherwise the source's SourceId. A copy of a copy therefore inherits the
            /// first source's SourceId.
            /// </summary>
            protected override void OnCopyPreset(in PRESET_COPY<PROFILE_PRESET_DATA> value)
            {
                PrintValue(@"Preset-Copy", value);

                /// It's not allow to copy the preset with system
                QEDebug.QE.Verify(!value.Data.IsSystem, "", "");

                List<PROFILE_PRESET_DATA> values = new(m_PresetsProf.Get());
                if (GetPresetDataByName(value.SourceName) == null)
                {
                    Log.Warning("[Preset] Copy failed, cannot found " + value.SourceName);
                    m_PresetsProp.Notify(values.ToArray());
                    return;
                }

                var targetData = value.Data;
                // The match also compares IsSystem and IsModify, so an entry with the target's
                // name but different flags does not block the copy.
                if (values.FindIndex(item => item.Name == targetData.Name &&
                                             item.IsSystem == targetData.IsSystem &&
                                             item.IsModify == targetData.IsModify) == -1)
                {
                    long timestamp = UtilTime.GetLoaclTime();
                    var data = value.Data;
                    // The clone keeps the requested settings; its identity, flags and all four
                    // timestamps are then replaced, so the result is a fresh unmodified user
                    // preset.
                    PROFILE_PRESET_DATA preset = data.Clone();
                    preset.Name = value.Data.Name;
                    preset.SourceId = GetSystemPresetId(value.SourceName);
                    preset.Id = Guid.NewGuid().ToString();
                    preset.IsSystem = false;
                    preset.IsModify = false;
                    preset.LastTimestamp = timestamp;
                    preset.NameTimestamp = timestamp;
                    preset.ColorTimestamp = timestamp;
                    preset.CreatedTimestamp = timestamp;
                    values.Add(preset);
                    m_PresetsProf.Set(values.ToArray());

                    m_PresetsProp.Notify(values.ToArray());
                    // The listener receives the preset as stored, with its new Id and SourceId,
                    // not the request's data.
                    m_pListener?.OnCopyPreset?.Invoke(new PRESET_COPY<PROFILE_PRESET_DATA>()
                    {
                        SourceName = value.SourceName,
                        Data = preset
                    });

                    var info = new PROFILE_ACTION_ITEM_INFO()
                    {
                        ID = preset.Id,
                        Name = preset.Name,
                        Action = ProfileActionType.ADD,
                    };
                    AddActionInfoProfile(info);
                    m_LocalProfileLastTimeProf.Set(UtilTime.GetLoaclTime());
                }
                else
                {
                    Log.Warning("[Preset] Copy failed, target exist " + value.Data.Name);
                    m_CurrentPresetProp.Notify(m_CurrentProf.Get());
                    m_PresetsProp.Notify(values.ToArray());
                }
            }

            // 删除
            protected override void OnRemovePreset(in STRING value)
            {
                // Handles a remove request. Every entry with the name is deleted, so a saved
                // preset and its modified copy go together.
                PrintValue(@"Preset-Remove", value);
                List<PROFILE_PRESET_DATA> values = new List<PROFILE_PRESET_DATA>(m_PresetsProp.Get());

                // Walks backwards so that RemoveAt does not shift indexes still to be visited. For
                // each removed entry, a DELETE action is logged when RemoveLocalAddActionProfile
                // returns false for its Id.
                for (int i = values.Count - 1; i >= 0; --i)
                {
                    if (values[i].Name == value.Name)
                    {
                        var preset = values[i];
                        values.RemoveAt(i);

                        if(!RemoveLocalAddActionProfile(preset.Id))
                        {
                            var info = new PROFILE_ACTION_ITEM_INFO()
                            {
                                ID = preset.Id,
                                Name = preset.Name,
                                Action = ProfileActionType.DELETE,
                            };
                            AddActionInfoProfile(info);
                        }

                        m_LocalProfileLastTimeProf.Set(UtilTime.GetLoaclTime());
                    }
                }
                // values.Last() below needs at least one remaining preset.
                QEDebug.QE.Verify(values.Count > 0, "", "");

                // When the current preset is removed, the listener first gets a REMOVE reset if
                // unsaved changes exist. The device flag is then cleared, and the last remaining
                // entry becomes current; the switch events report the removed name as the old one.
                if(value.Name == m_CurrentProf.Get().Name)
                {
                    if(IsProfileChanged())
                    {
                        m_pListener?.OnResetPreset?.Invoke(value.Name, PresetResetType.REMOVE);
                    }

                    OnProfileDataChanged(false);

                    STRING profileName = new STRING(values.Last().Name);
                    m_CurrentProf.Set(profileName);
                    m_CurrentPresetProp.Notify(profileName);
                    m_pListener?.OnCurrentPresetChanged?.Invoke(profileName);
                    m_pListener?.OnSwitchPreset?.Invoke(value, m_CurrentProf.Get());

                    // GetCurrenPreset reads m_PresetsProf, which still holds the list from before
                    // the removal because it is written only below. The new current name is found
                    // there all the same, because only entries of the removed name are gone.
                    var backupData = GetCurrenPreset();
                    m_BackupCurrentProfileSettingProf.Set(backupData);
                    m_ProfileBackupCurrentSettingProp.Notify(backupData);
                }

                var profileValues = values.ToArray();
                m_PresetsProf.Set(profileValues);
                m_PresetsProp.Notify(profileValues);
                m_pListener?.OnRemovePreset?.Invoke(value);
            }

            // 更新
            protected override void OnUpdatePreset(in PROFILE_PRESET_DATA value)
            {
                // Handles an update request. The edit is applied to the last entry with the name,
                // which is the modified copy when one exists; the handler returns after that
                // single entry.
                PrintValue(@"Preset-Update", value);
                List<PROFILE_PRESET_DATA> values = new List<PROFILE_PRESET_DATA>(m_PresetsProp.Get());
                string name = value.Name;

                var backupData = m_BackupCurrentProfileSettingProf.Get();

                for (int i = values.Count - 1; i >= 0; --i)
                {
                    var item = values[i];
                    if (item.Name == value.Name)
                    {
                        // Editing an existing modified copy: if the edit makes it equal to the
                        // first entry with the name, the copy is merged away; otherwise the copy
                        // is overwritten.
                        if (values[i].IsModify)
                        {
                            QEDebug.QE.Verify(!values[i].IsSystem, "", "");

                            // 可能存在
                            int firstIndex = values.FindIndex(item => item.Name == name);
                            QEDebug.QE.Verify(firstIndex != -1, "", "");
                            var data = values[firstIndex];
                            // Merge example: for [Game(system), Game(modified)] updated back to
                            // the system data, index 1 is removed and index 0 stays. firstIndex is
                            // below i, so RemoveAt(i) does not move it.
                            if (firstIndex != i && data.DataEquals(value))
                            {
                                bool bSystem = values[firstIndex].IsSystem;

                                // Merge
                                values.RemoveAt(i);

                                // Only the copy of a system preset gets a DELETE action, matching
                                // the ADD that is logged when such a copy is created.
                                if (bSystem)
                                {
                                    if(!RemoveLocalAddActionProfile(item.Id))
                                    {
                                        var info = new PROFILE_ACTION_ITEM_INFO()
                                        {
                                            ID = item.Id,
                                            Name = item.Name,
                                            Action = ProfileActionType.DELETE,
                                        };
                                        AddActionInfoProfile(info); 
                                    }
                                }

                                data = values[firstIndex];
                                item = data.Clone();
                                item.LastTimestamp = UtilTime.GetLoaclTime();
                                values[firstIndex] = item;

                                // The device flag follows whether the remaining entry still
                                // differs from the baseline backup.
                                OnProfileDataChanged(!backupData.DataEquals(item));
                            }
                            else
                            {
                                // Keeps the copy's Id, SourceId and CreatedTimestamp.
                                // ColorTimestamp moves to the new LastTimestamp only when the
                                // color changed, and NameTimestamp comes from the incoming data.
                                data = value;
                                item = data.Clone();
                                item.Id = values[i].Id;
                                item.SourceId = values[i].SourceId;

                                item.IsSystem = false;
                                item.IsModify = true;
                                item.CreatedTimestamp = values[i].CreatedTimestamp;
                                item.LastTimestamp = UtilTime.GetLoaclTime();
                                if (item.Color != values[i].Color)
                                {
                                    item.ColorTimestamp = item.LastTimestamp;
                                }
                                else
                                {
                                    item.ColorTimestamp = values[i].ColorTimestamp;
                                }
                                values[i] = item;

                                OnProfileDataChanged(true);
                            }
                        }
                        else
                        {
                            // First edit of a saved or system entry: the edit becomes a modified
                            // copy appended at the back and keeps the original's Id, SourceId and
                            // NameTimestamp, while the original stays as the save target. A system
                            // origin also gets a fresh CreatedTimestamp and an ADD action.
                            bool bSystem = values[i].IsSystem;

                            var data = value;
                            item = data.Clone();
                            item.Id = values[i].Id;
                            item.SourceId = values[i].SourceId;
                            item.NameTimestamp = values[i].NameTimestamp;
                            item.IsModify = true;
                            item.IsSystem = false;
                            item.LastTimestamp = UtilTime.GetLoaclTime();
                            if(bSystem)
                            {
                                item.CreatedTimestamp = item.LastTimestamp;
                            }
                            else
                            {
                                item.CreatedTimestamp = values[i].CreatedTimestamp;
                            }
                            if (item.Color != values[i].Color)
                            {
                                item.ColorTimestamp = item.LastTimestamp;
                            }
                            else
                            {
                                item.ColorTimestamp = values[i].ColorTimestamp;
                            }

                            if (bSystem || !values[i].IsModify)
                            {
                                values.Add(item);

                                if(bSystem)
                                {
                                    var info = new PROFILE_ACTION_ITEM_INFO()
                                    {
                                        ID = item.Id,
                                        Name = item.Name,
                                        Action = ProfileActionType.ADD,
                                    };
                                    AddActionInfoProfile(info);
                                }
                            }
                            else
                            {
                                values[i] = item;
                            }

                            OnProfileDataChanged(true);
                        }

                        // Notifies the listener first, then stores the list and refreshes it with
                        // UpdateBuffer instead of Notify.
                        m_pListener?.OnCurrentPresetDataChanged?.Invoke(item);
                        m_PresetsProf.Set(values.ToArray());
                        m_PresetsProp.UpdateBuffer(values.ToArray());

                        return;
                    }
                }

                // No entry has the name, so the unchanged state is re-published.
                Log.Warning("[Preset] Not found " + value.Name);
                m_CurrentPresetProp.Notify(m_CurrentProf.Get());
                m_PresetsProp.Notify(m_PresetsProf.Get());
            }

            /// <summary>
            /// Replace requests have no effect for profile presets.
            /// </summary>
            protected override void OnReplacePreset(in STRING oldName, PROFILE_PRESET_DATA value)
            {
            }

            /// <summary>
            /// Handles a switch request. The last entry with the name, which is a modified copy if
            /// one exists, is reported as the current data. The switch event then receives the old
            /// and the new name; the old one is still readable because m_CurrentProf is overwritten
            /// only afterwards. The backup is then taken from the newly current preset.
            /// </summary>
            protected override void OnSwitchPreset(in STRING value)
            {
                PrintValue(@"Preset-Switch", value);

                foreach (var data in new List<PROFILE_PRESET_DATA>(m_PresetsProp.Get().Reverse()))
                {
                    if (data.Name == value.Name)
                    {
                        m_pListener?.OnCurrentPresetDataChanged?.Invoke(data);
                        m_pListener?.OnSwitchPreset?.Invoke(m_CurrentProf.Get(), value);
                        m_CurrentProf.Set(value);
                        m_CurrentPresetProp.Notify(value);

                        // Update current preset
                        m_BackupCurrentProfileSettingProf.Set(GetCurrenPreset());
                        m_ProfileBackupCurrentSettingProp.Notify(m_BackupCurrentProfileSettingProf.Get());

                        m_LocalProfileLastTimeProf.Set(UtilTime.GetLoaclTime());
                        return;
                    }
                }

                Log.Warning("[Preset] Not found " + value.Name);
                m_CurrentPresetProp.Notify(m_CurrentProf.Get());
                m_PresetsProp.Notify(m_PresetsProf.Get());
            }

            /// <summary>
            /// The in-process call and the IPC handler below share Reset, so both restore paths
            /// behave the same.
            /// </summary>
            public void RestorePreset(in PROFILE_RESET_INFO value)
            {
                Reset(value);
            }
            private void OnRestorePreset(in PROFILE_RESET_INFO value)
            {
                Reset(value);
            }

            /// <summary>
            /// The base reset callback does nothing; restores go through Reset with
            /// PROFILE_RESET_INFO instead.
            /// </summary>
            protected override void OnResetPreset(in STRING value)
            {
                
            }
            /// <summary>
            /// Handles a restore. A user-side entry with the name is dropped when it is a modified
            /// copy, or when the name belongs to a system preset and a FACTORY reset is asked for.
            /// Each remaining entry must be unmodified and gets a new LastTimestamp. When that
            /// entry has the backup's Id, its color and name are taken back from the backup.
            /// </summary>
            private void Reset(in PROFILE_RESET_INFO value)
            {
                PrintValue(@"Preset-Reset", value);
                List<PROFILE_PRESET_DATA> values = new List<PROFILE_PRESET_DATA>(m_PresetsProp.Get());
                bool bContains = false;
                bool bSystem = IsSystemPreset(value.Name);
                bool bCurrent = m_CurrentProf.Get().Name == value.Name;
                var backupData = m_BackupCurrentProfileSettingProf.Get();
                for (int i = 0; i < values.Count; ++i)
                {
                    var item = values[i];
                    if (item.Name == value.Name)
                    {
                        bContains = true;
                        
                        // Remove custom preset, covered by other preset
                        if (!item.IsSystem && (item.IsModify || (bSystem && value.Type == PresetResetType.FACTORY)))
                        {
                            // i-- keeps the loop on the element that slid into the removed slot.
                            values.RemoveAt(i--);
                            if (bSystem)
                            {
                                if(!RemoveLocalAddActionProfile(item.Id))
                                {
                                    var info = new PROFILE_ACTION_ITEM_INFO()
                                    {
                                        ID = item.Id,
                                        Name = item.Name,
                                        Action = ProfileActionType.DELETE,
                                    };
                                    AddActionInfoProfile(info);
                                }
                            }
                            m_LocalProfileLastTimeProf.Set(UtilTime.GetLoaclTime());
                            continue;
                        }

                        QEDebug.QE.Verify(!item.IsModify, "", "");
                        item.LastTimestamp = UtilTime.GetLoaclTime();

                        // 非共享数据，目前只有颜色是附加数据
                        if (backupData.Id == item.Id)
                        {
                            item.Color = backupData.Color;

                            // It's not a current product setting, so we use the data from device id.
                            if (item.Name != backupData.Name)
                            {
                                if(m_CurrentProf.Get().Name == item.Name)
                                {
                                    var profileName = new STRING() { Name = backupData.Name };
                                    m_CurrentProf.Set(profileName);
                                    // The current name is refreshed with UpdateBuffer, not Notify.
                                    m_CurrentPresetProp.UpdateBuffer(profileName);
                                }

                                item.Name = backupData.Name;

                                m_pListener?.OnRenamePreset?.Invoke(new PRESET_RENAME()
                                {
                                    SourceName = values[i].Name,
                                    DestName = backupData.Name,
                                });

                                var info = new PROFILE_ACTION_ITEM_INFO()
                                {
                                    ID = item.Id,
                                    Name = item.Name,
                                };
                                RenameActionInfoProfile(info);
                            }
                            // Publishes the restored entry on the preset-update prop, which
                            // clients bind to OnProfileSettingChanged.
                            m_ProfilePresetUpdateProp.Set(item);
                        }

                        values[i] = item;
                        m_pListener?.OnCurrentPresetDataChanged?.Invoke(item);

                        m_LocalProfileLastTimeProf.Set(UtilTime.GetLoaclTime());
                    }
                }

                // An unknown name re-publishes the unchanged state. Otherwise the list is stored
                // and published, and the listener receives the reset type.
                if(!bContains)
                {
                    Log.Warning("[Preset] Not found " + value.Name);

                    m_CurrentPresetProp.Notify(m_CurrentProf.Get());
                    m_PresetsProp.Notify(m_PresetsProf.Get());
                }
                else
                {
                    var profileValues = values.ToArray();
                    m_PresetsProf.Set(profileValues);
                    m_PresetsProp.Notify(profileValues);

                    m_pListener?.OnResetPreset?.Invoke(value.Name, value.Type);
                    // bCurrent was read before the loop, so a preset renamed back to the backup's
                    // name still counts as current and clears the device flag.
                    if(bCurrent)
                    {
                        OnProfileDataChanged(false);
                    }
                }
            }

            /// <summary>
            /// Handles a rename request. It refuses a system source or a destination name already
            /// in use, then renames every entry with the source name, so a saved preset and its
            /// modified copy stay paired, and logs a rename action for each.
            /// </summary>
            protected override void OnRenamePreset(in PRESET_RENAME value)
            {
                PrintValue(@"Preset-Rename", value);
                // A rename to the same name is asserted against; the destination check below would
                // reject it anyway, since the source name exists.
                QEDebug.QE.Verify(value.SourceName != value.DestName, "", "");

                List<PROFILE_PRESET_DATA> values = new(m_PresetsProp.Get());
                string sourceName = value.SourceName;
                if (values.Any(item => item.Name == sourceName && item.IsSystem))
                {
                    Log.Warning("[Preset] Rename failed, sourceName is system! From " + value.SourceName + " to " + value.DestName);
                    m_CurrentPresetProp.Notify(m_CurrentProf.Get());
                    m_PresetsProp.Notify(m_PresetsProf.Get());
                    return;
                }

                string destName = value.DestName;
                if (values.Any(item => item.Name == destName))
                {
                    Log.Warning("[Preset] Rename failed, destName is exist! From " + value.SourceName + " to " + value.DestName);
                    m_CurrentPresetProp.Notify(m_CurrentProf.Get());
                    m_PresetsProp.Notify(m_PresetsProf.Get());
                    return;
                }

                bool found = false;
                var backupData = m_BackupCurrentProfileSettingProf.Get();
                // One local time is shared by all renamed entries, so their name and last times
                // match.
                long loaclTime = UtilTime.GetLoaclTime();
                for (int i = 0; i < values.Count; i++)
                {
                    var p = values[i];
                    if (p.Name == value.SourceName)
                    {
                        found = true;
                        p.Name = value.DestName;
                        p.NameTimestamp = loaclTime;
                        p.LastTimestamp = loaclTime;
                        values[i] = p;
                        // For the current preset, the device flag is recomputed against the backup
                        // for each renamed entry, and the last one processed decides.
                        if (value.SourceName == m_CurrentProf.Get().Name)
                        {
                            OnProfileDataChanged(!backupData.DataEquals(p));
                        }

                        var info = new PROFILE_ACTION_ITEM_INFO()
                        {
                            ID = p.Id,
                            Name = p.Name,
                        };
                        RenameActionInfoProfile(info);
                    }
                }

                if (found)
                {
                    // The current name moves only after the loop, because the loop compares
                    // SourceName with the current name on every match.
                    if (value.SourceName == m_CurrentProf.Get().Name)
                    {
                        STRING name = new STRING(value.DestName);
                        m_CurrentProf.Set(name);
                        m_CurrentPresetProp.Notify(name);
                    }

                    m_PresetsProf.Set(values.ToArray());
                    m_PresetsProp.Notify(values.ToArray());
                    m_pListener?.OnRenamePreset?.Invoke(value);
                }
                else
                {
                    Log.Warning("[Preset] Not found " + value.SourceName);
                    m_CurrentPresetProp.Notify(m_CurrentProf.Get());
                    m_PresetsProp.Notify(m_PresetsProf.Get());
                }
            }
            #endregion

            #region 
            /// <summary>
            /// Returns the last entry with the current name, so a modified copy wins over its saved
            /// entry. If no entry matches, it asserts and returns an empty preset.
            /// </summary>
            public override PROFILE_PRESET_DATA GetCurrenPreset()
            {
                STRING profileName = m_CurrentProf.Get();
                foreach (var data in m_PresetsProf.Get().Reverse())
                {
                    if (data.Name == profileName.Name)
                    {
                        return data;
                    }
                }
                QEDebug.QE.Verify(false, "[Preset] Cannot found current Profile=" + profileName.Name + "!", "");
                return new PROFILE_PRESET_DATA();
            }

            /// <summary>
            /// Keeps the current name pointing at an existing preset. When the name is missing, the
            /// last entry in the list becomes current through the profile's SetProperty, and the
            /// backup is taken from it.
            /// </summary>
            protected override void AdjustCurrentPreset()
            {
                STRING profileName = m_CurrentProf.Get();
                PROFILE_PRESET_DATA[] presets = m_PresetsProf.Get();
                foreach (var preset in presets)
                {
                    if (preset.Name == profileName.Name)
                    {
                        return;
                    }
                }

                QEDebug.QE.Verify(presets.Length > 0, "", "");
                QEDebug.QE.Verify(m_pProfile != null, "", "");
                STRING name = new STRING() { Name = presets[presets.Length - 1].Name };
                m_pProfile.SetProperty(CurrentProfileProf.ID, name, m_CurrentProf);
                m_BackupCurrentProfileSettingProf.Set(GetCurrenPreset());
                m_ProfileBackupCurrentSettingProp.Notify(m_BackupCurrentProfileSettingProf.Get());
            }

            public int GetPresetCount() => m_PresetsProp.Get().Length;

            /// <summary>
            /// Returns a new array, so callers can replace elements without changing the stored
            /// array.
            /// </summary>
            public PROFILE_PRESET_DATA[] GetAllPresetData() => new ReadOnlySpan<PROFILE_PRESET_DATA>(m_PresetsProp.Get()).ToArray();

            /// <summary>
            /// Searches from the end. A modified copy keeps the Id of the entry it came from, so
            /// the copy is returned for that Id. Returns null for an unknown Id.
            /// </summary>
            public PROFILE_PRESET_DATA? GetPresetDataByID(string id)
            {
                foreach (var data in m_PresetsProp.Get().Reverse())
                {
                    if (data.Id == id)
                    {
                        return data;
                    }
                }
                return null;
            }

            /// <summary>
            /// Searches from the end, so the modified copy is returned when one exists; null for an
            /// unknown name.
            /// </summary>
            public override PROFILE_PRESET_DATA? GetPresetDataByName(string name)
            {
                foreach (var data in m_PresetsProp.Get().Reverse())
                {
                    if (data.Name == name)
                    {
                        return data;
                    }
                }
                return null;
            }

            /// <summary>
            /// True only when a system entry has the name; a user entry or copy with that name does
            /// not count.
            /// </summary>
            public bool IsSystemPreset(string name)
            {
                List<string> systemNames = new(); 
                systemNames.AddRange(m_PresetsProf.Get().Where(item => item.IsSystem).Select(item => item.Name));
                return systemNames.ToArray().Contains(name);
            }


            /// <summary>
            /// Scans forward, so the saved entry is hit before a modified copy. A system entry
            /// yields its own Id, a user entry its SourceId, and an unknown name an empty string.
            /// </summary>
            public string GetSystemPresetId(string name)
            {
                var presets = m_PresetsProf.Get();
                foreach (var preset in presets)
                {
                    if (preset.Name == name)
                    {
                        if(preset.IsSystem)
                        {
                            return preset.Id;
                        }

                        return preset.SourceId;
                    }
                }

                return "";
            }

            /// <summary>
            /// Matches by name only and ignores the IsSystem and IsModify flags that the copy
            /// handler also compares.
            /// </summary>
            protected static bool ExistPreset(List<PROFILE_PRESET_DATA> values, in PROFILE_PRESET_DATA value)
            {
                foreach (var item in values)
                {
                    if (item.Name == value.Name)
                    {
                        return true;
                    }
                }
                return false;
            }

            /// <summary>
            /// The base's parameterless reset does nothing for profile presets.
            /// </summary>
            public override void Reset(bool bApplyToDevice = false)
            {
            }
            #endregion

            #region
            /// <summary>
            /// Replaces the first entry whose Id matches and stores the list without publishing it.
            /// A modified copy shares the Id of its origin, so the forward scan replaces the saved
            /// entry. An unknown Id leaves the list untouched.
            /// </summary>
            public void ResetPreset(in PROFILE_PRESET_DATA data)
            {
                List<PROFILE_PRESET_DATA> values = new List<PROFILE_PRESET_DATA>(m_PresetsProf.Get());
                for (int i = 0; i < values.Count; ++i)
                {
                    if (values[i].Id == data.Id)
                    {
                        values[i] = data;
                        m_PresetsProf.Set(values.ToArray());
                        break;
                    }
                }
            }

            /// <summary>
            /// Copies Name and Time from the first item with the given id onto the first stored
            /// action with that id, stores the list and stops. Nothing is stored when either side
            /// lacks the id.
            /// </summary>
            public void ResetAction(in PROFILE_ACTION_ITEM_INFO[] items, string id)
            {
                List<PROFILE_ACTION_ITEM_INFO> values = new List<PROFILE_ACTION_ITEM_INFO>(m_ActionInfoProf.Get());
                for (int i = 0; i < values.Count; ++i)
                {
                    PROFILE_ACTION_ITEM_INFO info = values[i];
                    foreach (var item in items)
                    {
                        if (id == info.ID && id == item.ID)
                        {
                            info.Name = item.Name;
                            info.Time = item.Time;
                            values[i] = info;
                            m_ActionInfoProf.Set(values.ToArray());
                            return;
                        }
                    }
                }
            }
            #endregion

            #region Internal Member Variable
            #region 添加Preset
            /// <summary>
            /// Service end of add requests; Register binds it to OnAddPreset.
            /// </summary>
            private readonly ProfileAddPresetProp.Service m_ProfileAddPresetProp = new ProfileAddPresetProp.Service();
            #endregion

            #region 保存Preset
            /// <summary>
            /// Service end of save requests; Register binds it to OnSavePreset.
            /// </summary>
            private readonly ProfileSavePresetProp.Service m_ProfileSavePresetProp = new ProfileSavePresetProp.Service();
            #endregion

            #region Profile Data Change Operation
            /// <summary>
            /// Device-level change flag stored in the profile as a byte; it starts at 0 in
            /// Register.
            /// </summary>
            private readonly ProfileDataChangedProf m_ProfileDataChangedProf = new ProfileDataChangedProf();
            #endregion

            #region Product Data Change Operation
            /// <summary>
            /// Names of products with unsaved changes; a non-empty list keeps the aggregate flag
            /// on.
            /// </summary>
            private readonly ProfileProductDataChangedProf m_ProfileProductDataChangedProf = new ProfileProductDataChangedProf();
            #endregion

            #region Local Profile Last Time Operation
            /// <summary>
            /// Local time of the last change to the list or to the current preset.
            /// </summary>
            private readonly LocalProfileLastTimeProf m_LocalProfileLastTimeProf = new LocalProfileLastTimeProf();
            #endregion

            #region Profile Data Change Operation
            /// <summary>
            /// Aggregate changed flag as published to clients; InvalidProfileDataChange compares
            /// against its last value.
            /// </summary>
            private readonly ProfileDataChangedProp.Service m_ProfileDataChangedProp = new ProfileDataChangedProp.Service();
            #endregion

            #region BackupCurrentSetting Operation
            /// <summary>
            /// Baseline copy of the current preset, which update, rename and reset compare against;
            /// the prop below publishes it.
            /// </summary>
            private readonly BackupCurrentProfileSettingProf m_BackupCurrentProfileSettingProf = new BackupCurrentProfileSettingProf();
            private readonly ProfileBackupCurrentSettingProp.Service m_ProfileBackupCurrentSettingProp = new ProfileBackupCurrentSettingProp.Service();
            #endregion

            #region Profile Operation
            /// <summary>
            /// Carries a restored entry to clients.
            /// </summary>
            private readonly ProfilePresetUpdateProp.Service m_ProfilePresetUpdateProp = new ProfilePresetUpdateProp.Service();
            /// <summary>
            /// Receives restore requests, which OnRestorePreset handles.
            /// </summary>
            private readonly ProfileRestorePresetProp.Service m_ProfileRestorePresetProp = new ProfileRestorePresetProp.Service();
            #endregion
            #endregion     
        }
        #endregion

        #region Client
        /// <summary>
        /// Subscribes to the aggregate changed flag and to the backup, binds preset-update pushes
        /// to the listener, and sends add, save and restore requests over the IPC connection held
        /// in m_pIPC.
        /// </summary>
        public class Client : BaseClient<ProfilePresetsProp.Client,
                                         ProfileCurrentPresetProp.Client,
                                         ProfileCopyPresetProp.Client,
                                         ProfileRemovePresetProp.Client,
                                         ProfileUpdatePresetProp.Client,
                                         ProfileSwitchPresetProp.Client,
                                         ProfileResetPresetProp.Client,
                                         ProfileRenamePresetProp.Client,
                                         ProfilePresetFeature>, IPropListened<ProfileDataChangedProp, byte>
                                                              , IPropListened<ProfileBackupCurrentSettingProp, PROFILE_PRESET_DATA>
        {
            /// <summary>
            /// The same listener passed to the base, kept here with its profile-specific type for
            /// the extra callbacks.
            /// </summary>
            private IProfilePresetFeatureClientListend m_pClientListener;
            public Client(IProfilePresetFeatureClientListend listener) : base(listener)
            {
                m_pClientListener = listener;
            }
            #region
            /// <summary>
            /// Binds the update prop to the listener before registering it on the IPC, so the prop
            /// has a handler by the time it is registered.
            /// </summary>
            public override void Register(ClientIPC ipc)
            {
                base.Register(ipc);

                // 配置变更监听
                m_ProfileDataChangedProp.Subscribe(ipc, this);

                m_ProfilePresetUpdateProp.Bind(m_pClientListener.OnProfileSettingChanged);
                m_ProfilePresetUpdateProp.Register(ipc);

                // 订阅当前设置
                m_ProfileBackupCurrentSettingProp.Subscribe(ipc, this);
            }

            /// <summary>
            /// Does nothing without an IPC connection; otherwise undoes Register in reverse order,
            /// with base.Unregister last.
            /// </summary>
            public override void Unregister()
            {
                if (m_pIPC != null)
                {
                    m_ProfileBackupCurrentSettingProp.Unsubscribe(m_pIPC);
                    m_ProfilePresetUpdateProp.Unregister(m_pIPC);
                    m_ProfilePresetUpdateProp.Unbind();
                    m_ProfileDataChangedProp.Unsubscribe(m_pIPC);
                    base.Unregister();
                }
            }
            #endregion

            #region
            #region Add
            /// <summary>
            /// Asserts an IPC connection, then sends the request on the add prop, whose service end
            /// runs OnAddPreset.
            /// </summary>
            public void AddPreset(in USER_PROFILE_CREATION_PRESET preset)
            {
                QEDebug.QE.Verify(m_pIPC != null, "", "");
                m_ProfileAddPresetProp.Set(m_pIPC!, preset);
            }
            #endregion

            #region Save
            /// <summary>
            /// Sends the preset name on the save prop, whose service end runs OnSavePreset.
            /// </summary>
            public void SavePreset(in STRING name)
            {
                QEDebug.QE.Verify(m_pIPC != null, "", "");
                m_ProfileSavePresetProp.Set(m_pIPC, name);
            }
            #endregion

            #region Preset Reset
            /// <summary>
            /// Sends the reset info on the restore prop, whose service end runs Reset through
            /// OnRestorePreset.
            /// </summary>
            public void RestorePreset(in PROFILE_RESET_INFO info)
            {
                QEDebug.QE.Verify(m_pIPC != null, "", "");
                m_ProfileRestorePresetProp.Set(m_pIPC, info);
            }
            private readonly ProfileAddPresetProp.Client m_ProfileAddPresetProp = new ProfileAddPresetProp.Client();
            private readonly ProfileSavePresetProp.Client m_ProfileSavePresetProp = new ProfileSavePresetProp.Client();
            #endregion
            #endregion

            #region
            #region Profile Data Change Operation
            private readonly ProfileDataChangedProp.Client m_ProfileDataChangedProp = new ProfileDataChangedProp.Client();
            /// <summary>
            /// Forwards the aggregate changed flag to the listener as the raw byte.
            /// </summary>
            void IPropListened<ProfileDataChangedProp, byte>.OnChanged(in byte value)
            {
                m_pClientListener.OnProfileDataChanged(value);
            }
            #endregion

            #region Profile Operation
            private readonly ProfilePresetUpdateProp.Client m_ProfilePresetUpdateProp = new ProfilePresetUpdateProp.Client();
            private readonly ProfileRestorePresetProp.Client m_ProfileRestorePresetProp = new ProfileRestorePresetProp.Client();
            #endregion

            #region Backup Current Setting Operation
            private readonly ProfileBackupCurrentSettingProp.Client m_ProfileBackupCurrentSettingProp = new ProfileBackupCurrentSettingProp.Client();
            /// <summary>
            /// Forwards each new baseline backup of the current preset to the listener.
            /// </summary>
            void IPropListened<ProfileBackupCurrentSettingProp, PROFILE_PRESET_DATA>.OnChanged(in PROFILE_PRESET_DATA value)
            {
                m_pClientListener.OnProfileCurrentBackupSettingChanged(value);
            }
            #endregion
            #endregion
        }
        #endregion
    }
}
