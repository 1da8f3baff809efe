/*
 * Merges a local and a remote list of sync items keyed by ID into one array ordered by creation
 * time. For each ID in both lists, the item with the later update time wins, and a tie keeps the
 * local one. An item found only locally is kept only when ActionList holds an ADD for its ID, and
 * otherwise it goes to RemovedList. An item found only remotely is kept unless ActionList holds a
 * DELETE. Remote items whose name appears in SystemNameToIDList take that system ID, and the
 * old-to-new pair is recorded. AddItem then removes duplicates by name, and an optional cap trims
 * the oldest non-system items.
 */
using QECommon;
using QEDebug;
using QEIPC;
using QEService;
using System.Collections.Generic;
using System.Linq;
using static System.DateTime;

namespace UserProfile
{
    /// <summary>
    /// MERGE_CONFIG is a struct and is copied into Merge, so callers see only in-place additions to
    /// its list and dictionary fields, never reassignments.
    /// </summary>
    public struct MERGE_CONFIG<T>
    {
        public T[] LocalDataList;
        public T[] RemoteDataList;
        /// <summary>
        /// Merge fills this with old remote ID to system ID pairs. Dictionary.Add throws if the
        /// same old ID is remapped twice.
        /// </summary>
        public Dictionary<string, string> RemoteIDRemapList;
        /// <summary>
        /// Receives local-only items that had no ADD action and were left out of the result.
        /// </summary>
        public List<T> RemovedList;
        /// <summary>
        /// A name found here forces its system ID onto remote items and exempts the item from
        /// LimitCustomCount.
        /// </summary>
        public Dictionary<string, string> SystemNameToIDList;
        public PROFILE_ACTION_ITEM_INFO[] ActionList;
        public string Title;
        /// <summary>
        /// A value of zero or below disables the cap.
        /// </summary>
        public int LimitCustomCount;
        public SyncProfileMergeType MergeType;

        /// <summary>
        /// This constructor runs for new MERGE_CONFIG&lt;T&gt;() but not for default, which leaves
        /// every reference field null.
        /// </summary>
        public MERGE_CONFIG()
        {
            LocalDataList = [];
            RemoteDataList = [];
            RemoteIDRemapList = [];
            RemovedList = [];
            SystemNameToIDList = [];
            ActionList = [];
            Title = "";
            LimitCustomCount = 0;
            MergeType = SyncProfileMergeType.MERGE;
        }
    }

