using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;
using QEDebug;

namespace QECommon
{
    /// <summary>
    /// HID process message base class.
    /// </summary>
    public abstract class HIDDevice : QEHID.Device
    {
        /// <summary>
        /// Interval configuration status
        /// </summary>
        public class HIDDeviceLogIntervalProcessor
        {
            /// <summary>
            /// Add LogIntervalProcessor to the list
            /// </summary>
            /// <param name="commandID">message id</param>
            /// <param name="interval">The configuration interval</param>
            public void AddCommand(int commandID, uint interval)
            {
                QE.Verify(!m_IntervalList.ContainsKey(commandID));

                m_IntervalList.Add(commandID, new LogIntervalProcessor(interval));
            }

            /// <summary>
            /// Delete the LogIntervalProcessor from the list
            /// </summary>
            /// <param name="commandID">message id</param>
            public void RemoveCommand(int commandID)
            {
                QE.Verify(m_IntervalList.ContainsKey(commandID));

                m_IntervalList.Remove(commandID);
            }

            /// <summary>
            /// Interval configuration status
            /// </summary>
            /// <param name="commandID">message id</param>
            /// <param name="action">The action you want to perform when you output this log</param>
            /// <returns>Whether to output this log</returns>
            public bool OutputLog(ushort commandID, Action action)
            {
                if (!m_IntervalList.ContainsKey(commandID))
                {
                    action();

                    return true;
                }

                return m_IntervalList[commandID].OutputLog(action);
            }

            private readonly SortedList<int, LogIntervalProcessor> m_IntervalList = new SortedList<int, LogIntervalProcessor>();
        }

        /// <summary>
        /// Set message owner
        /// </summary>
        /// <param name="messageProcessor"></param>
        public void Setup(MessageProcessor messageProcessor)
        {
            m_MessageOwner.Setup(messageProcessor);
        }

        /// <summary>
        /// Register a message listener
        /// </summary>
        /// <param name="commandID">Message type</param>
        /// <param name="dispatcher">Listener</param>
        /// <param name="logInterval">log output interval( ms )</param>
        /// <param name="pLogListener">log print listener</param>
        public void Register(int commandID, IHIDMessage dispatcher, uint logInterval = 0, ILogOutputListener pLogListener = null)
        {
            lock (this)
            {
                QE.Verify(dispatcher != null);
                QE.Verify(!(m_HIDMessageList.ContainsKey(commandID)));

                m_HIDMessageList.Add(commandID, (dispatcher, pLogListener));
                m_LogIntervalProcessor.AddCommand(commandID, logInterval);
            }
        }

        /// <summary>
        /// Cancellation of message registration
        /// </summary>
        /// <param name="commandID">Message type</param>
        public void Unregister(int commandID)
        {
            lock (this)
            {
                QE.Verify(m_HIDMessageList.ContainsKey(commandID));

                m_HIDMessageList.Remove(commandID);
                m_LogIntervalProcessor.RemoveCommand(commandID);
            }
        }

        /// <summary>
        /// Initialize log output interval
        /// </summary>
        /// <param name="commandID">Message type</param>
        /// <param name="logInterval">log output interval( ms )</param>
        public void InitLogInterval(int commandID, uint logInterval)
        {
            lock (this)
            {
                m_LogIntervalProcessor.AddCommand(commandID, logInterval);
            }
        }

        /// <summary>
        /// Destroy log output interval
        /// </summary>
        /// <param name="commandID">Message type</param>
        public void UninitLogInterval(int commandID)
        {
            lock (this)
            {
                m_LogIntervalProcessor.RemoveCommand(commandID);
            }
        }

        /// <summary>
        /// Update packet send interval
        /// </summary>
        /// <param name="packetInterval">Packet send interval( ms )</param>
        public void UpdateSendPacketInterval(UInt16 packetInterval)
        {
            lock (this)
            {
                m_SendPacketInterval = TimeSpan.FromMilliseconds(packetInterval);
            }
        }

        private static readonly QEHID.DEVICE_CALLBACKS ASYNC_CALLBACKS = new QEHID.DEVICE_CALLBACKS
        {
            OnInputReport = new QEHID.OnInputReport(OnAsyncInputReportProc)
        };

        //Variables that need thread safety declared when locking
        protected readonly SortedList<int, (IHIDMessage Dispatcher, ILogOutputListener LogListener)> m_HIDMessageList
            = new SortedList<int, (IHIDMessage, ILogOutputListener)>();                             // hid-command processor dictionary

        protected readonly HIDDeviceLogIntervalProcessor m_LogIntervalProcessor = new HIDDeviceLogIntervalProcessor();

