/*
 * Holds localized equalizer tooltip texts in three arrays, one per band count, where each array
 * position matches one band and blank entries carry no text.
 */
using QECommon.Localization;

namespace QECommon
{
    /// <summary>
    /// The Localized.Str calls run once, during static initialization, so each entry keeps the
    /// string returned then.
    /// </summary>
    public static class EqTipTexts
    {
        /// <summary>
        /// Ten entries; text sits at indexes 0, 3, 5 and 9, the rest are empty.
        /// </summary>
        public static readonly string[] EQUALIZER_TOOLTIP_BAND10 = new[]
        {
            Localized.Str("Bottom-End frequencies are deep,\npowerful and add a depth to a track."), "", "",
            Localized.Str("This range of frequencies determine the\noverall power of the music. It adds\nwarmth to the sound."), "",
            Localized.Str("Mid-ranges are the fundamental frequencies of instruments,\nadding clarity and detail to stand out in a mix."), "", "", "",
            Localized.Str("This range of frequencies add a \"sheen\" of\nair and clarity to the sound, helping\nlift the overall brightness.")
        };

        /// <summary>
        /// Eight entries; text sits at indexes 1, 4 and 7, reusing three of the ten-band texts.
        /// </summary>
        public static readonly string[] EQUALIZER_TOOLTIP_BAND8 = new[]
        {
            "", Localized.Str("This range of frequencies determine the\noverall power of the music. It adds\nwarmth to the sound."), "",
            "", Localized.Str("Mid-ranges are the fundamental frequencies of instruments,\nadding clarity and detail to stand out in a mix."), "",
            "", Localized.Str("This range of frequencies add a \"sheen\" of\nair and clarity to the sound, helping\nlift the overall brightness.")
        };

        /// <summary>
        /// Five entries, with text at indexes 0, 2 and 4.
        /// </summary>
        public static readonly string[] EQUALIZER_TOOLTIP_BAND5 = new[]
        {
            Localized.Str("Bass frequencies determine the\noverall power of the track."), "",
            Localized.Str("Mid-ranges add clarity and detail to the track\nand is the fundamental frequency range for the vocal."), "", Localized.Str("High frequencies shape sound\nclarity and definition.")
        };
    }
}
