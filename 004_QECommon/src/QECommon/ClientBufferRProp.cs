/*
 * Exposes a single read-only value over IPC, rather than a list, as client and service base
 * classes in managed (struct) and unmanaged variants. Unlike the list properties, each variant has
 * its own helper, FuncClientBufferRManaged or FuncClientBufferRUnmanaged, built from five message
 * IDs, and the client side passes all its calls to that helper. The service side adds a
 * FuncServiceN helper whose set hook is bound to the buffer helper's Set in the constructor and
 * unbound in the finalizer; Notify goes to FuncServiceN. Listeners use IPropListened and SetResp,
 * the single-value counterparts of the list types.
 */
using System;
using System.Runtime.CompilerServices;

namespace QECommon
{
	/// <summary>
	/// Struct variant; the unmanaged class below differs in its constraint and helper type.
	/// </summary>
	public class ClientBufferRPropManaged<_ValueType, _Property> where _ValueType : struct
	{
		public class BaseClient
		{
			/// <summary>
			/// The helper type is the managed one; the unmanaged class uses
			/// FuncClientBufferRUnmanaged instead.
			/// </summary>
			private readonly FuncClientBufferRManaged<_ValueType, _Property>.Client m_FuncClientBufferR = null;

			protected BaseClient(
				UInt16 GetMsgID,
				UInt16 GetRespMsgID,
				UInt16 SubscribeMsgID,
				UInt16 UnsubscribeMsgID,
				UInt16 NotifyMsgID
				)
			{
				m_FuncClientBufferR = new FuncClientBufferRManaged<_ValueType, _Property>.Client(GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID);
			}

			~BaseClient()
			{
			}

			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			public _ValueType Get()
			{
				// Returns the struct by value, so changing the result does not change what the
				// helper holds.
				return m_FuncClientBufferR.Get();
			}

			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			public bool GetSync(ClientIPC ipc, ref _ValueType value, uint timeout)
			{
				// value is passed by ref so the helper can write the result into the caller's
				// variable; the bool is the helper's result.
				return m_FuncClientBufferR.GetSync(ipc, ref value, timeout);
			}

			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			public bool Subscribe(ClientIPC ipc, IPropListened<_Property, _ValueType> listener)
			{
				// Takes IPropListened, the single-value listener, not the IPropListListened used
				// by the list properties.
				return m_FuncClientBufferR.Subscribe(ipc, listener);
			}

			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			public void Unsubscribe(ClientIPC ipc)
			{
				m_FuncClientBufferR.Unsubscribe(ipc);
			}

			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			public void UpdateBuffer(in _ValueType value)
			{
				// in passes a read-only reference, so a large struct is not copied and the helper
				// cannot reassign the caller's variable.
				m_FuncClientBufferR.UpdateBuffer(in value);
			}
		}

		public class BaseService
		{
			private readonly FuncClientBufferRManaged<_ValueType, _Property>.Service m_FuncClientBufferR = null;
			private readonly FuncServiceN<_ValueType, _Property>.Service m_FuncServiceN = null;

			protected BaseService(
				UInt16 GetMsgID,
				UInt16 GetRespMsgID,
				UInt16 SubscribeMsgID,
				UInt16 UnsubscribeMsgID,
				UInt16 NotifyMsgID
				)
			{
				m_FuncClientBufferR = new FuncClientBufferRManaged<_ValueType, _Property>.Service(GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID);
				m_FuncServiceN = new FuncServiceN<_ValueType, _Property>.Service();
				// Both helpers exist before the bind, which forms a delegate on
				// m_FuncClientBufferR and would meet a null reference if reordered.
				m_FuncServiceN.BindSet(m_FuncClientBufferR.Set);
			}

