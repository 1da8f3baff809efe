/*
 * Read-only counterpart of the list property: client and service base classes built from five
 * message IDs with no set ID, so the client exposes no Set. Each side passes its calls on to a
 * FuncClientBufferListR helper. The service also owns a FuncServiceListN helper, whose set hook is
 * bound to the buffer helper's Set at construction and released in the finalizer; Notify goes in
 * through that helper. Only a managed variant, constrained to struct, is defined.
 */
using System;
using System.Runtime.CompilerServices;

namespace QECommon
{
	public class ClientBufferListRPropManaged<_ValueType, _Property> where _ValueType : struct
	{
		public class BaseClient
		{
			private readonly FuncClientBufferListR<_ValueType, _Property>.Client m_FuncClientBufferListR = null;

			/// <summary>
			/// Five IDs, passed to the helper in the order received; with no set ID this client
			/// exposes no way to write the list.
			/// </summary>
			protected BaseClient(
				UInt16 GetMsgID,
				UInt16 GetRespMsgID,
				UInt16 SubscribeMsgID,
				UInt16 UnsubscribeMsgID,
				UInt16 NotifyMsgID
				)
			{
				m_FuncClientBufferListR = new FuncClientBufferListR<_ValueType, _Property>.Client(GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID);
			}

			~BaseClient()
			{
			}

			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			public _ValueType[] Get()
			{
				return m_FuncClientBufferListR.Get();
			}

			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			public bool GetSync(ClientIPC ipc, ref _ValueType[] value, uint timeout)
			{
				return m_FuncClientBufferListR.GetSync(ipc, ref value, timeout);
			}

			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			public bool Subscribe(ClientIPC ipc, IPropListListened<_Property, _ValueType> listener)
			{
				return m_FuncClientBufferListR.Subscribe(ipc, listener);
			}

			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			public void Unsubscribe(ClientIPC ipc)
			{
				m_FuncClientBufferListR.Unsubscribe(ipc);
			}

			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			public void UpdateBuffer(in _ValueType[] value)
			{
				m_FuncClientBufferListR.UpdateBuffer(in value);
			}
		}

		public class BaseService
		{
			private readonly FuncClientBufferListR<_ValueType, _Property>.Service m_FuncClientBufferListR = null;
			private readonly FuncServiceListN<_ValueType, _Property>.Service m_FuncServiceListN = null;

			protected BaseService(
				UInt16 GetMsgID,
				UInt16 GetRespMsgID,
				UInt16 SubscribeMsgID,
				UInt16 UnsubscribeMsgID,
				UInt16 NotifyMsgID
				)
			{
				m_FuncClientBufferListR = new FuncClientBufferListR<_ValueType, _Property>.Service(GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID);
				m_FuncServiceListN = new FuncServiceListN<_ValueType, _Property>.Service();
				// The service helper still has a Set even though no set ID was given; here it is
				// the target of the notifier's hook.
				m_FuncServiceListN.BindSet(m_FuncClientBufferListR.Set);
			}

			~BaseService()
			{
				m_FuncServiceListN.UnbindSet();
			}

			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			public _ValueType[] Get()
			{
				return m_FuncClientBufferListR.Get();
			}

			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			public void Register(ServiceIPC ipc, SetListResp<_ValueType> pListener = null)
			{
				m_FuncClientBufferListR.Register(ipc, pListener);
			}

			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			public void Unregister(ServiceIPC ipc)
			{
				m_FuncClientBufferListR.Unregister(ipc);
			}

			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			public void UpdateBuffer(in _ValueType[] value)
			{
				m_FuncClientBufferListR.UpdateBuffer(in value);
			}

			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			public void Notify(in _ValueType[] valueList)
			{
				// Goes to m_FuncServiceListN, whose hook was bound to the buffer helper's Set in
				// the constructor.
				m_FuncServiceListN.Notify(valueList);
			}
		}
	}
}
