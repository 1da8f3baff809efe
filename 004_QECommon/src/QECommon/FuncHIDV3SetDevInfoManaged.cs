/*
 * Writes one HID V3 device information feature with a SET command. The packet is a header holding
 * the feature id and the value length, followed directly by the value bytes. Set serializes a
 * typed value, and DirectSet copies raw bytes from the caller. Both build the packet in Send,
 * which brackets the write with BeginOperation and EndOperation. When registered with
 * bSyncCommand, Send also waits for the device's command response. Any subscriber gets SUCCESS or
 * FAILED, and the listener hears only values from Set whose send succeeded.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace QECommon
{
    /// <summary>
    /// Writes one feature of the HID V3 device information: command SET with the feature id, the value
    /// length and the value.
    /// </summary>
    public class FuncHIDV3SetDevInfoManaged<_ValueType, _Property> where _ValueType : struct
    {
        public const int SET_RESPONSE_TIMEOUT = 1000;

        public class Service : FuncController
        {
            /// <summary>
            /// This is computed once for each closed generic type and gives the offset at which the
            /// value starts in the packet.
            /// </summary>
            private static readonly int HEADER_LENGTH = Marshal.SizeOf<HID_V3_SET_DEV_INFO_FEATURE_HEADER>();

            private readonly ushort m_FeatureID;
            private volatile HIDV3Device? m_pHIDDevice;
            private ushort m_Identifier;
            /// <summary>
            /// When true, each Send waits up to SET_RESPONSE_TIMEOUT for the device's command
            /// response before finishing.
            /// </summary>
            private bool m_bSyncCommand;
            private SetResp<_ValueType>? m_pListener;
            private ExecuteResp<byte>? m_pResp;

            public Service(ushort featureID)
            {
                m_FeatureID = featureID;
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Register(HIDV3Device device, SetResp<_ValueType>? pListener = null, ushort identifier = HIDV3Device.DIRECT,
                bool bSyncCommand = false, uint logInterval = 0)
            {
                QEDebug.QE.Verify(device != null);
                QEDebug.QE.Verify(m_pHIDDevice == null, $"{typeof(_Property)}");
                m_pHIDDevice = device;
                m_pListener = pListener;
                m_Identifier = identifier;
                m_bSyncCommand = bSyncCommand;
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Unregister()
            {
                m_pHIDDevice = null;
                m_pListener = null;
            }

            public void SubscribeResponse(ExecuteResp<byte>? pResp = null)
            {
                m_pResp = pResp;
            }

            public void UnsubscribeResponse()
            {
                m_pResp = null;
            }

            public void Set(in _ValueType value)
            {
                // The value is copied because an in parameter cannot be captured by the lambda
                // below.
                var copy = value;
                if (Send(HIDMarshal.GetLength(copy), p => HIDMarshal.Write(p, copy)))
                {
                    // The listener runs when the send succeeded, even if a synchronous response
                    // then timed out, because only send failure or a disabled device makes Send
                    // return false.
                    m_pListener?.Invoke(copy);
                }
            }

            /// <summary>
            /// Writes the feature with bytes that the caller already holds.
            /// </summary>
            public void DirectSet(IntPtr data, int length)
            {
                Send(length, p =>
                {
                    // data must point to at least length readable bytes for the duration of this
                    // call.
                    unsafe { Buffer.MemoryCopy((void*)data, (void*)p, length, length); }
                });
            }

            private bool Send(int valueLength, Action<IntPtr> fill)
            {
                var device = m_pHIDDevice;
                QEDebug.QE.Verify(device != null);
                if (BeginOperation() == false)
                {
                    QEDebug.Log.Warning($"Handle={device.GetHandle()} [HIDV3] [Set    ] 0x{m_FeatureID:X4} ignore. Device is disabled!");
                    // When disabled, neither the response callback nor the listener is invoked.
                    return false;
                }

                var response = m_bSyncCommand ? new ManualResetEventSlim() : null;
                if (response != null)
                {
                    // The wait is registered before sending, so a response that arrives
                    // immediately is not missed.
                    device.StartWaitCommandResponse(response.Set);
                }

                bool bRet = HIDMarshal.Send(device, (ushort)HIDV3Device.HID_V3_ACTION.SET, m_Identifier, HEADER_LENGTH + valueLength, p =>
                {
                    // ValueLen is cast to ushort, so a value longer than 65535 bytes would wrap in
                    // the header, while the packet would still carry all of its bytes.
                    Marshal.StructureToPtr(new HID_V3_SET_DEV_INFO_FEATURE_HEADER { FeatureID = m_FeatureID, ValueLen = (ushort)valueLength }, p, false);
                    fill(p + HEADER_LENGTH);
                });
                if (!bRet)
                {
                    QEDebug.Log.Warning($"Handle={device.GetHandle()} [HIDV3] [Set    ] 0x{m_FeatureID:X4} failed.");
                }
                else if (response != null && !response.Wait(SET_RESPONSE_TIMEOUT))
                {
                    QEDebug.Log.Warning($"Handle={device.GetHandle()} [HIDV3] [Set    ] 0x{m_FeatureID:X4} no response.");
                }
                EndOperation();

                m_pResp?.Invoke((byte)(bRet ? HID_V3_DEV_INFO_STATUS_CODE.SUCCESS : HID_V3_DEV_INFO_STATUS_CODE.FAILED));
                return bRet;
            }
        }
    }

    public class FuncHIDV3SetDevInfoUnmanaged<_ValueType, _Property> : FuncHIDV3SetDevInfoManaged<_ValueType, _Property>
        where _ValueType : unmanaged
    {
    }
}
