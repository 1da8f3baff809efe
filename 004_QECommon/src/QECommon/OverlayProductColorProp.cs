/*
 * Ties PRODUCT_COLOR to the single command ID 0x70A8, which the nested Client and Service both
 * hand to their base constructors.
 */
namespace QECommon
{
    public class OverlayProductColorProp : ClientListenedCPPropManaged<PRODUCT_COLOR, OverlayProductColorProp>
    {
        protected const ushort CommandMsgID = 0x70A8;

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
