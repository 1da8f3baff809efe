/*
 * Holds static lookup tables that turn a control feature or a provider type into menu text and
 * image file names, plus two value types that carry those strings to menus. Each FEATURE_INFO
 * constructor reads the private sorted maps once and stores plain strings, so a built value never
 * looks at the maps again. The constructors index the maps directly and throw KeyNotFoundException
 * on a missing key. GetProductNameIcon and GetProductIcon instead return an empty string when a
 * provider type is absent. MENU_INFO groups FEATURE_INFO values with a selected position.
 */
using System.Collections.Generic;
using FeatureRoute;

namespace QuantumControl.Extensions
{
    /// <summary>
    /// Holds only static state. The type initializer builds every map on first use of Resources,
    /// including the first FEATURE_INFO construction that reads them. No member writes to the maps
    /// after that.
    /// </summary>
    public class Resources
    {
        /// <summary>
        /// Value type, so assigning one or reading it out of a List copies every field, and
        /// changing a copy leaves the stored entry unchanged. Being nested, its constructors may
        /// read the enclosing class's private maps. default(FEATURE_INFO) runs no constructor, so
        /// every string is null and both enums are zero.
        /// </summary>
        public struct FEATURE_INFO
        {
            /// <summary>
            /// Key into all four icon maps. Which name map it is looked up in depends on the
            /// constructor used.
            /// </summary>
            public FRBSControlFeature.BSControlFeature Feature;
            /// <summary>
            /// Key into RADIAL_PRODUCT_NAME_ICON. Several provider types, including TYPE_MEDIA,
            /// TYPE_BASIC and TYPE_SYSTEM, share radial_actions.png, so the radial icon alone does
            /// not tell them apart.
            /// </summary>
            public FRBSControlFeature.BSControlProviderType ProviderType;
            /// <summary>
            /// Set from bIsLoop by the first constructor. The second constructor always sets it to
            /// false.
            /// </summary>
            public bool bMacroIsLoop;
            /// <summary>
            /// Stored exactly as passed and may be null. No constructor derives it from a map.
            /// </summary>
            public string CustomIcon;

            // Enhanced Hotkeys Title Name
            public string TitleName;

            /// Enhanced Hotkeys Display Name
            public string DisplayName;

            /// <summary>
            /// Only the first constructor can set this, and it defaults to null. The second
            /// constructor always leaves it null.
            /// </summary>
            public string ExtendedName;

            // Only shown in Sound control menu
            public string FeatureName;

            /// <summary>
            /// Red, gray and white variants come from three maps with the same 24 keys, so a
            /// feature found in one is found in all three. Some files are shared: both EQ switches
            /// use the eq images, and NONE uses empty.png for red and white but empty_gray.png for
            /// gray.
            /// </summary>
            public string FeatureRedIcon;
            public string FeatureGrayIcon;
            public string FeatureWhiteIcon;

