/*
 * Coordinates a primary and a secondary menu view, created in OnCreate and destroyed in OnDestroy,
 * and tracks the current one in m_bPrimaryMenu. Most public methods forward overlay data to the
 * view that renders it and do nothing while that view is null. A menu switch enters a transition
 * state that plays the current view's unloading animation and flips the flag at once. A 300 timer
 * then enters SIdle, which shows the now-current view, hides the other, plays its loading
 * animation and points a locator at its graph resource.
 */
using static QuantumControl.Extensions.Resources;
using QuantumControl.Features;
using QECommon;
using QEDebug;
using QEMISC;
using QESUI;


namespace QuantumControl.Views
{
    public class PageAnimator : QESUI.SUIClass<PageAnimator>
    {
        /// <summary>
        /// Both views stay null until OnCreate makes them, and stay null if creation fails, which
        /// is why every method checks them before use.
        /// </summary>
        SPrimaryMenuView? m_pPrimaryMenuView;
        SSecondaryMenuView? m_pSecondaryMenuView;

        protected override bool OnCreate()
        {
            // A failed primary view ends creation before the secondary view is made; OnDestroy
            // copes with either one being null.
            m_pPrimaryMenuView = Window.CreateObject<SPrimaryMenuView>( SPrimaryMenuView.ID );
            if ( m_pPrimaryMenuView == null )
            {
                Log.Error( "Failed to create primary menu view." );
                return false;
            }
            m_pSecondaryMenuView = Window.CreateObject<SSecondaryMenuView>( SSecondaryMenuView.ID );
            if ( m_pSecondaryMenuView == null )
            {
                Log.Error( "Failed to create secondary menu view." );
                return false;
            }
            return true;
        }
        protected override void OnDestroy()
        {
            // Views are destroyed in the reverse of their creation order.
            if ( m_pSecondaryMenuView != null )
            {
                Window.DestroyObject( m_pSecondaryMenuView );
            }
            if ( m_pPrimaryMenuView != null )
            {
                Window.DestroyObject( m_pPrimaryMenuView );
            }
        }
        public void SwitchToPrimaryMenuView()
        {
            // Acts only while the secondary view is current. Transition states set the flag as
            // soon as they are entered, so repeated calls during the 300 timer are ignored.
            if ( !m_bPrimaryMenu )
            {
                ResetAssociationNotify();
                Enter( SToPrimaryMenu.ID );
            }
        }
        public void SwitchToSecondaryMenuView( FeatureRoute.FRBSControlFeature.BSControlMode mode )
        {
            // Mirror of SwitchToPrimaryMenuView: acts only while the primary view is current, and
            // clears the secondary view's association notifications before the transition starts.
            if ( m_bPrimaryMenu )
            {
                ResetAssociationNotify();
                Enter( SToSecondaryMenu.ID );
            }
        }
        /// <summary>
        /// Sets the primary-view layout directly, with no transition animation, then enters SIdle,
        /// which repeats the same show and hide calls and plays the primary view's loading
        /// animation. Does nothing unless both views exist.
        /// </summary>
        public void ResetView()
        {
            if ( m_pPrimaryMenuView == null || m_pSecondaryMenuView == null )
            {
                return;
            }
            m_pPrimaryMenuView.EnterShowState();
            m_pSecondaryMenuView.EnterHideState();
            m_bPrimaryMenu = true;
            Window.RefreshWindow();

            Enter( SIdle.ID );
        }
        /// <summary>
        /// Called by both switch methods before a transition starts; does nothing when the
        /// secondary view is missing.
        /// </summary>
        public void ResetAssociationNotify()
        {
            if ( m_pSecondaryMenuView == null )
            {
                return;
            }
            m_pSecondaryMenuView.ResetAssociationNotify();
        }
        /// <summary>
        /// Like the forwarders below, drops the call when its target view is missing, so data sent
        /// before OnCreate or after a failed creation is not kept anywhere.
        /// </summary>
        public void UpdateView( in OVERLAY_PAGE_SHOW value )
        {
            if ( m_pSecondaryMenuView == null )
            {
                return;
            }
            m_pSecondaryMenuView.UpdateView( in value );
        }
        public void SetOpacity( in OVERLAY_OPACITY value )
        {
            // Each view is updated on its own, so a missing view does not stop the other from
            // getting the opacity.
            if ( m_pPrimaryMenuView != null )
            {
                m_pPrimaryMenuView.Opacity( value.Opacity );
            }
            if ( m_pSecondaryMenuView != null )
            {
                m_pSecondaryMenuView.Opacity( value.Opacity );
            }
        }
        public void RadialItems( in RADIAL_ITEMS value )
        {
            if ( m_pPrimaryMenuView == null ) return;

            // An empty feature list returns here, leaving whatever menu info the primary view
            // already holds.
            if ( value.Features.Count == 0 ) return;

            // Entries are appended in the order of value.Features, so the menu order follows the
            // incoming list.
            MENU_INFO menu = new();
            // 设置菜单功能信息
            foreach ( var feature in value.Features )
            {
                // Macro features with content keep name, display name, extended name and loop
                // flag. A macro feature whose Content is null falls through to the last branch and
                // gets only type and ID, with no icon.
                if ( feature.ProviderType == FeatureRoute.FRBSControlFeature.BSControlProviderType.TYPE_MACRO && feature.Content.HasValue )
                {
                    menu.Features.Add( new( feature.ProviderType, feature.FeatureID, feature.Icon,
                                                                feature.Content.Value.Name,
                                                                feature.Content.Value.DisplayName,
                                                                feature.Content.Value.ExtendedName,
                                                                feature.Content.Value.IsLoop ) );
                }
                else if ( feature.ProviderType == FeatureRoute.FRBSControlFeature.BSControlProviderType.TYPE_MEDIA ||
                          feature.ProviderType == FeatureRoute.FRBSControlFeature.BSControlProviderType.TYPE_SYSTEM||
                          feature.ProviderType == FeatureRoute.FRBSControlFeature.BSControlProviderType.TYPE_BASIC||
                          feature.ProviderType == FeatureRoute.FRBSControlFeature.BSControlProviderType.TYPE_OBS
                          )
                {
                    // The display name is passed only when it has visible characters; a null,
                    // empty or whitespace name such as " " gives an icon-only entry.
                    if ( feature.Content.HasValue && !string.IsNullOrWhiteSpace( feature.Content.Value.DisplayName ) )
                    {
                        menu.Features.Add( new( feature.ProviderType, feature.FeatureID, feature.Icon,
                                                                                    null,
                                                                                    feature.Content.Value.DisplayName,
                                                                                    null,
                                                                                    false ) );
                    }
                    else
                    {
                        // Example: a TYPE_OBS feature whose Content has an empty DisplayName
                        // reaches this branch and is added with its icon but no text.
                        menu.Features.Add( new( feature.ProviderType, feature.FeatureID, feature.Icon ) );
                    }
                    
                }
                else
                {
                    // Any other provider type is added with type and ID only.
                    menu.Features.Add( new( feature.ProviderType, feature.FeatureID ) );
                }
            }
            // The menu is built in full and handed over in one call, so the primary view receives
            // the complete list at once.
            m_pPrimaryMenuView.UpdateMenuInfo( in menu );
        }
        public void UpdateProductsState( in BS_PROVIDERS value )
        {
            if ( m_pPrimaryMenuView == null )
            {
                return;
            }
            m_pPrimaryMenuView.UpdateProductsState( in value );
        }
        public void UpdateProductState( FeatureRoute.FRBSControlFeature.BSControlProviderType type, bool bReady )
        {
            if ( m_pPrimaryMenuView == null )
            {
                return;
            }
            m_pPrimaryMenuView.UpdateProductState( type, bReady );
        }
        public void UpdateFeatureState( FeatureRoute.FRBSControlFeature.BSControlProviderType type, in FEATURE_STATE value )
        {
            // Feature state goes to both views together; if either view is missing, neither is
            // updated.
            if ( m_pPrimaryMenuView == null || m_pSecondaryMenuView == null )
            {
                return;
            }
            m_pPrimaryMenuView.UpdateFeatureState( type, in value );
            m_pSecondaryMenuView.UpdateFeatureState( type, in value );
        }

