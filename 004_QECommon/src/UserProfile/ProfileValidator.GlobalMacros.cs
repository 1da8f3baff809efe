/*
 * Reconciles a device's local profile properties with the shared settings and the remote profile
 * before they are synced, choosing which side wins for each property and copying the winner's
 * value and timestamp to the other side. Shared per-device properties are handled by name-keyed
 * validators from SHARED_PROPERTY_VALIDATORS. Global and standalone profiles go through delegate
 * lists that include the macro-list and macro-tree validators defined here. The macro list travels
 * to the remote side as gzip-compressed, Base64-encoded JSON, while the macro tree is stored there
 * as plain objects. Each side has converters that map null strings, null lists and missing numbers
 * to fixed defaults.
 */
using System.Collections.Frozen;
using System.IO.Compression;
using System.Text;
using System.Text.Json;
using QECommon;

using QEService;
namespace UserProfile
{
    /// <summary>
    /// 本地配置和远程配置的校验逻辑
    /// </summary>
    internal partial class ProfileValidator
    {
        /// <summary>
        /// Syncs an AUX_BIND property with shared AuxSettingInfos. In LOCAL mode the local value
        /// always overwrites the shared one; in any other mode the side with the strictly newer
        /// timestamp wins. When the shared side wins, currentProperty is replaced through the ref
        /// parameter, and the caller writes it back into the property array.
        /// </summary>
        private static void AuxBindStatusSharedValidator(ref PROPERTY_ITEM[] localPropertys, ref PROPERTY_ITEM currentProperty,
            DeviceSharedSetting shareSettings,
            SyncProfileMergeType type, string productName)
        {
            QEDebug.QE.Verify(currentProperty.Value is AUX_BIND, $"Invalid type: {currentProperty.Value}");

            AUX_BIND bind = (AUX_BIND)currentProperty.Value;

            // Both levels are created before any branch, so the shared settings gain an empty aux
            // entry even when the remote side later wins.
            shareSettings.AuxSettingInfos ??= new();
            shareSettings.AuxSettingInfos.Value ??= new();

            // LOCAL mode ignores timestamps: the local bind state, colour and type are pushed, and
            // the shared entry takes the local timestamp.
            if (type == SyncProfileMergeType.LOCAL)
            {
                shareSettings.AuxSettingInfos.Value.BindStatus = BYTE.Convert(bind.bBind);
                shareSettings.AuxSettingInfos.Value.ColorId = (int)bind.Color;
                shareSettings.AuxSettingInfos.Value.Type = (int)bind.Type;
                shareSettings.AuxSettingInfos.SetLastUpdateTime(currentProperty.LastTimestamp);
            }
            else
            {
                // Strictly greater, so on a tie the local value wins. For example, shared 300
                // against local 250 adopts the shared value, while 250 against 250 pushes local to
                // shared.
                if (shareSettings.AuxSettingInfos.LastUpdateTime > currentProperty.LastTimestamp)
                {
                    // Only a stored BindStatus of exactly 1 counts as bound; 0, 2 or any other
                    // value becomes false.
                    bind.bBind = shareSettings.AuxSettingInfos.Value.BindStatus == 1 ? true : false;
                    // When unbound, colour and type are reset to 0 in the shared entry first, so
                    // the local bind read back below also gets Color 0 and Type 0.
                    if(bind.bBind is false)
                    {
                        shareSettings.AuxSettingInfos.Value.ColorId = 0;
                        shareSettings.AuxSettingInfos.Value.Type = 0;
                    }
                    bind.Color = (uint)shareSettings.AuxSettingInfos.Value.ColorId;
                    bind.Type = (AuxDeviceType)shareSettings.AuxSettingInfos.Value.Type;
                    // A new item keeps the name but carries the shared timestamp, so the adopted
                    // value is not seen as newer than its source on the next pass.
                    currentProperty = new()
                    {
                        Name = currentProperty.Name,
                        Value = bind,
                        LastTimestamp = shareSettings.AuxSettingInfos.LastUpdateTime
                    };
                }
                else
                {
                    // The local side is newer or equal, so its values and timestamp overwrite the
                    // shared entry, the same as in LOCAL mode.
                    shareSettings.AuxSettingInfos.Value.BindStatus = BYTE.Convert(bind.bBind);
                    shareSettings.AuxSettingInfos.Value.ColorId = (int)bind.Color;
                    shareSettings.AuxSettingInfos.Value.Type = (int)bind.Type;

                    shareSettings.AuxSettingInfos.SetLastUpdateTime(currentProperty.LastTimestamp);
                }
            }

        }

