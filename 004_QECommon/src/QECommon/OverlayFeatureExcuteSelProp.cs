/*
 * Ties FEATURE_EXCUTE to the one command ID 0x70AF; the nested Client and Service pass that same
 * constant to their base constructors.
 */
namespace QECommon
{
    public class OverlayFeatureExcuteSelProp : ClientListenedCPPropManaged<FEATURE_EXCUTE, OverlayFeatureExcuteSelProp>
    {
        protected const ushort CommandMsgID = 0x70AF;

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
