/*
 * Translates device model codes into the product names used as keys for footstep config and
 * listeners. Several codes map to one name, so hardware variants share a single config entry and
 * listener list; names not in the table are used as given.
 */
namespace QEService.Feature
{
    internal static class FootstepProductNames
    {
        /// <summary>
        /// Lookups use the default ordinal, case-sensitive comparer, so "q300" does not match
        /// "Q300".
        /// </summary>
        public static readonly Dictionary<string, string> PRODUCT_NAME_LIST = new()
        {
            { "Q50C", "DRADETIA Quantum 50C" },
            { "Q300", "DRADETIA Quantum 300" },
            { "Q350B", "DRADETIA Quantum 350" },
            { "Q350T", "DRADETIA Quantum 350" },
            { "Q360", "DRADETIA Quantum 360" },
            { "Q360P", "DRADETIA Quantum 360P" },
            { "Q360X", "DRADETIA Quantum 360X" },
            { "Q360XB", "DRADETIA Quantum 360X" },
            { "Q400", "DRADETIA Quantum 400" },
            { "Q400B", "DRADETIA Quantum 400" },
            { "Q520", "DRADETIA Quantum 520" },
            { "Q520X", "DRADETIA Quantum 520X" },
            { "Q600", "DRADETIA Quantum 600" },
            { "Q610", "DRADETIA Quantum 610" },
            { "Q650", "DRADETIA Quantum 650" },
            { "Q650X", "DRADETIA Quantum 650X" },
            { "Q800", "DRADETIA Quantum 800" },
            { "Q810", "DRADETIA Quantum 810" },
            { "Q850", "DRADETIA Quantum 850" },
            { "Q910", "DRADETIA Quantum 910" },
            { "Q910P", "DRADETIA Quantum 910P" },
            { "Q910X", "DRADETIA Quantum 910X" },
            { "Q910XB", "DRADETIA Quantum 910X" },
            { "Q950", "DRADETIA Quantum 950" },
            { "Q950X", "DRADETIA Quantum 950X" },
            { "QOne", "DRADETIA Quantum One" },
            { "QOne_P1", "DRADETIA Quantum One" },
            { "QTWS", "DRADETIA Quantum TWS" },
            { "QTWSCN", "DRADETIA Quantum TWS" },
            { "QTWSAir", "DRADETIA Quantum TWS Air" },
        };

        public static string GetConfigProductName(string productName)
        {
            // A null argument makes TryGetValue throw ArgumentNullException.
            if (PRODUCT_NAME_LIST.TryGetValue(productName, out string? modifiedProductName))
            {
                return modifiedProductName;
            }
            else
            {
                // Unlisted names pass through unchanged, e.g. "Q999" stays "Q999", so they still
                // work as keys when the JSON uses the same spelling.
                return productName;
            }
        }
    }
}
