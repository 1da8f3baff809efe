using System.Buffers;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using QECommon;
using QEDebug;

namespace QEIPC
{
    /// <summary>
    /// Interface for listening to client connection events.
    /// </summary>
    public interface IClientConnectionListener
    {
        /// <summary>
        /// Called when a client connects.
        /// </summary>
        /// <param name="id">The ID of the connected client.</param>
        /// <param name="info">Additional info about the connection.</param>
        void OnClientConnected(string id, string info);

        /// <summary>
        /// Called when a client disconnects.
        /// </summary>
        /// <param name="id">The ID of the disconnected client.</param>
        /// <param name="info">Additional info about the disconnection.</param>
        void OnClientDisconnected(string id, string info);
    }

    /// <summary>
    /// Represents a service that handles client connections and communication.
    /// </summary>
    public class Service
    {
        /// <summary>
        /// Pointer to the service handle.
        /// </summary>
        public IntPtr m_hService;

        /// <summary>
        /// Handle to the GC pinned object used for callback context.
        /// </summary>
        private GCHandle m_GCHandle;

        /// <summary>
        /// Constructor: Initializes the service handle to zero.
        /// </summary>
        public Service()
        {
            m_hService = IntPtr.Zero;
        }

        /// <summary>
        /// Destructor: Ensures the service is destroyed properly.
        /// </summary>
        ~Service()
        {
            QE.Verify( m_hService == IntPtr.Zero );
            QE.Verify( !m_GCHandle.IsAllocated );
        }

        /// <summary>
        /// Create the service and specify a service port (overload 1).
        /// </summary>
        /// <param name="servicePort">Port number for the service.</param>
        /// <returns>True if creation is successful; otherwise, false.</returns>
        public bool Create( ref ushort servicePort )
        {
            return Create( ref servicePort, CALLBACKS );
        }

        /// <summary>
        /// Destroy the service and release resources.
        /// </summary>
        public void Destroy()
        {
            QE.Verify( m_ClientConnectionListeners.Count == 0 );
            if( m_hService != IntPtr.Zero )
            {
                QE.Verify( API.QEIUnregisterService( m_hService ) != API.HM_FALSE );
                m_hService = IntPtr.Zero;
                m_GCHandle.Free();
            }
        }

        /// <summary>
        /// Check if the service is created.
        /// </summary>
        /// <returns>True if the service is created; otherwise, false.</returns>
        [ MethodImpl( MethodImplOptions.AggressiveInlining ) ]
        public bool IsCreated()
        {
            return m_hService != IntPtr.Zero;
        }

        /// <summary>
        /// Bind a listener for client connection events.
        /// Note: Locking is required to ensure thread safety.
        /// </summary>
        /// <param name="listener">The listener to bind.</param>
        public void BindClientConnectionListener( IClientConnectionListener listener )
        {
            lock( this )
            {
                QE.Verify( !m_ClientConnectionListeners.Contains( listener ) );
                m_ClientConnectionListeners.Add( listener );
                foreach( var ( id, info ) in m_ConnectedList )
                {
                    listener.OnClientConnected( id, info );
                }
            }
        }

        /// <summary>
        /// Unbind a previously bound listener for client connection events.
        /// Note: Locking is required to ensure thread safety.
        /// </summary>
        /// <param name="listener">The listener to unbind.</param>
        public void UnbindClientConnectionListener( IClientConnectionListener listener )
        {
            lock( this )
            {
                QE.Verify( m_ClientConnectionListeners.Contains( listener ) );
                m_ClientConnectionListeners.Remove( listener );
            }
        }

        /// <summary>
        /// Protected method to call when a client connects.
        /// </summary>
        /// <param name="id">The ID of the connected client.</param>
        /// <param name="info">Additional info about the connection.</param>
        protected void OnClientConnected( string id, string info )
        {
            lock( this )
            {
                QE.Verify( !m_ConnectedList.Contains( ( id, info ) ) );
                m_ConnectedList.Add( ( id, info ) );
                foreach( var listener in m_ClientConnectionListeners )
                {
                    listener.OnClientConnected( id, info );
                }
            }
        }

