/*
 * Keeps one ambient sound mode (off, ANC, ambient aware or talk-through) in step across a profile
 * setting, an IPC property, HID device properties and the RCDevice's AmbientSoundControlInfo,
 * where the mode travels as an integer code. HIDV1 leaves reading, writing and notifying the
 * single ANC_STATE to its template base and only mirrors changes into the RCDevice info and back.
 * HIDV3 drives one on/off HID property per mode: it enables one property to choose a mode, and it
 * reads a disable report for the current mode as OFF. HIDV3 also steps through modes on
 * feature-route actions, either at once or through a pending value that a later delay action
 * commits, and when sidetone is on it raises an association change and ignores device reports for
 * 600 ms before applying a non-OFF mode. Both classes expect OnProfileStarted to build the
 * RCDevice info before their change handlers update it, and they skip those updates once
 * OnProfileStopped has cleared it.
 */
namespace QEService.Feature
{
	internal class AmbientSoundControlFeature
	{
        /// <summary>
        /// Gives the integer mode code: ANC 1, AMBIENT_AWARE 2, TALK_THROUGH 3; any other eValue,
        /// OFF included, falls to the return of 0 below.
        /// </summary>
        public static int AmbientSoundControlConvert(in QECommon.ANC_STATE state)
        {
            switch (state.eValue)
            {
                case QECommon.ANCState.ANC:
                    return 1;
                case QECommon.ANCState.AMBIENT_AWARE:
                    return 2;
                case QECommon.ANCState.TALK_THROUGH:
                    return 3;
                default:
                    break;
            }
            return 0;
        }

        /// <summary>
        /// Inverse of the overload above: codes 1 to 3 map back to their modes and any other int,
        /// such as 0, 4 or -1, becomes OFF, so OFF round-trips through 0.
        /// </summary>
        public static QECommon.ANCState AmbientSoundControlConvert(in int value)
        {
            switch (value)
            {
                case 1:
                    return QECommon.ANCState.ANC;
                case 2:
                    return QECommon.ANCState.AMBIENT_AWARE;
                case 3:
                    return QECommon.ANCState.TALK_THROUGH;
                default:
                    break;
            }
            return QECommon.ANCState.OFF;
        }

        /// <summary>
        /// The template base owns the profile, IPC and HID plumbing for the ANC state; this
        /// subclass publishes that state as RCDevice mode info and applies RC-side writes.
        /// </summary>
        public class HIDV1 : FeatureTemplate.ReadWriteNotifyProfileHIDV1Service<QECommon.ANC_STATE, QECommon.ANCStateProf, QECommon.ANCStateProp, QECommon.ANCStateProp.Service, QECommon.HIDV1ANCStateProp, QECommon.HIDV1ANCStateProp.Service>
        {
			private RCDevice m_RCDevice;
			/// <summary>
			/// Supported modes, published as AvailableModes when the profile starts.
			/// </summary>
			private AmbientSoundControlFlags m_SupportedASCFlags;

			public HIDV1(QECommon.IProfile profile, QECommon.MessageOwner messageOwner, RCDevice rcDevice, QECommon.ServiceIPC ipc, QECommon.HIDV1Device hid, AmbientSoundControlFlags supportedASCFlags, int hidLength = 0, QECommon.ANC_STATE defaultValue = new QECommon.ANC_STATE(), QECommon.Validator<QECommon.ANC_STATE> pDeviceValidator = null, QECommon.SetResp<QECommon.ANC_STATE> pListener = null)
                : base(profile, messageOwner, ipc, hid, hidLength, defaultValue, pDeviceValidator, pListener)
            {
                m_RCDevice = rcDevice;
                m_SupportedASCFlags = supportedASCFlags;
            }

            public override void OnProfileStarted()
            {
                base.OnProfileStarted();
                // A new AmbientSoundControl object is built on every start, so values from an
                // earlier session are not carried over.
                m_RCDevice.DeviceInformation.AmbientSoundControlInfo = new RCDevice.DeviceInfo.AmbientSoundControl();
                m_RCDevice.DeviceInformation.AmbientSoundControlInfo.AvailableModes = new RCDevice.DeviceInfo.IntValue(m_RCDevice.GetMessageOwner());
                // The cast keeps only the low byte of the flags, and bit 0 is always set on top of
                // it; for example, flags 0x06 give 0x07.
                m_RCDevice.DeviceInformation.AmbientSoundControlInfo.AvailableModes.Value = (byte)m_SupportedASCFlags | 1;
                m_RCDevice.DeviceInformation.AmbientSoundControlInfo.AvailableModes.OnLocalValueChanged = m_RCDevice.OnLocalAmbientSoundControlAvailableModesChanged;
                m_RCDevice.DeviceInformation.AmbientSoundControlInfo.Mode = new RCDevice.DeviceInfo.IntValue(m_RCDevice.GetMessageOwner());
                // Seeds the mode code from the current profile property, e.g. AMBIENT_AWARE gives
                // 2.
                m_RCDevice.DeviceInformation.AmbientSoundControlInfo.Mode.Value = AmbientSoundControlConvert(m_ProfileProperty.Get());
                // Remote writes go to OnRCModeChanged and back into the property, while local
                // changes are reported through the RCDevice handler, so the two directions use
                // different callbacks.
                m_RCDevice.DeviceInformation.AmbientSoundControlInfo.Mode.OnRemoteValueChanged = OnRCModeChanged;
                m_RCDevice.DeviceInformation.AmbientSoundControlInfo.Mode.OnLocalValueChanged = m_RCDevice.OnLocalAmbientSoundControlInfoChanged;
            }

