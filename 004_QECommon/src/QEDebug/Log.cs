/*
 * Routes log messages to a colored console line, to a native logging library called through
 * P/Invoke, or to both, and provides Verify, which reports failed conditions through the same
 * path. Log keeps static process-wide state, the output mode and module name, which Initialize
 * sets and every level method reads, so Initialize belongs before logging and Uninitialize after
 * it. LogFile instead owns one native handle per instance, opened by Open and released by Close.
 * This define keeps the Log.Fatal call inside Verify compiled, since Conditional calls are kept or
 * dropped by the symbols of the calling file.
 */
#define QE_DEBUG_L1

using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace QEDebug
{
    /// <summary>
    /// Validate the condition and assert if condition is <b>false</b>. 
    /// If the assert imply error, Condition parameter must refect invert state, such as "Verify( Ptr != null );".
    /// Verify work on both debug and release version.
    /// </summary>
    public class QE
    {
        /// <summary>
        /// Verify itself has no Conditional attribute, so it runs in every build. A false condition
        /// logs a fatal entry holding the caller's expression text, message and the current stack
        /// trace. The condition is then returned so callers can branch on it. Nothing is thrown,
        /// and DoesNotReturnIf only guides the compiler's nullable flow analysis. The caller
        /// attributes fill in file, line and expression, so callers pass just the condition and an
        /// optional message.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool Verify([DoesNotReturnIf(false)] bool condition, string pMessage = "", string pDetailMessage = "",
            [CallerFilePath] string fileName = "", [CallerLineNumber] uint line = 0, [CallerArgumentExpression("condition")] string conditionExpression = "")
        {
            if (!condition)
            {
                string stackTrace = Environment.StackTrace;
                // Fatal receives the caller's file and line rather than this method's, so the
                // entry points at the failed check.
                Log.Fatal($"QE Verify Failed!{conditionExpression} {pMessage}, stackTrace:\n{stackTrace}", fileName, line);
            }
            return condition;
        }
    }

    /// <summary>
    /// P/Invoke declarations for the native library. Paths are passed as ANSI (LPStr), while module
    /// names, source file names and messages are passed as UTF-16 (LPWStr). Boolean flags cross the
    /// boundary as int, using HM_TRUE and HM_FALSE.
    /// </summary>
    internal class API
    {
        public const int HM_TRUE = 1;
        public const int HM_FALSE = 0;

        /// <summary>
        /// The runtime loader resolves this bare name with the platform's own prefix and extension
        /// rules, so the native library must sit where the loader searches.
        /// </summary>
        private const string DLL_NAME = "Log";

        /// <summary>
        /// Returns nonzero on success. maxSize defaults to 5 * 1024 * 1024 = 5,242,880 and is
        /// passed to the native side unchanged.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        public static extern int QELInitialize([MarshalAs(UnmanagedType.LPStr)] string logPath, [MarshalAs(UnmanagedType.LPWStr)] string moduleName, ulong maxSize = 5 * 1024 * 1024);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        public static extern void QELUninitialize();

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        public static extern void QELEnable(int bEnable);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        public static extern void QELTrace([MarshalAs(UnmanagedType.LPWStr)] string fileName, uint line, [MarshalAs(UnmanagedType.LPWStr)] string log);
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        public static extern void QELInfoTrace([MarshalAs(UnmanagedType.LPWStr)] string fileName, uint line, [MarshalAs(UnmanagedType.LPWStr)] string log);
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        public static extern void QELWarningTrace([MarshalAs(UnmanagedType.LPWStr)] string fileName, uint line, [MarshalAs(UnmanagedType.LPWStr)] string log);
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        public static extern void QELErrorTrace([MarshalAs(UnmanagedType.LPWStr)] string fileName, uint line, [MarshalAs(UnmanagedType.LPWStr)] string log);
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        public static extern void QELFatalTrace([MarshalAs(UnmanagedType.LPWStr)] string fileName, uint line, [MarshalAs(UnmanagedType.LPWStr)] string log);

        /// <summary>
        /// Returns a handle for a separate log file, with IntPtr.Zero meaning failure. A handle
        /// returned here must later be passed to QELCloseLogFile.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr QELOpenLogFile([MarshalAs(UnmanagedType.LPStr)] string fileName, ulong maxSize = 5 * 1024 * 1024);
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        public static extern void QELLogFileEnable(IntPtr hFile, int bEnable);
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        public static extern void QELLogFileTrace(IntPtr hFile, [MarshalAs(UnmanagedType.LPWStr)] string fileName, uint line, [MarshalAs(UnmanagedType.LPWStr)] string log);
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        public static extern void QELLogFileInfoTrace(IntPtr hFile, [MarshalAs(UnmanagedType.LPWStr)] string fileName, uint line, [MarshalAs(UnmanagedType.LPWStr)] string log);
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        public static extern void QELLogFileWarningTrace(IntPtr hFile, [MarshalAs(UnmanagedType.LPWStr)] string fileName, uint line, [MarshalAs(UnmanagedType.LPWStr)] string log);
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        public static extern void QELLogFileErrorTrace(IntPtr hFile, [MarshalAs(UnmanagedType.LPWStr)] string fileName, uint line, [MarshalAs(UnmanagedType.LPWStr)] string log);
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        public static extern void QELLogFileFatalTrace(IntPtr hFile, [MarshalAs(UnmanagedType.LPWStr)] string fileName, uint line, [MarshalAs(UnmanagedType.LPWStr)] string log);
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        public static extern void QELCloseLogFile(IntPtr hFile);
    }

    public class Log
    {
        public enum LogType
        {
            LOG_INFO,
            LOG_WARNING,
            LOG_ERROR,
            LOG_FATAL,
        }

        public enum OutputType
        {
            ONLY_FILE,      // Only output to file.
            ONLY_CONSOLE,   // Only output to Console;
            BOTH
        }

        /// <summary>
        /// Starts as ONLY_FILE, the enum's zero value, so messages logged before Initialize go to
        /// the native library.
        /// </summary>
        private static OutputType s_eOutputType;
        /// <summary>
        /// Printed in brackets on each console line; it stays empty until Initialize sets it.
        /// </summary>
        private static string s_ModuleName = string.Empty;

        /// <summary>
        /// Sets the console color from the level, writes one line, then resets the color. An
        /// unknown LogType is reported through Verify, and the line is still written.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void TraceToConsole(string log, string fileName, uint line, string level, LogType type)
        {
            switch (type)
            {
                // Set color
                case LogType.LOG_INFO:
                    Console.ForegroundColor = ConsoleColor.Blue;
                    break;
                case LogType.LOG_WARNING:
                    Console.ForegroundColor = ConsoleColor.Yellow;
                    break;
                case LogType.LOG_ERROR:
                    Console.ForegroundColor = ConsoleColor.Red;
                    break;
                case LogType.LOG_FATAL:
                    Console.ForegroundColor = ConsoleColor.DarkRed;
                    break;
                default: QE.Verify(false); break;
            }

            Console.WriteLine($"[{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff}]{level}[{s_ModuleName}][{Path.GetFileName(fileName)}:{line}] {log}");
            // Restores the default colors so later Console output from other code is not tinted.
            Console.ResetColor();
        }

        /// <summary>
        /// Stores the mode and module name before any check, so they take effect even when this
        /// returns false. Console-only mode never touches the native library and always succeeds.
        /// The file modes need a non-empty path and module name, then return whether native
        /// initialization succeeded. AutoFlush makes System.Diagnostics.Trace listeners flush after
        /// each write.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool Initialize(string logPath = "", string moduleName = "", OutputType type = OutputType.ONLY_FILE, ulong maxSize = 5 * 1024 * 1024)
        {
            s_eOutputType = type;
            s_ModuleName = moduleName;
            System.Diagnostics.Trace.AutoFlush = true;
            if (type == OutputType.ONLY_CONSOLE) return true;
            if (logPath.Length == 0 || moduleName.Length == 0) return false;
            return API.QELInitialize(logPath, moduleName, maxSize) != 0;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Uninitialize()
        {
            // Mirrors Initialize, which skips the native library in console-only mode.
            if (s_eOutputType == OutputType.ONLY_CONSOLE) return;
            API.QELUninitialize();
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Enable(bool bEnable)
        {
            // Switches native output only; TraceToConsole never reads this setting.
            API.QELEnable(bEnable ? API.HM_TRUE : API.HM_FALSE);
        }

        /// <summary>
        /// Calls are compiled only in files that define QE_DEBUG_L3, so in a file defining just
        /// QE_DEBUG_L1 both the call and the evaluation of its arguments disappear.
        /// </summary>
        [Conditional("QE_DEBUG_L3")]
        [DebuggerStepThrough()]
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Trace(string log, [CallerFilePath] string fileName = "", [CallerLineNumber] uint line = 0)
        {
            TraceToConsole(log, fileName, line, string.Empty, LogType.LOG_INFO);
            switch (s_eOutputType)
            {
                case OutputType.ONLY_FILE:
                case OutputType.BOTH:
                    API.QELTrace(fileName, line, log); return;
                case OutputType.ONLY_CONSOLE: return;
                default: QE.Verify(false); return;
            }
        }

        /// <summary>
        /// Kept when the calling file defines any of QE_DEBUG_L1, L2 or L3, so this level survives
        /// at every debug level, while Trace needs L3. In BOTH mode the console line is written
        /// before the native call.
        /// </summary>
        [Conditional("QE_DEBUG_L1")]
        [Conditional("QE_DEBUG_L2")]
        [Conditional("QE_DEBUG_L3")]
        [DebuggerStepThrough()]
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Info(string log, [CallerFilePath] string fileName = "", [CallerLineNumber] uint line = 0)
        {
            switch (s_eOutputType)
            {
                case OutputType.ONLY_FILE: API.QELInfoTrace(fileName, line, log); return;
                case OutputType.ONLY_CONSOLE: TraceToConsole(log, fileName, line, "[Info]", LogType.LOG_INFO); return;
                case OutputType.BOTH:
                    TraceToConsole(log, fileName, line, "[Info]", LogType.LOG_INFO);
                    API.QELInfoTrace(fileName, line, log);
                    return;
                // Reached only for an OutputType value outside the three members, such as a cast
                // integer.
                default: QE.Verify(false); return;
            }
        }

        /// <summary>
        /// Same routing as Info, with the Warning tag, yellow console text and the native warning
        /// entry point.
        /// </summary>
        [Conditional("QE_DEBUG_L1")]
        [Conditional("QE_DEBUG_L2")]
        [Conditional("QE_DEBUG_L3")]
        [DebuggerStepThrough()]
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Warning(string log, [CallerFilePath] string fileName = "", [CallerLineNumber] uint line = 0)
        {
            switch (s_eOutputType)
            {
                case OutputType.ONLY_FILE: API.QELWarningTrace(fileName, line, log); return;
                case OutputType.ONLY_CONSOLE: TraceToConsole(log, fileName, line, "[Warning]", LogType.LOG_WARNING); return;
                case OutputType.BOTH:
                    TraceToConsole(log, fileName, line, "[Warning]", LogType.LOG_WARNING);
                    API.QELWarningTrace(fileName, line, log);
                    return;
                default: QE.Verify(false); return;
            }
        }

        /// <summary>
        /// Same routing as Info, with the Error tag, red console text and the native error entry
        /// point.
        /// </summary>
        [Conditional("QE_DEBUG_L1")]
        [Conditional("QE_DEBUG_L2")]
        [Conditional("QE_DEBUG_L3")]
        [DebuggerStepThrough()]
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Error(string log, [CallerFilePath] string fileName = "", [CallerLineNumber] uint line = 0)
        {
            switch (s_eOutputType)
            {
                case OutputType.ONLY_FILE: API.QELErrorTrace(fileName, line, log); return;
                case OutputType.ONLY_CONSOLE: TraceToConsole(log, fileName, line, "[Error]", LogType.LOG_ERROR); return;
                case OutputType.BOTH:
                    TraceToConsole(log, fileName, line, "[Error]", LogType.LOG_ERROR);
                    API.QELErrorTrace(fileName, line, log);
                    return;
                default: QE.Verify(false); return;
            }
        }

        /// <summary>
        /// Verify calls this method. It only records the message, and the caller keeps running.
        /// </summary>
        [Conditional("QE_DEBUG_L1")]
        [Conditional("QE_DEBUG_L2")]
        [Conditional("QE_DEBUG_L3")]
        [DebuggerStepThrough()]
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Fatal(string log, [CallerFilePath] string fileName = "", [CallerLineNumber] uint line = 0)
        {
            switch (s_eOutputType)
            {
                case OutputType.ONLY_FILE: API.QELFatalTrace(fileName, line, log); return;
                case OutputType.ONLY_CONSOLE: TraceToConsole(log, fileName, line, "[Fatal]", LogType.LOG_FATAL); return;
                case OutputType.BOTH:
                    TraceToConsole(log, fileName, line, "[Fatal]", LogType.LOG_FATAL);
                    API.QELFatalTrace(fileName, line, log);
                    return;
                default: QE.Verify(false); return;
            }
        }
    }

    /// <summary>
    /// Wraps one native log file handle. Calls must go in the order Open, level methods, Close, and
    /// the finalizer checks that Close happened.
    /// </summary>
    public class LogFile
    {
        /// <summary>
        /// IntPtr.Zero means no file is open; every method tests this value.
        /// </summary>
        public IntPtr m_hFile;

        public LogFile()
        {
            m_hFile = IntPtr.Zero;
        }

        /// <summary>
        /// Runs on the garbage collector's finalizer thread. If the object is collected while still
        /// open, it reports a fatal Verify failure and does not close the handle.
        /// </summary>
        ~LogFile()
        {
            QE.Verify(m_hFile == IntPtr.Zero);
        }

        /// <summary>
        /// Expects a closed instance. Returns false when the native side returns IntPtr.Zero, which
        /// leaves the instance closed.
        /// </summary>
        public bool Open(string filePath, ulong maxSize = 5 * 1024 * 1024)
        {
            QE.Verify(m_hFile == IntPtr.Zero);
            m_hFile = API.QELOpenLogFile(filePath, maxSize);
            return m_hFile != IntPtr.Zero;
        }

        /// <summary>
        /// After the first call the handle is zero, so repeated calls do nothing.
        /// </summary>
        public void Close()
        {
            if (m_hFile != IntPtr.Zero)
            {
                API.QELCloseLogFile(m_hFile);
                m_hFile = IntPtr.Zero;
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool IsOpened()
        {
            return m_hFile != IntPtr.Zero;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Enable(bool bEnable)
        {
            // Enabling needs an open handle; a closed one is reported through the global Log.
            QE.Verify(m_hFile != IntPtr.Zero);
            API.QELLogFileEnable(m_hFile, bEnable ? API.HM_TRUE : API.HM_FALSE);
        }

        /// <summary>
        /// Compiled only where the caller defines QE_DEBUG_L3. Like the other level methods here,
        /// it writes only to this instance's file, not to the console or the global log.
        /// </summary>
        [Conditional("QE_DEBUG_L3")]
        [DebuggerStepThrough()]
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Trace(string log, [CallerFilePath] string fileName = "", [CallerLineNumber] uint line = 0)
        {
            QE.Verify(m_hFile != IntPtr.Zero);
            API.QELLogFileTrace(m_hFile, fileName, line, log);
        }

        /// <summary>
        /// Kept at any of the three debug levels, like Log.Info. Each level method first checks
        /// that Open succeeded.
        /// </summary>
        [Conditional("QE_DEBUG_L1")]
        [Conditional("QE_DEBUG_L2")]
        [Conditional("QE_DEBUG_L3")]
        [DebuggerStepThrough()]
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Info(string log, [CallerFilePath] string fileName = "", [CallerLineNumber] uint line = 0)
        {
            QE.Verify(m_hFile != IntPtr.Zero);
            API.QELLogFileInfoTrace(m_hFile, fileName, line, log);
        }

        [Conditional("QE_DEBUG_L1")]
        [Conditional("QE_DEBUG_L2")]
        [Conditional("QE_DEBUG_L3")]
        [DebuggerStepThrough()]
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Warning(string log, [CallerFilePath] string fileName = "", [CallerLineNumber] uint line = 0)
        {
            QE.Verify(m_hFile != IntPtr.Zero);
            API.QELLogFileWarningTrace(m_hFile, fileName, line, log);
        }

        [Conditional("QE_DEBUG_L1")]
        [Conditional("QE_DEBUG_L2")]
        [Conditional("QE_DEBUG_L3")]
        [DebuggerStepThrough()]
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Error(string log, [CallerFilePath] string fileName = "", [CallerLineNumber] uint line = 0)
        {
            QE.Verify(m_hFile != IntPtr.Zero);
            API.QELLogFileErrorTrace(m_hFile, fileName, line, log);
        }

        [Conditional("QE_DEBUG_L1")]
        [Conditional("QE_DEBUG_L2")]
        [Conditional("QE_DEBUG_L3")]
        [DebuggerStepThrough()]
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Fatal(string log, [CallerFilePath] string fileName = "", [CallerLineNumber] uint line = 0)
        {
            QE.Verify(m_hFile != IntPtr.Zero);
            API.QELLogFileFatalTrace(m_hFile, fileName, line, log);
        }
    }
}
