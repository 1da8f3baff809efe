/*
 * Declares the Cdecl callbacks for wired devices connecting and disconnecting, and the record each
 * connection describes. The disconnect callback receives only the device ID string, while the
 * connect callback receives a raw pointer.
 */
using System;
using System.Runtime.InteropServices;

namespace QEAUX;

[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
public delegate void OnDeviceConnected(IntPtr context, IntPtr info);
[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
public delegate void OnDeviceDisconnected(IntPtr context, [MarshalAs(UnmanagedType.LPWStr)] string deviceID);

public struct DEVICE_INFO
{
    [MarshalAs(UnmanagedType.LPWStr)]
    public string? HardwareID;
    [MarshalAs(UnmanagedType.LPWStr)]
    public string? DeviceID;
    [MarshalAs(UnmanagedType.LPWStr)]
    public string? Name;
    /// <summary>
    /// By default a bool field marshals as a four-byte Win32 BOOL.
    /// </summary>
    public bool bCapture;
};

public struct DEVICE_CALLBACKS
{
    public OnDeviceConnected OnDeviceConnected;
    public OnDeviceDisconnected OnDeviceDisconnected;
};
