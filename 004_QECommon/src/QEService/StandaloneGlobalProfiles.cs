/*
 * Manages a fixed set of global profile files, each backed by a DeviceProfile and the property
 * defaults listed in GlobalDefaultProfile.GLOBAL_STANDALONE_PROFILES. Initialize builds one entry
 * per setting and registers the notify callback. Start then loads each file, adds a macro tree
 * node list when a file has macro items but no tree, and records the loaded values as the backup
 * baseline. Stop unregisters and stops each profile. The factory reset paths either rewrite the
 * RFSReset defaults or reload each file's ".bak" copy, which Backup and BackupCurrentState create.
 * Initialize must run before Start, and the reset and backup instance methods only touch profiles
 * that report being started.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.IO;
using QECommon;

namespace QEService
{
    /// <summary>
    /// 전역 독립 프로필(테마, 출력화면 설정 등)
    /// </summary>
    sealed class StandaloneGlobalProfiles
    {
        /// <summary>
        /// Pairs one property's default item with the flag that decides whether RestoreDefaults
        /// rewrites it.
        /// </summary>
        readonly struct PropEntry
        {
            public readonly PROPERTY_ITEM Default;
            public readonly bool RFSReset;

            public PropEntry(PROPERTY_ITEM defaultItem, bool rfsReset)
            {
                Default = defaultItem;
                RFSReset = rfsReset;
            }
        }

        /// <summary>
        /// Ties a profile to the file it loads from and to the properties defined for that file;
        /// each ".bak" path is formed by appending ".bak" to FilePath.
        /// </summary>
        readonly struct FileEntry
        {
            public readonly DeviceProfile Profile;
            public readonly string FilePath;
            public readonly PropEntry[] Properties;

            public FileEntry(DeviceProfile profile, string filePath, PropEntry[] properties)
            {
                Profile = profile;
                FilePath = filePath;
                Properties = properties;
            }
        }

        /// <summary>
        /// Holds one entry per GLOBAL_STANDALONE_PROFILES setting, in that order; Initialize fills
        /// it and every other instance method iterates it.
        /// </summary>
        readonly List<FileEntry> m_FileEntries = new List<FileEntry>();

        /// <summary>
        /// [초기화]
        /// </summary>
        public void Initialize(DEVICE_PROFILE_NOTIFY notify)
        {
            // The callback is stored in the field first, so that Register here and Unregister in
            // Stop receive the same value.
            m_Notify = notify;
            // Clearing means a repeated Initialize rebuilds the list instead of appending
            // duplicate entries.
            m_FileEntries.Clear();

            foreach (var setting in GlobalDefaultProfile.GLOBAL_STANDALONE_PROFILES)
            {
                DeviceProfile profile = new DeviceProfile(setting.ProfileName);
                // Each file sits in the service data folder under the setting's file name.
                string filePath = System.IO.Path.Combine(QECommon.UtilPath.GetServiceDataFolder(), setting.FileName);
                profile.Register(in m_Notify);

                PropEntry[] props = setting.Properties
                    .Select(entry => new PropEntry(entry.Default, entry.RFSReset))
                    .ToArray();

                m_FileEntries.Add(new FileEntry(profile, filePath, props));
            }
        }

        /// <summary>
        /// 프로퍼티 이름으로 소속 프로필 검색
        /// </summary>
        public DeviceProfile? GetProfileByPropertyName(string propertyName)
        {
            // A linear scan in which the first file listing the name wins, so a name defined in
            // two files resolves to the earlier one; null means no file defines it.
            foreach (var file in m_FileEntries)
            {
                foreach (var prop in file.Properties)
                {
                    if (prop.Default.Name == propertyName)
                        return file.Profile;
                }
            }
            return null;
        }

        /// <summary>
        /// Yields one pair per defined property, so a profile with three properties appears three
        /// times. The iterator is lazy, so it reads m_FileEntries when enumerated, not when called.
        /// </summary>
        public IEnumerable<(string Name, DeviceProfile Profile)> GetAll()
        {
            foreach (var file in m_FileEntries)
            {
                foreach (var prop in file.Properties)
                    yield return (prop.Default.Name, file.Profile);
            }
        }
        DEVICE_PROFILE_NOTIFY m_Notify;

        /// <summary>
        /// [시작]
        /// </summary>
        public bool Start()
        {
            foreach (var file in m_FileEntries)
            {
                // The file on disk is inspected before the profile starts, and the result decides
                // whether tree nodes are added once the profile has loaded.
                bool migrateMacroTree = ShouldMigrateMacroTree(file.FilePath, file.Properties);

                if (!file.Profile.Start(file.FilePath, false))
                {
                    QEDebug.Log.Error($"[StandaloneGlobalProfiles] Failed to start profile: {file.FilePath}");
                    // Stops at the first failure; profiles earlier in the list stay started.
                    return false;
                }

                // Runs after Start because the migration reads MacroItemListProf from the loaded
                // profile.
                if (migrateMacroTree)
                    MigrateMacroTree(file.Profile, file.FilePath);

                // 로드된 값을 .bak의 기준으로 잡음 (RFS 리셋 후에도 이 값으로 복구됨)
                List<PROPERTY_ITEM> items = new List<PROPERTY_ITEM>();
                // Only properties the profile actually holds are collected; if none are found, the
                // existing baseline is left unchanged.
                foreach (var propItem in file.Properties)
                {
                    if (file.Profile.TryGetProperty(propItem.Default.Name, out var item))
                        items.Add(item);
                }
                if (items.Count > 0)
                    file.Profile.UpdateBackupProperties(items.ToArray());
            }

            return true;
        }

        /// <summary>
        /// Returns true only when both macro names are defined for this file, the file exists, its
        /// root is a JSON array, and some object is named MacroItemListProf while none is named
        /// MacroTreeNodeListProf. Example: objects named A and MacroItemListProf give true; adding
        /// one named MacroTreeNodeListProf gives false.
        /// </summary>
        static bool ShouldMigrateMacroTree(string filePath, PropEntry[] properties)
        {
            bool hasMacroItemList = properties.Any(entry => entry.Default.Name == "MacroItemListProf");
            bool hasMacroTreeNodeList = properties.Any(entry => entry.Default.Name == "MacroTreeNodeListProf");
            if (!hasMacroItemList || !hasMacroTreeNodeList || !System.IO.File.Exists(filePath))
                return false;

            try
            {
                // The bytes are decoded with the system default encoding before parsing; IO, JSON
                // and decoding failures go to the catch, which skips the migration.
                string content = System.Text.Encoding.Default.GetString(System.IO.File.ReadAllBytes(filePath));
                using JsonDocument doc = JsonDocument.Parse(content);

                if (doc.RootElement.ValueKind != JsonValueKind.Array)
                    return false;

                bool hasMacroItemListValue = false;
                bool hasMacroTreeNodeListValue = false;

                foreach (JsonElement itemElement in doc.RootElement.EnumerateArray())
                {
                    if (itemElement.ValueKind != JsonValueKind.Object)
                        continue;

                    // The Name key is matched case-insensitively and only a string value counts;
                    // the break keeps just the first such property in each object.
                    foreach (JsonProperty prop in itemElement.EnumerateObject())
                    {
                        if (!string.Equals(prop.Name, "Name", StringComparison.OrdinalIgnoreCase) ||
                            prop.Value.ValueKind != JsonValueKind.String)
                        {
                            continue;
                        }

                        string? name = prop.Value.GetString();
                        hasMacroItemListValue |= name == "MacroItemListProf";
                        hasMacroTreeNodeListValue |= name == "MacroTreeNodeListProf";
                        break;
                    }
                }

                return hasMacroItemListValue && !hasMacroTreeNodeListValue;
            }
            catch (Exception ex) when (ex is IOException || ex is JsonException || ex is DecoderFallbackException)
            {
                QEDebug.Log.Warning($"[StandaloneGlobalProfiles] Macro tree migration skipped. Failed to inspect {filePath}: {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// Builds default tree nodes from the loaded macro item array; if the item list is missing
        /// or is not a MACRO_ITEM array, it logs a warning and changes nothing.
        /// </summary>
        static void MigrateMacroTree(DeviceProfile profile, string filePath)
        {
            if (!profile.TryGetProperty("MacroItemListProf", out var macroItemList) ||
                macroItemList.Value is not MACRO_ITEM[] vectorList)
            {
                QEDebug.Log.Warning($"[StandaloneGlobalProfiles] Macro tree migration skipped. Invalid MacroItemListProf: {filePath}");
                return;
            }

            MACRO_TREE_NODE[] nodeList = MacroTreeNodeFactory.CreateDefaultNodes(vectorList);
            // Timestamp 0 is passed here, whereas RestoreDefaults stamps properties with the
            // current local time.
            profile.SetOrAddPropertyWithTimestamp("MacroTreeNodeListProf", nodeList, 0L);
            QEDebug.Log.Info($"[StandaloneGlobalProfiles] Migrated macro tree. Path={filePath}, Count={nodeList.Length}");
        }

        /// <summary>
        /// [종료]
        /// </summary>
        public void Stop()
        {
            // Each profile is unregistered with the same m_Notify that Initialize registered, then
            // stopped.
            foreach (var file in m_FileEntries)
            {
                file.Profile.Unregister(in m_Notify);
                file.Profile.Stop();
            }
        }

        /// <summary>
        /// [백업] .bak 파일을 생성합니다
        /// </summary>
        /// <param name="bOverride">bak 파일이 이미 존재할 경우에 덮어쓸 지</param>
        public static void Backup(bool bOverride)
        {
            // Reads the global settings instead of m_FileEntries, so it works without an instance
            // or Initialize. A copy happens only when the original exists and either no .bak
            // exists or bOverride is set; for example, bOverride false with an existing .bak
            // leaves that .bak untouched. A failed copy is logged, and the loop moves on to the
            // next file.
            foreach (GlobalDefaultProfile.GLOBAL_STANDALONE_SETTING setting in GlobalDefaultProfile.GLOBAL_STANDALONE_PROFILES)
            {
                string originalPath = System.IO.Path.Combine(QECommon.UtilPath.GetServiceDataFolder(), setting.FileName);
                string bakPath = originalPath + ".bak";
                if ((!System.IO.File.Exists(bakPath) || bOverride) && System.IO.File.Exists(originalPath))
                {
                    try
                    {
                        File.Copy(originalPath, bakPath, overwrite: true);
                        QEDebug.Log.Info($"[StandaloneGlobalProfiles] Backup: {originalPath} -> {bakPath}");
                    }
                    catch (Exception ex)
                    {
                        QEDebug.Log.Warning($"[StandaloneGlobalProfiles] Backup failed. Path={originalPath}, Message={ex.Message}");
                    }
                }
            }
        }

        /// <summary>
        /// [공장초기화] RFS 리셋 대상 프로퍼티를 기본값으로 되돌립니다
        /// </summary>
        public void RestoreDefaults()
        {
            // One timestamp is taken once and shared by every property reset in this call.
            long currentTime = QECommon.UtilTime.GetLoaclTime();
            foreach (var file in m_FileEntries)
            {
                if (file.Profile.IsStarted())
                {
                    foreach (var prop in file.Properties)
                    {
                        // Only RFSReset-flagged properties change; all others keep their current
                        // values.
                        if (prop.RFSReset)
                        {
                            file.Profile.SetOrAddPropertyWithTimestamp(prop.Default.Name, prop.Default.Value, currentTime);
                            QEDebug.Log.Info($"[StandaloneGlobalProfiles] Restore default: {prop.Default.Name}");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// [공장 초기화] .bak 파일에서 복구합니다
        /// </summary>
        public void RestoreFromBackup()
        {
            foreach (var file in m_FileEntries)
            {
                if (file.Profile.IsStarted())
                {
                    string bakPath = file.FilePath + ".bak";
                    var items = DeviceProfile.LoadData(bakPath, new HashSet<string>());
                    // An empty result is handled as a missing or unreadable .bak, and every
                    // defined property is reset to its default, not only the RFSReset ones.
                    if (items.Length == 0)
                    {
                        // .bak 없거나 실패 시 정의된 Default로 강제 초기화
                        long currentTime = QECommon.UtilTime.GetLoaclTime();
                        foreach (var propItem in file.Properties)
                            file.Profile.SetOrAddPropertyWithTimestamp(propItem.Default.Name, propItem.Default.Value, currentTime);

                        QEDebug.Log.Info($"[StandaloneGlobalProfiles] Backup not found or empty, restored to defaults: {file.FilePath}");
                    }
                    else
                    {
                        MACRO_ITEM[]? migratedVectorList = null;
                        bool macroTreeNodeListExists = false;
                        // Each item from the .bak is written back with its stored timestamp,
                        // including names that are not in this file's property list.
                        foreach (var item in items)
                        {
                            file.Profile.SetOrAddPropertyWithTimestamp(item.Name, item.Value, item.LastTimestamp);
                            if (item.Name == "MacroItemListProf" &&
                                item.Value is MACRO_ITEM[] vectorList)
                            {
                                migratedVectorList = vectorList;
                            }
                            else if (item.Name == "MacroTreeNodeListProf")
                            {
                                macroTreeNodeListExists = true;
                            }
                        }

                        // Mirrors the Start-time migration: when the .bak holds MacroItemListProf
                        // as a MACRO_ITEM array but no MacroTreeNodeListProf, default tree nodes
                        // are built from that array.
                        if (migratedVectorList != null && !macroTreeNodeListExists)
                        {
                            MACRO_TREE_NODE[] nodeList = MacroTreeNodeFactory.CreateDefaultNodes(migratedVectorList);
                            file.Profile.SetOrAddPropertyWithTimestamp("MacroTreeNodeListProf", nodeList, 0L);
                            QEDebug.Log.Info($"[StandaloneGlobalProfiles] Migrated macro tree from backup. Path={bakPath}, Count={nodeList.Length}");
                        }

                        QEDebug.Log.Info($"[StandaloneGlobalProfiles] Restore from backup: {file.FilePath}");
                    }
                }
            }
        }

        /// <summary>
        /// [백업 저장] 현재 실시간 상태를 .bak에 영속화하여 재시작 시에도 RFS 대상이 되도록 함
        /// </summary>
        public void BackupCurrentState()
        {
            foreach (var file in m_FileEntries)
            {
                if (file.Profile.IsStarted())
                {
                    string bakPath = file.FilePath + ".bak";
                    // The SaveAs result is discarded, so the log line below is written whether or
                    // not the save succeeded.
                    _ = file.Profile.SaveAs(bakPath);
                    QEDebug.Log.Info($"[StandaloneGlobalProfiles] BackupCurrentState: {bakPath}");
                }
            }
        }

        /// <summary>
        /// [백업 기준 갱신] 현재 인메모리 프로퍼티 값을 .bak의 기준으로 등록
        /// (.bak 파일 변경후 사용)
        /// </summary>
        public void UpdateBackupBaseline()
        {
            // Repeats the baseline collection that Start performs, but only for started profiles,
            // so the in-memory values become the new reference after the .bak file changes.
            foreach (var file in m_FileEntries)
            {
                if (file.Profile.IsStarted())
                {
                    List<PROPERTY_ITEM> items = new List<PROPERTY_ITEM>();
                    foreach (var propItem in file.Properties)
                    {
                        if (file.Profile.TryGetProperty(propItem.Default.Name, out var item))
                            items.Add(item);
                    }
                    if (items.Count > 0)
                        file.Profile.UpdateBackupProperties(items.ToArray());
                }
            }
        }
    }

}
