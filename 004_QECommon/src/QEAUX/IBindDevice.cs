/*
 * Declares the Cdecl callback raised when wired-device binding finishes, plus a record of
 * hardware, render and capture IDs kept as UTF-16 string pointers.
 */
using System;
using System.Runtime.InteropServices;
namespace QEAUX;

[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
public delegate void OnBindFinished(IntPtr context, IntPtr hInfo);

public struct BIND_CALLBACKS
{
    public OnBindFinished OnBindFinished;
};

public struct BIND_DEVICE_INFO
{
    [MarshalAs(UnmanagedType.LPWStr)]
    public string? HardwareID;
    [MarshalAs(UnmanagedType.LPWStr)]
    public string? pRenderID;
    [MarshalAs(UnmanagedType.LPWStr)]
    public string? pCaptureID;
};