        /// <summary>
        /// 对部分属性通过特定逻辑处理取值
        /// </summary>
        /// <param name="localData">本地配置数据列表</param>
        /// <param name="productName">产品名</param>
        /// <param name="shareSettings">共享配置信息：由客户端上传,</param>
        /// <param name="type">合并的配置类型</param>
        public void SharedPropertysValidator(ref PROPERTY_ITEM[] localData,
            string productName,
            DeviceSharedSetting shareSettings,
            SyncProfileMergeType type)
        {
            // Validators run in the dictionary's enumeration order. For each one, only the first
            // property with a matching name is processed; a name with no matching property is
            // skipped silently.
            foreach (var dictItem in SHARED_PROPERTY_VALIDATORS)
            {
                for (int i = 0; i < localData.Length; i++)
                {
                    PROPERTY_ITEM item = localData[i];
                    if (dictItem.Key == item.Name)
                    {
                        try
                        {
                            // The validator works on a copy of the item, and the copy is stored
                            // back into the array only if the validator returns normally. After an
                            // exception the array slot keeps its old value.
                            dictItem.Value.Invoke(ref localData, ref item, shareSettings, type, productName);
                            localData[i] = item;
                        }
                        catch (Exception e)
                        {
                            QEDebug.Log.Warning($"[Validator] Exception. {productName} Property={item.Name}, Message={e.Message}");
                        }
                        // Stops after the first match, so duplicate property names after the first
                        // are never validated.
                        break;
                    }
                }
            }
        }

        public void GlobalPropertysValidator(
            DeviceProfile? profile,
            RemoteProfileInfo remoteProfileInfo,
            SyncProfileMergeType type,
            StandaloneGlobalProfiles standaloneProfiles)
        {
            // A null profile also skips the standalone validators below, not just the global ones.
            if (profile is null)
            {
                QEDebug.Log.Warning("[GlobalPropertysValidator] profile is null, skip.");
                return;
            }

            // Each validator has its own try/catch, so one failing validator is logged and the
            // rest still run. All of them share remoteProfileInfo, so a later validator sees what
            // earlier ones wrote into it.
            foreach (var validator in GLOBAL_PROPERTY_VALIDATORS)
            {
                try
                {
                    validator(profile, remoteProfileInfo, type);
                }
                catch (Exception e)
                {
                    QEDebug.Log.Warning($"[GlobalPropertysValidator] Exception. Validator={validator.Method.Name}, Message={e.Message}");
                }
            }

            // Standalone profiles run after all global validators. A file name with no registered
            // validator is skipped, and at most one validator runs per file.
            foreach (var (fileName, standaloneProfile) in standaloneProfiles.GetAll())
            {
                if (!STANDALONE_PROPERTY_VALIDATORS.TryGetValue(fileName, out GlobalValidator? validator))
                {
                    continue;
                }

                try
                {
                    validator(standaloneProfile, remoteProfileInfo, type);
                }
                catch (Exception e)
                {
                    QEDebug.Log.Warning($"[GlobalPropertysValidator] Exception. Validator={validator.Method.Name}, Message={e.Message}");
                }
            }
        }

