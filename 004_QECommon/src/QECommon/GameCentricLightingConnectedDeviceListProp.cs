/*
 * Read-only buffered prop holding the PRODUCT_INFO_LIST under five consecutive IDs, 0x451C to
 * 0x4520. Both constructors pass them as get, get response, subscribe, unsubscribe, notify, which
 * differs from the declaration order, so the argument order decides each ID's role.
 */
using QECommon.GameCentricLighting;

namespace QECommon
{
    public class GameCentricLightingConnectedDeviceListProp : ClientBufferRPropManaged<PRODUCT_INFO_LIST, GameCentricLightingConnectedDeviceListProp>
    {
        protected const ushort GetMsgID = 0x451C;
        protected const ushort NotifyMsgID = 0x451D;
        protected const ushort GetRespMsgID = 0x451E;
        protected const ushort SubscribeMsgID = 0x451F;
        protected const ushort UnsubscribeMsgID = 0x4520;

        public class Client : BaseClient
        {
            public Client() : base(GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
        }

        public class Service : BaseService
        {
            public Service() : base(GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
        }
    }
}