            /// <summary>
            /// Chosen by ProviderType, not by Feature, so two entries with different features but
            /// the same type get the same radial icon.
            /// </summary>
            public string RadialProductIcon;
            /// <summary>
            /// Builds enhanced-hotkey entries. A null titleName or displayName falls back to
            /// ACTIONS_NAME_MAP or ACTIONS_DISPLAY_NAME_MAP, which hold only the ten media, basic
            /// and system features. Any other feature with a null name argument throws
            /// KeyNotFoundException. An empty string is not null and is kept as passed. Example:
            /// MEDIA_NEXT with both names null gives TitleName "MEDIA" and DisplayName "NEXT
            /// TRACK". BASIC_OPEN_URL gives "WEBSITE" and an empty DisplayName.
            /// </summary>
            public FEATURE_INFO(FRBSControlFeature.BSControlProviderType type, FRBSControlFeature.BSControlFeature feature,
                string? customIcon, string? titleName = null, string? displayName = null, string? extendedName = null, bool bIsLoop = false)
            {
                ProviderType = type;
                Feature = feature;
                bMacroIsLoop = bIsLoop;
                // customIcon is nullable and is stored unchanged, so readers of CustomIcon must
                // handle null.
                CustomIcon = customIcon;

                // The map lookup runs only when titleName is null, so a caller-supplied title
                // bypasses the map and its missing-key exception.
                TitleName = titleName ?? ACTIONS_NAME_MAP[feature];
                // BASIC_LAUNCH_APP, BASIC_OPEN_URL and BASIC_HOTKEY map to string.Empty. Without
                // an explicit displayName, those entries carry no display text, unlike the media
                // and system entries.
                DisplayName = displayName ?? ACTIONS_DISPLAY_NAME_MAP[feature];
                ExtendedName = extendedName;

                // Set to empty rather than looked up, because FEATURE_NAME_MAP has no media, basic
                // or system keys and a lookup would throw for exactly the features whose names
                // fall back above.
                FeatureName = string.Empty;
                // The icon lookups always run, even when both names are given. Feature must
                // therefore be one of the 24 icon-map keys, or construction throws.
                FeatureRedIcon = FEATURE_RED_ICON_MAP[feature];
                FeatureGrayIcon = FEATURE_GRAY_ICON_MAP[feature];
                FeatureWhiteIcon = FEATURE_WHITE_ICON_MAP[feature];

                // type must be one of the eleven RADIAL_PRODUCT_NAME_ICON keys, or
                // KeyNotFoundException is thrown.
                RadialProductIcon = RADIAL_PRODUCT_NAME_ICON[type];
            }

            /// <summary>
            /// Builds Sound control menu entries. FeatureName comes from FEATURE_NAME_MAP, which
            /// holds NONE, the audio features and MACRO_CONTROL (14 keys) but no media, basic or
            /// system feature, so passing one of those throws. Title, display and extended names
            /// stay null, whereas the first constructor leaves FeatureName empty rather than null.
            /// Example: RENDER_GC_BALANCE gives FeatureName "GAME &amp; CHAT BALANCE", red icon
            /// game_red.png and gray icon game_gray.png.
            /// </summary>
            public FEATURE_INFO(FRBSControlFeature.BSControlProviderType type, FRBSControlFeature.BSControlFeature feature)
            {
                ProviderType = type;
                Feature = feature;
                // The loop flag has no parameter here, so sound-menu entries are never marked as
                // looping.
                bMacroIsLoop = false;
                CustomIcon = null;
                // These three stay null rather than being looked up, so code reading TitleName or
                // DisplayName must handle null for sound-menu entries.
                TitleName = null;
                DisplayName = null;
                ExtendedName = null;

                // NONE maps to "EMPTY", and its icons are the empty images, so an unassigned slot
                // still gets a visible name and picture.
                FeatureName = FEATURE_NAME_MAP[feature];
                FeatureRedIcon = FEATURE_RED_ICON_MAP[feature];
                FeatureGrayIcon = FEATURE_GRAY_ICON_MAP[feature];
                FeatureWhiteIcon = FEATURE_WHITE_ICON_MAP[feature];

                // Same radial lookup as in the first constructor, valid for the same eleven
                // provider types.
                RadialProductIcon = RADIAL_PRODUCT_NAME_ICON[type];
            }
        }

        /// <summary>
        /// A struct holding a List reference. Copying a MENU_INFO copies only that reference, so
        /// the copies share one Features list while each keeps its own SelectedIndex.
        /// </summary>
        public struct MENU_INFO
        {
            /// <summary>
            /// default(MENU_INFO), for example a fresh array element, skips the parameterless
            /// constructor and leaves this null. Only an explicit new MENU_INFO() creates the list.
            /// </summary>
            public List<FEATURE_INFO> Features;
            /// <summary>
            /// Starts at 0 while Features is still empty, so indexing Features with it needs a
            /// Count check first. Nothing in this struct keeps it in range as entries are added or
            /// removed.
            /// </summary>
            public int SelectedIndex;
            /// <summary>
            /// An explicit parameterless struct constructor runs on new MENU_INFO(). It does not
            /// run on default or on array allocation, which is why Features can be null.
            /// </summary>
            public MENU_INFO()
            {
                this.Features = new List<FEATURE_INFO>();
                this.SelectedIndex = 0;
            }
        }