        /// <summary>
        /// Chooses between the local MacroItemListProf and the remote compressed macro list. In
        /// REMOTE mode the remote list wins, or the built-in default is restored when it is absent.
        /// In MERGE mode the remote list wins only when it is strictly newer. Every other case
        /// pushes local to remote. The method returns early, changing nothing, if the local
        /// property is missing, is skipped by ShouldSkipProperty or cannot be read as MACRO_ITEM[].
        /// </summary>
        private static void MacroGlobalValidator(
            DeviceProfile profile,
            RemoteProfileInfo remoteProfileInfo,
            SyncProfileMergeType type)
        {
            // A missing payload and a payload that fails to decompress both give null here, so a
            // corrupt remote payload is treated exactly like no remote macros.
            MacroInfo? remoteMacroInfo = ExtractMacroInfo(remoteProfileInfo);

            if (!profile.TryGetProperty("MacroItemListProf", out var localProperty))
            {
                QEDebug.Log.Warning("[GlobalPropertysValidator] MacroItemListProf not found, skip.");
                return;
            }

            if (ShouldSkipProperty(localProperty))
            {
                QEDebug.Log.Warning("[GlobalPropertysValidator] MacroItemListProf local property is null/undefined, skip.");
                return;
            }

            if (!TryDeserializeOrCast(localProperty.Value, out MACRO_ITEM[] localItems))
            {
                QEDebug.Log.Warning("[GlobalPropertysValidator] MacroItemListProf deserialize failed, skip.");
                return;
            }

            // With no remote info, the remote timestamp is 0, and the MERGE check below can never
            // prefer the remote side. A null item array inside existing info becomes an empty
            // array, which still counts as remote data and can clear local macros.
            bool hasRemoteMacroItems = remoteMacroInfo != null;
            long remoteTimestamp = hasRemoteMacroItems ? remoteMacroInfo!.MacroItems.LastUpdateTime : 0;
            MacroInfo.Macro.Info[] remoteItems = hasRemoteMacroItems
                ? (remoteMacroInfo!.MacroItems.Value ?? Array.Empty<MacroInfo.Macro.Info>())
                : Array.Empty<MacroInfo.Macro.Info>();

            // REMOTE mode makes the remote side authoritative regardless of timestamps.
            if (type == SyncProfileMergeType.REMOTE)
            {
                if (!hasRemoteMacroItems)
                {
                    MACRO_ITEM[]? defaultItems = null;
                    // The default macro list comes from the MacroItems.ini entry of the global
                    // standalone defaults. The FileName and Properties checks stop the search when
                    // no usable entry matches.
                    var macroSetting = GlobalDefaultProfile.GLOBAL_STANDALONE_PROFILES.FirstOrDefault(setting =>
                        string.Equals(setting.FileName, "MacroItems.ini", StringComparison.OrdinalIgnoreCase));

                    if (!string.IsNullOrEmpty(macroSetting.FileName) && macroSetting.Properties != null)
                    {
                        foreach (var entry in macroSetting.Properties)
                        {
                            if (entry.Default.Name == "MacroItemListProf" &&
                                TryDeserializeOrCast(entry.Default.Value, out MACRO_ITEM[] parsedItems))
                            {
                                defaultItems = parsedItems;
                                break;
                            }
                        }
                    }

                    if (defaultItems == null)
                    {
                        QEDebug.Log.Info("[GlobalPropertysValidator] MacroItemListProf remote not provided, no default found, skip.");
                        return;
                    }

                    // The restored defaults are stamped with the current local time on both sides,
                    // so they count as a fresh change in later merges.
                    long restoreTimestamp = UtilTime.GetLoaclTime();
                    // remoteMacroInfo is null on this path, so a new MacroInfo holding only the
                    // defaults is compressed into remoteProfileInfo.
                    UpdateRemoteFromLocal(remoteMacroInfo, defaultItems, restoreTimestamp, remoteProfileInfo);
                    profile.SetOrAddPropertyWithTimestamp("MacroItemListProf", defaultItems, restoreTimestamp);
                    QEDebug.Log.Info($"[GlobalPropertysValidator] {"MacroItemListProf"} remote not provided, restore default value, count={defaultItems.Length}, ts={restoreTimestamp}");
                }
                else
                {
                    // A remote timestamp of 0 is replaced with the current time before it is
                    // stored locally.
                    long normalizedRemoteTimestamp = NormalizeTimestamp(remoteTimestamp);
                    UpdateLocalFromRemote(profile, remoteItems, normalizedRemoteTimestamp, "MacroItemListProf");
                    QEDebug.Log.Info($"[GlobalPropertysValidator] {"MacroItemListProf"} update local from remote," +
                        $" count={remoteItems.Length}, ts={normalizedRemoteTimestamp}");
                }
            }
            else if (type == SyncProfileMergeType.MERGE && hasRemoteMacroItems && remoteTimestamp > localProperty.LastTimestamp)
            {
                // This branch runs only in MERGE mode with remote data whose raw timestamp is
                // strictly newer. For example, remote 200 against local 150 copies remote to local
                // with ts 200, while 150 against 150 falls to the branch below.
                long normalizedRemoteTimestamp = NormalizeTimestamp(remoteTimestamp);
                UpdateLocalFromRemote(profile, remoteItems, normalizedRemoteTimestamp, "MacroItemListProf");
                QEDebug.Log.Info($"[GlobalPropertysValidator] {"MacroItemListProf"} update local from remote," +
                    $" count={remoteItems.Length}, ts={normalizedRemoteTimestamp}");
            }
            else
            {
                // Reached in LOCAL mode, in MERGE mode when remote data is missing or not newer,
                // so local overwrites the remote list and its timestamp.
                long normalizedLocalTimestamp = NormalizeTimestamp(localProperty.LastTimestamp);
                UpdateRemoteFromLocal(remoteMacroInfo, localItems, normalizedLocalTimestamp, remoteProfileInfo);
                QEDebug.Log.Info($"[GlobalPropertysValidator] {"MacroItemListProf"} update remote from local," +
                    $" count={localItems.Length}, ts={normalizedLocalTimestamp}");
            }
        }

