/*
 * Builds and drives a circular secondary menu overlay made of a background disc, an outer ring and
 * an inner circle, plus one pair of child views per audio feature. For the shown page, the "Value"
 * view's graphic goes into the ring and the "Content" view's graphic goes into the inner circle.
 * OnCreate must run first to create every child. UpdateView then picks the page for a feature,
 * operation mode and provider, and records that provider and feature as current. The setters,
 * FeaturePointer and AssociationNotify push device state into the child views but drop updates for
 * any other provider. UpdateFeatureState caches per-provider readiness that UpdateView reads to
 * enable or disable views, and nested state classes run the staggered fades.
 */
using QECommon;
using FeatureRoute;
using QESUI;
using System;
using System.Collections.Generic;
using System.IO;
using QuantumControl.Extensions;
using QuantumControl.Features;

namespace QuantumControl.Views
{
    /// <summary>
    /// Root view that owns every child object through its private fields, creating them with
    /// Window.CreateObject and releasing them with Window.DestroyObject. Its own states (SIdle,
    /// SLoading, SUnloading) only stack the background, outer ring and inner circle. The feature
    /// views reach the screen only as graph resources that UpdateView hands to the ring and the
    /// circle.
    /// </summary>
    public class SSecondaryMenuView : SUIClass<SSecondaryMenuView>
    {

        /// <summary>
        /// Readiness cache entry for one provider type, stored by value in m_ProductStates. Because
        /// it is a struct, code that changes it must write the modified copy back into the
        /// dictionary.
        /// </summary>
        private struct PRODUCT_STATE_INFO
        {
            /// <summary>
            /// Set to true when the entry is first added in UpdateFeatureState. UpdateView decides
            /// enable state from the per-feature Ready values in Features instead.
            /// </summary>
            public bool bReady;
            /// <summary>
            /// Holds at most one FEATURE_STATE per Feature value, because UpdateFeatureState
            /// replaces a matching entry instead of appending a second one. For entries in
            /// m_ProductStates it is never null, since both insert paths store a list.
            /// </summary>
            public List<FEATURE_STATE>? Features;
        }
        /// <summary>
        /// Maps each provider type to its last known feature readiness. UpdateFeatureState fills it
        /// for every provider, current or not, so UpdateView can set the right enable state the
        /// moment it switches to a provider or feature.
        /// </summary>
        private Dictionary<FRBSControlFeature.BSControlProviderType, PRODUCT_STATE_INFO> m_ProductStates = new();
        /// <summary>
        /// Filled disc drawn behind the ring and circle. Its transparency changes only through
        /// Opacity.
        /// </summary>
        private SBackGround m_pBackGround;
        /// <summary>
        /// Ring that shows its background image, the product icon for m_ProviderType and the Value
        /// graphic of the current page.
        /// </summary>
        private SOuterRing m_pOuterRing;
        /// <summary>
        /// Centre area that shows the Content graphic of the current page.
        /// </summary>
        private SInnerCircle m_pInnerCircle;

        /// <summary>
        /// Feature of the page last requested through UpdateView, or null before the first request.
        /// It is assigned before the resource lookup, so it changes even when UpdateView then finds
        /// no graphic. FeaturePointer, UpdateFeatureState and AssociationNotify use it to route or
        /// ignore their input.
        /// </summary>
        private FRBSControlFeature.BSControlFeature? m_pCurrBSControlFeature;
        /// <summary>
        /// Operation mode of the current page. It is stored as ROTATE whenever the request's Mode
        /// is RADIAL, so the fast-path comparison in UpdateView treats radial requests as rotate
        /// ones.
        /// </summary>
        private OverlayOperationMode? m_pCurrOperationMode;
        /// <summary>
        /// Each feature has a Content view, used in the inner circle, and a Value view, used in the
        /// outer ring. Features that support a press operation mode also have a PressMode pair,
        /// which UpdateView uses when the mode is PRESS.
        /// </summary>
        private SAmbientSoundControlContent m_pAmbientSoundControlContent;
        private SAmbientSoundControlValue m_pAmbientSoundControlValue;
        private SAmbientSoundControlPressModeContent m_pAmbientSoundControlPressModeContent;
        private SAmbientSoundControlPressModeValue m_pAmbientSoundControlPressModeValue;
        private SSpatialSoundContent m_pSpatialSoundContent;
        private SSpatialSoundValue m_pSpatialSoundValue;
        private SSpatialSoundPressModeContent m_pSpatialSoundPressModeContent;
        private SSpatialSoundPressModeValue m_pSpatialSoundPressModeValue;
        private SMicrophoneContent m_pMicrophoneContent;
        private SMicrophoneValue m_pMicrophoneValue;
        private SMicrophoneStateContent m_pMicrophoneStateContent;
        private SMicrophoneStateValue m_pMicrophoneStateValue;
        private SMicrophoneStatePressModeContent m_pMicrophoneStatePressModeContent;
        private SMicrophoneStatePressModeValue m_pMicrophoneStatePressModeValue;
        private SFootstepBoosterContent m_pFootstepBoosterContent;
        private SFootstepBoosterValue m_pFootstepBoosterValue;
        private SFootstepBoosterPressModeContent m_pFootstepBoosterPressModeContent;
        private SFootstepBoosterPressModeValue m_pFootstepBoosterPressModeValue;
        private SVolumeContent m_pVolumeContent;
        private SVolumeValue m_pVolumeValue;
        private SGameChantBalanceContent m_pGameChantBalanceContent;
        private SGameChantBalanceValue m_pGameChantBalanceValue;
        private SEqualizerContent m_pEqualizerContent;
        private SEqualizerValue m_pEqualizerValue;
        private SMicEqualizerContent m_pMicEqualizerContent;
        private SMicEqualizerValue m_pMicEqualizerValue;
        private SSidetoneContent m_pSidetoneContent;
        private SSidetoneValue m_pSidetoneValue;

        /// <summary>
        /// The audio voice monitor has a single pair. The polar pattern has one Content view but
        /// two rotate-mode Value views, and UpdateView chooses between them by provider type.
        /// </summary>
        private SAudioVoiceMonitorContent m_pAudioVoiceMonitorContent;
        private SAudioVoiceMonitorValue m_pAudioVoiceMonitorValue;
        private SPolarPatternContent m_pPolarPatternContent;
        /// <summary>
        /// UpdateView uses the For4 view for TYPE_QSTREAM_STUDIO and the For2 view for
        /// TYPE_QSTREAM. SetPolarPattern writes to each of them only while its matching provider is
        /// current.
        /// </summary>
        private SPolarPatternFor4Value m_pPolarPatternFor4Value;
        private SPolarPatternFor2Value m_pPolarPatternFor2Value;
        private SPolarPatternPressModeContent m_pPolarPatternPressModeContent;
        private SPolarPatternPressModeValue m_pPolarPatternPressModeValue;

        /// <summary>
        /// Provider whose data the menu currently shows. Every setter compares its type argument
        /// against this value and returns early on a mismatch. It changes only when UpdateView
        /// renders a page or takes the fast path with a new provider, so it starts at TYPE_EMPTY
        /// and only updates tagged TYPE_EMPTY pass until a page is shown.
        /// </summary>
        private FRBSControlFeature.BSControlProviderType m_ProviderType = FRBSControlFeature.BSControlProviderType.TYPE_EMPTY;
        /// <summary>
        /// Flags from the last AssociationNotify that matched the current page. A value other than
        /// NONE tells ResetAssociationNotify that highlight marks may be set on content views and
        /// must be cleared.
        /// </summary>
        private AssociationFlag m_AssociationFlag = AssociationFlag.NONE;

