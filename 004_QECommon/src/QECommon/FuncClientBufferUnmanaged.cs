/*
 * Shares a value between a client and a service over the QEIPC message channel, with a set message
 * id that lets the client write the value back. The Client caches the value, reads it with
 * GetSync, receives notify pushes after Subscribe, and sends new values with Set(ipc, value). The
 * Service holds the value, answers get and subscribe requests, and on a set message stores the
 * value, pushes it to subscribers and calls up to three callbacks. Each side guards its cached
 * value with lock(this) and needs paired calls: Subscribe and Unsubscribe, Register and
 * Unregister, BindSet and UnbindSet, BindGet and UnbindGet.
 */
using System;
using ClientIPC = QEIPC.ClientIPC;

namespace QECommon
{
  /// <summary>
  /// Unmanaged property class based on function call.
  /// </summary>
  public class FuncClientBufferUnmanaged<_ValueType, _Property> : UnmanagedProperty<_ValueType> where _ValueType : unmanaged
  {
    public class Client : IIPCClient
    {
      /// <summary>
      /// Construct.
      /// </summary>
      public Client(ushort setMsgID, ushort getMsgID, ushort getRespMsgID, ushort subscribeMsgID, ushort unsubscribeMsgID, ushort notifyMsgID)
      {
        m_SetMsgID = setMsgID;
        m_GetMsgID = getMsgID;
        m_GetRespMsgID = getRespMsgID;
        m_SubscribeMsgID = subscribeMsgID;
        m_UnsubscribeMsgID = unsubscribeMsgID;
        m_NotifyMsgID = notifyMsgID;
      }

      /// <summary>
      /// The finalizer checks that Unsubscribe ran, or that Subscribe failed and rolled back,
      /// before collection; a client left subscribed trips these checks.
      /// </summary>
      ~Client()
      {
        QEDebug.QE.Verify(m_pListener == null);
        QEDebug.QE.Verify(m_pConsistentMsg == null);
        QEDebug.QE.Verify(m_pIpc == null);
      }

      /// <summary>
      /// Subscribe value changed.
      /// </summary>
      /// <returns>Return true if success.</returns>
      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
      public bool Subscribe(ClientIPC ipc, IPropListened<_Property, _ValueType> listener)
      {
        QEDebug.QE.Verify(ipc != null);
        QEDebug.QE.Verify(listener != null);
        // Subscribing twice without Unsubscribe in between is caught here, since both fields are
        // still set.
        QEDebug.QE.Verify(m_pListener == null);
        QEDebug.QE.Verify(m_pIpc == null);

        // Subscribe from remote test world.
        m_pListener = listener;
        m_pIpc = ipc;

        // The notify handler is registered before the subscribe message goes out, because the
        // service answers a subscribe with a notify carrying the current value.
        ipc.Register( m_NotifyMsgID, this );

        // The subscribe request is kept in m_pConsistentMsg until Unsubscribe releases it.
        m_pConsistentMsg = ipc.CreateConsistentMessage( new QEIPC.IPC_MSG( m_SubscribeMsgID ) );
        // On failure each step done so far is undone, leaving the fields null so a later Subscribe
        // passes its checks and the finalizer is satisfied.
        if ( m_pConsistentMsg == null ) {
          ipc.Unregister( m_NotifyMsgID );
          m_pListener = null;
          m_pIpc = null;

          return false;
        }

        return true;
      }

      /// <summary>
      /// Unsubscribe value changed.
      /// </summary>
      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
      public void Unsubscribe(ClientIPC ipc)
      {
        QEDebug.QE.Verify(ipc != null);

        // A client that never subscribed, or already unsubscribed, has a null listener, so extra
        // calls do nothing.
        if ( m_pListener != null ) {
          QEDebug.QE.Verify(m_pIpc != null);
          QEDebug.QE.Verify(m_pConsistentMsg != null);
          // The subscribe message is released and the service is told to drop this target before
          // the local notify handler is removed and the fields cleared.
          m_pConsistentMsg.Release();

          ipc.SendMessage( new QEIPC.IPC_MSG( m_UnsubscribeMsgID ) );

          ipc.Unregister( m_NotifyMsgID );
          m_pConsistentMsg = null;
          m_pListener = null;
          m_pIpc = null;
        }
      }

      /// <summary>
      /// Get the value.
      /// </summary>
      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
      public _ValueType Get() { lock( this ) return m_Value; }

      /// <summary>
      /// Get the value by sync method.
      /// </summary>
      /// <param name="timeout">Timeout in milliseconds</param>
      /// <returns>Return true if success.</returns>
      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
      public bool GetSync( ClientIPC ipc, ref _ValueType value, uint timeout = 200 )
      {
        // Blocks for up to timeout milliseconds, 200 by default, for a reply with the get-response
        // id; a zero pointer means no reply arrived.
        IntPtr retBuf = ipc.SendMessage( new QEIPC.IPC_MSG( m_GetMsgID ), m_GetRespMsgID, timeout );
        if ( retBuf != IntPtr.Zero ) {
          // The reply is decoded and cached, and its buffer is handed back to the IPC layer only
          // after it has been read.
          value = GetData( retBuf );
          lock( this )
            m_Value = value;
          ipc.ReleaseMsg( retBuf );
          return true;
        } else {
          // On timeout neither value nor the cache is touched, so the caller keeps its previous
          // value and must check the result.
          QEDebug.Log.Error( $"Send sync message timeout! Send:{IPCMSGDebugInfo.RetrieveIDName( m_GetMsgID )} Expected:{IPCMSGDebugInfo.RetrieveIDName( m_GetRespMsgID )}." );
          return false;
        }
      }

