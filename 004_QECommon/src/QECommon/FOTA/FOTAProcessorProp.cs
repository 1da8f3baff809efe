/*
 * Declares the FOTA processor properties, each a thin subclass that fixes message ID constants and
 * passes them to one of the generic property bases through nested Client and Service types. Start
 * info uses a get and response ID pair. Status and chip progress use the consistent-listened base
 * with a set ID. The finished, chip-started, chip-finished, device-disconnected and
 * device-connected properties each use a single command ID. The IDs run from 0x4501 to 0x4509
 * without repeats, and both nested types of a property pass the same constants so the two ends
 * match.
 */
namespace QECommon.FOTA
{
    /// <summary>
    /// Only the Service supplies a value, a default-constructed FOTA_PROCESSOR_START_INFO; the
    /// Client passes just the two message IDs.
    /// </summary>
    public class FOTAProcessorStartInfoProp : ClientRPropManaged<FOTA_PROCESSOR_START_INFO, FOTAProcessorStartInfoProp>
    {
        protected const ushort GetMsgID = 0x4501;
        protected const ushort GetRespMsgID = 0x4502;

        public class Client : BaseClient
        {
            public Client() : base(GetMsgID, GetRespMsgID) { }
        }

        public class Service : BaseService
        {
            public Service() : base(GetMsgID, GetRespMsgID, new FOTA_PROCESSOR_START_INFO()) { }
        }
    }

    public class FOTAProcessorStatusInfoProp : ConsitentListenedPropManaged<FOTA_PROCESSOR_STATUS_INFO, FOTAProcessorStatusInfoProp>
    {
        protected const ushort SetMsgID = 0x4503;

        public class Client : BaseClient
        {
            /// <summary>
            /// The client reports a default-constructed status until a value arrives through the
            /// set channel.
            /// </summary>
            public Client() : base(SetMsgID, new FOTA_PROCESSOR_STATUS_INFO()) { }
        }

        public class Service : BaseService
        {
            public Service() : base(SetMsgID) { }
        }
    }

    public class FOTAProcessorFinishedProp : ServiceListenedCPPropManaged<FOTA_FINISHED_INFO, FOTAProcessorFinishedProp>
    {
        protected const ushort CommandMsgID = 0x4504;

        public class Client : BaseClient
        {
            public Client() : base(CommandMsgID) { }
        }

        public class Service : BaseService
        {
            public Service() : base(CommandMsgID) { }
        }
    }

    public class FOTAProcessorChipStartedProp : ServiceListenedCPPropManaged<FOTA_CHIP_START_INFO_LIST, FOTAProcessorChipStartedProp>
    {
        protected const ushort CommandMsgID = 0x4505;

        public class Client : BaseClient
        {
            public Client() : base(CommandMsgID) { }
        }

        public class Service : BaseService
        {
            public Service() : base(CommandMsgID) { }
        }
    }

    /// <summary>
    /// Same shape as the status property, so the client reads chip progress from a buffer seeded
    /// with a default-constructed FOTA_CHIP_PROGRESS_LIST.
    /// </summary>
    public class FOTAProcessorChipProgressProp : ConsitentListenedPropManaged<FOTA_CHIP_PROGRESS_LIST, FOTAProcessorChipProgressProp>
    {
        protected const ushort SetMsgID = 0x4506;

        public class Client : BaseClient
        {
            public Client() : base(SetMsgID, new FOTA_CHIP_PROGRESS_LIST()) { }
        }

        public class Service : BaseService
        {
            public Service() : base(SetMsgID) { }
        }
    }

    public class FOTAProcessorChipFinishedProp : ServiceListenedCPPropManaged<FOTA_CHIP_FINISH_INFO_LIST, FOTAProcessorChipFinishedProp>
    {
        protected const ushort CommandMsgID = 0x4507;

        public class Client : BaseClient
        {
            public Client() : base(CommandMsgID) { }
        }

        public class Service : BaseService
        {
            public Service() : base(CommandMsgID) { }
        }
    }
    /// <summary>
    /// Unlike the chip and finished properties, these two derive from the client-listened base,
    /// with the same one-ID constructor on both nested types.
    /// </summary>
    public class FOTAProcessorDeviceDisconnectedProp : ClientListenedCPPropManaged<FOTA_DEVICE_DISCONNECT, FOTAProcessorDeviceDisconnectedProp>
    {
        protected const ushort CommandMsgID = 0x4508;

        public class Client : BaseClient
        {
            public Client() : base(CommandMsgID) { }
        }

        public class Service : BaseService
        {
            public Service() : base(CommandMsgID) { }
        }
    }
    public class FOTAProcessorDeviceConnectedProp : ClientListenedCPPropManaged<FOTA_DEVICE_CONNECT, FOTAProcessorDeviceConnectedProp>
    {
        protected const ushort CommandMsgID = 0x4509;

        public class Client : BaseClient
        {
            public Client() : base(CommandMsgID) { }
        }

        public class Service : BaseService
        {
            public Service() : base(CommandMsgID) { }
        }
    }
}