            public override void OnProfileStopped()
            {
                // The null-conditional covers a stop without a start; setting the field to null
                // makes the ?. chains in the change handlers skip their work until the next start.
                m_RCDevice.DeviceInformation.AmbientSoundControlInfo?.Destroy();
                m_RCDevice.DeviceInformation.AmbientSoundControlInfo = null;
                base.OnProfileStopped();
            }

            protected override void OnIPCPropertyChanged(in QECommon.ANC_STATE state)
            {
                base.OnIPCPropertyChanged(in state);
                // The IPC change is pushed to the RC side as a local change; if the profile isn't
                // started, the ?. chain makes this a no-op.
                m_RCDevice.DeviceInformation.AmbientSoundControlInfo?.Mode?.LocalValueChanged(AmbientSoundControlConvert(in state));
            }

            protected override void OnHIDPropertyChanged(in QECommon.ANC_STATE state)
            {
                base.OnHIDPropertyChanged(in state);
                m_RCDevice.DeviceInformation.AmbientSoundControlInfo?.Mode?.LocalValueChanged(AmbientSoundControlConvert(in state));
            }

            private void OnRCModeChanged(in int value)
            {
                // Only eValue is set; other ANC_STATE fields keep their defaults, and any code
                // outside 1 to 3 is written as OFF.
                SetProperty(new QECommon.ANC_STATE { eValue = AmbientSoundControlConvert(value) });
            }
        }

        /// <summary>
        /// Handles ambient sound switching for HIDV3 devices, which report and accept each mode
        /// through its own on/off status property instead of a single state value.
        /// </summary>
        public class HIDV3 : FeatureRoute.FRBSControlFeature.FRBSProvider.FRBSFeature, IHIDFeature
        {
            /// <summary>
            /// Milliseconds passed to Task.Delay, during which the calling thread blocks and HID
            /// reports are dropped.
            /// </summary>
            private const int ASSOCIATION_DELAY_TIME = 600;
            /// <summary>
            /// Level used in every status this class builds; only the Enable part differs between
            /// them.
            /// </summary>
            public const byte DEFAULT_STATUS_LEVEL = 0;

#pragma warning disable 67
			/// <summary>
			/// Raised before a non-OFF mode is applied while sidetone is on; Unregister clears its
			/// subscribers.
			/// </summary>
			public event System.Action AssociationChanged;
			/// <summary>
			/// Carries true whenever the mode just applied or reported is anything but OFF.
			/// </summary>
			public event System.Action<bool> ASCEnabledChanged;
#pragma warning restore 67

			/// <summary>
			/// Selects which per-mode HID properties exist; the constructor turns these bits into
			/// AmbientSoundControlFlags, so the two flag sets keep separate values.
			/// </summary>
			[System.Flags]
			public enum ANCEnableFlag : int
            {
                ANC = 0x01,
                AA = 0x10,
                TT = 0x100
            }

            private readonly QECommon.IProfile m_Profile = null;
            private readonly QECommon.MessageOwner m_MessageOwner = null;
            private readonly QECommon.ServiceIPC m_IPC = null;
            private readonly QECommon.HIDV3Device m_HID = null;
            private readonly ANCEnableFlag m_Flags = 0;
            private readonly QECommon.ANC_STATE m_DefaultValue = new QECommon.ANC_STATE();
            /// <summary>
            /// Profile-backed copy of the state; it supplies the initial mode and the non-mode
            /// fields that device and RC updates keep.
            /// </summary>
            private readonly QECommon.ANCStateProf m_ANCStateProf = new QECommon.ANCStateProf();
            /// <summary>
            /// IPC-side state; its Get() is the reference for the current mode in route actions,
            /// timeouts and disable reports.
            /// </summary>
            private readonly QECommon.ANCStateProp.Service m_ANCStateProp = new QECommon.ANCStateProp.Service();
            private readonly AmbientSoundControlFlags m_ASCFlags = AmbientSoundControlFlags.OFF;
            /// <summary>
            /// Each per-mode property stays null unless its flag was passed in, which is why most
            /// uses are null-conditional.
            /// </summary>
            private readonly QECommon.HIDV3ANCProp.Service m_pHIDV3ANCProp = null;
            private readonly QECommon.HIDV3AAProp.Service m_pHIDV3AAProp = null;
            private readonly QECommon.HIDV3TTProp.Service m_pHIDV3TTProp = null;
            private readonly RCDevice m_RCDevice = null;
            /// <summary>
            /// Volatile so the route and delay handlers read the latest value written by
            /// OnSideToneChanged without a lock.
            /// </summary>
            private volatile bool m_bSideToneEnable = false;
            /// <summary>
            /// Cleared only for the blocking association delay; the HID handlers drop reports while
            /// it is false.
            /// </summary>
            private volatile bool m_bEnableDeviceNotify = true;
            /// <summary>
            /// Pending target chosen by a deferred route action and committed by OnDelayAction.
            /// </summary>
            private QECommon.ANC_STATE m_DelayActionValue = new QECommon.ANC_STATE();

