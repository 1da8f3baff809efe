/*
 * Thin static wrappers forward setup and teardown to API, turning the setup call's integer result
 * into a bool.
 */
using System.Runtime.CompilerServices;

namespace QESUI
{
    public class Global
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool Initialize(string logPath)
        {
            // Any nonzero return counts as success; only zero yields false.
            return API.QESUIInitialize(logPath) != 0;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Uninitialize()
        {
            API.QESUIUninitialize();
        }
    }
}
