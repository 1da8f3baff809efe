namespace QECommon
{
    /// <summary>
    /// Declares a command property carrying CALIBRATION_MODE on one command id.
    /// </summary>
    public class CalibrationModeProp : HIDV1CPUnmanaged<CALIBRATION_MODE, CalibrationModeProp>
    {
        protected const ushort CommandMsgID = 0x206B;

        public class Client : BaseClient
        {
            public Client() : base(CommandMsgID) { }
        }

        public class Service : BaseService
        {
            /// <summary>
            /// The service alone also passes 0xD4 to its base; the client gives only the command
            /// id.
            /// </summary>
            public Service() : base(CommandMsgID, 0xD4) { }
        }
    }
}