        /// <summary>
        /// Creates every child object one at a time, stopping at the first failure after logging it
        /// and returning false. Objects created before the failure stay in their fields. OnDestroy
        /// null-checks each field, so it can release a partly built set.
        /// </summary>
        protected override bool OnCreate()
        {
            base.OnCreate();

            // Starts with no association marks and the empty provider. Until UpdateView succeeds,
            // the provider filter in the setters only passes updates tagged TYPE_EMPTY.
            m_AssociationFlag = AssociationFlag.NONE;
            m_ProviderType = FRBSControlFeature.BSControlProviderType.TYPE_EMPTY;

            // The three structural parts come first. The root states and Opacity refuse to work
            // unless all three exist.
            m_pBackGround = Window.CreateObject<SBackGround>(SBackGround.ID);
            if (m_pBackGround == null)
            {
                QEDebug.Log.Error("Failed to create secondary menu background.");
                return false;
            }

            m_pOuterRing = Window.CreateObject<SOuterRing>(SOuterRing.ID);
            if (m_pOuterRing == null)
            {
                QEDebug.Log.Error("Failed to create secondary menu outer ring.");
                return false;
            }

            m_pInnerCircle = Window.CreateObject<SInnerCircle>(SInnerCircle.ID);
            if (m_pInnerCircle == null)
            {
                QEDebug.Log.Error("Failed to create secondary menu inner circle.");
                return false;
            }

            // Every feature view is created up front, whatever product is connected. UpdateView
            // then only picks among existing objects, and the setters keep views of pages that are
            // not shown up to date as well.
            m_pAmbientSoundControlContent = Window.CreateObject<SAmbientSoundControlContent>(SAmbientSoundControlContent.ID);
            if (m_pAmbientSoundControlContent == null)
            {
                QEDebug.Log.Error("Failed to create ambient sound control content view.");
                return false;
            }

            m_pAmbientSoundControlValue = Window.CreateObject<SAmbientSoundControlValue>(SAmbientSoundControlValue.ID);
            if (m_pAmbientSoundControlValue == null)
            {
                QEDebug.Log.Error("Failed to create ambient sound control value view.");
                return false;
            }

            m_pAmbientSoundControlPressModeContent = Window.CreateObject<SAmbientSoundControlPressModeContent>(SAmbientSoundControlPressModeContent.ID);
            if (m_pAmbientSoundControlPressModeContent == null)
            {
                QEDebug.Log.Error("Failed to create ambient sound control press mode content view.");
                return false;
            }

            m_pAmbientSoundControlPressModeValue = Window.CreateObject<SAmbientSoundControlPressModeValue>(SAmbientSoundControlPressModeValue.ID);
            if (m_pAmbientSoundControlPressModeValue == null)
            {
                QEDebug.Log.Error("Failed to create ambient sound control press mode value view.");
                return false;
            }

            m_pSpatialSoundContent = Window.CreateObject<SSpatialSoundContent>(SSpatialSoundContent.ID);
            if (m_pSpatialSoundContent == null)
            {
                QEDebug.Log.Error("Failed to create spatial sound content view.");
                return false;
            }

            m_pSpatialSoundValue = Window.CreateObject<SSpatialSoundValue>(SSpatialSoundValue.ID);
            if (m_pSpatialSoundValue == null)
            {
                QEDebug.Log.Error("Failed to create spatial sound value view.");
                return false;
            }

            m_pSpatialSoundPressModeContent = Window.CreateObject<SSpatialSoundPressModeContent>(SSpatialSoundPressModeContent.ID);
            if (m_pSpatialSoundPressModeContent == null)
            {
                QEDebug.Log.Error("Failed to create spatial sound press mode content view.");
                return false;
            }

            m_pSpatialSoundPressModeValue = Window.CreateObject<SSpatialSoundPressModeValue>(SSpatialSoundPressModeValue.ID);
            if (m_pSpatialSoundPressModeValue == null)
            {
                QEDebug.Log.Error("Failed to create spatial sound press mode value view.");
                return false;
            }

            m_pMicrophoneContent = Window.CreateObject<SMicrophoneContent>(SMicrophoneContent.ID);
            if (m_pMicrophoneContent == null)
            {
                QEDebug.Log.Error("Failed to create microphone content view.");
                return false;
            }

            m_pMicrophoneValue = Window.CreateObject<SMicrophoneValue>(SMicrophoneValue.ID);
            if (m_pMicrophoneValue == null)
            {
                QEDebug.Log.Error("Failed to create microphone value view.");
                return false;
            }

            m_pMicrophoneStateContent = Window.CreateObject<SMicrophoneStateContent>(SMicrophoneStateContent.ID);
            if (m_pMicrophoneStateContent == null)
            {
                QEDebug.Log.Error("Failed to create microphone state content view.");
                return false;
            }

            m_pMicrophoneStateValue = Window.CreateObject<SMicrophoneStateValue>(SMicrophoneStateValue.ID);
            if (m_pMicrophoneStateValue == null)
            {
                QEDebug.Log.Error("Failed to create microphone state value view.");
                return false;
            }

            m_pMicrophoneStatePressModeContent = Window.CreateObject<SMicrophoneStatePressModeContent>(SMicrophoneStatePressModeContent.ID);
            if (m_pMicrophoneStatePressModeContent == null)
            {
                QEDebug.Log.Error("Failed to create microphone state press mode content view.");
                return false;
            }

            m_pMicrophoneStatePressModeValue = Window.CreateObject<SMicrophoneStatePressModeValue>(SMicrophoneStatePressModeValue.ID);
            if (m_pMicrophoneStatePressModeValue == null)
            {
                QEDebug.Log.Error("Failed to create microphone state press mode value view.");
                return false;
            }

            m_pFootstepBoosterContent = Window.CreateObject<SFootstepBoosterContent>(SFootstepBoosterContent.ID);
            if (m_pFootstepBoosterContent == null)
            {
                QEDebug.Log.Error("Failed to create footstep booster content view.");
                return false;
            }

            m_pFootstepBoosterValue = Window.CreateObject<SFootstepBoosterValue>(SFootstepBoosterValue.ID);
            if (m_pFootstepBoosterValue == null)
            {
                QEDebug.Log.Error("Failed to create footstep booster value view.");
                return false;
            }

            m_pFootstepBoosterPressModeContent = Window.CreateObject<SFootstepBoosterPressModeContent>(SFootstepBoosterPressModeContent.ID);
            if (m_pFootstepBoosterPressModeContent == null)
            {
                QEDebug.Log.Error("Failed to create footstep booster press mode content view.");
                return false;
            }

            m_pFootstepBoosterPressModeValue = Window.CreateObject<SFootstepBoosterPressModeValue>(SFootstepBoosterPressModeValue.ID);
            if (m_pFootstepBoosterPressModeValue == null)
            {
                QEDebug.Log.Error("Failed to create footstep booster press mode value view.");
                return false;
            }

            m_pVolumeContent = Window.CreateObject<SVolumeContent>(SVolumeContent.ID);
            if (m_pVolumeContent == null)
            {
                QEDebug.Log.Error("Failed to create volume content view.");
                return false;
            }

            m_pVolumeValue = Window.CreateObject<SVolumeValue>(SVolumeValue.ID);
            if (m_pVolumeValue == null)
            {
                QEDebug.Log.Error("Failed to create volume value view.");
                return false;
            }

            m_pGameChantBalanceContent = Window.CreateObject<SGameChantBalanceContent>(SGameChantBalanceContent.ID);
            if (m_pGameChantBalanceContent == null)
            {
                QEDebug.Log.Error("Failed to create game chat balance content view.");
                return false;
            }

            m_pGameChantBalanceValue = Window.CreateObject<SGameChantBalanceValue>(SGameChantBalanceValue.ID);
            if (m_pGameChantBalanceValue == null)
            {
                QEDebug.Log.Error("Failed to create game chat balance value view.");
                return false;
            }

            m_pEqualizerContent = Window.CreateObject<SEqualizerContent>(SEqualizerContent.ID);
            if (m_pEqualizerContent == null)
            {
                QEDebug.Log.Error("Failed to create equalizer content view.");
                return false;
            }

            m_pEqualizerValue = Window.CreateObject<SEqualizerValue>(SEqualizerValue.ID);
            if (m_pEqualizerValue == null)
            {
                QEDebug.Log.Error("Failed to create equalizer value view.");
                return false;
            }

            m_pMicEqualizerContent = Window.CreateObject<SMicEqualizerContent>(SMicEqualizerContent.ID);
            if (m_pMicEqualizerContent == null)
            {
                QEDebug.Log.Error("Failed to create mic equalizer content view.");
                return false;
            }

            m_pMicEqualizerValue = Window.CreateObject<SMicEqualizerValue>(SMicEqualizerValue.ID);
            if (m_pMicEqualizerValue == null)
            {
                QEDebug.Log.Error("Failed to create mic equalizer value view.");
                return false;
            }

            m_pSidetoneContent = Window.CreateObject<SSidetoneContent>(SSidetoneContent.ID);
            if (m_pSidetoneContent == null)
            {
                QEDebug.Log.Error("Failed to create sidetone content view.");
                return false;
            }

            m_pSidetoneValue = Window.CreateObject<SSidetoneValue>(SSidetoneValue.ID);
            if (m_pSidetoneValue == null)
            {
                QEDebug.Log.Error("Failed to create sidetone value view.");
                return false;
            }

            m_pAudioVoiceMonitorContent = Window.CreateObject<SAudioVoiceMonitorContent>(SAudioVoiceMonitorContent.ID);
            if (m_pAudioVoiceMonitorContent == null)
            {
                QEDebug.Log.Error("Failed to create audio voice monitor content view.");
                return false;
            }

            m_pAudioVoiceMonitorValue = Window.CreateObject<SAudioVoiceMonitorValue>(SAudioVoiceMonitorValue.ID);
            if (m_pAudioVoiceMonitorValue == null)
            {
                QEDebug.Log.Error("Failed to create audio voice monitor value view.");
                return false;
            }

            m_pPolarPatternContent = Window.CreateObject<SPolarPatternContent>(SPolarPatternContent.ID);
            if (m_pPolarPatternContent == null)
            {
                QEDebug.Log.Error("Failed to create polar pattern content view.");
                return false;
            }

            // Both polar pattern value variants are created, although a given page shows at most
            // one of them, chosen by provider type.
            m_pPolarPatternFor2Value = Window.CreateObject<SPolarPatternFor2Value>(SPolarPatternFor2Value.ID);
            if (m_pPolarPatternFor2Value == null)
            {
                QEDebug.Log.Error("Failed to create polar pattern for 2 value view.");
                return false;
            }

            m_pPolarPatternFor4Value = Window.CreateObject<SPolarPatternFor4Value>(SPolarPatternFor4Value.ID);
            if (m_pPolarPatternFor4Value == null)
            {
                QEDebug.Log.Error("Failed to create polar pattern for 4 value view.");
                return false;
            }

            m_pPolarPatternPressModeContent = Window.CreateObject<SPolarPatternPressModeContent>(SPolarPatternPressModeContent.ID);
            if (m_pPolarPatternPressModeContent == null)
            {
                QEDebug.Log.Error("Failed to create polar pattern press mode content view.");
                return false;
            }

            m_pPolarPatternPressModeValue = Window.CreateObject<SPolarPatternPressModeValue>(SPolarPatternPressModeValue.ID);
            if (m_pPolarPatternPressModeValue == null)
            {
                QEDebug.Log.Error("Failed to create polar pattern press mode value view.");
                return false;
            }

            // True only when every child object exists. Later methods still null-check the fields
            // because they may be called on an instance whose OnCreate returned early.
            return true;
        }

        /// <summary>
        /// Releases children in the reverse of creation order, feature views first and the
        /// background last. Each release is skipped when the field is null, as after a failed
        /// OnCreate.
        /// </summary>
        protected override void OnDestroy()
        {
            if (m_pPolarPatternPressModeValue != null) Window.DestroyObject<SPolarPatternPressModeValue>(m_pPolarPatternPressModeValue);
            if (m_pPolarPatternPressModeContent != null) Window.DestroyObject<SPolarPatternPressModeContent>(m_pPolarPatternPressModeContent);
            if (m_pPolarPatternFor4Value != null) Window.DestroyObject<SPolarPatternFor4Value>(m_pPolarPatternFor4Value);
            if (m_pPolarPatternFor2Value != null) Window.DestroyObject<SPolarPatternFor2Value>(m_pPolarPatternFor2Value);
            if (m_pPolarPatternContent != null) Window.DestroyObject<SPolarPatternContent>(m_pPolarPatternContent);

            if (m_pAudioVoiceMonitorValue != null) Window.DestroyObject<SAudioVoiceMonitorValue>(m_pAudioVoiceMonitorValue);
            if (m_pAudioVoiceMonitorContent != null) Window.DestroyObject<SAudioVoiceMonitorContent>(m_pAudioVoiceMonitorContent);

            if (m_pSidetoneValue != null) Window.DestroyObject<SSidetoneValue>(m_pSidetoneValue);
            if (m_pSidetoneContent != null) Window.DestroyObject<SSidetoneContent>(m_pSidetoneContent);

            if (m_pMicEqualizerValue != null) Window.DestroyObject<SMicEqualizerValue>(m_pMicEqualizerValue);
            if (m_pMicEqualizerContent != null) Window.DestroyObject<SMicEqualizerContent>(m_pMicEqualizerContent);
            if (m_pEqualizerValue != null) Window.DestroyObject<SEqualizerValue>(m_pEqualizerValue);
            if (m_pEqualizerContent != null) Window.DestroyObject<SEqualizerContent>(m_pEqualizerContent);

            if (m_pGameChantBalanceValue != null) Window.DestroyObject<SGameChantBalanceValue>(m_pGameChantBalanceValue);
            if (m_pGameChantBalanceContent != null) Window.DestroyObject<SGameChantBalanceContent>(m_pGameChantBalanceContent);
            if (m_pVolumeValue != null) Window.DestroyObject<SVolumeValue>(m_pVolumeValue);
            if (m_pVolumeContent != null) Window.DestroyObject<SVolumeContent>(m_pVolumeContent);

            if (m_pFootstepBoosterPressModeValue != null) Window.DestroyObject<SFootstepBoosterPressModeValue>(m_pFootstepBoosterPressModeValue);
            if (m_pFootstepBoosterPressModeContent != null) Window.DestroyObject<SFootstepBoosterPressModeContent>(m_pFootstepBoosterPressModeContent);
            if (m_pFootstepBoosterValue != null) Window.DestroyObject<SFootstepBoosterValue>(m_pFootstepBoosterValue);
            if (m_pFootstepBoosterContent != null) Window.DestroyObject<SFootstepBoosterContent>(m_pFootstepBoosterContent);

            if (m_pMicrophoneStatePressModeValue != null) Window.DestroyObject<SMicrophoneStatePressModeValue>(m_pMicrophoneStatePressModeValue);
            if (m_pMicrophoneStatePressModeContent != null) Window.DestroyObject<SMicrophoneStatePressModeContent>(m_pMicrophoneStatePressModeContent);
            if (m_pMicrophoneStateValue != null) Window.DestroyObject<SMicrophoneStateValue>(m_pMicrophoneStateValue);
            if (m_pMicrophoneStateContent != null) Window.DestroyObject<SMicrophoneStateContent>(m_pMicrophoneStateContent);
            if (m_pMicrophoneValue != null) Window.DestroyObject<SMicrophoneValue>(m_pMicrophoneValue);
            if (m_pMicrophoneContent != null) Window.DestroyObject<SMicrophoneContent>(m_pMicrophoneContent);

            if (m_pSpatialSoundPressModeValue != null) Window.DestroyObject<SSpatialSoundPressModeValue>(m_pSpatialSoundPressModeValue);
            if (m_pSpatialSoundPressModeContent != null) Window.DestroyObject<SSpatialSoundPressModeContent>(m_pSpatialSoundPressModeContent);
            if (m_pSpatialSoundValue != null) Window.DestroyObject<SSpatialSoundValue>(m_pSpatialSoundValue);
            if (m_pSpatialSoundContent != null) Window.DestroyObject<SSpatialSoundContent>(m_pSpatialSoundContent);

            if (m_pAmbientSoundControlPressModeValue != null) Window.DestroyObject<SAmbientSoundControlPressModeValue>(m_pAmbientSoundControlPressModeValue);
            if (m_pAmbientSoundControlPressModeContent != null) Window.DestroyObject<SAmbientSoundControlPressModeContent>(m_pAmbientSoundControlPressModeContent);
            if (m_pAmbientSoundControlValue != null) Window.DestroyObject<SAmbientSoundControlValue>(m_pAmbientSoundControlValue);
            if (m_pAmbientSoundControlContent != null) Window.DestroyObject<SAmbientSoundControlContent>(m_pAmbientSoundControlContent);

            if (m_pInnerCircle != null) Window.DestroyObject<SInnerCircle>(m_pInnerCircle);
            if (m_pOuterRing != null) Window.DestroyObject<SOuterRing>(m_pOuterRing);
            if (m_pBackGround != null) Window.DestroyObject<SBackGround>(m_pBackGround);
        }

