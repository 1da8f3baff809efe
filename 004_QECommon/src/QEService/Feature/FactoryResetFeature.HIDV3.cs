/*
 * Forwards a factory-reset response from a HID device to an optional caller callback and then to
 * an acknowledgement property registered over IPC. The base class owns the callback and the
 * acknowledgement property. The two concrete features differ only in the type of reset property
 * they hold. Each registers the base first, then its reset property, then subscribes the base's
 * OnPreFactoryReset as the response handler, and unregisters in the reverse order.
 */
using QECommon;

namespace QEService.Feature
{
    public abstract class HIDV3FactoryResetFeatureBase
    {
        private readonly HIDV3FactoryResetAckProp.Service m_HIDV3FactoryResetAckProp = new();
        private OnFactoryReset m_pFactoryReset;
        public delegate void OnFactoryReset(in byte value);
        protected void Register(ServiceIPC serviceIPC, HIDV3Device serviceHID, OnFactoryReset pFactoryReset = null)
        {
            // A second Register without an UnRegister fails this check only if the earlier call
            // passed a non-null callback, since a null callback leaves the field null.
            QEDebug.QE.Verify(m_pFactoryReset == null);
            m_pFactoryReset = pFactoryReset;
            m_HIDV3FactoryResetAckProp.Register(serviceIPC);
        }

        protected void UnRegister(ServiceIPC serviceIPC)
        {
            m_HIDV3FactoryResetAckProp.Unregister();
            m_pFactoryReset = null;
        }

        protected void OnPreFactoryReset(in byte value)
        {
            // The callback runs before the acknowledgement is set, so it sees the value before IPC
            // clients receive it.
            m_pFactoryReset?.Invoke(value);
            m_HIDV3FactoryResetAckProp.Set(value);
        }
    }
    
    public class HIDV3FactoryResetFeature : HIDV3FactoryResetFeatureBase
    {
        private readonly HIDV3FactoryResetProp.Service m_HIDV3FactoryResetProp = new();
        public new void Register(ServiceIPC serviceIPC, HIDV3Device serviceHID, OnFactoryReset pFactoryReset = null)
        {
            // The base registers the acknowledgement property before the subscription below, so it
            // exists before any response can reach OnPreFactoryReset.
            base.Register(serviceIPC, serviceHID, pFactoryReset);
            m_HIDV3FactoryResetProp.Register(serviceIPC, serviceHID, 56576, 0);
            m_HIDV3FactoryResetProp.SubscribeResponse(OnPreFactoryReset);
        }

        public new void UnRegister(ServiceIPC serviceIPC)
        {
            // Undoes Register in reverse: unsubscribing first means no response reaches
            // OnPreFactoryReset after the acknowledgement property is unregistered.
            m_HIDV3FactoryResetProp.UnsubscribeResponse();
            m_HIDV3FactoryResetProp.Unregister(serviceIPC);
            base.UnRegister(serviceIPC);
        }
        
        public void Enable()
        {
            m_HIDV3FactoryResetProp.Enable();
        }
        
        public void Disable()
        {
            m_HIDV3FactoryResetProp.Disable();
        }
    }

    public class HIDV3SecondaryDeviceFactoryResetFeature : HIDV3FactoryResetFeatureBase
    {
        private readonly HIDV3SecondaryDeviceFactoryResetProp.Service m_HIDV3FactoryResetProp = new();
        /// <summary>
        /// Follows the same order as HIDV3FactoryResetFeature.Register, but uses the
        /// secondary-device reset property.
        /// </summary>
        public new void Register(ServiceIPC serviceIPC, HIDV3Device serviceHID, OnFactoryReset pFactoryReset = null)
        {
            base.Register(serviceIPC, serviceHID, pFactoryReset);
            m_HIDV3FactoryResetProp.Register(serviceIPC, serviceHID, 56576, 0);
            m_HIDV3FactoryResetProp.SubscribeResponse(OnPreFactoryReset);
        }

        public new void UnRegister(ServiceIPC serviceIPC)
        {
            m_HIDV3FactoryResetProp.UnsubscribeResponse();
            m_HIDV3FactoryResetProp.Unregister(serviceIPC);
            base.UnRegister(serviceIPC);
        }
        
        public void Enable()
        {
            m_HIDV3FactoryResetProp.Enable();
        }
        
        public void Disable()
        {
            m_HIDV3FactoryResetProp.Disable();
        }
    }
}
