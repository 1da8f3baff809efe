/*
 * Defines the data passed to a native UI layer: a wrapper that calls a native text-mapping
 * function, sequential-layout structs for thickness, font, color and single-segment animations,
 * and classes that pack multi-segment animations into unmanaged memory. Each single-segment
 * animation struct embeds exactly one item inline, and every constructor sets ItemCount to 1. Each
 * multi-segment class writes a 16-byte header (BeginPos, ItemCount, Begin, one reserved 4-byte
 * slot) followed by its items into one AllocHGlobal block. CustomMarshal hands that block's
 * pointer back to its caller without freeing it.
 */
using QECommon;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace QESUI
{
    // provide wrapper for mapped text marshalling.
    public class TextBoxTextMapper
    {
        /// <summary>
        /// Native handle passed back as the first argument of every MapText call; the constructor
        /// rejects IntPtr.Zero.
        /// </summary>
        IntPtr m_hHandle;
        /// <summary>
        /// Copy of the caller's struct; its MapText member is the function that is actually
        /// invoked.
        /// </summary>
        TEXT_BOX_TEXT_MAPPER m_TextMapper;

        /// <summary>
        /// The mapper arrives by in-reference, but assigning it to the field stores a copy, so
        /// later changes to the caller's struct are not seen here.
        /// </summary>
        public TextBoxTextMapper(in TEXT_BOX_TEXT_MAPPER mapper, IntPtr hTextMapper)
        {
            QEDebug.QE.Verify(hTextMapper != IntPtr.Zero);
            this.m_hHandle = hTextMapper;
            this.m_TextMapper = mapper;
        }

        /// <summary>
        /// Calls the native mapper with the stored handle and returns null when it yields a zero
        /// pointer. Otherwise it reads a null-terminated UTF-16 string from that pointer into a
        /// managed string. The native memory behind the pointer is not released here.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public string? MapText(string text)
        {
            QEDebug.QE.Verify(m_hHandle != IntPtr.Zero);
            IntPtr displayText = m_TextMapper.MapText(m_hHandle, text);
            if (displayText == IntPtr.Zero)
            {
                return null;
            }
            return Marshal.PtrToStringUni(displayText);
        }
    };

    // The enter and construct parameter of the states that take none.
    public struct EmptyParam
    {
    }

    // Marshalling begin.
    [StructLayout(LayoutKind.Sequential)]
    public struct THICKNESS
    {
        /// <summary>
        /// Four sequential floats in Left, Top, Right, Bottom order, 16 bytes in all; the native
        /// side reads them by position, so the field order must not change.
        /// </summary>
        public float Left;
        public float Top;
        public float Right;
        public float Bottom;

        /// <summary>
        /// Explicit parameterless constructor, so new THICKNESS() yields all four sides at 0, the
        /// same as default.
        /// </summary>
        public THICKNESS()
        {
            this.Left = 0;
            this.Top = 0;
            this.Right = 0;
            this.Bottom = 0;
        }

        /// <summary>
        /// Uniform thickness; THICKNESS(4) gives Left = Top = Right = Bottom = 4.
        /// </summary>
        public THICKNESS(float value)
        {
            this.Left = value;
            this.Top = value;
            this.Right = value;
            this.Bottom = value;
        }

        public THICKNESS(float left, float top, float right, float bottom)
        {
            this.Left = left;
            this.Top = top;
            this.Right = right;
            this.Bottom = bottom;
        }
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct FONT
    {
        /// <summary>
        /// Marshalled as a pointer to a UTF-16 string, not inline characters.
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]
        public string FontName;
        public uint StyleFlag;
        public uint Size;

        public FONT(string name, uint size, bool bBold = false, bool bItalic = false, bool bUnderline = false, bool bStrikeOut = false)
        {
            this.FontName = name;
            this.Size = size;
            // Each true flag ORs in one FontStyle bit; bold plus underline gives FONT_STYLE_BOLD |
            // FONT_STYLE_UNDERLINE, and no flags gives 0.
            this.StyleFlag = (uint)((bBold ? FontStyle.FONT_STYLE_BOLD : 0) |
                (bItalic ? FontStyle.FONT_STYLE_ITALIC : 0) |
                (bUnderline ? FontStyle.FONT_STYLE_UNDERLINE : 0) |
                (bStrikeOut ? FontStyle.FONT_STYLE_STRIKEOUT : 0));
        }
    };

    [StructLayout(LayoutKind.Sequential)]
    public struct ANIMATION_ITEM_INT32
    {
        /// <summary>
        /// One segment's end point: the value End is paired with the timeline position EndPos, and
        /// Easing selects the curve used to reach it.
        /// </summary>
        public Int32 End;
        public float EndPos;
        public QESUIEasing Easing;

        public ANIMATION_ITEM_INT32(Int32 end, float endPos, QESUIEasing easing)
        {
            this.End = end;
            this.EndPos = endPos;
            this.Easing = easing;
        }
        /// <summary>
        /// Two-argument form that defaults the easing to SUIEasing.Linear.
        /// </summary>
        public ANIMATION_ITEM_INT32(Int32 end, float endPos)
        {
            this.End = end;
            this.EndPos = endPos;
            this.Easing = SUIEasing.Linear;
        }
    }
    [StructLayout(LayoutKind.Sequential)]
    public struct ANIMATION_INT32
    {
        public float BeginPos;  // 0 ~ Items[0].EndPos
        public uint ItemCount;
        public Int32 Begin;
        /// <summary>
        /// A single inline item rather than an array, so this struct can describe only one segment;
        /// ItemCount stays 1 to match.
        /// </summary>
        public ANIMATION_ITEM_INT32 Items;
        /// <summary>
        /// Runs the whole span: BeginPos 0 to EndPos 1.0 with the given easing.
        /// </summary>
        public ANIMATION_INT32(Int32 begin, Int32 end, QESUIEasing easing)
        {
            BeginPos = 0;
            Begin = begin;
            ItemCount = 1;
            Items.End = end;
            Items.EndPos = 1.0f;
            Items.Easing = easing;
        }

        /// <summary>
        /// Segment that starts at beginPos and ends at endPos instead of spanning 0 to 1.0.
        /// </summary>
        public ANIMATION_INT32(float beginPos, Int32 begin, float endPos, Int32 end, QESUIEasing easing)
        {
            BeginPos = beginPos;
            Begin = begin;
            ItemCount = 1;
            Items.End = end;
            Items.EndPos = endPos;
            Items.Easing = easing;
        }

        /// <summary>
        /// Same as the first constructor, with easing fixed to SUIEasing.Linear.
        /// </summary>
        public ANIMATION_INT32(Int32 begin, Int32 end)
        {
            this.Begin = begin;
            BeginPos = 0;
            ItemCount = 1;
            Items.End = end;
            Items.EndPos = 1.0f;
            Items.Easing = SUIEasing.Linear;
        }
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct ANIMATION_ITEM_UINT32
    {
        public uint End;
        public float EndPos;
        /// <summary>
        /// Same role as the Int32 item, with an unsigned end value.
        /// </summary>
        public QESUIEasing Easing;

        public ANIMATION_ITEM_UINT32(uint end, float endPos, QESUIEasing easing)
        {
            this.End = end;
            this.EndPos = endPos;
            this.Easing = easing;
        }
        public ANIMATION_ITEM_UINT32(uint end, float endPos)
        {
            this.End = end;
            this.EndPos = endPos;
            this.Easing = SUIEasing.Linear;
        }
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct ANIMATION_UINT32
    {
        public float BeginPos;  // 0 ~ Items[0].EndPos
        public uint ItemCount;
        public UInt32 Begin;
        /// <summary>
        /// Single inline item; every constructor sets ItemCount to 1.
        /// </summary>
        public ANIMATION_ITEM_UINT32 Items;
        /// <summary>
        /// Spans positions 0 to 1.0 with the given easing.
        /// </summary>
        public ANIMATION_UINT32(uint begin, uint end, QESUIEasing easing)
        {
            BeginPos = 0;
            Begin = begin;
            ItemCount = 1;
            Items.End = end;
            Items.EndPos = 1.0f;
            Items.Easing = easing;
        }

        public ANIMATION_UINT32(float beginPos, uint begin, float endPos, uint end, QESUIEasing easing)
        {
            BeginPos = beginPos;
            Begin = begin;
            ItemCount = 1;
            Items.End = end;
            Items.EndPos = endPos;
            Items.Easing = easing;
        }

        /// <summary>
        /// Spans 0 to 1.0 with Linear easing.
        /// </summary>
        public ANIMATION_UINT32(uint begin, uint end)
        {
            this.Begin = begin;
            BeginPos = 0;
            ItemCount = 1;
            Items.End = end;
            Items.EndPos = 1.0f;
            Items.Easing = SUIEasing.Linear;
        }
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct ANIMATION_ITEM_FLOAT
    {
        public float End;
        public float EndPos;
        /// <summary>
        /// Same role as the Int32 item, with a float end value.
        /// </summary>
        public QESUIEasing Easing;

        public ANIMATION_ITEM_FLOAT(float end, float endPos, QESUIEasing easing)
        {
            this.End = end;
            this.EndPos = endPos;
            this.Easing = easing;
        }
        public ANIMATION_ITEM_FLOAT(float end, float endPos)
        {
            this.End = end;
            this.EndPos = endPos;
            this.Easing = SUIEasing.Linear;
        }
    }
    [StructLayout(LayoutKind.Sequential)]
    public struct ANIMATION_FLOAT
    {
        public float BeginPos;  // 0 ~ Items[0].EndPos
        public uint ItemCount;
        public float Begin;
        /// <summary>
        /// Single inline item; every constructor sets ItemCount to 1.
        /// </summary>
        public ANIMATION_ITEM_FLOAT Items;
        public ANIMATION_FLOAT(float begin, float end, QESUIEasing easing)
        {
            BeginPos = 0;
            Begin = begin;
            ItemCount = 1;
            Items.End = end;
            Items.EndPos = 1.0f;
            Items.Easing = easing;
        }

        public ANIMATION_FLOAT(float beginPos, float begin, float endPos, float end, QESUIEasing easing)
        {
            BeginPos = beginPos;
            Begin = begin;
            ItemCount = 1;
            Items.End = end;
            Items.EndPos = endPos;
            Items.Easing = easing;
        }

        /// <summary>
        /// Spans 0 to 1.0 with Linear easing.
        /// </summary>
        public ANIMATION_FLOAT(float begin, float end)
        {
            this.Begin = begin;
            BeginPos = 0;
            ItemCount = 1;
            Items.End = end;
            Items.EndPos = 1.0f;
            Items.Easing = SUIEasing.Linear;
        }
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct ANIMATION_ITEM_COLOR
    {
        /// <summary>
        /// The end color is a 4-byte SUICOLOR stored inline.
        /// </summary>
        public SUICOLOR End;
        public float EndPos;
        public QESUIEasing Easing;

        public ANIMATION_ITEM_COLOR(SUICOLOR end, float endPos, QESUIEasing easing)
        {
            this.End = end;
            this.EndPos = endPos;
            this.Easing = easing;
        }
        public ANIMATION_ITEM_COLOR(SUICOLOR end, float endPos)
        {
            this.End = end;
            this.EndPos = endPos;
            this.Easing = SUIEasing.Linear;
        }
    }
    [StructLayout(LayoutKind.Sequential)]
    public struct ANIMATION_COLOR
    {
        public float BeginPos;  // 0 ~ Items[0].EndPos
        public uint ItemCount;
        public SUICOLOR Begin;
        /// <summary>
        /// Single inline item; every constructor sets ItemCount to 1.
        /// </summary>
        public ANIMATION_ITEM_COLOR Items;
        public ANIMATION_COLOR(SUICOLOR begin, SUICOLOR end, QESUIEasing easing)
        {
            BeginPos = 0;
            Begin = begin;
            ItemCount = 1;
            Items.End = end;
            Items.EndPos = 1.0f;
            Items.Easing = easing;
        }

        public ANIMATION_COLOR(float beginPos, SUICOLOR begin, float endPos, SUICOLOR end, QESUIEasing easing)
        {
            BeginPos = beginPos;
            Begin = begin;
            ItemCount = 1;
            Items.End = end;
            Items.EndPos = endPos;
            Items.Easing = easing;
        }

        /// <summary>
        /// Spans 0 to 1.0 with Linear easing.
        /// </summary>
        public ANIMATION_COLOR(SUICOLOR begin, SUICOLOR end)
        {
            this.Begin = begin;
            BeginPos = 0;
            ItemCount = 1;
            Items.End = end;
            Items.EndPos = 1.0f;
            Items.Easing = SUIEasing.Linear;
        }
    }

    public class BaseMultiAnimation
    {
        /// <summary>
        /// Base version returns IntPtr.Zero; each derived class overrides it to return a newly
        /// allocated block.
        /// </summary>
        public virtual IntPtr CustomMarshal() { return IntPtr.Zero; }
    }

    public class MULTI_ANIMATION_INT32 : BaseMultiAnimation
    {
        public float BeginPos;
        public uint ItemCount;
        public Int32 Begin;
        public ANIMATION_ITEM_INT32[] Items;

        /// <summary>
        /// ItemCount comes from the list's count, and the list is copied to an array, so later
        /// changes to the list do not reach the marshalled data.
        /// </summary>
        public MULTI_ANIMATION_INT32(float beginPos, Int32 begin, List<ANIMATION_ITEM_INT32> items)
        {
            ItemCount = (uint)items.Count;
            Begin = begin;
            BeginPos = beginPos;
            Items = items.ToArray();
        }
        public override IntPtr CustomMarshal()
        {
            // At least one item is required before packing.
            QEDebug.QE.Verify(Items.Length > 0);

            // Header size: BeginPos, ItemCount, Begin and one reserved slot at 4 bytes each gives
            // 16 bytes; the 0 * term adds nothing, so items begin right after the header.
            int dataSize = 1 * Marshal.SizeOf<float>() +       // BeginPos
                            1 * Marshal.SizeOf<uint>() +        // ItemCount
                            1 * Marshal.SizeOf<Int32>() +       // Begin
                            1 * Marshal.SizeOf<uint>() +        // NULL
                            0 * Marshal.SizeOf<ANIMATION_ITEM_INT32>();
            // Block size is header plus every item; for 3 items of size S it is 16 + 3S bytes.
            IntPtr pData = Marshal.AllocHGlobal(dataSize + Items.Length * Marshal.SizeOf<ANIMATION_ITEM_INT32>());

            // BeginPos goes to offset 0, ItemCount to offset 4 and Begin to offset 8; offset 12 is
            // the reserved slot counted in dataSize.
            Marshal.StructureToPtr(BeginPos, pData, false);
            Marshal.WriteInt32(pData + Marshal.SizeOf<float>(), (Int32)ItemCount);
            Marshal.StructureToPtr(Begin, pData + Marshal.SizeOf<float>() + Marshal.SizeOf<uint>(), false);

            // Items are written back to back from offset dataSize, each step advancing by the
            // marshalled item size.
            IntPtr pItems = pData + dataSize;
            foreach (var item in Items)
            {
                Marshal.StructureToPtr(item, pItems, false);
                pItems += Marshal.SizeOf<ANIMATION_ITEM_INT32>();
            }
            // The unmanaged block goes to the caller and is not freed by this method.
            return pData;
        }
    }

    public class MULTI_ANIMATION_UINT32 : BaseMultiAnimation
    {
        public float BeginPos;  // 0 ~ Items[0].EndPos
        public uint ItemCount;
        public UInt32 Begin;
        public ANIMATION_ITEM_UINT32[] Items;
        public MULTI_ANIMATION_UINT32(float beginPos, uint begin, List<ANIMATION_ITEM_UINT32> items)
        {
            ItemCount = (uint)items.Count;
            Begin = begin;
            BeginPos = beginPos;
            Items = items.ToArray();
        }
        public override IntPtr CustomMarshal()
        {
            QEDebug.QE.Verify(Items.Length > 0);

            // Same 16-byte header layout as the Int32 version, with Begin as an unsigned 4-byte
            // value.
            int dataSize = 1 * Marshal.SizeOf<float>() +       // BeginPos
                            1 * Marshal.SizeOf<uint>() +        // ItemCount
                            1 * Marshal.SizeOf<uint>() +       // Begin
                            1 * Marshal.SizeOf<uint>() +        // NULL
                            0 * Marshal.SizeOf<ANIMATION_ITEM_UINT32>();
            // Header plus every item; the Verify above ensures at least one item.
            IntPtr pData = Marshal.AllocHGlobal(dataSize + Items.Length * Marshal.SizeOf<ANIMATION_ITEM_UINT32>());

            Marshal.StructureToPtr(BeginPos, pData, false);
            Marshal.WriteInt32(pData + Marshal.SizeOf<float>(), (Int32)ItemCount);
            Marshal.StructureToPtr(Begin, pData + Marshal.SizeOf<float>() + Marshal.SizeOf<uint>(), false);

            // Items follow the header contiguously, one marshalled size apart.
            IntPtr pItems = pData + dataSize;
            foreach (var item in Items)
            {
                Marshal.StructureToPtr(item, pItems, false);
                pItems += Marshal.SizeOf<ANIMATION_ITEM_UINT32>();
            }
            // The caller receives the block unfreed.
            return pData;
        }
    }

    public class MULTI_ANIMATION_FLOAT : BaseMultiAnimation
    {
        public float BeginPos;  // 0 ~ Items[0].EndPos
        public uint ItemCount;
        public float Begin;
        public ANIMATION_ITEM_FLOAT[] Items;

        public MULTI_ANIMATION_FLOAT(float beginPos, float begin, List<ANIMATION_ITEM_FLOAT> items)
        {
            ItemCount = (uint)items.Count;
            Begin = begin;
            BeginPos = beginPos;
            Items = items.ToArray();
        }

        public override IntPtr CustomMarshal()
        {
            QEDebug.QE.Verify(Items.Length > 0);

            // Same 16-byte header, with Begin stored as a 4-byte float.
            int dataSize = 1 * Marshal.SizeOf<float>() +       // BeginPos
                            1 * Marshal.SizeOf<uint>() +        // ItemCount
                            1 * Marshal.SizeOf<float>() +       // Begin
                            1 * Marshal.SizeOf<uint>() +        // NULL
                            0 * Marshal.SizeOf<ANIMATION_ITEM_FLOAT>();
            IntPtr pData = Marshal.AllocHGlobal(dataSize + Items.Length * Marshal.SizeOf<ANIMATION_ITEM_FLOAT>());

            // Offsets 0, 4 and 8 hold BeginPos, ItemCount and Begin, as in the other
            // multi-animation classes.
            Marshal.StructureToPtr(BeginPos, pData, false);
            Marshal.WriteInt32(pData + Marshal.SizeOf<float>(), (Int32)ItemCount);
            Marshal.StructureToPtr(Begin, pData + Marshal.SizeOf<float>() + Marshal.SizeOf<uint>(), false);

            IntPtr pItems = pData + dataSize;
            foreach (var item in Items)
            {
                Marshal.StructureToPtr(item, pItems, false);
                pItems += Marshal.SizeOf<ANIMATION_ITEM_FLOAT>();
            }
            // The caller receives the block unfreed.
            return pData;
        }
    }

    public class MULTI_ANIMATION_COLOR : BaseMultiAnimation
    {
        public float BeginPos;  // 0 ~ Items[0].EndPos
        public uint ItemCount;
        public SUICOLOR Begin;
        public ANIMATION_ITEM_COLOR[] Items;

        public MULTI_ANIMATION_COLOR(float beginPos, SUICOLOR begin, List<ANIMATION_ITEM_COLOR> items)
        {
            ItemCount = (uint)items.Count;
            Begin = begin;
            BeginPos = beginPos;
            Items = items.ToArray();
        }

        public override IntPtr CustomMarshal()
        {
            QEDebug.QE.Verify(Items.Length > 0);

            // SUICOLOR is four bytes, so the header is still 16 bytes and the offsets match the
            // other multi-animation classes.
            int dataSize = 1 * Marshal.SizeOf<float>() +        // BeginPos
                            1 * Marshal.SizeOf<uint>() +        // ItemCount
                            1 * Marshal.SizeOf<SUICOLOR>() +    // Begin
                            1 * Marshal.SizeOf<uint>() +        // NULL
                            0 * Marshal.SizeOf<ANIMATION_ITEM_COLOR>();
            IntPtr pData = Marshal.AllocHGlobal(dataSize + Items.Length * Marshal.SizeOf<ANIMATION_ITEM_COLOR>());

            Marshal.StructureToPtr(BeginPos, pData, false);
            Marshal.WriteInt32(pData + Marshal.SizeOf<float>(), (Int32)ItemCount);
            // Begin is written as the whole four-byte color struct at offset 8.
            Marshal.StructureToPtr(Begin, pData + Marshal.SizeOf<float>() + Marshal.SizeOf<uint>(), false);

            IntPtr pItems = pData + dataSize;
            foreach (var item in Items)
            {
                Marshal.StructureToPtr(item, pItems, false);
                pItems += Marshal.SizeOf<ANIMATION_ITEM_COLOR>();
            }
            // The caller receives the block unfreed.
            return pData;
        }
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct SUICOLOR
    {
        /// <summary>
        /// Bytes are stored in B, G, R, A order; read as a little-endian 32-bit value this gives
        /// 0xAARRGGBB.
        /// </summary>
        public byte B;
        public byte G;
        public byte R;
        public byte A;

        /// <summary>
        /// Opaque color: alpha is set to 255.
        /// </summary>
        public SUICOLOR(byte r, byte g, byte b)
        {
            this.A = 255;
            this.R = r;
            this.G = g;
            this.B = b;
        }

        public SUICOLOR(byte a, byte r, byte g, byte b)
        {
            this.A = a;
            this.R = r;
            this.G = g;
            this.B = b;
        }

        /// <summary>
        /// Splits a packed ARGB value; 0x80FF0000 gives A = 0x80, R = 0xFF, G = 0, B = 0.
        /// </summary>
        public SUICOLOR(int argb)
        {
            this.A = (byte)((argb >> 24) & 0xFF);
            this.R = (byte)((argb >> 16) & 0xFF);
            this.G = (byte)((argb >> 8) & 0xFF);
            this.B = (byte)(argb & 0xFF);
        }

        /// <summary>
        /// Each tuple component is truncated to its low byte, so (300, 0, 0) gives R = 44; alpha is
        /// always 255.
        /// </summary>
        public static implicit operator SUICOLOR((int R, int G, int B) color)
        {
            return new SUICOLOR((byte)color.R, (byte)color.G, (byte)color.B);
        }

        /// <summary>
        /// Returns a copy with only alpha replaced; this instance is unchanged.
        /// </summary>
        public SUICOLOR WithAlpha(byte alpha)
        {
            return new SUICOLOR(alpha, R, G, B);
        }
    }
}
