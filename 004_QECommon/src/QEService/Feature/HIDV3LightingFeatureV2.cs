/*
 * Keeps device lighting settings in step across three places: the user profile, IPC properties,
 * and HID device properties. The HIDV3 service holds two lists: lighting data for each group and
 * effect, and the effect selected for each group. A change from the profile, from IPC or from the
 * device is passed on to the other two. Values are written to the device through a lighting-info
 * property, and lookups fall back to the constructor defaults. The HIDV1 classes build on shared
 * templates: a headset lighting service adds an LED configuration read, brightness is mirrored to
 * a remote-control device, and the VU-meter classes map microphone peaks to colors and remap
 * on/off states between stored and HID values.
 */
using System;
using System.Linq;
using Microsoft.Win32.SafeHandles;
using QECommon;
using QECommon.Feature;

namespace QEService.Feature
{
    /// <summary>
    /// Only a container for the nested Service class.
    /// </summary>
    class HIDV3LightingFeatureV2
    {
        /// <summary>
        /// Each incoming change is copied into a fresh array and published to IPC and the profile
        /// before anything is sent to the device. Lookups match entries by both group and effect,
        /// and the first match wins.
        /// </summary>
        public class Service : IHIDFeature, IPropListened<Lighting2DataUpdateProp, LIGHTING2_DATA>
        {
            ServiceIPC m_IPC;
            HIDV3Device m_HID;
            IProfile m_Profile;
            MessageOwner m_MessageOwner;

            /// <summary>
            /// Default data list used to seed the profile, to refill it in Reset and
            /// OnProfileStarted, and as the fallback in GetEffectData.
            /// </summary>
            readonly LIGHTING2_DATA[] m_DefaultLighting2Data;
            /// <summary>
            /// Default selected effects; Refresh also uses their groups as the list of groups to
            /// query on the device.
            /// </summary>
            readonly LIGHTING2_EFFECT[] m_DefaultEffects;

            readonly HIDV3LightingInfo2QueryProp.Service m_HIDV3LightingInfo2QueryProp;
            readonly HIDV3LightingInfo2Prop.Service m_HIDV3LightingInfo2Prop;

            readonly LightingOnProf m_LightingOnProf;
            readonly LightingOnProp.Service m_LightingOnProp;

            readonly HIDV3LightingStateProp.Service m_HIDV3LightingStateProp;

            readonly Lighting2DataListProf m_Lighting2DataListProf;
            readonly Lighting2DataListProp.Service m_Lighting2DataListProp;
            readonly Lighting2DataUpdateProp.Service m_Lighting2DataUpdateProp;

            readonly Lighting2DataSelectedListProf m_Lighting2DataSelectedListProf;
            readonly Lighting2DataSelectedListProp.Service m_Lighting2DataSelectedListProp;
            /// <summary>
            /// Set to a clone of the default effects in Register and read by GetDeviceGroupEffect.
            /// </summary>
            LIGHTING2_EFFECT[] m_DeviceEfffects;

