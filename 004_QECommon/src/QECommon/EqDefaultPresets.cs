/*
 * Defines the built-in equalizer presets as static data. Each preset has a display name and a
 * fixed lower-case ID string, and comes in a ten-row and an eight-row render variant that share
 * that name and ID; the capture presets at the end carry their own literal names and IDs. Static
 * field initializers build every preset object once, in textual order, and gather them into
 * per-series arrays and one name-to-category SortedList. Most per-series properties only hand back
 * those same arrays, defaults and list. GetPresetEqualizerCategoryType maps a preset ID back to
 * its category and falls back to CUSTOM_EQ after a failed Verify.
 */
using System;
using System.Collections.Generic;

namespace QECommon
{
    /// <summary>
    /// Holds no instance state; everything is built by the type's static initialization. An
    /// exception thrown by any initializer below, such as a duplicate key in the category list,
    /// therefore surfaces as a TypeInitializationException when the type is used, not at the faulty
    /// line.
    /// </summary>
    public static class EqDefaultPresets
    {
        /// <summary>
        /// Each default preset list in this file holds 19 entries, 11 fewer than this value, so
        /// adding entries to a list stays below it until the count reaches 30.
        /// </summary>
        public const int MAX_EQ_PRESETS_COUNT = 30;

        #region EQ preset names

        /// <summary>
        /// These display names are the Name of each preset object and also the keys of the category
        /// SortedList. Any lookup by name depends on these exact strings, including spaces and
        /// case, so renaming one also changes the key that a stored name must match.
        /// </summary>
        public const String BASS_BOOST = "BASS BOOST";
        public const String CINEMATIC = "CINEMATIC";

        /// <summary>
        /// Same role as the two names above. The blank lines only group the constants; nothing in
        /// the code depends on that grouping.
        /// </summary>
        public const String FPS = "FPS";
        public const String MOBA = "MOBA";
        public const String RPG = "RPG";
        /// <summary>
        /// These two names mix upper and lower case, unlike the all-capital ones above. They are
        /// compared exactly as written, because the SortedList's default string comparer is
        /// case-sensitive.
        /// </summary>
        public const String LN3_IMMERSION = "LN3 Immersion";
        public const String LN3_THRILL = "LN3 Thrill";
        public const String CS2 = "CS2";

        /// <summary>
        /// From here on the names are written in mixed case or with spaces as shown. A name key has
        /// to match that text exactly to be found in the category map.
        /// </summary>
        public const String LOL = "LOL";
        public const String DOTA_2 = "Dota 2";
        public const String FORTNITE = "Fortnite";
        public const String VALORANT = "Valorant";
        public const String WOW = "WoW";
        public const String PUBG = "PUBG";
        public const String GTA_5 = "GTA 5";
        public const String APEX_LEGENDS = "Apex Legends";
        public const String OVERWATCH_2 = "Overwatch 2";
        public const String ESCAPE_FROM_TARKOV = "Escape from Tarkov";
        /// <summary>
        /// Every series default-selection object in this file uses this name, so it must keep
        /// matching the Name of both flat presets. Otherwise a default selection would name a
        /// preset that is in none of the lists.
        /// </summary>
        public const String FLAT = "FLAT";

        #endregion

        #region EQ preset IDs

        /// <summary>
        /// IDs are fixed GUID-formatted lower-case strings. GetPresetEqualizerCategoryType compares
        /// against them with exact string equality, so the same GUID in upper case or wrapped in
        /// braces falls through to CUSTOM_EQ. Two equal ID constants would make the switch fail to
        /// compile, because C# rejects duplicate case labels.
        /// </summary>
        public const String BASS_BOOST_ID = "8b1a0603-b182-a2e8-9060-f4ee2df0fccb";
        public const String CINEMATIC_ID = "b3894ee6-aa5b-70ff-425d-22e611f271f5";

        /// <summary>
        /// Same rules as the IDs above: lower case, unique, and each used both by a preset pair and
        /// by one case in GetPresetEqualizerCategoryType.
        /// </summary>
        public const String FPS_ID = "49f2f7fd-a212-cfdc-1ffc-221c07d8dd71";
        public const String MOBA_ID = "d1e40504-005b-f073-49a3-f6080d72d088";
        public const String RPG_ID = "47108985-e643-430c-923f-8e1b3e29b3f1";
        public const String LN3_IMMERSION_ID = "8f477efd-5ffc-98d5-4517-850ce84eaac2";
        public const String LN3_THRILL_ID = "8ac09910-686c-c90a-f9d3-3d6b82ce2782";
        public const String CS2_ID = "304fd324-7d29-69d1-f12c-949369e6ba31";

        /// <summary>
        /// Further IDs under the same rules. Each one appears in exactly one case of the switch
        /// below, and adding a preset ID without a matching case sends that preset to the CUSTOM_EQ
        /// fallback.
        /// </summary>
        public const String LOL_ID = "abd11d7b-2d57-4fe7-3a7c-8b0335b58bac";
        public const String DOTA_2_ID = "3322d668-70d7-de2b-68a0-7ecac5403553";
        public const String FORTNITE_ID = "7d3bc37c-aeb3-8030-7684-142f34373a96";
        public const String VALORANT_ID = "ffe1d25d-c0f7-413c-8694-7c45e32d5c73";
        public const String WOW_ID = "ced8b1de-a80f-dc82-364c-e3cedd16180c";
        public const String PUBG_ID = "0e9d3bf5-1a6d-8c8b-3be6-855c0aca169a";
        public const String GTA_5_ID = "13c96c64-c0f1-c2f6-9761-897c402d48e9";
        public const String APEX_LEGENDS_ID = "78a6b92e-0fac-e2c1-841a-8f857a57891f";
        public const String OVERWATCH_2_ID = "1dcdc22f-9317-cc22-b0c5-f941b1e9387c";
        public const String ESCAPE_FROM_TARKOV_ID = "565567a1-470d-25c9-51de-b4ca07e90278";
        /// <summary>
        /// Both flat presets carry this ID, so the ID alone cannot tell whether a flat preset has
        /// the ten-row or the eight-row layout.
        /// </summary>
        public const String FLAT_ID = "70ed6958-5c61-d296-93ae-235891edaa6d";

        #endregion

        #region EQ presets

