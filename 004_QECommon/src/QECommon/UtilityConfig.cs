
/*
 * Holds fixed default data keyed by device model: relative paths to per-model parameter files,
 * default card layouts given as grid positions, default pairings of physical controls with
 * actions, and two base-station radial feature lists. Nothing here computes; each class only holds
 * static readonly fields whose initializers run once, in textual order, before the class is first
 * used. Several fields are set to another field's value instead of a new array, so those names
 * share one array instance. Readonly only stops the field from being reassigned, not its elements
 * from changing, so editing an element through one name changes the default seen through every
 * name that shares that array.
 */
namespace QECommon
{
    /// <summary>
    /// Each field is a relative path built with Path.Combine from the folder name devices and a
    /// file name of the form param_&lt;model&gt;_x64.bin. Path.Combine inserts the running
    /// platform's directory separator, so Q300 becomes devices\param_Q300_x64.bin on Windows and
    /// devices/param_Q300_x64.bin on Unix-like systems. None of these paths is rooted, so the
    /// directory they resolve against is decided by whatever code turns them into full paths.
    /// </summary>
    public static class ProductAEFootStepConfig
    {
        /// <summary>
        /// The value is fixed when the class initializes; if the file is renamed on disk, the
        /// string must change with it, because nothing here checks that the file exists.
        /// </summary>
        public static readonly string Q50C = Path.Combine("devices", "param_Q50C_x64.bin");
        public static readonly string Q300 = Path.Combine("devices", "param_Q300_x64.bin");
        public static readonly string Q350 = Path.Combine("devices", "param_Q350_x64.bin");
        public static readonly string Q360 = Path.Combine("devices", "param_Q360_x64.bin");
        /// <summary>
        /// Q360, Q360P and Q360X each name their own file; only the XB field below reuses another
        /// model's file.
        /// </summary>
        public static readonly string Q360P = Path.Combine("devices", "param_Q360P_x64.bin");
        public static readonly string Q360X = Path.Combine("devices", "param_Q360X_x64.bin");
        /// <summary>
        /// Points at the same file as Q360X, so both fields load identical parameters and any edit
        /// to that file affects both models.
        /// </summary>
        public static readonly string Q360XB = Path.Combine("devices", "param_Q360X_x64.bin");
        public static readonly string Q400 = Path.Combine("devices", "param_Q400_x64.bin");
        public static readonly string Q600 = Path.Combine("devices", "param_Q600_x64.bin");
        public static readonly string Q610 = Path.Combine("devices", "param_Q610_x64.bin");
        public static readonly string Q520 = Path.Combine("devices", "param_Q520_x64.bin");
        public static readonly string Q520X = Path.Combine("devices", "param_Q520X_x64.bin");
        public static readonly string Q650 = Path.Combine("devices", "param_Q650_x64.bin");
        public static readonly string Q650X = Path.Combine("devices", "param_Q650X_x64.bin");
        /// <summary>
        /// Q800 and Q810 name different files even though their card layouts below share one array.
        /// </summary>
        public static readonly string Q800 = Path.Combine("devices", "param_Q800_x64.bin");
        public static readonly string Q810 = Path.Combine("devices", "param_Q810_x64.bin");
        public static readonly string Q850 = Path.Combine("devices", "param_Q850_x64.bin");
        public static readonly string Q910 = Path.Combine("devices", "param_Q910_x64.bin");
        /// <summary>
        /// As with Q360P, the P variant has a file of its own rather than reusing the base model's.
        /// </summary>
        public static readonly string Q910P = Path.Combine("devices", "param_Q910P_x64.bin");
        public static readonly string Q910X = Path.Combine("devices", "param_Q910X_x64.bin");
        /// <summary>
        /// Shares the param_Q910X_x64.bin file with Q910X, the same pairing as Q360XB and Q360X
        /// above.
        /// </summary>
        public static readonly string Q910XB = Path.Combine("devices", "param_Q910X_x64.bin");
        public static readonly string Q950 = Path.Combine("devices", "param_Q950_x64.bin");
        public static readonly string Q950X = Path.Combine("devices", "param_Q950X_x64.bin");
        /// <summary>
        /// The file name is spelled QOne with mixed case, unlike the all-caps field name; on a
        /// case-sensitive file system the file on disk must match that exact spelling.
        /// </summary>
        public static readonly string QONE = Path.Combine("devices", "param_QOne_x64.bin");
        /// <summary>
        /// QTWSCN and QTWS resolve to the same file, so both names load one parameter set.
        /// </summary>
        public static readonly string QTWSCN = Path.Combine("devices", "param_QTWS_x64.bin");
        public static readonly string QTWS = Path.Combine("devices", "param_QTWS_x64.bin");
        /// <summary>
        /// Like QONE, this file name mixes case (QTWSAir), which matters wherever file names are
        /// case-sensitive.
        /// </summary>
        public static readonly string QTWSAIR = Path.Combine("devices", "param_QTWSAir_x64.bin");
    }

