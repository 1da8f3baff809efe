/*
 * Turns client requests into changes to stored macro items and the macro tree. Each operation type
 * goes to a handler that validates the request, logs and drops it if rejected, and otherwise
 * writes through the repository. In this code every repository read and write happens under
 * m_StateGate. Executor stop calls run only after that lock is released. New tree nodes pass
 * through validation, then placement normalization, then the repository add, in that order.
 */
using System;
using System.Collections.Generic;
using QECommon;
using QEDebug;

namespace QEService;

/// <summary>
/// Handles mutation requests for macro items and nodes received from the client.
/// </summary>
public partial class MacroManager
{
	/// <summary>
	/// Handles Add/Modify/Delete/Start/Stop operations on macro items (not nodes).
	/// </summary>
	public void HandleMacroOperation(in MACRO_ITEM_OPERATE value)
	{
		Log.Info($"Macro item Operate. type:{value.Type},  Item type:{value.Item.Type}, Item name:{value.Item.Name}, Item display name:{value.Item.DisplayName},  Item IsLoop:{value.Item.IsLoop}, ActionList count:{value.Item.ActionList.Count}");

		// DELETE and STOP use only the item name. START goes through TryStartMacro, which refuses
		// non-software types in record mode and otherwise replaces the request with the stored
		// item of the same name.
		switch (value.Type) {
			case MacroOperateType.ADD:
				AddItem(value.Item);
				break;

			case MacroOperateType.MODIFY:
				ModifyItem(value.Item);
				break;

			case MacroOperateType.DELETE:
				DeleteItem(value.Item.Name);
				break;

			case MacroOperateType.START:
				TryStartMacro(value.Item);
				break;

			case MacroOperateType.STOP:
				StopMacro(value.Item.Name);
				break;

			default:
				Log.Warning($"Unknown MacroOperateType: {value.Type}");
				break;
		}
	}

	private void AddItem(in MACRO_ITEM item)
	{
		// Empty names are rejected before taking the lock. An add never overwrites: an existing
		// name is refused, so UpsertItem acts here as an insert only.
		if (string.IsNullOrEmpty(item.Name)) {
			Log.Warning($"Macro item add ignored (empty item name), display name:{item.DisplayName}");
			return;
		}

		lock (m_StateGate) {
			if (m_Repository.TryGetItemByName(item.Name, out _)) {
				Log.Warning($"Macro item add ignored (item already exists). Item name:{item.Name}, display name:{item.DisplayName}");
				return;
			}

			m_Repository.UpsertItem(item);
		}
	}

	private void ModifyItem(in MACRO_ITEM item)
	{
		if (string.IsNullOrEmpty(item.Name)) {
			Log.Warning($"Macro item modify ignored (empty item name), display name:{item.DisplayName}");
			return;
		}

		lock (m_StateGate) {
			// This is the mirror of AddItem. The item must already exist, so UpsertItem acts here
			// as a replace only.
			if (!m_Repository.TryGetItemByName(item.Name, out _)) {
				Log.Warning($"Macro item modify ignored (item not found). Item name:{item.Name}, display name:{item.DisplayName}");
				return;
			}

			m_Repository.UpsertItem(item);
		}
	}

	private void DeleteItem(string itemName)
	{
		if (string.IsNullOrEmpty(itemName)) {
			Log.Warning("Macro item delete ignored (empty item name).");
			return;
		}

		bool bIsDeleted = false;
		lock (m_StateGate) {
			bIsDeleted = m_Repository.DeleteItem(itemName);
		}

		// The executor is stopped only after a successful delete, and outside the lock.
		if (!bIsDeleted) {
			Log.Warning($"Macro item delete ignored (item not found). Item name:{itemName}");
			return;
		}

		// This calls the executor directly, so the tracked running standard macro and its stopped
		// callback are left unchanged here.
		m_Executor.StopMacro(itemName);
	}

