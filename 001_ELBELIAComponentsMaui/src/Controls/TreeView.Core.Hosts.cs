/*
 * Internal contract for a tree view backend. It takes a configuration, expands or collapses
 * folders, and scrolls to an item asynchronously. It raises events for item invocation, folder
 * toggling, drops and drag completion.
 */
namespace ELBELIA.Components.Maui.Controls;

internal interface ITreeViewCore : IDisposable
{
    event EventHandler<TreeItemHostEventArgs>? ItemInvoked;

    event EventHandler<TreeItemHostEventArgs>? FolderToggled;

    event EventHandler<TreeItemDropHostEventArgs>? ItemDropped;

    event EventHandler<TreeItemDragCompletedHostEventArgs>? ItemDragCompleted;

    void Apply(TreeViewConfiguration configuration);

    Task SetFolderExpandedAsync(object item, bool isExpanded);

    Task ScrollItemIntoViewAsync(object item, bool animated);
}