        // Sound Control Feature Menu Information
        private static readonly SortedList<FRBSControlFeature.BSControlFeature, string> FEATURE_NAME_MAP = new SortedList<FRBSControlFeature.BSControlFeature, string>
        {
            {
                FRBSControlFeature.BSControlFeature.NONE,
                "EMPTY"
            },
            {
                FRBSControlFeature.BSControlFeature.RENDER_VOLUME,
                "VOLUME"
            },
            {
                FRBSControlFeature.BSControlFeature.RENDER_SPATIAL_SWITCH,
                "SPATIAL SOUND"
            },
            {
                FRBSControlFeature.BSControlFeature.RENDER_GC_BALANCE,
                "GAME & CHAT BALANCE"
            },
            {
                FRBSControlFeature.BSControlFeature.RENDER_EQ_SWITCH,
                "EQUALIZER"
            },
            {
                FRBSControlFeature.BSControlFeature.CAPTURE_MIC_GAIN,
                "MIC GAIN"
            },
            {
                FRBSControlFeature.BSControlFeature.CAPTURE_MIC_ON_OFF,
                "MIC ON/OFF"
            },
            {
                FRBSControlFeature.BSControlFeature.CAPTURE_EQ_SWITCH,
                "MIC EQ"
            },
            {
                FRBSControlFeature.BSControlFeature.AMBIENT_SOUND_SWITCH,
                "ANC/AA/Off"
            },
            {
                FRBSControlFeature.BSControlFeature.SIDETONE_CONTROL,
                "SIDETONE"
            },
            {
                FRBSControlFeature.BSControlFeature.AUDIO_VOICE_MONITOR,
                "AUDIO/VOICE MONITOR"
            },
            {
                FRBSControlFeature.BSControlFeature.POLAR_PATTERN,
                "POLAR PATTERN"
            },
            {
                FRBSControlFeature.BSControlFeature.FOOTSTEP_SWITCH,
                "FOOTSTEP BOOSTER"
            },
            {
                FRBSControlFeature.BSControlFeature.MACRO_CONTROL,
                "MACRO CONTROL"
            },
        };

        // ENHANCED HOTKEYS List
        private static readonly SortedList<FRBSControlFeature.BSControlFeature, string> ACTIONS_NAME_MAP = new SortedList<FRBSControlFeature.BSControlFeature, string>
        {
            {
                FRBSControlFeature.BSControlFeature.MEDIA_PLAY_PAUSE,
                "MEDIA"
            },

            {
                FRBSControlFeature.BSControlFeature.MEDIA_PREVIOUS,
                "MEDIA"
            },

            {
                FRBSControlFeature.BSControlFeature.MEDIA_NEXT,
                "MEDIA"
            },

            {
                FRBSControlFeature.BSControlFeature.BASIC_LAUNCH_APP,
                "APPLICATION"
            },

            {
                FRBSControlFeature.BSControlFeature.BASIC_OPEN_URL,
                "WEBSITE"
            },
            {
                FRBSControlFeature.BSControlFeature.BASIC_HOTKEY,
                "HOTKEY"
            },

            {
                FRBSControlFeature.BSControlFeature.SYSTEM_MOUSE_SCROLL,
                "SYSTEM"
            },

            {
                FRBSControlFeature.BSControlFeature.SYSTEM_SCREENSHOT,
                "SYSTEM"
            },

            {
                FRBSControlFeature.BSControlFeature.SYSTEM_XBOX_GAMEBAR,
                "SYSTEM"
            },

            {
                FRBSControlFeature.BSControlFeature.SYSTEM_SEARCH,
                "SYSTEM"
            }
        };

