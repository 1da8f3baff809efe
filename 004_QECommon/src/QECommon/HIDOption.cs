/*
 * Wires lower-level function components into client and service pairs for a HID-backed protocol,
 * one pair per outer generic class: command execution with listener notification, read-only
 * values, write-only values, and a local write path with no IPC side. Each nested BaseClient or
 * BaseService has only a protected constructor, so a derived type must supply the message IDs and
 * the HID IDs, and each member forwards to one or more private components. Service constructors
 * create the components first and then bind delegates between them, so calls on one component can
 * reach another. Finalizers undo those bindings. Register and Unregister visit the IPC-facing
 * components before the HID-facing ones, and Enable and Disable touch only the HID component. The
 * Managed and Unmanaged variants differ only in the constraint on _ValueType and in the component
 * types they hold.
 */
using System.Collections.Concurrent;
using System.Runtime.CompilerServices;

namespace QECommon
{
    /// <summary>
    /// Command flavour where the HID command-input component's bound callback goes straight to the
    /// client-listened component. Compare HIDV1CommandENL, which also notifies a service-side
    /// listener.
    /// </summary>
    public class HIDV1CommandEN<_Property>
    {
        /// <summary>消息接口/summary>
        public class BaseClient
        {
            /// <summary>连接服务指令功能/summary>
            private readonly FuncClientC<_Property>.Client m_FuncClientC = null;
            /// <summary>连接服务监听功能/summary>
            private readonly FuncClientListenedC<_Property>.Client m_FuncClientListenedC = null;

            /// <summary>构造函数/summary>
            protected BaseClient(ushort CommandMsgID, ushort SubscribeMsgID, ushort UnsubscribeMsgID, ushort NotifyMsgID)
            {
                // The one command message ID is all the client-side command component receives; it
                // must match the ID given to the service's command component for the two sides to
                // pair up.
                m_FuncClientC = new(CommandMsgID);
                // Subscribe, unsubscribe and notify IDs go to the listened component together, and
                // their order must match the service side's constructor call.
                m_FuncClientListenedC = new(SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID);
            }

            /// <summary>析构函数/summary>
            ~BaseClient()
            {
            }

            /// <summary>执行/summary>
            /// <param name="ipc">客户端进程间通矩对象</param>
            /// <returns></returns>
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Execute(ClientIPC ipc)
            {
                // Forwards to the command component with the caller's IPC object. No result comes
                // back here; any outcome arrives through a subscribed listener, if one was added.
                m_FuncClientC.Execute(ipc);
            }

            /// <summary>订阅/summary>
            /// <param name="ipc">客户端进程间通矩对象</param>
            /// <param name="listener">监听对象</param>
            /// <returns>是否订阅成功</returns>
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public bool Subscribe(ClientIPC ipc, ICommandListened<_Property> listener)
            {
                // The bool comes unchanged from the listened component, so callers should check it
                // rather than assume the subscription took effect.
                return m_FuncClientListenedC.Subscribe(ipc, listener);
            }

            /// <summary>取消订阅/summary>
            /// <param name="ipc">客户端进程间通矩对象</param>
            /// <returns></returns>
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Unsubscribe(ClientIPC ipc)
            {
                // Takes no listener argument, so removal is keyed by the IPC object alone.
                m_FuncClientListenedC.Unsubscribe(ipc);
            }
        }

        /// <summary>服务接口/summary>
        public class BaseService
        {
            /// <summary>服务指令功能/summary>
            private readonly FuncClientC<_Property>.Service m_FuncClientC = null;
            /// <summary>服务监听功能/summary>
            private readonly FuncClientListenedC<_Property>.Service m_FuncClientListenedC = null;
            /// <summary>HIDV1命令功能/summary>
            private readonly FuncHIDV1Command<_Property>.Service m_FuncHIDV1Command = null;
            /// <summary>HIDV1命令输入功能/summary>
            private readonly FuncHIDV1CommandInput<_Property>.Service m_FuncHIDV1CommandInput = null;

            /// <summary>构造函数/summary>
            protected BaseService(ushort CommandMsgID, ushort SubscribeMsgID, ushort UnsubscribeMsgID, ushort NotifyMsgID,
                byte CommandID, byte AckID)
            {
                // The first four components are built before any binding below, because creating a
                // delegate from a method group on a null instance throws.
                m_FuncClientC = new(CommandMsgID);
                m_FuncClientListenedC = new(SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID);
                // CommandID is the HID-side identifier for outgoing commands; AckID below goes to
                // a separate input component.
                m_FuncHIDV1Command = new(CommandID);
                m_FuncHIDV1CommandInput = new(AckID);
                // Gives the command-input component a delegate to the client-listened component's
                // Execute, so the input side can trigger client notifications. No service-side
                // listener is involved in this class.
                m_FuncHIDV1CommandInput.BindExecute(new(m_FuncClientListenedC.Execute));
                // Gives the client-command component a delegate to the HID command component's
                // Execute, linking the IPC command path to the HID command path.
                m_FuncClientC.BindExecute(new(m_FuncHIDV1Command.Execute));
            }

