/*
 * Wraps HID feature-report traffic for writing, reading and commanding one device property, using
 * small generic service classes that each have a nested Service. A Service is bound to a device by
 * Register, and Unregister must clear that binding before the Service is finalized, because each
 * finalizer verifies that both references are null. Every operation starts with BeginOperation
 * from FuncController. If that returns false, the operation logs, then reports failure or returns
 * a default value, and skips EndOperation. Otherwise it builds a message tagged with the stored
 * property or command ID, sends or fetches it as a feature report, logs the bytes in hex, and
 * finishes with EndOperation.
 */
using QEDebug;
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using static QECommon.StringConvert;

namespace QECommon
{
    // since 2024/04/28
    //
    // Struct layout mapping over unmanaged memory for standardizing and simplifying HID Report communication
    // Concepts and Data Structures
    // HID_MSG_HEADER
    //     - The fixed header part of all HID messages (see @QERawHID.h)
    // HID_UNMANAGED_MSG<_ValueType>
    //     - Maps the HID_MSG_HEADER followed by a fixed length value onto unmanaged memory.
    // HID_MANAGED_MSG<_ValueType>
    //     - A managed message for passing custom length data.
    // FuncHIDV1GetUnmanaged<_ValueType, _Property>
    //     - A class template for Getting attributes/properties of a device.
    // FuncHIDV1SetUnmanaged<_ValueType, _Property>
    //     - A class template for Setting attributes/properties of a device.
    // FuncHIDV1GetManaged<_ValueType, _Property>
    //     - A version of FuncHIDV1GetUnmanaged for managed struct type.
    // FuncHIDV1SetManaged<_ValueType, _Property>
    //     - A version of FuncHIDV1SetUnmanaged for managed struct type.
    // FuncHIDV1Command<_Property>
    //     - A class template for sending commands to a device.
    //
    public class FuncHIDV1SetUnmanaged<_ValueType, _Property> where _ValueType : unmanaged
    {
        public FuncHIDV1SetUnmanaged() { }

        /// <summary>
        /// Holds the property ID given at construction and the device and result callback bound by
        /// Register, and writes fixed-size unmanaged values as a single feature report.
        /// </summary>
        public class Service : FuncController
        {
            public Service(byte propID)
            {
                m_PropID=propID;
            }

            /// <summary>
            /// Verifies that Unregister ran before collection; the type name of _Property in the
            /// message identifies which property was left bound.
            /// </summary>
            ~Service()
            {
                QE.Verify(m_pHIDDevice == null,    $"{typeof(_Property)}");
                QE.Verify(m_pResultCapture == null);
            }

            /// <summary>
            /// Binding is one-shot: a second Register without an intervening Unregister fails the
            /// verifications, so rebinding to another device must go through Unregister first.
            /// </summary>
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Register(HIDV1Device hidDevice, ExecuteResp<byte> resp)
            {
                QE.Verify(hidDevice != null);
                QE.Verify(m_pHIDDevice == null, $"{typeof(_Property)}");
                QE.Verify(m_pResultCapture == null);

                m_pHIDDevice=hidDevice;
                m_pResultCapture=resp;
            }
            /// <summary>
            /// Clears the device and callback together so the finalizer's checks pass; calling it
            /// when nothing is bound does nothing.
            /// </summary>
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Unregister()
            {
                if(m_pHIDDevice != null)
                {
                    m_pHIDDevice=null;
                    m_pResultCapture=null;
                }
            }

