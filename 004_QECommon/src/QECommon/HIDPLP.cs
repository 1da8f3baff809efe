/*
 * Builds HID-V2 property types by pairing a client half, which works over ClientIPC, with a
 * service half, which ties the same IPC message IDs to an HIDV2Device. Each generic template holds
 * a set of Func building blocks, and the service constructor binds one block's handler to another
 * block's method. That wiring turns a client command into a device read or device command, and it
 * sends device input into a buffer or a listener that clients can read or subscribe to. Register
 * attaches every block to the IPC endpoint, the device and the listeners, and Unregister detaches
 * them in the same order. The concrete Prop classes at the end fix the message IDs and feature IDs
 * for five properties.
 */
using System.Runtime.CompilerServices;

namespace QECommon
{
    /// <summary>
    /// create new type
    /// </summary>
    public class HIDV2CommandWN<_ValueType, _Property> where _ValueType : unmanaged
    {
        //client set
        //service notify
        public class BaseClient
        {
            /// <summary>
            /// Command block keyed by CommandMsgID. The service half builds its own FuncClientC
            /// from the same ID and binds that block's execute handler.
            /// </summary>
            readonly FuncClientC<_Property>.Client m_FuncClientC;
            /// <summary>
            /// Listened block built from the subscribe, unsubscribe and notify IDs. This template
            /// has no Get block, so a client of this type receives values only through Subscribe.
            /// </summary>
            readonly FuncClientListenedUnmanaged<_ValueType, _Property>.Client m_FuncClientListened;

            /// <summary>
            /// Derived Prop classes call this constructor with their constants. The arguments are
            /// matched by position, so two swapped IDs would still compile.
            /// </summary>
            protected BaseClient(
                ushort CommandMsgID,

                ushort SubscribeMsgID,
                ushort UnsubscribeMsgID,

                ushort NotifyMsgID
                )
            {
                m_FuncClientC = new(CommandMsgID);
                m_FuncClientListened = new(SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID);
            }
            
            /// <summary>
            /// The finalizer is empty because the client constructor makes no Bind calls, so there
            /// is nothing to unbind.
            /// </summary>
            ~BaseClient() { }
            
            /// <summary>
            /// Forwards a bare command to the command block. No value travels with it.
            /// </summary>
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Execute(ClientIPC ipc)
            {
                m_FuncClientC.Execute(ipc);
            }

            /// <summary>
            /// Returns the listened block's result. On the service side, that block's Set is fed by
            /// device acknowledgements, so the listener receives values that come back through the
            /// ack path.
            /// </summary>
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public bool Subscribe(ClientIPC ipc, IPropListened<_Property, _ValueType> listener)
            {
                return m_FuncClientListened.Subscribe(ipc, listener);
            }

            /// <summary>
            /// Takes only the IPC handle, so detaching does not need the listener that was passed
            /// to Subscribe.
            /// </summary>
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Unsubscribe(ClientIPC ipc)
            {
                m_FuncClientListened.Unsubscribe(ipc);
            }
        }

        /// <summary>
        /// Service half. It connects the IPC command and listened blocks to a device command block,
        /// a device ack block and a local command listener.
        /// </summary>
        public class BaseService
        {
            readonly FuncClientC<_Property>.Service m_FuncClientC;
            /// <summary>
            /// Device-facing block that issues the command identified by CommandID.
            /// </summary>
            readonly FuncHIDV2Command<_Property>.Service m_FuncHIDV2Command;
            readonly FuncClientListenedUnmanaged<_ValueType, _Property>.Service m_FuncClientListened;
            /// <summary>
            /// Device-facing block for acknowledgements of the same CommandID. It carries a
            /// _ValueType, unlike the command block.
            /// </summary>
            readonly FuncHIDV2Ack<_ValueType, _Property>.Service m_FuncHIDV2Ack;
            /// <summary>
            /// Holds the local ICommandListened passed to Register, so the service process also
            /// sees each command.
            /// </summary>
            readonly FuncServiceListenedC<_Property>.Service m_FuncServiceListenedC;
            protected BaseService(
                ushort CommandMsgID,
                byte CommandID,

                ushort SubscribeMsgID,
                ushort UnsubscribeMsgID,

                ushort NotifyMsgID
                )
            {
                m_FuncClientC = new(CommandMsgID);
                m_FuncHIDV2Command = new(CommandID);
                m_FuncClientListened = new(SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID);
                m_FuncHIDV2Ack = new(CommandID);
                m_FuncServiceListenedC = new();

                // When the IPC command block fires, FuncClientCExecute runs and fans the command
                // out to the local listener and the device.
                m_FuncClientC.BindExecute(FuncClientCExecute);
                // Each device acknowledgement is handed straight to the listened block's Set. That
                // is how ack values reach clients that called Subscribe.
                m_FuncHIDV2Ack.BindSet(m_FuncClientListened.Set);
            }

