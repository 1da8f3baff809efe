/*
 * BaseClient.Execute sends the value over IPC. BaseService receives it through the OnCommand
 * callback bound in its constructor, writes it to the HID V1 device, then tells the listener.
 * Register connects both the IPC side and the device, and Unregister releases both.
 */
using System.Runtime.CompilerServices;

namespace QECommon
{
    /// <summary>
    /// HID V1 command with a parameter: a client sends the command over IPC, the service writes its value to the device.
    /// </summary>
    public class HIDV1CPUnmanaged<_ValueType, _Property> where _ValueType : unmanaged
    {
        public class BaseClient
        {
            private readonly FuncClientCPUnmanaged<_ValueType, _Property>.Client m_FuncClientCP;

            protected BaseClient(ushort CommandMsgID)
            {
                m_FuncClientCP = new(CommandMsgID);
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Execute(ClientIPC ipc, in _ValueType value)
            {
                m_FuncClientCP.Set(ipc, in value);
            }
        }

        public class BaseService
        {
            private readonly FuncClientCPUnmanaged<_ValueType, _Property>.Service m_FuncClientCP;
            private readonly FuncHIDV1SetUnmanaged<_ValueType, _Property>.Service m_FuncHIDV1Set;
            /// <summary>
            /// Single listener slot: Bind replaces any earlier listener, Unbind clears it, and
            /// OnCommand skips the call while the slot is null.
            /// </summary>
            private ExecuteResp<_ValueType> m_pListener;

            protected BaseService(ushort CommandMsgID, byte SetID)
            {
                m_FuncClientCP = new(CommandMsgID);
                m_FuncHIDV1Set = new(SetID);
                // Binding happens here, before Register, so the first command received already
                // reaches OnCommand.
                m_FuncClientCP.BindSet(OnCommand);
            }

            private void OnCommand(in _ValueType value)
            {
                // The device write runs first, so the listener sees the value only after
                // m_FuncHIDV1Set.Set has returned.
                m_FuncHIDV1Set.Set(in value);
                m_pListener?.Invoke(in value);
            }

            public void Bind(ExecuteResp<_ValueType> pListener) { m_pListener = pListener; }

            public void Unbind() { m_pListener = null; }

            /// <summary>
            /// Writes to the device directly without invoking the listener, unlike a command
            /// arriving from a client.
            /// </summary>
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Set(in _ValueType value)
            {
                m_FuncHIDV1Set.Set(in value);
            }

            public void Register(ServiceIPC ipc, HIDV1Device device, ExecuteResp<byte> pHIDResp = null)
            {
                m_FuncClientCP.Register(ipc);
                m_FuncHIDV1Set.Register(device, pHIDResp);
            }

            public void Unregister(ServiceIPC ipc)
            {
                m_FuncClientCP.Unregister(ipc);
                m_FuncHIDV1Set.Unregister();
            }

            /// <summary>
            /// Enable and Disable touch only m_FuncHIDV1Set and leave the IPC registration as it
            /// is.
            /// </summary>
            public void Enable() { m_FuncHIDV1Set.Enable(); }

            public void Disable() { m_FuncHIDV1Set.Disable(); }
        }
    }
}
