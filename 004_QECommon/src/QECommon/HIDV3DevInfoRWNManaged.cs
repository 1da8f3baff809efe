/*
 * Combines a client-server buffered property, HIDV3 set, get and input services, a notifier and a
 * local writer for a managed struct value. BaseClient only wraps the buffered client, built from
 * six message IDs, and uses it over a ClientIPC. BaseService builds the matching buffered service
 * and wires the parts with delegates. The buffer's set and get targets are the device Set and Get,
 * the input service and the notifier feed the buffer's Set, and the local writer calls
 * FuncLocalWSet, which writes to the device and then to the buffer. Unregister takes the same IPC
 * and device that Register took.
 */
using System;
using System.Runtime.CompilerServices;

namespace QECommon
{
    /// <summary>
    /// Base class for HIDV3DevInfo that supports C/S, read-write properties, and Local, without main layer
    /// _ValueType must be managed struct, cannot contain pointers, has performance cost due to marshalling. Designed for proxy scenarios.
    /// </summary>
    /// <typeparam name="_ValueType">Must have [StructLayout(LayoutKind.Sequential)] attribute or [StructLayout(LayoutKind.Explicit)] attribute, cannot contain pointers, has performance cost due to marshalling</typeparam>
    /// <typeparam name="_Property">_Property class must be declared with full namespace</typeparam>
    public class HIDV3DevInfoRWNManaged<_ValueType, _Property> where _ValueType : struct
    {
        /// <summary>
        /// Base class for HIDV3DevInfoRWNManaged.Client
        /// </summary>
        public class BaseClient
        {
            /// <summary>
            /// Client-side buffer. Get reads from it without an IPC argument, while GetSync takes
            /// an ipc and a timeout and returns success as a bool.
            /// </summary>
            readonly FuncClientBufferManaged<_ValueType, _Property>.Client m_FuncClientBuffer;
            protected BaseClient(ushort SetMsgID, ushort GetMsgID, ushort GetRespMsgID, ushort SubscribeMsgID, ushort UnsubscribeMsgID, ushort NotifyMsgID)
            {
                m_FuncClientBuffer = new(SetMsgID, GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID);
            }
            /// <summary>
            /// Has nothing to unbind, because the client makes no BindSet or BindGet calls.
            /// </summary>
            ~BaseClient() { }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public _ValueType Get() => m_FuncClientBuffer.Get();
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Set(ClientIPC ipc, in _ValueType value) => m_FuncClientBuffer.Set(ipc, in value);
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public bool GetSync(ClientIPC ipc, ref _ValueType value, uint timeout) => m_FuncClientBuffer.GetSync(ipc, ref value, timeout);
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public bool Subscribe(ClientIPC ipc, IPropListened<_Property, _ValueType> listener) => m_FuncClientBuffer.Subscribe(ipc, listener);
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Unsubscribe(ClientIPC ipc) => m_FuncClientBuffer.Unsubscribe(ipc);
        }

