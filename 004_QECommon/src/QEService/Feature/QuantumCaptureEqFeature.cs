/*
 * Drives a capture (microphone) equalizer. A CaptureEqPresetFeature keeps the presets, an effect
 * created in the SE service applies them, the RC device information mirrors them, and overlays
 * show them. The preset feature's listener passes data changes to SetEqToEffect, which writes
 * gains only while the effect exists, so connecting a device reapplies the current preset.
 * Feature-route button actions either switch presets at once or move a pending index that
 * OnDelayAction applies later. Overlay listeners hear of each step under a lock.
 */
namespace QEService.Feature
{
    using static FeatureRoute.FRBSControlFeature;
    using QECommon;
    using QECommon.Feature;
    using QESE;
    using System;
    using System.Linq;
    using System.Collections.Generic;
    using System.Collections.Concurrent;

    internal class QuantumCaptureEqFeature
    {
        public class Service : FeatureRoute.FRBSControlFeature.FRBSProvider.FRBSFeature, IAudioFeature, IProductFeature, IFeature, ICommandListened<CaptureEQResetAllProp>
        {
            private ServiceIPC                              m_ServiceIPC;
            private IProfile                                m_ServiceProfile;
            private SEService                               m_SEService;
            private RCDevice                                m_RCDevice;
            private EQUALIZER_PRESET_DATA[]                 m_DefaultPresets;
            private STRING                                  m_DefaultCurrPreset;
            private MessageOwner                            m_ServiceMessageOwner;
            private readonly CaptureEqPresetFeature.Service m_EqPresetFeature;
            private readonly CaptureEqEffectEnableProp.Service m_IsEffectEnableProp;
            private readonly CaptureEQResetAllProp.Service  m_ResetAllProp;
            private readonly CaptureEQEffect                m_Effect;
            private readonly uint                           m_BandCount;
            private readonly float[]                        m_BandData;
            private int m_DelayActionValue = 0;
            /// <summary>
            /// Band count and band frequencies come from the first default preset, so
            /// productSpecificEqDefaultPresets needs at least one entry; an empty array fails at
            /// the index. Only the first DataCount entries of its DataList are used, so a preset
            /// with DataCount 5 gives five frequencies.
            /// </summary>
            public Service(ServiceIPC ipc, IProfile profile, MessageOwner messageOwner, RCDevice rcDevice, SEService seService, EQUALIZER_PRESET_DATA[] productSpecificEqDefaultPresets, STRING productSpecificDefaultPreset, FRBSProvider? provider = null) : base(FeatureRoute.FRBSControlFeature.BSControlFeature.CAPTURE_EQ_SWITCH, provider)
            {
                this.m_ServiceIPC = ipc;
                this.m_ServiceProfile = profile;
                this.m_ServiceMessageOwner = messageOwner;
                this.m_RCDevice = rcDevice;
                this.m_SEService = seService;
                this.m_DefaultPresets = productSpecificEqDefaultPresets;
                this.m_DefaultCurrPreset = productSpecificDefaultPreset;

                m_EqPresetFeature = new CaptureEqPresetFeature.Service();
                m_IsEffectEnableProp = new CaptureEqEffectEnableProp.Service();
                m_ResetAllProp = new CaptureEQResetAllProp.Service();

                m_Effect = new CaptureEQEffect();
                m_BandCount = (uint)this.m_DefaultPresets[0].DataCount;
                m_BandData = this.m_DefaultPresets[0].DataList.Take(this.m_DefaultPresets[0].DataCount).Select(band => band.Frequency).ToArray();
            }
            /// <summary>
            /// Connects the preset feature's listener to this service, then registers the enable
            /// and reset-all props, and last joins the feature route through OnFeatureRegister. It
            /// always returns true.
            /// </summary>
            public bool Register()
            {
                m_EqPresetFeature.Register
                (
                    ipc: this.m_ServiceIPC,
                    profile: this.m_ServiceProfile,
                    pMessageOwner: this.m_ServiceMessageOwner,
                    defaultPresets: this.m_DefaultPresets,
                    defaultPreset: this.m_DefaultCurrPreset,
                    pListener: new CaptureEqPresetFeature.LISTENER
                    {
                        OnCurrentPresetDataChanged = SetEqToEffect,
                        OnCurrentPresetChanged = OnCurrentPresetChanged,
                        OnPresetsChanged = OnPresetsChanged
                    }
                );
                m_IsEffectEnableProp.Register(this.m_ServiceIPC, OnEffectEnableChanged);
                m_ResetAllProp.Register(this.m_ServiceIPC, this);
                OnFeatureRegister();
                return true;
            }
            /// <summary>
            /// Leaves the feature route first and then unregisters in the reverse order of
            /// Register.
            /// </summary>
            public void Unregister()
            {
                OnFeatureUnregister();
                m_ResetAllProp.Unregister(this.m_ServiceIPC);
                m_IsEffectEnableProp.Unregister(this.m_ServiceIPC);
                m_EqPresetFeature.Unregister(this.m_ServiceIPC);
            }
            /// <summary>
            /// Applies the current preset, which reaches the effect only if a device is already
            /// connected. It creates a Microphone entry when one is missing, then replaces its
            /// Equalizer with the name list and active preset. Remote edits of the active name go
            /// to OnRCActiveEqNameChanged.
            /// </summary>
            public void OnProfileStarted()
            {
                m_EqPresetFeature.OnReady();
                SetEqToEffect(m_EqPresetFeature.GetCurrenPreset());
                var deviceInfo = this.m_RCDevice.DeviceInformation;
                deviceInfo.MicrophoneInfo ??= new RCDevice.DeviceInfo.Microphone();
                this.m_RCDevice.DeviceInformation.MicrophoneInfo!.Equalizer = new RCDevice.DeviceInfo.Equalizer
                {
                    AvailableList = new RCDevice.DeviceInfo.StringListValue(this.m_RCDevice.GetMessageOwner())
                    {
                        Value = GetProfileEQNameList(),
                        OnLocalValueChanged = this.m_RCDevice.OnLocalAvailableMicEqListChanged
                    },
                    ActiveName = new RCDevice.DeviceInfo.StringValue(this.m_RCDevice.GetMessageOwner())
                    {
                        Value = m_EqPresetFeature.GetCurrenPreset().Name,
                        OnRemoteValueChanged = OnRCActiveEqNameChanged,
                        OnLocalValueChanged = this.m_RCDevice.OnLocalActiveMicEqNameChanged
                    }
                };
            }
            /// <summary>
            /// Destroys the RC equalizer entry that OnProfileStarted built, if there is one.
            /// </summary>
            public void OnProfileStopped()
            {
                this.m_RCDevice.DeviceInformation.MicrophoneInfo?.Equalizer?.Destroy();
            }

