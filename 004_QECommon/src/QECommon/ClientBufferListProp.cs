/*
 * Exposes a list-valued property over IPC as a client base class and a service base class, each
 * given its message IDs by a subclass through a protected constructor. Both sides pass every call
 * on to a FuncClientBufferList helper built from those IDs. The service side also owns a
 * FuncServiceListN helper. Its set hook is bound to the buffer helper's Set in the constructor and
 * unbound in the finalizer, so Notify enters through FuncServiceListN rather than the buffer
 * helper. The managed and unmanaged classes differ only in the constraint on _ValueType.
 */
using System;
using System.Runtime.CompilerServices;

namespace QECommon
{
	/// <summary>
	/// Variant for any struct element type; the unmanaged class below has the same members under
	/// the narrower unmanaged constraint.
	/// </summary>
	public class ClientBufferListPropManaged<_ValueType, _Property> where _ValueType : struct
	{
		public class BaseClient
		{
			/// <summary>
			/// The one helper that does the work; it is readonly and assigned in the constructor,
			/// so each client instance keeps one set of message IDs for its whole life.
			/// </summary>
			private readonly FuncClientBufferList<_ValueType, _Property>.Client m_FuncClientBufferList = null;

			/// <summary>
			/// Protected, so only a subclass can create a client; the six IDs go to the helper in
			/// the order received, so a subclass that swaps two of them sends requests under the
			/// wrong ID.
			/// </summary>
			protected BaseClient(
				UInt16 SetMsgID,
				UInt16 GetMsgID,
				UInt16 GetRespMsgID,
				UInt16 SubscribeMsgID,
				UInt16 UnsubscribeMsgID,
				UInt16 NotifyMsgID
				)
			{
				m_FuncClientBufferList = new FuncClientBufferList<_ValueType, _Property>.Client(SetMsgID, GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID);
			}

			/// <summary>
			/// Empty finalizer: unlike BaseService, the client has no hook to release.
			/// </summary>
			~BaseClient()
			{
			}

			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			public _ValueType[] Get()
			{
				// Takes no ipc or timeout, unlike GetSync; the array comes straight from the
				// helper.
				return m_FuncClientBufferList.Get();
			}

			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			public void Set(ClientIPC ipc, in _ValueType[] value)
			{
				m_FuncClientBufferList.Set(ipc, in value);
			}

			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			public bool GetSync(ClientIPC ipc, ref _ValueType[] value, uint timeout)
			{
				// value is passed by ref so the helper can replace the caller's array; the bool
				// result and the meaning of timeout come from the helper.
				return m_FuncClientBufferList.GetSync(ipc, ref value, timeout);
			}

			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			public bool Subscribe(ClientIPC ipc, IPropListListened<_Property, _ValueType> listener)
			{
				// Passes the ipc and listener on and returns the helper's bool unchanged.
				return m_FuncClientBufferList.Subscribe(ipc, listener);
			}

			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			public void Unsubscribe(ClientIPC ipc)
			{
				m_FuncClientBufferList.Unsubscribe(ipc);
			}

			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			public void UpdateBuffer(in _ValueType[] value)
			{
				// Takes no ipc, so it acts only on this instance's helper, whereas Set needs an
				// ipc.
				m_FuncClientBufferList.UpdateBuffer(in value);
			}
		}

		public class BaseService
		{
			/// <summary>
			/// Serves Get, Register, Unregister and UpdateBuffer, and its Set is the target of the
			/// notifier's set hook.
			/// </summary>
			private readonly FuncClientBufferList<_ValueType, _Property>.Service m_FuncClientBufferList = null;
			/// <summary>
			/// Used only for Notify; it is built without any message IDs.
			/// </summary>
			private readonly FuncServiceListN<_ValueType, _Property>.Service m_FuncServiceListN = null;

			protected BaseService(
				UInt16 SetMsgID,
				UInt16 GetMsgID,
				UInt16 GetRespMsgID,
				UInt16 SubscribeMsgID,
				UInt16 UnsubscribeMsgID,
				UInt16 NotifyMsgID
				)
			{
				// Both helpers are built before BindSet, because the bind reads
				// m_FuncClientBufferList to form the delegate; with the lines reordered it would
				// meet a null reference and fail.
				m_FuncClientBufferList = new FuncClientBufferList<_ValueType, _Property>.Service(SetMsgID, GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID);
				m_FuncServiceListN = new FuncServiceListN<_ValueType, _Property>.Service();
				// The delegate captures this instance's buffer helper, so the hook targets that
				// helper and no other.
				m_FuncServiceListN.BindSet(m_FuncClientBufferList.Set);
			}

