/*
 * Adapts a USB product to an HIDV3Device, which the constructor creates. Create registers a
 * send-packet-interval feature on m_IPC with the device's interval updater as callback, and
 * Destroy unregisters it. VerifyHID applies the interval fetched for the device path before base
 * verification runs.
 */
using QECommon;
using QEDebug;
using QEService.Feature;
using QEUSB;

namespace QEService
{
    abstract class HIDV3USBProduct : USBProduct
    {
        protected readonly HIDV3Device m_HID;
        private readonly HIDV3SendPacketIntervalFeature m_HIDV3PacketIntervalFeature = new HIDV3SendPacketIntervalFeature();

        public HIDV3USBProduct(USB_PRODUCT_BASE_INFO baseInfo)
            : base(baseInfo, new HIDV3Device())
        {
            // The base stores the device under a general type, so the cast to HIDV3Device is
            // asserted first.
            QE.Verify(m_HIDDevice is HIDV3Device);
            m_HID = (HIDV3Device)m_HIDDevice;
        }

        public override bool Create()
        {
            if (!base.Create())
            {
                return false;
            }

            // Registration runs only after base.Create succeeds, so a failed base create returns
            // early and never registers the feature.
            m_HIDV3PacketIntervalFeature.Register(m_IPC, m_HID.UpdateSendPacketInterval, 10);

            return true;
        }

        public override void Destroy()
        {
            m_HIDV3PacketIntervalFeature.Unregister(m_IPC);
            base.Destroy();
        }

        protected override bool VerifyHID()
        {
            // If no interval is obtained for this path, verification fails without calling
            // base.VerifyHID.
            if (m_HIDV3PacketIntervalFeature.GetSendPacketInterval(m_HID.GetPath(), out ushort intervalMS))
            {
                m_HID.UpdateSendPacketInterval(intervalMS);

                return base.VerifyHID();
            }
            return false;
        }

        protected override void OnBreakHidOperation()
        {
            m_HIDV3PacketIntervalFeature.BreakOperation();
        }

        protected override bool IsValidHIDDevice(ushort usagePage)
        {
            return usagePage == 0xFF12;
        }
    }
}
