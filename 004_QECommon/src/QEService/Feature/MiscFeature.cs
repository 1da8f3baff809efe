/*
 * Connects headset features to two consumers: property services published over ServiceIPC, and the
 * value objects in RCDevice.DeviceInformation that RCManager sees once a device is registered.
 * Static helpers at the top turn device enums and raw ids into RC connection types, colors and
 * display names. Most nested feature classes follow one lifecycle: Register builds services and
 * DeviceInformation entries, OnHIDOpened and OnHIDClosed enable, disable or push state, and
 * Unregister tears them down in roughly reverse order. Device readings go to Notify and then to
 * LocalValueChanged or OnLocalValueChanged. Remote edits go the other way, from
 * OnRemoteValueChanged into a profile property and then Notify.
 */
using System;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using QECommon;
using QECommon.Feature;

namespace QEService.Feature
{
    /// <summary>
    /// Holds no fields of its own; it only groups the conversion helpers and the nested feature
    /// types, which share state through the RCDevice, ServiceIPC and MessageOwner objects handed to
    /// their constructors.
    /// </summary>
    internal class MiscFeature
    {
        /// <summary>
        /// Maps three connection kinds: DONGLE gives WIRELESS, USB gives UAC and AUX gives AUX. Any
        /// other value falls to UNKNOWN rather than throwing, so callers can always cast the result
        /// to a byte, as RCDeviceCreateFeature.OnProductReady does.
        /// </summary>
        public static RCConnectType GetConnectType(in DeviceConnectType type)
        {
            switch(type)
            {
                case DeviceConnectType.DONGLE:
                    return RCConnectType.WIRELESS;
                case QECommon.DeviceConnectType.USB:
                    return RCConnectType.UAC;
                case QECommon.DeviceConnectType.AUX:
                    return RCConnectType.AUX;
                default:
                    return RCConnectType.UNKNOWN;
            }
        }

        /// <summary>
        /// Returns the display string for an aux model. UNKNOWN_DEVICE and any unlisted value both
        /// yield the generic "Aux Headsets" text, so the result is never null or empty. Only the
        /// unlisted case is reported to QEDebug.
        /// </summary>
        public static string GetDeviceDisplayName(in AuxDeviceType deviceType)
        {
            switch (deviceType)
            {
                case AuxDeviceType.UNKNOWN_DEVICE: return "Aux Headsets";
                case AuxDeviceType.DRADETIA_QUANTUM_50: return "DRADETIA Quantum 50";
                case AuxDeviceType.DRADETIA_QUANTUM_50N: return "DRADETIA Quantum 50N";
                case AuxDeviceType.DRADETIA_QUANTUM_50C: return "DRADETIA Quantum 50C";
                case AuxDeviceType.DRADETIA_QUANTUM_100: return "DRADETIA Quantum 100";
                case AuxDeviceType.DRADETIA_QUANTUM_100P: return "DRADETIA Quantum 100P CONSOLE";
                case AuxDeviceType.DRADETIA_QUANTUM_100X: return "DRADETIA Quantum 100X CONSOLE";
                case AuxDeviceType.DRADETIA_QUANTUM_100N: return "DRADETIA Quantum 100N CONSOLE";
                case AuxDeviceType.DRADETIA_QUANTUM_100M2: return "DRADETIA Quantum 100M2";
                case AuxDeviceType.DRADETIA_QUANTUM_120: return "DRADETIA Quantum 120";
                case AuxDeviceType.DRADETIA_QUANTUM_200: return "DRADETIA Quantum 200";
                case AuxDeviceType.DRADETIA_QUANTUM_250: return "DRADETIA Quantum 250";
                case AuxDeviceType.DRADETIA_QUANTUM_255: return "DRADETIA Quantum 255";
                default:
                    // An enum value added later without a case lands here. It is reported through
                    // Verify with its value, and the generic name still reaches
                    // RCDeviceCreateAndActivateFeature so activation proceeds.
                    QEDebug.QE.Verify(false, $"Unknown AuxDeviceType: {deviceType}");
                    return "Aux Headsets";
            }
        }

        /// <summary>
        /// Turns a raw numeric aux color id from AUX_BIND into an RCDeviceColor. Ids 1 to 9 map one
        /// to one; for example, 4 gives BLUE and 9 gives CORAL. Zero or anything above 9, such as
        /// 10, logs an error and falls back to BLACK, so the caller always gets a usable color.
        /// </summary>
        public static RCDeviceColor GetAuxDevieColorID(uint auxDeviceColor)
        {
            switch(auxDeviceColor)
            {
                case 1:return RCDeviceColor.BLACK;
                case 2:return RCDeviceColor.WHITE;
                case 3:return RCDeviceColor.RED_BLUE;
                case 4:return RCDeviceColor.BLUE;
                case 5:return RCDeviceColor.BLUE_GREEN;
                case 6:return RCDeviceColor.BLUE_PINK;
                case 7:return RCDeviceColor.TEAL;
                case 8:return RCDeviceColor.PURPLE;
                case 9:return RCDeviceColor.CORAL;
                default:
                    QEDebug.Log.Error($"Unexpected aux color id {auxDeviceColor}");
                    return RCDeviceColor.BLACK;
            }
        }

        /// <summary>
        /// Maps the device's ColorID onto the RCDeviceColor member of the same name, one case per
        /// color. DeviceColor.HIDV1 uses it to translate a HID reading before storing it as a byte.
        /// Any value without a case is logged and reported as BLACK instead of throwing.
        /// </summary>
        public static RCDeviceColor GetDeviceColorID(in ColorID colorId)
        {
            switch(colorId)
            {
                case QECommon.ColorID.BLACK:
                    return RCDeviceColor.BLACK;
                case QECommon.ColorID.WHITE:
                    return RCDeviceColor.WHITE;
                case QECommon.ColorID.BLUE:
                    return RCDeviceColor.BLUE;
                case QECommon.ColorID.RED:
                    return RCDeviceColor.RED;
                case QECommon.ColorID.GREEN:
                    return RCDeviceColor.GREEN;
                case QECommon.ColorID.PURPLE:
                    return RCDeviceColor.PURPLE;
                case QECommon.ColorID.GOLD_SILVER:
                    return RCDeviceColor.GOLD_SILVER;
                case QECommon.ColorID.SILVER:
                    return RCDeviceColor.SILVER;
                case QECommon.ColorID.PINK:
                    return RCDeviceColor.PINK;
                case QECommon.ColorID.CHROME:
                    return RCDeviceColor.CHROME;
                case QECommon.ColorID.ROSE_GOLD:
                    return RCDeviceColor.ROSE_GOLD;
                case QECommon.ColorID.CORAL:
                    return RCDeviceColor.CORAL;
                case QECommon.ColorID.GHOST_BLACK:
                    return RCDeviceColor.GHOST_BLACK;
                case QECommon.ColorID.GHOST_PURPLE:
                    return RCDeviceColor.GHOST_PURPLE;
                case QECommon.ColorID.GHOST_WHITE:
                    return RCDeviceColor.GHOST_WHITE;
                case QECommon.ColorID.MINT:
                    return RCDeviceColor.MINT;
                case QECommon.ColorID.BLACK_TOMORROW_LAND:
                    return RCDeviceColor.BLACK_TOMORROW_LAND;
                case QECommon.ColorID.CHAMPAIGN_GOLD:
                    return RCDeviceColor.CHAMPAIGN_GOLD;
                case QECommon.ColorID.BROWN:
                    return RCDeviceColor.BROWN;
                case QECommon.ColorID.SQUARE_BLACK:
                    return RCDeviceColor.SQUARE_BLACK;
                case QECommon.ColorID.SQUARE_WHITE:
                    return RCDeviceColor.SQUARE_WHITE;
                case QECommon.ColorID.SQUARE_BROWN:
                    return RCDeviceColor.SQUARE_BROWN;
                default:
                    QEDebug.Log.Error($"Unexpected device color {colorId}");
                    return RCDeviceColor.BLACK;
            }
        }

        /// <summary>
        /// Publishes a single byte that says whether the HID link is open: 1 after OnHIDOpened and
        /// 0 after OnHIDClosed. An optional listener gets the same state as a bool. Refresh is
        /// empty because the value changes only when these two callbacks push it, never by reading
        /// the device.
        /// </summary>
        public class HIDStatusMonitor<_Property, _PropertyService> : FeatureTemplate.ReadUnmanagedService<byte, _Property, _PropertyService>, IHIDFeature
            where _Property : ClientBufferRPropUnmanaged<byte, _Property>
            where _PropertyService : ClientBufferRPropUnmanaged<byte, _Property>.BaseService, new()
        {
            /// <summary>
            /// Protected so FunctionAvailable can call the listener on its own deferred path while
            /// it still shares the field set here.
            /// </summary>
            protected readonly SetResp<bool>? m_pListener;

            /// <summary>
            /// The base receives 0, the same value OnHIDClosed publishes for the closed state. The
            /// listener may be null; every call site uses the null-conditional invoke.
            /// </summary>
            public HIDStatusMonitor(ServiceIPC ipc, SetResp<bool>? pListener = null)
                : base(ipc, 0)
            {
                m_pListener = pListener;
            }

            /// <summary>
            /// Publishes 1 and then calls the listener with true inline, in that order. It always
            /// returns true, so this feature never refuses a HID open. It is virtual so
            /// FunctionAvailable can delay the listener.
            /// </summary>
            public virtual bool OnHIDOpened()
            {
                m_PropertyService.Notify(1);
                m_pListener?.Invoke(true);

                return true;
            }

            /// <summary>
            /// Mirrors OnHIDOpened with 0 and false. It is not virtual, so subclasses, including
            /// FunctionAvailable, always report closing inline.
            /// </summary>
            public void OnHIDClosed()
            {
                m_PropertyService.Notify(0);
                m_pListener?.Invoke(false);
            }

            public void Refresh() { }
        }

