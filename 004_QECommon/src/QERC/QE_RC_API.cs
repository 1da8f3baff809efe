/*
 * Declares the interop surface for a remote-connection component: connection state, message-type
 * and pair-status enums, plus client and service callback tables whose members are Cdecl delegates
 * taking an opaque nint context first. The service table adds a port-change callback in its second
 * slot. The client and service tables share the log, pair-info, pair-status and message callbacks.
 * Strings cross as UTF-16 LPWStr pointers.
 */
using System.Runtime.InteropServices;

namespace QERC
{
    public enum QERCConnType
    {
        DISCONNECTED,
        CONNECTED,
    };

    /// <summary>
    /// Delegates stored here must stay referenced on the managed side for as long as unmanaged code
    /// may call them, or the garbage collector can reclaim them.
    /// </summary>
    public struct QE_RC_CLIENT_CALLBACKS
    {
        public QESNOnLogCallback OnLogCallback;
        public QESNOnPairSuccessInfo OnPairSuccessInfo;
        public QESNOnPairStatusChanged OnPairStatusChanged;
        public QESNOnMsgCallback OnMsgCallback;
    };

    public enum QERCMsgType
    {
        DEVICE_ONLINE,
        DEVICE_OFFLINE,
        SET_DEVICE_INFO,
        SET_DEVICE_INFO_RESP,
        GET_DEVICE_INFO,
        GET_DEVICE_INFO_RESP,
    };

    public enum QERCPairStatus
    {
        UNPAIR,
        PAIRED,
        PAIRED_OFFLINE,
        PAIRED_BY_OTHER,
        PAIR_FAIL,
    };

    public struct QE_RC_SERVICE_CALLBACKS
    {
        public QESNOnLogCallback OnLogCallback;
        public QESNOnServicePortChanged OnServicePortChanged;
        public QESNOnPairSuccessInfo OnPairSuccessInfo;
        public QESNOnPairStatusChanged OnPairStatusChanged;
        public QESNOnMsgCallback OnMsgCallback;
    };

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void QESNOnLogCallback(nint context, [MarshalAs(UnmanagedType.LPWStr)] string log, [MarshalAs(UnmanagedType.LPWStr)] string filename, int line);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void QESNOnPairSuccessInfo(nint context, [MarshalAs(UnmanagedType.LPWStr)] string msg);

    /// <summary>
    /// status is a raw int rather than QERCPairStatus, whose members run from UNPAIR = 0 to
    /// PAIR_FAIL = 4 in declaration order.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void QESNOnPairStatusChanged(nint context, int status);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void QESNOnServicePortChanged(nint context, ushort port);

    /// <summary>
    /// msgType is a raw int; QERCMsgType runs from DEVICE_ONLINE = 0 to GET_DEVICE_INFO_RESP = 5.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void QESNOnMsgCallback(nint context, int msgType, [MarshalAs(UnmanagedType.LPWStr)] string msg);
}
