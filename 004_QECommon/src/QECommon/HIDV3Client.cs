/*
 * Connects HID V3 device functions to their consumers, either through client/service IPC objects
 * or through in-process listeners. The input wrappers build a device-side input service and a
 * listener service. Their constructor binds the input service's Set callback to the listener's
 * Set, so values given to that callback reach IPC subscribers or a local listener. The command
 * wrappers bind the other way: an execute request arriving over IPC, or a local Execute call, is
 * forwarded to the device command service's Execute. Register and Unregister call both inner
 * objects, and each service finalizer removes the binding its constructor made.
 */
using System.Runtime.CompilerServices;

namespace QECommon
{
    /// <summary>
    /// The outer generic class only scopes the nested client and service. It constrains _ValueType
    /// to struct and picks the Managed inner function types, which is all that sets it apart from
    /// HIDV3InputUnmanaged.
    /// </summary>
    public class HIDV3InputManaged<_ValueType, _Property>
        where _ValueType: struct
    {
        public class BaseClient
        {
            /// <summary>
            /// The client side keeps only the listened-client object, built from the same three
            /// message IDs the matching service uses. Subscribe and Unsubscribe go straight to it.
            /// </summary>
            readonly FuncClientListenedManaged<_ValueType, _Property>.Client m_FuncClientListened;
            protected BaseClient(ushort SubscribeMsgID, ushort UnsubscribeMsgID, ushort NotifyMsgID)
            {
                m_FuncClientListened = new FuncClientListenedManaged<_ValueType, _Property>.Client(
                    SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID);
            }

            /// <summary>
            /// The client constructor binds no callback, so there is nothing for this finalizer to
            /// undo, unlike BaseService's.
            /// </summary>
            ~BaseClient()
            {
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public bool Subscribe(ClientIPC ipc, IPropListened<_Property, _ValueType> listener)
            {
                return m_FuncClientListened.Subscribe(ipc, listener);
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Unsubscribe(ClientIPC ipc)
            {
                m_FuncClientListened.Unsubscribe(ipc);
            }
        }

        public class BaseService
        {
            /// <summary>
            /// Device-facing input service built from CommandID; its Set callback is pointed at
            /// m_FuncClientListened in the constructor.
            /// </summary>
            readonly FuncHIDV3InputManaged<_ValueType, _Property>.Service m_FuncHIDV3Input;
            /// <summary>
            /// IPC-facing service built from the subscribe, unsubscribe and notify message IDs; its
            /// Set is what the device side calls.
            /// </summary>
            readonly FuncClientListenedManaged<_ValueType, _Property>.Service m_FuncClientListened;

            protected BaseService(ushort CommandID, ushort SubscribeMsgID, ushort UnsubscribeMsgID, ushort NotifyMsgID)
            {
                m_FuncHIDV3Input = new FuncHIDV3InputManaged<_ValueType, _Property>.Service(CommandID);

                m_FuncClientListened = new FuncClientListenedManaged<_ValueType, _Property>.Service(
                    SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID);

                // Links device input to IPC subscribers. If this binding is not made, nothing here
                // passes values from the input service on to the listened service.
                m_FuncHIDV3Input.BindSet(new SetResp<_ValueType>(m_FuncClientListened.Set));
            }

            ~BaseService()
            {
                // Removes the delegate bound in the constructor. Because this runs only when the
                // object is finalized, the binding stays live until garbage collection.
                m_FuncHIDV3Input.UnbindSet();
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Register(HIDV3Device device, ServiceIPC ipc, SetResp<_ValueType>? pResp = null,
                ushort identifier = HIDV3Device.DIRECT, uint logInterval = 0)
            {
                // The device is registered before the IPC channel, and Unregister keeps the same
                // order.
                m_FuncHIDV3Input.Register(device, pResp, identifier, logInterval);
                m_FuncClientListened.Register(ipc);
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Unregister(HIDV3Device device, ServiceIPC ipc)
            {
                m_FuncHIDV3Input.Unregister(device);
                m_FuncClientListened.Unregister(ipc);
            }
        }
    }

    /// <summary>
    /// Same structure as HIDV3InputManaged, except _ValueType must be unmanaged and the Unmanaged
    /// inner function types are used.
    /// </summary>
    public class HIDV3InputUnmanaged<_ValueType, _Property>
        where _ValueType : unmanaged
    {
        public class BaseClient
        {
            readonly FuncClientListenedUnmanaged<_ValueType, _Property>.Client m_FuncClientListened;
            protected BaseClient(ushort SubscribeMsgID, ushort UnsubscribeMsgID, ushort NotifyMsgID)
            {
                m_FuncClientListened = new FuncClientListenedUnmanaged<_ValueType, _Property>.Client(
                    SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID);
            }

            ~BaseClient()
            {
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public bool Subscribe(ClientIPC ipc, IPropListened<_Property, _ValueType> listener)
            {
                return m_FuncClientListened.Subscribe(ipc, listener);
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Unsubscribe(ClientIPC ipc)
            {
                m_FuncClientListened.Unsubscribe(ipc);
            }
        }

        public class BaseService
        {
            readonly FuncHIDV3InputUnmanaged<_ValueType, _Property>.Service m_FuncHIDV3Input;
            readonly FuncClientListenedUnmanaged<_ValueType, _Property>.Service m_FuncClientListened;

            protected BaseService(ushort CommandID, ushort SubscribeMsgID, ushort UnsubscribeMsgID, ushort NotifyMsgID)
            {
                m_FuncHIDV3Input = new FuncHIDV3InputUnmanaged<_ValueType, _Property>.Service(CommandID);

                m_FuncClientListened = new FuncClientListenedUnmanaged<_ValueType, _Property>.Service(
                    SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID);

                // Same binding as in the managed service: the device input's Set goes to the IPC
                // listened service's Set.
                m_FuncHIDV3Input.BindSet(new SetResp<_ValueType>(m_FuncClientListened.Set));
            }

            ~BaseService()
            {
                m_FuncHIDV3Input.UnbindSet();
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Register(HIDV3Device device, ServiceIPC ipc, SetResp<_ValueType>? pResp = null,
                ushort identifier = HIDV3Device.DIRECT, uint logInterval = 0)
            {
                m_FuncHIDV3Input.Register(device, pResp, identifier, logInterval);
                m_FuncClientListened.Register(ipc);
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Unregister(HIDV3Device device, ServiceIPC ipc)
            {
                m_FuncHIDV3Input.Unregister(device);
                m_FuncClientListened.Unregister(ipc);
            }
        }
    }

    /// <summary>
    /// A variant with no IPC: device input values go to a single in-process listener object instead
    /// of subscribed clients.
    /// </summary>
    public class HIDV3InputLocalListenedManaged<_ValueType, _Property>
        where _ValueType : struct
    {
        public class BaseService
        {
            readonly FuncHIDV3InputManaged<_ValueType, _Property>.Service m_FuncHIDV3Input;
            /// <summary>
            /// Holds the in-process listener; Register hands it the IPropListened target, and
            /// Unregister takes no argument.
            /// </summary>
            readonly FuncLocalListenedW<_ValueType, _Property>.Listener m_FuncLocalListenedW;

            protected BaseService(ushort CommandID)
            {
                m_FuncHIDV3Input = new FuncHIDV3InputManaged<_ValueType, _Property>.Service(CommandID);
                m_FuncLocalListenedW = new FuncLocalListenedW<_ValueType, _Property>.Listener();
                // Binds device input to the local listener's Set, so values given to that callback
                // reach the listener registered in Register.
                m_FuncHIDV3Input.BindSet(new SetResp<_ValueType>(m_FuncLocalListenedW.Set));
            }

            ~BaseService()
            {
                m_FuncHIDV3Input.UnbindSet();
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Register(HIDV3Device device, IPropListened<_Property, _ValueType> listener, SetResp<_ValueType>? pResp = null,
                ushort identifier = HIDV3Device.DIRECT, uint logInterval = 0)
            {
                m_FuncHIDV3Input.Register(device, pResp, identifier, logInterval);
                // Runs after the device registration; the listener passed here is the one that
                // receives values routed by the binding made in the constructor.
                m_FuncLocalListenedW.Register(listener);
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Unregister(HIDV3Device device)
            {
                m_FuncHIDV3Input.Unregister(device);
                m_FuncLocalListenedW.Unregister();
            }
        }
    }

    /// <summary>
    /// Unmanaged counterpart of HIDV3InputLocalListenedManaged. Its listener type is the same
    /// FuncLocalListenedW, and only the input service type changes.
    /// </summary>
    public class HIDV3InputLocalListenedUnmanaged<_ValueType, _Property>
        where _ValueType : unmanaged
    {
        public class BaseService
        {
            readonly FuncHIDV3InputUnmanaged<_ValueType, _Property>.Service m_FuncHIDV3Input;
            readonly FuncLocalListenedW<_ValueType, _Property>.Listener m_FuncLocalListenedW;

            protected BaseService(ushort CommandID)
            {
                m_FuncHIDV3Input = new FuncHIDV3InputUnmanaged<_ValueType, _Property>.Service(CommandID);
                m_FuncLocalListenedW = new FuncLocalListenedW<_ValueType, _Property>.Listener();
                m_FuncHIDV3Input.BindSet(new SetResp<_ValueType>(m_FuncLocalListenedW.Set));
            }

            ~BaseService()
            {
                m_FuncHIDV3Input.UnbindSet();
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Register(HIDV3Device device, IPropListened<_Property, _ValueType> listener, SetResp<_ValueType>? pResp = null,
                ushort identifier = HIDV3Device.DIRECT, uint logInterval = 0)
            {
                m_FuncHIDV3Input.Register(device, pResp, identifier, logInterval);
                m_FuncLocalListenedW.Register(listener);
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Unregister(HIDV3Device device)
            {
                m_FuncHIDV3Input.Unregister(device);
                m_FuncLocalListenedW.Unregister();
            }
        }
    }

    /// <summary>
    /// Command wrappers run opposite to the input ones: the client asks, and the service forwards
    /// the request to the device command.
    /// </summary>
    public class HIDV3Command<_Property>
    {

        public class BaseClient
        {
            /// <summary>
            /// The client sends execute requests under CommandMsgID; it holds no device state.
            /// </summary>
            readonly FuncClientC<_Property>.Client m_FuncClientC;
            protected BaseClient(ushort CommandMsgID)
            {
                m_FuncClientC = new FuncClientC<_Property>.Client(CommandMsgID);
            }

            ~BaseClient()
            {
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Execute(ClientIPC ipc)
            {
                m_FuncClientC.Execute(ipc);
            }
        }

        public class BaseService
        {
            readonly FuncClientC<_Property>.Service m_FuncClientC;
            readonly FuncHIDV3Command<_Property>.Service m_FuncHIDV3Command;

            protected BaseService(ushort CommandMsgID, ushort CommandID)
            {
                m_FuncClientC = new FuncClientC<_Property>.Service(CommandMsgID);
                m_FuncHIDV3Command = new FuncHIDV3Command<_Property>.Service(CommandID);

                // Each execute request received over IPC calls m_FuncHIDV3Command.Execute through
                // this binding.
                m_FuncClientC.BindExecute(new ExecuteResp(m_FuncHIDV3Command.Execute));
            }

            ~BaseService()
            {
                // Removes the execute binding set in the constructor.
                m_FuncClientC.UnbindExecute();
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Refresh()
            {
                // Refresh reaches only the IPC-side object, not the device command.
                m_FuncClientC.Refresh();
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Register(ServiceIPC ipc, HIDV3Device device, ushort identifier = HIDV3Device.DIRECT, uint logInterval = 0)
            {
                // Here the IPC channel is registered before the device, the reverse of the input
                // wrappers' order. The device command's Unregister takes no device.
                m_FuncClientC.Register(ipc);
                m_FuncHIDV3Command.Register(device, identifier, logInterval);
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Unregister(ServiceIPC ipc)
            {
                m_FuncClientC.Unregister(ipc);
                m_FuncHIDV3Command.Unregister();
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Enable()
            {
                // Enable and Disable affect only the device command, not the IPC side.
                m_FuncHIDV3Command.Enable();
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Disable()
            {
                m_FuncHIDV3Command.Disable();
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void SubscribeResponse(ExecuteResp<byte>? pResp = null)
            {
                // Passes an optional byte-typed execute response callback, null by default, to the
                // device command.
                m_FuncHIDV3Command.SubscribeResponse(pResp);
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void UnsubscribeResponse()
            {
                m_FuncHIDV3Command.UnsubscribeResponse();
            }
        }
    }

    /// <summary>
    /// Local variant of HIDV3Command: an in-process Execute call takes the place of the IPC client.
    /// </summary>
    public class HIDV3CommandLocal<_Property>
    {
        public class BaseService
        {
            readonly FuncLocalC<_Property>.Local m_FuncLocalC;
            readonly FuncHIDV3Command<_Property>.Service m_FuncHIDV3Command;

            protected BaseService(ushort CommandID)
            {
                m_FuncLocalC = new FuncLocalC<_Property>.Local();
                m_FuncHIDV3Command = new FuncHIDV3Command<_Property>.Service(CommandID);

                // Makes Execute below call the device command's Execute through the local object.
                m_FuncLocalC.BindExecute(new ExecuteResp(m_FuncHIDV3Command.Execute));
            }

            ~BaseService()
            {
                m_FuncLocalC.UnbindExecute();
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Execute()
            {
                // Triggers the bound delegate, which runs m_FuncHIDV3Command.Execute.
                m_FuncLocalC.Execute();
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Enable()
            {
                m_FuncHIDV3Command.Enable();
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Disable()
            {
                m_FuncHIDV3Command.Disable();
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Register(HIDV3Device device, ushort identifier = HIDV3Device.DIRECT, uint logInterval = 0)
            {
                m_FuncHIDV3Command.Register(device, identifier, logInterval);
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Unregister()
            {
                m_FuncHIDV3Command.Unregister();
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void SubscribeResponse(ExecuteResp<byte>? pResp = null)
            {
                m_FuncHIDV3Command.SubscribeResponse(pResp);
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void UnsubscribeResponse()
            {
                m_FuncHIDV3Command.UnsubscribeResponse();
            }
        }
    }


    /// <summary>
    /// Follows the HIDV3Command pattern, but its device side is a device-info command built from
    /// both a CommandID and a FeatureID.
    /// </summary>
    public class HIDV3DevInfoC<_Property>
    {

        public class BaseClient
        {
            readonly FuncClientC<_Property>.Client m_FuncClientC;
            protected BaseClient(ushort CommandMsgID)
            {
                m_FuncClientC = new FuncClientC<_Property>.Client(CommandMsgID);
            }

            ~BaseClient()
            {
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Execute(ClientIPC ipc)
            {
                m_FuncClientC.Execute(ipc);
            }
        }

        public class BaseService
        {
            readonly FuncClientC<_Property>.Service m_FuncClientC;
            readonly FuncHIDV3DevInfoCommand<_Property>.Service m_FuncHIDV3DevInfoCommand;

            protected BaseService(ushort CommandMsgID, ushort CommandID, ushort FeatureID)
            {
                m_FuncClientC = new FuncClientC<_Property>.Service(CommandMsgID);
                // This is the only device-side object in the file whose constructor takes a
                // FeatureID as well as the CommandID.
                m_FuncHIDV3DevInfoCommand = new FuncHIDV3DevInfoCommand<_Property>.Service(CommandID, FeatureID);

                // IPC execute requests are routed to the device-info command through this binding.
                m_FuncClientC.BindExecute(new ExecuteResp(m_FuncHIDV3DevInfoCommand.Execute));
            }

            ~BaseService()
            {
                m_FuncClientC.UnbindExecute();
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Refresh()
            {
                m_FuncClientC.Refresh();
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Register(ServiceIPC ipc, HIDV3Device device, ushort identifier = HIDV3Device.DIRECT, uint logInterval = 0)
            {
                // Registers the IPC channel first and then the device, as in HIDV3Command.
                m_FuncClientC.Register(ipc);
                m_FuncHIDV3DevInfoCommand.Register(device, identifier, logInterval);
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Unregister(ServiceIPC ipc)
            {
                m_FuncClientC.Unregister(ipc);
                m_FuncHIDV3DevInfoCommand.Unregister();
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Enable()
            {
                m_FuncHIDV3DevInfoCommand.Enable();
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Disable()
            {
                m_FuncHIDV3DevInfoCommand.Disable();
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void SubscribeResponse(ExecuteResp<byte>? pResp = null)
            {
                m_FuncHIDV3DevInfoCommand.SubscribeResponse(pResp);
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void UnsubscribeResponse()
            {
                m_FuncHIDV3DevInfoCommand.UnsubscribeResponse();
            }
        }
    }
}