        /// <summary>
        /// Starts the fade-in of the ring and the inner circle at the same moment without changing
        /// the root state. TriggerLoadingAnimation instead enters SLoading, which delays the inner
        /// circle by 100.
        /// </summary>
        public void EnterShowState()
        {
            if (m_pInnerCircle != null && m_pOuterRing != null)
            {
                m_pOuterRing.TriggerLoadingAnimation();
                m_pInnerCircle.TriggerLoadingAnimation();
            }
        }

        /// <summary>
        /// Starts both fade-outs at the same moment. Each part ends in its SNone state and draws
        /// nothing until it is faded in or re-entered again.
        /// </summary>
        public void EnterHideState()
        {
            if (m_pInnerCircle != null && m_pOuterRing != null)
            {
                m_pOuterRing.TriggerUnloadingAnimation();
                m_pInnerCircle.TriggerUnloadingAnimation();
            }
        }

        /// <summary>
        /// Enters SLoading, which rebuilds the root composition and fades the ring in first, then
        /// the inner circle 100 later.
        /// </summary>
        public void TriggerLoadingAnimation()
        {
            Enter(SLoading.ID);
        }

        /// <summary>
        /// Enters SUnloading, which fades the inner circle out first and the ring 100 later, the
        /// reverse of the loading order.
        /// </summary>
        public void TriggerUnloadingAnimation()
        {
            Enter(SUnloading.ID);
        }

        /// <summary>
        /// Sets transparency as a percentage: the background and ring background divide the byte by
        /// 100, so 100 gives 1.0 and 50 gives 0.5. Nothing happens unless the background, ring and
        /// circle all exist.
        /// </summary>
        public void Opacity(byte opacity)
        {
            if (m_pInnerCircle == null ||
                m_pOuterRing == null ||
                m_pBackGround == null) return;

            // The inner circle gets no call. The ring passes the value only to its background
            // image, not to the product icon or the Value graphic.
            m_pBackGround.Opacity(opacity);
            m_pOuterRing.Opacity(opacity);

            // Only Content and PressModeContent views receive the opacity. The Value views drawn
            // in the ring are not touched here.
            if (m_pAmbientSoundControlContent != null) m_pAmbientSoundControlContent.Opacity(opacity);
            if (m_pAmbientSoundControlPressModeContent != null) m_pAmbientSoundControlPressModeContent.Opacity(opacity);
            if (m_pSpatialSoundContent != null) m_pSpatialSoundContent.Opacity(opacity);
            if (m_pSpatialSoundPressModeContent != null) m_pSpatialSoundPressModeContent.Opacity(opacity);
            if (m_pMicrophoneContent != null) m_pMicrophoneContent.Opacity(opacity);
            if (m_pMicrophoneStateContent != null) m_pMicrophoneStateContent.Opacity(opacity);
            if (m_pMicrophoneStatePressModeContent != null) m_pMicrophoneStatePressModeContent.Opacity(opacity);
            if (m_pFootstepBoosterContent != null) m_pFootstepBoosterContent.Opacity(opacity);
            if (m_pFootstepBoosterPressModeContent != null) m_pFootstepBoosterPressModeContent.Opacity(opacity);
            if (m_pVolumeContent != null) m_pVolumeContent.Opacity(opacity);
            if (m_pGameChantBalanceContent != null) m_pGameChantBalanceContent.Opacity(opacity);
            if (m_pEqualizerContent != null) m_pEqualizerContent.Opacity(opacity);
            if (m_pMicEqualizerContent != null) m_pMicEqualizerContent.Opacity(opacity);
            if (m_pSidetoneContent != null) m_pSidetoneContent.Opacity(opacity);
            if (m_pAudioVoiceMonitorContent != null) m_pAudioVoiceMonitorContent.Opacity(opacity);
            if (m_pPolarPatternContent != null) m_pPolarPatternContent.Opacity(opacity);
            if (m_pPolarPatternPressModeContent != null) m_pPolarPatternPressModeContent.Opacity(opacity);
        }

