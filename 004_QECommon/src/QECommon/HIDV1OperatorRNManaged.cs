/*
 * Builds read-only property access for a HIDV1 device out of separate function components, for any
 * struct value type. BaseClient holds one client buffer component and forwards every call to it,
 * using the five message IDs given at construction. BaseService creates four service components
 * and ties them together with delegates in its constructor. The input and refresh components write
 * into the shared buffer, and the buffer and the refresh component read from the HIDV1 get
 * component. Register and Unregister attach and detach each component, and the finalizer removes
 * the delegate wiring.
 */
using System;
using System.Runtime.CompilerServices;
namespace QECommon
{
    /// <summary>
    /// _Property is never read here; it only passes through as a type argument to the components
    /// and to the listener interface.
    /// </summary>
    public class HIDV1OperatorRNManaged<_ValueType,_Property> 
        where _ValueType : struct 
    {

        #region Client
        /// <summary>
        /// The client side has no Set, so its buffer changes only through GetSync, Subscribe
        /// notifications or a local UpdateBuffer.
        /// </summary>
        public class BaseClient
        {
            readonly FuncClientBufferRManaged<_ValueType, _Property>.Client m_FuncClientBufferR;
            /// <summary>
            /// The constructor is protected, so only derived classes create clients; they supply
            /// the message IDs, which reach the buffer component unchanged.
            /// </summary>
            protected BaseClient(ushort GetMsgID, ushort GetRespMsgID, ushort SubscribeMsgID, ushort UnsubscribeMsgID, ushort NotifyMsgID)
            {
                m_FuncClientBufferR = new FuncClientBufferRManaged<_ValueType, _Property>.Client(GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID);
            }
            ~BaseClient()
            {
               
            }       
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public _ValueType Get() => m_FuncClientBufferR.Get();
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public bool GetSync(ClientIPC ipc, ref _ValueType value, UInt32 timeout) => m_FuncClientBufferR.GetSync(ipc, ref value, timeout);
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public bool Subscribe(ClientIPC ipc, IPropListened<_Property, _ValueType> listener) => m_FuncClientBufferR.Subscribe(ipc, listener);
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Unsubscribe(ClientIPC ipc) => m_FuncClientBufferR.Unsubscribe(ipc);
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void UpdateBuffer(in _ValueType value) => m_FuncClientBufferR.UpdateBuffer(in value);
        }
        #endregion

        #region Service
        public class BaseService 
        {
            readonly FuncClientBufferRManaged<_ValueType, _Property>.Service m_FuncClientBufferR;
            readonly FuncHIDV1GetManaged<_ValueType, _Property>.Service m_FuncHIDV1Get;
            readonly FuncHIDV1Input<_ValueType, _Property>.Service m_FuncHIDV1Input;
            readonly FuncServiceRefresh<_ValueType, _Property>.Service m_FuncServiceRefresh;

            /// <summary>
            /// GetID and InputID are bytes handed to the device-facing components, while the five
            /// ushort IDs go only to the buffer component.
            /// </summary>
            protected BaseService(ushort GetMsgID, ushort GetRespMsgID, ushort SubscribeMsgID, ushort UnsubscribeMsgID, ushort NotifyMsgID, byte GetID, byte InputID)
            {
                m_FuncClientBufferR = new FuncClientBufferRManaged<_ValueType, _Property>.Service(GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID);
                m_FuncHIDV1Get = new FuncHIDV1GetManaged<_ValueType, _Property>.Service(GetID);
                m_FuncHIDV1Input = new FuncHIDV1Input<_ValueType, _Property>.Service(InputID);
                m_FuncServiceRefresh = new FuncServiceRefresh<_ValueType, _Property>.Service();
                // The input and refresh components both get the buffer's Set as their setter, so
                // whatever either passes to that setter lands in the one shared buffer.
                m_FuncHIDV1Input.BindSet(m_FuncClientBufferR.Set);
                m_FuncServiceRefresh.BindSet(m_FuncClientBufferR.Set);
                // Reads come from the device side: refresh and the buffer both receive the HIDV1
                // get component's Get as their getter.
                m_FuncServiceRefresh.BindGet(m_FuncHIDV1Get.Get);
                m_FuncClientBufferR.BindGet(m_FuncHIDV1Get.Get);
            }
            /// <summary>
            /// Each of the four binds in the constructor has a matching unbind here. This runs only
            /// when the garbage collector finalizes the object, not on Unregister.
            /// </summary>
            ~BaseService()
            {
                m_FuncHIDV1Input.UnbindSet();
                m_FuncServiceRefresh.UnbindSet();
                m_FuncServiceRefresh.UnbindGet();
                m_FuncClientBufferR.UnbindGet();

            }
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public _ValueType Get() => m_FuncClientBufferR.Get();
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Register(ServiceIPC ipc, HIDV1Device device, SetResp<_ValueType> pListener = null, in _ValueType defaultValue = default, int hidLength = 0, Validator<_ValueType> pValidator = null, UInt32 logInterval = 0, SetResp<_ValueType> pInputListener = null, ILogOutputListener pLogListener = null)
            {
                m_FuncClientBufferR.Register(ipc, pListener, in defaultValue);
                m_FuncHIDV1Get.Register(device, hidLength, pValidator);
                m_FuncHIDV1Input.Register(device, logInterval, pValidator, pInputListener, pLogListener);
            }
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Unregister(ServiceIPC ipc, HIDV1Device device)
            {
                m_FuncClientBufferR.Unregister(ipc);
                m_FuncHIDV1Get.Unregister();
                m_FuncHIDV1Input.Unregister(device);
            }
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void UpdateBuffer(in _ValueType value) => m_FuncClientBufferR.UpdateBuffer(in value);
            /// <summary>
            /// Only the get component is switched on or off here; the buffer and input components
            /// are not called.
            /// </summary>
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Enable() => m_FuncHIDV1Get.Enable();
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Disable() => m_FuncHIDV1Get.Disable();
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public _ValueType DirectGet(in _ValueType type) => m_FuncHIDV1Get.DirectGet(in type);
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Refresh() => m_FuncServiceRefresh.Refresh();
        }
        #endregion

    }
}
