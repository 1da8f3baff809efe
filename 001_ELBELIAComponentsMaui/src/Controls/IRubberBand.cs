/*
 * Callback contract for reporting rubber-band selection visibility and bounds.
 */
namespace ELBELIA.Components.Maui.Controls;

public interface IRubberBand
{
    void OnRubberBandIsVisibleChanged(bool bIsVisible);
    void OnRubberBandChange(Rect selectionBounds);
}
