/*
 * Builds firmware-upgrade (OTA) packets from a file and hands them out one at a time in a single
 * reusable unmanaged buffer. Initilize opens the file, sizes a managed read buffer and allocates
 * the message, then pre-formats its header and records where the payload length, the file offset
 * and the data go. Seek can narrow reading to a byte window, and each GetNextOTADataBlock call
 * reads the next chunk from the stream position and patches it into the same message through
 * UpdatePayload. Callers go Initilize, optionally Seek, loop GetNextOTADataBlock until IsFinished,
 * then Uninitialize, which the finalizer checks has released everything.
 */
using System.Runtime.InteropServices;
using QEDebug;

namespace QECommon
{
    public class HIDV3FOTADataProvider
    {
        /// <summary>
        /// Packed message that places a HID V3 header directly before an unmanaged value, so the
        /// pair can be marshaled as one contiguous block.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct HID_V3_UNMANAGED_MSG<_ValueType>
            where _ValueType : unmanaged
        {
            public HIDV3Device.HID_V3_HEADER Header;
            public _ValueType Value;

            public HID_V3_UNMANAGED_MSG(ushort commandID, in _ValueType value, ushort identifier = HIDV3Device.HID_V3_IDENTIFIER, byte msgID = (byte)HIDV3Device.HID_V3_MSG_ID.PROPERTY)
            {
                // The header's length field is 16 bits, so a value larger than ushort.MaxValue
                // bytes could not be described.
                QE.Verify(Marshal.SizeOf<_ValueType>() <= ushort.MaxValue);
                Header = new HIDV3Device.HID_V3_HEADER();
                // The length recorded in the header is the marshaled size of the value alone, and
                // the action is always SET.
                Header.Init(commandID, (ushort)Marshal.SizeOf<_ValueType>(), (byte)HIDV3Device.HID_V3_ACTION.SET, 0, msgID, identifier);
                Value = value;
            }
        };

        /// <summary>
        /// Only its marshaled size is used: the header plus the 32-bit file offset, which together
        /// form the fixed part of every OTA packet.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        private struct HIDV3_OTA_HEADER
        {
            public HIDV3Device.HID_V3_HEADER Header;
            public UInt32 Offset;
        };

        /// <summary>
        /// Distance in bytes from the payload-length field to the offset field.
        /// </summary>
        private const int OTA_HEADER_PAYLOAD_OFFSET = 2;
        private static readonly ushort OTA_DATA_HEADER_LENGTH = (ushort)Marshal.SizeOf<HIDV3_OTA_HEADER>();
        private ushort m_MaxPacketSize = 256;

        /// <summary>
        /// Non-null exactly while initialized; Uninitialize and the other methods use it as the
        /// "initialized" flag.
        /// </summary>
        private FileStream m_pFileStream;
        private byte[] m_pData;
        /// <summary>
        /// Exclusive end of the readable window: the file length after Initilize, or offset +
        /// length after Seek.
        /// </summary>
        private uint m_OffsetEnd;

        /// <summary>
        /// Only checks that Uninitialize has already run; it releases nothing itself.
        /// </summary>
        ~HIDV3FOTADataProvider()
        {
            QE.Verify(m_pFileStream == null);
            QE.Verify(m_pData == null);
            QE.Verify(m_Msg == IntPtr.Zero);
            QE.Verify(m_MsgPayloadLength == IntPtr.Zero);
            QE.Verify(m_MsgPayloadOffset == IntPtr.Zero);
            QE.Verify(m_MsgPayload == IntPtr.Zero);
        }

