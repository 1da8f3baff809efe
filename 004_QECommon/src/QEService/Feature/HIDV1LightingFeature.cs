/*
 * Keeps a HIDV1 device's lighting in step with the user profile, the IPC service and a
 * remote-control (RC) device description, and writes lighting presets to the device. Register
 * connects a preset manager and the on/off, state, animation and key-frame properties to handlers
 * in this class. When one on/off source (profile, IPC, HID or RC) changes, the handler updates the
 * others but not the source itself. OnProfileStarted builds the RC lighting entries, and the
 * handlers update them only while they exist. A preset write sleeps between HID sends, so the
 * interval set in Register decides how long the write blocks the calling thread.
 */
using QECommon;
using System;
using System.Collections.Generic;
using System.Linq;
using QECommon.Feature;
using System.Threading;
using System.Drawing;
using QEDebug;

namespace QEService.Feature
{
    internal class HIDV1LightingFeature
    {
        public class Service : IHIDFeature, IProductFeature
        {
            /// <summary>
            /// Only stores arguments and creates sub-features; nothing is registered or sent until
            /// Register. The two init flags decide when the current preset is first written. With
            /// both true, every Refresh writes it. With only bInitDeviceLighting true, the first
            /// HID state report writes it once. With bInitDeviceLighting false, neither path writes
            /// it.
            /// </summary>
            public Service(ServiceIPC ipc, HIDV1Device hid, IProfile profile, MessageOwner messageOwner, RCDevice rcDevice, LIGHTING_PRESET_DATA[] defaultPresets, STRING currentPreset, uint sendIntervalMs, bool bInitDeviceLighting = true, bool bInitState = true)
            {
                m_IPC = ipc;
                m_Profile = profile;
                m_RCDevice = rcDevice;
                m_CurrentPresetName = currentPreset;
                m_InitialSendIntervalMs = sendIntervalMs;
                m_bInitDeviceLighting = bInitDeviceLighting;
                m_bInitState = bInitState;
                m_LightPresetFeature = new LightPresetFeature.Service();
                m_LightingOnProf = new LightingOnProf();
                m_LightingOnProp = new LightingOnProp.Service();
                m_LightingStateProp = new HIDV1LightingStateProp.Service();
                m_LightingAnimationProp = new LightingAnimationProp.Service();
                m_LightingKeyFrameProp = new LightingKeyFrameProp.Service();

                m_HID = hid;
                m_DefaultPresets = defaultPresets;
                m_MessageOwner = messageOwner;
                // Cleared after the one-time preset write in OnHIDLightingStateChanged, so that
                // write happens at most once per instance.
                m_bFirstRefresh = true;
            }

            #region IFeature
            /// <summary>
            /// Preset data changes go straight to SetLightingToDevice, so an edit to the current
            /// preset rewrites the device at once. Always returns true.
            /// </summary>
            public virtual bool Register()
            {
                //Preset
                m_LightPresetFeature.Register(m_IPC, m_Profile, m_MessageOwner, m_DefaultPresets, m_CurrentPresetName, new LightPresetFeature.LISTENER()
                {
                    OnCurrentPresetDataChanged = SetLightingToDevice,
                    OnCurrentPresetChanged = OnCurrentPresetChanged,
                    OnPresetsChanged = OnPresetsChanged
                }
                );

                m_LightingOnProf.Register(m_Profile, 1, OnProfileLightingOnChanged, pMessageOwner: m_MessageOwner);

                m_LightingOnProp.Register(m_IPC, pListener: OnIPCLightingStateChanged);

                m_LightingStateProp.Register(m_HID, pInputListener: OnHIDLightingStateChanged);
                m_LightingAnimationProp.Register(m_HID);
                m_LightingKeyFrameProp.Register(m_HID);

                //Lighting info
                m_SendIntervalMs = m_InitialSendIntervalMs;
                return true;
            }

            public virtual void Unregister()
            {
                // Zeroed first so any later preset write sends its reports without delays.
                m_SendIntervalMs = 0;
                m_LightPresetFeature.Unregister(m_IPC);

                m_LightingStateProp.Unregister(m_HID);
                m_LightingAnimationProp.Unregister();
                m_LightingKeyFrameProp.Unregister();

                m_LightingOnProp.Unregister(m_IPC);
                m_LightingOnProf.Unregister();
            }
            #endregion //IFeature

