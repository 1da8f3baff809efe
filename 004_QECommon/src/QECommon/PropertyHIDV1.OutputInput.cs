/*
 * Sends property values and commands to an HIDV1 device, and routes incoming device messages to
 * callbacks, through nested Service classes keyed by a one-byte property or command ID. Output
 * services work in this order: they check BeginOperation, build a message, write it with
 * WriteOutputReport, report success as a byte through an optional ExecuteResp callback, and end
 * with EndOperation. Input services register themselves with the device under their ID. The device
 * then calls OnMessage, which reads the value that follows the message header and passes it to the
 * bound callbacks. Register must come before use, and several finalizers verify that Unregister
 * cleared the fields. HIDV1Assistant.GetData wraps a single feature-report read, and
 * HIDV1LightingConfig uses it to fetch animation and key-frame data for each LED group.
 */
#define QE_DEBUG_L1

using System;
using System.Text;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using QEDebug;

namespace QECommon
{
/// <summary>
/// Output wrapper for unmanaged value types, whose message is written straight from a struct, so no
/// buffer needs releasing.
/// </summary>
public class FuncHIDV1OutputUnmanaged<_ValueType, _Property> where _ValueType: unmanaged
{
    public class Service : FuncController
    {
        /// <summary>
        /// One-byte property ID placed in every outgoing message and shown in hex in the log lines.
        /// </summary>
        private byte m_PropID;
        private volatile HIDV1Device? m_pHIDDevice; // NOTE 外部释放时 由于线程访问原因 可能置为NULL 而在写入时判断失败
        /// <summary>
        /// Optional result callback, called exactly once per Set with BYTE.Convert(true) or
        /// BYTE.Convert(false).
        /// </summary>
        private ExecuteResp<byte>? m_pResultCapture;
        /// <summary>
        /// Created in Register from logInterval. It decides whether each Info log of an outgoing
        /// message is actually emitted.
        /// </summary>
        private LogIntervalProcessor? m_pLogIntervalProcessor;

        #region Main Control
        public Service(byte propID)
        {
            m_PropID = propID;
        }
        /// <summary>
        /// Verifies that Unregister ran before collection. The property type is included in the
        /// message to identify which service was left registered.
        /// </summary>
        ~Service()
        {
            QE.Verify(m_pHIDDevice == null, $"{typeof(_Property)}");
            QE.Verify(m_pResultCapture == null);
        }
        #endregion

