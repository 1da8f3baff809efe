/*
 * Sends property commands and change notifications over the IPC layer. BaseCommand sends a
 * header-only, 8-byte message built on the stack through any of the three endpoint kinds, and
 * ManagedCommand and UnmanagedCommand pass a typed value to the send helpers of their base
 * property class. SyncCommand allows only one setter call to await a reply at a time: a call made
 * while busy keeps just the newest value, and either a reply or a one-second timeout lets that
 * value go out. The two FuncClientListened classes pair a Client, which registers for a notify ID
 * and holds a subscribe message, with a Service, which keeps a Subscriber list under a lock and
 * pushes values to it through SetNotify.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Timers;
using QEDebug;
using QEIPC;
using Timer = System.Timers.Timer;
using static QEDebug.QE;

namespace QECommon;

public class BaseCommand
{
    /// <summary>
    /// Sequential layout with Pack = 1 keeps the marshaled size equal to the wire length, and the
    /// constructor asserts that size is 8, so any added field trips that check.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
    protected struct DATA_MSG //不可再分, 为保证send不需要申请内存, 直接栈上按协议长度定义, 不要用c# 的按item对齐
    {
        /// <summary>
        /// The header is the only field, so the message carries an ID and a length and no payload.
        /// </summary>
        public IPC_MSG Header;

        public DATA_MSG( ushort msgID )
        {
            Verify( Marshal.SizeOf<DATA_MSG>() == DATA_MSG_LENGTH );
            Header.MsgID  = msgID;
            // Length is the whole struct size, which tells the receiver no payload follows.
            Header.Length = DATA_MSG_LENGTH;
        }

        private static readonly ushort DATA_MSG_LENGTH = 8;
    }

    [MethodImpl( MethodImplOptions.AggressiveInlining )]
    protected static void Execute( QEIPC.ServiceIPC ipc, ushort msgID )
    {
        // The message lives on the stack and its header is passed by readonly reference; a failed
        // send is only logged, not retried or thrown.
        DATA_MSG msg = new ( msgID );
        if ( !ipc.SendMessage( in msg.Header ) )
            Log.Error( $"IPC message send failed! {msgID}" );
    }

    [MethodImpl( MethodImplOptions.AggressiveInlining )]
    protected static void Execute( QEIPC.ClientIPC ipc, ushort msgID )
    {
        DATA_MSG msg = new ( msgID );
        if ( !ipc.SendMessage( in msg.Header ) )
            Log.Error( $"IPC message send failed! {msgID}" );
    }

    /// <summary>
    /// Same send as the other two overloads, for a Target endpoint.
    /// </summary>
    [MethodImpl( MethodImplOptions.AggressiveInlining )]
    protected static void Execute( QEIPC.Target ipc, ushort msgID )
    {
        DATA_MSG msg = new ( msgID );
        if ( !ipc.SendMessage( in msg.Header ) )
            Log.Error( $"IPC message send failed! {msgID}" );
    }
}

public class ManagedCommand<_Value> : BaseProperty<_Value> where _Value : struct
{
    /// <summary>
    /// The value is copied into the parameter and then passed by in reference to the base class
    /// send helper.
    /// </summary>
    [MethodImpl( MethodImplOptions.AggressiveInlining )]
    protected static void ExecuteCommand( QEIPC.ServiceIPC ipc, ushort msgID, _Value value ) => SendManagedData( ipc, msgID, in value );

    [MethodImpl( MethodImplOptions.AggressiveInlining )]
    protected static void ExecuteCommand( QEIPC.ClientIPC ipc, ushort msgID, _Value value ) => SendManagedData( ipc, msgID, in value );

    [MethodImpl( MethodImplOptions.AggressiveInlining )]
    protected static void ExecuteCommand( QEIPC.Target ipc, ushort msgID, _Value value ) => SendManagedData( ipc, msgID, in value );
}

public class UnmanagedCommand<_Value> : BaseProperty<_Value> where _Value : unmanaged
{
    /// <summary>
    /// The unmanaged constraint allows SendUnmanagedData to be used instead of the managed path.
    /// </summary>
    [MethodImpl( MethodImplOptions.AggressiveInlining )]
    protected static void ExecuteCommand( QEIPC.ServiceIPC ipc, ushort msgID, _Value value ) =>
        SendUnmanagedData( ipc, msgID, in value );

    [MethodImpl( MethodImplOptions.AggressiveInlining )]
    protected static void ExecuteCommand( QEIPC.ClientIPC ipc, ushort msgID, _Value value ) =>
        SendUnmanagedData( ipc, msgID, in value );

    [MethodImpl( MethodImplOptions.AggressiveInlining )]
    protected static void ExecuteCommand( QEIPC.Target ipc, ushort msgID, _Value value ) => SendUnmanagedData( ipc, msgID, in value );
}


/// <summary>
/// 同步sync命令类, 通过延时检测来解决命令回复丢失的情况
/// </summary>
public class SyncCommand<_Value>
{
    /// <summary>
    /// IDLE means nothing is in flight, BUSY means one send awaits its reply, and BUSY_NEXT means a
    /// newer value is also parked in m_pValue.
    /// </summary>
    private enum MsgStage { IDLE, BUSY, BUSY_NEXT }

    private Timer m_Timer = new();
    private const int TIMEOUT_MS = 1000; // 1秒超时

    public SyncCommand( SetResp<_Value> setter )
    {
        m_pSetter        = setter;
        m_Timer.Interval = TIMEOUT_MS;
        // With AutoReset off the timer fires once, 1000 ms after the latest Start; Set stops and
        // restarts it on each call, so the deadline counts from the most recent Set.
        m_Timer.AutoReset = false; // 只触发一次
        m_Timer.Elapsed  += OnTimeout;
    }

    /// <summary>
    /// Runs on the timer's thread when no reply arrives in time, treating the reply as lost.
    /// </summary>
    private void OnTimeout( object? pSender , ElapsedEventArgs e )
    {
        _Value? pendingValue = default;
        bool shouldRetry     = false;

        // State is always reset to IDLE, so a parked value can be resent at once by the Set call
        // below.
        lock ( m_Lock )
        {
            if ( m_State == MsgStage.BUSY_NEXT )
            {
                Log.Error( "Sync command wait responds timeout, retrying pending value" );
                shouldRetry  = true;
                pendingValue = m_pValue;
            }
            else
            {
                Log.Error( $"Sync command wait responds timeout" );
            }

            // 无论是否有待处理值，都重置状态
            m_State  = MsgStage.IDLE;
            m_pValue = default;
        }

        // 在锁外面执行重试
        if ( shouldRetry && pendingValue != null )
        {
            // Set takes m_Lock itself; since the state is now IDLE it invokes the setter, moves to
            // BUSY and restarts the timer.
            Set( pendingValue ); // 现在这里不会永久死锁
        }
    }

    // 修改OnResponse也需要使用锁
    public void OnResponse()
    {
        // IDLE logs and returns without restarting the timer; BUSY goes to IDLE; BUSY_NEXT takes
        // the parked value and sends it through Set after the lock is released.
        _Value? pendingValue = default;
        bool hasPendingValue = false;

        lock ( m_Lock )
        {
            // The reply clears the pending deadline before the state is examined.
            m_Timer.Stop();

            switch ( m_State )
            {
                case MsgStage.IDLE:
                    Log.Warning( $"Unexpected response received in IDLE state. {m_pSetter}" );
                    return;

                case MsgStage.BUSY:
                    m_State = MsgStage.IDLE;
                    break;

                case MsgStage.BUSY_NEXT:
                    hasPendingValue = true;
                    pendingValue    = m_pValue;
                    m_pValue        = default;
                    m_State         = MsgStage.IDLE;
                    break;

                default:
                    Verify( false );
                    break;
            }
        }

        // 在锁外面执行Set方法
        if ( hasPendingValue && pendingValue != null )
        {
            Verify( pendingValue != null );
            // From IDLE this sends the parked value and returns the state to BUSY.
            Set( pendingValue );
        }
    }

    /// <summary>
    /// Example: Set(a) in IDLE sends a and moves to BUSY; Set(b) moves to BUSY_NEXT and parks b;
    /// Set(c) replaces b with c; the reply then sends c, so b is never sent.
    /// </summary>
    public void Set( in _Value value )
    {
        lock ( m_Lock )
        {
            m_Timer.Stop();
            switch ( m_State )
            {
                case MsgStage.IDLE:
                    m_State = MsgStage.BUSY;
                    // The setter runs inside the lock; if m_pSetter is null, the state still
                    // becomes BUSY and only the timeout returns it to IDLE.
                    m_pSetter?.Invoke( in value );
                    break;

                case MsgStage.BUSY:
                    m_State  = MsgStage.BUSY_NEXT;
                    m_pValue = value;
                    break;

                // Only the newest parked value is kept; earlier ones are overwritten.
                case MsgStage.BUSY_NEXT:
                    m_pValue = value;
                    break;

                default:
                    Verify( false );
                    // Returning here skips the timer start below.
                    return;
            }

            // 启动超时检测
            m_Timer.Start();
        }
    }

    /// <summary>
    /// Holds the value parked during BUSY_NEXT and is reset to default once it is taken.
    /// </summary>
    private _Value? m_pValue;
    private SetResp<_Value>? m_pSetter;
    private MsgStage m_State = MsgStage.IDLE;
    /// <summary>
    /// Guards m_State, m_pValue and the timer's stop and start across Set, OnResponse and
    /// OnTimeout.
    /// </summary>
    private readonly object m_Lock = new();
}

/// <summary>
/// Client and Service are built with the same three message IDs and use GetData and SetData from
/// ManagedProperty to move the value.
/// </summary>
public class FuncClientListenedManaged<_ValueType , _Property> : ManagedProperty<_ValueType> where _ValueType : struct
{
    #region ClientSide

    public class Client : IIPCClient
    {
        public Client( ushort subscribeMsgID , ushort unsubscribeMsgID , ushort notifyMsgID )
        {
            m_SubscribeMsgID   = subscribeMsgID;
            m_UnsubscribeMsgID = unsubscribeMsgID;
            m_NotifyMsgID      = notifyMsgID;
        }

        /// <summary>
        /// Asserts that Unsubscribe ran before the object was collected.
        /// </summary>
        ~Client()
        {
            Verify( m_pListener      == null );
            Verify( m_pConsistentMsg == null );
        }

        /// <summary>
        /// The listener and notify handler are set before the subscribe message is created, so a
        /// notification that arrives right after subscribing finds a listener; if creation fails,
        /// both are undone and false is returned.
        /// </summary>
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        public bool Subscribe( ClientIPC? ipc , IPropListened<_Property , _ValueType>? listener )
        {
            Verify( ipc      != null );
            Verify( listener != null );
            // Subscribing twice without Unsubscribe fails this check.
            Verify( m_pListener == null );
            m_pListener = listener;
            ipc.Register( m_NotifyMsgID , this );
            // The returned handle is kept until Unsubscribe releases it; null means the
            // subscription failed.
            m_pConsistentMsg = ipc.CreateConsistentMessage( new IPC_MSG( m_SubscribeMsgID ) );
            if ( m_pConsistentMsg == null )
            {
                ipc.Unregister( m_NotifyMsgID );
                m_pListener = null;
                return false;
            }

            return true;
        }

        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        public void Unsubscribe( ClientIPC? ipc )
        {
            Verify( ipc != null );
            // Does nothing if not subscribed; otherwise it releases the subscribe message, sends
            // an explicit unsubscribe, removes the notify handler and clears both fields.
            if ( m_pListener != null )
            {
                Verify( m_pConsistentMsg != null );
                m_pConsistentMsg.Release();
                ipc.SendMessage( new IPC_MSG( m_UnsubscribeMsgID ) );
                ipc.Unregister( m_NotifyMsgID );
                m_pConsistentMsg = null;
                m_pListener      = null;
            }
        }
        
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        public void OnMessage(nint msgBuf)
        {
            Verify( msgBuf != nint.Zero );
            Verify( m_pListener != null );
            // The first two bytes of the buffer hold the message ID, read as a signed short and
            // cast back to ushort.
            Verify( ( ushort ) Marshal.ReadInt16( msgBuf ) == m_NotifyMsgID );
            var value = GetData(msgBuf);
            // m_pListener is volatile and read again here, so a listener cleared by Unsubscribe
            // after the check above is skipped.
            m_pListener?.OnChanged( in value );
        }

        private readonly ushort m_SubscribeMsgID;
        private readonly ushort m_UnsubscribeMsgID;
        private readonly ushort m_NotifyMsgID;

        private volatile IPropListened<_Property , _ValueType>? m_pListener;
        private ConsistentMsg? m_pConsistentMsg;
    }

    #endregion

    #region ServerSide

    /// <summary>
    /// Turns subscribe and unsubscribe messages into entries in m_Subscriber and pushes values set
    /// on the service to those entries.
    /// </summary>
    public class Service : IIPCService
    {
        public Service( ushort subscribeMsgID , ushort unsubscribeMsgID , ushort notifyMsgID )
        {
            m_SubscribeMsgID   = subscribeMsgID;
            m_UnsubscribeMsgID = unsubscribeMsgID;
            m_NotifyMsgID      = notifyMsgID;
        }

        /// <summary>
        /// The subscriber list is started before the handlers are registered, and Unregister
        /// removes the handlers before stopping it.
        /// </summary>
        public void Register( ServiceIPC ipc )
        {
            Verify( ipc != null );
            // Every access to m_Subscriber locks this Service instance.
            lock ( this )
            {
                m_Subscriber.Start();
            }

            ipc.Register( m_SubscribeMsgID   , this );
            ipc.Register( m_UnsubscribeMsgID , this );
        }

        public void Unregister( ServiceIPC ipc )
        {
            Verify( ipc != null );
            ipc.Unregister( m_SubscribeMsgID );
            ipc.Unregister( m_UnsubscribeMsgID );
            lock ( this )
            {
                m_Subscriber.Stop();
            }
        }

        // 在某个时候，主动设置某个目标值，触发回调链
        public void Set( in _ValueType value )
        {
            // Notify runs while the lock is held, so subscribe or unsubscribe messages wait until
            // a notification round ends.
            lock ( this )
            {
                m_Subscriber.Notify( SetNotify , in value );
            }
        }

        /// <summary>
        /// Any ID other than the subscribe ID is handled as unsubscribe, after a check that it
        /// matches.
        /// </summary>
        public void OnMessage( Target? client , nint msgBuf )
        {
            Verify( client != null );
            Verify( msgBuf              != nint.Zero );
            ushort msgID = ( ushort ) Marshal.ReadInt16( msgBuf );
            if ( msgID == m_SubscribeMsgID )
            {
                lock ( this )
                {
                    m_Subscriber.Subscribe( client );
                }
            }
            else
            {
                Verify( msgID == m_UnsubscribeMsgID );
                lock ( this )
                {
                    m_Subscriber.Unsubscribe( client );
                }
            }
        }

        /// <summary>
        /// Sends the value to one target under the notify ID through the base SetData.
        /// </summary>
        private void SetNotify( Target client , in _ValueType value )
        {
            SetData( client , m_NotifyMsgID , in value );
        }

        private readonly ushort m_SubscribeMsgID;
        private readonly ushort m_UnsubscribeMsgID;
        private readonly ushort m_NotifyMsgID;
        private readonly Subscriber m_Subscriber = new ();
    }

    #endregion
}

/// <summary>
/// Same Client and Service protocol as the managed form, using GetData and SetData from
/// UnmanagedProperty for unmanaged value types.
/// </summary>
public class FuncClientListenedUnmanaged<_ValueType , _Property> : UnmanagedProperty<_ValueType> where _ValueType : unmanaged
{
    #region ClientSide

    public class Client : IIPCClient
    {
        public Client( ushort subscribeMsgID , ushort unsubscribeMsgID , ushort notifyMsgID )
        {
            m_SubscribeMsgID   = subscribeMsgID;
            m_UnsubscribeMsgID = unsubscribeMsgID;
            m_NotifyMsgID      = notifyMsgID;
        }

        ~Client()
        {
            Verify( m_pListener      == null );
            Verify( m_pConsistentMsg == null );
        }

        /// <summary>
        /// The listener and notify handler are set before the subscribe message is created and are
        /// rolled back if it comes back null.
        /// </summary>
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        public bool Subscribe( ClientIPC? ipc , IPropListened<_Property , _ValueType>? listener )
        {
            Verify( ipc      != null );
            Verify( listener != null );
            Verify( m_pListener == null );
            m_pListener = listener;
            ipc.Register( m_NotifyMsgID , this );
            m_pConsistentMsg = ipc.CreateConsistentMessage( new IPC_MSG( m_SubscribeMsgID ) );
            if ( m_pConsistentMsg == null )
            {
                ipc.Unregister( m_NotifyMsgID );
                m_pListener = null;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Does nothing when not subscribed; the release, unsubscribe send and handler removal run
        /// in the same order as in the managed client.
        /// </summary>
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        public void Unsubscribe( ClientIPC? ipc )
        {
            Verify( ipc != null );
            if ( m_pListener != null )
            {
                Verify( m_pConsistentMsg != null );
                m_pConsistentMsg.Release();
                ipc.SendMessage( new IPC_MSG( m_UnsubscribeMsgID ) );
                ipc.Unregister( m_NotifyMsgID );
                m_pConsistentMsg = null;
                m_pListener      = null;
            }
        }
        
        /// <summary>
        /// The notify ID is read from the first two bytes before the value is decoded and handed to
        /// the listener.
        /// </summary>
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        public void OnMessage(nint msgBuf)
        {
            Verify( msgBuf != nint.Zero );
            Verify( m_pListener != null );
            Verify( ( ushort ) Marshal.ReadInt16( msgBuf ) == m_NotifyMsgID );

            var value = GetData(msgBuf);
            m_pListener?.OnChanged( in value );
        }

        private readonly ushort m_SubscribeMsgID;
        private readonly ushort m_UnsubscribeMsgID;
        private readonly ushort m_NotifyMsgID;

        private volatile IPropListened<_Property , _ValueType>? m_pListener;
        private ConsistentMsg? m_pConsistentMsg;
    }

    #endregion

    #region ServerSide

    public class Service : IIPCService
    {
        public Service( ushort subscribeMsgID , ushort unsubscribeMsgID , ushort notifyMsgID )
        {
            m_SubscribeMsgID   = subscribeMsgID;
            m_UnsubscribeMsgID = unsubscribeMsgID;
            m_NotifyMsgID      = notifyMsgID;
        }

        /// <summary>
        /// The subscriber list starts under the lock before the subscribe and unsubscribe handlers
        /// are registered.
        /// </summary>
        public void Register( ServiceIPC ipc )
        {
            Verify( ipc != null );
            lock ( this )
            {
                m_Subscriber.Start();
            }

            ipc.Register( m_SubscribeMsgID   , this );
            ipc.Register( m_UnsubscribeMsgID , this );
        }

        public void Unregister( ServiceIPC ipc )
        {
            Verify( ipc != null );
            ipc.Unregister( m_SubscribeMsgID );
            ipc.Unregister( m_UnsubscribeMsgID );
            lock ( this )
            {
                m_Subscriber.Stop();
            }
        }

        // 在某个时候，主动设置某个目标值，触发回调链
        public void Set( in _ValueType value )
        {
            // The lock is held while Notify calls SetNotify, which serializes notification with
            // subscription changes.
            lock ( this )
            {
                m_Subscriber.Notify( SetNotify , in value );
            }
        }

        /// <summary>
        /// Anything but the subscribe ID is treated as unsubscribe after the check.
        /// </summary>
        public void OnMessage( Target? client , nint msgBuf )
        {
            Verify( client != null );
            Verify( msgBuf              != nint.Zero );
            ushort msgID = ( ushort ) Marshal.ReadInt16( msgBuf );
            if ( msgID == m_SubscribeMsgID )
            {
                lock ( this )
                {
                    m_Subscriber.Subscribe( client );
                }
            }
            else
            {
                Verify( msgID == m_UnsubscribeMsgID );
                lock ( this )
                {
                    m_Subscriber.Unsubscribe( client );
                }
            }
        }

        /// <summary>
        /// Sends the value to one subscriber under the notify ID.
        /// </summary>
        private void SetNotify( Target client , in _ValueType value )
        {
            SetData( client , m_NotifyMsgID , in value );
        }

        private readonly ushort m_SubscribeMsgID;
        private readonly ushort m_UnsubscribeMsgID;
        private readonly ushort m_NotifyMsgID;
        private readonly Subscriber m_Subscriber = new ();
    }

    #endregion
}