            /// <summary>析构函数/summary>
            ~BaseService()
            {
                // Unbinds both delegates set in the constructor. Each Bind call in the constructor
                // has a matching Unbind here.
                m_FuncHIDV1CommandInput.UnbindExecute();
                m_FuncClientC.UnbindExecute();
            }

            /// <summary>刷新/summary>
            /// <returns></returns>
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Refresh()
            {
                // Refresh reaches only the client-command component; the listened and HID
                // components are not refreshed here.
                m_FuncClientC.Refresh();
            }

            /// <summary>注册处理/summary>
            /// <param name="ipc">服务端进程间通矩对象</param>
            /// <param name="device">HID设备对象</param>
            /// <param name="pHIDResp">HIDV1命令输入处理委托对象</param>
            /// <param name="hidLength">HID数据包长度</param>
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Register(ServiceIPC ipc, HIDV1Device device, ExecuteResp<byte> pHIDResp = null,int hidLength = 0)
            {
                // Both IPC-facing components register with the same service IPC object, so they
                // share one connection.
                m_FuncClientC.Register(ipc);
                m_FuncClientListenedC.Register(ipc);
                // pHIDResp and hidLength are forwarded unchanged, including their defaults of null
                // and 0; how those defaults are treated is up to the HID command component.
                m_FuncHIDV1Command.Register(device, pHIDResp, hidLength);
                // The input component gets only the device, not the response delegate or length.
                m_FuncHIDV1CommandInput.Register(device);
            }

            /// <summary>取消注册处理/summary>
            /// <param name="ipc">服务端进程间通矩对象</param>
            /// <param name="device">HID设备对象</param>
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Unregister(ServiceIPC ipc, HIDV1Device device)
            {
                // Unregistration follows the same order as Register: IPC components first, then
                // HID components.
                m_FuncClientC.Unregister(ipc);
                m_FuncClientListenedC.Unregister(ipc);
                // The HID command component unregisters without the device argument, while the
                // input component on the next line still receives it.
                m_FuncHIDV1Command.Unregister();
                m_FuncHIDV1CommandInput.Unregister(device);
            }

            /// <summary>使能/summary>
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Enable()
            {
                // Enabling reaches only the HID command component. The input, client and listened
                // components have no enable state set from here.
                m_FuncHIDV1Command.Enable();
            }

            /// <summary>禁止/summary>
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Disable()
            {
                // Mirror of Enable: only the HID command component is disabled.
                m_FuncHIDV1Command.Disable();
            }
        }
    }

    /// <summary>
    /// Same as HIDV1CommandEN, but it adds a service-side listened component, so command input also
    /// notifies an in-process listener passed to Register.
    /// </summary>
    public class HIDV1CommandENL<_Property>
    {
        /// <summary>消息接口/summary>
        public class BaseClient
        {
            /// <summary>连接服务指令功能/summary>
            private readonly FuncClientC<_Property>.Client m_FuncClientC = null;
            /// <summary>连接服务监听功能/summary>
            private readonly FuncClientListenedC<_Property>.Client m_FuncClientListenedC = null;

            /// <summary>构造函数/summary>
            protected BaseClient(ushort CommandMsgID, ushort SubscribeMsgID, ushort UnsubscribeMsgID, ushort NotifyMsgID)
            {
                // The client side is identical to HIDV1CommandEN's; only the service side differs.
                m_FuncClientC = new(CommandMsgID);
                // The three subscription IDs must line up with the service side's listened
                // component.
                m_FuncClientListenedC = new(SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID);
            }

            /// <summary>析构函数/summary>
            ~BaseClient()
            {
            }

            /// <summary>执行/summary>
            /// <param name="ipc">客户端进程间通矩对象</param>
            /// <returns></returns>
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Execute(ClientIPC ipc)
            {
                // Forwards straight to the command component; nothing is returned.
                m_FuncClientC.Execute(ipc);
            }

            /// <summary>订阅/summary>
            /// <param name="ipc">客户端进程间通矩对象</param>
            /// <param name="listener">监听对象</param>
            /// <returns>是否订阅成功</returns>
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public bool Subscribe(ClientIPC ipc, ICommandListened<_Property> listener)
            {
                // Returns the listened component's own success flag.
                return m_FuncClientListenedC.Subscribe(ipc, listener);
            }

            /// <summary>取消订阅/summary>
            /// <param name="ipc">客户端进程间通矩对象</param>
            /// <returns></returns>
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Unsubscribe(ClientIPC ipc)
            {
                // Removal is by IPC object only.
                m_FuncClientListenedC.Unsubscribe(ipc);
            }
        }

        /// <summary>服务接口/summary>
        public class BaseService
        {
            /// <summary>服务指令功能/summary>
            private readonly FuncClientC<_Property>.Service m_FuncClientC = null;
            /// <summary>服务监听功能/summary>
            private readonly FuncClientListenedC<_Property>.Service m_FuncClientListenedC = null;
            /// <summary>服务监听功能/summary>
            private readonly FuncServiceListenedC<_Property>.Service m_FuncServiceListenedC = null;
            /// <summary>HIDV1命令功能/summary>
            private readonly FuncHIDV1Command<_Property>.Service m_FuncHIDV1Command = null;
            /// <summary>HIDV1命令输入功能/summary>
            private readonly FuncHIDV1CommandInput<_Property>.Service m_FuncHIDV1CommandInput = null;

