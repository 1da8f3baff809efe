using System.Collections.Generic;
using QECommon;

namespace QEService;

/// <summary>
/// Builds the default flat node list, one item node per macro item.
/// </summary>
internal static class MacroTreeNodeFactory
{
	public static MACRO_TREE_NODE[] CreateDefaultNodes(MACRO_ITEM[] macroItems)
	{
		var nodes = new MACRO_TREE_NODE[macroItems.Length];

		for (int index = 0; index < macroItems.Length; index++) {
			MACRO_ITEM item = macroItems[index];
			nodes[index] = new MACRO_TREE_NODE(false, item.Name, item.DisplayName, new List<MACRO_TREE_NODE>(), string.Empty);
		}

		return nodes;
	}
}
