/*
 * Ties FEATURE_ASSOCIATION to the one command ID 0x70AE, which the nested Client and Service both
 * pass to their base constructors so both ends agree.
 */
namespace QECommon
{
    public class OverlayFeatureAssociationProp : ClientListenedCPPropManaged<FEATURE_ASSOCIATION, OverlayFeatureAssociationProp>
    {
        protected const ushort CommandMsgID = 0x70AE;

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
