/*
 * Declares the per-model proxy factories built on HIDV3ProxyProduct. Each concrete class passes
 * its product id to the base factory. Its NewProduct fills the placeholder base info with a proxy
 * name, the id pair, a connect type and the value 4, then wraps it in a nested Product.
 * DongleStateProxy products add a dongle-state feature, PowerStateProxy products add a power-state
 * feature, and WirelessConnectionStateProxy products add a wireless-connection feature. Each
 * feature's callback turns its report into a bool for OnConnectionStateChanged, which creates or
 * tears down the model object returned by CreateProxyProduct. Every DongleStateProxy subclass also
 * binds a FOTA chip-group config in OnRegister, removes it in OnUnregister and reports the same
 * name from GetFOTAProductType.
 */
namespace QEService.ProxyProduct;

/// <summary>
/// Dongle proxy for product id 8589. The same id appears in the constructor, SetData, BindProduct,
/// UnbindProduct and CreateProxyProduct, so changing it means changing all five.
/// </summary>
internal class Q520 : DongleStateProxy
{
    public Q520(ProductManager manager) : base(manager, 8589)
    {
    }

    protected override USBProductFactory.BaseProduct NewProduct(USB_PRODUCT_BASE_INFO info)
    {
        // Replaces the placeholder values that USBProductFactory.OnDeviceConnected put in the base
        // info (empty name, zero ids, UNDEFINED type, 1). This happens before the Product is
        // constructed, so the Product constructor and DeviceOnline receive this proxy's identity.
        info.SetData("Q520Proxy", 3787, 8589, QECommon.DeviceConnectType.DONGLE, 4);
        // Resolves to the nested Q520.Product below, because that class hides
        // DongleStateProxy.Product with the new modifier.
        return new Product(info);
    }

    public override void OnRegister()
    {
        // Binds the chip-group config under the name Q520, keyed by the hardware id pair (3787,
        // 8589). The name must match the string from GetFOTAProductType and the UnbindProduct call
        // in OnUnregister.
        m_Manager.BindProduct("Q520", new FOTA_CHIP_GROUP_CONFIG()
        {
            HardwareIDList = [new(3787, 8589)],
            ChipGroupType = QECommon.FOTA.ChipGroupType.CHIP_PROXY,
            eProcessorType = ProcessorType.PROCESSOR_NEW,
            EncodeType = BinaryEncodeType.ENCODE_NONE,
            ExpectedFinishState = QECommon.FOTA.FOTAState.FOTA_FINISHED,
            ExpectedDFUFinishState = QECommon.FOTA.FOTAState.FOTA_FINISHED,
            ChipConfigs =
            [
                new CHIP_CONFIG()
                {
                    // The config lists a single chip entry, and that entry carries the full
                    // Percent of 100.
                    Percent = 100
                }
            ]
        });
    }

    public override void OnUnregister()
    {
        // Uses exactly the name and id pair given to BindProduct in OnRegister, so the binding
        // made there is the one removed.
        m_Manager.UnbindProduct("Q520", 3787, 8589);
    }

    /// <summary>
    /// Its base constructors have already installed the wake monitor and the dongle-state feature.
    /// This class only supplies the inner model and its FOTA type.
    /// </summary>
    protected new class Product : DongleStateProxy.Product
    {
        public Product(USB_PRODUCT_BASE_INFO baseInfo) : base(baseInfo)
        {
        }

        protected override USBProduct CreateProxyProduct()
        {
            // Runs when the dongle reports DONGLE_MODE and no inner model exists yet. The new base
            // info reuses this proxy's device handle, service and manager, but uses the name Q520
            // instead of Q520Proxy. As a result, the inner Q520Series.Q520 sees the same device
            // under the model name.
            return new QEService.Q520Series.Q520(new USB_PRODUCT_BASE_INFO(m_BaseInfo.Device, m_BaseInfo.Service, m_BaseInfo.ProductManager, "Q520", 3787, 8589, QECommon.DeviceConnectType.DONGLE, 4));
        }

        public override string GetFOTAProductType()
        {
            // Same string as the BindProduct name in OnRegister; keep the two in step.
            return "Q520";
        }
    }
}

