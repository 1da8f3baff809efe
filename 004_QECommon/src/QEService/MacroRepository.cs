/*
 * Keeps the macro item list, the macro tree and the first-run flag in two layers: profile entries
 * that persist values and IPC props that publish them. Register sets both layers up together and
 * Unregister releases them. Item and tree reads and edits start from the prop's current value, and
 * the PublishStored methods copy profile values into the props. Each edit works on a copied list
 * and writes the result to the profile and the prop only after every check passes, so a failed
 * edit leaves both as they were. Tree edits go through private static helpers that locate, detach,
 * insert and rebuild nodes, and placement targets are limited to root nodes and the direct
 * children of root folders.
 */
using QECommon;
using QEDebug;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace QEService
{
    /// <summary>
    /// Macro の Profile / Prop / Service を管理する repository。
    /// </summary>
    public class MacroRepository : IPropListened<IsMacroFirstProp, byte>
    {
        /// <summary>
        /// Prop services carry values over the IPC link passed to Register; item and tree lookups
        /// and edits in this class read from these props, not from the profiles.
        /// </summary>
        private readonly MacroItemListProp.Service m_MacroItemListProp = new();
        private readonly MacroTreeNodeListProp.Service m_MacroTreeNodeListProp = new();
        private readonly IsMacroFirstProp.Service m_IsMacroFirstProp = new();
        /// <summary>
        /// Profile entries hold the persisted values; apart from Register and Unregister, the item
        /// and tree profiles are read only by the PublishStored methods and
        /// CreateDefaultNodesFromStoredItems, and written only by the SaveAndPublish methods.
        /// </summary>
        private readonly MacroItemListProf m_MacroItemListProf = new();
        private readonly MacroTreeNodeListProf m_MacroTreeNodeListProf = new();
        private readonly IsMacroFirstProf m_IsMacroFirstProf = new();

        /// <summary>
        /// Macro の集合 Profile / Prop と初回起動フラグをまとめて登録する。
        /// </summary>
        public void Register(ServiceIPC ipc, IProfile macroProfile,
            OnProfilePropertyChanged<MACRO_ITEM[]> onItemsChanged,
            OnProfilePropertyChanged<MACRO_TREE_NODE[]> onNodesChanged)
        {
            m_MacroItemListProp.Register(ipc);
            m_MacroTreeNodeListProp.Register(ipc);

            // The item and tree profiles report changes to the caller's callbacks, while the flag
            // profile below reports to OnProfileIsMacroFirstChanged, which relays the value to the
            // flag prop.
            m_MacroItemListProf.Register(
                macroProfile,
                [],
                onItemsChanged);
            m_MacroTreeNodeListProf.Register(
                macroProfile,
                [],
                onNodesChanged);
            m_IsMacroFirstProf.Register(
                macroProfile,
                1,
                OnProfileIsMacroFirstChanged);
            // The flag prop is given the flag profile registered just above, this instance as its
            // IPropListened listener, and 1 as its value.
            m_IsMacroFirstProp.Register(
                ipc,
                m_IsMacroFirstProf,
                this,
                value: 1);
        }

        /// <summary>
        /// Macro の Prop / Profile を全て解除する。
        /// </summary>
        public void Unregister(ServiceIPC ipc)
        {
            // Releases every entry Register set up; the flag prop is released before the flag
            // profile it was given.
            m_MacroItemListProp.Unregister(ipc);
            m_MacroTreeNodeListProp.Unregister(ipc);
            m_MacroItemListProf.Unregister();
            m_MacroTreeNodeListProf.Unregister();
            m_IsMacroFirstProp.Unregister(ipc);
            m_IsMacroFirstProf.Unregister();
        }

        /// <summary>
        /// IsMacroFirst の現在保存値を Prop 通知へ出す。
        /// </summary>
        public void PublishStoredIsMacroFirst()
        {
            // Pushes the persisted flag through the same path a profile change takes, so the prop
            // carries the stored value even when no change has happened.
            var value = m_IsMacroFirstProf.Get();
            OnProfileIsMacroFirstChanged(value);
        }

        /// <summary>
        /// IsMacroFirst の Profile 変更を Prop へ転送する。
        /// </summary>
        private void OnProfileIsMacroFirstChanged(in byte value)
        {
            m_IsMacroFirstProp.Notify(value);
        }

        /// <summary>
        /// Required because Register passes this instance to the flag prop as its listener; values
        /// reported here are not acted on.
        /// </summary>
        void IPropListened<IsMacroFirstProp, byte>.OnChanged(in byte value)
        {
        }

        /// <summary>
        /// ItemList の現在保存値を Prop 通知へ出す。
        /// </summary>
        public void PublishStoredItems()
        {
            // Copies the persisted list into the prop; since item edits start from the prop's
            // value, this makes them start from what is stored.
            var items = m_MacroItemListProf.Get();
            PublishItems(items);
        }

        /// <summary>
        /// ItemList を Prop 通知へ出す。
        /// </summary>
        public void PublishItems(in MACRO_ITEM[] items)
        {
            // Notifies without saving, so the profile keeps its earlier list until
            // SaveAndPublishItems runs.
            m_MacroItemListProp.Notify(items);
        }

        /// <summary>
        /// ItemList を ini に保存し、Prop 通知へ出す。
        /// </summary>
        public void SaveAndPublishItems(in MACRO_ITEM[] items)
        {
            // The same array instance goes to both the profile and the prop.
            m_MacroItemListProf.Set(items);
            m_MacroItemListProp.Notify(items);
        }

        /// <summary>
        /// 名称一致で ItemList に新規または置換で追加し、ini 保存と Prop 通知を行う。
        /// </summary>
        public void UpsertItem(in MACRO_ITEM item)
        {
            var itemName = item.Name;
            var items = m_MacroItemListProp.Get().ToList();
            // Only the first entry with a matching Name is replaced, so later duplicates stay.
            // Example: list [A, B, A] with an incoming A replaces index 0 and leaves index 2
            // unchanged.
            var itemIndex = items.FindIndex(x => x.Name == itemName);
            if (itemIndex >= 0)
            {
                // A clone is stored rather than the caller's item; an unknown name is appended at
                // the end of the list.
                items[itemIndex] = item.Clone();
            }
            else
            {
                items.Add(item.Clone());
            }
            var updatedItems = items.ToArray();
            SaveAndPublishItems(updatedItems);
        }

        /// <summary>
        /// 名称一致で ItemList から項目を取得する。
        /// </summary>
        public bool TryGetItemByName(string name, out MACRO_ITEM item)
        {
            var items = m_MacroItemListProp.Get();
            // Reads the prop, not the profile, and returns a clone of the first item whose Name
            // matches; on a miss item is default and false is returned.
            var itemIndex = Array.FindIndex(items, x => x.Name == name);
            if (itemIndex >= 0)
            {
                item = items[itemIndex].Clone();
                return true;
            }
            item = default;
            return false;
        }

        /// <summary>
        /// 新規項目のテンプレートを生成する。
        /// </summary>
        public MACRO_ITEM CreateItem(string itemId, string itemName)
        {
            // Builds the value with MacroType.NONE and an empty last field; nothing is saved or
            // published here.
            return new MACRO_ITEM(MacroType.NONE, itemId, itemName, "");
        }

        /// <summary>
        /// 名称一致で ItemList から項目を削除し、ini 保存と Prop 通知を行う。削除できない場合は false を返す。
        /// </summary>
        public bool DeleteItem(string itemName)
        {
            var items = m_MacroItemListProp.Get().ToList();
            // Removes every item with the name, duplicates included; when none match, false is
            // returned and neither the profile nor the prop is touched.
            var removedCount = items.RemoveAll(x => x.Name == itemName);
            if (removedCount <= 0)
            {
                return false;
            }
            var updatedItems = items.ToArray();
            SaveAndPublishItems(updatedItems);
            return true;
        }

        /// <summary>
        /// ツリー構造の現在保存値を Prop 通知へ出す。
        /// </summary>
        public void PublishStoredNodes()
        {
            var nodes = m_MacroTreeNodeListProf.Get();
            // An empty stored tree is replaced by one built from the stored items and saved, so
            // later calls find it in the profile and only publish, unless the built tree is itself
            // empty.
            if (nodes.Length == 0)
            {
                Log.Info("Publish stored nodes: no stored nodes found, creating default nodes from stored items.");
                var createdNodes = CreateDefaultNodesFromStoredItems();
                SaveAndPublishNodes(createdNodes);
                return;
            }

            PublishNodes(nodes);
        }

        /// <summary>
        /// ツリー構造を Prop 通知へ出す。
        /// </summary>
        public void PublishNodes(in MACRO_TREE_NODE[] nodes)
        {
            // Notifies without saving, so the profile keeps its earlier tree.
            m_MacroTreeNodeListProp.Notify(nodes);
        }

        /// <summary>
        /// ツリー構造を ini に保存し、Prop 通知へ出す。
        /// </summary>
        public void SaveAndPublishNodes(in MACRO_TREE_NODE[] nodes)
        {
            // Every successful tree edit in this class ends here, passing the whole rebuilt root
            // array.
            m_MacroTreeNodeListProf.Set(nodes);
            m_MacroTreeNodeListProp.Notify(nodes);
        }

        /// <summary>
        /// ノード ID 一致で項目を取得する。
        /// </summary>
        public bool TryGetNodeById(string nodeId, out MACRO_TREE_NODE node)
        {
            // Runs on the list GetEditableNodes builds and finds a match at any depth.
            var nodes = GetEditableNodes();
            if (TryGetNodeByIdInList(nodes, nodeId, out node))
            {
                return true;
            }
            node = default;
            return false;
        }

        /// <summary>
        /// 子ノード ID を持つ親フォルダを取得する。見つからない場合は false を返す。
        /// </summary>
        public bool TryGetParentFolderByChildId(string childNodeId, out MACRO_TREE_NODE folderNode)
        {
            var nodes = GetEditableNodes();
            // Only root-level folders and their direct children are examined, so a root node or a
            // child of a nested folder yields false. Example: roots [F(children X, Y), Z]: X gives
            // F, Z gives false.
            for (var i = 0; i < nodes.Count; i++)
            {
                if (nodes[i].IsFolder == false)
                {
                    continue;
                }

                var childList = nodes[i].ChildList;
                for (var childIndex = 0; childIndex < childList.Count; childIndex++)
                {
                    if (childList[childIndex].Id != childNodeId)
                    {
                        continue;
                    }

                    folderNode = nodes[i].Clone();
                    return true;
                }
            }

            folderNode = default;
            return false;
        }

        /// <summary>
        /// ノード ID 一致でフォルダを取得する。
        /// </summary>
        public bool TryGetFolderNodeById(string folderNodeId, out MACRO_TREE_NODE folderNode)
        {
            if (!TryGetNodeById(folderNodeId, out folderNode))
            {
                return false;
            }
            // When the node exists but is not a folder, false is returned while folderNode still
            // holds that node.
            return folderNode.IsFolder;
        }

        /// <summary>
        /// 新規ノードのテンプレートを生成する。
        /// </summary>
        public MACRO_TREE_NODE CreateNode(string nodeId, string nodeName, string iconPath, bool isFolder = false)
        {
            // Builds a node with an empty child list; it is not added to the tree here.
            return new MACRO_TREE_NODE(isFolder, nodeId, nodeName, new List<MACRO_TREE_NODE>(), iconPath);
        }

        /// <summary>
        /// ノード ID 一致でノードを削除し、保存と通知を行う。削除できない場合は false を返す。
        /// </summary>
        public bool DeleteNode(string nodeId)
        {
            var nodes = GetEditableNodes();
            // Removes the first match at any depth together with its children; entries in the item
            // list are left as they are.
            if (!RemoveNodeFromList(nodes, nodeId))
                return false;
            var updatedNodes = nodes.ToArray();
            SaveAndPublishNodes(updatedNodes);
            return true;
        }

        /// <summary>
        /// フォルダと、その配下にあるアイテムを削除し、保存と通知を行う。
        /// </summary>
        public bool DeleteFolderAndItems(string folderId, out string[] deletedItemNames)
        {
            // deletedItemNames stays empty on every false return.
            deletedItemNames = Array.Empty<string>();

            var nodes = GetEditableNodes();
            if (!TryGetNodeByIdInList(nodes, folderId, out var folderNode) || folderNode.IsFolder == false)
            {
                return false;
            }

            // Child Ids are matched against item Names, so each child's Id stands for the name of
            // the item it shows.
            var itemNames = folderNode.ChildList.Select(child => child.Id).ToHashSet();
            // A folder that has folder children is refused before anything is changed.
            if (folderNode.ChildList.Any(child => child.IsFolder))
            {
                Log.Error($"DeleteFolderAndItems failed because nested folders are not supported. FolderId={folderId}");
                return false;
            }

            // ItemList 削除
            var items = m_MacroItemListProp.Get().ToList();
            var removedCount = items.RemoveAll(item => itemNames.Contains(item.Name));
            // The removal count must equal the number of distinct child Ids, so each child must
            // match exactly one item. Example: children A, B with items A, B, C removes 2 and
            // continues; items A, A, B removes 3 and items B alone removes 1, both returning false
            // with nothing saved. An empty folder removes 0 of 0 and is deleted.
            if (removedCount != itemNames.Count)
            {
                return false;
            }

            // The folder may sit at any depth, because both lookup and removal search recursively.
            if (!RemoveNodeFromList(nodes, folderId))
            {
                return false;
            }

            // Items are saved and published before the tree, and both only after every check has
            // passed.
            var updatedItems = items.ToArray();
            SaveAndPublishItems(updatedItems);

            var updatedNodes = nodes.ToArray();
            SaveAndPublishNodes(updatedNodes);

            // Names come from a HashSet, so their order need not follow the order of the children.
            deletedItemNames = [.. itemNames];
            return true;
        }

        /// <summary>
        /// ノードを追加または置換し、保存と通知を行う。
        /// </summary>
        public void UpsertNode(in MACRO_TREE_NODE node)
        {
            var nodes = GetEditableNodes();
            // Replaces the first node with the same Id at any depth, keeping its position; an
            // unknown Id is appended as a new root at the end.
            if (!TryReplaceNodeInList(nodes, node))
            {
                nodes.Add(node.Clone());
            }
            var updatedNodes = nodes.ToArray();
            SaveAndPublishNodes(updatedNodes);
        }

        /// <summary>
        /// 新規ノードを追加し、保存と通知を行う。
        /// </summary>
        public bool AddNode(
            in MACRO_TREE_NODE node,
            string parentId,
            string relativeNodeId,
            MacroNodeDropPosition dropPosition,
            string initialChildNodeId = "")
        {
            var nodeId = node.Id;
            var nodes = GetEditableNodes();

            // Ids must be unique across the whole tree, so an Id existing at any depth is rejected
            // before any change.
            if (TryGetNodeByIdInList(nodes, nodeId, out _))
            {
                Log.Error($"AddNode failed: node already exists. NodeId={nodeId}");
                return false;
            }

            // The new node goes to the root end first; the insert helpers move it from there, and
            // the final fallback succeeds because it is still there when nothing else took it.
            nodes.Add(node.Clone());

            if (!InsertNewNodeInList(nodes, nodeId, parentId, relativeNodeId, dropPosition))
            {
                return false;
            }

            if (!string.IsNullOrEmpty(initialChildNodeId))
            {
                // PlaceExistingNodeInList returns false only when the child cannot be detached;
                // otherwise the child enters the new node only if that node is a root-level
                // folder, and goes to the root end in any other case.
                if (!PlaceExistingNodeInList(
                        nodes,
                        initialChildNodeId,
                        nodeId,
                        string.Empty,
                        MacroNodeDropPosition.INTO_FOLDER))
                {
                    Log.Error($"AddNode failed: unable to move child into new folder. NodeId={nodeId}, ChildId={initialChildNodeId}");
                    return false;
                }
            }

            // Every failure above returns before this point, so the profile and the prop keep
            // their previous tree.
            var updatedNodes = nodes.ToArray();
            SaveAndPublishNodes(updatedNodes);
            return true;
        }

        /// <summary>
        /// 実装時に保存されているMACROアイテムから、初期状態のツリー構造を生成する。
        /// </summary>
        private MACRO_TREE_NODE[] CreateDefaultNodesFromStoredItems()
        {
            // Builds from the profile's items, not the prop's, so the default tree follows what is
            // persisted.
            var nodes = MacroTreeNodeFactory.CreateDefaultNodes(m_MacroItemListProf.Get());
            Log.Info($"Created {nodes.Length} default nodes from stored items.");
            return nodes;
        }

        /// <summary>
        /// ノードを移動し、保存と通知を行う。移動できない場合は false を返す。
        /// </summary>
        public bool PlaceNode(string nodeId, string parentId, string relativeNodeId, MacroNodeDropPosition dropPosition)
        {
            var nodes = GetEditableNodes();
            // Existence is checked at any depth, but detaching reaches only root nodes and
            // children of root folders, so a deeper node passes here and then fails in
            // PlaceExistingNodeInList.
            if (!TryGetNodeByIdInList(nodes, nodeId, out var _))
            {
                Log.Error($"PlaceNode failed: node not found. NodeId={nodeId}");
                return false;
            }

            if (!PlaceExistingNodeInList(nodes, nodeId, parentId, relativeNodeId, dropPosition))
            {
                return false;
            }

            var updatedNodes = nodes.ToArray();
            SaveAndPublishNodes(updatedNodes);
            return true;
        }

        /// <summary>
        /// Returns a new list of cloned root nodes; edits replace entries of this list, and folders
        /// are rebuilt on copied child lists, so the prop's array is left as it was until a save.
        /// </summary>
        private List<MACRO_TREE_NODE> GetEditableNodes()
        {
            var nodes = m_MacroTreeNodeListProp.Get();
            var result = new List<MACRO_TREE_NODE>(nodes.Length);
            for (var i = 0; i < nodes.Length; i++)
            {
                result.Add(nodes[i].Clone());
            }
            return result;
        }

        /// <summary>
        /// Pre-order search: each node's Id is checked before its children, and an earlier
        /// sibling's subtree before later siblings. Example: roots [F(children X), X] returns the X
        /// inside F.
        /// </summary>
        private static bool TryGetNodeByIdInList(List<MACRO_TREE_NODE> nodes, string nodeId, out MACRO_TREE_NODE node)
        {
            for (var i = 0; i < nodes.Count; i++)
            {
                if (nodes[i].Id == nodeId)
                {
                    node = nodes[i].Clone();
                    return true;
                }

                if (nodes[i].IsFolder && TryGetNodeByIdInList(nodes[i].ChildList, nodeId, out node))
                {
                    return true;
                }
            }

            node = default;
            return false;
        }

        /// <summary>
        /// Removes the first match in the same pre-order as TryGetNodeByIdInList. The folder
        /// holding the match is replaced by a new folder node with the shortened child list, and
        /// that rebuild repeats at each level back up to the root.
        /// </summary>
        private static bool RemoveNodeFromList(List<MACRO_TREE_NODE> nodes, string nodeId)
        {
            for (var i = 0; i < nodes.Count; i++)
            {
                if (nodes[i].Id == nodeId)
                {
                    nodes.RemoveAt(i);
                    return true;
                }

                if (nodes[i].IsFolder == false)
                {
                    continue;
                }

                // The child list is copied so the folder's existing list is not edited in place.
                var childList = nodes[i].ChildList.ToList();
                if (!RemoveNodeFromList(childList, nodeId))
                {
                    continue;
                }

                nodes[i] = new MACRO_TREE_NODE(
                    true,
                    nodes[i].Id,
                    nodes[i].Name,
                    childList,
                    nodes[i].IconPath);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Same walk and rebuild as RemoveNodeFromList, but the match is replaced by a clone of
        /// updatedNode, so a replaced folder takes the new node's children, not its old ones.
        /// </summary>
        private static bool TryReplaceNodeInList(List<MACRO_TREE_NODE> nodes, in MACRO_TREE_NODE updatedNode)
        {
            for (var i = 0; i < nodes.Count; i++)
            {
                if (nodes[i].Id == updatedNode.Id)
                {
                    nodes[i] = updatedNode.Clone();
                    return true;
                }

                if (nodes[i].IsFolder == false)
                {
                    continue;
                }

                var childList = nodes[i].ChildList.ToList();
                if (!TryReplaceNodeInList(childList, updatedNode))
                {
                    continue;
                }

                nodes[i] = new MACRO_TREE_NODE(
                    true,
                    nodes[i].Id,
                    nodes[i].Name,
                    childList,
                    nodes[i].IconPath);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Tries three placements in order: beside relativeNodeId when given, then last in the
        /// parentId folder, then leaving the node at the root end. Example: a missing relative Id
        /// with parentId naming a root folder puts the node last in that folder; with both empty it
        /// stays last at root.
        /// </summary>
        private static bool InsertNewNodeInList(
            List<MACRO_TREE_NODE> nodes,
            string nodeId,
            string parentId,
            string relativeNodeId,
            MacroNodeDropPosition dropPosition)
        {
            var inserted = false;

            if (!string.IsNullOrEmpty(relativeNodeId))
            {
                inserted = InsertNodeByRelative(nodes, nodeId, relativeNodeId, dropPosition);
            }

            if (!inserted && !string.IsNullOrEmpty(parentId))
            {
                inserted = AppendNewNodeToFolder(nodes, parentId, nodeId);
            }

            if (!inserted)
            {
                inserted = KeepNewNodeAtRootLast(nodes, nodeId);
            }

            return inserted;
        }

        private static bool TryExtractRootNode(List<MACRO_TREE_NODE> nodes, string nodeId, out MACRO_TREE_NODE node)
        {
            // Looks only at the root list and returns a clone of the removed node.
            var rootIndex = nodes.FindIndex(x => x.Id == nodeId);
            if (rootIndex < 0)
            {
                node = default;
                return false;
            }

            node = nodes[rootIndex].Clone();
            nodes.RemoveAt(rootIndex);
            return true;
        }

        private static bool InsertNodeByRelative(
            List<MACRO_TREE_NODE> nodes,
            string nodeId,
            string relativeNodeId,
            MacroNodeDropPosition dropPosition)
        {
            // Only BEFORE and AFTER are handled; any other position returns false so the caller
            // falls back to the parent folder or the root end.
            if (dropPosition != MacroNodeDropPosition.BEFORE && dropPosition != MacroNodeDropPosition.AFTER)
            {
                return false;
            }

            // Direct children of root-level folders are searched before root nodes, so the
            // relative Id is matched only at those two levels.
            for (var i = 0; i < nodes.Count; i++)
            {
                if (nodes[i].IsFolder == false)
                {
                    continue;
                }
                var childList = nodes[i].ChildList.ToList();
                var relativeIndex = childList.FindIndex(x => x.Id == relativeNodeId);
                if (relativeIndex < 0)
                {
                    continue;
                }
                // The new node leaves the root only once a target is found, so on a miss it stays
                // at the root end for the fallbacks.
                if (!TryExtractRootNode(nodes, nodeId, out var movedNode))
                {
                    Log.Error($"InsertNodeByRelative failed: node to insert not found at root. NodeId={nodeId}, RelativeNodeId={relativeNodeId}");
                    return false;
                }

                // Example: a relative node at child index 2 gives insert index 2 for BEFORE and 3
                // for AFTER.
                var insertIndex = dropPosition == MacroNodeDropPosition.BEFORE ? relativeIndex : relativeIndex + 1;
                childList.Insert(insertIndex, movedNode);
                nodes[i] = new MACRO_TREE_NODE(true, nodes[i].Id, nodes[i].Name, childList, nodes[i].IconPath);
                return true;
            }

            var relativeRootIndex = nodes.FindIndex(x => x.Id == relativeNodeId);
            if (relativeRootIndex < 0)
            {
                Log.Error($"InsertNodeByRelative failed: relative node not found. RelativeNodeId={relativeNodeId}, NodeId={nodeId}");
                return false;
            }
            if (!TryExtractRootNode(nodes, nodeId, out var rootMovedNode))
            {
                Log.Error($"InsertNodeByRelative failed: node to insert not found at root. NodeId={nodeId}, RelativeNodeId={relativeNodeId}");
                return false;
            }
            // Looked up again after extraction because removing the node can shift positions; when
            // relativeNodeId is the new node's own Id it is no longer found and the node goes back
            // to the root end.
            relativeRootIndex = nodes.FindIndex(x => x.Id == relativeNodeId);
            if (relativeRootIndex < 0)
            {
                nodes.Add(rootMovedNode);
                return true;
            }

            var rootInsertIndex = dropPosition == MacroNodeDropPosition.BEFORE ? relativeRootIndex : relativeRootIndex + 1;
            nodes.Insert(rootInsertIndex, rootMovedNode);
            return true;
        }

        private static bool KeepNewNodeAtRootLast(List<MACRO_TREE_NODE> nodes, string nodeId)
        {
            // Succeeds when the node is still in the root list, where AddNode put it and where it
            // stays if neither earlier placement took it.
            return nodes.Exists(x => x.Id == nodeId);
        }

        private static bool AppendNewNodeToFolder(List<MACRO_TREE_NODE> nodes, string folderNodeId, string childNodeId)
        {
            // Only root-level folders are accepted as targets; the child is taken from the root
            // and appended last among the folder's children.
            var folderIndex = nodes.FindIndex(x => x.IsFolder && x.Id == folderNodeId);
            if (folderIndex < 0)
            {
                Log.Error($"AppendNewNodeToFolder failed: folder node not found. FolderNodeId={folderNodeId}, ChildNodeId={childNodeId}");
                return false;
            }

            if (!TryExtractRootNode(nodes, childNodeId, out var childNode))
            {
                Log.Error($"AppendNewNodeToFolder failed: child node not found at root. FolderNodeId={folderNodeId}, ChildNodeId={childNodeId}");
                return false;
            }

            var childList = nodes[folderIndex].ChildList.ToList();
            childList.Add(childNode);
            nodes[folderIndex] = new MACRO_TREE_NODE(true, nodes[folderIndex].Id, nodes[folderIndex].Name, childList, nodes[folderIndex].IconPath);
            return true;
        }

        private static bool PlaceExistingNodeInList(
            List<MACRO_TREE_NODE> nodes,
            string nodeId,
            string parentId,
            string relativeNodeId,
            MacroNodeDropPosition dropPosition)
        {
            // Unlike InsertNewNodeInList, the node is detached from wherever it sits first, so
            // target positions are looked up in the tree without it. Once detached it is always
            // placed, at worst at the root end, so false comes only from a failed detach.
            if (!TryDetachExistingNode(nodes, nodeId, out var movingNode))
            {
                Log.Error($"PlaceExistingNodeInList failed: node not found. NodeId={nodeId}");
                return false;
            }

            var placed = false;
            if (!string.IsNullOrEmpty(relativeNodeId))
            {
                placed = PlaceDetachedNodeByRelative(nodes, movingNode, relativeNodeId, dropPosition);
            }
            if (!placed && !string.IsNullOrEmpty(parentId))
            {
                placed = AppendDetachedNodeToFolder(nodes, parentId, movingNode);
            }
            if (!placed)
            {
                nodes.Add(movingNode);
                placed = true;
            }
            return placed;
        }

        /// <summary>
        /// 指定IDのノードをツリーから取り外し、そのノードを返す。見つからない場合はfalseを返す。
        /// </summary>
        private static bool TryDetachExistingNode(List<MACRO_TREE_NODE> nodes, string nodeId, out MACRO_TREE_NODE node)
        {
            // Searches root nodes and the direct children of root folders only; a folder that held
            // the match is rebuilt without it.
            for (var i = 0; i < nodes.Count; i++)
            {
                if (nodes[i].Id == nodeId)
                {
                    node = nodes[i].Clone();
                    nodes.RemoveAt(i);
                    return true;
                }

                if (nodes[i].IsFolder == false)
                {
                    continue;
                }
                var childList = nodes[i].ChildList.ToList();
                var childIndex = childList.FindIndex(x => x.Id == nodeId);
                if (childIndex < 0)
                {
                    continue;
                }

                node = childList[childIndex].Clone();
                childList.RemoveAt(childIndex);
                nodes[i] = new MACRO_TREE_NODE(true, nodes[i].Id, nodes[i].Name, childList, nodes[i].IconPath);
                return true;
            }

            node = default;
            return false;
        }

        /// <summary>
        /// ツリーから取り外したノードを、指定フォルダの子ノードとしてツリーに追加する。見つからない場合はfalseを返す。
        /// </summary>
        private static bool AppendDetachedNodeToFolder(List<MACRO_TREE_NODE> nodes, string folderNodeId, in MACRO_TREE_NODE childNode)
        {
            // Same root-level folder rule as AppendNewNodeToFolder, but the child is already
            // detached, so nothing is extracted here.
            var folderIndex = nodes.FindIndex(x => x.IsFolder && x.Id == folderNodeId);
            if (folderIndex < 0)
            {
                Log.Error($"AppendDetachedNodeToFolder failed: folder node not found. FolderNodeId={folderNodeId}, ChildNodeId={childNode.Id}");
                return false;
            }

            var childList = nodes[folderIndex].ChildList.ToList();
            childList.Add(childNode.Clone());
            nodes[folderIndex] = new MACRO_TREE_NODE(true, nodes[folderIndex].Id, nodes[folderIndex].Name, childList, nodes[folderIndex].IconPath);
            return true;
        }

        /// <summary>
        /// ツリーから取り外したノードを、指定位置にツリーに追加する。見つからない場合はfalseを返す。
        /// </summary>
        private static bool PlaceDetachedNodeByRelative(
            List<MACRO_TREE_NODE> nodes,
            in MACRO_TREE_NODE movingNode,
            string relativeNodeId,
            MacroNodeDropPosition dropPosition)
        {
            if (dropPosition != MacroNodeDropPosition.BEFORE && dropPosition != MacroNodeDropPosition.AFTER)
            {
                return false;
            }

            // Folder children are searched before roots, as in InsertNodeByRelative; no second
            // lookup is needed because the moving node is already out of the list.
            for (var i = 0; i < nodes.Count; i++)
            {
                if (nodes[i].IsFolder == false)
                {
                    continue;
                }
                var childList = nodes[i].ChildList.ToList();
                var relativeIndex = childList.FindIndex(x => x.Id == relativeNodeId);
                if (relativeIndex >= 0)
                {
                    var insertIndex = dropPosition == MacroNodeDropPosition.BEFORE ? relativeIndex : relativeIndex + 1;
                    childList.Insert(insertIndex, movingNode.Clone());
                    nodes[i] = new MACRO_TREE_NODE(true, nodes[i].Id, nodes[i].Name, childList, nodes[i].IconPath);
                    return true;
                }
            }

            var rootRelativeIndex = nodes.FindIndex(x => x.Id == relativeNodeId);
            // A missing relative target returns false without inserting, leaving
            // PlaceExistingNodeInList to use parentId or the root end; a relativeNodeId equal to
            // the moving node's own Id is never found here.
            if (rootRelativeIndex < 0)
            {
                return false;
            }

            var rootInsertIndex = dropPosition == MacroNodeDropPosition.BEFORE ? rootRelativeIndex : rootRelativeIndex + 1;
            nodes.Insert(rootInsertIndex, movingNode.Clone());
            return true;
        }
    }
}
