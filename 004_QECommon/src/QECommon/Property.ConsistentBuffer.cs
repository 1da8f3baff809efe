/*
 * Links property values and callbacks between a client side and a service side over QEIPC
 * messages, each message starting with a 16-bit ID that the receiver checks. The consistent pairs
 * let a client hold one consistent message carrying its latest set value, which the service
 * decodes and hands to a bound setter. The client-buffer pair keeps a locked cached value on both
 * sides: the client subscribes, gets and sets by message, while the service answers gets, records
 * subscribers and pushes notify messages when its value changes. The bridge and get-binding
 * classes forward calls to one bound delegate, and every Bind method verifies its slot is empty
 * first.
 */
using QEDebug;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using QEIPC;

namespace QECommon
{
    public class FuncBridgeExecute<_Property>
    {
        /// <summary>
        /// Caller-side end of a bridge: Execute forwards to whatever ExecuteResp was bound,
        /// typically the delegate from a Responser's GetBridge.
        /// </summary>
        public class Requester
        {
            /// <summary>
            /// Volatile so a bind or unbind on one thread is visible to Execute running on another.
            /// </summary>
            private volatile ExecuteResp? m_pExecutor;

            public void Execute()
            {
                // Execute before BindBridge, or after UnbindBridge, fails this check.
                QE.Verify(m_pExecutor != null);
                m_pExecutor.Invoke();
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void BindBridge(ExecuteResp bridge)
            {
                // A second BindBridge without an UnbindBridge in between fails here, so one
                // requester drives at most one responder.
                QE.Verify(m_pExecutor == null);
                QE.Verify(bridge != null);
                m_pExecutor = bridge;
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void UnbindBridge()
            {
                // Unbinding is not checked, so calling it twice or before binding is allowed.
                m_pExecutor = null;
            }
        }

        /// <summary>
        /// Responder end of a bridge: it holds the real handler and exposes a wrapper through
        /// GetBridge.
        /// </summary>
        public class Responser
        {
            private volatile ExecuteResp? m_pExecutor;

            public void Execute()
            {
                QE.Verify(m_pExecutor != null);
                m_pExecutor.Invoke();
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void BindGet(ExecuteResp resp)
            {
                // Same one-binding rule as Requester.BindBridge.
                QE.Verify(m_pExecutor == null);
                QE.Verify(resp != null);
                m_pExecutor = resp;
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void UnbindSet()
            {
                m_pExecutor = null;
            }

            public ExecuteResp GetBridge()
            {
                // The new delegate wraps this object's Execute rather than the handler itself, so
                // a Requester bound to it reaches whichever handler is bound when it runs, and
                // calls made while nothing is bound fail the check in Execute.
                return new ExecuteResp(Execute);
            }
        }
    }

    public class FuncConsistentManaged<_ValueType, _Property> : ManagedProperty<_ValueType> where _ValueType : struct
    {
        /// <summary>
        /// Client half of a consistent set: it keeps the last set value alive as one consistent
        /// message created by the IPC layer.
        /// </summary>
        public class Client
        {
            private readonly ushort m_SetMsgID;

            /// <summary>
            /// At most one message is held at a time; Set releases the previous one before creating
            /// the next, and Unregister releases the last.
            /// </summary>
            private ConsistentMsg? m_pConsistentMsg;
            /// <summary>
            /// Optional local callback fired after a successful Set.
            /// </summary>
            private SetResp<_ValueType>? m_pSetter;

            public Client(ushort setMsgID)
            {
                m_SetMsgID = setMsgID;
            }
            ~Client()
            {
                // The finalizer checks that Unregister ran, so a client dropped while still
                // holding a message is caught.
                QE.Verify(m_pConsistentMsg == null);
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Register()
            {
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Unregister()
            {
                // Safe to call with no message held, so repeated Unregister calls do nothing after
                // the first.
                if (m_pConsistentMsg != null)
                {
                    m_pConsistentMsg.Release();
                    m_pConsistentMsg = null;
                }
            }


            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void BindSet(SetResp<_ValueType> resp)
            {
                // BindSet and UnbindSet must alternate: binding twice or unbinding while unbound
                // fails these checks.
                QE.Verify(m_pSetter == null);
                QE.Verify(resp != null);
                m_pSetter = resp;
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void UnbindSet()
            {
                QE.Verify(m_pSetter != null);
                m_pSetter = null;
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public bool Set(ClientIPC ipc, in _ValueType value)
            {
                // The old message is released before the new one is requested, so if creation
                // fails the client ends up holding none.
                if (m_pConsistentMsg != null)
                {
                    m_pConsistentMsg.Release();
                }
                // ConstructMsg builds the message from the set ID and value; a null result means
                // the IPC layer could not create a consistent message.
                m_pConsistentMsg = ipc.CreateConsistentMessage(ConstructMsg(m_SetMsgID, value));
                if (m_pConsistentMsg == null)
                {
                    // On failure the local setter is not called, so local state stays as before
                    // the call.
                    return false;
                }
                m_pSetter?.Invoke(value);
                return true;
            }
        }

        /// <summary>
        /// Service half of a consistent set: it listens only for the set ID and passes each decoded
        /// value to the bound setter.
        /// </summary>
        public class Service : IIPCService
        {
            private readonly ushort m_SetMsgID;

            private SetResp<_ValueType>? m_pSetter;

            public Service(ushort setMsgID)
            {
                m_SetMsgID = setMsgID;
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Register(ServiceIPC ipc)
            {
                // Registers this object for the set ID alone, so OnMessage is only expected to see
                // that ID.
                ipc.Register(m_SetMsgID, this);
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Unregister(ServiceIPC ipc)
            {
                ipc.Unregister(m_SetMsgID);
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void BindSet(SetResp<_ValueType> resp)
            {
                QE.Verify(m_pSetter == null);
                QE.Verify(resp != null);
                m_pSetter = resp;
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void UnbindSet()
            {
                QE.Verify(m_pSetter != null);
                m_pSetter = null;
            }

            /// <summary>
            /// Requires a bound setter by the time any message arrives, so BindSet should precede
            /// Register.
            /// </summary>
            public void OnMessage(Target client, nint msgBuf)
            {
                QE.Verify(client != null);
                QE.Verify(msgBuf != 0);
                QE.Verify(m_pSetter != null);
                // The first two bytes of the buffer hold the message ID; the read is signed, so
                // for example an ID of 65535 reads as -1 and the ushort cast restores 65535.
                QE.Verify((ushort)Marshal.ReadInt16(msgBuf) == m_SetMsgID);
                // GetData turns the buffer into the value type and the setter receives it
                // directly; no value is cached here.
                m_pSetter(GetData(msgBuf));
            }
        }
    }

    /// <summary>
    /// Same consistent client and service as the managed version, but for unmanaged value types on
    /// the unmanaged property base.
    /// </summary>
    public class FuncConsistentUnmanaged<_ValueType, _Property> : UnmanagedProperty<_ValueType> where _ValueType : unmanaged
    {
        public class Client
        {
            private readonly ushort m_SetMsgID;

            private ConsistentMsg? m_pConsistentMsg;
            private SetResp<_ValueType>? m_pSetter;

            public Client(ushort setMsgID)
            {
                m_SetMsgID = setMsgID;
            }
            ~Client()
            {
                // Checks that Unregister released the held message before the client was
                // collected.
                QE.Verify(m_pConsistentMsg == null);
            }
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Register()
            {
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Unregister()
            {
                if (m_pConsistentMsg != null)
                {
                    m_pConsistentMsg.Release();
                    m_pConsistentMsg = null;
                }
            }


            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void BindSet(SetResp<_ValueType> resp)
            {
                QE.Verify(m_pSetter == null);
                QE.Verify(resp != null);
                m_pSetter = resp;
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void UnbindSet()
            {
                QE.Verify(m_pSetter != null);
                m_pSetter = null;
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public bool Set(ClientIPC ipc, in _ValueType value)
            {
                // Release then recreate, as in the managed client: a failed creation leaves no
                // message held and returns false without calling the setter.
                if (m_pConsistentMsg != null)
                {
                    m_pConsistentMsg.Release();
                }
                m_pConsistentMsg = ipc.CreateConsistentMessage(ConstructMsg(m_SetMsgID, value));
                if (m_pConsistentMsg == null)
                {
                    return false;
                }
                m_pSetter?.Invoke(value);
                return true;
            }
        }

        /// <summary>
        /// Accepts only the set ID and forwards the decoded value to the bound setter.
        /// </summary>
        public class Service : IIPCService
        {
            private readonly ushort m_SetMsgID;

            private SetResp<_ValueType>? m_pSetter;

            public Service(ushort setMsgID)
            {
                m_SetMsgID = setMsgID;
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Register(ServiceIPC ipc)
            {
                ipc.Register(m_SetMsgID, this);
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Unregister(ServiceIPC ipc)
            {
                ipc.Unregister(m_SetMsgID);
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void BindSet(SetResp<_ValueType> resp)
            {
                QE.Verify(m_pSetter == null);
                QE.Verify(resp != null);
                m_pSetter = resp;
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void UnbindSet()
            {
                QE.Verify(m_pSetter != null);
                m_pSetter = null;
            }

            public void OnMessage(Target client, nint msgBuf)
            {
                QE.Verify(client != null);
                QE.Verify(msgBuf != 0);
                QE.Verify(m_pSetter != null);
                // The message ID sits in the first two bytes; the signed read is cast back to
                // ushort before comparing.
                QE.Verify((ushort)Marshal.ReadInt16(msgBuf) == m_SetMsgID);
                m_pSetter(GetData(msgBuf));
            }
        }
    }

    public class FuncGetBinding<_ValueType, _Property>
    {
        /// <summary>
        /// Holds one getter delegate and calls it on every Get; it keeps no cached value.
        /// </summary>
        public class Binder
        {
            private GetResp<_ValueType>? m_pGetter;

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Register(GetResp<_ValueType> resp)
            {
                // Only an existing binding is checked, so Register must follow Unregister before a
                // new getter is set.
                QE.Verify(m_pGetter == null);
                m_pGetter = resp;
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Unregister()
            {
                m_pGetter = null;
            }

            public _ValueType Get()
            {
                // Get with no registered getter fails this check.
                QE.Verify(m_pGetter != null);
                return m_pGetter();
            }
        }
    }

    public class FuncClientBufferManaged<_ValueType, _Property> : ManagedProperty<_ValueType> where _ValueType : struct
    {
        /// <summary>
        /// Client side of a buffered property: it caches the value locally, can fetch it
        /// synchronously, send sets, and receive notify messages after subscribing.
        /// </summary>
        public class Client : IIPCClient
        {
            private readonly ushort m_SetMsgID;
            private readonly ushort m_GetMsgID;
            private readonly ushort m_GetRespMsgID;
            private readonly ushort m_SubscribeMsgID;
            private readonly ushort m_UnsubscribeMsgID;
            private readonly ushort m_NotifyMsgID;

            /// <summary>
            /// Volatile because OnMessage reads it on the IPC side while Subscribe and Unsubscribe
            /// write it.
            /// </summary>
            private volatile IPropListened<_Property, _ValueType>? m_pListener;
            private ConsistentMsg? m_pConsistentMsg;
            private ClientIPC? m_pIpc;
            /// <summary>
            /// Local copy of the value; every read and write goes through lock(this).
            /// </summary>
            private _ValueType m_Value = new _ValueType();

            public Client(ushort setMsgID, ushort getMsgID, ushort getRespMsgID, ushort subscribeMsgID, ushort unsubscribeMsgID, ushort notifyMsgID)
            {
                m_SetMsgID = setMsgID;
                m_GetMsgID = getMsgID;
                m_GetRespMsgID = getRespMsgID;
                m_SubscribeMsgID = subscribeMsgID;
                m_UnsubscribeMsgID = unsubscribeMsgID;
                m_NotifyMsgID = notifyMsgID;
            }
            ~Client()
            {
                // The finalizer checks that Unsubscribe cleared the listener, message and IPC
                // reference.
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
                QE.Verify(m_pIpc == null);
                m_pListener = listener;
                m_pIpc = ipc;
                // The notify handler is registered before the subscribe message is created,
                // because the service answers a subscribe with an immediate notify carrying its
                // current value.
                ipc.Register(m_NotifyMsgID, this);
                m_pConsistentMsg = ipc.CreateConsistentMessage(new IPC_MSG(m_SubscribeMsgID));
                if (m_pConsistentMsg == null)
                {
                    // On failure every step is undone so all three fields are null again and a
                    // later Subscribe passes its checks.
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
                // Does nothing when not subscribed, so a second Unsubscribe is harmless.
                if (m_pListener != null)
                {
                    QE.Verify(m_pIpc != null);
                    QE.Verify(m_pConsistentMsg != null);
                    // The consistent subscribe message is released and an unsubscribe message
                    // sent, then the notify handler is removed and state cleared.
                    m_pConsistentMsg.Release();
                    ipc.SendMessage(new IPC_MSG(m_UnsubscribeMsgID));
                    ipc.Unregister(m_NotifyMsgID);
                    m_pConsistentMsg = null;
                    m_pListener = null;
                    m_pIpc = null;
                }
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public _ValueType Get()
            {
                // Returns only the cached value; it sends nothing, so it reflects the last
                // GetSync, Set or notify.
                lock (this)
                {
                    return m_Value;
                }
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public bool GetSync(ClientIPC ipc, ref _ValueType value, uint timeout = 200)
            {
                // Waits up to timeout for a reply with the get-response ID; a zero result means
                // none arrived in time.
                nint pResp = ipc.SendMessage(new IPC_MSG(m_GetMsgID), m_GetRespMsgID, timeout);
                if (pResp != 0)
                {
                    // The decoded reply updates both the caller's value and the cache, and the
                    // reply buffer is released only after decoding.
                    value = GetData(pResp);
                    lock (this)
                    {
                        m_Value = value;
                    }
                    ipc.ReleaseMsg(pResp);
                    return true;
                }
                // On timeout the caller's value and the cache are left unchanged.
                Log.Error($"Send sync message timeout! Send:{IPCMSGDebugInfo.RetrieveIDName(m_GetMsgID)} Expected:{IPCMSGDebugInfo.RetrieveIDName(m_GetRespMsgID)}.");
                return false;
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Set(in _ValueType value)
            {
                // Updates the cache only; the service is not told.
                lock (this)
                {
                    m_Value = value;
                }
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Set(ClientIPC ipc, in _ValueType value)
            {
                lock (this)
                {
                    m_Value = value;
                }
                // The cache is updated before sending, so a later Get sees the new value even
                // though the service answers nothing here.
                SetData(ipc, m_SetMsgID, value);
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void OnMessage(nint msgBuf)
            {
                QE.Verify(msgBuf != 0);
                // The listener is read once into a local so a concurrent Unsubscribe clearing the
                // field cannot null it between the check and the call.
                IPropListened<_Property, _ValueType>? listener = m_pListener;
                QE.Verify(listener != null);
                QE.Verify((ushort)Marshal.ReadInt16(msgBuf) == m_NotifyMsgID);
                _ValueType value;
                // The value is stored and copied under the lock, and OnChanged is called after the
                // lock is released so the callback does not run while holding it.
                lock (this)
                {
                    m_Value = GetData(msgBuf);
                    value = m_Value;
                }
                listener.OnChanged(value);
            }
        }

        /// <summary>
        /// Service side of a buffered property: it owns the value, answers get and set messages,
        /// and keeps subscribed clients up to date with notify messages.
        /// </summary>
        public class Service : IIPCService
        {
            private readonly ushort m_SetMsgID;
            private readonly ushort m_GetMsgID;
            private readonly ushort m_GetRespMsgID;
            private readonly ushort m_SubscribeMsgID;
            private readonly ushort m_UnsubscribeMsgID;
            private readonly ushort m_NotifyMsgID;

            private SetResp<_ValueType>? m_pSetter;
            private GetResp<_ValueType>? m_pGetter;
            /// <summary>
            /// Called on every Set, whether the value came from a client or from local code.
            /// </summary>
            private SetResp<_ValueType>? m_pListener;
            /// <summary>
            /// Called only for values that arrived in a client set message, after the local
            /// listener.
            /// </summary>
            private SetResp<_ValueType>? m_pClientListener;
            /// <summary>
            /// Tracks subscribed clients; Set notifies them and the subscribe and unsubscribe
            /// messages add and remove them.
            /// </summary>
            private readonly Subscriber m_Subscriber = new();
            private _ValueType m_Value = new _ValueType();

            public Service(ushort setMsgID, ushort getMsgID, ushort getRespMsgID, ushort subscribeMsgID, ushort unsubscribeMsgID, ushort notifyMsgID)
            {
                m_SetMsgID = setMsgID;
                m_GetMsgID = getMsgID;
                m_GetRespMsgID = getRespMsgID;
                m_SubscribeMsgID = subscribeMsgID;
                m_UnsubscribeMsgID = unsubscribeMsgID;
                m_NotifyMsgID = notifyMsgID;
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Register(ServiceIPC ipc, SetResp<_ValueType>? pResp = null, SetResp<_ValueType>? pClientListener = null, in _ValueType defaultValue = default)
            {
                // Register must be paired with Unregister: both listeners must be null on entry,
                // and the subscriber is started before any message ID is registered.
                lock (this)
                {
                    QE.Verify(m_pListener == null);
                    QE.Verify(m_pClientListener == null);
                    m_pListener = pResp;
                    m_pClientListener = pClientListener;
                    m_Subscriber.Start();
                }
                // The default value is stored before message handlers are registered.
                m_Value = defaultValue;
                ipc.Register(m_SetMsgID, this);
                ipc.Register(m_GetMsgID, this);
                ipc.Register(m_SubscribeMsgID, this);
                ipc.Register(m_UnsubscribeMsgID, this);
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Unregister(ServiceIPC ipc)
            {
                // Unregisters in reverse order of Register, then stops the subscriber and clears
                // both listeners under the lock.
                ipc.Unregister(m_UnsubscribeMsgID);
                ipc.Unregister(m_SubscribeMsgID);
                ipc.Unregister(m_GetMsgID);
                ipc.Unregister(m_SetMsgID);
                lock (this)
                {
                    m_Subscriber.Stop();
                    m_pListener = null;
                    m_pClientListener = null;
                }
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void BindSet(SetResp<_ValueType> resp)
            {
                QE.Verify(m_pSetter == null);
                QE.Verify(resp != null);
                m_pSetter = resp;
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void UnbindSet()
            {
                QE.Verify(m_pSetter != null);
                m_pSetter = null;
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
                // Monitor locks are re-entrant, so OnMessage can call this while already holding
                // lock(this).
                lock (this)
                {
                    m_Value = value;
                    m_pListener?.Invoke(m_Value);
                    // SubscriberUpdate is handed to Notify along with the new value; it sends one
                    // notify message to one Target.
                    m_Subscriber.Notify<_ValueType>(SubscriberUpdate, value);
                }
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public _ValueType Get()
            {
                lock (this)
                {
                    return m_Value;
                }
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void OnMessage(Target client, nint msgBuf)
            {
                QE.Verify(client != null);
                QE.Verify(msgBuf != 0);
                // The first two bytes of the buffer select which of the four handled messages this
                // is.
                ushort msgID = (ushort)Marshal.ReadInt16(msgBuf);
                QE.Verify(client != null);
                QE.Verify(msgBuf != 0);
                lock (this)
                {
                    if (msgID == m_SetMsgID)
                    {
                        // A client set updates the cache and notifies the local listener and
                        // subscribers, then the client listener and the bound setter see the
                        // stored value.
                        Set(GetData(msgBuf));
                        m_pClientListener?.Invoke(m_Value);
                        m_pSetter?.Invoke(m_Value);
                        return;
                    }
                    if (msgID == m_GetMsgID)
                    {
                        // With a getter bound, each get refreshes the cache from it before
                        // replying; without one the cached value is returned.
                        if (m_pGetter != null)
                        {
                            m_Value = m_pGetter();
                        }
                        ReplyData(client, m_GetRespMsgID, m_Value);
                        return;
                    }
                    if (msgID == m_SubscribeMsgID)
                    {
                        m_Subscriber.Subscribe(client);
                        // A new subscriber is sent the current value at once, which is the notify
                        // the client registered for before sending its subscribe.
                        ReplyData(client, m_NotifyMsgID, m_Value);
                        return;
                    }
                    // Any ID other than set, get or subscribe must be the unsubscribe ID.
                    QE.Verify(msgID == m_UnsubscribeMsgID);
                    m_Subscriber.Unsubscribe(client);
                }
            }

            private void SubscriberUpdate(Target client, in _ValueType value)
            {
                // Sends the notify ID and value to one subscribed client.
                SetData(client, m_NotifyMsgID, value);
            }
        }
    }
}