        /// <summary>
        /// Protected method to call when a client disconnects.
        /// </summary>
        /// <param name="id">The ID of the disconnected client.</param>
        /// <param name="info">Additional info about the disconnection.</param>
        protected void OnClientDisconnected( string id, string info )
        {
            lock( this )
            {
                QE.Verify( m_ConnectedList.Contains( ( id, info ) ) );
                m_ConnectedList.Remove( ( id, info ) );
                foreach( var listener in m_ClientConnectionListeners )
                {
                    listener.OnClientDisconnected( id, info );
                }
            }
        }

        /// <summary>
        /// Protected method to create the service with specified callbacks.
        /// </summary>
        /// <param name="servicePort">Port number for the service.</param>
        /// <param name="callbacks">Callbacks for service events.</param>
        /// <returns>True if creation is successful; otherwise, false.</returns>
        protected bool Create( ref ushort servicePort, in SERVICE_CALLBACKS callbacks )
        {
            QE.Verify( m_hService == IntPtr.Zero );
            QE.Verify( !m_GCHandle.IsAllocated );
            QE.Verify( m_ClientConnectionListeners.Count == 0 );

            m_GCHandle = GCHandle.Alloc( this );

            m_hService = API.QEIRegisterAsService( ref servicePort, GCHandle.ToIntPtr( m_GCHandle ), in callbacks );
            if( m_hService != IntPtr.Zero )
            {
                Log.Info( $"service create succecced. {servicePort}" );
                return true;
            }

            m_GCHandle.Free();
            Log.Error( $"service create failed. {servicePort}" );

            return false;
        }

        /// <summary>
        /// Callbacks invoked when a client connects or disconnects.
        /// </summary>
        private static readonly SERVICE_CALLBACKS CALLBACKS = new SERVICE_CALLBACKS {
            OnClientConnected =
                static ( context, id, info ) =>
                {
                    QE.Verify( context != IntPtr.Zero );
                    var pThis = ClassConvert.IntPtrToClass<Service>( context );
                    Log.Info( "Client connected: " + id + ": " + info );
                    pThis!.OnClientConnected( id, info );
                },
            OnClientDisconnected =
                static ( context, id, info ) =>
                {
                    QE.Verify( context != IntPtr.Zero );
                    var pThis = ClassConvert.IntPtrToClass<Service>( context );
                    Log.Info( "Client disconnected: " + id + ": " + info );
                    pThis!.OnClientDisconnected( id, info );
                }
        };

        /// <summary>
        /// List of client connection listeners.
        /// </summary>
        private readonly List<IClientConnectionListener> m_ClientConnectionListeners =
                new List<IClientConnectionListener>();

        /// <summary>
        /// List of connected clients.
        /// </summary>
        private readonly List<( string, string )> m_ConnectedList = new List<( string, string )>();
    }

    /// <summary>
    /// Represents a target for IPC communication.
    /// </summary>
    public class Target : IEquatable<Target>, IComparable<Target>
    {
        /// <summary>
        /// Pointer to the target handle.
        /// </summary>
        public IntPtr m_hTarget;

        /// <summary>
        /// Constructor: Initializes the target with a specific handle.
        /// </summary>
        /// <param name="hTarget">Handle to the target.</param>
        public Target( IntPtr hTarget )
        {
            QE.Verify( hTarget != IntPtr.Zero );
            m_hTarget = hTarget;

            QE.Verify( API.QEIReferClientTarget( m_hTarget ) != API.HM_FALSE );
        }

        /// <summary>
        /// Copy the state from another target object.
        /// </summary>
        /// <param name="src">Source target object to copy from.</param>
        [ MethodImpl( MethodImplOptions.AggressiveInlining ) ]
        public void CopyFrom( Target src )
        {
            QE.Verify( m_hTarget != IntPtr.Zero );
            QE.Verify( API.QEIReleaseClientTarget( m_hTarget ) != API.HM_FALSE );

            QE.Verify( src.m_hTarget != IntPtr.Zero );
            m_hTarget = src.m_hTarget;

            QE.Verify( API.QEIReferClientTarget( m_hTarget ) != API.HM_FALSE );
        }

