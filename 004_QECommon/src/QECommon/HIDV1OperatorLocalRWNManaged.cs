/*
 * Builds a device-side property for struct values whose reads and writes go straight to an HIDV1
 * device, with no IPC buffer in between. A get function and a set function reach the device by
 * their IDs, and an input function is registered on the same device. A local reader and writer are
 * bound to the get and set functions so that Get and Set on this class forward to them. Register
 * attaches the device; Enable and Disable toggle only the get and set paths.
 */
using System.Runtime.CompilerServices;

namespace QECommon
{
    public class HIDV1OperatorLocalRWNManaged<_ValueType, _Property> where _ValueType : struct
    {
        public class BaseService
        {
            private readonly FuncHIDV1GetManaged<_ValueType, _Property>.Service m_FuncHIDV1Get;
            private readonly FuncHIDV1SetManaged<_ValueType, _Property>.Service m_FuncHIDV1Set;
            private readonly FuncHIDV1Input<_ValueType, _Property>.Service m_FuncHIDV1Input;
            private readonly FuncLocalR<_ValueType, _Property>.Local m_FuncLocalR;
            private readonly FuncLocalW<_ValueType, _Property>.Local m_FuncLocalW;

            protected BaseService(byte GetID, byte SetID, byte InputID)
            {
                m_FuncHIDV1Get = new FuncHIDV1GetManaged<_ValueType, _Property>.Service(GetID);
                m_FuncHIDV1Set = new FuncHIDV1SetManaged<_ValueType, _Property>.Service(SetID);
                m_FuncHIDV1Input = new FuncHIDV1Input<_ValueType, _Property>.Service(InputID);
                m_FuncLocalR = new FuncLocalR<_ValueType, _Property>.Local();
                m_FuncLocalW = new FuncLocalW<_ValueType, _Property>.Local();
                // These two bindings are what make Get and Set below reach the device; the
                // finalizer removes exactly these two.
                m_FuncLocalR.BindGet(m_FuncHIDV1Get.Get);
                m_FuncLocalW.BindSet(m_FuncHIDV1Set.Set);
            }

            ~BaseService()
            {
                m_FuncLocalR.UnbindGet();
                m_FuncLocalW.UnbindSet();
            }

            /// <summary>
            /// Only the get and set functions are switched on; the input function is left as it is.
            /// </summary>
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Enable()
            {
                m_FuncHIDV1Get.Enable();
                m_FuncHIDV1Set.Enable();
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Disable()
            {
                m_FuncHIDV1Get.Disable();
                m_FuncHIDV1Set.Disable();
            }

            /// <summary>
            /// All three functions are attached to the same device. The single validator is shared
            /// by the get and input paths, pHIDResp reaches only the set function, and logInterval
            /// and both listeners reach only the input function.
            /// </summary>
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Register(HIDV1Device device,
                                 int hidLength = 0,
                                 Validator<_ValueType> pValidator = null,
                                 ExecuteResp<byte> pHIDResp = null,
                                 uint logInterval = 0,
                                 SetResp<_ValueType> pInputListener = null,
                                 ILogOutputListener pLogListener = null)
            {
                m_FuncHIDV1Get.Register(device, hidLength, pValidator);
                m_FuncHIDV1Set.Register(device, pHIDResp);
                m_FuncHIDV1Input.Register(device, logInterval, pValidator, pInputListener, pLogListener);
            }

            /// <summary>
            /// Goes to the HID get function directly instead of through the local reader that Get
            /// uses, and passes the argument through unchanged.
            /// </summary>
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public _ValueType DirectGet(in _ValueType type) => m_FuncHIDV1Get.DirectGet(in type);

            /// <summary>
            /// Only the input function takes the device to detach; the get and set functions are
            /// released without it.
            /// </summary>
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Unregister(HIDV1Device device)
            {
                m_FuncHIDV1Get.Unregister();
                m_FuncHIDV1Set.Unregister();
                m_FuncHIDV1Input.Unregister(device);
            }

            /// <summary>
            /// Reads through the local reader, which the constructor bound to the HID get function.
            /// </summary>
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public _ValueType Get() => m_FuncLocalR.Get();

            /// <summary>
            /// Writes through the local writer, which the constructor bound to the HID set
            /// function.
            /// </summary>
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Set(in _ValueType value) => m_FuncLocalW.Set(in value);
        }
    }
}
