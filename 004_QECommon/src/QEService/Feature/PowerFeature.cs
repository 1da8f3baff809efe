/*
 * Groups the device's power features: a wake monitor, auto power-off settings and a power-state
 * reader for several HID protocol generations, and battery readers. SystemPowerWakupMonitor turns
 * the service's power-state notifications into a parameterless wake event, and State.HIDV3
 * subscribes its property service's Execute to it so the state is refreshed after a wake. Every
 * battery class except HIDV3Right builds its slots in the shared
 * RCDevice.DeviceInformation.BatteryInfo during Register, seeding values with -1 and attaching
 * change callbacks. On each HID notification they push the new readings into those slots, and
 * Unregister destroys BatteryInfo and sets it to null before the base unregisters.
 */
using System;
using FeatureRoute;
using QECommon;
using QECommon.Feature;
using QEDebug;
using QEMISC;
using static FeatureRoute.FRBSControlFeature;

namespace QEService.Feature
{
    /// <summary>
    /// Container for the nested feature classes; it holds no state of its own.
    /// </summary>
    internal class PowerFeature
    {
        /// <summary>
        /// Adapts the service's power-state subscription into the OnPowerWeakup event; it exposes
        /// no property and does no HID I/O itself.
        /// </summary>
        public class SystemPowerWakupMonitor : IFeature
        {
            Service m_Service;
            /// <summary>
            /// Only asked whether it is open; a wake while it is closed raises nothing.
            /// </summary>
            HIDDevice m_HIDD;

            /// <summary>
            /// Multicast delegate that State.HIDV3 adds to and removes from; it is null while
            /// nobody is subscribed, which is why it is raised with ?.Invoke.
            /// </summary>
            public Action OnPowerWeakup;

            public SystemPowerWakupMonitor(Service service, HIDDevice hid)
            {
                m_Service = service;
                m_HIDD = hid;
            }
            /// <summary>
            /// Always reports success; it must run before any wake can reach OnPowerWeakup
            /// subscribers.
            /// </summary>
            public bool Register()
            {
                m_Service.SubscribePowerStateChanged(OnPowerStateChanged);
                return true;
            }
            /// <summary>
            /// Removes the same method group that Register added, so Register and Unregister must
            /// be called on the same instance.
            /// </summary>
            public void Unregister()
            {
                m_Service.UnsubscribePowerStateChanged(OnPowerStateChanged);
            }

            /// <summary>
            /// Every state other than POWER_WEAKUP is ignored, and a wake that arrives while the
            /// device is closed is dropped rather than queued.
            /// </summary>
            private void OnPowerStateChanged(QEPowerState state)
            {
                if (state == QEPowerState.POWER_WEAKUP)
                {
                    if (m_HIDD.IsOpened())
                    {
                        /**
                         *  电源唤醒, 强制复制特性值
                         */
                        OnPowerWeakup?.Invoke();
                    }
                }
            }
        }
        /// <summary>
        /// Three protocol variants whose only code is a constructor forwarding to a FeatureTemplate
        /// base; reading, writing and notification all live in those bases.
        /// </summary>
        public class AutoPowerOff
        {
            /// <summary>
            /// Keeps the value as a byte, pairing the profile property with a standby timer
            /// configuration property.
            /// </summary>
            public class HIDV1 :
                FeatureTemplate.ReadWriteNotifyProfileHIDV1Service<
                    byte,
                    AutoPowerOffProf,
                    AutoPowerOffProp,
                    AutoPowerOffProp.Service,
                    HIDV1StandbyTimerConfigurationProp,
                    HIDV1StandbyTimerConfigurationProp.Service>
            {
                /// <summary>
                /// hidLength defaults to 0 and goes to the base unchanged; the trailing 0 is a
                /// fixed base argument.
                /// </summary>
                public HIDV1(
                    ServiceIPC ipc,
                    HIDV1Device hid,
                    IProfile profile,
                    MessageOwner messageOwner,
                    int hidLength = 0
                    ) :
                    base(
                        profile,
                        messageOwner,
                        ipc,
                        hid,
                        hidLength,
                        0
                        )
                { }
            }