            /// <summary>构造函数/summary>
            protected BaseService(ushort CommandMsgID, ushort SubscribeMsgID, ushort UnsubscribeMsgID, ushort NotifyMsgID,
                byte CommandID, byte AckID)
            {
                // Five components are created in total here, compared with four in HIDV1CommandEN.
                m_FuncClientC = new(CommandMsgID);
                m_FuncClientListenedC = new(SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID);
                // The service-listened component takes no IDs, since it has no IPC messages of its
                // own; its listener is supplied later through Register.
                m_FuncServiceListenedC = new();
                m_FuncHIDV1Command = new(CommandID);
                m_FuncHIDV1CommandInput = new(AckID);
                // The input component is bound to this class's own FuncHIDV1CommandInputExecute
                // rather than directly to one component, so a single input callback can fan out to
                // both listened components.
                m_FuncHIDV1CommandInput.BindExecute(new(FuncHIDV1CommandInputExecute));
                // As in HIDV1CommandEN, the IPC command path is linked to the HID command
                // component's Execute.
                m_FuncClientC.BindExecute(new(m_FuncHIDV1Command.Execute));
            }

            /// <summary>析构函数/summary>
            ~BaseService()
            {
                // Releases both constructor bindings; the service-listened component had no
                // binding, so nothing is unbound for it.
                m_FuncHIDV1CommandInput.UnbindExecute();
                m_FuncClientC.UnbindExecute();
            }

            /// <summary>刷新/summary>
            /// <returns></returns>
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Refresh()
            {
                // Only the client-command component is refreshed.
                m_FuncClientC.Refresh();
            }

            /// <summary>注册处理/summary>
            /// <param name="ipc">服务端进程间通矩对象</param>
            /// <param name="listener">监听对象</param>
            /// <param name="device">HID设备对象</param>
            /// <param name="pHIDResp">HIDV1命令输入处理委托对象</param>
            /// <param name="hidLength">HID数据包长度</param>
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Register(ServiceIPC ipc, ICommandListened<_Property> listener, HIDV1Device device, ExecuteResp<byte> pHIDResp = null, int hidLength = 0)
            {
                // Registration order: client-command, client-listened, service-listened, HID
                // command, HID input.
                m_FuncClientC.Register(ipc);
                m_FuncClientListenedC.Register(ipc);
                // The listener given here is what the service-listened component will notify when
                // FuncHIDV1CommandInputExecute runs.
                m_FuncServiceListenedC.Register(listener);
                // Same pass-through of pHIDResp and hidLength defaults as in HIDV1CommandEN.
                m_FuncHIDV1Command.Register(device, pHIDResp, hidLength);
                m_FuncHIDV1CommandInput.Register(device);
            }

            /// <summary>取消注册处理/summary>
            /// <param name="ipc">服务端进程间通矩对象</param>
            /// <param name="device">HID设备对象</param>
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Unregister(ServiceIPC ipc, HIDV1Device device)
            {
                // Tears down in the same order as Register.
                m_FuncClientC.Unregister(ipc);
                m_FuncClientListenedC.Unregister(ipc);
                // The service-listened component unregisters with no argument, so it does not need
                // the listener passed in again.
                m_FuncServiceListenedC.Unregister();
                m_FuncHIDV1Command.Unregister();
                m_FuncHIDV1CommandInput.Unregister(device);
            }

            /// <summary>使能/summary>
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Enable()
            {
                // Only the HID command component is affected.
                m_FuncHIDV1Command.Enable();
            }

            /// <summary>禁止/summary>
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Disable()
            {
                // Only the HID command component is affected.
                m_FuncHIDV1Command.Disable();
            }

            /// <summary>HIDV1命令输入执行/summary>
            protected void FuncHIDV1CommandInputExecute()
            {
                // Client subscribers are notified first, then the service-side listener.
                // Reordering these lines changes which one observes the input first.
                m_FuncClientListenedC.Execute();
                m_FuncServiceListenedC.Execute();
            }
        }
    }

    /// <summary>
    /// Read-only value flavour for value types in general. Clients read a buffered copy, and the
    /// service fills that buffer from the HID get component.
    /// </summary>
    public class HIDV1OperatorRManaged<_ValueType, _Property> where _ValueType : struct
    {
        /// <summary>属性读写接口/summary>
        public class BaseClient
        {
            /// <summary>连接服务缓冲读托管功能/summary>
            private readonly FuncClientBufferRManaged<_ValueType, _Property>.Client m_FuncClientBufferR = null;

            /// <summary>构造函数/summary>
            protected BaseClient(ushort GetMsgID, ushort GetRespMsgID, ushort SubscribeMsgID, ushort UnsubscribeMsgID, ushort NotifyMsgID)
            {
                // All five IDs go to the buffered-read component, which handles both the
                // request/response pair and the subscription messages.
                m_FuncClientBufferR = new(GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID);
            }