            #region IProductFeature
            public virtual void OnProfileStarted()
            {
                m_LightPresetFeature.OnReady();

                RCDevice.DeviceInfo deviceInfo = m_RCDevice.DeviceInformation;

                // Created only when absent; an existing LightingInfo is kept, and its Status,
                // AvailableList and ActiveName are replaced below.
                if(deviceInfo.LightingInfo == null)
                {
                    deviceInfo.LightingInfo = new RCDevice.DeviceInfo.Lighting();
                }

                // Starts from the IPC on/off value. A change made from the RC side reaches
                // OnRCActiveLightingStatusChanged.
                m_RCDevice.DeviceInformation.LightingInfo.Status = new RCDevice.DeviceInfo.IntValue(m_RCDevice.GetMessageOwner())
                {
                    Value = m_LightingOnProp.Get(),
                    OnLocalValueChanged = m_RCDevice.OnLocalActiveLightingStatusChanged,
                    OnRemoteValueChanged = OnRCActiveLightingStatusChanged,
                };

                // No remote handler is set, so a change from the RC side to this list reaches no
                // callback here.
                m_RCDevice.DeviceInformation.LightingInfo.AvailableList = new RCDevice.DeviceInfo.StringListValue(m_RCDevice.GetMessageOwner())
                {
                    Value = GetProfileLightingNameList(),
                    OnLocalValueChanged = m_RCDevice.OnLocalAvailableLightingListChanged,
                };

                m_RCDevice.DeviceInformation.LightingInfo.ActiveName = new RCDevice.DeviceInfo.StringValue(m_RCDevice.GetMessageOwner())
                {
                    Value = m_LightPresetFeature.GetCurrenPreset().Name,
                    OnRemoteValueChanged = OnRCActiveLightingNameChanged,
                    OnLocalValueChanged = m_RCDevice.OnLocalActiveLightingNameChanged
                };
            }

            public virtual void OnProfileStopped()
            {
                // Destroy runs only if LightingInfo exists. Setting it to null turns the RC
                // updates in the handlers into no-ops until the next OnProfileStarted.
                m_RCDevice.DeviceInformation.LightingInfo?.Destroy();
                m_RCDevice.DeviceInformation.LightingInfo = null;
            }

            public virtual void Refresh()
            {
                // Reads the device state and routes it through the HID handler, which copies it to
                // the profile, IPC and RC. With bInitState false, the first such call also writes
                // the current preset.
                byte on = m_LightingStateProp.Get();
                OnHIDLightingStateChanged(in on);

                // With both flags set, the preset is written on every Refresh, not just once.
                if (m_bInitDeviceLighting && m_bInitState)
                {
                    SetLightingToDevice(m_LightPresetFeature.GetCurrenPreset());
                }
            }

            public void Reset()
            {
                m_LightPresetFeature.Reset();
            }


            public virtual bool OnHIDOpened()
            {
                m_LightingStateProp.Enable();
                m_LightingAnimationProp.Enable();
                m_LightingKeyFrameProp.Enable();
                return true;
            }

            public virtual void OnHIDClosed()
            {
                m_LightingStateProp.Disable();
                m_LightingAnimationProp.Disable();
                m_LightingKeyFrameProp.Disable();
            }
            #endregion //IHIDFeature

            #region CommandListener
            //Local settings
            private void OnProfileLightingOnChanged(in byte on)
            {
                // A change that starts in the profile goes to HID, IPC and RC but is not written
                // back to the profile.
                m_LightingStateProp.Set(on);
                m_LightingOnProp.Notify(in on);

                m_RCDevice.DeviceInformation.LightingInfo?.Status?.LocalValueChanged(on);
            }

            //RC settings
            private void OnIPCLightingStateChanged(in byte on)
            {
                // A change that starts in IPC is stored in the profile and sent to the device; IPC
                // is not notified again.
                m_LightingOnProf.Set(on);
                m_LightingStateProp.Set(on);

                m_RCDevice.DeviceInformation.LightingInfo?.Status?.LocalValueChanged(on);
            }