        /// <summary>
        /// Base class for HIDV3DevInfoRWNManaged.Service, for actual service generation
        /// </summary>
        public class BaseService
        {
            readonly FuncClientBufferManaged<_ValueType, _Property>.Service m_FuncClientBuffer;
            readonly FuncHIDV3SetDevInfoManaged<_ValueType, _Property>.Service m_FuncHIDV3SetDevInfo;
            readonly FuncHIDV3GetDevInfoManaged<_ValueType, _Property>.Service m_FuncHIDV3GetDevInfo;
            readonly FuncHIDV3InputDevInfoManaged<_ValueType, _Property>.Service m_FuncHIDV3InputDevInfo;
            readonly FuncServiceN<_ValueType, _Property>.Service m_FuncServiceN;
            readonly FuncLocalW<_ValueType, _Property>.Local m_FuncLocalW;
            protected BaseService(ushort SetMsgID, ushort GetMsgID, ushort GetRespMsgID, ushort SubscribeMsgID, ushort UnsubscribeMsgID, ushort NotifyMsgID, ushort FeatureID)
            {
                // The six message IDs are passed in the same order as in BaseClient, so a client
                // and a service built from the same IDs line up.
                m_FuncClientBuffer = new(SetMsgID, GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID);
                m_FuncHIDV3SetDevInfo = new(FeatureID);
                m_FuncHIDV3GetDevInfo = new(FeatureID);
                m_FuncHIDV3InputDevInfo = new(FeatureID);
                m_FuncServiceN = new();
                m_FuncLocalW = new();
                // Wires the delegates as follows: the buffer's set goes to the device Set; the
                // input service and the notifier both go to the buffer's Set; the local writer
                // goes to FuncLocalWSet; and the buffer's get goes to the device Get. Values from
                // device input and from Notify therefore follow the same route into the buffer.
                m_FuncClientBuffer.BindSet(new SetResp<_ValueType>(m_FuncHIDV3SetDevInfo.Set));
                m_FuncHIDV3InputDevInfo.BindSet(new SetResp<_ValueType>(m_FuncClientBuffer.Set));
                m_FuncServiceN.BindSet(new SetResp<_ValueType>(m_FuncClientBuffer.Set));
                m_FuncLocalW.BindSet(new SetResp<_ValueType>(FuncLocalWSet));
                m_FuncClientBuffer.BindGet(new GetResp<_ValueType>(m_FuncHIDV3GetDevInfo.Get));
            }
            /// <summary>
            /// Unbinds in the same order as the constructor binds. The HIDV3 set and get services
            /// are absent here because they were never given a binding.
            /// </summary>
            ~BaseService()
            {
                m_FuncClientBuffer.UnbindSet();
                m_FuncHIDV3InputDevInfo.UnbindSet();
                m_FuncServiceN.UnbindSet();
                m_FuncLocalW.UnbindSet();
                m_FuncClientBuffer.UnbindGet();
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public _ValueType Get() => m_FuncClientBuffer.Get();
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Register(ServiceIPC ipc, HIDV3Device device, SetResp<_ValueType>? pListener = null, SetResp<_ValueType>? pClientListener = null, in _ValueType defaultValue = default, ushort identifier = HIDV3Device.DIRECT, bool bSyncCommand = false, uint logInterval = 0, SetResp<_ValueType>? inputResponse = null, Validator<_ValueType>? pValidator = null, ILogOutputListener? pLogListener = null)
            {
                // pListener goes to both the buffer and the device set service. pClientListener
                // and defaultValue go only to the buffer, and inputResponse, pValidator and
                // pLogListener go only to the input service. If defaultValue is omitted, the
                // buffer receives default(_ValueType), whose fields are all zero or null.
                m_FuncClientBuffer.Register(ipc, pListener, pClientListener, in defaultValue);
                m_FuncHIDV3SetDevInfo.Register(device, pListener, identifier, bSyncCommand, logInterval);
                m_FuncHIDV3GetDevInfo.Register(device, identifier, logInterval);
                m_FuncHIDV3InputDevInfo.Register(device, inputResponse, pValidator, identifier, logInterval, pLogListener);
            }
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Unregister(ServiceIPC ipc, HIDV3Device device)
            {
                // Releases the parts in the same order as Register. Only the buffer and the input
                // service need arguments.
                m_FuncClientBuffer.Unregister(ipc);
                m_FuncHIDV3SetDevInfo.Unregister();
                m_FuncHIDV3GetDevInfo.Unregister();
                m_FuncHIDV3InputDevInfo.Unregister(device);
            }
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Enable()
            {
                // The set and get services are toggled together. The buffer and the input service
                // are left as they are.
                m_FuncHIDV3SetDevInfo.Enable();
                m_FuncHIDV3GetDevInfo.Enable();
            }
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Disable()
            {
                m_FuncHIDV3SetDevInfo.Disable();
                m_FuncHIDV3GetDevInfo.Disable();
            }
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void DirectSet(nint data, int length) => m_FuncHIDV3SetDevInfo.DirectSet(data, length);
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void SubscribeResponse(ExecuteResp<byte>? pResp = null)
            {
                // One pResp instance is subscribed on both the set and the get services.
                m_FuncHIDV3SetDevInfo.SubscribeResponse(pResp);
                m_FuncHIDV3GetDevInfo.SubscribeResponse(pResp);
            }
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void UnsubscribeResponse()
            {
                m_FuncHIDV3SetDevInfo.UnsubscribeResponse();
                m_FuncHIDV3GetDevInfo.UnsubscribeResponse();
            }
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Refresh() => m_FuncHIDV3GetDevInfo.Refresh();
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Notify(in _ValueType value) => m_FuncServiceN.Notify(in value);
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Set(in _ValueType value) => m_FuncLocalW.Set(in value);
            /// <summary>
            /// Target bound to the local writer. It issues the device write first and updates the
            /// buffer second, so a local Set touches both for the same value. Because it is
            /// protected, derived services can call the same two-step write.
            /// </summary>
            protected void FuncLocalWSet(in _ValueType value)
            {
                m_FuncHIDV3SetDevInfo.Set(in value);
                m_FuncClientBuffer.Set(in value);
            }
        }

    }
}