            /// <summary>析构函数/summary>
            ~BaseClient()
            {
            }

            /// <summary>读/summary>
            /// <returns>值</returns>
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public _ValueType Get()
            {
                // Reads from the client-side buffer with no IPC argument, so no request is sent
                // from this call.
                return m_FuncClientBufferR.Get();
            }

            /// <summary>同步读/summary>
            /// <param name="ipc">客户端进程间通矩对象</param>
            /// <param name="value">值</param>
            /// <param name="timeout">ms为单位</param>
            /// <returns>状态</returns>
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public bool GetSync(ClientIPC ipc, ref _ValueType value, uint timeout)
            {
                // Unlike Get, this takes the IPC object and a timeout. The result is written
                // through the ref parameter, and the returned bool reports the status.
                return m_FuncClientBufferR.GetSync(ipc, ref value, timeout);
            }

            /// <summary>订阅/summary>
            /// <param name="ipc">客户端进程间通矩对象</param>
            /// <param name="listener">监听对象</param>
            /// <returns>是否订阅成功</returns>
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public bool Subscribe(ClientIPC ipc, IPropListened<_Property, _ValueType> listener)
            {
                // The listener receives both the property type and the value type; the bool comes
                // from the buffer component.
                return m_FuncClientBufferR.Subscribe(ipc, listener);
            }

            /// <summary>取消订阅/summary>
            /// <param name="ipc">客户端进程间通矩对象</param>
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Unsubscribe(ClientIPC ipc)
            {
                // Removes the subscription for this IPC object.
                m_FuncClientBufferR.Unsubscribe(ipc);
            }

            /// <summary>更新时更新/summary>
            /// <param name="value">值</param>
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void UpdateBuffer(in _ValueType value)
            {
                // Lets the owner write a value into the client buffer directly, bypassing any IPC.
                m_FuncClientBufferR.UpdateBuffer(value);
            }
        }

        /// <summary>服务接口/summary>
        public class BaseService
        {
            /// <summary>服务缓冲读托管功能/summary>
            private readonly FuncClientBufferRManaged<_ValueType, _Property>.Service m_FuncClientBufferR = null;
            /// <summary>HIDV1获取托管功能/summary>
            private readonly FuncHIDV1GetManaged<_ValueType, _Property>.Service m_FuncHIDV1Get = null;
            /// <summary>服务刷新功能/summary>
            private readonly FuncServiceRefresh<_ValueType, _Property>.Service m_FuncServiceRefresh = null;

            /// <summary>构造函数/summary>
            protected BaseService(ushort GetMsgID,ushort GetRespMsgID,ushort SubscribeMsgID, ushort UnsubscribeMsgID, ushort NotifyMsgID,byte GetID)
            {
                // The service uses the same five message IDs as the client so that the request,
                // response and notify messages correspond.
                m_FuncClientBufferR = new(GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID);
                // GetID is the HID-side identifier used by the get component.
                m_FuncHIDV1Get = new(GetID);
                m_FuncServiceRefresh = new();
                // Gives the refresh component a setter that writes into the buffer component.
                m_FuncServiceRefresh.BindSet(new(m_FuncClientBufferR.Set));
                // Gives the refresh component a getter from the HID get component, so together
                // with the setter above it has both ends of a HID-to-buffer path.
                m_FuncServiceRefresh.BindGet(new(m_FuncHIDV1Get.Get));
                // The buffer component also gets the HID getter directly, so it can obtain values
                // from the device side without going through Refresh.
                m_FuncClientBufferR.BindGet(new(m_FuncHIDV1Get.Get));
            }

            /// <summary>析构函数/summary>
            ~BaseService()
            {
                // Removes all three bindings made in the constructor: set and get on the refresh
                // component, and get on the buffer component.
                m_FuncServiceRefresh.UnbindSet();
                m_FuncServiceRefresh.UnbindGet();
                m_FuncClientBufferR.UnbindGet();
            }

            /// <summary>读/summary>
            /// <returns>值</returns>
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public _ValueType Get()
            {
                // Returns the buffered value rather than reading the device; use DirectGet for the
                // HID-side value.
                return m_FuncClientBufferR.Get();
            }

            /// <summary>注册处理/summary>
            /// <param name="ipc">服务端进程间通矩对象</param>
            /// <param name="device">HID设备对象</param>
            /// <param name="pListener">设置监听对象</param>
            /// <param name="defaultValue">默认值</param>
            /// <param name="hidLength">HID数据包长度</param>
            /// <param name="pValidator">验证对象</param>
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Register(ServiceIPC ipc, HIDV1Device device, SetResp<_ValueType> pListener = null, in _ValueType defaultValue = default, int hidLength = 0, Validator<_ValueType> pValidator = null)
            {
                // The listener and default value go only to the buffer component; the default is
                // passed by readonly reference.
                m_FuncClientBufferR.Register(ipc, pListener, defaultValue);
                // hidLength and pValidator go only to the HID get component, with defaults of 0
                // and null passed through unchanged.
                m_FuncHIDV1Get.Register(device, hidLength, pValidator);
            }