        /// <summary>
        /// Treats 0 as unset: 0 becomes the current local time, and any other value, including a
        /// negative one, is returned unchanged.
        /// </summary>
        private static long NormalizeTimestamp(long timestamp)
        {
            return (timestamp != 0) ? timestamp : UtilTime.GetLoaclTime();
        }

        private static string NormalizeMacroKeyString(string? value)
        {
            return value ?? string.Empty;
        }

        /// <summary>
        /// Builds a new local array the same length and order as the remote one. An empty input
        /// returns the shared empty array instead of allocating.
        /// </summary>
        private static MACRO_ITEM[] ConvertRemoteMacrosToLocal(MacroInfo.Macro.Info[] remote)
        {
            if (remote.Length == 0)
                return Array.Empty<MACRO_ITEM>();

            var local = new MACRO_ITEM[remote.Length];
            for (int i = 0; i < remote.Length; i++)
            {
                var remoteMacro = remote[i];

                // The list is presized when the remote action list has items; a null or empty
                // remote list gives an empty local list, never null.
                var actions = remoteMacro.ActionList is { Count: > 0 }
                    ? new List<MACRO_ACTION>(remoteMacro.ActionList.Count)
                    : new List<MACRO_ACTION>();
                if (remoteMacro.ActionList is { Count: > 0 })
                {
                    foreach (var remoteAction in remoteMacro.ActionList)
                    {
                        actions.Add(new MACRO_ACTION
                        {
                            Type = (MacroActionType)remoteAction.Type,
                            StringValue = NormalizeMacroKeyString(remoteAction.StringValue),
                            IntValue = remoteAction.IntValue
                        });
                    }
                }

                // Fills gaps in the remote data: null names become empty strings, any nonzero
                // IsLoop is true, a null IsStandardDelays is false, and a null StandardDelays
                // becomes 50. The enum casts are unchecked, so out-of-range integers pass through
                // unchanged.
                local[i] = new MACRO_ITEM
                {
                    Type = (MacroType)remoteMacro.Type,
                    Name = remoteMacro.Name ?? string.Empty,
                    DisplayName = remoteMacro.DisplayName ?? string.Empty,
                    IsLoop = remoteMacro.IsLoop != 0,
                    IsStandardDelays = remoteMacro.IsStandardDelays.GetValueOrDefault() != 0,
                    StandardDelays = remoteMacro.StandardDelays ?? 50,
                    ActionList = actions
                };
            }

            return local;
        }

