/*
 * Listener contracts for overlay state, with one callback per property change. The changes cover
 * ambient sound modes, volume, mute, equalizer, feature selection, product status, and indication
 * settings such as size, opacity and position. There are two parallel control interfaces:
 * IOverlayControlPropertyListened mostly takes raw HIDV3 levels or states, several with the
 * reporting provider, while IOverlayControlListened takes one product-level struct per change.
 * Nearly every payload is an in parameter, so it arrives by read-only reference and the callee
 * cannot reassign it. Indication settings have their own interface, so a listener can take them
 * without the control callbacks.
 */
using FeatureRoute;
using QECommon.Feature;


namespace QECommon.Feature
{
    /// <summary>
    /// Ambient sound callbacks reused by inheritance; each receives the provider that reported the
    /// change along with a HIDV3_STATUS_LEVEL.
    /// </summary>
    public interface IOverlayControlAmbientSoundControlListened
    {
        void OnANCChanged(in FRBSControlFeature.BSControlProviderType providerType, in HIDV3_STATUS_LEVEL value);
        void OnAAChanged(in FRBSControlFeature.BSControlProviderType providerType, in HIDV3_STATUS_LEVEL value);
        void OnTTChanged(in FRBSControlFeature.BSControlProviderType providerType, in HIDV3_STATUS_LEVEL value);
    }

    /// <summary>
    /// Inherits the three ambient sound callbacks, so an implementer must supply those as well as
    /// every member below.
    /// </summary>
    public interface IOverlayControlPropertyListened : IOverlayControlAmbientSoundControlListened
    {
        void OnContentSelChanged(in OVERLAY_CONTENT value);
        void OnPageShowChanged(in OVERLAY_PAGE_SHOW value);
        void OnBatteryLevelChanged(in FRBSControlFeature.BSControlProviderType providerType, in HIDV3_DEVICE_BATTERY_STATUS value);
        void OnGameChatBalanceChanged(in FRBSControlFeature.BSControlProviderType providerType, in HIDV3_STATUS_LEVEL value);
        /// <summary>
        /// bCapture defaults to true, and C# takes the default from the declared type at the call
        /// site, so a caller going through this interface that omits it passes true.
        /// </summary>
        void OnDeviceMuteStatusChanged(in FRBSControlFeature.BSControlProviderType providerType, in HIDV3_STATE state, bool bCapture = true);
        void OnMicVolumeChanged(in FRBSControlFeature.BSControlProviderType providerType, in float value);
        void OnRenderVolumeChanged(in FRBSControlFeature.BSControlProviderType providerType, in float value);
        void OnSidetoneChanged(in FRBSControlFeature.BSControlProviderType providerType, in HIDV3_STATUS_LEVEL value);
        void OnSptaialSoundModeChanged(in SPATIAL_SOUND_MODE value);
        void OnEqualizerChanged(in OVERLAY_EQUALIZER value);
        void OnMicEqualizerChanged(in OVERLAY_EQUALIZER value);
        /// <summary>
        /// Unlike its neighbours, the balance arrives as a plain byte passed by value rather than
        /// by read-only reference.
        /// </summary>
        void OnAudioVoiceBalanceChanged(in FRBSControlFeature.BSControlProviderType providerType, byte value);
        void OnPolarPatternChanged(in FRBSControlFeature.BSControlProviderType providerType, in POLAR_PATTERN value);
        void OnFetureSelectionChanged(in FEATURE_SELECTION value);
        void OnFeaturePointerChanged(in FEATURE_SELECTION value);
        void OnRadialItemsChanged(in RADIAL_ITEMS value);
        void OnControlModeChanged(in CONTROL_MODE value);
        void OnFootstepBoosterChanged(in PRODUCT_FOOTSTEP_BOOSTER value);
        void OnBSProvidersChanged(in BS_PROVIDERS value);
        void OnProductStatusChanged(in PRODUCT_STATUS value);
        void OnInvalidFeatureChanged(in FEATURE_SELECTION value);
        void OnProductVolumeChanged(in PRODUCT_VOLUME value);
        void OnProductColorChanged(in PRODUCT_COLOR value);
        void OnFeatureAvailabilityChanged(in PRODUCT_FEATURE_STATE value);
        void OnFeatureAssociationChanged(in FEATURE_ASSOCIATION value);
        void OnFeatureExcuteChanged(in FEATURE_EXCUTE value);
        void OnPairedProductInfoChanged(in PAIRED_PRODUCT_INFO value);
    }

