/*
 * Pairs a command that carries no value between a service and its clients; the classes are generic
 * only over _Property. The client binds the FuncServiceC client's execute hook to a local
 * FuncLocalListenedC listener, and Bind attaches a plain ExecuteResp callback to that listener.
 * The service side passes Execute, Register and Unregister on to a FuncServiceC service.
 */
using System;
using System.Runtime.CompilerServices;

namespace QECommon
{
	public class ClientListenedCProp<_Property>
	{
		public class BaseClient
		{
			private readonly FuncServiceC<_Property>.Client m_FuncServiceC = null;
			private readonly FuncLocalListenedC<_Property>.Listener m_FuncLocalListenedC = null;

			protected BaseClient(UInt16 CommandMsgID)
			{
				m_FuncServiceC = new FuncServiceC<_Property>.Client(CommandMsgID);
				m_FuncLocalListenedC = new FuncLocalListenedC<_Property>.Listener();
				// Binds Execute rather than Set, since the command carries no value; the listener
				// is created first so the delegate has a target.
				m_FuncServiceC.BindExecute(m_FuncLocalListenedC.Execute);
			}

			~BaseClient()
			{
				// Releases the execute hook bound in the constructor.
				m_FuncServiceC.UnbindExecute();
			}

			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			public void Register(ClientIPC ipc)
			{
				m_FuncServiceC.Register(ipc);
			}

			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			public void Unregister(ClientIPC ipc)
			{
				m_FuncServiceC.Unregister(ipc);
			}

			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			public void Bind(ExecuteResp resp)
			{
				m_FuncLocalListenedC.Bind(resp);
			}

			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			public void Unbind()
			{
				m_FuncLocalListenedC.Unbind();
			}
		}

		public class BaseService
		{
			private readonly FuncServiceC<_Property>.Service m_FuncServiceC = null;

			protected BaseService(UInt16 CommandMsgID)
			{
				m_FuncServiceC = new FuncServiceC<_Property>.Service(CommandMsgID);
			}

			~BaseService()
			{
			}

			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			public void Execute()
			{
				// Takes no argument, matching the value-free command.
				m_FuncServiceC.Execute();
			}

			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			public void Register(ServiceIPC ipc)
			{
				m_FuncServiceC.Register(ipc);
			}

			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			public void Unregister()
			{
				m_FuncServiceC.Unregister();
			}
		}
	}
}
