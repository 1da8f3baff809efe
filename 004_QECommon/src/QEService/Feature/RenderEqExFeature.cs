/*
 * Base for a render-equalizer feature whose presets carry extra data of a struct type. It ties a
 * preset-management sub-feature to four HID V3 properties: EQ info query, EQ info, design EQ raw
 * data and EQ curve. Register connects them to IPC and the device, and routes preset changes to
 * three abstract hooks. Unregister undoes this in reverse order. HID open and close only enable or
 * disable the properties. The latest design EQ raw data from the device is cached for subclasses,
 * which decide how presets reach the device and how reported EQ info is handled.
 */
using System;
using System.Collections.Generic;

namespace QEService.Feature
{
    abstract class RenderEqExFeature<_ExData> where _ExData : struct
    {
        protected RenderEqExFeature() { }
        /// <summary>
        /// The base constructor binds every instance to the RENDER_EQ_SWITCH control feature.
        /// _ExDataProf is the profile property that stores the extra data as a string-keyed
        /// dictionary.
        /// </summary>
        public abstract class Service<_ExDataProf> : FeatureRoute.FRBSControlFeature.FRBSProvider.FRBSFeature, IHIDFeature, IProductFeature, QECommon.Feature.IFeature where _ExDataProf : QECommon.ProfileProperty<Dictionary<string, _ExData>>, new()
        {
            private readonly QECommon.ServiceIPC m_Ipc;
            private readonly QECommon.HIDV3Device m_HID;
            private readonly QECommon.IProfile m_Profile;

            protected readonly QECommon.MessageOwner m_MessageOwner;

            private QECommon.EQUALIZER_PRESET_DATA_EX<_ExData>[] m_DefaultEqPresets;
            private QECommon.STRING m_CurrentPreset;
            /// <summary>
            /// Null until Register copies the constructor callback into it, and cleared again by
            /// Unregister, so subclasses see it set only while registered.
            /// </summary>
            protected Action<QECommon.GESTURE_ROTATE_INFO>? m_pOnSetEQPresetSelectionChanged;
            private Action<QECommon.GESTURE_ROTATE_INFO>? m_pOnEQPresetSelectionChanged;

            protected readonly RenderEqPresetFeature m_RenderEqPresetFeature;
            protected readonly QECommon.HIDV3EQInfoQueryProp.Service m_HIDV3EQInfoQueryProp;
            protected readonly QECommon.HIDV3EQInfoProp.Service m_HIDV3EQInfoProp;
            protected readonly QECommon.HIDV3DesignEQRawDataProp.Service m_HIDV3DesignEQRawDataProp;
            protected readonly QECommon.HIDV3EQCurveProp.Service m_HIDV3EQCurveProp;

            protected QECommon.HIDV3_FEATURE_RAW_DATA m_DesignEQData;

            protected Service(QECommon.ServiceIPC ipc, QECommon.HIDV3Device hid, QECommon.IProfile profile, QECommon.MessageOwner messageOwner, SortedList<string, QECommon.EqualizerCategoryType> categoryIDs, QECommon.EQUALIZER_PRESET_DATA_EX<_ExData>[] defaultPresets, QECommon.STRING currentPreset, Action<QECommon.GESTURE_ROTATE_INFO>? pOnEQPresetSelectionChanged = null, FeatureRoute.FRBSControlFeature.FRBSProvider? pProvider = null) : base(FeatureRoute.FRBSControlFeature.BSControlFeature.RENDER_EQ_SWITCH, pProvider)
            {
                m_Ipc = ipc;
                m_HID = hid;
                m_Profile = profile;

                m_DefaultEqPresets = defaultPresets;
                m_CurrentPreset = currentPreset;
                m_pOnEQPresetSelectionChanged = pOnEQPresetSelectionChanged;

                m_MessageOwner = messageOwner;

                {
                    // All sub-features are built here but stay idle until Register attaches them
                    // to IPC and the device.
                    m_RenderEqPresetFeature = new RenderEqPresetFeature(categoryIDs);

                    m_HIDV3EQInfoQueryProp = new QECommon.HIDV3EQInfoQueryProp.Service();
                    m_HIDV3EQInfoProp = new QECommon.HIDV3EQInfoProp.Service();
                    m_HIDV3DesignEQRawDataProp = new QECommon.HIDV3DesignEQRawDataProp.Service();
                    m_HIDV3EQCurveProp = new QECommon.HIDV3EQCurveProp.Service();

                    m_DesignEQData = new QECommon.HIDV3_FEATURE_RAW_DATA();
                }
            }

