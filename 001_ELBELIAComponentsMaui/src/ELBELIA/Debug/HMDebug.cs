/*
 * A process-wide verification hook. Verify forwards the condition and caller information to the
 * handler installed by Initialize, and returns the handler's result. Uninitialize clears the
 * handler, after which the condition is returned as is.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;

namespace ELBELIA.Debug
{
    public class HMDebug
    {
        /// <summary>
        /// DoesNotReturnIf(false) lets nullable analysis treat the condition as true after the
        /// call, so callers dereference the checked value without warnings.
        /// </summary>
        public delegate bool OnVerify([DoesNotReturnIf(false)] bool condition, string pMessage = "", string pDetailMessage = "", [CallerFilePath] string fileName = "", [CallerLineNumber] uint line = 0, [CallerArgumentExpression(nameof(condition))] string conditionExpression = "");

        private static OnVerify? s_pOnVerify;

        public static void Initialize(OnVerify onVerify)
        {
            s_pOnVerify = onVerify;
        }

        public static void Uninitialize()
        {
            s_pOnVerify = null;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool Verify([DoesNotReturnIf(false)] bool pCondition, string pMessage = "", string pDetailMessage = "", [CallerFilePath] string fileName = "", [CallerLineNumber] uint line = 0, [CallerArgumentExpression(nameof(pCondition))] string conditionExpression = "")
        {
            // With no handler, nothing is reported; a false condition just returns false.
            if (s_pOnVerify == null)
            {
                return pCondition;
            }

            return s_pOnVerify(pCondition, pMessage, pDetailMessage, fileName, line, conditionExpression);
        }
    }
}