      /// <summary>
      /// Set the value locally.
      /// </summary>
      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
      public void Set(in _ValueType value)
      {
        // Only the local cache changes; the service is not told, and the next notify or GetSync
        // overwrites it.
        lock( this ) m_Value = value;
      }

      /// <summary>
      /// Set the value and notify remote to update.
      /// </summary>
      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
      public void Set(ClientIPC ipc, in _ValueType value)
      {
        // The cache is updated first so a local Get returns the new value at once; SetData then
        // sends it under the set id, and the service stores it and pushes it to its subscribers,
        // which can include this client, whose listener then receives the value in OnMessage.
        lock ( this ) m_Value = value;

        SetData( ipc, m_SetMsgID, in value );
      }

      /// <summary>
      /// Notify the message.
      /// </summary>
      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
      public void OnMessage(IntPtr msgBuf)
      {
        QEDebug.QE.Verify(msgBuf != IntPtr.Zero);
        QEDebug.QE.Verify(m_pListener != null);
        // Only notify messages arrive here, because Subscribe registers this client for
        // m_NotifyMsgID alone; the first two bytes of the buffer hold the message id.
        QEDebug.QE.Verify((ushort)System.Runtime.InteropServices.Marshal.ReadInt16(msgBuf) == m_NotifyMsgID);

        _ValueType value = GetData( msgBuf );
        lock(this) m_Value = value;
        // The listener runs after the lock is released, so its work does not hold the cache lock.
        m_pListener?.OnChanged( in value );
      }

      private readonly ushort m_SetMsgID;
      private readonly ushort m_GetMsgID;
      private readonly ushort m_GetRespMsgID;
      private readonly ushort m_SubscribeMsgID;
      private readonly ushort m_UnsubscribeMsgID;
      private readonly ushort m_NotifyMsgID;

      // No race condition, because src and dest are different sides.
      // They will not be both running at the same time.
      private volatile IPropListened<_Property, _ValueType> m_pListener = null; // Value listener.

      /// <summary>
      /// Non-null exactly while subscribed.
      /// </summary>
      private QEIPC.ConsistentMsg m_pConsistentMsg = null;
      private QEIPC.ClientIPC m_pIpc = null;

      /// <summary>
      /// Cached copy of the value; starts as the default struct and is read and written only under
      /// lock(this).
      /// </summary>
      private _ValueType m_Value = new _ValueType();
    }

    /// <summary>
    /// Service half: owns the value, accepts values sent by clients, and serves get, subscribe and
    /// unsubscribe requests.
    /// </summary>
    public class Service : IIPCService
    {
      /// <summary>
      /// Construct.
      /// </summary>
      public Service(ushort setMsgID, ushort getMsgID,ushort getRespMsgID, ushort subscribeMsgID, ushort unsubscribeMsgID, ushort notifyMsgID)
      {
        m_SetMsgID = setMsgID;
        m_GetMsgID = getMsgID;
        m_GetRespMsgID = getRespMsgID;
        m_SubscribeMsgID = subscribeMsgID;
        m_UnsubscribeMsgID = unsubscribeMsgID;
        m_NotifyMsgID = notifyMsgID;
      }

      /// <summary>
      /// Register to remote world.
      /// </summary>
      /// <param name="pClientListener"> Passive notify listener.</param>
      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
      public void Register( ServiceIPC ipc, SetResp<_ValueType> pResp = null, SetResp<_ValueType> pClientListener = null, in _ValueType defaultValue = default )
      {
        lock (this)
        {
          // Catches a second Register without Unregister only when the first one passed a
          // callback.
          QEDebug.QE.Verify(m_pListener == null);
          QEDebug.QE.Verify(m_pClientListener == null);
          m_pListener = pResp;
          // m_pListener is called on every Set, local or from a client; m_pClientListener is
          // called only for values arriving in a set message.
          m_pClientListener = pClientListener;

          m_Subscriber.Start();
        }

        // The default is stored before the ids are registered, so the first get or subscribe
        // request already sees it.
        m_Value = defaultValue;

        ipc.Register( m_SetMsgID, this );
        ipc.Register( m_GetMsgID, this );
        ipc.Register( m_SubscribeMsgID, this );
        ipc.Register( m_UnsubscribeMsgID, this );
      }

