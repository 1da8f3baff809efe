/*
 * Supplies the built-in preset catalogue and the matching rules used on preset lists. A fixed
 * table of motion configs, split by MotionPluginType into COLOR and RHYTHM entries, is filtered by
 * GetPresetMotionConfigs to give each built-in preset its MotionList, so the table must be built
 * before DEFAULT_PRESETS. GetPresetIdentity keys a preset by its ID, or by its Name when the ID is
 * blank. The ID lookup and GetVisiblePresets both use that key. Where several presets share a key
 * or a name, the lookups keep the one with the latest CreatedTime, then the latest UpdateTime.
 */
using QECommon.Nanoleaf;
using System;
using System.Collections.Generic;
using System.Linq;

namespace QECommon.Feature
{
    public static class NanoleafPresetHelper
    {
        /// <summary>
        /// Fixed IDs of the six built-in SCENE presets, each used by exactly one entry of
        /// DEFAULT_PRESETS, with the Desktop one also exposed as DEFAULT_PRESET_SCENE_ID. Identity
        /// lookups compare these strings exactly, so after changing one, a preset still carrying
        /// the old ID no longer matches the built-in row.
        /// </summary>
        private const string DEFAULT_SCENE_PRESET_DESKTOP_ID = @"4679A753-128C-48B3-AD9C-D1B4C5044C6D";
        private const string DEFAULT_SCENE_PRESET_CYBER_ID = @"AA4B00D9-3855-474E-89F6-70C568B1C477";
        private const string DEFAULT_SCENE_PRESET_NEON_ID = @"29CE49BA-DA09-46AB-A318-286F6AD7BE94";
        private const string DEFAULT_SCENE_PRESET_ENERGY_ID = @"6EC60961-775A-4D08-802B-12A41B741DEE";
        private const string DEFAULT_SCENE_PRESET_FIRE_ID = @"5C15B546-6059-4044-A896-3EDE9023C163";
        private const string DEFAULT_SCENE_PRESET_WAVE_ID = @"9BEA46DA-3F9B-48C8-AE4D-B2229ECF7135";

        /// <summary>
        /// Fixed IDs of the six built-in AUDIO_REACTIVE presets. They differ from the scene IDs, so
        /// GetPresetIdentity never merges a scene preset with an audio-reactive one, not even the
        /// two presets both named Desktop.
        /// </summary>
        private const string DEFAULT_AUDIO_REACTIVE_PRESET_DESKTOP_ID = @"8B5D388A-7CE5-4867-B41A-79C2B54CFDFD";
        private const string DEFAULT_AUDIO_REACTIVE_PRESET_SHOGOUKI_ID = @"DC843714-1CA4-47E3-AEF2-ECA624A6C539";
        private const string DEFAULT_AUDIO_REACTIVE_PRESET_POP_ID = @"E95416D9-F9FE-4722-9D86-57FF3FD94FBD";
        private const string DEFAULT_AUDIO_REACTIVE_PRESET_ORANGE_ID = @"3A05551F-B962-453B-97CB-5E436787CB1E";
        private const string DEFAULT_AUDIO_REACTIVE_PRESET_FLARE_ID = @"116B8325-A605-4FA6-9ABC-BA07CD4EC2BF";
        private const string DEFAULT_AUDIO_REACTIVE_PRESET_OCEAN_ID = @"C7D8D001-C01A-4528-88D8-BB179CFA9986";

