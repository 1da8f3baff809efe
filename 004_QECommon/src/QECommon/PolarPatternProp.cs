/*
 * Declares a POLAR_PATTERN property with six consecutive IDs, 0x1040 to 0x1045, including a Set
 * ID; PolarPatternProf covers the same value type as profile ID 184.
 */
namespace QECommon
{
    public class PolarPatternProp : ClientBufferPropUnmanaged<POLAR_PATTERN, PolarPatternProp>
    {
        protected const ushort GetMsgID = 0x1040;
        protected const ushort SetMsgID = 0x1041;
        protected const ushort NotifyMsgID = 0x1042;
        protected const ushort GetRespMsgID = 0x1043;
        protected const ushort SubscribeMsgID = 0x1044;
        protected const ushort UnsubscribeMsgID = 0x1045;

        public class Client : BaseClient
        {
            /// <summary>
            /// Set is passed first although it is declared second, and Service repeats the order
            /// exactly.
            /// </summary>
            public Client() : base(SetMsgID, GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
        }

        public class Service : BaseService
        {
            public Service() : base(SetMsgID, GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
        }
    }
}
