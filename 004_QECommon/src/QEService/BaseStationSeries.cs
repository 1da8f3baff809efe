/*
 * Defines base-station products that register firmware-update bindings with the product manager
 * and, once a device is created, assemble a fixed set of features over its IPC, HID and profile
 * channels. ProductBaseStation binds one name to one hardware ID. The Q950 and Q950X variants also
 * bind a proxy name to the same ID and create a Q950Series proxy product, which can report
 * paired-headset state back through IProxyProductListener. The HID variants register their own ID
 * but set their products up with the matching base station's product ID, and they do not expect a
 * proxy. Wireless connection changes flow from the base class into the OSC control feature and, in
 * the Q950 series, into paired-identity notifications.
 */
namespace QEService;

using QECommon;
using QECommon.FOTA;
using QEDebug;

using CommonFeature = QECommon.Feature;
using MiscFeature = QEService.Feature.MiscFeature;
using Lighting = QEService.Feature.HIDV3LightingFeatureV2;

internal class BaseStationSeries
{
    /// <summary>
    /// Holds the product name and ID that are used both to bind and to unbind firmware-update
    /// metadata; subclasses override NewProduct to create the per-device Product.
    /// </summary>
    public abstract class ProductBaseStation : ProxyProduct.WirelessConnectionStateProxy
    {
        private readonly string m_ProductName;
        private readonly ushort m_ProductID;

        protected ProductBaseStation(ProductManager manager, string productName, ushort productID) : base(manager, productID)
        {
            m_ProductName = productName;
            m_ProductID = productID;
        }

        public override void OnRegister()
        {
            // Binds the name to hardware ID (0xECB, product ID) as a wired-USB chip with one chip
            // config at 100 percent and BASE_STATION upgrade components; Q950 and Q950X bind a
            // second, proxy entry for the same ID on top of this.
            m_Manager.BindProduct(m_ProductName, new()
            {
                HardwareIDList = [new(0xECB, m_ProductID)],
                ChipGroupType = ChipGroupType.CHIP_WIRED_USB,
                eProcessorType = ProcessorType.PROCESSOR_NEW,
                EncodeType = BinaryEncodeType.ENCODE_NONE,
                ExpectedFinishState = FOTAState.FOTA_FINISHED,
                ExpectedDFUFinishState = FOTAState.FOTA_FINISHED,
                ChipConfigs = [
                    new CHIP_CONFIG()
                    {
                        Percent = 100
                    }
                ],
                UpgradeComponentsType = OTAUpgradeComponentsType.BASE_STATION
            });
        }

        public override void OnUnregister()
        {
            // Passes the same name, vendor 0xECB and product ID pair that OnRegister bound.
            m_Manager.UnbindProduct(m_ProductName, 0xECB, m_ProductID);
        }


