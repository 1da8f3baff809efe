/*
 * Keeps EQ presets for a HID device and exchanges the current preset's data with the device
 * through an EqualizerDataProp. When the app changes a preset, its data leaves through
 * SetEqToDevice. Device reports come back through Refresh into
 * TalvitraSPECEqPreset.OnDeviceEqualizerData, which picks the preset category. Band 0 gain is
 * converted between app and device scales in both directions with the two lookup tables. Register
 * must precede OnProfileStarted and the HID open and close calls, which enable and disable the
 * property. Preset names are mirrored onto the RC device description the same way as in the render
 * service.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QESE;
using QECommon;
using QECommon.Feature;


namespace QEService.Feature;

internal class TelinkEqFeature
{
    public class Service : IEQFeature, IHIDFeature, IProductFeature
    {
        /// <summary>
        /// Preset store specialised for this device. It maps band 0 gain through lookup tables,
        /// treats band 0 values that land on the same device entry as equal, and rescales stored
        /// user gains.
        /// </summary>
        public class TalvitraSPECEqPreset : RenderEqPresetFeature.Service
        {
            /// <summary>
            /// Both tables are indexed by a positive gain truncated to an integer; zero and
            /// negative gains bypass them.
            /// </summary>
            private static readonly byte[] DB_LIST_TO_DEVICE = { 0, 1, 1, 1, 2, 2, 2 };
            private static readonly byte[] DB_LIST_TO_APP = { 0, 1, 4 };

            public TalvitraSPECEqPreset(SortedList<string, EqualizerCategoryType> categoryIDs) : base(categoryIDs)
            {
            }

            public void OnDeviceEqualizerData(in HM_SPEC_EQ data)
            {
                EqualizerCategoryType categoryID = data.CategoryID;
                // A report whose category names the default preset, but whose gains differ from
                // it, is reclassified as CUSTOM_FOR_HM_SPEC so it is not shown as the unchanged
                // default.
                if (TryGetPresetName(categoryID, out var pName) && pName == m_DefaultPreset.Name)
                {
                    QEDebug.QE.Verify(pName != null);
                    EQUALIZER_PRESET_DATA defaultPreset = m_DefaultPresets.First(p => p.Name == pName);
                    if (!IsSamePreset(in defaultPreset, in data.Data))
                    {
                        categoryID = EqualizerCategoryType.CUSTOM_FOR_HM_SPEC;
                    }
                }
                QEDebug.QE.Verify(m_DefaultPresets.Length > 0);
                // The first default preset supplies the band layout, and only gains are copied
                // from the device, so the device data must have at least eqData.BandCount bands.
                EQUALIZER_DATA eqData = new EQUALIZER_DATA(in m_DefaultPresets[0].DataList, (uint)m_DefaultPresets[0].DataCount);
                for (int i = 0; i < eqData.BandCount; i++)
                {
                    eqData.BandData[i].Gain = data.Data.BandData[i].Gain;
                }
                // Band 0 arrives in device scale and is turned back to app scale before the store
                // compares it against presets.
                eqData.BandData[0].Gain = ConvertToApp(eqData.BandData[0].Gain);
                OnDevicePreset(in eqData, categoryID);
            }

            /// <summary>
            /// Gains must lie strictly between -Length and Length. A positive gain such as 2.9 is
            /// truncated to index 2 and replaced by that table entry; zero and negatives pass
            /// through unchanged.
            /// </summary>
            public static float ConvertToDevice(float gain)
            {
                QEDebug.QE.Verify(gain > -DB_LIST_TO_DEVICE.Length && gain < DB_LIST_TO_DEVICE.Length, $"Gain={gain}");
                if (gain > 0)
                {
                    return DB_LIST_TO_DEVICE[(int)gain];
                }
                return gain;
            }

            /// <summary>
            /// Positive gains at or past the table length are clamped to the last entry, so 5 with
            /// a three-entry table gives the entry at index 2; smaller positive gains are truncated
            /// to an index.
            /// </summary>
            public static float ConvertToApp(float gain)
            {
                if (gain <= 0)
                {
                    return gain;
                }
                if (gain >= DB_LIST_TO_APP.Length)
                {
                    return DB_LIST_TO_APP[^1];
                }
                return DB_LIST_TO_APP[(int)gain];
            }

            protected override bool IsSameBand(in EQUALIZER_PARAMETER appPreset, in EQUALIZER_PARAMETER devicePreset, int index)
            {
                if (index != 0)
                {
                    return base.IsSameBand(in appPreset, in devicePreset, index);
                }
                // Band 0 gains that are both positive and in table range count as equal when they
                // map to the same device entry, matching how ConvertToDevice loses precision;
                // others fall back to the base comparison.
                if (appPreset.Gain > 0 && appPreset.Gain < DB_LIST_TO_DEVICE.Length && devicePreset.Gain > 0 && devicePreset.Gain < DB_LIST_TO_DEVICE.Length)
                {
                    return DB_LIST_TO_DEVICE[(int)Math.Abs(appPreset.Gain)] == DB_LIST_TO_DEVICE[(int)Math.Abs(devicePreset.Gain)];
                }
                return base.IsSameBand(in appPreset, in devicePreset, index);
            }

            /// <summary>
            /// System presets from the input are dropped and replaced by the default presets,
            /// followed by the user presets. This method always returns true.
            /// </summary>
            protected override bool VerifyPreset(in EQUALIZER_PRESET_DATA[] presets, out EQUALIZER_PRESET_DATA[]? resetPresets)
            {
                QEDebug.QE.Verify(m_DefaultPresets.Length > 0);
                EQUALIZER_PRESET_DATA[] userPresets = presets.Where((EQUALIZER_PRESET_DATA preset) => !preset.IsSystem).ToArray();
                for (int i = 0; i < userPresets.Length; i++)
                {
                    EQUALIZER_PRESET_DATA eqPreset = userPresets[i];
                    QEDebug.QE.Verify(eqPreset.DataCount <= eqPreset.DataList.Length);
                    bool changed = false;
                    for (int j = 0; j < eqPreset.DataCount; j++)
                    {
                        // A user gain whose magnitude is 100 or more is divided by 100; for
                        // example, 350 becomes 3.5 and -250 becomes -2.5.
                        if (eqPreset.DataList[j].Gain >= 100.0f || eqPreset.DataList[j].Gain <= -100.0f)
                        {
                            eqPreset.DataList[j].Gain /= 100.0f;
                            changed = true;
                        }
                    }
                    if (changed)
                    {
                        userPresets[i] = eqPreset;
                    }
                }
                resetPresets = [.. m_DefaultPresets, .. userPresets];
                return true;
            }
        }

        public Service(
            ServiceIPC ipc,
            HIDV1Device hid,
            IProfile profile,
            MessageOwner messageOwner,
            RCDevice rcDevice,
            EQUALIZER_SCALER scaler,
            EQUALIZER_PRESET_DATA[] defaultPresets,
            STRING currentPreset,
            SortedList<string, EqualizerCategoryType> categoryIDs,
            int hidLength = 0,
            int syncCategoryIDMinVersion = int.MaxValue)
        {
            m_IPC = ipc;
            m_HID = hid;
            m_Profile = profile;
            m_MessageOwner = messageOwner;
            m_RCDevice = rcDevice;
            m_Scaler = scaler;
            m_DefaultPresetList = defaultPresets;
            m_CurrentPreset = currentPreset;
            m_HIDLength = hidLength;
            m_SyncCategoryIDMinVersion = syncCategoryIDMinVersion;
            m_RenderEqPresetFeature = new TalvitraSPECEqPreset(categoryIDs);
            m_EqualizerDataProp = new EqualizerDataProp.Service();
        }

        public bool Register()
        {
            m_RenderEqPresetFeature.Register(m_IPC, m_Profile, m_MessageOwner, m_DefaultPresetList, in m_CurrentPreset, new RenderEqPresetFeature.LISTENER
            {
                OnCurrentPresetDataChanged = SetEqToDevice,
                OnCurrentPresetChanged = OnCurrentPresetChanged,
                OnPresetsChanged = OnPresetsChanged
            });
            // Unregister tears down in the reverse order: the property first, then the preset
            // store.
            m_EqualizerDataProp.Register(in m_Scaler, m_HID, m_SyncCategoryIDMinVersion, m_HIDLength);
            return true;
        }

        public void Unregister()
        {
            m_EqualizerDataProp.Unregister();
            m_RenderEqPresetFeature.Unregister(m_IPC);
        }

        public void OnProfileStarted()
        {
            m_RenderEqPresetFeature.OnReady();
            RCDevice.DeviceInfo deviceInformation = m_RCDevice.DeviceInformation;
            if (deviceInformation.EqualizerInfo == null)
            {
                deviceInformation.EqualizerInfo = new RCDevice.DeviceInfo.Equalizer();
            }
            (deviceInformation.EqualizerInfo.AvailableList ??= new RCDevice.DeviceInfo.StringListValue(m_RCDevice.GetMessageOwner())).Value = GetProfileEQNameList();
            m_RCDevice.DeviceInformation.EqualizerInfo.AvailableList.OnLocalValueChanged = m_RCDevice.OnLocalAvailableEqListChanged;
            (deviceInformation.EqualizerInfo.ActiveName ??= new RCDevice.DeviceInfo.StringValue(m_RCDevice.GetMessageOwner())).Value = m_RenderEqPresetFeature.GetCurrenPreset().Name;
            m_RCDevice.DeviceInformation.EqualizerInfo.ActiveName.OnRemoteValueChanged = OnRCActiveEqNameChanged;
            m_RCDevice.DeviceInformation.EqualizerInfo.ActiveName.OnLocalValueChanged = m_RCDevice.OnLocalActiveEqNameChanged;
        }

        public void OnProfileStopped()
        {
            m_RCDevice.DeviceInformation.EqualizerInfo?.Destroy();
            m_RCDevice.DeviceInformation.EqualizerInfo = null;
        }

        public bool OnHIDOpened()
        {
            m_EqualizerDataProp.Enable();
            return true;
        }

        public void OnHIDClosed()
        {
            m_EqualizerDataProp.Disable();
        }

        public void Reset()
        {
            m_RenderEqPresetFeature.Reset();
        }

        /// <summary>Refresh equalizer data to render.</summary>
        public void Refresh()
        {
            // Feeds the last equalizer value held by the property through the same path as a
            // device report, so category detection and band 0 conversion apply.
            m_RenderEqPresetFeature.OnDeviceEqualizerData(m_EqualizerDataProp.Get());
        }

        public void OnFirmwareVersionChanged(in FIRMWARE_VERSION version)
        {
            m_EqualizerDataProp.OnFirmwareVerisionChanged(in version);
        }

        private void SetEqToDevice(in EQUALIZER_PRESET_DATA value)
        {
            QEDebug.QE.Verify(value.DataCount > 0);
            EQUALIZER_DATA data = new EQUALIZER_DATA(in value.DataList, (uint)value.DataCount);
            // Only band 0 is converted to device scale; the other gains are sent as stored.
            data.BandData[0].Gain = TalvitraSPECEqPreset.ConvertToDevice(data.BandData[0].Gain);
            // The category ID sent with the data comes from the preset store's mapping for this
            // preset.
            m_EqualizerDataProp.Set(new HM_SPEC_EQ()
            {
                Data = data,
                CategoryID = m_RenderEqPresetFeature.GetCategoryID(in value),
            });
        }

        private void OnCurrentPresetChanged(in STRING value)
        {
            string s = value.Name;
            m_RCDevice.DeviceInformation.EqualizerInfo?.ActiveName?.LocalValueChanged(s);
        }

        /// <summary>
        /// Without RC equalizer info, meaning the profile is not started, the list update is
        /// skipped; otherwise duplicate names are removed before the RC value is updated.
        /// </summary>
        private void OnPresetsChanged(in EQUALIZER_PRESET_DATA[] values)
        {
            if (m_RCDevice.DeviceInformation.EqualizerInfo is not { } equalizerInfo)
            {
                return;
            }
            if (equalizerInfo.AvailableList is not { } availableList)
            {
                return;
            }
            List<string> list = new List<string>();
            list.AddRange(values.Select((preset) => preset.Name).Distinct());
            availableList.LocalValueChanged(list);
        }

        private void OnRCActiveEqNameChanged(in string name)
        {
            // A remotely chosen name switches the stored preset, whose data then goes to the
            // device through SetEqToDevice.
            m_RenderEqPresetFeature.Switch(in name);
        }

        private List<string> GetProfileEQNameList()
        {
            EQUALIZER_PRESET_DATA[] eQPresetDisplayList = m_RenderEqPresetFeature.GetEQPresetDisplayList();
            List<string> list = new List<string>();
            list.AddRange(eQPresetDisplayList.Select((preset) => preset.Name).Distinct());
            return list;
        }

        private ServiceIPC m_IPC;
        private HIDV1Device m_HID;
        private IProfile m_Profile;
        private MessageOwner m_MessageOwner;
        private RCDevice m_RCDevice;
        private EQUALIZER_SCALER m_Scaler;
        private EQUALIZER_PRESET_DATA[] m_DefaultPresetList;
        private STRING m_CurrentPreset;
        private int m_HIDLength;
        private int m_SyncCategoryIDMinVersion;
        private readonly TalvitraSPECEqPreset m_RenderEqPresetFeature;
        private readonly EqualizerDataProp.Service m_EqualizerDataProp;
    }
}
