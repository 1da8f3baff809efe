using System.Collections.Generic;

namespace QECommon
{
    /// <summary>
    /// Bit masks as the lists of the bits that they set.
    /// </summary>
    public static class BitConvert
    {
        public static List<int> BitList(int value)
        {
            List<int> bits = new List<int>();
            for (int bit = 0; bit < 32; bit++)
            {
                if ((value & (1 << bit)) != 0)
                    bits.Add(bit);
            }
            return bits;
        }
    }
}
