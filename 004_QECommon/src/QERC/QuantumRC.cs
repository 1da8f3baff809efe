using System;
using System.Runtime.InteropServices;
using QECommon;

namespace QERC
{
    internal class API
    {
        public const int HM_TRUE = 1;
        public const int HM_FALSE = 0;

        // Native library file name
#if DEBUG
        private const string DLL_NAME = "QuantumRC.dev";
#else
        private const string DLL_NAME = "QuantumRC";
#endif

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        public static extern int QERCInitialize([MarshalAs(UnmanagedType.LPStr)] string logPath);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        public static extern void QERCUninitialize();

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr QERCGetVersion();

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        public static extern int QERCCreateService([MarshalAs(UnmanagedType.LPUTF8Str)] string connectionInfo, in QE_RC_SERVICE_CALLBACKS callbacks, IntPtr context);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        public static extern void QERCDestroyService();

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        public static extern int QERCConnect([MarshalAs(UnmanagedType.LPUTF8Str)] string connectionInfo, in QE_RC_CLIENT_CALLBACKS callbacks, IntPtr context);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        public static extern void QERCDisconnect(int bUnpair);
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        public static extern int QERCGetConnectionStatus();

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        public static extern int QERCSendData(int msgType, [MarshalAs(UnmanagedType.LPUTF8Str)] string data);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        public static extern int QERCResponsePairInfo([MarshalAs(UnmanagedType.LPUTF8Str)] string data);
    }

    internal class Global
    {
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public static bool Initialize(string logPath)
        {
            return API.QERCInitialize(logPath) != 0;
        }

        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public static void Uninitialize()
        {
            API.QERCUninitialize();
        }
    }

    public class RCManager
    {
        private GCHandle m_GCHandle;

        public bool Create(string connectionInfo, QE_RC_SERVICE_CALLBACKS callbacks)
        {
            QEDebug.QE.Verify(!m_GCHandle.IsAllocated);
            m_GCHandle = GCHandle.Alloc(this);

            if (API.QERCCreateService(connectionInfo, callbacks, GCHandle.ToIntPtr(m_GCHandle)) != API.HM_TRUE)
            {
                QEDebug.Log.Error("QERCCreateService failed!");
                m_GCHandle.Free();
                return false;
            }

            return true;
        }
        static QE_RC_SERVICE_CALLBACKS CALLBACKS = new QE_RC_SERVICE_CALLBACKS
        {
            OnServicePortChanged = OnServicePortChangedProc,
            OnPairSuccessInfo = OnPairSuccessInfoProc,
            OnPairStatusChanged = OnPairStatusChangedProc,
            OnMsgCallback = OnMsgCallbackProc,
            OnLogCallback = OnLogCallbackProc
        };
        public bool Create(string connectionInfo)
        {
            QEDebug.QE.Verify(!m_GCHandle.IsAllocated);
            m_GCHandle = GCHandle.Alloc(this);

            if (API.QERCCreateService(connectionInfo, CALLBACKS, GCHandle.ToIntPtr(m_GCHandle)) != API.HM_TRUE)
            {
                QEDebug.Log.Error("QERCCreateService failed!");
                m_GCHandle.Free();
                return false;
            }

            return true;
        }

        public void Destroy()
        {
            if (m_GCHandle.IsAllocated)
            {
                API.QERCDestroyService();
                m_GCHandle.Free();
            }
        }

        public bool IsCreated()
        {
            return m_GCHandle.IsAllocated;
        }

        public static string Version()
        {
            API.QERCGetVersion();
            string? pVersion = Marshal.PtrToStringAnsi(API.QERCGetVersion());
            QEDebug.QE.Verify(pVersion != null);
            return pVersion.Replace(",", ".");
        }

        public void Disconnect(bool bUnpair)
        {
            API.QERCDisconnect(bUnpair ? API.HM_TRUE : API.HM_FALSE);
        }

        public bool SendJson(QERCMsgType msgType, string data)
        {
            return API.QERCSendData((int)msgType, data) == API.HM_TRUE;
        }

        protected bool RespPairInfo(string data)
        {
            return API.QERCResponsePairInfo(data) == API.HM_TRUE;
        }

        protected virtual void OnPortChange(ushort port)
        {
            OnPortChangedHandle?.Invoke(port);
        }

        protected virtual void OnPairSuccessInfo(string msg)
        {
            OnPairSuccessInfoHandle?.Invoke(msg);
        }

        protected virtual void OnPairStatusChanged(int status)
        {
            OnPairStatusChangedHandle?.Invoke(status);
        }

        public Action<ushort> OnPortChangedHandle;
        public Action<Int32> OnPairStatusChangedHandle;
        public Action<string> OnPairSuccessInfoHandle;

        protected virtual void OnMessage(QERCMsgType msgType, string msg)
        {
            // do nothing, you should override this function if you want to do something.
        }

#pragma warning restore CA1707, IDE1006 // Identifiers should not contain underscores, Naming Styles
        private static void OnLogCallbackProc(IntPtr context, [MarshalAs(UnmanagedType.LPUTF8Str)] string log, [MarshalAs(UnmanagedType.LPUTF8Str)] string filename, int line)
        {

        }
        private static void OnServicePortChangedProc(IntPtr context, UInt16 port)
        {
            // Get manager from context
            QEDebug.QE.Verify(context != IntPtr.Zero);
            RCManager? manager = ClassConvert.IntPtrToClass<RCManager>(context);
            manager.OnPortChange(port);
        }
        private static void OnPairStatusChangedProc(IntPtr context, int status)
        {
            // Get manager from context
            QEDebug.QE.Verify(context != IntPtr.Zero);
            RCManager? manager = ClassConvert.IntPtrToClass<RCManager>(context);
            manager.OnPairStatusChanged(status);
        }
        private static void OnPairSuccessInfoProc(IntPtr context, [MarshalAs(UnmanagedType.LPUTF8Str)] string msg)
        {
            // Get manager from context
            QEDebug.QE.Verify(context != IntPtr.Zero);
            RCManager? manager = ClassConvert.IntPtrToClass<RCManager>(context);
            manager.OnPairSuccessInfo(msg);
        }
        private static void OnMsgCallbackProc(IntPtr context, int msgType, [MarshalAs(UnmanagedType.LPUTF8Str)] string msg)
        {
            // Get manager from context
            QEDebug.QE.Verify(context != IntPtr.Zero);
            RCManager? manager = ClassConvert.IntPtrToClass<RCManager>(context);
            manager.OnMessage((QERCMsgType)msgType, msg);
        }
#pragma warning restore CA1707 // Identifiers should not contain underscores
    }
}