            /// <summary>取消注册处理/summary>
            /// <param name="ipc">服务端进程间通矩对象</param>
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Unregister(ServiceIPC ipc)
            {
                // Unregister takes no device, unlike Register, since the HID get component
                // unregisters without one.
                m_FuncClientBufferR.Unregister(ipc);
                m_FuncHIDV1Get.Unregister();
            }

            /// <summary>更新时更新/summary>
            /// <param name="value">值</param>
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void UpdateBuffer(in _ValueType value)
            {
                // Writes the given value into the service-side buffer component.
                m_FuncClientBufferR.UpdateBuffer(value);
            }

            /// <summary>使能/summary>
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Enable()
            {
                // Only the HID get component is enabled; the buffer and refresh components are
                // untouched.
                m_FuncHIDV1Get.Enable();
            }

            /// <summary>禁止/summary>
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Disable()
            {
                // Only the HID get component is disabled.
                m_FuncHIDV1Get.Disable();
            }

            /// <summary>直接读操作/summary>
            /// <param name="type">值类型</param>
            /// <returns>值</returns>
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public _ValueType DirectGet(in _ValueType type)
            {
                // Skips the buffer and asks the HID get component directly, forwarding the
                // argument by readonly reference.
                return m_FuncHIDV1Get.DirectGet(type);
            }

            /// <summary>刷新/summary>
            /// <returns></returns>
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Refresh()
            {
                // Runs the refresh component, which holds the HID getter and buffer setter bound
                // in the constructor.
                m_FuncServiceRefresh.Refresh();
            }
        }
    }

    /// <summary>
    /// Same structure as HIDV1OperatorRManaged, but restricted to unmanaged value types and using
    /// the Unmanaged buffer and HID get components.
    /// </summary>
    public class HIDV1OperatorRUnmanaged<_ValueType, _Property> where _ValueType : unmanaged
    {
        /// <summary>属性读写接口/summary>
        public class BaseClient
        {
            /// <summary>连接服务缓冲读非托管功能/summary>
            private readonly FuncClientBufferRUnmanaged<_ValueType, _Property>.Client m_FuncClientBufferR = null;

            /// <summary>构造函数/summary>
            protected BaseClient(ushort GetMsgID, ushort GetRespMsgID, ushort SubscribeMsgID, ushort UnsubscribeMsgID, ushort NotifyMsgID)
            {
                // Same five-ID pairing as the managed client.
                m_FuncClientBufferR = new(GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID);
            }

            /// <summary>析构函数/summary>
            ~BaseClient()
            {
            }

            /// <summary>读/summary>
            /// <returns>值</returns>
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public _ValueType Get()
            {
                // Returns the locally buffered value; no IPC object is involved.
                return m_FuncClientBufferR.Get();
            }

            /// <summary>同步读/summary>
            /// <param name="ipc">客户端进程间通矩对象</param>
            /// <param name="value">值</param>
            /// <param name="timeout">ms为单位</param>
            /// <returns>状态</returns>
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public bool GetSync(ClientIPC ipc, ref _ValueType value, uint timeout)
            {
                // Synchronous read through IPC; the value comes back via ref, and the bool is the
                // status.
                return m_FuncClientBufferR.GetSync(ipc, ref value, timeout);
            }

            /// <summary>订阅/summary>
            /// <param name="ipc">客户端进程间通矩对象</param>
            /// <param name="listener">监听对象</param>
            /// <returns>是否订阅成功</returns>
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public bool Subscribe(ClientIPC ipc, IPropListened<_Property, _ValueType> listener)
            {
                // Returns the buffer component's subscription result.
                return m_FuncClientBufferR.Subscribe(ipc, listener);
            }

            /// <summary>取消订阅/summary>
            /// <param name="ipc">客户端进程间通矩对象</param>
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Unsubscribe(ClientIPC ipc)
            {
                // Removes the subscription for this IPC object.
                m_FuncClientBufferR.Unsubscribe(ipc);
            }

            /// <summary>更新时更新/summary>
            /// <param name="value">值</param>
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void UpdateBuffer(in _ValueType value)
            {
                // Writes directly into the client-side buffer.
                m_FuncClientBufferR.UpdateBuffer(value);
            }
        }

        /// <summary>服务接口/summary>
        public class BaseService
        {
            /// <summary>服务缓冲读非托管功能/summary>
            private readonly FuncClientBufferRUnmanaged<_ValueType, _Property>.Service m_FuncClientBufferR = null;
            /// <summary>HIDV1获取非托管功能/summary>
            private readonly FuncHIDV1GetUnmanaged<_ValueType, _Property>.Service m_FuncHIDV1Get = null;
            /// <summary>服务刷新功能/summary>
            private readonly FuncServiceRefresh<_ValueType, _Property>.Service m_FuncServiceRefresh = null;

