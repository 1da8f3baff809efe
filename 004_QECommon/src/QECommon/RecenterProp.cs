/*
 * Declares the four message IDs of the recenter command and binds them to a client and a service
 * built on HIDV1CommandENL, whose only type argument is the property itself, so no value type is
 * carried.
 */
namespace QECommon
{
    /// <summary>
    /// Recenter 属性
    /// </summary>
    public class RecenterProp : HIDV1CommandENL<RecenterProp>
    {
        // COMMAND
        protected const ushort CommandMsgID = 0x2007;
        // NOTIFY
        protected const ushort NotifyMsgID = 0x2008;
        // SUBSCRIBE
        protected const ushort SubscribeMsgID = 0x2009;
        // UNSUBSCRIBE
        protected const ushort UnsubscribeMsgID = 0x200a;

        /// <summary>
        /// The IDs go in Command, Subscribe, Unsubscribe, Notify order, not the declared order.
        /// </summary>
        public class Client : HIDV1CommandENL<RecenterProp>.BaseClient
        {
            public Client() : 
                base(CommandMsgID, 
                    SubscribeMsgID, 
                    UnsubscribeMsgID, 
                    NotifyMsgID)
            { }
        }

        /// <summary>
        /// Passes the same four IDs as Client in matching order, then two byte arguments.
        /// </summary>
        public class Service : HIDV1CommandENL<RecenterProp>.BaseService
        {
            public Service() : 
                base(CommandMsgID, 
                    SubscribeMsgID, 
                    UnsubscribeMsgID, 
                    NotifyMsgID, 
                    0x5E, 
                    0x04)
            { }
        }
    }
}
