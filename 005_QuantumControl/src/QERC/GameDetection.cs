/*
 * Declares P/Invoke bindings to the native QuantumRC library, plus a thin managed wrapper for its
 * startup and shutdown. API maps each export one to one using the stdcall convention, marshals
 * strings as ANSI pointers, and returns integer status codes. Global converts the initialization
 * status into a bool.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace QERC
{
   
    /// <summary>
    /// Raw imports: results follow the HM_TRUE and HM_FALSE int convention rather than bool, and no
    /// result is checked here.
    /// </summary>
    internal class API
    {
        public const int HM_TRUE = 1;
        public const int HM_FALSE = 0;
        /// <summary>
        /// Library name without an extension; the runtime resolves the platform's file name and
        /// loads the library when one of these entry points is first called.
        /// </summary>
        private const string DLL_NAME = "QuantumRC";

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall, EntryPoint = "QERCInitialize")]
        public static extern int QERCInitialize([MarshalAs(UnmanagedType.LPStr)] string logPath);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall, EntryPoint = "QERCUninitialize")]
        public static extern void QERCUninitialize();

        /// <summary>
        /// Returns an unmanaged pointer, which callers must marshal themselves.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall, EntryPoint = "QERCGetVersion")]
        public static extern IntPtr QERCGetVersion();

        /// <summary>
        /// The callback structs are passed by reference through in, and context is an opaque
        /// pointer passed to the native side as is; QERCConnect follows the same pattern.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall, EntryPoint = "QERCCreateService")]
        public static extern int QERCCreateService([MarshalAs(UnmanagedType.LPStr)] string connectionInfo, in QE_RC_SERVICE_CALLBACKS callbacks, IntPtr context);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall, EntryPoint = "QERCDestroyService")]
        public static extern void QERCDestroyService();

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall, EntryPoint = "QERCConnect")]
        public static extern int QERCConnect([MarshalAs(UnmanagedType.LPStr)] string connectionInfo, in QE_RC_CLIENT_CALLBACKS callbacks, IntPtr context);

        /// <summary>
        /// bUnpair is an int flag in the same HM_TRUE and HM_FALSE convention.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall, EntryPoint = "QERCDisconnect")]
        public static extern void QERCDisconnect(int bUnpair);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall, EntryPoint = "QERCGetConnectionStatus")]
        public static extern int QERCGetConnectionStatus();

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall, EntryPoint = "QERCSendData")]
        public static extern int QERCSendData(int msgType, [MarshalAs(UnmanagedType.LPStr)] string data);
        
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall, EntryPoint = "QERCResponsePairInfo")]
        public static extern int QERCResponsePairInfo([MarshalAs(UnmanagedType.LPStr)] string data);
    }

    internal class Global
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool Initialize(string logPath)
        {
            // Any nonzero result counts as success, not only HM_TRUE.
            return API.QERCInitialize(logPath) != API.HM_FALSE;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Uninitialize()
        {
            API.QERCUninitialize();
        }
    }
}
