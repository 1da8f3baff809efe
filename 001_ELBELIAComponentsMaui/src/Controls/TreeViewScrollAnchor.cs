namespace ELBELIA.Components.Maui.Controls;

/// <summary>
/// Anchor used to keep an item stable while the TreeView rebuilds its layout.
/// The anchor stores the target item and the remembered pixel offset inside that item.
/// </summary>
internal sealed record TreeViewScrollAnchor<T>(TreeItem<T> Item, double OffsetWithinItem);