    /// <summary>
    /// Each array is one default layout: every CARD_INFO sets Row, Column, Width, Height and a Type
    /// that wraps a CardType value in CARD_TYPE.eValue. Across these tables rows run from 0 to 2
    /// and columns from 0 to 5. Most model layouts share the same top: EQ at row 0, column 0 (width
    /// 2, height 2), FOOT_STEP at row 0, column 2 (width 1, height 2) and MICROPHONE at row 0,
    /// column 4 (width 2, height 2); the models differ mainly in what fills rows 1 and 2.
    /// </summary>
    public static class CardLayoutOrder
    {
        /// <summary>
        /// Four cards and no FOOT_STEP card; column 2 holds a width-2 MICROPHONE card, and column 4
        /// holds SPATIAL_SOUND with height 2 and SUPPORT at row 1 with height 1.
        /// </summary>
        public static readonly CARD_INFO[] QAUX_DEFAULT_CARD_LAYOUT_ORDER =
        [
            new CARD_INFO
            {
                // Every layout in this class except the stream, wireless and base-station ones
                // opens with this same EQ card at row 0, column 0, width 2, height 2.
                Row = 0,
                Column = 0,
                Width = 2,
                Height = 2,
                Type = new CARD_TYPE { eValue = CardType.EQ }
            },
            new CARD_INFO
            {
                Row = 0,
                Column = 2,
                Width = 2,
                Height = 2,
                Type = new CARD_TYPE { eValue = CardType.MICROPHONE }
            },
            new CARD_INFO
            {
                Row = 0,
                Column = 4,
                Width = 1,
                Height = 2,
                Type = new CARD_TYPE { eValue = CardType.SPATIAL_SOUND }
            },
            new CARD_INFO
            {
                Row = 1,
                Column = 4,
                Width = 1,
                Height = 1,
                Type = new CARD_TYPE { eValue = CardType.SUPPORT }
            },
        ];

        /// <summary>
        /// Five cards: the standard top of EQ, FOOT_STEP and MICROPHONE, with SPATIAL_SOUND and
        /// SUPPORT placed under FOOT_STEP in column 2 at rows 1 and 2, each width 1 and height 2.
        /// This array is also reached through the Q300 field below.
        /// </summary>
        public static readonly CARD_INFO[] Q50C_DEFAULT_CARD_LAYOUT_ORDER =
        [
            new CARD_INFO
            {
                Row = 0,
                Column = 0,
                Width = 2,
                Height = 2,
                Type = new CARD_TYPE { eValue = CardType.EQ }
            },
            new CARD_INFO
            {
                Row = 0,
                Column = 2,
                Width = 1,
                Height = 2,
                Type = new CARD_TYPE { eValue = CardType.FOOT_STEP }
            },
            new CARD_INFO
            {
                Row = 0,
                Column = 4,
                Width = 2,
                Height = 2,
                Type = new CARD_TYPE { eValue = CardType.MICROPHONE }
            },
            new CARD_INFO
            {
                Row = 1,
                Column = 2,
                Width = 1,
                Height = 2,
                Type = new CARD_TYPE { eValue = CardType.SPATIAL_SOUND }
            },
            new CARD_INFO
            {
                Row = 2,
                Column = 2,
                Width = 1,
                Height = 2,
                Type = new CARD_TYPE { eValue = CardType.SUPPORT }
            }
        ];

        /// <summary>
        /// Assigns the Q50C array reference, not a copy, so Q300 and Q50C are one instance. The
        /// assignment only works because Q50C's initializer appears earlier in the class; static
        /// initializers run in textual order, so moving this line above Q50C would leave Q300 null.
        /// </summary>
        public static readonly CARD_INFO[] Q300_DEFAULT_CARD_LAYOUT_ORDER = Q50C_DEFAULT_CARD_LAYOUT_ORDER;

        /// <summary>
        /// Holds the same five cards, values and order as the Q50C layout, but as a separate array,
        /// so an edit to one does not reach the other, unlike the shared Q300 field.
        /// </summary>
        public static readonly CARD_INFO[] Q350_SERIES_DEFAULT_CARD_LAYOUT_ORDER =
        [
            new CARD_INFO
            {
                // As in Q50C, column 2 carries three stacked cards (FOOT_STEP, SPATIAL_SOUND,
                // SUPPORT) at rows 0, 1 and 2.
                Row = 0,
                Column = 0,
                Width = 2,
                Height = 2,
                Type = new CARD_TYPE { eValue = CardType.EQ }
            },
            new CARD_INFO
            {
                Row = 0,
                Column = 2,
                Width = 1,
                Height = 2,
                Type = new CARD_TYPE { eValue = CardType.FOOT_STEP }
            },
            new CARD_INFO
            {
                Row = 0,
                Column = 4,
                Width = 2,
                Height = 2,
                Type = new CARD_TYPE { eValue = CardType.MICROPHONE }
            },
            new CARD_INFO
            {
                Row = 1,
                Column = 2,
                Width = 1,
                Height = 2,
                Type = new CARD_TYPE { eValue = CardType.SPATIAL_SOUND }
            },
            new CARD_INFO
            {
                Row = 2,
                Column = 2,
                Width = 1,
                Height = 2,
                Type = new CARD_TYPE { eValue = CardType.SUPPORT }
            }
        ];

