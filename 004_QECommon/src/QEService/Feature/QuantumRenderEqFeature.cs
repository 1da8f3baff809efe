/*
 * Keeps a render-side equalizer effect in step with the stored EQ presets and mirrors the preset
 * names onto a remote-control device description. Register hooks the preset store's listener, so
 * that preset data changes reach SetEqToEffect and name or list changes reach the RC device.
 * OnProfileStarted must come after Register, since it asks the store for the current preset. The
 * effect exists only between OnAudioDeviceConnected and OnAudioDeviceDisconnected. Gain and
 * shelf-filter changes made while it is absent are held by the store or in m_ShelfFilterFlag, and
 * they are applied again on the next connect.
 */
using System.Collections.Generic;
using System.Linq;
using QESE;
using QECommon;
using QECommon.Feature;


namespace QEService.Feature;

internal class QuantumRenderEqFeature
{
    public class Service : IEQFeature, IAudioFeature, IProductFeature
    {
        /// <summary>
        /// Bit mask that must be fully set in m_ShelfFilterFlag before the low shelf filter is
        /// switched on.
        /// </summary>
        private const int SHELF_FILTER_ON = 7;

        public Service(ServiceIPC ipc, IProfile profile, MessageOwner messageOwner, RCDevice rcDevice, SEService service, EQUALIZER_PRESET_DATA[] defaultPresets, STRING currentPreset)
        {
            m_IPC = ipc;
            m_Profile = profile;
            m_MessageOwner = messageOwner;
            m_RCDevice = rcDevice;
            m_SEService = service;
            m_DefaultPresetList = defaultPresets;
            m_CurrentPreset = currentPreset;
            m_PresetFeature = new RenderEqPresetFeature.Service(null);
            m_Effect = new RenderEQEffect();
            // The band layout comes from the first default preset, so defaultPresets must hold at
            // least one entry; an empty array throws IndexOutOfRangeException here.
            m_BandCount = (uint)m_DefaultPresetList[0].DataCount;
            // Only the first DataCount entries of DataList are used, and only their frequencies
            // are kept for creating the effect.
            m_BandData = m_DefaultPresetList[0].DataList.Take(m_DefaultPresetList[0].DataCount).Select(band => band.Frequency).ToArray();
        }

        public bool Register()
        {
            // The preset store only calls back through this listener; without Register, preset
            // changes never reach the effect or the RC device.
            m_PresetFeature.Register(m_IPC, m_Profile, m_MessageOwner, m_DefaultPresetList, in m_CurrentPreset, new RenderEqPresetFeature.LISTENER
            {
                OnCurrentPresetDataChanged = SetEqToEffect,
                OnCurrentPresetChanged = OnCurrentPresetChanged,
                OnPresetsChanged = OnPresetsChanged
            });
            return true;
        }

        public void Unregister()
        {
            m_PresetFeature.Unregister(m_IPC);
        }

        public void OnProfileStarted()
        {
            // The store is made ready first so that GetCurrenPreset below returns a settled
            // preset.
            m_PresetFeature.OnReady();
            RCDevice.DeviceInfo deviceInformation = m_RCDevice.DeviceInformation;
            // Existing equalizer info and its value objects are reused through ??=, but their
            // values and callbacks are overwritten on every start.
            if (deviceInformation.EqualizerInfo == null)
            {
                deviceInformation.EqualizerInfo = new RCDevice.DeviceInfo.Equalizer();
            }
            (deviceInformation.EqualizerInfo.AvailableList ??= new RCDevice.DeviceInfo.StringListValue(m_RCDevice.GetMessageOwner())).Value = GetProfileEQNameList();
            m_RCDevice.DeviceInformation.EqualizerInfo.AvailableList.OnLocalValueChanged = m_RCDevice.OnLocalAvailableEqListChanged;
            (deviceInformation.EqualizerInfo.ActiveName ??= new RCDevice.DeviceInfo.StringValue(m_RCDevice.GetMessageOwner())).Value = m_PresetFeature.GetCurrenPreset().Name;
            // A name set remotely switches the stored preset, which in turn pushes its data to the
            // effect through the listener.
            m_RCDevice.DeviceInformation.EqualizerInfo.ActiveName.OnRemoteValueChanged = OnRCActiveEqNameChanged;
            m_RCDevice.DeviceInformation.EqualizerInfo.ActiveName.OnLocalValueChanged = m_RCDevice.OnLocalActiveEqNameChanged;
        }