        // DisplayName in ENHANCED HOTKEYS
        private static readonly SortedList<FRBSControlFeature.BSControlFeature, string> ACTIONS_DISPLAY_NAME_MAP = new SortedList<FRBSControlFeature.BSControlFeature, string>
        {
            {
                FRBSControlFeature.BSControlFeature.MEDIA_PLAY_PAUSE,
                "PLAY/PAUSE"
            },

            {
                FRBSControlFeature.BSControlFeature.MEDIA_PREVIOUS,
                "PREVIOUS TRACK"
            },

            {
                FRBSControlFeature.BSControlFeature.MEDIA_NEXT,
                "NEXT TRACK"
            },

            {
                FRBSControlFeature.BSControlFeature.BASIC_LAUNCH_APP,
                string.Empty
            },

            {
                FRBSControlFeature.BSControlFeature.BASIC_OPEN_URL,
                string.Empty
            },
            {
                FRBSControlFeature.BSControlFeature.BASIC_HOTKEY,
                string.Empty
            },

            {
                FRBSControlFeature.BSControlFeature.SYSTEM_SCREENSHOT,
                "SCREEN CAPTURE"
            },

            {
                FRBSControlFeature.BSControlFeature.SYSTEM_MOUSE_SCROLL,
                "MOUSE SCROLL"
            },

            {
                FRBSControlFeature.BSControlFeature.SYSTEM_XBOX_GAMEBAR,
                "XBOX GAME BAR"
            },

            {
                FRBSControlFeature.BSControlFeature.SYSTEM_SEARCH,
                "SEARCH"
            }
        };

        // Feature icon (Red)
        private static readonly SortedList<FRBSControlFeature.BSControlFeature, string> FEATURE_RED_ICON_MAP = new SortedList<FRBSControlFeature.BSControlFeature, string>
        {
            {
                FRBSControlFeature.BSControlFeature.NONE,
                "empty.png"
            },
            {
                FRBSControlFeature.BSControlFeature.RENDER_VOLUME,
                "volume_red.png"
            },
            {
                FRBSControlFeature.BSControlFeature.RENDER_SPATIAL_SWITCH,
                "spatial_sound_red.png"
            },
            {
                FRBSControlFeature.BSControlFeature.RENDER_GC_BALANCE,
                "game_red.png"
            },
            {
                FRBSControlFeature.BSControlFeature.RENDER_EQ_SWITCH,
                "eq_red.png"
            },
            {
                FRBSControlFeature.BSControlFeature.CAPTURE_MIC_GAIN,
                "gain_red.png"
            },
            {
                FRBSControlFeature.BSControlFeature.CAPTURE_MIC_ON_OFF,
                "mic_red.png"
            },
            {
                FRBSControlFeature.BSControlFeature.CAPTURE_EQ_SWITCH,
                "eq_red.png"
            },
            {
                FRBSControlFeature.BSControlFeature.AMBIENT_SOUND_SWITCH,
                "sound_ambient_red.png"
            },
            {
                FRBSControlFeature.BSControlFeature.SIDETONE_CONTROL,
                "sidetone_red.png"
            },
            {
                FRBSControlFeature.BSControlFeature.AUDIO_VOICE_MONITOR,
                "audio_red.png"
            },
            {
                FRBSControlFeature.BSControlFeature.POLAR_PATTERN,
                "polar_red.png"
            },
            {
                FRBSControlFeature.BSControlFeature.FOOTSTEP_SWITCH,
                "footstep_booster_red.png"
            },
            {
                FRBSControlFeature.BSControlFeature.MACRO_CONTROL,
                "macro_red.png"
            },
            {
                FRBSControlFeature.BSControlFeature.MEDIA_PLAY_PAUSE,
                "play_pause_red.png"
            },
            {
                FRBSControlFeature.BSControlFeature.MEDIA_PREVIOUS,
                "previous_red.png"
            },
            {
                FRBSControlFeature.BSControlFeature.MEDIA_NEXT,
                "next_red.png"
            },
            {
                FRBSControlFeature.BSControlFeature.BASIC_LAUNCH_APP,
                "app_red.png"
            },
            {
                FRBSControlFeature.BSControlFeature.BASIC_OPEN_URL,
                "website_red.png"
            },
            {
                FRBSControlFeature.BSControlFeature.BASIC_HOTKEY,
                "hotkey_red.png"
            },
            {
                FRBSControlFeature.BSControlFeature.SYSTEM_MOUSE_SCROLL,
                "mouse_scroll_red.png"
            },
            {
                FRBSControlFeature.BSControlFeature.SYSTEM_SCREENSHOT,
                "screen_capture_red.png"
            },
            {
                FRBSControlFeature.BSControlFeature.SYSTEM_XBOX_GAMEBAR,
                "xbox_game_bar_red.png"
            },
            {
                FRBSControlFeature.BSControlFeature.SYSTEM_SEARCH,
                "search_red.png"
            }
        };