        /// <summary>
        /// Reverse mapping of ConvertRemoteMacrosToLocal: booleans become 1 or 0, a null action
        /// list becomes an empty list, and null action strings become empty strings. A remote
        /// IsLoop of 5 therefore comes back as 1 after a round trip.
        /// </summary>
        private static MacroInfo.Macro.Info[] ConvertLocalMacrosToRemote(MACRO_ITEM[] local)
        {
            if (local.Length == 0)
                return Array.Empty<MacroInfo.Macro.Info>();

            var remote = new MacroInfo.Macro.Info[local.Length];
            for (int i = 0; i < local.Length; i++)
            {
                var localMacro = local[i];

                remote[i] = new MacroInfo.Macro.Info
                {
                    Type = (int)localMacro.Type,
                    Name = localMacro.Name ?? string.Empty,
                    DisplayName = localMacro.DisplayName,
                    IsLoop = localMacro.IsLoop ? 1 : 0,
                    IsStandardDelays = localMacro.IsStandardDelays ? 1 : 0,
                    StandardDelays = localMacro.StandardDelays,
                    ActionList = (localMacro.ActionList ?? new List<MACRO_ACTION>())
                        .Select(action => new MacroAction
                        {
                            Type = (int)action.Type,
                            StringValue = action.StringValue ?? string.Empty,
                            IntValue = action.IntValue
                        })
                        .ToList()
                };
            }

            return remote;
        }

        /// <summary>
        /// Writes local items into the remote macro info and recompresses the whole object into
        /// remoteProfileInfo. Fields of an existing MacroInfo other than MacroItems are kept,
        /// because the complete object is reserialized.
        /// </summary>
        private static void UpdateRemoteFromLocal(
            MacroInfo? remoteMacroInfo,
            MACRO_ITEM[] localItems,
            long timestamp,
            RemoteProfileInfo remoteProfileInfo)
        {
            // Reassigning the parameter does not reach the caller; a freshly created object
            // reaches remoteProfileInfo only through the compressed string set below.
            remoteMacroInfo ??= new MacroInfo();
            remoteMacroInfo.MacroItems.SetLastUpdateTime(timestamp);
            remoteMacroInfo.MacroItems.Value = ConvertLocalMacrosToRemote(localItems);
            remoteProfileInfo.MacroInfoCompressed = CompressMacroInfo(remoteMacroInfo);
        }

        /// <summary>
        /// Converts the remote macros and stores them under propertyName with the given timestamp,
        /// through SetOrAddPropertyWithTimestamp.
        /// </summary>
        private static void UpdateLocalFromRemote(
            DeviceProfile profile,
            MacroInfo.Macro.Info[] remoteItems,
            long localTimestamp,
            string propertyName)
        {
            MACRO_ITEM[] localItems = ConvertRemoteMacrosToLocal(remoteItems);
            profile.SetOrAddPropertyWithTimestamp(propertyName, localItems, localTimestamp);
        }

        /// <summary>
        /// Returns null when no compressed payload is present, and also when decompression fails,
        /// because DecompressMacroInfo returns null on any error.
        /// </summary>
        private static MacroInfo? ExtractMacroInfo(RemoteProfileInfo info)
        {
            if (info.MacroInfoCompressed != null)
            {
                // 有宏数据，解压并返回
                return DecompressMacroInfo(info.MacroInfoCompressed);
            }
            return null;
        }

        /// <summary>
        /// Encoding is JSON, then UTF-8 bytes, then gzip, then Base64, the exact reverse of
        /// DecompressMacroInfo.
        /// </summary>
        private static string CompressMacroInfo(MacroInfo macro)
        {
            string jsonStr = JsonSerializer.Serialize(macro);
            byte[] rawData = Encoding.UTF8.GetBytes(jsonStr);

            using var ms = new MemoryStream();
            // The gzip stream must be disposed before reading the buffer, because disposal flushes
            // the last compressed block and the gzip footer; without that the output would be
            // truncated.
            using (var gzip = new GZipStream(ms, CompressionLevel.Optimal))
            {
                gzip.Write(rawData, 0, rawData.Length);
            }

            // MemoryStream.ToArray still works after the gzip stream has closed the underlying
            // stream.
            byte[] compressed = ms.ToArray();
            return Convert.ToBase64String(compressed);
        }

