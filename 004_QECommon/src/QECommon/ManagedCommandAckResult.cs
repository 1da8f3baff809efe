/*
 * Two outcomes: SUCCESS = 0 and FAIL, which implicitly gets 1.
 */
namespace QECommon
{
    public enum ManagedCommandAckResult
    {
        SUCCESS = 0,
        FAIL,
    }
}