        #region Public Interface
        /// <summary>
        /// Each field must still be null, so a second Register without an Unregister in between
        /// trips a verification. The resp argument may be null, and then Set reports nothing.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Register(HIDV1Device hidDevice, ExecuteResp<byte>? resp, uint logInterval)
        {
            QE.Verify(hidDevice != null);
            QE.Verify(m_pHIDDevice == null, $"{typeof(_Property)}");
            QE.Verify(m_pResultCapture == null);
            QE.Verify(m_pLogIntervalProcessor == null);

            m_pLogIntervalProcessor = new LogIntervalProcessor(logInterval);
            m_pHIDDevice = hidDevice;
            m_pResultCapture = resp;
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Unregister()
        {
            // The device field acts as the registered flag, so calling Unregister again does
            // nothing. Clearing the log processor too is what lets the next Register pass its
            // checks.
            if (m_pHIDDevice != null)
            {
                m_pHIDDevice = null;
                m_pResultCapture = null;
                m_pLogIntervalProcessor = null;
            }
        }
        #endregion Public Interface

        /// <summary>
        /// Requires a prior Register. When BeginOperation refuses, the value is dropped and the
        /// callback gets false; otherwise the message is written and the callback gets the write
        /// result.
        /// </summary>
        public void Set(in _ValueType value)
        {
            QE.Verify(m_pHIDDevice != null);

            // This early return skips EndOperation, which is called only on the path where
            // BeginOperation returned true.
            if (!BeginOperation())
            {
                QEDebug.Log.Warning($"Handle={m_pHIDDevice.GetHandle()} [HIDV1] [Output ] 0x{m_PropID:X} ignore. Device is disabled!");
                if (m_pResultCapture != null)
                {
                    byte success = BYTE.Convert(false);
                    m_pResultCapture(in success);
                }
                return;
            }

            QE.Verify(m_pHIDDevice.IsOpened());
            QE.Verify(m_pLogIntervalProcessor != null);

            // The property ID and the value are packed into one unmanaged struct, so
            // Marshal.SizeOf(msg) gives the full report length.
            HID_UNMANAGED_MSG<_ValueType> msg = new(m_PropID, value);
            // The lambda only runs when the log processor lets it through. It reads m_pHIDDevice
            // at that moment, not at capture time.
            m_pLogIntervalProcessor!.OutputLog(() =>
            {
                QEDebug.Log.Info($"Handle={m_pHIDDevice.GetHandle()} [HIDV1] [Output ] 0x{StringConvert.StructToHexString(msg)}");
            });
            // The length passed covers the whole message struct, including the value, even though
            // msg.Header is the argument handed over.
            if (!m_pHIDDevice.WriteOutputReport((uint)Marshal.SizeOf(msg), msg.Header))
            {
                QEDebug.Log.Warning($"Handle={m_pHIDDevice.GetHandle()} [HIDV1] [Output ] 0x{m_PropID:X} failed.");
                if (m_pResultCapture != null)
                {
                    byte success = BYTE.Convert(false);
                    m_pResultCapture(in success);
                }
            }
            else
            {
                if (m_pResultCapture != null)
                {
                    byte success = BYTE.Convert(true);
                    m_pResultCapture(in success);
                }
            }

            // Reached after both a failed and a successful write, pairing with the BeginOperation
            // above.
            EndOperation();
        }
    }
}

/// <summary>
/// Output wrapper for struct values marshalled into an unmanaged buffer. That buffer must be
/// released after each write.
/// </summary>
public class FuncHIDV1OutputManaged<_ValueType, _Property> where _ValueType: struct
{
    public class Service : FuncController
    {
        private byte m_PropID;
        private volatile HIDV1Device? m_pHIDDevice; // NOTE 外部释放时 由于线程访问原因 可能置为NULL 而在写入时判断失败
        private ExecuteResp<byte>? m_pResultCapture;
        private LogIntervalProcessor? m_pLogIntervalProcessor;

        #region Main Control
        public Service(byte propID)
        {
            m_PropID = propID;
        }
        ~Service()
        {
            QE.Verify(m_pHIDDevice == null, $"{typeof(_Property)}");
            QE.Verify(m_pResultCapture == null);
        }
        #endregion

        #region Public Interface
        /// <summary>
        /// Same preconditions as the unmanaged variant: every field null and a non-null device.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Register(HIDV1Device hidDevice, ExecuteResp<byte>? resp, uint logInterval)
        {
            QE.Verify(hidDevice != null);
            QE.Verify(m_pHIDDevice == null, $"{typeof(_Property)}");
            QE.Verify(m_pResultCapture == null);
            QE.Verify(m_pLogIntervalProcessor == null);

            m_pLogIntervalProcessor = new LogIntervalProcessor(logInterval);
            m_pHIDDevice = hidDevice;
            m_pResultCapture = resp;
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Unregister()
        {
            if (m_pHIDDevice != null)
            {
                m_pHIDDevice = null;
                m_pResultCapture = null;
                m_pLogIntervalProcessor = null;
            }
        }
        #endregion Public Interface

        /// <summary>
        /// Same flow as the unmanaged Set, except that the payload lives in msg.Msg with length
        /// msg.GetLength().
        /// </summary>
        public void Set(in _ValueType value)
        {
            QE.Verify(m_pHIDDevice != null);

            if (!BeginOperation())
            {
                QEDebug.Log.Warning($"Handle={m_pHIDDevice.GetHandle()} [HIDV1] [Output ] 0x{m_PropID:X} ignore. Device is disabled!");
                if (m_pResultCapture != null)
                {
                    byte success = BYTE.Convert(false);
                    m_pResultCapture(in success);
                }
                return;
            }
            
            QE.Verify(m_pHIDDevice.IsOpened());
            QE.Verify(m_pLogIntervalProcessor != null);

            // The value is passed by reference and marshalled into a buffer owned by msg, which is
            // freed by Release below.
            HID_MANAGED_MSG<_ValueType> msg = new (m_PropID, in value);
            m_pLogIntervalProcessor!.OutputLog(() =>
            {
                // Logs the marshalled bytes from the buffer rather than the struct, so the output
                // matches what is written.
                QEDebug.Log.Info($"Handle={m_pHIDDevice.GetHandle()} [HIDV1] [Output ] 0x{StringConvert.IntptrToHexString(msg.Msg, (int)msg.GetLength())}");
            });
            if (!m_pHIDDevice.WriteOutputReport((uint)msg.GetLength(), msg.Msg))
            {
                QEDebug.Log.Warning($"Handle={m_pHIDDevice.GetHandle()} [HIDV1] [Output ] 0x{m_PropID:X} failed.");
                if (m_pResultCapture != null)
                {
                    byte success = BYTE.Convert(false);
                    m_pResultCapture(in success);
                }
            }
            else
            {
                if (m_pResultCapture != null)
                {
                    byte success = BYTE.Convert(true);
                    m_pResultCapture(in success);
                }
            }

            // The buffer is released whichever way the write went, and before EndOperation. If the
            // disabled path returns early, no message is ever created.
            msg.Release();

            EndOperation();
        }

    }
}

/// <summary>
/// Sends a bare command consisting only of a message header, with no value.
/// </summary>
public class FuncHIDV1OutputCommand<_Property>
{
    public class Service : FuncController
    {
        // NOTE HID CMD info
        private readonly byte m_CommandID;
        // NOTE Runtime info
        private volatile HIDV1Device? m_pHIDDevice; // NOTE 外部释放时 由于线程访问原因 可能置为NULL 而在写入时判断失败
        private ExecuteResp<byte>? m_pResultCapture;

