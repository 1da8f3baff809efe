
/*
 * Binds the generic equalizer preset feature to the capture-side property, profile and action-info
 * types. The shared preset logic (list, current, copy, remove, update, switch, reset, rename) then
 * runs on capture EQ data. Service is the owning side and Client the remote side. Each only
 * supplies type arguments and constructor values to its base.
 */
namespace QECommon.Feature
{
    /// 録音側EQプリセットプロトコル
	internal class CaptureEqPresetFeature : EqualzierPresetFeature<
        CaptureEqPresetsProp,
        CaptureEqCurrentPresetProp,
        CaptureEqCopyPresetProp,
        CaptureEqRemovePresetProp,
        CaptureEqUpdatePresetProp,
        CaptureEqSwitchPresetProp,
        CaptureEqResetPresetProp,
        CaptureEqRenamePresetProp
        > 
    {
        /// <summary>
        /// Beyond the eight property service types, it hands three profile types to the shared base
        /// service.
        /// </summary>
        public class Service : BaseService<CaptureEqPresetsProp.Service,
                                           CaptureEqCurrentPresetProp.Service,
                                           CaptureEqCopyPresetProp.Service,
                                           CaptureEqRemovePresetProp.Service,
                                           CaptureEqUpdatePresetProp.Service,
                                           CaptureEqSwitchPresetProp.Service,
                                           CaptureEqResetPresetProp.Service,
                                           CaptureEqRenamePresetProp.Service,
                                           CaptureEqPresetProf,
                                           CaptureCurrentEqProf,
                                           ProfileCaptureEqActionInfoProf>
        {
            /// <summary>
            /// Unlike the render side, no category list is passed. The CaptureEq value of the
            /// extended category enum is given as a uint.
            /// </summary>
            public Service() : base( pCategoryIDs: null, (uint)EqualizerCategoryExType.CaptureEq ) { }
        }
        
        public class Client : BaseClient<CaptureEqPresetsProp.Client,
                                         CaptureEqCurrentPresetProp.Client,
                                         CaptureEqCopyPresetProp.Client,
                                         CaptureEqRemovePresetProp.Client,
                                         CaptureEqUpdatePresetProp.Client,
                                         CaptureEqSwitchPresetProp.Client,
                                         CaptureEqResetPresetProp.Client,
                                         CaptureEqRenamePresetProp.Client,
                                         CaptureEqPresetFeature>
        {
            /// <summary>
            /// The listener is typed on this feature and the plain preset data, and is handed
            /// unchanged to the base.
            /// </summary>
            public Client( IPresetFeatureClientListend<CaptureEqPresetFeature, EQUALIZER_PRESET_DATA> listener ) : base( listener )
            { }
        }
    }
}