        /// <summary>
        /// Undoes CompressMacroInfo. A bad Base64 string, bad gzip data or bad JSON is logged and
        /// gives null instead of throwing, so callers cannot tell corruption from absence.
        /// </summary>
        private static MacroInfo? DecompressMacroInfo(string base64)
        {
            try
            {
                byte[] compressedBytes = Convert.FromBase64String(base64);
                using var ms = new MemoryStream(compressedBytes);
                using var gzip = new GZipStream(ms, CompressionMode.Decompress);
                using var reader = new StreamReader(gzip, Encoding.UTF8);
                return JsonSerializer.Deserialize<MacroInfo>(reader.ReadToEnd(), new JsonSerializerOptions
                {
                    PropertyNameCaseInsensitive = true // 忽略大小写，增强兼容性
                });
            }
            catch (Exception e)
            {
                QEDebug.Log.Error($"[GlobalPropertysValidator] Decompress MacroInfo failed. msg:{e.Message}");
                return null;
            }
        }

        /// <summary>
        /// Reconciles the local MacroTreeNodeListProf with remoteProfileInfo.MacroTreeNodes, using
        /// the same winner rules as the macro list. It adds two cases: restoring from remote macros
        /// in REMOTE mode, and migrating from local macros when neither side has tree data yet.
        /// </summary>
        private static void MacroTreeNodeGlobalValidator(
            DeviceProfile profile,
            RemoteProfileInfo remoteProfileInfo,
            SyncProfileMergeType type)
        {
            if (!profile.TryGetProperty("MacroTreeNodeListProf", out var localProperty))
            {
                QEDebug.Log.Warning("[GlobalPropertysValidator] MacroTreeNodeListProf not found, skip.");
                return;
            }

            if (ShouldSkipProperty(localProperty))
            {
                QEDebug.Log.Warning("[GlobalPropertysValidator] MacroTreeNodeListProf local property is null/undefined, skip.");
                return;
            }

            if (!TryDeserializeOrCast(localProperty.Value, out MACRO_TREE_NODE[] localTreeNodes))
            {
                QEDebug.Log.Warning("[GlobalPropertysValidator] MacroTreeNodeListProf deserialize failed, skip.");
                return;
            }

            // A missing remote list gives timestamp 0 and no nodes; a present list with a null
            // Value gives an empty array that still counts as remote data.
            MacroTreeNodeList? remoteTreeNodeList = remoteProfileInfo.MacroTreeNodes;
            bool hasRemoteTreeNodes = remoteTreeNodeList != null;
            long remoteTimestamp = hasRemoteTreeNodes ? remoteTreeNodeList!.LastUpdateTime : 0;
            MacroTreeNode[] remoteTreeNodes = hasRemoteTreeNodes
                ? (remoteTreeNodeList!.Value ?? Array.Empty<MacroTreeNode>())
                : Array.Empty<MacroTreeNode>();

            if (type == SyncProfileMergeType.REMOTE)
            {
                if (!hasRemoteTreeNodes)
                {
                    // With no remote tree, default nodes are built from the remote macro items and
                    // stored with timestamp 0. Nothing is written to the remote side, and the zero
                    // timestamp is what the migration branch below tests for.
                    MACRO_TREE_NODE[] restoredTreeNodes = CreateDefaultTreeNodesFromRemoteMacros(remoteProfileInfo);
                    profile.SetOrAddPropertyWithTimestamp("MacroTreeNodeListProf", restoredTreeNodes, 0);
                    QEDebug.Log.Info($"[GlobalPropertysValidator] {"MacroTreeNodeListProf"} remote not provided, restored local from remote macro items, count={restoredTreeNodes.Length}, ts=0");
                }
                else
                {
                    long normalizedRemoteTimestamp = NormalizeTimestamp(remoteTimestamp);
                    UpdateLocalTreeNodesFromRemote(profile, remoteTreeNodes, normalizedRemoteTimestamp, "MacroTreeNodeListProf");
                    QEDebug.Log.Info($"[GlobalPropertysValidator] {"MacroTreeNodeListProf"} update local from remote, count={remoteTreeNodes.Length}, ts={normalizedRemoteTimestamp}");
                }
            }
            else if (!hasRemoteTreeNodes &&
                     localProperty.LastTimestamp == 0 &&
                     TryCreateDefaultTreeNodesFromLocalMacros(profile, out MACRO_TREE_NODE[] migratedTreeNodes))
            {
                // Migration runs in LOCAL or MERGE mode when the remote tree is missing and the
                // local tree has timestamp 0. It builds default nodes from local macros, which are
                // then stamped with the current time (0 normalizes) on both sides. If the macros
                // are unavailable, control falls to the branches below.
                long normalizedLocalTimestamp = NormalizeTimestamp(localProperty.LastTimestamp);
                UpdateRemoteTreeNodesFromLocal(remoteProfileInfo, migratedTreeNodes, normalizedLocalTimestamp);
                profile.SetOrAddPropertyWithTimestamp("MacroTreeNodeListProf", migratedTreeNodes, normalizedLocalTimestamp);
                QEDebug.Log.Info($"[GlobalPropertysValidator] {"MacroTreeNodeListProf"} migrated from merged macro items, count={migratedTreeNodes.Length}, ts={normalizedLocalTimestamp}");
            }
            else if (type == SyncProfileMergeType.MERGE && hasRemoteTreeNodes && remoteTimestamp > localProperty.LastTimestamp)
            {
                // As with the macro list, the remote tree wins in MERGE mode only when its raw
                // timestamp is strictly newer than the local one.
                long normalizedRemoteTimestamp = NormalizeTimestamp(remoteTimestamp);
                UpdateLocalTreeNodesFromRemote(profile, remoteTreeNodes, normalizedRemoteTimestamp, "MacroTreeNodeListProf");
                QEDebug.Log.Info($"[GlobalPropertysValidator] {"MacroTreeNodeListProf"} update local from remote, count={remoteTreeNodes.Length}, ts={normalizedRemoteTimestamp}");
            }
            else
            {
                // Also reached when migration was attempted but failed, so the current local tree
                // is pushed to the remote side.
                long normalizedLocalTimestamp = NormalizeTimestamp(localProperty.LastTimestamp);
                UpdateRemoteTreeNodesFromLocal(remoteProfileInfo, localTreeNodes, normalizedLocalTimestamp);
                QEDebug.Log.Info($"[GlobalPropertysValidator] {"MacroTreeNodeListProf"} update remote from local, count={localTreeNodes.Length}, ts={normalizedLocalTimestamp}");
            }
        }

