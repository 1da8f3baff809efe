/*
 * Sends and receives HID V2 feature reports for device properties. Output services (device
 * information get and set, microphone notification get, bare commands) each keep a device given by
 * Register, and on each call build one report through HIDV2Sender inside a BeginOperation and
 * EndOperation pair, skipping it with a warning when BeginOperation returns false. Input services
 * register with the device under a command ID and a feature ID; their OnMessage copies the payload
 * into the value type and hands it to the bound setter and the listener. Acknowledgements take the
 * same input path, keyed by the acknowledged command.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace QECommon
{
    /// <summary>
    /// Sends HID V2 feature reports: the V2 header (feature report id, identifier, command), then the payload.
    /// </summary>
    internal static class HIDV2Sender
    {
        /// <summary>
        /// The report is the header, then the prefix bytes, then the raw bytes of value when bValue
        /// is true. Example: with a one-byte prefix and a 4-byte value, length is the header size
        /// plus 5; with bValue false it is the header size plus 1.
        /// </summary>
        public static unsafe bool Send<_ValueType>(HIDV2Device device, byte commandID, byte[] prefix, in _ValueType value, bool bValue)
            where _ValueType : unmanaged
        {
            int headerLength = Marshal.SizeOf<HIDV2Device.HID_V2_HEADER>();
            int length = headerLength + prefix.Length + (bValue ? sizeof(_ValueType) : 0);
            // Unmanaged buffer sized exactly to length, freed in finally whether the send
            // succeeds, fails or throws.
            IntPtr msg = Marshal.AllocHGlobal(length);
            try
            {
                Marshal.StructureToPtr(new HIDV2Device.HID_V2_HEADER(HIDV2Device.FEATURE_ID, commandID), msg, false);
                Marshal.Copy(prefix, 0, msg + headerLength, prefix.Length);
                // The value is stored by a raw pointer write right after the prefix; the unmanaged
                // constraint makes sizeof(_ValueType) its byte count.
                if (bValue)
                {
                    *(_ValueType*)(msg + headerLength + prefix.Length) = value;
                }
                bool bRet = device.SendFeatureReport((uint)length, msg);
                if (!bRet)
                {
                    QEDebug.Log.Warning($"Handle={device.GetHandle()} [HIDV2] [Output ] command 0x{commandID:X2} failed.");
                }
                return bRet;
            }
            finally
            {
                Marshal.FreeHGlobal(msg);
            }
        }
    }

    /// <summary>Asks the device for one feature of its information (command DEV_INFO).</summary>
    public class FuncHIDV2GetDevInfo<_Property>
    {
        public class Service : FuncController
        {
            private readonly byte m_FeatureID;
            private volatile HIDV2Device? m_pHIDDevice;

            /// <summary>
            /// The cast keeps the low byte of featureID, which is sent as the one-byte prefix.
            /// </summary>
            public Service(ushort featureID) { m_FeatureID = (byte)featureID; }

            public void Register(HIDV2Device device) { QEDebug.QE.Verify(device != null); m_pHIDDevice = device; }

            public void Unregister() { m_pHIDDevice = null; }

            public void Execute()
            {
                // The volatile field is read once into a local so a concurrent Unregister cannot
                // make it null between the check and the send.
                var device = m_pHIDDevice;
                QEDebug.QE.Verify(device != null);
                // When BeginOperation returns false nothing is sent and EndOperation is not
                // called; EndOperation runs only after a successful BeginOperation.
                if (BeginOperation() == false)
                {
                    QEDebug.Log.Warning($"Handle={device.GetHandle()} [HIDV2] [Get    ] 0x{m_FeatureID:X2} ignore. Device is disabled!");
                    return;
                }
                // Only the feature ID follows the header, since bValue is false.
                HIDV2Sender.Send(device, (byte)HIDV2Device.HIDV2CommandID.DEV_INFO, [m_FeatureID], (byte)0, false);
                EndOperation();
            }
        }
    }

    /// <summary>Writes one feature of the device information (command DEV_INFO with the value).</summary>
    public class FuncHIDV2SetDevInfo<_ValueType, _Property> where _ValueType : unmanaged
    {
        public class Service : FuncController
        {
            private readonly byte m_FeatureID;
            private volatile HIDV2Device? m_pHIDDevice;

            public Service(ushort featureID) { m_FeatureID = (byte)featureID; }

            public void Register(HIDV2Device device) { QEDebug.QE.Verify(device != null); m_pHIDDevice = device; }

            public void Unregister() { m_pHIDDevice = null; }

            public void Set(in _ValueType value)
            {
                var device = m_pHIDDevice;
                QEDebug.QE.Verify(device != null);
                if (BeginOperation() == false)
                {
                    QEDebug.Log.Warning($"Handle={device.GetHandle()} [HIDV2] [Set    ] 0x{m_FeatureID:X2} ignore. Device is disabled!");
                    return;
                }
                // The value's raw bytes follow the feature ID, so the report is header, feature
                // ID, then sizeof(_ValueType) bytes.
                HIDV2Sender.Send(device, (byte)HIDV2Device.HIDV2CommandID.DEV_INFO, [m_FeatureID], value, true);
                EndOperation();
            }
        }
    }

    /// <summary>Asks the device for one microphone notification (command MIC_NOTIFICATION).</summary>
    public class FuncHIDV2GetMicNotification<_Property>
    {
        public class Service : FuncController
        {
            private readonly byte m_FeatureID;
            private volatile HIDV2Device? m_pHIDDevice;

            public Service(byte featureID) { m_FeatureID = featureID; }

            public void Register(HIDV2Device device) { QEDebug.QE.Verify(device != null); m_pHIDDevice = device; }

            public void Unregister() { m_pHIDDevice = null; }

            public void Execute()
            {
                var device = m_pHIDDevice;
                QEDebug.QE.Verify(device != null);
                if (BeginOperation() == false)
                {
                    QEDebug.Log.Warning($"Handle={device.GetHandle()} [HIDV2] [Get    ] mic 0x{m_FeatureID:X2} ignore. Device is disabled!");
                    return;
                }
                HIDV2Sender.Send(device, (byte)HIDV2Device.HIDV2CommandID.MIC_NOTIFICATION, [m_FeatureID], (byte)0, false);
                EndOperation();
            }
        }
    }

    /// <summary>Sends a HID V2 command without payload.</summary>
    public class FuncHIDV2Command<_Property>
    {
        public class Service : FuncController
        {
            private readonly byte m_CommandID;
            private volatile HIDV2Device? m_pHIDDevice;

            public Service(byte commandID) { m_CommandID = commandID; }

            public void Register(HIDV2Device device) { QEDebug.QE.Verify(device != null); m_pHIDDevice = device; }

            public void Unregister() { m_pHIDDevice = null; }

            public void Execute()
            {
                var device = m_pHIDDevice;
                QEDebug.QE.Verify(device != null);
                if (BeginOperation() == false)
                {
                    QEDebug.Log.Warning($"Handle={device.GetHandle()} [HIDV2] [Command] 0x{m_CommandID:X2} ignore. Device is disabled!");
                    return;
                }
                // An empty prefix and no value leave the report as the header alone.
                HIDV2Sender.Send(device, m_CommandID, [], (byte)0, false);
                EndOperation();
            }
        }
    }

    /// <summary>
    /// Receives the values of one HID V2 command payload: the feature's value in a device information
    /// answer, a microphone notification, or the acknowledgement of a command.
    /// </summary>
    public class FuncHIDV2Input<_ValueType, _Property> where _ValueType : unmanaged
    {
        public class Service : IHIDMessage
        {
            private readonly byte m_CommandID;
            private readonly ushort m_FeatureID;
            private SetResp<_ValueType>? m_pSet;
            private SetResp<_ValueType>? m_pListener;

            /// <summary>
            /// Protected, so only the derived input services below create it, each fixing the
            /// command ID.
            /// </summary>
            protected Service(byte commandID, ushort featureID)
            {
                m_CommandID = commandID;
                m_FeatureID = featureID;
            }

            /// <summary>
            /// Only one setter may be bound at a time; UnbindSet must come first to replace it.
            /// </summary>
            public void BindSet(SetResp<_ValueType> set) { QEDebug.QE.Verify(m_pSet == null); m_pSet = set; }

            public void UnbindSet() { m_pSet = null; }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Register(HIDV2Device device, SetResp<_ValueType>? pListener = null)
            {
                QEDebug.QE.Verify(device != null);
                // The listener is stored before the device registration so the first message
                // already reaches it.
                m_pListener = pListener;
                device.Register(m_CommandID, m_FeatureID, this);
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Unregister(HIDV2Device device)
            {
                device.Unregister(m_CommandID, m_FeatureID);
                m_pListener = null;
            }

            public unsafe void OnMessage(uint dataLength, nint data)
            {
                _ValueType value = default;
                // The value starts zeroed and at most sizeof(_ValueType) bytes are copied: with a
                // 4-byte value, a 2-byte payload fills the first two bytes and leaves the rest
                // zero, and an 8-byte payload has its last four bytes dropped.
                Buffer.MemoryCopy((void*)data, &value, sizeof(_ValueType), Math.Min(dataLength, (uint)sizeof(_ValueType)));
                // The bound setter runs before the listener, both with the same value.
                m_pSet?.Invoke(value);
                m_pListener?.Invoke(value);
            }
        }
    }

    public class FuncHIDV2InputDevInfo<_ValueType, _Property> where _ValueType : unmanaged
    {
        public class Service : FuncHIDV2Input<_ValueType, _Property>.Service
        {
            /// <summary>
            /// Keyed by DEV_INFO and the feature ID, so answers for other features go to their own
            /// services.
            /// </summary>
            public Service(ushort featureID) : base((byte)HIDV2Device.HIDV2CommandID.DEV_INFO, featureID) { }
        }
    }

    public class FuncHIDV2InputMicNotification<_ValueType, _Property> where _ValueType : unmanaged
    {
        public class Service : FuncHIDV2Input<_ValueType, _Property>.Service
        {
            /// <summary>
            /// Keyed by MIC_NOTIFICATION and this feature ID.
            /// </summary>
            public Service(byte featureID) : base((byte)HIDV2Device.HIDV2CommandID.MIC_NOTIFICATION, featureID) { }
        }
    }

    public class FuncHIDV2Ack<_ValueType, _Property> where _ValueType : unmanaged
    {
        public class Service : FuncHIDV2Input<_ValueType, _Property>.Service
        {
            /// <summary>
            /// The acknowledged command's ID fills the feature slot of the key, so each command
            /// gets its own acknowledgement handler under DEV_ACK.
            /// </summary>
            public Service(byte commandID) : base((byte)HIDV2Device.HIDV2CommandID.DEV_ACK, commandID) { }
        }
    }
}