        public void OnProfileStopped()
        {
            // Nulling the info after Destroy makes the name and list callbacks below return
            // without doing anything until the next start.
            m_RCDevice.DeviceInformation.EqualizerInfo?.Destroy();
            m_RCDevice.DeviceInformation.EqualizerInfo = null;
        }

        public bool OnAudioDeviceConnected(string audioDeviceID, uint mediaInterface, bool bCapture)
        {
            if (!m_Effect.Create(m_SEService, m_BandCount, in m_BandData))
            {
                QEDebug.Log.Error("CaptureEqEffectFeature.Service Effect.Create failed.");
                // The disconnect handler is reused to destroy whatever the failed Create left
                // behind.
                OnAudioDeviceDisconnected(audioDeviceID, bCapture);
                return false;
            }
            EQUALIZER_PRESET_DATA currenPreset = m_PresetFeature.GetCurrenPreset();
            // The current preset and the accumulated shelf flags are applied right after creation,
            // because updates made while no effect existed were skipped.
            SetEqToEffect(in currenPreset);
            m_Effect.SetLowShelfFilter((m_ShelfFilterFlag & SHELF_FILTER_ON) == SHELF_FILTER_ON);
            return true;
        }

        public void OnAudioDeviceDisconnected(string audioDeviceID, bool bCapture)
        {
            m_Effect.Destory();
        }

        public void Reset()
        {
            m_PresetFeature.Reset();
        }

        private void SetEqToEffect(in EQUALIZER_PRESET_DATA value)
        {
            QEDebug.QE.Verify(value.DataCount > 0);
            // Without an effect the gains are dropped here; they are applied again from the
            // current preset on the next connect.
            if (m_Effect.IsCreated())
            {
                EQUALIZER_DATA data = new EQUALIZER_DATA(in value.DataList, (uint)value.DataCount);
                m_Effect.SetEqualizerGain(in data);
            }
        }

        public void SetSpecialEqToEffect(in SPECIAL_EQ value)
        {
            // An enabled special EQ must carry at least one band.
            QEDebug.QE.Verify(!(value.bEnable == API.HM_TRUE && value.Data.BandCount == 0));
            if (m_Effect.IsCreated())
            {
                m_Effect.SetSpecialEq(in value);
            }
        }

        /// <summary>
        /// Flag bits from separate calls accumulate. For example, enabling 1 and then 6 gives 7,
        /// which turns the filter on; disabling 2 afterward gives 5, which turns it off.
        /// </summary>
        public void OnShelfFilterChanged(bool bEnable, int flag)
        {
            if (bEnable)
            {
                m_ShelfFilterFlag |= flag;
            }
            else
            {
                m_ShelfFilterFlag &= ~flag;
            }
            if (m_Effect.IsCreated())
            {
                m_Effect.SetLowShelfFilter((m_ShelfFilterFlag & SHELF_FILTER_ON) == SHELF_FILTER_ON);
            }
        }

        private void OnCurrentPresetChanged(in STRING value)
        {
            string s = value.Name;
            m_RCDevice.DeviceInformation.EqualizerInfo?.ActiveName?.LocalValueChanged(s);
        }

        private void OnPresetsChanged(in EQUALIZER_PRESET_DATA[] values)
        {
            // Before OnProfileStarted or after OnProfileStopped there is no RC equalizer info, so
            // the list update is skipped.
            if (m_RCDevice.DeviceInformation.EqualizerInfo is not { } equalizerInfo)
            {
                return;
            }
            if (equalizerInfo.AvailableList is not { } availableList)
            {
                return;
            }
            List<string> list = new List<string>();
            // Duplicate preset names are collapsed, keeping the first occurrence's order.
            list.AddRange(values.Select((preset) => preset.Name).Distinct());
            availableList.LocalValueChanged(list);
        }

        private void OnRCActiveEqNameChanged(in string name)
        {
            m_PresetFeature.Switch(in name);
        }

        private List<string> GetProfileEQNameList()
        {
            return [.. m_PresetFeature.GetEQPresetDisplayList().Select(preset => preset.Name).Distinct()];
        }

        private ServiceIPC m_IPC;
        private IProfile m_Profile;
        private MessageOwner m_MessageOwner;
        private RCDevice m_RCDevice;
        private SEService m_SEService;
        private EQUALIZER_PRESET_DATA[] m_DefaultPresetList;
        private STRING m_CurrentPreset;
        private readonly RenderEqPresetFeature.Service m_PresetFeature;
        private readonly RenderEQEffect m_Effect;
        private readonly uint m_BandCount;
        private readonly float[] m_BandData;
        private int m_ShelfFilterFlag;
    }
}
