/*
 * Logging switch states, implicitly numbered 0, 1 and 2 in declaration order.
 */
namespace QECommon.FOTA
{
    public enum LogType
    {
        LOG_ON,
        LOG_OFF,
        LOG_ON_SDK_OFF,
    }
}
