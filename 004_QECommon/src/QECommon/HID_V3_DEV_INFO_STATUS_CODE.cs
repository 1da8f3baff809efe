namespace QECommon
{
    /// <summary>
    /// Status byte that leads the payload of a HID V3 device information response.
    /// </summary>
    public enum HID_V3_DEV_INFO_STATUS_CODE : byte
    {
        SUCCESS = 0,
        FAILED = 1,
    }
}
