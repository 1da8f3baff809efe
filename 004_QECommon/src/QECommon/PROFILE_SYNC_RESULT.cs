/*
 * Wraps a single success flag that the constructor sets.
 */
using System.Runtime.InteropServices;
using System.Text.Json.Serialization;

namespace QECommon
{
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
    public struct PROFILE_SYNC_RESULT
    {
        /// <summary>
        /// I1 makes the bool one byte under standard marshaling instead of the default four-byte
        /// Win32 BOOL.
        /// </summary>
        [JsonInclude] [MarshalAs(UnmanagedType.I1)] public bool bSuccess;

        public PROFILE_SYNC_RESULT(bool success)
        {
            bSuccess = success;
        }
    }
}
