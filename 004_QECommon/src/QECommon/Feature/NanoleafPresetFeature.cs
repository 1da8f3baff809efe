#if V4L2RENDER
using QE.Util;
#endif

using QEDebug;

using QECommon.Nanoleaf;

using System.Diagnostics.CodeAnalysis;

namespace QECommon.Feature
{
    internal class NanoleafPresetFeature
    {
        #region Device Agent Feature
        [ExcludeFromCodeCoverage]
        public class Service
        {
            readonly NanoleafScenePresetListProf   m_PresetsProf = new ();
            readonly NanoleafSelectedSceneProf m_SceneCurrentPresetProf = new ();
            readonly NanoleafSelectedAudioReactiveProf m_AudioReactiveCurrentPresetProf = new ();
            readonly NanoleafScenePresetListProp.Service   m_ScenePresetListProp = new ();
            readonly NanoleafCurrentSceneModePresetProp.Service m_CurrentSceneModePresetProp = new ();
            readonly NanoleafCurrentAudioReactiveModePresetProp.Service m_CurrentAudioReactiveModePresetProp = new ();
            readonly NanoleafPresetsProp.Service           m_PresetsProp = new ();
            readonly NanoleafCopyPresetProp.Service        m_CopyPresetProp = new ();
            readonly NanoleafCopyPresetAckProp.Service     m_CopyPresetAckProp = new ();
            readonly NanoleafRemovePresetProp.Service      m_RemovePresetProp = new ();
            readonly NanoleafRemovePresetAckProp.Service   m_RemovePresetAckProp = new ();
            readonly NanoleafUpdatePresetProp.Service      m_UpdatePresetProp = new ();
            readonly NanoleafUpdatePresetAckProp.Service   m_UpdatePresetAckProp = new ();
            readonly NanoleafSwitchPresetProp.Service      m_SwitchPresetProp = new ();
            readonly NanoleafSwitchPresetAckProp.Service   m_SwitchPresetAckProp = new ();
            readonly NanoleafResetPresetProp.Service       m_ResetPresetProp = new ();
            readonly NanoleafResetPresetAckProp.Service    m_ResetPresetAckProp = new ();
            readonly NanoleafRenamePresetProp.Service      m_RenamePresetProp = new ();
            readonly NanoleafRenamePresetAckProp.Service   m_RenamePresetAckProp = new ();
            Action<string>? m_OnCurrentPresetCommand = null;
            Action<NANOLEAF_PRESET>? m_OnCurrentPresetDataCommand = null;
            Func<ModeType>? m_GetCurrentModeType = null;

            public void Register(AsyncServiceIPC ipc, IProfile profile, MessageOwner pMessageOwner, Action<string>? onCurrentPresetCommand = null, Action<NANOLEAF_PRESET>? onCurrentPresetDataCommand = null, Func<ModeType>? getCurrentModeType = null)
            {
                m_OnCurrentPresetCommand = onCurrentPresetCommand;
                m_OnCurrentPresetDataCommand = onCurrentPresetDataCommand;
                m_GetCurrentModeType = getCurrentModeType;
                m_PresetsProf.Register(profile, NanoleafPresetHelper.DEFAULT_PRESETS, OnProfilePresetsChanged, pMessageOwner: pMessageOwner);
                m_SceneCurrentPresetProf.Register(profile, ResolveCurrentPresetId(NanoleafPresetHelper.DEFAULT_PRESETS,"4679A753-128C-48B3-AD9C-D1B4C5044C6D", ModeType.SCENE), OnProfileSceneCurrentPresetChanged, pMessageOwner: pMessageOwner);
                m_AudioReactiveCurrentPresetProf.Register(profile, ResolveCurrentPresetId(NanoleafPresetHelper.DEFAULT_PRESETS,"8B5D388A-7CE5-4867-B41A-79C2B54CFDFD", ModeType.AUDIO_REACTIVE),OnProfileAudioReactiveCurrentPresetChanged, pMessageOwner: pMessageOwner);

                m_ScenePresetListProp.Register(ipc,pListener: null);
                m_ScenePresetListProp.UpdateBuffer(m_PresetsProf.Get());

                m_CurrentSceneModePresetProp.Register(ipc,pListener: null);
                m_CurrentSceneModePresetProp.UpdateBuffer(new STRING(m_SceneCurrentPresetProf.Get()));

                m_CurrentAudioReactiveModePresetProp.Register(ipc, pListener: null);
                m_CurrentAudioReactiveModePresetProp.UpdateBuffer(new STRING(m_AudioReactiveCurrentPresetProf.Get()));

                m_PresetsProp.Register(ipc,pListener: null);
                m_PresetsProp.UpdateBuffer(m_PresetsProf.Get());
                m_CopyPresetProp.Register(ipc, OnIPCCopyPreset);
                m_CopyPresetAckProp.Register(ipc);
                m_RemovePresetProp.Register(ipc, OnIPCRemovePreset);
                m_RemovePresetAckProp.Register(ipc);
                m_UpdatePresetProp.Register(ipc, OnIPCUpdatePreset);
                m_UpdatePresetAckProp.Register(ipc);
                m_SwitchPresetProp.Register(ipc, OnIPCSwitchPreset);
                m_SwitchPresetAckProp.Register(ipc);
                m_ResetPresetProp.Register(ipc, OnIPCResetPreset);
                m_ResetPresetAckProp.Register(ipc);
                m_RenamePresetProp.Register(ipc, OnIPCRenamePreset);
                m_RenamePresetAckProp.Register(ipc);
            }

