/*
 * Pairs a product name with a FOTA_CHIP_GROUP_CONFIG value.
 */
using QECommon;

namespace QEService
{
    public struct PRODUCT_FOTA_CONFIG
    {
        public string ProductName;
        public FOTA_CHIP_GROUP_CONFIG ChipGroupConfig;
    }
}