        public bool Initilize(string file, ushort maxPacketSize)
        {
            // Calling Initilize again without Uninitialize in between trips these checks.
            QE.Verify(m_pFileStream == null);
            QE.Verify(m_pData == null);
            QE.Verify(m_Msg == IntPtr.Zero);
            QE.Verify(m_MsgPayloadLength == IntPtr.Zero);
            QE.Verify(m_MsgPayloadOffset == IntPtr.Zero);
            QE.Verify(m_MsgPayload == IntPtr.Zero);

            // The packet must leave room for at least one data byte after the fixed OTA header.
            if (maxPacketSize <= OTA_DATA_HEADER_LENGTH)
            {
                Log.Error($"Init OTA failed! Max packet size too small, size={maxPacketSize}");
                return false;
            }

            m_MaxPacketSize = maxPacketSize;

            try
            {
                m_pFileStream = new FileStream(file, FileMode.Open, FileAccess.Read);

                QE.Verify(m_pFileStream.Position < UInt32.MaxValue);
                m_OffsetEnd = (uint)m_pFileStream.Length;

                // Holds one full chunk: the packet size minus the fixed header. For a 256-byte
                // packet and a fixed header of H bytes, each chunk is 256 − H bytes.
                m_pData = new byte[m_MaxPacketSize - OTA_DATA_HEADER_LENGTH];
          
                m_Msg = Marshal.AllocHGlobal(m_MaxPacketSize);
                // The header is written once here. Only the payload-length field, the offset and
                // the data change per block, so the returned pointer is kept as the spot for the
                // 16-bit payload length.
                m_MsgPayloadLength = HIDV3Device.HID_V3_HEADER.FormatHeader(m_Msg, (ushort)HIDV3Device.HID_V3_COMMAND_ID.REPORT_FIRMWARE_UPGRADE, (byte)HIDV3Device.HID_V3_ACTION.SET, (byte)HIDV3Device.HID_V3_RE.OF, (byte)HIDV3Device.HID_V3_MSG_ID.PROPERTY, HIDV3Device.HID_V3_IDENTIFIER);
                m_MsgPayloadOffset = m_MsgPayloadLength + OTA_HEADER_PAYLOAD_OFFSET;
                // Data starts right after the 32-bit offset, so the payload layout is
                // [offset:4][file bytes].
                m_MsgPayload = m_MsgPayloadOffset + Marshal.SizeOf<UInt32>();
            }
            catch (Exception e)
            {
                Log.Error($"Init OTA exception: {e.Message}");

                // Undoes any partial allocation so the object returns to its uninitialized state
                // and the finalizer checks still hold.
                if (m_Msg != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(m_Msg);
                    m_Msg = IntPtr.Zero;
                }

                m_MsgPayload = IntPtr.Zero;
                m_MsgPayloadOffset = IntPtr.Zero;
                m_MsgPayloadLength = IntPtr.Zero;

                m_pData = null;

                m_pFileStream = null;

                return false;
            }



            return true;
        }

        public void Uninitialize()
        {
            // Does nothing if the object was never initialized or Initilize failed, so it can be
            // called more than once.
            if (m_pFileStream != null)
            {
                Marshal.FreeHGlobal(m_Msg);
                m_MsgPayload = IntPtr.Zero;
                m_MsgPayloadOffset = IntPtr.Zero;
                m_MsgPayloadLength = IntPtr.Zero;
                m_Msg = IntPtr.Zero;

                m_pData = null;

                m_pFileStream.Close();
                m_pFileStream.Dispose();
                m_pFileStream = null;
            }
        }

        public bool IsFinished()
        {
            QE.Verify(m_pFileStream != null);
            // Compares against the window end, not necessarily the file length, so it respects a
            // prior Seek.
            return m_pFileStream.Position >= m_OffsetEnd;
        }

        public bool Seek(uint offset, uint length)
        {
            QE.Verify(m_pFileStream != null);

            // The window must lie inside the file. For example, with a 1000-byte file, Seek(900,
            // 200) is rejected.
            if (offset + length > m_pFileStream.Length)
            {
                Log.Error($"Seek error! offset={offset}, length={length}, file length={m_pFileStream.Length}");
                return false;
            }

            try
            {
                var ret = m_pFileStream.Seek(offset, SeekOrigin.Begin);
                if (ret != offset)
                {
                    Log.Error($"Seek error! offset={offset}, actual offset={ret}");
                    return false;
                }

                // From here on, reading stops at offset + length instead of at the end of the
                // file.
                m_OffsetEnd = offset + length;
            }
            catch (Exception e)
            {
                Log.Error($"Seek exception! offset={offset}, exception={e.Message}");
                return false;
            }

            return true;
        }

