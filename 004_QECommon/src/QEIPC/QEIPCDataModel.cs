/*
 * Native-callable callback tables for an IPC service and client. The service learns of client
 * connects and disconnects, with id and info strings, and receives client messages. The client
 * learns of service connect, disconnect and messages. Every delegate is stdcall and takes an
 * opaque context pointer first.
 */
using System;
using System.Runtime.InteropServices;

namespace QEIPC
{
    /// <summary>
    /// When these structs go to native code, the delegates must stay referenced from managed code
    /// for as long as native code may call them, because the garbage collector cannot see the
    /// native copy.
    /// </summary>
    public struct SERVICE_IPC_CALLBACKS
    {
        public OnClientMessage OnClientMessage;
    }

    public struct SERVICE_CALLBACKS
    {
        public OnClientConnected OnClientConnected;
        public OnClientDisconnected OnClientDisconnected;
    }

    public struct CLIENT_CALLBACKS
    {
        public OnServiceConnected OnServiceConnected;
        public OnServiceDisconnected OnServiceDisconnected;
    }

    public struct CLIENT_IPC_CALLBACKS
    {
        public OnServiceMessage OnServiceMessage;
    }

    /// <summary>
    /// id and info arrive as UTF-16 string pointers that are marshalled to .NET strings for the
    /// call.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public unsafe delegate void OnClientConnected(IntPtr context, [MarshalAs(UnmanagedType.LPWStr)] String id, [MarshalAs(UnmanagedType.LPWStr)] String info);

    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public unsafe delegate void OnClientDisconnected(IntPtr context, [MarshalAs(UnmanagedType.LPWStr)] String id, [MarshalAs(UnmanagedType.LPWStr)] String info);

    /// <summary>
    /// hClient and msg stay raw pointers that the handler must interpret; only the service-side
    /// message handler receives a client handle.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public unsafe delegate void OnClientMessage(IntPtr context, IntPtr hClient, IntPtr msg);

    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public unsafe delegate void OnServiceConnected(IntPtr context);

    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public unsafe delegate void OnServiceDisconnected(IntPtr context);

    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public unsafe delegate void OnServiceMessage(IntPtr context, IntPtr msg);
}
