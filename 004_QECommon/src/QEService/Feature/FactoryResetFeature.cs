/*
 * Connects factory-reset and reboot requests from the service IPC to callbacks supplied by the
 * caller, and in the HID V1 variant to HID properties as well. FactoryResetFeature registers two
 * command props that call its explicit OnExecute handlers, and those handlers invoke the stored
 * delegates. It also registers two ack props, which are written through SetFactoryResetAck and
 * SetRebootAck. HIDV1FactoryResetFeature owns one FactoryResetFeature, passes its own handlers in
 * as the delegates, and gives the HID props the ack setters as their callbacks. Each class tears
 * down in the reverse order of its Register.
 */
using QECommon;

namespace QEService.Feature
{
    public delegate void OnFactoryReset();
    public delegate void OnReboot();
    
    public class FactoryResetFeature : ICommandListened<FactoryResetProp>, ICommandListened<RebootProp>
    {
        private readonly FactoryResetProp.Service       m_FactoryResetProp    = new();
        private readonly FactoryResetAckProp.Service    m_FactoryResetAckProp = new();
        private readonly RebootProp.Service             m_RebootProp          = new();
        private readonly RebootAckProp.Service          m_RebootAckProp       = new();

        private OnFactoryReset?     m_pFactoryReset = null;
        private OnReboot?           m_pReboot       = null;

        /// <summary>
        /// Both delegates are optional, and a null delegate turns its command into a no-op. The
        /// checks only catch a second Register while a non-null callback from an earlier call is
        /// still stored.
        /// </summary>
        public void Register(ServiceIPC serviceIPC, OnFactoryReset? pFactoryReset = null, OnReboot? pReboot = null)
        {
            QEDebug.QE.Verify(m_pFactoryReset == null);
            QEDebug.QE.Verify(m_pReboot == null);

            m_pFactoryReset = pFactoryReset;
            m_pReboot = pReboot;

            m_FactoryResetProp.Register(serviceIPC, this);
            m_FactoryResetAckProp.Register(serviceIPC);

            m_RebootProp.Register(serviceIPC, this);
            m_RebootAckProp.Register(serviceIPC);
        }

        /// <summary>
        /// Unregisters in the reverse order of Register and then clears both callbacks, so a later
        /// Register passes its checks again.
        /// </summary>
        public void UnRegister(ServiceIPC serviceIPC)
        {
            m_RebootAckProp.Unregister();
            m_RebootProp.Unregister(serviceIPC);

            m_FactoryResetAckProp.Unregister();
            m_FactoryResetProp.Unregister(serviceIPC);

            m_pReboot = null;
            m_pFactoryReset = null;
        }

        public void SetFactoryResetAck(in byte value)
        {
            m_FactoryResetAckProp.Set(in value);
        }

        public void SetRebootAck(in byte value)
        {
            m_RebootAckProp.Set(in value);
        }

        /// <summary>
        /// Explicit interface implementations keep the two OnExecute handlers apart; the command
        /// props registered with this object call them.
        /// </summary>
        void ICommandListened<FactoryResetProp>.OnExecute()
        {
            m_pFactoryReset?.Invoke();
        }

        void ICommandListened<RebootProp>.OnExecute()
        {
            m_pReboot?.Invoke();
        }
    }

    public class HIDV1FactoryResetFeature
    {
        private readonly FactoryResetFeature                m_FactoryResetFeature         = new();
        private readonly HIDV1FactoryResetProp.Service      m_HIDV1FactoryResetProp       = new();
        private readonly HIDV1RebootProp.Service            m_HIDV1RebootProp             = new();

        private OnFactoryReset?     m_pFactoryReset = null;

        /// <summary>
        /// Stores the caller's callback here and gives the inner feature this class's own handlers
        /// instead. A reset therefore also updates the HID property, and a reboot command is
        /// forwarded to the HID reboot property.
        /// </summary>
        public void Register(ServiceIPC serviceIPC, HIDV1Device serviceHID, OnFactoryReset? pFactoryReset = null)
        {
            QEDebug.QE.Verify(m_pFactoryReset == null);

            m_pFactoryReset = pFactoryReset;
            m_FactoryResetFeature.Register(serviceIPC, OnFactoryReset, OnReboot);
            m_HIDV1FactoryResetProp.Register(serviceHID, m_FactoryResetFeature.SetFactoryResetAck);
            m_HIDV1RebootProp.Register(serviceHID, m_FactoryResetFeature.SetRebootAck, 0);
        }

        public void UnRegister(ServiceIPC serviceIPC)
        {
            m_HIDV1RebootProp.Unregister();
            m_HIDV1FactoryResetProp.Unregister();
            m_FactoryResetFeature.UnRegister(serviceIPC);
            m_pFactoryReset = null;
        }

        /// <summary>
        /// Runs the caller's callback first and then writes the default FACTORY_RESET value to the
        /// HID property.
        /// </summary>
        protected void OnFactoryReset()
        {
            m_pFactoryReset?.Invoke();
            m_HIDV1FactoryResetProp.Set(default(FACTORY_RESET));
        }

        private void OnReboot()
        {
            m_HIDV1RebootProp.Execute();
        }

        /// <summary>
        /// Enable and Disable toggle only the HID properties, and the IPC side stays registered.
        /// Disable works in the reverse order of Enable.
        /// </summary>
        public void Enable()
        {
            m_HIDV1FactoryResetProp.Enable();
            m_HIDV1RebootProp.Enable();
        }

        public void Disable()
        {
            m_HIDV1RebootProp.Disable();
            m_HIDV1FactoryResetProp.Disable();
        }
    }
}