        /// <summary>
        /// The alert goes only to the primary view, even while the secondary view is current.
        /// </summary>
        public void TriggerAlert()
        {
            if ( m_pPrimaryMenuView == null )
            {
                return;
            }
            m_pPrimaryMenuView.TriggerAlert();
        }

        /// <summary>
        /// Selection moves the primary view's item index; FeaturePointer below carries the same
        /// FEATURE_SELECTION type to the secondary view instead.
        /// </summary>
        public void FetureSelection( in FEATURE_SELECTION value )
        {
            if ( m_pPrimaryMenuView == null )
            {
                return;
            }
            m_pPrimaryMenuView.UpdateItemIndex( in value );
        }
        public void OnFeatureExcute( in FEATURE_EXCUTE value )
        {
            if ( m_pPrimaryMenuView == null )
            {
                return;
            }
            m_pPrimaryMenuView.OnFeatureExcute( in value );
        }
        /// <summary>
        /// The audio setters that follow pass type and value unchanged to the secondary view, which
        /// decides how the values are used.
        /// </summary>
        public void SetGameChatBalance( FeatureRoute.FRBSControlFeature.BSControlProviderType type, byte value )
        {
            if ( m_pSecondaryMenuView == null )
            {
                return;
            }
            m_pSecondaryMenuView.GameChatBalanceValue( type, value );
        }

