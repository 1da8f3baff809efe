/*
 * Connects an AirohaEq device session to the shared render-EQ preset feature and to the
 * remote-control (RC) device info. The nested preset class turns equalizer data reported by the
 * device into a device preset, and rewrites stored custom presets whose Q values were saved
 * multiplied by 100. Register subscribes that class to m_AirohaEq's data-changed event and
 * registers the preset feature with a listener. The listener pushes the current preset to the
 * device and mirrors preset names into the RC info; Unregister undoes both. OnHIDOpened starts
 * m_AirohaEq and OnHIDClosed stops it. OnProfileStarted builds the RC equalizer info and
 * OnProfileStopped destroys it, so listener callbacks must tolerate it being null.
 */
using QECommon;
using System;
using System.Collections.Generic;
using System.Linq;
using QECommon.Feature;
using QEDebug;
using QEAE;
using QEAPE;

namespace QEService.Feature
{
    internal class AirohaEqFeature
    {
        public class Service : IHIDFeature, IProductFeature
        {
            /// <summary>
            /// Preset feature specialised for this device: the first entry of m_DefaultPresets is
            /// the system preset and also serves as the band template for device data and for
            /// migrating custom presets.
            /// </summary>
            public class AirohaEqPreset : RenderEqPresetFeature.Service
            {
                public AirohaEqPreset(SortedList<string, EqualizerCategoryType> categoryIDs) :
                    base(categoryIDs)
                {
                }

                /// <summary>
                /// Custom presets created through this feature are tagged with the device-specific
                /// custom category rather than the base class's.
                /// </summary>
                protected override EqualizerCategoryType GetCustomCategoryID()
                {
                    return EqualizerCategoryType.CUSTOM_FOR_AIROHA;
                }

                /**
                 * To avoid the error during the initial switching EQ.
                 */
                public void OnDeviceEqualizerData(in EQ_SETTINGS settings, in EQ_RESULT result)
                {
                    // Needs at least one default preset, because element 0 supplies the band
                    // layout copied below.
                    QE.Verify(this.m_DefaultPresets.Length > 0);

                    // Update DeviceEqualizer
                    var length = Math.Min(this.m_DefaultPresets[0].DataCount, settings.Payload.BandCount);
                    // The band count is clamped to whichever is smaller, the template's or the
                    // device's; e.g. a template with 10 bands and a report with 8 copies 8 gains.
                    var device_equ = new EQUALIZER_DATA(this.m_DefaultPresets[0].DataList, (uint)length);
                    for (var i = 0; i < length; ++i)
                    {
                        // Only the gain comes from the device, and it is cast to float; the other
                        // band fields come from the template's DataList.
                        device_equ.BandData[i].Gain = (float)settings.Payload.Parameters[i].Gain;
                    }

                    // The device category id is truncated to a byte before it becomes the enum,
                    // and the base class then records this data as the device preset.
                    this.OnDevicePreset(device_equ, (EqualizerCategoryType)(byte)settings.CategoryId);
                }

                /// <summary>
                /// Rebuilds the preset list as the defaults followed by the caller's non-system
                /// presets, correcting old-format Q values in place.
                /// </summary>
                protected override bool VerifyPreset(in EQUALIZER_PRESET_DATA[] presets, out EQUALIZER_PRESET_DATA[] resetPresets)
                {
                    // Element 0 must exist because its band types are used to restore the band
                    // type of migrated bands.
                    QE.Verify(this.m_DefaultPresets.Length > 0);

                    // Indexed by band position j below, so a custom preset with more bands than
                    // the first default would run past this array.
                    var defaultBandTypes = this.m_DefaultPresets[0]
                        .DataList
                        .Select(data => data.BandType)
                        .ToArray();

                    // System presets in the input are dropped here; they come back from
                    // m_DefaultPresets, so stored copies of them are never kept.
                    var customPresets = presets.Where(preset => preset.IsSystem == false).ToArray();
                    for (var i = 0; i < customPresets.Length; ++i)
                    {
                        var eqPreset = customPresets[i];
                        // DataCount must not exceed the array length, or the loop below would
                        // index past DataList.
                        QE.Verify(eqPreset.DataCount <= eqPreset.DataList.Length);

                        var changed = false;
                        for (var j = 0; j < eqPreset.DataCount; ++j)
                        {
                            // Before rc_server version code 1816, airoha Q was fixed-point number x 100
                            if (eqPreset.DataList[j].Q >= 100 || eqPreset.DataList[j].Q <= -100)
                            {
                                // A magnitude of 100 or more is treated as the old scaled form, so
                                // a stored 250 is divided by 100, while values strictly between
                                // -100 and 100 are left as they are.
                                eqPreset.DataList[j].Q /= 100;
                                // A migrated band also takes the band type of the same position in
                                // the first default preset.
                                eqPreset.DataList[j].BandType = defaultBandTypes[j];

                                changed = true;
                            }
                        }

                        if (changed)
                        {
                            // The modified preset is written back into customPresets, and only
                            // when some band actually changed.
                            customPresets[i] = eqPreset;
                        }
                    }

                    // The first one must be the system preset.
                    resetPresets = this.m_DefaultPresets
                        .Concat(customPresets)
                        .ToArray();

                    // Always reports success, so the base class receives resetPresets in every
                    // case.
                    return true;
                }
            }

