/*
 * Binds a STRING command to ID 0x5072 on a service-listened base, and its acknowledgement
 * NanoleafRemovePresetAckProp uses 0x5073.
 */
namespace QECommon
{
    public class NanoleafRemovePresetProp : ServiceListenedCPPropManaged<STRING, NanoleafRemovePresetProp>
    {
        protected const ushort CommandMsgID = 0x5072;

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