			~BaseService()
			{
				// Releases the hook bound in the constructor, so m_FuncServiceListN stops holding
				// a delegate to m_FuncClientBufferList.
				m_FuncServiceListN.UnbindSet();
			}

			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			public _ValueType[] Get()
			{
				return m_FuncClientBufferList.Get();
			}

			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			public void Register(ServiceIPC ipc, SetListResp<_ValueType> pListener = null, SetListResp<_ValueType> pClientListener = null)
			{
				// Both listeners default to null, so Register(ipc) alone is a valid call; what
				// each listener receives is up to the helper.
				m_FuncClientBufferList.Register(ipc, pListener, pClientListener);
			}

			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			public void Unregister(ServiceIPC ipc)
			{
				m_FuncClientBufferList.Unregister(ipc);
			}

			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			public void UpdateBuffer(in _ValueType[] value)
			{
				m_FuncClientBufferList.UpdateBuffer(in value);
			}

			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			public void Notify(in _ValueType[] valueList)
			{
				// Unlike the other members, Notify goes to m_FuncServiceListN and not to the
				// buffer helper, which is linked to it only by the set hook bound in the
				// constructor.
				m_FuncServiceListN.Notify(valueList);
			}
		}
	}

	/// <summary>
	/// Same layout and wiring as the managed class, for unmanaged element types; both variants use
	/// the same FuncClientBufferList helper types.
	/// </summary>
	public class ClientBufferListPropUnmanaged<_ValueType, _Property> where _ValueType : unmanaged
	{
		public class BaseClient
		{
			private readonly FuncClientBufferList<_ValueType, _Property>.Client m_FuncClientBufferList = null;

			protected BaseClient(
				UInt16 SetMsgID,
				UInt16 GetMsgID,
				UInt16 GetRespMsgID,
				UInt16 SubscribeMsgID,
				UInt16 UnsubscribeMsgID,
				UInt16 NotifyMsgID
				)
			{
				m_FuncClientBufferList = new FuncClientBufferList<_ValueType, _Property>.Client(SetMsgID, GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID);
			}

			~BaseClient()
			{
			}

			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			public _ValueType[] Get()
			{
				return m_FuncClientBufferList.Get();
			}

			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			public void Set(ClientIPC ipc, in _ValueType[] value)
			{
				m_FuncClientBufferList.Set(ipc, in value);
			}

			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			public bool GetSync(ClientIPC ipc, ref _ValueType[] value, uint timeout)
			{
				return m_FuncClientBufferList.GetSync(ipc, ref value, timeout);
			}

			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			public bool Subscribe(ClientIPC ipc, IPropListListened<_Property, _ValueType> listener)
			{
				return m_FuncClientBufferList.Subscribe(ipc, listener);
			}

			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			public void Unsubscribe(ClientIPC ipc)
			{
				m_FuncClientBufferList.Unsubscribe(ipc);
			}

			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			public void UpdateBuffer(in _ValueType[] value)
			{
				m_FuncClientBufferList.UpdateBuffer(in value);
			}
		}

		public class BaseService
		{
			private readonly FuncClientBufferList<_ValueType, _Property>.Service m_FuncClientBufferList = null;
			private readonly FuncServiceListN<_ValueType, _Property>.Service m_FuncServiceListN = null;

			protected BaseService(
				UInt16 SetMsgID,
				UInt16 GetMsgID,
				UInt16 GetRespMsgID,
				UInt16 SubscribeMsgID,
				UInt16 UnsubscribeMsgID,
				UInt16 NotifyMsgID
				)
			{
				m_FuncClientBufferList = new FuncClientBufferList<_ValueType, _Property>.Service(SetMsgID, GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID);
				m_FuncServiceListN = new FuncServiceListN<_ValueType, _Property>.Service();
				// Same order as in the managed service: both helpers exist before the hook is
				// bound.
				m_FuncServiceListN.BindSet(m_FuncClientBufferList.Set);
			}

			~BaseService()
			{
				m_FuncServiceListN.UnbindSet();
			}

			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			public _ValueType[] Get()
			{
				return m_FuncClientBufferList.Get();
			}

			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			public void Register(ServiceIPC ipc, SetListResp<_ValueType> pListener = null, SetListResp<_ValueType> pClientListener = null)
			{
				m_FuncClientBufferList.Register(ipc, pListener, pClientListener);
			}

			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			public void Unregister(ServiceIPC ipc)
			{
				m_FuncClientBufferList.Unregister(ipc);
			}

			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			public void UpdateBuffer(in _ValueType[] value)
			{
				m_FuncClientBufferList.UpdateBuffer(in value);
			}

			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			public void Notify(in _ValueType[] valueList)
			{
				m_FuncServiceListN.Notify(valueList);
			}
		}
	}
}