            public HIDV3(QECommon.IProfile profile, QECommon.MessageOwner messageOwner, RCDevice rcDevice, QECommon.ServiceIPC ipc, QECommon.HIDV3Device hid, ANCEnableFlag flags, QECommon.ANC_STATE defaultValue = new QECommon.ANC_STATE(), FeatureRoute.FRBSControlFeature.FRBSProvider pProvider = null)
                : base(FeatureRoute.FRBSControlFeature.BSControlFeature.AMBIENT_SOUND_SWITCH, pProvider)
            {
                m_Profile = profile;
                m_MessageOwner = messageOwner;
                m_IPC = ipc;
                m_HID = hid;
                m_Flags = flags;
                m_DefaultValue = defaultValue;
                m_RCDevice = rcDevice;

                // Each enabled flag creates its property and adds the matching mode bit; for
                // example, ANC|TT creates the ANC and TT properties, leaves AA null and yields
                // ANC|TALK_THROUGH.
                if ((m_Flags & ANCEnableFlag.ANC) == ANCEnableFlag.ANC)
                {
                    m_pHIDV3ANCProp = new QECommon.HIDV3ANCProp.Service();
                    m_ASCFlags |= AmbientSoundControlFlags.ANC;
                }
                if ((m_Flags & ANCEnableFlag.AA) == ANCEnableFlag.AA)
                {
                    m_pHIDV3AAProp = new QECommon.HIDV3AAProp.Service();
                    m_ASCFlags |= AmbientSoundControlFlags.AMBIENT_AWARE;
                }
                if ((m_Flags & ANCEnableFlag.TT) == ANCEnableFlag.TT)
                {
                    m_pHIDV3TTProp = new QECommon.HIDV3TTProp.Service();
                    m_ASCFlags |= AmbientSoundControlFlags.TALK_THROUGH;
                }
            }

            /// <summary>
            /// Hooks up the profile, IPC and existing HID properties with their change handlers,
            /// then the feature-route registration; the result is always true.
            /// </summary>
            public bool Register()
			{
				m_ANCStateProf.Register(m_Profile, m_DefaultValue, OnProfilePropertyChanged, false, m_MessageOwner, true);
				m_ANCStateProp.Register(m_IPC, null, OnIPCANCStateChanged);
                // All three HID properties are registered with the same arguments and differ only
                // in their handler.
                m_pHIDV3ANCProp?.Register(m_HID, null, 56576, false, 0, OnHIDANCStateChanged);
                m_pHIDV3AAProp?.Register(m_HID, null, 56576, false, 0, OnHIDAAStateChanged);
                m_pHIDV3TTProp?.Register(m_HID, null, 56576, false, 0, OnHIDTTStateChanged);
                OnFeatureRegister();
                return true;
			}

			/// <summary>
			/// Undoes Register and also drops event subscribers, so a later Register starts without
			/// old listeners.
			/// </summary>
			public void Unregister()
			{
                m_pHIDV3ANCProp?.Unregister(m_HID);
                m_pHIDV3AAProp?.Unregister(m_HID);
                m_pHIDV3TTProp?.Unregister(m_HID);
                m_ANCStateProp.Unregister(m_IPC);
				m_ANCStateProf.Unregister();
                OnFeatureUnregister();
                AssociationChanged = null;
                ASCEnabledChanged = null;
            }