            private void OnHIDLightingStateChanged(in byte on)
            {
                // A state reported by the device is copied to the profile, IPC and RC but is not
                // sent back to the device.
                m_LightingOnProf.Set(on);
                m_LightingOnProp.Notify(in on);

                m_RCDevice.DeviceInformation.LightingInfo?.Status?.LocalValueChanged(on);

                // Example: with bInitDeviceLighting true and bInitState false, the first call
                // (including one made from Refresh) writes the current preset and clears
                // m_bFirstRefresh. Later calls only sync the state.
                if (m_bFirstRefresh && m_bInitDeviceLighting && m_bInitState == false)
                {
                    m_bFirstRefresh = false;
                    SetLightingToDevice(m_LightPresetFeature.GetCurrenPreset());
                }
            }

            private void SetLightingToDevice(in LIGHTING_PRESET_DATA value)
            {
                QE.Verify(value.DataCount > 0);
                //The product will enter dynamic color mode after entering static color
                //Therefore, it needs to exit the static color before entering the dynamic color
                byte curOn = m_LightingOnProf.Get();
                // The on/off value comes from the profile and is not read from the device. If it
                // is not 1, state 1 is sent and the write waits one interval before it starts.
                if (curOn != 1)
                {
                    m_LightingStateProp.Set(1);
                    Thread.Sleep((int)m_SendIntervalMs);
                }

                // Each entry sends its animation and then each of its key frames, waiting one
                // interval after every report. Example: 2 entries of 3 key frames each at 20 ms
                // make 8 sends and 160 ms of sleep, plus 20 ms more if state 1 had to be set
                // first.
                for (int i = 0; i < value.DataCount; i++)
                {
                    m_LightingAnimationProp.Set(value.DataList[i].LightAnimation);
                    Thread.Sleep((int)m_SendIntervalMs);
                    for (int j = 0; j < value.DataList[i].DataCount; j++)
                    {
                        m_LightingKeyFrameProp.Set(value.DataList[i].KeyFrames[j]);
                        Thread.Sleep((int)m_SendIntervalMs);
                    }
                }
                // Restores the on/off value read at the start, so a light that was off before the
                // write is switched off again.
                m_LightingStateProp.Set(curOn);
                // Notify audio/voice monitor color changed after setting lighting to device.
                // Because audio/voice monitor colors are extracted from the current lighting preset, and they need to be updated after the lighting is set to device.
                pAudioVoiceMonitorColorChanged?.Invoke();
            }

            private void OnCurrentPresetChanged(in STRING value)
            {
                string name = value.Name;
                // Only the name is passed on, and RC gets it only while LightingInfo and
                // ActiveName exist.
                m_RCDevice.DeviceInformation.LightingInfo?.ActiveName?.LocalValueChanged(name);
            }

            private void OnPresetsChanged(in LIGHTING_PRESET_DATA[] values)
            {
                RCDevice.DeviceInfo.Lighting lightingInfo = m_RCDevice.DeviceInformation.LightingInfo;
                if(lightingInfo == null)
                {
                    return;
                }

                RCDevice.DeviceInfo.StringListValue availableList = lightingInfo.AvailableList;
                if(availableList == null)
                {
                    return;
                }

                List<string> names = new List<string>();
                // Names are de-duplicated, so two presets that share a name appear once in the RC
                // list.
                names.AddRange(values.Select(preset => preset.Name).Distinct());

                availableList.LocalValueChanged(names);
            }

            private void OnRCActiveLightingStatusChanged(in int value)
            {
                // The cast keeps only the low byte, so an RC value of 256 becomes 0. The RC Status
                // is not updated here, since the change came from there.
                byte on = (byte)value;

                m_LightingStateProp.Set(on);

                m_LightingOnProf.Set(on);

                m_LightingOnProp.Notify(in on);
            }

            private void OnRCActiveLightingNameChanged(in string name)
            {
                m_LightPresetFeature.Switch(name);
            }
            #endregion

