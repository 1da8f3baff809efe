/*
 * P/Invoke declarations for the native SDK library, all using the cdecl convention; every call
 * after initialization takes a short handle.
 */
using System.Runtime.InteropServices;
using QEAPE;

namespace QEAE
{
    internal class API
    {
        /// <summary>
        /// Integer booleans for int flags such as bSave of SetEQSettingEx.
        /// </summary>
        public const int HM_TRUE = 1;
        public const int HM_FALSE = 0;

        /// <summary>
        /// The runtime loads the library by this name at the first call and throws
        /// DllNotFoundException if it can't be found.
        /// </summary>
        private const string DLL_NAME = "AirohaSDK";

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        public static extern int InitializeAirohaSDKEx(in INIT_PARAM param);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        public static extern void CloseAirohaSDKByHandleEx(short handle);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        public static extern int CheckRemoteStatusEx(short handle);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        public static extern int GetDeviceTypeEx(short handle);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        public static extern int GetTwsConnectStatusEx(short handle);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        public static extern int GetAllEQSettingsEx(short handle);

        /// <summary>
        /// The payload goes by read-only reference; bSave takes HM_TRUE or HM_FALSE.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        public static extern int SetEQSettingEx(short handle, uint categoryId, in EQ_PAYLOAD payload, int bSave);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        public static extern int GetEqSettingsBySeqNumEx(short handle, uint seqNum, out EQ_SETTINGS settings);
    }
}