            public Service(ServiceIPC ipc, HIDV3Device hid, IProfile profile, MessageOwner messageOwner, in LIGHTING2_DATA[] defaultLighting2Data, in LIGHTING2_EFFECT[] defaultEffects)
            {
                m_IPC = ipc;
                m_HID = hid;
                m_Profile = profile;
                m_MessageOwner = messageOwner;
                m_DefaultLighting2Data = defaultLighting2Data;
                m_DefaultEffects = defaultEffects;

                m_HIDV3LightingInfo2QueryProp = new();
                m_HIDV3LightingInfo2Prop = new();

                m_LightingOnProf = new();
                m_LightingOnProp = new();

                m_HIDV3LightingStateProp = new();

                m_Lighting2DataListProf = new();
                m_Lighting2DataListProp = new();
                m_Lighting2DataUpdateProp = new();
                m_Lighting2DataSelectedListProf = new();
                m_Lighting2DataSelectedListProp = new();
                m_DeviceEfffects = Array.Empty<LIGHTING2_EFFECT>();
            }
            // IFeature
            public bool Register()
            {
                m_HIDV3LightingInfo2QueryProp.Register(m_HID, null, HIDV3Device.DIRECT, false, (byte)0);
                // Only the info property gets a device callback; the query property is only
                // written to, in Refresh.
                m_HIDV3LightingInfo2Prop.Register(m_HID, null, HIDV3Device.DIRECT, true, (byte)0, OnDeviceLighting2InfoChanged, null, null);

                m_LightingOnProf.Register(m_Profile, (byte)0, OnProfileLightingOnChanged, false, m_MessageOwner, true);
                m_LightingOnProp.Register(m_IPC, null, OnIPCLightingStateChanged, (byte)0);

                m_HIDV3LightingStateProp.Register(m_IPC, m_HID, null, null, default(HIDV3_STATE), HIDV3Device.DIRECT, false, 0, OnDeviceLightingStateChanged, null, null);

                // Each profile property receives a cloned array so that writes to the stored lists
                // do not reach the default arrays.
                m_Lighting2DataListProf.Register(m_Profile, (LIGHTING2_DATA[])m_DefaultLighting2Data.Clone(), OnProfileLighting2DataList, true, m_MessageOwner, true);
                m_Lighting2DataListProp.Register(m_IPC, null);
                m_Lighting2DataUpdateProp.Register(m_IPC, this);
                m_Lighting2DataSelectedListProf.Register(m_Profile, (LIGHTING2_EFFECT[])m_DefaultEffects.Clone(), OnProfileLighting2DataSelectedList, false, m_MessageOwner, true);
                m_Lighting2DataSelectedListProp.Register(m_IPC, null, null);

                // Before this, the field is an empty array, so GetDeviceGroupEffect would fall
                // straight through to the defaults.
                m_DeviceEfffects = (LIGHTING2_EFFECT[])m_DefaultEffects.Clone();
                return true;
            }
            public void Unregister()
            {
                // Releases the properties in the reverse order of Register.
                m_Lighting2DataSelectedListProp.Unregister(m_IPC);
                m_Lighting2DataSelectedListProf.Unregister();

                m_Lighting2DataUpdateProp.Unregister(m_IPC);
                m_Lighting2DataListProp.Unregister(m_IPC);
                m_Lighting2DataListProf.Unregister();

                m_HIDV3LightingStateProp.Unregister(m_IPC, m_HID);

                m_LightingOnProp.Unregister(m_IPC);
                m_LightingOnProf.Unregister();

                m_HIDV3LightingInfo2Prop.Unregister(m_HID);
                m_HIDV3LightingInfo2QueryProp.Unregister();
            }
            public void OnProfileStarted()
            {
                // An empty stored list is treated as missing and replaced with the defaults, so
                // IPC is never sent an empty list from here.
                if (m_Lighting2DataListProf.Get().Length == 0)
                {
                    m_Lighting2DataListProf.Set((LIGHTING2_DATA[])m_DefaultLighting2Data.Clone());
                }

                if (m_Lighting2DataSelectedListProf.Get().Length == 0)
                {
                    m_Lighting2DataSelectedListProf.Set((LIGHTING2_EFFECT[])m_DefaultEffects.Clone());
                }

                m_Lighting2DataListProp.Notify(m_Lighting2DataListProf.Get());
                m_Lighting2DataSelectedListProp.Notify(m_Lighting2DataSelectedListProf.Get());
            }

            public void Refresh()
            {
                // Sends one query per default entry, so a group listed twice is queried twice.
                foreach (LIGHTING2_EFFECT effect in m_DefaultEffects)
                    m_HIDV3LightingInfo2QueryProp.Set((byte)effect.Group);
                m_HIDV3LightingStateProp.Refresh();
            }
            public bool OnHIDOpened()
            {
                m_HIDV3LightingInfo2QueryProp.Enable();
                m_HIDV3LightingInfo2Prop.Enable();
                m_HIDV3LightingStateProp.Enable();
                return true;
            }
            public void OnHIDClosed()
            {
                // Disables in the reverse order of OnHIDOpened.
                m_HIDV3LightingStateProp.Disable();
                m_HIDV3LightingInfo2Prop.Disable();
                m_HIDV3LightingInfo2QueryProp.Disable();
            }

