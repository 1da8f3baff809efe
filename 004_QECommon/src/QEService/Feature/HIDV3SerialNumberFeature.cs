/*
 * Keeps a product serial number in step with the device. A HID property reads the raw serial,
 * which is converted to text and republished through a product-wide string property, a caller
 * callback and the remote-control device's UUID value. Register sets up both properties and the
 * UUID. OnHIDOpened and OnHIDClosed turn the HID property on and off, and Refresh asks it for a
 * new read. Unregister undoes the registration, and the finalizer checks that the active callback
 * was cleared.
 */
using QECommon;
using System;
using QECommon.Feature;
using QEDebug;

namespace QEService.Feature
{
    internal class HIDV3SerialNumberFeature
    {
        public class Service: IHIDFeature, IProductFeature
        {
            private readonly QECommon.ProductSNProp.Service m_ProductSNProp;
            private readonly HIDV3LeftDeviceSNProp.Service m_SNServiceProp;

            private QECommon.ServiceIPC m_IPC;
            private QECommon.HIDV3Device m_HID;
            private RCDevice m_RCDevice;
            /// <summary>
            /// Callback given to the constructor, copied into m_pSNChanged only while registered.
            /// </summary>
            private Action<string>? m_pSNChangedCallback;
            private Action<string>? m_pSNChanged;
            private ushort m_Identifier;

            public Service(ServiceIPC ipc, HIDV3Device hid, RCDevice rcDevice, Action<string>? pSNChanged = null, ushort identifier = HIDV3Device.DIRECT)
            {
                m_IPC = ipc;
                m_HID = hid;
                m_RCDevice = rcDevice;
                m_pSNChangedCallback = pSNChanged;
                m_Identifier = identifier;

                m_ProductSNProp = new ProductSNProp.Service();
                m_SNServiceProp = new HIDV3LeftDeviceSNProp.Service();
            }

            ~Service()
            {
                QEDebug.QE.Verify(m_pSNChanged == null);
            }

            public bool Register()
            {
                // Asserts that no active registration still holds a callback.
                QEDebug.QE.Verify(m_pSNChanged == null);
                m_pSNChanged = m_pSNChangedCallback;

                m_ProductSNProp.Register(m_IPC, null, new QECommon.STRING(""));
                // OnDeviceSN receives raw serial data from the HID property; m_Identifier and 0
                // are passed through to its registration.
                m_SNServiceProp.Register(m_IPC, m_HID, null, new HIDV3_FEATURE_RAW_DATA(""), m_Identifier, 0, OnDeviceSN);
                m_RCDevice.DeviceInformation.UUID = new RCDevice.DeviceInfo.StringValue(m_RCDevice.GetMessageOwner());
                // Seeds the UUID with whatever the product serial property holds now, before any
                // device read; local edits to it go to RCDevice.OnLocalUUIDChanged.
                m_RCDevice.DeviceInformation.UUID.Value = m_ProductSNProp.Get().Name;
                m_RCDevice.DeviceInformation.UUID.OnLocalValueChanged =
                    m_RCDevice.OnLocalUUIDChanged;

                return true;
            }

            public void Unregister()
            {
                // The UUID is destroyed before the properties are unregistered, and the
                // null-conditional tolerates a UUID that is already null.
                m_RCDevice.DeviceInformation.UUID?.Destroy();
                m_RCDevice.DeviceInformation.UUID = null;

                m_SNServiceProp.Unregister(m_IPC, m_HID);
                m_ProductSNProp.Unregister(m_IPC);
                m_pSNChanged = null;
            }

            public bool OnHIDOpened()
            {
                m_SNServiceProp.Enable();
                return true;
            }

            public void OnHIDClosed()
            {
                m_SNServiceProp.Disable();
            }

            public void Refresh()
            {
                m_SNServiceProp.Refresh();
            }

            private void OnDeviceSN(in HIDV3_FEATURE_RAW_DATA data)
            {
                // Raw bytes are decoded as UTF-8, then passed on in order to the product property,
                // the callback and the UUID.
                string sn = StringConvert.ByteArrayToUTF8String(data.Data);

                Log.Info("Product SerialNumber=" + sn);
                m_ProductSNProp.Notify(new STRING(sn));

                m_pSNChanged?.Invoke(sn);

                m_RCDevice.DeviceInformation.UUID?.LocalValueChanged(sn);
            }
        }
    }
}