        /// <summary>
        /// Six cards: the Q350 layout plus a CONTROL card at row 2, column 0, width 1 and height 2,
        /// listed just before SUPPORT.
        /// </summary>
        public static readonly CARD_INFO[] Q360_SERIES_DEFAULT_CARD_LAYOUT_ORDER =
        [
            new CARD_INFO
            {
                Row = 0,
                Column = 0,
                Width = 2,
                Height = 2,
                Type = new CARD_TYPE { eValue = CardType.EQ }
            },
            new CARD_INFO
            {
                Row = 0,
                Column = 2,
                Width = 1,
                Height = 2,
                Type = new CARD_TYPE { eValue = CardType.FOOT_STEP }
            },
            new CARD_INFO
            {
                Row = 0,
                Column = 4,
                Width = 2,
                Height = 2,
                Type = new CARD_TYPE { eValue = CardType.MICROPHONE }
            },
            new CARD_INFO
            {
                Row = 1,
                Column = 2,
                Width = 1,
                Height = 2,
                Type = new CARD_TYPE { eValue = CardType.SPATIAL_SOUND }
            },
            new CARD_INFO
            {
                Row = 2,
                Column = 0,
                Width = 1,
                Height = 2,
                Type = new CARD_TYPE { eValue = CardType.CONTROL }
            },
            new CARD_INFO
            {
                Row = 2,
                Column = 2,
                Width = 1,
                Height = 2,
                Type = new CARD_TYPE { eValue = CardType.SUPPORT }
            }
        ];

        /// <summary>
        /// Same six positions as the Q360 layout; the only difference is LIGHTING in the row 2,
        /// column 0 slot where Q360 has CONTROL.
        /// </summary>
        public static readonly CARD_INFO[] Q400_SERIES_DEFAULT_CARD_LAYOUT_ORDER =
        [
            new CARD_INFO
            {
                Row = 0,
                Column = 0,
                Width = 2,
                Height = 2,
                Type = new CARD_TYPE { eValue = CardType.EQ }
            },
            new CARD_INFO
            {
                Row = 0,
                Column = 2,
                Width = 1,
                Height = 2,
                Type = new CARD_TYPE { eValue = CardType.FOOT_STEP }
            },
            new CARD_INFO
            {
                Row = 0,
                Column = 4,
                Width = 2,
                Height = 2,
                Type = new CARD_TYPE { eValue = CardType.MICROPHONE }
            },
            new CARD_INFO
            {
                Row = 1,
                Column = 2,
                Width = 1,
                Height = 2,
                Type = new CARD_TYPE { eValue = CardType.SPATIAL_SOUND }
            },
            new CARD_INFO
            {
                Row = 2,
                Column = 0,
                Width = 1,
                Height = 2,
                Type = new CARD_TYPE { eValue = CardType.LIGHTING }
            },
            new CARD_INFO
            {
                Row = 2,
                Column = 2,
                Width = 1,
                Height = 2,
                Type = new CARD_TYPE { eValue = CardType.SUPPORT }
            }
        ];

        /// <summary>
        /// Shares the Q400 array instance; it relies on Q400 being initialized first, which textual
        /// order guarantees here.
        /// </summary>
        public static readonly CARD_INFO[] Q600_SERIES_DEFAULT_CARD_LAYOUT_ORDER = Q400_SERIES_DEFAULT_CARD_LAYOUT_ORDER;

        /// <summary>
        /// A third name for the Q400 array, so Q400, Q600 and Q610 all read and write one array.
        /// </summary>
        public static readonly CARD_INFO[] Q610_DEFAULT_CARD_LAYOUT_ORDER = Q400_SERIES_DEFAULT_CARD_LAYOUT_ORDER;

        /// <summary>
        /// Card for card identical to the Q360 layout (CONTROL at row 2, column 0) but held in its
        /// own array, so it can change without affecting Q360.
        /// </summary>
        public static readonly CARD_INFO[] Q650_SERIES_DEFAULT_CARD_LAYOUT_ORDER =
        [
            new CARD_INFO
            {
                Row = 0,
                Column = 0,
                Width = 2,
                Height = 2,
                Type = new CARD_TYPE { eValue = CardType.EQ }
            },
            new CARD_INFO
            {
                Row = 0,
                Column = 2,
                Width = 1,
                Height = 2,
                Type = new CARD_TYPE { eValue = CardType.FOOT_STEP }
            },
            new CARD_INFO
            {
                Row = 0,
                Column = 4,
                Width = 2,
                Height = 2,
                Type = new CARD_TYPE { eValue = CardType.MICROPHONE }
            },
            new CARD_INFO
            {
                Row = 1,
                Column = 2,
                Width = 1,
                Height = 2,
                Type = new CARD_TYPE { eValue = CardType.SPATIAL_SOUND }
            },
            new CARD_INFO
            {
                Row = 2,
                Column = 0,
                Width = 1,
                Height = 2,
                Type = new CARD_TYPE { eValue = CardType.CONTROL }
            },
            new CARD_INFO
            {
                Row = 2,
                Column = 2,
                Width = 1,
                Height = 2,
                Type = new CARD_TYPE { eValue = CardType.SUPPORT }
            }
        ];

        /// <summary>
        /// Aliases the Q650 array declared just above; the two names must stay in this order for
        /// Q520 to be non-null.
        /// </summary>
        public static readonly CARD_INFO[] Q520_SERIES_DEFAULT_CARD_LAYOUT_ORDER = Q650_SERIES_DEFAULT_CARD_LAYOUT_ORDER;