            /// <summary>
            /// Sizes the effect with the band count and frequencies taken in the constructor.
            /// SetEqToEffect skipped any gains set while no effect existed, so the current preset
            /// is pushed right after creation. If creation fails, it logs the error and returns
            /// false.
            /// </summary>
            public bool OnAudioDeviceConnected(string audioDeviceID, uint mediaInterface, bool bCapture)
            {
                if (!m_Effect.Create(this.m_SEService, m_BandCount, m_BandData))
                {
                    QEDebug.Log.Error("CaptureEqEffectFeature.Service Effect.Create failed.");
                    return false;
                }

                SetEqToEffect(m_EqPresetFeature.GetCurrenPreset());
                return true;
            }

            public void OnAudioDeviceDisconnected(string audioDeviceID, bool bCapture)
            {
                m_Effect.Destory();
            }

            public void Reset()
            {
                m_EqPresetFeature.Reset(false);
            }

            /// <summary>
            /// Called for preset data changes, on connect and at profile start. A preset with no
            /// bands fails the check, and nothing is written while the effect is not created.
            /// </summary>
            private void SetEqToEffect(in EQUALIZER_PRESET_DATA value)
            {
                QEDebug.QE.Verify(value.DataCount > 0);

                if (m_Effect.IsCreated())
                {
                    m_Effect.SetEqualizerGain(new EQUALIZER_DATA(in value.DataList, (uint)value.DataCount));
                }
            }