            public void Unregister(AsyncServiceIPC ipc)
            {
                m_RenamePresetAckProp.Unregister();
                m_RenamePresetProp.Unregister(ipc);
                m_ResetPresetAckProp.Unregister();
                m_ResetPresetProp.Unregister(ipc);
                m_SwitchPresetAckProp.Unregister();
                m_SwitchPresetProp.Unregister(ipc);
                m_UpdatePresetAckProp.Unregister();
                m_UpdatePresetProp.Unregister(ipc);
                m_RemovePresetAckProp.Unregister();
                m_RemovePresetProp.Unregister(ipc);
                m_CopyPresetAckProp.Unregister();
                m_CopyPresetProp.Unregister(ipc);
                m_PresetsProp.Unregister(ipc);
                m_CurrentAudioReactiveModePresetProp.Unregister(ipc);
                m_CurrentSceneModePresetProp.Unregister(ipc);
                m_ScenePresetListProp.Unregister(ipc);
                m_AudioReactiveCurrentPresetProf.Unregister();
                m_SceneCurrentPresetProf.Unregister();
                m_PresetsProf.Unregister();
                m_OnCurrentPresetCommand = null;
                m_OnCurrentPresetDataCommand = null;
                m_GetCurrentModeType = null;
            }

            public void OnReady()
            {
                var calibratedPresets = CalibratePresetSystemFlags(m_PresetsProf.Get());
                if(!calibratedPresets.SequenceEqual(m_PresetsProf.Get()))
                {
                    m_PresetsProf.Set(calibratedPresets);
                }

                m_SceneCurrentPresetProf.Set(ResolveCurrentPresetId(calibratedPresets, m_SceneCurrentPresetProf.Get(), ModeType.SCENE));
                m_AudioReactiveCurrentPresetProf.Set(ResolveCurrentPresetId(calibratedPresets, m_AudioReactiveCurrentPresetProf.Get(), ModeType.AUDIO_REACTIVE));

                m_ScenePresetListProp.Notify(calibratedPresets);
                m_PresetsProp.Notify(calibratedPresets);
                NotifyCurrentPreset(ModeType.SCENE);
                NotifyCurrentPreset(ModeType.AUDIO_REACTIVE);
            }

            public void Reset()
            {
                m_PresetsProf.Set(NanoleafPresetHelper.DEFAULT_PRESETS);
                m_PresetsProp.Notify(NanoleafPresetHelper.DEFAULT_PRESETS);
                m_ScenePresetListProp.Notify(NanoleafPresetHelper.DEFAULT_PRESETS);
                m_SceneCurrentPresetProf.Set(ResolveCurrentPresetId(NanoleafPresetHelper.DEFAULT_PRESETS, "4679A753-128C-48B3-AD9C-D1B4C5044C6D", ModeType.SCENE));
                m_AudioReactiveCurrentPresetProf.Set(ResolveCurrentPresetId(NanoleafPresetHelper.DEFAULT_PRESETS,"8B5D388A-7CE5-4867-B41A-79C2B54CFDFD", ModeType.AUDIO_REACTIVE));
                NotifyCurrentPreset(ModeType.SCENE);
                NotifyCurrentPreset(ModeType.AUDIO_REACTIVE);
            }

            public NANOLEAF_PRESET[] GetPresetList()
            {
                return m_PresetsProf.Get();
            }

            public void SetPresetList(NANOLEAF_PRESET[] value)
            {
                m_PresetsProf.Set(value);
                m_PresetsProp.Notify(m_PresetsProf.Get());
                m_SceneCurrentPresetProf.Set(ResolveCurrentPresetId(value, m_SceneCurrentPresetProf.Get(), ModeType.SCENE));
                m_AudioReactiveCurrentPresetProf.Set(ResolveCurrentPresetId(value, m_AudioReactiveCurrentPresetProf.Get(), ModeType.AUDIO_REACTIVE));
                NotifyCurrentPreset(ModeType.SCENE);
                NotifyCurrentPreset(ModeType.AUDIO_REACTIVE);
            }

            public string GetCurrentPreset()
            {
                return GetCurrentPreset(GetCurrentModeType());
            }

            public string GetCurrentPreset(ModeType modeType)
            {
                return GetCurrentPresetCore(modeType);
            }