            private List<string> GetProfileLightingNameList()
            {
                // Built from the display list rather than the full default presets, and
                // de-duplicated by name in the same way as OnPresetsChanged.
                LIGHTING_PRESET_DATA[] presets = m_LightPresetFeature.GetLightingPresetDisplayList();
                List<string> names = new List<string>();

                names.AddRange(presets.Select(preset => preset.Name).Distinct());

                return names;
            }

            // Extract audio and voice monitor colors from the current lighting preset.
            // Return true if both colors are successfully extracted; otherwise return false.
            public bool GetAudioVoiceMonitorColors(out Color audioColor, out Color voiceColor)
            {
                // Both outputs start as default colours. If the audio entry has key frames but the
                // voice entry does not, audioColor stays set while the method still returns false.
                audioColor = default(Color);
                voiceColor = default(Color);

                LIGHTING_PRESET_DATA preset = m_LightPresetFeature.GetCurrenPreset();
                // The preset needs at least four entries so that indexes 2 and 3 exist. With three
                // entries it logs a warning and returns false; an empty key-frame list returns
                // false with no warning.
                if(preset.DataList.Count() >= AUDIO_VIOCE_MONITOR_PRESET_COUNT)
                {
                    LIGHTING_KEY_FRAME defaultKeyFrame = new LIGHTING_KEY_FRAME();
                    // Data list contains a lighting list of preset effect button color, keyboard color, audio monitor color, voice monitor color
                    // Get audio monitor color from the third index, which is the audio monitor preset
                    if (preset.DataList[HEADPHONE_VOLUME_INDEX].KeyFrames.Count() != 0)
                    {
                        defaultKeyFrame = preset.DataList[HEADPHONE_VOLUME_INDEX].KeyFrames.First();
                        // Only the first key frame's RGB is used. The three-argument FromArgb
                        // makes the colour fully opaque.
                        audioColor = Color.FromArgb(defaultKeyFrame.RValue, defaultKeyFrame.GValue, defaultKeyFrame.BValue);

                        // Get voice monitor color from the fourth index, which is the voice monitor preset
                        if (preset.DataList[MICROPHONE_VOLUME_INDEX].KeyFrames.Count() != 0)
                        {
                            defaultKeyFrame = preset.DataList[MICROPHONE_VOLUME_INDEX].KeyFrames.First();
                            voiceColor = Color.FromArgb(defaultKeyFrame.RValue, defaultKeyFrame.GValue, defaultKeyFrame.BValue);
                            return true;
                        }
                    }
                }
                else
                {
                    Log.Warning($"Current preset doesn't contain enough key frames to get audio/voice monitor colors. count = {preset.DataList.Count()}");
                }

                return false;
            }
            #region PROFILE_PROPERTY

            private const int HEADPHONE_VOLUME_INDEX = 2;
            private const int MICROPHONE_VOLUME_INDEX = 3;
            private const int AUDIO_VIOCE_MONITOR_PRESET_COUNT = 4;

            private ServiceIPC m_IPC;
            private IProfile m_Profile;
            private RCDevice m_RCDevice;

            private STRING m_CurrentPresetName;
            private uint m_InitialSendIntervalMs;
            private bool m_bInitDeviceLighting;
            private bool m_bInitState;

            /// <summary>
            /// Public field set by the owner; when it is null, a preset write notifies no one.
            /// </summary>
            public Action pAudioVoiceMonitorColorChanged;
            #endregion
            #region Feature

            protected readonly LightPresetFeature.Service m_LightPresetFeature;

            protected readonly LightingOnProf m_LightingOnProf;
            protected readonly LightingOnProp.Service m_LightingOnProp;

            protected readonly HIDV1LightingStateProp.Service m_LightingStateProp;

            protected readonly LightingAnimationProp.Service m_LightingAnimationProp;
            protected readonly LightingKeyFrameProp.Service m_LightingKeyFrameProp;
            #endregion

            /// <summary>
            /// Delay in milliseconds after each HID send in SetLightingToDevice; it is cast to int
            /// before sleeping.
            /// </summary>
            protected uint m_SendIntervalMs;
            protected readonly HIDV1Device m_HID;
            protected readonly LIGHTING_PRESET_DATA[] m_DefaultPresets;
            protected readonly MessageOwner m_MessageOwner;

            private bool m_bFirstRefresh;
        }
    }
}
