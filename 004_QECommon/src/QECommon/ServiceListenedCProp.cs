/*
 * Sends a command with no payload from a client to a service-side listener. BaseClient.Execute
 * sends it through a ClientIPC using CommandMsgID. BaseService binds its command service's execute
 * handler to a listened-command service, and Register attaches both a ServiceIPC and an
 * ICommandListened<_Property> listener. Unlike the value-carrying command classes, only _Property
 * is generic here, and the service adds a Refresh call on the command service.
 */
using System.Runtime.CompilerServices;

namespace QECommon
{
    public class ServiceListenedCProp<_Property>
    {
        public ServiceListenedCProp()
        {

        }

        public class BaseClient
        {
            private readonly FuncClientC<_Property>.Client m_FuncClientC;

            protected BaseClient(ushort CommandMsgID)
            {
                // Only CommandMsgID is needed, since the command carries no value.
                m_FuncClientC = new FuncClientC<_Property>.Client(CommandMsgID);
            }

            ~BaseClient()
            {

            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Execute(ClientIPC ipc)
            {
                m_FuncClientC.Execute(ipc);
            }
        }

        public class BaseService
        {
            private readonly FuncClientC<_Property>.Service m_FuncClientC;
            private readonly FuncServiceListenedC<_Property>.Service m_FuncServiceListenedC;

            protected BaseService(ushort CommandMsgID)
            {
                m_FuncClientC = new FuncClientC<_Property>.Service(CommandMsgID);
                m_FuncServiceListenedC = new FuncServiceListenedC<_Property>.Service();

                // An ExecuteResp delegate takes no value. It must be created after
                // m_FuncServiceListenedC is assigned, or creating it throws
                // NullReferenceException.
                m_FuncClientC.BindExecute(new ExecuteResp(m_FuncServiceListenedC.Execute));
            }

            ~BaseService()
            {
                // Only the execute binding is removed when the object is finalized.
                m_FuncClientC.UnbindExecute();
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Refresh()
            {
                // Refresh is passed straight to the command service without an IPC argument.
                m_FuncClientC.Refresh();
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Register(ServiceIPC ipc, ICommandListened<_Property> listener)
            {
                m_FuncClientC.Register(ipc);
                // Both the IPC handler and the listener are attached in one call, with the IPC
                // first.
                m_FuncServiceListenedC.Register(listener);
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Unregister(ServiceIPC ipc)
            {
                m_FuncClientC.Unregister(ipc);
                // Unregister detaches the IPC side and then clears the listener, which is not
                // passed in.
                m_FuncServiceListenedC.Unregister();
            }
        }
    }
}