        /// <summary>
        /// Display names of the built-in presets. Desktop is used twice, by the scene and the
        /// audio-reactive Desktop presets, so a name lookup over DEFAULT_PRESETS for Desktop
        /// matches two rows.
        /// </summary>
        private const string DEFAULT_PRESET_DESKTOP_NAME = @"Desktop";
        private const string DEFAULT_PRESET_CYBER_NAME = @"Cyber";
        private const string DEFAULT_PRESET_NEON_NAME = @"Neon";
        private const string DEFAULT_PRESET_ENERGY_NAME = @"Energy";
        private const string DEFAULT_PRESET_FIRE_NAME = @"Fire";
        private const string DEFAULT_PRESET_WAVE_NAME = @"Wave";
        private const string DEFAULT_PRESET_SHOGOUKI_NAME = @"Shogouki";
        private const string DEFAULT_PRESET_POP_NAME = @"Pop";
        private const string DEFAULT_PRESET_ORANGE_NAME = @"Orange";
        private const string DEFAULT_PRESET_FLARE_NAME = @"Flare";
        private const string DEFAULT_PRESET_OCEAN_NAME = @"Ocean";

        /// <summary>
        /// Public defaults point at the Desktop entries. Being const, their values are copied into
        /// calling assemblies at compile time, so a change here only reaches those callers once
        /// they are rebuilt.
        /// </summary>
        public const string DEFAULT_PRESET_NAME = DEFAULT_PRESET_DESKTOP_NAME;
        public const string DEFAULT_PRESET_SCENE_ID = DEFAULT_SCENE_PRESET_DESKTOP_ID;
        public const string DEFAULT_PRESET_AUDIO_REACTIVE_ID = DEFAULT_AUDIO_REACTIVE_PRESET_DESKTOP_ID;

