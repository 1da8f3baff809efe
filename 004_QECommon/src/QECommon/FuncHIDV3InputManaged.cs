/*
 * Receives input reports for one HID V3 command and treats the whole payload as the value.
 * Register combines the command id with the identifier into a single key and subscribes this
 * service under it. Each incoming message is decoded and passed first to the bound setter and then
 * to the response callback. Unregister removes the subscription by the stored key.
 */
using System.Runtime.CompilerServices;

namespace QECommon
{
    /// <summary>
    /// Receives the input reports of one HID V3 command; the payload is the value.
    /// </summary>
    public class FuncHIDV3InputManaged<_ValueType, _Property> where _ValueType : struct
    {
        public class Service : IHIDMessage
        {
            private readonly ushort m_CommandID;
            private int m_RegisteredID;
            private SetResp<_ValueType>? m_pSet;
            private SetResp<_ValueType>? m_pResp;

            public Service(ushort commandID)
            {
                m_CommandID = commandID;
            }

            public void BindSet(SetResp<_ValueType> set)
            {
                // Only one setter may be bound at a time; call UnbindSet before binding another.
                QEDebug.QE.Verify(m_pSet == null);
                m_pSet = set;
            }

            public void UnbindSet()
            {
                m_pSet = null;
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Register(HIDV3Device device, SetResp<_ValueType>? pResp = null, ushort identifier = HIDV3Device.DIRECT, uint logInterval = 0)
            {
                QEDebug.QE.Verify(device != null);
                m_pResp = pResp;
                // The combined key is kept so that Unregister removes exactly the subscription
                // made here.
                m_RegisteredID = HIDV3Device.HID_V3_HEADER.FormatCommand(m_CommandID, identifier);
                device.Register(m_RegisteredID, this, logInterval);
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Unregister(HIDV3Device device)
            {
                device.Unregister(m_RegisteredID);
                // The setter stays bound; only UnbindSet clears it.
                m_pResp = null;
            }

            public void OnMessage(uint dataLength, nint data)
            {
                // The length comes in as uint and is cast to int for Read.
                var value = HIDMarshal.Read<_ValueType>(data, (int)dataLength);
                m_pSet?.Invoke(value);
                m_pResp?.Invoke(value);
            }
        }
    }

    public class FuncHIDV3InputUnmanaged<_ValueType, _Property> : FuncHIDV3InputManaged<_ValueType, _Property>
        where _ValueType : unmanaged
    {
    }
}