            public void SetCurrentPreset(string value)
            {
                SetCurrentPreset(value, GetCurrentModeType());
            }

            public void SetCurrentPreset(string value, ModeType modeType)
            {
                if(string.IsNullOrWhiteSpace(value))
                {
                    SetCurrentPresetCore(modeType, value);
                    NotifyCurrentPreset(modeType);
                    return;
                }

                SetCurrentPresetCore(modeType, ResolveCurrentPresetId(m_PresetsProf.Get(), value, modeType));
                NotifyCurrentPreset(modeType);
            }

            public void CopyPreset(string sourceName, in NANOLEAF_PRESET data)
            {
                PRESET_COPY<NANOLEAF_PRESET> request = new()
                {
                    SourceName = sourceName,
                    Data = data
                };

                ApplyCopyPreset(in request);
            }

            public void RemovePreset(string id)
            {
                STRING request = new(id);
                ApplyRemovePreset(in request);
            }

            public void UpdatePreset(in NANOLEAF_PRESET data)
            {
                ApplyUpdatePreset(in data);
            }

            public void SwitchPreset(string id)
            {
                STRING request = new(id);
                ApplySwitchPreset(in request, notifyDevice: true);
            }

            public void ResetPreset(string id)
            {
                STRING request = new(id);
                ApplyResetPreset(in request);
            }

            public void RenamePreset(string id, string destName)
            {
                PRESET_RENAME request = new()
                {
                    SourceName = id,
                    DestName = destName
                };

                ApplyRenamePreset(in request);
            }

            private void OnProfilePresetsChanged(in NANOLEAF_PRESET[] value)
            {
                m_ScenePresetListProp.Notify(value);
                m_PresetsProp.Notify(value);
            }

            private void OnProfileSceneCurrentPresetChanged(in string value)
            {
                m_CurrentSceneModePresetProp.Notify(new(value));
            }

            private void OnProfileAudioReactiveCurrentPresetChanged(in string value)
            {
                m_CurrentAudioReactiveModePresetProp.Notify(new(value));
            }

            private void OnIPCCopyPreset(in PRESET_COPY<NANOLEAF_PRESET> value)
            {
                ApplyCopyPreset(in value);
            }

            private void OnIPCRemovePreset(in STRING value)
            {
                ApplyRemovePreset(in value);
            }

            private void OnIPCUpdatePreset(in NANOLEAF_PRESET value)
            {
                ApplyUpdatePreset(in value);
            }

            private void OnIPCSwitchPreset(in STRING value)
            {
                ApplySwitchPreset(in value, notifyDevice: true);
            }

            private void OnIPCResetPreset(in STRING value)
            {
                ApplyResetPreset(in value);
            }

            private void OnIPCRenamePreset(in PRESET_RENAME value)
            {
                ApplyRenamePreset(in value);
            }

            private void NotifyPresetConfigToApp()
            {
                m_PresetsProp.Notify(m_PresetsProf.Get());
                NotifyCurrentPreset(ModeType.SCENE);
                NotifyCurrentPreset(ModeType.AUDIO_REACTIVE);
            }

            private void ApplyCopyPreset(in PRESET_COPY<NANOLEAF_PRESET> value)
            {
                var presets = m_PresetsProf.Get();
                var copiedPreset = value.Data;
                var now = GetCurrentUnixTimeSeconds();

                copiedPreset.IsSystem = false;
                copiedPreset.IsModify = false;
                copiedPreset.CreatedTime = now;
                copiedPreset.UpdateTime = now;

                var presetName = copiedPreset.Name;
                var presetId = copiedPreset.ID;
                if(presets.Any(item => item.Name == presetName && item.ModeType == copiedPreset.ModeType))
                {
                    IgnoreInvalidOperation(nameof(CopyPreset), $"Preset name already exists. Name={presetName}, ID={presetId}");
                    m_CopyPresetAckProp.Set(new(value, 0, $"Preset name already exists. Name={presetName}, ID={presetId}"));
                    NotifyPresetConfigToApp();
                    return;
                }

                m_CopyPresetAckProp.Set(new(value, 1, string.Empty));
                SetCurrentPresetCore(copiedPreset.ModeType, copiedPreset.ID);
                NotifyCurrentPreset(copiedPreset.ModeType);

                m_PresetsProf.Set([.. presets, copiedPreset]);
                m_PresetsProp.UpdateBuffer(m_PresetsProf.Get());
            }

