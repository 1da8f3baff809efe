/*
 * Ties PRODUCT_VOLUME to the single command ID 0x70A7; the mic and render volume properties carry
 * the same value type on other IDs.
 */
namespace QECommon
{
    public class OverlayProductVolumeProp : ClientListenedCPPropManaged<PRODUCT_VOLUME, OverlayProductVolumeProp>
    {
        protected const ushort CommandMsgID = 0x70A7;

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
