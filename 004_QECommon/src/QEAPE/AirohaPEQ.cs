using System.Runtime.InteropServices;

namespace QEAPE
{
    /// <summary>
    /// The PEQ library: turns an equalizer setting and the device's design EQ into the PEQ data that
    /// the device takes. The data returned stays valid until the operation is unlocked.
    /// </summary>
    internal static class AirohaPEQ
    {
        private const string DLL_NAME = "AirohaPEQ";
        private static readonly object s_Lock = new();

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        private static extern int GetPEQDataEx(in EQ_SETTINGS settings, byte[] designData, int designLength, out IntPtr peqData, ref int peqDataCount, int peqType);

        public static void LockOperation() => Monitor.Enter(s_Lock);

        public static void UnlockOperation() => Monitor.Exit(s_Lock);

        public static bool GetPEQData(in EQ_SETTINGS settings, byte[] designData, int designLength, out IntPtr peqData, ref int peqDataCount, bool bUI)
        {
            return GetPEQDataEx(in settings, designData, designLength, out peqData, ref peqDataCount, (int)(bUI ? AirohaPEQType.PEQ_TYPE_UI : AirohaPEQType.PEQ_TYPE_FIRMWARE)) != 0;
        }
    }
}