        /// <summary>
        /// Send a message to the target.
        /// </summary>
        /// <param name="msg">Pointer to the message.</param>
        /// <returns>True if successful; otherwise, false.</returns>
        [ MethodImpl( MethodImplOptions.AggressiveInlining ) ]
        public bool SendMessage( IntPtr msg )
        {
            QE.Verify( m_hTarget != IntPtr.Zero );
            return API.QEISendMsgToTargetByteArray( m_hTarget, msg ) != API.HM_FALSE;
        }

        /// <summary>
        /// Send a message to the target.
        /// </summary>
        /// <param name="msg">Reference to the message structure.</param>
        /// <returns>True if successful; otherwise, false.</returns>
        [ MethodImpl( MethodImplOptions.AggressiveInlining ) ]
        public bool SendMessage( in IPC_MSG msg )
        {
            QE.Verify( m_hTarget != IntPtr.Zero );
            return API.QEISendMsgToTarget( m_hTarget, in msg ) != API.HM_FALSE;
        }

        /// <summary>
        /// Reply to a message sent to the target.
        /// </summary>
        /// <param name="msg">Pointer to the reply message.</param>
        /// <returns>True if successful; otherwise, false.</returns>
        [ MethodImpl( MethodImplOptions.AggressiveInlining ) ]
        public bool ReplyMessage( IntPtr msg )
        {
            QE.Verify( m_hTarget != IntPtr.Zero );
            return API.QEIReplyMsgToTargetByteArray( m_hTarget, msg ) != API.HM_FALSE;
        }

        /// <summary>
        /// Reply to a message sent to the target.
        /// </summary>
        /// <param name="msg">Reference to the reply message structure.</param>
        /// <returns>True if successful; otherwise, false.</returns>
        [ MethodImpl( MethodImplOptions.AggressiveInlining ) ]
        public bool ReplyMessage( in IPC_MSG msg )
        {
            QE.Verify( m_hTarget != IntPtr.Zero );
            return API.QEIReplyMsgToTarget( m_hTarget, in msg ) != API.HM_FALSE;
        }

        /// <summary>
        /// Get the client ID of the target.
        /// </summary>
        /// <returns>The client ID as a string.</returns>
        [ MethodImpl( MethodImplOptions.AggressiveInlining ) ]
        public string GetClientID()
        {
            QE.Verify( m_hTarget != IntPtr.Zero );

            var pID = Marshal.PtrToStringUni( API.QEIGetClientID( m_hTarget ) );
            QE.Verify( pID != null );

            return pID;
        }

        /// <summary>
        /// Check if the client is still valid.
        /// </summary>
        /// <returns>True if valid; otherwise, false.</returns>
        [ MethodImpl( MethodImplOptions.AggressiveInlining ) ]
        public bool IsClientValid()
        {
            QE.Verify( m_hTarget != IntPtr.Zero );
            return ( nuint )API.QEIIsClientValid( m_hTarget ) > 0;
        }

        /// <summary>
        /// Increase the reference count of the target.
        /// </summary>
        [ MethodImpl( MethodImplOptions.AggressiveInlining ) ]
        public void Refer()
        {
            QE.Verify( m_hTarget != IntPtr.Zero );
            QE.Verify( API.QEIReferClientTarget( m_hTarget ) != API.HM_FALSE );
        }

        /// <summary>
        /// Release the target reference.
        /// </summary>
        [ MethodImpl( MethodImplOptions.AggressiveInlining ) ]
        public void Release()
        {
            QE.Verify( m_hTarget != IntPtr.Zero );
            QE.Verify( API.QEIReleaseClientTarget( m_hTarget ) != API.HM_FALSE );
        }

        /// <summary>
        /// Check if this target is equal to another target based on the client ID.
        /// </summary>
        /// <param name="pOther">Another target object to compare to.</param>
        /// <returns>True if equal; otherwise, false.</returns>
        public bool Equals( Target? pOther )
        {
            QE.Verify( pOther != null );
            return pOther.GetClientID() == GetClientID();
        }

        /// <summary>
        /// Compare this target to another target based on the client ID.
        /// </summary>
        /// <param name="pOther">Another target object to compare to.</param>
        /// <returns>Comparison result: -1 if less, 0 if equal, 1 if greater.</returns>
        public int CompareTo( Target? pOther )
        {
            QE.Verify( pOther != null );
            return GetClientID().CompareTo( pOther.GetClientID() );
        }
    }