            /// <summary>
            /// The value is passed by readonly reference. The outcome reaches the caller only
            /// through the registered callback, as BYTE.Convert(true) on a successful send and
            /// BYTE.Convert(false) when the device is disabled or the send fails.
            /// </summary>
            public void Set(in _ValueType value)
            {
                QE.Verify(m_pHIDDevice != null);
                // A false result means the operation was refused; the early return skips
                // EndOperation, matching the fact that no operation was begun.
                if(BeginOperation()==false)
                {
                    Log.Warning($"Handle={m_pHIDDevice.GetHandle()} [HIDV1] [Set    ] 0x{m_PropID:X} ignore. Device is disabled!");
                    m_pResultCapture?.Invoke(BYTE.Convert(false));
                    return;
                }
                // Opened state is only checked after BeginOperation succeeds, so a disabled device
                // is reported as ignored rather than failing this verification.
                QE.Verify(m_pHIDDevice.IsOpened());

                // The message lays the header, tagged with m_PropID, directly in front of the
                // value, so it can be sent as one contiguous report.
                var msg=new HID_UNMANAGED_MSG<_ValueType>(m_PropID, value);
                Log.Info($"Handle={m_pHIDDevice.GetHandle()} [HIDV1] [Set    ] 0x{StructToHexString(msg)}");
                // The length covers the whole message struct (header plus value), and the header
                // field is the start of the buffer handed to the device.
                if(m_pHIDDevice.SendFeatureReport((uint)Marshal.SizeOf<HID_UNMANAGED_MSG<_ValueType>>(msg), msg.Header)==false)
                {
                    Log.Warning($"Handle={m_pHIDDevice.GetHandle()} [HIDV1] [Set    ] 0x{m_PropID:X} failed.");
                    m_pResultCapture?.Invoke(BYTE.Convert(false));
                }
                else
                {
                    m_pResultCapture?.Invoke(BYTE.Convert(true));
                }
                // Reached on both the success and failure branches, so every operation that passed
                // BeginOperation is closed exactly once.
                EndOperation();
            }

            /// <summary>
            /// Written into the header's message ID for every Set and also shown in log lines in
            /// hex, for example 26 logs as 0x1A.
            /// </summary>
            private byte m_PropID;

            /// <summary>
            /// Marked volatile because the binding can be cleared by Unregister while other code
            /// reads it; each Set reads it several times.
            /// </summary>
            private volatile HIDV1Device?       m_pHIDDevice;
            private ExecuteResp<byte>?          m_pResultCapture;
        };
    }

    /// <summary>
    /// Same contract as FuncHIDV1SetUnmanaged, but for any struct type, marshalled into a
    /// separately allocated message instead of being laid out in place.
    /// </summary>
    public class FuncHIDV1SetManaged<_ValueType, _Property> where _ValueType : struct
    {
        public FuncHIDV1SetManaged() { }

        public class Service : FuncController
        {
            public Service(byte propID)
            {
                m_PropID=propID;
            }

            ~Service()
            {
                QE.Verify(m_pHIDDevice == null, $"{typeof(_Property)}");
                QE.Verify(m_pResultCapture == null);
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Register(HIDV1Device hidDevice, ExecuteResp<byte> resp)
            {
                QE.Verify(hidDevice != null);
                QE.Verify(m_pHIDDevice == null, $"{typeof(_Property)}");
                QE.Verify(m_pResultCapture == null);

                m_pHIDDevice=hidDevice;
                m_pResultCapture=resp;
            }
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Unregister()
            {
                if(m_pHIDDevice != null)
                {
                    m_pHIDDevice=null;
                    m_pResultCapture=null;
                }
            }

            public void Set(in _ValueType value)
            {
                QE.Verify(m_pHIDDevice != null);
                if(BeginOperation()==false)
                {
                    Log.Warning($"Handle={m_pHIDDevice.GetHandle()} [HIDV1] [Set    ] 0x{m_PropID:X} ignore. Device is disabled!");
                    m_pResultCapture?.Invoke(BYTE.Convert(false));
                    return;
                }
                QE.Verify(m_pHIDDevice.IsOpened());

                // The trailing 0 is the length argument; the message size then comes from
                // msg.GetLength(), which is used both for logging and for the send.
                var msg=new HID_MANAGED_MSG<_ValueType>(m_PropID, value, 0);
                Log.Info($"Handle={m_pHIDDevice.GetHandle()} [HIDV1] [Set    ] 0x{IntptrToHexString(msg.Msg, (int)msg.GetLength())}");
                // Sends the message's own buffer rather than a struct reference, since the value
                // has been marshalled into msg.Msg.
                if(m_pHIDDevice.SendFeatureReport(msg.GetLength(), msg.Msg)==false)
                {
                    Log.Warning($"Handle={m_pHIDDevice.GetHandle()} [HIDV1] [Set    ] 0x{m_PropID:X} failed.");
                    m_pResultCapture?.Invoke(BYTE.Convert(false));
                }
                else
                {
                    m_pResultCapture?.Invoke(BYTE.Convert(true));
                }
                // Release comes after the send and the hex log, both of which read msg.Msg. It
                // runs on both outcomes, before EndOperation.
                msg.Release();
                EndOperation();
            }

            private byte m_PropID;

            private volatile HIDV1Device?       m_pHIDDevice;
            private ExecuteResp<byte>?          m_pResultCapture;
        };
    }