        // non-thread-safety
        private readonly MessageOwner m_MessageOwner = new MessageOwner();

        private DateTime m_LastSendCommandTime;
        private TimeSpan m_SendPacketInterval = TimeSpan.Zero;

        protected void TryDelaySendCommand()
        {
            TimeSpan delayTime;
            lock (this)
            {
                delayTime = m_SendPacketInterval;
            }
            if (TimeSpan.Zero == delayTime)
            {
                return;
            }

            var nowTime = DateTime.Now;
            if ((nowTime - m_LastSendCommandTime) < delayTime)
            {
                Thread.Sleep((int)((m_LastSendCommandTime + delayTime) - nowTime).TotalMilliseconds);
                m_LastSendCommandTime = DateTime.Now;
            }
            else
            {
                m_LastSendCommandTime = nowTime;
            }
        }

        /// <summary>
        /// Send a USB command immediately, without updating the update time after a single command has been completed
        /// </summary>
        /// <param name="dataLength">command data length</param>
        /// <param name="data">The command data is sent</param>
        /// <returns>Whether the command was successfully sent</returns>
        protected bool DirectSendFeatureReport(uint dataLength, IntPtr data)
        {
            return base.SendFeatureReport(dataLength, data);
        }

        /// <summary>
        /// Open the HID port
        /// </summary>
        /// <param name="devicePath">The device path of the HiD to be opened</param>
        /// <returns>Whether to open successfully</returns>
        public bool Open(string devicePath)
        {
            QE.Verify(m_MessageOwner.IsAsync);

            m_MessageOwner.EnableOwner();
            if (!Open(devicePath, in ASYNC_CALLBACKS))
            {
                m_MessageOwner.DisableOwner();
                return false;
            }

            return true;
        }

        /// <summary>
        /// Close the HID port
        /// </summary>
        public new void Close()
        {
            m_MessageOwner.DisableOwner();

            base.Close();
        }

        /// <summary>
        /// Open the HID port(Synchronous interception mode)
        /// </summary>
        /// <param name="devicePath">The device path of the HiD to be opened</param>
        /// <returns>Whether to open successfully</returns>
        public bool OpenSync(string devicePath)
        {
            return base.Open(devicePath);
        }

        /// <summary>
        /// Close the HID port(Synchronous interception mode)
        /// </summary>
        public void CloseSync()
        {
            base.Close();
        }

        /// <summary>
        /// Write output reports
        /// </summary>
        /// <param name="dataLength">out_buf的长度，单位：字节</param>
        /// <param name="data">代发送的内容</param>
        /// <returns>Whether the command was successfully sent</returns>
        /// <remarks>
        /// When operating the corresponding subset of the HiD device using the Output method, this method is called once. Some of the output reports that are sent or received must be grouped in the same operation.
        /// 1. Several Output Reports are sent or received;
        /// 2. The device is currently running with a relatively longer polling period than the host.
        /// </remarks>
        public new bool WriteOutputReport(uint dataLength, in QEHID.HID_MSG_HEADER data)
        {
            lock (this)
            {
                TryDelaySendCommand();

                return base.WriteOutputReport(dataLength, data);
            }
        }

        /// <summary>
        /// Set the feature report (data will be written to the HiD device after completion)
        /// </summary>
        /// <param name="dataLength">out_buf的长度，单位：字节</param>
        /// <param name="data">代发送的内容</param>
        /// <returns>Whether the command was successfully sent</returns>
        /// <remarks>
        /// This method is called once when the Feature method is used to set or retrieve the corresponding Feature collection of the HiD device.
        /// Some of the feature reports that are sent or received must be grouped in the same operation.
        /// 1. Several Feature Reports are sent or received;
        /// 2. The device is currently running with a relatively longer polling period than the host.
        /// </remarks>
        public new bool SendFeatureReport(uint dataLength, in QEHID.HID_MSG_HEADER data)
        {
            lock (this)
            {
                TryDelaySendCommand();

                return base.SendFeatureReport(dataLength, data);
            }
        }

        /// <summary>
        /// Get feature Report
        /// </summary>
        /// <param name="dataLength">out_buf的长度，单位：字节</param>
        /// <param name="data">The returned data</param>
        /// <returns>Whether the command was successfully sent</returns>
        /// <remarks>
        /// The method is called when the Feature method is used to set or retrieve a feature collection corresponding to the HiD device.
        /// If the feature reports were sent or received several times, the HID_MSG_SYNC sync must be set to 1 before the last sending or receiving.
        /// </remarks>
        public new bool GetFeatureReport(uint dataLength, ref QEHID.HID_MSG_HEADER data)
        {
            lock (this)
            {
                TryDelaySendCommand();

                return base.GetFeatureReport(dataLength, ref data);
            }
        }

