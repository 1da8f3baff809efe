/*
 * A command with no payload type argument under the single id 0x5280, built on ClientListenedCProp
 * for both sides.
 */
namespace QECommon
{
    public class ProfileSyncFinishedProp : ClientListenedCProp<ProfileSyncFinishedProp>
    {
        protected const ushort CommandMsgID = 0x5280;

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