            /// <summary>
            /// Drops duplicate preset names before pushing the list to the RC device, and does
            /// nothing while the equalizer entry is absent.
            /// </summary>
            private void OnPresetsChanged(in EQUALIZER_PRESET_DATA[] values)
            {
                this.m_RCDevice.DeviceInformation.MicrophoneInfo?.Equalizer?.AvailableList?.LocalValueChanged(values.Select(preset => preset.Name).Distinct().ToList());
            }

            /// <summary>
            /// Enable changes are skipped while the effect is not created.
            /// </summary>
            private void OnEffectEnableChanged(in byte value)
            {
                if (m_Effect.IsCreated())
                {
                    m_Effect.Enable(BYTE.Convert(value));
                }
            }

            /// <summary>
            /// While a delayed switch is pending, neither overlay listeners nor the RC active name
            /// are notified, so the overlay keeps the pending name that OnFeatureRouteAction
            /// showed.
            /// </summary>
            private void OnCurrentPresetChanged(in STRING presetName)
            {
                var eqList = m_EqPresetFeature.GetEQPresetDisplayList().Select(preset => preset.Name);

                {
                    var overlay = new OVERLAY_EQUALIZER
                    {
                        ProviderType = m_ProviderType,
                        DataCount = eqList.Count(),
                        DataList = new List<string>(eqList).ToArray(),
                        Name = presetName.Name
                    };

                    QEDebug.Log.Info("Current preset changed to " + presetName.Name + ", notify Overlay to update.");
                    if (!IsDelayRunning())
                    {
                        lock (m_NotifyListeners)
                        {
                            foreach (var listener in m_NotifyListeners)
                            {
                                listener.OnMicEqualizerChanged(overlay);
                            }
                        }

                        var name = presetName.Name;
                        this.m_RCDevice.DeviceInformation.MicrophoneInfo?.Equalizer?.ActiveName?.LocalValueChanged(name);
                    }
                }
            }

            /// <summary>
            /// A remote change of the active name on the RC device selects the preset with that
            /// name.
            /// </summary>
            private void OnRCActiveEqNameChanged(in string name)
            {
                m_EqPresetFeature.Switch(in name);
            }

            private List<string> GetProfileEQNameList()
            {
                return m_EqPresetFeature.GetEQPresetDisplayList().Select(preset => preset.Name).Distinct().ToList();
            }

            /// <summary>
            /// Reset-all passes true to the preset feature's Reset, while the public Reset passes
            /// false.
            /// </summary>
            void ICommandListened<CaptureEQResetAllProp>.OnExecute()
            {
                m_EqPresetFeature.Reset(true);
            }