    /// <summary>
    /// Sends a value-less command identified only by a command ID, with an optional fixed report
    /// length chosen at Register.
    /// </summary>
    public class FuncHIDV1Command<_Property>
    {
        public FuncHIDV1Command() { }

        public class Service : FuncController
        {
            public Service(byte commandID)
            {
                m_CommandID=commandID;
            }

            ~Service()
            {
                QE.Verify(m_pHIDDevice == null, $"{typeof(_Property)}");
                QE.Verify(m_pResultCapture == null);
            }

            /// <summary>
            /// The hidLength given here decides the report shape for every later Execute; it is
            /// kept until the next Register.
            /// </summary>
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Register(HIDV1Device hidDevice, ExecuteResp<byte> resp, int hidLength)
            {
                QE.Verify(hidDevice != null);
                QE.Verify(m_pHIDDevice == null, $"{typeof(_Property)}");
                QE.Verify(m_pResultCapture == null);

                m_pHIDDevice=hidDevice;
                m_pResultCapture=resp;
                m_HIDLength=hidLength;
            }
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Unregister()
            {
                if(m_pHIDDevice != null)
                {
                    m_pHIDDevice=null;
                    m_pResultCapture=null;
                }
            }

            /// <summary>
            /// The result is reported only through the callback, with BYTE.Convert(false) for a
            /// disabled device or failed send and BYTE.Convert(true) on success.
            /// </summary>
            public void Execute()
            {
                QE.Verify(m_pHIDDevice != null);
                if(BeginOperation()==false)
                {
                    Log.Warning($"Handle={m_pHIDDevice.GetHandle()} [HIDV1] [Command] 0x{m_CommandID:X} ignore. Device is disabled!");
                    m_pResultCapture?.Invoke(BYTE.Convert(false));
                    return;
                }
                QE.Verify(m_pHIDDevice.IsOpened());

                // A positive length, such as Register(dev, resp, 8), builds a command message from
                // that length. Zero or a negative value, such as Register(dev, resp, 0), sends
                // only a bare header.
                if(m_HIDLength > 0)
                {
                    // This message owns a buffer that is released right after the send, inside
                    // this branch.
                    var msg=new HID_COMMAND_MSG(m_CommandID, m_HIDLength);

                    Log.Info($"Handle={m_pHIDDevice.GetHandle()} [HIDV1] [Command] 0x{IntptrToHexString(msg.Msg, (int)msg.GetLength())}");
                    if(m_pHIDDevice.SendFeatureReport(msg.GetLength(), msg.Msg)==false)
                    {
                        Log.Warning($"Handle={m_pHIDDevice.GetHandle()} [HIDV1] [Command] 0x{m_CommandID:X} failed.");
                        m_pResultCapture?.Invoke(BYTE.Convert(false));
                    }
                    else
                    {
                        m_pResultCapture?.Invoke(BYTE.Convert(true));
                    }
                    msg.Release();
                }
                else
                {
                    // No payload follows the header, so the report size is just Marshal.SizeOf of
                    // the header and the command ID is its only content.
                    var msg = new QEHID.HID_MSG_HEADER() { MsgID = m_CommandID };

                    // HID命令で送信する値はHIDデバイスの実装に依存しているので、ここでログに出力。
                    Log.Info($"Handle={m_pHIDDevice.GetHandle()} [HIDV1] [Command] 0x{StructToHexString(msg)}");
                    if(m_pHIDDevice.SendFeatureReport((uint)Marshal.SizeOf<QEHID.HID_MSG_HEADER>(msg), msg)==false)
                    {
                        Log.Warning($"Handle={m_pHIDDevice.GetHandle()} [HIDV1] [Command] 0x{m_CommandID:X} failed.");
                        m_pResultCapture?.Invoke(BYTE.Convert(false));
                    }
                    else
                    {
                        m_pResultCapture?.Invoke(BYTE.Convert(true));
                    }
                }
                EndOperation();
            }