        #region Main Control
        /// <summary>
        /// The command ID becomes the MsgID of every header that Execute sends.
        /// </summary>
        public Service(byte commandID)
        {
            m_CommandID = commandID;
        }
        ~Service()
        {
            QE.Verify(m_pHIDDevice == null, $"{typeof(_Property)}");
            QE.Verify(m_pResultCapture == null);
        }
        #endregion

        #region Public Interface
        /// <summary>
        /// Unlike the property outputs, no log interval applies, because Execute always logs.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Register(HIDV1Device hidDevice, ExecuteResp<byte>? resp)
        {
            QE.Verify(hidDevice != null);
            QE.Verify(m_pHIDDevice == null, $"{typeof(_Property)}");
            QE.Verify(m_pResultCapture == null);

            m_pHIDDevice = hidDevice;
            m_pResultCapture = resp;
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Unregister()
        {
            if (m_pHIDDevice != null)
            {
                m_pHIDDevice = null;
                m_pResultCapture = null;
            }
        }
        #endregion Public Interface

        /// <summary>
        /// Requires a prior Register. The disabled path reports false without calling EndOperation,
        /// and the write path reports the write result and then calls EndOperation.
        /// </summary>
        public void Execute()
        {
            QE.Verify(m_pHIDDevice != null);

            if (!BeginOperation())
            {
                QEDebug.Log.Warning($"Handle={m_pHIDDevice.GetHandle()} [HIDV1] [Command] 0x{m_CommandID:X} ignore. Device is disabled!");
                if (m_pResultCapture != null)
                {
                    byte success = BYTE.Convert(false);
                    m_pResultCapture(in success);
                }
                return;
            }

            QE.Verify(m_pHIDDevice.IsOpened());

            // Only the command ID is set. The header is the entire report, sized by
            // Marshal.SizeOf(cmd).
            QEHID.HID_MSG_HEADER cmd;
            cmd.MsgID = m_CommandID;

            // Logged unconditionally on every Execute; there is no interval throttling.
            QEDebug.Log.Info($"Handle={m_pHIDDevice.GetHandle()} [HIDV1] [Command] 0x{StringConvert.StructToHexString(cmd)}");
            if (!m_pHIDDevice.WriteOutputReport((uint)Marshal.SizeOf(cmd), cmd))
            {
                QEDebug.Log.Warning($"Handle={m_pHIDDevice.GetHandle()} [HIDV1] [Command] 0x{m_CommandID:X} failed.");
                if (m_pResultCapture != null)
                {
                    byte success = BYTE.Convert(false);
                    m_pResultCapture(in success);
                }
            }
            else
            {
                if (m_pResultCapture != null)
                {
                    byte success = BYTE.Convert(true);
                    m_pResultCapture(in success);
                }
            }

            EndOperation();
        }
    }
}

/// <summary>
/// Input side: receives device messages for one property ID and forwards the decoded value.
/// </summary>
public class FuncHIDV1Input<_ValueType, _Property>
{
    public class Service : IHIDMessage
    {
        // NOTE HID Info
        private byte m_PropID;
        // NOTE Runtime Info
        private volatile SetResp<_ValueType>? m_pSetter;
        private Validator<_ValueType>? m_pValidator;
        private SetResp<_ValueType>? m_pInputListener;