        /// <summary>
        /// Write output reports
        /// </summary>
        /// <param name="dataLength">out_buf的长度，单位：字节</param>
        /// <param name="data">The pointer of the sent content</param>
        /// <returns>Whether the command was successfully sent</returns>
        /// <remarks>
        /// When operating the corresponding subset of the HiD device using the Output method, this method is called once. Some of the output reports that are sent or received must be grouped in the same operation.
        /// 1. Several Output Reports are sent or received;
        /// 2. The device is currently running with a relatively longer polling period than the host.
        /// </remarks>
        public new bool WriteOutputReport(uint dataLength, IntPtr data)
        {
            lock (this)
            {
                TryDelaySendCommand();

                return base.WriteOutputReport(dataLength, data);
            }
        }

        /// <summary>
        /// Set the feature report (data will be written to the HiD device after completion)
        /// </summary>
        /// <param name="dataLength">out_buf的长度，单位：字节</param>
        /// <param name="data">The pointer of the sent content</param>
        /// <returns>Whether the command was successfully sent</returns>
        /// <remarks>
        /// This method is called once when the Feature method is used to set or retrieve the corresponding Feature collection of the HiD device.
        /// Some of the feature reports that are sent or received must be grouped in the same operation.
        /// 1. Several Feature Reports are sent or received;
        /// 2. The device is currently running with a relatively longer polling period than the host.
        /// </remarks>
        public new bool SendFeatureReport(uint dataLength, IntPtr data)
        {
            lock (this)
            {
                TryDelaySendCommand();

                return base.SendFeatureReport(dataLength, data);
            }
        }

        /// <summary>
        /// Get feature Report
        /// </summary>
        /// <param name="dataLength">out_buf的长度，单位：字节</param>
        /// <param name="data">The returned data</param>
        /// <returns>Whether the command was successfully sent</returns>
        /// <remarks>
        /// The method is called when the Feature method is used to set or retrieve a feature collection corresponding to the HiD device.
        /// If the feature reports were sent or received several times, the HID_MSG_SYNC sync must be set to 1 before the last sending or receiving.
        /// </remarks>
        public new bool GetFeatureReport(uint dataLength, ref IntPtr data)
        {
            lock (this)
            {
                TryDelaySendCommand();

                return base.GetFeatureReport(dataLength, ref data);
            }
        }
        /// <summary>
        /// Output log
        /// </summary>
        /// <param name="commandID">message id</param>
        /// <param name="action">The LOG printing action you need to perform</param>
        public void OutputLog(ushort commandID, Action action)
        {
            lock (this)
            {
                m_LogIntervalProcessor.OutputLog(commandID, action);
            }
        }

        private static void OnAsyncInputReportProc(IntPtr context, uint dataLength, nint data)
        {
            QE.Verify(context != IntPtr.Zero);

            var device = context.IntPtrToClass<HIDDevice>();
            device.OnInputReportArrived(dataLength, data);
            device.m_MessageOwner.AsyncExecute(() => device.OnInputReport(dataLength, data),
                () => device.ReleaseMessage(data));
        }


        /// <summary>
        /// An input report as it arrives, before it waits for the message thread (which may be waiting for it).
        /// </summary>
        protected virtual void OnInputReportArrived(uint dataLength, nint data)
        {
        }

        /// <summary>
        /// Verify that device id exists
        /// </summary>
        /// <returns>Whether the authentication has passed</returns>
        public virtual bool Verify()
        {
            return true;
        }
    }

    /// <summary>
    /// HID process V1message base class.
    /// </summary>
    public class HIDV1Device : HIDDevice
    {
        private const byte HARDWARE_INFO_COMMAND = 0x50;

        /// <summary>
        /// Verify that device id exists
        /// </summary>
        /// <returns>Whether the authentication has passed</returns>
        public override bool Verify()
        {
            var headerInfo = new HID_UNMANAGED_MSG<HARDWARE_VERSION>(HARDWARE_INFO_COMMAND, new HARDWARE_VERSION());
            if (!GetFeatureReport(((uint)Marshal.SizeOf<HID_UNMANAGED_MSG<HARDWARE_VERSION>>(headerInfo)),
                ref headerInfo.Header))
            {
                Log.Warning($"[HIDV1] [Get    ] 0x{HARDWARE_INFO_COMMAND:X2} failed.");
                return false;
            }

            return true;
        }