            private readonly byte m_CommandID;

            private volatile HIDV1Device?       m_pHIDDevice;
            /// <summary>
            /// Stored by Register alongside the device, but not cleared by Unregister.
            /// </summary>
            private int                     m_HIDLength;
            private ExecuteResp<byte>?      m_pResultCapture;
        };
    }
    /// <summary>
    /// Reads a property back from the device. The registered length selects either a sized managed
    /// message or a fixed-size unmanaged struct, and an optional validator can transform the value
    /// that is returned.
    /// </summary>
    public class FuncHIDV1GetUnmanaged<_ValueType, _Property> where _ValueType : unmanaged
    {
        public FuncHIDV1GetUnmanaged() { }

        public class Service : FuncController
        {
            public Service(byte propID)
            {
                m_PropID=propID;
            }

            ~Service()
            {
                QE.Verify(m_pHIDDevice == null, $"{typeof(_Property)}");
                QE.Verify(m_pValidator == null);
            }

            /// <summary>
            /// A null validator means values are returned as received; otherwise every successful
            /// read is passed through it.
            /// </summary>
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Register(HIDV1Device hidDevice, int hidLength, Validator<_ValueType>? pValidator)
            {
                QE.Verify(hidDevice != null);
                QE.Verify(m_pHIDDevice == null, $"{typeof(_Property)}");
                QE.Verify(m_pValidator == null);

                m_pHIDDevice=hidDevice;
                m_HIDLength=hidLength;
                m_pValidator=pValidator;
            }
            /// <summary>
            /// Unlike the setters, this clears both fields without checking whether anything was
            /// bound, so calling it twice is harmless.
            /// </summary>
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Unregister()
            {
                m_pHIDDevice=null;
                m_pValidator=null;
            }

            /// <summary>
            /// Sends a request with a default value in the payload and returns what the device
            /// wrote back. On any failure, including a disabled device, it returns
            /// default(_ValueType) without calling the validator.
            /// </summary>
            public _ValueType Get()
            {
                QE.Verify(m_pHIDDevice != null);
                if(BeginOperation()==false)
                {
                    Log.Warning($"Handle={m_pHIDDevice.GetHandle()} [HIDV1] [Get    ] 0x{m_PropID:X} ignore. Device is disabled!");
                    return default(_ValueType);
                }
                QE.Verify(m_pHIDDevice.IsOpened());


                // A positive length, such as Register(dev, 16, v), selects a managed message of
                // that length. Zero or a negative value makes the report exactly the size of
                // HID_UNMANAGED_MSG for this type.
                if(m_HIDLength > 0)
                {
                    var msg=new HID_MANAGED_MSG<_ValueType>(m_PropID, default(_ValueType), m_HIDLength);
                    // GetFeatureReport takes the buffer by ref, so the device's reply lands in
                    // msg.Msg and is read from there afterwards.
                    if(m_pHIDDevice.GetFeatureReport(msg.GetLength(), ref msg.Msg)==true)
                    {
                        Log.Info($"Handle={m_pHIDDevice.GetHandle()} [HIDV1] [Get    ] 0x{IntptrToHexString(msg.Msg, (int)msg.GetLength())}");
                        // The value is pulled out of the buffer before Release on the next line,
                        // so the buffer is still valid at this point.
                        var value=m_pValidator==null ? msg.Get() : m_pValidator(msg.Get());
                        // This successful path releases and ends the operation itself and returns
                        // early; the failure branch releases separately and falls through to the
                        // shared EndOperation below.
                        msg.Release();
                        EndOperation();
                        return value;
                    }
                    else
                    {
                        msg.Release();
                        Log.Warning($"Handle={m_pHIDDevice.GetHandle()} [HIDV1] [Get    ] 0x{m_PropID:X} failed.");
                    }
                }
                else
                {
                    var msg=new HID_UNMANAGED_MSG<_ValueType>(m_PropID, default(_ValueType));
                    // The reply is written back starting at the header; msg.Value, which follows
                    // the header in the struct, is read afterwards as the result.
                    if(m_pHIDDevice.GetFeatureReport((uint)Marshal.SizeOf<HID_UNMANAGED_MSG<_ValueType>>(msg), ref msg.Header)==true)
                    {
                        Log.Info($"Handle={m_pHIDDevice.GetHandle()} [HIDV1] [Get    ] 0x{StructToHexString(msg)}");
                        EndOperation();
                        return m_pValidator==null ? msg.Value : m_pValidator(msg.Value);
                    }
                    else
                    {
                        Log.Warning($"[HIDV1] [Get    ] 0x{m_PropID:X} failed.");
                    }
                }
                // Shared exit for both failed-read branches, keeping BeginOperation and
                // EndOperation paired when no value was obtained.
                EndOperation();
                return default(_ValueType);
            }