	/// <summary>
	/// Handles Add/Modify/Delete/Move operations on macro nodes (folders and items).
	/// Validation failures are logged and silently ignored; successful operations are stored
	/// through the macro repository.
	/// </summary>
	public void HandleNodeOperation(in MACRO_NODE_OPERATE value)
	{
		Log.Info($"Macro node Operate. type:{value.Type}, Node id:{value.Node.Id}, Node name:{value.Node.Name}, Parent id:{value.ParentId}, Relative node id:{value.RelativeNodeId}, DropPosition:{value.DropPosition}");

		switch (value.Type) {
			case MacroNodeOperateType.ADD:
				CreateNode(value);
				break;

			case MacroNodeOperateType.MODIFY:
				ModifyNode(value);
				break;

			case MacroNodeOperateType.DELETE:
				RemoveNode(value);
				break;

			// MOVE only logs; the tree is not changed.
			case MacroNodeOperateType.MOVE:
				Log.Warning($"Macro node move is not implemented yet. Node id:{value.Node.Id}");
				break;

			default:
				Log.Warning($"Unknown MacroNodeOperateType: {value.Type}");
				break;
		}
	}

	private void CreateNode(in MACRO_NODE_OPERATE operate)
	{
		lock (m_StateGate) {
			// Validation and insert share one lock hold, so the existence and conflict checks
			// cannot interleave with another mutation before AddNode runs.
			if (!TryCreateNode(operate)) {
				Log.Error($"Node add failed. Parent id:{operate.ParentId}, Relative node id:{operate.RelativeNodeId}, Node id:{operate.Node.Id}, name:{operate.Node.Name}");
			}
		}
	}

	private void ModifyNode(in MACRO_NODE_OPERATE operate)
	{
		lock (m_StateGate) {
			if (!TryValidateNodeModify(operate, out var existingNode)) {
				return;
			}

			// Only the name and icon path are copied onto the stored node. Type and children stay
			// as stored.
			UpdateExistingNode(ref existingNode, operate.Node);
		}
	}

	private void RemoveNode(in MACRO_NODE_OPERATE operate)
	{
		var affectedMacroNames = Array.Empty<string>();
		bool bIsDeleted;

		lock (m_StateGate) {
			if (!TryValidateNodeDelete(operate, out var existingNode)) {
				return;
			}

			// Deleting a folder also deletes its items, so stop macros tied to those items afterwards.
			bIsDeleted = existingNode.IsFolder && existingNode.ChildList.Count > 0
				? m_Repository.DeleteFolderAndItems(existingNode.Id, out affectedMacroNames)
				: m_Repository.DeleteNode(existingNode.Id);
		}

		// For item nodes and empty folders, affectedMacroNames stays empty, so no macro is
		// stopped. Only deleting a non-empty folder yields names to stop.
		if (!bIsDeleted) {
			Log.Warning($"Node delete failed. Node id:{operate.Node.Id}");
			return;
		}

		// Stops run after the lock is released, one executor call per removed macro name.
		foreach (string macroName in affectedMacroNames) {
			m_Executor.StopMacro(macroName);
		}
	}

	private bool TryCreateNode(in MACRO_NODE_OPERATE operate)
	{
		if (!TryValidateNewNodeAdd(operate.Node)) {
			return false;
		}

		// A node is added only if validation passes first.
		return TryAddNewNode(operate);
	}