        /// <summary>
        /// Shows the page for value.Feature in the given mode and provider. When the feature and
        /// effective mode match the current page, it takes a fast path that only swaps the product
        /// name and refreshes enable state. Otherwise it picks a Value graphic for the ring and a
        /// Content graphic for the circle, and commits the provider only when both were found.
        /// </summary>
        public void UpdateView(in OVERLAY_PAGE_SHOW value)
        {
            if (m_pInnerCircle == null ||
                m_pOuterRing == null) return;

            // A RADIAL request is always handled as ROTATE, whatever OperationMode it carries. For
            // example, Mode RADIAL with OperationMode PRESS still shows the rotate-mode views.
            OverlayOperationMode nOperationMode = value.Mode == FRBSControlFeature.BSControlMode.RADIAL
                ? OverlayOperationMode.ROTATE
                : value.OperationMode;

            // Readiness defaults to true when nothing is cached for this provider or feature, so
            // views start enabled until UpdateFeatureState reports otherwise.
            bool bReady = true;
            // Features is not null for any stored entry, because UpdateFeatureState always stores
            // a list, so the loop below can index it directly.
            if (m_ProductStates.TryGetValue(value.ProviderType, out PRODUCT_STATE_INFO pProductInfo))
            {
                for (int i = 0; i < pProductInfo.Features.Count; i++)
                {
                    if (pProductInfo.Features[i].Feature == value.Feature)
                    {
                        // The first entry with the matching Feature decides readiness.
                        // UpdateFeatureState keeps at most one entry per feature, so there is no
                        // later duplicate to consider.
                        bReady = BYTE.Convert(pProductInfo.Features[i].Ready);
                        break;
                    }
                }
            }

            // if same feature and same operation mode, only render change provider type and product icon
            if (m_pCurrOperationMode != null && m_pCurrOperationMode == nOperationMode &&
                m_pCurrBSControlFeature != null && m_pCurrBSControlFeature == value.Feature &&
                !(m_pCurrBSControlFeature == FRBSControlFeature.BSControlFeature.POLAR_PATTERN && m_ProviderType != value.ProviderType))
            {
                // On the fast path only the provider may differ. Polar pattern is kept off this
                // path when the provider changes, because its ring graphic depends on the provider
                // (For4 or For2) and must be rebuilt below.
                if (m_ProviderType != value.ProviderType)
                {
                    // Clears association marks left by the previous provider before the new
                    // provider becomes current.
                    ResetAssociationNotify();
                    m_ProviderType = value.ProviderType;
                    // Only the product icon changes. The outer ring content keeps its existing
                    // feature graphic and re-renders with the new provider's icon.
                    m_pOuterRing.UpdateProductName(value.ProviderType);
                }

                // Refreshes the enabled look for the features whose views take readiness. Other
                // features reaching this switch, such as volume, fall to the default case, which
                // only logs a warning.
                if (m_pCurrBSControlFeature != null)
                {
                    switch (m_pCurrBSControlFeature.Value)
                    {
                        case FRBSControlFeature.BSControlFeature.CAPTURE_MIC_GAIN:
                            if (m_pMicrophoneContent != null &&
                                m_pMicrophoneValue != null)
                            {
                                m_pMicrophoneContent.SetEnable(bReady);
                                m_pMicrophoneValue.SetEnable(bReady);
                            }
                            break;
                        case FRBSControlFeature.BSControlFeature.CAPTURE_MIC_ON_OFF:
                            // Because RADIAL was already mapped to ROTATE, this is the rotate-mode
                            // branch. The press-mode views are refreshed only when the stored mode
                            // is PRESS.
                            if (value.Mode == FRBSControlFeature.BSControlMode.RADIAL || m_pCurrOperationMode == OverlayOperationMode.ROTATE)
                            {
                                if (m_pMicrophoneStateContent != null &&
                                    m_pMicrophoneStateValue != null)
                                {
                                    m_pMicrophoneStateValue.SetEnable(bReady);
                                    m_pMicrophoneStateContent.SetEnable(bReady);
                                }
                            }
                            else if (m_pCurrOperationMode == OverlayOperationMode.PRESS)
                            {
                                if (m_pMicrophoneStatePressModeContent != null &&
                                    m_pMicrophoneStatePressModeValue != null)
                                {
                                    m_pMicrophoneStatePressModeValue.SetEnable(bReady);
                                    m_pMicrophoneStatePressModeContent.SetEnable(bReady);
                                }
                            }
                            break;
                        case FRBSControlFeature.BSControlFeature.FOOTSTEP_SWITCH:
                            if (value.Mode == FRBSControlFeature.BSControlMode.RADIAL || m_pCurrOperationMode == OverlayOperationMode.ROTATE)
                            {
                                if (m_pFootstepBoosterContent != null &&
                                    m_pFootstepBoosterValue != null)
                                {
                                    m_pFootstepBoosterValue.SetEnable(bReady);
                                    m_pFootstepBoosterContent.SetEnable(bReady);
                                }
                            }
                            else if (m_pCurrOperationMode == OverlayOperationMode.PRESS)
                            {
                                if (m_pFootstepBoosterPressModeContent != null &&
                                    m_pFootstepBoosterPressModeValue != null)
                                {
                                    m_pFootstepBoosterPressModeValue.SetEnable(bReady);
                                    m_pFootstepBoosterPressModeContent.SetEnable(bReady);
                                }
                            }
                            break;
                        case FRBSControlFeature.BSControlFeature.SIDETONE_CONTROL:
                            if (m_pSidetoneContent != null && m_pSidetoneValue != null)
                            {
                                m_pSidetoneValue.SetEnable(bReady);
                                m_pSidetoneContent.SetEnable(bReady);
                            }
                            break;
                        // Features without readiness handling land here after the provider update
                        // above has already been applied.
                        default:
                            QEDebug.Log.Warning($"Unsupported page! m_pCurrBSControlFeature:{m_pCurrBSControlFeature}");
                            break;
                    }
                }

                // The fast path never touches the graph resources of the ring or the circle.
                return;
            }

            // Slow path: the page changes. Both resources stay null unless the branch below finds
            // a matching view pair.
            SUIGraphRes pOuterGraphRes = null, pInnerGraphRes = null;
            // Feature and mode are committed before the lookup, so a later fast-path check
            // compares against this request even if no graphic is found for it.
            m_pCurrBSControlFeature = value.Feature;
            m_pCurrOperationMode = nOperationMode;
            if (m_pCurrBSControlFeature != null)
            {
                switch (m_pCurrBSControlFeature.Value)
                {
                    // Features with a press mode choose the rotate pair or the PressMode pair. If
                    // the mode is neither ROTATE nor PRESS, both resources stay null and the
                    // method ends at the warning below.
                    case FRBSControlFeature.BSControlFeature.RENDER_SPATIAL_SWITCH:
                        if (value.Mode == FRBSControlFeature.BSControlMode.RADIAL || m_pCurrOperationMode == OverlayOperationMode.ROTATE)
                        {
                            if (m_pSpatialSoundContent != null &&
                                m_pSpatialSoundValue != null)
                            {
                                pOuterGraphRes = m_pSpatialSoundValue.GetGraphResource();
                                pInnerGraphRes = m_pSpatialSoundContent.GetGraphResource();
                            }
                        }
                        else if (m_pCurrOperationMode == OverlayOperationMode.PRESS)
                        {
                            if (m_pSpatialSoundPressModeContent != null &&
                                m_pSpatialSoundPressModeValue != null)
                            {
                                pOuterGraphRes = m_pSpatialSoundPressModeValue.GetGraphResource();
                                pInnerGraphRes = m_pSpatialSoundPressModeContent.GetGraphResource();
                            }
                        }
                        break;
                    // Game chat balance has a single view pair, used for every operation mode.
                    case FRBSControlFeature.BSControlFeature.RENDER_GC_BALANCE:
                        if (m_pGameChantBalanceContent != null &&
                            m_pGameChantBalanceValue != null)
                        {
                            pOuterGraphRes = m_pGameChantBalanceValue.GetGraphResource();
                            pInnerGraphRes = m_pGameChantBalanceContent.GetGraphResource();
                        }
                        break;
                    case FRBSControlFeature.BSControlFeature.RENDER_VOLUME:
                        if (m_pVolumeContent != null &&
                            m_pVolumeValue != null)
                        {
                            pOuterGraphRes = m_pVolumeValue.GetGraphResource();
                            pInnerGraphRes = m_pVolumeContent.GetGraphResource();
                        }
                        break;
                    // Microphone gain, microphone on/off, footstep booster and sidetone also apply
                    // the cached readiness when their page is built. The other features show their
                    // views without changing enable state.
                    case FRBSControlFeature.BSControlFeature.CAPTURE_MIC_GAIN:
                        if (m_pMicrophoneContent != null &&
                            m_pMicrophoneValue != null)
                        {
                            pOuterGraphRes = m_pMicrophoneValue.GetGraphResource();
                            pInnerGraphRes = m_pMicrophoneContent.GetGraphResource();
                            m_pMicrophoneContent.SetEnable(bReady);
                            m_pMicrophoneValue.SetEnable(bReady);
                        }
                        break;
                    // Only the pair that is about to be shown gets its enable state set here.
                    // UpdateFeatureState later sets both the rotate and press pairs together.
                    case FRBSControlFeature.BSControlFeature.CAPTURE_MIC_ON_OFF:
                        if (value.Mode == FRBSControlFeature.BSControlMode.RADIAL || m_pCurrOperationMode == OverlayOperationMode.ROTATE)
                        {
                            if (m_pMicrophoneStateContent != null &&
                                m_pMicrophoneStateValue != null)
                            {
                                pOuterGraphRes = m_pMicrophoneStateValue.GetGraphResource();
                                pInnerGraphRes = m_pMicrophoneStateContent.GetGraphResource();
                                m_pMicrophoneStateValue.SetEnable(bReady);
                                m_pMicrophoneStateContent.SetEnable(bReady);
                            }
                        }
                        else if (m_pCurrOperationMode == OverlayOperationMode.PRESS)
                        {
                            if (m_pMicrophoneStatePressModeContent != null &&
                                m_pMicrophoneStatePressModeValue != null)
                            {
                                pOuterGraphRes = m_pMicrophoneStatePressModeValue.GetGraphResource();
                                pInnerGraphRes = m_pMicrophoneStatePressModeContent.GetGraphResource();
                                m_pMicrophoneStatePressModeValue.SetEnable(bReady);
                                m_pMicrophoneStatePressModeContent.SetEnable(bReady);
                            }
                        }
                        break;
                    case FRBSControlFeature.BSControlFeature.FOOTSTEP_SWITCH:
                        if (value.Mode == FRBSControlFeature.BSControlMode.RADIAL || m_pCurrOperationMode == OverlayOperationMode.ROTATE)
                        {
                            if (m_pFootstepBoosterContent != null &&
                                m_pFootstepBoosterValue != null)
                            {
                                pOuterGraphRes = m_pFootstepBoosterValue.GetGraphResource();
                                pInnerGraphRes = m_pFootstepBoosterContent.GetGraphResource();
                                m_pFootstepBoosterValue.SetEnable(bReady);
                                m_pFootstepBoosterContent.SetEnable(bReady);
                            }
                        }
                        else if (m_pCurrOperationMode == OverlayOperationMode.PRESS)
                        {
                            if (m_pFootstepBoosterPressModeContent != null &&
                                m_pFootstepBoosterPressModeValue != null)
                            {
                                pOuterGraphRes = m_pFootstepBoosterPressModeValue.GetGraphResource();
                                pInnerGraphRes = m_pFootstepBoosterPressModeContent.GetGraphResource();
                                m_pFootstepBoosterPressModeValue.SetEnable(bReady);
                                m_pFootstepBoosterPressModeContent.SetEnable(bReady);
                            }
                        }
                        break;
                    // Render and capture equalizer each use one pair regardless of mode, and
                    // neither takes readiness.
                    case FRBSControlFeature.BSControlFeature.RENDER_EQ_SWITCH:
                        if (m_pEqualizerContent != null &&
                            m_pEqualizerValue != null)
                        {
                            pOuterGraphRes = m_pEqualizerValue.GetGraphResource();
                            pInnerGraphRes = m_pEqualizerContent.GetGraphResource();
                        }
                        break;
                    case FRBSControlFeature.BSControlFeature.CAPTURE_EQ_SWITCH:
                        if (m_pMicEqualizerContent != null &&
                            m_pMicEqualizerValue != null)
                        {
                            pOuterGraphRes = m_pMicEqualizerValue.GetGraphResource();
                            pInnerGraphRes = m_pMicEqualizerContent.GetGraphResource();
                        }
                        break;
                    case FRBSControlFeature.BSControlFeature.AMBIENT_SOUND_SWITCH:
                        if (value.Mode == FRBSControlFeature.BSControlMode.RADIAL || m_pCurrOperationMode == OverlayOperationMode.ROTATE)
                        {
                            if (m_pAmbientSoundControlContent != null &&
                                m_pAmbientSoundControlValue != null)
                            {
                                pOuterGraphRes = m_pAmbientSoundControlValue.GetGraphResource();
                                pInnerGraphRes = m_pAmbientSoundControlContent.GetGraphResource();
                            }
                        }
                        else if (m_pCurrOperationMode == OverlayOperationMode.PRESS)
                        {
                            if (m_pAmbientSoundControlPressModeContent != null &&
                                m_pAmbientSoundControlPressModeValue != null)
                            {
                                pOuterGraphRes = m_pAmbientSoundControlPressModeValue.GetGraphResource();
                                pInnerGraphRes = m_pAmbientSoundControlPressModeContent.GetGraphResource();
                            }
                        }
                        break;
                    case FRBSControlFeature.BSControlFeature.SIDETONE_CONTROL:
                        if (m_pSidetoneContent != null &&
                            m_pSidetoneValue != null)
                        {
                            pOuterGraphRes = m_pSidetoneValue.GetGraphResource();
                            pInnerGraphRes = m_pSidetoneContent.GetGraphResource();
                            m_pSidetoneValue.SetEnable(bReady);
                            m_pSidetoneContent.SetEnable(bReady);
                        }
                        break;
                    case FRBSControlFeature.BSControlFeature.AUDIO_VOICE_MONITOR:
                        if (m_pAudioVoiceMonitorContent != null &&
                            m_pAudioVoiceMonitorValue != null)
                        {
                            pOuterGraphRes = m_pAudioVoiceMonitorValue.GetGraphResource();
                            pInnerGraphRes = m_pAudioVoiceMonitorContent.GetGraphResource();
                        }
                        break;
                    // In rotate mode the ring graphic depends on the provider. For a provider
                    // other than TYPE_QSTREAM_STUDIO or TYPE_QSTREAM, only the inner resource is
                    // set, so the page is not rendered and the warning below is logged.
                    case FRBSControlFeature.BSControlFeature.POLAR_PATTERN:
                        if (value.Mode == FRBSControlFeature.BSControlMode.RADIAL || m_pCurrOperationMode == OverlayOperationMode.ROTATE)
                        {
                            if (m_pPolarPatternContent != null)
                            {
                                if (value.ProviderType == FRBSControlFeature.BSControlProviderType.TYPE_QSTREAM_STUDIO &&
                                    m_pPolarPatternFor4Value != null)
                                {
                                    pOuterGraphRes = m_pPolarPatternFor4Value.GetGraphResource();
                                }
                                else if (value.ProviderType == FRBSControlFeature.BSControlProviderType.TYPE_QSTREAM &&
                                         m_pPolarPatternFor2Value != null)
                                {
                                    pOuterGraphRes = m_pPolarPatternFor2Value.GetGraphResource();
                                }
                                // The inner content is shared by both polar pattern variants. Only
                                // the ring graphic differs between the 4 and the 2 version.
                                pInnerGraphRes = m_pPolarPatternContent.GetGraphResource();
                            }
                        }
                        else if (m_pCurrOperationMode == OverlayOperationMode.PRESS)
                        {
                            if (m_pPolarPatternPressModeContent != null &&
                                m_pPolarPatternPressModeValue != null)
                            {
                                pOuterGraphRes = m_pPolarPatternPressModeValue.GetGraphResource();
                                pInnerGraphRes = m_pPolarPatternPressModeContent.GetGraphResource();
                            }
                        }
                        break;
                    // Returns before the rings are updated, but the current feature and mode were
                    // already replaced above.
                    default:
                        QEDebug.Log.Warning("Unsupported page!");
                        return;
                }
            }
            else
            {
                // A null feature also leaves m_pCurrBSControlFeature null, so FeaturePointer and
                // AssociationNotify ignore input until a supported page is requested.
                QEDebug.Log.Warning("Unsupported page!");
                return;
            }

            // The page is rendered only when both halves were found. Only then does the provider
            // switch, so the setters keep filtering on the previous provider after a failed
            // lookup.
            if (pOuterGraphRes != null && pInnerGraphRes != null)
            {
                // Marks from the previous page are cleared before the new provider and graphics
                // are applied, so the marks never carry over to a different page.
                ResetAssociationNotify();
                m_ProviderType = value.ProviderType;
                // The ring receives the provider together with the graphic, which lets its content
                // draw the matching product icon beneath the feature graphic.
                m_pOuterRing.UpdateView(pOuterGraphRes, value.ProviderType);
                m_pInnerCircle.UpdateView(pInnerGraphRes);
                return;
            }

            // Reached when the selected views are missing or the provider or mode did not select a
            // pair. m_ProviderType keeps its previous value.
            QEDebug.Log.Warning($"Resource not found for feature: {value.Feature}, mode: {value.Mode}, operation mode: {m_pCurrOperationMode}");
        }

        /// <summary>
        /// Updates both balance views whether or not the balance page is showing, so the page is
        /// current when it is opened. Calls for any other provider are dropped.
        /// </summary>
        public void GameChatBalanceValue(FRBSControlFeature.BSControlProviderType type, int value)
        {
            if (type != m_ProviderType) return;

            // update game chat balance info
            if (m_pGameChantBalanceContent != null &&
                m_pGameChantBalanceValue != null)
            {
                m_pGameChantBalanceContent.SetValue(value);
                m_pGameChantBalanceValue.SetValue(value);
            }
        }

        /// <summary>
        /// Sends the gain level to both microphone gain views. The value is passed on unchanged,
        /// with no range check here.
        /// </summary>
        public void MicrophoneVolume(FRBSControlFeature.BSControlProviderType type, int volume)
        {
            if (type != m_ProviderType) return;

            // update microphone volume
            if (m_pMicrophoneContent != null &&
                m_pMicrophoneValue != null)
            {
                m_pMicrophoneContent.Volume(volume);
                m_pMicrophoneValue.Volume(volume);
            }
        }

        /// <summary>
        /// The mute state feeds two pages at once: the gain views and the on/off views. All four
        /// must exist or nothing is updated. The press-mode on/off pair is updated only inside that
        /// check, and only if it exists.
        /// </summary>
        public void MicrophoneMuted(FRBSControlFeature.BSControlProviderType type, bool bMuted)
        {
            if (type != m_ProviderType) return;

            // update microphone muted state
            if (m_pMicrophoneStateContent != null &&
                m_pMicrophoneStateValue != null &&
                m_pMicrophoneContent != null &&
                m_pMicrophoneValue != null)
            {
                m_pMicrophoneContent.Muted(bMuted);
                m_pMicrophoneValue.Muted(bMuted);
                m_pMicrophoneStateContent.Muted(bMuted);
                m_pMicrophoneStateValue.Muted(bMuted);

                // The press-mode pair is optional here. When it is missing, the rotate-mode views
                // still receive the new state.
                if (m_pMicrophoneStatePressModeContent != null &&
                    m_pMicrophoneStatePressModeValue != null)
                {
                    m_pMicrophoneStatePressModeContent.Muted(bMuted);
                    m_pMicrophoneStatePressModeValue.Muted(bMuted);
                }
            }
        }

