/*
 * Defines two payloads with custom byte layouts. The first is an EQ preset: a packed header, then
 * packed band records, then name bytes with no length prefix. The second is a raw feature buffer,
 * written with a 2-byte length prefix in the general form or bare in the HID form. Each Marshal
 * method writes at p and moves p past the bytes it wrote, and each Unmarshal method reads the same
 * way, so several values can be chained in one buffer. The raw buffer can also be reinterpreted as
 * an unmanaged struct, or unmarshalled into another custom type by pinning it.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.Json.Serialization;
using QEDebug;

namespace QECommon
{
    public struct HIDV3_EQ_INFO : ICustomMarshalTypeEx<HIDV3_EQ_INFO>
    {
        /// <summary>
        /// 用于计算 GetLength() 的固定偏移量
        /// </summary>
        static readonly int HIDV3_EQ_INFO_HEAD_LEN = Marshal.SizeOf(typeof(HIDV3_EQ_INFO_HEAD));

        /// <summary>
        /// 用于计算 GetLength() 的固定偏移量
        /// </summary>
        static readonly int HIDV3_EQ_BAND_INFO_LEN = Marshal.SizeOf(typeof(HIDV3_EQ_BAND_INFO));

        /// <summary>
        /// EQ 选项列表头
        /// <para>头标 1 Byte</para>
        /// <para>头标 1 Byte</para>
        /// <para>头标 1 Byte</para>
        /// <para>头标 4 Byte</para>
        /// <para>头标 4 Byte</para>
        /// <para>头标 4 Byte</para>
        /// <para>头标 4 Byte</para>
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct HIDV3_EQ_INFO_HEAD
        {
            /// <summary>
            /// With Pack = 1 the header has no padding: three single bytes plus four 4-byte fields
            /// make 19 bytes, which is the value HIDV3_EQ_INFO_HEAD_LEN holds.
            /// </summary>
            [JsonInclude]
            public byte EQID;

            [JsonInclude]
            public byte CategoryState;

            /// <summary>
            /// The marshal and unmarshal loops are driven by this count, so it has to equal
            /// BandInfo.Length whenever a value is written.
            /// </summary>
            [JsonInclude]
            public byte BandCount;

            [JsonInclude]
            public float Calibration;

            [JsonInclude]
            public uint SampleRate;

            [JsonInclude]
            public float LeftTotalGain;

            [JsonInclude]
            public float RightTotalGain;
        }

        /// <summary>
        /// EQ 频段信息
        /// <para>类型 1 Byte</para>
        /// <para>频率 4 Byte</para>
        /// <para>增益 4 Byte</para>
        /// <para>带宽 4 Byte</para>
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct HIDV3_EQ_BAND_INFO
        {
            /// <summary>
            /// Packed band record: one byte plus three 4-byte floats gives 13 bytes, the value held
            /// in HIDV3_EQ_BAND_INFO_LEN.
            /// </summary>
            [JsonInclude]
            public byte BandType;

            [JsonInclude]
            public float Frequency;

            [JsonInclude]
            public float BandGain;

            [JsonInclude]
            public float QValue;

            public HIDV3_EQ_BAND_INFO()
            {
                BandType = 0;
                Frequency = 0;
                BandGain = 0;
                QValue = 0;
            }

            public HIDV3_EQ_BAND_INFO(float freq, float gain, float qValue, byte bandType)
            {
                BandType = 0;
                Frequency = 0;
                BandGain = 0;
                QValue = 0;

                BandType = bandType;
                Frequency = freq;
                BandGain = gain;
                QValue = qValue;
            }

            public HIDV3_EQ_BAND_INFO(in EQUALIZER_PARAMETER parameter)
            {
                BandType = 0;
                Frequency = 0;
                BandGain = 0;
                QValue = 0;

                // Every band built from an EQUALIZER_PARAMETER gets band type 1, whatever the
                // parameter holds; Q maps onto QValue.
                BandType = 1;
                Frequency = parameter.Frequency;
                BandGain = parameter.Gain;
                QValue = parameter.Q;
            }
        }

        [JsonInclude]
        public HIDV3_EQ_INFO_HEAD Head;

        [JsonInclude]
        public HIDV3_EQ_BAND_INFO[] BandInfo;

        /// <summary>
        /// Raw UTF-8 bytes with no terminator; the converter presents them as text in JSON.
        /// </summary>
        [JsonInclude]
        [JsonConverter(typeof(ByteArrayToUtf8Converter))]
        public byte[] Name;

        public HIDV3_EQ_INFO()
        {
            Head = new();
            // Empty arrays let GetLength and MarshalValue work on a default value: that gives 19 +
            // 0 + 0 = 19 bytes.
            BandInfo = [];
            Name = [];
        }

        public HIDV3_EQ_INFO(in EQUALIZER_PRESET_DATA preset)
        {
            // The count must fit in the byte-sized BandCount, and 255 itself is rejected.
            QE.Verify(preset.DataCount < byte.MaxValue);

            Head = new();
            BandInfo = [];
            Name = [];

            // Only BandCount is set in the header; the other header fields keep their zero
            // defaults.
            Head.BandCount = (byte)preset.DataCount;
            BandInfo = new HIDV3_EQ_BAND_INFO[Head.BandCount];
            for (int i = 0; i < Head.BandCount; i++)
            {
                BandInfo[i] = new HIDV3_EQ_BAND_INFO(preset.DataList[i]);
            }
            Name = System.Text.Encoding.UTF8.GetBytes(preset.Name);
        }

        public readonly int GetLength()
        {
            // The size is the header, plus 13 bytes per band, plus the name. For example, 10 bands
            // and a 5-byte name give 19 + 130 + 5 = 154.
            return HIDV3_EQ_INFO_HEAD_LEN + (HIDV3_EQ_BAND_INFO_LEN * BandInfo.Length) + Name.Length;
        }

        public readonly void MarshalValue(ref nint p)
        {
            // The destination must have at least GetLength() bytes available; fDeleteOld is false
            // because the target memory holds no existing structure.
            Marshal.StructureToPtr(Head, p, false);
            p += HIDV3_EQ_INFO_HEAD_LEN;

            for (int i = 0; i < Head.BandCount; i++)
            {
                Marshal.StructureToPtr(BandInfo[i], p, false);
                p += HIDV3_EQ_BAND_INFO_LEN;
            }

            // The name is appended with no length and no terminator, so a reader must work out its
            // size from the total length.
            Marshal.Copy(Name, 0, p, Name.Length);
            p += Name.Length;
        }
        /// <summary>
        /// Builds a new value from memory; the instance this is called on is not read.
        /// </summary>
        public readonly HIDV3_EQ_INFO UnmarshalValue(ref nint p, int length)
        {
            QE.Verify(length > 0);
            QE.Verify(length >= HIDV3_EQ_INFO_HEAD_LEN);

            HIDV3_EQ_INFO retVal = new();
            retVal.Head = Marshal.PtrToStructure<HIDV3_EQ_INFO_HEAD>(p);
            // Checks that the bytes after the header can hold BandCount band records before any of
            // them are read.
            QE.Verify(length - HIDV3_EQ_INFO_HEAD_LEN >= HIDV3_EQ_BAND_INFO_LEN * retVal.Head.BandCount);
            p += HIDV3_EQ_INFO_HEAD_LEN;

            retVal.BandInfo = new HIDV3_EQ_BAND_INFO[retVal.Head.BandCount];
            for (int i = 0; i < retVal.Head.BandCount; i++)
            {
                retVal.BandInfo[i] = Marshal.PtrToStructure<HIDV3_EQ_BAND_INFO>(p);
                p += HIDV3_EQ_BAND_INFO_LEN;
            }

            // The name takes up whatever follows the bands. For example, a length of 154 with 10
            // bands leaves 154 − 19 − 130 = 5 name bytes.
            int nameLength = length - HIDV3_EQ_INFO_HEAD_LEN - (HIDV3_EQ_BAND_INFO_LEN * retVal.BandInfo.Count());
            retVal.Name = new byte[nameLength];
            Marshal.Copy(p, retVal.Name, 0, nameLength);
            p += retVal.Name.Length;

            return retVal;
        }

        public readonly HIDV3_EQ_INFO UnmarshalValue(ref nint p)
        {
            // Length is taken as the header plus the bands only, so the name comes out empty and p
            // does not move past any name bytes.
            return UnmarshalValue(ref p, HIDV3_EQ_INFO_HEAD_LEN + (HIDV3_EQ_BAND_INFO_LEN * Marshal.PtrToStructure<HIDV3_EQ_INFO_HEAD>(p).BandCount));
        }
    };



    /// <summary>
    /// A byte buffer with two encodings: GetLength/MarshalValue add a 16-bit length prefix, while
    /// GetHidDataLength/MarshalHidValue write only the data.
    /// </summary>
    public struct HIDV3_FEATURE_RAW_DATA : ICustomMarshalTypeHID<HIDV3_FEATURE_RAW_DATA>
    {
        public ushort Length;
        public byte[] Data;

        public HIDV3_FEATURE_RAW_DATA()
        {
            Length = 0;
            Data = [];
        }

        /// <summary>
        /// The string is stored as UTF-8 bytes, which must number fewer than 65535 so the count
        /// fits in Length.
        /// </summary>
        public HIDV3_FEATURE_RAW_DATA(string data = "")
        {
            Length = 0;
            Data = [];

            Data = System.Text.Encoding.UTF8.GetBytes(data);
            QE.Verify(Data.Length < ushort.MaxValue);
            Length = (ushort)Data.Length;
        }

        public HIDV3_FEATURE_RAW_DATA(byte[] value)
        {
            Length = 0;
            Data = [];

            // Keeps a reference to the caller's array rather than a copy, so later changes to that
            // array show up here.
            Data = value;
            QE.Verify(Data.Length < ushort.MaxValue);
            Length = (ushort)Data.Length;
        }

        public readonly int GetLength()
        {
            QE.Verify(Data != null);
            // The 2-byte prefix plus the data, for example 2 + 10 = 12 for a 10-byte buffer; it
            // uses Data.Length, not the Length field.
            return sizeof(ushort) + Data.Length;
        }

        public readonly void MarshalValue(ref nint p)
        {
            QE.Verify(Data != null);
            // Writes the Length field as a 16-bit value in machine byte order, then Data.Length
            // bytes, so the two are expected to match.
            Marshal.WriteInt16(p, (short)Length);
            p += sizeof(ushort);
            Marshal.Copy(Data, 0, p, Data.Length);
            p += Data.Length;
        }

        public readonly int GetHidDataLength()
        {
            QE.Verify(Data != null);
            return Data.Length;
        }

        /// <summary>
        /// The HID form has no prefix; the receiver has to know the size from GetHidDataLength.
        /// </summary>
        public readonly void MarshalHidValue(ref nint p)
        {
            QE.Verify(Data != null);
            Marshal.Copy(Data, 0, p, Data.Length);
            p += Data.Length;
        }

        public readonly HIDV3_FEATURE_RAW_DATA UnmarshalValue(ref nint p)
        {
            QE.Verify(p != IntPtr.Zero);
            // The value read is cast back to ushort so that prefixes above 32767 stay positive
            // lengths instead of turning negative.
            ushort length = (ushort)Marshal.ReadInt16(p);
            HIDV3_FEATURE_RAW_DATA retVal = new() { Length = length, Data = new byte[length] };
            p += sizeof(ushort);
            Marshal.Copy(p, retVal.Data, 0, retVal.Data.Length);
            p += retVal.Data.Length;

            return retVal;
        }

        /// <summary>
        /// Used when the size is known from outside: no prefix is read, and exactly length bytes
        /// are consumed.
        /// </summary>
        public readonly HIDV3_FEATURE_RAW_DATA UnmarshalValue(ref nint p, int length)
        {
            QE.Verify(p != IntPtr.Zero);
            QE.Verify(length >= 0);
            QE.Verify(length < ushort.MaxValue);
            HIDV3_FEATURE_RAW_DATA retVal = new() { Length = (ushort)length, Data = new byte[length] };
            Marshal.Copy(p, retVal.Data, 0, retVal.Data.Length);
            p += retVal.Data.Length;

            return retVal;
        }

        public readonly string ToUtf8String()
        {
            return System.Text.Encoding.UTF8.GetString(Data);
        }

        public readonly _ValueType ToUnmanaged<_ValueType>()
            where _ValueType : unmanaged
        {
            QE.Verify(Data != null);
            _ValueType pValue = new();

            // Data is copied into the span returned for pValue. Span CopyTo throws if Data is
            // longer than that span, and a shorter Data leaves the remaining bytes zero.
            Span<byte> pValueView = pValue.StructToSpanByte<_ValueType>();
            Data.CopyTo<byte>(pValueView);
            return pValue;
        }

        public readonly _ValueType ToManaged<_ValueType>()
            where _ValueType : ICustomMarshalTypeEx<_ValueType>
        {
            _ValueType pValue = default;
            // default(_ValueType) is null for a class, which fails this check, so in practice
            // _ValueType must be a struct.
            QE.Verify(pValue != null);
            QE.Verify(Data != null);

            // Pins Data so the garbage collector cannot move it while its raw address is in use.
            GCHandle handle = GCHandle.Alloc(Data, GCHandleType.Pinned);
            try
            {
                nint pointer = Marshal.UnsafeAddrOfPinnedArrayElement(Data, 0);
                // The whole buffer length is passed in, so a type such as HIDV3_EQ_INFO gets its
                // trailing name from the bytes left over.
                pValue = pValue.UnmarshalValue(ref pointer, Data.Length);
            }
            finally
            {
                // Frees the pin even if UnmarshalValue throws.
                handle.Free();
            }
            return pValue;
        }


    };

}
