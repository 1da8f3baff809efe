/*
 * Connects a managed crash callback to the native QECrashDump library and lets callers write a
 * dump on demand. Initialize pins the object with a GCHandle, passes its pointer as the context,
 * and registers a static callback table. When native code reports a crash, OnCrashedProc turns the
 * context back into the object and calls the stored delegate. The stored delegate also serves as
 * the initialized flag that Uninitialize checks.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using QEDebug;

namespace QEDUMP
{
    class API
    {
        public const int HM_TRUE = 1;
        public const int HM_FALSE = 0;
        const string DLL_NAME = "QECrashDump";

        [DllImport(DLL_NAME, EntryPoint = "QECHInitialize", CallingConvention = CallingConvention.StdCall)]
        public static extern int QECHInitialize
        (
            [MarshalAs( UnmanagedType.LPWStr )] string? moduleName,
            IntPtr context,
            in QE_CRASH_HANDLER_CALLBACKS callbacks
        );

        [DllImport(DLL_NAME, EntryPoint = "QECHDump", CallingConvention = CallingConvention.StdCall)]
        public static extern int QECHDump
        (
            [MarshalAs( UnmanagedType.LPWStr )] string? dumpFilePath
        );

        [DllImport(DLL_NAME, EntryPoint = "QECHUninitialize", CallingConvention = CallingConvention.StdCall)]
        public static extern void QECHUninitialize();
    }

    public class QECrashDump
    {
        public delegate void OnProcessCrashed( string? crashInfo, string? dumpFilePath );
        private OnProcessCrashed? m_pCrashCallback;
        private GCHandle m_GCHandle;

        /// <summary>
        /// Static, so the delegate whose function pointer native code keeps stays reachable for the
        /// life of the process.
        /// </summary>
        static readonly QE_CRASH_HANDLER_CALLBACKS s_CrashCallbakcs = new QE_CRASH_HANDLER_CALLBACKS
        {
            OnCrashed = new QECHOnCrashed( OnCrashedProc )
        };

        private static void OnCrashedProc( IntPtr context, string? crashInfo, string? dumpFilePath )
        {
            QEDebug.QE.Verify( context != IntPtr.Zero );
            QECrashDump crashDump = QECommon.ClassConvert.IntPtrToClass<QECrashDump>( context );

            // Set only between a successful Initialize and Uninitialize, so a crash report outside
            // that window fails this check.
            QEDebug.QE.Verify( crashDump.m_pCrashCallback != null );
            crashDump.m_pCrashCallback( crashInfo, dumpFilePath );
        }

        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        public bool Initialize( string? moduleName, OnProcessCrashed callback )
        {
            QEDebug.QE.Verify( m_pCrashCallback == null );      // Initialize 不可重入
            QEDebug.QE.Verify( !m_GCHandle.IsAllocated );
            m_GCHandle = GCHandle.Alloc( this );
            // Stored before the native call because OnCrashedProc needs it as soon as the handler
            // is registered.
            m_pCrashCallback = callback;
            if ( API.QECHInitialize( moduleName, GCHandle.ToIntPtr( m_GCHandle ), s_CrashCallbakcs ) == API.HM_FALSE )
            {
                // Both fields are rolled back, so a failed Initialize leaves the object ready for
                // another attempt.
                m_GCHandle.Free();
                m_pCrashCallback = null;
                return false;
            }
            return true;
        }

        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        public void Uninitialize()
        {
            if ( m_pCrashCallback != null )
            {
                QEDebug.QE.Verify( m_GCHandle.IsAllocated );
                // Native uninitialization comes before freeing the handle that native code holds
                // as its context.
                API.QECHUninitialize();
                m_GCHandle.Free();
                m_pCrashCallback = null;
            }
        }

        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        public bool CreateDump( string? dumpFilePath )
        {
            // Not gated on Initialize; a null path is marshaled as a null pointer.
            return API.QECHDump( dumpFilePath ) != API.HM_FALSE;
        }
    }
}
