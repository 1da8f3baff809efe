/*
 * Wraps the native FileDevice library as a managed device that receives data through a native
 * callback. Global starts and stops the library. Device.Open roots the instance with a GCHandle
 * and passes that handle as the native context, so the static OnDataReadProc can find its Device,
 * call the virtual OnDataRead and release the buffer. Close shuts the native handle and frees the
 * GCHandle, so every successful Open needs a matching Close.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

using QECommon;
using QEDebug;


namespace   QEFile
{
    internal class API
    {
        ////  Const
        public  const   int HM_TRUE         = 1;
        /// <summary>
        /// Native calls return int, and the wrappers below treat any value other than HM_FALSE as
        /// success, so a return of 2 also counts as true.
        /// </summary>
        public  const   int HM_FALSE        = 0;

        private const   string  DLL_NAME    = "FileDevice";


        ////  Functions
        [DllImport( DLL_NAME, EntryPoint = "QEFDInitialize", CallingConvention = CallingConvention.StdCall )]
        public static extern int    QEFDInitialize( [MarshalAs( UnmanagedType.LPStr )] string logPath );
        [DllImport( DLL_NAME, EntryPoint = "QEFDUninitialize", CallingConvention = CallingConvention.StdCall )]
        public static extern void   QEFDUninitialize( );

        [DllImport( DLL_NAME, EntryPoint = "QEFDOpenDevice", CallingConvention = CallingConvention.StdCall )]
        public static extern IntPtr QEFDOpenDevice( [MarshalAs( UnmanagedType.LPStr )] string devicePath, in DEVICE_CALLBACKS callbacks, IntPtr context );
        [DllImport( DLL_NAME, EntryPoint = "QEFDWrite", CallingConvention = CallingConvention.StdCall )]
        public static extern int    QEFDWrite( IntPtr hDevice, uint dataLength, IntPtr data );
        [DllImport( DLL_NAME, EntryPoint = "QEFDReleaseReadData", CallingConvention = CallingConvention.StdCall )]
        public static extern int    QEFDReleaseReadData( IntPtr hDevice, IntPtr data );
        [DllImport( DLL_NAME, EntryPoint = "QEFDCloseDevice", CallingConvention = CallingConvention.StdCall )]
        public static extern int    QEFDCloseDevice( IntPtr hDevice );
    }


    ////  For Global and Device
    public class   Global
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        public static bool      Initialize( string logPath ) { return API.QEFDInitialize( logPath ) != API.HM_FALSE; }
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        public static void      Uninitialize( ) { API.QEFDUninitialize( ); }
    }


    public class   Device
    {
        ////  Data
        public       IntPtr  m_hDevice;
        /// <summary>
        /// Normal GCHandle that keeps this object reachable while native code holds it as callback
        /// context. It is allocated in Open and freed by Close or by a failed Open.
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
            // These lines only check state: since the GCHandle roots the object, the finalizer can
            // run only once Close or a failed Open has released it.
            QE.Verify( m_hDevice == IntPtr.Zero );
            QE.Verify( !m_GCHandle.IsAllocated );
        }
        public bool     Open( string devicePath ) { return  Open( devicePath, CALLBACKS ); }
        public void     Close( )
        {
            if( m_hDevice != IntPtr.Zero )
            {
                Log.Info( "HID device close begin. Path=" + m_Path );

                QE.Verify( API.QEFDCloseDevice( m_hDevice ) != API.HM_FALSE );

                Log.Info( "HID device close end. Path=" + m_Path );

                // These fields are cleared after the native close so the log lines above still
                // show the path. Freeing the GCHandle last lets the object be collected.
                m_hDevice   =  IntPtr.Zero;
                m_Path      =  string.Empty;
                m_GCHandle.Free( );
            }
        }
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        public bool     IsOpened( ) { return  m_hDevice != IntPtr.Zero; }
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        public string   GetPath( ) { QE.Verify( m_hDevice != IntPtr.Zero );  QE.Verify( m_Path.Length != 0 );  return  m_Path; }
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        public bool     Write( uint dataLength, IntPtr data )
        {
            QE.Verify( m_hDevice != IntPtr.Zero );
            return  API.QEFDWrite( m_hDevice, dataLength, data ) != API.HM_FALSE;
        }
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        public bool     ReleaseReadData( IntPtr data )
        {
            QE.Verify( m_hDevice != IntPtr.Zero );
            return  API.QEFDReleaseReadData( m_hDevice, data ) != API.HM_FALSE;
        }


        ////  Internal functions
        protected virtual void  OnDataRead( uint dataLength, IntPtr data )
        {
        }

        protected void   ReleaseMessage( IntPtr data )
        {
            // Asserts instead of returning a result, because it runs inside the callback right
            // after OnDataRead, so overrides must be done with data before they return.
            QE.Verify( API.QEFDReleaseReadData( m_hDevice, data ) != API.HM_FALSE );
        }

        protected bool   Open( string devicePath, in DEVICE_CALLBACKS callbacks )
        {
            QE.Verify( m_hDevice == IntPtr.Zero );
            QE.Verify( m_Path.Length == 0 );
            // Preconditions: the device must not already be open, so a second Open without a Close
            // fails these checks.
            QE.Verify( !m_GCHandle.IsAllocated );

            m_GCHandle      =  GCHandle.Alloc( this );

            IntPtr  hDevice =  API.QEFDOpenDevice( devicePath, in callbacks, GCHandle.ToIntPtr(m_GCHandle) );
            if( hDevice != IntPtr.Zero )
            {
                this.m_hDevice  =  hDevice;
                this.m_Path     =  devicePath;
                return  true;
            }

            // Freed on failure so the object is not left rooted and Open can be tried again.
            m_GCHandle.Free( );

            return  false;
        }


        ////  Callbacks
        private static readonly DEVICE_CALLBACKS     CALLBACKS = new DEVICE_CALLBACKS{ OnDataRead = OnDataReadProc };

        /// <summary>
        /// Native read callback: converts the context back to the Device, lets the override consume
        /// data, then returns the buffer to the library.
        /// </summary>
        private static void     OnDataReadProc( IntPtr context, uint dataLength, IntPtr data )
        {
            QE.Verify( context != IntPtr.Zero );

            Device  device  =  ClassConvert.IntPtrToClass<Device>( context );

            device.OnDataRead( dataLength, data );
            device.ReleaseMessage( data );
        }
    }
}