        /// <summary>
        /// Adds an optional MessageOwner and delay to the status monitor. With an owner, the open
        /// listener runs through the owner after an optional blocking wait. Without one, it behaves
        /// exactly like HIDStatusMonitor.
        /// </summary>
        public class FunctionAvailable : HIDStatusMonitor<FunctionAvailableProp, FunctionAvailableProp.Service>
        {
            private readonly MessageOwner? m_Owner;
            /// <summary>
            /// The wait in milliseconds handed to Task.Delay. Zero or a negative value skips the
            /// wait.
            /// </summary>
            private readonly int m_AttachDelay;

            public FunctionAvailable(ServiceIPC ipc, MessageOwner? pMessageOwner = null, SetResp<bool>? pListener = null, int delay = 0)
                : base(ipc, pListener)
            {
                m_Owner = pMessageOwner;
                m_AttachDelay = delay; 
            }

            public override bool OnHIDOpened()
            {
                // With no owner, the base path runs synchronously and m_AttachDelay is ignored,
                // even when it is positive.
                if(m_Owner == null)
                {
                    return base.OnHIDOpened();
                }

                // The property goes to 1 before any wait, so IPC readers see the function as
                // available at once; only the listener is held back.
                m_PropertyService.Notify(1);

                if(m_AttachDelay > 0)
                {
                    // Blocks the calling thread until the delay task completes. For example, a
                    // delay of 500 keeps OnHIDOpened from returning for about half a second, which
                    // stalls whatever invoked the HID open callback.
                    Task.Delay(m_AttachDelay).GetAwaiter().GetResult();
                }

                // The listener is handed to the owner through AsyncExecute instead of being called
                // here. Close notifications from the inherited OnHIDClosed are not routed through
                // the owner.
                m_Owner.AsyncExecute(() => { m_pListener?.Invoke(true); });
                return true;
            }
        }

        /// <summary>
        /// A status monitor bound to BaseStationStateProp, with no owner or delay. Its listener
        /// sees true on HID open and false on close.
        /// </summary>
        public class BaseStationState : HIDStatusMonitor<BaseStationStateProp, BaseStationStateProp.Service>
        {
            public BaseStationState(ServiceIPC ipc, SetResp<bool>? pListener = null)
                : base(ipc, pListener) { }
        }

        public class SyncTime
        {
            /// <summary>
            /// Writes the host's local clock to the device. There is no read path; Refresh builds
            /// the time record and sets it.
            /// </summary>
            public class HIDV3 : FeatureTemplate.WriteOnlyLocalHIDV3Service<HIDV3_SYNC_TIME, HIDV3SyncTimeProp, HIDV3SyncTimeProp.Service>
            {
                public HIDV3(HIDV3Device hid)
                    :base(hid)
                {
                }

                /// <summary>
                /// Reads DateTime.Now once, so every field comes from the same instant in local
                /// time, not UTC. Day of week is remapped: .NET Sunday is 0 and becomes 7, while
                /// Monday 1 through Saturday 6 pass through unchanged. The year fits the ushort
                /// because DateTime years stop at 9999.
                /// </summary>
                public override void Refresh()
                {
                    DateTime nowTime = DateTime.Now;
                   
                    var data = new HIDV3_SYNC_TIME()
                    {
                        Second = (byte)nowTime.Second,
                        Minute = (byte)nowTime.Minute,
                        Hour = (byte)nowTime.Hour,
                        // DayOfWeek 0 is Sunday, HID data 7 is Sunday
                        DayOfWeek = (byte)(nowTime.DayOfWeek == 0 ? 7 : (int)nowTime.DayOfWeek),
                        Day = (byte)nowTime.Date.Day,
                        Month = (byte)nowTime.Date.Month,
                        Year = (ushort)nowTime.Date.Year,
                        TimeFormat = 2,
                    };

                    // Passes the composed record by readonly reference. The base service's Set
                    // decides how it reaches the HID device.
                    this.m_PropertyService.Set(in data);
                }
            }
        }

        /// <summary>
        /// Two protocol variants of the color feature. Each feeds one reading to three places: its
        /// own HID-bound property, a product-level DeviceColorFeature service, and
        /// DeviceInformation.Color.
        /// </summary>
        public class DeviceColor
        {
            /// <summary>
            /// Reads a DEVICE_COLOR_ID record. Its enum is converted through GetDeviceColorID
            /// before it is stored in DeviceInformation, while the product service receives the
            /// record's own ToByte value.
            /// </summary>
            public class HIDV1 : FeatureTemplate.ReadWriteHIDV1Service<DEVICE_COLOR_ID, DeviceColorIDProp, DeviceColorIDProp.Service>
            {
                private RCDevice m_Device;
                /// <summary>
                /// A second IPC service that republishes the color as a plain byte. It is created
                /// in the constructor but registered only after the base succeeds.
                /// </summary>
                protected readonly DeviceColorFeature.Service m_ProductColorIDProp;

                public HIDV1(ServiceIPC ipc, HIDV1Device hid, RCDevice rcDevice)
                    :base(ipc, hid)
                {
                    m_Device = rcDevice;
                    m_ProductColorIDProp = new DeviceColorFeature.Service(ipc);
                }

                /// <summary>
                /// If the base fails, the method returns false before the product service or
                /// DeviceInformation is touched, so nothing is left half-registered. Color starts
                /// at 0 rather than a device reading and keeps that value until the first
                /// OnHIDPropertyChanged arrives. The IntValue is owned by the device's message
                /// owner, and local edits reach OnLocalColorChanged.
                /// </summary>
                public override bool Register()
                {
                    if(!base.Register())
                    {
                        return false;
                    }

                    m_ProductColorIDProp.Register();

                    m_Device.DeviceInformation.Color = new RCDevice.DeviceInfo.IntValue(m_Device.GetMessageOwner());
                    m_Device.DeviceInformation.Color.Value = 0;
                    m_Device.DeviceInformation.Color.OnLocalValueChanged = m_Device.OnLocalColorChanged;
                    return true;
                }

                /// <summary>
                /// Tears down in reverse order: the Color value object is destroyed and dropped,
                /// then the product service, then the base. The null-conditional on Destroy
                /// tolerates an Unregister without a prior successful Register.
                /// </summary>
                public override void Unregister()
                {
                    m_Device.DeviceInformation.Color?.Destroy();
                    m_Device.DeviceInformation.Color = null;

                    m_ProductColorIDProp.Unregister();
                    base.Unregister();
                }

                /// <summary>
                /// Base handling runs first, then both outputs. For example, a reading with eValue
                /// WHITE sends the record's ToByte result to the product service and the
                /// RCDeviceColor.WHITE byte to DeviceInformation. These two encodings can differ.
                /// The null-conditional covers readings that arrive while Color is unset.
                /// </summary>
                protected override void OnHIDPropertyChanged(in DEVICE_COLOR_ID value)
                {
                    base.OnHIDPropertyChanged(in value);
                    m_ProductColorIDProp.Notify(value.ToByte());
                    m_Device.DeviceInformation.Color?.LocalValueChanged((byte)GetDeviceColorID(in value.eValue));
                }
            }

            /// <summary>
            /// Works on a raw color byte with no enum mapping. The same byte goes unchanged to the
            /// product service, DeviceInformation.Color and the optional action.
            /// </summary>
            public class HIDV3 : FeatureTemplate.ReadonlyUnmanagedHIDV3Service<byte, HIDV3ColorIDProp, HIDV3ColorIDProp.Service>
            {
                private RCDevice m_Device;
                private Action<byte>? m_pAction;
                protected readonly DeviceColorFeature.Service m_ProductColorIDProp;

                public HIDV3(ServiceIPC ipc, HIDV3Device hid, RCDevice rcDevice, Action<byte>? pAction = null)
                    : base(ipc, hid)
                {
                    m_Device = rcDevice;
                    m_pAction = pAction;
                    m_ProductColorIDProp = new DeviceColorFeature.Service(ipc);
                }

                public override bool Register()
                {
                    if (!base.Register())
                    {
                        return false;
                    }

                    m_ProductColorIDProp.Register();

                    m_Device.DeviceInformation.Color = new RCDevice.DeviceInfo.IntValue(m_Device.GetMessageOwner());
                    // Unlike the HIDV1 variant, Color starts from the property's current value, so
                    // the device already holds whatever color was last read.
                    m_Device.DeviceInformation.Color.Value = m_PropertyService.Get();
                    m_Device.DeviceInformation.Color.OnLocalValueChanged = m_Device.OnLocalColorChanged;
                    return true;
                }

                /// <summary>
                /// The null checks let this run when Register failed or was never called. The local
                /// change handler is detached before the reference is dropped; the product service
                /// and base are unregistered afterwards.
                /// </summary>
                public override void Unregister()
                {
                    if(m_Device?.DeviceInformation?.Color != null)
                    {
                        m_Device.DeviceInformation.Color.OnLocalValueChanged = null;
                        m_Device.DeviceInformation.Color = null;
                    }

                    m_ProductColorIDProp.Unregister();
                    base.Unregister();
                }

                /// <summary>
                /// Fan-out order is: base, product service, DeviceInformation, then the optional
                /// action. By the time the action runs, all other consumers hold the new byte.
                /// </summary>
                protected override void OnHIDPropertyChanged(in byte value)
                {
                    base.OnHIDPropertyChanged(in value);
                    m_ProductColorIDProp.Notify(value);
                    m_Device.DeviceInformation.Color?.LocalValueChanged(value);
                    m_pAction?.Invoke(value);
                }
            }
        }

        /// <summary>
        /// Exposes the device name as raw feature data. It starts from an empty-string buffer until
        /// the device is read, and nothing is copied into DeviceInformation.
        /// </summary>
        public class DeviceName
        {
            public class HIDV3 : FeatureTemplate.ReadonlyManagedHIDV3Service<HIDV3_FEATURE_RAW_DATA, HIDV3DeviceNameProp, HIDV3DeviceNameProp.Service>
            {
                public HIDV3(ServiceIPC ipc, HIDV3Device hid)
                    : base(ipc, hid, new HIDV3_FEATURE_RAW_DATA(""))
                {
                }
            }
        }