        #region Main Control
        public Service(byte propID)
        {
            m_PropID = propID;
        }
        /// <summary>
        /// Checks only the validator and listener. The setter is not verified here.
        /// </summary>
        ~Service()
        {
            QE.Verify(m_pValidator == null);
            QE.Verify(m_pInputListener == null);
        }
        #endregion

        #region IHIDMessage Interface
        /// <summary>
        /// Called by the device with the raw message. The value is read from the bytes right after
        /// the header, and dataLength is not used to bound that read.
        /// </summary>
        public void OnMessage(uint dataLength, IntPtr msgBuf)
        {
            QE.Verify(msgBuf != IntPtr.Zero);

            var value = Marshal.PtrToStructure<_ValueType>(msgBuf + Marshal.SizeOf<QEHID.HID_MSG_HEADER>());
            QE.Verify(value != null);

            // When a validator exists, its result replaces the raw value for both receivers. The
            // listener is always called before the setter, and either may be null.
            if (m_pValidator != null)
            {
                var rst = m_pValidator(value);

                m_pInputListener?.Invoke(rst);
                m_pSetter?.Invoke(rst);
            }
            else
            {
                m_pInputListener?.Invoke(value);
                m_pSetter?.Invoke(value);
            }
        }
        #endregion IHIDMessage Interface

        #region Public Interface
        /// <summary>
        /// Hands this service to the device under m_PropID, together with the log interval and
        /// listener, so the device can dispatch to OnMessage. Callbacks are stored afterwards and
        /// must have been cleared beforehand.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Register(HIDV1Device hidDevice, uint logInterval, Validator<_ValueType>? pValidator, SetResp<_ValueType>? pInputListener, ILogOutputListener? pLogListener = null)
        {
            QE.Verify(hidDevice != null);
            QE.Verify(m_pValidator == null);
            QE.Verify(m_pInputListener == null);

            hidDevice.Register(m_PropID, this, logInterval, pLogListener);
            m_pValidator = pValidator;
            m_pInputListener = pInputListener;
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Unregister(HIDV1Device hidDevice)
        {
            QE.Verify(hidDevice != null);
            
            m_pInputListener = null;
            m_pValidator = null;
            hidDevice.Unregister(m_PropID);
        }
        /// <summary>
        /// Only one setter may be bound at a time. Binding twice without UnbindSet trips the
        /// verification.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void BindSet(SetResp<_ValueType> resp)
        {
            QE.Verify(m_pSetter == null);
            QE.Verify(resp != null);
            m_pSetter = resp;
        }
        /// <summary>
        /// Must follow a BindSet, since it verifies that a setter is present.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void UnbindSet()
        {
            QE.Verify(m_pSetter != null);
            m_pSetter = null;
        }
        #endregion Public Interface
    }
}

/// <summary>
/// Adds only the unmanaged constraint; all behaviour comes from the base Service.
/// </summary>
public class FuncHIDV1InputUnmanaged<_ValueType, _Property>
    : FuncHIDV1Input<_ValueType, _Property>
    where _ValueType: unmanaged
{}

/// <summary>
/// Adds only the struct constraint; behaviour is identical to the base Service.
/// </summary>
public class FuncHIDV1InputManaged<_ValueType, _Property>
    : FuncHIDV1Input<_ValueType, _Property>
    where _ValueType: struct
{}

/// <summary>
/// Input for command messages that carry no value. Each message just triggers the bound executor.
/// </summary>
public class FuncHIDV1CommandInput<_Property>
{
    public class Service : IHIDMessage
    {
        // NOTE HID Info
        private readonly byte m_PropID;
        // NOTE Runtime Info
        private volatile ExecuteResp? m_pExecutor;

