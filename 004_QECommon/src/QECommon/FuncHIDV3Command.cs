/*
 * Sends one HID V3 command with no payload to a registered device and reports the outcome as a
 * status byte. Register binds one device and identifier, and it must be called before Execute,
 * which verifies that a device is present. Execute brackets the send with BeginOperation and
 * EndOperation, and then invokes any callback set through SubscribeResponse. Unregister clears the
 * device so that Register can be called again.
 */
using System.Runtime.CompilerServices;

namespace QECommon
{
    /// <summary>
    /// Sends a HID V3 command without payload.
    /// </summary>
    public class FuncHIDV3Command<_Property>
    {
        public class Service : FuncController
        {
            private readonly ushort m_CommandID;
            /// <summary>
            /// Execute reads this into a local once, so an Unregister on another thread during the
            /// send cannot turn the reference null partway through.
            /// </summary>
            private volatile HIDV3Device? m_pHIDDevice;
            private ushort m_Identifier;
            private ExecuteResp<byte>? m_pResp;

            public Service(ushort commandID)
            {
                m_CommandID = commandID;
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Register(HIDV3Device device, ushort identifier = HIDV3Device.DIRECT, uint logInterval = 0)
            {
                QEDebug.QE.Verify(device != null);
                // A second Register without an Unregister in between fails this check; the
                // property type in the message shows which command was registered twice.
                QEDebug.QE.Verify(m_pHIDDevice == null, $"{typeof(_Property)}");
                m_pHIDDevice = device;
                m_Identifier = identifier;
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Unregister()
            {
                m_pHIDDevice = null;
            }

            public void SubscribeResponse(ExecuteResp<byte>? pResp = null)
            {
                m_pResp = pResp;
            }

            public void UnsubscribeResponse()
            {
                m_pResp = null;
            }

            public void Execute()
            {
                var device = m_pHIDDevice;
                QEDebug.QE.Verify(device != null);
                // When BeginOperation refuses, the method returns before EndOperation, and the
                // response callback is not invoked.
                if (BeginOperation() == false)
                {
                    QEDebug.Log.Warning($"Handle={device.GetHandle()} [HIDV3] [Command] 0x{m_CommandID:X4} ignore. Device is disabled!");
                    return;
                }
                // A length of 0 with no filler sends only the command header for this identifier.
                bool bRet = HIDMarshal.Send(device, m_CommandID, m_Identifier, 0, null);
                if (!bRet)
                {
                    QEDebug.Log.Warning($"Handle={device.GetHandle()} [HIDV3] [Command] 0x{m_CommandID:X4} failed.");
                }
                // EndOperation runs before the callback, so the subscriber is called outside the
                // operation bracket.
                EndOperation();
                m_pResp?.Invoke((byte)(bRet ? HID_V3_DEV_INFO_STATUS_CODE.SUCCESS : HID_V3_DEV_INFO_STATUS_CODE.FAILED));
            }
        }
    }
}