            // IProductFeature
            public void Reset()
            {
                m_Lighting2DataListProf.Set((LIGHTING2_DATA[])m_DefaultLighting2Data.Clone());
                m_Lighting2DataSelectedListProf.Set((LIGHTING2_EFFECT[])m_DefaultEffects.Clone());
            }


            #region Profiles
            void OnProfileLighting2DataList(in LIGHTING2_DATA[] datas)
            {
                // IPC is notified first, so the GetEffectData calls inside
                // InvalidateLightingEffect read entries from the list IPC holds after this call.
                m_Lighting2DataListProp.Notify(datas);

                LIGHTING2_EFFECT[] selectedList = m_Lighting2DataSelectedListProp.Get();
                // Re-sends each selected group to the device, because the colors or speed stored
                // for the active effect may have changed.
                InvalidateLightingEffect(in selectedList);
            }
            void OnProfileLighting2DataSelectedList(in LIGHTING2_EFFECT[] effects)
            {
                // The device is written before IPC learns of the new selection.
                InvalidateLightingEffect(in effects);
                m_Lighting2DataSelectedListProp.Notify(effects);
            }
            void OnProfileLightingOnChanged(in byte on)
            {
                m_LightingOnProp.Notify(on);

                // A profile change is forwarded to both IPC and the device, not written back to
                // the profile.
                m_HIDV3LightingStateProp.Set(new HIDV3_STATE(BYTE.Convert(on)));
            }
            #endregion

            #region Properties
            void OnIPCLightingStateChanged(in byte on)
            {
                // An IPC change goes to the profile and the device; the IPC property is not
                // notified back.
                m_LightingOnProf.Set(on);

                m_HIDV3LightingStateProp.Set(new HIDV3_STATE(BYTE.Convert(on)));
            }
            void OnDeviceLightingStateChanged(in HIDV3_STATE state)
            {
                m_LightingOnProf.Set(BYTE.Convert(state.On));

                // Notifies IPC with the value read back from the profile, not directly with the
                // device value.
                m_LightingOnProp.Notify(m_LightingOnProf.Get());
            }
            void OnDeviceLighting2InfoChanged(in HIDV3_LIGHTING_INFO_V2 info)
            {
                // Works on a copy, so the IPC buffer only changes through the Notify below.
                LIGHTING2_DATA[] lightingDataList = (LIGHTING2_DATA[])m_Lighting2DataListProp.Get().Clone();
                for (int i = 0; i < lightingDataList.Length; i++)
                {
                    if (lightingDataList[i].Group == info.Group
                        && lightingDataList[i].Effect == info.Effect)
                    {
                        // For example, a group state of 1 with effect 0 counts as inactive, so
                        // colors are left alone and the group's selection is cleared to EMPTY.
                        bool bLightingActive = (byte)info.GroupState != 0 && (byte)info.Effect != 0;
                        // selects effect
                        if (bLightingActive)
                        {
                            // refreshes colors and state
                            lightingDataList[i] = new LIGHTING2_DATA(info.Group, info.Effect, ToUIntColor(info.R, info.G, info.B), info.AnimationSpeed, info.Brightness);
                            // Device-side changes use Notify, while IPC-side changes in OnChanged
                            // use UpdateBuffer.
                            m_Lighting2DataListProp.Notify(lightingDataList);
                            m_Lighting2DataListProf.Set(lightingDataList);
                        }

                        // Passes true, so SwitchEffect notifies IPC of the new selection as well
                        // as storing it.
                        SwitchEffect(info.Group, info.Effect, bLightingActive, true);
                        return;
                    }
                }
                // An info report with no matching list entry changes neither the list nor the
                // selection.
                QEDebug.Log.Warning($"Unexpected lighting2 info: group={info.Group}, effect={info.Effect}");
            }
            #endregion

