/*
 * Extends RawUSBProductFactory with the step that turns a newly connected device handle into a
 * product. A placeholder base info is built, the subclass's NewProduct fills and wraps it, and the
 * result goes to the manager via DeviceOnline; a false return is logged as an error. BaseProduct
 * pairs each USBProduct with a HardwareUSBProduct that is created after the base resources and
 * destroyed before them. The HIDV1, HIDV2 and HIDV3 product bases pick the HID device class and
 * decide which interfaces count as valid.
 */
namespace QEService;

internal abstract class USBProductFactory(ProductManager manager) : RawUSBProductFactory(manager)
{
    protected override void OnDeviceConnected(nint hDevice)
    {
        var id = QEUSB.Device.GetDeviceInfo(hDevice);
        QEDebug.Log.Info($"OnDeviceConnected: {id.ID} {hDevice}");
        QEDebug.QE.Verify(m_pService != null);
        // The placeholder values (empty name, zero ids, UNDEFINED, 1) are the ones each proxy
        // subclass overwrites with SetData inside NewProduct.
        if (!m_Manager.DeviceOnline(NewProduct(new USB_PRODUCT_BASE_INFO(hDevice, m_pService!, m_Manager, "", 0, 0, QECommon.DeviceConnectType.UNDEFINED, 1))))
        {
            QEDebug.Log.Error($"Device create failed! {hDevice}");
        }
    }

    public virtual QEService.Platform.Windows.USB_DEVICE_EFFECT[] GetAudioEffects()
    {
        // Factories that do not override this report no audio effects.
        return System.Array.Empty<QEService.Platform.Windows.USB_DEVICE_EFFECT>();
    }

    public abstract class BaseProduct : USBProduct
    {
        readonly HardwareUSBProduct m_HardwareUSBProduct;

        public BaseProduct(USB_PRODUCT_BASE_INFO baseInfo, QECommon.HIDDevice hidDevice) : base(baseInfo, hidDevice)
        {
            // Built with this product in the constructor, but only created against the device in
            // Create below.
            m_HardwareUSBProduct = new HardwareUSBProduct(this);
        }

        public override bool Create()
        {
            if (!base.Create())
            {
                return false;
            }

            // Runs only after base.Create succeeds. On failure, base.Destroy undoes the base step,
            // so a false return leaves neither layer created.
            if (!m_HardwareUSBProduct.Create(m_BaseInfo.Device))
            {
                QEDebug.Log.Error("Create USB device failed!");
                base.Destroy();
                return false;
            }

            return true;
        }
        public override void Destroy()
        {
            // Hardware layer first, then base: the reverse of Create.
            m_HardwareUSBProduct.Destroy();

            base.Destroy();
        }
    }

    protected abstract class HIDV1Product : BaseProduct
    {
        protected readonly QECommon.HIDV1Device m_HID;

        public HIDV1Product(USB_PRODUCT_BASE_INFO baseInfo) : base(baseInfo, new QECommon.HIDV1Device())
        {
            // The device given to base is a new HIDV1Device, so the check and cast recover it with
            // its concrete type for m_HID.
            QEDebug.QE.Verify(m_HIDDevice is QECommon.HIDV1Device);
            m_HID = (QECommon.HIDV1Device)m_HIDDevice;
        }
    }
    protected abstract class HIDV1UsagePageVerifyProduct : HIDV1Product
    {
        readonly ushort m_UsagePage;

        protected HIDV1UsagePageVerifyProduct(USB_PRODUCT_BASE_INFO baseInfo, ushort useagePage) : base(baseInfo)
        {
            m_UsagePage = useagePage;
        }

        protected override bool IsValidHIDDevice(ushort currentUsagePage)
        {
            // Accepts only HID interfaces whose usage page equals the one given to the
            // constructor.
            return currentUsagePage == m_UsagePage;
        }
    }
    protected abstract class HIDV1CommandVerifyProduct(USB_PRODUCT_BASE_INFO baseInfo) : HIDV1Product(baseInfo)
    {
        protected override bool VerifyHID()
        {
            // Validity comes from m_HID.Verify() on the device rather than from a usage page.
            return m_HID.Verify();
        }
    }

    protected abstract class HIDV2Product : BaseProduct
    {
        protected readonly QECommon.HIDV2Device m_HID;

        public HIDV2Product(USB_PRODUCT_BASE_INFO baseInfo) : base(baseInfo, new QECommon.HIDV2Device())
        {
            QEDebug.QE.Verify(m_HIDDevice is QECommon.HIDV2Device);
            m_HID = (QECommon.HIDV2Device)m_HIDDevice;
        }

        protected override bool IsValidHIDDevice(ushort usagePage)
        {
            // Accepts only usage page 0xFF12 and rejects all others.
            return usagePage == 0xFF12;
        }
    }

    public abstract class HIDV3Product : BaseProduct
    {
        protected readonly QECommon.HIDV3Device m_HID;

        public HIDV3Product(USB_PRODUCT_BASE_INFO baseInfo) : base(baseInfo, new QECommon.HIDV3Device())
        {
            QEDebug.QE.Verify(m_HIDDevice is QECommon.HIDV3Device);
            m_HID = (QECommon.HIDV3Device)m_HIDDevice;
        }

        protected override bool IsValidHIDDevice(ushort usagePage)
        {
            // Also only 0xFF12; the proxy products inherit this check, since they do not override
            // it.
            return usagePage == 0xFF12;
        }
    }
}