        /// <summary>
        /// Sends the switch state to the rotate pair and, if present, the press pair, so whichever
        /// pair UpdateView shows next already matches.
        /// </summary>
        public void FootstepBoosterSwitch(FRBSControlFeature.BSControlProviderType type, bool bState)
        {
            if (type != m_ProviderType) return;

            // update footstep booster state
            if (m_pFootstepBoosterContent != null &&
                m_pFootstepBoosterValue != null)
            {
                m_pFootstepBoosterContent.Switch(bState);
                m_pFootstepBoosterValue.Switch(bState);

                if (m_pFootstepBoosterPressModeContent != null &&
                    m_pFootstepBoosterPressModeValue != null)
                {
                    m_pFootstepBoosterPressModeContent.Switch(bState);
                    m_pFootstepBoosterPressModeValue.Switch(bState);
                }
            }
        }

        /// <summary>
        /// Output volume level for the volume page. Its mute flag comes separately through
        /// RenderMuted.
        /// </summary>
        public void RenderVolume(FRBSControlFeature.BSControlProviderType type, int volume)
        {
            if (type != m_ProviderType) return;

            // update render volume
            if (m_pVolumeContent != null &&
                m_pVolumeValue != null)
            {
                m_pVolumeContent.Volume(volume);
                m_pVolumeValue.Volume(volume);
            }
        }

        /// <summary>
        /// Output mute flag for the same two views RenderVolume updates.
        /// </summary>
        public void RenderMuted(FRBSControlFeature.BSControlProviderType type, bool bMuted)
        {
            if (type != m_ProviderType) return;
            // update render muted
            if (m_pVolumeContent != null &&
                m_pVolumeValue != null)
            {
                m_pVolumeContent.Muted(bMuted);
                m_pVolumeValue.Muted(bMuted);
            }
        }

        /// <summary>
        /// The raw byte from the device is passed to both sidetone views, which interpret it
        /// themselves.
        /// </summary>
        public void SwitchSidetone(FRBSControlFeature.BSControlProviderType type, byte value)
        {
            if (type != m_ProviderType) return;
            // update switch sidetone
            if (m_pSidetoneContent != null &&
                m_pSidetoneValue != null)
            {
                m_pSidetoneContent.SwitchSidetone(value);
                m_pSidetoneValue.SwitchSidetone(value);
            }
        }

        /// <summary>
        /// The Content view gets only the preset name, while the Value view gets the whole
        /// OVERLAY_EQUALIZER.
        /// </summary>
        public void SetEqualizer(FRBSControlFeature.BSControlProviderType type, in OVERLAY_EQUALIZER value)
        {
            if (type != m_ProviderType) return;
            if (m_pEqualizerContent != null &&
                m_pEqualizerValue != null)
            {
                m_pEqualizerContent.SetEqualizer(value.Name);
                m_pEqualizerValue.SetEqualizer(value);
            }
        }

        /// <summary>
        /// Same split as SetEqualizer, applied to the microphone equalizer pair.
        /// </summary>
        public void SetMicEqualizer(FRBSControlFeature.BSControlProviderType type, in OVERLAY_EQUALIZER value)
        {
            if (type != m_ProviderType) return;
            if (m_pMicEqualizerContent != null &&
                m_pMicEqualizerValue != null)
            {
                m_pMicEqualizerContent.SetEqualizer(value.Name);
                m_pMicEqualizerValue.SetEqualizer(value);
            }
        }

        /// <summary>
        /// The press-mode pair is updated only when the rotate pair also exists, following the same
        /// nesting as the other feature setters.
        /// </summary>
        public void SetSpatialSoundMode(FRBSControlFeature.BSControlProviderType type, HIDV3SpatialSoundMode value)
        {
            if (type != m_ProviderType) return;

            // set spatial sound mode
            if (m_pSpatialSoundContent != null &&
                m_pSpatialSoundValue != null)
            {
                m_pSpatialSoundContent.SetSpatialSoundMode(value);
                m_pSpatialSoundValue.SetSpatialSoundMode(value);

                if (m_pSpatialSoundPressModeContent != null &&
                    m_pSpatialSoundPressModeValue != null)
                {
                    m_pSpatialSoundPressModeContent.SetSpatialSoundMode(value);
                    m_pSpatialSoundPressModeValue.SetSpatialSoundMode(value);
                }
            }
        }

        /// <summary>
        /// Sends the ambient sound state to both pairs. The press-mode pair is reached only through
        /// the rotate-pair check.
        /// </summary>
        public void SetAmbientSoundControl(FRBSControlFeature.BSControlProviderType type, AmbientSoundControlState value)
        {
            if (type != m_ProviderType) return;

            // set ambient sound control
            if (m_pAmbientSoundControlContent != null &&
                m_pAmbientSoundControlValue != null)
            {
                m_pAmbientSoundControlContent.SetAmbientSoundControl(value);
                m_pAmbientSoundControlValue.SetAmbientSoundControl(value);

                if (m_pAmbientSoundControlPressModeContent != null &&
                    m_pAmbientSoundControlPressModeValue != null)
                {
                    m_pAmbientSoundControlPressModeContent.SetAmbientSoundControl(value);
                    m_pAmbientSoundControlPressModeValue.SetAmbientSoundControl(value);
                }
            }
        }

        /// <summary>
        /// Updates the audio voice monitor pair with the balance byte.
        /// </summary>
        public void SetAudioVoiceBalance(FRBSControlFeature.BSControlProviderType type, byte value)
        {
            if (type != m_ProviderType) return;

            // set audio voice balance
            if (m_pAudioVoiceMonitorContent != null &&
                m_pAudioVoiceMonitorValue != null)
            {
                m_pAudioVoiceMonitorContent.SetAudioVoiceBalance(value);
                m_pAudioVoiceMonitorValue.SetAudioVoiceBalance(value);
            }
        }

        /// <summary>
        /// Each ring variant is updated only while its own provider is current. For example, with
        /// TYPE_QSTREAM current only For2 changes and For4 keeps its old pattern. The shared
        /// content and the press pair are updated for any provider that passed the filter.
        /// </summary>
        public void SetPolarPattern(FRBSControlFeature.BSControlProviderType type, POLAR_PATTERN value)
        {
            if (type != m_ProviderType) return;

            // set polar pattern
            if (m_ProviderType == FRBSControlFeature.BSControlProviderType.TYPE_QSTREAM_STUDIO &&
                m_pPolarPatternFor4Value != null)
            {
                m_pPolarPatternFor4Value.SetPolarPattern(value);
            }

            if (m_ProviderType == FRBSControlFeature.BSControlProviderType.TYPE_QSTREAM &&
                m_pPolarPatternFor2Value != null)
            {
                m_pPolarPatternFor2Value.SetPolarPattern(value);
            }

            // The press-mode pair is reached only through the shared content check.
            if (m_pPolarPatternContent != null)
            {
                m_pPolarPatternContent.SetPolarPattern(value);

                if (m_pPolarPatternPressModeContent != null &&
                    m_pPolarPatternPressModeValue != null)
                {
                    m_pPolarPatternPressModeContent.SetPolarPattern(value);
                    m_pPolarPatternPressModeValue.SetPolarPattern(value);
                }
            }
        }

        /// <summary>
        /// Stores readiness for any provider first, then applies it to the views only when the
        /// provider and feature match the current page. The cache is therefore filled even for
        /// pages that are not shown, and UpdateView reads it later.
        /// </summary>
        public void UpdateFeatureState(FRBSControlFeature.BSControlProviderType type, in FEATURE_STATE value)
        {
            // TryGetValue yields a copy of the struct. Changes to the list it points to are seen
            // by the stored entry, but a newly assigned list is not, which is why the copy is
            // written back below.
            if (m_ProductStates.TryGetValue(type, out var info))
            {
                // This branch cannot find a null list for entries written by this method. The
                // coalescing assignment keeps the loop safe whatever the stored value holds.
                info.Features ??= new List<FEATURE_STATE>();
                int existingIndex = -1;
                for (int i = 0; i < info.Features.Count; i++)
                {
                    if (info.Features[i].Feature == value.Feature)
                    {
                        existingIndex = i;
                        break;
                    }
                }

                // Replacing instead of appending keeps one entry per feature. For example,
                // reporting CAPTURE_MIC_GAIN twice leaves one entry holding the second value.
                if (existingIndex >= 0)
                {
                    info.Features[existingIndex] = value;
                }
                else
                {
                    info.Features.Add(value);
                }

                // Writes the copy back so that a list created by the coalescing assignment above
                // is stored in the dictionary.
                m_ProductStates[type] = info;
            }
            else
            {
                // First report for this provider. The entry starts with a one-element list holding
                // this feature.
                m_ProductStates.Add(type, new()
                {
                    bReady = true,
                    Features = [value]
                });
            }

            // Cached regardless of which provider is shown. Only the current provider's views are
            // refreshed live.
            if (type != m_ProviderType) return;
            // A report for a different feature is only cached, and UpdateView applies it when that
            // page is opened.
            if (m_pCurrBSControlFeature != null && m_pCurrBSControlFeature != value.Feature) return;

            if (m_pCurrBSControlFeature == null)
            {
                QEDebug.Log.Warning("Unsupported page!");
                return;
            }
            // The render, equalizer, ambient, voice monitor and polar pattern pages have no enable
            // handling, so their readiness is stored but not shown.
            switch (m_pCurrBSControlFeature.Value)
            {
                case FRBSControlFeature.BSControlFeature.RENDER_VOLUME:
                case FRBSControlFeature.BSControlFeature.RENDER_SPATIAL_SWITCH:
                case FRBSControlFeature.BSControlFeature.RENDER_GC_BALANCE:
                case FRBSControlFeature.BSControlFeature.RENDER_EQ_SWITCH:
                case FRBSControlFeature.BSControlFeature.CAPTURE_EQ_SWITCH:
                case FRBSControlFeature.BSControlFeature.AMBIENT_SOUND_SWITCH:
                case FRBSControlFeature.BSControlFeature.AUDIO_VOICE_MONITOR:
                case FRBSControlFeature.BSControlFeature.POLAR_PATTERN:
                    break;
                case FRBSControlFeature.BSControlFeature.CAPTURE_MIC_GAIN:
                    if (m_pMicrophoneContent != null &&
                        m_pMicrophoneValue != null)
                    {
                        m_pMicrophoneContent.SetEnable(BYTE.Convert(value.Ready));
                        m_pMicrophoneValue.SetEnable(BYTE.Convert(value.Ready));
                    }
                    break;
                // Unlike UpdateView, this sets both the rotate and press pairs at once, and it
                // requires all four views to exist before touching any of them.
                case FRBSControlFeature.BSControlFeature.CAPTURE_MIC_ON_OFF:
                    if (m_pMicrophoneStatePressModeContent != null &&
                        m_pMicrophoneStatePressModeValue != null &&
                        m_pMicrophoneStateContent != null &&
                        m_pMicrophoneStateValue != null)
                    {
                        m_pMicrophoneStateContent.SetEnable(BYTE.Convert(value.Ready));
                        m_pMicrophoneStateValue.SetEnable(BYTE.Convert(value.Ready));

                        m_pMicrophoneStatePressModeContent.SetEnable(BYTE.Convert(value.Ready));
                        m_pMicrophoneStatePressModeValue.SetEnable(BYTE.Convert(value.Ready));
                    }
                    break;
                case FRBSControlFeature.BSControlFeature.FOOTSTEP_SWITCH:
                    if (m_pFootstepBoosterPressModeContent != null &&
                        m_pFootstepBoosterPressModeValue != null &&
                        m_pFootstepBoosterContent != null &&
                        m_pFootstepBoosterValue != null)
                    {
                        m_pFootstepBoosterContent.SetEnable(BYTE.Convert(value.Ready));
                        m_pFootstepBoosterValue.SetEnable(BYTE.Convert(value.Ready));

                        m_pFootstepBoosterPressModeContent.SetEnable(BYTE.Convert(value.Ready));
                        m_pFootstepBoosterPressModeValue.SetEnable(BYTE.Convert(value.Ready));
                    }
                    break;
                case FRBSControlFeature.BSControlFeature.SIDETONE_CONTROL:
                    if (m_pSidetoneContent != null && m_pSidetoneValue != null)
                    {
                        m_pSidetoneValue.SetEnable(BYTE.Convert(value.Ready));
                        m_pSidetoneContent.SetEnable(BYTE.Convert(value.Ready));
                    }
                    break;
                default:
                    QEDebug.Log.Warning("Unsupported page!");
                    break;
            }
        }