        /// <summary>
        /// Seven cards: the standard top rows with SPATIAL_SOUND at row 1, column 2, then a full
        /// row 2 of AMBIENT_SOUND_CONTROL at column 0, LIGHTING at column 2 and SUPPORT at column
        /// 4, each width 1 and height 2.
        /// </summary>
        public static readonly CARD_INFO[] Q800_SERIES_DEFAULT_CARD_LAYOUT_ORDER =
        [
            new CARD_INFO
            {
                Row = 0,
                Column = 0,
                Width = 2,
                Height = 2,
                Type = new CARD_TYPE { eValue = CardType.EQ }
            },
            new CARD_INFO
            {
                Row = 0,
                Column = 2,
                Width = 1,
                Height = 2,
                Type = new CARD_TYPE { eValue = CardType.FOOT_STEP }
            },
            new CARD_INFO
            {
                Row = 0,
                Column = 4,
                Width = 2,
                Height = 2,
                Type = new CARD_TYPE { eValue = CardType.MICROPHONE }
            },
            new CARD_INFO
            {
                Row = 1,
                Column = 2,
                Width = 1,
                Height = 2,
                Type = new CARD_TYPE { eValue = CardType.SPATIAL_SOUND }
            },
            new CARD_INFO
            {
                Row = 2,
                Column = 0,
                Width = 1,
                Height = 2,
                Type = new CARD_TYPE { eValue = CardType.AMBIENT_SOUND_CONTROL }
            },
            new CARD_INFO
            {
                Row = 2,
                Column = 2,
                Width = 1,
                Height = 2,
                Type = new CARD_TYPE { eValue = CardType.LIGHTING }
            },
            new CARD_INFO
            {
                Row = 2,
                Column = 4,
                Width = 1,
                Height = 2,
                Type = new CARD_TYPE { eValue = CardType.SUPPORT }
            }
        ];

        /// <summary>
        /// Q810 shares this array with Q800, although the two models name different parameter files
        /// above.
        /// </summary>
        public static readonly CARD_INFO[] Q810_DEFAULT_CARD_LAYOUT_ORDER = Q800_SERIES_DEFAULT_CARD_LAYOUT_ORDER;

        /// <summary>
        /// Eight cards, the most of any layout here. AMBIENT_SOUND_CONTROL takes row 1, column 2,
        /// where earlier layouts put SPATIAL_SOUND, and SPATIAL_SOUND moves to row 2, column 2 with
        /// width 2. GAME_CHAT_BALANCE fills row 2, column 0, and CONTROL and SUPPORT sit side by
        /// side at columns 4 and 5 with width 1 and height 1 each.
        /// </summary>
        public static readonly CARD_INFO[] Q850_SERIES_DEFAULT_CARD_LAYOUT_ORDER =
        [
            new CARD_INFO
            {
                // Only this layout and the Q950 one use a GAME_CHAT_BALANCE card; the rest of this
                // top row is the usual EQ, FOOT_STEP, MICROPHONE.
                Row = 0,
                Column = 0,
                Width = 2,
                Height = 2,
                Type = new CARD_TYPE { eValue = CardType.EQ }
            },
            new CARD_INFO
            {
                Row = 0,
                Column = 2,
                Width = 1,
                Height = 2,
                Type = new CARD_TYPE { eValue = CardType.FOOT_STEP }
            },
            new CARD_INFO
            {
                Row = 0,
                Column = 4,
                Width = 2,
                Height = 2,
                Type = new CARD_TYPE { eValue = CardType.MICROPHONE }
            },
            new CARD_INFO
            {
                Row = 1,
                Column = 2,
                Width = 1,
                Height = 2,
                Type = new CARD_TYPE { eValue = CardType.AMBIENT_SOUND_CONTROL }
            },
            new CARD_INFO
            {
                Row = 2,
                Column = 0,
                Width = 1,
                Height = 2,
                Type = new CARD_TYPE { eValue = CardType.GAME_CHAT_BALANCE }
            },
            new CARD_INFO
            {
                Row = 2,
                Column = 2,
                Width = 2,
                Height = 2,
                Type = new CARD_TYPE { eValue = CardType.SPATIAL_SOUND }
            },
            new CARD_INFO
            {
                Row = 2,
                Column = 4,
                Width = 1,
                Height = 1,
                Type = new CARD_TYPE { eValue = CardType.CONTROL }
            },
            new CARD_INFO
            {
                Row = 2,
                Column = 5,
                Width = 1,
                Height = 1,
                Type = new CARD_TYPE { eValue = CardType.SUPPORT }
            }
        ];


        /// <summary>
        /// Matches the Q850 layout position for position; the one change is LIGHTING instead of
        /// GAME_CHAT_BALANCE at row 2, column 0.
        /// </summary>
        public static readonly CARD_INFO[] Q910_SERIES_DEFAULT_CARD_LAYOUT_ORDER =
        [
            new CARD_INFO
            {
                // Only the card at row 2, column 0 separates this array from the Q850 one, so an
                // edit meant for both must be made in both.
                Row = 0,
                Column = 0,
                Width = 2,
                Height = 2,
                Type = new CARD_TYPE { eValue = CardType.EQ }
            },
            new CARD_INFO
            {
                Row = 0,
                Column = 2,
                Width = 1,
                Height = 2,
                Type = new CARD_TYPE { eValue = CardType.FOOT_STEP }
            },
            new CARD_INFO
            {
                Row = 0,
                Column = 4,
                Width = 2,
                Height = 2,
                Type = new CARD_TYPE { eValue = CardType.MICROPHONE }
            },
            new CARD_INFO
            {
                Row = 1,
                Column = 2,
                Width = 1,
                Height = 2,
                Type = new CARD_TYPE { eValue = CardType.AMBIENT_SOUND_CONTROL }
            },
            new CARD_INFO
            {
                Row = 2,
                Column = 0,
                Width = 1,
                Height = 2,
                Type = new CARD_TYPE { eValue = CardType.LIGHTING }
            },
            new CARD_INFO
            {
                Row = 2,
                Column = 2,
                Width = 2,
                Height = 2,
                Type = new CARD_TYPE { eValue = CardType.SPATIAL_SOUND }
            },
            new CARD_INFO
            {
                Row = 2,
                Column = 4,
                Width = 1,
                Height = 1,
                Type = new CARD_TYPE { eValue = CardType.CONTROL }
            },
            new CARD_INFO
            {
                Row = 2,
                Column = 5,
                Width = 1,
                Height = 1,
                Type = new CARD_TYPE { eValue = CardType.SUPPORT }
            }
        ];



