/*
 * Declares a POWER_STATE property with only the Set ID 0x706C, which both the nested Client and
 * Service pass to their bases.
 */
namespace QECommon
{
    public class PCPowerStateProp : ServiceListenedPropManaged<POWER_STATE, PCPowerStateProp>
    {
        protected const ushort SetMsgID = 0x706C;

        public class Client : BaseClient
        {
            public Client() : base(SetMsgID) { }
        }

        public class Service : BaseService
        {
            public Service() : base(SetMsgID) { }
        }
    }
}