        /// <summary>
        /// Reads the compressed macro payload as it stands when this runs; a missing or unreadable
        /// payload gives the factory an empty macro array.
        /// </summary>
        private static MACRO_TREE_NODE[] CreateDefaultTreeNodesFromRemoteMacros(RemoteProfileInfo remoteProfileInfo)
        {
            MacroInfo? remoteMacroInfo = ExtractMacroInfo(remoteProfileInfo);
            return MacroTreeNodeFactory.CreateDefaultNodes(remoteMacroInfo == null
                ? Array.Empty<MACRO_ITEM>()
                : ConvertRemoteMacrosToLocal(remoteMacroInfo.MacroItems.Value ?? Array.Empty<MacroInfo.Macro.Info>()));
        }

        /// <summary>
        /// Reads MacroItemListProf from the profile as it is now, so any update made earlier in the
        /// same pass is used. Returns false with an empty array when the property is missing or
        /// cannot be read as MACRO_ITEM[].
        /// </summary>
        private static bool TryCreateDefaultTreeNodesFromLocalMacros(
            DeviceProfile profile,
            out MACRO_TREE_NODE[] treeNodes)
        {
            if (profile.TryGetProperty("MacroItemListProf", out var localProperty) &&
                TryDeserializeOrCast(localProperty.Value, out MACRO_ITEM[] localItems))
            {
                treeNodes = MacroTreeNodeFactory.CreateDefaultNodes(localItems);
                return true;
            }

            treeNodes = Array.Empty<MACRO_TREE_NODE>();
            QEDebug.Log.Warning("[GlobalPropertysValidator] MacroTreeNodeListProf migration skipped. MacroItemListProf is unavailable.");
            return false;
        }

        /// <summary>
        /// Creates the remote list if it is missing, then replaces its timestamp and nodes with the
        /// local ones.
        /// </summary>
        private static void UpdateRemoteTreeNodesFromLocal(
            RemoteProfileInfo remoteProfileInfo,
            MACRO_TREE_NODE[] localTreeNodes,
            long timestamp)
        {
            remoteProfileInfo.MacroTreeNodes ??= new MacroTreeNodeList();
            remoteProfileInfo.MacroTreeNodes.SetLastUpdateTime(timestamp);
            remoteProfileInfo.MacroTreeNodes.Value = ConvertLocalTreeNodesToRemote(localTreeNodes);
        }