            #region Properties listeners
            void IPropListened<Lighting2DataUpdateProp, LIGHTING2_DATA>.OnChanged(in LIGHTING2_DATA data)
            {
                // Handles a single entry sent by IPC. The entry replaces the listed item with the
                // same group and effect, the selection is switched, and the device is written.
                LIGHTING2_DATA[] lightingDataList = (LIGHTING2_DATA[])m_Lighting2DataListProp.Get().Clone();
                for (int i = 0; i < lightingDataList.Length; i++)
                {
                    if (lightingDataList[i].Group == data.Group
                        && lightingDataList[i].Effect == data.Effect)
                    {
                        lightingDataList[i] = data;
                        // Only the buffer is updated here, in line with SwitchEffect when the
                        // change does not come from the device.
                        m_Lighting2DataListProp.UpdateBuffer(lightingDataList);
                        m_Lighting2DataListProf.Set(lightingDataList);

                        // selcts effect
                        bool bActivate = data.Effect != HIDV3LEDEffect.EMPTY;
                        bool triggedByDevice = false;
                        // An EMPTY effect clears the group's selection; any other effect becomes
                        // the group's selection.
                        SwitchEffect(data.Group, data.Effect, bActivate, triggedByDevice);
                        if (bActivate)
                        {
                            SetDataToDevice(in data, bActivate);
                        }
                        else
                        {
                            // To switch a group off, the device gets the same colors, speed and
                            // brightness, with the effect taken from GetDeviceGroupEffect and the
                            // state INACTIVE.
                            LIGHTING2_DATA datacpy = data;
                            datacpy.Effect = GetDeviceGroupEffect(lightingDataList[i].Group);
                            SetDataToDevice(in datacpy, bActivate);
                        }
                        return;
                    }
                }
                QEDebug.Log.Warning($"Unexpected lighting2 data: group={data.Group}, effect={data.Effect}");
            }
            #endregion