            public void OnProfileStarted()
            {
                // AvailableModes here is the constructor-derived flags alone, with no extra bit as
                // in HIDV1; e.g. ANC|AA flags publish those two bits only.
                m_RCDevice.DeviceInformation.AmbientSoundControlInfo = new RCDevice.DeviceInfo.AmbientSoundControl();
                if (m_RCDevice.DeviceInformation.AmbientSoundControlInfo.AvailableModes == null)
                {
                    m_RCDevice.DeviceInformation.AmbientSoundControlInfo.AvailableModes = new RCDevice.DeviceInfo.IntValue(m_RCDevice.GetMessageOwner());
                }
                m_RCDevice.DeviceInformation.AmbientSoundControlInfo.AvailableModes.Value = (byte)m_ASCFlags;
                m_RCDevice.DeviceInformation.AmbientSoundControlInfo.AvailableModes.OnLocalValueChanged = m_RCDevice.OnLocalAmbientSoundControlAvailableModesChanged;
                if (m_RCDevice.DeviceInformation.AmbientSoundControlInfo.Mode == null)
                {
                    m_RCDevice.DeviceInformation.AmbientSoundControlInfo.Mode = new RCDevice.DeviceInfo.IntValue(m_RCDevice.GetMessageOwner());
                }
                // Mode is seeded from the profile state; remote RC writes then route to this
                // class's OnRCModeChanged.
                m_RCDevice.DeviceInformation.AmbientSoundControlInfo.Mode.Value = AmbientSoundControlConvert(m_ANCStateProf.Get());
                m_RCDevice.DeviceInformation.AmbientSoundControlInfo.Mode.OnRemoteValueChanged = OnRCModeChanged;
                m_RCDevice.DeviceInformation.AmbientSoundControlInfo.Mode.OnLocalValueChanged = m_RCDevice.OnLocalAmbientSoundControlInfoChanged;
            }

            /// <summary>
            /// Clearing the info turns later RC updates from the change handlers into no-ops until
            /// the profile starts again.
            /// </summary>
            public void OnProfileStopped()
            {
                m_RCDevice.DeviceInformation.AmbientSoundControlInfo?.Destroy();
                m_RCDevice.DeviceInformation.AmbientSoundControlInfo = null;
            }

            /// <summary>
            /// Only properties created for supported modes are enabled; the result is always true.
            /// </summary>
            public bool OnHIDOpened()
			{
                m_pHIDV3ANCProp?.Enable();
                m_pHIDV3AAProp?.Enable();
                m_pHIDV3TTProp?.Enable();
                return true;
			}

			public void OnHIDClosed()
			{
                m_pHIDV3ANCProp?.Disable();
                m_pHIDV3AAProp?.Disable();
                m_pHIDV3TTProp?.Disable();
            }

            /// <summary>
            /// Execute is called on each supported property, so the device can report each mode's
            /// status again.
            /// </summary>
            public void Refresh()
            {
                m_pHIDV3ANCProp?.Execute();
                m_pHIDV3AAProp?.Execute();
                m_pHIDV3TTProp?.Execute();
            }

            /// <summary>
            /// Only the enable bit of the sidetone status is kept; the route and delay handlers use
            /// it to force OFF and to trigger the association steps.
            /// </summary>
            public void OnSideToneChanged(in QECommon.HIDV3_STATUS_LEVEL sideTone)
            {
                m_bSideToneEnable = sideTone.Enable;
            }

            /// <summary>
            /// OFF disables every present property; any other mode enables only its own property
            /// and sends nothing to the others.
            /// </summary>
            private void SetANCStateToDevice(QECommon.ANCState state)
            {
                switch (state)
                {
                    case QECommon.ANCState.OFF:
                        {
                            var disable = new QECommon.HIDV3_STATUS_LEVEL(false, DEFAULT_STATUS_LEVEL);
                            m_pHIDV3ANCProp?.Set(in disable);
                            m_pHIDV3AAProp?.Set(in disable);
                            m_pHIDV3TTProp?.Set(in disable);
                        }
                        break;
                    case QECommon.ANCState.ANC:
                        {
                            // Checks that the requested mode's property was created, that is, that
                            // its flag reached the constructor.
                            QEDebug.QE.Verify(m_pHIDV3ANCProp != null);
                            var enable = new QECommon.HIDV3_STATUS_LEVEL(true, DEFAULT_STATUS_LEVEL);
                            m_pHIDV3ANCProp.Set(in enable);
                        }
                        break;
                    case QECommon.ANCState.TALK_THROUGH:
                        {
                            QEDebug.QE.Verify(m_pHIDV3TTProp != null);
                            var enable = new QECommon.HIDV3_STATUS_LEVEL(true, DEFAULT_STATUS_LEVEL);
                            m_pHIDV3TTProp.Set(in enable);
                        }
                        break;
                    case QECommon.ANCState.AMBIENT_AWARE:
                        {
                            QEDebug.QE.Verify(m_pHIDV3AAProp != null);
                            var enable = new QECommon.HIDV3_STATUS_LEVEL(true, DEFAULT_STATUS_LEVEL);
                            m_pHIDV3AAProp.Set(in enable);
                        }
                        break;
                    default:
                        QEDebug.QE.Verify(false, $"Invalid ANC state {state}");
                        break;
                }

                // Fires after every case, including the invalid default, with true for anything
                // but OFF.
                ASCEnabledChanged?.Invoke(state != QECommon.ANCState.OFF);
            }

