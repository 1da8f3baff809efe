/*
 * Read-only FIRMWARE_VERSION prop. The client takes the five IPC IDs 0x2044 to 0x2048, while the
 * service passes the same five in the same order plus the extra code 0xCE last.
 */
namespace QECommon
{
    public class HIDV1FirmwareVersionProp : HIDV1OperatorRUnmanaged<FIRMWARE_VERSION, HIDV1FirmwareVersionProp>
    {
        protected const ushort GetMsgID = 0x2044;
        protected const ushort NotifyMsgID = 0x2045;
        protected const ushort GetRespMsgID = 0x2046;
        protected const ushort SubscribeMsgID = 0x2047;
        protected const ushort UnsubscribeMsgID = 0x2048;

        public class Client : BaseClient
        {
            public Client() : base(GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
        }

        public class Service : BaseService
        {
            public Service() : base(GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID, 0xCE) { }
        }
    }
}