    /// <summary>
    /// Represents a service for inter-process communication (IPC).
    /// </summary>
    public class ServiceIPC
    {
        /// <summary>
        /// Pointer to the service IPC handle.
        /// </summary>
        public IntPtr              m_hIPC;

        // attention. Not nullable because ClassConvert cannot handle nullable type and it's ok for local variable.
        private GCHandle           m_GCHandle;

        /// <summary>
        /// Constructor: Initializes the IPC handle to zero.
        /// </summary>
        public ServiceIPC()
        {
            m_hIPC = IntPtr.Zero;
        }

        /// <summary>
        /// Destructor: Ensures the IPC is stopped properly.
        /// </summary>
        ~ServiceIPC()
        {
            QE.Verify( m_hIPC == IntPtr.Zero );
            QE.Verify( !m_GCHandle.IsAllocated );
        }

        /// <summary>
        /// Start the IPC service (overload 1).
        /// </summary>
        /// <param name="service">Reference to the service to associate with this IPC.</param>
        /// <param name="ipcName">Name of the IPC.</param>
        /// <returns>True if starting is successful; otherwise, false.</returns>
        public bool Start( Service service, string ipcName )
        {
            return Start( service, ipcName, CALLBACKS, true );
        }

        /// <summary>
        /// Stop the IPC service and release resources.
        /// </summary>
        public void Stop()
        {
            if( m_hIPC != IntPtr.Zero )
            {
                QE.Verify( API.QEICloseServiceIPC( m_hIPC ) != API.HM_FALSE );
                m_GCHandle.Free();
                m_hIPC = IntPtr.Zero;
            }
        }

        /// <summary>
        /// Check if the IPC service is started.
        /// </summary>
        /// <returns>True if the IPC service is started; otherwise, false.</returns>
        [ MethodImpl( MethodImplOptions.AggressiveInlining ) ]
        public bool IsStarted()
        {
            return m_hIPC != IntPtr.Zero;
        }

        /// <summary>
        /// Send a message through the IPC service.
        /// </summary>
        /// <param name="msg">Pointer to the message to send.</param>
        /// <returns>True if sending is successful; otherwise, false.</returns>
        [ MethodImpl( MethodImplOptions.AggressiveInlining ) ]
        public bool SendMessage( IntPtr msg )
        {
            QE.Verify( m_hIPC != IntPtr.Zero );
            return API.QEISendMsgToClientByteArray( m_hIPC, msg ) != API.HM_FALSE;
        }

        /// <summary>
        /// Send a message through the IPC service.
        /// </summary>
        /// <param name="msg">Reference to the message to send.</param>
        /// <returns>True if sending is successful; otherwise, false.</returns>
        [ MethodImpl( MethodImplOptions.AggressiveInlining ) ]
        public bool SendMessage( in IPC_MSG msg )
        {
            QE.Verify( m_hIPC != IntPtr.Zero );
            return API.QEISendMsgToClient( m_hIPC, in msg ) != API.HM_FALSE;
        }

        /// <summary>
        /// Release the message from the IPC service.
        /// </summary>
        /// <param name="target">Target client object.</param>
        /// <param name="msg">Pointer to the message to release.</param>
        protected void ReleaseMessage( Target target, IntPtr msg )
        {
            target.Release();
            QE.Verify( API.QEIReleaseClientMsg( m_hIPC, msg ) != API.HM_FALSE );
        }

        /// <summary>
        /// Process messages received by the IPC service.
        /// </summary>
        /// <param name="target">Target client object.</param>
        /// <param name="msg">Pointer to the message.</param>
        protected virtual void OnMessage( Target target, IntPtr msg )
        {

        }

        /// <summary>
        /// Start the IPC service with callbacks.
        /// </summary>
        /// <param name="service">Reference to the service to associate with this IPC.</param>
        /// <param name="ipcName">Name of the IPC.</param>
        /// <param name="callbacks">Services callbacks.</param>
        /// <param name="bAutoReleaseMessage">Automatically release message after processing.</param>
        /// <returns>True if starting is successful; otherwise, false.</returns>
        protected bool Start(
                Service service, string ipcName, in SERVICE_IPC_CALLBACKS callbacks, bool bAutoReleaseMessage )
        {
            QE.Verify( service != null );
            QE.Verify( m_hIPC == IntPtr.Zero );
            QE.Verify( !m_GCHandle.IsAllocated );

            m_GCHandle = GCHandle.Alloc( this );

            var hIPC = API.QEIStartIPC(
                    service.m_hService, ipcName,
                    GCHandle.ToIntPtr( m_GCHandle ), callbacks, ( bAutoReleaseMessage ? API.HM_TRUE : API.HM_FALSE ) );
            if( hIPC != IntPtr.Zero )
            {
                m_hIPC = hIPC;
                return true;
            }

            m_GCHandle.Free();
            return false;
        }

