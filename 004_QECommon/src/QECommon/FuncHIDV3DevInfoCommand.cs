/*
 * Sends one HID V3 device information command for a single feature and reports the outcome as a
 * status byte. The payload depends on the command: a GET carries only the two-byte feature id, and
 * any other command carries a HID_V3_SET_DEV_INFO_FEATURE_HEADER holding the feature id. Register,
 * Unregister, SubscribeResponse and Execute follow the same order as the payload-less command:
 * bind a device first, and Execute returns early without a callback when BeginOperation refuses.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace QECommon
{
    /// <summary>
    /// Sends a HID V3 device information command for one feature: the feature id (a get) or the feature
    /// header with no value (any other command).
    /// </summary>
    public class FuncHIDV3DevInfoCommand<_Property>
    {
        public class Service : FuncController
        {
            private readonly ushort m_CommandID;
            private readonly ushort m_FeatureID;
            private volatile HIDV3Device? m_pHIDDevice;
            private ushort m_Identifier;
            private ExecuteResp<byte>? m_pResp;

            public Service(ushort commandID, ushort featureID)
            {
                m_CommandID = commandID;
                m_FeatureID = featureID;
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Register(HIDV3Device device, ushort identifier = HIDV3Device.DIRECT, uint logInterval = 0)
            {
                QEDebug.QE.Verify(device != null);
                // A repeated Register without an Unregister fails this check, and the message
                // names the property type.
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
                if (BeginOperation() == false)
                {
                    QEDebug.Log.Warning($"Handle={device.GetHandle()} [HIDV3] [Command] 0x{m_CommandID:X4}/0x{m_FeatureID:X4} ignore. Device is disabled!");
                    return;
                }

                // The command id is compared with the GET action value, so the same service can
                // send a get or another device-information action for one feature.
                bool bGet = m_CommandID == (ushort)HIDV3Device.HID_V3_ACTION.GET;
                bool bRet = bGet
                    ? HIDMarshal.Send(device, m_CommandID, m_Identifier, sizeof(ushort), p => Marshal.WriteInt16(p, (short)m_FeatureID))
                    : HIDMarshal.Send(device, m_CommandID, m_Identifier, Marshal.SizeOf<HID_V3_SET_DEV_INFO_FEATURE_HEADER>(),
                        p => Marshal.StructureToPtr(new HID_V3_SET_DEV_INFO_FEATURE_HEADER { FeatureID = m_FeatureID }, p, false));
                if (!bRet)
                {
                    QEDebug.Log.Warning($"Handle={device.GetHandle()} [HIDV3] [Command] 0x{m_CommandID:X4}/0x{m_FeatureID:X4} failed.");
                }
                EndOperation();
                // SUCCESS means only that the send succeeded; no answer from the device is awaited
                // here.
                m_pResp?.Invoke((byte)(bRet ? HID_V3_DEV_INFO_STATUS_CODE.SUCCESS : HID_V3_DEV_INFO_STATUS_CODE.FAILED));
            }
        }
    }
}
