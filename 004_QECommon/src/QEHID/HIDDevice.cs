/*
 * Wraps the native HIDDevice library as a managed HID device that sends output and feature reports
 * and receives input reports through a native callback. Global starts and stops the library.
 * Device.Open roots the instance with a GCHandle whose address becomes the native context, so the
 * static OnInputReportProc can map each input report back to its Device, run the virtual
 * OnInputReport and then release the report buffer. Close ends the native handle and frees the
 * GCHandle, and the finalizer only checks that this has happened.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

using QECommon;
using QEDebug;


namespace   QEHID
{
    internal class API
    {
        ////  Const
        public  const   int HM_TRUE         = 1;
        /// <summary>
        /// As with the other native wrappers here, any return other than HM_FALSE is read as
        /// success.
        /// </summary>
        public  const   int HM_FALSE        = 0;

        private const   string  DLL_NAME    = "HIDDevice";


        ////  Functions
        [DllImport( DLL_NAME, EntryPoint = "QEHDInitialize", CallingConvention = CallingConvention.StdCall )]
        public static extern int    QEHDInitialize( [MarshalAs( UnmanagedType.LPStr )] string logPath );
        [DllImport( DLL_NAME, EntryPoint = "QEHDUninitialize", CallingConvention = CallingConvention.StdCall )]
        public static extern void   QEHDUninitialize( );

        [DllImport( DLL_NAME, EntryPoint = "QEHDOpenHIDDevice", CallingConvention = CallingConvention.StdCall )]
        public static extern IntPtr QEHDOpenHIDDevice( [MarshalAs( UnmanagedType.LPStr )] string devicePath, in DEVICE_CALLBACKS callbacks, IntPtr context );
        /// <summary>
        /// Each report call is declared twice under one entry point: once taking an HID_MSG_HEADER
        /// by reference and once taking a raw pointer, so callers can pass either a struct or
        /// unmanaged memory.
        /// </summary>
        [DllImport( DLL_NAME, EntryPoint = "QEHDWriteOutputReport", CallingConvention = CallingConvention.StdCall )]
        public static extern int    QEHDWriteOutputReport( IntPtr hDevice, uint dataLength, in HID_MSG_HEADER data );
        [DllImport( DLL_NAME, EntryPoint = "QEHDSendFeatureReport", CallingConvention = CallingConvention.StdCall )]
        public static extern int    QEHDSendFeatureReport( IntPtr hDevice, uint dataLength, in HID_MSG_HEADER data );
        [DllImport( DLL_NAME, EntryPoint = "QEHDGetFeatureReport", CallingConvention = CallingConvention.StdCall )]
        public static extern int    QEHDGetFeatureReport( IntPtr hDevice, uint dataLength, ref HID_MSG_HEADER data );
        [DllImport( DLL_NAME, EntryPoint = "QEHDWriteOutputReport", CallingConvention = CallingConvention.StdCall )]
        public static extern int    QEHDWriteOutputReport( IntPtr hDevice, uint dataLength, IntPtr data );
        [DllImport( DLL_NAME, EntryPoint = "QEHDSendFeatureReport", CallingConvention = CallingConvention.StdCall )]
        public static extern int    QEHDSendFeatureReport( IntPtr hDevice, uint dataLength, IntPtr data );
        [DllImport( DLL_NAME, EntryPoint = "QEHDGetFeatureReport", CallingConvention = CallingConvention.StdCall )]
        public static extern int    QEHDGetFeatureReport( IntPtr hDevice, uint dataLength, IntPtr data );
        [DllImport( DLL_NAME, EntryPoint = "QEHDReleaseReportData", CallingConvention = CallingConvention.StdCall )]
        public static extern int    QEHDReleaseReportData( IntPtr hDevice, IntPtr data );
        [DllImport( DLL_NAME, EntryPoint = "QEHDCloseHIDDevice", CallingConvention = CallingConvention.StdCall )]
        public static extern int    QEHDCloseHIDDevice( IntPtr hDevice );
    }


    public class   Global
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        public static bool      Initialize( string logPath ) { return API.QEHDInitialize( logPath ) != API.HM_FALSE; }
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        public static void      Uninitialize( ) { API.QEHDUninitialize( ); }
    }


    public class   Device
    {
        ////  Data
        public       IntPtr  m_hDevice;
        /// <summary>
        /// Keeps the object reachable while native code holds its address, and its IsAllocated
        /// state must track m_hDevice.
        /// </summary>
        private      GCHandle    m_GCHandle;
        protected       string  m_Path      = string.Empty;


        ////  Functions
        public unsafe   Device( )
        {
            m_hDevice        =  IntPtr.Zero;
        }
        ~Device( )
        {
            // These lines only check state: the GCHandle roots the object until Close or a failed
            // Open frees it, so the finalizer should not run while the device is open.
            QE.Verify( m_hDevice == IntPtr.Zero );
            QE.Verify( !m_GCHandle.IsAllocated );
        }
        public static string  ResolvePath( string devicePath )
        {
            // Returns the path unchanged, and Open sends every path through here before calling
            // the native open.
            return  devicePath;
        }
        public bool     Open( string devicePath ) { return  Open( devicePath, CALLBACKS ); }
        public void     Close( )
        {
            if( m_hDevice != IntPtr.Zero )
            {
                Log.Info( "HID device close begin. Path=" + m_Path );

                QE.Verify( API.QEHDCloseHIDDevice( m_hDevice ) != API.HM_FALSE );

                Log.Info( "HID device close end. Path=" + m_Path );

                // Reset after the native close so the log lines still show the path. The GCHandle
                // is freed last so the object can be collected.
                m_hDevice   =  IntPtr.Zero;
                m_Path      =  string.Empty;
                m_GCHandle.Free( );
            }
        }
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        public bool     IsOpened( ) { return  m_hDevice != IntPtr.Zero; }
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        public string   GetPath( ) { return  m_Path; }
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        public IntPtr   GetHandle( ) { return  m_hDevice; }
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        public bool     WriteOutputReport( uint dataLength, in HID_MSG_HEADER data )
        {
            // The header goes by reference through in, so it is not copied back, and dataLength is
            // passed to the native call as given.
            QE.Verify( m_hDevice != IntPtr.Zero );
            return  API.QEHDWriteOutputReport( m_hDevice, dataLength, in data ) != API.HM_FALSE;
        }
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        public bool     SendFeatureReport( uint dataLength, in HID_MSG_HEADER data )
        {
            QE.Verify( m_hDevice != IntPtr.Zero );
            return  API.QEHDSendFeatureReport( m_hDevice, dataLength, in data ) != API.HM_FALSE;
        }
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        public bool     GetFeatureReport( uint dataLength, ref HID_MSG_HEADER data )
        {
            // ref lets the native call fill the caller's header in place.
            QE.Verify( m_hDevice != IntPtr.Zero );
            return  API.QEHDGetFeatureReport( m_hDevice, dataLength, ref data ) != API.HM_FALSE;
        }
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        public bool     WriteOutputReport( uint dataLength, IntPtr data )
        {
            QE.Verify( m_hDevice != IntPtr.Zero );
            return  API.QEHDWriteOutputReport( m_hDevice, dataLength, data ) != API.HM_FALSE;
        }
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        public bool     SendFeatureReport( uint dataLength, IntPtr data )
        {
            QE.Verify( m_hDevice != IntPtr.Zero );
            return  API.QEHDSendFeatureReport( m_hDevice, dataLength, data ) != API.HM_FALSE;
        }
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        public bool     GetFeatureReport( uint dataLength, ref IntPtr data )
        {
            QE.Verify( m_hDevice != IntPtr.Zero );
            return  API.QEHDGetFeatureReport( m_hDevice, dataLength, data ) != API.HM_FALSE;
        }
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        public bool     ReleaseReportData( IntPtr data )
        {
            QE.Verify( m_hDevice != IntPtr.Zero );
            // Returns the result to the caller, while ReleaseMessage asserts it instead; both hand
            // a report buffer back to the native library.
            return  API.QEHDReleaseReportData( m_hDevice, data ) != API.HM_FALSE;
        }


        ////  Internal functions
        protected virtual void  OnInputReport( uint dataLength, IntPtr data )
        {
        }

        protected void   ReleaseMessage( IntPtr data )
        {
            // Called from OnInputReportProc right after OnInputReport, so an override must copy
            // anything it needs from data before returning.
            QE.Verify( API.QEHDReleaseReportData( m_hDevice, data ) != API.HM_FALSE );
        }

        protected bool   Open( string devicePath, in DEVICE_CALLBACKS callbacks )
        {
            QE.Verify( m_hDevice == IntPtr.Zero );
            QE.Verify( m_Path.Length == 0 );
            // Preconditions: the device must be closed, with no path and no GCHandle, so calling
            // Open twice without Close trips these checks.
            QE.Verify( !m_GCHandle.IsAllocated );

            m_GCHandle      =  GCHandle.Alloc( this );

            // The resolved path goes to the native call, but m_Path stores the caller's original
            // string.
            IntPtr  hDevice =  API.QEHDOpenHIDDevice( ResolvePath(devicePath), in callbacks, GCHandle.ToIntPtr(m_GCHandle) );
            if( hDevice != IntPtr.Zero )
            {
                Log.Info( $"HID device opened, handle={hDevice}, path={devicePath}" );

                this.m_hDevice  =  hDevice;
                this.m_Path     =  devicePath;
                return  true;
            }

            // Freed on failure so the object is not left rooted and Open can be retried.
            m_GCHandle.Free( );

            return  false;
        }


        ////  Callbacks
        private static readonly DEVICE_CALLBACKS     CALLBACKS = new DEVICE_CALLBACKS{ OnInputReport = OnInputReportProc };

        /// <summary>
        /// Native input-report callback: turns the context back into the Device, lets the override
        /// consume the report, then releases it.
        /// </summary>
        private static void     OnInputReportProc( IntPtr context, uint dataLength, IntPtr data )
        {
            QE.Verify( context != IntPtr.Zero );

            Device  device  =  ClassConvert.IntPtrToClass<Device>( context );

            device.OnInputReport( dataLength, data );
            device.ReleaseMessage( data );
        }
    }
}