            private void ApplyRemovePreset(in STRING value)
            {
                var presets = m_PresetsProf.Get();
                var presetId = value.Name;
                var targetPreset = NanoleafPresetHelper.GetLatestPresetById(presets, presetId);
                if(string.IsNullOrWhiteSpace(targetPreset.Name))
                {
                    IgnoreInvalidOperation(nameof(RemovePreset), $"Preset not found. ID={presetId}");
                    m_RemovePresetAckProp.Set(new(value, 0, $"Preset not found. ID={presetId}"));
                    NotifyPresetConfigToApp();
                    return;
                }
                var modeType = targetPreset.ModeType;
                if(targetPreset.IsSystem && !targetPreset.IsModify)
                {
                    IgnoreInvalidOperation(nameof(RemovePreset), $"Base system preset cannot be removed. ID={targetPreset.ID}, Name={targetPreset.Name}");
                    m_RemovePresetAckProp.Set(new(value, 0, $"Base system preset cannot be removed. ID={targetPreset.ID}, Name={targetPreset.Name}"));
                    NotifyPresetConfigToApp();
                    return;
                }

                var adjacentPresetId = ResolveAdjacentPresetIdOnRemoval(NanoleafPresetHelper.GetVisiblePresets(FilterPresetsByMode(presets, modeType)), targetPreset.ID);

                var updatedPresets = targetPreset.IsSystem
                    ? RemovePresetVersion(presets, in targetPreset)
                    : RemovePresetVersion(presets, targetPreset.ID);
                m_PresetsProf.Set(updatedPresets);
                m_PresetsProp.UpdateBuffer(m_PresetsProf.Get());

                if(GetCurrentPresetCore(modeType) == targetPreset.ID)
                {
                    var latestRestoredPreset = NanoleafPresetHelper.GetLatestPresetById(FilterPresetsByMode(updatedPresets, modeType), targetPreset.ID);
                    var fallbackPresetId = !string.IsNullOrWhiteSpace(latestRestoredPreset.ID)
                        ? latestRestoredPreset.ID
                        : adjacentPresetId;
                    SetCurrentPresetCore(modeType, ResolveCurrentPresetId(updatedPresets, fallbackPresetId, modeType));
                    NotifyCurrentPreset(modeType);
                }
                m_OnCurrentPresetCommand?.Invoke(GetCurrentPresetCore(modeType));

                m_RemovePresetAckProp.Set(new(value, 1, string.Empty));
            }

            private void ApplyUpdatePreset(in NANOLEAF_PRESET value)
            {
                var presets = m_PresetsProf.Get();
                var sourcePreset = ResolvePresetForMutation(presets, in value);
                if (string.IsNullOrWhiteSpace(sourcePreset.Name))
                {
                    IgnoreInvalidOperation(nameof(UpdatePreset), $"Preset not found. Name={value.Name}, ID={value.ID}");
                    m_UpdatePresetAckProp.Set(new(value, 0, $"Preset not found. Name={value.Name}, ID={value.ID}"));
                    NotifyPresetConfigToApp();
                    return;
                }

                var now = GetCurrentUnixTimeSeconds();
                var nextPreset = value;
                if(string.IsNullOrWhiteSpace(nextPreset.ID))
                {
                    nextPreset.ID = sourcePreset.ID;
                }
                nextPreset.IsSystem = sourcePreset.IsSystem;

                NANOLEAF_PRESET[] updatedPresets;
                if(sourcePreset.IsModify)
                {
                    var index = Array.FindIndex(presets, item => item.Equals(sourcePreset));
                    if(index < 0)
                    {
                        IgnoreInvalidOperation(nameof(UpdatePreset), $"Modified preset version not found. Name={sourcePreset.Name}, ID={sourcePreset.ID}");
                        m_UpdatePresetAckProp.Set(new(value, 0, $"Modified preset version not found. Name={sourcePreset.Name}, ID={sourcePreset.ID}"));
                        NotifyPresetConfigToApp();
                        return;
                    }

                    nextPreset.IsModify = true;
                    nextPreset.CreatedTime = sourcePreset.CreatedTime;
                    nextPreset.UpdateTime = now;
                    updatedPresets = presets.AsSpan().ToArray();
                    updatedPresets[index] = nextPreset;
                }
                else
                {
                    nextPreset.IsModify = true;
                    nextPreset.CreatedTime = now;
                    nextPreset.UpdateTime = now;
                    updatedPresets= [.. presets, nextPreset];
                }

                m_PresetsProf.Set(updatedPresets);
                m_PresetsProp.UpdateBuffer(m_PresetsProf.Get());
                m_UpdatePresetAckProp.Set(new(value, 1, string.Empty));

                if(GetCurrentPresetCore(nextPreset.ModeType) == sourcePreset.ID)
                {
                    m_OnCurrentPresetDataCommand?.Invoke(nextPreset);
                }
            }

