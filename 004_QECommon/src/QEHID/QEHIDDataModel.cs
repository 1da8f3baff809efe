/*
 * HID interop types: a device descriptor with ID string, media interface, usage page and usage,
 * plus a stdcall input report callback receiving a length and a data pointer.
 */
using System;
using System.Runtime.InteropServices;

namespace QEHID
{
    public struct DEVICE_CALLBACKS
    {
        public OnInputReport OnInputReport;
    }
	
	public struct HID_DEVICE_INFO
	{
		public String HidDeviceID;
		public UInt32 MediaInterface;
		public UInt16 UsagePage;
		public UInt16 Usage;
	}


    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public unsafe delegate void OnInputReport(IntPtr context, UInt32 dataLength, IntPtr data);
}