            /// <summary>构造函数/summary>
            protected BaseService(ushort GetMsgID, ushort GetRespMsgID, ushort SubscribeMsgID, ushort UnsubscribeMsgID, ushort NotifyMsgID, byte GetID)
            {
                // The service constructor mirrors the managed one, with unmanaged component types.
                m_FuncClientBufferR = new(GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID);
                m_FuncHIDV1Get = new(GetID);
                m_FuncServiceRefresh = new();
                // The refresh component's setter targets the buffer component.
                m_FuncServiceRefresh.BindSet(new(m_FuncClientBufferR.Set));
                // The refresh component's getter targets the HID get component.
                m_FuncServiceRefresh.BindGet(new(m_FuncHIDV1Get.Get));
                // The buffer component also reads through the HID getter.
                m_FuncClientBufferR.BindGet(new(m_FuncHIDV1Get.Get));
            }

            /// <summary>析构函数/summary>
            ~BaseService()
            {
                // Undoes the three constructor bindings.
                m_FuncServiceRefresh.UnbindSet();
                m_FuncServiceRefresh.UnbindGet();
                m_FuncClientBufferR.UnbindGet();
            }

            /// <summary>读/summary>
            /// <returns>值</returns>
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public _ValueType Get()
            {
                // Reads the buffer, not the device.
                return m_FuncClientBufferR.Get();
            }

            /// <summary>注册处理/summary>
            /// <param name="ipc">服务端进程间通矩对象</param>
            /// <param name="device">HID设备对象</param>
            /// <param name="pListener">设置监听对象</param>
            /// <param name="defaultValue">默认值</param>
            /// <param name="hidLength">HID数据包长度</param>
            /// <param name="pValidator">验证对象</param>
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Register(ServiceIPC ipc, HIDV1Device device, SetResp<_ValueType> pListener = null, in _ValueType defaultValue = default, int hidLength = 0, Validator<_ValueType> pValidator = null)
            {
                // The listener and default value configure the buffer component.
                m_FuncClientBufferR.Register(ipc, pListener, defaultValue);
                // The HID get component receives the device, packet length and validator.
                m_FuncHIDV1Get.Register(device, hidLength, pValidator);
            }
            /// <summary>取消注册处理/summary>
            /// <param name="ipc">服务端进程间通矩对象</param>
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Unregister(ServiceIPC ipc)
            {
                // Unregisters the buffer from IPC and then releases the HID get component.
                m_FuncClientBufferR.Unregister(ipc);
                m_FuncHIDV1Get.Unregister();
            }

            /// <summary>更新时更新/summary>
            /// <param name="value">值</param>
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void UpdateBuffer(in _ValueType value)
            {
                // The value is passed with in, by readonly reference, to the buffer component.
                m_FuncClientBufferR.UpdateBuffer(in value);
            }

            /// <summary>使能/summary>
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Enable()
            {
                // Enables only the HID get component.
                m_FuncHIDV1Get.Enable();
            }

            /// <summary>禁止/summary>
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Disable()
            {
                // Disables only the HID get component.
                m_FuncHIDV1Get.Disable();
            }

            /// <summary>直接读操作/summary>
            /// <param name="type">值类型</param>
            /// <returns>值</returns>
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public _ValueType DirectGet(in _ValueType type)
            {
                // Bypasses the buffer and queries the HID get component.
                return m_FuncHIDV1Get.DirectGet(in type);
            }

            /// <summary>刷新/summary>
            /// <returns></returns>
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Refresh()
            {
                // Triggers the refresh component bound to the HID getter and the buffer setter.
                m_FuncServiceRefresh.Refresh();
            }
        }
    }

    /// <summary>
    /// Write-only flavour for value types. Client Set calls go out over IPC, and the service routes
    /// writes to the HID set component.
    /// </summary>
    public class HIDV1OperatorWManaged<_ValueType, _Property> where _ValueType : struct
    {
        /// <summary>属性读写接口/summary>
        public class BaseClient
        {
            /// <summary>连接服务写托管功能/summary>
            private readonly FuncClientWManaged<_ValueType, _Property>.Client m_FuncClientW = null;

            /// <summary>构造函数/summary>
            protected BaseClient(ushort SetMsgID)
            {
                // The client write component needs only the set message ID, since there is no
                // response or subscription here.
                m_FuncClientW = new(SetMsgID);
            }

            /// <summary>析构函数/summary>
            ~BaseClient()
            {
            }

            /// <summary>写/summary>
            /// <param name="ipc">客户端进程间通矩对象</param>
            /// <param name="value">值</param>
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Set(ClientIPC ipc, in _ValueType value)
            {
                // Sends the value with the caller's IPC object; nothing is returned.
                m_FuncClientW.Set(ipc, in value);
            }
        }

        /// <summary>服务接口/summary>
        public class BaseService
        {
            /// <summary>服务写托管功能/summary>
            private readonly FuncClientWManaged<_ValueType, _Property>.Service m_FuncClientW = null;
            /// <summary>HIDV1设置托管功能/summary>
            private readonly FuncHIDV1SetManaged<_ValueType, _Property>.Service m_FuncHIDV1Set = null;

            /// <summary>构造函数/summary>
            protected BaseService(ushort SetMsgID,byte SetID)
            {
                // SetMsgID must match the client's ID for writes to pair up.
                m_FuncClientW = new(SetMsgID);
                m_FuncHIDV1Set = new(SetID);
                // Binds the write component's setter to the HID set component, so writes arriving
                // at the service, or made through Set below, can reach the HID side.
                m_FuncClientW.BindSet(new(m_FuncHIDV1Set.Set));
            }