        public void SetMicVolume( FeatureRoute.FRBSControlFeature.BSControlProviderType type, int value )
        {
            if ( m_pSecondaryMenuView == null )
            {
                return;
            }
            m_pSecondaryMenuView.MicrophoneVolume( type, value );
        }
        public void SetMicMute( FeatureRoute.FRBSControlFeature.BSControlProviderType type, bool bMuted )
        {
            if ( m_pSecondaryMenuView == null )
            {
                return;
            }
            m_pSecondaryMenuView.MicrophoneMuted( type, bMuted );
        }

        public void FootstepBoosterSwitch( FeatureRoute.FRBSControlFeature.BSControlProviderType type, bool bState )
        {
            if ( m_pSecondaryMenuView == null )
            {
                return;
            }
            m_pSecondaryMenuView.FootstepBoosterSwitch( type, bState );
        }
        public void SetRenderVolume( FeatureRoute.FRBSControlFeature.BSControlProviderType type, int value )
        {
            if ( m_pSecondaryMenuView == null )
            {
                return;
            }
            m_pSecondaryMenuView.RenderVolume( type, value );
        }
        public void SetRenderMute( FeatureRoute.FRBSControlFeature.BSControlProviderType type, bool bMuted )
        {
            if ( m_pSecondaryMenuView == null )
            {
                return;
            }
            m_pSecondaryMenuView.RenderMuted( type, bMuted );
        }
        public void SetSidetone( FeatureRoute.FRBSControlFeature.BSControlProviderType type, byte value )
        {
            if ( m_pSecondaryMenuView == null )
            {
                return;
            }
            m_pSecondaryMenuView.SwitchSidetone( type, value );
        }
        public void SetEqualizer( FeatureRoute.FRBSControlFeature.BSControlProviderType type, in OVERLAY_EQUALIZER value )
        {
            if ( m_pSecondaryMenuView == null )
            {
                return;
            }
            m_pSecondaryMenuView.SetEqualizer( type, in value );
        }
        public void SetMicEqualizer( FeatureRoute.FRBSControlFeature.BSControlProviderType type, in OVERLAY_EQUALIZER value )
        {
            if ( m_pSecondaryMenuView == null )
            {
                return;
            }
            m_pSecondaryMenuView.SetMicEqualizer( type, in value );
        }
        public void SetSpatialSoundMode( FeatureRoute.FRBSControlFeature.BSControlProviderType type, HIDV3SpatialSoundMode value )
        {
            if ( m_pSecondaryMenuView == null )
            {
                return;
            }
            m_pSecondaryMenuView.SetSpatialSoundMode( type, value );
        }
        public void SetAmbientSoundControl( FeatureRoute.FRBSControlFeature.BSControlProviderType type, AmbientSoundControlState value )
        {
            if ( m_pSecondaryMenuView == null )
            {
                return;
            }
            m_pSecondaryMenuView.SetAmbientSoundControl( type, value );
        }
        public void SetAudioVoiceBalance( FeatureRoute.FRBSControlFeature.BSControlProviderType type, byte value )
        {
            if ( m_pSecondaryMenuView == null )
            {
                return;
            }
            m_pSecondaryMenuView.SetAudioVoiceBalance( type, value );
        }
        public void SetPolarPattern( FeatureRoute.FRBSControlFeature.BSControlProviderType type, POLAR_PATTERN value )
        {
            if ( m_pSecondaryMenuView == null )
            {
                return;
            }
            m_pSecondaryMenuView.SetPolarPattern( type, value );
        }
        public void FeaturePointer( FeatureRoute.FRBSControlFeature.BSControlProviderType type, in FEATURE_SELECTION value )
        {
            if ( m_pSecondaryMenuView == null )
            {
                return;
            }
            m_pSecondaryMenuView.FeaturePointer( type, in value );
        }
        // 菜单特征联动通知
        public void AssociationNotify( in FEATURE_ASSOCIATION value )
        {
            if ( m_pSecondaryMenuView == null )
            {
                return;
            }

            m_pSecondaryMenuView.AssociationNotify( in value );
        }

