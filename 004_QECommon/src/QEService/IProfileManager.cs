/*
 * Registers, starts, stops and unregisters profiles keyed by a product-type string; registering
 * returns a ProductProfile, and starting returns a bool.
 */
namespace QEService
{
    public interface IProfileManager
    {
        public ProductProfile RegisterProfile(string productType);
        public void UnregisterProfile(string productType);
        public bool StartProfile(string productType);
        public void StopProfile(string productType);
    }
}