            private void ApplySwitchPreset(in STRING value, bool notifyDevice)
            {
                var presetId = value.Name;
                var presets = m_PresetsProf.Get();
                var targetPreset = NanoleafPresetHelper.GetLatestPresetById(presets, presetId);
                if (string.IsNullOrWhiteSpace(targetPreset.Name))
                {
                    IgnoreInvalidOperation(nameof(SwitchPreset), $"Preset not found. ID={presetId}");
                    m_SwitchPresetAckProp.Set(new(value, 0, $"Preset not found. ID={presetId}"));
                    NotifyPresetConfigToApp();
                    return;
                }
                var modeType = targetPreset.ModeType;

                SetCurrentPresetCore(modeType, targetPreset.ID);
                NotifyCurrentPreset(modeType);
                m_SwitchPresetAckProp.Set(new(value, 1, string.Empty));
                if (notifyDevice)
                {
                    m_OnCurrentPresetCommand?.Invoke(targetPreset.Name);
                }
            }

            private void ApplyResetPreset(in STRING value)
            {
                var presetId = value.Name;
                var presets = m_PresetsProf.Get();
                var currentPreset = NanoleafPresetHelper.GetLatestPresetById(presets, presetId);
                if (string.IsNullOrWhiteSpace(currentPreset.Name))
                {
                    IgnoreInvalidOperation(nameof(ResetPreset), $"Preset not found. ID={presetId}");
                    m_ResetPresetAckProp.Set(new(currentPreset, 0, $"Preset not found. ID={presetId}"));
                    NotifyPresetConfigToApp();
                    return;
                }
                var currentModeType = currentPreset.ModeType;

                if (currentPreset.IsModify)
                {
                    var restoredPresets = RemovePresetVersion(presets, in currentPreset);
                    m_PresetsProf.Set(restoredPresets);
                    m_PresetsProp.UpdateBuffer(m_PresetsProf.Get());

                    var resetPreset = NanoleafPresetHelper.GetLatestPresetById(FilterPresetsByMode(restoredPresets, currentModeType), currentPreset.ID);
                    resetPreset.UpdateTime = GetCurrentUnixTimeSeconds();

                    if(GetCurrentPresetCore(currentModeType) == currentPreset.ID)
                    {
                        SetCurrentPresetCore(currentModeType, ResolveCurrentPresetId(restoredPresets, resetPreset.ID, currentModeType));
                        NotifyCurrentPreset(currentModeType);
                    }

                    m_ResetPresetAckProp.Set(new(resetPreset, 1, string.Empty));
                    m_OnCurrentPresetCommand?.Invoke(GetCurrentPresetCore(currentModeType));
                    return;
                }

                var updatedPresets = presets.AsSpan().ToArray();
                var defaultPreset = currentPreset.IsSystem
                    ? NanoleafPresetHelper.DEFAULT_PRESETS.FirstOrDefault(item => item.ModeType == currentModeType && item.ID == currentPreset.ID)
                    : default;
                if(!string.IsNullOrWhiteSpace(defaultPreset.ID))
                {
                    var index = Array.FindIndex(updatedPresets, item => item.Equals(currentPreset));
                    if(index < 0)
                    {
                        IgnoreInvalidOperation(nameof(ResetPreset), $"Default preset version not found. Name={currentPreset.Name}, ID={currentPreset.ID}");
                        m_ResetPresetAckProp.Set(new(currentPreset, 0, $"Default preset version not found. Name={currentPreset.Name}, ID={currentPreset.ID}"));
                        NotifyPresetConfigToApp();
                        return;
                    }

                    defaultPreset.UpdateTime = GetCurrentUnixTimeSeconds();
                    updatedPresets[index] = defaultPreset;
                    m_PresetsProf.Set(updatedPresets);
                    m_PresetsProp.UpdateBuffer(m_PresetsProf.Get());

                    if(GetCurrentPresetCore(currentModeType) == currentPreset.ID)
                    {
                        SetCurrentPresetCore(currentModeType, defaultPreset.ID);
                        NotifyCurrentPreset(currentModeType);
                    }

                    m_ResetPresetAckProp.Set(new(currentPreset, 1, string.Empty));
                }
                else
                {
                    IgnoreInvalidOperation(nameof(ResetPreset), $"Preset does not support reset. Name={currentPreset.Name}, ID={currentPreset.ID}");
                    m_ResetPresetAckProp.Set(new(currentPreset, 0, $"Preset does not support reset. Name={currentPreset.Name}, ID={currentPreset.ID}"));
                    NotifyPresetConfigToApp();
                    return;
                }
                m_OnCurrentPresetCommand?.Invoke(GetCurrentPresetCore(currentModeType));
            }

