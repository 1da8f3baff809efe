
/*
 * Binds a HIDV3_STATE value to message IDs 12633 to 12637, with no set ID; Client and Service pass
 * them in the same order, and the Service adds 16.
 */
namespace QECommon;

public class HIDV3BTConnectionStatusProp : HIDV3DevInfoRNUnmanaged<HIDV3_STATE, HIDV3BTConnectionStatusProp>
{
    protected const ushort GetMsgID = 12633;
    protected const ushort NotifyMsgID = 12634;
    protected const ushort GetRespMsgID = 12635;
    protected const ushort SubscribeMsgID = 12636;
    protected const ushort UnsubscribeMsgID = 12637;
    /// <summary>
    /// Notify is numbered second but is passed last, after Get, GetResp, Subscribe and Unsubscribe.
    /// </summary>
    public class Client : BaseClient
    {
        public Client() : base(GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
    }
    public class Service : BaseService
    {
        public Service() : base(GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID, 16) { }
    }       
}