            /// <summary>
            /// Same as Get, except the request buffer starts out holding the caller's value instead
            /// of default, so whatever the caller placed in it goes out with the request.
            /// </summary>
            public _ValueType DirectGet(in _ValueType type)
            {
                QE.Verify(m_pHIDDevice != null);
                if(BeginOperation()==false)
                {
                    Log.Warning($"Handle={m_pHIDDevice.GetHandle()} [HIDV1] [Get    ] 0x{m_PropID:X} ignore. Device is disabled!");
                    return default(_ValueType);
                }
                QE.Verify(m_pHIDDevice.IsOpened());

                if(m_HIDLength > 0)
                {
                    var msg=new HID_MANAGED_MSG<_ValueType>(m_PropID, type, m_HIDLength);
                    if(m_pHIDDevice.GetFeatureReport(msg.GetLength(), ref msg.Msg)==true)
                    {
                        Log.Info($"Handle={m_pHIDDevice.GetHandle()} [HIDV1] [Get    ] 0x{StringConvert.IntptrToHexString(msg.Msg, (int)msg.GetLength())}");
                        var value=m_pValidator==null ? msg.Get() : m_pValidator(msg.Get());
                        msg.Release();
                        EndOperation();
                        return value;
                    }
                    else
                    {
                        msg.Release();
                        Log.Warning($"Handle={m_pHIDDevice.GetHandle()} [HIDV1] [Get    ] 0x{m_PropID:X} failed.");
                    }
                }
                else
                {
                    var msg=new HID_UNMANAGED_MSG<_ValueType>(m_PropID, type);
                    if(m_pHIDDevice.GetFeatureReport((uint)Marshal.SizeOf<HID_UNMANAGED_MSG<_ValueType>>(msg), ref msg.Header)==true)
                    {
                        Log.Info($"Handle={m_pHIDDevice.GetHandle()} [HIDV1] [Get    ] 0x{StringConvert.StructToHexString(msg)}");
                        EndOperation();
                        return m_pValidator==null ? msg.Value : m_pValidator(msg.Value);
                    }
                    else
                    {
                        Log.Warning($"[HIDV1] [Get    ] 0x{m_PropID:X} failed.");
                    }
                }
                EndOperation();
                return default(_ValueType);
            }

            private byte m_PropID;

            private volatile HIDV1Device?       m_pHIDDevice;
            /// <summary>
            /// Only its sign matters to Get and DirectGet, for choosing between the managed and
            /// unmanaged paths; its actual value is passed on as the managed message length.
            /// </summary>
            private int                     m_HIDLength;
            /// <summary>
            /// Applied after a successful read, and its return value replaces the raw value.
            /// </summary>
            private Validator<_ValueType>?  m_pValidator;
        };
    }