            public class HIDV2 :
                FeatureTemplate.ReadWriteNotifyProfileHIDV2DeviceInfoService<
                    HIDV2_AUTO_OFF,
                    HIDV2AutoOffProf,
                    HIDV2AutoOffProp,
                    HIDV2AutoOffProp.Service>
            {
                /// <summary>
                /// Forwards profile and messageOwner before ipc and hid, the same order as HIDV1.
                /// </summary>
                public HIDV2(
                    ServiceIPC ipc,
                    HIDV2Device hid,
                    IProfile profile,
                    MessageOwner messageOwner
                    ) :
                    base(
                        profile,
                        messageOwner,
                        ipc,
                        hid
                        )
                { }
            }

            public class HIDV3 :
                FeatureTemplate.ReadWriteHIDV3Service<
                    HIDV3_AUTO_POWER_OFF,
                    HIDV3AutoPowerOffProf,
                    HIDV3AutoPowerOffProp,
                    HIDV3AutoPowerOffProp.Service>
            {
                /// <summary>
                /// This base takes ipc and hid first and profile last, unlike the HIDV1 and HIDV2
                /// bases, so arguments must be matched to each base's own order.
                /// </summary>
                public HIDV3(
                    ServiceIPC ipc,
                    HIDV3Device hid,
                    IProfile profile,
                    MessageOwner messageOwner
                    ) :
                    base(
                        ipc,
                        hid,
                        profile,
                        messageOwner
                        )
                { }
            }
        }

        public class State
        {
            /// <summary>
            /// Read-only local power-state feature that also re-executes its property service
            /// whenever the monitor reports a wake.
            /// </summary>
            public class HIDV3 :
                FeatureTemplate.ReadonlyLocalHIDV3<
                    HIDV3_POWER_STATE,
                    HIDV3PowerStateProp,
                    HIDV3PowerStateProp.Service>
            {
                private SystemPowerWakupMonitor m_Monitor;
                /// <summary>
                /// pListener goes straight to the base; the monitor is only stored here and used in
                /// Register.
                /// </summary>
                public HIDV3(HIDV3Device hid, SystemPowerWakupMonitor monitor, SetResp<HIDV3_POWER_STATE>? pListener = null) : base(hid, pListener)
                {
                    m_Monitor = monitor;
                }

                /// <summary>
                /// The wake handler is attached only after the base registers, so a failed
                /// registration returns false without leaving a handler on the monitor.
                /// </summary>
                public override bool Register()
                {
                    if (base.Register())
                    {
                        // After this, each wake seen while the HID device is open calls Execute,
                        // provided the monitor itself has been registered with the service.
                        m_Monitor.OnPowerWeakup += m_PropertyService.Execute;
                        return true;
                    }
                    return false;
                }

                /// <summary>
                /// Detaches before the base unregisters; delegate removal matches by target and
                /// method, so m_PropertyService must still be the instance used in Register, and
                /// removing an absent handler does nothing.
                /// </summary>
                public override void Unregister()
                {
                    m_Monitor.OnPowerWeakup -= m_PropertyService.Execute;
                    base.Unregister();
                }
            }
        }