        /// <summary>
        /// Publishes the link MTU as a ushort. The single listener is wrapped in a one-element
        /// array because the base takes a listener collection.
        /// </summary>
        public class MTU
        {
            public class HIDV3 : FeatureTemplate.ReadonlyUnmanagedHIDV3Service<ushort, HIDV3MTUProp, HIDV3MTUProp.Service>
            {
                public HIDV3(ServiceIPC ipc, HIDV3Device hid, SetResp<ushort>? listener)
                    : base(ipc, hid, new SetResp<ushort>[]{ listener })
                {
                }
            }
        }

        /// <summary>
        /// Same shape as MTU.HIDV3, for the send packet interval value.
        /// </summary>
        public class SendPacketInerval
        {
            public class HIDV3 : FeatureTemplate.ReadonlyUnmanagedHIDV3Service<ushort, HIDV3SendPacketIntervalProp, HIDV3SendPacketIntervalProp.Service>
            {
                public HIDV3(ServiceIPC ipc, HIDV3Device hid, SetResp<ushort>? listener)
                    : base(ipc, hid, new SetResp<ushort>[] { listener })
                {
                }
            }
        }

        /// <summary>
        /// Read-only ushort product id with no listener.
        /// </summary>
        public class ProductID
        {
            public class HIDV3 : FeatureTemplate.ReadonlyUnmanagedHIDV3Service<ushort, HIDV3ProductIDProp, HIDV3ProductIDProp.Service>
            {
                public HIDV3(ServiceIPC ipc, HIDV3Device hid)
                    : base(ipc, hid)
                {
                }
            }
        }

        /// <summary>
        /// Three protocol variants that all fill DeviceInformation.FwVersion with a string, each
        /// using its own format.
        /// </summary>
        public class FirmwareVersion
        {
            /// <summary>
            /// The string comes from FIRMWARE_VERSION.FullVersion(). hidLength and the optional
            /// listener are forwarded to the base, with null between them.
            /// </summary>
            public class HIDV1 : FeatureTemplate.ReadOnlyHIDV1Service<FIRMWARE_VERSION, HIDV1FirmwareVersionProp, HIDV1FirmwareVersionProp.Service>
            {
                private RCDevice m_Device;

                public HIDV1(ServiceIPC ipc, HIDV1Device hid, RCDevice rcDevice, int hidLength = 0, SetResp<FIRMWARE_VERSION>? pListener = null)
                    : base(ipc, hid, hidLength, null, pListener)
                {
                    m_Device = rcDevice;
                }

                /// <summary>
                /// FwVersion is created only after the base registers, seeded from the property's
                /// current value, and wired to the device's local firmware handler.
                /// </summary>
                public override bool Register()
                {
                    if(!base.Register())
                    {
                        return false;
                    }

                    m_Device.DeviceInformation.FwVersion = new RCDevice.DeviceInfo.StringValue(m_Device.GetMessageOwner());
                    m_Device.DeviceInformation.FwVersion.Value = m_PropertyService.Get().FullVersion();
                    m_Device.DeviceInformation.FwVersion.OnLocalValueChanged = m_Device.OnLocalFwVersionChanged;
                    return true;
                }

                /// <summary>
                /// The value object is destroyed and dropped before the base unregisters.
                /// </summary>
                public override void Unregister()
                {
                    m_Device.DeviceInformation.FwVersion?.Destroy();
                    m_Device.DeviceInformation.FwVersion = null;
                    base.Unregister();
                }

                /// <summary>
                /// Pushes the new string straight to the OnLocalValueChanged handler rather than
                /// calling LocalValueChanged as the color features do. The null-conditionals skip
                /// it when FwVersion is unset or has no handler.
                /// </summary>
                protected override void OnHIDPropertyChanged(in FIRMWARE_VERSION value)
                {
                    base.OnHIDPropertyChanged(in value);
                    m_Device.DeviceInformation.FwVersion?.OnLocalValueChanged?.Invoke(value.FullVersion());
                }
            }


            /// <summary>
            /// Formats the version as Major.Minor.Revision with no padding. For example, 1, 2 and 3
            /// give "1.2.3", and 10, 0, 7 give "10.0.7".
            /// </summary>
            public class HIDV2 : FeatureTemplate.ReadNotifyHIDV2DeviceInfoService<HIDV2_FIRMWARE_VERSION, HIDV2FirmwareVersionProp, HIDV2FirmwareVersionProp.Service>
            {
                private RCDevice m_Device;

                public HIDV2(ServiceIPC ipc, HIDV2Device hid, RCDevice rcDevice)
                    : base(ipc, hid)
                {
                    m_Device = rcDevice;
                }

                public override bool Register()
                {
                    if (!base.Register())
                    {
                        return false;
                    }

                    m_Device.DeviceInformation.FwVersion = new RCDevice.DeviceInfo.StringValue(m_Device.GetMessageOwner());
                    // Get() is called once per component. Each call returns the service's current
                    // value, and the three parts are joined with dots.
                    m_Device.DeviceInformation.FwVersion.Value = $"{m_PropertyService.Get().Major}.{m_PropertyService.Get().Minor}.{m_PropertyService.Get().Revision}";
                    m_Device.DeviceInformation.FwVersion.OnLocalValueChanged = m_Device.OnLocalFwVersionChanged;
                    return true;
                }

                /// <summary>
                /// Clears the handler before dropping the value object so no further local updates
                /// reach the device; no Destroy is called here.
                /// </summary>
                public override void Unregister()
                {
                    if(m_Device.DeviceInformation.FwVersion != null)
                    {
                        m_Device.DeviceInformation.FwVersion.OnLocalValueChanged = null;
                        m_Device.DeviceInformation.FwVersion = null;
                    }
                    base.Unregister();
                }

                /// <summary>
                /// base.Refresh runs first. Whatever Get() then returns is formatted and pushed to
                /// the local handler, so a refresh always republishes the string even when the
                /// version has not changed.
                /// </summary>
                public override void Refresh()
                {
                    base.Refresh();

                    m_Device.DeviceInformation.FwVersion?.OnLocalValueChanged?.Invoke($"{m_PropertyService.Get().Major}.{m_PropertyService.Get().Minor}.{m_PropertyService.Get().Revision}");
                }
            }

            /// <summary>
            /// Reads three raw bytes and formats each as at least two digits. Bytes 1, 2, 3 give
            /// "01.02.03" and bytes 12, 0, 5 give "12.00.05". A byte of 123 stays "123" because D2
            /// sets only a minimum width.
            /// </summary>
            public class HIDV3 : FeatureTemplate.ReadonlyManagedHIDV3Service<HIDV3_FEATURE_RAW_DATA, HIDV3FirmwareVersionProp, HIDV3FirmwareVersionProp.Service>
            {
                private RCDevice m_Device;

                /// <summary>
                /// The base starts with a three-byte zero buffer, so a Register before any device
                /// read formats as "00.00.00" and satisfies the length check.
                /// </summary>
                public HIDV3(ServiceIPC ipc, HIDV3Device hid, RCDevice rcDevice)
                    : base(ipc, hid, new HIDV3_FEATURE_RAW_DATA(new byte[3]))
                {
                    m_Device = rcDevice;
                }

                public override bool Register()
                {
                    if (!base.Register())
                    {
                        return false;
                    }

                    m_Device.DeviceInformation.FwVersion = new RCDevice.DeviceInfo.StringValue(m_Device.GetMessageOwner());

                    byte[] data = this.m_PropertyService.Get().Data;
                    
                    // The formatting that follows reads exactly indexes 0 to 2. The Verify call
                    // reports any other length.
                    QEDebug.QE.Verify(data.Length == 3);
                    m_Device.DeviceInformation.FwVersion.Value = $"{data[0]:D2}.{data[1]:D2}.{data[2]:D2}";
                    
                    m_Device.DeviceInformation.FwVersion.OnLocalValueChanged = m_Device.OnLocalFwVersionChanged;
                    return true;
                }

                public override void Unregister()
                {
                    if(m_Device.DeviceInformation.FwVersion != null)
                    {
                        m_Device.DeviceInformation.FwVersion.OnLocalValueChanged = null;
                        m_Device.DeviceInformation.FwVersion = null;
                    }
                    base.Unregister();
                }

                /// <summary>
                /// Applies the same three-byte check and two-digit format to each new reading and
                /// hands the result to the local handler.
                /// </summary>
                protected override void OnHIDPropertyChanged(in HIDV3_FEATURE_RAW_DATA value)
                {
                    base.OnHIDPropertyChanged(in value);

                    QEDebug.QE.Verify(value.Data.Length == 3);

                    byte[] data = value.Data;
                   
                    m_Device.DeviceInformation.FwVersion?.OnLocalValueChanged?.Invoke($"{data[0]:D2}.{data[1]:D2}.{data[2]:D2}");
                }
            }
        }

        /// <summary>
        /// Exposes the full firmware version as raw data, starting from an empty-string buffer.
        /// Nothing is copied into DeviceInformation.
        /// </summary>
        public class FullFirmwareVersion
        {
            public class HIDV3 : FeatureTemplate.ReadonlyManagedHIDV3Service<HIDV3_FEATURE_RAW_DATA, HIDV3FullFirmwareVersionProp, HIDV3FullFirmwareVersionProp.Service>
            {
                public HIDV3(ServiceIPC ipc, HIDV3Device hid)
                    :base(ipc, hid, new HIDV3_FEATURE_RAW_DATA(""))
                {

                }
            }
        }

        /// <summary>
        /// The dongle's version is kept as raw data seeded with three zero bytes, like
        /// FirmwareVersion.HIDV3, but it is not mirrored into DeviceInformation.
        /// </summary>
        public class DongleFirmwareVersion
        {
            public class HIDV3 : FeatureTemplate.ReadonlyManagedHIDV3Service<HIDV3_FEATURE_RAW_DATA, HIDV3DongleFirmwareVersionProp, HIDV3DongleFirmwareVersionProp.Service>
            {
                public HIDV3(ServiceIPC ipc, HIDV3Device hid)
                    : base(ipc, hid, new HIDV3_FEATURE_RAW_DATA(new byte[3]))
                {

                }
            }
        }

