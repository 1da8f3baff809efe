/*
 * Reads one HID V3 device information feature. Refresh sends a GET carrying the feature id and
 * returns at once, so any answer is handled elsewhere. Get passes the same send to the device's
 * information notifier for this identifier, which waits for the feature's data. The data is copied
 * to unmanaged memory, decoded into m_Value and returned. Both paths report SUCCESS or FAILED
 * through the response callback based only on whether the send succeeded. A device must be
 * registered first; when BeginOperation refuses, no callback is made, and Get returns the cached
 * value.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace QECommon
{
    /// <summary>
    /// Reads one feature of the HID V3 device information: sends the get request (command GET with the
    /// feature id) and waits for the value that the device answers.
    /// </summary>
    public class FuncHIDV3GetDevInfoManaged<_ValueType, _Property> where _ValueType : struct
    {
        /// <summary>
        /// This is passed to the notifier's Request as its wait limit for an answer.
        /// </summary>
        public const int GET_TIMEOUT = 1000;

        public class Service : FuncController
        {
            private readonly ushort m_FeatureID;
            private volatile HIDV3Device? m_pHIDDevice;
            private ushort m_Identifier;
            private ExecuteResp<byte>? m_pResp;
            /// <summary>
            /// Holds the last decoded value, starting at default. Get returns it when the device is
            /// disabled or no answer comes.
            /// </summary>
            private _ValueType m_Value;

            public Service(ushort featureID)
            {
                m_FeatureID = featureID;
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Register(HIDV3Device device, ushort identifier = HIDV3Device.DIRECT, uint logInterval = 0)
            {
                QEDebug.QE.Verify(device != null);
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

            /// <summary>
            /// Asks the device for the value; the answer arrives as input.
            /// </summary>
            public void Refresh()
            {
                var device = m_pHIDDevice;
                QEDebug.QE.Verify(device != null);
                if (BeginOperation() == false)
                {
                    QEDebug.Log.Warning($"Handle={device.GetHandle()} [HIDV3] [Get    ] 0x{m_FeatureID:X4} ignore. Device is disabled!");
                    return;
                }
                // No value is read here; the callback reports only whether the GET request went
                // out.
                Respond(SendRequest(device));
                EndOperation();
            }

            /// <summary>
            /// Asks the device for the value and waits for its answer; the last value when none comes.
            /// </summary>
            public _ValueType Get()
            {
                var device = m_pHIDDevice;
                QEDebug.QE.Verify(device != null);
                if (BeginOperation() == false)
                {
                    QEDebug.Log.Warning($"Handle={device.GetHandle()} [HIDV3] [Get    ] 0x{m_FeatureID:X4} ignore. Device is disabled!");
                    return m_Value;
                }

                bool bSent = false;
                // bSent is set inside the lambda. If the send fails or the lambda never runs, it
                // stays false, and Respond reports FAILED.
                var data = device.GetDevInfoNotifier(m_Identifier).Request(m_FeatureID, () => bSent = SendRequest(device), GET_TIMEOUT);
                Respond(bSent);
                if (data != null)
                {
                    // Math.Max keeps the allocation at least one byte for an empty answer; Read is
                    // still given the real length of 0.
                    var p = Marshal.AllocHGlobal(Math.Max(data.Length, 1));
                    Marshal.Copy(data, 0, p, data.Length);
                    m_Value = HIDMarshal.Read<_ValueType>(p, data.Length);
                    // The value is decoded before the buffer is freed, so m_Value no longer
                    // depends on this memory.
                    Marshal.FreeHGlobal(p);
                }
                else if (bSent)
                {
                    QEDebug.Log.Warning($"Handle={device.GetHandle()} [HIDV3] [Get    ] 0x{m_FeatureID:X4} no answer.");
                }
                EndOperation();
                return m_Value;
            }

            private bool SendRequest(HIDV3Device device)
            {
                bool bRet = HIDMarshal.Send(device, (ushort)HIDV3Device.HID_V3_ACTION.GET, m_Identifier, sizeof(ushort),
                    p => Marshal.WriteInt16(p, (short)m_FeatureID));
                if (!bRet)
                {
                    QEDebug.Log.Warning($"Handle={device.GetHandle()} [HIDV3] [Get    ] 0x{m_FeatureID:X4} failed.");
                }
                return bRet;
            }

            private void Respond(bool bSent)
            {
                m_pResp?.Invoke((byte)(bSent ? HID_V3_DEV_INFO_STATUS_CODE.SUCCESS : HID_V3_DEV_INFO_STATUS_CODE.FAILED));
            }
        }
    }

    /// <summary>
    /// Behaves the same as the managed form; only the type constraint is narrowed to unmanaged.
    /// </summary>
    public class FuncHIDV3GetDevInfoUnmanaged<_ValueType, _Property> : FuncHIDV3GetDevInfoManaged<_ValueType, _Property>
        where _ValueType : unmanaged
    {
    }
}