            private void ApplyRenamePreset(in PRESET_RENAME value)
            {
                var sourceName = value.SourceName;
                var destName = value.DestName;
                if (string.IsNullOrWhiteSpace(sourceName) || string.IsNullOrWhiteSpace(destName))
                {
                    IgnoreInvalidOperation(nameof(RenamePreset), $"Invalid preset rename request. ID={sourceName}, Dest={destName}");
                    m_RenamePresetAckProp.Set(new(value, 0, $"Invalid preset rename request. ID={sourceName}, Dest={destName}"));
                    NotifyPresetConfigToApp();
                    return;
                }

                var presets = m_PresetsProf.Get().AsSpan().ToArray();
                var existingPreset = NanoleafPresetHelper.GetLatestPresetById(presets, sourceName);
                if (string.IsNullOrWhiteSpace(existingPreset.Name) || existingPreset.Name == destName)
                {
                    IgnoreInvalidOperation(nameof(RenamePreset), $"Invalid preset rename request. ID={sourceName}, Dest={destName}");
                    m_RenamePresetAckProp.Set(new(value, 0, $"Invalid preset rename request. ID={sourceName}, Dest={destName}"));
                    NotifyPresetConfigToApp();
                    return;
                }
                var modeType = existingPreset.ModeType;

                if (FilterPresetsByMode(presets, modeType).Any(item => item.Name == destName))
                {
                    IgnoreInvalidOperation(nameof(RenamePreset), $"Destination preset name already exists. Dest={destName}");
                    m_RenamePresetAckProp.Set(new(value, 0, $"Destination preset name already exists. Dest={destName}"));
                    NotifyPresetConfigToApp();
                    return;
                }

                if (existingPreset.IsSystem)
                {
                    IgnoreInvalidOperation(nameof(RenamePreset), $"System preset cannot be renamed. ID={existingPreset.ID}");
                    m_RenamePresetAckProp.Set(new(value, 0, $"System preset cannot be renamed. ID={existingPreset.ID}"));
                    NotifyPresetConfigToApp();
                    return;
                }

                var updatedPresets = new List<NANOLEAF_PRESET>();
                foreach (var preset in presets)
                {
                    if (preset.ModeType != modeType)
                    {
                        updatedPresets.Add(preset);
                        continue;
                    }

                    if (preset.ID != existingPreset.ID)
                    {
                        updatedPresets.Add(preset);
                        continue;
                    }

                    updatedPresets.Add(preset with
                    {
                        Name = destName,
                        UpdateTime = GetCurrentUnixTimeSeconds()
                    });
                }

                m_PresetsProf.Set(updatedPresets.ToArray());
                m_PresetsProp.UpdateBuffer(m_PresetsProf.Get());
                m_RenamePresetAckProp.Set(new(value, 1, string.Empty));
            }

            private NANOLEAF_PRESET[] CalibratePresetSystemFlags(NANOLEAF_PRESET[] presets)
            {
                var changed = false;
                var updatedPresets = presets.AsSpan().ToArray();

                for (var index = 0; index < updatedPresets.Length; index++)
                {
                    var preset = updatedPresets[index];
                    if(!preset.IsSystem)
                    {
                        continue;
                    }

                    var isBaseSystemPreset = NanoleafPresetHelper.DEFAULT_PRESETS.Any(item => item.ModeType == preset.ModeType && item.ID == preset.ID);
                    if(isBaseSystemPreset)
                    {
                        continue;
                    }

                    preset.IsSystem = false;
                    updatedPresets[index] = preset;
                    changed = true;
                }

                if(changed)
                {
                    QEDebug.Log.Warning("[NanoleafPresetFeature] Calibrated preset system flags because preset IDs were not in the default preset ID list.");
                }

                return changed ? updatedPresets : presets;
            }

            private static void IgnoreInvalidOperation(string operation, string reason)
            {
                QEDebug.Log.Warning($"[{nameof(NanoleafPresetFeature)}] Ignore invalid {operation}. {reason}");
            }

            private ModeType GetCurrentModeType()
            {
                return m_GetCurrentModeType?.Invoke() ?? ModeType.SCENE;
            }

            private static IEnumerable<NANOLEAF_PRESET> FilterPresetsByMode(IEnumerable<NANOLEAF_PRESET> presets, ModeType modeType)
            {
                return presets.Where(item => item.ModeType == modeType);
            }

            private string GetCurrentPresetCore(ModeType modeType)
            {
                return modeType == ModeType.AUDIO_REACTIVE
                    ? m_AudioReactiveCurrentPresetProf.Get()
                    : m_SceneCurrentPresetProf.Get();
            }

            private void SetCurrentPresetCore(ModeType modeType, string value)
            {
                if(modeType == ModeType.AUDIO_REACTIVE)
                {
                    m_AudioReactiveCurrentPresetProf.Set(value);
                    return;
                }

                m_SceneCurrentPresetProf.Set(value);
            }

            private void NotifyCurrentPreset(ModeType modeType)
            {
                var value = GetCurrentPresetCore(modeType);
                if (modeType == ModeType.AUDIO_REACTIVE)
                {
                    m_CurrentAudioReactiveModePresetProp.Notify(new(value));
                    return;
                }

                m_CurrentSceneModePresetProp.Notify(new(value));
            }