        /// <summary>
        /// Holds exactly the same eight cards as the Q850 layout, GAME_CHAT_BALANCE included, as an
        /// independent array rather than an alias.
        /// </summary>
        public static readonly CARD_INFO[] Q950_SERIES_DEFAULT_CARD_LAYOUT_ORDER =
        [
            new CARD_INFO
            {
                Row = 0,
                Column = 0,
                Width = 2,
                Height = 2,
                Type = new CARD_TYPE { eValue = CardType.EQ }
            },
            new CARD_INFO
            {
                Row = 0,
                Column = 2,
                Width = 1,
                Height = 2,
                Type = new CARD_TYPE { eValue = CardType.FOOT_STEP }
            },
            new CARD_INFO
            {
                Row = 0,
                Column = 4,
                Width = 2,
                Height = 2,
                Type = new CARD_TYPE { eValue = CardType.MICROPHONE }
            },
            new CARD_INFO
            {
                Row = 1,
                Column = 2,
                Width = 1,
                Height = 2,
                Type = new CARD_TYPE { eValue = CardType.AMBIENT_SOUND_CONTROL }
            },
            new CARD_INFO
            {
                Row = 2,
                Column = 0,
                Width = 1,
                Height = 2,
                Type = new CARD_TYPE { eValue = CardType.GAME_CHAT_BALANCE }
            },
            new CARD_INFO
            {
                Row = 2,
                Column = 2,
                Width = 2,
                Height = 2,
                Type = new CARD_TYPE { eValue = CardType.SPATIAL_SOUND }
            },
            new CARD_INFO
            {
                Row = 2,
                Column = 4,
                Width = 1,
                Height = 1,
                Type = new CARD_TYPE { eValue = CardType.CONTROL }
            },
            new CARD_INFO
            {
                Row = 2,
                Column = 5,
                Width = 1,
                Height = 1,
                Type = new CARD_TYPE { eValue = CardType.SUPPORT }
            }
        ];

        /// <summary>
        /// Seven cards: the Q910 layout without its CONTROL card, so SUPPORT at row 2, column 4
        /// takes width 1 and height 2 instead of sharing that area with CONTROL.
        /// </summary>
        public static readonly CARD_INFO[] QONE_SERIES_DEFAULT_CARD_LAYOUT_ORDER =
       [
           new CARD_INFO
            {
                Row = 0,
                Column = 0,
                Width = 2,
                Height = 2,
                Type = new CARD_TYPE { eValue = CardType.EQ }
            },
            new CARD_INFO
            {
                Row = 0,
                Column = 2,
                Width = 1,
                Height = 2,
                Type = new CARD_TYPE { eValue = CardType.FOOT_STEP }
            },
            new CARD_INFO
            {
                Row = 0,
                Column = 4,
                Width = 2,
                Height = 2,
                Type = new CARD_TYPE { eValue = CardType.MICROPHONE }
            },
            new CARD_INFO
            {
                Row = 1,
                Column = 2,
                Width = 1,
                Height = 2,
                Type = new CARD_TYPE { eValue = CardType.AMBIENT_SOUND_CONTROL }
            },
            new CARD_INFO
            {
                Row = 2,
                Column = 0,
                Width = 1,
                Height = 2,
                Type = new CARD_TYPE { eValue = CardType.LIGHTING }
            },
            new CARD_INFO
            {
                Row = 2,
                Column = 2,
                Width = 2,
                Height = 2,
                Type = new CARD_TYPE { eValue = CardType.SPATIAL_SOUND }
            },
            new CARD_INFO
            {
                Row = 2,
                Column = 4,
                Width = 1,
                Height = 2,
                Type = new CARD_TYPE { eValue = CardType.SUPPORT }
            }
        ];
        /// <summary>
        /// Seven cards: the Q350-style top two rows, then row 2 with AMBIENT_SOUND_CONTROL at
        /// column 0, SOURCE_SWITCH at column 2 and SUPPORT at column 4. SOURCE_SWITCH appears in no
        /// other layout in this class.
        /// </summary>
        public static readonly CARD_INFO[] QTWS_SERIES_DEFAULT_CARD_LAYOUT_ORDER =
        [
            new CARD_INFO
            {
                Row = 0,
                Column = 0,
                Width = 2,
                Height = 2,
                Type = new CARD_TYPE { eValue = CardType.EQ }
            },
            new CARD_INFO
            {
                Row = 0,
                Column = 2,
                Width = 1,
                Height = 2,
                Type = new CARD_TYPE { eValue = CardType.FOOT_STEP }
            },
            new CARD_INFO
            {
                Row = 0,
                Column = 4,
                Width = 2,
                Height = 2,
                Type = new CARD_TYPE { eValue = CardType.MICROPHONE }
            },
            new CARD_INFO
            {
                Row = 1,
                Column = 2,
                Width = 1,
                Height = 2,
                Type = new CARD_TYPE { eValue = CardType.SPATIAL_SOUND }
            },
            new CARD_INFO
            {
                Row = 2,
                Column = 0,
                Width = 1,
                Height = 2,
                Type = new CARD_TYPE { eValue = CardType.AMBIENT_SOUND_CONTROL }
            },
            new CARD_INFO
            {
                Row = 2,
                Column = 2,
                Width = 1,
                Height = 2,
                Type = new CARD_TYPE { eValue = CardType.SOURCE_SWITCH }
            },
            new CARD_INFO
            {
                Row = 2,
                Column = 4,
                Width = 1,
                Height = 2,
                Type = new CARD_TYPE { eValue = CardType.SUPPORT}
            }
        ];
        /// <summary>
        /// Four cards and no FOOT_STEP or plain EQ: MIC_EQ takes the 2x2 slot at row 0, column 0,
        /// MICROPHONE is at column 2, and LIGHTING and SUPPORT stack in column 4 at rows 0 and 1,
        /// each height 2.
        /// </summary>
        public static readonly CARD_INFO[] QSTREAM_DEFAULT_CARD_LAYOUT_ORDER =
       [
                new CARD_INFO
            {
                Row = 0,
                Column = 0,
                Width = 2,
                Height = 2,
                Type = new CARD_TYPE { eValue = CardType.MIC_EQ }
            },
            new CARD_INFO
            {
                Row = 0,
                Column = 2,
                Width = 2,
                Height = 2,
                Type = new CARD_TYPE { eValue = CardType.MICROPHONE }
            },
            new CARD_INFO
            {
                Row = 0,
                Column = 4,
                Width = 1,
                Height = 2,
                Type = new CARD_TYPE { eValue = CardType.LIGHTING }
            },
            new CARD_INFO
            {
                Row = 1,
                Column = 4,
                Width = 1,
                Height = 2,
                Type = new CARD_TYPE { eValue = CardType.SUPPORT }
            }
       ];