            /// <summary>析构函数/summary>
            ~BaseService()
            {
                // Releases the single binding made in the constructor.
                m_FuncClientW.UnbindSet();
            }

            /// <summary>写/summary>
            /// <param name="value">值</param>
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Set(in _ValueType value)
            {
                // A local write on the service side goes through the same write component as IPC
                // writes, and so reaches the same bound HID setter.
                m_FuncClientW.Set(in value);
            }

            /// <summary>注册处理/summary>
            /// <param name="ipc">服务端进程间通矩对象</param>
            /// <param name="device">HID设备对象</param>
            /// <param name="pHIDResp">HIDV1命令输入处理委托对象</param>
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Register(ServiceIPC ipc, HIDV1Device device, ExecuteResp<byte> pHIDResp = null)
            {
                // IPC registration comes first, followed by the HID set component.
                m_FuncClientW.Register(ipc);
                // pHIDResp defaults to null and is passed through; no packet-length argument
                // exists for set.
                m_FuncHIDV1Set.Register(device, pHIDResp);
            }

            /// <summary>取消注册处理/summary>
            /// <param name="ipc">服务端进程间通矩对象</param>
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Unregister(ServiceIPC ipc)
            {
                // Unregister takes no device, since the HID set component unregisters without one.
                m_FuncClientW.Unregister(ipc);
                m_FuncHIDV1Set.Unregister();
            }

            /// <summary>使能/summary>
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Enable()
            {
                // Enables only the HID set component.
                m_FuncHIDV1Set.Enable();
            }

            /// <summary>禁止/summary>
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Disable()
            {
                // Disables only the HID set component.
                m_FuncHIDV1Set.Disable();
            }
        }
    }

    /// <summary>
    /// Unmanaged counterpart of HIDV1OperatorWManaged, using the Unmanaged write and HID set
    /// components.
    /// </summary>
    public class HIDV1OperatorWUnmanaged<_ValueType, _Property> where _ValueType : unmanaged
    {
        /// <summary>属性读写接口/summary>
        public class BaseClient
        {
            /// <summary>连接服务写非托管功能/summary>
            private readonly FuncClientWUnmanaged<_ValueType, _Property>.Client m_FuncClientW = null;

            /// <summary>构造函数/summary>
            protected BaseClient(ushort SetMsgID)
            {
                // Only the set message ID is needed.
                m_FuncClientW = new(SetMsgID);
            }

            /// <summary>析构函数/summary>
            ~BaseClient()
            {
            }

            /// <summary>写/summary>
            /// <param name="ipc">客户端进程间通矩对象</param>
            /// <param name="value">值</param>
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Set(ClientIPC ipc, in _ValueType value)
            {
                // Forwards the value over the given IPC object.
                m_FuncClientW.Set(ipc, in value);
            }
        }

        /// <summary>服务接口/summary>
        public class BaseService
        {
            /// <summary>服务写非托管功能/summary>
            private readonly FuncClientWUnmanaged<_ValueType, _Property>.Service m_FuncClientW = null;
            /// <summary>HIDV1设置非托管功能/summary>
            private readonly FuncHIDV1SetUnmanaged<_ValueType, _Property>.Service m_FuncHIDV1Set = null;

            /// <summary>构造函数/summary>
            protected BaseService(ushort SetMsgID,byte SetID)
            {
                // SetMsgID pairs this service with the matching client.
                m_FuncClientW = new(SetMsgID);
                m_FuncHIDV1Set = new(SetID);
                // The write component's setter is bound to the HID set component.
                m_FuncClientW.BindSet(new(m_FuncHIDV1Set.Set));
            }

            /// <summary>析构函数/summary>
            ~BaseService()
            {
                // Undoes the constructor's single binding.
                m_FuncClientW.UnbindSet();
            }

            /// <summary>写/summary>
            /// <param name="value">值</param>
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Set(in _ValueType value)
            {
                // Service-side writes use the same write component and HID setter as IPC writes.
                m_FuncClientW.Set(in value);
            }

            /// <summary>注册处理/summary>
            /// <param name="ipc">服务端进程间通矩对象</param>
            /// <param name="device">HID设备对象</param>
            /// <param name="pHIDResp">HIDV1命令输入处理委托对象</param>
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Register(ServiceIPC ipc, HIDV1Device device, ExecuteResp<byte> pHIDResp = null)
            {
                // Registers with IPC first, then with the device.
                m_FuncClientW.Register(ipc);
                // The optional response delegate is forwarded to the HID set component.
                m_FuncHIDV1Set.Register(device, pHIDResp);
            }

            /// <summary>取消注册处理/summary>
            /// <param name="ipc">服务端进程间通矩对象</param>
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Unregister(ServiceIPC ipc)
            {
                // Releases IPC first, then the HID set component.
                m_FuncClientW.Unregister(ipc);
                m_FuncHIDV1Set.Unregister();
            }