        /// <summary>
        /// On success, data points at the shared message buffer. The next call overwrites it, so
        /// the caller must send or copy the packet before calling again.
        /// </summary>
        public bool GetNextOTADataBlock(out nint data, out ushort dataLength)
        {
            QE.Verify(m_pFileStream != null);
            QE.Verify(m_pData != null);
            QE.Verify(m_pFileStream.Position < UInt32.MaxValue);
            QE.Verify(m_OffsetEnd > 0);

            UInt32 offset = (uint)m_pFileStream.Position;

            if (offset < m_OffsetEnd)
            {
                byte[] buffer;
                // For the final partial chunk, a buffer of exactly the remaining size is used so
                // Read cannot run past the window end. For example, with 50 bytes left and a
                // 240-byte chunk, a 50-byte buffer is read.
                if (m_OffsetEnd - offset < m_pData.Length)
                {
                    buffer = new byte[m_OffsetEnd - offset];
                }
                else
                {
                    buffer = m_pData;
                }

                try
                {
                    var span = new Span<byte>(buffer);
                    // Read may return fewer bytes than requested. Only the bytes actually read are
                    // packed, and the stream position advances by that amount, which is what moves
                    // the next call forward.
                    var length = m_pFileStream.Read(span);
                    if (length <= 0)
                    {
                        Log.Error($"Read OTA data empty, offset=0x{offset:X}");
                    }
                    else
                    {
                        QE.Verify(length + OTA_DATA_HEADER_LENGTH < UInt16.MaxValue);

                        UpdatePayload(span.Slice(0, length), (ushort)length, offset);

                        data = m_Msg;
                        // The packet length is the fixed header plus the bytes read. For example,
                        // 100 bytes read gives 100 + OTA_DATA_HEADER_LENGTH.
                        dataLength = (ushort)(length + OTA_DATA_HEADER_LENGTH);

                        return true;
                    }
                }
                catch (Exception e)
                {
                    Log.Error($"Get next 0TA data block exception! offset={offset}, exception={e.Message}");
                }
            }
            else
            {
                Log.Error($"Read OTA data finished, current offset=0x{offset:X}, end offset=0x{m_OffsetEnd:X}");
            }

            // Reached on an empty read, an exception, or an exhausted window.
            data = IntPtr.Zero;
            dataLength = 0;

            return false;
        }

        unsafe private void UpdatePayload(Span<byte> data, ushort length, uint offset)
        {
            QE.Verify(length > 0);
            QE.Verify(length + OTA_DATA_HEADER_LENGTH <= m_MaxPacketSize);
            QE.Verify(m_Msg != IntPtr.Zero);
            QE.Verify(m_MsgPayload != IntPtr.Zero);
            QE.Verify(m_MsgPayloadLength != IntPtr.Zero);
            QE.Verify(m_MsgPayloadOffset != IntPtr.Zero);

            // The payload length counts the 4-byte offset as well as the data. For example, 100
            // data bytes give 104.
            Marshal.WriteInt16(m_MsgPayloadLength, (short)(length + sizeof(UInt32)));
            // The file offset of this chunk, so the receiver can place it.
            Marshal.WriteInt32(m_MsgPayloadOffset, (int)offset);

            var ptr = new Span<byte>(m_MsgPayload.ToPointer(), length);
            data.CopyTo(ptr);
        }

        public static void OutputHexData(nint data, int length, string title = "")
        {
            QE.Verify(length > 0);

            // Logs at most the first 16 bytes, but always reports the full length.
            var l = length > 16 ? 16 : length;

            if (title.Length > 0)
            {
                Log.Info($"[{title}] length:{length} 0x{StringConvert.IntptrToHexString(data, l)}");
            }
            else
            {
                Log.Info($"length:{length} 0x{StringConvert.IntptrToHexString(data, l)}");
            }
        }

        private nint m_Msg = IntPtr.Zero;
        private nint m_MsgPayloadLength = IntPtr.Zero;
        private nint m_MsgPayloadOffset = IntPtr.Zero;
        private nint m_MsgPayload = IntPtr.Zero;
    }
}