            #region Helpers
            /// <summary>
            /// Walks the groups in the selection IPC currently holds and sends the device one
            /// setting per group, using the first entry in effects with that group. Groups found
            /// only in effects are skipped.
            /// </summary>
            void InvalidateLightingEffect(in LIGHTING2_EFFECT[] effects)
            {
                LIGHTING2_EFFECT[] selectedList = m_Lighting2DataSelectedListProp.Get();
                for (int i = 0; i < selectedList.Length; i++)
                {
                    for (int ii = 0; ii < effects.Length; ii++)
                    {
                        if (selectedList[i].Group != effects[ii].Group)
                            continue;
                        
                        // An EMPTY effect switches the group off. The data then comes from the
                        // entry stored under EMPTY, or from the defaults, or is default, and its
                        // effect is replaced with the group's device effect.
                        bool bActivate = effects[ii].Effect != HIDV3LEDEffect.EMPTY;
                        LIGHTING2_DATA data = GetEffectData(effects[ii].Group, effects[ii].Effect);
                        if (!bActivate)
                        {
                            data.Effect = GetDeviceGroupEffect(selectedList[i].Group);
                        }
                        SetDataToDevice(in data, bActivate);
                        // Stops after the first matching entry, so a duplicate group in effects is
                        // ignored.
                        break;
                    }
                }
            }
            /// <summary>
            /// Changes only the first selected entry for the group. If no entry has that group,
            /// nothing is published or stored.
            /// </summary>
            void SwitchEffect(HIDV3LEDGroup group, HIDV3LEDEffect effect, bool bActivate, bool triggedByDevice)
            {
                LIGHTING2_EFFECT[] selectedList = (LIGHTING2_EFFECT[])m_Lighting2DataSelectedListProp.Get().Clone();
                for (int i = 0; i < selectedList.Length; i++)
                {
                    if (selectedList[i].Group != group)
                        continue;

                    // For example, with bActivate false the group's entry becomes EMPTY whatever
                    // effect was passed in.
                    selectedList[i].Effect = bActivate ? effect : HIDV3LEDEffect.EMPTY;
                    if (triggedByDevice)
                    {
                        m_Lighting2DataSelectedListProp.Notify(selectedList);
                    }
                    else
                    {
                        m_Lighting2DataSelectedListProp.UpdateBuffer(selectedList);
                    }
                    // The profile is written in both cases.
                    m_Lighting2DataSelectedListProf.Set(selectedList);
                    return;
                }
            }
            /// <summary>
            /// Returns the effect for the group from the device effect list, then from the
            /// defaults, and otherwise logs a warning and returns EMPTY.
            /// </summary>
            HIDV3LEDEffect GetDeviceGroupEffect(HIDV3LEDGroup group)
            {
                LIGHTING2_EFFECT[] effects = (LIGHTING2_EFFECT[])m_DeviceEfffects.Clone();
                for (int i = 0; i < effects.Length; i++)
                {
                    if (effects[i].Group == group)
                        return effects[i].Effect;
                }
                for (int i = 0; i < m_DefaultEffects.Length; i++)
                {
                    if (m_DefaultEffects[i].Group == group)
                        return m_DefaultEffects[i].Effect;
                }

                QEDebug.Log.Warning($"Unexpected group={group}");
                return HIDV3LEDEffect.EMPTY;
            }
            /// <summary>
            /// Looks up the current IPC list first and then the defaults. If neither has the pair,
            /// it logs a warning and returns default.
            /// </summary>
            LIGHTING2_DATA GetEffectData(HIDV3LEDGroup group, HIDV3LEDEffect effect)
            {
                LIGHTING2_DATA[] datas = m_Lighting2DataListProp.Get();
                for (int i = 0; i < datas.Length; i++)
                {
                    if (datas[i].Group == group && datas[i].Effect == effect)
                        return datas[i];
                }
                for (int i = 0; i < m_DefaultLighting2Data.Length; i++)
                {
                    if (m_DefaultLighting2Data[i].Group == group && m_DefaultLighting2Data[i].Effect == effect)
                        return m_DefaultLighting2Data[i];
                }

                QEDebug.Log.Warning($"Unexpected group={group}, effect={effect}");
                return default;
            }
            /// <summary>
            /// The color is a packed 32-bit value; the top byte is dropped, so 0xFF123456 gives
            /// R=0x12, G=0x34, B=0x56.
            /// </summary>
            void SetDataToDevice(in LIGHTING2_DATA data, bool bActivate)
            {
                m_HIDV3LightingInfo2Prop.Set(new HIDV3_LIGHTING_INFO_V2
                {
                    Group = data.Group,
                    GroupState = bActivate ? HIDV3LEDGroupState.ACTIVE : HIDV3LEDGroupState.INACTIVE,
                    Effect = data.Effect,
                    Brightness = data.Brightness,
                    AnimationSpeed = data.AnimationSpeed,
                    R = (byte)((data.Color & 0x00ff0000) >> 16),
                    G = (byte)((data.Color & 0x0000ff00) >> 8),
                    B = (byte)(data.Color & 0x000000ff)
                });
            }
            /// <summary>
            /// Packs the color with the top byte set to 0xFF, so r=0x12, g=0x34, b=0x56 gives
            /// 0xFF123456; SetDataToDevice unpacks it again.
            /// </summary>
            static uint ToUIntColor(byte r, byte g, byte b)
            {
                return 0xff000000 | ((uint)r << 16) | ((uint)g << 8) | b;
            }
            #endregion


        }
    }


    class HeadsetLighitngFeature : HIDV1LightingFeature
    {
    }

    /// <summary>
    /// Adds an LED configuration property to the shared HIDV1 lighting service, reading it after
    /// each base refresh.
    /// </summary>
    class HeadsetSycnLighitngFeature : HIDV1LightingFeature
    {
        public class Service : HIDV1LightingFeature.Service
        {
            readonly HIDV1LightingConfig.Service m_HIDV1LightingConfig = new();

            public Service(ServiceIPC ipc, HIDV1Device hid, IProfile profile, MessageOwner messageOwner, RCDevice rcDevice, LIGHTING_PRESET_DATA[] defaultPresets, STRING currentPreset, uint sendIntervalMs)
                : base(ipc, hid, profile, messageOwner, rcDevice, defaultPresets, currentPreset, sendIntervalMs, true, true)
			{ }

