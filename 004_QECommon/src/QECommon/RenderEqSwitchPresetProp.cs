/*
 * RenderEqSwitchPresetProp is typed on STRING. Client and Service both pass CommandMsgID to their
 * bases, so both ends share one message id.
 */
namespace QECommon
{
    public class RenderEqSwitchPresetProp : ServiceListenedCPPropManaged<STRING, RenderEqSwitchPresetProp>
    {
        protected const ushort CommandMsgID = 0x520E;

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
