/*
 * Defines a property pair over a buffered IPC channel: a client side that sets, reads, syncs and
 * subscribes through a buffer client, and a service side that joins a buffer service with a
 * profile store, a refresh step, a notify step and a local listener. The service constructor links
 * these parts by delegates. The buffer's set handler writes into the profile and the local
 * listener, notify and refresh both push through the buffer's Set, and the buffer and refresh read
 * from the profile's Get. Register attaches the IPC handle, profile property and listener, and
 * Unregister detaches the same three. The Managed form takes any struct value; the Unmanaged form
 * has the same wiring, limited to unmanaged types and backed by the unmanaged buffer parts.
 */
using System;
using System.Runtime.CompilerServices;

namespace QECommon
{
    /// <summary>
    /// Generic holder for both sides; in this file _ValueType is any struct and _Property is only
    /// passed on as a type argument to the parts and to the listener interface.
    /// </summary>
    public class ClientBufferProfilePropManaged<_ValueType, _Property> where _ValueType : struct
    {
        /// <summary>
        /// Client side: its constructor is protected, so only a derived class can create it, and
        /// every call is forwarded to one buffer client.
        /// </summary>
        public class BaseClient
        {
            /// <summary>
            /// The client's only state; it is created once in the constructor and never replaced.
            /// </summary>
            private readonly FuncClientBufferManaged<_ValueType, _Property>.Client m_FuncClientBuffer;

            /// <summary>
            /// The six message IDs are handed to the buffer client unchanged and in this order;
            /// BaseService takes the same six in the same order.
            /// </summary>
            protected BaseClient(UInt16 SetMsgID,
                UInt16 GetMsgID,
                UInt16 GetRespMsgID, 
                UInt16 SubscribeMsgID,
                UInt16 UnsubscribeMsgID,
                UInt16 NotifyMsgID)
            {
                m_FuncClientBuffer =
                    new FuncClientBufferManaged<_ValueType, _Property>.Client(SetMsgID, GetMsgID, GetRespMsgID,
                        SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID);
            }

            ~BaseClient()
            {

            }

