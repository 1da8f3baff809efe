namespace QECommon
{
    /// <summary>
    /// Payload of a HID V2 command whose first byte names the feature (or the acknowledged command):
    /// the rest goes to the dispatcher registered for it.
    /// </summary>
    public class HIDV2CommandProtocol : HIDPayloadManager
    {
        public override void OnMessage(uint dataLength, IntPtr data)
        {
            if (dataLength < 1)
            {
                QEDebug.Log.Warning($"[HIDV2] [Input  ] {GetType().Name}: empty payload.");
                return;
            }

            byte featureID = System.Runtime.InteropServices.Marshal.ReadByte(data);
            if (m_Dispatchers.TryGetValue(featureID, out var process))
            {
                process.Dispatcher.OnMessage(dataLength - 1, data + 1);
            }
            else
            {
                QEDebug.Log.Warning($"[HIDV2] [Input  ] {GetType().Name}: unregistered feature 0x{featureID:X2}.");
            }
        }
    }

    /// <summary>Acknowledgements (command DEV_ACK): first byte is the acknowledged command.</summary>
    public class AckCommandProtocol : HIDV2CommandProtocol { }

    /// <summary>Device information (command DEV_INFO): first byte is the feature.</summary>
    public class DevInfoCommandProtocol : HIDV2CommandProtocol { }

    /// <summary>Microphone notifications (command MIC_NOTIFICATION): first byte is the feature.</summary>
    public class MicNotificationCommandProtocol : HIDV2CommandProtocol { }
}
