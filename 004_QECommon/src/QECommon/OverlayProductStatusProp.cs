/*
 * Ties PRODUCT_STATUS to the single command ID 0x70A5, which the nested Client and Service pass
 * unchanged to their base constructors.
 */
namespace QECommon
{
    public class OverlayProductStatusProp : ClientListenedCPPropManaged<PRODUCT_STATUS, OverlayProductStatusProp>
    {
        protected const ushort CommandMsgID = 0x70A5;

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