			public override bool Register()
			{
				// The configuration is built from the first preset, so at least one preset must
				// exist.
				QEDebug.QE.Verify(m_DefaultPresets.Length != 0);
				QEDebug.QE.Verify(base.Register());
                // Takes the LED group of each of the first DataCount entries of the first preset;
                // entries beyond DataCount are ignored.
                m_HIDV1LightingConfig.Register(m_HID, m_DefaultPresets[0].DataList.Take(m_DefaultPresets[0].DataCount)
                    .Select(data => data.LightAnimation.eLedGroup).ToArray());
                return true;
			}
			public override void Unregister()
			{
				m_HIDV1LightingConfig.Unregister();
				base.Unregister();
			}
			public override void Refresh()
			{
				base.Refresh();

                // The device preset is passed on only when the configuration read returns true.
                if (m_HIDV1LightingConfig.Get(out LIGHTING_PARAMETER[] pParameters))
                {
                    QEDebug.QE.Verify(pParameters != null);
                    m_LightPresetFeature.OnDevicePreset(in pParameters);
                }
			}
			public override bool OnHIDOpened()
			{
				// Runs after the base open succeeds, and OnHIDClosed disables it before the base
				// close, the mirror order.
				QEDebug.QE.Verify(base.OnHIDOpened());
				m_HIDV1LightingConfig.Enable();
				return true;
			}
			public override void OnHIDClosed()
			{
				m_HIDV1LightingConfig.Disable();
				base.OnHIDClosed();
			}
		}
	}

    class Brightness
    {
        /// <summary>
        /// Keeps brightness in step between the profile, IPC and HID through the template, and also
        /// shares it with the remote-control device while a profile is running.
        /// </summary>
        public class HIDV1 : FeatureTemplate.ReadWriteProfileHIDV1Service<byte, LightingBirghtnessProf, LightingBirghtnessProp, LightingBirghtnessProp.Service, HIDV1BrightnessLevelProp, HIDV1BrightnessLevelProp.Service>
		{
			readonly RCDevice m_RCDevice;
			public HIDV1(IProfile profile, MessageOwner messageOwner, RCDevice rcDevice, ServiceIPC ipc, HIDV1Device hid)
				: base(profile, messageOwner, ipc, hid, 0x00, 0x00, null, null, null)
			{
				m_RCDevice = rcDevice;
			}
			public override void OnProfileStarted()
			{
				base.OnProfileStarted();

				RCDevice.DeviceInfo info = m_RCDevice.DeviceInformation;
				// The brightness entry needs a lighting-info object to hang on, so one is created
				// if missing.
				if (info.LightingInfo == null)
				{
					info.LightingInfo = new();
				}
				// Starts from the stored profile brightness, and remote changes come back through
				// OnRCBrightnessChanged.
				m_RCDevice.DeviceInformation.LightingInfo.Brightness = new(m_RCDevice.GetMessageOwner())
				{
					Value = m_ProfileProperty.Get(),
					OnRemoteValueChanged = OnRCBrightnessChanged
                };
			}
			public override void OnProfileStopped()
			{
				// Destroys and clears the lighting info before the base stop. A later
				// OnPropertyChanged then finds null and skips the remote update through the
				// null-conditional calls.
				m_RCDevice.DeviceInformation.LightingInfo?.Destroy();
                m_RCDevice.DeviceInformation.LightingInfo = null;
				base.OnProfileStopped();
			}

			protected override void OnPropertyChanged(in byte value)
			{
				base.OnPropertyChanged(value);
				// Local changes are forwarded to the remote side after the base handling.
				m_RCDevice.DeviceInformation.LightingInfo?.Brightness?.LocalValueChanged(value);
			}

