
/*
 * Gives in-process code read and write access to one HIDV1 device property whose value type
 * satisfies the unmanaged constraint. It uses the Unmanaged HID get and set services, but the
 * local reader and writer are the same FuncLocalR and FuncLocalW generics that struct values use.
 * The constructor binds the reader to the HID get service and the writer to the HID set service,
 * so Get and Set go through those local wrappers. DirectGet goes straight to the HID get service.
 * Enable, Disable, Register and Unregister each touch the get service first and then the set
 * service.
 */
namespace QECommon {
	public class HIDV1OperatorLocalRWUnmanaged<_ValueType,_Property>
		where _ValueType : unmanaged {
		public class BaseService {
			private readonly FuncHIDV1GetUnmanaged<_ValueType,_Property>.Service m_FuncHIDV1Get;
			private readonly FuncHIDV1SetUnmanaged<_ValueType,_Property>.Service m_FuncHIDV1Set;
			private readonly FuncLocalR<_ValueType,_Property>.Local m_FuncLocalR;
			private readonly FuncLocalW<_ValueType,_Property>.Local m_FuncLocalW;
			/// <summary>
			/// Every field is created before any delegate is built from it, since a method group on
			/// a null instance throws when converted to a delegate. The binding order, reader then
			/// writer, is the same order the finalizer unbinds in.
			/// </summary>
			protected BaseService(byte GetID,byte SetID) {
				m_FuncHIDV1Get = new FuncHIDV1GetUnmanaged<_ValueType,_Property>.Service(GetID);
				m_FuncHIDV1Set = new FuncHIDV1SetUnmanaged<_ValueType,_Property>.Service(SetID);
				m_FuncLocalR = new FuncLocalR<_ValueType,_Property>.Local();
				m_FuncLocalW = new FuncLocalW<_ValueType,_Property>.Local();
				m_FuncLocalR.BindGet(new GetResp<_ValueType>(m_FuncHIDV1Get.Get));
				m_FuncLocalW.BindSet(new SetResp<_ValueType>(m_FuncHIDV1Set.Set));
			}
			~BaseService() {
				m_FuncLocalR.UnbindGet();
				m_FuncLocalW.UnbindSet();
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
			public void Register(HIDV1Device device,int hidLength = 0,Validator<_ValueType> pValidator = null,ExecuteResp<byte> pHIDResp = null) {
				m_FuncHIDV1Get.Register(device,hidLength,pValidator);
				m_FuncHIDV1Set.Register(device,pHIDResp);
			}
			[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
			public _ValueType DirectGet(in _ValueType type) {return m_FuncHIDV1Get.DirectGet(in type);}
			[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
			public void Unregister() {
				m_FuncHIDV1Get.Unregister();
				m_FuncHIDV1Set.Unregister();
			}
			[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
			public _ValueType Get() {return m_FuncLocalR.Get();}
			[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
			public void Set(in _ValueType value) {m_FuncLocalW.Set(in value);}
		}
	}
}