            /// <summary>
            /// Only stores its arguments and builds the device session and the preset feature;
            /// nothing is subscribed or started until Register and OnHIDOpened run.
            /// </summary>
            public Service(ushort vid, ushort pid, string serialNumber, HIDV1Device hid, 
                ServiceIPC ipc, IProfile profile, MessageOwner messageOwner, RCDevice rcDevice,
                EQUALIZER_PRESET_DATA[] defaultPresets, in STRING currentPreset,
                SortedList<string, EqualizerCategoryType> categoryIDs)
            {
                this.m_Vid = vid;
                this.m_Pid = pid;
                this.m_SerialNumber = serialNumber;
                this.m_HID = hid;
                m_IPC = ipc;
                m_Profile = profile;
                m_MessageOwner = messageOwner;
                m_RCDevice = rcDevice;
                this.m_DefaultPresets = defaultPresets;
                m_CurrentPreset = currentPreset;

                this.m_AirohaEq = new AirohaEq();
                this.m_RenderEqPresetFeature = new AirohaEqPreset(categoryIDs);
            }

            public bool Register()
            {
                // Device reports go straight to the preset feature, so equalizer data arriving
                // after this line updates the device preset.
                this.m_AirohaEq.OnEqualizerDataChangedHandle += this.m_RenderEqPresetFeature.OnDeviceEqualizerData;

                // The listener ties preset changes back to this class: current preset data goes to
                // the device, and name or list changes go to the RC info.
                this.m_RenderEqPresetFeature.Register(
                    this.m_IPC, this.m_Profile, this.m_MessageOwner,
                    this.m_DefaultPresets, this.m_CurrentPreset, 
                    new PresetFeature<EQUALIZER_PRESET_DATA, RenderEqPresetsProp, RenderEqCurrentPresetProp, RenderEqCopyPresetProp, RenderEqRemovePresetProp, RenderEqUpdatePresetProp, RenderEqSwitchPresetProp, RenderEqResetPresetProp, RenderEqRenamePresetProp>.LISTENER()
                    {
                        OnCurrentPresetDataChanged = this.SetEqToDevice,
                        OnCurrentPresetChanged = this.OnCurrentPresetChanged,
                        OnPresetsChanged = this.OnPresetsChanged
                    });

                return true;
            }

            public void Unregister()
            {
                // Teardown runs in the reverse order of Register, with IPC unregistered before the
                // device event is detached.
                this.m_RenderEqPresetFeature.Unregister(m_IPC);

                this.m_AirohaEq.OnEqualizerDataChangedHandle -= this.m_RenderEqPresetFeature.OnDeviceEqualizerData;
            }

            public void OnProfileStarted()
            {
                // The preset feature is made ready first, because the active name below is read
                // from its current preset.
                this.m_RenderEqPresetFeature.OnReady();

                // A fresh equalizer info object replaces any previous one each time the profile
                // starts.
                this.m_RCDevice.DeviceInformation.EqualizerInfo = new RCDevice.DeviceInfo.Equalizer();

                var equalizerInfo = this.m_RCDevice.DeviceInformation.EqualizerInfo;
                equalizerInfo.AvailableList ??= new RCDevice.DeviceInfo.StringListValue(this.m_RCDevice.GetMessageOwner());
                this.m_RCDevice.DeviceInformation.EqualizerInfo.AvailableList.Value = this.GetProfileEQNameList();
                // Local edits to the available list are reported to the RC device through its own
                // handler.
                this.m_RCDevice.DeviceInformation.EqualizerInfo.AvailableList.OnLocalValueChanged = this.m_RCDevice.OnLocalAvailableEqListChanged;

                equalizerInfo = this.m_RCDevice.DeviceInformation.EqualizerInfo;
                equalizerInfo.ActiveName ??= new RCDevice.DeviceInfo.StringValue(this.m_RCDevice.GetMessageOwner());
                this.m_RCDevice.DeviceInformation.EqualizerInfo.ActiveName.Value = this.m_RenderEqPresetFeature.GetCurrenPreset().Name;
                // A name chosen remotely switches the preset, and local changes are reported back
                // through the RC device's handler.
                this.m_RCDevice.DeviceInformation.EqualizerInfo.ActiveName.OnRemoteValueChanged = this.OnRCActiveEqNameChanged;
                this.m_RCDevice.DeviceInformation.EqualizerInfo.ActiveName.OnLocalValueChanged = this.m_RCDevice.OnLocalActiveEqNameChanged;
            }

