/*
 * Holds three small IPC features. HIDV1DeviceColorFeature listens for the device color ID read
 * through an HIDV1 device and republishes it as the product color byte. DongleStateFeature
 * publishes a dongle state that starts as DONGLE_MODE. HIDV3DongleStateFeature reads the state
 * through an HIDV3 device, converts it with ToUIDongleState and publishes it through a
 * DongleStateFeature. Each Unregister releases the properties in the reverse order of Register.
 */
using QECommon;

namespace QEService.Feature
{
    internal class HIDV1DeviceColorFeature
    {
        public class Service
        {
            private readonly ProductColorIDProp.Service m_ProductColorIDProp = new();
            private readonly DeviceColorIDProp.Service m_DeviceColorIDProp = new();

            public void Register(ServiceIPC ipc, HIDV1Device hid)
            {
                m_ProductColorIDProp.Register(ipc, null, 0);
                // Color IDs read through the HID device reach OnDeviceColorIDChanged, which
                // forwards them to the product color property.
                m_DeviceColorIDProp.Register(ipc, hid, OnDeviceColorIDChanged);
            }

            public void Unregister(ServiceIPC ipc)
            {
                m_DeviceColorIDProp.Unregister(ipc);
                m_ProductColorIDProp.Unregister(ipc);
            }

            public void Enable()
            {
                m_DeviceColorIDProp.Enable();
            }

            public void Disable()
            {
                m_DeviceColorIDProp.Disable();
            }

            public void Refresh()
            {
                m_DeviceColorIDProp.Refresh();
            }

            private void OnDeviceColorIDChanged(in DEVICE_COLOR_ID value)
            {
                // The product property carries the color only as a byte, so the device value is
                // converted with ToByte.
                m_ProductColorIDProp.Notify(value.ToByte());
            }
        }
    }

    internal class DongleStateFeature
    {
        public class Service
        {
            private readonly ProductDongleStateProp.Service m_ProductDongleStateProp = new();

            public void Register(ServiceIPC ipc)
            {
                // Until Set is called, subscribers see DONGLE_MODE.
                m_ProductDongleStateProp.Register(ipc, null, new DONGLE_STATE { eValue = DongleState.DONGLE_MODE });
            }

            public void Unregister(ServiceIPC ipc)
            {
                m_ProductDongleStateProp.Unregister(ipc);
            }

            public void Set(in DONGLE_STATE state)
            {
                m_ProductDongleStateProp.Notify(state);
            }
        }
    }

    internal class HIDV3DongleStateFeature
    {
        public class Service
        {
            private readonly DongleStateFeature.Service m_DongleStateFeature = new();
            private readonly HIDV3DongleStateProp.Service m_HIDV3DongleStateProp = new();

            public void Register(ServiceIPC ipc, HIDV3Device hid)
            {
                m_DongleStateFeature.Register(ipc);

                // The HID-side property is registered after the IPC-side feature, so the feature
                // exists before any state report arrives.
                m_HIDV3DongleStateProp.Register(hid, HIDV3Device.DIRECT, 0x0000, this.OnDongleStateChanged);
            }

            public void Unregister(ServiceIPC ipc, HIDV3Device hid)
            {
                m_HIDV3DongleStateProp.Unregister(hid);

                m_DongleStateFeature.Unregister(ipc);
            }

            public void Enable()
            {
                m_HIDV3DongleStateProp.Enable();
            }

            public void Disable()
            {
                m_HIDV3DongleStateProp.Disable();
            }

            public void Refresh()
            {
                // Execute queries the device; any reply arrives through OnDongleStateChanged.
                m_HIDV3DongleStateProp.Execute();
            }

            private void OnDongleStateChanged(in HIDV3_DONGLE_STATE state)
            {
                // The raw device value is mapped to the UI enum before publishing, so IPC clients
                // only see DongleState values.
                var UIState = DONGLE_STATE.ToUIDongleState(state.value);

                m_DongleStateFeature.Set(new DONGLE_STATE { eValue = UIState });
            }
        }
    }
}
