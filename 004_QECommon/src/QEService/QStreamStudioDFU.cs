/*
 * Declares the ID pair the device reports in firmware-update mode and passes it, with the names,
 * to the DFU base class. The matching factory's OnRegister binds these IDs.
 */
using QECommon.FOTA;

namespace QEService
{
    internal class QStreamStudioDFU : DFUForNormalUSBProduct
    {
        public new const ushort VENDOR_ID = 0x0D8C;
        public new const ushort PRODUCT_ID = 0x0069;

        public QStreamStudioDFU(ProductManager manager) :
            base(manager, "QStreamStudioDFU", "QStreamStudio", VENDOR_ID, PRODUCT_ID)
        {
        }
    }
}
