namespace QEFOTA
{
    /// <summary>
    /// The steps of a flash over HID V3, in the order that FlashModel takes them.
    /// </summary>
    public enum PROCESS_STATE
    {
        OPEN_DEVICE,
        SEND_OTA_UPGRADE_COMPONENTS,
        READ_PACKET_INTERVAL,
        READ_MAX_SIZE_IN_ONE_PACKET,
        READ_PACKETS_MAX_COUNT,
        START_OTA,
        SEND_PACKET_DATA,
        WAIT_DEVICE_OFFLINE,
        WAIT_DEVICE_ONLINE,
        FINISHED,
    }
}