      /// <summary>
      /// Unregister from remote world.
      /// </summary>
      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
      public void Unregister( ServiceIPC ipc )
      {
        // Reverse of Register: ids are removed first so no new request reaches OnMessage, then the
        // subscriber list is stopped and both callbacks dropped.
        ipc.Unregister( m_UnsubscribeMsgID );
        ipc.Unregister( m_SubscribeMsgID );
        ipc.Unregister( m_GetMsgID );
        ipc.Unregister( m_SetMsgID );

        lock (this)
        {
          m_Subscriber.Stop();

          m_pClientListener = null;
          m_pListener = null;
        }
      }

      /// <summary>
      /// Bind the setter.
      /// </summary>
      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
      public void BindSet( SetResp<_ValueType> resp )
      {
        // A setter must be unbound before another is bound; it is called only for values that
        // arrive in a set message, not for local Set calls.
        QEDebug.QE.Verify(m_pSetter == null);
        QEDebug.QE.Verify(resp != null);
        m_pSetter = resp;
      }

      /// <summary>
      /// Unbind the setter.
      /// </summary>
      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
      public void UnbindSet()
      {
        QEDebug.QE.Verify(m_pSetter != null);
        m_pSetter = null;
      }

      /// <summary>
      /// Bind the getter.
      /// </summary>
      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
      public void BindGet(GetResp<_ValueType> resp)
      {
        // A getter must be unbound before another is bound; while bound, each get request
        // refreshes the cache from it.
        QEDebug.QE.Verify(m_pGetter == null);
        QEDebug.QE.Verify(resp != null);
        m_pGetter = resp;
      }

      /// <summary>
      /// Unbind the getter.
      /// </summary>
      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
      public void UnbindGet()
      {
        QEDebug.QE.Verify(m_pGetter != null);
        m_pGetter = null;
      }

      /// <summary>
      /// Set the value.
      /// </summary>
      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
      public void Set(in _ValueType value)
      {
        lock ( this )
        {
          m_Value = value;
          // Holding one lock keeps the cache, the callback and the pushes to subscribers on the
          // same value, so concurrent Set calls cannot interleave. Example: Set(7) stores 7, calls
          // m_pListener with 7, and each subscribed target gets a notify carrying 7.
          m_pListener?.Invoke( in m_Value );
          m_Subscriber.Notify( ( QEIPC.Target t, in _ValueType v )=>
          {
            SetData( t, m_NotifyMsgID, in v );
          }, in value );
        }
      }

      /// <summary>
      /// Get the value.
      /// </summary>
      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
      public _ValueType Get() { lock ( this ) return m_Value; }

      /// <summary>
      /// Receive the message.
      /// </summary>
      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
      public void OnMessage( QEIPC.Target client, IntPtr msgBuf )
      {
        QEDebug.QE.Verify(client != null);
        QEDebug.QE.Verify(msgBuf != IntPtr.Zero);

        // The first two bytes of the buffer are the message id, which selects the branch below.
        ushort msgID = (ushort)System.Runtime.InteropServices.Marshal.ReadInt16(msgBuf);

        QEDebug.QE.Verify(client != null);
        QEDebug.QE.Verify(msgBuf != IntPtr.Zero);
        lock ( this )
        {
          if (msgID == m_SetMsgID)
          {
            // Trace for a client that sends 5: Set stores 5, calls m_pListener with 5 and notifies
            // each subscriber, then m_pClientListener and the bound setter each receive 5. The
            // nested Set takes lock(this) again on the same thread, which C# locks allow.
            Set( GetData( msgBuf ) );
            m_pClientListener?.Invoke( m_Value );

            m_pSetter?.Invoke( in m_Value );
          }
          else if ( msgID == m_GetMsgID )
          {
            // With no getter bound the reply carries the last cached value.
            if ( m_pGetter != null )
              m_Value = m_pGetter.Invoke();

            ReplyData( client, m_GetRespMsgID, in m_Value );
          }
          else if ( msgID == m_SubscribeMsgID )
          {
            m_Subscriber.Subscribe( client );

            // The new subscriber is answered at once with a notify carrying the current value, so
            // its listener starts with a value instead of waiting for the next Set.
            ReplyData( client, m_NotifyMsgID, in m_Value );
          }
          else
          {
            // Any other id is taken as an unsubscribe.
            QEDebug.QE.Verify(msgID == m_UnsubscribeMsgID);
            m_Subscriber.Unsubscribe( client );
          }
        }
      }

      private readonly ushort m_SetMsgID;
      private readonly ushort m_GetMsgID;
      private readonly ushort m_GetRespMsgID;
      private readonly ushort m_SubscribeMsgID;
      private readonly ushort m_UnsubscribeMsgID;
      private readonly ushort m_NotifyMsgID;

      private SetResp<_ValueType> m_pSetter = null;
      private GetResp<_ValueType> m_pGetter = null;
      private SetResp<_ValueType> m_pListener = null;
      private SetResp<_ValueType> m_pClientListener = null;

      /// <summary>
      /// Tracks subscribed client targets; started in Register and stopped in Unregister.
      /// </summary>
      private readonly Subscriber m_Subscriber = new Subscriber();

      /// <summary>
      /// Cached value; read and written under lock(this), apart from the default stored by Register
      /// before any id is registered.
      /// </summary>
      private _ValueType m_Value = new _ValueType();
    }
  }
}