			/// <summary>
			/// Each notifier walks the base's listener list under a lock on that list, passing this
			/// provider's type, so callbacks run while the lock is held.
			/// </summary>
			private void NotifyANCStateChanged(in QECommon.HIDV3_STATUS_LEVEL level)
			{
				lock (m_NotifyListeners)
				{
					foreach (var listener in m_NotifyListeners)
                        listener.OnANCChanged(in m_ProviderType, in level);
				}
			}
			private void NotifyAAStateChanged(in QECommon.HIDV3_STATUS_LEVEL level)
			{
				lock (m_NotifyListeners)
				{
					foreach (var listener in m_NotifyListeners)
						listener.OnAAChanged(in m_ProviderType, in level);
				}
			}
			private void NotifyTTStateChanged(in QECommon.HIDV3_STATUS_LEVEL level)
			{
				lock (m_NotifyListeners)
				{
					foreach (var listener in m_NotifyListeners)
						listener.OnTTChanged(in m_ProviderType, in level);
				}
			}

            /// <summary>
            /// Tells listeners that the ambient sound switch is tied to sidetone for this provider.
            /// </summary>
            private void NotifyAssociationChanged()
            {
                var association = new QECommon.FEATURE_ASSOCIATION
                {
                    ProviderType = m_ProviderType,
                    Feature = FeatureRoute.FRBSControlFeature.BSControlFeature.AMBIENT_SOUND_SWITCH,
                    Flag = QECommon.AssociationFlag.SIDETONE
                };
                lock (m_NotifyListeners)
                {
                    foreach (var listener in m_NotifyListeners)
                        listener.OnFeatureAssociationChanged(in association);
                }
            }

            /// <summary>
            /// Listener-only mirror of SetANCStateToDevice: it previews a mode to route listeners
            /// without touching the device, IPC or profile.
            /// </summary>
            private void OnValueChanged(QECommon.ANCState state)
            {
                switch (state)
                {
                    case QECommon.ANCState.OFF:
                        {
                            var disable = new QECommon.HIDV3_STATUS_LEVEL(false, DEFAULT_STATUS_LEVEL);
                            NotifyANCStateChanged(in disable);
                            NotifyAAStateChanged(in disable);
                            NotifyTTStateChanged(in disable);
                        }
                        break;
                    case QECommon.ANCState.ANC:
                        {
                            QEDebug.QE.Verify(m_pHIDV3ANCProp != null);
                            var enable = new QECommon.HIDV3_STATUS_LEVEL(true, DEFAULT_STATUS_LEVEL);
                            NotifyANCStateChanged(in enable);
                        }
                        break;
                    case QECommon.ANCState.TALK_THROUGH:
                        {
                            QEDebug.QE.Verify(m_pHIDV3TTProp != null);
                            var enable = new QECommon.HIDV3_STATUS_LEVEL(true, DEFAULT_STATUS_LEVEL);
                            NotifyTTStateChanged(in enable);
                        }
                        break;
                    case QECommon.ANCState.AMBIENT_AWARE:
                        {
                            QEDebug.QE.Verify(m_pHIDV3AAProp != null);
                            var enable = new QECommon.HIDV3_STATUS_LEVEL(true, DEFAULT_STATUS_LEVEL);
                            NotifyAAStateChanged(in enable);
                        }
                        break;
                    default:
                        QEDebug.QE.Verify(false, $"Invalid ANC state {state}");
                        break;
                }
            }

            /// <summary>
            /// An IPC write goes to the device, is stored in the profile and is shown on the RC
            /// side; it is not echoed back to IPC.
            /// </summary>
            private void OnIPCANCStateChanged(in QECommon.ANC_STATE state)
			{
				SetANCStateToDevice(state.eValue);
				m_ANCStateProf.Set(in state);
                m_RCDevice.DeviceInformation.AmbientSoundControlInfo?.Mode?.LocalValueChanged(AmbientSoundControlConvert(in state));
            }

            /// <summary>
            /// A profile change goes to the device, IPC and RC side; the profile itself is not
            /// written again here.
            /// </summary>
            private void OnProfilePropertyChanged(in QECommon.ANC_STATE state)
			{
				SetANCStateToDevice(state.eValue);
				m_ANCStateProp.Notify(in state);
                m_RCDevice.DeviceInformation.AmbientSoundControlInfo?.Mode?.LocalValueChanged(AmbientSoundControlConvert(in state));
            }

