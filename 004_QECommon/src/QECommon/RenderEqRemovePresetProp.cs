/*
 * RenderEqRemovePresetProp is typed on STRING. Client and Service both pass CommandMsgID to their
 * bases, so both ends share one message id.
 */
namespace QECommon
{
    public class RenderEqRemovePresetProp : ServiceListenedCPPropManaged<STRING, RenderEqRemovePresetProp>
    {
        protected const ushort CommandMsgID = 0x520C;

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
