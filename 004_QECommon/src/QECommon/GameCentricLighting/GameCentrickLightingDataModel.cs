/*
 * Enums for lighting devices: device status, result codes of connect and disconnect requests, and
 * discovery method, where MDNS is the only member.
 */
namespace QECommon.GameCentricLighting
{
    public enum DeviceStatus
    {
        OFFLINE,
        ONLINE,
        READY,
        NOT_READY,
        FAILED
    }

    public enum ConnectDeviceErrorCode
    {
        CONNECT_SUCCESS,
        CONNECT_ALREADY,
        UNSUPPORT_DEVICE,
        CREATE_PRODUCT_FAIL,
        CONNECT_FAIL
    }

    public enum DisconnectDeviceErrorCode
    {
        DISCONNECT_SUCCESS,
        DEVICE_NOT_FOUND,
        UNSUPPORT_DEVICE
    }

    public enum DiscoveryType
    {
        MDNS
    }
}