        #region Main Control
        public Service(byte propID)
        {
            m_PropID = propID;
        }
        #endregion

        #region IHIDMessage Interface
        /// <summary>
        /// The volatile field is copied once, so the null check and the invoke use the same
        /// reference even if UnbindExecute runs concurrently. The message contents are ignored.
        /// </summary>
        public void OnMessage(uint dataLength, IntPtr msgBuf)
        {
            var executor = m_pExecutor;
            QE.Verify(executor != null);
            QE.Verify(msgBuf != IntPtr.Zero);

            executor!.Invoke();
        }
        #endregion IHIDMessage Interface

        #region Public Interface
        /// <summary>
        /// Registers with a log interval of 0 and no log listener. The executor is bound separately
        /// with BindExecute.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Register(HIDV1Device hidDevice)
        {
            QE.Verify(hidDevice != null);
            
            hidDevice.Register(m_PropID, this, 0, null);
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Unregister(HIDV1Device hidDevice)
        {
            QE.Verify(hidDevice != null);

            hidDevice.Unregister(m_PropID);
        }
        /// <summary>
        /// A single executor slot: it must be empty before binding, and resp must not be null.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void BindExecute(ExecuteResp resp)
        {
            QE.Verify(m_pExecutor == null);
            QE.Verify(resp != null);
            m_pExecutor = resp;
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void UnbindExecute()
        {
            QE.Verify(m_pExecutor != null);
            m_pExecutor = null;
        }
        #endregion Public Interface
    }
}

public static class HIDV1Assistant
{
    /// <summary>
    /// Reads one value with a feature report. The key is sent with commandID, and the reply fills
    /// value. Returns false when the controller refuses the operation or the report fails, and
    /// value is only assigned on success.
    /// </summary>
    public static bool GetData<_Key, _Value>(FuncController controllor, HIDV1Device hid, byte commandID, in _Key key, ref _Value value, int hidLength = 0) where _Key: unmanaged where _Value: unmanaged
    {
        // A refused BeginOperation returns here without EndOperation and leaves value unchanged.
        if (!controllor.BeginOperation())
        {
            QEDebug.Log.Warning($"Handle={hid.GetHandle()} [HIDV1] [Get    ] 0x{commandID:X} ignore. Device is disabled!");
            return false;
        }

        QE.Verify(hid.IsOpened());

        // hidLength is passed through to the message; the default of 0 is whatever the message
        // type does with it.
        HID_MANAGED_EXT_MSG<_Key, _Value> msg = new (commandID, key, hidLength);
        // The device writes its reply into msg.Msg through the ref parameter, using
        // msg.GetLength() as the report size.
        if (hid.GetFeatureReport(msg.GetLength(), ref msg.Msg))
        {

            QEDebug.Log.Info($"Handle={hid.GetHandle()} [HIDV1] [Get    ] 0x{StringConvert.StructToHexString(msg)}");
            // The value is extracted before Release, because the released buffer holds the reply.
            value = msg.Get();
            msg.Release();

            controllor.EndOperation();
            return true;
        }
        else
        {
            QEDebug.Log.Warning($"Handle={hid.GetHandle()} [HIDV1] [Get    ] 0x{commandID:X} failed.");
            // The failure branch also releases the buffer and ends the operation, so both outcomes
            // leave the controller balanced.
            msg.Release();

            controllor.EndOperation();
            return false;
        }
    }
}

/// <summary>
/// Reads the lighting configuration of a set of LED groups from the device.
/// </summary>
public class HIDV1LightingConfig
{
    public class Service : FuncController
    {
        // HID COMMAND: GroupMode.
        const byte ANIMAYION_ID = 0x4C;
        /// <summary>
        /// Command ID for reading key frames, used alongside ANIMAYION_ID for the animation header.
        /// </summary>
        const byte KEY_FRAME = 0x4D;

