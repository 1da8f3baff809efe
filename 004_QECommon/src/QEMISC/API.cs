/*
 * Wraps start-up and shut-down of the native MISC library in Global and declares its P/Invoke
 * entry points. These cover a main event loop, process launching, native windows, monitor lists
 * and power state. Windows and listeners come back as opaque IntPtr handles, and later calls take
 * them as their first argument.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace QEMISC
{
    public class Global
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool Initialize(string logPath)
        {
            // Any non-zero result counts as success, not only QE_TRUE.
            return API.QEMISCInitialize(logPath) != API.QE_FALSE;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Uninitialize()
        {
            API.QEMISCUninitialize();
        }
    }

    public class API
    {
        /// <summary>
        /// Results are plain int rather than marshaled bool, so compare them with QE_FALSE the way
        /// Initialize does.
        /// </summary>
        public const int QE_TRUE = 1;
        public const int QE_FALSE = 0;

        /// <summary>
        /// Given without an extension; the runtime's native loader resolves it, as MISC.dll on
        /// Windows.
        /// </summary>
        private const string DLL_NAME = "MISC";

        /// <summary>
        /// The log path is a narrow LPStr string, while paths and names in the other calls are
        /// UTF-16.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        public static extern int QEMISCInitialize([MarshalAs(UnmanagedType.LPStr)] string logPath);
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        public static extern void QEMISCUninitialize();

        // main event loop
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        public static extern void QEMISCStartMainEventLoop();
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        public static extern void QEMISCStopMainEventLoop();

        // processes
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        public static extern int QEMISCLaunchProcess([MarshalAs(UnmanagedType.LPWStr)] string path, [MarshalAs(UnmanagedType.LPWStr)] string args, int bShow, IntPtr exitCode);
        /// <summary>
        /// Same entry point as the overload above. This one receives the exit code through an out
        /// uint, while the other takes a raw pointer.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        public static extern int QEMISCLaunchProcess([MarshalAs(UnmanagedType.LPWStr)] string path, [MarshalAs(UnmanagedType.LPWStr)] string args, int bShow, out uint exitCode);
        /// <summary>
        /// The name is marshaled as UTF-16 and the result is a plain int.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        public static extern int QEMISCLaunchOSCProcess([MarshalAs(UnmanagedType.LPWStr)] string name);

        // windows
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr QEMISCCreateOSCWindow(uint x, uint y, uint width, uint height);
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        public static extern void QEMISCDestoryOSCWindow(IntPtr hWindow);
        /// <summary>
        /// Returns a handle for the attached window. The callbacks struct is passed by reference,
        /// and context is an opaque pointer value.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr QEMISCAttachWindow(IntPtr windowHandle, in WINDOW_EVENT_CALLBACKS callbacks, IntPtr context);
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        public static extern void QEMISCDetachWindow(IntPtr hNativeWindow);
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        public static extern void QEMISCActivateWindow(IntPtr hNativeWindow);
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        public static extern void QEMISCDeactivateWindow(IntPtr hNativeWindow);
        /// <summary>
        /// SIZE comes back by value, so its managed layout must match the native one exactly.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        public static extern SIZE QEMISCGetWindowMinSize(IntPtr hNativeWindow);
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        public static extern void QEMISCSetWindowMinSize(IntPtr hNativeWindow, SIZE size);
        /// <summary>
        /// RECT comes back by value, and the same rule holds for the setter below, which passes it
        /// by value.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        public static extern RECT QEMISCGetWindowFrame(IntPtr hNativeWindow);
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        public static extern void QEMISCSetWindowFrame(IntPtr hNativeWindow, RECT frame);
        /// <summary>
        /// Returns a double, and the setter of the corner radius takes a double too.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        public static extern double QEMISCGetWindowTitleBarHeight(IntPtr hNativeWindow);
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        public static extern void QEMISCSetWindowBorderless(IntPtr hNativeWindow);
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        public static extern void QEMISCSetWindowCornerRadius(IntPtr hNativeWindow, double radius);

        // monitors
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr QEMISCCreateMonitorListener(in MONITOR_CALLBACKS callbacks, IntPtr context);
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        public static extern void QEMISCDestroyMonitorListener(IntPtr hListener);
        /// <summary>
        /// Returns a pointer to a monitor list, and QEMISCReleaseMonitors takes that pointer along
        /// with the listener handle.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr QEMISCGetMonitors(IntPtr hListener);
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        public static extern void QEMISCReleaseMonitors(IntPtr hListener, IntPtr pMonitorList);

        // power state
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr QEMISCCreatePowerStateListener(in QE_POWER_STATE_CALLBACKS callbacks, IntPtr context);
        /// <summary>
        /// Returns the QEPowerState enum by value, so the enum's underlying type must match the
        /// native return size.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        public static extern QEPowerState QEMISCQueryPowerState(IntPtr hListener);
    }
}
