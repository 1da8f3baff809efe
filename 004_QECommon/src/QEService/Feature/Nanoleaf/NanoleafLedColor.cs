/*
 * Immutable per-panel RGB color whose transition time defaults to 5.
 */
namespace QEService.Feature.Nanoleaf;

public readonly record struct NanoleafLedColor(
    ushort PanelId,
    byte R,
    byte G,
    byte B,
    ushort TransitionTime100Ms = 5);