        /// <summary>
        /// Three cards: the stream layout without LIGHTING, so SUPPORT moves up to row 0, column 4.
        /// </summary>
        public static readonly CARD_INFO[] QSTREAM_TLAK_DEFAULT_CARD_LAYOUT_ORDER =
        [
          new CARD_INFO
            {
                Row = 0,
                Column = 0,
                Width = 2,
                Height = 2,
                Type = new CARD_TYPE { eValue = CardType.MIC_EQ }
            },
            new CARD_INFO
            {
                Row = 0,
                Column = 2,
                Width = 2,
                Height = 2,
                Type = new CARD_TYPE { eValue = CardType.MICROPHONE }
            },
            new CARD_INFO
            {
                Row = 0,
                Column = 4,
                Width = 1,
                Height = 2,
                Type = new CARD_TYPE { eValue = CardType.SUPPORT }
            }
        ];
        /// <summary>
        /// Points at the QSTREAM array itself, so the stream and studio layouts change together;
        /// QSTREAM must stay declared above this line.
        /// </summary>
        public static readonly CARD_INFO[] QSTREAM_STUDIO_DEFAULT_CARD_LAYOUT_ORDER = QSTREAM_DEFAULT_CARD_LAYOUT_ORDER;

        /// <summary>
        /// The array order here does not follow the row order: LIGHTING at row 1 is listed before
        /// SUPPORT at row 0, so code that walks the array by index meets the cards in a different
        /// sequence than reading the grid row by row.
        /// </summary>
        public static readonly CARD_INFO[] QSTREAM_WIRELESS_DEFAULT_CARD_LAYOUT_ORDER =
       [
            new CARD_INFO
            {
                // MICROPHONE takes the 2x2 slot at row 0, column 0 that other layouts give to an
                // EQ card, and MIC_EQ shrinks to width 1 at column 2, with LIGHTING under it at
                // row 1.
                Row = 0,
                Column = 0,
                Width = 2,
                Height = 2,
                Type = new CARD_TYPE { eValue = CardType.MICROPHONE }
            },
            new CARD_INFO
            {
                Row = 0,
                Column = 2,
                Width = 1,
                Height = 2,
                Type = new CARD_TYPE { eValue = CardType.MIC_EQ }
            },
            new CARD_INFO
            {
                Row = 1,
                Column = 2,
                Width = 1,
                Height = 2,
                Type = new CARD_TYPE { eValue = CardType.LIGHTING }
            },
            new CARD_INFO
            {
                Row = 0,
                Column = 4,
                Width = 1,
                Height = 2,
                Type = new CARD_TYPE { eValue = CardType.SUPPORT }
            }
        ];

        /// <summary>
        /// Four cards, all in row 0: OVERLAY_INDICATION at column 0 and CONTROL at column 2 with
        /// height 2, then LIGHTING and SUPPORT at columns 4 and 5 with width 1 and height 1. This
        /// is the only layout with no EQ or MICROPHONE card, and the only one using
        /// OVERLAY_INDICATION.
        /// </summary>
        public static readonly CARD_INFO[] BASE_STATION_DEFAULT_CARD_LAYOUT_ORDER =
       [
            new CARD_INFO
            {
                Row = 0,
                Column = 0,
                Width = 1,
                Height = 2,
                Type = new CARD_TYPE { eValue = CardType.OVERLAY_INDICATION }
            },
            new CARD_INFO
            {
                Row = 0,
                Column = 2,
                Width = 1,
                Height = 2,
                Type = new CARD_TYPE { eValue = CardType.CONTROL }
            },
            new CARD_INFO
            {
                Row = 0,
                Column = 4,
                Width = 1,
                Height = 1,
                Type = new CARD_TYPE { eValue = CardType.LIGHTING }
            },
            new CARD_INFO
            {
                Row = 0,
                Column = 5,
                Width = 1,
                Height = 1,
                Type = new CARD_TYPE { eValue = CardType.SUPPORT }
            }
       ];
    }

