/*
 * Connects a managed object to a named IPC service through the native API and receives service
 * messages via a callback. Start roots the instance with a GCHandle and passes its address as the
 * connection context, so the static OnMessageProc can find the ClientIPC and call the virtual
 * OnMessage. Messages are sent one-way, sent with an expected reply ID and timeout, or first
 * wrapped in a ConsistentMsg. Stop closes the connection and frees the GCHandle, and it must run
 * before finalization.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

using QECommon;
using QEDebug;


namespace   QEIPC
{
    public class   ClientIPC
    {
        ////  Data
        public       IntPtr  m_hIPC;
        /// <summary>
        /// Allocated in Start and freed in Stop or on a failed connect; while it is allocated it
        /// keeps this object alive.
        /// </summary>
        private      GCHandle    m_GCHandle;


        ////  Functions
        public unsafe   ClientIPC( )
        {
            m_hIPC   =  IntPtr.Zero;
        }
        ~ClientIPC( )
        {
            ////  NOTE: Do NOT call Stop() explicitly in this function, because Stop() has side-effect. Users can call Stop()
            ////  NOTE: explicitly before this function is called.
            QE.Verify( m_hIPC == IntPtr.Zero );
            QE.Verify( !m_GCHandle.IsAllocated );
        }

        public bool     Start( Client client, string ipcName )
        {
            // The public Start uses the shared callbacks and connects with bAutoReleaseMessage set
            // to true.
            return  Start( client, ipcName, CALLBACKS, true );
        }
        public void    Stop( )
        {
            if( m_hIPC != IntPtr.Zero )
            {
                QE.Verify( API.QEICloseClientIPC( m_hIPC ) != API.HM_FALSE );

                m_hIPC   =  IntPtr.Zero;

                // Freed only when a connection was open, so calling Stop again does nothing.
                m_GCHandle.Free( );
            }
        }
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        public bool     IsStarted( ) { return  m_hIPC != IntPtr.Zero; }


        ////  Convenient message functions
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        public ConsistentMsg    CreateConsistentMessage( IntPtr msg )
        {
            QE.Verify( m_hIPC != IntPtr.Zero );

            // Returns null rather than throwing when the native call yields nothing, so callers
            // must check the result.
            IntPtr  cmsg    =  API.QEICreateConsistentMsgByteArray( m_hIPC, msg );
            if( cmsg != IntPtr.Zero )
            {
                return  new ConsistentMsg( cmsg );
            }

            return  null;
        }

        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        public ConsistentMsg    CreateConsistentMessage( in IPC_MSG msg )
        {
            QE.Verify( m_hIPC != IntPtr.Zero );

            IntPtr  cmsg    =  API.QEICreateConsistentMsg( m_hIPC, in msg );
            if( cmsg != IntPtr.Zero )
            {
                return  new ConsistentMsg( cmsg );
            }

            return  null;
        }

        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        public bool     SendMessage( IntPtr msg )
        {
            QE.Verify( m_hIPC != IntPtr.Zero );
            return  API.QEISendMsgToServiceByteArray( m_hIPC, msg ) != API.HM_FALSE;
        }
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        public bool     SendMessage( in IPC_MSG msg )
        {
            QE.Verify( m_hIPC != IntPtr.Zero );
            return  API.QEISendMsgToService( m_hIPC, in msg ) != API.HM_FALSE;
        }

        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        public IntPtr   SendMessage( IntPtr msg, uint expectedMsgID, uint timeout = 4294967295 )
        {
            QE.Verify( m_hIPC != IntPtr.Zero );
            return  API.QEISendSyncMsgToServiceByteArray( m_hIPC, msg, expectedMsgID, timeout );
        }
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        public IntPtr   SendMessage( in IPC_MSG msg, uint expectedMsgID, uint timeout = 4294967295 )
        {
            QE.Verify( m_hIPC != IntPtr.Zero );
            return  API.QEISendSyncMsgToService( m_hIPC, in msg, expectedMsgID, timeout );
        }


        ////  Internal functions
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        protected void   ReleaseMessage( IntPtr msg )
        {
            QE.Verify( m_hIPC != IntPtr.Zero );
            QE.Verify( API.QEIReleaseServiceMsg( m_hIPC, msg ) != API.HM_FALSE );
        }

        protected virtual void  OnMessage( IntPtr msg )
        {
        }

        protected bool   Start( Client client, string ipcName, in CLIENT_IPC_CALLBACKS callbacks, bool bAutoReleaseMessage )
        {
            QE.Verify( client != null );
            QE.Verify( m_hIPC == IntPtr.Zero );
            QE.Verify( !m_GCHandle.IsAllocated );

            m_GCHandle      =  GCHandle.Alloc( this );

            // The connection is made on client.m_hClient, and the bool flag is converted to
            // HM_TRUE or HM_FALSE for the native API.
            IntPtr  hClient =  API.QEIConnectIPC( client.m_hClient, ipcName, GCHandle.ToIntPtr(m_GCHandle), in callbacks, bAutoReleaseMessage ? API.HM_TRUE : API.HM_FALSE );
            if( hClient != IntPtr.Zero )
            {
                this.m_hIPC  =  hClient;
                return  true;
            }

            Log.Error( "QEIConnectIPC failed." + ipcName );

            // Freed on failure so a later Start passes the checks above.
            m_GCHandle.Free( );

            return  false;
        }


        ////  Callbacks
        private static readonly CLIENT_IPC_CALLBACKS     CALLBACKS = new CLIENT_IPC_CALLBACKS{ OnServiceMessage = OnMessageProc };

        private static void     OnMessageProc( IntPtr context, IntPtr msg )
        {
            // Unlike the device callbacks, this callback does not release msg; ReleaseMessage is
            // left for subclasses to call.
            QE.Verify( context != IntPtr.Zero );

            ClientIPC  client   =   ClassConvert.IntPtrToClass<ClientIPC>( context );
            client.OnMessage( msg );
        }
    }
}
