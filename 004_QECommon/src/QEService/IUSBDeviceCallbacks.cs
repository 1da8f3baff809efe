/*
 * Internal callbacks for USB events: whole-device disconnect, and audio and HID connect and
 * disconnect. Audio events carry a capture flag, and HID connects carry usage page and usage.
 */
namespace QEService
{
    internal interface IUSBDeviceCallbacks
    {
        void DeviceDisconnected();
        void AudioDeviceConnected(string audioDeviceID, uint mediaInterface, bool bCapture);
        void AudioDeviceDisconnected(string audioDeviceID, bool bCapture);
        void HIDDeviceConnected(string hidDeviceID, uint mediaInterface, ushort usagePage, ushort usage);
        void HIDDeviceDisconnected(string hidDeviceID);
    }
}