/// <summary>
/// Same shape as Q520, with product id 8615 and the name Q520X in every place Q520 used its own
/// name.
/// </summary>
internal class Q520X : DongleStateProxy
{
    public Q520X(ProductManager manager) : base(manager, 8615)
    {
    }

    protected override USBProductFactory.BaseProduct NewProduct(USB_PRODUCT_BASE_INFO info)
    {
        // Proxy name Q520XProxy, id pair (3787, 8615), DONGLE type and 4, mirroring Q520.
        info.SetData("Q520XProxy", 3787, 8615, QECommon.DeviceConnectType.DONGLE, 4);
        return new Product(info);
    }

    public override void OnRegister()
    {
        m_Manager.BindProduct("Q520X", new FOTA_CHIP_GROUP_CONFIG()
        {
            HardwareIDList = [new(3787, 8615)],
            ChipGroupType = QECommon.FOTA.ChipGroupType.CHIP_PROXY,
            eProcessorType = ProcessorType.PROCESSOR_NEW,
            EncodeType = BinaryEncodeType.ENCODE_NONE,
            ExpectedFinishState = QECommon.FOTA.FOTAState.FOTA_FINISHED,
            ExpectedDFUFinishState = QECommon.FOTA.FOTAState.FOTA_FINISHED,
            ChipConfigs =
            [
                new CHIP_CONFIG()
                {
                    Percent = 100
                }
            ]
        });
    }

    public override void OnUnregister()
    {
        m_Manager.UnbindProduct("Q520X", 3787, 8615);
    }

    protected new class Product : DongleStateProxy.Product
    {
        public Product(USB_PRODUCT_BASE_INFO baseInfo) : base(baseInfo)
        {
        }

        protected override USBProduct CreateProxyProduct()
        {
            // The inner Q520Series.Q520X gets the name Q520X and the same id pair as the proxy.
            return new QEService.Q520Series.Q520X(new USB_PRODUCT_BASE_INFO(m_BaseInfo.Device, m_BaseInfo.Service, m_BaseInfo.ProductManager, "Q520X", 3787, 8615, QECommon.DeviceConnectType.DONGLE, 4));
        }

        public override string GetFOTAProductType()
        {
            return "Q520X";
        }
    }
}

/// <summary>
/// Power-state proxy on a USB connection for product id 8590. Unlike the dongle variants, it
/// overrides neither OnRegister, OnUnregister nor GetFOTAProductType here.
/// </summary>
internal class Q520UAC : PowerStateProxy
{
    public Q520UAC(ProductManager manager) : base(manager, 8590)
    {
    }

    protected override USBProductFactory.BaseProduct NewProduct(USB_PRODUCT_BASE_INFO info)
    {
        // USB connect type instead of DONGLE. The remaining SetData arguments follow the dongle
        // pattern.
        info.SetData("Q520UACProxy", 3787, 8590, QECommon.DeviceConnectType.USB, 4);
        return new Product(info);
    }

    protected new class Product : PowerStateProxy.Product
    {
        public Product(USB_PRODUCT_BASE_INFO baseInfo) : base(baseInfo)
        {
        }

        protected override USBProduct CreateProxyProduct()
        {
            // The inner model's base info carries the name Q520, the same name the dongle variant
            // uses. It keeps this factory's own id 8590 and the USB type.
            return new QEService.Q520Series.Q520UAC(new USB_PRODUCT_BASE_INFO(m_BaseInfo.Device, m_BaseInfo.Service, m_BaseInfo.ProductManager, "Q520", 3787, 8590, QECommon.DeviceConnectType.USB, 4));
        }
    }
}

/// <summary>
/// Power-state counterpart of Q520X with product id 8617.
/// </summary>
internal class Q520XUAC : PowerStateProxy
{
    public Q520XUAC(ProductManager manager) : base(manager, 8617)
    {
    }