        public class Battery
        {
            /// <summary>
            /// Reports a single byte battery level into the Single slot of the device information.
            /// </summary>
            public class HIDV1 :
                FeatureTemplate.ReadNotifyHIDV1Service<
                    byte,
                    BatteryLevelProp,
                    BatteryLevelProp.Service>
            {
                RCDevice m_RCDevice;
                public HIDV1(ServiceIPC ipc, HIDV1Device hid, RCDevice rcDevice, int hidLength = 0) : base(ipc, hid, hidLength)
                {
                    m_RCDevice = rcDevice;
                }

                /// <summary>
                /// Replaces any existing BatteryInfo with one that has only a Single slot; Left,
                /// Right and Case from another feature are discarded.
                /// </summary>
                public override bool Register()
                {
                    if (base.Register())
                    {
                        m_RCDevice.DeviceInformation.BatteryInfo = new RCDevice.DeviceInfo.Battery()
                        {
                            Single = new RCDevice.DeviceInfo.Battery.Status(m_RCDevice.GetMessageOwner()),
                        };

                        // The seed value is written before the callback is attached.
                        m_RCDevice.DeviceInformation.BatteryInfo.Single.Value.Value = -1;
                        m_RCDevice.DeviceInformation.BatteryInfo.Single.Value.OnLocalValueChanged = m_RCDevice.OnLocalSingleBatteryValueChanged;

                        return true;
                    }
                    return false;
                }

                /// <summary>
                /// The ?. lets this run when Register failed or after a previous Unregister;
                /// clearing the reference makes later notifications skip the update through the
                /// null checks in OnHIDPropertyChanged.
                /// </summary>
                public override void Unregister()
                {
                    m_RCDevice.DeviceInformation.BatteryInfo?.Destroy();
                    m_RCDevice.DeviceInformation.BatteryInfo = null;
                    base.Unregister();
                }

                /// <summary>
                /// The base handles the notification first, then the raw byte is forwarded; if
                /// BatteryInfo or Single is null the update is silently skipped.
                /// </summary>
                protected override void OnHIDPropertyChanged(in byte value)
                {
                    base.OnHIDPropertyChanged(value);
                    m_RCDevice.DeviceInformation.BatteryInfo?.Single?.Value.LocalValueChanged(value);
                }
            }