        /// <summary>
        /// Per-mode defaults returned by GetDefaultMotionType. Each equals the CurrentMotionType of
        /// the matching Desktop preset: RANDOM for the scene one, PULSE_POP_BEATS for the
        /// audio-reactive one.
        /// </summary>
        public const MotionType DEFAULT_SCENE_MOTION_TYPE = MotionType.RANDOM;
        public const MotionType DEFAULT_AUDIO_REACTIVE_MOTION_TYPE = MotionType.PULSE_POP_BEATS;
        /// <summary>
        /// Master table with six COLOR entries and eight RHYTHM entries, each MotionType appearing
        /// once, so GetFirstPresetMotionConfig finds at most one match per pair. Static field
        /// initializers run in textual order, and DEFAULT_PRESETS reads this table through
        /// GetPresetMotionConfigs. This field must therefore stay declared above DEFAULT_PRESETS,
        /// or the filter would be handed a null table while the presets are being built.
        /// </summary>
        public static readonly NANOLEAF_MOTION_CONFIG[] DEFAULT_MOTION_CONFIG = new NANOLEAF_MOTION_CONFIG[]
        {
            new NANOLEAF_MOTION_CONFIG
            {
                // Parameter values are stored as strings, for example LOOP as "true" and
                // TRANS_TIME as "2.4", not as booleans or numbers.
                MotionType = MotionType.FADE,
                MotionPluginType = MotionPluginType.COLOR,
                MotionParameters = new LIGHTING_SCENE_MOTION_PARAMETER[]
                {
                    new LIGHTING_SCENE_MOTION_PARAMETER
                    {
                        Type = MotionParameterType.LOOP,
                        Value = "true"
                    },
                    new LIGHTING_SCENE_MOTION_PARAMETER
                    {
                        Type = MotionParameterType.TRANS_TIME,
                        Value = "2.4"
                    },
                    new LIGHTING_SCENE_MOTION_PARAMETER
                    {
                        Type = MotionParameterType.DELAY_TIME,
                        Value = "0"
                    }
                }
            },
            new NANOLEAF_MOTION_CONFIG
            {
                MotionType = MotionType.FLOW,
                MotionPluginType = MotionPluginType.COLOR,
                MotionParameters = new LIGHTING_SCENE_MOTION_PARAMETER[]
                {
                    new LIGHTING_SCENE_MOTION_PARAMETER
                    {
                        Type = MotionParameterType.LOOP,
                        Value = "true"
                    },
                    new LIGHTING_SCENE_MOTION_PARAMETER
                    {
                        Type = MotionParameterType.TRANS_TIME,
                        Value = "2.4"
                    },
                    new LIGHTING_SCENE_MOTION_PARAMETER
                    {
                        Type = MotionParameterType.DELAY_TIME,
                        Value = "0"
                    },
                    new LIGHTING_SCENE_MOTION_PARAMETER
                    {
                        Type = MotionParameterType.LIN_DIRECTION,
                        Value = "right"
                    }
                }
            },
            new NANOLEAF_MOTION_CONFIG
            {
                MotionType = MotionType.WHEEL,
                MotionPluginType = MotionPluginType.COLOR,
                MotionParameters = new LIGHTING_SCENE_MOTION_PARAMETER[]
                {
                    new LIGHTING_SCENE_MOTION_PARAMETER
                    {
                        // WHEEL has N_COLORS_PER_FRAME in place of DELAY_TIME and, like FLOW, sets
                        // LIN_DIRECTION.
                        Type = MotionParameterType.LOOP,
                        Value = "true"
                    },
                    new LIGHTING_SCENE_MOTION_PARAMETER
                    {
                        Type = MotionParameterType.TRANS_TIME,
                        Value = "2.4"
                    },
                    new LIGHTING_SCENE_MOTION_PARAMETER
                    {
                        Type = MotionParameterType.N_COLORS_PER_FRAME,
                        Value = "10"
                    },
                    new LIGHTING_SCENE_MOTION_PARAMETER
                    {
                        Type = MotionParameterType.LIN_DIRECTION,
                        Value = "right"
                    }
                }
            },
            new NANOLEAF_MOTION_CONFIG
            {
                MotionType = MotionType.BRUST,
                MotionPluginType = MotionPluginType.COLOR,
                MotionParameters = new LIGHTING_SCENE_MOTION_PARAMETER[]
                {
                    new LIGHTING_SCENE_MOTION_PARAMETER
                    {
                        // BRUST has the shortest TRANS_TIME in the COLOR group, 1.0, against 2.4
                        // or 2.0 for the others.
                        Type = MotionParameterType.LOOP,
                        Value = "true"
                    },
                    new LIGHTING_SCENE_MOTION_PARAMETER
                    {
                        Type = MotionParameterType.TRANS_TIME,
                        Value = "1.0"
                    },
                    new LIGHTING_SCENE_MOTION_PARAMETER
                    {
                        Type = MotionParameterType.DELAY_TIME,
                        Value = "0"
                    }
                }
            },
            new NANOLEAF_MOTION_CONFIG
            {
                MotionType = MotionType.HIGHLIGHT,
                MotionPluginType = MotionPluginType.COLOR,
                MotionParameters = new LIGHTING_SCENE_MOTION_PARAMETER[]
                {
                    new LIGHTING_SCENE_MOTION_PARAMETER
                    {
                        // HIGHLIGHT, like RANDOM below, has no LOOP parameter. It is the only
                        // entry with MAIN_COLOR_PROB and the only one with a non-zero DELAY_TIME.
                        Type = MotionParameterType.TRANS_TIME,
                        Value = "2.4"
                    },
                    new LIGHTING_SCENE_MOTION_PARAMETER
                    {
                        Type = MotionParameterType.DELAY_TIME,
                        Value = "1.0"
                    },
                    new LIGHTING_SCENE_MOTION_PARAMETER
                    {
                        Type = MotionParameterType.MAIN_COLOR_PROB,
                        Value = "70.0"
                    }
                }
            },
            new NANOLEAF_MOTION_CONFIG
            {
                MotionType = MotionType.RANDOM,
                MotionPluginType = MotionPluginType.COLOR,
                MotionParameters = new LIGHTING_SCENE_MOTION_PARAMETER[]
                {
                    new LIGHTING_SCENE_MOTION_PARAMETER
                    {
                        Type = MotionParameterType.TRANS_TIME,
                        Value = "2.0"
                    },
                    new LIGHTING_SCENE_MOTION_PARAMETER
                    {
                        Type = MotionParameterType.DELAY_TIME,
                        Value = "0"
                    }
                }
            },
            new NANOLEAF_MOTION_CONFIG
            {
                MotionType = MotionType.CLASSIC_VISUALIZER,
                MotionPluginType = MotionPluginType.RHYTHM,
                MotionParameters = Array.Empty<LIGHTING_SCENE_MOTION_PARAMETER>()
            },
            new NANOLEAF_MOTION_CONFIG
            {
                MotionType = MotionType.FIREWORKS,
                MotionPluginType = MotionPluginType.RHYTHM,
                MotionParameters = Array.Empty<LIGHTING_SCENE_MOTION_PARAMETER>()
            },
            new NANOLEAF_MOTION_CONFIG
            {
                MotionType = MotionType.METEOR_SHOWER,
                MotionPluginType = MotionPluginType.RHYTHM,
                MotionParameters = Array.Empty<LIGHTING_SCENE_MOTION_PARAMETER>()
            },
            new NANOLEAF_MOTION_CONFIG
            {
                MotionType = MotionType.PAINT_SPLATTER,
                MotionPluginType = MotionPluginType.RHYTHM,
                MotionParameters = new LIGHTING_SCENE_MOTION_PARAMETER[]
                {
                    new LIGHTING_SCENE_MOTION_PARAMETER
                    {
                        // PAINT_SPLATTER is the only RHYTHM entry with a parameter; every other
                        // RHYTHM entry uses an empty parameter array, not null.
                        Type = MotionParameterType.TRANS_TIME,
                        Value = "2.4"
                    }
                }
            },
            new NANOLEAF_MOTION_CONFIG
            {
                MotionType = MotionType.PULSE_POP_BEATS,
                MotionPluginType = MotionPluginType.RHYTHM,
                MotionParameters = Array.Empty<LIGHTING_SCENE_MOTION_PARAMETER>()
            },
            new NANOLEAF_MOTION_CONFIG
            {
                MotionType = MotionType.RIPPLE,
                MotionPluginType = MotionPluginType.RHYTHM,
                MotionParameters = Array.Empty<LIGHTING_SCENE_MOTION_PARAMETER>()
            },
            new NANOLEAF_MOTION_CONFIG
            {
                MotionType = MotionType.SOUND_BAR,
                MotionPluginType = MotionPluginType.RHYTHM,
                MotionParameters = Array.Empty<LIGHTING_SCENE_MOTION_PARAMETER>()
            },        
            new NANOLEAF_MOTION_CONFIG
            {
                MotionType = MotionType.STREAKING_NOTES,
                MotionPluginType = MotionPluginType.RHYTHM,
                MotionParameters = Array.Empty<LIGHTING_SCENE_MOTION_PARAMETER>()
            }
        };