        /// <summary>
        /// handling Input 
        /// </summary>
        /// <param name="dataLength">The length of the data received</param>
        /// <param name="data">pointer reference</param>
        protected override void OnInputReport(uint dataLength, nint data)
        {
            lock (this)
            {
                QE.Verify(data != IntPtr.Zero);

                var cmdID = Marshal.ReadByte(data);

                //If no configuration is configured, the log will be output
                var needLogOutput = m_LogIntervalProcessor.OutputLog(cmdID, () =>
                {
                    Log.Info($"Handle={m_hDevice} [HIDV1] [Input  ] 0x{StringConvert.IntptrToHexString(data, (int)dataLength).ToUpper()}");
                });

                if (m_HIDMessageList.TryGetValue(cmdID, out var msgSet))
                {
                    msgSet.Dispatcher.OnMessage(dataLength, data);

                    if (needLogOutput)
                    {
                        msgSet.LogListener?.OutputLog();
                    }
                }
                else
                {
                    // Not-registered message
                    Log.Warning($"[HIDV1] [Input  ] unregistered message: 0x{cmdID:X2}");
                }
            }
        }
    }

    /// <summary>
    /// HID process message base class.
    /// </summary>
    public abstract class HIDPayloadManager : IHIDMessage
    {
        /// <summary>
        /// payloadmessage processing structure.
        /// </summary>
        public struct PROCESS_INFO
        {
            public readonly IHIDMessage Dispatcher;
            public readonly LogIntervalProcessor LogProcessor;
            public readonly ILogOutputListener LogListener;
            public PROCESS_INFO(IHIDMessage dispatcher, LogIntervalProcessor pLogProcessor, ILogOutputListener pListener = null)
            {
                Dispatcher = dispatcher;
                LogProcessor = pLogProcessor;
                LogListener = pListener;
            }
        }

        /// <summary>
        /// handling input 
        /// </summary>
        /// <param name="dataLength">The length of the data received</param>
        /// <param name="data">pointer reference</param>
        public abstract void OnMessage(uint dataLength, IntPtr data);

        /// <summary>
        /// Registration function identifier
        /// </summary>
        /// <param name="featureID">functional id</param>
        /// <param name="msg">processing function</param>
        /// <param name="logInterval">Interval between log output(ms)</param>
        /// <param name="pListener">log print listener</param>
        public void Register(ushort featureID, IHIDMessage msg, uint logInterval = 0, ILogOutputListener pListener = null)
        {
            QE.Verify(!m_Dispatchers.ContainsKey(featureID));

            // Create record information
            m_Dispatchers.Add(featureID,
                new PROCESS_INFO(msg, logInterval == 0 ? null : new LogIntervalProcessor(logInterval), pListener));
        }

        /// <summary>
        /// Cancels the registration function identifier.
        /// </summary>
        /// <param name="featureID">functional id</param>
        public void Unregister(ushort featureID)
        {
            m_Dispatchers.Remove(featureID);
        }

        /// <summary>
        /// Function message dictionary
        /// </summary>
        /// <remarks>
        /// The processing function is a 16.16bit (The high 16 bits commands the id ) keyed dictionary,
        /// which is used to identify the command, register the command, and send the command as an identifier.
        /// </remarks>
        protected SortedList<ushort, PROCESS_INFO> m_Dispatchers = new SortedList<ushort, PROCESS_INFO>();
    }

    /// <summary>
    /// HID process payloadmessage base class.
    /// </summary>
    public class HIDV2Device : HIDDevice
    {
        public enum HIDV2CommandID : byte
        {
            DEV_ACK = 0x00,
            DEV_INFO = 0x06,
            MIC_NOTIFICATION = 0xAB,
        }

        public const byte INPUT_ID_SET = 0x83;
        public const byte INPUT_ID_GET = 0x84;
        public const byte INPUT_ID_SYNC = 0x85;
        public const byte INPUT_ID_DEVICE = 0x86;
        public const byte OUTPUT_ID = 0x87;
        public const byte FEATURE_ID = 0x88;

        public const byte IDENTIFIER = 0xAA;

        /// <summary>
        /// HID receives/sends the structure of the paycontrol header.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode, Pack = 1)]
        public struct HID_V2_HEADER
        {
            public QEHID.HID_MSG_HEADER BaseHeader;
            public byte Identifier;
            public byte CommandID;

            public HID_V2_HEADER(byte msgID, byte commandID)
            {
                BaseHeader.MsgID = msgID;
                Identifier = IDENTIFIER;
                CommandID = commandID;
            }
        }

        protected SortedList<byte, HIDPayloadManager> m_HIDCommandPayload;