            /// <summary>
            /// Splits one BATTERY_STATUS_DATA report into Left, Right and Case slots, each with a
            /// level and a charging status.
            /// </summary>
            public class HIDV1Status :
                FeatureTemplate.ReadNotifyHIDV1Service<
                    BATTERY_STATUS_DATA,
                    HIDV1BatteryStatusProp,
                    HIDV1BatteryStatusProp.Service>
            {
                RCDevice m_RCDevice;

                /// <summary>
                /// When a side's charging status equals 255, that side's level is reported as -1
                /// instead of its battery level.
                /// </summary>
                private const int MONO_MODE_CHARGING = 255;
                private const int MONO_MODE_VALUE = -1;
                /// <summary>
                /// Passes a fixed length of 0 where the single-level HIDV1 passes its hidLength,
                /// plus no profile and the optional listener.
                /// </summary>
                public HIDV1Status(ServiceIPC ipc, HIDV1Device hid, RCDevice rcDevice, SetResp<BATTERY_STATUS_DATA>? pListener = null) : base(ipc, hid, 0, null, pListener)
                {
                    m_RCDevice = rcDevice;
                }

                /// <summary>
                /// Replaces BatteryInfo with Left, Right and Case slots and no Single, each seeded
                /// with -1 for level and charging status.
                /// </summary>
                public override bool Register()
                {
                    if (base.Register())
                    {
                        m_RCDevice.DeviceInformation.BatteryInfo = new RCDevice.DeviceInfo.Battery
                        {
                            Left = new RCDevice.DeviceInfo.Battery.Status(m_RCDevice.GetMessageOwner()),
                            Right = new RCDevice.DeviceInfo.Battery.Status(m_RCDevice.GetMessageOwner()),
                            Case = new RCDevice.DeviceInfo.Battery.Status(m_RCDevice.GetMessageOwner()),
                        };

                        m_RCDevice.DeviceInformation.BatteryInfo.Left.Value.Value = -1;
                        m_RCDevice.DeviceInformation.BatteryInfo.Left.Value.OnLocalValueChanged = m_RCDevice.OnLocalLeftBatteryValueChanged;
                        m_RCDevice.DeviceInformation.BatteryInfo.Left.IsCharging.Value = -1;
                        m_RCDevice.DeviceInformation.BatteryInfo.Left.IsCharging.OnLocalValueChanged = m_RCDevice.OnLocalLeftBatteryStatusChanged;

                        m_RCDevice.DeviceInformation.BatteryInfo.Right.Value.Value = -1;
                        m_RCDevice.DeviceInformation.BatteryInfo.Right.Value.OnLocalValueChanged = m_RCDevice.OnLocalRightBatteryValueChanged;
                        m_RCDevice.DeviceInformation.BatteryInfo.Right.IsCharging.Value = -1;
                        m_RCDevice.DeviceInformation.BatteryInfo.Right.IsCharging.OnLocalValueChanged = m_RCDevice.OnLocalRightBatteryStatusChanged;

                        m_RCDevice.DeviceInformation.BatteryInfo.Case.Value.Value = -1;
                        m_RCDevice.DeviceInformation.BatteryInfo.Case.Value.OnLocalValueChanged = m_RCDevice.OnLocalCaseBatteryValueChanged;
                        m_RCDevice.DeviceInformation.BatteryInfo.Case.IsCharging.Value = -1;
                        m_RCDevice.DeviceInformation.BatteryInfo.Case.IsCharging.OnLocalValueChanged = m_RCDevice.OnLocalCaseBatteryStatusChanged;

                        return true;
                    }
                    return false;
                }

                public override void Unregister()
                {
                    m_RCDevice.DeviceInformation.BatteryInfo?.Destroy();
                    m_RCDevice.DeviceInformation.BatteryInfo = null;
                    base.Unregister();
                }

                /// <summary>
                /// Example: ChargingStatusL 255 with BatteryLevelL 80 gives Left level -1 and
                /// charging 255; ChargingStatusL 1 with the same level gives 80 and 1.
                /// </summary>
                protected override void OnHIDPropertyChanged(in BATTERY_STATUS_DATA value)
                {
                    base.OnHIDPropertyChanged(value);

                    m_RCDevice.DeviceInformation.BatteryInfo?.Left?.Value.LocalValueChanged(value.ChargingStatusL == MONO_MODE_CHARGING ?
                        MONO_MODE_VALUE : (int)value.BatteryLevelL);
                    m_RCDevice.DeviceInformation.BatteryInfo?.Left?.IsCharging.LocalValueChanged(value.ChargingStatusL);

                    m_RCDevice.DeviceInformation.BatteryInfo?.Right?.Value.LocalValueChanged(value.ChargingStatusR == MONO_MODE_CHARGING ?
                        MONO_MODE_VALUE : (int)value.BatteryLevelR);
                    m_RCDevice.DeviceInformation.BatteryInfo?.Right?.IsCharging.LocalValueChanged(value.ChargingStatusR);

                    // The case has no 255 substitution; its level and status are forwarded as
                    // received.
                    m_RCDevice.DeviceInformation.BatteryInfo?.Case?.Value.LocalValueChanged(value.BatteryLevelCase);
                    m_RCDevice.DeviceInformation.BatteryInfo?.Case?.IsCharging.LocalValueChanged(value.ChargingStatusCase);
                }
            }
            /// <summary>
            /// Writes a single byte level into the Single slot, but unlike HIDV1 it keeps an
            /// existing BatteryInfo so it can share it with HIDV2Case.
            /// </summary>
            public class HIDV2Mic :
                FeatureTemplate.ReadWriteNotifyHIDV2DeviceInfoService<
                    byte,
                    HIDV2MicBatteryLevelProp,
                    HIDV2MicBatteryLevelProp.Service>
            {
                RCDevice m_RCDevice;
                public HIDV2Mic(ServiceIPC ipc, HIDV2Device hid, RCDevice rcDevice) : base(ipc, hid)
                {
                    m_RCDevice = rcDevice;
                }

                public override bool Register()
                {
                    if (base.Register())
                    {
                        var info = m_RCDevice.DeviceInformation;
                        // Creates BatteryInfo with Single only when none exists; an existing one
                        // keeps its other slots.
                        info.BatteryInfo ??= new RCDevice.DeviceInfo.Battery
                        {
                            Single = new RCDevice.DeviceInfo.Battery.Status(m_RCDevice.GetMessageOwner()),
                        };
                        // Covers a BatteryInfo created earlier without Single, such as the empty
                        // one HIDV2Case makes when it registers first.
                        info.BatteryInfo.Single ??= new RCDevice.DeviceInfo.Battery.Status(m_RCDevice.GetMessageOwner());
                        QE.Verify(m_RCDevice.DeviceInformation.BatteryInfo.Single != null);

                        // Resets the level to -1 and rebinds the callback even if Single already
                        // existed.
                        m_RCDevice.DeviceInformation.BatteryInfo.Single.Value.Value = -1;
                        m_RCDevice.DeviceInformation.BatteryInfo.Single.Value.OnLocalValueChanged = m_RCDevice.OnLocalSingleBatteryValueChanged;

                        return true;
                    }
                    return false;
                }

                /// <summary>
                /// Destroys the whole shared BatteryInfo, not only the Single slot this feature
                /// created.
                /// </summary>
                public override void Unregister()
                {
                    m_RCDevice.DeviceInformation.BatteryInfo?.Destroy();
                    m_RCDevice.DeviceInformation.BatteryInfo = null;
                    base.Unregister();
                }

                protected override void OnHIDPropertyChanged(in byte value)
                {
                    base.OnHIDPropertyChanged(value);
                    m_RCDevice.DeviceInformation.BatteryInfo?.Single?.Value.LocalValueChanged(value);
                }
            }
            /// <summary>
            /// Maps the HIDV2 case battery report into the Case slot, keeping any existing
            /// BatteryInfo.
            /// </summary>
            public class HIDV2Case :
                FeatureTemplate.ReadWriteNotifyHIDV2DeviceInfoService<
                    HIDV2_CASE_BATTERY_INFO,
                    HIDV2CaseBatteryInfoProp,
                    HIDV2CaseBatteryInfoProp.Service>
            {
                RCDevice m_RCDevice;
                public HIDV2Case(ServiceIPC ipc, HIDV2Device hid, RCDevice rcDevice) : base(ipc, hid)
                {
                    m_RCDevice = rcDevice;
                }

                public override bool Register()
                {
                    if (base.Register())
                    {
                        var info = m_RCDevice.DeviceInformation;
                        // An empty Battery is created only when none exists, so a Single slot set
                        // up by HIDV2Mic survives.
                        info.BatteryInfo ??= new RCDevice.DeviceInfo.Battery();

                        // Case is always replaced with a new Status, even when one already exists.
                        m_RCDevice.DeviceInformation.BatteryInfo.Case = new RCDevice.DeviceInfo.Battery.Status(m_RCDevice.GetMessageOwner());

                        m_RCDevice.DeviceInformation.BatteryInfo.Case.Value.Value = -1;
                        m_RCDevice.DeviceInformation.BatteryInfo.Case.Value.OnLocalValueChanged = m_RCDevice.OnLocalCaseBatteryValueChanged;
                        m_RCDevice.DeviceInformation.BatteryInfo.Case.IsCharging.Value = -1;
                        m_RCDevice.DeviceInformation.BatteryInfo.Case.IsCharging.OnLocalValueChanged = m_RCDevice.OnLocalCaseBatteryStatusChanged;
                        return true;
                    }
                    return false;
                }

                public override void Unregister()
                {
                    m_RCDevice.DeviceInformation.BatteryInfo?.Destroy();
                    m_RCDevice.DeviceInformation.BatteryInfo = null;
                    base.Unregister();
                }

                /// <summary>
                /// Presents becomes the case level; charging is reported as 1 only when eState is
                /// IN_CHARGING and 0 for every other state, as Convert.ToByte maps a bool to 1 or
                /// 0.
                /// </summary>
                protected override void OnHIDPropertyChanged(in HIDV2_CASE_BATTERY_INFO value)
                {
                    base.OnHIDPropertyChanged(value);
                    m_RCDevice.DeviceInformation.BatteryInfo?.Case?.Value.LocalValueChanged(value.Presents);
                    m_RCDevice.DeviceInformation.BatteryInfo?.Case?.IsCharging.LocalValueChanged(Convert.ToByte(value.eState == HIDV2BatteryStatus.IN_CHARGING));
                }
            }