            private static string ResolveCurrentPresetId(NANOLEAF_PRESET[] presets, string currentPreset, ModeType modeType)
            {
                var visiblePresets = NanoleafPresetHelper.GetVisiblePresets(FilterPresetsByMode(presets, modeType));
                if(!string.IsNullOrWhiteSpace(currentPreset))
                {
                    var presetById = NanoleafPresetHelper.GetLatestPresetById(visiblePresets, currentPreset);
                    if(!string.IsNullOrWhiteSpace(presetById.ID))
                    {
                        return presetById.ID;
                    }

                    var presetByName = NanoleafPresetHelper.GetLatestPresetByName(visiblePresets, currentPreset);
                    if(!string.IsNullOrWhiteSpace(presetByName.ID))
                    {
                        return presetByName.ID;
                    }

                    if(modeType == ModeType.SCENE)
                    {
                        return currentPreset;
                    }
                }

                return visiblePresets.FirstOrDefault().ID ?? string.Empty;
            }

            private static string ResolveAdjacentPresetIdOnRemoval(NANOLEAF_PRESET[] visiblePresets, string removedPresetId)
            {
                var currentIndex = Array.FindIndex(visiblePresets, item => item.ID == removedPresetId);
                if (currentIndex < 0)
                {
                    return string.Empty;
                }

                if (currentIndex > 0)
                {
                    return visiblePresets[currentIndex - 1].ID;
                }

                return currentIndex + 1 < visiblePresets.Length
                    ? visiblePresets[currentIndex + 1].ID
                    : string.Empty;
            }

            private static NANOLEAF_PRESET ResolvePresetForMutation(NANOLEAF_PRESET[] presets, in NANOLEAF_PRESET value)
            {
                var presetById = NanoleafPresetHelper.GetLatestPresetById(presets, NanoleafPresetHelper.GetPresetIdentity(in value));
                if (!string.IsNullOrWhiteSpace(presetById.Name))
                {
                    return presetById;
                }

                return NanoleafPresetHelper.GetLatestPresetByName(presets, value.Name);
            }

            private static NANOLEAF_PRESET[] RemovePresetVersion(NANOLEAF_PRESET[] presets, in NANOLEAF_PRESET targetPreset)
            {
                var presetToRemove = targetPreset;
                var index = Array.FindIndex(presets, item => item.Equals(presetToRemove));
                if (index < 0)
                {
                    return presets;
                }

                var updatedPresets = new List<NANOLEAF_PRESET>();
                updatedPresets.AddRange(presets.Take(index));
                updatedPresets.AddRange(presets.Skip(index + 1));
                return updatedPresets.ToArray();
            }

            private static NANOLEAF_PRESET[] RemovePresetVersion(NANOLEAF_PRESET[] presets, string presetId)
            {
                var updatedPresets = new List<NANOLEAF_PRESET>();
                updatedPresets.AddRange(presets.Where(item => item.ID != presetId));
                return updatedPresets.ToArray();
            }

            private static long GetCurrentUnixTimeSeconds()
            {
                return UtilTime.GetLoaclTime();
            }
        }
        #endregion