        public HIDV2Device()
        {
            // Message queue management register
            m_HIDCommandPayload =
                new SortedList<byte, HIDPayloadManager>
                {
                    { 0, new AckCommandProtocol() },
                    { 6, new DevInfoCommandProtocol() },
                    { 0xAB, new MicNotificationCommandProtocol() },
                };
        }

        private static bool VerifyInput(in HID_V2_HEADER header)
        {
            // Check basic protocol data
            if (header.BaseHeader.MsgID != INPUT_ID_SET && header.BaseHeader.MsgID != INPUT_ID_GET
                && header.BaseHeader.MsgID != INPUT_ID_SYNC && header.BaseHeader.MsgID != INPUT_ID_DEVICE)
            {
                Log.Warning($"[HIDV2] [Input  ] unexpected protocol id 0x{header.BaseHeader.MsgID:X2}.");

                return false;
            }

            // Check Identifier
            if (header.Identifier != IDENTIFIER)
            {
                Log.Warning($"[HIDV2] [Input  ] unexpected identifier id 0x{header.Identifier:X2}.");

                return false;
            }

            return true;
        }

        /// <summary>
        /// Register Function Messages
        /// </summary>
        /// <param name="commandID">双协议节点中的高八位，用于区分不同的HID协议类型</param>
        /// <param name="featureID">双协议节点中的低八位，用于区分同一类型的HID协议中的不同功能</param>
        /// <param name="dispatcher">Data Load Callback Processing</param>
        public void Register(byte commandID, ushort featureID, IHIDMessage dispatcher)
        {
            lock (this)
            {
                QE.Verify(dispatcher != null);
                QE.Verify(m_HIDCommandPayload.ContainsKey(commandID));

                m_HIDCommandPayload[commandID].Register(featureID, dispatcher);
            }
        }

        /// <summary>
        /// Unsubscribe Function Messages
        /// </summary>
        /// <param name="commandID">双协议节点中的高八位，用于区分不同的HID协议类型</param>
        /// <param name="featureID">双协议节点中的低八位，用于区分同一类型的HID协议中的不同功能</param>
        public void Unregister(byte commandID, ushort featureID)
        {
            lock (this)
            {
                QE.Verify(m_HIDCommandPayload.ContainsKey(commandID));

                m_HIDCommandPayload[commandID].Unregister(featureID);
            }
        }

        /// <summary>
        /// handling Input
        /// </summary>
        /// <param name="dataLength">接收到的数据的长度</param>
        /// <param name="data">引用指针</param>
        protected override void OnInputReport(uint dataLength, nint data)
        {
            lock (this)
            {
                QE.Verify(data != IntPtr.Zero);

                // Check data rationality
                if ((ulong)dataLength < (ulong)Marshal.SizeOf<HID_V2_HEADER>())
                {
                    Log.Warning($"[HIDV2] [Input  ] unexpected message: dataSize={dataLength}");

                    return;
                }

                // Convert data structure
                HID_V2_HEADER header = Marshal.PtrToStructure<HID_V2_HEADER>(data);
                if (!VerifyInput(header))
                {
                    Log.Warning($"[HIDV2] [Input  ] invalid message: 0x{header.CommandID:X2}");

                    return;
                }

                // If no configuration is configured, the log will be output
                var needLogOutput = m_LogIntervalProcessor.OutputLog(header.CommandID, () =>
                {
                    Log.Info($"Handle={m_hDevice} [HIDV2] [Input  ] 0x{StringConvert.IntptrToHexString(data, (int)dataLength).ToUpper()}");
                });

                if (m_HIDMessageList.TryGetValue(header.CommandID, out var msgSet))
                {
                    // Process data
                    msgSet.Dispatcher.OnMessage(
                       (uint)((ulong)dataLength - (ulong)Marshal.SizeOf(typeof(HID_V2_HEADER))),
                       data + Marshal.SizeOf(typeof(HID_V2_HEADER)));

                    if (needLogOutput)
                    {
                        msgSet.LogListener?.OutputLog();
                    }
                }
                else
                {
                    if (m_HIDCommandPayload.TryGetValue(header.CommandID, out var payloadManager))
                    {
                        QE.Verify(payloadManager != null);

                        payloadManager.OnMessage(
                        (uint)((ulong)dataLength - (ulong)Marshal.SizeOf(typeof(HID_V2_HEADER))),
                        data + Marshal.SizeOf(typeof(HID_V2_HEADER)));
                    }
                    else
                    {
                        // Not-registered message
                        Log.Warning($"[HIDV2] [Input  ] unregistered message: 0x{header.CommandID:X2}");
                    }
                }
            }
        }
    }
}
