/*
 * Exposes a device battery level as an IPC property backed by an HIDV1 device, with a validator
 * that caps each read value at 100. The service only forwards register, unregister, enable,
 * disable and refresh calls to that one property.
 */
using QECommon;
using QEDebug;

namespace QEService.Feature;

class HIDV1BatteryFeature
{
    public class Service
    {
        protected readonly BatteryLevelProp.Service m_BatteryLevelProp = new();

        public void Register(ServiceIPC serviceIPC, HIDV1Device serviceHID, int hidLength = 0)
        {
            m_BatteryLevelProp.Register(serviceIPC, serviceHID, null, defaultValue: 0, hidLength, HIDV1_VALIDATE.BatteryLevel);
        }
        
        public void Unregister(ServiceIPC serviceIPC, HIDV1Device serviceHID)
        {
            m_BatteryLevelProp.Unregister(serviceIPC, serviceHID);
        }

        public void Enable() => m_BatteryLevelProp.Enable();
        public void Disable() => m_BatteryLevelProp.Disable();
        public void Refresh() => m_BatteryLevelProp.Refresh();
    }
}

/// <summary>
/// Example: a raw reading of 150 is reported as 100, while 73 passes through unchanged.
/// </summary>
static class HIDV1_VALIDATE
{
    // a battery level read from the device is a percentage
    public static byte BatteryLevel(in byte value) => Math.Min(value, (byte)100);
}