            /// <summary>使能/summary>
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Enable()
            {
                // Only the HID set component is enabled.
                m_FuncHIDV1Set.Enable();
            }

            /// <summary>禁止/summary>
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Disable()
            {
                // Only the HID set component is disabled.
                m_FuncHIDV1Set.Disable();
            }
        }
    }

    /// <summary>
    /// Local-only write flavour with no client class and no IPC objects: Set goes through a local
    /// write component bound to the HID set component.
    /// </summary>
    public class HIDV1OperatorLocalWManaged<_ValueType, _Property> where _ValueType : struct
    {
        /// <summary>属性读写接口/summary>
        public class BaseService
        {
            /// <summary>本地写功能/summary>
            private readonly FuncLocalW<_ValueType, _Property>.Local m_FuncLocalW = null;
            /// <summary>HIDV1设置功能/summary>
            private readonly FuncHIDV1SetManaged<_ValueType, _Property>.Service m_FuncHIDV1Set = null;

            /// <summary>构造函数/summary>
            protected BaseService(byte SetID)
            {
                // The local write component takes no IDs; only the HID set component needs SetID.
                m_FuncLocalW = new();
                m_FuncHIDV1Set = new(SetID);
                // Binds the local writer to the HID set component; without this binding, Set below
                // would have nowhere to send the value.
                m_FuncLocalW.BindSet(new(m_FuncHIDV1Set.Set));
            }


            /// <summary>析构函数/summary>
            ~BaseService()
            {
                // Releases the local writer's binding.
                m_FuncLocalW.UnbindSet();
            }

            /// <summary>写/summary>
            /// <param name="value">值</param>
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Set(in _ValueType value)
            {
                // Passes the value to the local write component, whose bound setter is the HID set
                // component's Set.
                m_FuncLocalW.Set(in value);
            }

            /// <summary>使能/summary>
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Enable()
            {
                // Enabling affects the HID set component, not the local writer.
                m_FuncHIDV1Set.Enable();
            }

            /// <summary>禁止/summary>
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Disable()
            {
                // Disabling affects the HID set component, not the local writer.
                m_FuncHIDV1Set.Disable();
            }

            /// <summary>注册处理/summary>
            /// <param name="device">HID设备对象</param>
            /// <param name="pHIDResp">HIDV1命令输入处理委托对象</param>
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Register(HIDV1Device device, ExecuteResp<byte> pHIDResp = null)
            {
                // Only the HID component is registered; with no IPC, Register needs just the
                // device and the optional response delegate.
                m_FuncHIDV1Set.Register(device, pHIDResp);
            }

            /// <summary>取消注册处理/summary>
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Unregister()
            {
                // Releases the HID set component without needing the device.
                m_FuncHIDV1Set.Unregister();
            }
        }
    }

    /// <summary>
    /// Unmanaged counterpart of HIDV1OperatorLocalWManaged; the local write component type is the
    /// same, and only the HID set component differs.
    /// </summary>
    public class HIDV1OperatorLocalWUnmanaged<_ValueType, _Property> where _ValueType : unmanaged
    {
        /// <summary>属性读写接口/summary>
        public class BaseService
        {
            /// <summary>本地写功能/summary>
            private readonly FuncLocalW<_ValueType, _Property>.Local m_FuncLocalW = null;
            /// <summary>HIDV1设置功能/summary>
            private readonly FuncHIDV1SetUnmanaged<_ValueType, _Property>.Service m_FuncHIDV1Set = null;

            /// <summary>构造函数/summary>
            protected BaseService(byte SetID)
            {
                // The local writer needs no message ID.
                m_FuncLocalW = new();
                m_FuncHIDV1Set = new(SetID);
                // Links local writes to the unmanaged HID set component.
                m_FuncLocalW.BindSet(new(m_FuncHIDV1Set.Set));
            }

            /// <summary>析构函数/summary>
            ~BaseService()
            {
                // Undoes the constructor binding.
                m_FuncLocalW.UnbindSet();
            }

            /// <summary>写/summary>
            /// <param name="value">值</param>
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Set(in _ValueType value)
            {
                // Routes the value through the local writer to the bound HID setter.
                m_FuncLocalW.Set(in value);
            }

            /// <summary>使能/summary>
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Enable()
            {
                // Only the HID set component is enabled.
                m_FuncHIDV1Set.Enable();
            }

            /// <summary>禁止/summary>
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Disable()
            {
                // Only the HID set component is disabled.
                m_FuncHIDV1Set.Disable();
            }

            /// <summary>注册处理/summary>
            /// <param name="device">HID设备对象</param>
            /// <param name="pHIDResp">HIDV1命令输入处理委托对象</param>
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Register(HIDV1Device device, ExecuteResp<byte> pHIDResp = null)
            {
                // Registers the device and the optional response delegate with the HID set
                // component.
                m_FuncHIDV1Set.Register(device, pHIDResp);
            }

            /// <summary>取消注册处理/summary>
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Unregister()
            {
                // Unregisters the HID set component; no device argument is needed.
                m_FuncHIDV1Set.Unregister();
            }
        }
    }
}