        /// <summary>
        /// Callbacks invoked when a client message is received.
        /// </summary>
        private static readonly SERVICE_IPC_CALLBACKS CALLBACKS = new SERVICE_IPC_CALLBACKS {
            OnClientMessage =
                static ( context, hClient, msg ) =>
                {
                    QE.Verify( context != IntPtr.Zero );
                    var pThis = ClassConvert.IntPtrToClass<ServiceIPC>( context );
                    var target = new Target( hClient );
                    pThis.OnMessage( target, msg );
                    target.Release();
                }
        };
    }

    /// <summary>
    /// Represents a listener for connection events of a service.
    /// </summary>
    public interface IServiceConnectionListened
    {
        /// <summary>
        /// Called when the service is connected to the client.
        /// </summary>
        void OnServiceConnected();

        /// <summary>
        /// Called when the service is disconnected from the client.
        /// </summary>
        void OnServiceDisconnected();
    }

    /// <summary>
    /// Represents a client for IPC communication.
    /// </summary>
    public class Client
    {
        // attention. Not nullable because ClassConvert cannot handle nullable type and it's ok for local variable.
        private GCHandle m_GCHandle;
        public  IntPtr   m_hClient;

        /// <summary>
        /// Indicates whether the service is connected.
        /// </summary>
        // Read-modify-write may break the consistency of field value. So here is a practical compromise.
        private volatile bool m_bServiceConnected;

        /// <summary>
        /// Constructor: Initializes the client handle to zero.
        /// </summary>
        public Client()
        {
            m_hClient = IntPtr.Zero;
        }

        /// <summary>
        /// Destructor: Ensures the client is destroyed properly.
        /// </summary>
        ~Client()
        {
            QE.Verify( m_hClient == IntPtr.Zero );
            QE.Verify( !m_GCHandle.IsAllocated );
        }

        /// <summary>
        /// Create the client and establish connection to the service (overload 1).
        /// </summary>
        /// <param name="servicePort">Port number of the service to connect to.</param>
        /// <param name="id">Client ID.</param>
        /// <param name="info">Additional info about the client.</param>
        /// <param name="bWatchServiceConnectionState">Flag to watch the service connection state.</param>
        /// <returns>True if creation is successful; otherwise, false.</returns>
        public bool Create( ushort servicePort, string id, string info,
                            bool bWatchServiceConnectionState = false )
        {
            return Create( servicePort, id, info, CALLBACKS, bWatchServiceConnectionState );
        }

        /// <summary>
        /// Destroy the client and release resources.
        /// </summary>
        public void Destroy()
        {
            if( m_hClient != IntPtr.Zero )
            {
                QE.Verify( API.QEIUnregisterClient( m_hClient ) != API.HM_FALSE );

                m_hClient = IntPtr.Zero;
                m_GCHandle.Free();
            }
        }

        /// <summary>
        /// Check if the client is created.
        /// </summary>
        /// <returns>True if the client is created; otherwise, false.</returns>
        [ MethodImpl( MethodImplOptions.AggressiveInlining ) ]
        public bool IsCreated()
        {
            return m_hClient != IntPtr.Zero;
        }

        /// <summary>
        /// Bind a listener for service connection events.
        /// Note: Locking is required to ensure thread safety.
        /// </summary>
        /// <param name="listener">The listener to bind.</param>
        public void BindServiceConnectionListener( IServiceConnectionListened listener )
        {
            lock( this )
            {
                QE.Verify( !m_ListenerList.Contains( listener ) );
                m_ListenerList.Add( listener );

                if( m_bServiceConnected )
                {
                    listener.OnServiceConnected();
                }
            }
        }