            public virtual bool Register()
            {
                m_pOnSetEQPresetSelectionChanged = m_pOnEQPresetSelectionChanged;
                // The preset feature gets the default presets and the current preset name. It
                // calls back into the subclass through SetEqToDevice, OnPresetsChanged and
                // OnCurrentPresetChanged.
                m_RenderEqPresetFeature.Register(m_Ipc, m_Profile, m_MessageOwner, m_DefaultEqPresets, in m_CurrentPreset, SetEqToDevice, OnPresetsChanged, OnCurrentPresetChanged);
                m_HIDV3EQInfoQueryProp.Register(m_Ipc, m_HID, null, QECommon.HIDV3Device.DIRECT, false, 0);
                m_HIDV3EQInfoProp.Register(m_Ipc, m_HID, null, QECommon.HIDV3Device.DIRECT, true, 0, OnDeviceEQInfo, null, null);
                // The design EQ raw data property starts from an empty byte array. Device reports
                // then arrive through OnDeviceDesignEQData.
                m_HIDV3DesignEQRawDataProp.Register(m_Ipc, m_HID, null, new QECommon.HIDV3_FEATURE_RAW_DATA(Array.Empty<byte>()), QECommon.HIDV3Device.DIRECT, 0, OnDeviceDesignEQData, null, null);
                m_HIDV3EQCurveProp.Register(m_Ipc, m_HID, null, QECommon.HIDV3Device.DIRECT, false, 0);
                // The subclass hook runs only after every sub-feature is registered, so it can
                // rely on them.
                OnFeatureRegister();
                return true;
            }

            public virtual void Unregister()
            {
                // The subclass hook runs first, while the properties are still registered.
                // Properties and the preset feature are then removed in reverse of Register, and
                // the selection callback is cleared last.
                OnFeatureUnregister();
                m_HIDV3EQCurveProp.Unregister(m_Ipc);
                m_HIDV3DesignEQRawDataProp.Unregister(m_Ipc, m_HID);
                m_HIDV3EQInfoProp.Unregister(m_Ipc, m_HID);
                m_HIDV3EQInfoQueryProp.Unregister(m_Ipc);
                m_RenderEqPresetFeature.Unregister(m_Ipc);
                m_pOnSetEQPresetSelectionChanged = null;
            }

            protected abstract void OnDeviceEQInfo(in QECommon.HIDV3_EQ_INFO eqInfo);

            protected abstract void SetEqToDevice(in QECommon.EQUALIZER_PRESET_DATA_EX<_ExData> value);

            protected abstract void OnPresetsChanged(in QECommon.EQUALIZER_PRESET_DATA_EX<_ExData>[] values);

            protected abstract void OnCurrentPresetChanged(in QECommon.STRING value);

            public virtual void OnProfileStarted()
            {
                // Preset handling is told it is ready only once the profile has started, not at
                // registration.
                m_RenderEqPresetFeature.OnReady();
            }

            public bool OnHIDOpened()
            {
                // Properties stay registered across HID close and reopen. Only their enabled state
                // follows the device connection.
                m_HIDV3EQInfoQueryProp.Enable();
                m_HIDV3EQInfoProp.Enable();
                m_HIDV3DesignEQRawDataProp.Enable();
                m_HIDV3EQCurveProp.Enable();
                return true;
            }

            public void OnHIDClosed()
            {
                m_HIDV3EQInfoQueryProp.Disable();
                m_HIDV3EQInfoProp.Disable();
                m_HIDV3DesignEQRawDataProp.Disable();
                m_HIDV3EQCurveProp.Disable();
            }

            public void Refresh()
            {
                // Writes 0xFF to the EQ info query property, then re-reads the design EQ raw data
                // from the device.
                m_HIDV3EQInfoQueryProp.Set(0xFF);
                m_HIDV3DesignEQRawDataProp.Refresh();
            }

            public void Reset()
            {
                // Forwards to the preset feature's Reset with its flag set to false.
                m_RenderEqPresetFeature.Reset(false);
            }

            private void OnDeviceDesignEQData(in QECommon.HIDV3_FEATURE_RAW_DATA data)
            {
                // Each report replaces the previous cached copy. Subclasses read m_DesignEQData to
                // get the latest one.
                m_DesignEQData = data;
            }

            public class RenderEqPresetFeature : QECommon.Feature.RenderEqPresetExFeature<_ExData, _ExDataProf>.Service
            {
                public RenderEqPresetFeature(SortedList<string, QECommon.EqualizerCategoryType> categoryIDs) : base(categoryIDs)
                {
                }

                /// <summary>
                /// Supplies CUSTOM_EQ as the category the base preset service uses for custom
                /// presets.
                /// </summary>
                protected override QECommon.EqualizerCategoryType GetCustomCategoryID()
                {
                    return QECommon.EqualizerCategoryType.CUSTOM_EQ;
                }
            }
        }
    }
}