        #region Control Agent Feature
        [ExcludeFromCodeCoverage]
        public class Client : IPropListListened<NanoleafScenePresetListProp, NANOLEAF_PRESET>,
                              IPropListened<NanoleafCurrentSceneModePresetProp, STRING>,
                              IPropListened<NanoleafCurrentAudioReactiveModePresetProp, STRING>
        {

            private readonly NanoleafScenePresetListProp.Client m_PresetsProp;
            private readonly NanoleafCurrentSceneModePresetProp.Client m_CurrentScenePresetProp;
            private readonly NanoleafCurrentAudioReactiveModePresetProp.Client m_CurrentAudioReactivePresetProp;
            private readonly NanoleafCopyPresetProp.Client m_CopyPresetProp;
            private readonly NanoleafCopyPresetAckProp.Client m_CopyPresetAckProp;
            private readonly NanoleafRemovePresetProp.Client m_RemovePresetProp;
            private readonly NanoleafRemovePresetAckProp.Client m_RemovePresetAckProp;
            private readonly NanoleafUpdatePresetProp.Client m_UpdatePresetProp;
            private readonly NanoleafUpdatePresetAckProp.Client m_UpdatePresetAckProp;
            private readonly NanoleafSwitchPresetProp.Client m_SwitchPresetProp;
            private readonly NanoleafSwitchPresetAckProp.Client m_SwitchPresetAckProp;
            private readonly NanoleafResetPresetProp.Client m_ResetPresetProp;
            private readonly NanoleafResetPresetAckProp.Client m_ResetPresetAckProp;
            private readonly NanoleafRenamePresetProp.Client m_RenamePresetProp;
            private readonly NanoleafRenamePresetAckProp.Client m_RenamePresetAckProp;


            private readonly INanoleafPresetFeatureClientListend m_Listener;
            private ClientIPC? m_pIPC;

            public Client(INanoleafPresetFeatureClientListend listener)
            {
                m_PresetsProp = new();
                m_CurrentScenePresetProp = new();
                m_CurrentAudioReactivePresetProp = new();
                m_CopyPresetProp = new();
                m_CopyPresetAckProp = new();
                m_RemovePresetProp = new();
                m_RemovePresetAckProp = new();
                m_UpdatePresetProp = new();
                m_UpdatePresetAckProp = new();
                m_SwitchPresetProp = new();
                m_SwitchPresetAckProp = new();
                m_ResetPresetProp = new();
                m_ResetPresetAckProp = new();
                m_RenamePresetProp = new();
                m_RenamePresetAckProp = new();

                m_Listener = listener;
            }

            public void Register(ClientIPC ipc)
            {
                QE.Verify(m_pIPC == null);
                m_pIPC = ipc;

                m_CopyPresetAckProp.Bind(m_Listener.OnCopyPresetAck);
                m_CopyPresetAckProp.Register(ipc);
                m_RemovePresetAckProp.Bind(m_Listener.OnRemovePresetAck);
                m_RemovePresetAckProp.Register(ipc);
                m_UpdatePresetAckProp.Bind(m_Listener.OnUpdatePresetAck);
                m_UpdatePresetAckProp.Register(ipc);
                m_SwitchPresetAckProp.Bind(m_Listener.OnSwitchPresetAck);
                m_SwitchPresetAckProp.Register(ipc);
                m_ResetPresetAckProp.Bind(m_Listener.OnResetPresetAck);
                m_ResetPresetAckProp.Register(ipc);
                m_RenamePresetAckProp.Bind(m_Listener.OnRenamePresetAck);
                m_RenamePresetAckProp.Register(ipc);

                m_PresetsProp.Subscribe(ipc, this);
                m_CurrentScenePresetProp.Subscribe(ipc, this);
                m_CurrentAudioReactivePresetProp.Subscribe(ipc, this);
            }

            public void Unregister()
            {
                if (m_pIPC != null)
                {
                    m_CurrentAudioReactivePresetProp.Unsubscribe(m_pIPC);
                    m_CurrentScenePresetProp.Unsubscribe(m_pIPC);
                    m_PresetsProp.Unsubscribe(m_pIPC);
                    m_RenamePresetAckProp.Unregister(m_pIPC);
                    m_RenamePresetAckProp.Unbind();
                    m_ResetPresetAckProp.Unregister(m_pIPC);
                    m_ResetPresetAckProp.Unbind();
                    m_SwitchPresetAckProp.Unregister(m_pIPC);
                    m_SwitchPresetAckProp.Unbind();
                    m_UpdatePresetAckProp.Unregister(m_pIPC);
                    m_UpdatePresetAckProp.Unbind();
                    m_RemovePresetAckProp.Unregister(m_pIPC);
                    m_RemovePresetAckProp.Unbind();
                    m_CopyPresetAckProp.Unregister(m_pIPC);
                    m_CopyPresetAckProp.Unbind();
                    m_pIPC = null;
                }
            }


            public void SwitchPreset(in string id)
            {
                QE.Verify(m_pIPC != null);
                m_SwitchPresetProp.Set(m_pIPC, new STRING(id));
            }

            public void CopyPreset(string sourceName, in NANOLEAF_PRESET data)
            {
                QE.Verify(m_pIPC != null);
                PRESET_COPY<NANOLEAF_PRESET> request = new()
                {
                    SourceName = sourceName,
                    Data = data
                };
                m_CopyPresetProp.Set(m_pIPC, in request);
            }

            public void RemovePreset(string id)
            {
                QE.Verify(m_pIPC != null);
                m_RemovePresetProp.Set(m_pIPC, new STRING(id));
            }

            public void UpdatePreset(in NANOLEAF_PRESET data)
            {
                QE.Verify(m_pIPC != null);
                m_UpdatePresetProp.Set(m_pIPC, data);
            }

            public void ResetPreset(string id)
            {
                QE.Verify(m_pIPC != null);
                m_ResetPresetProp.Set(m_pIPC, new STRING(id));
            }

            public void RenamePreset(string sourceName, string destName)
            {
                QE.Verify(m_pIPC != null);
                PRESET_RENAME request = new()
                {
                    SourceName = sourceName,
                    DestName = destName
                };
                m_RenamePresetProp.Set(m_pIPC, in request);
            }

            void IPropListListened<NanoleafScenePresetListProp, NANOLEAF_PRESET>.OnChanged(in NANOLEAF_PRESET[] value)
            {
                m_Listener.OnPresetsChanged(in value);
            }

            void IPropListened<NanoleafCurrentSceneModePresetProp, STRING>.OnChanged(in STRING value)
            {
                m_Listener.OnSceneCurrentPresetChanged(in value);
            }

            void IPropListened<NanoleafCurrentAudioReactiveModePresetProp, STRING>.OnChanged(in STRING value)
            {
                m_Listener.OnAudioReactiveCurrentPresetChanged(in value);
            }
        }
        #endregion
    }
}