            /// <summary>
            /// Despite the Left device property, it fills the Single slot with percentage and
            /// charging state, and it also relays each report to an optional listener tagged with
            /// the provider type.
            /// </summary>
            public class HIDV3Left :
                FeatureTemplate.ReadonlyUnmanagedHIDV3Service<
                    HIDV3_DEVICE_BATTERY_STATUS,
                    HIDV3LeftDeviceBatteryProp,
                    HIDV3LeftDeviceBatteryProp.Service>
            {
                RCDevice m_RCDevice;

                /// <summary>
                /// Held here rather than passed to the base, which receives null in its listener
                /// position; it is invoked on every notification.
                /// </summary>
                Action<BSControlProviderType, HIDV3_DEVICE_BATTERY_STATUS>? m_Listener;
                public HIDV3Left(
                    ServiceIPC ipc,
                    HIDV3Device hid,
                    RCDevice rcDevice,
                    Action<BSControlProviderType, HIDV3_DEVICE_BATTERY_STATUS>? pListener = null,
                    FRBSProvider? pProvider = null) : base(ipc, hid, null, pProvider, BSControlFeature.NONE)
                {
                    m_RCDevice = rcDevice;
                    m_Listener = pListener;
                }
                public override bool Register()
                {
                    if (base.Register())
                    {
                        m_RCDevice.DeviceInformation.BatteryInfo = new RCDevice.DeviceInfo.Battery()
                        {
                            Single = new RCDevice.DeviceInfo.Battery.Status(m_RCDevice.GetMessageOwner()),
                        };

                        m_RCDevice.DeviceInformation.BatteryInfo.Single.Value.Value = -1;
                        m_RCDevice.DeviceInformation.BatteryInfo.Single.Value.OnLocalValueChanged = m_RCDevice.OnLocalSingleBatteryValueChanged;
                        m_RCDevice.DeviceInformation.BatteryInfo.Single.IsCharging.Value = -1;
                        m_RCDevice.DeviceInformation.BatteryInfo.Single.IsCharging.OnLocalValueChanged = m_RCDevice.OnLocalSingleBatteryStatusChanged;
                        return true;
                    }
                    return false;
                }

                public override void Unregister()
                {
                    m_RCDevice.DeviceInformation.BatteryInfo?.Destroy();
                    m_RCDevice.DeviceInformation.BatteryInfo = null;
                    base.Unregister();
                }

                /// <summary>
                /// The listener sees the raw report before the local slots are updated.
                /// </summary>
                protected override void OnHIDPropertyChanged(in HIDV3_DEVICE_BATTERY_STATUS value)
                {
                    base.OnHIDPropertyChanged(value);

                    m_Listener?.Invoke(m_ProviderType, value);

                    m_RCDevice.DeviceInformation.BatteryInfo?.Single?.Value.LocalValueChanged(value.BatteryPercentage());
                    m_RCDevice.DeviceInformation.BatteryInfo?.Single?.IsCharging.LocalValueChanged(BYTE.Convert(value.IsCharging()));
                }
            }

            /// <summary>
            /// Only forwards notifications to an optional listener; it never touches the device's
            /// BatteryInfo.
            /// </summary>
            public class HIDV3Right :
                FeatureTemplate.ReadonlyUnmanagedHIDV3Service<
                    HIDV3_DEVICE_BATTERY_STATUS,
                    HIDV3RightDeviceBatteryProp,
                    HIDV3RightDeviceBatteryProp.Service>
            {
                /// <summary>
                /// A single listener is wrapped in a one-element array; with no listener the base
                /// receives null instead of an empty array.
                /// </summary>
                public HIDV3Right(ServiceIPC ipc, HIDV3Device hid, SetResp<HIDV3_DEVICE_BATTERY_STATUS>? pListener = null) : base(ipc, hid, pListener == null ? null : new SetResp<HIDV3_DEVICE_BATTERY_STATUS>[] { pListener })
                { }
            }
        }
    }
}
