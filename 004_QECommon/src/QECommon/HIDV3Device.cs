/*
 * Talks to a HID device using a framed report format in which each report starts with a packed
 * header. The header carries a message id, a direction identifier, a command id, a packet count
 * and index, and a payload length. Outgoing feature reports longer than the current MTU are cut
 * into numbered parts, each with its own header, and a mutex keeps other sends from this object
 * from coming between them. Incoming input reports are checked and keyed by command and direction
 * through FormatCommand. Each is then dispatched at once, or held in a LargePacket until every
 * part has arrived or 3 seconds pass without a new part. Dispatch goes first to the base class
 * message list and then to the payload managers held here; a direct SET response also runs the
 * oldest callback queued by StartWaitCommandResponse.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using System.Timers;
using System.Diagnostics.CodeAnalysis;


namespace QECommon
{
    public class HIDV3Device : HIDDevice
    {
        /// <summary>
        /// Packed with no padding, so Marshal.SizeOf and PtrToStructure match the byte layout of a
        /// report; every payload starts right after this header.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct HID_V3_HEADER
        {
            public QEHID.HID_MSG_HEADER BaseHeader;
            /// <summary>
            /// Direction value, DIRECT or FORWARD for accepted input; it forms the low 16 bits of
            /// the combined command key.
            /// </summary>
            public ushort Identifier;
            public ushort CommandID;

            /// <summary>
            /// Number of parts a message was split into; 1 means the whole payload is in this
            /// report.
            /// </summary>
            public byte PacketCount;
            /// <summary>
            /// Zero-based position of this part, which must be below PacketCount.
            /// </summary>
            public byte PacketIndex;

            /// <summary>
            /// Bytes of payload in this report only, not in the whole reassembled message.
            /// </summary>
            public ushort PayloadLength;

            /// <summary>
            /// initiallize header
            /// </summary>
            public void Init(
                ushort commandID,
                ushort payloadLength = 0,
                byte count = 1,
                byte index = 0,
                byte msgID = HIDV3Device.FEATURE_ID,
                ushort identifier = HIDV3Device.DIRECT)
            {
                // Only MsgID is set inside BaseHeader; the defaults describe a single-part direct
                // feature report with no payload.
                this.BaseHeader.MsgID = msgID;
                this.Identifier = identifier;
                this.CommandID = commandID;
                this.PacketCount = count;
                this.PacketIndex = index;
                this.PayloadLength = payloadLength;
            }

            public readonly IntPtr GetPayloadData(IntPtr hidData)
            {
                // The payload follows the header directly, so its address is the report address
                // plus the marshalled header size.
                return hidData + Marshal.SizeOf(this);
            }

            /// <summary>
            /// Writes the fields byte by byte at offsets 0, 1, 3, 5 and 6 in header order, without
            /// the payload length, and returns the address just after the packet index.
            /// </summary>
            public static IntPtr FormatHeader(
                IntPtr msg,
                ushort commandID,
                byte count = 1,
                byte index = 0,
                byte msgID = HIDV3Device.FEATURE_ID,
                ushort identifier = HIDV3Device.DIRECT)
            {
                QEDebug.QE.Verify(msg != IntPtr.Zero);
                Marshal.WriteByte(msg, msgID);
                msg += 1;
                Marshal.WriteInt16(msg, (short)identifier);
                msg += 2;
                Marshal.WriteInt16(msg, (short)commandID);
                msg += 2;
                Marshal.WriteByte(msg, count);
                msg += 1;
                Marshal.WriteByte(msg, index);
                msg += 1;

                return msg;
            }

            /// <summary>
            /// Same as the overload above but also writes the payload length at offset 7, so the
            /// returned address (offset 9) is where the payload bytes go; CreateMsgList copies each
            /// part there.
            /// </summary>
            public static IntPtr FormatHeader(
                IntPtr msg,
                ushort commandID,
                ushort payloadLength,
                byte count = 1,
                byte index = 0,
                byte msgID = HIDV3Device.FEATURE_ID,
                ushort identifier = HIDV3Device.DIRECT)
            {
                QEDebug.QE.Verify(msg != IntPtr.Zero);
                Marshal.WriteByte(msg, msgID);
                msg += 1;
                Marshal.WriteInt16(msg, (short)identifier);
                msg += 2;
                Marshal.WriteInt16(msg, (short)commandID);
                msg += 2;
                Marshal.WriteByte(msg, count);
                msg += 1;
                Marshal.WriteByte(msg, index);
                msg += 1;
                Marshal.WriteInt16(msg, (short)payloadLength);
                msg += 2;

                return msg;
            }

            public static int FormatCommand(ushort commandID, ushort direction)
            {
                // Builds one int key with the command in the high 16 bits and the direction in the
                // low 16; command 1 with DIRECT (0xDD00) gives 0x0001DD00. Every lookup table in
                // this class uses keys of this form.
                QEDebug.QE.Verify(direction == DIRECT || direction == FORWARD,
                    $"[HIDV3] Invalid direction{direction}");
                return commandID << 16 | (int)direction;
            }

            public static ushort FormatIdentifier(bool bDirect)
            {
                return bDirect ? DIRECT : FORWARD;
            }
        }

        /// <summary>
        /// Keys for GET (1) and NOTIFY (3) in both directions; the constructor maps each of them to
        /// its own HIDV3DevInfoNotifier.
        /// </summary>
        public static readonly int DIRECT_GET_ID =
            HID_V3_HEADER.FormatCommand(1, DIRECT);
        public static readonly int FORWARD_GET_ID =
            HID_V3_HEADER.FormatCommand(1, FORWARD);
        public static readonly int DIRECT_NOTIFY_TO_APP_ID =
            HID_V3_HEADER.FormatCommand(3, DIRECT);
        public static readonly int FORWARD_NOTIFY_TO_APP_ID =
            HID_V3_HEADER.FormatCommand(3, FORWARD);

        /// <summary>
        /// Marshalled size of the packed header; sends require at least this many bytes, and
        /// incoming reports shorter than it are dropped.
        /// </summary>
        public static readonly ushort HID_V3_HEADER_LENGTH =
            (ushort)Marshal.SizeOf<HID_V3_HEADER>();

        /// <summary>
        /// Key of a direct SET (2) response; ParsePayload hands each one to the oldest queued
        /// callback. Forwarded SET responses do not match it.
        /// </summary>
        private readonly int SET_RESPONES_COMMAND_ID =
            HID_V3_HEADER.FormatCommand(2, DIRECT);

        private const byte INPUT_ID = 134;

        public const byte OUTPUT_ID = 135;
        public const byte FEATURE_ID = 136;

        public const ushort DIRECT = 0xDD00;
        public const ushort FORWARD = 0xDD01;

        public const ushort HID_V3_IDENTIFIER = DIRECT;

        /// <summary>
        /// Enum names for the three message id constants, sharing their byte values.
        /// </summary>
        public enum HID_V3_MSG_ID : byte
        {
            INPUT = INPUT_ID,
            OUTPUT = OUTPUT_ID,
            PROPERTY = FEATURE_ID,
        }

        public enum HID_V3_ACTION : byte
        {
            GET = 1,
            SET = 2,
            NOTIFY = 3,
        }

        public enum HID_V3_RE : byte
        {
            OF = 0,
        }

        public enum HID_V3_COMMAND_ID : ushort
        {
            OTA_START = 257,
            REPORT_FIRMWARE_UPGRADE = 258,
            OTA_STOP = 259,
            OTA_NOTIFICATION = 260,
        }

        /// <summary>
        /// The receiver of the device information responses (get) for the given identifier.
        /// </summary>
        public HIDV3DevInfoNotifier GetDevInfoNotifier(ushort identifier)
        {
            // Looks up the GET key for this direction and casts the result; a key with no entry
            // makes the SortedList indexer throw KeyNotFoundException.
            return (HIDV3DevInfoNotifier)m_HIDCommandPayload[HID_V3_HEADER.FormatCommand((ushort)HID_V3_ACTION.GET, identifier)];
        }

        /// <summary>
        /// Maps combined command keys to the managers that receive their payloads. Register and
        /// Unregister only work on keys already present, and the constructor fills the four GET and
        /// NOTIFY keys.
        /// </summary>
        protected SortedList<int, HIDPayloadManager> m_HIDCommandPayload;
        /// <summary>
        /// Largest report, header included, that is sent as one piece; longer feature reports are
        /// split so that each part is at most this size.
        /// </summary>
        private ushort m_MTUSize = 64;
        /// <summary>
        /// Chooses how split parts are sent: true sends each part through the base
        /// SendFeatureReport, false calls TryDelaySendCommand once and then DirectSendFeatureReport
        /// for each part.
        /// </summary>
        private bool m_bSplitPacketDelay = true;

        /// <summary>
        /// Held for the whole of any send by this object, so the parts of one split message go out
        /// with no other report from this object between them; every return path releases it.
        /// </summary>
        private readonly Mutex m_Mutex = new ();

        /// <summary>
        /// Partial multi-part messages, at most one per combined key; all access is under a lock on
        /// this list, including removal from timer callbacks.
        /// </summary>
        private readonly SortedList<int, LargePacket> m_LargePacketCache = new ();

        private List<Action> m_WaitCommandResponse = new();

        public HIDV3Device()
            :base()
        {
            // Each notifier gets GetHandle as a delegate rather than as a handle value, so it
            // reads the current handle whenever it needs one.
            m_HIDCommandPayload = new SortedList<int, HIDPayloadManager> {
                {
                    DIRECT_GET_ID,
                    new HIDV3DevInfoNotifier(DIRECT_GET_ID, this.GetHandle )
                },
                {
                    FORWARD_GET_ID,
                    new HIDV3DevInfoNotifier(FORWARD_GET_ID, this.GetHandle)
                },
                {
                    DIRECT_NOTIFY_TO_APP_ID,
                    new HIDV3DevInfoNotifier(DIRECT_NOTIFY_TO_APP_ID, this.GetHandle )
                },
                {
                    FORWARD_NOTIFY_TO_APP_ID,
                    new HIDV3DevInfoNotifier(FORWARD_NOTIFY_TO_APP_ID, this.GetHandle )
                }
            };
        }

        private static bool VerifyInput(in HID_V3_HEADER header)
        {
            // Accepts only input reports with a DIRECT or FORWARD identifier; OnInputReport logs
            // and drops anything else before it builds a key.
            if (header.BaseHeader.MsgID != INPUT_ID)
            {
                QEDebug.Log.Warning($"[HIDV3] [Input  ] unexpected protocol id 0x{header.BaseHeader.MsgID:X2}.");
                return false;
            }
            if (header.Identifier != DIRECT && header.Identifier != FORWARD)
            {
                QEDebug.Log.Warning($"[HIDV3] [Input  ] unexpected identifier id=0x{header.BaseHeader.MsgID:X2}, identifier=0x{header.Identifier:X4}.");
                return false;
            }

            return true;
        }

        public void Register(int commandID, ushort featureID, IHIDMessage dispatcher, uint logInterval,
            ILogOutputListener? pLogListener = null)
        {
            lock (this)
            {
                QEDebug.QE.Verify(dispatcher != null);
                // The command key must already be in the table; Register adds a feature handler to
                // an existing manager and never creates a new key.
                QEDebug.QE.Verify(m_HIDCommandPayload.ContainsKey( commandID ));

                m_HIDCommandPayload[commandID].Register(featureID, dispatcher, logInterval, pLogListener);
            }
        }

        public void Unregister(int commandID, ushort featureID)
        {
            lock (this)
            {
                QEDebug.QE.Verify(m_HIDCommandPayload.ContainsKey(commandID));

                m_HIDCommandPayload[commandID].Unregister(featureID);
            }
        }

        public void InitLogInterval(int commandID, ushort featureID, uint logInterval)
        {
            lock (this)
            {
                // The processor ignores a zero interval, so that feature logs every time; adding
                // the same command and feature twice fails the processor's duplicate check.
                m_FeatureLogIntervalProcessor.AddCommandFeature(commandID, featureID, logInterval);
            }
        }

        public void UninitLogInterval(int commandID, ushort featureID)
        {
            lock (this)
            {
                m_FeatureLogIntervalProcessor.RemoveCommandFeature(commandID, featureID);
            }
        }

        public void UpdateMTUSize(in ushort mtuSize)
        {
            QEDebug.Log.Info($"Handle={GetHandle()}, MTU Size={mtuSize}");
            // Takes effect on the next send; a value at or below the header length fails
            // CreateMsgList's check as soon as a report needs splitting.
            m_MTUSize = mtuSize;
        }

        public void EnableSplitPacketDelay(bool bEnable)
        {
            m_bSplitPacketDelay = bEnable;
        }

        private void ParseLargePacketPayload(int commandID, IntPtr payload, int payloadLength)
        {
            // Called by LargePacket when the last part arrives. The entry is dropped first so that
            // the next message for this key starts a fresh LargePacket. OnInputReport already
            // holds this lock on the same thread, and Monitor locks are re-entrant.
            lock (m_LargePacketCache)
            {
                m_LargePacketCache.Remove(commandID);
            }

            // The joined payload is dispatched like a single-part payload.
            ParsePayload(commandID, payload, payloadLength);
        }

        public void StartWaitCommandResponse(Action onResponse)
        {
            lock (m_WaitCommandResponse)
            {
                // Callbacks run in the order they were added, one per direct SET response, and are
                // not matched by command or content.
                this.m_WaitCommandResponse.Add(onResponse);
            }
        }

        private void ParsePayload(int commandID, IntPtr payload, int payloadLength, ushort Identifier = 0)
        {
            QEDebug.QE.Verify(payloadLength >= 0);

            if (this.SET_RESPONES_COMMAND_ID == commandID)
            {
                // The callback is taken under the lock but invoked after it, so a callback can
                // queue another one without blocking; the payload is still dispatched below as
                // well.
                Action? onResponse = null;
                lock (m_WaitCommandResponse)
                {
                    if (m_WaitCommandResponse.Count != 0)
                    {
                        onResponse = this.m_WaitCommandResponse[0];
                        this.m_WaitCommandResponse.RemoveAt(0);
                    }
                }
                onResponse?.Invoke();
            }

            // Handlers in the base class message list take precedence over the managers here; a
            // key found in neither table is dropped without a log.
            if (m_HIDMessageList.TryGetValue(commandID, out var m))
            {
                m.Item1.OnMessage((uint)payloadLength, payload);
            }
            else if (m_HIDCommandPayload.TryGetValue(commandID, out var p))
            {
                QEDebug.QE.Verify(p != null);
                p.OnMessage((uint)payloadLength, payload);
            }
        }

        private void WaitNextPacketTimeout(int commandID)
        {
            // Runs on a timer thread when a part is late; it only drops the cache entry, and
            // LargePacket frees the stored parts itself right after.
            lock (m_LargePacketCache)
            {
                m_LargePacketCache.Remove(commandID);
            }
        }

        public bool SendFeatureReport(uint dataLength, IntPtr data)
        {
            // Requires a full header in data and a length that fits in 16 bits, because split
            // parts carry their payload length as a ushort.
            QEDebug.QE.Verify(dataLength < UInt16.MaxValue);
            QEDebug.QE.Verify(dataLength >= HID_V3_HEADER_LENGTH);
            QEDebug.QE.Verify(m_Mutex.WaitOne());

            // A report that fits in one MTU goes out unchanged, with its own count and index.
            if (dataLength <= m_MTUSize)
            {
                var ret = base.SendFeatureReport(dataLength, data);
                m_Mutex.ReleaseMutex();

                return ret;
            }

            // 需要分包
            var header = Marshal.PtrToStructure<HID_V3_HEADER>(data);
            // Only the original command, identifier and message id are reused; count, index and
            // payload length are rewritten for each part. With MTU 64 and header length H, each
            // part carries at most 64−H payload bytes. A payload of 2×(64−H)+1 bytes therefore
            // becomes three parts with indices 0, 1 and 2, the last holding 1 byte.
            var payloadData = data + Marshal.SizeOf(header);
            var payloadLength = (ushort)(dataLength - Marshal.SizeOf(header));
            // Every pointer in the list is unmanaged memory owned here, freed by DestoryMsgList on
            // both the success and the failure paths.
            List<(IntPtr, ushort)> messageList
                = CreateMsgList(m_MTUSize, payloadData, payloadLength, header.CommandID, header.Identifier, header.BaseHeader.MsgID);
            
            QEDebug.Log.Info($"Handle={GetHandle()} [Split] count={messageList.Count}");

            if (!m_bSplitPacketDelay)
            {
                TryDelaySendCommand();

                // 两次发送之间没有延时
                int count = 0;
                foreach (var (msgPtr, msgLength) in messageList)
                {
                    count++;

                    // A failed part stops the send; parts already sent stay sent and no further
                    // parts follow.
                    if (!DirectSendFeatureReport((uint)msgLength, msgPtr))
                    {
                        m_Mutex.ReleaseMutex();
                        QEDebug.Log.Error($"Handle={GetHandle()} [Part-{count:D2}/{messageList.Count:D2}] 0x{StringConvert.IntptrToHexString(msgPtr, msgLength)} send failed.");
                        DestoryMsgList(messageList);
                        return false;
                    }
                }
            }
            else
            {
                // 两次发送之间有延时
                int count = 0;
                foreach (var (msgPtr, msgLength) in messageList)
                {
                    count++;

                    if (!base.SendFeatureReport(msgLength, msgPtr))
                    {
                        m_Mutex.ReleaseMutex();
                        QEDebug.Log.Error($"Handle={GetHandle()} [Part-{count:D2}/{messageList.Count:D2}] 0x{StringConvert.IntptrToHexString(msgPtr, msgLength)} send failed.");
                        DestoryMsgList(messageList);
                        return false;
                    }
                }
            }
            QEDebug.Log.Info($"Handle={GetHandle()} [Split] count={messageList.Count} finished");
            m_Mutex.ReleaseMutex();
            DestoryMsgList(messageList);
            return true;
        }

        /// <summary>
        /// Same split-and-send steps as SendFeatureReport above, without its two Info log lines;
        /// failed parts are still logged as errors.
        /// </summary>
        public bool SendFeatureReportWithoutDebugInfo(uint dataLength, IntPtr data)
        {
            QEDebug.QE.Verify(dataLength < UInt16.MaxValue);
            QEDebug.QE.Verify(dataLength >= HID_V3_HEADER_LENGTH);
            QEDebug.QE.Verify(m_Mutex.WaitOne());

            if (dataLength <= m_MTUSize)
            {
                var ret = base.SendFeatureReport(dataLength, data);
                m_Mutex.ReleaseMutex();

                return ret;
            }

            // 需要分包
            var header = Marshal.PtrToStructure<HID_V3_HEADER>(data);
            var payloadData = data + Marshal.SizeOf(header);
            var payloadLength = (ushort)(dataLength - Marshal.SizeOf(header));
            List<(IntPtr, ushort)> messageList
                = CreateMsgList(m_MTUSize, payloadData, payloadLength, header.CommandID, header.Identifier, header.BaseHeader.MsgID);
            if (!m_bSplitPacketDelay)
            {
                TryDelaySendCommand();

                // 两次发送之间没有延时
                int count = 0;
                foreach (var (msgPtr, msgLength) in messageList)
                {
                    count++;

                    if (!DirectSendFeatureReport((uint)msgLength, msgPtr))
                    {
                        m_Mutex.ReleaseMutex();
                        QEDebug.Log.Error($"Handle={GetHandle()} [Part-{count:D2}/{messageList.Count:D2}] 0x{StringConvert.IntptrToHexString(msgPtr, msgLength)} send failed.");
                        DestoryMsgList(messageList);
                        return false;
                    }
                }
            }
            else
            {
                // 两次发送之间有延时
                int count = 0;
                foreach (var (msgPtr, msgLength) in messageList)
                {
                    count++;

                    if (!base.SendFeatureReport(msgLength, msgPtr))
                    {
                        m_Mutex.ReleaseMutex();
                        QEDebug.Log.Error($"Handle={GetHandle()} [Part-{count:D2}/{messageList.Count:D2}] 0x{StringConvert.IntptrToHexString(msgPtr, msgLength)} send failed.");
                        DestoryMsgList(messageList);
                        return false;
                    }
                }
            }
            m_Mutex.ReleaseMutex();
            DestoryMsgList(messageList);
            return true;
        }

        /// <summary>
        /// Sends a fixed header-only report with no size check or splitting, under the same mutex
        /// as the other sends.
        /// </summary>
        public bool SendFeatureReport(uint dataLength, in QEHID.HID_MSG_HEADER data)
        {
            QEDebug.QE.Verify(m_Mutex.WaitOne());
            var ret = base.SendFeatureReport(dataLength, data);
            m_Mutex.ReleaseMutex();

            return ret;
        }

        /// <summary>
        /// A one-packet answer of the device information is kept at once for the request that waits for it.
        /// </summary>
        protected override void OnInputReportArrived(uint dataLength, nint data)
        {
            // Reports shorter than a header are silently ignored here; OnInputReport is where such
            // reports get logged.
            if (dataLength < HID_V3_HEADER_LENGTH)
            {
                return;
            }
            var header = Marshal.PtrToStructure<HID_V3_HEADER>(data);
            // Keeps only single-part input reports whose stated payload fits in the report and
            // whose key maps to a HIDV3DevInfoNotifier, such as the GET and NOTIFY keys set in the
            // constructor; nothing happens here for other reports.
            if (header.BaseHeader.MsgID == INPUT_ID && header.PacketCount == 1 && header.PayloadLength <= dataLength - HID_V3_HEADER_LENGTH
                && m_HIDCommandPayload.TryGetValue(HID_V3_HEADER.FormatCommand(header.CommandID, header.Identifier), out var p) && p is HIDV3DevInfoNotifier notifier)
            {
                notifier.Keep(data + HID_V3_HEADER_LENGTH, header.PayloadLength);
            }
        }

        protected override void OnInputReport(uint dataLength, IntPtr data)
        {
            QEDebug.QE.Verify(data != IntPtr.Zero);

            if (dataLength < Marshal.SizeOf(typeof(HID_V3_HEADER)))
            {
                QEDebug.Log.Warning($"[HIDV3] [Input  ] unexpected message: dataSize={dataLength} 0x{StringConvert.IntptrToHexString(data, (int)dataLength)}");
                return;
            }

            var header = Marshal.PtrToStructure<HID_V3_HEADER>(data);
            if (!VerifyInput(header))
            {
                QEDebug.Log.Warning($"[HIDV3] [Input  ] invalid message: 0x{header.CommandID:X4}  0x{StringConvert.IntptrToHexString(data, (int)dataLength)}");
                return;
            }

            // The stated payload must fit in the bytes after the header; the unsigned subtraction
            // cannot wrap because the length was checked above.
            if (header.PayloadLength > dataLength - (uint)Marshal.SizeOf(header))
            {
                QEDebug.Log.Warning($"[HIDV3] [Input  ] invalid payload length: command=0x{header.CommandID:X4}, payloadLength={header.PayloadLength}, dataSize={dataLength}");
                return;
            }

            // The identifier has been validated, so it is one of the two directions FormatCommand
            // accepts.
            int commandID = HID_V3_HEADER.FormatCommand(header.CommandID, header.Identifier);

            if (header.PacketCount == 1)
            {
                // Only PayloadLength bytes are passed on, so handlers never see any bytes after
                // the stated payload.
                ParsePayload(commandID, data + Marshal.SizeOf(header), header.PayloadLength, header.Identifier);
                return;
            }

            // 分包
            if (header.PacketIndex >= header.PacketCount)
            {
                QEDebug.Log.Warning($"[HIDV3] [Input  ] invalid packet index: 0x{commandID:X8}");
                return;
            }

            // The first part to arrive, whatever its index, creates the LargePacket and fixes the
            // expected part count; later parts are checked against that count, not against their
            // own PacketCount.
            lock (m_LargePacketCache)
            {
                if (!m_LargePacketCache.TryGetValue(commandID, out var pPacket))
                {
                    pPacket = new LargePacket(commandID, header.PacketCount, ParseLargePacketPayload, WaitNextPacketTimeout);
                    m_LargePacketCache.Add(commandID, pPacket);
                }
                else
                {
                    QEDebug.QE.Verify(pPacket != null);
                }

                // On rejection the LargePacket has already freed its parts, so removing the entry
                // lets the next part start a new message. On completion AddPacket has already
                // dispatched the payload and removed the entry through ParseLargePacketPayload.
                if (!pPacket.AddPacket(header, data + Marshal.SizeOf(header)))
                {
                    m_LargePacketCache.Remove(commandID);
                }
            }
        }

        public bool OutputFeatureLog(ushort commandID, int featureID, Action action)
        {
            // Keys are built the same way as in InitLogInterval, so only a registration with the
            // same numeric command and feature throttles this action; otherwise the action runs
            // and true is returned.
            return m_FeatureLogIntervalProcessor.OutputLog(commandID, featureID, action);
        }

        /// <summary>
        /// Collects the parts of one split input message, copying each into its own unmanaged
        /// buffer, and joins them in index order once all have arrived. It gives up when 3 seconds
        /// pass without a new accepted part.
        /// </summary>
        private class LargePacket
        {
            /// <summary>
            /// Milliseconds, as used by System.Timers.Timer.Interval.
            /// </summary>
            private const int WAIT_NEXT_PACKET_INTERVAL = 3000;

            private readonly int m_CommandID;

            private readonly System.Timers.Timer m_WaitNextPacketTimer = new ();

            /// <summary>
            /// Count of parts accepted so far and their total bytes; the message is complete when
            /// the count equals the number of slots.
            /// </summary>
            private int m_PacketCount;
            private int m_PayloadLength;

            private readonly Action<int, IntPtr, int> m_OnReady;
            private readonly Action<int> m_OnTimeout;

            /// <summary>
            /// One slot per part index, holding that part's length and its own buffer; an empty
            /// slot has a zero pointer, which is also how duplicates are detected.
            /// </summary>
            readonly List<KeyValuePair<int, IntPtr>> m_PayloadData;

            public LargePacket(int commandID, int packetCount, Action<int, IntPtr, int> onReady, Action<int> onTimeout)
            {
                m_CommandID = commandID;
                m_OnReady = onReady;
                m_OnTimeout = onTimeout;

                // Creates packetCount default slots, so Count equals the expected number of parts
                // from the start.
                m_PayloadData = new KeyValuePair<int, IntPtr>[packetCount].ToList();

                // Single-shot timer started at creation; AddPacket stops it for each accepted part
                // and restarts it unless the message is then complete.
                m_WaitNextPacketTimer.AutoReset = false;
                m_WaitNextPacketTimer.Interval = WAIT_NEXT_PACKET_INTERVAL;
                m_WaitNextPacketTimer.Elapsed += OnWaitNextPacketTimeout;
                m_WaitNextPacketTimer.Start();
            }

            ~LargePacket()
            {
                // Checks that Release ran, so that every stored part was freed before the object
                // was collected.
                QEDebug.QE.Verify(m_PayloadData.Count == 0);
            }

            public bool AddPacket(in HID_V3_HEADER header, IntPtr payload)
            {
                // PayloadLength is unsigned, so this rejects only a zero-length part. Each
                // rejection frees every part stored so far, dropping the whole message.
                if (header.PayloadLength <= 0)
                {
                    QEDebug.Log.Warning($"[HIDV3] [Input  ] invalid packet index, payload length is 0! command=0x{header.CommandID:X4}, index={header.PacketIndex}");
                    Release();
                    return false;
                }
                if (header.PacketIndex >= m_PayloadData.Count)
                {
                    QEDebug.Log.Warning($"[HIDV3] [Input  ] invalid packet index, payload index overflow! command=0x{header.CommandID:X4}, index={header.PacketIndex}, count={m_PayloadData.Count}");
                    Release();
                    return false;
                }
                // A non-zero pointer in the slot means this index has already arrived.
                if (m_PayloadData[header.PacketIndex].Value != IntPtr.Zero)
                {
                    QEDebug.Log.Warning($"[HIDV3] [Input  ] invalid packet index, the sub packet already recieved! command=0x{header.CommandID:X4}, index={header.PacketIndex}");
                    Release();
                    return false;
                }

                m_WaitNextPacketTimer.Stop(); // 停止检测断连

                m_PacketCount++;
                m_PayloadLength += header.PayloadLength;
                // The part is copied into memory owned by this object, since the report buffer
                // passed in is not kept.
                var payloadReady = Marshal.AllocHGlobal(header.PayloadLength);
                unsafe
                {
                    Buffer.MemoryCopy(payload.ToPointer(), payloadReady.ToPointer(),
                                      header.PayloadLength, header.PayloadLength);
                }
                m_PayloadData[header.PacketIndex] = new KeyValuePair<int, IntPtr>(header.PayloadLength, payloadReady);

                // Example: with a count of 3, parts of 55, 55 and 1 bytes arriving as indices 2, 0
                // and 1 complete on the third call. The joined 111-byte buffer then holds slot 0,
                // then slot 1, then slot 2, whatever the arrival order.
                if (m_PacketCount == m_PayloadData.Count)
                {
                    var payloadData = Marshal.AllocHGlobal(m_PayloadLength);
                    var payloadLocate = payloadData;

                    foreach (var payloadItem in m_PayloadData)
                    {
                        unsafe
                        {
                            Buffer.MemoryCopy(payloadItem.Value.ToPointer(), payloadLocate.ToPointer(), payloadItem.Key, payloadItem.Key);
                        }

                        payloadLocate += payloadItem.Key;
                    }

                    Release(); // 必须先于OnReady调用，否则this将被删除

                    // The joined buffer is freed as soon as the callback returns, so the receiver
                    // must copy any bytes it keeps and must not hold the pointer.
                    m_OnReady(m_CommandID, payloadData, m_PayloadLength);

                    Marshal.FreeHGlobal(payloadData);
                    return true;
                }

                // 重启检测断连
                m_WaitNextPacketTimer.Start();
                return true;
            }

            void OnWaitNextPacketTimeout(object? sender, ElapsedEventArgs e)
            {
                // Runs on a timer thread: the cache entry is removed first, and then the stored
                // parts are freed.
                m_OnTimeout(m_CommandID);
                Release();
            }

            void Release()
            {
                // FreeHGlobal does nothing for a zero pointer, so unfilled slots need no special
                // case. Clearing the list makes a second call a no-op and makes every later
                // AddPacket fail the index check.
                foreach (KeyValuePair<int, IntPtr> payloadItem in m_PayloadData)
                {
                    Marshal.FreeHGlobal(payloadItem.Value);
                }
                m_PayloadData.Clear();
            }
        }

        private readonly HIDDeviceFeatureLogIntervalProcessor
            m_FeatureLogIntervalProcessor = new ();

        /// <summary>
        /// Throttles log output per command and feature pair; pairs with no registered interval
        /// always log.
        /// </summary>
        public class HIDDeviceFeatureLogIntervalProcessor
        {
            private readonly SortedList<long, LogIntervalProcessor>
                m_IntervalList = new ();

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            private static long GetKey(int commandID, int featureID)
            {
                // Packs the command key into the high 32 bits and the feature into the low 32; the
                // uint cast keeps a negative feature from sign-extending over the command bits.
                // Command 0x0001DD00 with feature 5 gives 0x0001DD0000000005.
                return ((long)commandID << 32) | (uint)featureID;
            }

            public void AddCommandFeature(int commandID, int featureID, uint interval)
            {
                // Zero means no throttling, so no entry is stored and OutputLog runs the action
                // every time.
                if (interval == 0)
                {
                    return;
                }

                long key = GetKey(commandID, featureID);
                QEDebug.QE.Verify(!m_IntervalList.ContainsKey(key));

                m_IntervalList.Add(key, new LogIntervalProcessor(interval));
            }

            public void RemoveCommandFeature(int commandID, int featureID)
            {
                long key = GetKey(commandID, featureID);
                // Removing a pair that was never added does nothing.
                m_IntervalList.Remove(key);
            }

            public bool OutputLog(ushort commandID, int featureID, Action action)
            {
                long key = GetKey(commandID, featureID);
                if (m_IntervalList.ContainsKey(key))
                {
                    // The stored LogIntervalProcessor decides whether the action runs, and its
                    // result is returned.
                    return m_IntervalList[key].OutputLog(action);
                }

                action();
                return true;
            }
        }

        /// <summary>
        /// Builds the numbered parts for one split send; the caller owns every returned buffer and
        /// must free them with DestoryMsgList.
        /// </summary>
        private static unsafe List<(IntPtr, ushort)> CreateMsgList(ushort mtuSize, IntPtr data, ushort dataLength,
            ushort commandID, ushort identifier = HIDV3Device.DIRECT, byte msgID = HIDV3Device.FEATURE_ID
		   )
        {
            QEDebug.QE.Verify(mtuSize > HID_V3_HEADER_LENGTH);
            // Precondition: the data does not fit in one report, which guarantees at least two
            // parts and lets the first part take a full block.
            QEDebug.QE.Verify(mtuSize  < dataLength + HID_V3_HEADER_LENGTH);

            var messageList = new List<(IntPtr, ushort)>();

            try
            {
                var maxPayloadBlock = (ushort)(mtuSize - HID_V3_HEADER_LENGTH);
                var payloadLength = maxPayloadBlock;
                // The part count is the ceiling of dataLength over the block size and must stay
                // below 255 to fit the header's byte field; 111 bytes with a 55-byte block gives 2
                // + 1 = 3.
                QEDebug.QE.Verify(dataLength / maxPayloadBlock + (dataLength % maxPayloadBlock == 0 ? 0 : 1) < byte.MaxValue);
                byte packetCount = (byte)(dataLength / maxPayloadBlock + ( dataLength % maxPayloadBlock == 0 ? 0 : 1 ));
                byte packetIndex = 0;
                while (dataLength > 0)
                {
                    // Each allocation holds a header plus this part's payload, and the length
                    // stored in the list is that total.
                    var msgData = Marshal.AllocHGlobal(payloadLength + HID_V3_HEADER_LENGTH);

                    var msgStartPoint = HID_V3_HEADER.FormatHeader(msgData, commandID, payloadLength, packetCount, packetIndex, msgID, identifier);
                    Buffer.MemoryCopy(data.ToPointer(), msgStartPoint.ToPointer(), payloadLength, payloadLength);
                    messageList.Add(new (msgData, (ushort)(payloadLength + HID_V3_HEADER_LENGTH)));

                    packetIndex++;
                    data += payloadLength;
                    dataLength -= payloadLength;
                    // After each full block, the next part takes what remains, capped at one
                    // block; the loop ends when nothing remains.
                    payloadLength = dataLength > maxPayloadBlock ? maxPayloadBlock : dataLength;
                }
            }
            catch (Exception ex)
            {
                // On any exception, such as a failed allocation, the buffers made so far are freed
                // and an empty list is returned.
                QEDebug.Log.Error(" Create msg list exception: " + ex.Message + " ");
                DestoryMsgList(messageList);
                messageList.Clear();
            }
            return messageList;
        }

        private static void DestoryMsgList(List<(IntPtr, ushort)> messageList)
        {
            // Frees each buffer but leaves the entries in the list, so the list must not be used
            // afterwards.
            foreach (var docMessageType in messageList)
            {
                Marshal.FreeHGlobal(docMessageType.Item1);
            }
        }
    }
}