            /// <summary>
            /// Value 0 switches at once and wraps around the ends. A positive value moves to the
            /// next preset and a negative value to the previous one; these moves are clamped at the
            /// ends and applied later by OnDelayAction.
            /// </summary>
            public override void OnFeatureRouteAction(int value, bool bAction)
            {
                QEDebug.Log.Info("OnFeatureRouteAction");

                var list = m_EqPresetFeature.GetEQPresetDisplayList();
                var eqList = list.Select(preset => preset.Name);
                string name = m_EqPresetFeature.GetCurrenPreset().Name;

                // With no action, listeners only receive the list and the current preset, and
                // nothing changes.
                if (!bAction)
                {
                    var overlay = new OVERLAY_EQUALIZER
                    {
                        ProviderType = m_ProviderType,
                        DataCount = eqList.Count(),
                        DataList = eqList.ToArray(),
                        Name = name
                    };
                    lock (m_NotifyListeners)
                    {
                        foreach (var listener in m_NotifyListeners)
                        {
                            listener.OnMicEqualizerChanged(overlay);
                        }
                    }
                    return;
                }

                if (!IsValidAction(value))
                {
                    return;
                }

                var bDirectSwitch = (value == 0);
                // A direct switch, or a press with no delay running, starts from the current
                // preset's position. Further presses during the delay start from the pending
                // index, so the steps add up. IndexOf returns -1 for a name missing from the list,
                // which the check rejects.
                var currentIndex = (bDirectSwitch || !IsDelayRunning()) ? new List<string>(eqList).IndexOf(name) : m_DelayActionValue;
                QEDebug.QE.Verify(currentIndex >= 0);

                var operation = (value >= 0) ? BSFeatureSwitch.NEXT : BSFeatureSwitch.PREVIOUS;
                switch (operation)
                {
                    case BSFeatureSwitch.PREVIOUS:
                        --currentIndex;
                        break;
                    case BSFeatureSwitch.NEXT:
                        ++currentIndex;
                        break;
                    default:
                        break;
                }
                // With three presets and current index 2, value 0 gives 3, which wraps to 0; value
                // 1 also gives 3, which is clamped to 2. From index 0, value 0 gives -1, which
                // wraps to 2, while value -1 is clamped to 0.
                if (currentIndex > eqList.Count() - 1)
                {
                    currentIndex = (bDirectSwitch ? 0 : (eqList.Count() - 1));
                }
                else if (currentIndex < 0)
                {
                    currentIndex = (bDirectSwitch) ? (eqList.Count() - 1) : 0;
                }

                // list and eqList come from the same display list, so the clamped index is valid
                // for both.
                name = list[currentIndex].Name;
                if (bDirectSwitch)
                {
                    m_EqPresetFeature.Switch(new STRING
                    {
                        Name = name
                    });
                }
                else
                {
                    // Keeps the pending index for the next press and for OnDelayAction, then
                    // resets the base's delay. The overlay shows the pending name, not the preset
                    // that is applied.
                    m_DelayActionValue = currentIndex;
                    ResetDelayAction();

                    {
                        var overlay = new OVERLAY_EQUALIZER
                        {
                            ProviderType = m_ProviderType,
                            DataCount = eqList.Count(),
                            DataList = eqList.ToArray(),
                            Name = name
                        };
                        lock (m_NotifyListeners)
                        {
                            foreach (var listener in m_NotifyListeners)
                            {
                                listener.OnMicEqualizerChanged(overlay);
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// On timeout, listeners receive the preset that is really applied, which replaces any
            /// pending name shown earlier. OnActionProcessing(0) then runs and does nothing here.
            /// </summary>
            protected override void OnActionTimeout()
            {
                var eqList = m_EqPresetFeature.GetEQPresetDisplayList().Select(preset => preset.Name);
                string name = m_EqPresetFeature.GetCurrenPreset().Name;

                var overlay = new OVERLAY_EQUALIZER
                {
                    ProviderType = m_ProviderType,
                    DataCount = eqList.Count(),
                    DataList = eqList.ToArray(),
                    Name = name
                };

                lock (m_NotifyListeners)
                {
                    foreach (var listener in m_NotifyListeners)
                    {
                        listener.OnMicEqualizerChanged(overlay);
                    }
                }
                OnActionProcessing(0);
            }

            protected override void OnActionProcessing(int value) { }

            /// <summary>
            /// Applies the pending index when the delay ends. An index outside the current list
            /// falls back to the current preset, and no switch happens if the name already matches.
            /// </summary>
            protected override void OnDelayAction()
            {
                EQUALIZER_PRESET_DATA[] list = m_EqPresetFeature.GetEQPresetDisplayList();
                string name = (m_DelayActionValue >= 0 && m_DelayActionValue < list.Length) ? list[m_DelayActionValue].Name : m_EqPresetFeature.GetCurrenPreset().Name;

                if (m_EqPresetFeature.GetCurrenPreset().Name != name)
                {
                    m_EqPresetFeature.Switch(new STRING
                    {
                        Name = name
                    });
                }
            }
        }
    }
}
