/*
 * Connects a command that carries one value between a service and its clients, in managed (struct)
 * and unmanaged variants. The service side wraps a FuncServiceCP Service built from one command
 * message ID and passes Set, Register and Unregister on to it. The client side pairs a
 * FuncServiceCP Client with a local FuncLocalListenedCP Listener. Its constructor binds the client
 * helper's set hook to the listener's Set, and Bind attaches an ExecuteResp<_ValueType> callback
 * to that listener. The client finalizer releases the hook.
 */
using System;
using System.Runtime.CompilerServices;

namespace QECommon
{
	/// <summary>
	/// Struct variant; the unmanaged class below differs in its constraint and in using the
	/// FuncServiceCPUnmanaged helpers.
	/// </summary>
	public class ClientListenedCPPropManaged<_ValueType, _Property> where _ValueType : struct
	{
		public class BaseClient
		{
			private readonly FuncServiceCPManaged<_ValueType, _Property>.Client m_FuncServiceCP = null;
			private readonly FuncLocalListenedCP<_ValueType, _Property>.Listener m_FuncLocalListenedCP = null;

			/// <summary>
			/// Unlike the buffer properties, only one message ID is taken.
			/// </summary>
			protected BaseClient(UInt16 CommandMsgID)
			{
				m_FuncServiceCP = new FuncServiceCPManaged<_ValueType, _Property>.Client(CommandMsgID);
				m_FuncLocalListenedCP = new FuncLocalListenedCP<_ValueType, _Property>.Listener();
				// The listener is created first, because the bind reads m_FuncLocalListenedCP to
				// form the delegate.
				m_FuncServiceCP.BindSet(m_FuncLocalListenedCP.Set);
			}

			~BaseClient()
			{
				// Unbinds the set hook so the IPC helper no longer holds a delegate to this
				// instance's listener.
				m_FuncServiceCP.UnbindSet();
			}

			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			public void Register(ClientIPC ipc)
			{
				m_FuncServiceCP.Register(ipc);
			}

			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			public void Unregister(ClientIPC ipc)
			{
				m_FuncServiceCP.Unregister(ipc);
			}

			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			public void Bind(ExecuteResp<_ValueType> resp)
			{
				// Touches only the local listener, not the IPC helper; the callback is stored by
				// FuncLocalListenedCP.
				m_FuncLocalListenedCP.Bind(resp);
			}

			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			public void Unbind()
			{
				m_FuncLocalListenedCP.Unbind();
			}
		}

		public class BaseService
		{
			private readonly FuncServiceCPManaged<_ValueType, _Property>.Service m_FuncServiceCP = null;

			protected BaseService(UInt16 CommandMsgID)
			{
				m_FuncServiceCP = new FuncServiceCPManaged<_ValueType, _Property>.Service(CommandMsgID);
			}

			~BaseService()
			{
			}

			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			public void Set(in _ValueType value)
			{
				// Passes the value on to the service helper.
				m_FuncServiceCP.Set(value);
			}

			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			public void Register(ServiceIPC ipc)
			{
				m_FuncServiceCP.Register(ipc);
			}

			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			public void Unregister()
			{
				// Takes no ipc, unlike the client's Unregister(ClientIPC).
				m_FuncServiceCP.Unregister();
			}
		}
	}

	/// <summary>
	/// Unmanaged variant; its listener type is the same FuncLocalListenedCP used by the managed
	/// class.
	/// </summary>
	public class ClientListenedCPPropUnmanaged<_ValueType, _Property> where _ValueType : unmanaged
	{
		public class BaseClient
		{
			private readonly FuncServiceCPUnmanaged<_ValueType, _Property>.Client m_FuncServiceCP = null;
			private readonly FuncLocalListenedCP<_ValueType, _Property>.Listener m_FuncLocalListenedCP = null;

			protected BaseClient(UInt16 CommandMsgID)
			{
				m_FuncServiceCP = new FuncServiceCPUnmanaged<_ValueType, _Property>.Client(CommandMsgID);
				m_FuncLocalListenedCP = new FuncLocalListenedCP<_ValueType, _Property>.Listener();
				m_FuncServiceCP.BindSet(m_FuncLocalListenedCP.Set);
			}

			~BaseClient()
			{
				m_FuncServiceCP.UnbindSet();
			}

			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			public void Register(ClientIPC ipc)
			{
				m_FuncServiceCP.Register(ipc);
			}

			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			public void Unregister(ClientIPC ipc)
			{
				m_FuncServiceCP.Unregister(ipc);
			}

			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			public void Bind(ExecuteResp<_ValueType> resp)
			{
				m_FuncLocalListenedCP.Bind(resp);
			}

			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			public void Unbind()
			{
				m_FuncLocalListenedCP.Unbind();
			}
		}

		public class BaseService
		{
			private readonly FuncServiceCPUnmanaged<_ValueType, _Property>.Service m_FuncServiceCP = null;

			protected BaseService(UInt16 CommandMsgID)
			{
				m_FuncServiceCP = new FuncServiceCPUnmanaged<_ValueType, _Property>.Service(CommandMsgID);
			}

			~BaseService()
			{
			}

			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			public void Set(in _ValueType value)
			{
				m_FuncServiceCP.Set(value);
			}

			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			public void Register(ServiceIPC ipc)
			{
				m_FuncServiceCP.Register(ipc);
			}

			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			public void Unregister()
			{
				m_FuncServiceCP.Unregister();
			}
		}
	}
}