    protected override USBProductFactory.BaseProduct NewProduct(USB_PRODUCT_BASE_INFO info)
    {
        info.SetData("Q520XUACProxy", 3787, 8617, QECommon.DeviceConnectType.USB, 4);
        return new Product(info);
    }

    protected new class Product : PowerStateProxy.Product
    {
        public Product(USB_PRODUCT_BASE_INFO baseInfo) : base(baseInfo)
        {
        }

        protected override USBProduct CreateProxyProduct()
        {
            // The inner Q520Series.Q520XUAC is named Q520X and keeps id 8617 and the USB type.
            return new QEService.Q520Series.Q520XUAC(new USB_PRODUCT_BASE_INFO(m_BaseInfo.Device, m_BaseInfo.Service, m_BaseInfo.ProductManager, "Q520X", 3787, 8617, QECommon.DeviceConnectType.USB, 4));
        }
    }
}

/// <summary>
/// Dongle proxy for product id 8485. It builds a Q650Series.Q650 once the dongle reports
/// DONGLE_MODE.
/// </summary>
internal class Q650 : DongleStateProxy
{
    public Q650(ProductManager manager) : base(manager, 8485)
    {
    }

    protected override USBProductFactory.BaseProduct NewProduct(USB_PRODUCT_BASE_INFO info)
    {
        info.SetData("Q650Proxy", 3787, 8485, QECommon.DeviceConnectType.DONGLE, 4);
        return new Product(info);
    }

    public override void OnRegister()
    {
        // FOTA binding for Q650 with the id pair (3787, 8485), matched by UnbindProduct and
        // GetFOTAProductType below.
        m_Manager.BindProduct("Q650", new FOTA_CHIP_GROUP_CONFIG()
        {
            HardwareIDList = [new(3787, 8485)],
            ChipGroupType = QECommon.FOTA.ChipGroupType.CHIP_PROXY,
            eProcessorType = ProcessorType.PROCESSOR_NEW,
            EncodeType = BinaryEncodeType.ENCODE_NONE,
            ExpectedFinishState = QECommon.FOTA.FOTAState.FOTA_FINISHED,
            ExpectedDFUFinishState = QECommon.FOTA.FOTAState.FOTA_FINISHED,
            ChipConfigs =
            [
                new CHIP_CONFIG()
                {
                    Percent = 100
                }
            ]
        });
    }

    public override void OnUnregister()
    {
        m_Manager.UnbindProduct("Q650", 3787, 8485);
    }

    protected new class Product : DongleStateProxy.Product
    {
        public Product(USB_PRODUCT_BASE_INFO baseInfo) : base(baseInfo)
        {
        }

        protected override USBProduct CreateProxyProduct()
        {
            return new QEService.Q650Series.Q650(new USB_PRODUCT_BASE_INFO(m_BaseInfo.Device, m_BaseInfo.Service, m_BaseInfo.ProductManager, "Q650", 3787, 8485, QECommon.DeviceConnectType.DONGLE, 4));
        }

        public override string GetFOTAProductType()
        {
            return "Q650";
        }
    }
}

/// <summary>
/// Dongle proxy for product id 8507, following the Q650 pattern with the name Q650X.
/// </summary>
internal class Q650X : DongleStateProxy
{
    public Q650X(ProductManager manager) : base(manager, 8507)
    {
    }

    protected override USBProductFactory.BaseProduct NewProduct(USB_PRODUCT_BASE_INFO info)
    {
        info.SetData("Q650XProxy", 3787, 8507, QECommon.DeviceConnectType.DONGLE, 4);
        return new Product(info);
    }

    public override void OnRegister()
    {
        m_Manager.BindProduct("Q650X", new FOTA_CHIP_GROUP_CONFIG()
        {
            HardwareIDList = [new(3787, 8507)],
            ChipGroupType = QECommon.FOTA.ChipGroupType.CHIP_PROXY,
            eProcessorType = ProcessorType.PROCESSOR_NEW,
            EncodeType = BinaryEncodeType.ENCODE_NONE,
            ExpectedFinishState = QECommon.FOTA.FOTAState.FOTA_FINISHED,
            ExpectedDFUFinishState = QECommon.FOTA.FOTAState.FOTA_FINISHED,
            ChipConfigs =
            [
                new CHIP_CONFIG()
                {
                    Percent = 100
                }
            ]
        });
    }