    /// <summary>
    /// The same property set as above, except that mute is split into mic and render callbacks and
    /// battery arrives as BATTERY_STATUS. A class implementing both interfaces gets overloads for
    /// shared names such as OnANCChanged, told apart by parameter type. Identical signatures such
    /// as OnContentSelChanged are met by a single method. The spatial sound callback is spelled
    /// differently in the two interfaces, so each needs its own method.
    /// </summary>
    public interface IOverlayControlListened
    {
        void OnContentSelChanged(in OVERLAY_CONTENT value);
        void OnPageShowChanged(in OVERLAY_PAGE_SHOW value);
        void OnGameChatBalanceChanged(in PRODUCT_VOICE_BALANCE value);
        void OnMicVolumeChanged(in PRODUCT_VOLUME value);
        void OnSpatialSoundModeChanged(in SPATIAL_SOUND_MODE value);
        void OnMicMuteStatusChanged(in PRODUCT_MUTE value);
        void OnRenderMuteStatusChanged(in PRODUCT_MUTE value);
        void OnRenderVolumeChanged(in PRODUCT_VOLUME value);
        void OnSidetoneChanged(in PRODUCT_SIDETONE value);
        void OnEqualizerChanged(in OVERLAY_EQUALIZER value);
        void OnMicEqualizerChanged(in OVERLAY_EQUALIZER value);
        void OnANCChanged(in PRODUCT_AMBIENT value);
        void OnAAChanged(in PRODUCT_AMBIENT value);
        void OnFootstepBoosterChanged(in PRODUCT_FOOTSTEP_BOOSTER value);
        void OnBatteryStatusChanged(in BATTERY_STATUS value);
        void OnAudioVoiceBalanceChanged(in PRODUCT_VOICE_BALANCE value);
        void OnPolarPatternChanged(in PRODUCT_POLAR_PATTERN value);
        void OnFetureSelectionChanged(in FEATURE_SELECTION value);
        void OnFeaturePointerChanged(in FEATURE_SELECTION value);
        void OnRadialItemsChanged(in RADIAL_ITEMS value);
        void OnControlModeChanged(in CONTROL_MODE value);
        void OnBSProvidersChanged(in BS_PROVIDERS value);
        void OnProductStatusChanged(in PRODUCT_STATUS value);
        void OnInvalidFeatureChanged(in FEATURE_SELECTION value);
        void OnProductVolumeChanged(in PRODUCT_VOLUME value);
        void OnProductColorChanged(in PRODUCT_COLOR value);
        void OnFeatureAvailabilityChanged(in PRODUCT_FEATURE_STATE value);
        void OnFeatureAssociationChanged(in FEATURE_ASSOCIATION value);
        void OnFeatureExcuteChanged(in FEATURE_EXCUTE value);
        void OnPairedProductInfoChanged(in PAIRED_PRODUCT_INFO value);
    }


    /// <summary>
    /// Overlay appearance settings (enable, size, opacity, display duration, position and frame),
    /// each delivered as its own struct.
    /// </summary>
    public interface IOverlayIndicationListened
    {
        void OnEnableChanged(in OVERLAY_ENABLE value);
        void OnOverlaySizeChanged(in OVERLAY_SIZE value);
        void OnOpacityChanged(in OVERLAY_OPACITY value);
        void OnDurationChanged(in OVERLAY_DURATION value);
        void OnPositionChanged(in OVERLAY_POSITION value);
        void OnFrameChanged(in OVERLAY_FRAME value);
    }
}