        /// <summary>
        /// Twelve built-in presets, all with IsSystem set and IsModify cleared. The first six are
        /// SCENE presets whose MotionList holds the COLOR configs; the last six are AUDIO_REACTIVE
        /// presets holding the RHYTHM configs. Each CurrentMotionType is one of the configs in its
        /// own MotionList. The audio-reactive presets reuse the scene presets' key frames in the
        /// same order: for example, Shogouki has Cyber's two frames and Ocean has Wave's four.
        /// </summary>
        public static readonly NANOLEAF_PRESET[] DEFAULT_PRESETS = new NANOLEAF_PRESET[]
        {
            new NANOLEAF_PRESET
            {
                // Each preset makes its own GetPresetMotionConfigs call, so every preset gets a
                // separate MotionList array filtered from DEFAULT_MOTION_CONFIG.
                ID = DEFAULT_SCENE_PRESET_DESKTOP_ID,
                Name = DEFAULT_PRESET_DESKTOP_NAME,
                IsSystem = true,
                IsModify = false,
                KeyFrames = new GCL_KEY_FRAME[]
                {
                    new GCL_KEY_FRAME(0, 4, 6620927u),
                    new GCL_KEY_FRAME(1, 3, 10289407u),
                    new GCL_KEY_FRAME(2, 3, 15335679u)
                },
                ModeType = ModeType.SCENE,
                CurrentMotionType = MotionType.RANDOM,
                MotionList = GetPresetMotionConfigs(MotionPluginType.COLOR)
            },
            new NANOLEAF_PRESET
            {
                ID = DEFAULT_SCENE_PRESET_CYBER_ID,
                Name = DEFAULT_PRESET_CYBER_NAME,
                IsSystem = true,
                IsModify = false,
                KeyFrames = new GCL_KEY_FRAME[]
                {
                    new GCL_KEY_FRAME(0, 5, 7934455u),
                    new GCL_KEY_FRAME(1, 5, 1832860u)
                },
                ModeType = ModeType.SCENE,
                CurrentMotionType = MotionType.FLOW,
                MotionList = GetPresetMotionConfigs(MotionPluginType.COLOR)
            },
            new NANOLEAF_PRESET
            {
                ID = DEFAULT_SCENE_PRESET_NEON_ID,
                Name = DEFAULT_PRESET_NEON_NAME,
                IsSystem = true,
                IsModify = false,
                KeyFrames = new GCL_KEY_FRAME[]
                {
                    new GCL_KEY_FRAME(0, 5, 15741658u),
                    new GCL_KEY_FRAME(1, 5, 4258303u)
                },
                ModeType = ModeType.SCENE,
                CurrentMotionType = MotionType.WHEEL,
                MotionList = GetPresetMotionConfigs(MotionPluginType.COLOR)
            },
            new NANOLEAF_PRESET
            {
                ID = DEFAULT_SCENE_PRESET_ENERGY_ID,
                Name = DEFAULT_PRESET_ENERGY_NAME,
                IsSystem = true,
                IsModify = false,
                KeyFrames = new GCL_KEY_FRAME[]
                {
                    new GCL_KEY_FRAME(0, 5, 4259750u),
                    new GCL_KEY_FRAME(1, 5, 16737290u)
                },
                ModeType = ModeType.SCENE,
                CurrentMotionType = MotionType.FADE,
                MotionList = GetPresetMotionConfigs(MotionPluginType.COLOR)
            },
            new NANOLEAF_PRESET
            {
                ID = DEFAULT_SCENE_PRESET_FIRE_ID,
                Name = DEFAULT_PRESET_FIRE_NAME,
                IsSystem = true,
                IsModify = false,
                KeyFrames = new GCL_KEY_FRAME[]
                {
                    new GCL_KEY_FRAME(0, 4, 16728624u),
                    new GCL_KEY_FRAME(1, 3, 16744448u),
                    new GCL_KEY_FRAME(2, 3, 16761643u)
                },
                ModeType = ModeType.SCENE,
                CurrentMotionType = MotionType.FLOW,
                MotionList = GetPresetMotionConfigs(MotionPluginType.COLOR)
            },
            new NANOLEAF_PRESET
            {
                ID = DEFAULT_SCENE_PRESET_WAVE_ID,
                Name = DEFAULT_PRESET_WAVE_NAME,
                IsSystem = true,
                IsModify = false,
                KeyFrames = new GCL_KEY_FRAME[]
                {
                    new GCL_KEY_FRAME(0, 3, 25343u),
                    new GCL_KEY_FRAME(1, 2, 40447u),
                    new GCL_KEY_FRAME(2, 2, 52479u),
                    new GCL_KEY_FRAME(3, 3, 60159u)
                },
                ModeType = ModeType.SCENE,
                CurrentMotionType = MotionType.BRUST,
                MotionList = GetPresetMotionConfigs(MotionPluginType.COLOR)
            },
            new NANOLEAF_PRESET
            {
                ID = DEFAULT_AUDIO_REACTIVE_PRESET_DESKTOP_ID,
                Name = DEFAULT_PRESET_DESKTOP_NAME,
                IsSystem = true,
                IsModify = false,
                KeyFrames = new GCL_KEY_FRAME[]
                {
                    new GCL_KEY_FRAME(0, 4, 6620927u),
                    new GCL_KEY_FRAME(1, 3, 10289407u),
                    new GCL_KEY_FRAME(2, 3, 15335679u)
                },
                ModeType = ModeType.AUDIO_REACTIVE,
                CurrentMotionType = MotionType.PULSE_POP_BEATS,
                MotionList = GetPresetMotionConfigs(MotionPluginType.RHYTHM)
            },
            new NANOLEAF_PRESET
            {
                ID = DEFAULT_AUDIO_REACTIVE_PRESET_SHOGOUKI_ID,
                Name = DEFAULT_PRESET_SHOGOUKI_NAME,
                IsSystem = true,
                IsModify = false,
                KeyFrames = new GCL_KEY_FRAME[]
                {
                    new GCL_KEY_FRAME(0, 5, 7934455u),
                    new GCL_KEY_FRAME(1, 5, 1832860u)
                },
                ModeType = ModeType.AUDIO_REACTIVE,
                CurrentMotionType = MotionType.PULSE_POP_BEATS,
                MotionList = GetPresetMotionConfigs(MotionPluginType.RHYTHM)
            },
            new NANOLEAF_PRESET
            {
                ID = DEFAULT_AUDIO_REACTIVE_PRESET_POP_ID,
                Name = DEFAULT_PRESET_POP_NAME,
                IsSystem = true,
                IsModify = false,
                KeyFrames = new GCL_KEY_FRAME[]
                {
                    new GCL_KEY_FRAME(0, 5, 15741658u),
                    new GCL_KEY_FRAME(1, 5, 4258303u)
                },
                ModeType = ModeType.AUDIO_REACTIVE,
                CurrentMotionType = MotionType.PULSE_POP_BEATS,
                MotionList = GetPresetMotionConfigs(MotionPluginType.RHYTHM)
            },
            new NANOLEAF_PRESET
            {
                ID = DEFAULT_AUDIO_REACTIVE_PRESET_ORANGE_ID,
                Name = DEFAULT_PRESET_ORANGE_NAME,
                IsSystem = true,
                IsModify = false,
                KeyFrames = new GCL_KEY_FRAME[]
                {
                    new GCL_KEY_FRAME(0, 5, 4259750u),
                    new GCL_KEY_FRAME(1, 5, 16737290u)
                },
                ModeType = ModeType.AUDIO_REACTIVE,
                CurrentMotionType = MotionType.PULSE_POP_BEATS,
                MotionList = GetPresetMotionConfigs(MotionPluginType.RHYTHM)
            },
            new NANOLEAF_PRESET
            {
                ID = DEFAULT_AUDIO_REACTIVE_PRESET_FLARE_ID,
                Name = DEFAULT_PRESET_FLARE_NAME,
                IsSystem = true,
                IsModify = false,
                KeyFrames = new GCL_KEY_FRAME[]
                {
                    new GCL_KEY_FRAME(0, 4, 16728624u),
                    new GCL_KEY_FRAME(1, 3, 16744448u),
                    new GCL_KEY_FRAME(2, 3, 16761643u)
                },
                ModeType = ModeType.AUDIO_REACTIVE,
                CurrentMotionType = MotionType.PULSE_POP_BEATS,
                MotionList = GetPresetMotionConfigs(MotionPluginType.RHYTHM)
            },
            new NANOLEAF_PRESET
            {
                ID = DEFAULT_AUDIO_REACTIVE_PRESET_OCEAN_ID,
                Name = DEFAULT_PRESET_OCEAN_NAME,
                IsSystem = true,
                IsModify = false,
                KeyFrames = new GCL_KEY_FRAME[]
                {
                    new GCL_KEY_FRAME(0, 3, 25343u),
                    new GCL_KEY_FRAME(1, 2, 40447u),
                    new GCL_KEY_FRAME(2, 2, 52479u),
                    new GCL_KEY_FRAME(3, 3, 60159u)
                },
                ModeType = ModeType.AUDIO_REACTIVE,
                CurrentMotionType = MotionType.PULSE_POP_BEATS,
                MotionList = GetPresetMotionConfigs(MotionPluginType.RHYTHM)
            }
        };