        private volatile HIDV1Device? m_pHIDDevice = null;
        /// <summary>
        /// An empty array stands for "not registered", and Register checks it.
        /// </summary>
        private LEDGroup[] m_LEDGroups = Array.Empty<LEDGroup>();
        /// <summary>
        /// Report length forwarded to every GetData call.
        /// </summary>
        private int m_HIDLength;

        #region Main Control

        ~Service()
        {
            QE.Verify(m_pHIDDevice == null);
        }
        #endregion
        /// <summary>
        /// Packed, sequential wrapper around one LEDGroup, sent as the key of each feature-report
        /// request.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode, Pack = 1)]
        struct LIGHTING_ANIMATION_GROUP
        {
            readonly LEDGroup Group;

            public LIGHTING_ANIMATION_GROUP(LEDGroup group)
            {
                Group = group;
            }
        }
        #region Public Interface
        /// <summary>
        /// The group array is stored by reference, not copied. Because the checks rely on an empty
        /// array and a null device, the groups array passed in should be non-empty for the next
        /// Register's check to catch a missing Unregister.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Register(HIDV1Device hidDevice, LEDGroup[] groups, int hidLength = 0)
        {
            QE.Verify(hidDevice != null);
            QE.Verify(m_pHIDDevice == null);
            QE.Verify(m_LEDGroups.Length == 0);

            m_pHIDDevice = hidDevice;
            m_LEDGroups = groups;
            m_HIDLength = hidLength;
        }
        /// <summary>
        /// No guard, so repeated calls are harmless. m_HIDLength keeps its old value until the next
        /// Register.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Unregister()
        {
            m_LEDGroups = Array.Empty<LEDGroup>();
            m_pHIDDevice = null;
        }
        #endregion Public Interface

        /// <summary>
        /// For each group, reads the animation, then reads that many key frames. Any failed read or
        /// bad count yields null and false, and everything read so far is discarded. Example: 2
        /// groups with 3 frames each make 2 + 6 = 8 GetData calls, each with its own
        /// Begin/EndOperation.
        /// </summary>
        public bool Get(out LIGHTING_PARAMETER[] pParameters)
        {
            QE.Verify(m_pHIDDevice != null);

            LIGHTING_PARAMETER[] parameters = new LIGHTING_PARAMETER[m_LEDGroups.Length];

            for (int groupMode = 0; groupMode < m_LEDGroups.Length; groupMode++)
            {
                if (!HIDV1Assistant.GetData(this, m_pHIDDevice, ANIMAYION_ID, new LIGHTING_ANIMATION_GROUP(m_LEDGroups[groupMode]), ref parameters[groupMode].LightAnimation, m_HIDLength))
                { 
                    QEDebug.Log.Warning($"[Lighting Sync] Invalid animation");
                    pParameters = null!;
                    return false;
                }
                // More than 10 key frames is rejected. For example, a count of 11 fails here,
                // while 10 passes and allocates 10 frames.
                if (parameters[groupMode].LightAnimation.KeyFramesCount > 10)
                {
                    QEDebug.Log.Warning($"[Lighting Sync] Invalid key frame count: {parameters[groupMode].LightAnimation.KeyFramesCount}");
                    pParameters = null!;
                    return false;
                }
                parameters[groupMode].DataCount = parameters[groupMode].LightAnimation.KeyFramesCount;
                parameters[groupMode].KeyFrames = new LIGHTING_KEY_FRAME[parameters[groupMode].LightAnimation.KeyFramesCount];
                for (int keyFrameIndex = 0; keyFrameIndex < parameters[groupMode].LightAnimation.KeyFramesCount; ++keyFrameIndex)
                {
                    // Every frame request for a group uses the same group key; only the command
                    // differs from the animation read.
                    if (!HIDV1Assistant.GetData(this, m_pHIDDevice, KEY_FRAME, new LIGHTING_ANIMATION_GROUP(m_LEDGroups[groupMode]), ref parameters[groupMode].KeyFrames[keyFrameIndex], m_HIDLength))
                    {
                        QEDebug.Log.Warning($"[Lighting Sync] Invalid key frame index: {keyFrameIndex}");
                        pParameters = null!;
                        return false;
                    }
                }
            }

            pParameters = parameters;
            return true;
        }
        
    }
}

}
