/*
 * Declares the five message IDs of the microphone gain property, carried as a MICROPHONE_GAIN_DATA
 * value, and binds them to a client and a service built on HIDV1OperatorRNUnmanaged. Client and
 * Service must pass the IDs in the same order.
 */
namespace QECommon
{
    /// <summary>
    /// Microphone Gain 属性
    /// </summary>
    public class MicrophoneGainProp : HIDV1OperatorRNUnmanaged<MICROPHONE_GAIN_DATA, MicrophoneGainProp>
    {
        // GET
        protected const ushort GetMsgID = 0x2010;
        // NOTIFY
        protected const ushort NotifyMsgID = 0x2011;
        // GET RESPONSE
        protected const ushort GetRespMsgID = 0x2012;
        // SUBSCRIBE
        protected const ushort SubscribeMsgID = 0x2013;
        // UNSUBSCRIBE
        protected const ushort UnsubscribeMsgID = 0x2014;

        /// <summary>
        /// Passed in Get, GetResp, Subscribe, Unsubscribe, Notify order, which is not the declared
        /// order.
        /// </summary>
        public class Client : HIDV1OperatorRNUnmanaged<MICROPHONE_GAIN_DATA, MicrophoneGainProp>.BaseClient
        {
            public Client() : 
                base(GetMsgID, 
                    GetRespMsgID, 
                    SubscribeMsgID, 
                    UnsubscribeMsgID, 
                    NotifyMsgID)
            { }
        }

        /// <summary>
        /// Passes the same five IDs as Client in the same order, then two equal byte arguments.
        /// </summary>
        public class Service : HIDV1OperatorRNUnmanaged<MICROPHONE_GAIN_DATA, MicrophoneGainProp>.BaseService
        {
            public Service() : 
                base(GetMsgID, 
                    GetRespMsgID, 
                    SubscribeMsgID, 
                    UnsubscribeMsgID, 
                    NotifyMsgID, 
                    0x0A, 
                    0x0A)
            { }
        }
    }
}