        // Feature icon (Gray)
        private static readonly SortedList<FRBSControlFeature.BSControlFeature, string> FEATURE_GRAY_ICON_MAP = new SortedList<FRBSControlFeature.BSControlFeature, string>
        {
            {
                FRBSControlFeature.BSControlFeature.NONE,
                "empty_gray.png"
            },
            {
                FRBSControlFeature.BSControlFeature.RENDER_VOLUME,
                "volume_gray.png"
            },
            {
                FRBSControlFeature.BSControlFeature.RENDER_SPATIAL_SWITCH,
                "spatial_sound_gray.png"
            },
            {
                FRBSControlFeature.BSControlFeature.RENDER_GC_BALANCE,
                "game_gray.png"
            },
            {
                FRBSControlFeature.BSControlFeature.RENDER_EQ_SWITCH,
                "eq_gray.png"
            },
            {
                FRBSControlFeature.BSControlFeature.CAPTURE_MIC_GAIN,
                "gain_gray.png"
            },
            {
                FRBSControlFeature.BSControlFeature.CAPTURE_MIC_ON_OFF,
                "mic_gray.png"
            },
            {
                FRBSControlFeature.BSControlFeature.CAPTURE_EQ_SWITCH,
                "eq_gray.png"
            },
            {
                FRBSControlFeature.BSControlFeature.AMBIENT_SOUND_SWITCH,
                "sound_ambient_gray.png"
            },
            {
                FRBSControlFeature.BSControlFeature.SIDETONE_CONTROL,
                "sidetone_gray.png"
            },
            {
                FRBSControlFeature.BSControlFeature.AUDIO_VOICE_MONITOR,
                "audio_gray.png"
            },
            {
                FRBSControlFeature.BSControlFeature.POLAR_PATTERN,
                "polar_gray.png"
            },
            {
                FRBSControlFeature.BSControlFeature.FOOTSTEP_SWITCH,
                "footstep_booster_gray.png"
            },
            {
                FRBSControlFeature.BSControlFeature.MACRO_CONTROL,
                "macro_gray.png"
            },
            {
                FRBSControlFeature.BSControlFeature.MEDIA_PLAY_PAUSE,
                "play_pause_gray.png"
            },
            {
                FRBSControlFeature.BSControlFeature.MEDIA_PREVIOUS,
                "previous_gray.png"
            },
            {
                FRBSControlFeature.BSControlFeature.MEDIA_NEXT,
                "next_gray.png"
            },
            {
                FRBSControlFeature.BSControlFeature.BASIC_LAUNCH_APP,
                "app_gray.png"
            },
            {
                FRBSControlFeature.BSControlFeature.BASIC_OPEN_URL,
                "website_gray.png"
            },
            {
                FRBSControlFeature.BSControlFeature.BASIC_HOTKEY,
                "hotkey_gray.png"
            },
            {
                FRBSControlFeature.BSControlFeature.SYSTEM_MOUSE_SCROLL,
                "mouse_scroll_gray.png"
            },
            {
                FRBSControlFeature.BSControlFeature.SYSTEM_SCREENSHOT,
                "screen_capture_gray.png"
            },
            {
                FRBSControlFeature.BSControlFeature.SYSTEM_XBOX_GAMEBAR,
                "xbox_game_bar_gray.png"
            },
            {
                FRBSControlFeature.BSControlFeature.SYSTEM_SEARCH,
                "search_gray.png"
            }
        };

