/*
 * Declares the operations a service product offers; the FOTA and upgrade members have default
 * bodies that flag an unexpected call through QE.Verify(false), and IsValidDevice rejects every ID
 * pair unless overridden.
 */
#define QE_DEBUG_L1

using QECommon;
using QECommon.FOTA;
using QEDebug;
using QEIPC;
using QEUSB;
using System.Runtime.CompilerServices;

namespace QEService;

internal interface IProduct
{
    ref PRODUCT_INFO GetProductInfo();
    string GetProductType();

    bool Create();
    void Destroy();
    void OnReady();
    void OnNotReady();

    string GetFOTAProductType()
    {
        QEDebug.QE.Verify(false);
        return "";
    }

    DEVICE_INFO GetFOTADeviceInfo()
    {
        QEDebug.QE.Verify(false);
        return default;
    }

    bool IsValidDevice(ushort vid, ushort pid)
    {
        return false;
    }

    void OnStartProductUpgrade()
    {
        QEDebug.QE.Verify(false);
    }

    void OnStopProductUpgrade()
    {
        QEDebug.QE.Verify(false);
    }
}