        /// <summary>
        /// Returns the DEFAULT_MOTION_CONFIG entries whose MotionPluginType matches, in table
        /// order. COLOR gives six configs starting with FADE. RHYTHM gives eight starting with
        /// CLASSIC_VISUALIZER. A plugin type with no entries gives an empty array.
        /// </summary>
        public static NANOLEAF_MOTION_CONFIG[] GetPresetMotionConfigs(MotionPluginType motionPluginType)
        {
            List<NANOLEAF_MOTION_CONFIG> result = new();

            // Where keeps table order, and that order is what each preset exposes as its
            // MotionList.
            result.AddRange(DEFAULT_MOTION_CONFIG.Where((item) => item.MotionPluginType == motionPluginType));

            // A fresh array is built on every call, so writing into the returned array's slots
            // leaves the table and other presets' lists untouched.
            return result.ToArray();
        }

        /// <summary>
        /// Returns the table entry for an exact MotionType and MotionPluginType pair. Both keys
        /// must match: asking for PULSE_POP_BEATS with COLOR finds nothing, since that type exists
        /// only under RHYTHM.
        /// </summary>
        public static NANOLEAF_MOTION_CONFIG GetFirstPresetMotionConfig(MotionType motionType, MotionPluginType motionPluginType)
        {
            int index = Array.FindIndex(DEFAULT_MOTION_CONFIG, (item) => item.MotionType == motionType && item.MotionPluginType == motionPluginType);

            // Array.FindIndex gives -1 on a miss; the Verify message names both keys so the
            // failing pair can be seen.
            QEDebug.QE.Verify(index >= 0, $"Cannot find default motion config for MotionPluginType={motionPluginType}, MotionType={motionType}!");

            return DEFAULT_MOTION_CONFIG[index];
        }