	private bool TryValidateNodeModify(in MACRO_NODE_OPERATE operate, out MACRO_TREE_NODE existingNode)
	{
		existingNode = default;

		if (string.IsNullOrEmpty(operate.Node.Id)) {
			Log.Warning($"Node modify ignored (empty node id), name:{operate.Node.Name}");
			return false;
		}

		// Modify and delete carry no placement. Any parent, relative node or drop position makes
		// the request invalid.
		if (!string.IsNullOrEmpty(operate.ParentId) || !string.IsNullOrEmpty(operate.RelativeNodeId) || operate.DropPosition != MacroNodeDropPosition.NONE) {
			Log.Warning($"Node modify ignored (position fields are not supported). Parent id:{operate.ParentId}, Relative node id:{operate.RelativeNodeId}, DropPosition:{operate.DropPosition}, Node id:{operate.Node.Id}");
			return false;
		}
		if (!m_Repository.TryGetNodeById(operate.Node.Id, out existingNode)) {
			Log.Warning($"Node modify ignored (node not found). Node id:{operate.Node.Id}, name:{operate.Node.Name}");
			return false;
		}

		// On every failure after the lookup, existingNode is reset to default, so callers never
		// receive a node from a rejected request.
		if (existingNode.IsFolder != operate.Node.IsFolder) {
			string existingNodeType = existingNode.IsFolder ? "folder" : "item";
			string requestNodeType = operate.Node.IsFolder ? "folder" : "item";
			Log.Warning($"Node modify ignored (node type conflict). Actual type:{existingNodeType}, Request type:{requestNodeType}, Node id:{operate.Node.Id}, name:{operate.Node.Name}");
			existingNode = default;
			return false;
		}

		// Only the counts are compared, not the child contents. A request with the same count but
		// different children still passes, and its children are ignored by UpdateExistingNode.
		if (existingNode.ChildList.Count != operate.Node.ChildList.Count) {
			Log.Warning($"Node modify ignored (child list changes are not supported). Node id:{operate.Node.Id}, name:{operate.Node.Name}");
			existingNode = default;
			return false;
		}

		return true;
	}

	private bool TryValidateNodeDelete(in MACRO_NODE_OPERATE operate, out MACRO_TREE_NODE existingNode)
	{
		existingNode = default;

		if (string.IsNullOrEmpty(operate.Node.Id)) {
			Log.Warning($"Node delete ignored (empty node id), name:{operate.Node.Name}.");
			return false;
		}

		if (!string.IsNullOrEmpty(operate.ParentId) || !string.IsNullOrEmpty(operate.RelativeNodeId) || operate.DropPosition != MacroNodeDropPosition.NONE) {
			Log.Warning($"Node delete ignored (position fields are not supported). Parent id:{operate.ParentId}, Relative node id:{operate.RelativeNodeId}, DropPosition:{operate.DropPosition}, Node id:{operate.Node.Id}");
			return false;
		}

		// Deletion needs only an existing id. Type and children of the request are not checked.
		if (!m_Repository.TryGetNodeById(operate.Node.Id, out existingNode)) {
			Log.Warning($"Node delete ignored (node not found). Node id:{operate.Node.Id}");
			return false;
		}

		return true;
	}

	private bool TryAddNewNode(in MACRO_NODE_OPERATE operate)
	{
		string relativeNodeId = operate.RelativeNodeId;
		MacroNodeDropPosition dropPosition = operate.DropPosition;
		string initialChildNodeId = string.Empty;

		// The parent id is logged and then dropped. AddNode always receives string.Empty as the
		// parent, so placement comes only from the relative node and drop position.
		if (!string.IsNullOrEmpty(operate.ParentId)) {
			Log.Warning($"Node add ignored use parent id. Parent id:{operate.ParentId}, Node id:{operate.Node.Id}, name:{operate.Node.Name}");
		}

		if (!TryNormalizeNewNodePlacement(
			operate.Node,
			ref relativeNodeId,
			ref dropPosition,
			ref initialChildNodeId)) {
			return false;
		}

		// The stored node gets a fresh empty child list. This matches the check in
		// TryValidateNewNodeAdd that a new node has no children.
		return m_Repository.AddNode(
			new MACRO_TREE_NODE(operate.Node.IsFolder, operate.Node.Id, operate.Node.Name, new List<MACRO_TREE_NODE>(), operate.Node.IconPath),
			string.Empty,
			relativeNodeId,
			dropPosition,
			initialChildNodeId);
	}

