/*
 * Pairs a head-tracking client with a service that moves HEAD_TRACKING_DATA from a HIDV1 device to
 * its listeners. In the service, the input component's setter is bound to the processor's Set, and
 * the processor's setter is bound to FuncHeadTrackProcessorSet. That method passes each value to
 * IPC subscribers and then to the in-process listener. The client half only subscribes and
 * unsubscribes. Both halves take a subscribe, an unsubscribe and a notify message ID.
 */
using System;

namespace QECommon
{
    public class HIDV1HeadTrackProp<_Property>
    {
        /// <summary>
        /// Client half: each call forwards to the single listened-component client built from the
        /// three message IDs.
        /// </summary>
        public class BaseClient
        {
            readonly FuncClientListenedUnmanaged<HEAD_TRACKING_DATA, _Property>.Client m_FuncClientListened;

            protected BaseClient(UInt16 SubscribeMsgID, UInt16 UnsubscribeMsgID, UInt16 NotifyMsgID)
            {
                m_FuncClientListened = new FuncClientListenedUnmanaged<HEAD_TRACKING_DATA, _Property>.Client(SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID);
            }

            ~BaseClient()
            {
                
            }

            /// <summary>
            /// Returns the listened component's Boolean unchanged; the listener's type ties it to
            /// this _Property and HEAD_TRACKING_DATA.
            /// </summary>
            public System.Boolean Subscribe(ClientIPC ipc, IPropListened<_Property, HEAD_TRACKING_DATA> listener)
            {
                return m_FuncClientListened.Subscribe(ipc, listener);
            }

            public void Unsubscribe(ClientIPC ipc)
            {
                m_FuncClientListened.Unsubscribe(ipc);
            }
        }

        public class BaseService
        {
            readonly FuncClientListenedUnmanaged<HEAD_TRACKING_DATA, _Property>.Service m_FuncClientListened;
            readonly FuncHeadTrackProcessor<_Property>.Service m_FuncHeadTrackProcessor;
            readonly FuncHIDV1Input<HEAD_TRACKING_DEVICE_DATA, _Property>.Service m_FuncHIDV1Input;
            readonly FuncServiceListened<HEAD_TRACKING_DATA, _Property>.Service m_FuncServiceListened;

            /// <summary>
            /// All four components are created before any binding, because a delegate to a method
            /// on a still-null field cannot be built.
            /// </summary>
            protected BaseService(UInt16 SubscribeMsgID, UInt16 UnsubscribeMsgID, UInt16 NotifyMsgID)
            {
                m_FuncClientListened = new FuncClientListenedUnmanaged<HEAD_TRACKING_DATA, _Property>.Service(SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID);
                m_FuncHeadTrackProcessor = new FuncHeadTrackProcessor<_Property>.Service();
                m_FuncHIDV1Input = new FuncHIDV1Input<HEAD_TRACKING_DEVICE_DATA, _Property>.Service(5);
                m_FuncServiceListened = new FuncServiceListened<HEAD_TRACKING_DATA, _Property>.Service();
                // Device input goes straight into the processor's Set.
                m_FuncHIDV1Input.BindSet(m_FuncHeadTrackProcessor.Set);
                // Processor output goes to the fan-out method at the end of this class.
                m_FuncHeadTrackProcessor.BindSet(FuncHeadTrackProcessorSet);
            }

            /// <summary>
            /// Runs on the finalizer thread when the service is collected; it only drops the two
            /// bindings and unregisters nothing, so Unregister is still needed.
            /// </summary>
            ~BaseService()
            {
                m_FuncHIDV1Input.UnbindSet();
                m_FuncHeadTrackProcessor.UnbindSet();
            }

            /// <summary>
            /// Registers in chain order: IPC, processor settings, device input, then the local
            /// listener; validator and both optional listeners may stay null, and logInterval
            /// defaults to 0.
            /// </summary>
            public void Register(ServiceIPC ipc, Byte waitSensorDataMaxCount, in HEAD_TRACKING_DATA correctiveRotation, IProfile profile, MessageOwner messageOwner, HIDV1Device device, IPropListened<_Property, HEAD_TRACKING_DATA> listener, UInt32 logInterval = 0, Validator<HEAD_TRACKING_DEVICE_DATA>? pValidator = null, SetResp<HEAD_TRACKING_DEVICE_DATA>? pInputListener = null, ILogOutputListener? pLogListener = null)
            {
                m_FuncClientListened.Register(ipc);
                m_FuncHeadTrackProcessor.Register(waitSensorDataMaxCount, in correctiveRotation, profile, messageOwner);
                m_FuncHIDV1Input.Register(device, logInterval, pValidator, pInputListener, pLogListener);
                m_FuncServiceListened.Register(listener);
            }

            /// <summary>
            /// Needs the same IPC endpoint and device that were given to Register, because the
            /// client and input components are unregistered from them.
            /// </summary>
            public void Unregister(ServiceIPC ipc, HIDV1Device device)
            {
                m_FuncClientListened.Unregister(ipc);
                m_FuncHeadTrackProcessor.Unregister();
                m_FuncHIDV1Input.Unregister(device);
                m_FuncServiceListened.Unregister();
            }

            public void Recenter()
            {
                m_FuncHeadTrackProcessor.Recenter();
            }

            public void LoadResource()
            {
                m_FuncHeadTrackProcessor.LoadResource();
            }

            public void OutputCorrectData()
            {
                m_FuncHeadTrackProcessor.OutputCorrectData();
            }

            /// <summary>
            /// Reached through the processor binding; subscribers are notified before the local
            /// listener, so a listener that throws comes after clients already got the value.
            /// </summary>
            protected void FuncHeadTrackProcessorSet(in HEAD_TRACKING_DATA value)
            {
                m_FuncClientListened.Set(value);
                m_FuncServiceListened.Set(value);
            }
        }
    }
}
