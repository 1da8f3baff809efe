/*
 * Ties FEATURE_SELECTION to command ID 0x70A6, shared by Client and Service; the neighbouring IDs
 * 0x70A5 and 0x70A7 belong to other properties.
 */
namespace QECommon
{
    public class OverlayInvalidFeatureSelProp : ClientListenedCPPropManaged<FEATURE_SELECTION, OverlayInvalidFeatureSelProp>
    {
        protected const ushort CommandMsgID = 0x70A6;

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
