/*
 * Sends a command carrying a value from clients to a listener on the service side. BaseClient
 * issues the command with Set over a ClientIPC, using only CommandMsgID. BaseService binds its
 * command service's set handler to a listened-command service. Register then attaches the command
 * service to a ServiceIPC and hands a CommandListened<_ValueType> listener to the listened-command
 * service.
 */
using System.Runtime.CompilerServices;

namespace QECommon
{
    public class ServiceListenedCPPropManaged<_ValueType, _Property> where _ValueType : struct
    {
        public ServiceListenedCPPropManaged()
        {

        }

        public class BaseClient
        {
            private readonly FuncClientCPManaged<_ValueType, _Property>.Client m_FuncClientCP;

            protected BaseClient(ushort CommandMsgID)
            {
                // The client needs only the command message ID.
                m_FuncClientCP = new FuncClientCPManaged<_ValueType, _Property>.Client(CommandMsgID);
            }

            ~BaseClient()
            {

            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Set(ClientIPC ipc, in _ValueType value)
            {
                m_FuncClientCP.Set(ipc, in value);
            }
        }

        public class BaseService
        {
            private readonly FuncClientCPManaged<_ValueType, _Property>.Service m_FuncClientCP;
            private readonly FuncServiceListenedCP<_ValueType, _Property>.Service m_FuncServiceListenedCP;

            protected BaseService(ushort CommandMsgID)
            {
                m_FuncClientCP = new FuncClientCPManaged<_ValueType, _Property>.Service(CommandMsgID);
                m_FuncServiceListenedCP = new FuncServiceListenedCP<_ValueType, _Property>.Service();

                // The listened-command service is created first because a delegate cannot be bound
                // to a method of a null field.
                m_FuncClientCP.BindSet(new SetResp<_ValueType>(m_FuncServiceListenedCP.Set));
            }

            ~BaseService()
            {
                // The finalizer only unbinds the handler. Detaching the IPC and the listener is
                // left to Unregister.
                m_FuncClientCP.UnbindSet();
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Register(ServiceIPC ipc, CommandListened<_ValueType> listener)
            {
                m_FuncClientCP.Register(ipc);
                // The listener is registered after the IPC side, in the same call, so both are
                // attached together.
                m_FuncServiceListenedCP.Register(listener);
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Unregister(ServiceIPC ipc)
            {
                m_FuncClientCP.Unregister(ipc);
                // Unregister takes no listener, so it clears whatever listener Register gave.
                m_FuncServiceListenedCP.Unregister();
            }

        }
    }
}