            /// <summary>
            /// Drops both bindings made in the constructor. This runs only when the garbage
            /// collector finalizes the object, so the bindings otherwise last for its whole
            /// lifetime.
            /// </summary>
            ~BaseService()
            {
                m_FuncClientC.UnbindExecute();
                m_FuncHIDV2Ack.UnbindSet();
            }

            /// <summary>
            /// Refresh touches only the IPC command block; the device and listened blocks are left
            /// as they are.
            /// </summary>
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Refresh()
            {
                m_FuncClientC.Refresh();
            }

            /// <summary>
            /// Attaches the two IPC blocks to ipc, the two device blocks to device, and the command
            /// listener. The listener is the one FuncClientCExecute notifies before the device
            /// command.
            /// </summary>
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Register(ServiceIPC ipc, HIDV2Device device, ICommandListened<_Property> listener)
            {
                m_FuncClientC.Register(ipc);
                m_FuncHIDV2Command.Register(device);
                m_FuncClientListened.Register(ipc);
                m_FuncHIDV2Ack.Register(device);
                m_FuncServiceListenedC.Register(listener);
            }

            /// <summary>
            /// Mirrors Register in the same order. The command and local-listener blocks unregister
            /// without arguments, while the ack block needs the same device again.
            /// </summary>
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Unregister(ServiceIPC ipc, HIDV2Device device)
            {
                m_FuncClientC.Unregister(ipc);
                m_FuncHIDV2Command.Unregister();
                m_FuncClientListened.Unregister(ipc);
                m_FuncHIDV2Ack.Unregister(device);
                m_FuncServiceListenedC.Unregister();
            }

            /// <summary>
            /// Turns on only the device command block. The ack path and the IPC blocks are not
            /// switched by Enable or Disable.
            /// </summary>
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Enable()
            {
                m_FuncHIDV2Command.Enable();
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Disable()
            {
                m_FuncHIDV2Command.Disable();
            }

            /// <summary>
            /// Runs on every client Execute. The local listener is called first and the device
            /// command second, so a listener sees the command before the device does.
            /// </summary>
            protected void FuncClientCExecute()
            {
                m_FuncServiceListenedC.Execute();
                m_FuncHIDV2Command.Execute();
            }
        }
    }
    /// <summary>
    /// Read-and-notify template for device-info values. Clients can trigger a device read, read the
    /// buffered value, fetch it synchronously or subscribe, and the service fills the buffer from
    /// device input. HIDV2FirmwareVersionProp is built on it.
    /// </summary>
    public class HIDV2OperatorDevInfoRN<_ValueType, _Property> where _ValueType : unmanaged
    {

        //client get
        //service notify
        public class BaseClient
        {
            readonly FuncClientC<_Property>.Client m_FuncClientC;
            /// <summary>
            /// One buffer block covers get, get-response, subscribe, unsubscribe and notify, so a
            /// single object serves both polling and subscription.
            /// </summary>
            readonly FuncClientBufferRUnmanaged<_ValueType, _Property>.Client m_FuncClientBufferR;

            protected BaseClient(
                ushort CommandMsgID,

                ushort GetMsgID,

                ushort GetRespMsgID,

                ushort SubscribeMsgID,
                ushort UnsubscribeMsgID,

                ushort NotifyMsgID
                )
            {
                m_FuncClientC = new(CommandMsgID);
                // The argument order here is Get, GetResp, Subscribe, Unsubscribe, Notify, which
                // does not match the numeric order of the constants in the Prop classes.
                m_FuncClientBufferR = new(GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID);
            }
            
            ~BaseClient() { }

            /// <summary>
            /// On the service side this command is bound to the device read, so Execute asks the
            /// service to query the device rather than to change anything.
            /// </summary>
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Execute(ClientIPC ipc)
            {
                m_FuncClientC.Execute(ipc);
            }

            /// <summary>
            /// Takes no IPC handle and returns what the client-side buffer holds.
            /// </summary>
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public _ValueType Get()
            {
                return m_FuncClientBufferR.Get();
            }

