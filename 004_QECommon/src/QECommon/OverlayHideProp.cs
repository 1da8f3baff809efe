/*
 * Declares a one-byte property with only the Set ID 0x708B, which sits between
 * OverlayRadialItemsProp's and OverlayTTProp's ID blocks.
 */
namespace QECommon
{
    public class OverlayHideProp : ServiceListenedPropUnmanaged<byte, OverlayHideProp>
    {
        protected const ushort SetMsgID = 0x708B;

        public class Client : BaseClient
        {
            public Client() : base(SetMsgID) { }
        }

        public class Service : BaseService
        {
            public Service() : base(SetMsgID) { }
        }
    }
}