            /// <summary>
            /// Keeps the profile's other fields and replaces only the mode, then publishes to IPC,
            /// profile and RC; nothing is written back to the device the report came from.
            /// </summary>
            private void OnDeviceANCState(QECommon.ANCState state)
            {
                var state0 = m_ANCStateProf.Get();
                state0.eValue = state;
                m_ANCStateProp.Notify(in state0);
                m_ANCStateProf.Set(in state0);
                m_RCDevice.DeviceInformation.AmbientSoundControlInfo?.Mode?.LocalValueChanged(AmbientSoundControlConvert(in state0));
                ASCEnabledChanged?.Invoke(state != QECommon.ANCState.OFF);
            }

            /// <summary>
            /// An enable report makes that mode current. A disable report matters only if that mode
            /// is the current IPC mode: with TALK_THROUGH current, a TT disable gives OFF, while an
            /// ANC disable is ignored.
            /// </summary>
            private void InvalidateDeviceState(in QECommon.HIDV3_STATUS_LEVEL value, QECommon.ANCState state)
            {
                if (value.Enable)
                {
                    OnDeviceANCState(state);
                    return;
                }
                if (m_ANCStateProp.Get().eValue == state)
                {
                    OnDeviceANCState(QECommon.ANCState.OFF);
                }
            }

            private void OnHIDANCStateChanged(in QECommon.HIDV3_STATUS_LEVEL value)
            {
                // Drops reports during the association delay so device echoes then don't overwrite
                // the mode being applied.
                if (!m_bEnableDeviceNotify)
                {
                    QEDebug.Log.Info($"Device notify is disabled, ignore the ANC state changed event from device. ");
                    return;
                }
                // Listeners get the raw level first; the shared state is reconciled afterwards.
                NotifyANCStateChanged(in value);
                InvalidateDeviceState(in value, QECommon.ANCState.ANC);
            }

            private void OnHIDAAStateChanged(in QECommon.HIDV3_STATUS_LEVEL value)
			{
                if (!m_bEnableDeviceNotify)
                {
                    QEDebug.Log.Info($"Device notify is disabled, ignore the AA state changed event from device. ");
                    return;
                }
                NotifyAAStateChanged(in value);
				InvalidateDeviceState(in value, QECommon.ANCState.AMBIENT_AWARE);
            }

			private void OnHIDTTStateChanged(in QECommon.HIDV3_STATUS_LEVEL value)
			{
                if (!m_bEnableDeviceNotify)
                {
                    QEDebug.Log.Info($"Device notify is disabled, ignore the TT state changed event from device. ");
                    return;
                }
                NotifyTTStateChanged(in value);
				InvalidateDeviceState(in value, QECommon.ANCState.TALK_THROUGH);
			}

            /// <summary>
            /// Shows listeners the committed IPC mode again, replacing any preview from a deferred
            /// action, then passes 0 to the base's OnActionProcessing.
            /// </summary>
            protected override void OnActionTimeout()
            {
                var state = m_ANCStateProp.Get();
                switch (state.eValue)
                {
                    case QECommon.ANCState.OFF:
                        {
                            var disable = new QECommon.HIDV3_STATUS_LEVEL(false, DEFAULT_STATUS_LEVEL);
                            NotifyANCStateChanged(in disable);
                            NotifyAAStateChanged(in disable);
                            NotifyTTStateChanged(in disable);
                        }
                        break;
                    case QECommon.ANCState.ANC:
                        {
                            var enable = new QECommon.HIDV3_STATUS_LEVEL(true, DEFAULT_STATUS_LEVEL);
                            NotifyANCStateChanged(in enable);
                        }
                        break;
                    case QECommon.ANCState.TALK_THROUGH:
                        {
                            var enable = new QECommon.HIDV3_STATUS_LEVEL(true, DEFAULT_STATUS_LEVEL);
                            NotifyTTStateChanged(in enable);
                        }
                        break;
                    case QECommon.ANCState.AMBIENT_AWARE:
                        {
                            var enable = new QECommon.HIDV3_STATUS_LEVEL(true, DEFAULT_STATUS_LEVEL);
                            NotifyAAStateChanged(in enable);
                        }
                        break;
                    default:
                        QEDebug.QE.Verify(false, $"Invalid ANC state {state.eValue}");
                        break;
                }
                OnActionProcessing(0);
            }

