/*
 * Registers the wired headset side of the same product. Its own vendor/product ID pair and a wired
 * firmware chip config are bound under ProductQ610.PRODUCT_NAME, while created devices carry the
 * separate PRODUCT_TYPE and a USB connect type. The nested Product keeps track of which HID path
 * carries usage page 0xFF13 and reports FOTA readiness as that path appears and disappears.
 */
using QECommon;
using QEQFP;
using static QEService.Feature.PowerFeature.Battery;
using static QEService.Feature.MiscFeature;
using QEService.Platform.Windows;
using System;
using System.Collections.Generic;

namespace QEService
{
    class ProductQ610Headset : RawUSBProductFactory
    {
        /// <summary>
        /// Used only for NewProduct's device info; binding and the FOTA product type use
        /// ProductQ610.PRODUCT_NAME instead.
        /// </summary>
        private const string PRODUCT_TYPE = "Q610Headset";
        private const string PACKAGE_PRODUCT_NAME = "QUANTUM 610";
        private const UInt16 VENDOR_ID = 0x0ECB;
        private const UInt16 PRODUCT_ID = 0x205B;

        public ProductQ610Headset(ProductManager manager) : base(manager) { }

        public override void OnRegister()
        {
            // Same name as the dongle but the headset chip group, with the wired firmware type and
            // image name "q610_rx".
            m_Manager.BindProduct(ProductQ610.PRODUCT_NAME, new FOTA_CHIP_GROUP_CONFIG()
            {
                HardwareIDList = new List<VID_PID>
                {
                    new VID_PID(VENDOR_ID, PRODUCT_ID)
                },
                ChipGroupType = QECommon.FOTA.ChipGroupType.CHIP_HEADSET,
                eProcessorType = ProcessorType.PROCESSOR_LEGACY,
                PacketProductName = PACKAGE_PRODUCT_NAME,
                ChipConfigs = new CHIP_CONFIG[]
                {
                    new CHIP_CONFIG(FirmwareTypeValue.USB_WIRED, 100, "q610_rx", "bin")
                }
            });
        }

        public override void OnUnregister()
        {
            m_Manager.UnbindProduct(ProductQ610.PRODUCT_NAME, VENDOR_ID, PRODUCT_ID);
        }

        protected override bool OnStart()
        {
            return Create(VENDOR_ID, PRODUCT_ID);
        }

        protected override void OnStop()
        {
            Destroy();
        }

        /// <summary>
        /// Product新規生成処理
        /// </summary>
        protected override BaseProduct NewProduct(USB_PRODUCT_BASE_INFO info)
        {
            info.SetData(PRODUCT_TYPE, VENDOR_ID, PRODUCT_ID, QECommon.DeviceConnectType.USB, 1);
            return new Product(info);
        }

        /// <summary>
        /// 前提としてQ610.Productと同時に起動させる
        /// </summary>
        private class Product : RawUSBProductFactory.RawHIDV1Product
        {
            public Product(USB_PRODUCT_BASE_INFO baseInfo) : base(baseInfo) { }

            /// <summary>
            /// Returns the dongle's name, so this product's FOTA type matches the name both
            /// factories bind under.
            /// </summary>
            public override string GetFOTAProductType()
            {
                return ProductQ610.PRODUCT_NAME;
            }

            /// <summary>
            /// The base handler runs first; an interface with usage page 0xFF13 is then stored as
            /// the command path and FOTA is marked ready, and any other usage page changes nothing
            /// here.
            /// </summary>
            protected override void OnHIDDeviceConnected(string hidDeviceID, uint mediaInterface, ushort usagePage, ushort usage)
            {
                base.OnHIDDeviceConnected(hidDeviceID, mediaInterface, usagePage, usage);

                // Command-HID-Path
                if (usagePage == 0xFF13)
                {
                    m_DevicePath = hidDeviceID;
                    FOTADeviceReady();
                }
            }

            /// <summary>
            /// Only a disconnect of the stored command path clears it to an empty string and
            /// reports FOTA not ready for that ID; other HID paths going away leave readiness
            /// unchanged.
            /// </summary>
            protected override void OnHIDDeviceDisconnected(string hidDeviceID)
            {
                base.OnHIDDeviceDisconnected(hidDeviceID);

                if (m_DevicePath == hidDeviceID)
                {
                    m_DevicePath = string.Empty;
                    FOTADeviceNotReady(hidDeviceID);
                }
            }
        }
    }
}
