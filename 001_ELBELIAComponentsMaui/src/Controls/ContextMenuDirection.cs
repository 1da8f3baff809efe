/*
 * Four directions, used as a value of type ContextMenuDirection.
 */
namespace ELBELIA.Components.Maui.Controls;

public enum ContextMenuDirection { LEFT, RIGHT, TOP, BOTTOM }
