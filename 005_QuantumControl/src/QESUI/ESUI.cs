/*
 * Declares the managed shapes of callbacks that native code calls into the UI layer. These are
 * Cdecl delegate types for text mapping and for setting animator values, plus sequential structs
 * whose delegate fields marshal as function pointers in the order they are declared.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading.Channels;
using QECommon;

namespace QESUI;

/// <summary>
/// UI层的状态回调结构体
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public struct STATE_CALLBACKS
{
	/// <summary>
	/// Sequential layout maps fields by position, so reordering or inserting a field here shifts
	/// every function pointer that follows it.
	/// </summary>
	public ICreateState CreateState;
	public IOnStateProcess OnStateProcess;
	public IOnStateBreak OnStateBreak;
	public IDestroyState DestroyState;
}

/// <summary>
/// 设置文本框对应文本的回调函数函数指针
/// </summary>
/// <param name="context">文本框的句柄指针</param>
/// <param name="text">要映射的文本</param>
/// <returns>映射被翻译后的文本，若无翻译，则返回原始文本</returns>
[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
public delegate nint TextBoxMapText(nint context, [MarshalAs(UnmanagedType.LPWStr)] string text);

/// <summary>
/// 设置动画颜色值的回调
/// </summary>
[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
public delegate void SetAnimatorColor(nint context, SUICOLOR value);

/// <summary>
/// 设置动画浮点值的回调
/// </summary>
[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
public delegate void SetAnimatorFloat(nint context, float value);

/// <summary>
/// 设置动画整数值的回调
/// </summary>
[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
public delegate void SetAnimatorInt32(nint context, int value);

/// <summary>
/// 设置动画无符号整数值的回调
/// </summary>
[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
public delegate void SetAnimatorUint32(nint context, uint value);

/// <summary>
/// UI层的文本框翻译信息结构体
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public struct TEXT_BOX_TEXT_MAPPER
{
	/// <summary>
	/// Returns a raw native pointer rather than a managed string, and the input text arrives as
	/// UTF-16 through LPWStr.
	/// </summary>
	public TextBoxMapText MapText;
}

/// <summary>
/// UI层的计时器回调结构体
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public struct TIMER_CALLBACKS
{
	/// <summary>
	/// Any delegate stored in these structs must stay referenced by managed code while native code
	/// can still call it, or the garbage collector may reclaim it.
	/// </summary>
	public OnAnimationFinished pOnAnimationFinished;
}
