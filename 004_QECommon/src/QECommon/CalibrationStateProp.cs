namespace QECommon
{
    /// <summary>
    /// Declares a settable byte property on one set id.
    /// </summary>
    public class CalibrationStateProp : HIDV1OperatorWUnmanaged<byte, CalibrationStateProp>
    {
        protected const ushort SetMsgID = 0x2064;

        public class Client : BaseClient
        {
            public Client() : base(SetMsgID) { }
        }

        public class Service : BaseService
        {
            /// <summary>
            /// The service alone also passes 0xD3 to its base.
            /// </summary>
            public Service() : base(SetMsgID, 0xD3) { }
        }
    }
}