			~BaseService()
			{
				// Releases the hook so m_FuncServiceN no longer holds the delegate to this
				// instance's buffer helper.
				m_FuncServiceN.UnbindSet();
			}

			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			public _ValueType Get()
			{
				return m_FuncClientBufferR.Get();
			}

			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			public void Register(ServiceIPC ipc, SetResp<_ValueType> pListener = null, in _ValueType defaultValue = default)
			{
				// defaultValue defaults to default(_ValueType); for an int property, Register(ipc)
				// therefore passes 0, and for other structs all fields are zeroed.
				m_FuncClientBufferR.Register(ipc, pListener, in defaultValue);
			}

			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			public void Unregister(ServiceIPC ipc)
			{
				m_FuncClientBufferR.Unregister(ipc);
			}

			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			public void UpdateBuffer(in _ValueType value)
			{
				m_FuncClientBufferR.UpdateBuffer(in value);
			}

			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			public void Notify(in _ValueType value)
			{
				// Goes to m_FuncServiceN, not the buffer helper, which is linked to it only by the
				// set hook bound in the constructor.
				m_FuncServiceN.Notify(value);
			}
		}
	}

	/// <summary>
	/// Unmanaged variant; apart from the constraint it differs only in using the
	/// FuncClientBufferRUnmanaged helper.
	/// </summary>
	public class ClientBufferRPropUnmanaged<_ValueType, _Property> where _ValueType : unmanaged
	{
		public class BaseClient
		{
			private readonly FuncClientBufferRUnmanaged<_ValueType, _Property>.Client m_FuncClientBufferR = null;

			protected BaseClient(
				UInt16 GetMsgID,
				UInt16 GetRespMsgID,
				UInt16 SubscribeMsgID,
				UInt16 UnsubscribeMsgID,
				UInt16 NotifyMsgID
				)
			{
				m_FuncClientBufferR = new FuncClientBufferRUnmanaged<_ValueType, _Property>.Client(GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID);
			}

			~BaseClient()
			{
			}

			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			public _ValueType Get()
			{
				return m_FuncClientBufferR.Get();
			}

			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			public bool GetSync(ClientIPC ipc, ref _ValueType value, uint timeout)
			{
				return m_FuncClientBufferR.GetSync(ipc, ref value, timeout);
			}

			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			public bool Subscribe(ClientIPC ipc, IPropListened<_Property, _ValueType> listener)
			{
				return m_FuncClientBufferR.Subscribe(ipc, listener);
			}

			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			public void Unsubscribe(ClientIPC ipc)
			{
				m_FuncClientBufferR.Unsubscribe(ipc);
			}

			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			public void UpdateBuffer(in _ValueType value)
			{
				m_FuncClientBufferR.UpdateBuffer(in value);
			}
		}

		public class BaseService
		{
			private readonly FuncClientBufferRUnmanaged<_ValueType, _Property>.Service m_FuncClientBufferR = null;
			private readonly FuncServiceN<_ValueType, _Property>.Service m_FuncServiceN = null;

			protected BaseService(
				UInt16 GetMsgID,
				UInt16 GetRespMsgID,
				UInt16 SubscribeMsgID,
				UInt16 UnsubscribeMsgID,
				UInt16 NotifyMsgID
				)
			{
				m_FuncClientBufferR = new FuncClientBufferRUnmanaged<_ValueType, _Property>.Service(GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID);
				m_FuncServiceN = new FuncServiceN<_ValueType, _Property>.Service();
				// Same bind order as the managed service.
				m_FuncServiceN.BindSet(m_FuncClientBufferR.Set);
			}

			~BaseService()
			{
				m_FuncServiceN.UnbindSet();
			}

			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			public _ValueType Get()
			{
				return m_FuncClientBufferR.Get();
			}

			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			public void Register(ServiceIPC ipc, SetResp<_ValueType> pListener = null, in _ValueType defaultValue = default)
			{
				m_FuncClientBufferR.Register(ipc, pListener, in defaultValue);
			}

			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			public void Unregister(ServiceIPC ipc)
			{
				m_FuncClientBufferR.Unregister(ipc);
			}

			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			public void UpdateBuffer(in _ValueType value)
			{
				m_FuncClientBufferR.UpdateBuffer(in value);
			}

			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			public void Notify(in _ValueType value)
			{
				m_FuncServiceN.Notify(value);
			}
		}
	}
}
