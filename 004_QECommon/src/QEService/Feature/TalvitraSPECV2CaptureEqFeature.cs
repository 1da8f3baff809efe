/*
 * Maps capture-EQ presets onto a HID V2 sound-effect value, building on a template service that
 * holds the profile property and the HID property service. A CaptureEqPresetFeature keeps the
 * presets, and its listener sends data changes to SetEqToDevice. SetEqToDevice turns the preset
 * name into an effect code and writes it to both properties. Changes to the preset list and active
 * name are mirrored to the RC device information, and remote edits there switch presets. The
 * reset-all command writes the first entry of a fixed default list straight to the device.
 */
using QECommon;
using QECommon.Feature;
using System.Collections.Generic;
using System.Linq;

namespace QEService.Feature
{
    internal class TalvitraSPECV2CaptureEqFeature
    {
        public class Service : FeatureTemplate.ReadWriteNotifyProfileHIDV2DeviceInfoService<HIDV2_SOUND_EFFECT, HIDV2SoundEffectProf, HIDV2SoundEffectProp, HIDV2SoundEffectProp.Service>, ICommandListened<CaptureEQResetAllProp>
        {
            private static readonly HIDV2_SOUND_EFFECT DEFAULT_EFFECT = new()
            {
                Effect = 0,
                State = 1
            };

            private RCDevice                                               rcDevice;
            private EQUALIZER_PRESET_DATA[]                                mDefaultPresets;
            private STRING                                                 mDefaultCurrPreset;
            private readonly CaptureEqPresetFeature.Service m_CaptureEqPresetFeature;
            private readonly CaptureEQResetAllProp.Service  m_ResetAllProp;
            public Service(ServiceIPC ipc, HIDV2Device hid, IProfile profile, MessageOwner messageOwner, RCDevice rcDevice, EQUALIZER_PRESET_DATA[] defaultPresets, STRING currentPreset) : base(profile, messageOwner, ipc, hid)
            {
                this.rcDevice = rcDevice;
                mDefaultPresets = defaultPresets;
                mDefaultCurrPreset = currentPreset;
                m_CaptureEqPresetFeature = new CaptureEqPresetFeature.Service();
                m_ResetAllProp = new CaptureEQResetAllProp.Service();
            }

            /// <summary>
            /// The base registers first, and a failure returns false before the preset feature and
            /// the reset-all prop are registered. Unregister undoes these steps in reverse, with
            /// the base last.
            /// </summary>
            public override bool Register()
            {
                if (!base.Register())
                {
                    return false;
                }

                m_CaptureEqPresetFeature.Register(m_IPC, m_Profile, m_MessageOwner, mDefaultPresets, mDefaultCurrPreset, new CaptureEqPresetFeature.LISTENER
                {
                    OnCurrentPresetDataChanged = SetEqToDevice,
                    OnCurrentPresetChanged = OnCurrentPresetChanged,
                    OnPresetsChanged = OnPresetsChanged
                });

                m_ResetAllProp.Register(m_IPC, this);
                return true;
            }

            public override void Unregister()
            {
                m_ResetAllProp.Unregister(m_IPC);
                m_CaptureEqPresetFeature.Unregister(m_IPC);

                base.Unregister();
            }

            /// <summary>
            /// Starts the base first, then readies the preset feature. It creates a Microphone
            /// entry if one is missing and replaces its Equalizer with the current name list and
            /// active preset.
            /// </summary>
            public override void OnProfileStarted()
            {
                base.OnProfileStarted();

                m_CaptureEqPresetFeature.OnReady();
                var deviceInfo = rcDevice.DeviceInformation;
                deviceInfo.MicrophoneInfo ??= new RCDevice.DeviceInfo.Microphone();
                rcDevice.DeviceInformation.MicrophoneInfo!.Equalizer = new RCDevice.DeviceInfo.Equalizer
                {
                    AvailableList = new RCDevice.DeviceInfo.StringListValue(rcDevice.GetMessageOwner())
                    {
                        Value = GetProfileEQNameList(),
                        OnLocalValueChanged = rcDevice.OnLocalAvailableMicEqListChanged
                    },
                    ActiveName = new RCDevice.DeviceInfo.StringValue(rcDevice.GetMessageOwner())
                    {
                        Value = m_CaptureEqPresetFeature.GetCurrenPreset().Name,
                        OnRemoteValueChanged = OnRCActiveEqNameChanged,
                        OnLocalValueChanged = rcDevice.OnLocalActiveMicEqNameChanged
                    }
                };
            }