            /// <summary>
            /// Takes no IPC handle, so the value comes straight from the buffer client, unlike
            /// GetSync.
            /// </summary>
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public _ValueType Get()
            {
                return m_FuncClientBuffer.Get();
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Set(ClientIPC ipc, in _ValueType value)
            {
                m_FuncClientBuffer.Set(ipc, in value);
            }
            
            /// <summary>
            /// Asks through ipc with a timeout, writes the result into value by reference and
            /// returns the buffer client's success flag; the timeout's unit is set by the buffer
            /// client.
            /// </summary>
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public bool GetSync(ClientIPC ipc, ref _ValueType value,UInt32 timeout)
            {
                return m_FuncClientBuffer.GetSync(ipc, ref value, timeout);
            }

            /// <summary>
            /// Hands the listener to the buffer client and returns its result; Unsubscribe below
            /// takes only ipc and no listener.
            /// </summary>
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public bool Subscribe(ClientIPC ipc, IPropListened<_Property, _ValueType> listener)
            {
                return m_FuncClientBuffer.Subscribe(ipc, listener);
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Unsubscribe(ClientIPC ipc)
            {
                m_FuncClientBuffer.Unsubscribe(ipc);
            }
        }

        /// <summary>
        /// Service side: it owns five parts, and the constructor is the only place that links them
        /// to each other.
        /// </summary>
        public class BaseService
        {
            /// <summary>
            /// Buffer service: it uses the six message IDs and is what Get reads from.
            /// </summary>
            private readonly FuncClientBufferManaged<_ValueType, _Property>.Service m_FuncClientBuffer;
            /// <summary>
            /// Refresh step: it reads through the profile's Get and writes through the buffer's
            /// Set.
            /// </summary>
            private readonly FuncServiceRefresh<_ValueType, _Property>.Service m_FuncServiceRefresh;
            /// <summary>
            /// Profile store: both bound getters read from it, and FuncClientBufferSet writes to
            /// it.
            /// </summary>
            private readonly FuncProfile<_ValueType, _Property>.Service m_FuncProfile;
            /// <summary>
            /// Notify step: its bound set is the buffer's Set.
            /// </summary>
            private readonly FuncServiceN<_ValueType, _Property>.Service m_FuncServiceN;
            /// <summary>
            /// Local listener: it receives each value that reaches FuncClientBufferSet.
            /// </summary>
            private readonly FuncLocalListenedW<_ValueType, _Property>.Listener m_FuncLocalListenedW;

            protected BaseService(UInt16 SetMsgID,
                UInt16 GetMsgID,
                UInt16 GetRespMsgID,
                UInt16 SubscribeMsgID,
                UInt16 UnsubscribeMsgID,
                UInt16 NotifyMsgID)
            {
                m_FuncClientBuffer =
                    new FuncClientBufferManaged<_ValueType, _Property>.Service(SetMsgID, GetMsgID, GetRespMsgID,
                        SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID);
                m_FuncServiceRefresh = new FuncServiceRefresh<_ValueType, _Property>.Service();
                m_FuncProfile = new FuncProfile<_ValueType, _Property>.Service();
                m_FuncServiceN = new FuncServiceN<_ValueType, _Property>.Service();
                m_FuncLocalListenedW = new FuncLocalListenedW<_ValueType, _Property>.Listener();

                // These five bindings form the data path. A set arriving at the buffer runs
                // FuncClientBufferSet, notify and refresh both push through the buffer's Set, and
                // reads by the buffer and by refresh come from the profile. All five parts are
                // created above, because each binding reads a method from an existing instance.
                m_FuncClientBuffer.BindSet(FuncClientBufferSet);
                m_FuncServiceN.BindSet(m_FuncClientBuffer.Set);
                m_FuncServiceRefresh.BindSet(m_FuncClientBuffer.Set);
                m_FuncClientBuffer.BindGet(m_FuncProfile.Get);
                m_FuncServiceRefresh.BindGet(m_FuncProfile.Get);
            }

            /// <summary>
            /// Undoes the five constructor bindings, one unbind per bind; this list has to change
            /// whenever a binding is added or removed.
            /// </summary>
            ~BaseService()
            {
                m_FuncClientBuffer.UnbindSet();
                m_FuncServiceN.UnbindSet();
                m_FuncServiceRefresh.UnbindSet();
                m_FuncClientBuffer.UnbindGet();
                m_FuncServiceRefresh.UnbindGet();
            }

            /// <summary>
            /// Returns the buffer service's value rather than reading the profile directly.
            /// </summary>
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public _ValueType Get()
            {
                return m_FuncClientBuffer.Get();
            }

            /// <summary>
            /// Registers the buffer, then the profile, then the listener. pListener and
            /// pClientListener are optional and go only to the buffer service, along with
            /// defaultValue, which is the struct's default when omitted.
            /// </summary>
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Register(ServiceIPC ipc, ProfileProperty<_ValueType> prop, IPropListened<_Property, _ValueType> listener,
                SetResp<_ValueType>? pListener = null, SetResp<_ValueType>? pClientListener = null,
                in _ValueType defaultValue = default)
            {
                m_FuncClientBuffer.Register(ipc, pListener, pClientListener, in defaultValue);
                m_FuncProfile.Register(prop);
                m_FuncLocalListenedW.Register(listener);
            }

            /// <summary>
            /// Detaches the same three parts in the same order as Register; only the buffer part
            /// receives ipc.
            /// </summary>
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Unregister(ServiceIPC ipc)
            {
                m_FuncClientBuffer.Unregister(ipc);
                m_FuncProfile.Unregister();
                m_FuncLocalListenedW.Unregister();
            }

            /// <summary>
            /// Runs the refresh step, which is bound to read from the profile and write through the
            /// buffer's Set.
            /// </summary>
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Refresh()
            {
                m_FuncServiceRefresh.Refresh();
            }

            /// <summary>
            /// Passes the value to the notify step, whose bound set is the buffer's Set.
            /// </summary>
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Notify(in _ValueType value)
            {
                //启动notify
                m_FuncServiceN.Notify(value);
            }

            /// <summary>
            /// Bound as the buffer service's set handler: the profile is written first, and then
            /// the local listener is told.
            /// </summary>
            protected void FuncClientBufferSet(in _ValueType value)
            {
                m_FuncProfile.Set(in value);
                m_FuncLocalListenedW.Set(in value);
            }
        }
    }

    /// <summary>
    /// Same layout as the managed form, but _ValueType must be unmanaged and the buffer parts are
    /// the unmanaged variants; the refresh, profile, notify and listener parts use the same generic
    /// types.
    /// </summary>
    public class ClientBufferProfilePropUnmanaged<_ValueType, _Property> where _ValueType : unmanaged
    {
        public class BaseClient
        {
            private readonly FuncClientBufferUnmanaged<_ValueType, _Property>.Client m_FuncClientBuffer;

