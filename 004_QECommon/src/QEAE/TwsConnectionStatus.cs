/*
 * The values are -1 for unknown, 0 for disconnected and 1 for connected.
 */
namespace QEAE
{
    public enum TwsConnectionStatus
    {
        AIROHA_TWS_CONNECT_UNKNOWN = -1,
        AIROHA_TWS_DISCONNECTED = 0,
        AIROHA_TWS_CONNECTED = 1
    }
}
