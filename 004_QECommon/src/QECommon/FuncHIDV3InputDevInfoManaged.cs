/*
 * Receives values of one HID V3 device information feature. Register subscribes this service on
 * the device twice for the feature id: once under the GET command and once under the NOTIFY
 * command, each combined with the identifier. As a result, both answers to get requests and
 * unsolicited notifications reach OnMessage. Each payload is decoded, passed through the optional
 * validator, and then given first to the bound setter and then to the input listener. Unregister
 * removes both subscriptions, using the identifier stored at registration.
 */
using System.Runtime.CompilerServices;

namespace QECommon
{
    /// <summary>
    /// Receives one feature of the HID V3 device information, from the get responses and the notifications.
    /// </summary>
    public class FuncHIDV3InputDevInfoManaged<_ValueType, _Property> where _ValueType : struct
    {
        public class Service : IHIDMessage
        {
            private readonly ushort m_FeatureID;
            private ushort m_Identifier;
            private SetResp<_ValueType>? m_pSet;
            private SetResp<_ValueType>? m_pInputListener;
            private Validator<_ValueType>? m_pValidator;

            public Service(ushort featureID)
            {
                m_FeatureID = featureID;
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
            public void Register(HIDV3Device device, SetResp<_ValueType>? pInputListener = null, Validator<_ValueType>? pValidator = null,
                ushort identifier = HIDV3Device.DIRECT, uint logInterval = 0, ILogOutputListener? pLogListener = null)
            {
                QEDebug.QE.Verify(device != null);
                // The identifier is stored so that Unregister can rebuild the same two keys
                // without being given it.
                m_Identifier = identifier;
                m_pInputListener = pInputListener;
                m_pValidator = pValidator;
                device.Register(HIDV3Device.HID_V3_HEADER.FormatCommand((ushort)HIDV3Device.HID_V3_ACTION.GET, identifier), m_FeatureID, this, logInterval, pLogListener);
                device.Register(HIDV3Device.HID_V3_HEADER.FormatCommand((ushort)HIDV3Device.HID_V3_ACTION.NOTIFY, identifier), m_FeatureID, this, logInterval, pLogListener);
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Unregister(HIDV3Device device)
            {
                device.Unregister(HIDV3Device.HID_V3_HEADER.FormatCommand((ushort)HIDV3Device.HID_V3_ACTION.GET, m_Identifier), m_FeatureID);
                device.Unregister(HIDV3Device.HID_V3_HEADER.FormatCommand((ushort)HIDV3Device.HID_V3_ACTION.NOTIFY, m_Identifier), m_FeatureID);
                // The setter bound through BindSet is left in place; only UnbindSet removes it.
                m_pInputListener = null;
                m_pValidator = null;
            }

            public void OnMessage(uint dataLength, nint data)
            {
                var value = HIDMarshal.Read<_ValueType>(data, (int)dataLength);
                if (m_pValidator != null)
                {
                    // The validator's result replaces the decoded value, so the setter and the
                    // listener both see the validated value.
                    value = m_pValidator(value);
                }
                m_pSet?.Invoke(value);
                m_pInputListener?.Invoke(value);
            }
        }
    }

    public class FuncHIDV3InputDevInfoUnmanaged<_ValueType, _Property> : FuncHIDV3InputDevInfoManaged<_ValueType, _Property>
        where _ValueType : unmanaged
    {
    }
}