    public override void OnUnregister()
    {
        m_Manager.UnbindProduct("Q650X", 3787, 8507);
    }

    protected new class Product : DongleStateProxy.Product
    {
        public Product(USB_PRODUCT_BASE_INFO baseInfo) : base(baseInfo)
        {
        }

        protected override USBProduct CreateProxyProduct()
        {
            // The inner Q650Series.Q650X is named Q650X on the same device handle.
            return new QEService.Q650Series.Q650X(new USB_PRODUCT_BASE_INFO(m_BaseInfo.Device, m_BaseInfo.Service, m_BaseInfo.ProductManager, "Q650X", 3787, 8507, QECommon.DeviceConnectType.DONGLE, 4));
        }

        public override string GetFOTAProductType()
        {
            return "Q650X";
        }
    }
}

/// <summary>
/// Power-state proxy for product id 8486. Its inner model is named Q650.
/// </summary>
internal class Q650UAC : PowerStateProxy
{
    public Q650UAC(ProductManager manager) : base(manager, 8486)
    {
    }

    protected override USBProductFactory.BaseProduct NewProduct(USB_PRODUCT_BASE_INFO info)
    {
        info.SetData("Q650UACProxy", 3787, 8486, QECommon.DeviceConnectType.USB, 4);
        return new Product(info);
    }

    protected new class Product : PowerStateProxy.Product
    {
        public Product(USB_PRODUCT_BASE_INFO baseInfo) : base(baseInfo)
        {
        }

        protected override USBProduct CreateProxyProduct()
        {
            return new QEService.Q650Series.Q650UAC(new USB_PRODUCT_BASE_INFO(m_BaseInfo.Device, m_BaseInfo.Service, m_BaseInfo.ProductManager, "Q650", 3787, 8486, QECommon.DeviceConnectType.USB, 4));
        }
    }
}

/// <summary>
/// Power-state proxy for product id 8509. Its inner model is named Q650X.
/// </summary>
internal class Q650XUAC : PowerStateProxy
{
    public Q650XUAC(ProductManager manager) : base(manager, 8509)
    {
    }

    protected override USBProductFactory.BaseProduct NewProduct(USB_PRODUCT_BASE_INFO info)
    {
        info.SetData("Q650XUACProxy", 3787, 8509, QECommon.DeviceConnectType.USB, 4);
        return new Product(info);
    }

    protected new class Product : PowerStateProxy.Product
    {
        public Product(USB_PRODUCT_BASE_INFO baseInfo) : base(baseInfo)
        {
        }

        protected override USBProduct CreateProxyProduct()
        {
            return new QEService.Q650Series.Q650XUAC(new USB_PRODUCT_BASE_INFO(m_BaseInfo.Device, m_BaseInfo.Service, m_BaseInfo.ProductManager, "Q650X", 3787, 8509, QECommon.DeviceConnectType.USB, 4));
        }
    }
}

/// <summary>
/// Dongle proxy for product id 8602. It builds a Q850Series.Q850 and binds its FOTA config under
/// Q850.
/// </summary>
internal class Q850 : DongleStateProxy
{
    public Q850(ProductManager manager) : base(manager, 8602)
    {
    }

    protected override USBProductFactory.BaseProduct NewProduct(USB_PRODUCT_BASE_INFO info)
    {
        info.SetData("Q850Proxy", 3787, 8602, QECommon.DeviceConnectType.DONGLE, 4);
        return new Product(info);
    }

