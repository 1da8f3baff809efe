/*
 * Registers the headset side of the same product for firmware updates under the dongle's product
 * name and tracks its vendor-specific HID interface. OnRegister binds three chip configs (MCU, BT,
 * wired USB) to this ID pair, and OnStart and OnStop create and destroy matching devices. The
 * nested Product marks the device ready for firmware update when the HID interface with usage page
 * 0xFF13 connects, and not ready when that same path disconnects.
 */
using QEDebug;
using QECommon;
using QECommon.FOTA;

namespace QEService
{
    class ProductQ810Headset : RawUSBProductFactory
    {
        private const string PRODUCT_TYPE = "Q810Headset";

        const string PACKAGE_PRODUCT_NAME = "QUANTUM 810";

        const ushort VENDOR_ID = 0x0ecb;
        const ushort PRODUCT_ID = 0x206a;

        public ProductQ810Headset(ProductManager manager) : base(manager)
        {
        }

        public override void OnRegister()
        {
            // Binds under ProductQ810.PRODUCT_NAME rather than PRODUCT_TYPE, so the dongle and
            // headset chip groups share one firmware-update product key.
            m_Manager.BindProduct(ProductQ810.PRODUCT_NAME, new FOTA_CHIP_GROUP_CONFIG()
            {
                HardwareIDList = [ new VID_PID(VENDOR_ID, PRODUCT_ID) ],
                ChipGroupType = ChipGroupType.CHIP_HEADSET,
                eProcessorType = ProcessorType.PROCESSOR_LEGACY,
                PacketProductName = PACKAGE_PRODUCT_NAME,
                ChipConfigs = new CHIP_CONFIG[]
                {
                    new CHIP_CONFIG(QEQFP.FirmwareTypeValue.MCU, 30, "q810_mcu", "bin"),
                    new CHIP_CONFIG(QEQFP.FirmwareTypeValue.BT, 35, "q810_rx_ab1568", "bin"),
                    new CHIP_CONFIG(QEQFP.FirmwareTypeValue.USB_WIRED, 35, "q810_rx_ab1565", "bin"),
                },
            });
        }

        public override void OnUnregister()
        {
            m_Manager.UnbindProduct(ProductQ810.PRODUCT_NAME, VENDOR_ID, PRODUCT_ID);
        }

        protected override bool OnStart()
        {
            return Create(VENDOR_ID, PRODUCT_ID);
        }

        protected override void OnStop()
        {
            Destroy();
        }

        protected override BaseProduct NewProduct(USB_PRODUCT_BASE_INFO info)
        {
            // PRODUCT_TYPE names this instance, while GetFOTAProductType maps it back to the
            // shared dongle name.
            info.SetData(PRODUCT_TYPE, VENDOR_ID, PRODUCT_ID, DeviceConnectType.USB, 1);
            return new Product(info);
        }

        private class Product : RawHIDV1Product
        {
            public Product(USB_PRODUCT_BASE_INFO baseInfo) : base(baseInfo)
            {
            }

            public override string GetFOTAProductType()
            {
                return ProductQ810.PRODUCT_NAME;
            }

            protected override void OnHIDDeviceConnected(string hidDeviceID, uint mediaInterface, ushort usagePage, ushort usage)
            {
                base.OnHIDDeviceConnected(hidDeviceID, mediaInterface, usagePage, usage);

                // Only the 0xFF13 interface becomes the firmware-update path; the base class still
                // handles every interface first.
                if (usagePage == 0xFF13)
                {
                    m_DevicePath = hidDeviceID;
                    FOTADeviceReady();
                }
            }

            protected override void OnHIDDeviceDisconnected(string hidDeviceID)
            {
                base.OnHIDDeviceDisconnected(hidDeviceID);

                // Compares against the stored path so a disconnect on another interface leaves
                // readiness alone; the path is cleared before the not-ready call.
                if (m_DevicePath == hidDeviceID)
                {
                    m_DevicePath = string.Empty;
                    FOTADeviceNotReady(hidDeviceID);
                }
            }
        }
    }
}
