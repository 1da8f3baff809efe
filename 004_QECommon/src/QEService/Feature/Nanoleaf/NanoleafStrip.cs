/*
 * Concrete Nanoleaf product with no behaviour of its own; its constructor forwards every argument
 * to NanoleafProduct and passes true for bUseHexPalette.
 */
using QEIPC;
using static QECommon.GameCentricLighting.ProductManagement;

namespace QEService.Feature.Nanoleaf
{
    public sealed class NanoleafStrip : NanoleafProduct
    {
        public NanoleafStrip( FeatureRoute.FeatureRouteManager crossControlManager, NanoleafManager manager, in QECommon.GameCentricLighting.PRODUCT_INFO productInfo, QEIPC.Service ipcService, in PRODUCT_FACTORY_CALLBACKS callbacks ) : base( crossControlManager, manager, productInfo, ipcService, callbacks, true )
        {
        }
    }
}
