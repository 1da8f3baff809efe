/*
 * Defines a group of dongle-connected USB product factories that differ only in the name, vendor
 * ID and product ID passed to the shared constructor. ProductXbox stores those three values once;
 * OnStart creates products for that ID pair, OnStop destroys them, and NewProduct writes the same
 * values into each product's base info. The nested Product adds nothing to HIDV1Product, so no
 * features are wired here. All seven subclasses pass vendor ID 0x0ECB and their own product ID.
 */
using QECommon;
using QEService.Feature;
using static QEService.Feature.MicrophoneFeature.State.ReadOnly;
using static QEService.Feature.MicrophoneFeature.State.ReadWrite;
using static QEService.Feature.MiscFeature;
using static QEService.Feature.MiscFeature.FactoryReset;
using static QEService.Feature.MiscFeature.FirmwareVersion;
using static QEService.Feature.PowerFeature;
using static QEService.Feature.PowerFeature.AutoPowerOff;
using static QEService.Feature.PowerFeature.Battery;
using static QEService.Feature.SpatialSoundFeature;
using Bool = System.Boolean;

namespace QEService
{
    class XboxSeries
    {
        #region Product
        public abstract class ProductXbox : USBProductFactory
        {
            /// <summary>
            /// These three fields are set only in the constructor and are read by OnStart and
            /// NewProduct, so every product created by a factory carries that factory's name and
            /// IDs.
            /// </summary>
            private String mProductName;
            private UInt16 mVendorID;
            private UInt16 mProductID;

            /// <summary>
            /// Forwards the base info to HIDV1Product without adding any features.
            /// </summary>
            protected class Product : HIDV1Product
            {
                public Product(USB_PRODUCT_BASE_INFO baseInfo) : base(baseInfo)
                {
                }
            }

            protected ProductXbox(ProductManager manager, String productName, UInt16 vendorID, UInt16 productID) : base(manager)
            {
                mProductName = productName;
                mVendorID = vendorID;
                mProductID = productID;
            }

            protected override Bool OnStart()
            {
                // Start succeeds only if Create succeeds for the stored VID/PID pair.
                return Create(mVendorID, mProductID);
            }

            protected override void OnStop()
            {
                Destroy();
            }

            protected override BaseProduct NewProduct(USB_PRODUCT_BASE_INFO info)
            {
                // Marks each product as DONGLE-connected, using the stored name and IDs.
                info.SetData(mProductName, mVendorID, mProductID, DeviceConnectType.DONGLE, 4);

                return new Product(info);
            }
        }
        #endregion

        /// <summary>
        /// Each subclass fixes one name and ID pair, so a new device in this group needs only a
        /// subclass with its own values.
        /// </summary>
        public class Q360X : ProductXbox
        {
            public Q360X(ProductManager manager) :
                base(manager, "Q360Xbox", 0x0ECB, 0x20A9) // 3787, 8361
            {
            }
        }

        public class Q650X : ProductXbox
        {
            public Q650X(ProductManager manager) :
                base(manager, "Q650Xbox", 0x0ECB, 0x213C) // 3787, 8508
            {
            }
        }

        public class Q360XB : ProductXbox
        {
            public Q360XB(ProductManager manager) :
                base(manager, "Q360XboxB", 0x0ECB, 0x2143) // 3787, 8515
            {
            }
        }

        public class Q910X : ProductXbox
        {
            public Q910X(ProductManager manager) :
                base(manager, "Q910Xbox", 0x0ECB, 0x20A0) // 3787, 8352
            {
            }
        }

        public class Q910XB : ProductXbox
        {
            public Q910XB(ProductManager manager) :
                base(manager, "Q910XboxB", 0x0ECB, 0x2148) // 3787, 8520
            {
            }
        }

        public class Q950X : ProductXbox
        {
            public Q950X(ProductManager manager) :
                base(manager, "Q950Xbox", 0x0ECB, 0x213F) // 3787, 8511
            {
            }
        }

        public class Q520X : ProductXbox
        {
            public Q520X(ProductManager manager) :
                base(manager, "Q520Xbox", 0x0ECB, 0x21AA) // 3787, 8618
            {
            }
        }
    }
}
