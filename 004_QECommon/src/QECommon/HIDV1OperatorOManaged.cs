
/*
 * Sends values for one output-only HIDV1 property across IPC. BaseClient holds only a write client
 * keyed by SetMsgID, and its Set needs a ClientIPC for each call. BaseService binds both its
 * client-write service and its notify service to the same HID output Set. Whatever either one
 * passes to its bound setter therefore ends up on the same device output. Enable and Disable only
 * switch the output service. Register and Unregister attach the IPC side first and the device side
 * second.
 */
namespace QECommon {
	public class HIDV1OperatorOManaged<_ValueType,_Property>
		where _ValueType : struct {
		public class BaseClient {
			private readonly FuncClientWManaged<_ValueType,_Property>.Client m_FuncClientW;
			protected BaseClient(ushort SetMsgID) {
				m_FuncClientW = new FuncClientWManaged<_ValueType,_Property>.Client(SetMsgID);
			}
			/// <summary>
			/// The client binds nothing in its constructor, so its finalizer has nothing to unbind.
			/// </summary>
			~BaseClient() {
				;
			}
			[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
			public void Set(ClientIPC ipc,in _ValueType value) {m_FuncClientW.Set(ipc,in value);}
		}
		public class BaseService {
			private readonly FuncClientWManaged<_ValueType,_Property>.Service m_FuncClientW;
			private readonly FuncHIDV1OutputManaged<_ValueType,_Property>.Service m_FuncHIDV1Output;
			private readonly FuncServiceN<_ValueType,_Property>.Service m_FuncServiceN;
			/// <summary>
			/// SetID goes to the HID output service and SetMsgID to the client-write service. No
			/// getter is bound, so this operator cannot read the value back.
			/// </summary>
			protected BaseService(ushort SetMsgID,byte SetID) {
				m_FuncClientW = new FuncClientWManaged<_ValueType,_Property>.Service(SetMsgID);
				m_FuncHIDV1Output = new FuncHIDV1OutputManaged<_ValueType,_Property>.Service(SetID);
				m_FuncServiceN = new FuncServiceN<_ValueType,_Property>.Service();
				m_FuncClientW.BindSet(new SetResp<_ValueType>(m_FuncHIDV1Output.Set));
				m_FuncServiceN.BindSet(new SetResp<_ValueType>(m_FuncHIDV1Output.Set));
			}
			~BaseService() {
				m_FuncClientW.UnbindSet();
				m_FuncServiceN.UnbindSet();
			}
			[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
			public void Set(in _ValueType value) {m_FuncClientW.Set(in value);}
			[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
			public void Register(ServiceIPC ipc,HIDV1Device device,ExecuteResp<byte> pHIDResp = null,uint logInterval = 0) {
				m_FuncClientW.Register(ipc);
				m_FuncHIDV1Output.Register(device,pHIDResp,logInterval);
			}
			[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
			public void Unregister(ServiceIPC ipc) {
				m_FuncClientW.Unregister(ipc);
				m_FuncHIDV1Output.Unregister();
			}
			[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
			public void Enable() {m_FuncHIDV1Output.Enable();}
			[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
			public void Disable() {m_FuncHIDV1Output.Disable();}
			[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
			public void Notify(in _ValueType value) {m_FuncServiceN.Notify(in value);}
		}
	}
}