        /// <summary>
        /// A local HIDV1 property for firmware update status, with no IPC connection. Callers read
        /// it through Get, and Refresh is empty.
        /// </summary>
        public class FirmwareUpdateStatus
        {
            public class HIDV1 : FeatureTemplate.LocalReadWriteNotifyHIDV1Service<FIRMWARE_UPDATE_STATUS, HIDV1FirmwareUpdateStatusProp, HIDV1FirmwareUpdateStatusProp.Service>
            {
                /// <summary>
                /// Passes 0 in the slot where other HIDV1 features pass hidLength, then null and
                /// the optional listener.
                /// </summary>
                public HIDV1(HIDV1Device hid, SetResp<FIRMWARE_UPDATE_STATUS>? pListener = null)
                    : base(hid, 0, null, pListener)
                {

                }

                public override void Refresh()
                { }

                /// <summary>
                /// Returns the HID property service's current value directly.
                /// </summary>
                public FIRMWARE_UPDATE_STATUS Get() { return m_HIDPropertyService.Get(); }
            }
        }

        /// <summary>
        /// Heartbeat features for two protocols, sharing one timer interval.
        /// </summary>
        public class Heartbeat
        {
            /// <summary>
            /// The timer interval in milliseconds, one beat per second.
            /// </summary>
            private const int HEARTBEAT_INTERVAL = 1000;

            /// <summary>
            /// Sends a periodic heartbeat while an audio endpoint is connected. The timer follows
            /// audio connect and disconnect, while the property follows HID open and close.
            /// </summary>
            public class HIDV1 : IHIDFeature, IProductFeature, IAudioFeature
            {
                private ServiceIPC m_IPC;
                private HIDV1Device m_HID;

                private const byte HEARTBEAT_RESERVED_DATA = 0;
                /// <summary>
                /// A System.Timers.Timer raises Elapsed on thread-pool threads when no
                /// synchronizing object is set. OnHeartbeatTimeout can therefore run at the same
                /// time as the HID and audio callbacks.
                /// </summary>
                private readonly System.Timers.Timer m_HeartbreatTimer;
                private readonly HeartbeatProp.Service m_HeartbeatProp;

                public HIDV1(ServiceIPC ipc, HIDV1Device hid)
                {
                    m_IPC = ipc;
                    m_HID = hid;

                    m_HeartbreatTimer = new System.Timers.Timer();
                    m_HeartbeatProp = new HeartbeatProp.Service();
                }

                /// <summary>
                /// Sets the interval and attaches the handler but does not start the timer.
                /// Register must run only once: a second call would attach OnHeartbeatTimeout
                /// again, and each tick would send two heartbeats.
                /// </summary>
                public bool Register()
                {
                    m_HeartbreatTimer.Interval = HEARTBEAT_INTERVAL;
                    m_HeartbreatTimer.Elapsed += OnHeartbeatTimeout;

                    m_HeartbeatProp.Register(m_IPC, m_HID, null, 10);
                    return true;
                }

                /// <summary>
                /// The check expects the timer to be stopped already, normally by
                /// OnAudioDeviceDisconnected. The handler is detached before the property service
                /// is unregistered.
                /// </summary>
                public void Unregister()
                {
                    QEDebug.QE.Verify(!m_HeartbreatTimer.Enabled);
                    m_HeartbreatTimer.Elapsed -= OnHeartbeatTimeout;

                    m_HeartbeatProp.Unregister(m_IPC);
                }

                /// <summary>
                /// All three arguments are ignored. A connect of any endpoint, capture or render,
                /// starts the timer, and the first heartbeat follows one interval later.
                /// </summary>
                public bool OnAudioDeviceConnected(string audioDeviceID, uint mediaInterface, bool bCapture)
                {
                    m_HeartbreatTimer.Start();
                    QEDebug.Log.Info("Heartbeat start.");

                    return true;
                }

                /// <summary>
                /// A single disconnect of any endpoint stops the timer, whatever else is still
                /// connected.
                /// </summary>
                public void OnAudioDeviceDisconnected(string audioDeviceID, bool bCapture)
                {
                    m_HeartbreatTimer.Stop();
                    QEDebug.Log.Info("Heartbeat stop.");
                }

                /// <summary>
                /// Only enables the heartbeat property. Opening the HID does not start the timer
                /// here.
                /// </summary>
                public bool OnHIDOpened()
                {
                    m_HeartbeatProp.Enable();
                    return true;
                }

                public void OnHIDClosed()
                {
                    m_HeartbeatProp.Disable();
                }

                public void Refresh() { }

                /// <summary>
                /// Each tick sends the reserved byte 0 through the property's Notify.
                /// </summary>
                private void OnHeartbeatTimeout(object? pSender, System.Timers.ElapsedEventArgs e)
                {
                    m_HeartbeatProp.Notify(HEARTBEAT_RESERVED_DATA);
                }
            }

            /// <summary>
            /// Ties the timer to HID open and close. Each tick calls Refresh on the dynamic
            /// surround heartbeat property instead of sending a fixed byte.
            /// </summary>
            public class HIDV3 : IHIDFeature, IProductFeature
            {
                private ServiceIPC m_IPC;
                private HIDV3Device m_HID;

                private readonly System.Timers.Timer m_HeartbreatTimer;
                private readonly HIDV3DynamicSurroundHeartbeatProp.Service m_HIDV3DynamicSurroundHeartbeatProp;

                public HIDV3(ServiceIPC ipc, HIDV3Device hid)
                {
                    m_IPC = ipc;
                    m_HID = hid;

                    m_HeartbreatTimer = new System.Timers.Timer();
                    m_HIDV3DynamicSurroundHeartbeatProp = new HIDV3DynamicSurroundHeartbeatProp.Service();
                }

                public bool Register()
                {
                    m_HeartbreatTimer.Interval = HEARTBEAT_INTERVAL;
                    m_HeartbreatTimer.Elapsed += OnHeartbeatTimeout;

                    // Registers against HIDV3Device.DIRECT, passing the same 10 as the HIDV1
                    // variant.
                    m_HIDV3DynamicSurroundHeartbeatProp.Register(m_IPC, m_HID, HIDV3Device.DIRECT, 10);
                    return true;
                }

                public void Unregister()
                {
                    QEDebug.QE.Verify(!m_HeartbreatTimer.Enabled);
                    m_HeartbreatTimer.Elapsed -= OnHeartbeatTimeout;

                    m_HIDV3DynamicSurroundHeartbeatProp.Unregister(m_IPC);
                }

                /// <summary>
                /// The property is enabled before the timer starts, so the first tick, one interval
                /// later, finds it enabled.
                /// </summary>
                public bool OnHIDOpened()
                {
                    m_HIDV3DynamicSurroundHeartbeatProp.Enable();
                    m_HeartbreatTimer.Start();
                    QEDebug.Log.Info("Heartbeat start.");

                    return true;
                }

                /// <summary>
                /// The timer stops before the property is disabled, so no new ticks are scheduled
                /// against a disabled property.
                /// </summary>
                public void OnHIDClosed()
                {
                    m_HeartbreatTimer.Stop();
                    m_HIDV3DynamicSurroundHeartbeatProp.Disable();
                    QEDebug.Log.Info("Heartbeat stop.");
                }

                public void Refresh() { }

                private void OnHeartbeatTimeout(object? pSender, System.Timers.ElapsedEventArgs e)
                {
                    m_HIDV3DynamicSurroundHeartbeatProp.Refresh();
                }
            }
        }

        /// <summary>
        /// Thin wrappers that forward every lifecycle call to a protocol-specific Bluetooth feature
        /// service.
        /// </summary>
        public class Bluetooth
        {
            public class HIDV1 : IHIDFeature, IProductFeature
            {
                private ServiceIPC m_IPC;
                private HIDV1Device m_HID;
                private int m_HidLength;
                protected readonly HIDV1BluetoothFeature.Service m_BluetoothFeature;

                public HIDV1(ServiceIPC ipc, HIDV1Device hid, int hidLength = 0)
                {
                    m_IPC = ipc;
                    m_HID = hid;
                    m_HidLength = hidLength;

                    m_BluetoothFeature = new HIDV1BluetoothFeature.Service();
                }

                public bool Register()
                {
                    // hidLength from the constructor is forwarded here, after a false flag.
                    m_BluetoothFeature.Register(m_IPC, m_HID, false, m_HidLength);
                    return true;
                }
                public void Unregister()
                {
                    m_BluetoothFeature.Unregister(m_IPC, m_HID);
                }

                public bool OnHIDOpened()
                {
                    m_BluetoothFeature.Enable();
                    return true;
                }
                public void OnHIDClosed()
                {
                    m_BluetoothFeature.Disable();
                }

                /// <summary>
                /// Unlike most features here, Refresh forwards to the service and re-reads device
                /// state.
                /// </summary>
                public void Refresh()
                {
                    m_BluetoothFeature.Refresh();
                }
            }

            public class HIDV3 : IHIDFeature, IProductFeature
            {
                private ServiceIPC m_IPC;
                private HIDV3Device m_HID;
                protected readonly HIDV3BluetoothFeature.Service m_BluetoothFeature;

                public HIDV3(ServiceIPC ipc, HIDV3Device hid)
                {
                    m_IPC = ipc;
                    m_HID = hid;

                    m_BluetoothFeature = new HIDV3BluetoothFeature.Service();
                }

                public bool Register()
                {
                    m_BluetoothFeature.Register(m_IPC, m_HID);
                    return true;
                }
                public void Unregister()
                {
                    m_BluetoothFeature.Unregister(m_IPC, m_HID);
                }

                public bool OnHIDOpened()
                {
                    m_BluetoothFeature.Enable();
                    return true;
                }
                public void OnHIDClosed()
                {
                    m_BluetoothFeature.Disable();
                }

                public void Refresh()
                {
                    m_BluetoothFeature.Refresh();
                }
            }
        }

