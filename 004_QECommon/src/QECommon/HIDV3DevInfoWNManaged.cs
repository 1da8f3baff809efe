/*
 * Links a client-side writer to a service that pushes values to a HIDV3 device, for a managed
 * struct value. BaseClient only sends values over a ClientIPC with one set message ID. BaseService
 * holds the matching writer service, whose set target is bound to the HIDV3 set service. It also
 * holds a HIDV3 input service on the same feature ID, which is registered with the device but not
 * bound to the writer. Register and Unregister reach all three parts, while Enable, Disable,
 * DirectSet and response subscription concern only the set service.
 */
using System;
using System.Runtime.CompilerServices;

namespace QECommon
{
    /// <summary>
    /// Base class for HIDV3DevInfo that supports C/S and Local, without main layer
    /// _ValueType must be managed struct. Designed for proxy scenarios.
    /// Use FuncClientWManaged and Set in _Property, pSetResponse, pInputResponse (HIDV3DevInfo Set and Input parts)
    /// </summary>
    /// <typeparam name="_ValueType">Must be a managed struct</typeparam>
    /// <typeparam name="_Property">_Property class must be declared with full namespace</typeparam>
    public class HIDV3DevInfoWNManaged<_ValueType, _Property> where _ValueType : struct
    {
        /// <summary>
        /// Base class for HIDV3DevInfoWNManaged.Client
        /// </summary>
        public class BaseClient
        {
            readonly FuncClientWManaged<_ValueType, _Property>.Client m_FuncClientW;
            protected BaseClient(ushort SetMsgID)
            {
                // The client and the service must be built with the same SetMsgID for a client Set
                // to match the service's writer.
                m_FuncClientW = new(SetMsgID);
            }
            /// <summary>
            /// Has nothing to release, because the client creates no bindings.
            /// </summary>
            ~BaseClient() { }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Set(ClientIPC ipc, in _ValueType value) => m_FuncClientW.Set(ipc, in value);
        }

        /// <summary>
        /// Base class for HIDV3DevInfoWNManaged.Service
        /// </summary>
        public class BaseService
        {
            readonly FuncClientWManaged<_ValueType, _Property>.Service m_FuncClientW;
            readonly FuncHIDV3SetDevInfoManaged<_ValueType, _Property>.Service m_FuncHIDV3SetDevInfo;
            readonly FuncHIDV3InputDevInfoManaged<_ValueType, _Property>.Service m_FuncHIDV3InputDevInfo;
            protected BaseService(ushort SetMsgID, ushort FeatureID)
            {
                m_FuncClientW = new(SetMsgID);
                m_FuncHIDV3SetDevInfo = new(FeatureID);
                m_FuncHIDV3InputDevInfo = new(FeatureID);
                // The writer is the only part that gets a set target here. The input service's
                // listener comes from Register.
                m_FuncClientW.BindSet(new SetResp<_ValueType>(m_FuncHIDV3SetDevInfo.Set));
            }
            /// <summary>
            /// Unbinding happens only when the garbage collector finalizes this object.
            /// </summary>
            ~BaseService() { m_FuncClientW.UnbindSet(); }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Set(in _ValueType value) => m_FuncClientW.Set(in value);
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Register(ServiceIPC ipc, HIDV3Device device, SetResp<_ValueType>? pListener = null, ushort identifier = HIDV3Device.DIRECT, bool bSyncCommand = false, uint logInterval = 0, SetResp<_ValueType>? pInputListener = null, Validator<_ValueType>? pValidator = null, ILogOutputListener? pLogListener = null)
            {
                // The writer needs only the IPC. The set service takes pListener, bSyncCommand,
                // identifier and logInterval, and the input service takes pInputListener,
                // pValidator, pLogListener and the same identifier and logInterval.
                m_FuncClientW.Register(ipc);
                m_FuncHIDV3SetDevInfo.Register(device, pListener, identifier, bSyncCommand, logInterval);
                m_FuncHIDV3InputDevInfo.Register(device, pInputListener, pValidator, identifier, logInterval, pLogListener);
            }
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Unregister(ServiceIPC ipc, HIDV3Device device)
            {
                // Mirrors Register. The set service is the only part that unregisters without an
                // argument.
                m_FuncClientW.Unregister(ipc);
                m_FuncHIDV3SetDevInfo.Unregister();
                m_FuncHIDV3InputDevInfo.Unregister(device);
            }
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Enable() => m_FuncHIDV3SetDevInfo.Enable();
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Disable() => m_FuncHIDV3SetDevInfo.Disable();
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void DirectSet(nint data, int length) => m_FuncHIDV3SetDevInfo.DirectSet(data, length);
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void SubscribeResponse(ExecuteResp<byte>? pResp = null) => m_FuncHIDV3SetDevInfo.SubscribeResponse(pResp);
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void UnsubscribeResponse() => m_FuncHIDV3SetDevInfo.UnsubscribeResponse();
        }
    }
}
