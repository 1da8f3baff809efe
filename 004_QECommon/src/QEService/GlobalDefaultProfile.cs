/*
 * Holds the default-value tables for profile settings. Shared settings are SHARED_SETTING entries,
 * each carrying flags for backup/restore, change notification and factory reset, plus an optional
 * Verify delegate. Standalone profiles are GLOBAL_STANDALONE_SETTING entries, each tying one file
 * name to its own list of named defaults. GLOBAL_DEFAULT_PROFILE is empty, while
 * GLOBAL_STANDALONE_PROFILES holds one entry, the macro items file, whose two properties default
 * to empty arrays.
 */
using QECommon;
using System;
using System.IO;
using System.Runtime.InteropServices.JavaScript;
using static QEService.GlobalDefaultProfile;

namespace QEService
{
    public static class GlobalDefaultProfile
    {
        #region Shared profile list
        #region File name list
        public const string MACRO_ITEMS_FILE_NAME = "MacroItems.ini";
        #endregion

        /// <summary>
        /// Pairs a property with an optional validator and a factory-reset flag; unlike
        /// SHARED_SETTING it has no restore or notification flags.
        /// </summary>
        public struct CUSTOM_SETTING
        {
            public PROPERTY_ITEM Property;          // Profile property
            public readonly GlobalDefaultProfile.Verify? Verify;  // Property validator.   로드된 값의 유효성을 검증할 방법이 있으면 지정한다.
            public readonly bool RFSReset;           // Profile factory initialization support

            public CUSTOM_SETTING
            (
                string name,
                object value,
                GlobalDefaultProfile.Verify? pVerify = null,
                bool bRFSReset = false
            )
            {
                // Verify stays null and RFSReset false when the caller omits them.
                this.Property = new(name, value);
                this.Verify = pVerify;
                this.RFSReset = bRFSReset;
            }
        }


        /// <summary>
        /// With only name and value given, restore and change notification are on, factory reset is
        /// off and there is no validator.
        /// </summary>
        public struct SHARED_SETTING
        {
            public PROPERTY_ITEM Property;                          // Profile property
            public readonly bool EnableRestore;         // backup/restore support
            public readonly GlobalDefaultProfile.Verify? Verify;        // Property validator.   로드된 값의 유효성을 검증할 방법이 있으면 지정한다.
            public readonly bool RFSReset;              // Profile factory initialization support
            public readonly bool NotifyProfileDataChange;   // Profile change notification support


            public SHARED_SETTING
            (
                 string name,
                 object value,
                 GlobalDefaultProfile.Verify? pVerify = null,
                 bool bEnableRestore = true,
                 bool bNotifyProfileDataChange = true,
                 bool bRFSReset = false
            )
            {
                Property = new(name, value);
                EnableRestore = bEnableRestore;
                NotifyProfileDataChange = bNotifyProfileDataChange;
                Verify = pVerify;
                RFSReset = bRFSReset;
            }

            /// <summary>
            /// Overload for an already-built PROPERTY_ITEM; `in` passes it by read-only reference
            /// and it is stored as Property, with the same flag defaults as the name/value
            /// constructor.
            /// </summary>
            public SHARED_SETTING
            (
                in PROPERTY_ITEM item,
                GlobalDefaultProfile.Verify? pVerify = null,
                bool bEnableRestore = true,
                bool bNotifyProfileDataChange = true,
                bool bRFSReset = false
            )
            {
                Property = item;
                EnableRestore = bEnableRestore;
                NotifyProfileDataChange = bNotifyProfileDataChange;
                Verify = pVerify;
                RFSReset = bRFSReset;
            }
        }

        /// <summary>
        /// An empty collection expression, so any loop over the shared defaults runs zero times
        /// until entries are added here.
        /// </summary>
        public static readonly SHARED_SETTING[] GLOBAL_DEFAULT_PROFILE = [];
        #endregion


        #region Standalone profile list
        public struct GLOBAL_STANDALONE_SETTING
        {
            public readonly string FileName;        // Profile file name
            public readonly PROPERTY_ENTRY[] Properties;    // Profile properties

            public GLOBAL_STANDALONE_SETTING(string fileName, PROPERTY_ENTRY[] properties)
            {
                this.FileName = fileName;
                this.Properties = properties;
            }


            // Profile name: Profile file name의 확장자를 제거한 값
            readonly public string ProfileName => Path.GetFileNameWithoutExtension(this.FileName);




            /// <summary>
            /// One default per property inside a standalone file; since bRFSReset defaults to
            /// false, an entry joins factory reset only when it is passed true.
            /// </summary>
            public struct PROPERTY_ENTRY
            {
                public readonly PROPERTY_ITEM Default;      // Property info.
                public readonly bool RFSReset;              // Profile factory initialization support

                public PROPERTY_ENTRY(string propertyName, object defaultValue, bool bRFSReset = false)
                {
                    Default = new(propertyName, defaultValue);
                    RFSReset = bRFSReset;
                }
            }
        }
        #endregion



        #region COMMON
        /// <summary>
        /// Single standalone profile: MacroItems.ini, whose ProfileName is "MacroItems", with two
        /// entries defaulting to empty MACRO_ITEM and MACRO_TREE_NODE arrays, neither marked for
        /// factory reset.
        /// </summary>
        public readonly static GLOBAL_STANDALONE_SETTING[] GLOBAL_STANDALONE_PROFILES =
        [
            new GLOBAL_STANDALONE_SETTING
            (
                MACRO_ITEMS_FILE_NAME,
                new GLOBAL_STANDALONE_SETTING.PROPERTY_ENTRY[]    // Property entry
                {
                    new("MacroItemListProf", Array.Empty<MACRO_ITEM>()),
                    new("MacroTreeNodeListProf", Array.Empty<MACRO_TREE_NODE>())
                }
            ),
        ];

        /// <summary>
        /// Validator signature: receives the default item and the loaded item, both by read-only
        /// reference, and returns a bool.
        /// </summary>
        public delegate bool Verify(in PROPERTY_ITEM defaultValue, in PROPERTY_ITEM value);




        #endregion
    }
}
