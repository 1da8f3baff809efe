/*
 * ResolveProfileConflictProp is typed on PROFILE_RESOLVE_CONFICT_INFO. Client and Service both
 * pass CommandMsgID to their base constructors, so both ends share one id.
 */
namespace QECommon
{
    public class ResolveProfileConflictProp : ClientListenedCPPropManaged<PROFILE_RESOLVE_CONFICT_INFO, ResolveProfileConflictProp>
    {
        protected const ushort CommandMsgID = 0x5289;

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
