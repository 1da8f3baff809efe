/*
 * Builds a device-info service for a managed struct value out of three parts that share one
 * feature ID: a HIDV3 set service, a HIDV3 input service and a local writer. The constructor binds
 * the local writer's set target to the set service's Set, so the local Set entry point has the
 * device path as its bound delegate. The input service gets no binding here and is only registered
 * with the device. Registration and response subscription go to the two HIDV3 services, and the
 * local writer needs neither.
 */
using System;
using System.Runtime.CompilerServices;

namespace QECommon
{
    /// <summary>
    /// Base class for HIDV3DevInfo that only supports Local, without main layer
    /// _ValueType must be managed struct. Designed for managed structs.
    /// Use FuncLocalW in _Property (Local part) and pSetResponse (HIDV3DevInfo Set part)
    /// </summary>
    /// <typeparam name="_ValueType">Must be a managed struct</typeparam>
    /// <typeparam name="_Property">_Property class must be declared with full namespace</typeparam>
    public class HIDV3DevInfoLocalWNManaged<_ValueType, _Property> where _ValueType : struct
    {

        /// <summary>
        /// Base class for HIDV3DevInfoLocalWNManaged.Service, for actual service generation
        /// </summary>
        public class BaseService
        {
            readonly FuncHIDV3SetDevInfoManaged<_ValueType, _Property>.Service m_FuncHIDV3SetDevInfo;
            readonly FuncHIDV3InputDevInfoManaged<_ValueType, _Property>.Service m_FuncHIDV3InputDevInfo;
            readonly FuncLocalW<_ValueType, _Property>.Local m_FuncLocalW;
            protected BaseService(ushort FeatureID)
            {
                // Both HIDV3 services are built from the same FeatureID. The local writer takes no
                // ID.
                m_FuncHIDV3SetDevInfo = new(FeatureID);
                m_FuncHIDV3InputDevInfo = new(FeatureID);
                m_FuncLocalW = new FuncLocalW<_ValueType, _Property>.Local();
                // The delegate wraps an instance method of the set service, so the local writer
                // keeps a reference to that service until UnbindSet runs.
                m_FuncLocalW.BindSet(new SetResp<_ValueType>(m_FuncHIDV3SetDevInfo.Set));
            }
            /// <summary>
            /// A finalizer runs only when the garbage collector collects this object. The binding
            /// made in the constructor therefore stays in place for as long as the service is
            /// reachable.
            /// </summary>
            ~BaseService()
            {
                m_FuncLocalW.UnbindSet();
            }
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Enable() { m_FuncHIDV3SetDevInfo.Enable(); }
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Disable() { m_FuncHIDV3SetDevInfo.Disable(); }
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Register(HIDV3Device device, SetResp<_ValueType>? pListener = null, ushort identifier = HIDV3Device.DIRECT, bool bSyncCommand = false, uint logInterval = 0, SetResp<_ValueType>? pInputListener = null, Validator<_ValueType>? pValidator = null, ILogOutputListener? pLogListener = null)
            {
                // pListener and bSyncCommand go only to the set service, and pInputListener,
                // pValidator and pLogListener go only to the input service. identifier and
                // logInterval are passed to both.
                m_FuncHIDV3SetDevInfo.Register(device, pListener, identifier, bSyncCommand, logInterval);
                m_FuncHIDV3InputDevInfo.Register(device, pInputListener, pValidator, identifier, logInterval, pLogListener);
            }
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void DirectSet(nint data, int length) => m_FuncHIDV3SetDevInfo.DirectSet(data, length);
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Unregister(HIDV3Device device)
            {
                // The set service unregisters without arguments, while the input service needs the
                // same device that Register received.
                m_FuncHIDV3SetDevInfo.Unregister();
                m_FuncHIDV3InputDevInfo.Unregister(device);
            }
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void SubscribeResponse(ExecuteResp<byte>? pResp = null) => m_FuncHIDV3SetDevInfo.SubscribeResponse(pResp);
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void UnsubscribeResponse() => m_FuncHIDV3SetDevInfo.UnsubscribeResponse();

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Set(in _ValueType value) => m_FuncLocalW.Set(in value);
        }

    }
}