    /// <summary>
    /// Each GESTURE_CONTROL_ITEM array pairs a physical control (eControl) with the action it
    /// triggers (eAction), and within each array every control appears once. Arrays with identical
    /// contents (Q520 and Q650, Q850 and Q950) are still separate instances, so editing one leaves
    /// its twin unchanged. The two RADIAL_ITEMS fields list base-station features by provider type
    /// and feature ID.
    /// </summary>
    public static class GesturePreset
    {
        // Q360 SERIES DEFAULT GESTURE VALUES
        public static readonly GESTURE_CONTROL_ITEM[] Q360_SERIES_DEFAULT_GESTURE_VALUE =
       [
            new GESTURE_CONTROL_ITEM
            {
                // DIAL_1 is bound to game/chat balance and DIAL_2 to volume; the Q910 preset uses
                // this same assignment, while the Q520, Q650, Q850 and Q950 presets swap the two
                // dials.
                eControl = GestureControlType.DIAL_1,
                eAction = GestureActionType.DIAL_GAME_CHAT_BALANCE
            },
            new GESTURE_CONTROL_ITEM
            {
                eControl = GestureControlType.DIAL_2,
                eAction = GestureActionType.DIAL_VOLUME
            },
       ];

        // Q520 Series DEFAULT GESTURE VALUES
        public static readonly GESTURE_CONTROL_ITEM[] Q520_SERIES_DEFAULT_GESTURE_VALUE =
       [
            new GESTURE_CONTROL_ITEM
            {
                // The reverse of the Q360 preset: DIAL_1 drives volume and DIAL_2 drives game/chat
                // balance.
                eControl = GestureControlType.DIAL_1,
                eAction = GestureActionType.DIAL_VOLUME
            },
            new GESTURE_CONTROL_ITEM
            {
                eControl = GestureControlType.DIAL_2,
                eAction = GestureActionType.DIAL_GAME_CHAT_BALANCE
            },
       ];

        // Q650 SERIES DEFAULT GESTURE VALUES
        public static readonly GESTURE_CONTROL_ITEM[] Q650_SERIES_DEFAULT_GESTURE_VALUE =
      [
           new GESTURE_CONTROL_ITEM
            {
                // Same two pairs as the Q520 preset, in the same order, kept as a separate array.
                eControl = GestureControlType.DIAL_1,
                eAction = GestureActionType.DIAL_VOLUME
            },
            new GESTURE_CONTROL_ITEM
            {
                eControl = GestureControlType.DIAL_2,
                eAction = GestureActionType.DIAL_GAME_CHAT_BALANCE
            },
      ];
        /// <summary>
        /// Six entries: the volume and balance dials as in Q520, plus short and long presses for
        /// two buttons. BUTTON_LONG_PRESS is listed with GestureActionType.NONE, so this control
        /// has an explicit entry whose action is NONE rather than having no entry.
        /// </summary>
        public static readonly GESTURE_CONTROL_ITEM[] Q850_SERIES_DEFAULT_GESTURE_VALUE =
        [
            new GESTURE_CONTROL_ITEM
            {
                // The dial order here matches Q520 and Q650, not Q360 and Q910.
                eControl = GestureControlType.DIAL_1,
                eAction = GestureActionType.DIAL_VOLUME
            },
            new GESTURE_CONTROL_ITEM
            {
                eControl = GestureControlType.DIAL_2,
                eAction = GestureActionType.DIAL_GAME_CHAT_BALANCE
            },
            new GESTURE_CONTROL_ITEM
            {
                eControl = GestureControlType.BUTTON_SHORT_PRESS,
                eAction = GestureActionType.BUTTON_ANC_AA_OFF
            },
            new GESTURE_CONTROL_ITEM
            {
                eControl = GestureControlType.BUTTON_LONG_PRESS,
                eAction = GestureActionType.NONE
            },
            new GESTURE_CONTROL_ITEM
            {
                eControl = GestureControlType.BUTTON2_SHORT_PRESS,
                eAction = GestureActionType.BUTTON_SPATIAL_SOUND
            },
            new GESTURE_CONTROL_ITEM
            {
                eControl = GestureControlType.BUTTON2_LONG_PRESS,
                eAction = GestureActionType.BUTTON_RECENTER
            }
        ];
        /// <summary>
        /// Four entries with no BUTTON2 controls: the dials follow the Q360 assignment (DIAL_1
        /// balance, DIAL_2 volume), the short press maps to BUTTON_MICROPHONE and the long press to
        /// BUTTON_AMBIENT_LED.
        /// </summary>
        public static readonly GESTURE_CONTROL_ITEM[] Q910_SERIES_DEFAULT_GESTURE_VALUE =
       [
            new GESTURE_CONTROL_ITEM
            {
                // This DIAL_1 binding is the opposite of the Q850 and Q950 presets, although all
                // three models have button entries as well.
                eControl = GestureControlType.DIAL_1,
                eAction = GestureActionType.DIAL_GAME_CHAT_BALANCE
            },
            new GESTURE_CONTROL_ITEM
            {
                eControl = GestureControlType.DIAL_2,
                eAction = GestureActionType.DIAL_VOLUME
            },
            new GESTURE_CONTROL_ITEM
            {
                eControl = GestureControlType.BUTTON_SHORT_PRESS,
                eAction = GestureActionType.BUTTON_MICROPHONE
            },
            new GESTURE_CONTROL_ITEM
            {
                eControl = GestureControlType.BUTTON_LONG_PRESS,
                eAction = GestureActionType.BUTTON_AMBIENT_LED
            }
       ];