        /// <summary>
        /// Factory reset features for three protocols. HIDV1 and HIDV3 turn the device's reset
        /// callback into the public OnPreFactoryReset event; HIDV2 uses the command template with a
        /// constructor listener.
        /// </summary>
        public class FactoryReset
        {
            public class HIDV1 : IHIDFeature, IProductFeature
            {
                private ServiceIPC m_IPC;
                private HIDV1Device m_HID;

                private readonly HIDV1FactoryResetFeature m_HIDV1FactoryResetFeature;
                /// <summary>
                /// A public multicast field that callers assign or add to. It is null until set,
                /// and then a reset is simply not relayed.
                /// </summary>
                public System.Action? OnPreFactoryReset;

                public HIDV1(ServiceIPC ipc, HIDV1Device hid)
                {
                    m_IPC = ipc;
                    m_HID = hid;

                    m_HIDV1FactoryResetFeature = new HIDV1FactoryResetFeature();
                }

                public bool Register()
                {
                    // The feature calls OnFactoryReset when the device reports a reset. UnRegister
                    // later detaches it through the IPC.
                    m_HIDV1FactoryResetFeature.Register(m_IPC, m_HID, OnFactoryReset);
                    return true;
                }
                public void Unregister()
                {
                    m_HIDV1FactoryResetFeature.UnRegister(m_IPC);
                }

                public bool OnHIDOpened()
                {
                    m_HIDV1FactoryResetFeature.Enable();
                    return true;
                }
                public void OnHIDClosed()
                {
                    m_HIDV1FactoryResetFeature.Disable();
                }

                public void Refresh() { }

                /// <summary>
                /// Relays the device callback to whoever subscribed to OnPreFactoryReset.
                /// </summary>
                private void OnFactoryReset()
                {
                    OnPreFactoryReset?.Invoke();
                }
            }

            public class HIDV3 : IHIDFeature, IProductFeature
            {
                private ServiceIPC m_IPC;
                private HIDV3Device m_HID;

                private readonly HIDV3FactoryResetFeature m_HIDV3FactoryResetFeature;
                public System.Action? OnPreFactoryReset;

                public HIDV3(ServiceIPC ipc, HIDV3Device hid)
                {
                    m_IPC = ipc;
                    m_HID = hid;

                    m_HIDV3FactoryResetFeature = new HIDV3FactoryResetFeature();
                }

                public bool Register()
                {
                    m_HIDV3FactoryResetFeature.Register(m_IPC, m_HID, OnFactoryReset);
                    return true;
                }
                public void Unregister()
                {
                    m_HIDV3FactoryResetFeature.UnRegister(m_IPC);
                }

                public bool OnHIDOpened()
                {
                    m_HIDV3FactoryResetFeature.Enable();
                    return true;
                }
                public void OnHIDClosed()
                {
                    m_HIDV3FactoryResetFeature.Disable();
                }

                public void Refresh() { }

                /// <summary>
                /// The byte the HIDV3 feature delivers with the reset is ignored; only the fact
                /// that it arrived is relayed.
                /// </summary>
                private void OnFactoryReset(in byte value)
                {
                    OnPreFactoryReset?.Invoke();
                }
            }

            /// <summary>
            /// A command service for HIDV2. The optional Action listener is handed to the base.
            /// </summary>
            public class HIDV2 : FeatureTemplate.CommandHIDV2WNService<byte, HIDV2FactoryResetProp, HIDV2FactoryResetProp.Service>
            {
                public HIDV2(ServiceIPC ipc, HIDV2Device hid, System.Action? pListener = null)
                    : base(ipc, hid, pListener)
                { }
            }
        }

        /// <summary>
        /// Factory reset for a secondary device. Its listener is fixed at construction instead of
        /// being a public field.
        /// </summary>
        public class SecondaryDeviceFactoryReset
        {
            public class HIDV3 : IHIDFeature, IProductFeature
            {
                private ServiceIPC m_IPC;
                private HIDV3Device m_HID;
                private System.Action? m_pListener;

                private readonly HIDV3SecondaryDeviceFactoryResetFeature m_HIDV3SecondaryDeviceFactoryResetFeature;

                public HIDV3(ServiceIPC ipc, HIDV3Device hid, System.Action? pListener = null)
                {
                    m_IPC = ipc;
                    m_HID = hid;
                    m_pListener = pListener;

                    m_HIDV3SecondaryDeviceFactoryResetFeature = new HIDV3SecondaryDeviceFactoryResetFeature();
                }

                public bool Register()
                {
                    m_HIDV3SecondaryDeviceFactoryResetFeature.Register(m_IPC, m_HID, OnFactoryReset);
                    return true;
                }
                public void Unregister()
                {
                    m_HIDV3SecondaryDeviceFactoryResetFeature.UnRegister(m_IPC);
                }

                public bool OnHIDOpened()
                {
                    m_HIDV3SecondaryDeviceFactoryResetFeature.Enable();
                    return true;
                }
                public void OnHIDClosed()
                {
                    m_HIDV3SecondaryDeviceFactoryResetFeature.Disable();
                }

                public void Refresh() { }

                /// <summary>
                /// The payload byte is ignored, and the constructor listener runs if it is not
                /// null.
                /// </summary>
                private void OnFactoryReset(in byte value)
                {
                    m_pListener?.Invoke();
                }
            }
        }

        /// <summary>
        /// Three variants report whether the wireless link is up. Each re-reads the state on HID
        /// open and on every wake from the power monitor, queues reads on the MessageOwner, and
        /// sends a disconnected state when the HID closes.
        /// </summary>
        public class WirelessConnection
        {
            /// <summary>
            /// The contract RCWirelessDeviceCreateFeature subscribes through, so it can work with
            /// any of the three variants.
            /// </summary>
            public interface IWirelessConnection
            {
                void SubscribeWirelessConnectionStatus(Action<bool> action);
                void UnsubscribeWirelessConnectionStatus(Action<bool> action);
            }

            /// <summary>
            /// Tracks the last connection state in m_bConnected, so the raw callback and
            /// subscribers fire only on a transition.
            /// </summary>
            public class HIDV1 : FeatureTemplate.ReadWriteNotifyHIDV1Service<byte, WirelessConnectionStateProp, WirelessConnectionStateProp.Service, HIDV1WirelessConnectionStateProp, HIDV1WirelessConnectionStateProp.Service>, IWirelessConnection
            {
                private MessageOwner m_MessageOwner;
                private PowerFeature.SystemPowerWakupMonitor m_SystemPowerWakupMonitor;
                private SetResp<byte>? m_PUpdateCB;
                
                /// <summary>
                /// Starts false, so a first reading of disconnected is silent and a first reading
                /// of connected fires.
                /// </summary>
                private bool m_bConnected;
                /// <summary>
                /// A multicast delegate combined with += in SubscribeWirelessConnectionStatus. It
                /// stays null until the first subscriber.
                /// </summary>
                private Action<bool> m_pListener;

                public HIDV1(ServiceIPC ipc, HIDV1Device hid, MessageOwner messageOwner, PowerFeature.SystemPowerWakupMonitor monitor, SetResp<byte>? pListener = null, int hidLength = 0)
                    : base(ipc, hid, hidLength)
                {
                    m_MessageOwner = messageOwner;
                    m_SystemPowerWakupMonitor = monitor;
                    m_PUpdateCB = pListener;
                }

                /// <summary>
                /// The power wake hook is attached only after the base registers, and Unregister
                /// detaches it before the base is torn down.
                /// </summary>
                public override bool Register()
                {
                    if (!base.Register())
                    {
                        return false;
                    }

                    m_SystemPowerWakupMonitor.OnPowerWeakup += RefreshState;

                    return true;
                }

                public override void Unregister()
                {
                    m_SystemPowerWakupMonitor.OnPowerWeakup -= RefreshState;

                    base.Unregister();
                }

                /// <summary>
                /// If the base refuses the open, no read is queued. Otherwise RefreshState asks for
                /// a fresh reading instead of keeping a state from before the open.
                /// </summary>
                public override bool OnHIDOpened()
                {
                    if (!base.OnHIDOpened())
                    {
                        return false;
                    }

                    RefreshState();

                    return true;
                }

                /// <summary>
                /// Feeds 0 through the HID change path before the base closes, the value a
                /// disconnected reading would carry.
                /// </summary>
                public override void OnHIDClosed()
                {
                    this.OnHIDPropertyChanged(0);

                    base.OnHIDClosed();
                }

                /// <summary>
                /// External Refresh calls do nothing; reads happen only through RefreshState.
                /// </summary>
                public override void Refresh() { }

                /// <summary>
                /// A delegate made from base.Refresh is bound to the base implementation, not
                /// virtually, so the queued call performs the real read instead of reaching the
                /// empty override above.
                /// </summary>
                private void RefreshState()
                {
                    this.m_MessageOwner.AsyncExecute(base.Refresh);
                }

                /// <summary>
                /// The byte is turned into a bool with BYTE.Convert. Example: readings 1, 1, 0
                /// starting from false fire on the first 1, ignore the second 1, and fire again on
                /// 0. The raw callback receives the byte and subscribers receive the bool.
                /// </summary>
                protected override void OnPropertyChanged(in byte value)
                {
                    bool bConnected = BYTE.Convert(value);
                    if (m_bConnected != bConnected)
                    {
                        m_bConnected = bConnected;
                        m_PUpdateCB?.Invoke(in value);
                        m_pListener?.Invoke(bConnected);;
                    }
                }

                /// <summary>
                /// Returns the cached state, which is false until the first reading that converts
                /// to true.
                /// </summary>
                public bool IsConnected() { return this.m_bConnected; }

                public void SubscribeWirelessConnectionStatus(Action<bool> action)
                {
                    m_pListener += action;
                }

                public void UnsubscribeWirelessConnectionStatus(Action<bool> action)
                {
                    m_pListener -= action;
                }
            }

