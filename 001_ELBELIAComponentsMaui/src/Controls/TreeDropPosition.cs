/*
 * Drop placement relative to a tree node, including no drop.
 */
namespace ELBELIA.Components.Maui.Controls;

public enum TreeDropPosition
{
    None,
    Before,
    After,
    Inside
}