        /// <summary>
        /// Per-device instance created by NewProduct; it implements IProxyProductListener so a
        /// proxy product can push paired-device online and battery state into it.
        /// </summary>
        protected abstract class Product :
            ProxyProduct.WirelessConnectionStateProxy.Product,
                IProxyProductListener
        {
            private readonly CommonFeature.OSCProductFeature.Service m_OSCProductFreature;
            protected readonly CommonFeature.OSCControlFeature.Service m_OSCControlFreature;
            private readonly Lighting.Service m_HIDV3LightingFeature;
            private readonly Feature.BSControlManager m_BSControlManager;
            private readonly Feature.HIDV3BaseStationControlFeature m_HidBSControlFeature;
            private readonly FRBSSoftwareProviderFeature m_BSSoftwareProviderFeature;
            /// <summary>
            /// Accumulates the paired product's online, charging and battery fields across separate
            /// callbacks; each callback updates only its own fields and then sends the whole
            /// record, so fields not yet reported keep their default values.
            /// </summary>
            private PAIRED_PRODUCT_INFO m_PairedProductInfo;

            public Product(USB_PRODUCT_BASE_INFO baseInfo) : base(baseInfo)
            {
                m_OSCProductFreature = new(m_IPC, m_Profile, m_MessageOwner);
                m_OSCControlFreature = new(m_IPC);
                m_HIDV3LightingFeature = new(m_IPC, m_HID, m_Profile, m_MessageOwner, LightDefaultPresets.BASE_STATION_DEFAULT_LIGHTING_PRESETS, LightDefaultPresets.BASE_STATION_DEFAULT_EFFECTS);
                // The control manager takes m_OSCControlFreature, so that feature has to be built
                // first.
                m_BSControlManager = new(
                    baseInfo.Service.CrossControlManager,
                    m_IPC,
                    m_Profile,
                    m_MessageOwner,
                    m_OSCControlFreature,
                    baseInfo.ProductType);
                // The HID control feature forwards device actions to the manager through OnAction,
                // and SetHIDAction below gives the manager the reverse path, so both objects must
                // exist before they are linked.
                m_HidBSControlFeature = new(m_HID, m_BSControlManager.OnAction);
                m_BSSoftwareProviderFeature = new(baseInfo.Service.CrossControlManager, baseInfo.Service.MacroService);

                m_BSControlManager.SetHIDAction(m_HidBSControlFeature.SetBSOprationType);

                // All features, including the fields above, go into one list; the battery feature
                // gets a null callback, while the state and factory-reset features call back into
                // OnStateChanged and OnPreFactoryReset.
                CommonFeature.IFeature[] featureList =
                [
                    m_BSSoftwareProviderFeature,
                    new Feature.CardLayoutFeature.Service(m_IPC, m_Profile, m_MessageOwner, CardLayoutOrder.BASE_STATION_DEFAULT_CARD_LAYOUT_ORDER, CardLayoutOrderType.V2, false),
                    new MiscFeature.DongleFirmwareVersion.HIDV3(m_IPC, m_HID),
                    new MiscFeature.FullFirmwareVersion.HIDV3(m_IPC, m_HID),
                    new MiscFeature.BaseStationState(m_IPC, OnStateChanged),
                    new MiscFeature.SecondaryDeviceFactoryReset.HIDV3(m_IPC, m_HID, OnPreFactoryReset),
                    new Feature.PowerFeature.Battery.HIDV3Right(m_IPC, m_HID, null),
                    new MiscFeature.Heartbeat.HIDV3(m_IPC, m_HID),
                    m_HidBSControlFeature,
                    m_OSCProductFreature,
                    m_OSCControlFreature,
                    m_HIDV3LightingFeature,
                    m_BSControlManager
                ];
                // Registers the list with the base product; Q950SeriesBase.Product calls
                // ApplyFeatureList again afterwards to add its own feature.
                ApplyFeatureList(featureList);
            }

            /*
             * m_OSCProductFreature必须在product hid ready之后才能正常Create, 这里重载OnCreate、OnDestroy， 确保m_OSCProductFreature
             * 与product hid ready状态同步。
             */
            protected override bool OnCreate()
            {
                // Registered before base creation runs; OnDestroy removes it first, in the reverse
                // order.
                m_OSCControlFreature.RegisterOverlayHiden(m_BSControlManager.OnOverlayHide);
                return base.OnCreate();
            }
            protected override void OnDestroy()
            {
                m_OSCControlFreature.UnregisterOverlayHiden();
                // Marks the OSC product offline before base teardown, keeping it in step with HID
                // readiness as the note above requires.
                m_OSCProductFreature.ProductOffline();
                base.OnDestroy();
            }

            protected override bool OnHIDDeviceOpened()
            {
                // 触发FeatureHost.ProductReady， featurehost report device info， 需要先调用父类函数
                if (!base.OnHIDDeviceOpened())
                    return false;

                // Reached only when the base returned true; a failed open skips both the command
                // refresh and the profile-sync trigger and reports false.
                RefreshHIDCommand();
                // 重新触发一次MacroService.ProfileSyncReady， 让macro扫描按键
                m_BaseInfo.ProductManager.ProductProfileSyncReady();

                return true;
            }

            /// <summary>
            /// Called by the secondary-device factory-reset feature; it resets the OSC product and
            /// lighting state, then restores the profile's factory settings.
            /// </summary>
            private void OnPreFactoryReset()
            {
                m_OSCProductFreature.Reset();
                m_HIDV3LightingFeature.Reset();
                m_Profile.RestoreFactorySetting();
            }

            protected override void OnWirelessConnectionChanged(in HIDV3_CONNECTION_STATUS connection)
            {
                base .OnWirelessConnectionChanged(connection);
                // After the base handling, mirrors the link state into the OSC control feature.
                m_OSCControlFreature.WirelessConnected = connection.IsConnected();
            }

            /// <summary>
            /// Callback of BaseStationState: on enable the control manager becomes ready before the
            /// software provider, and on disable they are told in reverse order.
            /// </summary>
            private void OnStateChanged(in bool bEnable)
            {
                if( bEnable )
                {
                    m_BSControlManager.OnProductReady();
                    m_BSSoftwareProviderFeature.OnProductReady();
                }
                else
                {
                    m_BSSoftwareProviderFeature.OnProductNotReady();
                    m_BSControlManager.OnProductNotReady();
                }
            }

            public void OnPairedProductReady(bool bReady)
            {
                Log.Info($"OnPairedProductReady: {bReady}");
                // Converts the bool with BYTE.Convert and republishes the record with the last
                // known battery values.
                m_PairedProductInfo.IsOnline = BYTE.Convert(bReady);
                m_OSCControlFreature.OnPairedProductInfoChanged(m_PairedProductInfo);
            }

            public void OnPairedProductBatteryChanged(in HIDV3_DEVICE_BATTERY_STATUS batteryStatus)
            {
                // Stores charging flag and percentage, then republishes with the last known online
                // flag.
                m_PairedProductInfo.IsCharging = BYTE.Convert(batteryStatus.IsCharging());
                m_PairedProductInfo.BatteryPercentage = batteryStatus.BatteryPercentage();
                Log.Info($"OnBatteryChanged - IsCharging: {m_PairedProductInfo.IsCharging}, BatteryPercentage: {m_PairedProductInfo.BatteryPercentage}");
                m_OSCControlFreature.OnPairedProductInfoChanged(m_PairedProductInfo);
            }
        }
    }

