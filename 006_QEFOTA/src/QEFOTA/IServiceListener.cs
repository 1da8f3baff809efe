namespace QEFOTA
{
    /// <summary>
    /// What the service tells the updater over the process channel: the device left or came back, or
    /// the update is to stop.
    /// </summary>
    public interface IServiceListener
    {
        void OnDeviceDisconnected(in QECommon.FOTA.FOTA_DEVICE_DISCONNECT info);
        void OnDeviceConnected(in QECommon.FOTA.FOTA_DEVICE_CONNECT info);
        void OnFOTAStopOTANotify();
    }
}
