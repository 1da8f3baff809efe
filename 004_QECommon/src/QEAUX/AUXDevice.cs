/*
 * Wraps the native AUXDevice library. Global sets the library up and tears it down. DeviceListener
 * starts a native listener on an IPC port and routes device connect and disconnect callbacks to
 * abstract handlers. Binder binds one hardware ID under a listener handle and records the capture
 * and render audio IDs reported when the bind finishes. Both wrapper classes pin themselves with a
 * GCHandle whose pointer goes to native code as the callback context, and static callback tables
 * turn that context back into the object. A binder needs the listener handle of a started
 * DeviceListener.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using QEDebug;

namespace QEAUX
{
    /// <summary>
    /// P/Invoke declarations for the native library; the wrappers treat IntPtr.Zero from the
    /// handle-returning functions as failure.
    /// </summary>
    class API
    {
        public const int HM_TRUE = 1;
        public const int HM_FALSE = 0;
        const string DLL_NAME = "AUXDevice";

        [DllImport(DLL_NAME, EntryPoint = "QEAUXInitialize", CallingConvention = CallingConvention.StdCall)]
        public static extern int QEAUXInitialize
        (
            [MarshalAs( UnmanagedType.LPStr )] string logPath
        );

        [DllImport(DLL_NAME, EntryPoint = "QEAUXUninitialize", CallingConvention = CallingConvention.StdCall)]
        public static extern void QEAUXUninitialize();

        [DllImport(DLL_NAME, EntryPoint = "QEAUXStartListener", CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr QEAUXStartListener
        (
            UInt16 ipcPort,
            in DEVICE_CALLBACKS callbacks,
            IntPtr context,
            UInt32 tryActivateAudioDeviceTimes
        );

        [DllImport(DLL_NAME, EntryPoint = "QEAUXStopListener", CallingConvention = CallingConvention.StdCall)]
        public static extern int QEAUXStopListener( IntPtr hListener );

        [DllImport(DLL_NAME, EntryPoint = "QEAUXBind", CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr QEAUXBind
        (
            IntPtr hListener,
            [MarshalAs( UnmanagedType.LPWStr )] string auxHardwareID,
            in BIND_CALLBACKS callbacks,
            IntPtr context
        );

        [DllImport(DLL_NAME, EntryPoint = "QEAUXUnbind", CallingConvention = CallingConvention.StdCall)]
        public static extern int QEAUXUnbind
        (
            IntPtr hBinder,
            int bPersistent
        );
    };

    public class Global
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        static public bool Initialize( string logPath )
        { 
            // Only HM_FALSE (zero) counts as failure; any other return value is treated as
            // success.
            return API.QEAUXInitialize( logPath ) != API.HM_FALSE; 
        }

        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        static public void Uninitialize()
        {
            API.QEAUXUninitialize();
        }
    }

    public abstract class Binder
    {
        /// <summary>
        /// Native binder handle, nonzero while a bind is held; the finalizer expects it back at
        /// zero.
        /// </summary>
        public IntPtr m_hBinder;
        /// <summary>
        /// Keeps this object alive and supplies the context pointer for a pending bind; allocated
        /// in BindAUX and freed either when the bind call fails or when the finish callback
        /// arrives.
        /// </summary>
        private GCHandle m_GCHandle;
        /// <summary>
        /// Audio device IDs reported by a finished bind, keyed by ID, with true for the capture ID
        /// and false for the render ID.
        /// </summary>
        private SortedList<string, bool> m_AudioBindList = new SortedList<string, bool>();

        public Binder()
        {
            m_hBinder = IntPtr.Zero;
        }

        /// <summary>
        /// Releases nothing itself; it only checks that UnbindAUX cleared the handle and the bind
        /// callback released the GCHandle before collection.
        /// </summary>
        ~Binder()
        {
            QEDebug.QE.Verify( m_hBinder == IntPtr.Zero );
            QEDebug.QE.Verify( !m_GCHandle.IsAllocated );
        }

        public bool BindAUX( IntPtr hListener, string hardwareID )
        {
            return BindAUX( hListener, hardwareID, CALLBACKS );
        }

        public void UnbindAUX( bool bPersistent )
        {
            // With no bind held this makes no native call, but the audio list is still cleared.
            if ( m_hBinder != IntPtr.Zero )
            {
                // bPersistent is passed as HM_TRUE or HM_FALSE, and the handle is zeroed
                // afterwards so a later BindAUX meets its precondition.
                QEDebug.QE.Verify( API.QEAUXUnbind( m_hBinder, bPersistent ? API.HM_TRUE : API.HM_FALSE ) != API.HM_FALSE );
                m_hBinder = IntPtr.Zero;
            }
            m_AudioBindList.Clear();
        }

        public bool IsAUXBound()
        {
            return ( m_hBinder != IntPtr.Zero );
        }

        // 指定蓝牙耳机绑定的Audio设备（可选）
        public bool IsAudioBound()
        {
            return m_AudioBindList.Count > 0;
        }

        /// <summary>
        /// Runs from the native finish callback, and overrides must call the base to free the
        /// GCHandle. SortedList.Add throws ArgumentException on a key already present, so a capture
        /// ID equal to the render ID cannot be stored twice.
        /// </summary>
        protected virtual void OnBindSuccess( BIND_DEVICE_INFO info )
        {
            if ( info.pCaptureID != null )
            {
                QEDebug.QE.Verify( info.pCaptureID != string.Empty );
                m_AudioBindList.Add( info.pCaptureID, true );
            }
            if ( info.pRenderID != null )
            {
                QEDebug.QE.Verify( info.pRenderID != string.Empty );
                m_AudioBindList.Add( info.pRenderID, false );
            }

            // The bind attempt is over here, so the context handle taken in BindAUX is released
            // now rather than in UnbindAUX.
            QEDebug.QE.Verify( m_GCHandle.IsAllocated );
            m_GCHandle.Free();
        }

        protected virtual void OnBindFailure()
        {
            QEDebug.QE.Verify( m_GCHandle.IsAllocated );
            m_GCHandle.Free();
        }

        protected bool BindAUX( IntPtr hListener, string hardwareID, in BIND_CALLBACKS callbakcs )
        {
            // Preconditions: a started listener, a non-empty ID, and no bind or pending handle
            // already held.
            QEDebug.QE.Verify( hListener != IntPtr.Zero );
            QEDebug.QE.Verify( !string.IsNullOrEmpty( hardwareID ) );
            QEDebug.QE.Verify( m_hBinder == IntPtr.Zero );
            QEDebug.QE.Verify( !m_GCHandle.IsAllocated );
            m_GCHandle = GCHandle.Alloc( this );
            // The GCHandle pointer goes to native code as context and comes back in
            // OnBindFinishedProc.
            m_hBinder = API.QEAUXBind( hListener, hardwareID, callbakcs, GCHandle.ToIntPtr( m_GCHandle ) );
            if ( m_hBinder == IntPtr.Zero )
            {
                // No finish callback follows a zero handle, so the GCHandle is freed here and
                // m_hBinder stays zero.
                m_GCHandle.Free();
                return false;
            }
            return true;
        }

        /// <summary>
        /// Being static, this field keeps the delegate reachable, so the function pointer handed to
        /// native code stays valid for every binder.
        /// </summary>
        private static BIND_CALLBACKS CALLBACKS = new BIND_CALLBACKS
        {
            OnBindFinished = new OnBindFinished( OnBindFinishedProc )
        };

        private static void OnBindFinishedProc( IntPtr context, IntPtr hInfo )
        {
            QEDebug.QE.Verify( context != IntPtr.Zero );
            Binder binder = QECommon.ClassConvert.IntPtrToClass<Binder>( context );
            // A zero info pointer signals a failed bind; otherwise the native record is copied
            // into a managed struct before the handler runs.
            if ( hInfo == IntPtr.Zero )
            {
                binder.OnBindFailure();
                return;
            }

            BIND_DEVICE_INFO info = GetBindDeviceInfo( hInfo );
            binder.OnBindSuccess( info );
        }

        public static BIND_DEVICE_INFO GetBindDeviceInfo( IntPtr hInfo )
        {
            // Copies the native record into a new managed BIND_DEVICE_INFO; the native memory is
            // not freed here.
            return Marshal.PtrToStructure<BIND_DEVICE_INFO>( hInfo );
        }
    }

    public abstract class DeviceListener
    {
        /// <summary>
        /// Pins this listener for the native context; whether it is allocated also serves as the
        /// started flag that Stop checks.
        /// </summary>
        private GCHandle m_GCHandle;
        protected IntPtr m_Listener;

        public DeviceListener()
        {
            m_Listener = IntPtr.Zero;
        }

        ~DeviceListener()
        {
            QEDebug.QE.Verify( !m_GCHandle.IsAllocated );
            QEDebug.QE.Verify( m_Listener == IntPtr.Zero );
        }

        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        public bool Start( UInt16 ipcPort, string audioServicePath )
        {
            // Uses the shared static callbacks and the default of zero activation attempts.
            return Start( ipcPort, CALLBACKS );
        }

        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        public void Stop()
        {
            // A listener that never started, or whose start failed, leaves the handle unallocated,
            // so Stop does nothing then.
            if ( m_GCHandle.IsAllocated )
            {
                QEDebug.QE.Verify( m_Listener != IntPtr.Zero );
                // The listener is stopped before the handle is freed, because that handle is the
                // context its callbacks receive.
                API.QEAUXStopListener( m_Listener );
                m_Listener = IntPtr.Zero;
                m_GCHandle.Free();
            }
        }

        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        protected bool Start( UInt16 ipcPort, in DEVICE_CALLBACKS callbacks, UInt32 tryActivateAudioDeviceTimes = 0 )
        {
            QEDebug.QE.Verify( !m_GCHandle.IsAllocated );
            m_GCHandle = GCHandle.Alloc( this );
            // tryActivateAudioDeviceTimes passes straight through to native code.
            m_Listener = API.QEAUXStartListener( ipcPort, callbacks, GCHandle.ToIntPtr( m_GCHandle ), tryActivateAudioDeviceTimes );
            if ( m_Listener != IntPtr.Zero )
            {
                return true;
            }
            m_GCHandle.Free();
            return false;
        }

        /// <summary>
        /// Static and readonly so both delegates stay reachable while native code holds their
        /// function pointers.
        /// </summary>
        private static readonly DEVICE_CALLBACKS CALLBACKS = new DEVICE_CALLBACKS
        {
            OnDeviceConnected = new OnDeviceConnected( OnDeviceConnectedProc ),
            OnDeviceDisconnected = new OnDeviceDisconnected( OnDeviceDisconnectedProc ),
        };

        private static void OnDeviceConnectedProc( IntPtr context, IntPtr hDevice )
        {
            QEDebug.QE.Verify( context != IntPtr.Zero );
            QEDebug.QE.Verify( hDevice != IntPtr.Zero );
            QEAUX.DeviceListener listener = QECommon.ClassConvert.IntPtrToClass<DeviceListener>( context );
            DEVICE_INFO info = GetDeviceInfo( hDevice );
            // The raw hDevice pointer is passed on along with the copied info.
            listener.OnDeviceConnected( info, hDevice );
        }

        private static void OnDeviceDisconnectedProc( IntPtr context, string deviceID )
        {
            QEDebug.QE.Verify( context != IntPtr.Zero );
            QEAUX.DeviceListener listener = QECommon.ClassConvert.IntPtrToClass<DeviceListener>( context );
            listener.OnDeviceDisconnected( deviceID );
        }

        /// <summary>
        /// Reads a native record laid out as three wide-string pointers followed by a 32-bit flag.
        /// Each pointer is read, converted with PtrToStringUni, and the cursor is advanced by
        /// IntPtr.Size. In a 64-bit process the strings sit at offsets 0, 8 and 16 and the flag at
        /// 24. Any nonzero flag means a capture device.
        /// </summary>
        public static DEVICE_INFO GetDeviceInfo( IntPtr hDevice )
        {
            DEVICE_INFO info = new DEVICE_INFO();
            string? pTmpStr = Marshal.PtrToStringUni( Marshal.ReadIntPtr( hDevice ) );
            QEDebug.QE.Verify( pTmpStr != null );
            info.HardwareID = pTmpStr;
            hDevice += IntPtr.Size;
            pTmpStr = Marshal.PtrToStringUni( Marshal.ReadIntPtr( hDevice ) );
            QEDebug.QE.Verify( pTmpStr != null );
            info.DeviceID = pTmpStr;
            hDevice += IntPtr.Size;
            pTmpStr = Marshal.PtrToStringUni( Marshal.ReadIntPtr( hDevice ) );
            QEDebug.QE.Verify( pTmpStr != null );
            info.Name = pTmpStr;
            hDevice += IntPtr.Size;
            info.bCapture = Marshal.ReadInt32( hDevice ) != 0;
            return info;
        }

        protected abstract void OnDeviceConnected( in DEVICE_INFO deviceInfo, IntPtr hDevice );
        protected abstract void OnDeviceDisconnected( string deviceID );
    }
}
