/*
 * Ties the STRING command property to message ID 0x7301, which its Client and its Service both
 * pass to their base constructors.
 */
namespace QECommon
{
    public class APPLanguageCodeProp : ServiceListenedCPPropManaged<STRING, APPLanguageCodeProp>
    {
        protected const ushort CommandMsgID = 0x7301;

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