        /// <summary>
        /// Maps a mode to its default motion: SCENE gives RANDOM, AUDIO_REACTIVE gives
        /// PULSE_POP_BEATS.
        /// </summary>
        public static MotionType GetDefaultMotionType(ModeType modeType)
        {
            switch (modeType)
            {
                case ModeType.SCENE:
                    return DEFAULT_SCENE_MOTION_TYPE;
                case ModeType.AUDIO_REACTIVE:
                    return DEFAULT_AUDIO_REACTIVE_MOTION_TYPE;
                // Any other mode is reported through Verify and then treated as SCENE, so the
                // caller still receives RANDOM.
                default:
                    QEDebug.QE.Verify(false, $"Unsupported ModeType={modeType} to get default motion type!");
                    return DEFAULT_SCENE_MOTION_TYPE;
            }
        }

        /// <summary>
        /// Gives the key used for preset matching: the ID when it has non-whitespace content,
        /// otherwise the Name, which may itself be null or blank. IDs and names share one key
        /// space, so an ID-less preset named Fire and a preset whose ID is the string Fire get the
        /// same key.
        /// </summary>
        public static string GetPresetIdentity(in NANOLEAF_PRESET preset)
        {
            // An ID made only of spaces counts as missing, so it falls back to Name instead of
            // becoming a key.
            if (!string.IsNullOrWhiteSpace(preset.ID))
            {
                return preset.ID;
            }

            // Presets without an ID are identified by Name.
            return preset.Name;
        }

