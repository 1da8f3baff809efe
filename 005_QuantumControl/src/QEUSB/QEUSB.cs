/*
 * Defines the interop types for USB device notifications. DEVICE_INFO is a sequential device
 * record whose string fields marshal as UTF-16 pointers. The Cdecl delegates cover device, audio
 * and HID connect and disconnect events, and each takes a context pointer first. Two structs group
 * these delegates as function-pointer tables. BINDER_CALLBACKS is internal and holds only the
 * connection callback, while DEVICE_CALLBACKS is public and holds the disconnect and audio/HID
 * callbacks.
 */
using System;
using System.Runtime.InteropServices;

namespace QEUSB;

/// <summary>
/// C#定义的USB类设备结构体
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public struct DEVICE_INFO
{
	/// <summary>
	/// Field order and types must match the native record exactly, because Sequential layout places
	/// each field by position and each LPWStr field is a pointer to UTF-16 text.
	/// </summary>
	[MarshalAs(UnmanagedType.LPWStr)]
	public string ID;

	[MarshalAs(UnmanagedType.LPWStr)]
	public string Path;

	public ushort VendorID;

	public ushort ProductID;

	public uint Reserved;

	[MarshalAs(UnmanagedType.LPWStr)]
	public string SerialNumber;

	[MarshalAs(UnmanagedType.LPWStr)]
	public string Manufacturer;

	[MarshalAs(UnmanagedType.LPWStr)]
	public string Product;
}

/// <summary>
/// USB设备连接的回调
/// </summary>
[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
public delegate void OnDeviceConnected(nint context, nint hDevice);

/// <summary>
/// USB设备断开的回调
/// </summary>
[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
public delegate void OnDeviceDisconnected(nint context);

/// <summary>
/// C#定义的回调绑定结构体
/// </summary>
[StructLayout(LayoutKind.Sequential)]
internal struct BINDER_CALLBACKS
{
	/// <summary>
	/// The device handle reaches the connection callback as a raw nint, so managed code gets an
	/// address and not a wrapped object.
	/// </summary>
	public OnDeviceConnected OnDeviceConnected;
}

/// <summary>
/// C#定义的回调绑定结构体
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public struct DEVICE_CALLBACKS
{
	/// <summary>
	/// These five delegates are laid out in declaration order. A new callback must be added at the
	/// position the native table expects.
	/// </summary>
	public OnDeviceDisconnected OnDeviceDisconnected;

	public OnAudioDeviceConnected OnAudioDeviceConnected;

	public OnAudioDeviceDisconnected OnAudioDeviceDisconnected;

	public OnHIDDeviceConnected OnHIDDeviceConnected;

	public OnHIDDeviceDisconnected OnHIDDeviceDisconnected;
}

/// <summary>
/// 音频设备连接的回调
/// </summary>
[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
public delegate void OnAudioDeviceConnected(nint context, [MarshalAs(UnmanagedType.LPWStr)] string audioDeviceID, uint mediaInterface, int bCapture);

/// <summary>
/// 音频设备断开的回调
/// </summary>
[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
public delegate void OnAudioDeviceDisconnected(nint context, [MarshalAs(UnmanagedType.LPWStr)] string audioDeviceID, int bCapture);

/// <summary>
/// HID 设备连接的回调
/// </summary>
[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
public delegate void OnHIDDeviceConnected(nint context, [MarshalAs(UnmanagedType.LPWStr)] string hidDeviceID, uint mediaInterface, ushort usagePage, ushort usage);

/// <summary>
/// HID设备断开的回调
/// </summary>
[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
public delegate void OnHIDDeviceDisconnected(nint context, [MarshalAs(UnmanagedType.LPWStr)] string hidDeviceID);
