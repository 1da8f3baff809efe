/*
 * Splits a name into a base and the next copy number, for naming duplicates.
 */
using System.Text.RegularExpressions;

namespace QuantumApp.Feature
{
    /// <summary>
    /// Numbers names of copies: "Name" gives ("Name", 1), "Name (3)" gives ("Name", 4).
    /// </summary>
    public static class PresetNameHelper
    {
        /// <summary>
        /// The prefix group is greedy, so "A (1) (2)" gives ("A (1)", 3). "Name(3)" has no space
        /// before the parenthesis and does not match.
        /// </summary>
        private static readonly Regex s_NumberedName = new Regex(@"^(.*) \((\d+)\)$");

        public static (string prefix, int startNumber) GetNextNameCandidate(string name)
        {
            name ??= string.Empty;
            Match match = s_NumberedName.Match(name);
            // The number must stay below int.MaxValue so adding 1 cannot overflow. "X
            // (2147483647)", or a number too large to parse, gives the whole name and 1.
            if (match.Success && int.TryParse(match.Groups[2].Value, out int number) && number < int.MaxValue)
            {
                return (match.Groups[1].Value, number + 1);
            }
            return (name, 1);
        }
    }
}
