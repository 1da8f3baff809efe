using System.Collections.Generic;
using System.Linq;
using QECommon;

namespace QEService
{
    // The profile presets every product starts with: the system game profiles (ProductDefaultProfile.PRESET_PROFILE_DATA_LIST) and one user profile.
    public static class ProfilePreset
    {
        public const string USER_PROFILE = "User profile";

        public static readonly Dictionary<string, string> SYSTEM_PRESET_NAME_TO_IDS = new Dictionary<string, string>
        {
            { "CS2", "8fab1224-ed8a-65ef-4c33-58862ef07e85" },
            { "LOL", "edc6727d-1dd1-f272-a5d0-0c792e2bd4fe" },
            { "Dota 2", "d132bc36-3ed6-0625-2776-a8b480e05b6a" },
            { "Fortnite", "2cd7c43e-4e51-cfe9-394a-1e8e26bb1e99" },
            { "Valorant", "2c2eb4ba-48c4-1b35-8943-b8559a40f5ab" },
            { "WoW", "b093913b-f882-8891-7a4c-98e8b6583d83" },
            { "E-Sports Live", "6d1e5a0c-3f7b-4c2e-9a41-e5b0c7d2f813" },
            { "PUBG", "fbc749dd-8181-536f-e413-2102b5eef39f" },
            { "GTA 5", "4cdf18da-8569-57ed-7a4c-11f6e3488ee8" },
            { "Apex Legends", "b32622a4-6319-6ab9-cd69-b6d78a306286" },
            { "Overwatch 2", "01ff4479-b595-6368-f28f-78f023831796" },
            { "Escape from Tarkov", "25384aff-88e0-8e35-061d-67427017b85f" },
        };

        public static readonly string[] SYSTEM_PRESET_NAMES = SYSTEM_PRESET_NAME_TO_IDS.Keys.ToArray();

        public static readonly PROFILE_PRESET_DATA[] PRESETS = SYSTEM_PRESET_NAME_TO_IDS
            .Select( item => new PROFILE_PRESET_DATA { Name = item.Key, Id = item.Value, SourceId = "", IsSystem = true } )
            .Append( new PROFILE_PRESET_DATA { Name = USER_PROFILE, Id = "3a9f0c27-6b14-4d8e-a5c2-81f4e7b90d36", SourceId = "", IsSystem = false } )
            .ToArray();

        public static readonly STRING DEFAULT_SELECTED = new STRING( USER_PROFILE );

        // The name of the system preset with this id (the key of its data in PRESET_PROFILE_DATA_LIST), else "".
        public static string GetSystemPresetFileName( string id )
        {
            return SYSTEM_PRESET_NAME_TO_IDS.FirstOrDefault( item => item.Value == id ).Key ?? "";
        }
    }
}
