/*
 * Binds a STRING command to ID 0x5078 on a service-listened base, and its ack on 0x5079 carries a
 * NANOLEAF_PRESET instead of a string.
 */
namespace QECommon
{
    public class NanoleafResetPresetProp : ServiceListenedCPPropManaged<STRING, NanoleafResetPresetProp>
    {
        protected const ushort CommandMsgID = 0x5078;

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
