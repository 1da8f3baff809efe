/*
 * Links one Nanoleaf light product to stored profile settings and IPC properties, and sends
 * changes to the physical device through the shared manager. Each setting lives in a profile
 * object whose change callback forwards the value to a matching IPC property. IPC writes store the
 * value in the profile and, when it affects the lights, queue a device command. Register must run
 * before anything else. OnProductReady then publishes the current values, aligns motion configs
 * with the built-in list and re-sends the effect when the light is on. Unregister cancels the
 * token shared by all device commands and removes every registration.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;
using QEService.Feature.Common;
using QEService.Feature.Nanoleaf;
using QECommon;
using QECommon.Feature;
using QECommon.Nanoleaf;

namespace QEService.Feature
{
    public sealed class NanoleafProductFeature : IProductFeature
    {
        /// <summary>
        /// Stored on first registration and on Reset. OnProductReady passes the stored byte to
        /// BYTE.Convert to decide whether to re-send the current effect.
        /// </summary>
        private const byte DEFAULT_LIGHTING_STATE = 0x01;
        private const int DEFAULT_BRIGHTNESS = 100;
        private const ModeType DEFAULT_MODE_TYPE = ModeType.SCENE;
        private const AudioReactiveChannel DEFAULT_AUDIO_REACTIVE_CHANNEL = AudioReactiveChannel.BOTH;
        private const byte DEFAULT_AUDIO_REACTIVE_SENSITIVITY = 0x32;
        /// <summary>
        /// Used only when reading motion-configs.json. Property names match regardless of case, and
        /// enum fields may be written as their names.
        /// </summary>
        private static readonly JsonSerializerOptions s_MotionConfigJsonOptions = new JsonSerializerOptions
        {
            PropertyNameCaseInsensitive = true,
            Converters = { new JsonStringEnumConverter() }
        };

        private readonly AsyncServiceIPC __AsyncServiceIPC;
        private readonly IProfile __Profile;
        private readonly MessageOwner __MessageOwner;
        private readonly NanoleafManager __NanoleafManager;
        /// <summary>
        /// Called again each time a device is resolved, so a changed host, port or token takes
        /// effect on the next command without re-registering.
        /// </summary>
        private readonly Func<NANOLEAF_DEVICE_API_INFO> __GetAPIInfo;
        private readonly string __ProductId;
        /// <summary>
        /// Optional. When it is null, or returns null for a path, LoadMotionConfigsOrDefault reads
        /// the JSON file itself.
        /// </summary>
        private readonly Func<string, NANOLEAF_MOTION_CONFIG[]> __MotionConfigLoader;

        private readonly NanoleafLightingStateProf m_NanoleafLightingStateProf;
        private readonly NanoleafLightingBrightnessProf m_NanoleafLightingBrightnessProf;
        private readonly NanoleafModeTypeProf m_NanoleafModeTypeProf;
        private readonly NanoleafPresetFeature.Service m_NanoleafPresetFeature;
        private readonly NanoleafMotionConfigProf m_NanoleafMotionConfigProf;
        private readonly NanoleafAudioReactiveChannelProf m_NanoleafAudioReactiveChannelProf;
        private readonly NanoleafAudioReactiveSensitivityProf m_NanoleafAudioReactiveSensitivityProf;
        private readonly NanoleafLightingStateProp.Service m_NanoleafLightingStateProp;
        private readonly NanoleafLightingBrightnessProp.Service m_NanoleafLightingBrightnessProp;
        private readonly NanoleafLightingModeTypeProp.Service m_NanoleafLightingModeTypeProp;
        private readonly NanoleafMotionConfigProp.Service m_NanoleafMotionConfigProp;
        private readonly NanoleafUpdateMotionConfigProp.Service m_NanoleafUpdateMotionConfigProp;
        private readonly NanoleafUpdateMotionConfigAckProp.Service m_NanoleafUpdateMotionConfigAckProp;
        private readonly NanoleafAudioReactiveChannelProp.Service m_NanoleafAudioReactiveChannelProp;
        private readonly NanoleafAudioReactiveSensitivityProp.Service m_NanoleafAudioReactiveSensitivityProp;
        private readonly NanoleafCapabilitiesProp.Service m_NanoleafCapabilitiesProp;
        private readonly NanoleafAudioSourceDisplayNameProp.Service m_AudioSourceDisplayNameProp;
        /// <summary>
        /// Optional. Every use is null-conditional, so a null provider simply receives no
        /// audio-reactive updates.
        /// </summary>
        private readonly INanoleafCrossControlSyncProvider m_pCrossControlProvider;
        /// <summary>
        /// One token is passed to every device command. It is created only in the constructor and
        /// cancelled in Unregister, so any command queued after Unregister receives an
        /// already-cancelled token.
        /// </summary>
        private readonly CancellationTokenSource m_CancellationTokenSource;
        /// <summary>
        /// Separate queues keep lighting state, brightness and scene display from waiting on each
        /// other. Each entry gets a completion callback and calls it from ContinueWith, which runs
        /// whether the task succeeded, faulted or was cancelled.
        /// </summary>
        private readonly SerializedAsyncCommandQueue m_LightingStateQueue;
        private readonly SerializedAsyncCommandQueue m_BrightnessQueue;
        private readonly SerializedAsyncCommandQueue m_DisplayScenePresetQueue;

        /// <summary>
        /// Holds the enum's default value until UpdateCapabilities runs.
        /// OnIPCLightingModeTypeChanged checks it before allowing AUDIO_REACTIVE.
        /// </summary>
        private NanoleafCapability m_Capabilities;
        /// <summary>
        /// Passed unchanged to every DisplayScenePresetAsync call.
        /// </summary>
        private readonly bool m_bUseHexPalette;

        public NanoleafProductFeature(
            AsyncServiceIPC ipc,
            IProfile profile,
            MessageOwner messageOwner,
            NanoleafManager manager,
            Func<NANOLEAF_DEVICE_API_INFO> getAPIInfo,
            string productId,
            bool bUseHexPalette,
            INanoleafCrossControlSyncProvider crossControlProvider = null,
            Func<string, NANOLEAF_MOTION_CONFIG[]> motionConfigLoader = null
        )
        {
            __AsyncServiceIPC = ipc;
            __Profile = profile;
            __MessageOwner = messageOwner;
            __NanoleafManager = manager;
            __GetAPIInfo = getAPIInfo;
            __ProductId = productId;
            __MotionConfigLoader = motionConfigLoader;

            m_NanoleafLightingStateProf = new NanoleafLightingStateProf();
            m_NanoleafLightingBrightnessProf = new NanoleafLightingBrightnessProf();
            m_NanoleafModeTypeProf = new NanoleafModeTypeProf();
            m_NanoleafPresetFeature = new NanoleafPresetFeature.Service();
            m_NanoleafMotionConfigProf = new NanoleafMotionConfigProf();
            m_NanoleafAudioReactiveChannelProf = new NanoleafAudioReactiveChannelProf();
            m_NanoleafAudioReactiveSensitivityProf = new NanoleafAudioReactiveSensitivityProf();
            m_NanoleafLightingStateProp = new NanoleafLightingStateProp.Service();
            m_NanoleafLightingBrightnessProp = new NanoleafLightingBrightnessProp.Service();
            m_NanoleafLightingModeTypeProp = new NanoleafLightingModeTypeProp.Service();
            m_NanoleafMotionConfigProp = new NanoleafMotionConfigProp.Service();
            m_NanoleafUpdateMotionConfigProp = new NanoleafUpdateMotionConfigProp.Service();
            m_NanoleafUpdateMotionConfigAckProp = new NanoleafUpdateMotionConfigAckProp.Service();
            m_NanoleafAudioReactiveChannelProp = new NanoleafAudioReactiveChannelProp.Service();
            m_NanoleafAudioReactiveSensitivityProp = new NanoleafAudioReactiveSensitivityProp.Service();
            m_NanoleafCapabilitiesProp = new NanoleafCapabilitiesProp.Service();
            m_AudioSourceDisplayNameProp = new NanoleafAudioSourceDisplayNameProp.Service();
            m_pCrossControlProvider = crossControlProvider;
            m_CancellationTokenSource = new CancellationTokenSource();
            m_LightingStateQueue = new SerializedAsyncCommandQueue(__MessageOwner);
            m_BrightnessQueue = new SerializedAsyncCommandQueue(__MessageOwner);
            m_DisplayScenePresetQueue = new SerializedAsyncCommandQueue(__MessageOwner);
            m_bUseHexPalette = bUseHexPalette;
        }

        /// <summary>
        /// Profiles are registered before the IPC properties because each property is seeded with
        /// its profile's current value through Get(). The mode-type profile must come before the
        /// preset feature, whose lambda reads it. Always returns true.
        /// </summary>
        public bool Register()
        {
            // Display name and capabilities start as an empty string and NONE. OnProductReady and
            // UpdateCapabilities fill in real values later.
            m_AudioSourceDisplayNameProp.Register(__AsyncServiceIPC, null);
            m_AudioSourceDisplayNameProp.UpdateBuffer(new STRING(string.Empty));
            m_NanoleafCapabilitiesProp.Register(__AsyncServiceIPC, null);
            m_NanoleafCapabilitiesProp.UpdateBuffer(new NANOLEAF_CAPABILITIES(NanoleafCapability.NONE));

            // Initialize profiles
            m_NanoleafLightingStateProf.Register(__Profile, DEFAULT_LIGHTING_STATE, OnProfileLightingStateChanged, false, __MessageOwner);
            m_NanoleafLightingBrightnessProf.Register(__Profile, DEFAULT_BRIGHTNESS, OnProfileLightingBrightnessChanged, false, __MessageOwner);
            m_NanoleafModeTypeProf.Register(__Profile, DEFAULT_MODE_TYPE, OnProfileModeTypeChanged, false, __MessageOwner);
            // The preset feature reports scene changes back through the two callbacks. The lambda
            // reads the mode type at call time, so it always sees the current mode.
            m_NanoleafPresetFeature.Register(__AsyncServiceIPC, __Profile, __MessageOwner, OnSelectedSceneChanged, OnCurrentScenePresetChanged, () => m_NanoleafModeTypeProf.Get());
            // The default motion configs are loaded from the loader or disk on each Register. The
            // built-in list is used when nothing is found.
            m_NanoleafMotionConfigProf.Register(__Profile, LoadMotionConfigsOrDefault(), OnProfileMotionConfigChanged, false, __MessageOwner);
            m_NanoleafAudioReactiveChannelProf.Register(__Profile, DEFAULT_AUDIO_REACTIVE_CHANNEL, OnProfileAudioReactiveChannelChanged, false, __MessageOwner);
            m_NanoleafAudioReactiveSensitivityProf.Register(__Profile, DEFAULT_AUDIO_REACTIVE_SENSITIVITY, OnProfileAudioReactiveSensitivityChanged, false, __MessageOwner);

            // Initialize IPC properties
            m_NanoleafLightingStateProp.Register(__AsyncServiceIPC, null, OnIPCLightingStateChanged, m_NanoleafLightingStateProf.Get());
            m_NanoleafLightingBrightnessProp.Register(__AsyncServiceIPC, null, OnIPCLightingBrightnessChanged, m_NanoleafLightingBrightnessProf.Get());
            m_NanoleafLightingModeTypeProp.Register(__AsyncServiceIPC, null, OnIPCLightingModeTypeChanged, new MODE_TYPE(m_NanoleafModeTypeProf.Get()));
            // This property has no change handler. Clients change motion configs through the
            // update property, which answers on the ack property.
            m_NanoleafMotionConfigProp.Register(__AsyncServiceIPC, null);
            m_NanoleafMotionConfigProp.UpdateBuffer(m_NanoleafMotionConfigProf.Get());
            m_NanoleafUpdateMotionConfigProp.Register(__AsyncServiceIPC, OnIPCUpdateMotionConfig);
            m_NanoleafUpdateMotionConfigAckProp.Register(__AsyncServiceIPC);
            m_NanoleafAudioReactiveChannelProp.Register(__AsyncServiceIPC, null, OnIPCAudioReactiveChannelChanged, new AUDIO_REACTIVE_CHANNEL(m_NanoleafAudioReactiveChannelProf.Get()));
            m_NanoleafAudioReactiveSensitivityProp.Register(__AsyncServiceIPC, null, OnIPCAudioReactiveSensitivityChanged, m_NanoleafAudioReactiveSensitivityProf.Get());

            return true;
        }

        /// <summary>
        /// Cancelling first lets in-flight manager calls see cancellation before their properties
        /// are removed. Removal runs in roughly the reverse order of Register.
        /// </summary>
        public void Unregister()
        {
            m_CancellationTokenSource.Cancel();

            // Unregister IPC properties
            m_AudioSourceDisplayNameProp.Unregister(__AsyncServiceIPC);
            m_NanoleafCapabilitiesProp.Unregister(__AsyncServiceIPC);
            m_NanoleafAudioReactiveSensitivityProp.Unregister(__AsyncServiceIPC);
            m_NanoleafAudioReactiveChannelProp.Unregister(__AsyncServiceIPC);
            m_NanoleafMotionConfigProp.Unregister(__AsyncServiceIPC);
            m_NanoleafUpdateMotionConfigAckProp.Unregister();
            m_NanoleafUpdateMotionConfigProp.Unregister(__AsyncServiceIPC);
            m_NanoleafLightingModeTypeProp.Unregister(__AsyncServiceIPC);
            m_NanoleafLightingBrightnessProp.Unregister(__AsyncServiceIPC);
            m_NanoleafLightingStateProp.Unregister(__AsyncServiceIPC);

            // Unregister profiles
            m_NanoleafAudioReactiveSensitivityProf.Unregister();
            m_NanoleafAudioReactiveChannelProf.Unregister();
            m_NanoleafMotionConfigProf.Unregister();
            m_NanoleafPresetFeature.Unregister(__AsyncServiceIPC);
            m_NanoleafModeTypeProf.Unregister();
            m_NanoleafLightingBrightnessProf.Unregister();
            m_NanoleafLightingStateProf.Unregister();
        }

        /// <summary>
        /// Capabilities change only if the device is found and the evaluator succeeds. Otherwise
        /// the previous m_Capabilities stays, including the AUDIO_REACTIVE check it drives.
        /// </summary>
        public void OnProductReady()
        {
            if (GetProductDevice() is NanoleafDeviceInfo pDevice &&
                NanoleafCapabilityEvaluator.TryGetCapabilities(pDevice, out NanoleafCapability capabilities))
            {
                UpdateCapabilities(capabilities);
            }

            m_NanoleafLightingStateProp.Notify(m_NanoleafLightingStateProf.Get());
            m_NanoleafLightingBrightnessProp.Notify(m_NanoleafLightingBrightnessProf.Get());
            m_NanoleafLightingModeTypeProp.Notify(new MODE_TYPE(m_NanoleafModeTypeProf.Get()));
            m_NanoleafPresetFeature.OnReady();
            // Calibration keeps each stored entry but adds any built-in entries that are missing.
            // The profile is written only when the result differs element by element, so an
            // unchanged list causes no profile write.
            NANOLEAF_MOTION_CONFIG[] motionConfigs = CalibrateMotionConfigs(m_NanoleafMotionConfigProf.Get());
            if (!motionConfigs.SequenceEqual(m_NanoleafMotionConfigProf.Get()))
            {
                m_NanoleafMotionConfigProf.Set(motionConfigs);
            }
            m_NanoleafMotionConfigProp.Notify(m_NanoleafMotionConfigProf.Get());
            m_NanoleafAudioReactiveChannelProp.Notify(new AUDIO_REACTIVE_CHANNEL(m_NanoleafAudioReactiveChannelProf.Get()));
            m_NanoleafAudioReactiveSensitivityProp.Notify(m_NanoleafAudioReactiveSensitivityProf.Get());
            m_pCrossControlProvider?.UpdateAudioReactiveState(
                m_NanoleafModeTypeProf.Get(),
                m_NanoleafAudioReactiveChannelProf.Get(),
                m_NanoleafAudioReactiveSensitivityProf.Get());

            // The effect is re-sent only when the stored state converts to on. A light that is off
            // stays dark after becoming ready.
            if (BYTE.Convert(m_NanoleafLightingStateProf.Get()))
            {
                QueueCurrentEffectSync("ProductReadyEffectSync");
            }
        }

        public void OnProductNotReady()
        {
        }

        /// <summary>
        /// Restores defaults in the profiles and preset feature. Motion configs are reloaded from
        /// the loader or file, not calibrated. Capabilities and the display name are left
        /// unchanged.
        /// </summary>
        public void Reset()
        {
            m_NanoleafLightingStateProf.Set(DEFAULT_LIGHTING_STATE);
            m_NanoleafLightingBrightnessProf.Set(DEFAULT_BRIGHTNESS);
            m_NanoleafModeTypeProf.Set(DEFAULT_MODE_TYPE);
            m_NanoleafPresetFeature.Reset();
            m_NanoleafMotionConfigProf.Set(LoadMotionConfigsOrDefault());
            m_NanoleafAudioReactiveChannelProf.Set(DEFAULT_AUDIO_REACTIVE_CHANNEL);
            m_NanoleafAudioReactiveSensitivityProf.Set(DEFAULT_AUDIO_REACTIVE_SENSITIVITY);
        }

        #region Public
        public byte GetLightingState()
        {
            return m_NanoleafLightingStateProf.Get();
        }

        /// <summary>
        /// The public setters write only to the profile or preset feature. Unlike the IPC handlers,
        /// they send no device command and do not check capabilities, so SetLightingModeType
        /// accepts AUDIO_REACTIVE even without that capability.
        /// </summary>
        public void SetLightingState(byte value)
        {
            m_NanoleafLightingStateProf.Set(value);
        }

        public byte GetLightingBrightness()
        {
            return m_NanoleafLightingBrightnessProf.Get();
        }

        public void SetLightingBrightness(byte value)
        {
            m_NanoleafLightingBrightnessProf.Set(value);
        }

        public ModeType GetLightingModeType()
        {
            return m_NanoleafModeTypeProf.Get();
        }

        public void SetLightingModeType(ModeType value)
        {
            m_NanoleafModeTypeProf.Set(value);
        }

        public NANOLEAF_PRESET[] GetScenePresetList()
        {
            return m_NanoleafPresetFeature.GetPresetList();
        }

        public void SetScenePresetList(NANOLEAF_PRESET[] value)
        {
            m_NanoleafPresetFeature.SetPresetList(value);
        }

        public string GetSelectedScene()
        {
            return m_NanoleafPresetFeature.GetCurrentPreset();
        }

        public void SetSelectedScene(string value)
        {
            m_NanoleafPresetFeature.SetCurrentPreset(value);
        }

        public void CopyScenePreset(string sourceName, in NANOLEAF_PRESET value)
        {
            m_NanoleafPresetFeature.CopyPreset(sourceName, in value);
        }

        public void UpdateScenePreset(in NANOLEAF_PRESET value)
        {
            m_NanoleafPresetFeature.UpdatePreset(in value);
        }

        public void RemoveScenePreset(string name)
        {
            m_NanoleafPresetFeature.RemovePreset(name);
        }

        public void ResetScenePreset(string name)
        {
            m_NanoleafPresetFeature.ResetPreset(name);
        }

        public void RenameScenePreset(string sourceName, string destName)
        {
            m_NanoleafPresetFeature.RenamePreset(sourceName, destName);
        }

        public AudioReactiveChannel GetAudioReactiveChannel()
        {
            return m_NanoleafAudioReactiveChannelProf.Get();
        }

        public void SetAudioReactiveChannel(AudioReactiveChannel value)
        {
            m_NanoleafAudioReactiveChannelProf.Set(value);
        }

        public byte GetAudioReactiveSensitivity()
        {
            return m_NanoleafAudioReactiveSensitivityProf.Get();
        }

        public void SetAudioReactiveSensitivity(byte value)
        {
            m_NanoleafAudioReactiveSensitivityProf.Set(value);
        }

        /// <summary>
        /// Not stored in any profile. The value is only pushed to IPC clients, and Register resets
        /// it to an empty string.
        /// </summary>
        public void UpdateAudioSourceDisplayName(string displayName)
        {
            m_AudioSourceDisplayNameProp.Notify(new STRING(displayName));
        }

        /// <summary>
        /// Clients are notified only when the capability set changes. The audio-reactive fallback
        /// check still runs on every call. For example, if the new set lacks AUDIO_REACTIVE while
        /// the mode is AUDIO_REACTIVE, the mode becomes SCENE, the provider is told, and the scene
        /// effect is re-sent.
        /// </summary>
        public void UpdateCapabilities(NanoleafCapability capabilities)
        {
            if (m_Capabilities != capabilities)
            {
                m_Capabilities = capabilities;
                m_NanoleafCapabilitiesProp.Notify(new NANOLEAF_CAPABILITIES(capabilities));
            }

            if (!capabilities.HasFlag(NanoleafCapability.AUDIO_REACTIVE) &&
                m_NanoleafModeTypeProf.Get() == ModeType.AUDIO_REACTIVE)
            {
                m_NanoleafModeTypeProf.Set(ModeType.SCENE);
                m_pCrossControlProvider?.UpdateAudioReactiveState(
                    ModeType.SCENE,
                    m_NanoleafAudioReactiveChannelProf.Get(),
                    m_NanoleafAudioReactiveSensitivityProf.Get());
                InvalidateEffect("Capabilities");
            }
        }

        /// <summary>
        /// Used both by the motion-config update handler and by outside callers to publish a
        /// command result to IPC clients.
        /// </summary>
        public void NotifyUpdateMotionConfigAck(in MANAGED_COMMAND_ACK<UPDATE_MOTION_CONFIG> value)
        {
            m_NanoleafUpdateMotionConfigAckProp.Set(value);
        }
        #endregion

        #region Common Listener
        private void OnProfileLightingStateChanged(in byte value)
        {
            m_NanoleafLightingStateProp.Notify(value);
        }

        /// <summary>
        /// wasOn is read before the profile is overwritten, so the lighting queue can detect an
        /// off-to-on change. The value is stored even when no device is reachable, so it still
        /// applies later.
        /// </summary>
        private void OnIPCLightingStateChanged(in byte value)
        {
            bool wasOn = BYTE.Convert(m_NanoleafLightingStateProf.Get());
            byte lightingState = value;
            m_NanoleafLightingStateProf.Set(value);

            // No device means the command is dropped, not deferred. Only the stored profile value
            // survives until OnProductReady or a later write.
            if (!TryGetActiveDevice(out NanoleafDeviceInfo pDevice) || pDevice == null)
            {
                QEDebug.Log.Warning($"[Nanoleaf] update lighting state skipped because device is not connected. Product={__ProductId}");
                return;
            }

            QueueLightingStateAsync(pDevice, lightingState, wasOn, m_CancellationTokenSource.Token);
        }

        private void OnProfileLightingBrightnessChanged(in byte value)
        {
            m_NanoleafLightingBrightnessProp.Notify(value);
        }

        /// <summary>
        /// The profile is updated first, so brightness persists even when the device is unreachable
        /// and the command is skipped.
        /// </summary>
        private void OnIPCLightingBrightnessChanged(in byte value)
        {
            byte brightness = value;
            m_NanoleafLightingBrightnessProf.Set(value);

            if (!TryGetActiveDevice(out NanoleafDeviceInfo pDevice) || pDevice == null)
            {
                QEDebug.Log.Warning($"[Nanoleaf] update lighting brightness skipped because device is not connected. Product={__ProductId}");
                return;
            }

            QueueBrightnessAsync(pDevice, brightness, m_CancellationTokenSource.Token);
        }

        private void OnProfileModeTypeChanged(in ModeType value)
        {
            m_NanoleafLightingModeTypeProp.Notify(new MODE_TYPE(value));
        }

        /// <summary>
        /// AUDIO_REACTIVE is refused when the current capabilities lack it. The stored mode is
        /// notified back so the client's value reverts. Any accepted mode is stored, passed to the
        /// provider and re-sent as an effect.
        /// </summary>
        private void OnIPCLightingModeTypeChanged(in MODE_TYPE value)
        {
            ModeType modeType = value.Value;

            if (modeType == ModeType.AUDIO_REACTIVE &&
                !m_Capabilities.HasFlag(NanoleafCapability.AUDIO_REACTIVE))
            {
                m_NanoleafLightingModeTypeProp.Notify(new MODE_TYPE(m_NanoleafModeTypeProf.Get()));
                return;
            }

            m_NanoleafModeTypeProf.Set(modeType);
            m_pCrossControlProvider?.UpdateAudioReactiveState(
                modeType,
                m_NanoleafAudioReactiveChannelProf.Get(),
                m_NanoleafAudioReactiveSensitivityProf.Get());
            InvalidateEffect("ModeType");
        }

        /// <summary>
        /// A null, empty or whitespace scene name triggers no effect sync.
        /// </summary>
        private void OnSelectedSceneChanged(string selectedScene)
        {
            if (string.IsNullOrWhiteSpace(selectedScene))
            {
                return;
            }

            QueueCurrentEffectSync("SelectedScene");
        }

        private void OnCurrentScenePresetChanged(NANOLEAF_PRESET preset)
        {
            QueueCurrentEffectSync("ScenePreset");
        }

        private void OnIPCSelectedSceneChanged(in STRING value)
        {
            m_NanoleafPresetFeature.SetCurrentPreset(value.Name);
            OnSelectedSceneChanged(value.Name);
        }

        /// <summary>
        /// The in parameter is copied because lambdas cannot capture in parameters. The config is
        /// matched on MotionType alone, taking the first match, and the parameter is matched on its
        /// Type.
        /// </summary>
        private void OnIPCUpdateMotionConfig(in UPDATE_MOTION_CONFIG value)
        {
            UPDATE_MOTION_CONFIG tempValue = value;
            NANOLEAF_MOTION_CONFIG[] currentConfigs = m_NanoleafMotionConfigProf.Get();

            if (currentConfigs != null)
            {
                int motionConfigIndex = Array.FindIndex(
                    currentConfigs,
                    item => item.MotionType == tempValue.MotionType);
                if (motionConfigIndex >= 0)
                {
                    // The refs edit the array returned by Get directly, and that same array is
                    // then passed to Set.
                    ref NANOLEAF_MOTION_CONFIG motionConfig = ref currentConfigs[motionConfigIndex];
                    int motionParameterIndex = Array.FindIndex(
                        motionConfig.MotionParameters,
                        param => param.Type == tempValue.Type);
                    if (motionParameterIndex < 0)
                    {
                        // Each outcome sends exactly one ack. There are three failure messages:
                        // the config array is null, no config has that motion type, or the config
                        // has no parameter of that type.
                        var ackParamFail = new MANAGED_COMMAND_ACK<UPDATE_MOTION_CONFIG>(in value, (int)ManagedCommandAckResult.FAIL, "Motion parameter not found!");
                        NotifyUpdateMotionConfigAck(in ackParamFail);
                        return;
                    }
                    ref LIGHTING_SCENE_MOTION_PARAMETER targetParam = ref motionConfig.MotionParameters[motionParameterIndex];
                    targetParam = new LIGHTING_SCENE_MOTION_PARAMETER
                    {
                        Type = tempValue.Type,
                        Value = tempValue.Value,
                    };

                    // The success ack goes out right after the sync is queued, before the device
                    // has shown the new effect. It confirms the stored change, not the device
                    // result.
                    m_NanoleafMotionConfigProf.Set(currentConfigs);
                    QueueCurrentEffectSync("UpdateMotionConfig");

                    var ackSuccess = new MANAGED_COMMAND_ACK<UPDATE_MOTION_CONFIG>(in value, (int)ManagedCommandAckResult.SUCCESS, "");
                    NotifyUpdateMotionConfigAck(in ackSuccess);
                }
                else
                {
                    var ackFail = new MANAGED_COMMAND_ACK<UPDATE_MOTION_CONFIG>(in value, (int)ManagedCommandAckResult.FAIL, "Motion config not found!");
                    NotifyUpdateMotionConfigAck(in ackFail);
                }
            }
            else
            {
                var ackFail = new MANAGED_COMMAND_ACK<UPDATE_MOTION_CONFIG>(in value, (int)ManagedCommandAckResult.FAIL, "Motion config is null!");
                NotifyUpdateMotionConfigAck(in ackFail);
            }
        }

        private void OnProfileAudioReactiveChannelChanged(in AudioReactiveChannel value)
        {
            m_NanoleafAudioReactiveChannelProp.Notify(new AUDIO_REACTIVE_CHANNEL(value));
        }

        /// <summary>
        /// The buffer is updated before Notify so a client that reads the property after the
        /// notification gets the new array.
        /// </summary>
        private void OnProfileMotionConfigChanged(in NANOLEAF_MOTION_CONFIG[] value)
        {
            m_NanoleafMotionConfigProp.UpdateBuffer(value);
            m_NanoleafMotionConfigProp.Notify(value);
        }

        /// <summary>
        /// Channel and sensitivity changes go to the profile and the provider only. No device
        /// command or effect sync is queued for them.
        /// </summary>
        private void OnIPCAudioReactiveChannelChanged(in AUDIO_REACTIVE_CHANNEL value)
        {
            m_NanoleafAudioReactiveChannelProf.Set(value.Value);
            m_pCrossControlProvider?.UpdateAudioReactiveState(
                m_NanoleafModeTypeProf.Get(),
                value.Value,
                m_NanoleafAudioReactiveSensitivityProf.Get());
        }

        private void OnProfileAudioReactiveSensitivityChanged(in byte value)
        {
            m_NanoleafAudioReactiveSensitivityProp.Notify(value);
        }

        private void OnIPCAudioReactiveSensitivityChanged(in byte value)
        {
            m_NanoleafAudioReactiveSensitivityProf.Set(value);
            m_pCrossControlProvider?.UpdateAudioReactiveState(
                m_NanoleafModeTypeProf.Get(),
                m_NanoleafAudioReactiveChannelProf.Get(),
                value);
        }
        #endregion

        /// <summary>
        /// Public entry point that lets outside callers force the current effect to be re-sent. The
        /// event name is used only in log messages.
        /// </summary>
        public void InvalidateEffect(string eventName)
        {
            QueueCurrentEffectSync(eventName);
        }

        /// <summary>
        /// The device and its host, port and token are resolved when the sync is queued. The mode
        /// and preset are read only when the entry runs in TryDisplayScenePreset.
        /// </summary>
        private void QueueCurrentEffectSync(string actionName)
        {
            if (!TryGetActiveDevice(out NanoleafDeviceInfo pDevice))
            {
                QEDebug.Log.Warning($"[Nanoleaf] {actionName} skipped because device is not connected. Product={__ProductId}");
                return;
            }

            if (pDevice != null)
            {
                QEDebug.Log.Info($"[Nanoleaf] QueueCurrentEffectSync queued. Product={__ProductId}, Action={actionName}, Host={pDevice.Host}, Mode={m_NanoleafModeTypeProf.Get()}");
                m_DisplayScenePresetQueue.Invoke
                (
                    action =>
                    {
                        // The completion callback runs from ContinueWith whatever the task's
                        // result, so one failed send cannot block later entries in the display
                        // queue.
                        TryDisplayScenePreset(pDevice, actionName, m_CancellationTokenSource.Token).ContinueWith((_) =>
                        {
                            action.Invoke();
                        });
                    }
                );
            }
        }

        /// <summary>
        /// Mode and current preset are read at run time, so several syncs queued in a burst each
        /// send the latest selection. The preset list is filtered to the current mode before
        /// GetLatestPresetById picks one by id.
        /// </summary>
        private async Task<bool> TryDisplayScenePreset(NanoleafDeviceInfo device, string actionName, CancellationToken ct)
        {
            ModeType type = m_NanoleafModeTypeProf.Get();
            string currentPreset = m_NanoleafPresetFeature.GetCurrentPreset(type);
            NANOLEAF_PRESET preset = NanoleafPresetHelper.GetLatestPresetById(
                m_NanoleafPresetFeature.GetPresetList().Where(item => item.ModeType == type),
                currentPreset);
            // If no preset matches for this mode, nothing is sent and false is returned. The queue
            // still moves on.
            if (string.IsNullOrWhiteSpace(preset.Name))
            {
                QEDebug.Log.Warning($"[Nanoleaf] TryDisplayScenePreset has empty preset. Product={__ProductId}, Action={actionName}, Mode={type}, PresetId={currentPreset}");
                return false;
            }
            QEDebug.Log.Info($"[Nanoleaf] TryDisplayScenePreset sending. Product={__ProductId}, Action={actionName}, Host={device.Host}, Mode={type}, PresetId={currentPreset}, PresetName={preset.Name}");
            switch (type)
            {
                case ModeType.SCENE:
                // Both SCENE and AUDIO_REACTIVE send the preset the same way. DISPLAY_SYNC returns
                // true without contacting the device.
                case ModeType.AUDIO_REACTIVE:
                    return await __NanoleafManager.DisplayScenePresetAsync(device, preset, m_bUseHexPalette, ct);
                case ModeType.DISPLAY_SYNC:
                    return true;
                default:
                    QEDebug.QE.Verify(false, $"[Nanoleaf] Unexpected Motion type={type}");
                    return false;
            }
        }

        private void QueueBrightnessAsync(NanoleafDeviceInfo device, byte brightness, CancellationToken ct)
        {
            m_BrightnessQueue.Invoke
            (
                action =>
                {
                    // The task is discarded. Only the completion callback, run in every outcome,
                    // releases the brightness queue.
                    _ = __NanoleafManager
                        .SetBrightnessAsync(device, brightness, ct).ContinueWith((_) => action.Invoke());
                }
            );
        }

        private void QueueLightingStateAsync(NanoleafDeviceInfo device, byte lightingState, bool wasOn, CancellationToken ct)
        {
            m_LightingStateQueue.Invoke
            (
                action =>
                {
                    QueueLightingStateInternalAsync(device, lightingState, wasOn, ct)
                        .ContinueWith((_) => action.Invoke());
                }
            );
        }

        /// <summary>
        /// The effect is re-sent only when the manager reports success, the new state is on, and
        /// the light was off before. For example, wasOn=false with value on and SetOnAsync
        /// returning true queues an effect sync. Going from on to on, or turning off, does not.
        /// </summary>
        private async Task QueueLightingStateInternalAsync(NanoleafDeviceInfo device, byte lightingState, bool wasOn, CancellationToken ct)
        {
            bool isOn = BYTE.Convert(lightingState);
            if (await __NanoleafManager.SetOnAsync(device, isOn, ct) && isOn && !wasOn)
            {
                // This adds an entry to the display queue from inside a lighting-queue entry, so
                // the scene is sent after the power-on command has completed.
                QueueCurrentEffectSync("LightingStateEffectSync");
            }
        }

        /// <summary>
        /// Entries are matched on the (plugin type, motion type) pair. The output lists the
        /// built-in entries in built-in order, each replaced by the first stored match, followed by
        /// stored entries with keys the built-in list lacks. For example, defaults [A, B] and
        /// stored [B', C] give [A, B', C].
        /// </summary>
        private static NANOLEAF_MOTION_CONFIG[] CalibrateMotionConfigs(NANOLEAF_MOTION_CONFIG[] currentConfigs)
        {
            var calibratedConfigs = new List<NANOLEAF_MOTION_CONFIG>(NanoleafPresetHelper.DEFAULT_MOTION_CONFIG.Length);
            var defaultConfigKeys = new HashSet<(MotionPluginType pluginType, MotionType motionType)>();

            foreach (NANOLEAF_MOTION_CONFIG defaultConfig in NanoleafPresetHelper.DEFAULT_MOTION_CONFIG)
            {
                defaultConfigKeys.Add((defaultConfig.MotionPluginType, defaultConfig.MotionType));
                int currentIndex = Array.FindIndex(
                    currentConfigs,
                    item => item.MotionPluginType == defaultConfig.MotionPluginType &&
                        item.MotionType == defaultConfig.MotionType);

                calibratedConfigs.Add(currentIndex >= 0 ? currentConfigs[currentIndex] : defaultConfig);
            }

            // Stored entries whose keys are not in the built-in list are kept in their original
            // order, and duplicates of such keys are all kept.
            foreach (NANOLEAF_MOTION_CONFIG currentConfig in currentConfigs)
            {
                if (!defaultConfigKeys.Contains((currentConfig.MotionPluginType, currentConfig.MotionType)))
                {
                    calibratedConfigs.Add(currentConfig);
                }
            }

            return calibratedConfigs.ToArray();
        }

        private static MotionPluginType ToMotionPluginType(ModeType modeType)
        {
            return modeType switch
            {
                ModeType.SCENE => MotionPluginType.COLOR,
                ModeType.AUDIO_REACTIVE => MotionPluginType.RHYTHM,
                _ => MotionPluginType.COLOR,
            };
        }

        /// <summary>
        /// A loader result of null falls back to the file. An empty array from the loader skips the
        /// file and uses the built-in configs, because ?? only replaces null and the Length check
        /// rejects the empty array.
        /// </summary>
        private NANOLEAF_MOTION_CONFIG[] LoadMotionConfigsOrDefault()
        {
            string motionConfigPath = GetMotionConfigPath(__ProductId);
            NANOLEAF_MOTION_CONFIG[] motionConfigs = __MotionConfigLoader?.Invoke(motionConfigPath) ??
                LoadMotionConfigsFromFile(motionConfigPath);

            if (motionConfigs != null && motionConfigs.Length > 0)
            {
                QEDebug.Log.Info($"[Nanoleaf] Loaded motion config file. Product={__ProductId}, Path={motionConfigPath}, Count={motionConfigs.Length}");
                return motionConfigs;
            }

            QEDebug.Log.Info($"[Nanoleaf] Using built-in motion configs. Product={__ProductId}, Path={motionConfigPath}");
            return NanoleafPresetHelper.DEFAULT_MOTION_CONFIG;
        }

        /// <summary>
        /// A missing file returns null without logging. Unreadable or unparsable JSON, or an empty
        /// or null array, is logged as a warning and also returns null, so the caller falls back to
        /// the built-in configs.
        /// </summary>
        private static NANOLEAF_MOTION_CONFIG[] LoadMotionConfigsFromFile(string filePath)
        {
            if (!File.Exists(filePath))
            {
                return null;
            }

            try
            {
                string json = File.ReadAllText(filePath, new UTF8Encoding(false));
                NANOLEAF_MOTION_CONFIG[] motionConfigs = JsonSerializer.Deserialize<NANOLEAF_MOTION_CONFIG[]>(json, s_MotionConfigJsonOptions);

                if (motionConfigs != null && motionConfigs.Length > 0)
                {
                    return motionConfigs;
                }

                QEDebug.Log.Warning($"[Nanoleaf] Motion config file is empty. Path={filePath}");
            }
            catch (Exception ex)
            {
                QEDebug.Log.Warning($"[Nanoleaf] Failed to load motion config file. Path={filePath}, Error={ex.Message}");
            }

            return null;
        }

        /// <summary>
        /// Each product id has its own motion-configs.json in that product's data folder.
        /// </summary>
        private static string GetMotionConfigPath(string productId)
        {
            return Path.Combine(UtilPath.GetGameCentricLightingProductDataFolder(productId), "motion-configs.json");
        }

        /// <summary>
        /// Requires a non-blank host and token and a nonzero port. On success the manager's entry
        /// for that host is fetched or created, and its port and token are overwritten with the
        /// latest API info.
        /// </summary>
        private bool TryGetActiveDevice(out NanoleafDeviceInfo pDevice)
        {
            pDevice = null;
            NANOLEAF_DEVICE_API_INFO latestAPIInfo = __GetAPIInfo();
            if (string.IsNullOrWhiteSpace(latestAPIInfo.Host) ||
                string.IsNullOrWhiteSpace(latestAPIInfo.AuthToken) ||
                latestAPIInfo.Port == 0)
            {
                return false;
            }

            NanoleafDeviceInfo device = __NanoleafManager.GetOrAddDevice(latestAPIInfo.Host);
            device.Host = latestAPIInfo.Host;
            device.Port = latestAPIInfo.Port;
            device.AuthToken = latestAPIInfo.AuthToken;
            pDevice = device;
            return true;
        }

        /// <summary>
        /// Unlike TryGetActiveDevice, this needs only a host, does not add devices, and ignores the
        /// token and port. It is used only for the capability check.
        /// </summary>
        private NanoleafDeviceInfo GetProductDevice()
        {
            NANOLEAF_DEVICE_API_INFO latestAPIInfo = __GetAPIInfo();
            if (!string.IsNullOrWhiteSpace(latestAPIInfo.Host) &&
                __NanoleafManager.GetDevice(latestAPIInfo.Host) is NanoleafDeviceInfo pDevice)
            {
                return pDevice;
            }

            // Falls back to the first known device whose normalized name and host match this
            // product id, ignoring case. It returns null when none matches.
            return __NanoleafManager.Devices.FirstOrDefault(device =>
                string.Equals(
                    NanoleafProductFactory.NormalizeProductId(device.Name, device.Host),
                    __ProductId,
                    StringComparison.OrdinalIgnoreCase));
        }
    }
}
