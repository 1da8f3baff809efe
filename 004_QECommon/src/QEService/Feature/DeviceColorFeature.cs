/*
 * Publishes a product color ID over IPC: Register puts the property on the IPC service with
 * initial value 0, Notify sends a new byte value, and Unregister removes the property.
 */
using QECommon;

namespace QEService.Feature
{
    internal class DeviceColorFeature
    {
        public class Service
        {
            private readonly ProductColorIDProp.Service m_ProductColorIDProp;
            private QECommon.ServiceIPC m_ServiceIPC;

            public Service(ServiceIPC serviceIPC)
            {
                m_ServiceIPC = serviceIPC;
                m_ProductColorIDProp = new ProductColorIDProp.Service();
            }

            public void Register()
            {
                m_ProductColorIDProp.Register(m_ServiceIPC, null, 0);
            }

            public void Unregister()
            {
                m_ProductColorIDProp.Unregister(m_ServiceIPC);
            }

            public void Notify(byte color)
            {
                m_ProductColorIDProp.Notify(color);
            }
        }
    }
}
