/*
 * Works like the other DFU class but with its own product ID. The matching factory's OnRegister
 * binds these IDs for DFU.
 */
using QECommon.FOTA;

namespace QEService
{
    internal class QStreamTalkDFU : DFUForNormalUSBProduct
    {
        public new const ushort VENDOR_ID = 0x0D8C;
        public new const ushort PRODUCT_ID = 0x01ED;

        public QStreamTalkDFU(ProductManager manager) :
            base(manager, "QStreamTalkDFU", "QStreamTalk", VENDOR_ID, PRODUCT_ID)
        {
        }
    }
}
