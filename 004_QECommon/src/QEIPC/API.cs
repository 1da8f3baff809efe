/*
 * Declares the IPC message header and the P/Invoke entry points of the native IPC library, with
 * Global wrapping its start-up and shut-down. Service calls take the handle returned by
 * QEIRegisterAsService, client calls take the one from QEIRegisterAsClient, and target calls
 * address single clients of a service. Each send has two forms: one passes an IPC_MSG by
 * reference, the other passes a pointer to a buffer that begins with an IPC_MSG.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace QEIPC
{
    /// <summary>
    /// IPC message header: message id and whole message length; the payload follows it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct IPC_MSG
    {
        public uint MsgID;
        /// <summary>
        /// Counts the header as well. With Pack = 1 the header alone is 8 bytes, so a 12-byte
        /// payload gives a Length of 20.
        /// </summary>
        public uint Length;

        public IPC_MSG(uint msgID)
        {
            MsgID = msgID;
            // Sets Length to the header size only, 8, which describes a message without a payload.
            Length = (uint)Marshal.SizeOf<IPC_MSG>();
        }
    }

    public class Global
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool Initialize(string logPath)
        {
            // Any non-zero result counts as success, not only HM_TRUE.
            return API.QEIInitialize(logPath) != API.HM_FALSE;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Uninitialize()
        {
            API.QEIUninitialize();
        }
    }

    public class API
    {
        /// <summary>
        /// Native results come back as plain int, not marshaled as bool. Initialize treats every
        /// value other than HM_FALSE as true.
        /// </summary>
        public const int HM_TRUE = 1;
        public const int HM_FALSE = 0;

        /// <summary>
        /// Given without an extension; the runtime's native loader resolves it, as IPC.dll on
        /// Windows.
        /// </summary>
        private const string DLL_NAME = "IPC";

        /// <summary>
        /// The log path goes out as a narrow LPStr string, unlike the LPWStr names and ids in the
        /// other calls.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        public static extern int QEIInitialize([MarshalAs(UnmanagedType.LPStr)] string logPath);
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        public static extern void QEIUninitialize();

        // service
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr QEIRegisterAsService(ref ushort port, IntPtr context, in SERVICE_CALLBACKS callbacks);
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        public static extern int QEIUnregisterService(IntPtr hService);
        /// <summary>
        /// ipcName is marshaled as UTF-16. The callbacks struct is passed by reference, and context
        /// is an opaque pointer value.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr QEIStartIPC(IntPtr hService, [MarshalAs(UnmanagedType.LPWStr)] string ipcName, IntPtr context, in SERVICE_IPC_CALLBACKS callbacks, int bAutoReleaseMessage);
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        public static extern int QEICloseServiceIPC(IntPtr hIPC);
        /// <summary>
        /// The in form passes the address of one IPC_MSG, so it covers only a header-only message.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        public static extern int QEISendMsgToClient(IntPtr hIPC, in IPC_MSG msg);
        /// <summary>
        /// The ByteArray form takes a pointer to a whole buffer that starts with the header and can
        /// carry a payload after it.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        public static extern int QEISendMsgToClientByteArray(IntPtr hIPC, IntPtr msg);
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        public static extern int QEIReleaseClientMsg(IntPtr hIPC, IntPtr msg);

        // targets (one client of a service IPC)
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        public static extern int QEIReferClientTarget(IntPtr hTarget);
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        public static extern int QEIReleaseClientTarget(IntPtr hTarget);
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        public static extern int QEISendMsgToTarget(IntPtr hTarget, in IPC_MSG msg);
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        public static extern int QEISendMsgToTargetByteArray(IntPtr hTarget, IntPtr msg);
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        public static extern int QEIReplyMsgToTarget(IntPtr hTarget, in IPC_MSG msg);
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        public static extern int QEIReplyMsgToTargetByteArray(IntPtr hTarget, IntPtr msg);
        /// <summary>
        /// Returns a raw pointer, because no string marshaling is declared, so the caller has to
        /// read it.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr QEIGetClientID(IntPtr hTarget);
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        public static extern int QEIIsClientValid(IntPtr hTarget);

        // client
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr QEIRegisterAsClient(ushort port, [MarshalAs(UnmanagedType.LPWStr)] string id, [MarshalAs(UnmanagedType.LPWStr)] string info, IntPtr context, in CLIENT_CALLBACKS callbacks);
        /// <summary>
        /// Same entry point as the overload above, but callbacks is a raw pointer instead of a
        /// struct passed by reference. The C# argument type decides which overload is used.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr QEIRegisterAsClient(ushort port, [MarshalAs(UnmanagedType.LPWStr)] string id, [MarshalAs(UnmanagedType.LPWStr)] string info, IntPtr context, IntPtr callbacks);
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        public static extern int QEIUnregisterClient(IntPtr hClient);
        /// <summary>
        /// ipcName is UTF-16, and the callbacks struct is passed by reference, matching QEIStartIPC
        /// on the service side.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr QEIConnectIPC(IntPtr hClient, [MarshalAs(UnmanagedType.LPWStr)] string ipcName, IntPtr context, in CLIENT_IPC_CALLBACKS callbacks, int bAutoReleaseMessage);
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        public static extern int QEICloseClientIPC(IntPtr hIPC);
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        public static extern int QEISendMsgToService(IntPtr hIPC, in IPC_MSG msg);
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        public static extern int QEISendMsgToServiceByteArray(IntPtr hIPC, IntPtr msg);
        /// <summary>
        /// Returns a pointer and takes the message id to wait for plus a uint timeout. The
        /// timeout's unit is not stated here.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr QEISendSyncMsgToService(IntPtr hIPC, in IPC_MSG msg, uint expectedMsgID, uint timeout);
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr QEISendSyncMsgToServiceByteArray(IntPtr hIPC, IntPtr msg, uint expectedMsgID, uint timeout);
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        public static extern int QEIReleaseServiceMsg(IntPtr hIPC, IntPtr msg);
        /// <summary>
        /// Returns a handle built from the given message, and QEIDestroyConsistentMsg takes such a
        /// handle.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr QEICreateConsistentMsg(IntPtr hIPC, in IPC_MSG msg);
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr QEICreateConsistentMsgByteArray(IntPtr hIPC, IntPtr msg);
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        public static extern int QEIDestroyConsistentMsg(IntPtr hMsg);
    }
}