        /// <summary>
        /// Finds the newest preset whose identity equals id, using case-sensitive ordinal string
        /// equality. Because identity falls back to Name, an ID-less preset named Desktop matches
        /// the id Desktop. Rows sort newest CreatedTime first, then newest UpdateTime. LINQ
        /// ordering is stable, so rows equal on both keys keep input order and the earliest one
        /// wins. No match gives default.
        /// </summary>
        public static NANOLEAF_PRESET GetLatestPresetById(IEnumerable<NANOLEAF_PRESET> presets, string? id)
        {
            // A null, empty or whitespace id returns default before presets is read. This means it
            // can never match an ID-less row with a blank name, and a null presets is not touched
            // on this path.
            if (string.IsNullOrWhiteSpace(id))
            {
                return default;
            }

            // Past the guard, presets must not be null: Where throws ArgumentNullException for it.
            return presets
                .Where((item) => GetPresetIdentity(item) == id)
                .OrderByDescending((item) => item.CreatedTime)
                .ThenByDescending((item) => item.UpdateTime)
                .FirstOrDefault();
        }

        /// <summary>
        /// Makes the same newest-first choice as GetLatestPresetById but compares Name alone and
        /// ignores ID. Over DEFAULT_PRESETS, Desktop matches both the scene and the audio-reactive
        /// Desktop rows, so which one is returned depends on their timestamps, or on their order if
        /// those tie.
        /// </summary>
        public static NANOLEAF_PRESET GetLatestPresetByName(IEnumerable<NANOLEAF_PRESET> presets, string? name)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                return default;
            }