    /// <summary>
    /// Shared base for the Q950 and Q950X base stations, whose products own a proxy and publish
    /// paired identity.
    /// </summary>
    public abstract class Q950SeriesBase(
            ProductManager manager,
            string productName,
            ushort productID) : ProductBaseStation(manager, productName, productID)
    {
        protected abstract class Product : ProductBaseStation.Product
        {
            /// <summary>
            /// IPC property carrying the dongle and headset device IDs; it starts as an empty
            /// PAIRED_IDENTIFY_INFO.
            /// </summary>
            private readonly MiscFeature.PairdIdentify m_PairedInfoNotifyProp;

            protected Product(USB_PRODUCT_BASE_INFO baseInfo) : base(baseInfo)
            {
                m_PairedInfoNotifyProp = new(m_IPC, new PAIRED_IDENTIFY_INFO());
                CommonFeature.IFeature[] featureList = [m_PairedInfoNotifyProp];
                // Added in a second ApplyFeatureList call, after the base constructor has
                // registered its own list.
                ApplyFeatureList(featureList);
            }

            protected override void OnWirelessConnectionChanged(in HIDV3_CONNECTION_STATUS connection)
            {
                // The base update runs first, so the OSC control flag is set even when no proxy
                // exists yet.
                base.OnWirelessConnectionChanged(connection);
                if (m_pProxyProduct == null)
                {
                    Log.Warning("ProxyProduct is null while WirelessConnectionChanged.");
                    return;
                }
                // The proxy is cast to Q950Series.Q950Product to reach its device info and
                // NotifyPairedInfo.
                Q950Series.Q950Product product = (Q950Series.Q950Product)m_pProxyProduct;
                PAIRED_IDENTIFY_INFO info = new();
                // When disconnected, both IDs keep their defaults, so a cleared identity is
                // published to the IPC property and to the proxy alike.
                if (connection.IsConnected())
                {
                    info.DongleDeviceID = GetProductInfo().DeviceID;
                    info.HeadsetDeviceID = product.GetProductInfo().DeviceID;
                }
                m_PairedInfoNotifyProp.Notify(info);
                product.NotifyPairedInfo(info);
            }
        }
    }

    /// <summary>
    /// Binds the base-station name and, in OnRegister, a second proxy name to the same hardware ID
    /// (VENDOR_ID, PRODUCT_ID).
    /// </summary>
    public class Q950(ProductManager manager) : Q950SeriesBase(manager, ProductType, PRODUCT_ID)
    {
        private const string ProductType = "Q950BaseStation";
        private const string ProxyProductType = "Q950";
        private const ushort VENDOR_ID = 0xECB;
        private const ushort PRODUCT_ID = 0x2127;