        // Feature icon (White)
        private static readonly SortedList<FRBSControlFeature.BSControlFeature, string> FEATURE_WHITE_ICON_MAP = new SortedList<FRBSControlFeature.BSControlFeature, string>
        {
            {
                FRBSControlFeature.BSControlFeature.NONE,
                "empty.png"
            },
            {
                FRBSControlFeature.BSControlFeature.RENDER_VOLUME,
                "volume_white.png"
            },
            {
                FRBSControlFeature.BSControlFeature.RENDER_SPATIAL_SWITCH,
                "spatial_sound_white.png"
            },
            {
                FRBSControlFeature.BSControlFeature.RENDER_GC_BALANCE,
                "game_white.png"
            },
            {
                FRBSControlFeature.BSControlFeature.RENDER_EQ_SWITCH,
                "eq_white.png"
            },
            {
                FRBSControlFeature.BSControlFeature.CAPTURE_MIC_GAIN,
                "gain_white.png"
            },
            {
                FRBSControlFeature.BSControlFeature.CAPTURE_MIC_ON_OFF,
                "mic_white.png"
            },
            {
                FRBSControlFeature.BSControlFeature.CAPTURE_EQ_SWITCH,
                "eq_white.png"
            },
            {
                FRBSControlFeature.BSControlFeature.AMBIENT_SOUND_SWITCH,
                "sound_ambient_white.png"
            },
            {
                FRBSControlFeature.BSControlFeature.SIDETONE_CONTROL,
                "sidetone_white.png"
            },
            {
                FRBSControlFeature.BSControlFeature.AUDIO_VOICE_MONITOR,
                "audio_white.png"
            },
            {
                FRBSControlFeature.BSControlFeature.POLAR_PATTERN,
                "polar_white.png"
            },
            {
                FRBSControlFeature.BSControlFeature.FOOTSTEP_SWITCH,
                "footstep_booster_white.png"
            },
            {
                FRBSControlFeature.BSControlFeature.MACRO_CONTROL,
                "macro_white.png"
            },
            {
                FRBSControlFeature.BSControlFeature.MEDIA_PLAY_PAUSE,
                "play_pause_white.png"
            },
            {
                FRBSControlFeature.BSControlFeature.MEDIA_PREVIOUS,
                "previous_white.png"
            },
            {
                FRBSControlFeature.BSControlFeature.MEDIA_NEXT,
                "next_white.png"
            },
            {
                FRBSControlFeature.BSControlFeature.BASIC_LAUNCH_APP,
                "app_white.png"
            },
            {
                FRBSControlFeature.BSControlFeature.BASIC_OPEN_URL,
                "website_white.png"
            },
            {
                FRBSControlFeature.BSControlFeature.BASIC_HOTKEY,
                "hotkey_white.png"
            },
            {
                FRBSControlFeature.BSControlFeature.SYSTEM_MOUSE_SCROLL,
                "mouse_scroll_white.png"
            },
            {
                FRBSControlFeature.BSControlFeature.SYSTEM_SCREENSHOT,
                "screen_capture_white.png"
            },
            {
                FRBSControlFeature.BSControlFeature.SYSTEM_XBOX_GAMEBAR,
                "xbox_game_bar_white.png"
            },
            {
                FRBSControlFeature.BSControlFeature.SYSTEM_SEARCH,
                "search_white.png"
            }
        };

        // Radial Product Icon
        private static readonly SortedList<FRBSControlFeature.BSControlProviderType, string> RADIAL_PRODUCT_NAME_ICON = new SortedList<FRBSControlFeature.BSControlProviderType, string>
        {
            {
                FRBSControlFeature.BSControlProviderType.TYPE_EMPTY,
                "radial_empty.png"
            },
            {
                FRBSControlFeature.BSControlProviderType.TYPE_Q950,
                "radial_950.png"
            },
            {
                FRBSControlFeature.BSControlProviderType.TYPE_Q950X,
                "radial_950x.png"
            },
            {
                FRBSControlFeature.BSControlProviderType.TYPE_QSTREAM,
                "radial_stream.png"
            },
            {
                FRBSControlFeature.BSControlProviderType.TYPE_QSTREAM_TALK,
                "radial_talk.png"
            },
            {
                FRBSControlFeature.BSControlProviderType.TYPE_QSTREAM_STUDIO,
                "radial_studio.png"
            },
            {
                FRBSControlFeature.BSControlProviderType.TYPE_MACRO,
                "radial_macro.png"
            },
            {
                FRBSControlFeature.BSControlProviderType.TYPE_MEDIA,
                "radial_actions.png"
            },
            {
                FRBSControlFeature.BSControlProviderType.TYPE_BASIC,
                "radial_actions.png"
            },
            {
                FRBSControlFeature.BSControlProviderType.TYPE_SYSTEM,
                "radial_actions.png"
            },
            {
                FRBSControlFeature.BSControlProviderType.TYPE_OBS,
                "radial_actions.png"
            },
        };

