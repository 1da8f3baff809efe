/*
 * Bundles three HIDV3 lighting properties (info query, info and state) so their owner can
 * register, enable, disable, refresh and unregister them as one unit. Register binds each property
 * to the IPC service and the device, and Enable and Disable switch all three. Refresh refreshes
 * the state property and then sets the query property to 0.
 */
using QECommon;

namespace QEService.Feature
{
    internal class HIDV3LightingFeature
    {
        public class Service
        {
            #region PROFILE_PROP
            private readonly HIDV3LightingInfoQueryProp.Service m_HIDV3LightingInfoQueryProp = new HIDV3LightingInfoQueryProp.Service();
            private readonly HIDV3LightingInfoProp.Service m_HIDV3LightingInfoProp = new HIDV3LightingInfoProp.Service();

            private readonly HIDV3LightingStateProp.Service m_HIDV3LightingStateProp = new HIDV3LightingStateProp.Service();
            #endregion

            public void Register(ServiceIPC ipc, HIDV3Device hid)
            {
                m_HIDV3LightingInfoQueryProp.Register(ipc, hid);
                m_HIDV3LightingInfoProp.Register(ipc, hid);
                m_HIDV3LightingStateProp.Register(ipc, hid);
            }

            public void Unregister(ServiceIPC ipc, HIDV3Device hid)
            {
                m_HIDV3LightingInfoQueryProp.Unregister(ipc);
                m_HIDV3LightingInfoProp.Unregister(ipc);
                // Only the state property needs the device to unregister; the other two release
                // only their IPC binding.
                m_HIDV3LightingStateProp.Unregister(ipc, hid);
            }

            public void Refresh()
            {
                m_HIDV3LightingStateProp.Refresh();

                m_HIDV3LightingInfoQueryProp.Set(0);
            }

            public void Enable()
            {
                m_HIDV3LightingInfoQueryProp.Enable();
                m_HIDV3LightingInfoProp.Enable();
                m_HIDV3LightingStateProp.Enable();
            }

            public void Disable()
            {
                m_HIDV3LightingInfoProp.Disable();
                m_HIDV3LightingInfoQueryProp.Disable();
                m_HIDV3LightingStateProp.Disable();
            }
        }
    }
}