            /// <summary>
            /// Reads the HIDV2 mic availability property and treats it as the connection state,
            /// using the same transition filter as HIDV1.
            /// </summary>
            public class HIDV2 : FeatureTemplate.ReadNotifyHIDV2MicNotifycationService<byte, HIDV2MicAvailabilityProp, HIDV2MicAvailabilityProp.Service>, IWirelessConnection
            {
                private MessageOwner m_MessageOwner;
                private PowerFeature.SystemPowerWakupMonitor m_SystemPowerWakupMonitor;
                private SetResp<byte>? m_PUpdateCB;

                private Action<bool> m_pListener;
                private bool m_bConnected;

                public HIDV2(ServiceIPC ipc, HIDV2Device hid, MessageOwner messageOwner, PowerFeature.SystemPowerWakupMonitor monitor, SetResp<byte>? pListener = null)
                    : base(ipc, hid)
                {
                    m_MessageOwner = messageOwner;
                    m_SystemPowerWakupMonitor = monitor;
                    m_PUpdateCB = pListener;
                }

                public override bool Register()
                {
                    if (!base.Register())
                    {
                        return false;
                    }

                    m_SystemPowerWakupMonitor.OnPowerWeakup += RefreshState;

                    return true;
                }

                public override void Unregister()
                {
                    m_SystemPowerWakupMonitor.OnPowerWeakup -= RefreshState;

                    base.Unregister();
                }

                public override bool OnHIDOpened()
                {
                    if (!base.OnHIDOpened())
                    {
                        return false;
                    }

                    RefreshState();

                    return true;
                }

                /// <summary>
                /// Sends 0 and false only if the cached state was connected, then clears the cache.
                /// Closing while already disconnected is silent. This variant does not go through
                /// the property change path.
                /// </summary>
                public override void OnHIDClosed()
                {
                    if (m_bConnected)
                    {
                        m_PUpdateCB?.Invoke(0);
                        m_pListener?.Invoke(false);
                    }

                    m_bConnected = false;

                    base.OnHIDClosed();
                }

                public override void Refresh() { }

                private void RefreshState()
                {
                    this.m_MessageOwner.AsyncExecute(base.Refresh);
                }

                protected override void OnPropertyChanged(in byte value)
                {
                    bool bConnected = BYTE.Convert(value);
                    if (m_bConnected != bConnected)
                    {
                        m_bConnected = bConnected;
                        m_PUpdateCB?.Invoke(in value);
                        m_pListener?.Invoke(bConnected); ;
                    }
                }

                public void SubscribeWirelessConnectionStatus(Action<bool> action)
                {
                    m_pListener += action;
                }

                public void UnsubscribeWirelessConnectionStatus(Action<bool> action)
                {
                    m_pListener -= action;
                }
            }

            /// <summary>
            /// Reports connection from a status record. There is no cache, so every change reaches
            /// subscribers with IsConnected(), even when the value repeats.
            /// </summary>
            public class HIDV3 : FeatureTemplate.ReadonlyUnmanagedHIDV3Service<HIDV3_CONNECTION_STATUS, HIDV3HeadphoneAndDongleConnectionStatusProp, HIDV3HeadphoneAndDongleConnectionStatusProp.Service>, IWirelessConnection
            {
                private MessageOwner m_MessageOwner;
                private PowerFeature.SystemPowerWakupMonitor m_SystemPowerWakupMonitor;

                private Action<bool> m_pListener;

                /// <summary>
                /// The listener is wrapped in a one-element collection only when it is given;
                /// otherwise null goes to the base.
                /// </summary>
                public HIDV3(ServiceIPC ipc, HIDV3Device hid, MessageOwner messageOwner, PowerFeature.SystemPowerWakupMonitor systemPowerWakupMonitor,
                    SetResp<HIDV3_CONNECTION_STATUS> pListener = null)
                    : base(ipc, hid, pListener == null ? null : [pListener])
                {
                    m_MessageOwner = messageOwner;
                    m_SystemPowerWakupMonitor = systemPowerWakupMonitor;
                }

                public override bool Register()
                {
                    if (!base.Register())
                    {
                        return false;
                    }

                    m_SystemPowerWakupMonitor.OnPowerWeakup += RefreshState;

                    return true;
                }

                public override void Unregister()
                {
                    m_SystemPowerWakupMonitor.OnPowerWeakup -= RefreshState;

                    base.Unregister();
                }

                public override bool OnHIDOpened()
                {
                    if (!base.OnHIDOpened())
                    {
                        return false;
                    }

                    RefreshState();

                    return true;
                }

                /// <summary>
                /// Builds a record with Info 0, publishes it, and then runs the change path
                /// directly, so subscribers see the result of IsConnected() on it before the base
                /// closes.
                /// </summary>
                public override void OnHIDClosed()
                {
                    var value = new HIDV3_CONNECTION_STATUS() { Info = 0x0 };
                    m_PropertyService.Notify(value);
                    OnHIDPropertyChanged(value);

                    base.OnHIDClosed();
                }

                /// <summary>
                /// Base handling first, then subscribers. No comparison with the previous value is
                /// made here.
                /// </summary>
                protected override void OnHIDPropertyChanged(in HIDV3_CONNECTION_STATUS value)
                {
                    base.OnHIDPropertyChanged(value);
                    m_pListener?.Invoke(value.IsConnected());
                }

                public override void Refresh() { }

                /// <summary>
                /// Public here, so code outside the class can also queue a re-read through the
                /// owner.
                /// </summary>
                public void RefreshState()
                {
                    this.m_MessageOwner.AsyncExecute(base.Refresh);
                }

                public void SubscribeWirelessConnectionStatus(Action<bool> action)
                {
                    m_pListener += action;
                }

                public void UnsubscribeWirelessConnectionStatus(Action<bool> action)
                {
                    m_pListener -= action;
                }
            }
        }

        /// <summary>
        /// Sends a fixed host notification value to an HIDV1 device on demand, guarded by a
        /// readiness callback.
        /// </summary>
        public class HostApplicationNotify
        {
            public delegate bool IsHIDDeviceReady();

            public class HIDV1 : IHIDFeature, IProductFeature
            {
                private ServiceIPC m_IPC;
                private HIDV1Device m_HID;
                private IsHIDDeviceReady m_CBHidDeviceReady;
                private HostApplicationNotification m_value;
                private readonly HostApplicationNotificationProp.Service m_HostApplicationNotificationProp;

                /// <summary>
                /// The value sent defaults to FIRMWARE_UPGRADE_SUCCESS unless the caller gives
                /// another. The readiness callback is stored without a null check.
                /// </summary>
                public HIDV1(ServiceIPC ipc, HIDV1Device hid, IsHIDDeviceReady isHIDDeviceReady, HostApplicationNotification value = HostApplicationNotification.FIRMWARE_UPGRADE_SUCCESS)
                {
                    m_IPC = ipc;
                    m_HID = hid;
                    m_CBHidDeviceReady = isHIDDeviceReady;
                    m_value = value;

                    m_HostApplicationNotificationProp = new HostApplicationNotificationProp.Service();
                }

                public bool Register()
                {
                    m_HostApplicationNotificationProp.Register(m_IPC, m_HID);
                    return true;
                }
                public void Unregister()
                {
                    m_HostApplicationNotificationProp.Unregister(m_IPC);
                }

                public bool OnHIDOpened()
                {
                    m_HostApplicationNotificationProp.Enable();
                    return true;
                }
                public void OnHIDClosed()
                {
                    m_HostApplicationNotificationProp.Disable();
                }

                public void Refresh() { }

                /// <summary>
                /// Returns false without sending when the callback reports the device is not ready.
                /// Otherwise it wraps the configured value in a HOST_APPLICATION_NOTIFICATION,
                /// sends it, and returns true. The callback must be non-null or this call throws.
                /// </summary>
                public bool TryNotify()
                {
                    if (!m_CBHidDeviceReady())
                    {
                        return false;
                    }

                    var data = new HOST_APPLICATION_NOTIFICATION() { eValue = m_value };
                    m_HostApplicationNotificationProp.Notify(in data);
                    return true;
                }
            }
        }

        /// <summary>
        /// Holds paired identify info over IPC with no HID binding. The default is a
        /// zero-initialized record unless the caller supplies one.
        /// </summary>
        public class PairdIdentify : FeatureTemplate.ReadManagedService<PAIRED_IDENTIFY_INFO, PairedInfoNotifyProp, PairedInfoNotifyProp.Service>
        {
            public PairdIdentify(ServiceIPC ipc, in PAIRED_IDENTIFY_INFO defautValue = new PAIRED_IDENTIFY_INFO())
                :base(ipc, defautValue)
            { }
        }

        /// <summary>
        /// A local read-only dongle state property that re-runs its service's Execute on every
        /// power wake.
        /// </summary>
        public class DongleState
        {
            public class HIDV3 : FeatureTemplate.ReadonlyLocalHIDV3<HIDV3_DONGLE_STATE, HIDV3DongleStateProp, HIDV3DongleStateProp.Service>
            {
                private PowerFeature.SystemPowerWakupMonitor m_SystemPowerWakupMonitor;

                public HIDV3(HIDV3Device hid, PowerFeature.SystemPowerWakupMonitor monotor, SetResp<HIDV3_DONGLE_STATE>? pListener = null)
                    : base(hid, pListener)
                {
                    m_SystemPowerWakupMonitor = monotor;
                }

                public override bool Register()
                {
                    if(!base.Register())
                    {
                        return false;
                    }

                    // A method group on the same service instance makes an equal delegate, so the
                    // -= in Unregister removes exactly this subscription.
                    m_SystemPowerWakupMonitor.OnPowerWeakup += m_PropertyService.Execute;
                    return true;
                }

                public override void Unregister()
                {
                    m_SystemPowerWakupMonitor.OnPowerWeakup -= m_PropertyService.Execute;
                    base.Unregister();
                }
            }
        }

