/*
 * Binds a STRING command to ID 0x5076 on a service-listened base, and NanoleafSwitchPresetAckProp
 * replies on 0x5077.
 */
namespace QECommon
{
    public class NanoleafSwitchPresetProp : ServiceListenedCPPropManaged<STRING, NanoleafSwitchPresetProp>
    {
        protected const ushort CommandMsgID = 0x5076;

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