			void OnRCBrightnessChanged(in int value)
			{
				// Convert.ToByte throws OverflowException for values outside 0 to 255. A remote
				// change is written to the profile, the device, IPC and the listener, in that
				// order.
				m_ProfileProperty.Set(Convert.ToByte(value));
				m_HIDPropertyService.Set(Convert.ToByte(value));
				m_IPCPropertyService.Notify(Convert.ToByte(value));
				m_pListener?.Invoke(Convert.ToByte(value));
			}
		}
    }

	class MicrophoneLighitngFeature
	{
		public class Service : HIDV1LightingFeature.Service
		{
			public Service(ServiceIPC ipc, HIDV1Device hid, IProfile profile, MessageOwner messageOwner, RCDevice rcDevice, LIGHTING_PRESET_DATA[] defaultPresets, STRING currentPreset, uint sendIntervalMs)
				: base(ipc, hid, profile, messageOwner, rcDevice, defaultPresets, currentPreset, sendIntervalMs, true, true) { }
		}
	}

    class VUMeter
    {
        /// <summary>
        /// Turns a microphone level into a color and writes it to the HID property without storing
        /// it in the profile.
        /// </summary>
        public class MicLevelVisualization : FeatureTemplate.ReadWriteHIDV1LocalService<MICROPHONE_LEVEL_VISUALIZATION, HIDV1MicrophoneLevelVisualizationProp, HIDV1MicrophoneLevelVisualizationProp.Service>
        {
            public MicLevelVisualization(HIDV1Device hid)
                : base(hid, 0) { }

            public void SetMicLevel(float level)
            {
                m_HIDPropertyService.Set(GetMicLevelVisualization(level));
            }

            /// <summary>
            /// Treats values within 1e-6 of each other as equal, so a peak of exactly 0.4 falls
            /// into the second band rather than the first.
            /// </summary>
            static readonly Func<float, float, int> Compare = (float a, float b) =>
            {
                if (Math.Abs(a - b) <= 1e-6f)
                    return 0;
                if (a > b)
                    return 1;
                return -1;
            };
            /// <summary>
            /// Uses a cubic curve, and the cast truncates. For example, v=0.2, max=0.4,
            /// outputMax=255 gives 255 × 0.125 = 31.875, which becomes 31.
            /// </summary>
            static readonly Func<float, float, float, byte> Volume2Level = (float v, float max, float outputMax) => (byte)(outputMax * (float)Math.Pow(v / max, 3));
            static MICROPHONE_LEVEL_VISUALIZATION GetMicLevelVisualization(float peak)
            {
                #region From Surface
                // The peak is split into bands at 0.4, 0.5, 0.7 and 0.9; anything from 0.9 up,
                // including values above 1.0, gives full red.
                MICROPHONE_LEVEL_VISUALIZATION visualization = default;
                // Fade to Green with a power curve - until we reach peak
                if (Compare(peak, 0.4f) < 0) // peak = 0 - 0.4
                {
                    visualization.RValue = 0;
                    // For example, a peak of 0.2 gives green 31.
                    visualization.GValue = Volume2Level(peak, 0.4f, 255);
                    visualization.BValue = 0;
                }
                // Fade to Yellow with a power curve between  peak + 20
                else if (Compare(peak, 0.5f) < 0) // peak = 0.4 - 0.5
                {
                    // Red rises over the 0.1-wide band from 0.4 while green stays full; a peak of
                    // 0.45 gives red about 31.
                    visualization.RValue = Volume2Level(peak - 0.4f, 0.5f - 0.4f, 255);
                    visualization.GValue = 255;
                    visualization.BValue = 0;
                }
                // Yellow between peak + 20 and peak + 40
                else if (Compare(peak, 0.7f) < 0) // peak = 0.5 - 0.7
                {
                    visualization.RValue = 255;
                    visualization.GValue = 255;
                    visualization.BValue = 0;
                }
                // Yellow to Red with a power curve between peak + 40 and peak + 60
                else if (Compare(peak, 0.9f) < 0) // peak = 0.7 - 0.9
                {
                    visualization.RValue = 255;
                    // Green falls as the peak nears 0.9; a peak of 0.8 gives green about 31.
                    visualization.GValue = Volume2Level(0.9f - peak, 0.9f - 0.7f, 255);
                    visualization.BValue = 0;
                }
                // Red every where else
                else if (Compare(peak, 1.0f) <= 0) // peak = 0.9 - 1.0
                {
                    visualization.RValue = 255;
                    visualization.GValue = 0;
                    visualization.BValue = 0;
                }
                else
                {
                    // Peaks above 1.0 get the same red as the band below.
                    visualization.RValue = 255;
                    visualization.GValue = 0;
                    visualization.BValue = 0;
                }
                return visualization;
                #endregion
            }
        }
        public class FirstSwitchVUMeter : FeatureTemplate.ReadWriteProfileService<byte, VUMeterStateFistSwitchProf, VUMeterStateFistSwitchProp, VUMeterStateFistSwitchProp.Service>
        {
            public FirstSwitchVUMeter(IProfile profile, MessageOwner messageOwner, ServiceIPC ipc)
                : base(profile, messageOwner, ipc, 0, null, true)
            { }
        }
        /// <summary>
        /// The VU-meter state is kept only in the profile and IPC; the listener is told the state
        /// whenever the device opens or closes.
        /// </summary>
        public class Software : FeatureTemplate.ReadWriteProfileService<VUMETER_STATE, VUMeterStateProf, VUMeterStateProp, VUMeterStateProp.Service>, IHIDFeature
        {
            public Software(IProfile profile, MessageOwner messageOwner, ServiceIPC ipc, SetResp<VUMETER_STATE> pListener)
                : base(profile, messageOwner, ipc, default, pListener)
            {
            }