            return presets
                .Where((item) => item.Name == name)
                .OrderByDescending((item) => item.CreatedTime)
                .ThenByDescending((item) => item.UpdateTime)
                .FirstOrDefault();
        }

        /// <summary>
        /// Builds the list of presets to show. Rows with a blank Name are dropped, and rows sharing
        /// an identity collapse to the newest one by CreatedTime, then UpdateTime. The output keeps
        /// the position where each identity first appears, but with the newest row's content.
        /// Example: input [A(ID X, created 1), B(ID Y), C(ID X, created 5)] gives [C, B], with C
        /// sitting where A was. Empty input gives an empty array.
        /// </summary>
        public static NANOLEAF_PRESET[] GetVisiblePresets(IEnumerable<NANOLEAF_PRESET> presets)
        {
            // The input is read into a list once, so a lazy or single-pass sequence is enumerated
            // only one time, even though both the dictionary and the loop below read it. A null
            // presets throws ArgumentNullException here.
            List<NANOLEAF_PRESET> snapshot = new(presets);
            NANOLEAF_PRESET[] array = snapshot.ToArray();

            // Collapse rows sharing the same identity and keep the newest named row.
            Dictionary<string, NANOLEAF_PRESET> latestById = array
                .Where((item) => !string.IsNullOrWhiteSpace(item.Name))
                .GroupBy((item) => GetPresetIdentity(item))
                .ToDictionary(
                    (group) => group.Key,
                    (group) => group
                        .OrderByDescending((item) => item.CreatedTime)
                        .ThenByDescending((item) => item.UpdateTime)
                        .First());

            // result gathers output in first-seen order; emittedIds stops a later row with the
            // same identity from adding that group's newest row again.
            List<NANOLEAF_PRESET> result = new();
            HashSet<string> emittedIds = new();

            foreach (NANOLEAF_PRESET item in array)
            {
                // Uses the same blank-name test as the dictionary filter, so every identity that
                // reaches the lookup has an entry. That identity is also never null, because a
                // non-blank Name backs it.
                if (string.IsNullOrWhiteSpace(item.Name))
                {
                    continue;
                }

                string id = GetPresetIdentity(item);
                // HashSet.Add returns false for a key already present, so only the first
                // occurrence of each identity contributes a row.
                if (!emittedIds.Add(id))
                {
                    continue;
                }

                // The value found is the newest row of the group, which may be a later item than
                // the current one.
                if (latestById.TryGetValue(id, out NANOLEAF_PRESET latestPreset))
                {
                    result.Add(latestPreset);
                }
            }

            // The returned array holds exactly one row per distinct identity among the named input
            // rows.
            return result.ToArray();
        }
    }
}
