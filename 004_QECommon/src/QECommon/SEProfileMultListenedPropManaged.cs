/*
 * Exposes a profile-stored _ValueType, restricted to structs, to IPC clients and to an in-process
 * listener. A client write reaches the buffer, whose setter is FuncClientBufferSet. That method
 * writes the value to the profile and notifies the listener. Refresh reads the profile through its
 * bound getter, and its setter is FuncServiceRefreshSet, which writes the value into the buffer
 * and notifies the listener. The buffer's getter is also bound to the profile's Get, so both paths
 * read from one stored value.
 */
using System;

namespace QECommon
{
    public class SEProfileMultListenedPropManaged<_ValueType, _Property> where _ValueType : struct
    {
        /// <summary>
        /// Client half: all operations forward to one client-buffer component.
        /// </summary>
        public class BaseClient
        {
            readonly FuncClientBufferManaged<_ValueType, _Property>.Client m_FuncClientBuffer;

            protected BaseClient(UInt16 SetMsgID, UInt16 GetMsgID, UInt16 GetRespMsgID, UInt16 SubscribeMsgID, UInt16 UnsubscribeMsgID, UInt16 NotifyMsgID)
            {
                m_FuncClientBuffer = new FuncClientBufferManaged<_ValueType, _Property>.Client(SetMsgID, GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID);
            }

            ~BaseClient()
            {

            }

            public _ValueType Get()
            {
                return m_FuncClientBuffer.Get();
            }

            public void Set(ClientIPC ipc, in _ValueType value)
            {
                m_FuncClientBuffer.Set(ipc, in value);
            }

            /// <summary>
            /// value is by ref so the buffer can fill it; the Boolean comes back unchanged.
            /// </summary>
            public System.Boolean GetSync(ClientIPC ipc, ref _ValueType value, UInt32 timeout)
            {
                return m_FuncClientBuffer.GetSync(ipc, ref value, timeout);
            }

            public System.Boolean Subscribe(ClientIPC ipc, IPropListened<_Property, _ValueType> listener)
            {
                return m_FuncClientBuffer.Subscribe(ipc, listener);
            }

            public void Unsubscribe(ClientIPC ipc)
            {
                m_FuncClientBuffer.Unsubscribe(ipc);
            }
        }

        public class BaseService
        {
            readonly FuncProfile<_ValueType, _Property>.Service m_FuncProfile;
            readonly FuncClientBufferManaged<_ValueType, _Property>.Service m_FuncClientBuffer;
            readonly FuncServiceListened<_ValueType, _Property>.Service m_FuncServiceListened;
            readonly FuncServiceRefresh<_ValueType, _Property>.Service m_FuncServiceRefresh;

            /// <summary>
            /// All four components exist before binding, because each binding captures a method on
            /// another field or on this instance.
            /// </summary>
            protected BaseService(UInt16 SetMsgID, UInt16 GetMsgID, UInt16 GetRespMsgID, UInt16 SubscribeMsgID, UInt16 UnsubscribeMsgID, UInt16 NotifyMsgID)
            {
                m_FuncProfile = new FuncProfile<_ValueType, _Property>.Service();
                m_FuncClientBuffer = new FuncClientBufferManaged<_ValueType, _Property>.Service(SetMsgID, GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID);
                m_FuncServiceListened = new FuncServiceListened<_ValueType, _Property>.Service();
                m_FuncServiceRefresh = new FuncServiceRefresh<_ValueType, _Property>.Service();
                // Buffer writes go to the profile and the local listener together.
                m_FuncClientBuffer.BindSet(FuncClientBufferSet);
                // Refreshed values go to the buffer and the local listener.
                m_FuncServiceRefresh.BindSet(FuncServiceRefreshSet);
                m_FuncServiceRefresh.BindGet(m_FuncProfile.Get);
                // The buffer reads from the profile, unlike the ProductConfiguration variant,
                // whose buffer getter is unbound.
                m_FuncClientBuffer.BindGet(m_FuncProfile.Get);
            }

            /// <summary>
            /// Removes all four bindings on collection; nothing is unregistered here.
            /// </summary>
            ~BaseService()
            {
                m_FuncClientBuffer.UnbindSet();
                m_FuncServiceRefresh.UnbindSet();
                m_FuncServiceRefresh.UnbindGet();
                m_FuncClientBuffer.UnbindGet();
            }

            /// <summary>
            /// listener is required here, unlike the optional pListener and pClientListener that go
            /// to the buffer together with defaultValue.
            /// </summary>
            public void Register(ProfileProperty<_ValueType> prop, ServiceIPC ipc, IPropListened<_Property, _ValueType> listener, SetResp<_ValueType>? pListener = null, SetResp<_ValueType>? pClientListener = null, in _ValueType defaultValue = default)
            {
                m_FuncProfile.Register(prop);
                m_FuncClientBuffer.Register(ipc, pListener, pClientListener, in defaultValue);
                m_FuncServiceListened.Register(listener);
            }

            /// <summary>
            /// Releases profile, buffer and listener in the order Register set them up.
            /// </summary>
            public void Unregister(ServiceIPC ipc)
            {
                m_FuncProfile.Unregister();
                m_FuncClientBuffer.Unregister(ipc);
                m_FuncServiceListened.Unregister();
            }

            public _ValueType Get()
            {
                return m_FuncClientBuffer.Get();
            }

            public void Refresh()
            {
                m_FuncServiceRefresh.Refresh();
            }

            /// <summary>
            /// Profile is written before the listener is told, so a listener that reads the profile
            /// sees the new value.
            /// </summary>
            protected void FuncClientBufferSet(in _ValueType value)
            {
                m_FuncProfile.Set(in value);
                m_FuncServiceListened.Set(in value);
            }

            /// <summary>
            /// Writes the buffer's service-side Set, not the client Set that takes an IPC endpoint,
            /// then notifies the listener.
            /// </summary>
            protected void FuncServiceRefreshSet(in _ValueType value)
            {
                m_FuncClientBuffer.Set(in value);
                m_FuncServiceListened.Set(in value);
            }
        }
    }
}