            public void OnProfileStopped()
            {
                // The null-conditional call lets this run even if OnProfileStarted never built the
                // info.
                this.m_RCDevice.DeviceInformation.EqualizerInfo?.Destroy();
                this.m_RCDevice.DeviceInformation.EqualizerInfo = null;
            }

            public bool OnHIDOpened()
            {
                // Start receives the HID path from m_HID, so it has to run after the HID device is
                // open; on failure this logs and returns false.
                if (false == this.m_AirohaEq.Start(this.m_Vid, m_Pid, m_SerialNumber, m_HID.GetPath()))
                {
                    Log.Error("AirohaEqFeature.Service AirohaEq.Start failed.");
                    return false;
                }
                return true;
            }

            public void OnHIDClosed()
            {
                this.m_AirohaEq.Stop();
            }

            public void Refresh()
            {
                // Asks the device for its current equalizer; any result comes back through the
                // data-changed event subscribed in Register.
                this.m_AirohaEq.RefreshCurrentEq();
            }

            public void Reset()
            {
                // Resets presets through the base class, passing false as its flag.
                this.m_RenderEqPresetFeature.Reset(false);
            }

            public void OnBatteryStatusChanged(in BATTERY_STATUS_DATA data)
            {
                // Partner connection status is refreshed only when neither charging status byte
                // equals 255.
                if (data.ChargingStatusL != (byte)255 && data.ChargingStatusR != (byte)255)
                {
                    this.m_AirohaEq.RefreshPartnerConnectionStatus();
                }
            }

            /// <summary>
            /// Listener callback for current preset data; it is skipped while the device session is
            /// not started, so the preset can change before the HID device opens.
            /// </summary>
            private void SetEqToDevice(in EQUALIZER_PRESET_DATA value)
            {
                QE.Verify(value.DataCount > 0);
                if (this.m_AirohaEq.IsStarted())
                {
                    var eq = new EQUALIZER_DATA(value.DataList, (uint)value.DataCount);
                    // The category comes from the preset feature's mapping for this preset and is
                    // sent as a byte.
                    this.m_AirohaEq.SetData(eq, (byte)this.m_RenderEqPresetFeature.GetCategoryID(value));
                }
            }

            private void OnCurrentPresetChanged(in STRING value)
            {
                var name = value.Name;
                // Ignored when the RC equalizer info or its active name has not been built, for
                // example before OnProfileStarted or after OnProfileStopped.
                this.m_RCDevice.DeviceInformation.EqualizerInfo?.ActiveName?.LocalValueChanged(name);
            }

            private void OnPresetsChanged(in EQUALIZER_PRESET_DATA[] values)
            {
                // Both guards return quietly while the RC info is absent, so preset list changes
                // made outside a running profile are not mirrored.
                if (this.m_RCDevice.DeviceInformation.EqualizerInfo is not { } equalizerInfo)
                {
                    return;
                }

                if (equalizerInfo.AvailableList is not { } availableList)
                {
                    return;
                }

                var nameList = new List<string>();
                // Duplicate names are removed and the first occurrence keeps its place; e.g. A, B,
                // A becomes A, B.
                nameList.AddRange(values.Select(preset => preset.Name).Distinct());

                availableList.LocalValueChanged(nameList);
            }

            private void OnRCActiveEqNameChanged(in string name)
            {
                // A remote name change is forwarded as a preset switch; resolving the name is left
                // to the preset feature.
                this.m_RenderEqPresetFeature.Switch(name);
            }

            private List<string> GetProfileEQNameList()
            {
                // Builds the initial available list from the display list, deduplicated the same
                // way as OnPresetsChanged.
                var presetList = this.m_RenderEqPresetFeature.GetEQPresetDisplayList();

                var nameList = new List<string>();
                nameList.AddRange(presetList.Select(preset => preset.Name).Distinct());

                return nameList;
            }

            #region [Fields: Common]
            private ushort m_Vid;
            private ushort m_Pid;
            private string m_SerialNumber;
            private HIDV1Device m_HID;
            private ServiceIPC m_IPC;
            private IProfile m_Profile;
            private MessageOwner m_MessageOwner;
            private RCDevice m_RCDevice;
            /// <summary>
            /// Passed to the preset feature on Register; its first element must be the system
            /// preset, which AirohaEqPreset relies on.
            /// </summary>
            private EQUALIZER_PRESET_DATA[] m_DefaultPresets;
            private STRING m_CurrentPreset;
            #endregion
            
            #region [Fields: Specific]
            /// <summary>
            /// Created in the constructor and shared by the HID callbacks, Refresh, SetEqToDevice
            /// and the battery handler.
            /// </summary>
            private readonly AirohaEq m_AirohaEq;
            private readonly AirohaEqPreset m_RenderEqPresetFeature;
            #endregion
        }
    }
}