        /// <summary>
        /// Publishes a bool capability flag over IPC without any HID device. The owner pushes the
        /// value through Notify after Register.
        /// </summary>
        public class SupportFeature<_Property, _PropertyService> : IFeature
            where _Property : ClientBufferRPropUnmanaged<bool, _Property>
            where _PropertyService : ClientBufferRPropUnmanaged<bool, _Property>.BaseService, new()
        {
            private ServiceIPC m_IPC;
            protected readonly _PropertyService m_PropertyService;

            public SupportFeature(ServiceIPC ipc)
            {
                m_IPC = ipc;
                m_PropertyService = new _PropertyService();
            }

            public bool Register()
            {
                // Registers with no HID device (null) and the flag true.
                m_PropertyService.Register(m_IPC, null, true);
                return true;
            }
            public void Unregister()
            {
                m_PropertyService.Unregister(m_IPC);
            }

            public void Notify(bool bSupport)
            {
                m_PropertyService.Notify(in bSupport);
            }
        }

        /// <summary>
        /// The gesture support flag.
        /// </summary>
        public class SupportGesture : SupportFeature<SupportGestureProp, SupportGestureProp.Service>
        {
            public SupportGesture(ServiceIPC ipc)
                :base(ipc)
            { }
        }

        /// <summary>
        /// The render equalizer support flag, published on SupportEqualizerProp.
        /// </summary>
        public class SupportRenderEqualizer : SupportFeature<SupportEqualizerProp, SupportEqualizerProp.Service>
        {
            public SupportRenderEqualizer(ServiceIPC ipc)
                : base(ipc)
            { }
        }

        /// <summary>
        /// Pairs an IPC property with an HIDV1 property for find-my-device, with length 0 and an
        /// optional listener.
        /// </summary>
        public class FindMyDevice
        {
            public class HIDV1 : FeatureTemplate.ReadWriteNotifyHIDV1Service<FIND_MY_DEVICE, FindMyDeviceProp, FindMyDeviceProp.Service, HIDV1FindMyDeviceProp, HIDV1FindMyDeviceProp.Service>
            {
                public HIDV1(ServiceIPC ipc, HIDV1Device hid, SetResp<FIND_MY_DEVICE>? pListener = null)
                    : base(ipc, hid, 0, null, pListener)
                { }
            }
        }

        /// <summary>
        /// Profile-backed LED brightness. Profile start builds the DeviceInformation lighting
        /// values, and remote edits flow back through the profile property to the device service.
        /// </summary>
        public class Brightness
        {
            public class HIDV2 : FeatureTemplate.ReadWriteNotifyProfileHIDV2DeviceInfoService<HIDV2_LED_BRIGHTNESS, HIDV2BrightnessProf, HIDV2LedBrightnessProp, HIDV2LedBrightnessProp.Service>
            {
                private RCDevice m_Device;

                public HIDV2(ServiceIPC ipc, HIDV2Device hid, IProfile profile, MessageOwner messageOwner, RCDevice rcDevice)
                    : base(profile, messageOwner, ipc, hid)
                {
                    m_Device = rcDevice;
                }

                /// <summary>
                /// An existing LightingInfo container is reused, but Status and Brightness are
                /// always replaced with new value objects seeded from the profile. Status carries
                /// eState as a byte, Brightness the level.
                /// </summary>
                public override void OnProfileStarted()
                {
                    base.OnProfileStarted();

                    var info = m_Device.DeviceInformation;
                    if (info.LightingInfo == null)
                    {
                        info.LightingInfo = new RCDevice.DeviceInfo.Lighting();
                    }
                    m_Device.DeviceInformation.LightingInfo.Status = new RCDevice.DeviceInfo.IntValue(m_Device.GetMessageOwner())
                    {
                        Value = Convert.ToByte(m_ProfileProperty.Get().eState),
                        OnLocalValueChanged = m_Device.OnLocalActiveLightingStatusChanged,
                        OnRemoteValueChanged = OnRCLightingStatusChanged
                    };

                    m_Device.DeviceInformation.LightingInfo.Brightness = new RCDevice.DeviceInfo.IntValue(m_Device.GetMessageOwner())
                    {
                        Value = Convert.ToByte(m_ProfileProperty.Get().BrightNessLevel),
                        OnLocalValueChanged = m_Device.OnLocalBirghtnessChanged,
                        OnRemoteValueChanged = OnRCLightingBrightnessChanged
                    };
                }

                /// <summary>
                /// The whole LightingInfo is destroyed and dropped before the base stops the
                /// profile.
                /// </summary>
                public override void OnProfileStopped()
                {
                    m_Device.DeviceInformation.LightingInfo?.Destroy();
                    m_Device.DeviceInformation.LightingInfo = null;

                    base.OnProfileStopped();
                }

                /// <summary>
                /// Local updates use null-conditionals because LightingInfo exists only between
                /// profile start and stop.
                /// </summary>
                protected override void OnPropertyChanged(in HIDV2_LED_BRIGHTNESS value)
                {
                    base.OnPropertyChanged(in value);
                    m_Device.DeviceInformation.LightingInfo?.Status?.LocalValueChanged((byte)value.eState);
                    m_Device.DeviceInformation.LightingInfo?.Brightness?.LocalValueChanged(value.BrightNessLevel);
                }

                /// <summary>
                /// Read-modify-write on the profile value. The int is truncated to a byte before
                /// the enum cast, so 257 becomes 1. The stored value is then published through the
                /// property service.
                /// </summary>
                private void OnRCLightingStatusChanged(in int value)
                {
                    var status = m_ProfileProperty.Get();
                    status.eState = (HIDV2OpenStatus)(byte)value;
                    m_ProfileProperty.Set(in status);

                    m_PropertyService.Notify(m_ProfileProperty.Get());
                }

                /// <summary>
                /// Convert.ToByte throws OverflowException outside 0 to 255; for example, 300
                /// throws, whereas the (byte) cast in the status handler would give 44.
                /// </summary>
                private void OnRCLightingBrightnessChanged(in int value)
                {
                    var brightness = m_ProfileProperty.Get();
                    brightness.BrightNessLevel = Convert.ToByte(value);
                    m_ProfileProperty.Set(in brightness);

                    m_PropertyService.Notify(m_ProfileProperty.Get());
                }
            }
        }

        /// <summary>
        /// Converts between the device's on/off plus 0-to-100 level and an integer from 0 to 3 used
        /// by DeviceInformation.
        /// </summary>
        public class NoiseSuppression
        {
            /// <summary>
            /// OFF (state 0) gives 0. Otherwise the level is bucketed: 0 to 33 gives 1, 34 to 66
            /// gives 2, 67 to 100 gives 3, and anything above 100 gives 0. For example, ON with
            /// level 50 gives 2, and ON with level 101 gives 0.
            /// </summary>
            public static int NoiseCancelingConvert(in HIDV2_NOISE_SUPPRESSION_STATUS value)
            {
                if ((byte)value.eState == 0)
                {
                    return 0;
                }

                if (value.Level <= 33)
                {
                    return 1;
                }
                if (value.Level <= 66)
                {
                    return 2;
                }
                if (value.Level <= 100)
                {
                    return 3;
                }

                return 0;
            }

            /// <summary>
            /// 0 gives OFF with level 0. 1, 2 and 3 give ON with 33, 66 and 100, which convert back
            /// to 1, 2 and 3. Any other int, such as 5, gives ON with level 0, which the other
            /// overload turns into 1.
            /// </summary>
            public static HIDV2_NOISE_SUPPRESSION_STATUS NoiseCancelingConvert(int value)
            {
                return new HIDV2_NOISE_SUPPRESSION_STATUS()
                {
                    eState = value == 0 ? HIDV2OpenStatus.OFF : HIDV2OpenStatus.ON,
                    Level = value == 1 ? (byte)33 : (value == 2 ? (byte)66 : (value == 3 ? (byte)100 : (byte)0)),
                };
            }

            /// <summary>
            /// Profile-backed noise suppression that exposes the 0-to-3 value as
            /// MicrophoneInfo.NoiseCancelling.
            /// </summary>
            public class HIDV2 : FeatureTemplate.ReadWriteNotifyProfileHIDV2DeviceInfoService<HIDV2_NOISE_SUPPRESSION_STATUS, HIDV2NoiseSuppressionStatusProf, HIDV2NoiseSuppressionStatusProp, HIDV2NoiseSuppressionStatusProp.Service>
            {
                private RCDevice m_Device;

                public HIDV2(ServiceIPC ipc, HIDV2Device hid, IProfile profile, MessageOwner messageOwner, RCDevice rcDevice)
                    : base(profile, messageOwner, ipc, hid)
                {
                    m_Device = rcDevice;
                }

                /// <summary>
                /// Reuses any existing MicrophoneInfo but always installs a new NoiseCancelling
                /// value, seeded by converting the stored profile value.
                /// </summary>
                public override void OnProfileStarted()
                {
                    base.OnProfileStarted();

                    var info = m_Device.DeviceInformation;
                    if(info.MicrophoneInfo == null)
                    {
                        info.MicrophoneInfo = new RCDevice.DeviceInfo.Microphone();
                    }

                    RCDevice.DeviceInfo.Microphone microphone = m_Device.DeviceInformation.MicrophoneInfo;
                    var deviceValue = new RCDevice.DeviceInfo.IntValue(m_Device.GetMessageOwner());
                    deviceValue.Value = MiscFeature.NoiseSuppression.NoiseCancelingConvert(m_ProfileProperty.Get());
                    deviceValue.OnRemoteValueChanged = OnRCNoiseCancellingChanged;
                    deviceValue.OnLocalValueChanged = m_Device.OnLocalNoiseCancellingChanged;
                    microphone.NoiseCancelling = deviceValue;
                }

                /// <summary>
                /// MicrophoneInfo is destroyed and set to null before the base stops.
                /// </summary>
                public override void OnProfileStopped()
                {
                    m_Device.DeviceInformation.MicrophoneInfo?.Destroy();
                    m_Device.DeviceInformation.MicrophoneInfo = null;

                    base.OnProfileStopped();
                }

                /// <summary>
                /// Each device change is converted to 0 to 3 and passed on only if MicrophoneInfo
                /// and NoiseCancelling exist.
                /// </summary>
                protected override void OnPropertyChanged(in HIDV2_NOISE_SUPPRESSION_STATUS value)
                {
                    base.OnPropertyChanged(in value);

                    m_Device.DeviceInformation.MicrophoneInfo?.NoiseCancelling?.LocalValueChanged(MiscFeature.NoiseSuppression.NoiseCancelingConvert(in value));
                }