        /// <summary>
        /// Converts the remote tree and stores it under propertyName with the given timestamp.
        /// </summary>
        private static void UpdateLocalTreeNodesFromRemote(
            DeviceProfile profile,
            MacroTreeNode[] remoteTreeNodes,
            long localTimestamp,
            string propertyName)
        {
            MACRO_TREE_NODE[] localTreeNodes = ConvertRemoteTreeNodesToLocal(remoteTreeNodes);
            profile.SetOrAddPropertyWithTimestamp(propertyName, localTreeNodes, localTimestamp);
        }

        /// <summary>
        /// Converts each top-level node the same way ConvertLocalTreeNodeToRemote does and keeps
        /// the original order.
        /// </summary>
        private static MacroTreeNode[] ConvertLocalTreeNodesToRemote(MACRO_TREE_NODE[] localTreeNodes)
        {
            if (localTreeNodes.Length == 0)
            {
                return Array.Empty<MacroTreeNode>();
            }

            var remoteTreeNodes = new MacroTreeNode[localTreeNodes.Length];
            for (int i = 0; i < localTreeNodes.Length; i++)
            {
                var localTreeNode = localTreeNodes[i];
                remoteTreeNodes[i] = new MacroTreeNode
                {
                    IsFolder = localTreeNode.IsFolder,
                    Id = localTreeNode.Id ?? string.Empty,
                    Name = localTreeNode.Name ?? string.Empty,
                    IconPath = localTreeNode.IconPath ?? string.Empty,
                    ChildList = (localTreeNode.ChildList ?? new List<MACRO_TREE_NODE>())
                        .Select(ConvertLocalTreeNodeToRemote)
                        .ToList()
                };
            }

            return remoteTreeNodes;
        }

        /// <summary>
        /// Recursive copy: child lists are converted depth-first, null strings become empty
        /// strings, and a null child list becomes an empty list, so the remote tree never holds
        /// null lists.
        /// </summary>
        private static MacroTreeNode ConvertLocalTreeNodeToRemote(MACRO_TREE_NODE localTreeNode)
        {
            return new MacroTreeNode
            {
                IsFolder = localTreeNode.IsFolder,
                Id = localTreeNode.Id ?? string.Empty,
                Name = localTreeNode.Name ?? string.Empty,
                IconPath = localTreeNode.IconPath ?? string.Empty,
                ChildList = (localTreeNode.ChildList ?? new List<MACRO_TREE_NODE>())
                    .Select(ConvertLocalTreeNodeToRemote)
                    .ToList()
            };
        }

        /// <summary>
        /// Converts top-level nodes one by one, keeping their order; an empty input returns the
        /// shared empty array.
        /// </summary>
        private static MACRO_TREE_NODE[] ConvertRemoteTreeNodesToLocal(MacroTreeNode[] remoteTreeNodes)
        {
            if (remoteTreeNodes.Length == 0)
            {
                return Array.Empty<MACRO_TREE_NODE>();
            }

            var localTreeNodes = new MACRO_TREE_NODE[remoteTreeNodes.Length];
            for (int i = 0; i < remoteTreeNodes.Length; i++)
            {
                localTreeNodes[i] = ConvertRemoteTreeNodeToLocal(remoteTreeNodes[i]);
            }

            return localTreeNodes;
        }

        /// <summary>
        /// Recursive copy into the MACRO_TREE_NODE constructor, whose argument order puts the child
        /// list before IconPath. Null strings and null child lists become empty values, as in the
        /// local-to-remote direction.
        /// </summary>
        private static MACRO_TREE_NODE ConvertRemoteTreeNodeToLocal(MacroTreeNode remoteTreeNode)
        {
            return new MACRO_TREE_NODE(
                remoteTreeNode.IsFolder,
                remoteTreeNode.Id ?? string.Empty,
                remoteTreeNode.Name ?? string.Empty,
                (remoteTreeNode.ChildList ?? new List<MacroTreeNode>())
                    .Select(ConvertRemoteTreeNodeToLocal)
                    .ToList(),
                remoteTreeNode.IconPath ?? string.Empty);
        }
    }
}