        /// <summary>
        /// Forwards the selection only to the rotate-mode Value view of the current page, and only
        /// for the current provider. Press-mode views never receive it. Pages listed as no-ops
        /// ignore the selection.
        /// </summary>
        public void FeaturePointer(FRBSControlFeature.BSControlProviderType type, in FEATURE_SELECTION value)
        {
            if (m_pCurrBSControlFeature == null || type != m_ProviderType) return;

            if (m_pCurrBSControlFeature != null)
            {
                switch (m_pCurrBSControlFeature.Value)
                {
                    case FRBSControlFeature.BSControlFeature.RENDER_VOLUME:
                    case FRBSControlFeature.BSControlFeature.RENDER_GC_BALANCE:
                    case FRBSControlFeature.BSControlFeature.RENDER_EQ_SWITCH:
                    case FRBSControlFeature.BSControlFeature.CAPTURE_MIC_GAIN:
                    case FRBSControlFeature.BSControlFeature.CAPTURE_EQ_SWITCH:
                    case FRBSControlFeature.BSControlFeature.AUDIO_VOICE_MONITOR:
                        break;
                    case FRBSControlFeature.BSControlFeature.RENDER_SPATIAL_SWITCH:
                        if (m_pSpatialSoundValue != null)
                        {
                            m_pSpatialSoundValue.FeaturePointer(value);
                        }
                        break;
                    case FRBSControlFeature.BSControlFeature.CAPTURE_MIC_ON_OFF:
                        if (m_pMicrophoneStateValue != null)
                        {
                            m_pMicrophoneStateValue.FeaturePointer(value);
                        }
                        break;
                    case FRBSControlFeature.BSControlFeature.FOOTSTEP_SWITCH:
                        if (m_pFootstepBoosterValue != null)
                        {
                            m_pFootstepBoosterValue.FeaturePointer(value);
                        }
                        break;
                    case FRBSControlFeature.BSControlFeature.AMBIENT_SOUND_SWITCH:
                        if (m_pAmbientSoundControlValue != null)
                        {
                            m_pAmbientSoundControlValue.FeaturePointer(value);
                        }
                        break;
                    case FRBSControlFeature.BSControlFeature.SIDETONE_CONTROL:
                        if (m_pSidetoneValue != null)
                        {
                            m_pSidetoneValue.FeaturePointer(value);
                        }
                        break;
                    // Both ring variants receive the selection regardless of provider, although
                    // UpdateView shows at most one of them.
                    case FRBSControlFeature.BSControlFeature.POLAR_PATTERN:
                        if (m_pPolarPatternFor4Value != null)
                        {
                            m_pPolarPatternFor4Value.FeaturePointer(value);
                        }
                        if (m_pPolarPatternFor2Value != null)
                        {
                            m_pPolarPatternFor2Value.FeaturePointer(value);
                        }
                        break;
                    default:
                        QEDebug.Log.Warning("Unsupported page!");
                        break;
                }
            }
        }

        /// <summary>
        /// Clears association highlights on the three views that can carry them: ambient sound
        /// content, sidetone content and microphone state content, each with its press-mode pair.
        /// It does nothing while the flag is NONE, so repeated calls are cheap.
        /// </summary>
        public void ResetAssociationNotify()
        {
            // reset
            if (m_AssociationFlag != AssociationFlag.NONE)
            {
                if (m_pAmbientSoundControlPressModeContent != null &&
                    m_pAmbientSoundControlContent != null)
                {
                    m_pAmbientSoundControlPressModeContent.SetAssociationNotified(false);
                    m_pAmbientSoundControlContent.SetAssociationNotified(false);
                }

                if (m_pSidetoneContent != null)
                {
                    // Sidetone content takes the flag as well as the boolean, and NONE is passed
                    // here along with false.
                    m_pSidetoneContent.SetAssociationNotified(AssociationFlag.NONE, false);
                }

                if (m_pMicrophoneStateContent != null &&
                    m_pMicrophoneStatePressModeContent != null)
                {
                    m_pMicrophoneStateContent.SetAssociationNotified(false);
                    m_pMicrophoneStatePressModeContent.SetAssociationNotified(false);
                }

                // Reset last, so the next AssociationNotify starts from a clean flag.
                m_AssociationFlag = AssociationFlag.NONE;
            }
        }

        /// <summary>
        /// Highlights a linked setting on the current page. The notice is ignored unless its
        /// feature and provider both match what UpdateView last committed. The flag is stored
        /// before the checks below, so even a flag that marks nothing makes the next
        /// ResetAssociationNotify clear the views.
        /// </summary>
        public void AssociationNotify(in FEATURE_ASSOCIATION value)
        {
            if (m_pCurrBSControlFeature != value.Feature ||
                value.ProviderType != m_ProviderType) return;

            m_AssociationFlag = value.Flag;

            // Ambient sound pages react only to the SIDETONE bit. For example, a flag with only
            // ANC set is stored but changes no view.
            if (m_pCurrBSControlFeature == FRBSControlFeature.BSControlFeature.AMBIENT_SOUND_SWITCH &&
                m_AssociationFlag.HasFlag(AssociationFlag.SIDETONE))
            {
                if (m_pAmbientSoundControlPressModeContent != null &&
                    m_pAmbientSoundControlContent != null)
                {
                    m_pAmbientSoundControlPressModeContent.SetAssociationNotified(true);
                    m_pAmbientSoundControlContent.SetAssociationNotified(true);
                }
            }
            else if (m_pCurrBSControlFeature == FRBSControlFeature.BSControlFeature.SIDETONE_CONTROL)
            {
                // The sidetone page reacts to ANC or MUTE_STATE and passes the whole flag on, so
                // its content view can tell which linked setting caused the mark.
                if (m_AssociationFlag.HasFlag(AssociationFlag.ANC) ||
                    m_AssociationFlag.HasFlag(AssociationFlag.MUTE_STATE))
                {
                    if (m_pSidetoneContent != null)
                    {
                        m_pSidetoneContent.SetAssociationNotified(m_AssociationFlag, true);
                    }
                }
            }
            else if (m_pCurrBSControlFeature == FRBSControlFeature.BSControlFeature.CAPTURE_MIC_ON_OFF)
            {
                // notify microphone state and microphone state press mode content
                if (m_AssociationFlag.HasFlag(AssociationFlag.SIDETONE))
                {
                    if (m_pMicrophoneStateContent != null &&
                        m_pMicrophoneStatePressModeContent != null)
                    {
                        m_pMicrophoneStateContent.SetAssociationNotified(true);
                        m_pMicrophoneStatePressModeContent.SetAssociationNotified(true);
                    }
                }
            }
        }

        /// <summary>
        /// Background disc drawn through a per-state opacity stylist. Opacity stores the percentage
        /// and re-enters SIdle to rebuild the stylist with it.
        /// </summary>
        class SBackGround : SUIClass<SBackGround>
        {
            class SContent : SUIClass<SContent>
            {
                /// <summary>
                /// Draws a single filled ellipse with matching border and fill colour, radius 180.
                /// </summary>
                class SIdle : SUIConstructState<SIdle>
                {
                    protected override bool OnEnter(in EmptyParam? pParam)
                    {
                        // add ellipse
                        var pEllipse = AddEllipse(0);
                        if (pEllipse == null)
                        {
                            QEDebug.Log.Error("Failed to create secondary menu background ellipse.");
                            return false;
                        }

                        pEllipse.X = 0;
                        pEllipse.Y = 0;
                        pEllipse.BorderWidth = 1;
                        pEllipse.Radius = 180;
                        pEllipse.BorderColor = new(0x20, 0x1f, 0x2b);
                        pEllipse.FillColor = new(0x20, 0x1f, 0x2b);
                        return true;
                    }
                }
            }

            /// <summary>
            /// Wraps the ellipse graphic in an opacity stylist so that the whole disc fades as one.
            /// </summary>
            class SIdle : SUIConstructState<SIdle>
            {
                protected override bool OnEnter(in EmptyParam? pParam)
                {
                    if (Class.m_pContent == null)
                    {
                        QEDebug.Log.Error("Failed to render secondary menu background because content is unavailable.");
                        return false;
                    }

                    var pGraphRes = Class.m_pContent.GetGraphResource();
                    if (pGraphRes == null)
                    {
                        QEDebug.Log.Error("Failed to get secondary menu background graph resource.");
                        return false;
                    }

                    var pOpacityStylist = AddOpacityStylist(0);
                    if (pOpacityStylist == null)
                    {
                        QEDebug.Log.Error("Failed to create secondary menu background opacity stylist.");
                        return false;
                    }

                    pOpacityStylist.Resource = pGraphRes;
                    // Percentage to fraction: m_Opacity 80 gives 0.8. Until Opacity is called the
                    // value is 0, so the disc renders fully transparent.
                    pOpacityStylist.Opacity = Class.m_Opacity / 100.0f;
                    return true;
                }
            }

            private SContent m_pContent;
            /// <summary>
            /// Last opacity percentage passed to Opacity. It starts at 0.
            /// </summary>
            private byte m_Opacity = 0;

            protected override bool OnCreate()
            {
                m_pContent = Window.CreateObject<SContent>(SContent.ID);
                if (m_pContent == null)
                {
                    QEDebug.Log.Error("Failed to create secondary menu background content.");
                    return false;
                }

                return true;
            }

            protected override void OnDestroy()
            {
                if (m_pContent != null) Window.DestroyObject<SContent>(m_pContent);
            }

            /// <summary>
            /// Re-entering SIdle is what applies the new value. Storing it alone would not change
            /// the rendered stylist.
            /// </summary>
            public void Opacity(byte opacity)
            {
                m_Opacity = opacity;
                Enter(SIdle.ID);
            }
        }

        /// <summary>
        /// Ring with three layers: its background image (opacity-controlled), the product icon and
        /// the current feature's Value graphic. It also has its own fade states, which the root
        /// drives.
        /// </summary>
        class SOuterRing : SUIClass<SOuterRing>
        {
            class SContent : SUIClass<SContent>
            {
                /// <summary>
                /// Ring background image wrapped in an opacity stylist, using the same percentage
                /// scheme as SBackGround.
                /// </summary>
                class SOuterRingBackGround : SUIClass<SOuterRingBackGround>
                {
                    class SContent : SUIClass<SContent>
                    {
                        class SIdle : SUIConstructState<SIdle>
                        {
                            protected override bool OnEnter(in EmptyParam? pParam)
                            {
                                // Loads res/outer_bg.png. Failure makes the state entry return
                                // false and logs an error.
                                var img = LoadImage
                                (
                                    Path.Combine("res", "outer_bg.png"),
                                    0.5f, 0.5f
                                );

                                if (img == null)
                                {
                                    QEDebug.Log.Error("Failed to load secondary menu outer ring background image.");
                                    return false;
                                }

                                var loc = AddLocator(0);
                                if (loc == null)
                                {
                                    QEDebug.Log.Error("Failed to create secondary menu outer ring background locator.");
                                    return false;
                                }

                                // Placed at (180, 180) with a scale of one third. The product icon
                                // below uses the same placement, so the two images line up.
                                loc.X = 180;
                                loc.Y = 180;
                                loc.Scale = 0.33333334f;
                                loc.Resource = img;
                                return true;
                            }
                        }
                    }

