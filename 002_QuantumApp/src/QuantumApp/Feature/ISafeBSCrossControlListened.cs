/*
 * Adapts cross-control property callbacks so that implementers only write the plain handlers
 * declared here. Each explicit IBSCrossControlListened member is a default implementation that
 * passes the incoming value, the matching handler of this interface and the session from
 * GetSafeSession to SafePropListened.ValueChanged, which decides how the handler is called.
 * Because the wrappers explicitly implement the base interface, calls made through
 * IBSCrossControlListened reach them, while calls made through this interface or the implementing
 * class go straight to the handlers.
 */
using CrossControl;
using static CrossControl.BSCrossControlFeature;

namespace QuantumApp.Feature;

internal interface ISafeBSCrossControlListened : IBSCrossControlListened, ISafeSession
{
    /// <summary>
    /// The method group OnControlModeChanged binds to the abstract handler declared below, not to
    /// this explicit member, so the wrapper does not call itself.
    /// </summary>
    void CrossControl.BSCrossControlFeature.IBSCrossControlListened.OnControlModeChanged(in QECommon.CONTROL_MODE value)
    => SafePropListened.ValueChanged(in value, OnControlModeChanged, this.GetSafeSession());

    void CrossControl.BSCrossControlFeature.IBSCrossControlListened.OnClassicItemChanged(in QECommon.CLASSIC_ITEM value)
    => SafePropListened.ValueChanged(in value, OnClassicItemChanged, this.GetSafeSession());

    void CrossControl.BSCrossControlFeature.IBSCrossControlListened.OnRadialItemsChanged(in QECommon.RADIAL_ITEMS value)
    => SafePropListened.ValueChanged(in value, OnRadialItemsChanged, this.GetSafeSession());

    void CrossControl.BSCrossControlFeature.IBSCrossControlListened.OnClassicMacroSelectionChanged(in QECommon.STRING value)
    => SafePropListened.ValueChanged(in value, OnClassicMacroSelectionChanged, this.GetSafeSession());

    void CrossControl.BSCrossControlFeature.IBSCrossControlListened.OnIsClassicFirstChanged(in byte value)
    => SafePropListened.ValueChanged(in value, OnIsClassicFirstChanged, this.GetSafeSession());

    void CrossControl.BSCrossControlFeature.IBSCrossControlListened.OnIsRadialFirstChanged(in byte value)
    => SafePropListened.ValueChanged(in value, OnIsRadialFirstChanged, this.GetSafeSession());

    void CrossControl.BSCrossControlFeature.IBSCrossControlListened.OnIsMacroFirstChanged(in byte value)
    => SafePropListened.ValueChanged(in value, OnIsMacroFirstChanged, this.GetSafeSession());

    void CrossControl.BSCrossControlFeature.IBSCrossControlListened.OnProviderStatusChanged(in QECommon.BS_PROVIDERS value)
    => SafePropListened.ValueChanged(in value, OnProviderStatusChanged, this.GetSafeSession());

    void OnClassicItemChanged(in QECommon.CLASSIC_ITEM value);

    void OnControlModeChanged(in QECommon.CONTROL_MODE value);

    void OnRadialItemsChanged(in QECommon.RADIAL_ITEMS value);

    void OnClassicMacroSelectionChanged(in QECommon.STRING value);

    void OnIsClassicFirstChanged(in byte value);

    void OnIsRadialFirstChanged(in byte value);

    void OnIsMacroFirstChanged(in byte value);

    void OnProviderStatusChanged(in QECommon.BS_PROVIDERS value);
}