                /// <summary>
                /// A remote value of 0 to 3 becomes the device record, is stored in the profile,
                /// and the stored result is published.
                /// </summary>
                private void OnRCNoiseCancellingChanged(in int value)
                {
                    m_ProfileProperty.Set(MiscFeature.NoiseSuppression.NoiseCancelingConvert(value));
                    m_PropertyService.Notify(m_ProfileProperty.Get());
                }
            }
        }

        #region System Device Info
        /// <summary>
        /// Registers the device with RCManager when the product is ready and unregisters it when it
        /// is not, filling and clearing three DeviceInformation entries around those calls.
        /// </summary>
        public class RCDeviceCreateFeature : IProductFeature
        {
            private RCManager m_DeviceManager;
            private RCDevice m_Device;
            private PRODUCT_INFO m_ProductInfo;

            public RCDeviceCreateFeature(RCManager rcDeviceManager, RCDevice rcDevice, PRODUCT_INFO productInfo)
            {
                m_DeviceManager = rcDeviceManager;
                m_Device = rcDevice;
                m_ProductInfo = productInfo;
            }

            public bool Register()
            {
                return true;
            }
            public void Unregister()
            {
            }

            public void OnProductReady()
            {
                // Each ??= keeps a value object that already exists and creates one otherwise; the
                // Value itself is always overwritten.
                m_Device.DeviceInformation.ConnectType ??= new RCDevice.DeviceInfo.IntValue(m_Device.GetMessageOwner());
                m_Device.DeviceInformation.ConnectType.Value = (byte)MiscFeature.GetConnectType(in m_ProductInfo.eConnectType);

                m_Device.DeviceInformation.FriendlyName ??= new RCDevice.DeviceInfo.StringValue(m_Device.GetMessageOwner());
                m_Device.DeviceInformation.FriendlyName.Value = QECommon.ProductID.GetProductDisplayName(new VID_PID(m_ProductInfo.VendorID, m_ProductInfo.ProductID));

                m_Device.DeviceInformation.UUID ??= new RCDevice.DeviceInfo.StringValue(m_Device.GetMessageOwner());
                m_Device.DeviceInformation.UUID.Value = m_ProductInfo.DeviceSerialNumber;

                // Registration comes last, so the manager sees ConnectType, FriendlyName and UUID
                // already filled.
                m_DeviceManager.Register(m_Device);
            }
            public void OnProductNotReady()
            {
                // Unregistering comes first, so the manager drops the device before its value
                // objects are destroyed.
                m_DeviceManager.Unregister(m_Device);

                m_Device.DeviceInformation.UUID?.Destroy();
                m_Device.DeviceInformation.UUID = null;
                m_Device.DeviceInformation.FriendlyName?.Destroy();
                m_Device.DeviceInformation.FriendlyName = null;
                m_Device.DeviceInformation.ConnectType?.Destroy();
                m_Device.DeviceInformation.ConnectType = null;
            }
        }

        /// <summary>
        /// Registers the device only while both the product is ready and the wireless link reports
        /// connected. Either condition going false unregisters it.
        /// </summary>
        public class RCWirelessDeviceCreateFeature : IHIDFeature, IProductFeature
        {
            private RCManager m_DeviceManager;
            private RCDevice m_Device;
            private PRODUCT_INFO m_ProductInfo;
            private MiscFeature.WirelessConnection.IWirelessConnection m_WirelessConnection;
            private bool m_bWirelessConnected;
            private bool m_bProductReady;

            public RCWirelessDeviceCreateFeature(RCManager rcDeviceManager, RCDevice rcDevice, PRODUCT_INFO productInfo, MiscFeature.WirelessConnection.IWirelessConnection connectionListener)
            {
                m_DeviceManager = rcDeviceManager;
                m_Device = rcDevice;
                m_ProductInfo = productInfo;
                m_WirelessConnection = connectionListener;
            }

            /// <summary>
            /// Subscribes to any IWirelessConnection variant. Unregister removes the same method
            /// group, which compares equal.
            /// </summary>
            public bool Register()
            {
                m_WirelessConnection.SubscribeWirelessConnectionStatus(OnWirelessStatusChanged);
                return true;
            }
            public void Unregister()
            {
                m_WirelessConnection.UnsubscribeWirelessConnectionStatus(OnWirelessStatusChanged);
            }

            public bool OnHIDOpened()
            {
                return true;
            }
            /// <summary>
            /// A closed HID counts as disconnected. The device is unregistered but its information
            /// values stay in place, and m_bProductReady is unchanged.
            /// </summary>
            public void OnHIDClosed()
            {
                m_bWirelessConnected = false;
                RefreshRCDeviceStatus();
            }

            public void Refresh() { }

            public void OnProductReady()
            {
                m_Device.DeviceInformation.ConnectType ??= new RCDevice.DeviceInfo.IntValue(m_Device.GetMessageOwner());
                m_Device.DeviceInformation.ConnectType.Value = (byte)MiscFeature.GetConnectType(in m_ProductInfo.eConnectType);

                m_Device.DeviceInformation.FriendlyName ??= new RCDevice.DeviceInfo.StringValue(m_Device.GetMessageOwner());
                m_Device.DeviceInformation.FriendlyName.Value = QECommon.ProductID.GetProductDisplayName(new VID_PID(m_ProductInfo.VendorID, m_ProductInfo.ProductID));

                m_Device.DeviceInformation.UUID ??= new RCDevice.DeviceInfo.StringValue(m_Device.GetMessageOwner());
                m_Device.DeviceInformation.UUID.Value = m_ProductInfo.DeviceSerialNumber;

                // The flag is set only after the information is filled, so a registration
                // triggered here sees complete values.
                m_bProductReady = true;
                RefreshRCDeviceStatus();
            }

            /// <summary>
            /// The flag clears and the device is unregistered before its value objects are
            /// destroyed.
            /// </summary>
            public void OnProductNotReady()
            {
                m_bProductReady = false;
                RefreshRCDeviceStatus();

                m_Device.DeviceInformation.UUID?.Destroy();
                m_Device.DeviceInformation.UUID = null;
                m_Device.DeviceInformation.FriendlyName?.Destroy();
                m_Device.DeviceInformation.FriendlyName = null;
                m_Device.DeviceInformation.ConnectType?.Destroy();
                m_Device.DeviceInformation.ConnectType = null;
            }

            private void OnWirelessStatusChanged(bool bConnect)
            {
                m_bWirelessConnected = bConnect;
                RefreshRCDeviceStatus();
            }

            /// <summary>
            /// Example: product ready, then wireless true, registers the device. A second true
            /// finds its UID through Exist and skips a duplicate Register. Any false, such as a HID
            /// close, calls Unregister, which also runs when the device was never registered.
            /// </summary>
            private void RefreshRCDeviceStatus()
            {
                if (m_bWirelessConnected && m_bProductReady)
                {
                    if (!m_DeviceManager.Exist(m_Device.DeviceInformation.UID))
                    {
                        m_DeviceManager.Register(m_Device);
                    }
                }
                else
                {
                    m_DeviceManager.Unregister(m_Device);
                }
            }
        }

        /// <summary>
        /// Publishes an aux device on an explicit Activate, with no HID involvement, and removes it
        /// on Deactivate.
        /// </summary>
        public class RCDeviceCreateAndActivateFeature : IFeature
        {
            private RCManager m_DeviceManager;
            private RCDevice m_Device;

            public RCDeviceCreateAndActivateFeature(RCManager rcDeviceManager, RCDevice rcDevice)
            {
                m_DeviceManager = rcDeviceManager;
                m_Device = rcDevice;
            }

            public bool Register()
            {
                return true;
            }
            public void Unregister()
            {
            }

            public void Activate(RCCategoryID categoryID, in AUX_BIND auxDevice)
            {
                m_Device.DeviceInformation.Color ??= new RCDevice.DeviceInfo.IntValue(m_Device.GetMessageOwner());
                // The aux color id goes through GetAuxDevieColorID, so an unknown id shows as
                // BLACK.
                m_Device.DeviceInformation.Color.Value = (byte)MiscFeature.GetAuxDevieColorID(auxDevice.Color);
                m_Device.DeviceInformation.Color.OnLocalValueChanged = m_Device.OnLocalColorChanged;

                m_Device.DeviceInformation.ConnectType ??= new RCDevice.DeviceInfo.IntValue(m_Device.GetMessageOwner());
                // Written as a fixed 4 rather than through GetConnectType.
                m_Device.DeviceInformation.ConnectType.Value = 4;

                m_Device.DeviceInformation.FriendlyName ??= new RCDevice.DeviceInfo.StringValue(m_Device.GetMessageOwner());
                // Unknown aux types get the generic name, and local renames reach
                // OnLocalFriendlyNameChanged.
                m_Device.DeviceInformation.FriendlyName.Value = MiscFeature.GetDeviceDisplayName(in auxDevice.Type);
                m_Device.DeviceInformation.FriendlyName.OnLocalValueChanged = m_Device.OnLocalFriendlyNameChanged;

                // A plain field rather than a value object, so Deactivate leaves it as it was.
                m_Device.DeviceInformation.CategoryID = (long)categoryID;

                m_DeviceManager.Register(m_Device);
            }
            /// <summary>
            /// Unregisters before destroying FriendlyName, ConnectType and Color, in reverse order
            /// of their creation in Activate.
            /// </summary>
            public void Deactivate()
            {
                m_DeviceManager.Unregister(m_Device);

                m_Device.DeviceInformation.FriendlyName?.Destroy();
                m_Device.DeviceInformation.FriendlyName = null;
                m_Device.DeviceInformation.ConnectType?.Destroy();
                m_Device.DeviceInformation.ConnectType = null;
                m_Device.DeviceInformation.Color?.Destroy();
                m_Device.DeviceInformation.Color = null;
            }
        }
        #endregion
    }
}
