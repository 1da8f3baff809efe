/*
 * Passes text through unchanged; no lookup or translation is done.
 */
namespace QECommon.Localization
{
    public static class Localized
    {
        public static string Str(string text)
        {
            // Placeholder for localization
            return text;
        }
    }
}
