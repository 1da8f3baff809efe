/*
 * Contract for items that react to pointer hover changes.
 */
namespace ELBELIA.Components.Maui.Controls;

public interface ISwitchableViewHoverAwareItem
{
    void SetPointerHover(bool bIsHovering);
}
