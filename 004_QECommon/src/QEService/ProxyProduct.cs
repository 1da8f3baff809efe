/*
 * Internal product-readiness listeners. IProductStatusListener extends IProductListener with
 * online and offline events, so its implementers provide all four methods.
 */
using QECommon;

namespace QEService
{
    internal interface IProductListener
    {
        public void OnProductReady(IProduct product);
        public void OnProductNotReady(IProduct product);
    }

    internal interface IProductStatusListener : IProductListener
    {
        public void OnProductOnline(IProduct product);
        public void OnProductOffline(IProduct product);
    }
}