    public override void OnRegister()
    {
        // Id pair (3787, 8602); UnbindProduct in OnUnregister must use the same pair.
        m_Manager.BindProduct("Q850", new FOTA_CHIP_GROUP_CONFIG()
        {
            HardwareIDList = [new(3787, 8602)],
            ChipGroupType = QECommon.FOTA.ChipGroupType.CHIP_PROXY,
            eProcessorType = ProcessorType.PROCESSOR_NEW,
            EncodeType = BinaryEncodeType.ENCODE_NONE,
            ExpectedFinishState = QECommon.FOTA.FOTAState.FOTA_FINISHED,
            ExpectedDFUFinishState = QECommon.FOTA.FOTAState.FOTA_FINISHED,
            ChipConfigs =
            [
                new CHIP_CONFIG()
                {
                    Percent = 100
                }
            ]
        });
    }

    public override void OnUnregister()
    {
        m_Manager.UnbindProduct("Q850", 3787, 8602);
    }

    protected new class Product : DongleStateProxy.Product
    {
        public Product(USB_PRODUCT_BASE_INFO baseInfo) : base(baseInfo)
        {
        }

        protected override USBProduct CreateProxyProduct()
        {
            return new QEService.Q850Series.Q850(new USB_PRODUCT_BASE_INFO(m_BaseInfo.Device, m_BaseInfo.Service, m_BaseInfo.ProductManager, "Q850", 3787, 8602, QECommon.DeviceConnectType.DONGLE, 4));
        }

        public override string GetFOTAProductType()
        {
            return "Q850";
        }
    }
}

/// <summary>
/// Power-state proxy for product id 8603. Its inner model is named Q850.
/// </summary>
internal class Q850UAC : PowerStateProxy
{
    public Q850UAC(ProductManager manager) : base(manager, 8603)
    {
    }

    protected override USBProductFactory.BaseProduct NewProduct(USB_PRODUCT_BASE_INFO info)
    {
        info.SetData("Q850UACProxy", 3787, 8603, QECommon.DeviceConnectType.USB, 4);
        return new Product(info);
    }

    protected new class Product : PowerStateProxy.Product
    {
        public Product(USB_PRODUCT_BASE_INFO baseInfo) : base(baseInfo)
        {
        }

        protected override USBProduct CreateProxyProduct()
        {
            return new QEService.Q850Series.Q850UAC(new USB_PRODUCT_BASE_INFO(m_BaseInfo.Device, m_BaseInfo.Service, m_BaseInfo.ProductManager, "Q850", 3787, 8603, QECommon.DeviceConnectType.USB, 4));
        }
    }
}

/// <summary>
/// Power-state proxy for product id 8488. Its SetData name is Q950Proxy, while the inner model it
/// builds is named Q950.
/// </summary>
internal class Q950UAC : PowerStateProxy
{
    public Q950UAC(ProductManager manager) : base(manager, 8488)
    {
    }

    protected override USBProductFactory.BaseProduct NewProduct(USB_PRODUCT_BASE_INFO info)
    {
        info.SetData("Q950Proxy", 3787, 8488, QECommon.DeviceConnectType.USB, 4);
        return new Product(info);
    }

    protected new class Product : PowerStateProxy.Product
    {
        public Product(USB_PRODUCT_BASE_INFO baseInfo) : base(baseInfo)
        {
        }

        protected override USBProduct CreateProxyProduct()
        {
            return new QEService.Q950Series.Q950UAC(new USB_PRODUCT_BASE_INFO(m_BaseInfo.Device, m_BaseInfo.Service, m_BaseInfo.ProductManager, "Q950", 3787, 8488, QECommon.DeviceConnectType.USB, 4));
        }
    }
}

/// <summary>
/// Power-state proxy for product id 8512. Its SetData name is Q950XProxy, and its inner model is
/// named Q950X.
/// </summary>
internal class Q950XUAC : PowerStateProxy
{
    public Q950XUAC(ProductManager manager) : base(manager, 8512)
    {
    }

    protected override USBProductFactory.BaseProduct NewProduct(USB_PRODUCT_BASE_INFO info)
    {
        info.SetData("Q950XProxy", 3787, 8512, QECommon.DeviceConnectType.USB, 4);
        return new Product(info);
    }

