/*
 * Declares the interop shapes for a native USB layer: a device-info record whose strings arrive as
 * wide-character pointers, and tables of stdcall callbacks that native code invokes with an opaque
 * context pointer on device, audio and HID arrival and removal. Delegates stored in these tables
 * must stay referenced from managed code for as long as native code may call them, or the garbage
 * collector can free them.
 */
using System;
using System.Runtime.InteropServices;

namespace QEUSB
{
    public struct DEVICE_INFO
    {
        [MarshalAs(UnmanagedType.LPWStr)]
        public string ID            ;
        [MarshalAs(UnmanagedType.LPWStr)]
        public string Path          ;

        public UInt16 VendorID      ;
        public UInt16 ProductID     ;
        /// <summary>
        /// In a 64-bit process the offsets run ID 0, Path 8, VendorID 16, ProductID 18, Reserved
        /// 20, so SerialNumber lands on an aligned 24.
        /// </summary>
        public UInt32 Reserved      ; // padding
        [MarshalAs(UnmanagedType.LPWStr)]
        public string SerialNumber  ;
        [MarshalAs(UnmanagedType.LPWStr)]
        public string Manufacturer  ;
        [MarshalAs(UnmanagedType.LPWStr)]
        public string Product       ;
    };

    public struct DEVICE_CALLBACKS
    {
        public OnDeviceDisconnected OnDeviceDisconnected;
        public OnAudioDeviceConnected OnAudioDeviceConnected;
        public OnAudioDeviceDisconnected OnAudioDeviceDisconnected;
        public OnHIDDeviceConnected OnHIDDeviceConnected;
        public OnHIDDeviceDisconnected OnHIDDeviceDisconnected;
    }

    /// <summary>
    /// Explicit sequential layout fixes the single delegate field at offset 0 for native code.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct BINDER_CALLBACKS
    {
        public OnDeviceConnected OnDeviceConnected;
    }

    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public delegate void OnAudioDeviceConnected(IntPtr context, [MarshalAs(UnmanagedType.LPWStr)]string audioDeviceID, UInt32 mediaInterface, int bCapture);
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public delegate void OnAudioDeviceDisconnected(IntPtr context, [MarshalAs(UnmanagedType.LPWStr)]string audioDeviceID, int bCapture);

    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public delegate void OnDeviceConnected(
        IntPtr context,
        IntPtr hDevice);

    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public delegate void OnDeviceDisconnected(
        IntPtr context);

    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public delegate void OnHIDDeviceConnected(
        IntPtr context, [MarshalAs(UnmanagedType.LPWStr)]string hidDeviceID, UInt32 mediaInterface, UInt16 usagePage, UInt16 usage);

    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public delegate void OnHIDDeviceDisconnected(
        IntPtr context, [MarshalAs(UnmanagedType.LPWStr)]string hidDeviceID);
}
