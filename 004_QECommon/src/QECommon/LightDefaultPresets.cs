/*
 * Defines the fixed lighting preset tables for each prefix-named field (Q910, Q400, Q600, Q800,
 * QONE, QSTUDIO, QSTREAM and others), along with one lookup over the base-station table. Each
 * LIGHTING_PRESET_DATA holds a name, a GUID-formatted id string and one LIGHTING_PARAMETER per LED
 * group. Each parameter holds an ordered list of LIGHTING_KEY_FRAME entries, and each key frame is
 * tagged with a LightingEffect. Some fields reuse another field's array by reference instead of
 * building their own. That reuse depends on static initializers running top to bottom. The
 * base-station tables use the separate LIGHTING2 types, and System.Linq is imported only for the
 * First call in GetBaseStationDefaultData.
 */
using System.Linq;

namespace QECommon
{
    /// <summary>
    /// The class is static, so it is never instantiated. All its fields are set up once by the type
    /// initializer, in the order they are written, the first time any member is used. That order is
    /// a rule the code depends on: the alias fields further down copy a reference from fields
    /// declared above them. If an initializer here threw, every later access to the class would
    /// fail with TypeInitializationException. Keep that in mind when editing any table, because one
    /// bad constructor call breaks every preset in the class, not just the one being edited.
    /// </summary>
    public static class LightDefaultPresets
    {
        /// <summary>
        /// The value is 10. No table in this class comes near it: the largest preset arrays hold 6
        /// entries and the smallest hold 4. Because it is a const, C# copies the number into each
        /// assembly that reads it at compile time. Changing it therefore only reaches other
        /// assemblies after they are rebuilt. A check such as count &lt;=
        /// MAX_LIGHTING_PRESETS_COUNT would accept any of the arrays defined here as they stand.
        /// </summary>
        public const int MAX_LIGHTING_PRESETS_COUNT = 10;

        /// <summary>
        /// Its Name is the exact text of the first preset in Q910_DEFAULT_LIGHTING_PRESETS,
        /// including upper case and the spaces. The field is readonly, but that only fixes which
        /// STRING object it refers to, not the contents of that object. If the first preset is
        /// renamed or reordered, this Name has to be changed to match, or the two stop
        /// corresponding. A different STRING instance with the same text exists for several other
        /// families. Comparing these objects by reference will therefore not treat them as equal,
        /// even though their Name values are.
        /// </summary>
        public static readonly STRING Q910_SERIES_DEFAULT_LIGHTING_PRESET = new()
        {
            Name = "SOUND IS SURVIVAL"
        };
        /// <summary>
        /// Six presets, each with exactly three parameters in the order DEFAULT_LOGO, DEFAULT_RING,
        /// DEFAULT_NOTCH. The sizes [6] and [3] must equal the number of initializer entries, or
        /// the compiler rejects the array, so adding a preset also means changing the 6. In each
        /// key frame the first argument repeats its parameter's group, and the second counts 0, 1,
        /// 2 within the list. The last argument starts at 0 and rises. For example, SOUND IS
        /// SURVIVAL's ring has frames at 0 and 2, while SPECTRUM's logo runs 0 to 9 with ten
        /// frames. Q910XB_DEFAULT_LIGHTING_PRESETS points at this same array.
        /// </summary>
        public static readonly LIGHTING_PRESET_DATA[] Q910_DEFAULT_LIGHTING_PRESETS = new LIGHTING_PRESET_DATA[6]
        {
            new LIGHTING_PRESET_DATA(
                "SOUND IS SURVIVAL",
                "4d3acf71-f284-45fc-a695-419fa71ffd6a",
                false,
                new LIGHTING_PARAMETER[3]
                {
                    new LIGHTING_PARAMETER(LEDGroup.DEFAULT_LOGO, 100, new []
                    {
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_LOGO, 0, 0, 255, 202, LightingEffect.SOLID, 0)
                    }),

                    new LIGHTING_PARAMETER(LEDGroup.DEFAULT_RING, 100, new []
                    {
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_RING, 0, 255, 0, 153, LightingEffect.SPIN_CLOCKWISE, 0),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_RING, 1, 0, 255, 230, LightingEffect.SPIN_CLOCKWISE, 2)
                    }),