            public bool OnHIDOpened()
            {
                // On open, the listener receives the stored profile state.
                m_pListener?.Invoke(m_ProfileProperty.Get());
                return true;
            }
            public void OnHIDClosed()
            {
                // On close, the listener always receives OFF, whatever is stored.
                m_pListener?.Invoke(new VUMETER_STATE { eValue = VUMeterState.OFF });
            }
            public void Refresh()
            {
                // nothing to do
            }
        }

        #region HID V1
        /// <summary>
        /// Passes VUMETER_HID_LENGTH to the template, along with two validators that remap the
        /// state in both directions.
        /// </summary>
        public class HIDV1 : FeatureTemplate.ReadWriteProfileHIDV1Service<VUMETER_STATE, VUMeterStateProf, VUMeterStateProp, VUMeterStateProp.Service, HIDV1VUMeterStateProp, HIDV1VUMeterStateProp.Service>
        {
            const int VUMETER_HID_LENGTH = 16;

            public HIDV1(IProfile profile, MessageOwner messageOwner, ServiceIPC ipc, HIDV1Device hid)
                : base(profile, messageOwner, ipc, hid, VUMETER_HID_LENGTH, default, VUMeterValidator, VUMeterIPCValidator)
            {
            }

            /// <summary>
            /// For example, a stored OFF becomes ON, and ON or UNKNOWN becomes OFF.
            /// </summary>
            static VUMETER_STATE VUMeterValidator(in VUMETER_STATE value)
            {
                VUMETER_STATE data = default;
                // special handling for vumeter.. they way hid v1 works is that feature was always enabled using hid..
                // but ipc just turned it visually on / off
                if (value.eValue == VUMeterState.OFF)
                {
                    data.eValue = VUMeterState.ON;
                }
                else
                {
                    // null does not turn it off.. so we just set it ON.
                    data.eValue = VUMeterState.OFF;
                }
                return data;
            }
            /// <summary>
            /// Maps ON to OFF, and every other state, including OFF, to UNKNOWN.
            /// </summary>
            static VUMETER_STATE VUMeterIPCValidator(in VUMETER_STATE value)
            {
                VUMETER_STATE ret = default;

                if (value.eValue == VUMeterState.ON) // its overloaded.. its actually off
                    ret.eValue = VUMeterState.OFF;
                else
                    ret.eValue = VUMeterState.UNKNOWN; // if the caller is asking for its state.. just give something here..
                return ret;
            }
        }
        #endregion
    }
}
