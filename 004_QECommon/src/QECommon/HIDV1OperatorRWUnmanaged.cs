
/*
 * Handles the read/write HIDV1 property with an IPC buffer for value types under the unmanaged
 * constraint, using the Unmanaged client buffer and HID get and set services. The refresh service
 * and the local writer are the same generics used for struct values. Clients read the buffered
 * value with Get, or call GetSync over IPC with a timeout, and can subscribe with a listener. On
 * the service, a local Set writes the device and then the buffer through FuncLocalWSet. Refresh
 * pulls from the HID get service into the buffer. The buffer's own set and get requests are routed
 * to the HID set and get services.
 */
namespace QECommon {
	public class HIDV1OperatorRWUnmanaged<_ValueType,_Property>
		where _ValueType : unmanaged {
		public class BaseClient {
			private readonly FuncClientBufferUnmanaged<_ValueType,_Property>.Client m_FuncClientBuffer;
			/// <summary>
			/// The client builds a buffer from its six message IDs and does nothing else. Its
			/// finalizer is empty because no delegate is bound on the client side.
			/// </summary>
			protected BaseClient(ushort SetMsgID,ushort GetMsgID,ushort GetRespMsgID,ushort SubscribeMsgID,ushort UnsubscribeMsgID,ushort NotifyMsgID) {
				m_FuncClientBuffer = new FuncClientBufferUnmanaged<_ValueType,_Property>.Client(SetMsgID,GetMsgID,GetRespMsgID,SubscribeMsgID,UnsubscribeMsgID,NotifyMsgID);
			}
			~BaseClient() {
				;
			}
			[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
			public _ValueType Get() {return m_FuncClientBuffer.Get();}
			[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
			public void Set(ClientIPC ipc,in _ValueType value) {m_FuncClientBuffer.Set(ipc,in value);}
			[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
			public bool GetSync(ClientIPC ipc,ref _ValueType value,uint timeout) {return m_FuncClientBuffer.GetSync(ipc,ref value,timeout);}
			/// <summary>
			/// Returns the buffer's result unchanged. The listener is typed by property and value,
			/// matching the _Property and _ValueType of this operator.
			/// </summary>
			[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
			public bool Subscribe(ClientIPC ipc,IPropListened<_Property,_ValueType> listener) {return m_FuncClientBuffer.Subscribe(ipc,listener);}
			[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
			public void Unsubscribe(ClientIPC ipc) {m_FuncClientBuffer.Unsubscribe(ipc);}
		}
		public class BaseService {
			private readonly FuncClientBufferUnmanaged<_ValueType,_Property>.Service m_FuncClientBuffer;
			private readonly FuncHIDV1GetUnmanaged<_ValueType,_Property>.Service m_FuncHIDV1Get;
			private readonly FuncHIDV1SetUnmanaged<_ValueType,_Property>.Service m_FuncHIDV1Set;
			private readonly FuncServiceRefresh<_ValueType,_Property>.Service m_FuncServiceRefresh;
			private readonly FuncLocalW<_ValueType,_Property>.Local m_FuncLocalW;
			/// <summary>
			/// All five objects exist before the five delegates are made from them, because a
			/// delegate built on a null field throws. GetID goes only to the HID get service and
			/// SetID only to the HID set service. The six message IDs go only to the buffer.
			/// </summary>
			protected BaseService(ushort SetMsgID,ushort GetMsgID,ushort GetRespMsgID,ushort SubscribeMsgID,ushort UnsubscribeMsgID,ushort NotifyMsgID,byte GetID,byte SetID) {
				m_FuncClientBuffer = new FuncClientBufferUnmanaged<_ValueType,_Property>.Service(SetMsgID,GetMsgID,GetRespMsgID,SubscribeMsgID,UnsubscribeMsgID,NotifyMsgID);
				m_FuncHIDV1Get = new FuncHIDV1GetUnmanaged<_ValueType,_Property>.Service(GetID);
				m_FuncHIDV1Set = new FuncHIDV1SetUnmanaged<_ValueType,_Property>.Service(SetID);
				m_FuncServiceRefresh = new FuncServiceRefresh<_ValueType,_Property>.Service();
				m_FuncLocalW = new FuncLocalW<_ValueType,_Property>.Local();
				// The buffer Set is bound to the HID set service, so a buffer write reaches the
				// device. The refresh service is then bound to the buffer Set, so a refreshed
				// value lands in the buffer. The finalizer unbinds these five links in the order
				// they are bound.
				m_FuncClientBuffer.BindSet(new SetResp<_ValueType>(m_FuncHIDV1Set.Set));
				m_FuncServiceRefresh.BindSet(new SetResp<_ValueType>(m_FuncClientBuffer.Set));
				m_FuncLocalW.BindSet(new SetResp<_ValueType>(FuncLocalWSet));
				m_FuncServiceRefresh.BindGet(new GetResp<_ValueType>(m_FuncHIDV1Get.Get));
				m_FuncClientBuffer.BindGet(new GetResp<_ValueType>(m_FuncHIDV1Get.Get));
			}
			~BaseService() {
				m_FuncClientBuffer.UnbindSet();
				m_FuncServiceRefresh.UnbindSet();
				m_FuncLocalW.UnbindSet();
				m_FuncServiceRefresh.UnbindGet();
				m_FuncClientBuffer.UnbindGet();
			}
			[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
			public _ValueType Get() {return m_FuncClientBuffer.Get();}
			[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
			public void Register(ServiceIPC ipc,HIDV1Device device,SetResp<_ValueType> pListener = null,SetResp<_ValueType> pClientListener = null,in _ValueType defaultValue = default,int hidLength = 0,Validator<_ValueType> pValidator = null,ExecuteResp<byte> pHIDResp = null) {
				m_FuncClientBuffer.Register(ipc,pListener,pClientListener,in defaultValue);
				m_FuncHIDV1Get.Register(device,hidLength,pValidator);
				m_FuncHIDV1Set.Register(device,pHIDResp);
			}
			[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
			public void Unregister(ServiceIPC ipc) {
				m_FuncClientBuffer.Unregister(ipc);
				m_FuncHIDV1Get.Unregister();
				m_FuncHIDV1Set.Unregister();
			}
			[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
			public void Enable() {
				m_FuncHIDV1Get.Enable();
				m_FuncHIDV1Set.Enable();
			}
			[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
			public void Disable() {
				m_FuncHIDV1Get.Disable();
				m_FuncHIDV1Set.Disable();
			}
			[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
			public _ValueType DirectGet(in _ValueType type) {return m_FuncHIDV1Get.DirectGet(in type);}
			[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
			public void Refresh() {m_FuncServiceRefresh.Refresh();}
			[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
			public void Set(in _ValueType value) {m_FuncLocalW.Set(in value);}
			/// <summary>
			/// Used as the local writer's bound setter. It writes the HID set service first and
			/// then the buffer, so an exception from the device write leaves the buffer holding its
			/// old value.
			/// </summary>
			protected void FuncLocalWSet(in _ValueType value) {
				m_FuncHIDV1Set.Set(in value);
				m_FuncClientBuffer.Set(in value);
			}
		}
	}
}