        /// <summary>
        /// Identical to the Q850 preset entry for entry, including the NONE action on
        /// BUTTON_LONG_PRESS and the BUTTON_RECENTER long press on the second button.
        /// </summary>
        public static readonly GESTURE_CONTROL_ITEM[] Q950_SERIES_DEFAULT_GESTURE_VALUE =
        [
            new GESTURE_CONTROL_ITEM
            {
                eControl = GestureControlType.DIAL_1,
                eAction = GestureActionType.DIAL_VOLUME
            },
            new GESTURE_CONTROL_ITEM
            {
                eControl = GestureControlType.DIAL_2,
                eAction = GestureActionType.DIAL_GAME_CHAT_BALANCE
            },
            new GESTURE_CONTROL_ITEM
            {
                eControl = GestureControlType.BUTTON_SHORT_PRESS,
                eAction = GestureActionType.BUTTON_ANC_AA_OFF
            },
            new GESTURE_CONTROL_ITEM
            {
                eControl = GestureControlType.BUTTON_LONG_PRESS,
                eAction = GestureActionType.NONE
            },
            new GESTURE_CONTROL_ITEM
            {
                eControl = GestureControlType.BUTTON2_SHORT_PRESS,
                eAction = GestureActionType.BUTTON_SPATIAL_SOUND
            },
            new GESTURE_CONTROL_ITEM
            {
                eControl = GestureControlType.BUTTON2_LONG_PRESS,
                eAction = GestureActionType.BUTTON_RECENTER
            }
        ];

        /// <summary>
        /// One shared RADIAL_ITEMS instance whose Features holds five entries, each built with
        /// target-typed new(), all under provider TYPE_Q950, in this order: render volume, render
        /// game/chat balance, render spatial switch, footstep switch and capture mic on/off.
        /// </summary>
        public static readonly RADIAL_ITEMS BASE_STATION_950_DEFAULT_GESTURE_RADIAL_ITEAMS = new()
        {
            Features =
            [
            new()
            {
                // Every entry pairs a provider type with a feature ID from
                // FeatureRoute.FRBSControlFeature; only the FeatureID changes between the five
                // entries of this list.
                ProviderType = FeatureRoute.FRBSControlFeature.BSControlProviderType.TYPE_Q950,
                FeatureID = FeatureRoute.FRBSControlFeature.BSControlFeature.RENDER_VOLUME,
            },
            new()
            {
                ProviderType = FeatureRoute.FRBSControlFeature.BSControlProviderType.TYPE_Q950,
                FeatureID = FeatureRoute.FRBSControlFeature.BSControlFeature.RENDER_GC_BALANCE,
            },
            new()
            {
                ProviderType = FeatureRoute.FRBSControlFeature.BSControlProviderType.TYPE_Q950,
                FeatureID = FeatureRoute.FRBSControlFeature.BSControlFeature.RENDER_SPATIAL_SWITCH
            },
            new()
            {
                ProviderType = FeatureRoute.FRBSControlFeature.BSControlProviderType.TYPE_Q950,
                FeatureID = FeatureRoute.FRBSControlFeature.BSControlFeature.FOOTSTEP_SWITCH,
            },
            new()
            {
                    ProviderType = FeatureRoute.FRBSControlFeature.BSControlProviderType.TYPE_Q950,
                    FeatureID = FeatureRoute.FRBSControlFeature.BSControlFeature.CAPTURE_MIC_ON_OFF
            },
            ]
        };

        /// <summary>
        /// Lists the same five features in the same order as the 950 list; the only difference is
        /// provider TYPE_Q950X on every entry, so matching indexes in the two lists name the same
        /// feature.
        /// </summary>
        public static readonly RADIAL_ITEMS BASE_STATION_950X_DEFAULT_GESTURE_RADIAL_ITEAMS = new()
        {
            Features =
            [
            new()
            {
                // Each entry here must carry TYPE_Q950X; an entry copied from the 950 list without
                // changing ProviderType would point at the other provider.
                ProviderType = FeatureRoute.FRBSControlFeature.BSControlProviderType.TYPE_Q950X,
                FeatureID = FeatureRoute.FRBSControlFeature.BSControlFeature.RENDER_VOLUME,
            },
            new()
            {
                ProviderType = FeatureRoute.FRBSControlFeature.BSControlProviderType.TYPE_Q950X,
                FeatureID = FeatureRoute.FRBSControlFeature.BSControlFeature.RENDER_GC_BALANCE,
            },
            new()
            {
                ProviderType = FeatureRoute.FRBSControlFeature.BSControlProviderType.TYPE_Q950X,
                FeatureID = FeatureRoute.FRBSControlFeature.BSControlFeature.RENDER_SPATIAL_SWITCH
            },
            new()
            {
                ProviderType = FeatureRoute.FRBSControlFeature.BSControlProviderType.TYPE_Q950X,
                FeatureID = FeatureRoute.FRBSControlFeature.BSControlFeature.FOOTSTEP_SWITCH,
            },
            new()
            {
                    ProviderType = FeatureRoute.FRBSControlFeature.BSControlProviderType.TYPE_Q950X,
                    FeatureID = FeatureRoute.FRBSControlFeature.BSControlFeature.CAPTURE_MIC_ON_OFF
            },
            ]
        };
    }
}