            /// <summary>
            /// Destroys the RC equalizer entry before stopping the base, the reverse of
            /// OnProfileStarted.
            /// </summary>
            public override void OnProfileStopped()
            {
                rcDevice.DeviceInformation.MicrophoneInfo?.Equalizer?.Destroy();
                base.OnProfileStopped();
            }

            /// <summary>
            /// Only the preset name decides the effect, and no band data is sent, though DataCount
            /// must be positive. NATURAL, BRIGHT and POWERFUL map to effect codes 0, 3 and 4, each
            /// with State 1. Any other name fails the check and leaves Effect unassigned by the
            /// switch. The same value is written to the profile property and to the property
            /// service.
            /// </summary>
            private void SetEqToDevice(in EQUALIZER_PRESET_DATA value)
            {
                QEDebug.QE.Verify(value.DataCount > 0);

                var effect = new HIDV2_SOUND_EFFECT
                {
                    State = 1,
                };

                switch (value.Name)
                {
                    case "NATURAL":
                        effect.Effect = 0;
                        break;
                    case "BRIGHT":
                        effect.Effect = 3;
                        break;
                    case "POWERFUL":
                        effect.Effect = 4;
                        break;
                    default:
                        QEDebug.QE.Verify(false);
                        break;
                }
                base.m_ProfileProperty.Set(in effect);
                base.m_PropertyService.Set(in effect);
            }

            /// <summary>
            /// Passes false to the preset feature's Reset, whereas the reset-all command writes a
            /// fixed preset instead.
            /// </summary>
            public void Reset()
            {
                m_CaptureEqPresetFeature.Reset(false);
            }

            /// <summary>
            /// Updates only the RC active name; the device write arrives separately through
            /// SetEqToDevice.
            /// </summary>
            private void OnCurrentPresetChanged(in STRING value)
            {
                var name = value.Name;
                rcDevice.DeviceInformation.MicrophoneInfo?.Equalizer?.ActiveName?.LocalValueChanged(name);
            }

            /// <summary>
            /// Returns early while the profile has not built the RC equalizer entry or its list,
            /// and drops duplicate names before pushing the list.
            /// </summary>
            private void OnPresetsChanged(in EQUALIZER_PRESET_DATA[] values)
            {
                var equalizer = rcDevice.DeviceInformation.MicrophoneInfo?.Equalizer;
                if (equalizer == null) return;

                var availableList = equalizer.AvailableList;
                if (availableList == null) return;

                var nameList = new List<string>();
                nameList.AddRange(values.Select(preset => preset.Name).Distinct());

                availableList.LocalValueChanged(nameList);
            }

            private void OnRCActiveEqNameChanged(in string name)
            {
                m_CaptureEqPresetFeature.Switch(in name);
            }

            /// <summary>
            /// Duplicate names are removed, so the RC list can hold fewer entries than the display
            /// list.
            /// </summary>
            private List<string> GetProfileEQNameList()
            {
                var list = m_CaptureEqPresetFeature.GetEQPresetDisplayList();
                var name = new List<string>();
                name.AddRange(list.Select(preset => preset.Name).Distinct());
                return name;
            }

            /// <summary>
            /// Sends the first preset of QSTREAM_WIRELESS_DEFAULT_CAPTURE_EQ_PRESETS through
            /// SetEqToDevice, regardless of the defaults given to the constructor. Unlike Reset, it
            /// does not call the preset feature's Reset.
            /// </summary>
            void ICommandListened<CaptureEQResetAllProp>.OnExecute()
            {
                SetEqToDevice(in QECommon.EqDefaultPresets.QSTREAM_WIRELESS_DEFAULT_CAPTURE_EQ_PRESETS[0]);
            }
        }
    }
}
