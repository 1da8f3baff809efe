
/*
 * Binds a HIDV3_CONNECTION_STATUS value to five IDs, 12603 to 12607, the lowest in these files;
 * the Service repeats the Client's IDs and appends 16.
 */
namespace QECommon;

public class HIDV3MobileAppConnectionStatusProp : HIDV3DevInfoRNUnmanaged<HIDV3_CONNECTION_STATUS, HIDV3MobileAppConnectionStatusProp>
{
    protected const ushort GetMsgID = 12603;
    protected const ushort NotifyMsgID = 12604;
    protected const ushort GetRespMsgID = 12605;
    protected const ushort SubscribeMsgID = 12606;
    protected const ushort UnsubscribeMsgID = 12607;
    /// <summary>
    /// Notify, numbered 12604, is the last argument, after Get, GetResp, Subscribe and Unsubscribe.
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