            /// <summary>
            /// The value is written through ref, and the bool comes from the buffer block. The
            /// timeout is passed through unchanged.
            /// </summary>
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public bool GetSync(ClientIPC ipc, ref _ValueType value, uint timeout)
            {
                return m_FuncClientBufferR.GetSync(ipc, ref value, timeout);
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public bool Subscribe(ClientIPC ipc, IPropListened<_Property, _ValueType> listener)
            {
                return m_FuncClientBufferR.Subscribe(ipc, listener);
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Unsubscribe(ClientIPC ipc)
            {
                m_FuncClientBufferR.Unsubscribe(ipc);
            }

            /// <summary>
            /// Writes into the client's own buffer block. The service is not involved.
            /// </summary>
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void UpdateBuffer(in _ValueType value)
            {
                m_FuncClientBufferR.UpdateBuffer(value);
            }
        }

        /// <summary>
        /// HIDV2OperatorDevInfoRN
        /// HIDV2OperatorDevInfoRN<HIDV2_FIRMWARE_VERSION, HIDV2FirmwareVersionProp>
        /// </summary>
        public class BaseService
        {
            readonly FuncClientC<_Property>.Service m_FuncClientC;
            /// <summary>
            /// Issues device reads for FeatureID. It is the target of the IPC command binding.
            /// </summary>
            readonly FuncHIDV2GetDevInfo<_Property>.Service m_FuncHIDV2GetDevInfo;
            /// <summary>
            /// Receives device input for the same FeatureID and passes each value on to the buffer
            /// block's Set.
            /// </summary>
            readonly FuncHIDV2InputDevInfo<_ValueType, _Property>.Service m_FuncHIDV2InputDevInfo;
            readonly FuncClientBufferRUnmanaged<_ValueType, _Property>.Service m_FuncClientBufferR;

            /// <summary>
            /// FeatureID sits second in this parameter list, whereas the read-write template takes
            /// it last.
            /// </summary>
            protected BaseService(
                ushort CommandMsgID,

                ushort FeatureID,//Command + Get + Notify

                ushort GetMsgID,

                ushort GetRespMsgID,

                ushort SubscribeMsgID,
                ushort UnsubscribeMsgID,

                ushort NotifyMsgID
                )
            {
                m_FuncClientC = new(CommandMsgID);
                // Both device blocks get the same FeatureID, so the read request and the input it
                // produces refer to the same feature.
                m_FuncHIDV2GetDevInfo = new(FeatureID);
                m_FuncHIDV2InputDevInfo = new(FeatureID);
                m_FuncClientBufferR = new(GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID);

                // A client Execute becomes a device read without any extra method on this class.
                m_FuncClientC.BindExecute(m_FuncHIDV2GetDevInfo.Execute);
                // Device input flows into the buffer block, which is shared with the get and
                // notify message IDs.
                m_FuncHIDV2InputDevInfo.BindSet(m_FuncClientBufferR.Set);
            }

            /// <summary>
            /// Releases the two bindings from the constructor, in the same order they were made.
            /// </summary>
            ~BaseService()
            {
                m_FuncClientC.UnbindExecute();
                m_FuncHIDV2InputDevInfo.UnbindSet();
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Refresh()
            {
                m_FuncClientC.Refresh();
            }

            /// <summary>
            /// Both listener delegates are optional and may be left null. pInputListener goes to
            /// the device-input block, while pListener and defaultValue go to the buffer block.
            /// </summary>
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Register(
                ServiceIPC ipc,
                HIDV2Device device,

                SetResp<_ValueType> pInputListener = null,
                SetResp<_ValueType> pListener = null,
                in _ValueType defaultValue = default
                )
            {
                m_FuncClientC.Register(ipc);
                m_FuncHIDV2GetDevInfo.Register(device);
                m_FuncHIDV2InputDevInfo.Register(device, pInputListener);
                // defaultValue is passed with in, so the caller's struct is not copied at this
                // call.
                m_FuncClientBufferR.Register(ipc, pListener, in defaultValue);
            }

            /// <summary>
            /// Follows the Register order. The read block unregisters without the device, while the
            /// input block needs it.
            /// </summary>
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Unregister(ServiceIPC ipc, HIDV2Device device)
            {
                m_FuncClientC.Unregister(ipc);
                m_FuncHIDV2GetDevInfo.Unregister();
                m_FuncHIDV2InputDevInfo.Unregister(device);
                m_FuncClientBufferR.Unregister(ipc);
            }

            /// <summary>
            /// Switches only the device read block. Input from the device is not gated here.
            /// </summary>
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Enable()
            {
                m_FuncHIDV2GetDevInfo.Enable();
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Disable()
            {
                m_FuncHIDV2GetDevInfo.Disable();
            }

            /// <summary>
            /// Service-side view of the same buffer that clients get and subscribe to.
            /// </summary>
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public _ValueType Get()
            {
                return m_FuncClientBufferR.Get();
            }

            /// <summary>
            /// Lets service code write the buffer directly, without going through the device input
            /// path.
            /// </summary>
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void UpdateBuffer(in _ValueType value)
            {
                m_FuncClientBufferR.UpdateBuffer(value);
            }
        }
    }

    /// <summary>
    /// create new type
    /// </summary>
    public class HIDV2OperatorDevInfoRWN<_ValueType, _Property> where _ValueType : unmanaged
    {
        /// <summary>
        /// HIDV2AutoOffProp : HIDV2OperatorDevInfoRWN<HIDV2_AUTO_OFF, HIDV2AutoOffProp>
        /// </summary>
        public class BaseClient
        {
            readonly FuncClientC<_Property>.Client m_FuncClientC;
            /// <summary>
            /// Write block keyed by SetMsgID. The service binds its set handler to FuncClientWSet.
            /// </summary>
            readonly FuncClientWUnmanaged<_ValueType, _Property>.Client m_FuncClientW;
            readonly FuncClientBufferRUnmanaged<_ValueType, _Property>.Client m_FuncClientBufferR;

            protected BaseClient(
                ushort CommandMsgID,

                ushort SetMsgID,

                ushort GetMsgID,

                ushort GetRespMsgID,

                ushort SubscribeMsgID,
                ushort UnsubscribeMsgID,

                ushort NotifyMsgID
                )
            {
                m_FuncClientC = new(CommandMsgID);
                m_FuncClientW = new(SetMsgID);
                m_FuncClientBufferR = new(GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID);
            }

            ~BaseClient() { }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Execute(ClientIPC ipc)
            {
                m_FuncClientC.Execute(ipc);
            }

            /// <summary>
            /// Passes the value to the write block. Get reads the buffer block, which the service
            /// fills separately.
            /// </summary>
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Set(ClientIPC ipc, in _ValueType value)
            {
                m_FuncClientW.Set(ipc, value);
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public _ValueType Get()
            {
                return m_FuncClientBufferR.Get();
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public bool GetSync(ClientIPC ipc, ref _ValueType value, uint timeout)
            {
                return m_FuncClientBufferR.GetSync(ipc, ref value, timeout);
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public bool Subscribe(ClientIPC ipc, IPropListened<_Property, _ValueType> listener)
            {
                return m_FuncClientBufferR.Subscribe(ipc, listener);
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Unsubscribe(ClientIPC ipc)
            {
                m_FuncClientBufferR.Unsubscribe(ipc);
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void UpdateBuffer(in _ValueType value)
            {
                m_FuncClientBufferR.UpdateBuffer(value);
            }
        }

        /// <summary>
        /// HIDV2OperatorDevInfoRWN<HIDV2_AUTO_OFF, HIDV2AutoOffProp>
        /// </summary>
        public class BaseService
        {
            readonly FuncClientC<_Property>.Service m_FuncClientC;
            /// <summary>
            /// Service side of the client write. Its set handler is FuncClientWSet.
            /// </summary>
            readonly FuncClientWUnmanaged<_ValueType, _Property>.Service m_FuncClientW;
            readonly FuncClientBufferRUnmanaged<_ValueType, _Property>.Service m_FuncClientBufferR;

            /// <summary>
            /// Writes values to the device for FeatureID.
            /// </summary>
            readonly FuncHIDV2SetDevInfo<_ValueType, _Property>.Service m_FuncHIDV2SetDevInfo;
            readonly FuncHIDV2GetDevInfo<_Property>.Service m_FuncHIDV2GetDevInfo;
            readonly FuncHIDV2InputDevInfo<_ValueType, _Property>.Service m_FuncHIDV2InputDevInfo;

            /// <summary>
            /// Service-originated changes. Its set handler is FuncServiceNSet.
            /// </summary>
            readonly FuncServiceN<_ValueType, _Property>.Service m_FuncServiceN;
            /// <summary>
            /// Holds the IPropListened given to Register. It is told about client writes only.
            /// </summary>
            readonly FuncLocalListenedW<_ValueType, _Property>.Listener m_FuncLocalListenedW;

            /// <summary>
            /// FeatureID is last here and is shared by all three device blocks.
            /// </summary>
            protected BaseService(
                ushort CommandMsgID,

                ushort SetMsgID,

                ushort GetMsgID,

                ushort GetRespMsgID,

                ushort SubscribeMsgID,
                ushort UnsubscribeMsgID,

                ushort NotifyMsgID,

                ushort FeatureID//Command + Get + Notify
                )
            {
                m_FuncClientC = new(CommandMsgID);
                m_FuncClientW = new(SetMsgID);
                m_FuncClientBufferR = new(GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID);
                
                m_FuncHIDV2SetDevInfo = new(FeatureID);
                m_FuncHIDV2GetDevInfo = new(FeatureID);
                m_FuncHIDV2InputDevInfo = new(FeatureID);

                m_FuncServiceN = new();
                m_FuncLocalListenedW = new();

                // Routes every client write through FuncClientWSet.
                m_FuncClientW.BindSet(FuncClientWSet);
                // Device input refreshes the buffer that clients get or subscribe to.
                m_FuncHIDV2InputDevInfo.BindSet(m_FuncClientBufferR.Set);
                // Routes service-side notifications through FuncServiceNSet.
                m_FuncServiceN.BindSet(FuncServiceNSet);
                // As in the read-only template, a client Execute triggers a device read.
                m_FuncClientC.BindExecute(m_FuncHIDV2GetDevInfo.Execute);
            }

            /// <summary>
            /// Removes all four bindings made in the constructor.
            /// </summary>
            ~BaseService()
            {
                m_FuncClientW.UnbindSet();
                m_FuncHIDV2InputDevInfo.UnbindSet();
                m_FuncServiceN.UnbindSet();
                m_FuncClientC.UnbindExecute();
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Refresh()
            {
                m_FuncClientC.Refresh();
            }

            /// <summary>
            /// listener is required, unlike the read-only template, and the optional parameters
            /// come in a different order: pListener, defaultValue, pInputListener.
            /// </summary>
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Register(
                ServiceIPC ipc,
                HIDV2Device device,
                IPropListened<_Property, _ValueType> listener,

                SetResp<_ValueType> pListener = null,
                in _ValueType defaultValue = default,
                SetResp<_ValueType> pInputListener = null
                )
            {
                m_FuncClientC.Register(ipc);
                m_FuncClientW.Register(ipc);
                m_FuncClientBufferR.Register(ipc, pListener, in defaultValue);
                
                m_FuncHIDV2SetDevInfo.Register(device);
                m_FuncHIDV2GetDevInfo.Register(device);
                m_FuncHIDV2InputDevInfo.Register(device, pInputListener);

                // The local listener is registered last; FuncClientWSet calls it.
                m_FuncLocalListenedW.Register(listener);
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Unregister(ServiceIPC ipc, HIDV2Device device)
            {
                m_FuncClientC.Unregister(ipc);
                m_FuncClientW.Unregister(ipc);
                m_FuncClientBufferR.Unregister(ipc);

                m_FuncHIDV2SetDevInfo.Unregister();
                m_FuncHIDV2GetDevInfo.Unregister();
                m_FuncHIDV2InputDevInfo.Unregister(device);

                // The local listener is unregistered last, matching Register.
                m_FuncLocalListenedW.Unregister();
            }

            /// <summary>
            /// Hands the value to the service half of the write block, the same object whose set
            /// handler is FuncClientWSet.
            /// </summary>
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Set(in _ValueType value)
            {
                m_FuncClientW.Set(value);
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public _ValueType Get()
            {
                return m_FuncClientBufferR.Get();
            }
            
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void UpdateBuffer(in _ValueType value)
            {
                m_FuncClientBufferR.UpdateBuffer(value);
            }

            /// <summary>
            /// Enables both the device write and the device read blocks. Input handling is not
            /// switched.
            /// </summary>
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Enable()
            {
                m_FuncHIDV2SetDevInfo.Enable();
                m_FuncHIDV2GetDevInfo.Enable();
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Disable()
            {
                m_FuncHIDV2SetDevInfo.Disable();
                m_FuncHIDV2GetDevInfo.Disable();
            }

            /// <summary>
            /// Passes the value to the notify block, whose set handler is FuncServiceNSet.
            /// </summary>
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Notify(in _ValueType value)
            {
                m_FuncServiceN.Notify(value);
            }

            /// <summary>
            /// Handles a client write: the device is written first, then the local listener is
            /// told. The buffer is not touched here, so clients see the change only once it arrives
            /// through the input or notify paths.
            /// </summary>
            protected void FuncClientWSet(in _ValueType value)
            {
                m_FuncHIDV2SetDevInfo.Set(value);
                m_FuncLocalListenedW.Set(value);

            }

            /// <summary>
            /// Handles a service change: the device is written and the buffer is set, but the local
            /// listener is not called. This differs from FuncClientWSet, which calls the listener
            /// but leaves the buffer alone.
            /// </summary>
            protected void FuncServiceNSet(in _ValueType value)
            {
                m_FuncHIDV2SetDevInfo.Set(value);
                m_FuncClientBufferR.Set(value);
            }
        }
    }

    /// <summary>
    /// create new type
    /// </summary>
    public class HIDV2OperatorMicNotificationRN<_ValueType, _Property> where _ValueType : unmanaged
    {
        //client get
        //service notify
        /// <summary>
        /// HIDV2MicRealTimeVoiceGainProp : HIDV2OperatorMicNotificationRN<byte, HIDV2MicRealTimeVoiceGainProp>
        /// HIDV2MicSignalStrengthProp : HIDV2OperatorMicNotificationRN<byte, HIDV2MicSignalStrengthProp>
        /// HIDV2MicAvailabilityProp : HIDV2OperatorMicNotificationRN<byte, HIDV2MicAvailabilityProp>
        /// </summary>
        public class BaseClient
        {
            /// <summary>
            /// Same client layout as the read-only device-info template.
            /// </summary>
            readonly FuncClientC<_Property>.Client m_FuncClientC;
            /// <summary>
            /// Buffer block keyed by the get, get-response, subscribe, unsubscribe and notify IDs,
            /// in that order.
            /// </summary>
            readonly FuncClientBufferRUnmanaged<_ValueType, _Property>.Client m_FuncClientBufferR;

            protected BaseClient(
                ushort CommandMsgID,

                ushort GetMsgID,

                ushort GetRespMsgID,

                ushort SubscribeMsgID,
                ushort UnsubscribeMsgID,

                ushort NotifyMsgID
                )
            {
                m_FuncClientC = new(CommandMsgID);
                m_FuncClientBufferR = new(GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID);
            }

            ~BaseClient() { }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Execute(ClientIPC ipc)
            {
                m_FuncClientC.Execute(ipc);
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public _ValueType Get()
            {
                return m_FuncClientBufferR.Get();
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public bool GetSync(ClientIPC ipc, ref _ValueType value, uint timeout)
            {
                return m_FuncClientBufferR.GetSync(ipc, ref value, timeout);
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public bool Subscribe(ClientIPC ipc, IPropListened<_Property, _ValueType> listener)
            {
                return m_FuncClientBufferR.Subscribe(ipc, listener);
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Unsubscribe(ClientIPC ipc)
            {
                m_FuncClientBufferR.Unsubscribe(ipc);
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void UpdateBuffer(in _ValueType value)
            {
                m_FuncClientBufferR.UpdateBuffer(value);
            }
        }

        /// <summary>
        /// HIDV2OperatorMicNotificationRN<byte, HIDV2MicRealTimeVoiceGainProp>
        /// HIDV2OperatorMicNotificationRN<byte, HIDV2MicSignalStrengthProp>
        /// HIDV2OperatorMicNotificationRN<byte, HIDV2MicAvailabilityProp>
        /// </summary>
        public class BaseService
        {
            readonly FuncClientC<_Property>.Service m_FuncClientC;
            readonly FuncClientBufferRUnmanaged<_ValueType, _Property>.Service m_FuncClientBufferR;
            /// <summary>
            /// Issues mic-notification reads for FeatureID. It is bound as the target of the
            /// command block.
            /// </summary>
            readonly FuncHIDV2GetMicNotification<_Property>.Service m_FuncHIDV2GetMicNotification;
            /// <summary>
            /// Delivers mic-notification input for FeatureID into the buffer block's Set.
            /// </summary>
            readonly FuncHIDV2InputMicNotification<_ValueType, _Property>.Service m_FuncHIDV2InputMicNotification;

            /// <summary>
            /// FeatureID is a byte here, whereas the device-info templates take a ushort.
            /// </summary>
            protected BaseService(
                ushort CommandMsgID,

                ushort GetMsgID,

                ushort GetRespMsgID,

                ushort SubscribeMsgID,
                ushort UnsubscribeMsgID,

                ushort NotifyMsgID,

                byte FeatureID//Command + Get + Notify
                )
            {
                m_FuncClientC = new(CommandMsgID);
                m_FuncClientBufferR = new(GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID);
                m_FuncHIDV2GetMicNotification = new(FeatureID);
                m_FuncHIDV2InputMicNotification = new(FeatureID);
                // Input is bound before the command, so the buffer is already the input target
                // when a read can be triggered.
                m_FuncHIDV2InputMicNotification.BindSet(m_FuncClientBufferR.Set);
                m_FuncClientC.BindExecute(m_FuncHIDV2GetMicNotification.Execute);
            }
            
            /// <summary>
            /// Releases the input binding and then the command binding.
            /// </summary>
            ~BaseService()
            {
                m_FuncHIDV2InputMicNotification.UnbindSet();
                m_FuncClientC.UnbindExecute();
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Refresh()
            {
                m_FuncClientC.Refresh();
            }

            /// <summary>
            /// The same pListener is given to both the buffer block and the input block, so one
            /// delegate serves both roles.
            /// </summary>
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Register(
                ServiceIPC ipc,
                HIDV2Device device,

                SetResp<_ValueType> pListener = null,
                in _ValueType defaultValue = default
                )
            {
                m_FuncClientC.Register(ipc);
                m_FuncClientBufferR.Register(ipc, pListener, in defaultValue);
                m_FuncHIDV2GetMicNotification.Register(device);
                m_FuncHIDV2InputMicNotification.Register(device, pListener);
            }

            /// <summary>
            /// Uses the same order as Register. The get block unregisters without the device.
            /// </summary>
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Unregister(ServiceIPC ipc, HIDV2Device device)
            {
                m_FuncClientC.Unregister(ipc);
                m_FuncClientBufferR.Unregister(ipc);
                m_FuncHIDV2GetMicNotification.Unregister();
                m_FuncHIDV2InputMicNotification.Unregister(device);
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public _ValueType Get()
            {
                return m_FuncClientBufferR.Get();
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void UpdateBuffer(in _ValueType value)
            {
                m_FuncClientBufferR.UpdateBuffer(value);
            }

            /// <summary>
            /// Gates only the mic read block.
            /// </summary>
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Enable()
            {
                m_FuncHIDV2GetMicNotification.Enable();
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Disable()
            {
                m_FuncHIDV2GetMicNotification.Disable();
            }
        }
    }

    /// <summary>
    /// Voice-gain property carrying a byte value, with IDs 12289–12294.
    /// </summary>
    public class HIDV2MicRealTimeVoiceGainProp
        : HIDV2OperatorMicNotificationRN<byte, HIDV2MicRealTimeVoiceGainProp>
    {
        /// <summary>
        /// The constants are numbered Command, Get, Notify, GetResp, Subscribe, Unsubscribe, but
        /// the constructors take them as Command, Get, GetResp, Subscribe, Unsubscribe, Notify.
        /// </summary>
        protected new const ushort CommandMsgID = 12289;
        protected new const ushort GetMsgID = 12290;
        protected new const ushort NotifyMsgID = 12291;
        protected new const ushort GetRespMsgID = 12292;
        protected new const ushort SubscribeMsgID = 12293;
        protected new const ushort UnsubscribeMsgID = 12294;

        public class Client : BaseClient
        {
            /// <summary>
            /// The base receives 12289, 12290, 12292, 12293, 12294, 12291, in that order.
            /// </summary>
            public Client()
                : base(
                    CommandMsgID,
                    GetMsgID,
                    GetRespMsgID,
                    SubscribeMsgID,
                    UnsubscribeMsgID,
                    NotifyMsgID
                )
            {

            }
        }

        public class Service : BaseService
        {
            /// <summary>
            /// The trailing 2 is the byte FeatureID given to the mic get and input blocks.
            /// </summary>
            public Service()
                : base(
                    CommandMsgID,
                    GetMsgID,
                    GetRespMsgID,
                    SubscribeMsgID,
                    UnsubscribeMsgID,
                    NotifyMsgID,
                    2
                )
            {

            }
        }
    }

    /// <summary>
    /// Signal-strength property carrying a byte value, with IDs 12295–12300.
    /// </summary>
    public class HIDV2MicSignalStrengthProp
        : HIDV2OperatorMicNotificationRN<byte, HIDV2MicSignalStrengthProp>
    {
        protected new const ushort CommandMsgID = 12295;
        protected new const ushort GetMsgID = 12296;
        protected new const ushort NotifyMsgID = 12297;
        protected new const ushort GetRespMsgID = 12298;
        protected new const ushort SubscribeMsgID = 12299;
        protected new const ushort UnsubscribeMsgID = 12300;

        public class Client : BaseClient
        {
            public Client()
                : base(CommandMsgID, GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID)
            {
            }
        }
        public class Service : BaseService
        {
            /// <summary>
            /// The trailing 1 is the FeatureID. The other arguments follow the same positional
            /// order as the voice-gain service.
            /// </summary>
            public Service()
                : base(CommandMsgID, GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID, 1)
            {
            }
        }
    }

    /// <summary>
    /// Availability property carrying a byte value, with IDs 12301–12306.
    /// </summary>
    public class HIDV2MicAvailabilityProp
        : HIDV2OperatorMicNotificationRN<byte, HIDV2MicAvailabilityProp>
    {
        protected new const ushort CommandMsgID = 12301;
        protected new const ushort GetMsgID = 12302;
        protected new const ushort NotifyMsgID = 12303;
        protected new const ushort GetRespMsgID = 12304;
        protected new const ushort SubscribeMsgID = 12305;
        protected new const ushort UnsubscribeMsgID = 12306;

        public class Client : BaseClient
        {
            public Client()
                : base(CommandMsgID, GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID)
            {
            }
        }
        public class Service : BaseService
        {
            /// <summary>
            /// The trailing 5 is the FeatureID for this property.
            /// </summary>
            public Service()
                : base(CommandMsgID, GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID, 5)
            {
            }
        }
    }

    /// <summary>
    /// Firmware-version property built on the read-notify device-info template, with IDs
    /// 12307–12312.
    /// </summary>
    public class HIDV2FirmwareVersionProp
        : HIDV2OperatorDevInfoRN<HIDV2_FIRMWARE_VERSION, HIDV2FirmwareVersionProp>
    {
        protected new const ushort CommandMsgID = 12307;
        protected new const ushort GetMsgID = 12308;
        protected new const ushort NotifyMsgID = 12309;
        protected new const ushort GetRespMsgID = 12310;
        protected new const ushort SubscribeMsgID = 12311;
        protected new const ushort UnsubscribeMsgID = 12312;

        public class Client : BaseClient
        {
            /// <summary>
            /// The base receives 12307, 12308, 12310, 12311, 12312, 12309.
            /// </summary>
            public Client()
                : base(CommandMsgID, GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID)
            {
            }
        }
        public class Service : BaseService
        {
            /// <summary>
            /// 0x0500 is the FeatureID, placed second because the read-only service takes FeatureID
            /// straight after CommandMsgID.
            /// </summary>
            public Service()
                : base(CommandMsgID, 0x0500, GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID)
            {
            }
        }
    }

    /// <summary>
    /// Auto-off property built on the read-write-notify template, with IDs 12313–12319, including a
    /// SetMsgID.
    /// </summary>
    public class HIDV2AutoOffProp
        : HIDV2OperatorDevInfoRWN<HIDV2_AUTO_OFF, HIDV2AutoOffProp>
    {
        protected new const ushort CommandMsgID = 12313;
        protected new const ushort SetMsgID = 12314;
        protected new const ushort GetMsgID = 12315;
        protected new const ushort NotifyMsgID = 12316;
        protected new const ushort GetRespMsgID = 12317;
        protected new const ushort SubscribeMsgID = 12318;
        protected new const ushort UnsubscribeMsgID = 12319;

        public class Client : BaseClient
        {
            /// <summary>
            /// The base receives 12313, 12314, 12315, 12317, 12318, 12319, 12316; SetMsgID comes
            /// right after CommandMsgID.
            /// </summary>
            public Client()
                : base(CommandMsgID, SetMsgID, GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID)
            {
            }
        }
        public class Service : BaseService
        {
            /// <summary>
            /// 0x0B00 is the FeatureID, placed last as the read-write service constructor requires.
            /// </summary>
            public Service()
                : base(CommandMsgID, SetMsgID, GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID, 0x0B00)
            {
            }
        }
    }
}
