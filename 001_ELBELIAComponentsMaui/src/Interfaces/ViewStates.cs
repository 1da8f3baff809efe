/*
 * Visual states a view can be in, from normal to disabled.
 */
namespace ELBELIA.Components.Maui.Interfaces;

public enum ViewStates
{
    NORMAL,
    HOVER,
    SELECTED,
    PRESSED,
    DISABLE
}