        protected override BaseProduct NewProduct(USB_PRODUCT_BASE_INFO info)
        {
            // Fills the base info with the base-station type and its own ID pair, so the created
            // product reports PRODUCT_ID 0x2127.
            info.SetData(ProductType, VENDOR_ID, PRODUCT_ID, DeviceConnectType.DONGLE, 4);
            return new Product(info);
        }
        public override void OnRegister()
        {
            base.OnRegister();
            // Second binding for the same hardware ID, as a CHIP_PROXY entry without
            // UpgradeComponentsType; base.OnRegister has already bound the base-station entry.
            m_Manager.BindProduct(ProxyProductType, new()
            {
                HardwareIDList = [new(VENDOR_ID, PRODUCT_ID)],
                ChipGroupType = ChipGroupType.CHIP_PROXY,
                eProcessorType = ProcessorType.PROCESSOR_NEW,
                EncodeType = BinaryEncodeType.ENCODE_NONE,
                ExpectedFinishState = FOTAState.FOTA_FINISHED,
                ExpectedDFUFinishState = FOTAState.FOTA_FINISHED,
                ChipConfigs = [
                    new CHIP_CONFIG()
                    {
                        Percent = 100
                    }
                ]
            });
        }
        public override void OnUnregister()
        {
            base.OnUnregister();
            // Unbinds the proxy entry after the base-station entry, in the same order as
            // registration.
            m_Manager.UnbindProduct(ProxyProductType, VENDOR_ID, PRODUCT_ID);
        }

        protected new class Product(USB_PRODUCT_BASE_INFO baseInfo) : Q950SeriesBase.Product(baseInfo)
        {
            /// <summary>
            /// Builds the proxy from the same device, service and manager, with the proxy type and
            /// the same ID pair, passing the shared OSC control feature and this product as
            /// listener for paired-device updates.
            /// </summary>
            protected override USBProduct CreateProxyProduct()
                => new Q950Series.Q950(new(m_BaseInfo.Device, m_BaseInfo.Service, m_BaseInfo.ProductManager, ProxyProductType, VENDOR_ID, PRODUCT_ID, DeviceConnectType.DONGLE, 4), m_OSCControlFreature, this);
        }
    }

    /// <summary>
    /// Same structure as Q950 with the Q950X names and product ID 0x213E; its proxy is a
    /// Q950Series.Q950X.
    /// </summary>
    public class Q950X(ProductManager manager) : Q950SeriesBase(manager, ProductType, PRODUCT_ID)
    {
        private const string ProductType = "Q950XBaseStation";
        private const string ProxyProductType = "Q950X";
        private const ushort VENDOR_ID = 0xECB;
        private const ushort PRODUCT_ID = 0x213E;

        protected override BaseProduct NewProduct(USB_PRODUCT_BASE_INFO info)
        {
            info.SetData(ProductType, VENDOR_ID, PRODUCT_ID, DeviceConnectType.DONGLE, 4);
            return new Product(info);
        }

        public override void OnRegister()
        {
            base.OnRegister();
            m_Manager.BindProduct(ProxyProductType, new()
            {
                HardwareIDList = [new(VENDOR_ID, PRODUCT_ID)],
                ChipGroupType = ChipGroupType.CHIP_PROXY,
                eProcessorType = ProcessorType.PROCESSOR_NEW,
                EncodeType = BinaryEncodeType.ENCODE_NONE,
                ExpectedFinishState = FOTAState.FOTA_FINISHED,
                ExpectedDFUFinishState = FOTAState.FOTA_FINISHED,
                ChipConfigs = [
                    new CHIP_CONFIG()
                    {
                        Percent = 100
                    }
                ]
            });
        }
        public override void OnUnregister()
        {
            base.OnUnregister();
            m_Manager.UnbindProduct(ProxyProductType, VENDOR_ID, PRODUCT_ID);
        }

        protected new class Product(USB_PRODUCT_BASE_INFO baseInfo) : Q950SeriesBase.Product(baseInfo)
        {
            protected override USBProduct CreateProxyProduct()
                => new Q950Series.Q950X(new(m_BaseInfo.Device, m_BaseInfo.Service, m_BaseInfo.ProductManager, ProxyProductType, VENDOR_ID, PRODUCT_ID, DeviceConnectType.DONGLE, 4), m_OSCControlFreature, this);
        }
    }

