/*
 * Gives the AUX_BIND status property get, set and get-response IDs, 0x1504 to 0x1506, and no
 * subscribe or notify messages. The Client is a plain subclass of its base. The Service instead
 * joins an IPC-side function client to a local function service, so that sets and gets arriving
 * over IPC are answered by the IPropService passed to Register.
 */
namespace QECommon
{
    public class AUXBindStatusProp : OnlyProfilePropManaged<AUX_BIND, AUXBindStatusProp>
    {
        protected const ushort GetMsgID = 0x1504;
        protected const ushort SetMsgID = 0x1505;
        protected const ushort GetRespMsgID = 0x1506;

        public class Client : BaseClient
        {
            public Client() : base(SetMsgID, GetMsgID, GetRespMsgID) { }
        }

        /// <summary>
        /// The client's set and get reach the product that serves the binding.
        /// </summary>
        public class Service
        {
            /// <summary>
            /// Uses the same three IDs as Client, so that requests from Client reach this object.
            /// </summary>
            private readonly FuncClientManaged<AUX_BIND, AUXBindStatusProp>.Service m_FuncClient = new(SetMsgID, GetMsgID, GetRespMsgID);
            private readonly FuncService<AUX_BIND, AUXBindStatusProp>.Service m_FuncService = new();

            public Service()
            {
                // Hands m_FuncService's Set and Get to m_FuncClient as its handlers; this is done
                // once, in the constructor, before any Register call.
                m_FuncClient.BindSet(m_FuncService.Set);
                m_FuncClient.BindGet(m_FuncService.Get);
            }

            public void Register(ServiceIPC ipc, IPropService<AUXBindStatusProp, AUX_BIND> service)
            {
                // The local service is registered before the IPC side, so the bound handlers
                // already have a service when IPC registration happens.
                m_FuncService.Register(service);
                m_FuncClient.Register(ipc);
            }

            public void Unregister(ServiceIPC ipc)
            {
                // Unregister should be given the same ipc that was passed to Register.
                m_FuncService.Unregister();
                m_FuncClient.Unregister(ipc);
            }
        }
    }
}
