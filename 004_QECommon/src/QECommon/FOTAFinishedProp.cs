
/*
 * Binds the single command message ID 12697 to an OTA_FINISHED_NOTIFICATION_INFO payload, and
 * Client and Service both pass that same ID to their bases.
 */
namespace QECommon
{
    public class FOTAFinishedProp : ClientListenedCPPropUnmanaged<OTA_FINISHED_NOTIFICATION_INFO, FOTAFinishedProp>
    {
        protected const ushort CommandMsgID = 12697;
        public class Client : BaseClient
        {
            public Client() : base(CommandMsgID) { } 
        }
        public class Service : BaseService
        {
            public Service() : base(CommandMsgID) { }
        }
    }
}