        /// <summary>
        /// Unbind a service connection listener.
        /// Note: Locking is required to ensure thread safety.
        /// </summary>
        /// <param name="listener">The listener to unbind.</param>
        public void UnbindServiceConnectionListener( IServiceConnectionListened listener )
        {
            lock( this )
            {
                QE.Verify( m_ListenerList.Contains( listener ) );
                m_ListenerList.Remove( listener );
            }
        }

        /// <summary>
        /// Called when the service connection is established.
        /// Note: Locking is required to ensure thread safety.
        /// </summary>
        protected void OnServiceConnected()
        {
            lock( this )
            {
                m_bServiceConnected = true;
                foreach( var listener in m_ListenerList )
                {
                    listener.OnServiceConnected();
                }
            }
        }

        /// <summary>
        /// Called when the service connection is lost.
        /// Note: Locking is required to ensure thread safety.
        /// </summary>
        protected void OnServiceDisconnected()
        {
            lock( this )
            {
                m_bServiceConnected = false;
                foreach( var listener in m_ListenerList )
                {
                    listener.OnServiceDisconnected();
                }
            }
        }

        /// <summary>
        /// Create the client and establish connection to the service (overload 2).
        /// </summary>
        /// <param name="servicePort">Port number of the service to connect to.</param>
        /// <param name="id">Client ID.</param>
        /// <param name="info">Additional info about the client.</param>
        /// <param name="callbacks">Client callbacks.</param>
        /// <param name="bWatchServiceConnectionState">Flag to watch the service connection state.</param>
        /// <returns>True if creation is successful; otherwise, false.</returns>
        protected bool Create( ushort servicePort, string id, string info, in CLIENT_CALLBACKS callbacks,
                               bool bWatchServiceConnectionState = false )
        {
            QE.Verify( m_hClient == IntPtr.Zero );
            QE.Verify( !m_GCHandle.IsAllocated );

            m_GCHandle = GCHandle.Alloc( this );
            if( bWatchServiceConnectionState )
            {
                m_hClient = API.QEIRegisterAsClient( servicePort, id, info, GCHandle.ToIntPtr( m_GCHandle ),
                                                     callbacks );
            }
            else
            {
                m_hClient = API.QEIRegisterAsClient( servicePort, id, info, GCHandle.ToIntPtr( m_GCHandle ), 0 );
            }

            if( m_hClient != IntPtr.Zero )
            {
                return true;
            }
            m_GCHandle.Free();
            return false;
        }
        /// <summary>
        /// Callbacks invoked when the service connection is established or lost.
        /// </summary>
        private static readonly CLIENT_CALLBACKS CALLBACKS = new CLIENT_CALLBACKS {
            OnServiceConnected =
                static context =>
                {
                    QE.Verify( context != IntPtr.Zero );
                    ClassConvert.IntPtrToClass<Client>( context ).OnServiceConnected();
                },
            OnServiceDisconnected =
                static context =>
                {
                    QE.Verify( context != IntPtr.Zero );
                    ClassConvert.IntPtrToClass<Client>( context ).OnServiceDisconnected();
                }
        };

        /// <summary>
        /// List of service connection listeners.
        /// </summary>
        private readonly List<IServiceConnectionListened> m_ListenerList = new List<IServiceConnectionListened>();
    }

    /// <summary>
    /// Represents a consistent message for message collection when using IPC.
    /// </summary>
    public class ConsistentMsg
    {
        /// <summary>
        /// Pointer to the consistent message handle.
        /// </summary>
        public IntPtr m_hMsg;

        /// <summary>
        /// Constructor: Initializes the consistent message with a specific handle.
        /// </summary>
        /// <param name="hMsg">Handle to the consistent message.</param>
        public ConsistentMsg( IntPtr hMsg )
        {
            QE.Verify( hMsg != IntPtr.Zero );
            m_hMsg = hMsg;
        }

        /// <summary>
        /// Release the consistent message.
        /// </summary>
        [ MethodImpl( MethodImplOptions.AggressiveInlining ) ]
        public void Release()
        {
            QE.Verify( m_hMsg != IntPtr.Zero );
            QE.Verify( API.QEIDestroyConsistentMsg( m_hMsg ) != API.HM_FALSE );
        }
    }
}