            protected BaseClient(UInt16 SetMsgID,
                UInt16 GetMsgID,
                UInt16 GetRespMsgID, 
                UInt16 SubscribeMsgID,
                UInt16 UnsubscribeMsgID,
                UInt16 NotifyMsgID)
            {
                m_FuncClientBuffer =
                    new FuncClientBufferUnmanaged<_ValueType, _Property>.Client(SetMsgID, GetMsgID, GetRespMsgID,
                        SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID);
            }

            ~BaseClient()
            {

            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public _ValueType Get()
            {
                return m_FuncClientBuffer.Get();
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Set(ClientIPC ipc, in _ValueType value)
            {
                m_FuncClientBuffer.Set(ipc, in value);
            }
            
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public bool GetSync(ClientIPC ipc, ref _ValueType value,UInt32 timeout)
            {
                return m_FuncClientBuffer.GetSync(ipc, ref value, timeout);
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public bool Subscribe(ClientIPC ipc, IPropListened<_Property, _ValueType> listener)
            {
                return m_FuncClientBuffer.Subscribe(ipc, listener);
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Unsubscribe(ClientIPC ipc)
            {
                m_FuncClientBuffer.Unsubscribe(ipc);
            }
        }

        public class BaseService
        {
            private readonly FuncClientBufferUnmanaged<_ValueType, _Property>.Service m_FuncClientBuffer;
            private readonly FuncServiceRefresh<_ValueType, _Property>.Service m_FuncServiceRefresh;
            private readonly FuncProfile<_ValueType, _Property>.Service m_FuncProfile;
            private readonly FuncServiceN<_ValueType, _Property>.Service m_FuncServiceN;
            private readonly FuncLocalListenedW<_ValueType, _Property>.Listener m_FuncLocalListenedW;

            protected BaseService(UInt16 SetMsgID,
                UInt16 GetMsgID,
                UInt16 GetRespMsgID,
                UInt16 SubscribeMsgID,
                UInt16 UnsubscribeMsgID,
                UInt16 NotifyMsgID)
            {
                m_FuncClientBuffer =
                    new FuncClientBufferUnmanaged<_ValueType, _Property>.Service(SetMsgID, GetMsgID, GetRespMsgID,
                        SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID);
                m_FuncServiceRefresh = new FuncServiceRefresh<_ValueType, _Property>.Service();
                m_FuncProfile = new FuncProfile<_ValueType, _Property>.Service();
                m_FuncServiceN = new FuncServiceN<_ValueType, _Property>.Service();
                m_FuncLocalListenedW = new FuncLocalListenedW<_ValueType, _Property>.Listener();

                // The same five bindings as the managed service; the two constructors and the two
                // finalizers need to stay in step.
                m_FuncClientBuffer.BindSet(FuncClientBufferSet);
                m_FuncServiceN.BindSet(m_FuncClientBuffer.Set);
                m_FuncServiceRefresh.BindSet(m_FuncClientBuffer.Set);
                m_FuncClientBuffer.BindGet(m_FuncProfile.Get);
                m_FuncServiceRefresh.BindGet(m_FuncProfile.Get);
            }

            ~BaseService()
            {
                m_FuncClientBuffer.UnbindSet();
                m_FuncServiceN.UnbindSet();
                m_FuncServiceRefresh.UnbindSet();
                m_FuncClientBuffer.UnbindGet();
                m_FuncServiceRefresh.UnbindGet();
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public _ValueType Get()
            {
                return m_FuncClientBuffer.Get();
            }

            /// <summary>
            /// Here the default argument is named value, not defaultValue, so a caller passing it
            /// by name must use the name of the form it calls.
            /// </summary>
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Register(ServiceIPC ipc, ProfileProperty<_ValueType> prop, IPropListened<_Property, _ValueType> listener,
                SetResp<_ValueType>? pListener = null, SetResp<_ValueType>? pClientListener = null,
                in _ValueType value = default)
            {
                m_FuncClientBuffer.Register(ipc, pListener, pClientListener, in value);
                m_FuncProfile.Register(prop);
                m_FuncLocalListenedW.Register(listener);
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Unregister(ServiceIPC ipc)
            {
                m_FuncClientBuffer.Unregister(ipc);
                m_FuncProfile.Unregister();
                m_FuncLocalListenedW.Unregister();
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Refresh()
            {
                m_FuncServiceRefresh.Refresh();
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Notify(in _ValueType value)
            {
                //启动notify
                m_FuncServiceN.Notify(in value);
            }
            /// <summary>
            /// Same order as the managed form: the profile is written before the local listener.
            /// </summary>
            protected void FuncClientBufferSet(in _ValueType value)
            {
                m_FuncProfile.Set(in value);
                m_FuncLocalListenedW.Set(in value);
            }
        }
    }
}
