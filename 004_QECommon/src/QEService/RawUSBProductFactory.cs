using QECommon;
using QEDebug;
using QEUSB;
using System.Runtime.CompilerServices;

namespace QEService
{
    abstract class RawUSBProductFactory : Binder
    {
        protected ProductManager m_Manager;
        protected Service? m_pService;
        protected Listener? m_pListener;

        protected abstract bool OnStart();
        protected abstract void OnStop();
        protected abstract USBBaseProduct NewProduct(USB_PRODUCT_BASE_INFO info);

        protected RawUSBProductFactory(ProductManager manager) : 
            base()
        {
            m_Manager = manager;
        }

        protected override void OnDeviceConnected(nint hDevice)
        {
            Log.Info($"OnRawDeviceConnected: {hDevice}");

            QE.Verify(m_pService != null);

            if (!m_Manager.DeviceOnline(NewProduct(new USB_PRODUCT_BASE_INFO(hDevice, m_pService, m_Manager, "", 0, 0, DeviceConnectType.UNDEFINED, 1))))
            {
                Log.Error($"device create faield! {hDevice}");
            }
        }

        /// <summary>
        /// Stores the specified service and invokes <see cref="OnRegister"/>.
        /// </summary>
        /// <param name="service">The service to associate with this factory.</param>
        public void Register(Service service)
        {
            m_pService = service;
            OnRegister();
        }

        /// <summary>
        /// Invokes <see cref="OnUnregister"/> and clears the associated service.
        /// </summary>
        public void Unregister()
        {
            OnUnregister();
            m_pService = null;
        }

        /// <summary>
        /// Called after the service has been stored by <see cref="Register"/>.
        /// </summary>
        public virtual void OnRegister()
        {
        }

        /// <summary>
        /// Called by <see cref="Unregister"/> before the service is cleared.
        /// </summary>
        public virtual void OnUnregister()
        {
        }

        /// <summary>
        /// Stores the specified listener and starts the factory.
        /// </summary>
        /// <param name="listener">The listener to use.</param>
        /// <returns>The result of <see cref="OnStart"/>.</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool Start(Listener listener)
        {
            QE.Verify(m_pListener == null);
            m_pListener = listener;
            return OnStart();
        }

        /// <summary>
        /// Stops the factory and clears the listener if one is set.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Stop()
        {
            if (m_pListener != null)
            {
                OnStop();
                m_pListener = null;
            }
        }

        /// <summary>
        /// Binds the specified vendor and product identifiers on the current listener.
        /// </summary>
        /// <param name="vendorID">The USB vendor identifier.</param>
        /// <param name="productID">The USB product identifier.</param>
        /// <returns>true if binding succeeded; otherwise, false.</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected bool Create(UInt16 vendorID, UInt16 productID)
        {
            QE.Verify(m_pListener != null);
            return Create(m_pListener, vendorID, productID);
        }

        public abstract class BaseProduct : USBBaseProduct
        {
            private readonly HardwareUSBProduct m_HardwareUSBProduct;
            protected BaseProduct(USB_PRODUCT_BASE_INFO baseInfo, HIDDevice hidDevice)
                : base(baseInfo, hidDevice)
            {
                m_HardwareUSBProduct = new HardwareUSBProduct(this);
            }

            public override bool Create()
            {
                if (!base.Create())
                {
                    return false;
                }

                if (!m_HardwareUSBProduct.Create(m_BaseInfo.Device))
                {
                    Log.Error("Create USB device failed!");
                    base.Destroy();
                    return false;
                }

                return true;
            }

            public override void Destroy()
            {
                // m_HardwareUSBProduct.Destroy() must be called before OnHIDClosed() is called.
                // Because to cancel read/write requests must be cancelled before close the HID handle, 
                // cancelling process will be failed if HID handle does not exist.
                m_HardwareUSBProduct.Destroy();
                base.Destroy();
            }
        }

        public abstract class RawHIDV1Product : BaseProduct
        {
            protected readonly HIDV1Device m_HID;
            public RawHIDV1Product(USB_PRODUCT_BASE_INFO baseInfo)
                : base(baseInfo, new HIDV1Device())
            {
                QE.Verify(m_HIDDevice is HIDV1Device);
                m_HID = (HIDV1Device)m_HIDDevice!;
            }
        }

        public abstract class RawHIDV2Product : BaseProduct
        {
            protected readonly HIDV2Device m_HID;
            public RawHIDV2Product(USB_PRODUCT_BASE_INFO baseInfo)
                : base(baseInfo, new HIDV2Device())
            {
                QE.Verify(m_HIDDevice is HIDV2Device);
                m_HID = (HIDV2Device)m_HIDDevice!;
            }
        }

        public abstract class RawHIDV3Product : BaseProduct
        {
            protected readonly HIDV3Device m_HID;
            public RawHIDV3Product(USB_PRODUCT_BASE_INFO baseInfo)
                : base(baseInfo, new HIDV3Device())
            {
                QE.Verify(m_HIDDevice is HIDV3Device);
                m_HID = (HIDV3Device)m_HIDDevice!;
            }

            protected static bool IsValidHIDDevice(ushort usagePage)
            {
                return usagePage == 0xFF12;
            }
        }
    }
}