                    class SIdle : SUIConstructState<SIdle>
                    {
                        protected override bool OnEnter(in EmptyParam? pParam)
                        {
                            if (Class.m_pContent == null)
                            {
                                QEDebug.Log.Error("Failed to render secondary menu outer ring background because content is unavailable.");
                                return false;
                            }

                            var pGraphRes = Class.m_pContent.GetGraphResource();
                            if (pGraphRes == null)
                            {
                                QEDebug.Log.Error("Failed to get secondary menu outer ring background graph resource.");
                                return false;
                            }

                            var pOpacityStylist = AddOpacityStylist(0);
                            if (pOpacityStylist == null)
                            {
                                QEDebug.Log.Error("Failed to create secondary menu outer ring background opacity stylist.");
                                return false;
                            }

                            pOpacityStylist.Resource = pGraphRes;
                            pOpacityStylist.Opacity = Class.m_Opacity / 100.0f;
                            return true;
                        }
                    }

                    private SContent m_pContent;
                    /// <summary>
                    /// Opacity percentage for the ring background. It starts at 0, the default for
                    /// byte, until Opacity is called.
                    /// </summary>
                    private byte m_Opacity;

                    protected override bool OnCreate()
                    {
                        m_pContent = Window.CreateObject<SContent>(SContent.ID);
                        if (m_pContent == null)
                        {
                            QEDebug.Log.Error("Failed to create secondary menu outer ring background content.");
                            return false;
                        }

                        return true;
                    }

                    protected override void OnDestroy()
                    {
                        if (m_pContent != null) Window.DestroyObject<SContent>(m_pContent);
                    }

                    public void Opacity(byte opacity)
                    {
                        m_Opacity = opacity;
                        Enter(SIdle.ID);
                    }
                }

                /// <summary>
                /// Holds the product icon and the current feature's ring graphic. UpdateView
                /// replaces both, while UpdateProductName replaces only the provider and keeps the
                /// graphic.
                /// </summary>
                class SOuterRingContent : SUIClass<SOuterRingContent>
                {
                    class SIdle : SUIConstructState<SIdle>
                    {
                        protected override bool OnEnter(in EmptyParam? pParam)
                        {
                            // With the empty provider nothing is drawn, not even a stored feature
                            // graphic. This is the state after OnCreate.
                            if (Class.m_Type == FeatureRoute.FRBSControlFeature.BSControlProviderType.TYPE_EMPTY) return true;

                            // The icon file name comes from Resources.GetProductNameIcon for the
                            // stored provider and is looked up under res.
                            var img = LoadImage
                            (
                                Path.Combine("res", Resources.GetProductNameIcon(Class.m_Type)),
                                0.5f, 0.5f
                            );

                            if (img == null)
                            {
                                QEDebug.Log.Error($"Failed to load secondary menu product icon for provider: {Class.m_Type}");
                                return false;
                            }

                            var loc = AddLocator(0);
                            if (loc == null)
                            {
                                QEDebug.Log.Error("Failed to create secondary menu product icon locator.");
                                return false;
                            }

                            loc.X = 180;
                            loc.Y = 180;
                            loc.Scale = 0.33333334f;
                            loc.Resource = img;

                            // With no feature graphic yet, only the product icon is drawn and the
                            // state still succeeds.
                            if (Class.m_pGraphRes == null) return true;

                            var content = AddLocator(0);
                            if (content == null)
                            {
                                QEDebug.Log.Error("Failed to create secondary menu outer ring resource locator.");
                                return false;
                            }

                            content.Resource = Class.m_pGraphRes;
                            return true;
                        }
                    }

                    private SUIGraphRes m_pGraphRes;
                    /// <summary>
                    /// Provider whose icon is drawn. It is reset to TYPE_EMPTY in OnCreate.
                    /// </summary>
                    private FeatureRoute.FRBSControlFeature.BSControlProviderType m_Type;

                    protected override bool OnCreate()
                    {
                        m_Type = FeatureRoute.FRBSControlFeature.BSControlProviderType.TYPE_EMPTY;
                        return true;
                    }

                    /// <summary>
                    /// Stores both inputs, then re-enters SIdle so the locators are rebuilt from
                    /// them.
                    /// </summary>
                    public void UpdateView(SUIGraphRes pGraphRes, FeatureRoute.FRBSControlFeature.BSControlProviderType type)
                    {
                        m_pGraphRes = pGraphRes;
                        m_Type = type;
                        Enter(SIdle.ID);
                    }

                    /// <summary>
                    /// Keeps m_pGraphRes, so the feature graphic stays while the icon switches to
                    /// the new provider.
                    /// </summary>
                    public void UpdateProductName(FeatureRoute.FRBSControlFeature.BSControlProviderType type)
                    {
                        m_Type = type;
                        Enter(SIdle.ID);
                    }
                }

                /// <summary>
                /// Stacks the ring background and then the ring content, each as the graph resource
                /// of its child object.
                /// </summary>
                class SIdle : SUIConstructState<SIdle>
                {
                    protected override bool OnEnter(in EmptyParam? pParam)
                    {
                        // outer ring background
                        var locBkg = AddLocator(0);

                        if (locBkg == null)
                        {
                            QEDebug.Log.Error("Failed to create secondary menu outer ring background locator.");
                            return false;
                        }

                        if (Class.m_pOuterRingBackGround == null)
                        {
                            QEDebug.Log.Error("Secondary menu outer ring background is unavailable.");
                            return false;
                        }

                        // The locator is created before the null check, so a missing background
                        // returns false after adding it.
                        locBkg.Resource = Class.m_pOuterRingBackGround.GetGraphResource();

                        // outer ring content
                        var content = AddLocator(0);
                        if (content == null)
                        {
                            QEDebug.Log.Error("Failed to create secondary menu outer ring content locator.");
                            return false;
                        }

                        if (Class.m_pOuterRingContent == null)
                        {
                            QEDebug.Log.Error("Secondary menu outer ring content is unavailable.");
                            return false;
                        }

                        content.Resource = Class.m_pOuterRingContent.GetGraphResource();
                        return true;
                    }
                }

                private SOuterRingBackGround m_pOuterRingBackGround;
                private SOuterRingContent m_pOuterRingContent;

                protected override bool OnCreate()
                {
                    m_pOuterRingBackGround = Window.CreateObject<SOuterRingBackGround>(SOuterRingBackGround.ID);
                    if (m_pOuterRingBackGround == null)
                    {
                        QEDebug.Log.Error("Failed to create secondary menu outer ring background.");
                        return false;
                    }

                    m_pOuterRingContent = Window.CreateObject<SOuterRingContent>(SOuterRingContent.ID);
                    if (m_pOuterRingContent == null)
                    {
                        QEDebug.Log.Error("Failed to create secondary menu outer ring content.");
                        return false;
                    }

                    return true;
                }

                protected override void OnDestroy()
                {
                    if (m_pOuterRingContent != null) Window.DestroyObject<SOuterRingContent>(m_pOuterRingContent);
                    if (m_pOuterRingBackGround != null) Window.DestroyObject<SOuterRingBackGround>(m_pOuterRingBackGround);
                }

                /// <summary>
                /// Opacity reaches only the ring background. The product icon and feature graphic
                /// keep their own look.
                /// </summary>
                public void Opacity(byte opacity)
                {
                    if (m_pOuterRingBackGround == null) return;
                    m_pOuterRingBackGround.Opacity(opacity);
                }

                public void UpdateView(SUIGraphRes pGraphRes, FeatureRoute.FRBSControlFeature.BSControlProviderType type)
                {
                    if (m_pOuterRingContent == null) return;
                    m_pOuterRingContent.UpdateView(pGraphRes, type);
                }

                public void UpdateProductName(FeatureRoute.FRBSControlFeature.BSControlProviderType type)
                {
                    if (m_pOuterRingContent == null) return;
                    m_pOuterRingContent.UpdateProductName(type);
                }
            }

            /// <summary>
            /// Static display of the whole ring content. SFadeIn ends here.
            /// </summary>
            class SIdle : SUIConstructState<SIdle>
            {
                protected override bool OnEnter(in EmptyParam? pParam)
                {
                    if (Class.m_pContent == null)
                    {
                        QEDebug.Log.Error("Failed to render secondary menu outer ring because content is unavailable.");
                        return false;
                    }

                    var locOuterRing = AddLocator(0);
                    if (locOuterRing == null)
                    {
                        QEDebug.Log.Error("Failed to create secondary menu outer ring locator.");
                        return false;
                    }

                    locOuterRing.Resource = Class.m_pContent.GetGraphResource();
                    return true;
                }
            }

            /// <summary>
            /// Draws nothing. SFadeOut ends here, so the ring stays hidden until it is faded in
            /// again.
            /// </summary>
            class SNone : SUIState<SNone>
            {
                protected override bool OnEnter(in EmptyParam? pParam)
                {
                    return true;
                }
            }

            /// <summary>
            /// Fades the ring content from opacity 0 to 1 and switches to SIdle through the
            /// stylist's completion callback, 200 being the value passed for this stylist.
            /// </summary>
            class SFadeIn : SUIState<SFadeIn>
            {
                protected override bool OnEnter(in EmptyParam? pParam)
                {
                    if (Class.m_pContent == null)
                    {
                        QEDebug.Log.Error("Failed to fade in secondary menu outer ring because content is unavailable.");
                        return false;
                    }

                    var pGraphRes = Class.m_pContent.GetGraphResource();
                    if (pGraphRes == null)
                    {
                        QEDebug.Log.Error("Failed to get secondary menu outer ring graph resource for fade in.");
                        return false;
                    }

                    var pOpacityStylist = AddOpacityStylist(200, () => Enter(SIdle.ID));
                    if (pOpacityStylist == null)
                    {
                        QEDebug.Log.Error("Failed to create secondary menu outer ring fade-in opacity stylist.");
                        return false;
                    }

                    pOpacityStylist.Resource = pGraphRes;
                    // Animates from fully transparent to fully opaque. SFadeOut uses the reverse
                    // range.
                    pOpacityStylist.BindOpacity(new ANIMATION_FLOAT(0, 1));
                    return true;
                }
            }

            /// <summary>
            /// Fades the ring content from 1 to 0, then enters SNone so no ring is drawn
            /// afterwards.
            /// </summary>
            class SFadeOut : SUIState<SFadeOut>
            {
                protected override bool OnEnter(in EmptyParam? pParam)
                {
                    if (Class.m_pContent == null)
                    {
                        QEDebug.Log.Error("Failed to fade out secondary menu outer ring because content is unavailable.");
                        return false;
                    }

                    var pGraphRes = Class.m_pContent.GetGraphResource();
                    if (pGraphRes == null)
                    {
                        QEDebug.Log.Error("Failed to get secondary menu outer ring graph resource for fade out.");
                        return false;
                    }

                    var pOpacityStylist = AddOpacityStylist(200, () => Enter(SNone.ID));
                    if (pOpacityStylist == null)
                    {
                        QEDebug.Log.Error("Failed to create secondary menu outer ring fade-out opacity stylist.");
                        return false;
                    }

                    pOpacityStylist.Resource = pGraphRes;
                    pOpacityStylist.BindOpacity(new ANIMATION_FLOAT(1, 0));
                    return true;
                }
            }

            private SContent m_pContent;

            protected override bool OnCreate()
            {
                m_pContent = Window.CreateObject<SContent>(SContent.ID);
                if (m_pContent == null)
                {
                    QEDebug.Log.Error("Failed to create secondary menu sub content.");
                    return false;
                }

                return true;
            }

            protected override void OnDestroy()
            {
                if (m_pContent != null) Window.DestroyObject<SContent>(m_pContent);
            }

            /// <summary>
            /// Called from SLoading and EnterShowState on the root.
            /// </summary>
            public void TriggerLoadingAnimation()
            {
                Enter(SFadeIn.ID);
            }

            public void TriggerUnloadingAnimation()
            {
                Enter(SFadeOut.ID);
            }

            /// <summary>
            /// Passes the percentage down to the ring background only.
            /// </summary>
            public void Opacity(byte opacity)
            {
                if (m_pContent == null) return;
                m_pContent.Opacity(opacity);
            }

            public void UpdateView(SUIGraphRes pGraphRes, FeatureRoute.FRBSControlFeature.BSControlProviderType type)
            {
                if (m_pContent == null) return;
                m_pContent.UpdateView(pGraphRes, type);
            }

            public void UpdateProductName(FeatureRoute.FRBSControlFeature.BSControlProviderType type)
            {
                if (m_pContent == null) return;
                m_pContent.UpdateProductName(type);
            }
        }

