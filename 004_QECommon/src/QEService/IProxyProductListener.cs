/*
 * Internal listener for a paired product's readiness and battery status, with the battery status
 * passed by read-only reference.
 */
using QECommon;

namespace QEService
{
    internal interface IProxyProductListener
    {
        public void OnPairedProductReady(bool bReady);
        public void OnPairedProductBatteryChanged(in HIDV3_DEVICE_BATTERY_STATUS batteryStatus);
    }
}
