namespace QECommon
{
    /// <summary>
    /// Codes start at OK = 0; the rest follow implicitly as 1 to 4.
    /// </summary>
    public enum MANAGED_COMMAND_ACK_CODE
    {
        OK = 0,
        FAILED,
        INVALID_ARGUMENT,
        DEVICE_ERROR,
        DEVICE_UNKNOWN,
    }
}