                    new LIGHTING_PARAMETER(LEDGroup.DEFAULT_NOTCH, 100, new []
                    {
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_NOTCH, 0, 0, 255, 255, LightingEffect.BREATHING, 0),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_NOTCH, 1, 0, 0, 0, LightingEffect.WAVE, 2)
                    })
                },
                true,
                false),

            new LIGHTING_PRESET_DATA(
                "SNIPER",
                "0e55b9ae-e658-423a-aba8-d3e1a85d1717",
                false,
                new LIGHTING_PARAMETER[3]
                {
                    new LIGHTING_PARAMETER(LEDGroup.DEFAULT_LOGO, 100, new []
                    {
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_LOGO, 0, 0, 127, 34, LightingEffect.BREATHING, 0),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_LOGO, 1, 0, 0, 0, LightingEffect.SOLID, 4)
                    }),

                    new LIGHTING_PARAMETER(LEDGroup.DEFAULT_RING, 60, new []
                    {
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_RING, 0, 120, 128, 0, LightingEffect.SPIN_CLOCKWISE, 0),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_RING, 1, 0, 0, 0, LightingEffect.SOLID, 2)
                    }),

                    new LIGHTING_PARAMETER(LEDGroup.DEFAULT_NOTCH, 100, new []
                    {
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_NOTCH, 0, 0, 0, 0, LightingEffect.SOLID, 0),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_NOTCH, 1, 0, 128, 25, LightingEffect.BREATHING, 8)
                    })
                },
                true,
                false),

            new LIGHTING_PRESET_DATA(
                "SPECTRUM",
                "2cad46d4-3e9a-4edd-9223-54581c6adca4",
                false,
                new LIGHTING_PARAMETER[3]
                {
                    new LIGHTING_PARAMETER(LEDGroup.DEFAULT_LOGO, 60, new []
                    {
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_LOGO, 0, 30, 255, 0, LightingEffect.WAVE, 0),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_LOGO, 1, 255, 255, 0, LightingEffect.WAVE, 1),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_LOGO, 2, 255, 76, 0, LightingEffect.WAVE, 2),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_LOGO, 3, 255, 0, 0, LightingEffect.WAVE, 3),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_LOGO, 4, 255, 0, 128, LightingEffect.WAVE, 4),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_LOGO, 5, 231, 0, 255, LightingEffect.WAVE, 5),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_LOGO, 6, 115, 0, 191, LightingEffect.WAVE, 6),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_LOGO, 7, 51, 0, 255, LightingEffect.WAVE, 7),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_LOGO, 8, 0, 255, 255, LightingEffect.WAVE, 8),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_LOGO, 9, 0, 191, 19, LightingEffect.WAVE, 9)
                    }),

                    new LIGHTING_PARAMETER(LEDGroup.DEFAULT_RING, 80, new []
                    {
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_RING, 0, 83, 141, 0, LightingEffect.SOLID, 0),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_RING, 1, 255, 179, 0, LightingEffect.BREATHING, 1),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_RING, 2, 255, 25, 0, LightingEffect.BREATHING, 2),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_RING, 3, 255, 0, 76, LightingEffect.BREATHING, 3),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_RING, 4, 255, 0, 255, LightingEffect.BREATHING, 4),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_RING, 5, 153, 0, 255, LightingEffect.BREATHING, 5),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_RING, 6, 0, 0, 255, LightingEffect.BREATHING, 6),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_RING, 7, 0, 205, 255, LightingEffect.BREATHING, 7),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_RING, 8, 0, 255, 153, LightingEffect.BREATHING, 8),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_RING, 9, 0, 255, 25, LightingEffect.BREATHING, 9)
                    }),

                    new LIGHTING_PARAMETER(LEDGroup.DEFAULT_NOTCH, 100, new []
                    {
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_NOTCH, 0, 0, 0, 0, LightingEffect.WAVE, 0),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_NOTCH, 1, 0, 255, 203, LightingEffect.WAVE, 8)
                    })
                },
                true,
                false),

            new LIGHTING_PRESET_DATA(
                "DYSTOPIA",
                "ad3698a0-c5b5-4b29-8fce-47ca59a58574",
                false,
                new LIGHTING_PARAMETER[3]
                {
                    new LIGHTING_PARAMETER(LEDGroup.DEFAULT_LOGO, 70, new []
                    {
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_LOGO, 0, 255, 255, 0, LightingEffect.GLITCH, 0),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_LOGO, 1, 255, 51, 0, LightingEffect.BREATHING, 7)
                    }),

                    new LIGHTING_PARAMETER(LEDGroup.DEFAULT_RING, 100, new []
                    {
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_RING, 0, 255, 51, 0, LightingEffect.SPIN_CLOCKWISE, 0),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_RING, 1, 255, 255, 0, LightingEffect.GLITCH, 8)
                    }),

                    new LIGHTING_PARAMETER(LEDGroup.DEFAULT_NOTCH, 50, new []
                    {
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_NOTCH, 0, 255, 51, 0, LightingEffect.WAVE, 0),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_NOTCH, 1, 230, 255, 0, LightingEffect.GLITCH, 6),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_NOTCH, 2, 255, 52, 0, LightingEffect.WAVE, 8)
                    })
                },
                true,
                false),

            new LIGHTING_PRESET_DATA(
                "STRATEGIC CONTROL",
                "9616c189-1629-4e3b-b78e-48d0e60a922c",
                false,
                new LIGHTING_PARAMETER[3]
                {
                    new LIGHTING_PARAMETER(LEDGroup.DEFAULT_LOGO, 50, new []
                    {
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_LOGO, 0, 30, 255, 0, LightingEffect.BREATHING, 0),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_LOGO, 1, 191, 0, 134, LightingEffect.BREATHING, 4),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_LOGO, 2, 255, 0, 102, LightingEffect.BREATHING, 5),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_LOGO, 3, 51, 0, 255, LightingEffect.BREATHING, 7),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_LOGO, 4, 0, 255, 255, LightingEffect.BREATHING, 8)
                    }),

                    new LIGHTING_PARAMETER(LEDGroup.DEFAULT_RING, 80, new []
                    {
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_RING, 0, 255, 0, 179, LightingEffect.WAVE, 0),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_RING, 1, 51, 255, 0, LightingEffect.WAVE, 2),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_RING, 2, 0, 255, 152, LightingEffect.SPIN_COUNTER_CLOCKWISE, 4)
                    }),

                    new LIGHTING_PARAMETER(LEDGroup.DEFAULT_NOTCH, 50, new []
                    {
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_NOTCH, 0, 0, 0, 0, LightingEffect.SOLID, 0)
                    })
                },
                true,
                false),

            new LIGHTING_PRESET_DATA(
                "ARENA",
                "7b95a4d1-7240-4552-a751-5a582c4e1b2d",
                false,
                new LIGHTING_PARAMETER[3]
                {
                    new LIGHTING_PARAMETER(LEDGroup.DEFAULT_LOGO, 80, new []
                    {
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_LOGO, 0, 0, 0, 0, LightingEffect.SOLID, 0),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_LOGO, 1, 191, 0, 77, LightingEffect.GLITCH, 3),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_LOGO, 2, 0, 0, 0, LightingEffect.SOLID, 8)
                    }),

                    new LIGHTING_PARAMETER(LEDGroup.DEFAULT_RING, 100, new []
                    {
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_RING, 0, 0, 152, 255, LightingEffect.WAVE, 0),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_RING, 1, 0, 90, 118, LightingEffect.WAVE, 4)
                    }),

                    new LIGHTING_PARAMETER(LEDGroup.DEFAULT_NOTCH, 60, new []
                    {
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_NOTCH, 0, 0, 126, 255, LightingEffect.WAVE, 0)
                    })
                },
                true,
                false)
        };

        /// <summary>
        /// This array has the same shape as Q910_DEFAULT_LIGHTING_PRESETS: six presets, each with
        /// logo, ring and notch parameters in that order. SNIPER, SPECTRUM, DYSTOPIA, STRATEGIC
        /// CONTROL and ARENA repeat the Q910 entries number for number, and they also reuse the
        /// same id strings. So an id alone does not tell those five apart between the two arrays.
        /// Only SOUND IS SURVIVAL differs: it has its own id, logo frames at 0, 4, 6 and 8 ending
        /// in SOLID, four ring frames mixing WAVE and both spin directions, and three notch frames.
        /// The objects are built separately, so an edit to a shared preset must be repeated here to
        /// keep the arrays in step.
        /// </summary>
        public static readonly LIGHTING_PRESET_DATA[] Q910X_DEFAULT_LIGHTING_PRESETS = new LIGHTING_PRESET_DATA[6]
        {
            new LIGHTING_PRESET_DATA(
                "SOUND IS SURVIVAL",
                "8d85be52-884c-48a0-b37b-806b11d6874a",
                false,
                new LIGHTING_PARAMETER[3]
                {
                    new LIGHTING_PARAMETER(LEDGroup.DEFAULT_LOGO, 100, new []
                    {
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_LOGO, 0, 9, 128, 0, LightingEffect.WAVE, 0),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_LOGO, 1, 128, 255, 0, LightingEffect.WAVE, 4),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_LOGO, 2, 0, 128, 0, LightingEffect.WAVE, 6),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_LOGO, 3, 0, 128, 0, LightingEffect.SOLID, 8)
                    }),

                    new LIGHTING_PARAMETER(LEDGroup.DEFAULT_RING, 100, new []
                    {
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_RING, 0, 0, 0, 0, LightingEffect.WAVE, 0),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_RING, 1, 0, 128, 25, LightingEffect.WAVE, 2),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_RING, 2, 0, 128, 0, LightingEffect.SPIN_CLOCKWISE, 3),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_RING, 3, 0, 128, 0, LightingEffect.SPIN_COUNTER_CLOCKWISE, 6)
                    }),

                    new LIGHTING_PARAMETER(LEDGroup.DEFAULT_NOTCH, 100, new []
                    {
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_NOTCH, 0, 0, 0, 0, LightingEffect.BREATHING, 0),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_NOTCH, 1, 0, 128, 0, LightingEffect.BREATHING, 1),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_NOTCH, 2, 128, 255, 0, LightingEffect.WAVE, 4)
                    })
                },
                true,
                false),

            new LIGHTING_PRESET_DATA(
                "SNIPER",
                "0e55b9ae-e658-423a-aba8-d3e1a85d1717",
                false,
                new LIGHTING_PARAMETER[3]
                {
                    new LIGHTING_PARAMETER(LEDGroup.DEFAULT_LOGO, 100, new []
                    {
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_LOGO, 0, 0, 127, 34, LightingEffect.BREATHING, 0),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_LOGO, 1, 0, 0, 0, LightingEffect.SOLID, 4)
                    }),

                    new LIGHTING_PARAMETER(LEDGroup.DEFAULT_RING, 60, new []
                    {
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_RING, 0, 120, 128, 0, LightingEffect.SPIN_CLOCKWISE, 0),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_RING, 1, 0, 0, 0, LightingEffect.SOLID, 2)
                    }),

                    new LIGHTING_PARAMETER(LEDGroup.DEFAULT_NOTCH, 100, new []
                    {
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_NOTCH, 0, 0, 0, 0, LightingEffect.SOLID, 0),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_NOTCH, 1, 0, 128, 25, LightingEffect.BREATHING, 8)
                    })
                },
                true,
                false),

            new LIGHTING_PRESET_DATA(
                "SPECTRUM",
                "2cad46d4-3e9a-4edd-9223-54581c6adca4",
                false,
                new LIGHTING_PARAMETER[3]
                {
                    new LIGHTING_PARAMETER(LEDGroup.DEFAULT_LOGO, 60, new []
                    {
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_LOGO, 0, 30, 255, 0, LightingEffect.WAVE, 0),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_LOGO, 1, 255, 255, 0, LightingEffect.WAVE, 1),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_LOGO, 2, 255, 76, 0, LightingEffect.WAVE, 2),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_LOGO, 3, 255, 0, 0, LightingEffect.WAVE, 3),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_LOGO, 4, 255, 0, 128, LightingEffect.WAVE, 4),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_LOGO, 5, 231, 0, 255, LightingEffect.WAVE, 5),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_LOGO, 6, 115, 0, 191, LightingEffect.WAVE, 6),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_LOGO, 7, 51, 0, 255, LightingEffect.WAVE, 7),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_LOGO, 8, 0, 255, 255, LightingEffect.WAVE, 8),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_LOGO, 9, 0, 191, 19, LightingEffect.WAVE, 9)
                    }),

                    new LIGHTING_PARAMETER(LEDGroup.DEFAULT_RING, 80, new []
                    {
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_RING, 0, 83, 141, 0, LightingEffect.SOLID, 0),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_RING, 1, 255, 179, 0, LightingEffect.BREATHING, 1),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_RING, 2, 255, 25, 0, LightingEffect.BREATHING, 2),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_RING, 3, 255, 0, 76, LightingEffect.BREATHING, 3),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_RING, 4, 255, 0, 255, LightingEffect.BREATHING, 4),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_RING, 5, 153, 0, 255, LightingEffect.BREATHING, 5),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_RING, 6, 0, 0, 255, LightingEffect.BREATHING, 6),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_RING, 7, 0, 205, 255, LightingEffect.BREATHING, 7),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_RING, 8, 0, 255, 153, LightingEffect.BREATHING, 8),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_RING, 9, 0, 255, 25, LightingEffect.BREATHING, 9)
                    }),

                    new LIGHTING_PARAMETER(LEDGroup.DEFAULT_NOTCH, 100, new []
                    {
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_NOTCH, 0, 0, 0, 0, LightingEffect.WAVE, 0),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_NOTCH, 1, 0, 255, 203, LightingEffect.WAVE, 8)
                    })
                },
                true,
                false),

            new LIGHTING_PRESET_DATA(
                "DYSTOPIA",
                "ad3698a0-c5b5-4b29-8fce-47ca59a58574",
                false,
                new LIGHTING_PARAMETER[3]
                {
                    new LIGHTING_PARAMETER(LEDGroup.DEFAULT_LOGO, 70, new []
                    {
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_LOGO, 0, 255, 255, 0, LightingEffect.GLITCH, 0),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_LOGO, 1, 255, 51, 0, LightingEffect.BREATHING, 7)
                    }),

                    new LIGHTING_PARAMETER(LEDGroup.DEFAULT_RING, 100, new []
                    {
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_RING, 0, 255, 51, 0, LightingEffect.SPIN_CLOCKWISE, 0),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_RING, 1, 255, 255, 0, LightingEffect.GLITCH, 8)
                    }),

                    new LIGHTING_PARAMETER(LEDGroup.DEFAULT_NOTCH, 50, new []
                    {
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_NOTCH, 0, 255, 51, 0, LightingEffect.WAVE, 0),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_NOTCH, 1, 230, 255, 0, LightingEffect.GLITCH, 6),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_NOTCH, 2, 255, 52, 0, LightingEffect.WAVE, 8)
                    })
                },
                true,
                false),

            new LIGHTING_PRESET_DATA(
                "STRATEGIC CONTROL",
                "9616c189-1629-4e3b-b78e-48d0e60a922c",
                false,
                new LIGHTING_PARAMETER[3]
                {
                    new LIGHTING_PARAMETER(LEDGroup.DEFAULT_LOGO, 50, new []
                    {
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_LOGO, 0, 30, 255, 0, LightingEffect.BREATHING, 0),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_LOGO, 1, 191, 0, 134, LightingEffect.BREATHING, 4),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_LOGO, 2, 255, 0, 102, LightingEffect.BREATHING, 5),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_LOGO, 3, 51, 0, 255, LightingEffect.BREATHING, 7),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_LOGO, 4, 0, 255, 255, LightingEffect.BREATHING, 8)
                    }),

                    new LIGHTING_PARAMETER(LEDGroup.DEFAULT_RING, 80, new []
                    {
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_RING, 0, 255, 0, 179, LightingEffect.WAVE, 0),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_RING, 1, 51, 255, 0, LightingEffect.WAVE, 2),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_RING, 2, 0, 255, 152, LightingEffect.SPIN_COUNTER_CLOCKWISE, 4)
                    }),

                    new LIGHTING_PARAMETER(LEDGroup.DEFAULT_NOTCH, 50, new []
                    {
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_NOTCH, 0, 0, 0, 0, LightingEffect.SOLID, 0)
                    })
                },
                true,
                false),

            new LIGHTING_PRESET_DATA(
                "ARENA",
                "7b95a4d1-7240-4552-a751-5a582c4e1b2d",
                false,
                new LIGHTING_PARAMETER[3]
                {
                    new LIGHTING_PARAMETER(LEDGroup.DEFAULT_LOGO, 80, new []
                    {
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_LOGO, 0, 0, 0, 0, LightingEffect.SOLID, 0),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_LOGO, 1, 191, 0, 77, LightingEffect.GLITCH, 3),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_LOGO, 2, 0, 0, 0, LightingEffect.SOLID, 8)
                    }),

                    new LIGHTING_PARAMETER(LEDGroup.DEFAULT_RING, 100, new []
                    {
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_RING, 0, 0, 152, 255, LightingEffect.WAVE, 0),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_RING, 1, 0, 90, 118, LightingEffect.WAVE, 4)
                    }),

                    new LIGHTING_PARAMETER(LEDGroup.DEFAULT_NOTCH, 60, new []
                    {
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_NOTCH, 0, 0, 126, 255, LightingEffect.WAVE, 0)
                    })
                },
                true,
                false)
        };

        /// <summary>
        /// This copies the reference held by Q910_DEFAULT_LIGHTING_PRESETS and creates no new
        /// array, so the two fields name one object and ReferenceEquals on them is true. Any write
        /// into an element slot through either field is seen through the other. It works only
        /// because Q910_DEFAULT_LIGHTING_PRESETS is declared above it. Static initializers run in
        /// text order, so moving this line above that field would leave it holding null.
        /// </summary>
        public static readonly LIGHTING_PRESET_DATA[] Q910XB_DEFAULT_LIGHTING_PRESETS = Q910_DEFAULT_LIGHTING_PRESETS;

        /// <summary>
        /// This array is laid out like Q910X_DEFAULT_LIGHTING_PRESETS. The last five presets,
        /// SNIPER through ARENA, match Q910_DEFAULT_LIGHTING_PRESETS in every number and id string.
        /// SOUND IS SURVIVAL has its own id, and its key frames keep the same positions and effects
        /// as the Q910X version: logo at 0, 4, 6, 8; ring at 0, 2, 3, 6; notch at 0, 1, 4. Only the
        /// three 0..255 values in each frame change, for example logo frame 0 is 0, 0, 191 here
        /// against 9, 128, 0 there. It is a separate set of objects, not an alias.
        /// </summary>
        public static readonly LIGHTING_PRESET_DATA[] Q910P_DEFAULT_LIGHTING_PRESETS = new LIGHTING_PRESET_DATA[6]
        {
            new LIGHTING_PRESET_DATA(
                "SOUND IS SURVIVAL",
                "9680c87a-4c10-47ed-8e20-b7e1fded6abd",
                false,
                new LIGHTING_PARAMETER[3]
                {
                    new LIGHTING_PARAMETER(LEDGroup.DEFAULT_LOGO, 100, new []
                    {
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_LOGO, 0, 0, 0, 191, LightingEffect.WAVE, 0),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_LOGO, 1, 0, 179, 255, LightingEffect.WAVE, 4),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_LOGO, 2, 0, 0, 191, LightingEffect.WAVE, 6),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_LOGO, 3, 0, 0, 191, LightingEffect.SOLID, 8)
                    }),

                    new LIGHTING_PARAMETER(LEDGroup.DEFAULT_RING, 100, new []
                    {
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_RING, 0, 0, 0, 0, LightingEffect.WAVE, 0),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_RING, 1, 0, 77, 191, LightingEffect.WAVE, 2),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_RING, 2, 0, 0, 191, LightingEffect.SPIN_CLOCKWISE, 3),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_RING, 3, 0, 0, 191, LightingEffect.SPIN_COUNTER_CLOCKWISE, 6)
                    }),

                    new LIGHTING_PARAMETER(LEDGroup.DEFAULT_NOTCH, 100, new []
                    {
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_NOTCH, 0, 0, 0, 0, LightingEffect.BREATHING, 0),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_NOTCH, 1, 0, 0, 255, LightingEffect.BREATHING, 1),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_NOTCH, 2, 0, 76, 255, LightingEffect.WAVE, 4)
                    })
                },
                true,
                false),

            new LIGHTING_PRESET_DATA(
                "SNIPER",
                "0e55b9ae-e658-423a-aba8-d3e1a85d1717",
                false,
                new LIGHTING_PARAMETER[3]
                {
                    new LIGHTING_PARAMETER(LEDGroup.DEFAULT_LOGO, 100, new []
                    {
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_LOGO, 0, 0, 127, 34, LightingEffect.BREATHING, 0),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_LOGO, 1, 0, 0, 0, LightingEffect.SOLID, 4)
                    }),

                    new LIGHTING_PARAMETER(LEDGroup.DEFAULT_RING, 60, new []
                    {
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_RING, 0, 120, 128, 0, LightingEffect.SPIN_CLOCKWISE, 0),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_RING, 1, 0, 0, 0, LightingEffect.SOLID, 2)
                    }),

                    new LIGHTING_PARAMETER(LEDGroup.DEFAULT_NOTCH, 100, new []
                    {
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_NOTCH, 0, 0, 0, 0, LightingEffect.SOLID, 0),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_NOTCH, 1, 0, 128, 25, LightingEffect.BREATHING, 8)
                    })
                },
                true,
                false),

            new LIGHTING_PRESET_DATA(
                "SPECTRUM",
                "2cad46d4-3e9a-4edd-9223-54581c6adca4",
                false,
                new LIGHTING_PARAMETER[3]
                {
                    new LIGHTING_PARAMETER(LEDGroup.DEFAULT_LOGO, 60, new []
                    {
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_LOGO, 0, 30, 255, 0, LightingEffect.WAVE, 0),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_LOGO, 1, 255, 255, 0, LightingEffect.WAVE, 1),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_LOGO, 2, 255, 76, 0, LightingEffect.WAVE, 2),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_LOGO, 3, 255, 0, 0, LightingEffect.WAVE, 3),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_LOGO, 4, 255, 0, 128, LightingEffect.WAVE, 4),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_LOGO, 5, 231, 0, 255, LightingEffect.WAVE, 5),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_LOGO, 6, 115, 0, 191, LightingEffect.WAVE, 6),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_LOGO, 7, 51, 0, 255, LightingEffect.WAVE, 7),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_LOGO, 8, 0, 255, 255, LightingEffect.WAVE, 8),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_LOGO, 9, 0, 191, 19, LightingEffect.WAVE, 9)
                    }),

                    new LIGHTING_PARAMETER(LEDGroup.DEFAULT_RING, 80, new []
                    {
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_RING, 0, 83, 141, 0, LightingEffect.SOLID, 0),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_RING, 1, 255, 179, 0, LightingEffect.BREATHING, 1),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_RING, 2, 255, 25, 0, LightingEffect.BREATHING, 2),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_RING, 3, 255, 0, 76, LightingEffect.BREATHING, 3),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_RING, 4, 255, 0, 255, LightingEffect.BREATHING, 4),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_RING, 5, 153, 0, 255, LightingEffect.BREATHING, 5),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_RING, 6, 0, 0, 255, LightingEffect.BREATHING, 6),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_RING, 7, 0, 205, 255, LightingEffect.BREATHING, 7),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_RING, 8, 0, 255, 153, LightingEffect.BREATHING, 8),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_RING, 9, 0, 255, 25, LightingEffect.BREATHING, 9)
                    }),

                    new LIGHTING_PARAMETER(LEDGroup.DEFAULT_NOTCH, 100, new []
                    {
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_NOTCH, 0, 0, 0, 0, LightingEffect.WAVE, 0),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_NOTCH, 1, 0, 255, 203, LightingEffect.WAVE, 8)
                    })
                },
                true,
                false),

            new LIGHTING_PRESET_DATA(
                "DYSTOPIA",
                "ad3698a0-c5b5-4b29-8fce-47ca59a58574",
                false,
                new LIGHTING_PARAMETER[3]
                {
                    new LIGHTING_PARAMETER(LEDGroup.DEFAULT_LOGO, 70, new []
                    {
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_LOGO, 0, 255, 255, 0, LightingEffect.GLITCH, 0),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_LOGO, 1, 255, 51, 0, LightingEffect.BREATHING, 7)
                    }),

                    new LIGHTING_PARAMETER(LEDGroup.DEFAULT_RING, 100, new []
                    {
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_RING, 0, 255, 51, 0, LightingEffect.SPIN_CLOCKWISE, 0),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_RING, 1, 255, 255, 0, LightingEffect.GLITCH, 8)
                    }),

                    new LIGHTING_PARAMETER(LEDGroup.DEFAULT_NOTCH, 50, new []
                    {
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_NOTCH, 0, 255, 51, 0, LightingEffect.WAVE, 0),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_NOTCH, 1, 230, 255, 0, LightingEffect.GLITCH, 6),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_NOTCH, 2, 255, 52, 0, LightingEffect.WAVE, 8)
                    })
                },
                true,
                false),

            new LIGHTING_PRESET_DATA(
                "STRATEGIC CONTROL",
                "9616c189-1629-4e3b-b78e-48d0e60a922c",
                false,
                new LIGHTING_PARAMETER[3]
                {
                    new LIGHTING_PARAMETER(LEDGroup.DEFAULT_LOGO, 50, new []
                    {
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_LOGO, 0, 30, 255, 0, LightingEffect.BREATHING, 0),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_LOGO, 1, 191, 0, 134, LightingEffect.BREATHING, 4),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_LOGO, 2, 255, 0, 102, LightingEffect.BREATHING, 5),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_LOGO, 3, 51, 0, 255, LightingEffect.BREATHING, 7),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_LOGO, 4, 0, 255, 255, LightingEffect.BREATHING, 8)
                    }),

                    new LIGHTING_PARAMETER(LEDGroup.DEFAULT_RING, 80, new []
                    {
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_RING, 0, 255, 0, 179, LightingEffect.WAVE, 0),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_RING, 1, 51, 255, 0, LightingEffect.WAVE, 2),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_RING, 2, 0, 255, 152, LightingEffect.SPIN_COUNTER_CLOCKWISE, 4)
                    }),

                    new LIGHTING_PARAMETER(LEDGroup.DEFAULT_NOTCH, 50, new []
                    {
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_NOTCH, 0, 0, 0, 0, LightingEffect.SOLID, 0)
                    })
                },
                true,
                false),

            new LIGHTING_PRESET_DATA(
                "ARENA",
                "7b95a4d1-7240-4552-a751-5a582c4e1b2d",
                false,
                new LIGHTING_PARAMETER[3]
                {
                    new LIGHTING_PARAMETER(LEDGroup.DEFAULT_LOGO, 80, new []
                    {
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_LOGO, 0, 0, 0, 0, LightingEffect.SOLID, 0),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_LOGO, 1, 191, 0, 77, LightingEffect.GLITCH, 3),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_LOGO, 2, 0, 0, 0, LightingEffect.SOLID, 8)
                    }),

                    new LIGHTING_PARAMETER(LEDGroup.DEFAULT_RING, 100, new []
                    {
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_RING, 0, 0, 152, 255, LightingEffect.WAVE, 0),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_RING, 1, 0, 90, 118, LightingEffect.WAVE, 4)
                    }),

                    new LIGHTING_PARAMETER(LEDGroup.DEFAULT_NOTCH, 60, new []
                    {
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_NOTCH, 0, 0, 126, 255, LightingEffect.WAVE, 0)
                    })
                },
                true,
                false)
        };

        /// <summary>
        /// Name equals the first entry of Q400_SERIES_DEFAULT_LIGHTING_PRESETS, which is SOUND IS
        /// SURVIVAL. It is a separate STRING object from the other families' defaults that carry
        /// the same text.
        /// </summary>
        public static readonly STRING Q400_SERIES_DEFAULT_LIGHTING_PRESET = new() { Name = "SOUND IS SURVIVAL" };
        /// <summary>
        /// Four presets, each built with a single DEFAULT_LOGO parameter; the LIGHTING_PARAMETER[1]
        /// size must match that one entry. The order here is SOUND IS SURVIVAL, DYSTOPIA, SNIPER,
        /// SPECTRUM, unlike the Q910 arrays. So the same index names a different preset in
        /// different arrays: index 1 is DYSTOPIA here but SNIPER in Q910_DEFAULT_LIGHTING_PRESETS.
        /// SOUND IS SURVIVAL has five SOLID frames at 0, 2, 4, 6, 8. The middle frame uses 255, 0,
        /// 204 and the others use 51, 255, 204. Every id string here is unique to this array.
        /// </summary>
        public static readonly LIGHTING_PRESET_DATA[] Q400_SERIES_DEFAULT_LIGHTING_PRESETS = new LIGHTING_PRESET_DATA[4]
        {
            new LIGHTING_PRESET_DATA(
                "SOUND IS SURVIVAL",
                "3b5180c9-a8ff-4f92-8abf-bb59b548048d",
                false,
                new LIGHTING_PARAMETER[1]
                {
                    new LIGHTING_PARAMETER(LEDGroup.DEFAULT_LOGO, 100, new []
                    {
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_LOGO, 0, 51, 255, 204, LightingEffect.SOLID, 0),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_LOGO, 1, 51, 255, 204, LightingEffect.SOLID, 2),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_LOGO, 2, 255, 0, 204, LightingEffect.SOLID, 4),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_LOGO, 3, 51, 255, 204, LightingEffect.SOLID, 6),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_LOGO, 4, 51, 255, 204, LightingEffect.SOLID, 8)
                    })
                },
                true,
                false),

            new LIGHTING_PRESET_DATA(
                "DYSTOPIA",
                "69762e3d-7506-4ec6-a315-53ca0238c731",
                false,
                new LIGHTING_PARAMETER[1]
                {
                    new LIGHTING_PARAMETER(LEDGroup.DEFAULT_LOGO, 100, new []
                    {
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_LOGO, 0, 255, 25, 0, LightingEffect.BREATHING, 0),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_LOGO, 1, 255, 127, 0, LightingEffect.BREATHING, 5)
                    })
                },
                true,
                false),

            new LIGHTING_PRESET_DATA(
                "SNIPER",
                "4117e44f-8c0e-44e7-aff8-2d32b2aa699b",
                false,
                new LIGHTING_PARAMETER[1]
                {
                    new LIGHTING_PARAMETER(LEDGroup.DEFAULT_LOGO, 100, new []
                    {
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_LOGO, 0, 77, 128, 0, LightingEffect.BREATHING, 0),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_LOGO, 1, 0, 0, 0, LightingEffect.BREATHING, 4),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_LOGO, 2, 0, 128, 73, LightingEffect.BREATHING, 7)
                    })
                },
                true,
                false),

            new LIGHTING_PRESET_DATA(
                "SPECTRUM",
                "a870610a-4088-4c30-ada4-363c6ed17e91",
                false,
                new LIGHTING_PARAMETER[1]
                {
                    new LIGHTING_PARAMETER(LEDGroup.DEFAULT_LOGO, 60, new []
                    {
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_LOGO, 0, 30, 255, 0, LightingEffect.BREATHING, 0),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_LOGO, 1, 255, 0, 0, LightingEffect.BREATHING, 2),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_LOGO, 2, 191, 0, 134, LightingEffect.BREATHING, 4),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_LOGO, 3, 51, 0, 255, LightingEffect.BREATHING, 6),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_LOGO, 4, 0, 255, 255, LightingEffect.BREATHING, 8)
                    })
                },
                true,
                false)
        };

        /// <summary>
        /// Name matches the first entry of Q600_SERIES_DEFAULT_LIGHTING_PRESETS.
        /// Q610_DEFAULT_LIGHTING_PRESET holds the same text in a separate STRING object.
        /// </summary>
        public static readonly STRING Q600_SERIES_DEFAULT_LIGHTING_PRESET = new()
        {
            Name = "SOUND IS SURVIVAL"
        };
        /// <summary>
        /// Same four names in the same order as Q400_SERIES_DEFAULT_LIGHTING_PRESETS, each with a
        /// single logo parameter. DYSTOPIA, SNIPER and SPECTRUM repeat the Q400 numbers and effects
        /// exactly. SOUND IS SURVIVAL keeps the Q400 values and positions, but uses WAVE instead of
        /// SOLID in all five frames. All four id strings differ from the Q400 ones, so the ids keep
        /// the two arrays apart even where the content matches. Q610_DEFAULT_LIGHTING_PRESETS
        /// refers to this very array, so element changes here also show up there.
        /// </summary>
        public static readonly LIGHTING_PRESET_DATA[] Q600_SERIES_DEFAULT_LIGHTING_PRESETS = new LIGHTING_PRESET_DATA[4]
        {
            new LIGHTING_PRESET_DATA(
                "SOUND IS SURVIVAL",
                "60702655-d404-4a46-bcc8-c41610f431ba",
                false,
                new LIGHTING_PARAMETER[1]
                {
                    new LIGHTING_PARAMETER(LEDGroup.DEFAULT_LOGO, 100, new []
                    {
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_LOGO, 0, 51, 255, 204, LightingEffect.WAVE, 0),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_LOGO, 1, 51, 255, 204, LightingEffect.WAVE, 2),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_LOGO, 2, 255, 0, 204, LightingEffect.WAVE, 4),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_LOGO, 3, 51, 255, 204, LightingEffect.WAVE, 6),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_LOGO, 4, 51, 255, 204, LightingEffect.WAVE, 8)
                    })
                },
                true,
                false),

            new LIGHTING_PRESET_DATA(
                "DYSTOPIA",
                "dce85f25-1429-4cba-afff-291789256293",
                false,
                new LIGHTING_PARAMETER[1]
                {
                    new LIGHTING_PARAMETER(LEDGroup.DEFAULT_LOGO, 100, new []
                    {
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_LOGO, 0, 255, 25, 0, LightingEffect.BREATHING, 0),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_LOGO, 1, 255, 127, 0, LightingEffect.BREATHING, 5)
                    })
                },
                true,
                false),

            new LIGHTING_PRESET_DATA(
                "SNIPER",
                "05aa486e-685b-4e21-a5f6-91dd14d64d6f",
                false,
                new LIGHTING_PARAMETER[1]
                {
                    new LIGHTING_PARAMETER(LEDGroup.DEFAULT_LOGO, 100, new []
                    {
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_LOGO, 0, 77, 128, 0, LightingEffect.BREATHING, 0),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_LOGO, 1, 0, 0, 0, LightingEffect.BREATHING, 4),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_LOGO, 2, 0, 128, 73, LightingEffect.BREATHING, 7)
                    })
                },
                true,
                false),

            new LIGHTING_PRESET_DATA(
                "SPECTRUM",
                "a0290a6e-e0de-41a7-8d97-de432f9d0d4f",
                false,
                new LIGHTING_PARAMETER[1]
                {
                    new LIGHTING_PARAMETER(LEDGroup.DEFAULT_LOGO, 60, new []
                    {
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_LOGO, 0, 30, 255, 0, LightingEffect.BREATHING, 0),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_LOGO, 1, 255, 0, 0, LightingEffect.BREATHING, 2),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_LOGO, 2, 191, 0, 134, LightingEffect.BREATHING, 4),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_LOGO, 3, 51, 0, 255, LightingEffect.BREATHING, 6),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_LOGO, 4, 0, 255, 255, LightingEffect.BREATHING, 8)
                    })
                },
                true,
                false)
        };

        /// <summary>
        /// This is a new STRING object, even though the array below is shared with Q600. A
        /// reference comparison with Q600_SERIES_DEFAULT_LIGHTING_PRESET is therefore false while
        /// the two Name values are equal. Its text must stay in step with the first entry of the
        /// shared array by hand.
        /// </summary>
        public static readonly STRING Q610_DEFAULT_LIGHTING_PRESET = new() { Name = "SOUND IS SURVIVAL" };
        /// <summary>
        /// This is a reference copy, not a new array: both fields point at one object, and writing
        /// an element through either is seen through both. It relies on
        /// Q600_SERIES_DEFAULT_LIGHTING_PRESETS being initialized earlier in the file. Moved above
        /// that declaration, this field would be initialized to null.
        /// </summary>
        public static readonly LIGHTING_PRESET_DATA[] Q610_DEFAULT_LIGHTING_PRESETS = Q600_SERIES_DEFAULT_LIGHTING_PRESETS; // Q610 uses same as Q600

        /// <summary>
        /// Name matches the first entry of Q800_SERIES_DEFAULT_LIGHTING_PRESETS.
        /// Q810_DEFAULT_LIGHTING_PRESET repeats the text in its own object.
        /// </summary>
        public static readonly STRING Q800_SERIES_DEFAULT_LIGHTING_PRESET = new() { Name = "SOUND IS SURVIVAL" };
        /// <summary>
        /// Five presets, each with exactly two parameters, DEFAULT_LOGO then DEFAULT_RING, and no
        /// notch group. The order is SOUND IS SURVIVAL, SNIPER, SPECTRUM, DYSTOPIA, ARENA, with no
        /// STRATEGIC CONTROL, so index 4 is ARENA here but STRATEGIC CONTROL in the Q910 arrays.
        /// SOUND IS SURVIVAL's ring repeats its logo's five value sets at 0, 2, 4, 6, 8 with
        /// SPIN_COUNTER_CLOCKWISE. ARENA's logo is a single GLITCH frame. Its ring ends with the
        /// only RISE key frame in this class. Q810_DEFAULT_LIGHTING_PRESETS aliases this array.
        /// </summary>
        public static readonly LIGHTING_PRESET_DATA[] Q800_SERIES_DEFAULT_LIGHTING_PRESETS = new LIGHTING_PRESET_DATA[5]
        {
            new LIGHTING_PRESET_DATA(
                "SOUND IS SURVIVAL",
                "f99ee63f-4553-402b-9a48-5756b4719d1d",
                false,
                new LIGHTING_PARAMETER[2]
                {
                    new LIGHTING_PARAMETER(LEDGroup.DEFAULT_LOGO, 100, new []
                    {
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_LOGO, 0, 51, 255, 204, LightingEffect.WAVE, 0),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_LOGO, 1, 51, 255, 204, LightingEffect.WAVE, 2),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_LOGO, 2, 255, 0, 204, LightingEffect.WAVE, 4),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_LOGO, 3, 51, 255, 204, LightingEffect.WAVE, 6),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_LOGO, 4, 51, 255, 204, LightingEffect.WAVE, 8)
                    }),

                    new LIGHTING_PARAMETER(LEDGroup.DEFAULT_RING, 100, new []
                    {
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_RING, 0, 51, 255, 204, LightingEffect.SPIN_COUNTER_CLOCKWISE, 0),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_RING, 1, 51, 255, 204, LightingEffect.SPIN_COUNTER_CLOCKWISE, 2),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_RING, 2, 255, 0, 204, LightingEffect.SPIN_COUNTER_CLOCKWISE, 4),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_RING, 3, 51, 255, 204, LightingEffect.SPIN_COUNTER_CLOCKWISE, 6),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_RING, 4, 51, 255, 204, LightingEffect.SPIN_COUNTER_CLOCKWISE, 8)
                    })
                },
                true,
                false),

            new LIGHTING_PRESET_DATA(
                "SNIPER",
                "8800ef6c-101d-4d84-a900-fe8ea9edd3b8",
                false,
                new LIGHTING_PARAMETER[2]
                {
                    new LIGHTING_PARAMETER(LEDGroup.DEFAULT_LOGO, 40, new []
                    {
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_LOGO, 0, 0, 106, 128, LightingEffect.WAVE, 0),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_LOGO, 1, 0, 0, 0, LightingEffect.SOLID, 2)
                    }),

                    new LIGHTING_PARAMETER(LEDGroup.DEFAULT_RING, 40, new []
                    {
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_RING, 0, 0, 0, 0, LightingEffect.SOLID, 0),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_RING, 1, 255, 254, 0, LightingEffect.SPIN_COUNTER_CLOCKWISE, 8)
                    })
                },
                true,
                false),

            new LIGHTING_PRESET_DATA(
                "SPECTRUM",
                "c315f953-813a-46d2-bf09-c4189157dab3",
                false,
                new LIGHTING_PARAMETER[2]
                {
                    new LIGHTING_PARAMETER(LEDGroup.DEFAULT_LOGO, 50, new []
                    {
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_LOGO, 0, 153, 255, 0, LightingEffect.BREATHING, 0),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_LOGO, 1, 255, 0, 0, LightingEffect.WAVE, 2),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_LOGO, 2, 255, 0, 255, LightingEffect.BREATHING, 4),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_LOGO, 3, 26, 0, 255, LightingEffect.WAVE, 6),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_LOGO, 4, 0, 232, 255, LightingEffect.WAVE, 8)
                    }),

                    new LIGHTING_PARAMETER(LEDGroup.DEFAULT_RING, 50, new []
                    {
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_RING, 0, 153, 255, 0, LightingEffect.SPIN_CLOCKWISE, 0),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_RING, 1, 255, 0, 0, LightingEffect.SPIN_CLOCKWISE, 2),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_RING, 2, 255, 0, 255, LightingEffect.SPIN_CLOCKWISE, 4),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_RING, 3, 0, 51, 255, LightingEffect.SPIN_CLOCKWISE, 6),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_RING, 4, 0, 255, 181, LightingEffect.SPIN_CLOCKWISE, 8)
                    })
                },
                true,
                false),

            new LIGHTING_PRESET_DATA(
                "DYSTOPIA",
                "ad17c839-297b-4e31-8882-7d93bc7987e2",
                false,
                new LIGHTING_PARAMETER[2]
                {
                    new LIGHTING_PARAMETER(LEDGroup.DEFAULT_LOGO, 80, new []
                    {
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_LOGO, 0, 255, 51, 0, LightingEffect.SOLID, 0),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_LOGO, 1, 255, 51, 0, LightingEffect.BREATHING, 2),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_LOGO, 2, 255, 51, 0, LightingEffect.SOLID, 4)
                    }),

                    new LIGHTING_PARAMETER(LEDGroup.DEFAULT_RING, 60, new []
                    {
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_RING, 0, 204, 255, 0, LightingEffect.SPIN_COUNTER_CLOCKWISE, 0),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_RING, 1, 255, 50, 0, LightingEffect.WAVE, 3),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_RING, 2, 204, 255, 0, LightingEffect.SPIN_COUNTER_CLOCKWISE, 7)
                    })
                },
                true,
                false),

            new LIGHTING_PRESET_DATA(
                "ARENA",
                "e8f100f5-adcf-4b0f-90fb-4fd64f4834fb",
                false,
                new LIGHTING_PARAMETER[2]
                {
                    new LIGHTING_PARAMETER(LEDGroup.DEFAULT_LOGO, 70, new []
                    {
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_LOGO, 0, 255, 0, 153, LightingEffect.GLITCH, 0)
                    }),

                    new LIGHTING_PARAMETER(LEDGroup.DEFAULT_RING, 100, new []
                    {
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_RING, 0, 0, 191, 172, LightingEffect.GLITCH, 0),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_RING, 1, 0, 255, 51, LightingEffect.SPIN_COUNTER_CLOCKWISE, 5),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_RING, 2, 179, 255, 0, LightingEffect.RISE, 8)
                    })
                },
                true,
                false)
        };

        /// <summary>
        /// Separate STRING instance from Q800_SERIES_DEFAULT_LIGHTING_PRESET with the same Name.
        /// Sharing the array below does not make these objects shared.
        /// </summary>
        public static readonly STRING Q810_DEFAULT_LIGHTING_PRESET = new() { Name = "SOUND IS SURVIVAL" };
        /// <summary>
        /// This shares the Q800 array by reference, so each element edit through either field is
        /// seen by both. Static initializers run in text order, and that is why this line must stay
        /// below the Q800 array's declaration. Placed earlier, it would capture null.
        /// </summary>
        public static readonly LIGHTING_PRESET_DATA[] Q810_DEFAULT_LIGHTING_PRESETS = Q800_SERIES_DEFAULT_LIGHTING_PRESETS; // Q810 uses same as Q800

        /// <summary>
        /// Name equals the first preset's name in QONE_DEFAULT_LIGHTING_PRESETS.
        /// </summary>
        public static readonly STRING QONE_DEFAULT_LIGHTING_PRESET = new()
        {
            Name = "SOUND IS SURVIVAL"
        };
        /// <summary>
        /// The six presets match Q910_DEFAULT_LIGHTING_PRESETS in names, order, parameter layout
        /// and every key-frame number. For example, both start SOUND IS SURVIVAL with a single
        /// SOLID logo frame of 0, 255, 202. The difference is that all six id strings here are new,
        /// whereas Q910X and Q910P reuse five of Q910's ids. This is also a separately built array
        /// rather than an alias, so an edit to a Q910 preset is not reflected here unless it is
        /// made in both places.
        /// </summary>
        public static readonly LIGHTING_PRESET_DATA[] QONE_DEFAULT_LIGHTING_PRESETS = new LIGHTING_PRESET_DATA[6]
        {
            new LIGHTING_PRESET_DATA(
                "SOUND IS SURVIVAL",
                "4821340f-74d9-40b7-afd8-f107d0e2dee3",
                false,
                new LIGHTING_PARAMETER[3]
                {
                    new LIGHTING_PARAMETER(LEDGroup.DEFAULT_LOGO, 100, new []
                    {
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_LOGO, 0, 0, 255, 202, LightingEffect.SOLID, 0)
                    }),

                    new LIGHTING_PARAMETER(LEDGroup.DEFAULT_RING, 100, new []
                    {
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_RING, 0, 255, 0, 153, LightingEffect.SPIN_CLOCKWISE, 0),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_RING, 1, 0, 255, 230, LightingEffect.SPIN_CLOCKWISE, 2)
                    }),

                    new LIGHTING_PARAMETER(LEDGroup.DEFAULT_NOTCH, 100, new []
                    {
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_NOTCH, 0, 0, 255, 255, LightingEffect.BREATHING, 0),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_NOTCH, 1, 0, 0, 0, LightingEffect.WAVE, 2)
                    })
                },
                true,
                false),

            new LIGHTING_PRESET_DATA(
                "SNIPER",
                "e08783dc-ee64-482a-ac8e-6c545adea0db",
                false,
                new LIGHTING_PARAMETER[3]
                {
                    new LIGHTING_PARAMETER(LEDGroup.DEFAULT_LOGO, 100, new []
                    {
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_LOGO, 0, 0, 127, 34, LightingEffect.BREATHING, 0),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_LOGO, 1, 0, 0, 0, LightingEffect.SOLID, 4)
                    }),

                    new LIGHTING_PARAMETER(LEDGroup.DEFAULT_RING, 60, new []
                    {
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_RING, 0, 120, 128, 0, LightingEffect.SPIN_CLOCKWISE, 0),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_RING, 1, 0, 0, 0, LightingEffect.SOLID, 2)
                    }),

                    new LIGHTING_PARAMETER(LEDGroup.DEFAULT_NOTCH, 100, new []
                    {
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_NOTCH, 0, 0, 0, 0, LightingEffect.SOLID, 0),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_NOTCH, 1, 0, 128, 25, LightingEffect.BREATHING, 8)
                    })
                },
                true,
                false),

            new LIGHTING_PRESET_DATA(
                "SPECTRUM",
                "ab177469-9546-40db-afe1-4e29ac0f5664",
                false,
                new LIGHTING_PARAMETER[3]
                {
                    new LIGHTING_PARAMETER(LEDGroup.DEFAULT_LOGO, 60, new []
                    {
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_LOGO, 0, 30, 255, 0, LightingEffect.WAVE, 0),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_LOGO, 1, 255, 255, 0, LightingEffect.WAVE, 1),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_LOGO, 2, 255, 76, 0, LightingEffect.WAVE, 2),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_LOGO, 3, 255, 0, 0, LightingEffect.WAVE, 3),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_LOGO, 4, 255, 0, 128, LightingEffect.WAVE, 4),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_LOGO, 5, 231, 0, 255, LightingEffect.WAVE, 5),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_LOGO, 6, 115, 0, 191, LightingEffect.WAVE, 6),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_LOGO, 7, 51, 0, 255, LightingEffect.WAVE, 7),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_LOGO, 8, 0, 255, 255, LightingEffect.WAVE, 8),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_LOGO, 9, 0, 191, 19, LightingEffect.WAVE, 9)
                    }),

                    new LIGHTING_PARAMETER(LEDGroup.DEFAULT_RING, 80, new []
                    {
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_RING, 0, 83, 141, 0, LightingEffect.SOLID, 0),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_RING, 1, 255, 179, 0, LightingEffect.BREATHING, 1),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_RING, 2, 255, 25, 0, LightingEffect.BREATHING, 2),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_RING, 3, 255, 0, 76, LightingEffect.BREATHING, 3),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_RING, 4, 255, 0, 255, LightingEffect.BREATHING, 4),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_RING, 5, 153, 0, 255, LightingEffect.BREATHING, 5),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_RING, 6, 0, 0, 255, LightingEffect.BREATHING, 6),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_RING, 7, 0, 205, 255, LightingEffect.BREATHING, 7),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_RING, 8, 0, 255, 153, LightingEffect.BREATHING, 8),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_RING, 9, 0, 255, 25, LightingEffect.BREATHING, 9)
                    }),

                    new LIGHTING_PARAMETER(LEDGroup.DEFAULT_NOTCH, 100, new []
                    {
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_NOTCH, 0, 0, 0, 0, LightingEffect.WAVE, 0),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_NOTCH, 1, 0, 255, 203, LightingEffect.WAVE, 8)
                    })
                },
                true,
                false),

            new LIGHTING_PRESET_DATA(
                "DYSTOPIA",
                "780d55b5-5a38-440f-8b31-dd688a42ccd0",
                false,
                new LIGHTING_PARAMETER[3]
                {
                    new LIGHTING_PARAMETER(LEDGroup.DEFAULT_LOGO, 70, new []
                    {
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_LOGO, 0, 255, 255, 0, LightingEffect.GLITCH, 0),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_LOGO, 1, 255, 51, 0, LightingEffect.BREATHING, 7)
                    }),

                    new LIGHTING_PARAMETER(LEDGroup.DEFAULT_RING, 100, new []
                    {
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_RING, 0, 255, 51, 0, LightingEffect.SPIN_CLOCKWISE, 0),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_RING, 1, 255, 255, 0, LightingEffect.GLITCH, 8)
                    }),

                    new LIGHTING_PARAMETER(LEDGroup.DEFAULT_NOTCH, 50, new []
                    {
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_NOTCH, 0, 255, 51, 0, LightingEffect.WAVE, 0),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_NOTCH, 1, 230, 255, 0, LightingEffect.GLITCH, 6),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_NOTCH, 2, 255, 52, 0, LightingEffect.WAVE, 8)
                    })
                },
                true,
                false),

            new LIGHTING_PRESET_DATA(
                "STRATEGIC CONTROL",
                "f2473223-6aa0-4264-a8e3-20b8940a7355",
                false,
                new LIGHTING_PARAMETER[3]
                {
                    new LIGHTING_PARAMETER(LEDGroup.DEFAULT_LOGO, 50, new []
                    {
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_LOGO, 0, 30, 255, 0, LightingEffect.BREATHING, 0),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_LOGO, 1, 191, 0, 134, LightingEffect.BREATHING, 4),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_LOGO, 2, 255, 0, 102, LightingEffect.BREATHING, 5),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_LOGO, 3, 51, 0, 255, LightingEffect.BREATHING, 7),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_LOGO, 4, 0, 255, 255, LightingEffect.BREATHING, 8)
                    }),

                    new LIGHTING_PARAMETER(LEDGroup.DEFAULT_RING, 80, new []
                    {
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_RING, 0, 255, 0, 179, LightingEffect.WAVE, 0),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_RING, 1, 51, 255, 0, LightingEffect.WAVE, 2),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_RING, 2, 0, 255, 152, LightingEffect.SPIN_COUNTER_CLOCKWISE, 4)
                    }),

                    new LIGHTING_PARAMETER(LEDGroup.DEFAULT_NOTCH, 50, new []
                    {
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_NOTCH, 0, 0, 0, 0, LightingEffect.SOLID, 0)
                    })
                },
                true,
                false),

            new LIGHTING_PRESET_DATA(
                "ARENA",
                "dec116ac-294a-4945-a312-4036755de82c",
                false,
                new LIGHTING_PARAMETER[3]
                {
                    new LIGHTING_PARAMETER(LEDGroup.DEFAULT_LOGO, 80, new []
                    {
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_LOGO, 0, 0, 0, 0, LightingEffect.SOLID, 0),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_LOGO, 1, 191, 0, 77, LightingEffect.GLITCH, 3),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_LOGO, 2, 0, 0, 0, LightingEffect.SOLID, 8)
                    }),

                    new LIGHTING_PARAMETER(LEDGroup.DEFAULT_RING, 100, new []
                    {
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_RING, 0, 0, 152, 255, LightingEffect.WAVE, 0),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_RING, 1, 0, 90, 118, LightingEffect.WAVE, 4)
                    }),

                    new LIGHTING_PARAMETER(LEDGroup.DEFAULT_NOTCH, 60, new []
                    {
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_NOTCH, 0, 0, 126, 255, LightingEffect.WAVE, 0)
                    })
                },
                true,
                false)
        };



        /// <summary>
        /// Unlike the other families, the default Name here is DEFAULT, which is the name of the
        /// first QSTUDIO preset, not SOUND IS SURVIVAL.
        /// </summary>
        public static readonly STRING QSTUDIO_DEFAULT_LIGHTING_PRESET = new()
        {
            Name = "DEFAULT"
        };
        /// <summary>
        /// Same text as QSTUDIO_DEFAULT_LIGHTING_PRESET, but a separate object. It matches the
        /// first entry of QSTREAM_DEFAULT_LIGHTING_PRESETS.
        /// </summary>
        public static readonly STRING QSTREAM_DEFAULT_LIGHTING_PRESET = new()
        {
            Name = "DEFAULT"
        };
        /// <summary>
        /// Six presets: DEFAULT, SOUND IS SURVIVAL, SPECTRUM, DYSTOPIA, SNIPER, METEOR. Each has
        /// five parameters in a fixed order: DEFAULT_RING, MICROPHONE_MUTE_RING,
        /// HEADPHONE_VOLUME_RING, MICROPHONE_VOLUME_RING, VU_METER_RING. The mute ring is the same
        /// in all six: value 40 and one SOLID frame of 255, 0, 0. The VU ring always has three
        /// SOLID frames at 0, 5 and 8. DEFAULT, SPECTRUM and METEOR share identical settings for
        /// the last four groups. SOUND IS SURVIVAL, DYSTOPIA and SNIPER change some of them; for
        /// instance, DYSTOPIA's first VU frame is 255, 230, 0 instead of 0, 255, 0.
        /// </summary>
        public static readonly LIGHTING_PRESET_DATA[] QSTUDIO_DEFAULT_LIGHTING_PRESETS = new LIGHTING_PRESET_DATA[6]
        {
            new LIGHTING_PRESET_DATA(
                "DEFAULT",
                "1e2fe058-2a17-4b9a-939a-05da043bdff2",
                false,
                new LIGHTING_PARAMETER[5]
                {
                    new LIGHTING_PARAMETER(LEDGroup.DEFAULT_RING, 40, new []
                    {
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_RING, 0, 0, 255, 0, LightingEffect.SOLID, 0)
                    }),
                    new LIGHTING_PARAMETER(LEDGroup.MICROPHONE_MUTE_RING, 40, new []
                    {
                        new LIGHTING_KEY_FRAME(LEDGroup.MICROPHONE_MUTE_RING, 0, 255, 0, 0, LightingEffect.SOLID, 0)
                    }),
                    new LIGHTING_PARAMETER(LEDGroup.HEADPHONE_VOLUME_RING, 40, new []
                    {
                        new LIGHTING_KEY_FRAME(LEDGroup.HEADPHONE_VOLUME_RING, 0, 0, 255, 255, LightingEffect.SOLID, 0)
                    }),
                    new LIGHTING_PARAMETER(LEDGroup.MICROPHONE_VOLUME_RING, 40, new []
                    {
                        new LIGHTING_KEY_FRAME(LEDGroup.MICROPHONE_VOLUME_RING, 0, 255, 0, 255, LightingEffect.SOLID, 0)
                    }),
                    new LIGHTING_PARAMETER(LEDGroup.VU_METER_RING, 40, new []
                    {
                        new LIGHTING_KEY_FRAME(LEDGroup.VU_METER_RING, 0, 0, 255, 0, LightingEffect.SOLID, 0),
                        new LIGHTING_KEY_FRAME(LEDGroup.VU_METER_RING, 1, 255, 102, 0, LightingEffect.SOLID, 5),
                        new LIGHTING_KEY_FRAME(LEDGroup.VU_METER_RING, 2, 255, 0, 0, LightingEffect.SOLID, 8)
                    })
                },
                true,
                false),

            new LIGHTING_PRESET_DATA(
                "SOUND IS SURVIVAL",
                "a8d2e51b-4144-4399-8a90-ae0aaa964a2e",
                false,
                new LIGHTING_PARAMETER[5]
                {
                    new LIGHTING_PARAMETER(LEDGroup.DEFAULT_RING, 100, new []
                    {
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_RING, 0, 0, 255, 230, LightingEffect.SPIN_CLOCKWISE, 0),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_RING, 1, 0, 255, 230, LightingEffect.SPIN_CLOCKWISE, 2),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_RING, 2, 255, 0, 255, LightingEffect.SPIN_CLOCKWISE, 4),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_RING, 3, 0, 255, 230, LightingEffect.SPIN_CLOCKWISE, 6),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_RING, 4, 0, 255, 230, LightingEffect.WAVE, 8)
                    }),
                    new LIGHTING_PARAMETER(LEDGroup.MICROPHONE_MUTE_RING, 40, new []
                    {
                        new LIGHTING_KEY_FRAME(LEDGroup.MICROPHONE_MUTE_RING, 0, 255, 0, 0, LightingEffect.SOLID, 0)
                    }),
                    new LIGHTING_PARAMETER(LEDGroup.HEADPHONE_VOLUME_RING, 40, new []
                    {
                        new LIGHTING_KEY_FRAME(LEDGroup.HEADPHONE_VOLUME_RING, 0, 0, 255, 255, LightingEffect.SOLID, 0)
                    }),
                    new LIGHTING_PARAMETER(LEDGroup.MICROPHONE_VOLUME_RING, 40, new []
                    {
                        new LIGHTING_KEY_FRAME(LEDGroup.MICROPHONE_VOLUME_RING, 0, 255, 0, 255, LightingEffect.SOLID, 0)
                    }),
                    new LIGHTING_PARAMETER(LEDGroup.VU_METER_RING, 40, new []
                    {
                        new LIGHTING_KEY_FRAME(LEDGroup.VU_METER_RING, 0, 0, 255, 255, LightingEffect.SOLID, 0),
                        new LIGHTING_KEY_FRAME(LEDGroup.VU_METER_RING, 1, 255, 102, 0, LightingEffect.SOLID, 5),
                        new LIGHTING_KEY_FRAME(LEDGroup.VU_METER_RING, 2, 255, 0, 0, LightingEffect.SOLID, 8)
                    })
                },
                true,
                false),

            new LIGHTING_PRESET_DATA(
                "SPECTRUM",
                "c7b4a281-8189-40d5-a08b-66e98df2b769",
                false,
                new LIGHTING_PARAMETER[5]
                {
                    new LIGHTING_PARAMETER(LEDGroup.DEFAULT_RING, 50, new []
                    {
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_RING, 0, 72, 243, 0, LightingEffect.BREATHING, 0),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_RING, 1, 255, 37, 0, LightingEffect.BREATHING, 2),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_RING, 2, 255, 0, 255, LightingEffect.BREATHING, 4),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_RING, 3, 0, 51, 255, LightingEffect.BREATHING, 6),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_RING, 4, 0, 255, 181, LightingEffect.BREATHING, 8)
                    }),
                    new LIGHTING_PARAMETER(LEDGroup.MICROPHONE_MUTE_RING, 40, new []
                    {
                        new LIGHTING_KEY_FRAME(LEDGroup.MICROPHONE_MUTE_RING, 0, 255, 0, 0, LightingEffect.SOLID, 0)
                    }),
                    new LIGHTING_PARAMETER(LEDGroup.HEADPHONE_VOLUME_RING, 40, new []
                    {
                        new LIGHTING_KEY_FRAME(LEDGroup.HEADPHONE_VOLUME_RING, 0, 0, 255, 255, LightingEffect.SOLID, 0)
                    }),
                    new LIGHTING_PARAMETER(LEDGroup.MICROPHONE_VOLUME_RING, 40, new []
                    {
                        new LIGHTING_KEY_FRAME(LEDGroup.MICROPHONE_VOLUME_RING, 0, 255, 0, 255, LightingEffect.SOLID, 0)
                    }),
                    new LIGHTING_PARAMETER(LEDGroup.VU_METER_RING, 40, new []
                    {
                        new LIGHTING_KEY_FRAME(LEDGroup.VU_METER_RING, 0, 0, 255, 0, LightingEffect.SOLID, 0),
                        new LIGHTING_KEY_FRAME(LEDGroup.VU_METER_RING, 1, 255, 102, 0, LightingEffect.SOLID, 5),
                        new LIGHTING_KEY_FRAME(LEDGroup.VU_METER_RING, 2, 255, 0, 0, LightingEffect.SOLID, 8)
                    })
                },
                true,
                false),

            new LIGHTING_PRESET_DATA(
                "DYSTOPIA",
                "4dec229f-23bc-4b1c-b7ec-16c414e31d07",
                false,
                new LIGHTING_PARAMETER[5]
                {
                    new LIGHTING_PARAMETER(LEDGroup.DEFAULT_RING, 100, new []
                    {
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_RING, 0, 0, 255, 230, LightingEffect.SPIN_COUNTER_CLOCKWISE, 0),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_RING, 1, 255, 232, 0, LightingEffect.SPIN_COUNTER_CLOCKWISE, 2),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_RING, 2, 255, 25, 0, LightingEffect.SPIN_CLOCKWISE, 5),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_RING, 3, 230, 255, 0, LightingEffect.SPIN_CLOCKWISE, 7)
                    }),
                    new LIGHTING_PARAMETER(LEDGroup.MICROPHONE_MUTE_RING, 40, new []
                    {
                        new LIGHTING_KEY_FRAME(LEDGroup.MICROPHONE_MUTE_RING, 0, 255, 0, 0, LightingEffect.SOLID, 0)
                    }),
                    new LIGHTING_PARAMETER(LEDGroup.HEADPHONE_VOLUME_RING, 40, new []
                    {
                        new LIGHTING_KEY_FRAME(LEDGroup.HEADPHONE_VOLUME_RING, 0, 0, 255, 255, LightingEffect.SOLID, 0)
                    }),
                    new LIGHTING_PARAMETER(LEDGroup.MICROPHONE_VOLUME_RING, 40, new []
                    {
                        new LIGHTING_KEY_FRAME(LEDGroup.MICROPHONE_VOLUME_RING, 0, 255, 51, 0, LightingEffect.SOLID, 0)
                    }),
                    new LIGHTING_PARAMETER(LEDGroup.VU_METER_RING, 40, new []
                    {
                        new LIGHTING_KEY_FRAME(LEDGroup.VU_METER_RING, 0, 255, 230, 0, LightingEffect.SOLID, 0),
                        new LIGHTING_KEY_FRAME(LEDGroup.VU_METER_RING, 1, 255, 102, 0, LightingEffect.SOLID, 5),
                        new LIGHTING_KEY_FRAME(LEDGroup.VU_METER_RING, 2, 255, 0, 0, LightingEffect.SOLID, 8)
                    })
                },
                true,
                false),

            new LIGHTING_PRESET_DATA(
                "SNIPER",
                "74eefd97-1e60-4370-bb8a-dcdc7a11ad99",
                false,
                new LIGHTING_PARAMETER[5]
                {
                    new LIGHTING_PARAMETER(LEDGroup.DEFAULT_RING, 90, new []
                    {
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_RING, 0, 179, 255, 0, LightingEffect.BREATHING, 0),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_RING, 1, 0, 0, 0, LightingEffect.BREATHING, 4),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_RING, 2, 0, 154, 191, LightingEffect.WAVE, 5)
                    }),
                    new LIGHTING_PARAMETER(LEDGroup.MICROPHONE_MUTE_RING, 40, new []
                    {
                        new LIGHTING_KEY_FRAME(LEDGroup.MICROPHONE_MUTE_RING, 0, 255, 0, 0, LightingEffect.SOLID, 0)
                    }),
                    new LIGHTING_PARAMETER(LEDGroup.HEADPHONE_VOLUME_RING, 40, new []
                    {
                        new LIGHTING_KEY_FRAME(LEDGroup.HEADPHONE_VOLUME_RING, 0, 179, 255, 0, LightingEffect.SOLID, 0)
                    }),
                    new LIGHTING_PARAMETER(LEDGroup.MICROPHONE_VOLUME_RING, 40, new []
                    {
                        new LIGHTING_KEY_FRAME(LEDGroup.MICROPHONE_VOLUME_RING, 0, 25, 0, 255, LightingEffect.SOLID, 0)
                    }),
                    new LIGHTING_PARAMETER(LEDGroup.VU_METER_RING, 40, new []
                    {
                        new LIGHTING_KEY_FRAME(LEDGroup.VU_METER_RING, 0, 153, 255, 0, LightingEffect.SOLID, 0),
                        new LIGHTING_KEY_FRAME(LEDGroup.VU_METER_RING, 1, 0, 179, 255, LightingEffect.SOLID, 5),
                        new LIGHTING_KEY_FRAME(LEDGroup.VU_METER_RING, 2, 255, 0, 0, LightingEffect.SOLID, 8)
                    })
                },
                true,
                false),

            new LIGHTING_PRESET_DATA(
                "METEOR",
                "443aa75e-2eda-441c-9645-93dea2915e6f",
                false,
                new LIGHTING_PARAMETER[5]
                {
                    new LIGHTING_PARAMETER(LEDGroup.DEFAULT_RING, 80, new []
                    {
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_RING, 0, 0, 102, 255, LightingEffect.SOLID, 0),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_RING, 1, 0, 0, 0, LightingEffect.SPIN_CLOCKWISE, 2),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_RING, 2, 255, 0, 128, LightingEffect.SPIN_CLOCKWISE, 3),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_RING, 3, 255, 204, 0, LightingEffect.SPIN_CLOCKWISE, 5),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_RING, 4, 51, 255, 0, LightingEffect.SPIN_CLOCKWISE, 7),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_RING, 5, 0, 102, 255, LightingEffect.SOLID, 9)
                    }),
                    new LIGHTING_PARAMETER(LEDGroup.MICROPHONE_MUTE_RING, 40, new []
                    {
                        new LIGHTING_KEY_FRAME(LEDGroup.MICROPHONE_MUTE_RING, 0, 255, 0, 0, LightingEffect.SOLID, 0)
                    }),
                    new LIGHTING_PARAMETER(LEDGroup.HEADPHONE_VOLUME_RING, 40, new []
                    {
                        new LIGHTING_KEY_FRAME(LEDGroup.HEADPHONE_VOLUME_RING, 0, 0, 255, 255, LightingEffect.SOLID, 0)
                    }),
                    new LIGHTING_PARAMETER(LEDGroup.MICROPHONE_VOLUME_RING, 40, new []
                    {
                        new LIGHTING_KEY_FRAME(LEDGroup.MICROPHONE_VOLUME_RING, 0, 255, 0, 255, LightingEffect.SOLID, 0)
                    }),
                    new LIGHTING_PARAMETER(LEDGroup.VU_METER_RING, 40, new []
                    {
                        new LIGHTING_KEY_FRAME(LEDGroup.VU_METER_RING, 0, 0, 255, 0, LightingEffect.SOLID, 0),
                        new LIGHTING_KEY_FRAME(LEDGroup.VU_METER_RING, 1, 255, 102, 0, LightingEffect.SOLID, 5),
                        new LIGHTING_KEY_FRAME(LEDGroup.VU_METER_RING, 2, 255, 0, 0, LightingEffect.SOLID, 8)
                    })
                },
                true,
                false)
        };
        /// <summary>
        /// Same six names, in the same order, as QSTUDIO_DEFAULT_LIGHTING_PRESETS. Each preset has
        /// only two parameters, DEFAULT_RING then MICROPHONE_MUTE_RING, and the [2] sizes must
        /// match them. The mute ring repeats the studio one: 40, a single SOLID frame of 255, 0, 0.
        /// DEFAULT, SPECTRUM and METEOR reuse the studio default-ring frames value for value. SOUND
        /// IS SURVIVAL, DYSTOPIA and SNIPER use their own: for example, SOUND IS SURVIVAL here
        /// keeps the studio colours at 0, 2, 4, 6, 8 but uses SOLID throughout. Every id string is
        /// different from its studio counterpart.
        /// </summary>
        public static readonly LIGHTING_PRESET_DATA[] QSTREAM_DEFAULT_LIGHTING_PRESETS = new LIGHTING_PRESET_DATA[6]
        {
            new LIGHTING_PRESET_DATA(
                "DEFAULT",
                "d3e1626b-696a-4105-90f1-2e57f5fa706e",
                false,
                new LIGHTING_PARAMETER[2]
                {
                    new LIGHTING_PARAMETER(LEDGroup.DEFAULT_RING, 40, new []
                    {
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_RING, 0, 0, 255, 0, LightingEffect.SOLID, 0)
                    }),
                    new LIGHTING_PARAMETER(LEDGroup.MICROPHONE_MUTE_RING, 40, new []
                    {
                        new LIGHTING_KEY_FRAME(LEDGroup.MICROPHONE_MUTE_RING, 0, 255, 0, 0, LightingEffect.SOLID, 0)
                    })
                },
                true,
                false),

            new LIGHTING_PRESET_DATA(
                "SOUND IS SURVIVAL",
                "a82cdf4c-4d92-45a3-be12-05181ddbac03",
                false,
                new LIGHTING_PARAMETER[2]
                {
                    new LIGHTING_PARAMETER(LEDGroup.DEFAULT_RING, 100, new []
                    {
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_RING, 0, 0, 255, 230, LightingEffect.SOLID, 0),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_RING, 1, 0, 255, 230, LightingEffect.SOLID, 2),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_RING, 2, 255, 0, 255, LightingEffect.SOLID, 4),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_RING, 3, 0, 255, 230, LightingEffect.SOLID, 6),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_RING, 4, 0, 255, 230, LightingEffect.SOLID, 8)
                    }),
                    new LIGHTING_PARAMETER(LEDGroup.MICROPHONE_MUTE_RING, 40, new []
                    {
                        new LIGHTING_KEY_FRAME(LEDGroup.MICROPHONE_MUTE_RING, 0, 255, 0, 0, LightingEffect.SOLID, 0)
                    })
                },
                true,
                false),

            new LIGHTING_PRESET_DATA(
                "SPECTRUM",
                "70e3f8ad-b099-4fe8-b86a-e5cf880575d1",
                false,
                new LIGHTING_PARAMETER[2]
                {
                    new LIGHTING_PARAMETER(LEDGroup.DEFAULT_RING, 50, new []
                    {
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_RING, 0, 72, 243, 0, LightingEffect.BREATHING, 0),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_RING, 1, 255, 37, 0, LightingEffect.BREATHING, 2),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_RING, 2, 255, 0, 255, LightingEffect.BREATHING, 4),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_RING, 3, 0, 51, 255, LightingEffect.BREATHING, 6),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_RING, 4, 0, 255, 181, LightingEffect.BREATHING, 8)
                    }),
                    new LIGHTING_PARAMETER(LEDGroup.MICROPHONE_MUTE_RING, 40, new []
                    {
                        new LIGHTING_KEY_FRAME(LEDGroup.MICROPHONE_MUTE_RING, 0, 255, 0, 0, LightingEffect.SOLID, 0)
                    })
                },
                true,
                false),

            new LIGHTING_PRESET_DATA(
                "DYSTOPIA",
                "ff4b9154-1cbb-4d6a-9f54-578b200daf4e",
                false,
                new LIGHTING_PARAMETER[2]
                {
                    new LIGHTING_PARAMETER(LEDGroup.DEFAULT_RING, 80, new []
                    {
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_RING, 0, 255, 51, 0, LightingEffect.BREATHING, 0),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_RING, 1, 255, 128, 0, LightingEffect.BREATHING, 5)
                    }),
                    new LIGHTING_PARAMETER(LEDGroup.MICROPHONE_MUTE_RING, 40, new []
                    {
                        new LIGHTING_KEY_FRAME(LEDGroup.MICROPHONE_MUTE_RING, 0, 255, 0, 0, LightingEffect.SOLID, 0)
                    })
                },
                true,
                false),

            new LIGHTING_PRESET_DATA(
                "SNIPER",
                "78385019-b249-466e-8519-486e02107b85",
                false,
                new LIGHTING_PARAMETER[2]
                {
                    new LIGHTING_PARAMETER(LEDGroup.DEFAULT_RING, 70, new []
                    {
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_RING, 0, 77, 128, 0, LightingEffect.BREATHING, 0),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_RING, 1, 0, 0, 0, LightingEffect.SOLID, 4),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_RING, 2, 0, 128, 75, LightingEffect.BREATHING, 7)
                    }),
                    new LIGHTING_PARAMETER(LEDGroup.MICROPHONE_MUTE_RING, 40, new []
                    {
                        new LIGHTING_KEY_FRAME(LEDGroup.MICROPHONE_MUTE_RING, 0, 255, 0, 0, LightingEffect.SOLID, 0)
                    })
                },
                true,
                false),

            new LIGHTING_PRESET_DATA(
                "METEOR",
                "3337e42b-7706-4a68-a044-98a7c7f612cb",
                false,
                new LIGHTING_PARAMETER[2]
                {
                    new LIGHTING_PARAMETER(LEDGroup.DEFAULT_RING, 80, new []
                    {
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_RING, 0, 0, 102, 255, LightingEffect.SOLID, 0),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_RING, 1, 0, 0, 0, LightingEffect.SPIN_CLOCKWISE, 2),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_RING, 2, 255, 0, 128, LightingEffect.SPIN_CLOCKWISE, 3),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_RING, 3, 255, 204, 0, LightingEffect.SPIN_CLOCKWISE, 5),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_RING, 4, 51, 255, 0, LightingEffect.SPIN_CLOCKWISE, 7),
                        new LIGHTING_KEY_FRAME(LEDGroup.DEFAULT_RING, 5, 0, 102, 255, LightingEffect.SOLID, 9)
                    }),
                    new LIGHTING_PARAMETER(LEDGroup.MICROPHONE_MUTE_RING, 40, new []
                    {
                        new LIGHTING_KEY_FRAME(LEDGroup.MICROPHONE_MUTE_RING, 0, 255, 0, 0, LightingEffect.SOLID, 0)
                    })
                },
                true,
                false)
        };




        /// <summary>
        /// Two entries, one for each base-station group: BASE_STATION_BOOT with LABORATORY, and
        /// BASE_STATION_IDLE with QUANTUM_COMPUTING. Each pair is also present in
        /// BASE_STATION_DEFAULT_LIGHTING_PRESETS, as the first row of its group. Passing either
        /// pair to GetBaseStationDefaultData therefore finds a row instead of throwing. Changing an
        /// effect here without adding a matching row below would break that lookup for the new
        /// pair. The array has no explicit size, so entries can be added without editing a count.
        /// </summary>
        public static readonly LIGHTING2_EFFECT[] BASE_STATION_DEFAULT_EFFECTS = new LIGHTING2_EFFECT[]
        {
            new LIGHTING2_EFFECT(HIDV3LEDGroup.BASE_STATION_BOOT, HIDV3LEDEffect.LABORATORY),
            new LIGHTING2_EFFECT(HIDV3LEDGroup.BASE_STATION_IDLE, HIDV3LEDEffect.QUANTUM_COMPUTING)
        };

        /// <summary>
        /// Six rows, three per group. In each group, two named effects are built with 1 and 100 as
        /// their last arguments, and an EMPTY row is built with 0xff000000, 0 and 0. Each group and
        /// effect pair occurs only once, so First in GetBaseStationDefaultData never has to choose
        /// between matches. A duplicate pair added later would be unreachable through that method,
        /// because the earlier row wins. Literals like 0xFFFF0053 exceed int.MaxValue, so C# gives
        /// them type uint.
        /// </summary>
        public static readonly LIGHTING2_DATA[] BASE_STATION_DEFAULT_LIGHTING_PRESETS = new LIGHTING2_DATA[]
        {
            new LIGHTING2_DATA(HIDV3LEDGroup.BASE_STATION_BOOT, HIDV3LEDEffect.LABORATORY, 0xFFFF0053, 1, 100),
            new LIGHTING2_DATA(HIDV3LEDGroup.BASE_STATION_BOOT, HIDV3LEDEffect.ENGINE_INITIATION, 0xFFAF00FF, 1, 100),
            new LIGHTING2_DATA(HIDV3LEDGroup.BASE_STATION_BOOT, HIDV3LEDEffect.EMPTY, 0xff000000, 0, 0),

            new LIGHTING2_DATA(HIDV3LEDGroup.BASE_STATION_IDLE, HIDV3LEDEffect.QUANTUM_COMPUTING, 0xFFFF3450, 1, 100),
            new LIGHTING2_DATA(HIDV3LEDGroup.BASE_STATION_IDLE, HIDV3LEDEffect.SPACE_TRAVEL, 0xff00ffa4, 1, 100),
            new LIGHTING2_DATA(HIDV3LEDGroup.BASE_STATION_IDLE, HIDV3LEDEffect.EMPTY, 0xff000000, 0, 0)
        };

        /// <summary>
        /// This scans the six-row table in order and returns the first row whose Group and Effect
        /// both equal the arguments. If no row matches, Enumerable.First throws
        /// InvalidOperationException rather than returning a default value. For example, the pair
        /// BASE_STATION_IDLE and SPACE_TRAVEL returns the fifth row, whose third argument is
        /// 0xff00ffa4. The pair BASE_STATION_BOOT and QUANTUM_COMPUTING throws, because that effect
        /// is listed only under BASE_STATION_IDLE. EMPTY is valid for both groups, since each group
        /// has its own EMPTY row.
        /// </summary>
        public static LIGHTING2_DATA GetBaseStationDefaultData(HIDV3LEDGroup group, HIDV3LEDEffect effect) => BASE_STATION_DEFAULT_LIGHTING_PRESETS.First(preset => preset.Group == group && preset.Effect == effect);
    }
}
