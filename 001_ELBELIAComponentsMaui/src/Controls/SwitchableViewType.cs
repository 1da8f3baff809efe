/*
 * Layout modes for a switchable view; GRID is an alias of TILE.
 */
using ELBELIA.Debug;

namespace ELBELIA.Components.Maui.Controls;

public enum SwitchableViewType
{
    TILE,
    LIST,
    /// <summary>
    /// GRID has the same underlying value as TILE, so the two compare equal.
    /// </summary>
    GRID = TILE
}
