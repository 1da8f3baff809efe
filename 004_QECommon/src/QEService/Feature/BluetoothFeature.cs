/*
 * Shares two product-level properties, Bluetooth state and Bluetooth name, that derived HID
 * services publish through. Register exposes them over IPC with defaults of 0 and an empty string.
 */
using QECommon;
using QEDebug;
using System.Data.Common;
using System.Security.AccessControl;

namespace QEService.Feature;

internal class BluetoothFeature
{
    public class Service
    {
        protected readonly ProductBluetoothStateProp.Service m_ProductBluetoothStateProp = new();
        protected readonly ProductBluetoothNameProp.Service m_ProductBluetoothNameProp = new();

        public void Register(ServiceIPC serviceIPC)
        {
            m_ProductBluetoothStateProp.Register(serviceIPC, null, 0);
            m_ProductBluetoothNameProp.Register(serviceIPC, null, "");
        }

        /// <summary>
        /// Tears down in the reverse order of Register.
        /// </summary>
        public void Unregister(ServiceIPC serviceIPC)
        {
            m_ProductBluetoothNameProp.Unregister(serviceIPC);
            m_ProductBluetoothStateProp.Unregister(serviceIPC);
        }
    }
}
