/*
 * Lets clients write an unmanaged property value to a service, which forwards each write to a
 * listener. BaseClient.Set transmits the value through a ClientIPC using SetMsgID. BaseService
 * binds the write service's set handler to a listened service. Register attaches a ServiceIPC and
 * an IPropListened listener, and Unregister removes both. Service-side code can also write the
 * value locally through Set.
 */
using System.Runtime.CompilerServices;

namespace QECommon
{
    public class ServiceListenedPropUnmanaged<_ValueType, _Property> where _ValueType : unmanaged
    {
        public ServiceListenedPropUnmanaged()
        {

        }

        public class BaseClient
        {
            private readonly FuncClientWUnmanaged<_ValueType, _Property>.Client m_FuncClientW;

            protected BaseClient(ushort SetMsgID)
            {
                // SetMsgID is the only message ID this client takes.
                m_FuncClientW = new FuncClientWUnmanaged<_ValueType, _Property>.Client(SetMsgID);
            }

            ~BaseClient()
            {

            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Set(ClientIPC ipc, in _ValueType value)
            {
                m_FuncClientW.Set(ipc, in value);
            }

        }

        public class BaseService
        {
            private readonly FuncClientWUnmanaged<_ValueType, _Property>.Service m_FuncClientW;
            private readonly FuncServiceListened<_ValueType, _Property>.Service m_FuncServiceListened;

            protected BaseService(ushort SetMsgID)
            {
                m_FuncClientW = new FuncClientWUnmanaged<_ValueType, _Property>.Service(SetMsgID);
                m_FuncServiceListened = new FuncServiceListened<_ValueType, _Property>.Service();

                // The listened service must be created before its Set is used as a delegate, or
                // delegate creation throws NullReferenceException.
                m_FuncClientW.BindSet(new SetResp<_ValueType>(m_FuncServiceListened.Set));
            }

            ~BaseService()
            {
                // The set handler is unbound only when the object is finalized, and the IPC side
                // is left to Unregister.
                m_FuncClientW.UnbindSet();
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Set(in _ValueType value)
            {
                // The write enters the write service directly and reaches the listened service
                // through the bound handler.
                m_FuncClientW.Set(in value);
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Register(ServiceIPC ipc, IPropListened<_Property, _ValueType> listener)
            {
                m_FuncClientW.Register(ipc);
                // The ServiceIPC and the listener are attached together, with the IPC first.
                m_FuncServiceListened.Register(listener);
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Unregister(ServiceIPC ipc)
            {
                m_FuncClientW.Unregister(ipc);
                // The listened service's Unregister takes no listener argument.
                m_FuncServiceListened.Unregister();
            }
        }
    }
}