            /// <summary>
            /// A negative value steps backwards and zero or positive steps forwards; when bAction
            /// is false nothing changes and only the current mode is re-shown to listeners, as OFF
            /// while sidetone is on.
            /// </summary>
            public override void OnFeatureRouteAction(int value, bool bAction)
            {
                var bsSwitch = value < 0 ? FeatureRoute.FRBSControlFeature.BSFeatureSwitch.PREVIOUS : FeatureRoute.FRBSControlFeature.BSFeatureSwitch.NEXT;
                var state1 = m_ANCStateProp.Get();
                if (!bAction)
                {
                    if (m_bSideToneEnable)
                    {
                        QEDebug.Log.Info($"Force ANC state to OFF due to sidetone enabled.");
                        state1.eValue = QECommon.ANCState.OFF;
                    }
                    switch (state1.eValue)
                    {
                        case QECommon.ANCState.OFF:
                            {
                                var disable = new QECommon.HIDV3_STATUS_LEVEL(false, DEFAULT_STATUS_LEVEL);
                                NotifyANCStateChanged(in disable);
                                NotifyAAStateChanged(in disable);
                                NotifyTTStateChanged(in disable);
                            }
                            break;
                        case QECommon.ANCState.ANC:
                            {
                                var enable = new QECommon.HIDV3_STATUS_LEVEL(true, DEFAULT_STATUS_LEVEL);
                                NotifyANCStateChanged(in enable);
                            }
                            break;
                        case QECommon.ANCState.TALK_THROUGH:
                            {
                                var enable = new QECommon.HIDV3_STATUS_LEVEL(true, DEFAULT_STATUS_LEVEL);
                                NotifyTTStateChanged(in enable);
                            }
                            break;
                        case QECommon.ANCState.AMBIENT_AWARE:
                            {
                                var enable = new QECommon.HIDV3_STATUS_LEVEL(true, DEFAULT_STATUS_LEVEL);
                                NotifyAAStateChanged(in enable);
                            }
                            break;
                        default:
                            QEDebug.QE.Verify(false, $"Invalid ANC state {state1.eValue}");
                            break;
                    }

                    return;
                }

                // The base's IsValidAction decides whether this value may act.
                if (!IsValidAction(value))
                    return;

                // With sidetone on the step starts from OFF, since the device mode is not used
                // while sidetone is active.
                if (m_bSideToneEnable)
                {
                    state1.eValue = QECommon.ANCState.OFF;
                }

                // Value 0 commits the new mode at once; any other value only previews it and waits
                // for the delay action.
                var bPrevious = value == 0 ? true : false;
                // Deferred steps chain from the pending value while a delay runs; with all flags
                // set and OFF current, two value-1 actions move the pending mode OFF to ANC, then
                // ANC to TALK_THROUGH.
                var state0 = bPrevious ? state1 : (IsDelayRunning() ? m_DelayActionValue : state1);
                var state = state0;
                switch (bsSwitch)
                {
                    // Forward order is OFF, ANC, TALK_THROUGH, AMBIENT_AWARE, skipping unsupported
                    // modes; moving past the last one back to OFF happens only on the immediate
                    // (value 0) path.
                    case FeatureRoute.FRBSControlFeature.BSFeatureSwitch.NEXT:
                        switch (state0.eValue)
                        {
                            case QECommon.ANCState.OFF:
                                if (m_Flags.HasFlag(ANCEnableFlag.ANC))
                                    state.eValue = QECommon.ANCState.ANC;
                                else if (m_Flags.HasFlag(ANCEnableFlag.TT))
                                    state.eValue = QECommon.ANCState.TALK_THROUGH;
                                else if (m_Flags.HasFlag(ANCEnableFlag.AA))
                                    state.eValue = QECommon.ANCState.AMBIENT_AWARE;
                                break;
                            case QECommon.ANCState.ANC:
                                if (m_Flags.HasFlag(ANCEnableFlag.TT))
                                    state.eValue = QECommon.ANCState.TALK_THROUGH;
                                else if (m_Flags.HasFlag(ANCEnableFlag.AA))
                                    state.eValue = QECommon.ANCState.AMBIENT_AWARE;
                                else if (bPrevious)
                                    state.eValue = QECommon.ANCState.OFF;
                                break;
                            case QECommon.ANCState.TALK_THROUGH:
                                if (m_Flags.HasFlag(ANCEnableFlag.AA))
                                    state.eValue = QECommon.ANCState.AMBIENT_AWARE;
                                else if (bPrevious)
                                    state.eValue = QECommon.ANCState.OFF;
                                break;
                            case QECommon.ANCState.AMBIENT_AWARE:
                                if (bPrevious)
                                    state.eValue = QECommon.ANCState.OFF;
                                break;
                            default:
                                break;
                        }
                        break;
                    // Backward order runs AMBIENT_AWARE, TALK_THROUGH, ANC, OFF, skipping
                    // unsupported modes; OFF moves only when bPrevious is set.
                    case FeatureRoute.FRBSControlFeature.BSFeatureSwitch.PREVIOUS:
                        switch (state0.eValue)
                        {
                            case QECommon.ANCState.OFF:
                                if (bPrevious)
                                {
                                    if (m_Flags.HasFlag(ANCEnableFlag.AA))
                                        state.eValue = QECommon.ANCState.AMBIENT_AWARE;
                                    else if (m_Flags.HasFlag(ANCEnableFlag.TT))
                                        state.eValue = QECommon.ANCState.TALK_THROUGH;
                                    else if (m_Flags.HasFlag(ANCEnableFlag.ANC))
                                        state.eValue = QECommon.ANCState.ANC;
                                }
                                break;
                            case QECommon.ANCState.ANC:
                                    // ANC always steps back to OFF, whatever flags are set.
                                    state.eValue = QECommon.ANCState.OFF;
                                break;
                            case QECommon.ANCState.TALK_THROUGH:
                                if (m_Flags.HasFlag(ANCEnableFlag.ANC))
                                    state.eValue = QECommon.ANCState.ANC;
                                else
                                    state.eValue = QECommon.ANCState.OFF;
                                break;
                            case QECommon.ANCState.AMBIENT_AWARE:
                                if (m_Flags.HasFlag(ANCEnableFlag.TT))
                                    state.eValue = QECommon.ANCState.TALK_THROUGH;
                                else if (m_Flags.HasFlag(ANCEnableFlag.ANC))
                                    state.eValue = QECommon.ANCState.ANC;
                                else
                                    state.eValue = QECommon.ANCState.OFF;
                                break;
                            default:
                                break;
                        }
                        break;
                    default:
                        break;
                }
                // If the step changes nothing, e.g. a deferred forward step from AMBIENT_AWARE, no
                // state, device or listener is touched.
                if (state.eValue != state0.eValue)
                {
                    if (bPrevious)
                    {
                        // Before a non-OFF mode is applied with sidetone on, listeners and
                        // subscribers learn of the association and device reports are ignored
                        // during the wait.
                        if (m_bSideToneEnable && state.eValue != QECommon.ANCState.OFF)
                        {
                            NotifyAssociationChanged();
                            QEDebug.Log.Info($"SideTone is enabled, trigger association changed event when switch ambient sound mode. ");
                            m_bEnableDeviceNotify = false;
                            AssociationChanged?.Invoke();
                            // Blocks the calling thread for the whole delay; device reports
                            // arriving then are dropped, not queued.
                            System.Threading.Tasks.Task.Delay(ASSOCIATION_DELAY_TIME).GetAwaiter().GetResult();
                            m_bEnableDeviceNotify = true;
                        }
                        // Immediate commit order: IPC first, then the device, then the RC mode
                        // code.
                        m_ANCStateProp.Notify(in state);
                        SetANCStateToDevice(state.eValue);
                        m_RCDevice.DeviceInformation.AmbientSoundControlInfo?.Mode?.LocalValueChanged(AmbientSoundControlConvert(in state));
                    }
                    else
                    {
                        // Deferred path: stores the target, previews it to listeners and restarts
                        // the base's delay, so the device changes only when OnDelayAction runs.
                        m_DelayActionValue = state;
                        OnValueChanged(state.eValue);
                        ResetDelayAction();
                    }
                }
            }