	private bool TryValidateNewNodeAdd(in MACRO_TREE_NODE node)
	{
		if (string.IsNullOrEmpty(node.Id)) {
			Log.Error($"Node add ignored (empty node id), name:{node.Name}");
			return false;
		}

		if (node.ChildList.Count > 0) {
			Log.Error($"Node add ignored (new node child list is not empty). Node id:{node.Id}, name:{node.Name}");
			return false;
		}

		// An item node's Id must name an existing macro item. Folders skip this check.
		if (!node.IsFolder && !m_Repository.TryGetItemByName(node.Id, out _)) {
			Log.Error($"Item node add ignored (macro item not found). Node id:{node.Id}, item name:{node.Name}");
			return false;
		}

		// Ids are unique across folders and items, so a new node may not reuse any existing node
		// id.
		if (m_Repository.TryGetNodeById(node.Id, out var existingNode)) {
			Log.Error($"Node add ignored (node id conflict). Existing node isFolder:{existingNode.IsFolder}, Node id:{node.Id}, name:{node.Name}");
			return false;
		}

		return true;
	}

	private bool TryNormalizeNewNodePlacement(
		MACRO_TREE_NODE node,
		ref string relativeNodeId,
		ref MacroNodeDropPosition dropPosition,
		ref string initialChildNodeId)
	{
		string normalizedRelativeNodeId = relativeNodeId;
		var normalizedDropPosition = dropPosition;
		string normalizedInitialChildNodeId = initialChildNodeId;
		bool normalizedIsFolder = node.IsFolder;

		// A relative node given with no position defaults to AFTER.
		if (!string.IsNullOrEmpty(normalizedRelativeNodeId) && normalizedDropPosition == MacroNodeDropPosition.NONE) {
			normalizedDropPosition = MacroNodeDropPosition.AFTER;
		}

		// With no relative node, the requested position passes through unchanged unless it is
		// INTO_FOLDER, which has no target and is rejected.
		if (string.IsNullOrEmpty(normalizedRelativeNodeId)) {
			if (normalizedDropPosition == MacroNodeDropPosition.INTO_FOLDER) {
				Log.Error($"Node add ignored (drop position INTO_FOLDER requires relative node). Node id:{node.Id}, name:{node.Name}");
				return false;
			}

			relativeNodeId = normalizedRelativeNodeId;
			dropPosition = normalizedDropPosition;
			initialChildNodeId = normalizedInitialChildNodeId;
			return true;
		}

		// The branches check in this order: relative node is a folder, then relative node is
		// inside a folder, where a new folder is refused so folders never nest, then neither case.
		if (m_Repository.TryGetFolderNodeById(normalizedRelativeNodeId, out _)) {
			normalizedDropPosition = MacroNodeDropPosition.AFTER;
		}
		else if (m_Repository.TryGetParentFolderByChildId(normalizedRelativeNodeId, out var parentFolder)) {
			if (normalizedIsFolder) {
				Log.Error($"Folder node add ignored (selected item is inside folder). Relative node id:{normalizedRelativeNodeId}, Parent folder id:{parentFolder.Id}, Node id:{node.Id}, name:{node.Name}");
				return false;
			}

			normalizedDropPosition = MacroNodeDropPosition.AFTER;
		}
		else if (normalizedIsFolder) {
			// Example: adding folder F with relative node X, where X is neither a folder nor
			// inside one, gives initialChildNodeId = X and drop AFTER.
			normalizedInitialChildNodeId = normalizedRelativeNodeId;
		}

		// This overrides every branch above, so any non-empty relative id always ends with drop
		// position AFTER, whatever was requested.
		normalizedDropPosition = MacroNodeDropPosition.AFTER;

		relativeNodeId = normalizedRelativeNodeId;
		dropPosition = normalizedDropPosition;
		initialChildNodeId = normalizedInitialChildNodeId;
		return true;
	}

	private void UpdateExistingNode(ref MACRO_TREE_NODE existingNode, in MACRO_TREE_NODE newNode)
	{
		existingNode.Name = newNode.Name;
		existingNode.IconPath = newNode.IconPath;

		m_Repository.UpsertNode(existingNode);
	}
}
