/*
 * Exposes a USB device in firmware-update mode as a product that the firmware-update code can
 * address. The factory creates its product for one vendor and product ID pair when started. The
 * product reports a caller-chosen FOTA type, signals update readiness when its HID device connects
 * and withdraws it when the device disconnects. DFUForNormalUSBProduct forces the USB connection
 * type and moves those signals to product creation and destruction.
 */
namespace QEService;

using QECommon;
using QEDebug;
using QEUSB;

internal class DFUProductFactory(
    ProductManager manager,
    string productName,
    string fotaProductName,
    ushort vid,
    ushort pid,
    DeviceConnectType connectType) : RawUSBProductFactory(manager)
{
    private readonly string m_ProductName = productName;
    private readonly string m_FOTAProductName = fotaProductName;
    private readonly ushort VENDOR_ID = vid;
    private readonly ushort PRODUCT_ID = pid;
    private readonly DeviceConnectType DEVICE_CNNECTION_TYPE = connectType;

    protected override bool OnStart()
    {
        // Creates the product for this ID pair on start; OnStop destroys it.
        return Create(VENDOR_ID, PRODUCT_ID);
    }
    protected override void OnStop()
    {
        Destroy();
    }

    protected override BaseProduct NewProduct(USB_PRODUCT_BASE_INFO info)
    {
        info.SetData(m_ProductName, VENDOR_ID, PRODUCT_ID, DEVICE_CNNECTION_TYPE, 1);
        return new Product(info, m_FOTAProductName);
    }

    protected new class Product(USB_PRODUCT_BASE_INFO baseInfo, string fotaProductName) :
        RawUSBProductFactory.RawHIDV1Product(baseInfo)
    {
        private readonly string m_FOTAProductName = fotaProductName;

        // FOTAManager与FOTAExecutor将IProduct作为key进行查询， 返回值必须唯一
        public override string GetFOTAProductType()
        {
            return m_FOTAProductName;
        }

        // DEVICE_CONNECT_DESIGN.MD
        protected override void OnHIDDeviceConnected(
            string hidDeviceID,
            uint mediaInterface,
            ushort usagePage,
            ushort usage)
        {
            base.OnHIDDeviceConnected(hidDeviceID, mediaInterface, usagePage, usage);
            // Base handling runs before the device is marked ready for update.
            OnFOTADeviceReady(hidDeviceID);
        }

        protected override void OnHIDDeviceDisconnected(string hidDeviceID)
        {
            base.OnHIDDeviceDisconnected(hidDeviceID);
            OnFOTANotDeviceReady(hidDeviceID);
        }

        // DEVICE_CONNECT_DESIGN.MD
        protected virtual void OnFOTADeviceReady(string deviceID)
        {
            // Expects no device path yet, so only one HID device is tracked at a time; the
            // disconnect hook clears it again.
            QEDebug.QE.Verify(m_DevicePath == string.Empty);
            m_DevicePath = deviceID;
            FOTADeviceReady();
        }

        protected virtual void OnFOTANotDeviceReady(string deviceID)
        {
            // Cleared before signalling, so a later connect passes the check in OnFOTADeviceReady.
            m_DevicePath = string.Empty;
            FOTADeviceNotReady(deviceID);
        }
    }
}

internal class DFUForNormalUSBProduct(
    ProductManager manager,
    string productName,
    string fotaProductName,
    ushort vid,
    ushort pid) : DFUProductFactory(
        manager,
        productName,
        fotaProductName,
        vid,
        pid,
        DeviceConnectType.USB)
{

    /// <summary>
    /// Keeps its own copies of the constructor values for its NewProduct override.
    /// </summary>
    private readonly ushort VENDOR_ID = vid;
    private readonly ushort PRODUCT_ID = pid;
    private readonly string PRODUCT_NAME = productName;
    private readonly string FOTA_PRODUCT_NAME = fotaProductName;

    protected override BaseProduct NewProduct(USB_PRODUCT_BASE_INFO info)
    {
        info.SetData(PRODUCT_NAME, VENDOR_ID, PRODUCT_ID, DeviceConnectType.USB, 1);
        return new Product(info, FOTA_PRODUCT_NAME);
    }

    protected new class Product(USB_PRODUCT_BASE_INFO baseInfo, string fotaProductName) :
        DFUProductFactory.Product(baseInfo, fotaProductName)
    {
        protected override bool OnCreate()
        {
            if (base.OnCreate())
            {
                // Signals update readiness as soon as base creation succeeds, without waiting for
                // an HID connect.
                FOTADeviceReady();
                return true;
            }
            return false;
        }

        protected override void OnDestroy()
        {
            FOTADeviceNotReady(m_DevicePath);
            base.OnDestroy();
        }

        /// <summary>
        /// Emptied so HID connect and disconnect events neither set the path nor repeat the
        /// readiness signals sent from OnCreate and OnDestroy.
        /// </summary>
        protected override void OnFOTADeviceReady(string deviceID) { }
        protected override void OnFOTANotDeviceReady(string deviceID) { }
    }
}
