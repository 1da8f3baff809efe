/*
 * Gives the same read-write HIDV1 wiring as the managed variant, for value types under the
 * unmanaged constraint. The buffer, get and set components use their Unmanaged forms, while the
 * input, refresh and local writer components are the same generic types as in the managed variant.
 * BaseClient forwards reads, writes and subscriptions to its client buffer. BaseService builds six
 * components, links them with delegates, and routes local Set through FuncLocalW into
 * FuncLocalWSet. That method writes the value to the device and then to the buffer.
 */
using System;
using System.Runtime.CompilerServices;
using QuantumServer;
namespace QECommon
{
    /// <summary>
    /// _ValueType must be unmanaged, meaning it has no reference-type fields at any depth, which is
    /// stricter than the managed variant's struct constraint.
    /// </summary>
    public class HIDV1OperatorRWNUnmanaged<_ValueType,_Property> 
        where _ValueType : unmanaged
    {
        #region Client
        /// <summary>
        /// Every member here forwards to one client buffer component.
        /// </summary>
        public class BaseClient
        {
            readonly FuncClientBufferUnmanaged<_ValueType, _Property>.Client m_FuncClientBuffer;
            /// <summary>
            /// Only derived classes construct this client, supplying six message IDs in the order
            /// the buffer component takes them.
            /// </summary>
            protected BaseClient(ushort SetMsgID, ushort GetMsgID, ushort GetRespMsgID, ushort SubscribeMsgID, ushort UnsubscribeMsgID, ushort NotifyMsgID)
            {
                m_FuncClientBuffer = new FuncClientBufferUnmanaged<_ValueType, _Property>.Client(SetMsgID, GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID);
            }
            ~BaseClient()
            {
               
            }
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public _ValueType Get() => m_FuncClientBuffer.Get();
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Set(ClientIPC ipc, in _ValueType value) => m_FuncClientBuffer.Set(ipc, in value);
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public bool GetSync(ClientIPC ipc, ref _ValueType value, UInt32 timeout) => m_FuncClientBuffer.GetSync(ipc, ref value, timeout);
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public bool Subscribe(ClientIPC ipc, IPropListened<_Property, _ValueType> listener) => m_FuncClientBuffer.Subscribe(ipc, listener);
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Unsubscribe(ClientIPC ipc) => m_FuncClientBuffer.Unsubscribe(ipc);
           
        }
        #endregion

        #region Service
        /// <summary>
        /// The service links device access, the shared buffer and local writes through the
        /// constructor bindings below.
        /// </summary>
        public class BaseService
        {
            readonly FuncClientBufferUnmanaged<_ValueType, _Property>.Service m_FuncClientBuffer;
            readonly FuncHIDV1GetUnmanaged<_ValueType, _Property>.Service m_FuncHIDV1Get;
            readonly FuncHIDV1SetUnmanaged<_ValueType, _Property>.Service m_FuncHIDV1Set;
            readonly FuncHIDV1Input<_ValueType, _Property>.Service m_FuncHIDV1Input;
            readonly FuncServiceRefresh<_ValueType, _Property>.Service m_FuncServiceRefresh;
            readonly FuncLocalW<_ValueType, _Property>.Local m_FuncLocalW;

            /// <summary>
            /// The three byte IDs go to the get, set and input components in that order, and the
            /// six ushort IDs go only to the buffer.
            /// </summary>
            protected BaseService(ushort SetMsgID, ushort GetMsgID, ushort GetRespMsgID, ushort SubscribeMsgID, ushort UnsubscribeMsgID, ushort NotifyMsgID, byte GetID, byte SetID, byte InputID)
            {
                m_FuncClientBuffer = new FuncClientBufferUnmanaged<_ValueType, _Property>.Service(SetMsgID, GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID);
                m_FuncHIDV1Get = new FuncHIDV1GetUnmanaged<_ValueType, _Property>.Service(GetID);
                m_FuncHIDV1Set = new FuncHIDV1SetUnmanaged<_ValueType, _Property>.Service(SetID);
                m_FuncHIDV1Input = new FuncHIDV1Input<_ValueType, _Property>.Service(InputID);
                m_FuncServiceRefresh = new FuncServiceRefresh<_ValueType, _Property>.Service();
                m_FuncLocalW = new FuncLocalW<_ValueType, _Property>.Local();
                // The buffer forwards what it passes to its setter to the HIDV1 set component.
                m_FuncClientBuffer.BindSet(m_FuncHIDV1Set.Set);
                // The input and refresh components both write into the buffer through its Set.
                m_FuncHIDV1Input.BindSet(m_FuncClientBuffer.Set);
                m_FuncServiceRefresh.BindSet(m_FuncClientBuffer.Set);
                // The local writer calls back into FuncLocalWSet on this instance.
                m_FuncLocalW.BindSet(FuncLocalWSet);
                // Refresh and the buffer both use the get component as their getter.
                m_FuncServiceRefresh.BindGet(m_FuncHIDV1Get.Get);
                m_FuncClientBuffer.BindGet(m_FuncHIDV1Get.Get);
            }
            /// <summary>
            /// Six unbinds here match the six binds in the constructor. They run only when the
            /// garbage collector finalizes the object.
            /// </summary>
            ~BaseService()
            {
                m_FuncClientBuffer.UnbindSet();
                m_FuncHIDV1Input.UnbindSet();
                m_FuncServiceRefresh.UnbindSet();
                m_FuncLocalW.UnbindSet();
                m_FuncServiceRefresh.UnbindGet();
                m_FuncClientBuffer.UnbindGet();

            }
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public _ValueType Get() => m_FuncClientBuffer.Get();
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Register(ServiceIPC ipc, HIDV1Device device,SetResp<_ValueType> pListener = null, SetResp<_ValueType> pClientListener = null, in _ValueType defaultValue = default, int hidLength = 0, Validator<_ValueType> pValidator = null, ExecuteResp<byte> pHIDResp = null, UInt32 logInterval = 0, SetResp<_ValueType> pInputListener = null, ILogOutputListener pLogListener = null)
            {
                m_FuncClientBuffer.Register(ipc, pListener, pClientListener, in defaultValue);
                m_FuncHIDV1Get.Register(device, hidLength, pValidator);
                m_FuncHIDV1Set.Register(device, pHIDResp);
                m_FuncHIDV1Input.Register(device, logInterval, pValidator, pInputListener, pLogListener);
            }
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Unregister(ServiceIPC ipc, HIDV1Device device)
            {
                // Unregister undoes Register component by component but keeps the delegate
                // bindings.
                m_FuncClientBuffer.Unregister(ipc);
                m_FuncHIDV1Get.Unregister();
                m_FuncHIDV1Set.Unregister();
                m_FuncHIDV1Input.Unregister(device);
            }
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Enable()
            {
                m_FuncHIDV1Get.Enable();
                m_FuncHIDV1Set.Enable();
            }
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Disable()
            {
                m_FuncHIDV1Get.Disable();
                m_FuncHIDV1Set.Disable();
            }
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public _ValueType DirectGet(in _ValueType type) => m_FuncHIDV1Get.DirectGet(in type);
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Refresh() => m_FuncServiceRefresh.Refresh();
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Set(in _ValueType value) => m_FuncLocalW.Set(in value);
            /// <summary>
            /// The set component is written before the buffer, so a failure in the device write
            /// leaves the buffer unchanged.
            /// </summary>
            protected void FuncLocalWSet(in _ValueType value)
            {
                m_FuncHIDV1Set.Set(in value);
                m_FuncClientBuffer.Set(in value);
            }
        }
        #endregion

    }
}
