/*
 * Supplies a fixed preset document as a version tag plus one JSON string; nothing here parses or
 * checks it. Each preset gives a game_platform, mostly a default_profile_id, an optional
 * display_name, and a match_rule split into windows and macos parts. Each part holds
 * profile_match_name entries made of a key and an optional value_list of target paths. The same
 * default_profile_id can appear on several presets, so different install layouts can share one
 * profile.
 */
namespace QECommon.Feature
{
    /// <summary>
    /// 云端 game_presets 获取失败时的本地兜底 JSON。
    /// </summary>
    internal static class GameDetectionDefaultCloudPresets
    {
        /// <summary>
        /// A text tag rather than a number, so any comparison with other config versions has to
        /// treat it as an opaque string; as a const, its value is compiled into every assembly that
        /// reads it.
        /// </summary>
        public const string CONFIG_VERSION = "local-default-game-presets";

        /// <summary>
        /// Each read returns the same verbatim literal, in which each doubled quote stands for one
        /// quote character. The keys come in two forms with different matching: a relative folder
        /// or sub-path, which Path.Combine joins to the anchor so the hit depends on where the
        /// process sits, and a rooted "C:/..." or "/Applications/..." path, which Path.Combine
        /// returns unchanged so only that fixed location can match. An entry read with an empty
        /// ValueList resolves to its key alone, and rooted value_list items likewise stay absolute
        /// after combining.
        /// </summary>
        public static string Json => @"{
    ""game_presets"": [
        {
            ""game_platform"": ""Steam"",
            ""default_profile_id"": ""8fab1224-ed8a-65ef-4c33-58862ef07e85"",
            ""match_rule"": {
                ""windows"": {
                    ""profile_match_name"": [
                        {
                            ""key"": ""Counter-Strike Global Offensive"",
                            ""value_list"": [
                                ""Counter-Strike Global Offensive/game/bin/win64/cs2.exe""
                            ]
                        }
                    ]
                }
            }
        },
        {
            ""game_platform"": ""Steam"",
            ""default_profile_id"": ""d132bc36-3ed6-0625-2776-a8b480e05b6a"",
            ""match_rule"": {
                ""windows"": {
                    ""profile_match_name"": [
                        {
                            ""key"": ""dota 2 beta"",
                            ""value_list"": [
                                ""dota 2 beta/game/bin/win64/dota2.exe""
                            ]
                        }
                    ]
                },
                ""macos"": {
                    ""profile_match_name"": [
                        {
                            ""key"": ""dota 2 beta"",
                            ""value_list"": [
                                ""dota 2 beta/game/bin/osx/dota2""
                            ]
                        }
                    ]
                }
            }
        },
        {
            ""game_platform"": ""Steam"",
            ""default_profile_id"": ""b32622a4-6319-6ab9-cd69-b6d78a306286"",
            ""match_rule"": {
                ""windows"": {
                    ""profile_match_name"": [
                        {
                            ""key"": ""Apex Legends"",
                            ""value_list"": [
                                ""Apex Legends/r5apex_dx12.exe""
                            ]
                        }
                    ]
                }
            }
        },
        {
            ""display_name"": ""Apex Legends"",
            ""game_platform"": ""Custom"",
            ""default_profile_id"": ""b32622a4-6319-6ab9-cd69-b6d78a306286"",
            ""match_rule"": {
                ""windows"": {
                    ""profile_match_name"": [
                        {
                            ""key"": ""C:/Program Files/EA Games/Apex Legends/r5apex_dx12.exe""
                        }
                    ]
                }
            }
        },
        {
            ""game_platform"": ""Steam"",
            ""default_profile_id"": ""fbc749dd-8181-536f-e413-2102b5eef39f"",
            ""match_rule"": {
                ""windows"": {
                    ""profile_match_name"": [
                        {
                            ""key"": ""PUBG"",
                            ""value_list"": [
                                ""PUBG/TslGame/Binaries/Win64/TslGame.exe""
                            ]
                        }
                    ]
                }
            }
        },
        {
            ""game_platform"": ""Epic"",
            ""default_profile_id"": ""fbc749dd-8181-536f-e413-2102b5eef39f"",
            ""match_rule"": {
                ""windows"": {
                    ""profile_match_name"": [
                        {
                            ""key"": ""TslGame/Binaries/Win64/ExecPubg.exe"",
                            ""value_list"": [
                                ""TslGame/Binaries/Win64/TslGame.exe""
                            ]
                        }
                    ]
                }
            }
        },
        {
            ""display_name"": ""WoW Retail"",
            ""game_platform"": ""Custom"",
            ""default_profile_id"": ""b093913b-f882-8891-7a4c-98e8b6583d83"",
            ""match_rule"": {
                ""windows"": {
                    ""profile_match_name"": [
                        {
                            ""key"": ""C:/World of Warcraft/_retail_/Wow.exe""
                        },
                        {
                            ""key"": ""C:/Program Files (x86)/World of Warcraft/_retail_/Wow.exe""
                        }
                    ]
                },
                ""macos"": {
                    ""profile_match_name"": [
                        {
                            ""key"": ""/Applications/World of Warcraft/_retail_/World of Warcraft.app""
                        }
                    ]
                }
            }
        },
        {
            ""display_name"": ""WoW Classic"",
            ""game_platform"": ""Custom"",
            ""default_profile_id"": ""b093913b-f882-8891-7a4c-98e8b6583d83"",
            ""match_rule"": {
                ""windows"": {
                    ""profile_match_name"": [
                        {
                            ""key"": ""C:/Program Files (x86)/World of Warcraft/_classic_/WowClassic.exe""
                        },
                        {
                            ""key"": ""C:/Program Files (x86)/World of Warcraft/_classic_era_/WowClassic.exe""
                        },
                        {
                            ""key"": ""C:/World of Warcraft/_classic_/WowClassic.exe""
                        },
                        {
                            ""key"": ""C:/World of Warcraft/_classic_era_/WowClassic.exe""
                        }
                    ]
                },
                ""macos"": {
                    ""profile_match_name"": [
                        {
                            ""key"": ""/Applications/World of Warcraft/_classic_/World of Warcraft Classic.app""
                        }
                    ]
                }
            }
        },
        {
            ""game_platform"": ""Epic"",
            ""default_profile_id"": ""2cd7c43e-4e51-cfe9-394a-1e8e26bb1e99"",
            ""match_rule"": {
                ""windows"": {
                    ""profile_match_name"": [
                        {
                            ""key"": ""FortniteGame/Binaries/Win64/FortniteLauncher.exe"",
                            ""value_list"": [
                                ""FortniteGame/Binaries/Win64/FortniteClient-Win64-Shipping.exe""
                            ]
                        },
                        {
                            ""key"": ""FortniteGame/Binaries/Win64/FortniteBootstrapper.exe"",
                            ""value_list"": [
                                ""FortniteGame/Binaries/Win64/FortniteClient-Win64-Shipping.exe""
                            ]
                        }
                    ]
                }
            }
        },
        {
            ""game_platform"": ""Xbox"",
            ""default_profile_id"": ""2cd7c43e-4e51-cfe9-394a-1e8e26bb1e99"",
            ""match_rule"": {
                ""windows"": {
                    ""profile_match_name"": [
                        {
                            ""key"": ""Fortnite/Content/FortniteGame/Binaries/Win64/GDKLauncher.exe"",
                            ""value_list"": [
                                ""Fortnite/Content/FortniteGame/Binaries/Win64/FortniteClient-Win64-Shipping.exe""
                            ]
                        }
                    ]
                }
            }
        },
        {
            ""game_platform"": ""Steam"",
            ""default_profile_id"": ""4cdf18da-8569-57ed-7a4c-11f6e3488ee8"",
            ""match_rule"": {
                ""windows"": {
                    ""profile_match_name"": [
                        {
                            ""key"": ""Grand Theft Auto V"",
                            ""value_list"": [
                                ""Grand Theft Auto V/GTA5.exe""
                            ]
                        }
                    ]
                }
            }
        },
        {
            ""game_platform"": ""Epic"",
            ""default_profile_id"": ""4cdf18da-8569-57ed-7a4c-11f6e3488ee8"",
            ""match_rule"": {
                ""windows"": {
                    ""profile_match_name"": [
                        {
                            ""key"": ""GTAV/GTA5.exe""
                        },
                        {
                            ""key"": ""GTAV/GTAVLauncher.exe"",
                            ""value_list"": [
                                ""GTAV/GTA5.exe""
                            ]
                        },
                        {
                            ""key"": ""GTAV/PlayGTAV.exe"",
                            ""value_list"": [
                                ""GTAV/GTA5.exe""
                            ]
                        }
                    ]
                }
            }
        },
        {
            ""game_platform"": ""Xbox"",
            ""default_profile_id"": ""4cdf18da-8569-57ed-7a4c-11f6e3488ee8"",
            ""match_rule"": {
                ""windows"": {
                    ""profile_match_name"": [
                        {
                            ""key"": ""Grand Theft Auto V/Content/GTA5.exe""
                        },
                        {
                            ""key"": ""Grand Theft Auto V/Content/PlayGTAV.exe"",
                            ""value_list"": [
                                ""Grand Theft Auto V/Content/GTA5.exe""
                            ]
                        }
                    ]
                }
            }
        },
        {
            ""display_name"": ""GTA 5"",
            ""game_platform"": ""Custom"",
            ""default_profile_id"": ""4cdf18da-8569-57ed-7a4c-11f6e3488ee8"",
            ""match_rule"": {
                ""windows"": {
                    ""profile_match_name"": [
                        {
                            ""key"": ""C:/Program Files/Rockstar Games/Grand Theft Auto V/GTA5.exe""
                        }
                    ]
                }
            }
        },
        {
            ""game_platform"": ""Steam"",
            ""default_profile_id"": ""4cdf18da-8569-57ed-7a4c-11f6e3488ee8"",
            ""match_rule"": {
                ""windows"": {
                    ""profile_match_name"": [
                        {
                            ""key"": ""Grand Theft Auto V Enhanced"",
                            ""value_list"": [
                                ""Grand Theft Auto V Enhanced/GTA5_Enhanced.exe""
                            ]
                        }
                    ]
                }
            }
        },
        {
            ""game_platform"": ""Epic"",
            ""default_profile_id"": ""4cdf18da-8569-57ed-7a4c-11f6e3488ee8"",
            ""match_rule"": {
                ""windows"": {
                    ""profile_match_name"": [
                        {
                            ""key"": ""GTAVEnhanced/GTA5_Enhanced.exe""
                        },
                        {
                            ""key"": ""GTAVEnhanced/GTAVLauncher.exe"",
                            ""value_list"": [
                                ""GTAVEnhanced/GTA5_Enhanced.exe""
                            ]
                        },
                        {
                            ""key"": ""GTAVEnhanced/PlayGTAV.exe"",
                            ""value_list"": [
                                ""GTAVEnhanced/GTA5_Enhanced.exe""
                            ]
                        }
                    ]
                }
            }
        },
        {
            ""game_platform"": ""Xbox"",
            ""default_profile_id"": ""4cdf18da-8569-57ed-7a4c-11f6e3488ee8"",
            ""match_rule"": {
                ""windows"": {
                    ""profile_match_name"": [
                        {
                            ""key"": ""Grand Theft Auto V Enhanced/Content/GTA5_Enhanced.exe""
                        },
                        {
                            ""key"": ""Grand Theft Auto V Enhanced/Content/PlayGTAV.exe"",
                            ""value_list"": [
                                ""Grand Theft Auto V Enhanced/Content/GTA5_Enhanced.exe""
                            ]
                        }
                    ]
                }
            }
        },
        {
            ""display_name"": ""Grand Theft Auto V Enhanced"",
            ""game_platform"": ""Custom"",
            ""default_profile_id"": ""4cdf18da-8569-57ed-7a4c-11f6e3488ee8"",
            ""match_rule"": {
                ""windows"": {
                    ""profile_match_name"": [
                        {
                            ""key"": ""C:/Program Files/Rockstar Games/Grand Theft Auto V Enhanced/GTA5_Enhanced.exe""
                        }
                    ]
                }
            }
        },
        {
            ""game_platform"": ""Steam"",
            ""default_profile_id"": ""01ff4479-b595-6368-f28f-78f023831796"",
            ""match_rule"": {
                ""windows"": {
                    ""profile_match_name"": [
                        {
                            ""key"": ""Overwatch"",
                            ""value_list"": [
                                ""Overwatch/Overwatch.exe""
                            ]
                        }
                    ]
                }
            }
        },
        {
            ""display_name"": ""Overwatch 2"",
            ""game_platform"": ""Custom"",
            ""default_profile_id"": ""01ff4479-b595-6368-f28f-78f023831796"",
            ""match_rule"": {
                ""windows"": {
                    ""profile_match_name"": [
                        {
                            ""key"": ""C:/Program Files (x86)/Overwatch/_retail_/Overwatch.exe""
                        }
                    ]
                }
            }
        },
        {
            ""display_name"": ""Valorant"",
            ""game_platform"": ""Custom"",
            ""default_profile_id"": ""2c2eb4ba-48c4-1b35-8943-b8559a40f5ab"",
            ""match_rule"": {
                ""windows"": {
                    ""profile_match_name"": [
                        {
                            ""key"": ""C:/Riot Games/VALORANT/live/ShooterGame/Binaries/Win64/VALORANT-Win64-Shipping.exe""
                        }
                    ]
                }
            }
        },
        {
            ""display_name"": ""LOL"",
            ""game_platform"": ""Custom"",
            ""default_profile_id"": ""edc6727d-1dd1-f272-a5d0-0c792e2bd4fe"",
            ""match_rule"": {
                ""windows"": {
                    ""profile_match_name"": [
                        {
                            ""key"": ""C:/Riot Games/League of Legends/Game/League of Legends.exe"",
                            ""value_list"": [
                                ""C:/Riot Games/League of Legends/LeagueClient.exe"",
                                ""C:/Riot Games/League of Legends/LeagueClientUx.exe"",
                                ""C:/Riot Games/League of Legends/LeagueClientUxRender.exe"",
                                ""C:/Riot Games/League of Legends/Game/League of Legends.exe""
                            ]
                        }
                    ]
                },
                ""macos"": {
                    ""profile_match_name"": [
                        {
                            ""key"": ""/Applications/League of Legends.app""
                        }
                    ]
                }
            }
        },
        {
            ""display_name"": ""2XKO"",
            ""game_platform"": ""Custom"",
            ""match_rule"": {
                ""windows"": {
                    ""profile_match_name"": [
                        {
                            ""key"": ""C:/Riot Games/2XKO/Live/Lion/Binaries/Win64/Lion-Win64-Shipping.exe""
                        }
                    ]
                }
            }
        },
        {
            ""display_name"": ""LoR"",
            ""game_platform"": ""Custom"",
            ""match_rule"": {
                ""windows"": {
                    ""profile_match_name"": [
                        {
                            ""key"": ""C:/Riot Games/LoR/live/Game/LoR.exe""
                        }
                    ]
                },
                ""macos"": {
                    ""profile_match_name"": [
                        {
                            ""key"": ""/Applications/Legends of Runeterra.app""
                        }
                    ]
                }
            }
        },
        {
            ""game_platform"": ""Steam"",
            ""default_profile_id"": ""25384aff-88e0-8e35-061d-67427017b85f"",
            ""match_rule"": {
                ""windows"": {
                    ""profile_match_name"": [
                        {
                            ""key"": ""EscapeFromTarkov"",
                            ""value_list"": [
                                ""EscapeFromTarkov/EscapeFromTarkov.exe""
                            ]
                        }
                    ]
                }
            }
        },
        {
            ""display_name"": ""Escape from Tarkov"",
            ""game_platform"": ""Custom"",
            ""default_profile_id"": ""25384aff-88e0-8e35-061d-67427017b85f"",
            ""match_rule"": {
                ""windows"": {
                    ""profile_match_name"": [
                        {
                            ""key"": ""C:/Battlestate Games/Escape from Tarkov/EscapeFromTarkov.exe""
                        }
                    ]
                }
            }
        },
        {
            ""display_name"": ""Diablo IV"",
            ""game_platform"": ""Custom"",
            ""match_rule"": {
                ""windows"": {
                    ""profile_match_name"": [
                        {
                            ""key"": ""C:/Program Files (x86)/Diablo IV/Diablo IV.exe""
                        }
                    ]
                }
            }
        },
        {
            ""display_name"": ""Hearthstone"",
            ""game_platform"": ""Custom"",
            ""match_rule"": {
                ""windows"": {
                    ""profile_match_name"": [
                        {
                            ""key"": ""C:/Program Files (x86)/Hearthstone/Hearthstone.exe""
                        }
                    ]
                },
                ""macos"": {
                    ""profile_match_name"": [
                        {
                            ""key"": ""/Applications/Hearthstone/Hearthstone.app""
                        }
                    ]
                }
            }
        }
    ]
}";
    }
}
