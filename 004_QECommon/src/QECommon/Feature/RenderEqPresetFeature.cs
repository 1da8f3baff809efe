/*
 * Binds the generic equalizer preset feature to the render-side property, profile and action-info
 * types, in the same way the capture-side feature does for capture types. Its Service is also the
 * base of RenderEqPresetExFeature.Service, which adds per-preset extra data.
 */
using QEDebug;
using System.Collections.Generic;

namespace QECommon.Feature
{
    /// 再生側EQプリセットプロトコル
    internal class RenderEqPresetFeature : EqualzierPresetFeature<
        RenderEqPresetsProp,
        RenderEqCurrentPresetProp,
        RenderEqCopyPresetProp,
        RenderEqRemovePresetProp,
        RenderEqUpdatePresetProp,
        RenderEqSwitchPresetProp,
        RenderEqResetPresetProp,
        RenderEqRenamePresetProp
        >
    {
        /// <summary>
        /// Passes the eight render property service types plus three profile types to the shared
        /// base service.
        /// </summary>
        public class Service : BaseService<RenderEqPresetsProp.Service,
                                           RenderEqCurrentPresetProp.Service,
                                           RenderEqCopyPresetProp.Service,
                                           RenderEqRemovePresetProp.Service,
                                           RenderEqUpdatePresetProp.Service,
                                           RenderEqSwitchPresetProp.Service,
                                           RenderEqResetPresetProp.Service,
                                           RenderEqRenamePresetProp.Service,
                                           RenderEqPresetProf,
                                           RenderCurrentEqProf,
                                           ProfileRenderEqActionInfoProf>
        {
            /// <summary>
            /// The category list is optional and defaults to null. It is passed on with the
            /// RenderEq value of the extended category enum cast to uint.
            /// </summary>
            public Service( SortedList<string, EqualizerCategoryType> pCategoryIDs = null ) : base(pCategoryIDs, (uint)EqualizerCategoryExType.RenderEq)
            {
            }
        }
        
        public class Client : BaseClient<RenderEqPresetsProp.Client,
                                         RenderEqCurrentPresetProp.Client,
                                         RenderEqCopyPresetProp.Client,
                                         RenderEqRemovePresetProp.Client,
										 RenderEqUpdatePresetProp.Client,
										 RenderEqSwitchPresetProp.Client,
										 RenderEqResetPresetProp.Client,
										 RenderEqRenamePresetProp.Client,
                                         RenderEqPresetFeature>
        {
            /// <summary>
            /// Forwards the listener, typed on this feature and the plain preset data, to the base
            /// client.
            /// </summary>
            public Client( IPresetFeatureClientListend<RenderEqPresetFeature, EQUALIZER_PRESET_DATA> listener ) : base( listener )
            { }
        }
    }
}
