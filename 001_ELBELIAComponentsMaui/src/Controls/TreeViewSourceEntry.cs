using System;

namespace ELBELIA.Components.Maui.Controls;

/// <summary>
/// Raw source item paired with its original enumeration position.
/// Stable source order is needed when sort indices are equal.
/// </summary>
internal sealed class TreeViewSourceEntry<T>
{
    public TreeViewSourceEntry(TreeItem<T> item, int sourceIndex)
    {
        Item = item;
        SourceIndex = sourceIndex;
    }

    public TreeItem<T> Item { get; }

    public int SourceIndex { get; }

    /// <summary>
    /// Shared comparer that orders by sort index and then by source position.
    /// </summary>
    internal static readonly Comparison<TreeViewSourceEntry<T>> Comparer = static (left, right) =>
    {
        int compare = left.Item.SortIndex.CompareTo(right.Item.SortIndex);
        return compare != 0 ? compare : left.SourceIndex.CompareTo(right.SourceIndex);
    };
}
