namespace QEService.Feature
{
    /// <summary>
    /// Bit masks as the remote control's device description lists them.
    /// </summary>
    public static class BitConvert
    {
        /// <summary>The positions of the bits set in value, lowest first.</summary>
        public static List<int> BitList(int value)
        {
            List<int> bits = new List<int>();
            for (int bit = 0; bit < 32; bit++)
            {
                if ((value & (1 << bit)) != 0)
                {
                    bits.Add(bit);
                }
            }
            return bits;
        }
    }
}