    /// <summary>
    /// Managed-struct counterpart of FuncHIDV1GetUnmanaged. The managed message is always used,
    /// with the registered length, and there is no fixed-size path.
    /// </summary>
    public class FuncHIDV1GetManaged<_ValueType, _Property> where _ValueType : struct
    {
        public FuncHIDV1GetManaged() { }

        public class Service : FuncController
        {
            public Service(byte propID)
            {
                m_PropID=propID;
            }

            ~Service()
            {
                QE.Verify(m_pHIDDevice == null, $"{typeof(_Property)}");
                QE.Verify(m_pValidator == null);
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Register(HIDV1Device hidDevice, int hidLength, Validator<_ValueType>? pValidator)
            {
                QE.Verify(hidDevice != null);
                QE.Verify(m_pHIDDevice == null, $"{typeof(_Property)}");
                QE.Verify(m_pValidator == null);

                m_pHIDDevice=hidDevice;
                m_HIDLength=hidLength;
                m_pValidator=pValidator;
            }
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Unregister()
            {
                m_pHIDDevice=null;
                m_pValidator=null;
            }

            public _ValueType Get()
            {
                QE.Verify(m_pHIDDevice != null);
                if(BeginOperation()==false)
                {
                    Log.Warning($"Handle={m_pHIDDevice.GetHandle()} [HIDV1] [Get    ] 0x{m_PropID:X} ignore. Device is disabled!");
                    // A disabled device yields a freshly constructed _ValueType, and the validator
                    // is not called.
                    return new _ValueType();
                }
                QE.Verify(m_pHIDDevice.IsOpened());


                // The request is seeded with new _ValueType() and sized by m_HIDLength, whatever
                // its sign.
                var msg=new HID_MANAGED_MSG<_ValueType>(m_PropID, new _ValueType(), m_HIDLength);
                if(m_pHIDDevice.GetFeatureReport(msg.GetLength(), ref msg.Msg)==true)
                {
                    Log.Info($"Handle={m_pHIDDevice.GetHandle()} [HIDV1] [Get    ] 0x{IntptrToHexString(msg.Msg, (int)msg.GetLength())}");
                }
                else
                {
                    Log.Warning($"Handle={m_pHIDDevice.GetHandle()} [HIDV1] [Get    ] 0x{m_PropID:X} failed.");
                }
                // This runs whether or not the read succeeded. On failure the value comes from
                // whatever msg holds, still passed through the validator, and Release and
                // EndOperation follow on every path after BeginOperation.
                var value=m_pValidator==null ? msg.Get() : m_pValidator(msg.Get());
                msg.Release();
                EndOperation();

                return value;
            }

            /// <summary>
            /// Like Get, but the request buffer starts with the caller's value rather than a new
            /// default.
            /// </summary>
            public _ValueType DirectGet(in _ValueType type)
            {
                QE.Verify(m_pHIDDevice != null);
                if(BeginOperation()==false)
                {
                    Log.Warning($"Handle={m_pHIDDevice.GetHandle()} [HIDV1] [Get    ] 0x{m_PropID:X} ignore. Device is disabled!");
                    return new _ValueType();
                }
                QE.Verify(m_pHIDDevice.IsOpened());


                var msg=new HID_MANAGED_MSG<_ValueType>(m_PropID, type, m_HIDLength);
                if(m_pHIDDevice.GetFeatureReport(msg.GetLength(), ref msg.Msg)==true)
                {
                    Log.Info($"Handle={m_pHIDDevice.GetHandle()} [HIDV1] [Get    ] 0x{IntptrToHexString(msg.Msg, (int)msg.GetLength())}");
                }
                else
                {
                    Log.Warning($"Handle={m_pHIDDevice.GetHandle()} [HIDV1] [Get    ] 0x{m_PropID:X} failed.");
                }
                // As in Get, the extraction, validator call, Release and EndOperation run after
                // both the success and failure branches.
                var value=m_pValidator==null ? msg.Get() : m_pValidator(msg.Get());
                msg.Release();
                EndOperation();

                return value;
            }

            private byte m_PropID;

            private volatile HIDV1Device?       m_pHIDDevice;
            private int                     m_HIDLength;
            private Validator<_ValueType>?  m_pValidator;
        };
    }
}
