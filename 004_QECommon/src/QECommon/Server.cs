/*
 * Mirrors a value between processes over IPC, in two variants: a list of structs and a single
 * unmanaged value. Each variant has a Client, which subscribes by registering a notify handler and
 * holding a consistent subscribe message, then caches every value it receives. Each also has a
 * Service, which registers its message IDs, answers get and subscribe requests and passes changes
 * to subscribed targets through a Subscriber. On both sides the cached value is shared between the
 * IPC callback thread and callers, and every read and write of it happens under lock(this). A
 * client must call Subscribe before notifications can be handled and Unsubscribe before it is
 * finalized; a service must call Register before messages arrive and Unregister to detach.
 */
#define QE_DEBUG_L1

using QECommon;
using QEDebug;
using QEIPC;
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace QECommon
{
    #region FuncClientBufferList

    /// <summary>
    /// Pairs a Client and a Service that share six message IDs for set, get, get-response,
    /// subscribe, unsubscribe and notify, and exchange whole arrays of _ValueType.
    /// </summary>
    public class FuncClientBufferList<_ValueType, _Property> : ManagedProperty<_ValueType> where _ValueType : struct
    {
        #region Client

        public class Client : IIPCClient
        {
            private readonly ushort m_SetMsgID;
            private readonly ushort m_GetMsgID;
            private readonly ushort m_GetRespMsgID;
            private readonly ushort m_SubscribeMsgID;
            private readonly ushort m_UnsubscribeMsgID;
            private readonly ushort m_NotifyMsgID;
            /// <summary>
            /// Volatile because Unsubscribe may clear it on one thread while OnMessage reads it on
            /// the IPC thread.
            /// </summary>
            private volatile IPropListListened<_Property, _ValueType> m_pListener;
            /// <summary>
            /// Held for as long as the subscription lasts; Release is called on it in Unsubscribe.
            /// </summary>
            private ConsistentMsg m_pConsistentMsg;
            /// <summary>
            /// Starts as an empty array rather than null, so Get before any message returns a
            /// zero-length array.
            /// </summary>
            private _ValueType[] m_ValueList = Array.Empty<_ValueType>();

            public Client(ushort setMsgID,
                ushort getMsgID, ushort getRespMsgID,
                ushort subscribeMsgID, ushort unsubscribeMsgID,
                ushort notifyMsgID)
            {
                m_SetMsgID = setMsgID;
                m_GetMsgID = getMsgID;
                m_GetRespMsgID = getRespMsgID;
                m_SubscribeMsgID = subscribeMsgID;
                m_UnsubscribeMsgID = unsubscribeMsgID;
                m_NotifyMsgID = notifyMsgID;
            }

            /// <summary>
            /// The finalizer only asserts that Unsubscribe ran, or that Subscribe never succeeded,
            /// since either path leaves both fields null.
            /// </summary>
            ~Client()
            {
                QE.Verify(m_pListener == null);
                QE.Verify(m_pConsistentMsg == null);
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public bool Subscribe(ClientIPC ipc, IPropListListened<_Property, _ValueType> listener)
            {
                QE.Verify(ipc != null);
                QE.Verify(listener != null);
                QE.Verify(m_pListener == null);

                // The listener is stored before the notify handler is registered, because
                // OnMessage asserts that it is non-null.
                m_pListener = listener;
                // Registration comes before the subscribe message is created because the service
                // answers a subscribe with a notify message carrying the current list, and that
                // reply must find a handler.
                ipc.Register(m_NotifyMsgID, this);
                m_pConsistentMsg = ipc.CreateConsistentMessage(new IPC_MSG(m_SubscribeMsgID));
                // On failure every earlier step is undone, so the client is back in its
                // unsubscribed state and Subscribe can be tried again.
                if (m_pConsistentMsg == null)
                {
                    ipc.Unregister(m_NotifyMsgID);
                    m_pListener = null;
                    return false;
                }
                return true;
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Unsubscribe(ClientIPC ipc)
            {
                QE.Verify(ipc != null);
                // Calling this when not subscribed does nothing, so a repeated Unsubscribe is
                // harmless.
                if (m_pListener != null)
                {
                    QE.Verify(m_pConsistentMsg != null);
                    m_pConsistentMsg.Release();
                    ipc.SendMessage(new IPC_MSG(m_UnsubscribeMsgID));
                    ipc.Unregister(m_NotifyMsgID);
                    // The fields are cleared last, after the unsubscribe message is sent and the
                    // handler is unregistered; this leaves the state the finalizer checks for.
                    m_pConsistentMsg = null;
                    m_pListener = null;
                }
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public bool GetSync(ClientIPC ipc, ref _ValueType[] value, uint timeout = 200)
            {
                // Sends the get request and waits for the matching response ID for up to timeout
                // (200 by default); a zero pointer means no response arrived.
                IntPtr result = ipc.SendMessage(new IPC_MSG(m_GetMsgID), m_GetRespMsgID, timeout);
                if (result != nint.Zero)
                {
                    // The list is decoded before ReleaseMsg, since the buffer is no longer valid
                    // to read afterwards.
                    value = GetListData(result);
                    lock (this)
                    {
                        m_ValueList = value;
                    }
                    ipc.ReleaseMsg(result);
                    return true;
                }
                // On timeout, value and the cache are left unchanged and the caller gets false.
                Log.Error($"Send sync message timeout! Send:{IPCMSGDebugInfo.RetrieveIDName(m_GetMsgID)}"
                            + $" Expected:{IPCMSGDebugInfo.RetrieveIDName(m_GetRespMsgID)}.");
                return false;
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public _ValueType[] Get()
            {
                // Returns the cached array reference itself, so a caller who edits its elements
                // changes the cache too.
                lock (this) { return m_ValueList; }
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Set(ClientIPC ipc, in _ValueType[] value)
            {
                // The cache is updated before sending, so Get on this client reflects the new list
                // even if the service never echoes it back.
                lock (this) { m_ValueList = value; }
                SendListData(ipc, m_SetMsgID, value);
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void UpdateBuffer(in _ValueType[] value)
            {
                // Replaces only the local cache; nothing is sent to the service.
                lock (this) { m_ValueList = value; }
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void OnMessage(IntPtr msgBuf)
            {
                QE.Verify(msgBuf != nint.Zero);
                QE.Verify(m_pListener != null);
                // The first two bytes of the buffer are read as a signed 16-bit ID and cast back
                // to ushort, so IDs above 32767 still compare correctly; for example, raw -1
                // becomes 65535.
                QE.Verify((ushort)Marshal.ReadInt16(msgBuf) == m_NotifyMsgID);
                _ValueType[] valueList = GetListData(msgBuf);
                lock (this) { m_ValueList = valueList; }
                // Passes the local valueList rather than the field, so the listener gets exactly
                // what was decoded even if another thread replaces the cache meanwhile.
                m_pListener?.OnChanged(valueList);
            }
        }

        #endregion Client

        #region Service

        public class Service : IIPCService
        {
            private readonly ushort m_SetMsgID;
            private readonly ushort m_GetMsgID;
            private readonly ushort m_GetRespMsgID;
            private readonly ushort m_SubscribeMsgID;
            private readonly ushort m_UnsubscribeMsgID;
            private readonly ushort m_NotifyMsgID;

            /// <summary>
            /// Called on every change, whether it comes from the local Set or from a client's set
            /// message.
            /// </summary>
            private SetListResp<_ValueType> m_pListener;
            /// <summary>
            /// Called only for changes that arrive as a client's set message, after m_pListener.
            /// </summary>
            private SetListResp<_ValueType> m_pClientListener;
            /// <summary>
            /// When bound, the get callback supplies the list for each get request in place of the
            /// cache.
            /// </summary>
            private GetListResp<_ValueType> m_pGetter;
            private readonly Subscriber m_Subscriber = new Subscriber();

            private _ValueType[] m_ValueList = Array.Empty<_ValueType>();

            public Service(ushort setMsgID, ushort getMsgID, ushort getRespMsgID,
                           ushort subscribeMsgID, ushort unsubscribeMsgID,
                           ushort notifyMsgID)
            {
                m_SetMsgID = setMsgID;
                m_GetMsgID = getMsgID;
                m_GetRespMsgID = getRespMsgID;
                m_SubscribeMsgID = subscribeMsgID;
                m_UnsubscribeMsgID = unsubscribeMsgID;
                m_NotifyMsgID = notifyMsgID;
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Register(ServiceIPC ipc, SetListResp<_ValueType> pListener,
                                 SetListResp<_ValueType> pClientListener)
            {
                // The callbacks are stored and the Subscriber is started under the lock before any
                // message ID is registered, so the first incoming message already sees them.
                lock (this)
                {
                    QE.Verify(m_pListener == null);
                    QE.Verify(m_pClientListener == null);
                    m_pListener = pListener;
                    m_pClientListener = pClientListener;
                    m_Subscriber.Start();
                }
                ipc.Register(m_SetMsgID, this);
                ipc.Register(m_GetMsgID, this);
                ipc.Register(m_GetRespMsgID, this);
                ipc.Register(m_SubscribeMsgID, this);
                ipc.Register(m_UnsubscribeMsgID, this);
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Unregister(ServiceIPC ipc)
            {
                // IDs are unregistered in the reverse order of Register, and callbacks are cleared
                // only after the service stops receiving messages.
                ipc.Unregister(m_UnsubscribeMsgID);
                ipc.Unregister(m_SubscribeMsgID);
                ipc.Unregister(m_GetRespMsgID);
                ipc.Unregister(m_GetMsgID);
                ipc.Unregister(m_SetMsgID);
                lock (this)
                {
                    m_Subscriber.Stop();
                    m_pClientListener = null;
                    m_pListener = null;
                }
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void BindGet(GetListResp<_ValueType> resp)
            {
                // Only one getter may be bound at a time; UnbindGet must be called before binding
                // another.
                QE.Verify(m_pGetter == null);
                QE.Verify(resp != null);
                m_pGetter = resp;
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void UnbindGet()
            {
                QE.Verify(m_pGetter != null);
                m_pGetter = null;
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Set(in _ValueType[] value)
            {
                lock (this)
                {
                    // Stored by reference, not copied. m_pListener and the notify to subscribers
                    // both run inside the lock, so concurrent Set calls cannot interleave their
                    // notifications.
                    m_ValueList = value;
                    m_pListener?.Invoke(m_ValueList);
                    m_Subscriber.Notify(NotifyValueList, value);
                }
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public _ValueType[] Get()
            {
                lock (this) { return m_ValueList; }
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void UpdateBuffer(in _ValueType[] value)
            {
                // Changes the cache silently: neither listener runs and no subscriber is notified.
                lock (this) { m_ValueList = value; }
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void OnMessage(Target client, IntPtr msgBuf)
            {
                QE.Verify(client != null);
                QE.Verify(msgBuf != nint.Zero);
                ushort msgID = (ushort)Marshal.ReadInt16(msgBuf);
                QE.Verify(client != null);
                QE.Verify(msgBuf != nint.Zero);
                // One lock covers the whole dispatch, so a get reply never sees a half-applied
                // set. Set below takes the same lock again, which is allowed because Monitor locks
                // are reentrant.
                lock (this)
                {
                    if (msgID == m_GetMsgID)
                    {
                        if (m_pGetter != null)
                        {
                            // The getter's result also replaces the cache, so later Get calls and
                            // new subscribers see it.
                            m_ValueList = m_pGetter();
                        }

                        ReplyListData(client, m_GetRespMsgID, m_ValueList);
                    }
                    else if (msgID == m_SetMsgID)
                    {
                        // Going through Set means a client's change reaches m_pListener and every
                        // subscriber, including, if subscribed, the client that sent it.
                        Set(GetListData(msgBuf));
                        m_pClientListener?.Invoke(m_ValueList);
                    }
                    else if (msgID == m_SubscribeMsgID)
                    {
                        m_Subscriber.Subscribe(client);
                        // A new subscriber gets the current list at once, under the notify ID, so
                        // its client-side OnMessage handles it like any other change.
                        ReplyListData(client, m_NotifyMsgID, m_ValueList);
                    }
                    else
                    {
                        // Any ID not matched above is expected to be unsubscribe; any other ID
                        // fails this check.
                        QE.Verify(msgID == m_UnsubscribeMsgID);
                        m_Subscriber.Unsubscribe(client);
                    }
                }
            }

            /// <summary>
            /// Callback passed to m_Subscriber.Notify; it sends the list under the notify ID to the
            /// given target.
            /// </summary>
            private void NotifyValueList(Target client, in _ValueType[] value)
            {
                SendListData(client, m_NotifyMsgID, in value);
            }
        }

        #endregion Service
    }
    #endregion FuncClientBufferList

    #region FuncClientBufferRUnmanaged

    /// <summary>
    /// Same pattern for a single unmanaged value, but with no set message: clients can only read,
    /// get notified and update their local copy.
    /// </summary>
    public class FuncClientBufferRUnmanaged<_ValueType, _Property> : UnmanagedProperty<_ValueType> where _ValueType : unmanaged
    {
        #region Client

        public class Client : IIPCClient
        {
            private _ValueType m_Value = new();
            private readonly ushort m_GetMsgID;
            private readonly ushort m_GetRespMsgID;
            private readonly ushort m_SubscribeMsgID;
            private readonly ushort m_UnsubscribeMsgID;
            private readonly ushort m_NotifyMsgID;
            private volatile IPropListened<_Property, _ValueType> m_pListener;
            private ConsistentMsg m_pConsistentMsg;
            /// <summary>
            /// Kept only while subscribed; the finalizer checks that it was cleared.
            /// </summary>
            private ClientIPC m_pIpc;

            public Client(ushort getMsgID, ushort getRespMsgID,
                          ushort subscribeMsgID, ushort unsubscribeMsgID,
                          ushort notifyMsgID)
            {
                m_GetMsgID = getMsgID;
                m_GetRespMsgID = getRespMsgID;
                m_SubscribeMsgID = subscribeMsgID;
                m_UnsubscribeMsgID = unsubscribeMsgID;
                m_NotifyMsgID = notifyMsgID;
            }

            ~Client()
            {
                QE.Verify(m_pListener == null);
                QE.Verify(m_pConsistentMsg == null);
                QE.Verify(m_pIpc == null);
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public bool Subscribe(ClientIPC ipc, IPropListened<_Property, _ValueType> listener)
            {
                QE.Verify(ipc != null);
                QE.Verify(listener != null);
                QE.Verify(m_pListener == null);
                // Subscribing twice on the same client without an Unsubscribe in between fails
                // these checks.
                QE.Verify(m_pIpc == null);
                m_pListener = listener;
                m_pIpc = ipc;
                ipc.Register(m_NotifyMsgID, this);
                m_pConsistentMsg = ipc.CreateConsistentMessage(new IPC_MSG(m_SubscribeMsgID));
                if (m_pConsistentMsg == null)
                {
                    // Rolls back the listener, the IPC reference and the handler registration, so
                    // a failed Subscribe leaves no state behind.
                    ipc.Unregister(m_NotifyMsgID);
                    m_pListener = null;
                    m_pIpc = null;
                    return false;
                }
                return true;
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Unsubscribe(ClientIPC ipc)
            {
                QE.Verify(ipc != null);
                // Does nothing when not subscribed; otherwise it releases, sends and clears in the
                // same order as the list client.
                if (m_pListener != null)
                {
                    QE.Verify(m_pIpc != null);
                    QE.Verify(m_pConsistentMsg != null);
                    m_pConsistentMsg.Release();
                    ipc.SendMessage(new IPC_MSG(m_UnsubscribeMsgID));
                    ipc.Unregister(m_NotifyMsgID);
                    m_pConsistentMsg = null;
                    m_pListener = null;
                    m_pIpc = null;
                }
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public bool GetSync(ClientIPC ipc, ref _ValueType value, uint timeout = 200)
            {
                // Same request and wait as the list client's GetSync; a zero pointer means the
                // timeout expired.
                IntPtr result = ipc.SendMessage(new IPC_MSG(m_GetMsgID), m_GetRespMsgID, timeout);
                if (result != nint.Zero)
                {
                    value = GetData(result);
                    lock (this)
                    {
                        m_Value = value;
                    }
                    ipc.ReleaseMsg(result);
                    return true;
                }
                Log.Error(
                    $"Send sync message timeout! Send:{IPCMSGDebugInfo.RetrieveIDName(m_GetMsgID)}"
                            + $" Expected:{IPCMSGDebugInfo.RetrieveIDName(m_GetRespMsgID)}.");
                return false;
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public _ValueType Get()
            {
                lock (this) { return m_Value; }
            }

            /// <summary>
            /// Only updates the local cache: this client has no set message ID, so nothing is sent
            /// to the service.
            /// </summary>
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Set(in _ValueType value)
            {
                lock (this) { m_Value = value; }
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void UpdateBuffer(in _ValueType value)
            {
                lock (this) { m_Value = value; }
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void OnMessage(IntPtr msgBuf)
            {
                QE.Verify(msgBuf != nint.Zero);
                QE.Verify(m_pListener != null);
                QE.Verify((ushort)Marshal.ReadInt16(msgBuf) == m_NotifyMsgID);
                _ValueType value = GetData(msgBuf);
                lock (this) { m_Value = value; }
                // The decoded copy is passed by in-reference to the listener, so the listener sees
                // this value even if the cache changes afterwards.
                m_pListener?.OnChanged(in value);
            }
        }

        #endregion Client

        #region Service

        public class Service : IIPCService
        {
            private _ValueType m_Value = new();
            private readonly ushort m_GetMsgID;
            private readonly ushort m_GetRespMsgID;
            private readonly ushort m_SubscribeMsgID;
            private readonly ushort m_UnsubscribeMsgID;
            private readonly ushort m_NotifyMsgID;
            /// <summary>
            /// Called from Set with the new value; it may be null, in which case Set only stores
            /// and notifies.
            /// </summary>
            private SetResp<_ValueType> m_pSetter;
            private GetResp<_ValueType> m_pGetter;
            private readonly Subscriber m_Subscriber = new Subscriber();

            public Service(ushort getMsgID, ushort getRespMsgID,
                           ushort subscribeMsgID, ushort unsubscribeMsgID,
                           ushort notifyMsgID)
            {
                m_GetMsgID = getMsgID;
                m_GetRespMsgID = getRespMsgID;
                m_SubscribeMsgID = subscribeMsgID;
                m_UnsubscribeMsgID = unsubscribeMsgID;
                m_NotifyMsgID = notifyMsgID;
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Register(ServiceIPC ipc, SetResp<_ValueType> pResp = null, in _ValueType defaultValue = default)
            {
                lock (this)
                {
                    QE.Verify(m_pSetter == null);
                    m_pSetter = pResp;
                    m_Subscriber.Start();
                }
                // The initial value is assigned before the message IDs are registered, so the
                // first get or subscribe reply carries it.
                m_Value = defaultValue;
                ipc.Register(m_GetMsgID, this);
                ipc.Register(m_GetRespMsgID, this);
                ipc.Register(m_SubscribeMsgID, this);
                ipc.Register(m_UnsubscribeMsgID, this);
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Unregister(ServiceIPC ipc)
            {
                ipc.Unregister(m_UnsubscribeMsgID);
                ipc.Unregister(m_SubscribeMsgID);
                ipc.Unregister(m_GetRespMsgID);
                ipc.Unregister(m_GetMsgID);
                // The setter is cleared only after all IDs are unregistered, matching the list
                // service's teardown.
                lock (this)
                {
                    m_Subscriber.Stop();
                    m_pSetter = null;
                }
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void BindGet(GetResp<_ValueType> resp)
            {
                QE.Verify(m_pGetter == null);
                QE.Verify(resp != null);
                m_pGetter = resp;
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void UnbindGet()
            {
                QE.Verify(m_pGetter != null);
                m_pGetter = null;
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Set(in _ValueType value)
            {
                lock (this)
                {
                    // The store, the setter callback and the subscriber notification happen under
                    // one lock, so subscribers receive changes in the order they were set.
                    m_Value = value;
                    m_pSetter?.Invoke(in m_Value);
                    m_Subscriber.Notify(NotifyValue, in value);
                }
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public _ValueType Get()
            {
                lock (this)
                    return m_Value;
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void UpdateBuffer(in _ValueType value)
            {
                // Updates the cache without calling the setter or notifying subscribers.
                lock (this) { m_Value = value; }
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void OnMessage(Target client, IntPtr msgBuf)
            {
                QE.Verify(client != null);
                QE.Verify(msgBuf != nint.Zero);
                ushort msgID = (ushort)Marshal.ReadInt16(msgBuf);
                QE.Verify(client != null);
                QE.Verify(msgBuf != nint.Zero);
                lock (this)
                {
                    if (msgID == m_GetMsgID)
                    {
                        if (m_pGetter != null)
                        {
                            // A bound getter refreshes the cached value on every get request
                            // before the reply is sent.
                            m_Value = m_pGetter();
                        }

                        UnmanagedProperty<_ValueType>.ReplyData(client, m_GetRespMsgID, in m_Value);
                    }
                    else if (msgID == m_SubscribeMsgID)
                    {
                        m_Subscriber.Subscribe(client);
                        // Replies with the notify ID so the new subscriber's OnMessage receives
                        // the initial value.
                        UnmanagedProperty<_ValueType>.ReplyData(client, m_NotifyMsgID, in m_Value);
                    }
                    else
                    {
                        // There is no set branch here; any message other than get, subscribe or
                        // unsubscribe fails this check.
                        QE.Verify(msgID == m_UnsubscribeMsgID);
                        m_Subscriber.Unsubscribe(client);
                    }
                }
            }

            /// <summary>
            /// Callback passed to m_Subscriber.Notify; it sends the value under the notify ID to
            /// the given target.
            /// </summary>
            private void NotifyValue(Target client, in _ValueType value)
            {
                UnmanagedProperty<_ValueType>.SetData(client, m_NotifyMsgID, in value);
            }
        }

        #endregion Service
    }
    #endregion FuncClientBufferRUnmanaged
}