    protected new class Product : PowerStateProxy.Product
    {
        public Product(USB_PRODUCT_BASE_INFO baseInfo) : base(baseInfo)
        {
        }

        protected override USBProduct CreateProxyProduct()
        {
            return new QEService.Q950Series.Q950XUAC(new USB_PRODUCT_BASE_INFO(m_BaseInfo.Device, m_BaseInfo.Service, m_BaseInfo.ProductManager, "Q950X", 3787, 8512, QECommon.DeviceConnectType.USB, 4));
        }
    }
}

/// <summary>
/// Base for proxies whose inner model exists only while the dongle reports DONGLE_MODE.
/// </summary>
internal abstract class DongleStateProxy : HIDV3ProxyProduct
{
    protected DongleStateProxy(ProductManager manager, ushort productID) : base(manager, productID)
    {
    }

    /// <summary>
    /// Runs after the HIDV3ProxyProduct.Product constructor, which has already created
    /// m_SystemPowerWakupMonitor. The monitor passed to the feature below is therefore already set.
    /// </summary>
    protected abstract new class Product : HIDV3ProxyProduct.Product
    {
        public Product(USB_PRODUCT_BASE_INFO baseInfo) : base(baseInfo)
        {
            QECommon.Feature.IFeature[] features =
            [
                new QEService.Feature.MiscFeature.DongleState.HIDV3(m_HID,m_SystemPowerWakupMonitor,OnDongleStateChanged),
            ];
            // Applies the dongle-state feature after the base constructor has applied the wake
            // monitor on its own.
            ApplyFeatureList(features);
        }

        protected virtual void OnDongleStateChanged(in QECommon.HIDV3_DONGLE_STATE state)
        {
            // DONGLE_MODE asks for the inner model to be created; any other value tears it down.
            // The bool returned by OnConnectionStateChanged is discarded here, and subclasses may
            // override this mapping.
            OnConnectionStateChanged(state.value == QECommon.HIDV3DongleState.DONGLE_MODE);
        }
    }
}

/// <summary>
/// Base for USB-connected proxies whose inner model follows the power state the device reports.
/// </summary>
internal abstract class PowerStateProxy : HIDV3ProxyProduct
{
    protected PowerStateProxy(ProductManager manager, ushort productID) : base(manager, productID)
    {
    }

    protected abstract new class Product : HIDV3ProxyProduct.Product
    {
        public Product(USB_PRODUCT_BASE_INFO baseInfo) : base(baseInfo)
        {
            // The power-state feature shares m_HID and the wake monitor with the base product and
            // reports through OnPowerStateChanged.
            QECommon.Feature.IFeature[] features =
            [
                new QEService.Feature.PowerFeature.State.HIDV3(m_HID, m_SystemPowerWakupMonitor,OnPowerStateChanged),
            ];
            ApplyFeatureList(features);
        }

        void OnPowerStateChanged(in QECommon.HIDV3_POWER_STATE state)
        {
            // BYTE.Convert turns the reported value into the bool passed on. Unlike the dongle
            // handler, this method is private and not virtual, so subclasses cannot remap it.
            OnConnectionStateChanged(QECommon.BYTE.Convert(state.value));
        }
    }
}

/// <summary>
/// Same pattern with a wireless-connection feature, written with a primary constructor. Its feature
/// also takes m_IPC and m_MessageOwner.
/// </summary>
internal abstract class WirelessConnectionStateProxy(ProductManager manager, ushort productID) : HIDV3ProxyProduct(manager, productID)
{
    protected abstract new class Product : HIDV3ProxyProduct.Product
    {
        public Product(USB_PRODUCT_BASE_INFO baseInfo) : base(baseInfo)
        {
            QECommon.Feature.IFeature[] features =
            [
                new QEService.Feature.MiscFeature.WirelessConnection.HIDV3(m_IPC, m_HID, m_MessageOwner, m_SystemPowerWakupMonitor, OnWirelessConnectionChanged),
            ];
            ApplyFeatureList(features);
        }

        protected virtual void OnWirelessConnectionChanged(in QECommon.HIDV3_CONNECTION_STATUS status)
        {
            // The result of status.IsConnected() alone decides whether the inner model is created
            // or torn down.
            OnConnectionStateChanged(status.IsConnected());
        }
    }
}