        /// <summary>
        /// Centre area that shows the current feature's Content graphic. Its fade states mirror
        /// those of SOuterRing.
        /// </summary>
        class SInnerCircle : SUIClass<SInnerCircle>
        {
            class SContent : SUIClass<SContent>
            {
                class SInnerCircleContent : SUIClass<SInnerCircleContent>
                {
                    class SIdle : SUIConstructState<SIdle>
                    {
                        protected override bool OnEnter(in EmptyParam? pParam)
                        {
                            // Before the first UpdateView there is no graphic, and the state
                            // succeeds with nothing drawn.
                            if (Class.m_pGraphRes == null) return true;
                            var locInnerCircle = AddLocator(0);
                            if (locInnerCircle == null)
                            {
                                QEDebug.Log.Error("Failed to create secondary menu inner circle content locator.");
                                return false;
                            }

                            locInnerCircle.Resource = Class.m_pGraphRes;
                            return true;
                        }
                    }

                    private SUIGraphRes m_pGraphRes;

                    /// <summary>
                    /// Stores the graphic and re-enters SIdle so the locator points at the new
                    /// resource.
                    /// </summary>
                    public void UpdateView(SUIGraphRes pGraphRes)
                    {
                        m_pGraphRes = pGraphRes;
                        Enter(SIdle.ID);
                    }
                }

                /// <summary>
                /// Wraps the inner content object in one locator so the fades and SIdle of
                /// SInnerCircle can treat it as a single resource.
                /// </summary>
                class SIdle : SUIConstructState<SIdle>
                {
                    protected override bool OnEnter(in EmptyParam? pParam)
                    {
                        var locInnerCircleContent = AddLocator(0);

                        if (locInnerCircleContent == null)
                        {
                            QEDebug.Log.Error("Failed to create secondary menu inner circle root content locator.");
                            return false;
                        }

                        if (Class.m_pInnerCircleContent == null)
                        {
                            QEDebug.Log.Error("Secondary menu inner circle content is unavailable.");
                            return false;
                        }

                        locInnerCircleContent.Resource = Class.m_pInnerCircleContent.GetGraphResource();
                        return true;
                    }
                }

                private SInnerCircleContent m_pInnerCircleContent;

                protected override bool OnCreate()
                {
                    m_pInnerCircleContent = Window.CreateObject<SInnerCircleContent>(SInnerCircleContent.ID);
                    if (m_pInnerCircleContent == null)
                    {
                        QEDebug.Log.Error("Failed to create secondary menu inner circle content.");
                        return false;
                    }

                    return true;
                }

                protected override void OnDestroy()
                {
                    if (m_pInnerCircleContent != null) Window.DestroyObject<SInnerCircleContent>(m_pInnerCircleContent);
                }

                public void UpdateView(SUIGraphRes pGraphRes)
                {
                    if (m_pInnerCircleContent == null) return;
                    m_pInnerCircleContent.UpdateView(pGraphRes);
                }
            }

            /// <summary>
            /// Static display of the inner circle. SFadeIn ends here.
            /// </summary>
            class SIdle : SUIConstructState<SIdle>
            {
                protected override bool OnEnter(in EmptyParam? pParam)
                {
                    if (Class.m_pContent == null)
                    {
                        QEDebug.Log.Error("Failed to render secondary menu inner circle because content is unavailable.");
                        return false;
                    }

                    var locInnerCircle = AddLocator(0);
                    if (locInnerCircle == null)
                    {
                        QEDebug.Log.Error("Failed to create secondary menu inner circle locator.");
                        return false;
                    }

                    locInnerCircle.Resource = Class.m_pContent.GetGraphResource();
                    return true;
                }
            }

            /// <summary>
            /// Draws nothing. SFadeOut ends here.
            /// </summary>
            class SNone : SUIState<SNone>
            {
                protected override bool OnEnter(in EmptyParam? pParam)
                {
                    return true;
                }
            }

            /// <summary>
            /// Fades the inner content from 0 to 1 with a value of 200, then enters SIdle from the
            /// completion callback.
            /// </summary>
            class SFadeIn : SUIState<SFadeIn>
            {
                protected override bool OnEnter(in EmptyParam? pParam)
                {
                    if (Class.m_pContent == null)
                    {
                        QEDebug.Log.Error("Failed to fade in secondary menu inner circle because content is unavailable.");
                        return false;
                    }

                    var pGraphRes = Class.m_pContent.GetGraphResource();
                    if (pGraphRes == null)
                    {
                        QEDebug.Log.Error("Failed to get secondary menu inner circle graph resource for fade in.");
                        return false;
                    }

                    var pOpacityStylist = AddOpacityStylist(200, () => Enter(SIdle.ID));
                    if (pOpacityStylist == null)
                    {
                        QEDebug.Log.Error("Failed to create secondary menu inner circle fade-in opacity stylist.");
                        return false;
                    }

                    pOpacityStylist.Resource = pGraphRes;
                    pOpacityStylist.BindOpacity(new ANIMATION_FLOAT(0, 1));
                    return true;
                }
            }

            /// <summary>
            /// Fades the inner content from 1 to 0, then enters SNone.
            /// </summary>
            class SFadeOut : SUIState<SFadeOut>
            {
                protected override bool OnEnter(in EmptyParam? pParam)
                {
                    if (Class.m_pContent == null)
                    {
                        QEDebug.Log.Error("Failed to fade out secondary menu inner circle because content is unavailable.");
                        return false;
                    }

                    var pGraphRes = Class.m_pContent.GetGraphResource();
                    if (pGraphRes == null)
                    {
                        QEDebug.Log.Error("Failed to get secondary menu inner circle graph resource for fade out.");
                        return false;
                    }

                    var pOpacityStylist = AddOpacityStylist(200, () => Enter(SNone.ID));
                    if (pOpacityStylist == null)
                    {
                        QEDebug.Log.Error("Failed to create secondary menu inner circle fade-out opacity stylist.");
                        return false;
                    }

                    pOpacityStylist.Resource = pGraphRes;
                    pOpacityStylist.BindOpacity(new ANIMATION_FLOAT(1, 0));
                    return true;
                }
            }

            private SContent m_pContent;

            protected override bool OnCreate()
            {
                m_pContent = Window.CreateObject<SContent>(SContent.ID);
                if (m_pContent == null)
                {
                    QEDebug.Log.Error("Failed to create secondary menu inner circle background content.");
                    return false;
                }

                return true;
            }

            protected override void OnDestroy()
            {
                if (m_pContent != null) Window.DestroyObject<SContent>(m_pContent);
            }

            public void TriggerLoadingAnimation()
            {
                Enter(SFadeIn.ID);
            }

            public void TriggerUnloadingAnimation()
            {
                Enter(SFadeOut.ID);
            }

            public void UpdateView(SUIGraphRes pGraphRes)
            {
                if (m_pContent == null) return;
                m_pContent.UpdateView(pGraphRes);
            }
        }

        /// <summary>
        /// Static root composition: three locators for the background, the outer ring and the inner
        /// circle, added in that order. It fails if any of the three parts is missing.
        /// </summary>
        class SIdle : SUIConstructState<SIdle>
        {
            protected override bool OnEnter(in EmptyParam? pParam)
            {
                if (Class.m_pBackGround == null ||
                    Class.m_pOuterRing == null ||
                    Class.m_pInnerCircle == null)
                {
                    QEDebug.Log.Error("Secondary menu root state entered before all child views were created.");
                    return false;
                }

                // All locators are created before any resource is assigned, so a locator failure
                // returns false before anything is attached.
                var backGroundLocator = AddLocator(0);
                if (backGroundLocator == null)
                {
                    QEDebug.Log.Error("Failed to create secondary menu root background locator.");
                    return false;
                }

                var outerRingLocator = AddLocator(0);
                if (outerRingLocator == null)
                {
                    QEDebug.Log.Error("Failed to create secondary menu root outer ring locator.");
                    return false;
                }

                var innerCircleLocator = AddLocator(0);
                if (innerCircleLocator == null)
                {
                    QEDebug.Log.Error("Failed to create secondary menu root inner circle locator.");
                    return false;
                }

                backGroundLocator.Resource = Class.m_pBackGround.GetGraphResource();
                outerRingLocator.Resource = Class.m_pOuterRing.GetGraphResource();
                innerCircleLocator.Resource = Class.m_pInnerCircle.GetGraphResource();
                return true;
            }
        }

        /// <summary>
        /// Root state for the staggered show. The background and ring are attached at once and the
        /// ring starts fading in. The inner circle is attached and faded in only when the 100 timer
        /// fires.
        /// </summary>
        class SLoading : SUIState<SLoading>
        {
            protected override bool OnEnter(in EmptyParam? pParam)
            {
                if (Class.m_pBackGround == null ||
                    Class.m_pOuterRing == null ||
                    Class.m_pInnerCircle == null)
                {
                    QEDebug.Log.Error("Secondary menu loading state entered before all child views were created.");
                    return false;
                }

                var backGroundLocator = AddLocator(0);
                if (backGroundLocator == null)
                {
                    QEDebug.Log.Error("Failed to create secondary menu loading background locator.");
                    return false;
                }

                var outerRingLocator = AddLocator(0);
                if (outerRingLocator == null)
                {
                    QEDebug.Log.Error("Failed to create secondary menu loading outer ring locator.");
                    return false;
                }

                var innerCircleLocator = AddLocator(0);
                if (innerCircleLocator == null)
                {
                    QEDebug.Log.Error("Failed to create secondary menu loading inner circle locator.");
                    return false;
                }

                backGroundLocator.Resource = Class.m_pBackGround.GetGraphResource();
                outerRingLocator.Resource = Class.m_pOuterRing.GetGraphResource();
                // The ring's fade starts in the same step as attaching it, so it begins
                // transparent instead of flashing at full opacity.
                Class.m_pOuterRing.TriggerLoadingAnimation();
                // Until the timer fires, innerCircleLocator has no resource, so the inner circle
                // is absent for the first 100. The lambda keeps that locator and sets its resource
                // later.
                BindTimer(100, () =>
                {
                    innerCircleLocator.Resource = Class.m_pInnerCircle.GetGraphResource();
                    Class.m_pInnerCircle.TriggerLoadingAnimation();
                }, true);
                return true;
            }
        }

        /// <summary>
        /// Root state for the staggered hide, in reverse order: the inner circle fades out
        /// immediately and the ring follows after 100. All three locators keep their resources, and
        /// the fade states of the children decide what stays visible.
        /// </summary>
        class SUnloading : SUIState<SUnloading>
        {
            protected override bool OnEnter(in EmptyParam? pParam)
            {
                if (Class.m_pBackGround == null ||
                    Class.m_pOuterRing == null ||
                    Class.m_pInnerCircle == null)
                {
                    QEDebug.Log.Error("Secondary menu unloading state entered before all child views were created.");
                    return false;
                }

                var backGroundLocator = AddLocator(0);
                if (backGroundLocator == null)
                {
                    QEDebug.Log.Error("Failed to create secondary menu unloading background locator.");
                    return false;
                }

                var outerRingLocator = AddLocator(0);
                if (outerRingLocator == null)
                {
                    QEDebug.Log.Error("Failed to create secondary menu unloading outer ring locator.");
                    return false;
                }

                var innerCircleLocator = AddLocator(0);
                if (innerCircleLocator == null)
                {
                    QEDebug.Log.Error("Failed to create secondary menu unloading inner circle locator.");
                    return false;
                }

                backGroundLocator.Resource = Class.m_pBackGround.GetGraphResource();
                outerRingLocator.Resource = Class.m_pOuterRing.GetGraphResource();
                innerCircleLocator.Resource = Class.m_pInnerCircle.GetGraphResource();
                // The inner circle goes first, the mirror of SLoading where it comes in last.
                Class.m_pInnerCircle.TriggerUnloadingAnimation();
                // The ring's fade-out starts 100 later, so the ring stays visible while the inner
                // circle fades.
                BindTimer(100, () =>
                {
                    Class.m_pOuterRing.TriggerUnloadingAnimation();
                }, true);
                return true;
            }
        }
    }
}