        /// <summary>
        /// Steady state, entered after every transition and from ResetView. It adds one locator
        /// and, by m_bPrimaryMenu, shows the current view, hides the other, plays the current
        /// view's loading animation and gives the locator that view's graph resource.
        /// </summary>
        class SIdle : QESUI.SUIClass<PageAnimator>.SUIConstructState<SIdle, QESUI.EmptyParam>
        {
            protected override bool OnEnter( in EmptyParam? pParam )
            {
                SUILocator? pLocator = AddLocator();
                if ( pLocator == null )
                {
                    Log.Error( "Failed to create page animator idle locator." );
                    return false;
                }
                // Checked after the locator is added; a missing view makes the state fail without
                // rendering either view.
                if ( Class.m_pSecondaryMenuView == null || Class.m_pPrimaryMenuView == null )
                {
                    Log.Error( "Failed to render page animator idle state because menu views are unavailable." );
                    return false;
                }
                if ( Class.m_bPrimaryMenu )
                {
                    Class.m_pPrimaryMenuView.EnterShowState();
                    Class.m_pSecondaryMenuView.EnterHideState();
                    Class.m_pPrimaryMenuView.TriggerLoadingAnimation();
                    pLocator.Resource = Class.m_pPrimaryMenuView.GetGraphResource();
                }
                else
                {
                    Class.m_pSecondaryMenuView.EnterShowState();
                    Class.m_pPrimaryMenuView.EnterHideState();
                    Class.m_pSecondaryMenuView.TriggerLoadingAnimation();
                    pLocator.Resource = Class.m_pSecondaryMenuView.GetGraphResource();
                }

                return true;
            }
        }
        /// <summary>
        /// Transition from primary to secondary: the locator keeps the primary view's graph while
        /// its unloading animation plays, and the flag flips at once so the next SIdle shows the
        /// secondary view.
        /// </summary>
        class SToSecondaryMenu : QESUI.SUIClass<PageAnimator>.SUIState<SToSecondaryMenu, QESUI.EmptyParam>
        {
            protected override bool OnEnter( in EmptyParam? pParam )
            {
                Log.Info( "[PageAnimator] SToSecondaryMenu enter" );
                SUILocator? pLocator = AddLocator();
                if ( pLocator == null )
                {
                    Log.Error( "Failed to create page animator secondary transition locator." );
                    return false;
                }
                if ( Class.m_pPrimaryMenuView == null )
                {
                    Log.Error( "Failed to switch to secondary menu because primary menu view is unavailable." );
                    return false;
                }
                pLocator.Resource = Class.m_pPrimaryMenuView.GetGraphResource();
                Class.m_pPrimaryMenuView.TriggerUnloadingAnimation();
                Class.m_bPrimaryMenu = false;

                // After 300 the primary view's indicator is reset, then SIdle renders the
                // secondary view with its loading animation.
                BindTimer( 300, () =>
                {
                    Class.m_pPrimaryMenuView.ResetIndicator();
                    Enter( SIdle.ID );
                }, true );

                return true;
            }
        }
        /// <summary>
        /// Reverse transition: the secondary view's graph stays on the locator during its unloading
        /// animation, the flag switches back to primary, and after 300 SIdle shows the primary
        /// view; no indicator reset is done here.
        /// </summary>
        class SToPrimaryMenu : QESUI.SUIClass<PageAnimator>.SUIState<SToPrimaryMenu, QESUI.EmptyParam>
        {
            protected override bool OnEnter( in EmptyParam? pParam )
            {
                Log.Info( "[PageAnimator] SToPrimaryMenu enter" );
                SUILocator? pLocator = AddLocator();
                if ( pLocator == null )
                {
                    Log.Error( "Failed to create page animator primary transition locator." );
                    return false;
                }
                if ( Class.m_pSecondaryMenuView == null )
                {
                    Log.Error( "Failed to switch to primary menu because secondary menu view is unavailable." );
                    return false;
                }
                pLocator.Resource = Class.m_pSecondaryMenuView.GetGraphResource();
                Class.m_pSecondaryMenuView.TriggerUnloadingAnimation();
                Class.m_bPrimaryMenu = true;

                BindTimer( 300, () =>
                {                   
                    Enter( SIdle.ID );
                }, true );

                return true;
            }
        }
        /// <summary>
        /// Starts true, so the first SIdle shows the primary view; only the two transition states
        /// and ResetView change it.
        /// </summary>
        bool m_bPrimaryMenu = true;
    }
}