        /// <summary>
        /// Ten rows whose first arguments run 31, 62, 125 and so on up to 16000, each roughly
        /// double the one before. Every ten-row preset below repeats this exact first column, the
        /// third argument 1.00 and TYPE_PEAK, so only the second column differs between them. Here
        /// that column is 6, 6, 4, 2 in the first four rows and is never negative.
        /// </summary>
        public static readonly EQUALIZER_PRESET_DATA BASS_BOOST_RENDER_EQ_BAND10 = new EQUALIZER_PRESET_DATA(
            BASS_BOOST, BASS_BOOST_ID, new EQUALIZER_PARAMETER[] {
                new EQUALIZER_PARAMETER( 31,   6,    1.00f,      EqualizerBandType.TYPE_PEAK ),
                new EQUALIZER_PARAMETER( 62,   6,    1.00f,      EqualizerBandType.TYPE_PEAK ),
                new EQUALIZER_PARAMETER( 125,  4,    1.00f,      EqualizerBandType.TYPE_PEAK ),
                new EQUALIZER_PARAMETER( 250,  2,    1.00f,      EqualizerBandType.TYPE_PEAK ),
                new EQUALIZER_PARAMETER( 500,  0,    1.00f,      EqualizerBandType.TYPE_PEAK ),
                new EQUALIZER_PARAMETER( 1000, 0,    1.00f,      EqualizerBandType.TYPE_PEAK ),
                new EQUALIZER_PARAMETER( 2000, 0,    1.00f,      EqualizerBandType.TYPE_PEAK ),
                new EQUALIZER_PARAMETER( 4000, 2,    1.00f,      EqualizerBandType.TYPE_PEAK ),
                new EQUALIZER_PARAMETER( 8000, 1,    1.00f,      EqualizerBandType.TYPE_PEAK ),
                new EQUALIZER_PARAMETER( 16000,0,    1.00f,      EqualizerBandType.TYPE_PEAK ) 
            });
        /// <summary>
        /// Second column 4, 3, 2, 0, -1, 1, 2, -1, -2, -2, so it ranges from -2 to 4. Matched by
        /// row index with any other ten-row preset, each row pairs with one that has the same first
        /// argument, because all of them list the rows in the same order.
        /// </summary>
        public static readonly EQUALIZER_PRESET_DATA CINEMATIC_RENDER_EQ_BAND10 = new EQUALIZER_PRESET_DATA(
            CINEMATIC, CINEMATIC_ID, new EQUALIZER_PARAMETER[]
            {
                new EQUALIZER_PARAMETER(31,4,1.00f,EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(62,3,1.00f,EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(125,2,1.00f,EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(250,0,1.00f,EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(500,-1,1.00f,EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(1000,1,1.00f,EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(2000,2,1.00f,EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(4000,-1,1.00f,EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(8000,-2,1.00f,EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(16000,-2,1.00f,EqualizerBandType.TYPE_PEAK)
            }
        );
        /// <summary>
        /// Second column starts at -5 in the 31 row and climbs to its largest value, 4, in the 2000
        /// row. The name and ID come from the constants above, and its eight-row counterpart reuses
        /// the same pair.
        /// </summary>
        public static readonly EQUALIZER_PRESET_DATA FPS_RENDER_EQ_BAND10 = new EQUALIZER_PRESET_DATA(
            FPS, FPS_ID, new EQUALIZER_PARAMETER[]
            {
                new EQUALIZER_PARAMETER(31, -5, 1.00f, EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(62, -3, 1.00f, EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(125, -1, 1.00f, EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(250, 0, 1.00f, EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(500, -1, 1.00f, EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(1000, 1, 1.00f, EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(2000, 4, 1.00f, EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(4000, 2, 1.00f, EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(8000, -1, 1.00f, EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(16000,0, 1.00f, EqualizerBandType.TYPE_PEAK)
            }
        );
        /// <summary>
        /// Second column 3, 4, 2, 1, -1, -1, 1, 2, -3, -3. The peak of 4 sits in the 62 row, and
        /// the last two rows share the minimum of -3.
        /// </summary>
        public static readonly EQUALIZER_PRESET_DATA MOBA_RENDER_EQ_BAND10 = new EQUALIZER_PRESET_DATA(
            MOBA, MOBA_ID, new EQUALIZER_PARAMETER[]
            {
                new EQUALIZER_PARAMETER(31,3,1.00f,EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(62,4,1.00f,EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(125,2,1.00f,EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(250,1,1.00f,EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(500,-1,1.00f,EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(1000,-1,1.00f,EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(2000,1,1.00f,EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(4000,2,1.00f,EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(8000,-3,1.00f,EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(16000,-3,1.00f,EqualizerBandType.TYPE_PEAK)
            }
        );
        /// <summary>
        /// The first three rows all carry 3 and the 500 to 2000 rows all carry -2. The range is -2
        /// to 3, which stays within the -6 to 6 span used by every render preset in this file.
        /// </summary>
        public static readonly EQUALIZER_PRESET_DATA RPG_RENDER_EQ_BAND10 = new EQUALIZER_PRESET_DATA(
            RPG, RPG_ID, new EQUALIZER_PARAMETER[]
            {
                new EQUALIZER_PARAMETER(31,3,1.00f,EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(62,3,1.00f,EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(125,3,1.00f,EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(250,0,1.00f,EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(500,-2,1.00f,EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(1000,-2,1.00f,EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(2000,-2,1.00f,EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(4000,1,1.00f,EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(8000,2,1.00f,EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(16000,-2,1.00f,EqualizerBandType.TYPE_PEAK)
            }
        );
        /// <summary>
        /// Second column 4, 5, 4, 1, -3, -2, 1, 3, 1, -2. The maximum of 5 is in the 62 row and the
        /// minimum of -3 in the 500 row.
        /// </summary>
        public static readonly EQUALIZER_PRESET_DATA LN3_IMMERSION_RENDER_EQ_BAND10 = new EQUALIZER_PRESET_DATA(
            LN3_IMMERSION, LN3_IMMERSION_ID, new EQUALIZER_PARAMETER[]
            {
                new EQUALIZER_PARAMETER(31,4,1.00f,EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(62,5,1.00f,EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(125,4,1.00f,EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(250,1,1.00f,EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(500,-3,1.00f,EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(1000,-2,1.00f,EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(2000,1,1.00f,EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(4000,3,1.00f,EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(8000,1,1.00f,EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(16000,-2,1.00f,EqualizerBandType.TYPE_PEAK)
            }
        );
        /// <summary>
        /// Second column 1, 0, -1, -5, 2, 1, 3, 4, 2, 1. The single low point of -5 is in the 250
        /// row and the high of 4 in the 4000 row.
        /// </summary>
        public static readonly EQUALIZER_PRESET_DATA LN3_THRILL_RENDER_EQ_BAND10 = new EQUALIZER_PRESET_DATA(
            LN3_THRILL, LN3_THRILL_ID, new EQUALIZER_PARAMETER[]
            {
                new EQUALIZER_PARAMETER(31,1,1.00f,EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(62,0,1.00f,EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(125,-1,1.00f,EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(250,-5,1.00f,EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(500,2,1.00f,EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(1000,1,1.00f,EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(2000,3,1.00f,EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(4000,4,1.00f,EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(8000,2,1.00f,EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(16000,1,1.00f,EqualizerBandType.TYPE_PEAK)
            }
        );
        /// <summary>
        /// The second column is negative in the first four rows (-6, -4, -3, -2) and positive from
        /// the 500 row through the 8000 row (2, 3, 4, 4, 3), ending at 0. The -6 in the 31 row is
        /// the lowest value any ten-row preset uses.
        /// </summary>
        public static readonly EQUALIZER_PRESET_DATA CS2_RENDER_EQ_BAND10 = new EQUALIZER_PRESET_DATA(
            CS2, CS2_ID, new EQUALIZER_PARAMETER[]
            {
                new EQUALIZER_PARAMETER(31,-6,1.00f,EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(62,-4,1.00f,EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(125,-3,1.00f,EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(250,-2,1.00f,EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(500,2,1.00f,EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(1000,3,1.00f,EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(2000,4,1.00f,EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(4000,4,1.00f,EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(8000,3,1.00f,EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(16000,0,1.00f,EqualizerBandType.TYPE_PEAK)
            }
        );
        /// <summary>
        /// Second column 2, 3, 1, -3, -4, 1, 2, 4, 1, -3. The minimum of -4 is in the 500 row and
        /// the maximum of 4 in the 4000 row.
        /// </summary>
        public static readonly EQUALIZER_PRESET_DATA LOL_RENDER_EQ_BAND10 = new EQUALIZER_PRESET_DATA(
            LOL, LOL_ID, new EQUALIZER_PARAMETER[]
            {
                new EQUALIZER_PARAMETER(31,2,1.00f,EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(62,3,1.00f,EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(125,1,1.00f,EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(250,-3,1.00f,EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(500,-4,1.00f,EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(1000,1,1.00f,EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(2000,2,1.00f,EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(4000,4,1.00f,EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(8000,1,1.00f,EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(16000,-3,1.00f,EqualizerBandType.TYPE_PEAK)
            }
        );
        /// <summary>
        /// Second column -3, 4, 3, -2, -1, 1, 3, 4, 1, -4. The value 4 appears twice, in the 62 and
        /// 4000 rows, and the last row holds the minimum of -4.
        /// </summary>
        public static readonly EQUALIZER_PRESET_DATA VALORANT_RENDER_EQ_BAND10 = new EQUALIZER_PRESET_DATA(
            VALORANT, VALORANT_ID, new EQUALIZER_PARAMETER[]
            {
                new EQUALIZER_PARAMETER(31,-3,1.00f,EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(62,4,1.00f,EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(125,3,1.00f,EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(250,-2,1.00f,EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(500,-1,1.00f,EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(1000,1,1.00f,EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(2000,3,1.00f,EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(4000,4,1.00f,EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(8000,1,1.00f,EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(16000,-4,1.00f,EqualizerBandType.TYPE_PEAK)
            }
        );
        /// <summary>
        /// Second column -1, -2, -1, -1, 2, 3, 0, 5, 4, -2. The largest value, 5 in the 4000 row,
        /// is one of only two ten-row entries at 5.
        /// </summary>
        public static readonly EQUALIZER_PRESET_DATA PUBG_RENDER_EQ_BAND10 = new EQUALIZER_PRESET_DATA(
            PUBG, PUBG_ID, new EQUALIZER_PARAMETER[]
            {
                new EQUALIZER_PARAMETER(31,-1,1.00f,EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(62,-2,1.00f,EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(125,-1,1.00f,EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(250,-1,1.00f,EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(500,2,1.00f,EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(1000,3,1.00f,EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(2000,0,1.00f,EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(4000,5,1.00f,EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(8000,4,1.00f,EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(16000,-2,1.00f,EqualizerBandType.TYPE_PEAK)
            }
        );
        /// <summary>
        /// Second column -1, 1, 2, -3, 3, 4, 3, 3, 2, -2. The maximum of 4 is in the 1000 row and
        /// the minimum of -3 in the 250 row.
        /// </summary>
        public static readonly EQUALIZER_PRESET_DATA GTA_5_RENDER_EQ_BAND10 = new EQUALIZER_PRESET_DATA(
            GTA_5, GTA_5_ID, new EQUALIZER_PARAMETER[]
            {
                new EQUALIZER_PARAMETER(31,-1,1.00f,EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(62,1,1.00f,EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(125,2,1.00f,EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(250,-3,1.00f,EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(500,3,1.00f,EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(1000,4,1.00f,EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(2000,3,1.00f,EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(4000,3,1.00f,EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(8000,2,1.00f,EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(16000,-2,1.00f,EqualizerBandType.TYPE_PEAK)
            }
        );
        /// <summary>
        /// Second column -6, 3, 2, -3, 2, 1, 2, 4, 1, -4. It starts at the shared minimum of -6 in
        /// the 31 row and reaches 4 in the 4000 row.
        /// </summary>
        public static readonly EQUALIZER_PRESET_DATA APEX_LEGENDS_RENDER_EQ_BAND10 = new EQUALIZER_PRESET_DATA(
            APEX_LEGENDS, APEX_LEGENDS_ID, new EQUALIZER_PARAMETER[]
            {
                new EQUALIZER_PARAMETER(31,-6,1.00f,EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(62,3,1.00f,EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(125,2,1.00f,EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(250,-3,1.00f,EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(500,2,1.00f,EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(1000,1,1.00f,EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(2000,2,1.00f,EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(4000,4,1.00f,EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(8000,1,1.00f,EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(16000,-4,1.00f,EqualizerBandType.TYPE_PEAK)
            }
        );
        /// <summary>
        /// Second column 3, 2, 2, -1, -2, -1, 1, 3, -2, -2. It stays within -2 to 3, with 3 in both
        /// the first and the 4000 row.
        /// </summary>
        public static readonly EQUALIZER_PRESET_DATA WOW_RENDER_EQ_BAND10 = new EQUALIZER_PRESET_DATA(
            WOW, WOW_ID, new EQUALIZER_PARAMETER[]
            {
                new EQUALIZER_PARAMETER(31,3,1.00f,EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(62,2,1.00f,EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(125,2,1.00f,EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(250,-1,1.00f,EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(500,-2,1.00f,EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(1000,-1,1.00f,EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(2000,1,1.00f,EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(4000,3,1.00f,EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(8000,-2,1.00f,EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(16000,-2,1.00f,EqualizerBandType.TYPE_PEAK)
            }
        );
        /// <summary>
        /// Second column -4, 3, -3, 6, 3, 1, 3, 6, 2, 1. The value 6, the largest used by any
        /// render preset here, appears in both the 250 and 4000 rows.
        /// </summary>
        public static readonly EQUALIZER_PRESET_DATA ESCAPE_FROM_TARKOV_RENDER_EQ_BAND10 = new EQUALIZER_PRESET_DATA(
            ESCAPE_FROM_TARKOV, ESCAPE_FROM_TARKOV_ID, new EQUALIZER_PARAMETER[]
            {
                new EQUALIZER_PARAMETER(31,-4,1.00f,EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(62,3,1.00f,EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(125,-3,1.00f,EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(250,6,1.00f,EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(500,3,1.00f,EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(1000,1,1.00f,EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(2000,3,1.00f,EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(4000,6,1.00f,EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(8000,2,1.00f,EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(16000,1,1.00f,EqualizerBandType.TYPE_PEAK)
            }
        );
        /// <summary>
        /// Second column 4, 3, 1, -4, -1, 3, 4, 1, 3, -4. The extremes of 4 and -4 each occur
        /// twice: 4 in the 31 and 2000 rows, -4 in the 250 and 16000 rows.
        /// </summary>
        public static readonly EQUALIZER_PRESET_DATA DOTA_2_RENDER_EQ_BAND10 = new EQUALIZER_PRESET_DATA(
            DOTA_2, DOTA_2_ID, new EQUALIZER_PARAMETER[]
            {
                new EQUALIZER_PARAMETER(31,4,1.00f,EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(62,3,1.00f,EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(125,1,1.00f,EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(250,-4,1.00f,EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(500,-1,1.00f,EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(1000,3,1.00f,EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(2000,4,1.00f,EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(4000,1,1.00f,EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(8000,3,1.00f,EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(16000,-4,1.00f,EqualizerBandType.TYPE_PEAK)
            }
        );
        /// <summary>
        /// Second column 2, 2, -4, 2, -6, 4, 6, 5, 2, -4. It covers the full -6 to 6 span and has
        /// the largest step between neighbours: from -6 in the 500 row to 4 in the 1000 row.
        /// </summary>
        public static readonly EQUALIZER_PRESET_DATA OVERWATCH_2_RENDER_EQ_BAND10 = new EQUALIZER_PRESET_DATA(
            OVERWATCH_2, OVERWATCH_2_ID, new EQUALIZER_PARAMETER[]
            {
                new EQUALIZER_PARAMETER(31,2,1.00f,EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(62,2,1.00f,EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(125,-4,1.00f,EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(250,2,1.00f,EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(500,-6,1.00f,EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(1000,4,1.00f,EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(2000,6,1.00f,EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(4000,5,1.00f,EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(8000,2,1.00f,EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(16000,-4,1.00f,EqualizerBandType.TYPE_PEAK)
            }
        );
        /// <summary>
        /// Second column -4, 3, 2, -3, -4, 3, 3, 4, 2, -4. The value -4 appears in three rows (31,
        /// 500 and 16000), and the maximum is 4 in the 4000 row.
        /// </summary>
        public static readonly EQUALIZER_PRESET_DATA FORTNITE_RENDER_EQ_BAND10 = new EQUALIZER_PRESET_DATA(
            FORTNITE, FORTNITE_ID, new EQUALIZER_PARAMETER[]
            {
                new EQUALIZER_PARAMETER(31,-4,1.00f,EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(62,3,1.00f,EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(125,2,1.00f,EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(250,-3,1.00f,EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(500,-4,1.00f,EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(1000,3,1.00f,EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(2000,3,1.00f,EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(4000,4,1.00f,EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(8000,2,1.00f,EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(16000,-4,1.00f,EqualizerBandType.TYPE_PEAK)
            }
        );
        /// <summary>
        /// Every second argument is 0, so this is the neutral ten-row entry. It is placed last in
        /// each ten-row list, and every series default-selection object in this file names it.
        /// </summary>
        public static readonly EQUALIZER_PRESET_DATA FLAT_RENDER_EQ_BAND10 = new EQUALIZER_PRESET_DATA(
            FLAT, FLAT_ID, new EQUALIZER_PARAMETER[]
            {
                new EQUALIZER_PARAMETER(31,0,1.00f,EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(62,0,1.00f,EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(125,0,1.00f,EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(250,0,1.00f,EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(500,0,1.00f,EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(1000,0,1.00f,EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(2000,0,1.00f,EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(4000,0,1.00f,EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(8000,0,1.00f,EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(16000,0,1.00f,EqualizerBandType.TYPE_PEAK)
            }
        );
        /// <summary>
        /// Eight rows whose first arguments are 110, 200, 450, 750, 1100, 3000, 11000 and 15000.
        /// None of these values occurs in the ten-row column, so an eight-row preset cannot be made
        /// by dropping rows from its ten-row twin. Every eight-row preset repeats this first
        /// column, the third argument 1.00 and TYPE_PEAK. Here the second column is 6, 6, -1, 2,
        /// -1, 2, 1, 0.
        /// </summary>
        public static readonly EQUALIZER_PRESET_DATA BASS_BOOST_RENDER_EQ_BAND8 = new EQUALIZER_PRESET_DATA(
            BASS_BOOST, BASS_BOOST_ID, new EQUALIZER_PARAMETER[] {
                new EQUALIZER_PARAMETER(110, 6, 1.00f, EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(200, 6, 1.00f, EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(450, -1, 1.00f, EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(750, 2, 1.00f, EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(1100, -1, 1.00f, EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(3000, 2, 1.00f, EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(11000, 1, 1.00f, EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(15000, 0, 1.00f, EqualizerBandType.TYPE_PEAK)
            });
        /// <summary>
        /// Second column 3, 2, -2, 2, 1, 1, -2, -2. It reuses the name and ID of the ten-row
        /// version, so any code keyed by ID treats the two as one preset.
        /// </summary>
        public static readonly EQUALIZER_PRESET_DATA CINEMATIC_RENDER_EQ_BAND8 = new EQUALIZER_PRESET_DATA(
            CINEMATIC, CINEMATIC_ID, new EQUALIZER_PARAMETER[]
            {
                new EQUALIZER_PARAMETER(110, 3, 1.00f, EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(200, 2, 1.00f, EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(450, -2, 1.00f, EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(750, 2, 1.00f, EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(1100, 1, 1.00f, EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(3000, 1, 1.00f, EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(11000, -2, 1.00f, EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(15000, -2, 1.00f, EqualizerBandType.TYPE_PEAK)
            }
        );
        /// <summary>
        /// All eight second arguments are 0. It is declared third here but listed last in the
        /// eight-row list; only the position inside that list initializer decides where it appears.
        /// </summary>
        public static readonly EQUALIZER_PRESET_DATA FLAT_RENDER_EQ_BAND8 = new EQUALIZER_PRESET_DATA(
            FLAT, FLAT_ID, new EQUALIZER_PARAMETER[]
            {
                new EQUALIZER_PARAMETER(110, 0, 1.00f, EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(200, 0, 1.00f, EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(450, 0, 1.00f, EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(750, 0, 1.00f, EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(1100, 0, 1.00f, EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(3000, 0, 1.00f, EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(11000, 0, 1.00f, EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(15000, 0, 1.00f, EqualizerBandType.TYPE_PEAK)
            }
        );
        /// <summary>
        /// Second column -3, -1, 0, 0, 1, 5, -1, 0. The peak of 5 is in the 3000 row, and the first
        /// two rows are the only other nonzero cuts besides the 11000 row.
        /// </summary>
        public static readonly EQUALIZER_PRESET_DATA FPS_RENDER_EQ_BAND8 = new EQUALIZER_PRESET_DATA(
            FPS, FPS_ID, new EQUALIZER_PARAMETER[]
            {
                new EQUALIZER_PARAMETER(110, -3, 1.00f, EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(200, -1, 1.00f, EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(450, 0, 1.00f, EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(750, 0, 1.00f, EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(1100, 1, 1.00f, EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(3000, 5, 1.00f, EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(11000, -1, 1.00f, EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(15000, 0, 1.00f, EqualizerBandType.TYPE_PEAK)
            }
        );
        /// <summary>
        /// Second column 4, 3, 0, 0, -1, 1, 0, -2. The largest value, 4, is in the first row and
        /// the smallest, -2, in the last.
        /// </summary>
        public static readonly EQUALIZER_PRESET_DATA MOBA_RENDER_EQ_BAND8 = new EQUALIZER_PRESET_DATA(
            MOBA, MOBA_ID, new EQUALIZER_PARAMETER[]
            {
                new EQUALIZER_PARAMETER(110, 4, 1.00f, EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(200, 3, 1.00f, EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(450, 0, 1.00f, EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(750, 0, 1.00f, EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(1100, -1, 1.00f, EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(3000, 1, 1.00f, EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(11000, 0, 1.00f, EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(15000, -2, 1.00f, EqualizerBandType.TYPE_PEAK)
            }
        );
        /// <summary>
        /// Second column 3, 2, -2, 0, -3, 1, 2, -2. The minimum of -3 is in the 1100 row and the
        /// maximum of 3 in the 110 row.
        /// </summary>
        public static readonly EQUALIZER_PRESET_DATA RPG_RENDER_EQ_BAND8 = new EQUALIZER_PRESET_DATA(
            RPG, RPG_ID, new EQUALIZER_PARAMETER[]
            {
                new EQUALIZER_PARAMETER(110, 3, 1.00f, EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(200, 2, 1.00f, EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(450, -2, 1.00f, EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(750, 0, 1.00f, EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(1100, -3, 1.00f, EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(3000, 1, 1.00f, EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(11000, 2, 1.00f, EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(15000, -2, 1.00f, EqualizerBandType.TYPE_PEAK)
            }
        );
        /// <summary>
        /// Second column 3, 5, 2, 1, -3, -1, -3, 3. The maximum of 5 is in the 200 row, and -3
        /// appears in both the 1100 and 11000 rows.
        /// </summary>
        public static readonly EQUALIZER_PRESET_DATA LN3_IMMERSION_RENDER_EQ_BAND8 = new EQUALIZER_PRESET_DATA(
            LN3_IMMERSION, LN3_IMMERSION_ID, new EQUALIZER_PARAMETER[]
            {
                new EQUALIZER_PARAMETER(110, 3, 1.00f, EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(200, 5, 1.00f, EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(450, 2, 1.00f, EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(750, 1, 1.00f, EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(1100, -3, 1.00f, EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(3000, -1, 1.00f, EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(11000, -3, 1.00f, EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(15000, 3, 1.00f, EqualizerBandType.TYPE_PEAK)
            }
        );
        /// <summary>
        /// Second column 1, -1, -2, 2, 0, 6, 4, 1. The value 6 in the 3000 row is the highest
        /// eight-row entry and is shared with several other presets.
        /// </summary>
        public static readonly EQUALIZER_PRESET_DATA LN3_THRILL_RENDER_EQ_BAND8 = new EQUALIZER_PRESET_DATA(
            LN3_THRILL, LN3_THRILL_ID, new EQUALIZER_PARAMETER[]
            {
                new EQUALIZER_PARAMETER(110, 1, 1.00f, EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(200, -1, 1.00f, EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(450, -2, 1.00f, EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(750, 2, 1.00f, EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(1100, 0, 1.00f, EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(3000, 6, 1.00f, EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(11000, 4, 1.00f, EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(15000, 1, 1.00f, EqualizerBandType.TYPE_PEAK)
            }
        );
        /// <summary>
        /// The second column is negative in the first three rows (-5, -3, -2), then positive
        /// through the 11000 row (2, 3, 5, 2), ending at 0.
        /// </summary>
        public static readonly EQUALIZER_PRESET_DATA CS2_RENDER_EQ_BAND8 = new EQUALIZER_PRESET_DATA(
            CS2, CS2_ID, new EQUALIZER_PARAMETER[]
            {
                new EQUALIZER_PARAMETER(110, -5, 1.00f, EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(200, -3, 1.00f, EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(450, -2, 1.00f, EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(750, 2, 1.00f, EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(1100, 3, 1.00f, EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(3000, 5, 1.00f, EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(11000, 2, 1.00f, EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(15000, 0, 1.00f, EqualizerBandType.TYPE_PEAK)
            }
        );
        /// <summary>
        /// Second column 3, -1, -4, -3, 1, 3, 1, -3. The minimum of -4 is in the 450 row and the
        /// maximum of 3 in the 110 and 3000 rows.
        /// </summary>
        public static readonly EQUALIZER_PRESET_DATA LOL_RENDER_EQ_BAND8 = new EQUALIZER_PRESET_DATA(
            LOL, LOL_ID, new EQUALIZER_PARAMETER[]
            {
                new EQUALIZER_PARAMETER(110, 3, 1.00f, EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(200, -1, 1.00f, EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(450, -4, 1.00f, EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(750, -3, 1.00f, EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(1100, 1, 1.00f, EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(3000, 3, 1.00f, EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(11000, 1, 1.00f, EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(15000, -3, 1.00f, EqualizerBandType.TYPE_PEAK)
            }
        );
        /// <summary>
        /// Second column 3, -2, -1, 0, 1, 4, 1, -3. The maximum of 4 is in the 3000 row and the
        /// minimum of -3 in the last row.
        /// </summary>
        public static readonly EQUALIZER_PRESET_DATA VALORANT_RENDER_EQ_BAND8 = new EQUALIZER_PRESET_DATA(
            VALORANT, VALORANT_ID, new EQUALIZER_PARAMETER[]
            {
                new EQUALIZER_PARAMETER(110, 3, 1.00f, EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(200, -2, 1.00f, EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(450, -1, 1.00f, EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(750, 0, 1.00f, EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(1100, 1, 1.00f, EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(3000, 4, 1.00f, EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(11000, 1, 1.00f, EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(15000, -3, 1.00f, EqualizerBandType.TYPE_PEAK)
            }
        ); 
        /// <summary>
        /// Second column -3, -1, 2, 2, 3, 6, 4, -2. It rises steadily from the first row to its
        /// peak of 6 in the 3000 row, then drops to -2 in the last.
        /// </summary>
        public static readonly EQUALIZER_PRESET_DATA PUBG_RENDER_EQ_BAND8 = new EQUALIZER_PRESET_DATA(
            PUBG, PUBG_ID, new EQUALIZER_PARAMETER[]
            {
                new EQUALIZER_PARAMETER(110, -3, 1.00f, EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(200, -1, 1.00f, EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(450, 2, 1.00f, EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(750, 2, 1.00f, EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(1100, 3, 1.00f, EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(3000, 6, 1.00f, EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(11000, 4, 1.00f, EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(15000, -2, 1.00f, EqualizerBandType.TYPE_PEAK)
            }
        );
        /// <summary>
        /// Second column 2, -3, 3, -2, 4, 3, 2, -2. The sign alternates across the first four rows,
        /// and the maximum of 4 is in the 1100 row.
        /// </summary>
        public static readonly EQUALIZER_PRESET_DATA GTA_5_RENDER_EQ_BAND8 = new EQUALIZER_PRESET_DATA(
            GTA_5, GTA_5_ID, new EQUALIZER_PARAMETER[]
            {
                new EQUALIZER_PARAMETER(110, 2, 1.00f, EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(200, -3, 1.00f, EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(450, 3, 1.00f, EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(750, -2, 1.00f, EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(1100, 4, 1.00f, EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(3000, 3, 1.00f, EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(11000, 2, 1.00f, EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(15000, -2, 1.00f, EqualizerBandType.TYPE_PEAK)
            }
        );
        /// <summary>
        /// Second column 3, -4, 3, 2, 2, 4, 2, -4. The value -4 appears in the 200 row and the last
        /// row, and 4 in the 3000 row.
        /// </summary>
        public static readonly EQUALIZER_PRESET_DATA APEX_LEGENDS_RENDER_EQ_BAND8 = new EQUALIZER_PRESET_DATA(
            APEX_LEGENDS, APEX_LEGENDS_ID, new EQUALIZER_PARAMETER[]
            {
                new EQUALIZER_PARAMETER(110, 3, 1.00f, EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(200, -4, 1.00f, EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(450, 3, 1.00f, EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(750, 2, 1.00f, EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(1100, 2, 1.00f, EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(3000, 4, 1.00f, EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(11000, 2, 1.00f, EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(15000, -4, 1.00f, EqualizerBandType.TYPE_PEAK)
            }
        );
        /// <summary>
        /// Second column 2, -1, -2, -1, -1, 5, -2, -2. The single positive peak of 5 is in the 3000
        /// row; the other rows stay between -2 and 2.
        /// </summary>
        public static readonly EQUALIZER_PRESET_DATA WOW_RENDER_EQ_BAND8 = new EQUALIZER_PRESET_DATA(
            WOW, WOW_ID, new EQUALIZER_PARAMETER[]
            {
                new EQUALIZER_PARAMETER(110, 2, 1.00f, EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(200, -1, 1.00f, EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(450, -2, 1.00f, EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(750, -1, 1.00f, EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(1100, -1, 1.00f, EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(3000, 5, 1.00f, EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(11000, -2, 1.00f, EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(15000, -2, 1.00f, EqualizerBandType.TYPE_PEAK)
            }
        );
        /// <summary>
        /// Second column -3, 6, 3, 2, 1, 6, 2, 1. The value 6 appears twice, in the 200 and 3000
        /// rows.
        /// </summary>
        public static readonly EQUALIZER_PRESET_DATA ESCAPE_FROM_TARKOV_RENDER_EQ_BAND8 = new EQUALIZER_PRESET_DATA(
            ESCAPE_FROM_TARKOV, ESCAPE_FROM_TARKOV_ID, new EQUALIZER_PARAMETER[]
            {
                new EQUALIZER_PARAMETER(110, -3, 1.00f, EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(200, 6, 1.00f, EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(450, 3, 1.00f, EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(750, 2, 1.00f, EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(1100, 1, 1.00f, EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(3000, 6, 1.00f, EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(11000, 2, 1.00f, EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(15000, 1, 1.00f, EqualizerBandType.TYPE_PEAK)
            }
        );
        /// <summary>
        /// Second column 1, -4, -1, 1, 3, 3, 3, -4. The rows 1100, 3000 and 11000 all carry 3, and
        /// -4 appears in the 200 row and the last row.
        /// </summary>
        public static readonly EQUALIZER_PRESET_DATA DOTA_2_RENDER_EQ_BAND8 = new EQUALIZER_PRESET_DATA(
            DOTA_2, DOTA_2_ID, new EQUALIZER_PARAMETER[]
            {
                new EQUALIZER_PARAMETER(110, 1, 1.00f, EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(200, -4, 1.00f, EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(450, -1, 1.00f, EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(750, 1, 1.00f, EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(1100, 3, 1.00f, EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(3000, 3, 1.00f, EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(11000, 3, 1.00f, EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(15000, -4, 1.00f, EqualizerBandType.TYPE_PEAK)
            }
        );
        /// <summary>
        /// Second column 2, -3, -4, 0, 3, 4, 2, -4. The minimum of -4 is in both the 450 row and
        /// the last row, and the maximum of 4 in the 3000 row.
        /// </summary>
        public static readonly EQUALIZER_PRESET_DATA FORTNITE_RENDER_EQ_BAND8 = new EQUALIZER_PRESET_DATA(
            FORTNITE, FORTNITE_ID, new EQUALIZER_PARAMETER[]
            {
                new EQUALIZER_PARAMETER(110, 2, 1.00f, EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(200, -3, 1.00f, EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(450, -4, 1.00f, EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(750, 0, 1.00f, EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(1100, 3, 1.00f, EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(3000, 4, 1.00f, EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(11000, 2, 1.00f, EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(15000, -4, 1.00f, EqualizerBandType.TYPE_PEAK)
            }
        );
        /// <summary>
        /// Second column 2, 2, -4, 2, -6, 4, 6, 5. It spans the full -6 to 6 range, with -6 in the
        /// 1100 row and 6 in the 11000 row.
        /// </summary>
        public static readonly EQUALIZER_PRESET_DATA OVERWATCH_2_RENDER_EQ_BAND8 = new EQUALIZER_PRESET_DATA(
            OVERWATCH_2, OVERWATCH_2_ID, new EQUALIZER_PARAMETER[]
            {
                new EQUALIZER_PARAMETER(110, 2, 1.00f, EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(200, 2, 1.00f, EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(450, -4, 1.00f, EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(750, 2, 1.00f, EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(1100, -6, 1.00f, EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(3000, 4, 1.00f, EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(11000, 6, 1.00f, EqualizerBandType.TYPE_PEAK),
                new EQUALIZER_PARAMETER(15000, 5, 1.00f, EqualizerBandType.TYPE_PEAK)
            }
        );
        /// <summary>
        /// The default extension record has Calibration 0, SampleRate 48000 and both total gains 0.
        /// Every entry of the extended Q650 list is given this one record, so all 19 entries carry
        /// identical extension values. readonly only stops the field itself from being reassigned.
        /// </summary>
        public static readonly AIROHA_EQ_EX_DATA DEFAULT_AIROHA_RENDER_EQ_EX = new AIROHA_EQ_EX_DATA() { Calibration = 0, SampleRate = 48000, LeftTotalGain = 0, RightTotalGain = 0 };
        /// <summary>
        /// Default selection for the Q910 series, found by its Name, FLAT. That name is the Name of
        /// the last entry in both the ten-row and the eight-row lists. Many series properties
        /// further down return this very object.
        /// </summary>
        public static readonly STRING Q910_SERIES_DEFAULT_RENDER_EQ_PRESET = new STRING() { Name = FLAT };
        /// <summary>
        /// The ten-row list: 19 entries in a fixed order that ends with FLAT. Static field
        /// initializers run in textual order, so moving any preset field referenced here below this
        /// line would store that field's default value in the array. Several series properties
        /// return this same array object, so writing into a slot changes it for all of them.
        /// </summary>
        public static readonly EQUALIZER_PRESET_DATA[] Q910_SERIES_DEFAULT_RENDER_EQ_PRESETS = {
            BASS_BOOST_RENDER_EQ_BAND10, CINEMATIC_RENDER_EQ_BAND10,
            FPS_RENDER_EQ_BAND10, MOBA_RENDER_EQ_BAND10, RPG_RENDER_EQ_BAND10,
            LN3_IMMERSION_RENDER_EQ_BAND10, LN3_THRILL_RENDER_EQ_BAND10, CS2_RENDER_EQ_BAND10,
            LOL_RENDER_EQ_BAND10, DOTA_2_RENDER_EQ_BAND10, FORTNITE_RENDER_EQ_BAND10, VALORANT_RENDER_EQ_BAND10,
            WOW_RENDER_EQ_BAND10, PUBG_RENDER_EQ_BAND10, GTA_5_RENDER_EQ_BAND10, APEX_LEGENDS_RENDER_EQ_BAND10,
            OVERWATCH_2_RENDER_EQ_BAND10, ESCAPE_FROM_TARKOV_RENDER_EQ_BAND10, FLAT_RENDER_EQ_BAND10
        };
        /// <summary>
        /// Maps display names, not IDs, to categories. SortedList keeps its keys ordered by the
        /// default string comparer, so enumeration yields "BASS BOOST", "CINEMATIC", "FLAT", "FPS"
        /// and so on rather than the order written, and lookups are case-sensitive. The collection
        /// initializer calls Add, which throws on a duplicate key, so two equal names would fail
        /// type initialization. The Q650 field and several properties hold this same list, so an
        /// Add or Remove through any of them changes all.
        /// </summary>
        public static readonly SortedList<String, EqualizerCategoryType> Q910_SERIES_DEFAULT_RENDER_EQ_CATEGORY_IDS = new SortedList<String, EqualizerCategoryType>() {
            { BASS_BOOST, EqualizerCategoryType.BASS_BOOST },
            { CINEMATIC, EqualizerCategoryType.CINEMATIC },
            { FPS, EqualizerCategoryType.FPS },
            { MOBA, EqualizerCategoryType.MOBA },
            { RPG, EqualizerCategoryType.RPG },
            { LN3_IMMERSION, EqualizerCategoryType.LN3_IMMERSION },
            { LN3_THRILL, EqualizerCategoryType.LN3_THRILL },
            { CS2, EqualizerCategoryType.CS2 },
            { LOL, EqualizerCategoryType.LOL },
            { DOTA_2, EqualizerCategoryType.DOTA_2 },
            { FORTNITE, EqualizerCategoryType.FORTNITE },
            { VALORANT, EqualizerCategoryType.VALORANT },
            { WOW, EqualizerCategoryType.WOW },
            { PUBG, EqualizerCategoryType.PUBG },
            { GTA_5, EqualizerCategoryType.GTA_5 },
            { APEX_LEGENDS, EqualizerCategoryType.APEX_LEGENDS },
            { OVERWATCH_2, EqualizerCategoryType.OVERWATCH_2 },
            { ESCAPE_FROM_TARKOV, EqualizerCategoryType.ESCAPE_FROM_TARKOV },
            { FLAT, EqualizerCategoryType.FLAT }
        };

        /// <summary>
        /// A separate default-selection object for the Q350 series. Its Name is the same FLAT
        /// value, so it picks the same preset by name as the Q910 default.
        /// </summary>
        public static readonly STRING Q350_SERIES_DEFAULT_RENDER_EQ_PRESET = new STRING() { Name = FLAT };
        /// <summary>
        /// Eight-row list with the same 19 names and IDs, in the same order as the ten-row list.
        /// Entry i here and entry i there share a name and an ID, so neither an ID lookup nor the
        /// category map can tell the two layouts apart. The Q360 preset property returns this array
        /// as well.
        /// </summary>
        public static readonly EQUALIZER_PRESET_DATA[] Q350T_DEFAULT_RENDER_EQ_PRESETS = {
            BASS_BOOST_RENDER_EQ_BAND8, CINEMATIC_RENDER_EQ_BAND8,
            FPS_RENDER_EQ_BAND8, MOBA_RENDER_EQ_BAND8, RPG_RENDER_EQ_BAND8,
            LN3_IMMERSION_RENDER_EQ_BAND8, LN3_THRILL_RENDER_EQ_BAND8, CS2_RENDER_EQ_BAND8,
            LOL_RENDER_EQ_BAND8, DOTA_2_RENDER_EQ_BAND8, FORTNITE_RENDER_EQ_BAND8, VALORANT_RENDER_EQ_BAND8,
            WOW_RENDER_EQ_BAND8, PUBG_RENDER_EQ_BAND8, GTA_5_RENDER_EQ_BAND8, APEX_LEGENDS_RENDER_EQ_BAND8,
            OVERWATCH_2_RENDER_EQ_BAND8, ESCAPE_FROM_TARKOV_RENDER_EQ_BAND8, FLAT_RENDER_EQ_BAND8
        };

        /// <summary>
        /// Default selection for the Q360 series, again named FLAT. That name resolves against the
        /// eight-row list the Q360 property returns, because that list ends with the eight-row flat
        /// preset.
        /// </summary>
        public static readonly STRING Q360_SERIES_DEFAULT_RENDER_EQ_PRESET = new STRING() { Name = FLAT };
        /// <summary>
        /// This field holds whatever FWVersionConvert.GetVersion returns for 3, 3 and 0. It is
        /// computed once during type initialization rather than on each access, so it should only
        /// be compared with values produced by the same conversion.
        /// </summary>
        public static int Q360_SERIES_SYNC_CATEGORY_ID_MIN_VERSION = FWVersionConvert.GetVersion(3, 3, 0);

        /// <summary>
        /// Takes an ID, not a display name: passing "FLAT" instead of FLAT_ID matches no case.
        /// Because the ten-row and eight-row variants share an ID, both return the same category.
        /// </summary>
        public static EqualizerCategoryType GetPresetEqualizerCategoryType(String id)
        {
            // A C# switch on a string compares with exact ordinal equality. A null id matches no
            // case and falls through to the Verify call without throwing. For example, FLAT_ID
            // returns FLAT, while the same text in upper case falls through.
            switch (id)
            {
                // Each case uses an ID constant from above. Adding a preset means adding both its
                // ID constant and a case here; otherwise its ID ends in the CUSTOM_EQ fallback.
                case BASS_BOOST_ID: return EqualizerCategoryType.BASS_BOOST;
                case CINEMATIC_ID: return EqualizerCategoryType.CINEMATIC;

                case FPS_ID: return EqualizerCategoryType.FPS;
                case MOBA_ID: return EqualizerCategoryType.MOBA;
                case RPG_ID: return EqualizerCategoryType.RPG;
                case LN3_IMMERSION_ID: return EqualizerCategoryType.LN3_IMMERSION;
                case LN3_THRILL_ID: return EqualizerCategoryType.LN3_THRILL;
                case CS2_ID: return EqualizerCategoryType.CS2;

                case LOL_ID: return EqualizerCategoryType.LOL;
                case DOTA_2_ID: return EqualizerCategoryType.DOTA_2;
                case FORTNITE_ID: return EqualizerCategoryType.FORTNITE;
                case VALORANT_ID: return EqualizerCategoryType.VALORANT;
                case WOW_ID: return EqualizerCategoryType.WOW;
                case PUBG_ID: return EqualizerCategoryType.PUBG;
                case GTA_5_ID: return EqualizerCategoryType.GTA_5;
                case APEX_LEGENDS_ID: return EqualizerCategoryType.APEX_LEGENDS;
                case OVERWATCH_2_ID: return EqualizerCategoryType.OVERWATCH_2;
                case ESCAPE_FROM_TARKOV_ID: return EqualizerCategoryType.ESCAPE_FROM_TARKOV;
                // This is the last known ID; any input that passes this case unmatched is unknown
                // to this method.
                case FLAT_ID: return EqualizerCategoryType.FLAT;
            }
            // Reached for any unmatched, null or differently formatted ID, including the capture
            // preset IDs at the bottom of this file, which have no case above. The message is
            // built by concatenation, so a null id produces the text with nothing after the colon.
            QEDebug.QE.Verify(false, "Unknown preset ID: " + id);
            // If Verify returns, an unknown ID is reported as CUSTOM_EQ, so callers cannot tell an
            // unrecognised ID from a user-made preset by the result alone.
            return EqualizerCategoryType.CUSTOM_EQ;
        }
        #endregion

        /// <summary>
        /// The properties from here on are evaluated on every access and return the Q910 objects
        /// themselves, not new ones. The ten-row list, its default and, where aliased, its category
        /// map are therefore one shared set for all these series, and changing a Q910 initializer
        /// changes every one of them.
        /// </summary>
        public static STRING Q50C_DEFAULT_RENDER_EQ_PRESET => Q910_SERIES_DEFAULT_RENDER_EQ_PRESET;
        public static EQUALIZER_PRESET_DATA[] Q50C_DEFAULT_RENDER_EQ_PRESETS => Q910_SERIES_DEFAULT_RENDER_EQ_PRESETS;

        /// <summary>
        /// Same aliasing as above: this series gets the Q910 default-selection object and the
        /// ten-row list.
        /// </summary>
        public static STRING Q300_DEFAULT_RENDER_EQ_PRESET => Q910_SERIES_DEFAULT_RENDER_EQ_PRESET;
        public static EQUALIZER_PRESET_DATA[] Q300_DEFAULT_RENDER_EQ_PRESETS => Q910_SERIES_DEFAULT_RENDER_EQ_PRESETS;

        /// <summary>
        /// Includes the category map alias as well, so this series' name lookups go through the one
        /// Q910 SortedList.
        /// </summary>
        public static STRING QTWS_SERIES_DEFAULT_RENDER_EQ_PRESET => Q910_SERIES_DEFAULT_RENDER_EQ_PRESET;
        public static EQUALIZER_PRESET_DATA[] QTWS_SERIES_DEFAULT_RENDER_EQ_PRESETS => Q910_SERIES_DEFAULT_RENDER_EQ_PRESETS;
        public static SortedList<String, EqualizerCategoryType> QTWS_SERIES_DEFAULT_RENDER_EQ_CATEGORY_IDS => Q910_SERIES_DEFAULT_RENDER_EQ_CATEGORY_IDS;

        /// <summary>
        /// This property returns the ten-row list, while the Q350T field holds the eight-row list.
        /// The two series therefore differ in row count (10 against 8) and in their first-column
        /// values.
        /// </summary>
        public static EQUALIZER_PRESET_DATA[] Q350B_DEFAULT_RENDER_EQ_PRESETS => Q910_SERIES_DEFAULT_RENDER_EQ_PRESETS;

        /// <summary>
        /// The Q350T category map is the Q910 map. This works for the eight-row list because its
        /// entries reuse the same display names, which are the map's keys.
        /// </summary>
        public static SortedList<String, EqualizerCategoryType> Q350T_DEFAULT_RENDER_EQ_CATEGORY_IDS => Q910_SERIES_DEFAULT_RENDER_EQ_CATEGORY_IDS;

        /// <summary>
        /// Q360 chains through the Q350T members, so it gets the eight-row presets and, through the
        /// next line, the Q910 map. Anything that changes what the Q350T members return also
        /// changes Q360.
        /// </summary>
        public static EQUALIZER_PRESET_DATA[] Q360_SERIES_DEFAULT_RENDER_EQ_PRESETS => Q350T_DEFAULT_RENDER_EQ_PRESETS;
        public static SortedList<String, EqualizerCategoryType> Q360_SERIES_DEFAULT_RENDER_EQ_CATEGORY_IDS => Q350T_DEFAULT_RENDER_EQ_CATEGORY_IDS;

        /// <summary>
        /// Aliases the Q910 default and ten-row list, like the series above.
        /// </summary>
        public static STRING Q400_SERIES_DEFAULT_RENDER_EQ_PRESET => Q910_SERIES_DEFAULT_RENDER_EQ_PRESET;
        public static EQUALIZER_PRESET_DATA[] Q400_SERIES_DEFAULT_RENDER_EQ_PRESETS => Q910_SERIES_DEFAULT_RENDER_EQ_PRESETS;

        /// <summary>
        /// Aliases the Q910 default and ten-row list.
        /// </summary>
        public static STRING Q600_SERIES_DEFAULT_RENDER_EQ_PRESET => Q910_SERIES_DEFAULT_RENDER_EQ_PRESET;
        public static EQUALIZER_PRESET_DATA[] Q600_SERIES_DEFAULT_RENDER_EQ_PRESETS => Q910_SERIES_DEFAULT_RENDER_EQ_PRESETS;

        /// <summary>
        /// Aliases the Q910 default and ten-row list.
        /// </summary>
        public static STRING Q610_DEFAULT_RENDER_EQ_PRESET => Q910_SERIES_DEFAULT_RENDER_EQ_PRESET;
        public static EQUALIZER_PRESET_DATA[] Q610_DEFAULT_RENDER_EQ_PRESETS => Q910_SERIES_DEFAULT_RENDER_EQ_PRESETS;

        /// <summary>
        /// Aliases the Q910 default and ten-row list.
        /// </summary>
        public static STRING Q800_SERIES_DEFAULT_RENDER_EQ_PRESET => Q910_SERIES_DEFAULT_RENDER_EQ_PRESET;
        public static EQUALIZER_PRESET_DATA[] Q800_SERIES_DEFAULT_RENDER_EQ_PRESETS => Q910_SERIES_DEFAULT_RENDER_EQ_PRESETS;

        /// <summary>
        /// Aliases the Q910 default and ten-row list.
        /// </summary>
        public static STRING Q810_DEFAULT_RENDER_EQ_PRESET => Q910_SERIES_DEFAULT_RENDER_EQ_PRESET;
        public static EQUALIZER_PRESET_DATA[] Q810_DEFAULT_RENDER_EQ_PRESETS => Q910_SERIES_DEFAULT_RENDER_EQ_PRESETS;

        /// <summary>
        /// Aliases the Q910 default and ten-row list.
        /// </summary>
        public static STRING QONE_SERIES_DEFAULT_RENDER_EQ_PRESET => Q910_SERIES_DEFAULT_RENDER_EQ_PRESET;
        public static EQUALIZER_PRESET_DATA[] QONE_SERIES_DEFAULT_RENDER_EQ_PRESETS => Q910_SERIES_DEFAULT_RENDER_EQ_PRESETS;

        /// <summary>
        /// Aliases the Q910 default and ten-row list like the named series, so the ten-row list
        /// also serves as the AUX default.
        /// </summary>
        public static STRING AUX_DEFAULT_RENDER_EQ_PRESET => Q910_SERIES_DEFAULT_RENDER_EQ_PRESET;
        public static EQUALIZER_PRESET_DATA[] AUX_DEFAULT_RENDER_EQ_PRESETS => Q910_SERIES_DEFAULT_RENDER_EQ_PRESETS;



        /// <summary>
        /// These read Q650 fields declared further down. Unlike field initializers, property bodies
        /// run at access time, after static initialization has finished, so the later position of
        /// those fields does not matter here.
        /// </summary>
        public static STRING Q520_SERIES_DEFAULT_RENDER_EQ_PRESET => Q650_SERIES_DEFAULT_RENDER_EQ_PRESET;
        /// <summary>
        /// Returns the extended list, whose entries pair a ten-row preset with the shared extension
        /// record, rather than a plain preset array.
        /// </summary>
        public static EQUALIZER_PRESET_DATA_EX<AIROHA_EQ_EX_DATA>[] Q520_SERIES_DEFAULT_RENDER_EQ_PRESETS => Q650_SERIES_DEFAULT_RENDER_EQ_PRESETS;
        /// <summary>
        /// Ends at the Q910 list, because the Q650 map field holds that list's reference.
        /// </summary>
        public static SortedList<String, EqualizerCategoryType> Q520_SERIES_DEFAULT_RENDER_EQ_CATEGORY_IDS => Q650_SERIES_DEFAULT_RENDER_EQ_CATEGORY_IDS;
        /// <summary>
        /// Both series share the Q650 default-selection object.
        /// </summary>
        public static STRING Q950_SERIES_DEFAULT_RENDER_EQ_PRESET => Q650_SERIES_DEFAULT_RENDER_EQ_PRESET;
        public static STRING Q850_SERIES_DEFAULT_RENDER_EQ_PRESET => Q650_SERIES_DEFAULT_RENDER_EQ_PRESET;

        /// <summary>
        /// Both properties return the one extended array, so a change to a slot through either is
        /// seen by the other and by Q520.
        /// </summary>
        public static EQUALIZER_PRESET_DATA_EX<AIROHA_EQ_EX_DATA>[] Q950_SERIES_DEFAULT_RENDER_EQ_PRESETS => Q650_SERIES_DEFAULT_RENDER_EQ_PRESETS;
        public static EQUALIZER_PRESET_DATA_EX<AIROHA_EQ_EX_DATA>[] Q850_SERIES_DEFAULT_RENDER_EQ_PRESETS => Q650_SERIES_DEFAULT_RENDER_EQ_PRESETS;

        /// <summary>
        /// Both resolve, through the Q650 field, to the Q910 SortedList.
        /// </summary>
        public static SortedList<String, EqualizerCategoryType> Q950_SERIES_DEFAULT_RENDER_EQ_CATEGORY_IDS => Q650_SERIES_DEFAULT_RENDER_EQ_CATEGORY_IDS;
        public static SortedList<String, EqualizerCategoryType> Q850_SERIES_DEFAULT_RENDER_EQ_CATEGORY_IDS => Q650_SERIES_DEFAULT_RENDER_EQ_CATEGORY_IDS;


        /// <summary>
        /// Its own default-selection object for the extended-list series, named FLAT. That name
        /// matches the Data name of the last extended entry.
        /// </summary>
        public static readonly STRING Q650_SERIES_DEFAULT_RENDER_EQ_PRESET = new STRING() { Name = FLAT };
        /// <summary>
        /// Wraps each ten-row preset, in the same 19-entry order as the Q910 list, with the shared
        /// default extension record. The Data values read fields declared above, so moving one of
        /// those fields below this initializer would store its default value instead.
        /// </summary>
        public static readonly EQUALIZER_PRESET_DATA_EX<AIROHA_EQ_EX_DATA>[] Q650_SERIES_DEFAULT_RENDER_EQ_PRESETS = {
            new EQUALIZER_PRESET_DATA_EX<AIROHA_EQ_EX_DATA>(){ Data = BASS_BOOST_RENDER_EQ_BAND10, ExData = DEFAULT_AIROHA_RENDER_EQ_EX },
            new EQUALIZER_PRESET_DATA_EX<AIROHA_EQ_EX_DATA>(){ Data = CINEMATIC_RENDER_EQ_BAND10, ExData = DEFAULT_AIROHA_RENDER_EQ_EX },
            new EQUALIZER_PRESET_DATA_EX<AIROHA_EQ_EX_DATA>(){ Data = FPS_RENDER_EQ_BAND10, ExData = DEFAULT_AIROHA_RENDER_EQ_EX },
            new EQUALIZER_PRESET_DATA_EX<AIROHA_EQ_EX_DATA>(){ Data = MOBA_RENDER_EQ_BAND10, ExData = DEFAULT_AIROHA_RENDER_EQ_EX },
            new EQUALIZER_PRESET_DATA_EX<AIROHA_EQ_EX_DATA>(){ Data = RPG_RENDER_EQ_BAND10, ExData = DEFAULT_AIROHA_RENDER_EQ_EX },

            new EQUALIZER_PRESET_DATA_EX<AIROHA_EQ_EX_DATA>(){ Data = LN3_IMMERSION_RENDER_EQ_BAND10, ExData = DEFAULT_AIROHA_RENDER_EQ_EX },
            new EQUALIZER_PRESET_DATA_EX<AIROHA_EQ_EX_DATA>(){ Data = LN3_THRILL_RENDER_EQ_BAND10, ExData = DEFAULT_AIROHA_RENDER_EQ_EX },
            new EQUALIZER_PRESET_DATA_EX<AIROHA_EQ_EX_DATA>(){ Data = CS2_RENDER_EQ_BAND10, ExData = DEFAULT_AIROHA_RENDER_EQ_EX },

            new EQUALIZER_PRESET_DATA_EX<AIROHA_EQ_EX_DATA>(){ Data = LOL_RENDER_EQ_BAND10, ExData = DEFAULT_AIROHA_RENDER_EQ_EX },
            new EQUALIZER_PRESET_DATA_EX<AIROHA_EQ_EX_DATA>(){ Data = DOTA_2_RENDER_EQ_BAND10, ExData = DEFAULT_AIROHA_RENDER_EQ_EX },
            new EQUALIZER_PRESET_DATA_EX<AIROHA_EQ_EX_DATA>(){ Data = FORTNITE_RENDER_EQ_BAND10, ExData = DEFAULT_AIROHA_RENDER_EQ_EX },
            new EQUALIZER_PRESET_DATA_EX<AIROHA_EQ_EX_DATA>(){ Data = VALORANT_RENDER_EQ_BAND10, ExData = DEFAULT_AIROHA_RENDER_EQ_EX },
            new EQUALIZER_PRESET_DATA_EX<AIROHA_EQ_EX_DATA>(){ Data = WOW_RENDER_EQ_BAND10, ExData = DEFAULT_AIROHA_RENDER_EQ_EX },
            new EQUALIZER_PRESET_DATA_EX<AIROHA_EQ_EX_DATA>(){ Data = PUBG_RENDER_EQ_BAND10, ExData = DEFAULT_AIROHA_RENDER_EQ_EX },
            new EQUALIZER_PRESET_DATA_EX<AIROHA_EQ_EX_DATA>(){ Data = GTA_5_RENDER_EQ_BAND10, ExData = DEFAULT_AIROHA_RENDER_EQ_EX },
            new EQUALIZER_PRESET_DATA_EX<AIROHA_EQ_EX_DATA>(){ Data = APEX_LEGENDS_RENDER_EQ_BAND10, ExData = DEFAULT_AIROHA_RENDER_EQ_EX },
            new EQUALIZER_PRESET_DATA_EX<AIROHA_EQ_EX_DATA>(){ Data = OVERWATCH_2_RENDER_EQ_BAND10, ExData = DEFAULT_AIROHA_RENDER_EQ_EX },
            new EQUALIZER_PRESET_DATA_EX<AIROHA_EQ_EX_DATA>(){ Data = ESCAPE_FROM_TARKOV_RENDER_EQ_BAND10, ExData = DEFAULT_AIROHA_RENDER_EQ_EX },

            new EQUALIZER_PRESET_DATA_EX<AIROHA_EQ_EX_DATA>(){ Data = FLAT_RENDER_EQ_BAND10, ExData = DEFAULT_AIROHA_RENDER_EQ_EX }
        };
        /// <summary>
        /// Stores the same SortedList reference as the Q910 field, not a copy. The Q910 field is
        /// declared above, so it is already set when this line runs; placed above it, this field
        /// would stay null.
        /// </summary>
        public static readonly SortedList<String, EqualizerCategoryType> Q650_SERIES_DEFAULT_RENDER_EQ_CATEGORY_IDS = Q910_SERIES_DEFAULT_RENDER_EQ_CATEGORY_IDS;

        /// <summary>
        /// The default capture name is written out as the literal "NATURAL". It must equal the Name
        /// of the first entry in the list below, and no shared constant ties the two together.
        /// </summary>
        public static readonly STRING QUANTUM_DEFAULT_CAPTURE_EQ_PRESET = new STRING() { Name = "NATURAL" };
        /// <summary>
        /// Three capture presets of five rows each. The first column is 200, 500, 2000, 4000, 6000,
        /// and the third argument is 0.98 with TYPE_PEAK throughout. The second column is float:
        /// all 0.00 in NATURAL, -1 to 6 in BRIGHT, -5 to 5 in POWERFUL. Their IDs have no case in
        /// GetPresetEqualizerCategoryType, which returns CUSTOM_EQ for them after Verify.
        /// </summary>
        public static readonly EQUALIZER_PRESET_DATA[] QUANTUM_DEFAULT_CAPTURE_EQ_PRESETS = {
            new EQUALIZER_PRESET_DATA("NATURAL",    "83a618fa-537b-4033-b9cf-0f44dea12431",
                new EQUALIZER_PARAMETER[] {
                    new EQUALIZER_PARAMETER(200,    0.00f, 0.98f, EqualizerBandType.TYPE_PEAK ),
                    new EQUALIZER_PARAMETER(500,    0.00f, 0.98f, EqualizerBandType.TYPE_PEAK ),
                    new EQUALIZER_PARAMETER(2000,   0.00f, 0.98f, EqualizerBandType.TYPE_PEAK ),
                    new EQUALIZER_PARAMETER(4000,   0.00f, 0.98f, EqualizerBandType.TYPE_PEAK ),
                    new EQUALIZER_PARAMETER(6000,   0.00f, 0.98f, EqualizerBandType.TYPE_PEAK ) 
                }),
            new EQUALIZER_PRESET_DATA("BRIGHT",   "86ad51ab-8967-4b81-84a9-cd8c17c5fb16",
                new EQUALIZER_PARAMETER[] {
                    new EQUALIZER_PARAMETER( 200,   5.00f, 0.98f, EqualizerBandType.TYPE_PEAK ),
                    new EQUALIZER_PARAMETER( 500,   5.00f, 0.98f, EqualizerBandType.TYPE_PEAK ),
                    new EQUALIZER_PARAMETER( 2000,  4.00f, 0.98f, EqualizerBandType.TYPE_PEAK ),
                    new EQUALIZER_PARAMETER( 4000,  6.00f, 0.98f, EqualizerBandType.TYPE_PEAK ),
                    new EQUALIZER_PARAMETER( 6000,  -1.00f,0.98f, EqualizerBandType.TYPE_PEAK ) 
                }),
            new EQUALIZER_PRESET_DATA("POWERFUL", "90951af6-0aa4-49cd-9182-fee62d4eecd1",
                new EQUALIZER_PARAMETER[] {
                    new EQUALIZER_PARAMETER( 200,   5.00f, 0.98f, EqualizerBandType.TYPE_PEAK ),
                    new EQUALIZER_PARAMETER( 500,   5.00f, 0.98f, EqualizerBandType.TYPE_PEAK ),
                    new EQUALIZER_PARAMETER( 2000,  -5.00f,0.98f, EqualizerBandType.TYPE_PEAK ),
                    new EQUALIZER_PARAMETER( 4000,  3.00f, 0.98f, EqualizerBandType.TYPE_PEAK ),
                    new EQUALIZER_PARAMETER( 6000,  3.00f, 0.98f, EqualizerBandType.TYPE_PEAK ) 
                }),
        };

        /// <summary>
        /// Repeats the "NATURAL" literal. The two capture lists use the same three names with
        /// different IDs, so a name alone does not say which list a capture preset came from.
        /// </summary>
        public static readonly STRING QSTREAM_WIRELESS_DEFAULT_CAPTURE_EQ_PRESET = new STRING() { Name = "NATURAL" };
        /// <summary>
        /// Three capture presets of eight rows. Unlike every other list here, the first column
        /// differs between presets: NATURAL starts at 150 and has rows at both 6600 and 6650,
        /// BRIGHT starts at 200, and POWERFUL starts at 80. Each preset keeps its rows in ascending
        /// first-argument order, and the second column ranges from -8 to 6.
        /// </summary>
        public static readonly EQUALIZER_PRESET_DATA[] QSTREAM_WIRELESS_DEFAULT_CAPTURE_EQ_PRESETS = {
            new EQUALIZER_PRESET_DATA("NATURAL",   "7b26d72c-2a60-4074-91a2-1771a8302ab5",
                new EQUALIZER_PARAMETER[] {
                    new EQUALIZER_PARAMETER(150,    -8.00f, 0.98f, EqualizerBandType.TYPE_PEAK ),
                    new EQUALIZER_PARAMETER(4000,   1.50f,  0.98f, EqualizerBandType.TYPE_PEAK ),
                    new EQUALIZER_PARAMETER(6600,   2.00f,  0.98f, EqualizerBandType.TYPE_PEAK ),
                    new EQUALIZER_PARAMETER(6650,   0.00f,  0.98f, EqualizerBandType.TYPE_PEAK ),
                    new EQUALIZER_PARAMETER(7750,   0.00f,  0.98f, EqualizerBandType.TYPE_PEAK ),
                    new EQUALIZER_PARAMETER(8000,   1.50f,  0.98f, EqualizerBandType.TYPE_PEAK ),
                    new EQUALIZER_PARAMETER(14000,  -4.00f, 0.98f, EqualizerBandType.TYPE_PEAK ),
                    new EQUALIZER_PARAMETER(17000,  -5.00f, 0.98f, EqualizerBandType.TYPE_PEAK ) 
                }),
            new EQUALIZER_PRESET_DATA("BRIGHT",    "edbfd5db-33e5-47ef-8f92-9621102d5264",
                new EQUALIZER_PARAMETER[] {
                    new EQUALIZER_PARAMETER(200,    -8.00f, 0.98f, EqualizerBandType.TYPE_PEAK ),
                    new EQUALIZER_PARAMETER(250,    0.00f,  0.98f, EqualizerBandType.TYPE_PEAK ),
                    new EQUALIZER_PARAMETER(1500,   0.00f,  0.98f, EqualizerBandType.TYPE_PEAK ),
                    new EQUALIZER_PARAMETER(4000,   6.00f,  0.98f, EqualizerBandType.TYPE_PEAK ),
                    new EQUALIZER_PARAMETER(6600,   2.00f,  0.98f, EqualizerBandType.TYPE_PEAK ),
                    new EQUALIZER_PARAMETER(8000,   4.00f,  0.98f, EqualizerBandType.TYPE_PEAK ),
                    new EQUALIZER_PARAMETER(14000,  -4.00f, 0.98f, EqualizerBandType.TYPE_PEAK ),
                    new EQUALIZER_PARAMETER(17000,  -5.00f, 0.98f, EqualizerBandType.TYPE_PEAK ) 
                }),
            new EQUALIZER_PRESET_DATA("POWERFUL",  "4ba87290-eb85-40d9-803f-5bc940633019",
                new EQUALIZER_PARAMETER[] {
                    new EQUALIZER_PARAMETER( 80,    -8.00f, 0.98f, EqualizerBandType.TYPE_PEAK ),
                    new EQUALIZER_PARAMETER( 250,   4.00f,  0.98f, EqualizerBandType.TYPE_PEAK ),
                    new EQUALIZER_PARAMETER( 1500,  -5.00f, 0.98f, EqualizerBandType.TYPE_PEAK ),
                    new EQUALIZER_PARAMETER( 4000,  1.50f,  0.98f, EqualizerBandType.TYPE_PEAK ),
                    new EQUALIZER_PARAMETER( 6600,  2.00f,  0.98f, EqualizerBandType.TYPE_PEAK ),
                    new EQUALIZER_PARAMETER( 8000,  1.50f,  0.98f, EqualizerBandType.TYPE_PEAK ),
                    new EQUALIZER_PARAMETER( 14000, -2.00f, 0.98f, EqualizerBandType.TYPE_PEAK ),
                    new EQUALIZER_PARAMETER( 17000, -3.00f, 0.98f, EqualizerBandType.TYPE_PEAK ) 
                }),
        };
    }
}