            /// <summary>
            /// An RC write is published to IPC, stored in the profile and sent to the device;
            /// unlike the IPC path it does not report back to the RC side, which sent it.
            /// </summary>
            private void OnRCModeChanged(in int value)
            {
                var state = AmbientSoundControlConvert(value);
                var anc_state = m_ANCStateProf.Get();
                anc_state.eValue = state;
                m_ANCStateProp.Notify(in anc_state);
                m_ANCStateProf.Set(in anc_state);
                SetANCStateToDevice(state);
            }

            /// <summary>
            /// This function is called when the delay action is executed.
            /// </summary>
            protected override void OnDelayAction()
            {
                // With sidetone on and a non-OFF target, OFF is taken as the current mode,
                // matching the OFF the step started from; so with ANC current and pending, the
                // association steps still run and ANC is applied again. The commit then updates
                // IPC, the device, listeners and the RC mode in that order.
                var preState = m_bSideToneEnable && m_DelayActionValue.eValue != QECommon.ANCState.OFF ? new QECommon.ANC_STATE { eValue = QECommon.ANCState.OFF } : m_ANCStateProp.Get();
                if (preState.eValue != m_DelayActionValue.eValue)
                {
                    if (m_bSideToneEnable && m_DelayActionValue.eValue != QECommon.ANCState.OFF)
                    {
                        NotifyAssociationChanged();
                        m_bEnableDeviceNotify = false;
                        AssociationChanged?.Invoke();
                        System.Threading.Tasks.Task.Delay(ASSOCIATION_DELAY_TIME).GetAwaiter().GetResult();
                        m_bEnableDeviceNotify = true;
                    }
                    QEDebug.Log.Info($"Switch ambient sound mode to {m_DelayActionValue.eValue} by delay action. ");
                    m_ANCStateProp.Notify(in m_DelayActionValue);
                    SetANCStateToDevice(m_DelayActionValue.eValue);
                    OnValueChanged(m_DelayActionValue.eValue);
                    m_RCDevice.DeviceInformation.AmbientSoundControlInfo?.Mode?.LocalValueChanged(AmbientSoundControlConvert(in m_DelayActionValue));
                }
            }
        }
    }
}