        // Product Icon
        private static readonly SortedList<FRBSControlFeature.BSControlProviderType, string> PRODUCT_NAME_ICON = new SortedList<FRBSControlFeature.BSControlProviderType, string>
        {
            {
                FRBSControlFeature.BSControlProviderType.TYPE_Q950,
                "product_950.png"
            },
            {
                FRBSControlFeature.BSControlProviderType.TYPE_Q950X,
                "product_950x.png"
            },
            {
                FRBSControlFeature.BSControlProviderType.TYPE_QSTREAM,
                "product_stream.png"
            },
            {
                FRBSControlFeature.BSControlProviderType.TYPE_QSTREAM_TALK,
                "product_talk.png"
            },
            {
                FRBSControlFeature.BSControlProviderType.TYPE_QSTREAM_STUDIO,
                "product_studio.png"
            },
        };

        // Available Product Colors
        private static readonly SortedList<FRBSControlFeature.BSControlProviderType, SortedList<int, string>> PRODUCT_ICON = new SortedList<FRBSControlFeature.BSControlProviderType, SortedList<int, string>>()
        {
            {
                FRBSControlFeature.BSControlProviderType.TYPE_Q950,
                new SortedList<int, string>()
                {
                    { 0, "950.png" },
                    { 1, "950_1.png" },
                }
            },
            {
                FRBSControlFeature.BSControlProviderType.TYPE_Q950X,
                new SortedList<int, string>()
                {
                    { 0, "950x.png" },
                    { 1, "950x_1.png" },
                }

            },
            {
                FRBSControlFeature.BSControlProviderType.TYPE_QSTREAM,
                new SortedList<int, string>()
                {
                    { 0, "stream.png" },
                }

            },
            {
                FRBSControlFeature.BSControlProviderType.TYPE_QSTREAM_TALK,
                new SortedList<int, string>()
                {
                    { 0, "stream_talk.png" },
                }

            },
            {
                FRBSControlFeature.BSControlProviderType.TYPE_QSTREAM_STUDIO,
                new SortedList<int, string>()
                {
                    { 0, "stream_studio.png" },
                }
            }
        };

        // Resources
        public static string GetProductNameIcon(FRBSControlFeature.BSControlProviderType type)
        {
            // PRODUCT_NAME_ICON holds five provider types. TYPE_EMPTY, TYPE_MACRO, TYPE_MEDIA,
            // TYPE_BASIC, TYPE_SYSTEM and the remaining type are absent, and they get an empty
            // string instead of an exception.
            if (!PRODUCT_NAME_ICON.ContainsKey(type))
                return string.Empty;
            // Reached only when the key is present, so this indexer cannot throw.
            return PRODUCT_NAME_ICON[type];
        }

        /// <summary>
        /// Two-level lookup: type selects a SortedList from color ID to file name, then colorID
        /// picks the file. Example: for a type whose inner list has keys 0 and 1, colorID 1 returns
        /// the key-1 file, while colorID 5 or -1 returns the key-0 file.
        /// </summary>
        public static string GetProductIcon(FRBSControlFeature.BSControlProviderType type, int colorID)
        {
            // An unknown provider type returns an empty string, the same result GetProductNameIcon
            // gives for an absent type.
            if (!PRODUCT_ICON.TryGetValue(type, out SortedList<int, string>? list))
                return string.Empty;
            // A colorID missing from the list is not treated as an error. The code falls back to
            // the list's first entry instead.
            if (!list.TryGetValue(colorID, out string? icon))
            {
                // Always display the first image
                if (list.Count <= 0)
                    return string.Empty;
                // SortedList keeps keys in ascending order, so Values[0] is the entry with the
                // smallest color ID, which is 0 in every list here. It is not the first-inserted
                // entry.
                return list.Values[0];
            }
            // Exact match for the requested colorID.
            return icon;
        }
    }
}