    public class SyncRawDataList
    {
        public static T[] Merge<T>(MERGE_CONFIG<T> config) where T : ISyncRawData
        {
            // DistinctBy keeps the first item for each ID, so ToDictionary never meets a duplicate
            // key, and later duplicates are silently dropped.
            Dictionary<string, T> localDataMap = config.LocalDataList
                .DistinctBy(item => item.GetID())
                .ToDictionary(item => item.GetID());
            Dictionary<string, T> remoteDataMap = config.RemoteDataList
                .DistinctBy(item => item.GetID())
                .ToDictionary(item => item.GetID());

            // HashSet order is arbitrary, and the final OrderBy on creation time decides the
            // output order.
            HashSet<string> allID = [.. localDataMap.Keys];
            allID.UnionWith(remoteDataMap.Keys);

            List<T> mergedDataList = [];
            foreach (var id in allID)
            {
                bool leftExists = localDataMap.TryGetValue(id, out T? leftItem);
                bool rightExists = remoteDataMap.TryGetValue(id, out T? rightItem);

                if (leftExists && rightExists)
                {
                    QEDebug.QE.Verify(leftItem != null);
                    QEDebug.QE.Verify(rightItem != null);
                    // 保留时间戳更晚的项目
                    leftItem.SyncConfig(rightItem);
                    // SyncConfig runs on the local item whatever the outcome. For example, local
                    // 100 against remote 90 keeps local after CopyConfig, and local 80 against
                    // remote 90 keeps the remapped remote item.
                    if (leftItem.GetLastUpdateTime() >= rightItem.GetLastUpdateTime())
                    {
                        leftItem.CopyConfig(rightItem, config.MergeType);
                        AddItem(mergedDataList, leftItem, config.Title, "local");
                    }
                    else
                    {
                        VerifyRemoteItem(ref rightItem, ref config.RemoteIDRemapList,
                            config.Title, config.SystemNameToIDList);
                        AddItem(mergedDataList, rightItem, config.Title, "remote");
                    }
                }
                else if (leftExists)
                {
                    QEDebug.QE.Verify(leftItem != null);
                    // The action lookup uses the loop ID. Without a matching ADD, the item is
                    // treated as deleted remotely.
                    bool foundInAction = config.ActionList.Any(a => a.ID == id &&
                        a.Action == ProfileActionType.ADD);
                    if (foundInAction)
                    {
                        AddItem(mergedDataList, leftItem, config.Title, "local");
                    }
                    else
                    {
                        config.RemovedList.Add(leftItem);
                        QEDebug.Log.Info($"[Merge-{config.Title}] " +
                            $"Delete local {leftItem.GetName()}:{leftItem.GetID()}" +
                            $"({leftItem.GetLastUpdateTime()}) ");
                    }
                }
                else if (rightExists)
                {
                    QEDebug.QE.Verify(rightItem != null);
                    // Remapping runs before the DELETE check, so the pair is recorded even when
                    // the item is then dropped. The check still matches the pre-remap ID.
                    VerifyRemoteItem(ref rightItem, ref config.RemoteIDRemapList,
                        config.Title, config.SystemNameToIDList);

                    bool foundInAction = config.ActionList.Any(a => a.ID == id &&
                        a.Action == ProfileActionType.DELETE);
                    if (!foundInAction)
                    {
                        AddItem(mergedDataList, rightItem, config.Title, "remote");
                    }
                    else
                    {
                        QEDebug.Log.Info($"[Merge-{config.Title}] " +
                            $"Delete remote {rightItem.GetName()}:{rightItem.GetID()}" +
                            $"({rightItem.GetLastUpdateTime()}) ");
                    }
                }
            }


            // 使用数量限制项目数量
            if (config.LimitCustomCount > 0)
            {
                // 按LastUpdateTime升序排序（最旧的在前）
                List<T> sortData = [.. mergedDataList.Where(
                    data => !config.SystemNameToIDList.ContainsKey(data.GetName()))];
                // Only items whose names are not system names are ranked, from the oldest update
                // to the newest.
                sortData.Sort((left, right) => left.GetLastUpdateTime().CompareTo(
                    right.GetLastUpdateTime()));

                if (sortData.Count > config.LimitCustomCount)
                {
                    // For example, with a limit of 3 and 5 custom items, the IDs of the 2 oldest
                    // items are collected for removal.
                    HashSet<string> removedList = sortData
                        .Take(sortData.Count - config.LimitCustomCount)
                        .Select(item => item.GetID()).ToHashSet();
                    // Filtering by ID keeps system-named items and the merge order of the
                    // survivors intact.
                    mergedDataList = [.. mergedDataList.Where(data => !removedList.Contains(
                        data.GetID()))];
                }
            }

            List<T> newDataList = [];
            // OrderBy is stable, so items with equal creation times keep their merge order.
            newDataList.AddRange(mergedDataList.OrderBy(item => item.GetCreatedTime()));
            return newDataList.ToArray();
        }

        /// <summary>
        /// The item is taken by ref so that SetID reaches the caller's variable even when T is a
        /// value type. Nothing changes when the name is not a system name or the ID already
        /// matches.
        /// </summary>
        private static void VerifyRemoteItem<T>(ref T item, ref Dictionary<string, string> remapIDList,
            string title, Dictionary<string, string> systemNameToIDList) where T : ISyncRawData
        {
            if (systemNameToIDList.TryGetValue(item.GetName(), out string? pSystemID))
            {
                QEDebug.QE.Verify(pSystemID != null);
                if (pSystemID != item.GetID())
                {
                    string oldID = item.GetID();
                    QEDebug.Log.Info($"[Merge-{title}] Remap ID {item.GetName()}:{item.GetID()}" +
                        $" to {pSystemID} ");
                    item.SetID(pSystemID);
                    remapIDList.Add(oldID, pSystemID);
                }
            }
        }

        private static void AddItem<T>(List<T> list, T item, string title, string direction) where T : ISyncRawData
        {
            // Duplicates are found by name, not ID. For example, an existing name with time 5 is
            // replaced by a newcomer with time 7, but a newcomer with time 5 is skipped.
            int pIndex = list.FindIndex(it => it.GetName() == item.GetName());
            if (pIndex != -1)
            {
                if (list[pIndex].GetLastUpdateTime() < item.GetLastUpdateTime())
                {
                    QEDebug.Log.Info($"[Merge-{title}] Update {direction} {item.GetName()}" +
                        $":{item.GetID()}({item.GetLastUpdateTime()}) ");
                    list[pIndex] = item;
                }
                else
                {
                    QEDebug.Log.Info($"[Merge-{title}] Skip add duplicate {direction} " +
                        $"{item.GetName()}" +
                        $":{item.GetID()}({item.GetLastUpdateTime()}) ");
                }
            }
            else
            {
                // This name is new to the list, so the item is appended in the order it is met.
                list.Add(item);
                QEDebug.Log.Info($"[Merge-{title}] Add {direction} {item.GetName()}" +
                    $":{item.GetID()}({item.GetLastUpdateTime()}) ");
            }
        }
    }
}