    /// <summary>
    /// Binds only the base-station entry, for PRODUCT_ID 0x2186, through ProductBaseStation, but
    /// its products are set up with PROXY_PRODUCT_ID, the Q950 base station's ID.
    /// </summary>
    public class Q950HID(ProductManager manager) : ProductBaseStation(manager, ProductType, PRODUCT_ID)
    {
        private const string ProductType = "Q950BaseStation";
        private const string ProxyProductType = "Q950";
        private const ushort VENDOR_ID = 0xECB;
        private const ushort PRODUCT_ID = 0x2186;
        private const ushort PROXY_PRODUCT_ID = 0x2127;

        protected override BaseProduct NewProduct(USB_PRODUCT_BASE_INFO info)
        {
            // Uses PROXY_PRODUCT_ID rather than PRODUCT_ID, and GetDeviceInfo below reports the ID
            // stored in the base info.
            info.SetData("Q950BaseStation", VENDOR_ID, PROXY_PRODUCT_ID, DeviceConnectType.DONGLE, 4);
            return new Product(info);
        }

        protected new class Product(USB_PRODUCT_BASE_INFO baseInfo) : ProductBaseStation.Product(baseInfo)
        {
            protected override USBProduct CreateProxyProduct()
            {
                // 不需要创建代理设备
                QEDebug.QE.Verify(false);
                // QE.Verify(false) marks any call as unexpected; the returned proxy is given a
                // null listener instead of this product.
                return new Q950Series.Q950(new(m_BaseInfo.Device, m_BaseInfo.Service, m_BaseInfo.ProductManager, ProxyProductType, VENDOR_ID, PROXY_PRODUCT_ID, DeviceConnectType.DONGLE, 4), m_OSCControlFreature, null);
            }
            protected override QEUSB.DEVICE_INFO GetDeviceInfo(nint hDevice)
            {
               QEUSB.DEVICE_INFO info = base.GetDeviceInfo(hDevice);
                // Replaces the product ID read from the opened device with the one held in
                // m_BaseInfo, which NewProduct passed to SetData.
                info.ProductID = m_BaseInfo.ProductID;
                return info;
            }
            protected override void OnWirelessConnectionChanged(in HIDV3_CONNECTION_STATUS connection)
            {
                // Does not call the base, so only the OSC control feature's connection flag
                // changes.
                m_OSCControlFreature.WirelessConnected = connection.IsConnected();
            }
        }
    }

    /// <summary>
    /// Q950X counterpart of Q950HID: binds PRODUCT_ID 0x2187 and sets its products up with the
    /// Q950X base station's ID 0x213E.
    /// </summary>
    public class Q950XHID(ProductManager manager) : ProductBaseStation(manager, ProductType, PRODUCT_ID)
    {
        private const string ProductType = "Q950XBaseStation";
        private const string ProxyProductType = "Q950X";
        private const ushort VENDOR_ID = 0xECB;
        private const ushort PRODUCT_ID = 0x2187;
        private const ushort PROXY_PRODUCT_ID = 0x213E;

        protected override BaseProduct NewProduct(USB_PRODUCT_BASE_INFO info)
        {
            // Uses PROXY_PRODUCT_ID, as in Q950HID.
            info.SetData("Q950XBaseStation", VENDOR_ID, PROXY_PRODUCT_ID, DeviceConnectType.DONGLE, 4);
            return new Product(info);
        }

        protected new class Product(USB_PRODUCT_BASE_INFO baseInfo) : ProductBaseStation.Product(baseInfo)
        {
            protected override USBProduct CreateProxyProduct()
            {
                // 不需要创建代理设备
                QEDebug.QE.Verify(false);
                return new Q950Series.Q950X(new(m_BaseInfo.Device, m_BaseInfo.Service, m_BaseInfo.ProductManager, ProxyProductType, VENDOR_ID, PROXY_PRODUCT_ID, DeviceConnectType.DONGLE, 4), m_OSCControlFreature, null);
            }
            protected override QEUSB.DEVICE_INFO GetDeviceInfo(nint hDevice)
            {
                QEUSB.DEVICE_INFO info = base.GetDeviceInfo(hDevice);
                // Reports the ID stored in m_BaseInfo instead of the opened device's own product
                // ID.
                info.ProductID = m_BaseInfo.ProductID;
                return info;
            }
            protected override void OnWirelessConnectionChanged(in HIDV3_CONNECTION_STATUS connection)
            {
                // Skips the base handling and only updates the OSC connection flag.
                m_OSCControlFreature.WirelessConnected = connection.IsConnected();
            }
        }
    }
}
