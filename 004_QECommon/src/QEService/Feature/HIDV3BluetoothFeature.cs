/*
 * Maps an HIDV3 device's Bluetooth connection status and paired host name onto the shared product
 * state and name properties, and forwards name changes to an optional listener. A status of on
 * triggers a name refresh, and the name callback then publishes the decoded name. A status of off
 * publishes 0 and clears the name instead.
 */
using QECommon;
using QEDebug;

namespace QEService.Feature;

internal class HIDV3BluetoothFeature : BluetoothFeature
{
    public class Service : BluetoothFeature.Service
    {
        public struct LISTENER
        {
            public OnProfilePropertyChanged<string> OnBluetoothDeviceNameChanged;

            public LISTENER()
            {
                OnBluetoothDeviceNameChanged = null;
            }
        };

        private readonly HIDV3BTConnectionStatusProp.Service m_HIDV3BTConnectionStatusProp = new();
        private readonly HIDV3HostNamePairedToBTTDeviceProp.Service m_HIDV3HostNamePairedToBTTDeviceProp = new();

        /// <summary>
        /// Values written to the product state property: 1 when the status reports On, 0 otherwise.
        /// </summary>
        private const byte CONNECTED_STATE = 0x01;
        private const byte DISCONNECTED_STATE = 0x00;

        private LISTENER? m_pListener;

        public void Register(ServiceIPC serviceIPC, HIDV3Device serviceHID, LISTENER? pListener = null)
        {
            Register(serviceIPC);

            // The base Register call above runs first, so the product properties that these
            // callbacks notify are already registered.
            m_HIDV3BTConnectionStatusProp.Register(serviceIPC, serviceHID,
                                                   OnBluetoothStateChanged, default, identifier: HIDV3Device.DIRECT, 0);
            m_HIDV3HostNamePairedToBTTDeviceProp.Register(serviceIPC, serviceHID,
                                                          OnBluetoothDeviceNameChanged, new HIDV3_FEATURE_RAW_DATA(""), identifier: HIDV3Device.DIRECT);
          
            m_pListener = pListener;
        }

        public void Unregister(ServiceIPC serviceIPC, HIDV3Device serviceHID)
        {
            // Clearing the listener first stops name callbacks from reaching it while the
            // properties are being torn down.
            m_pListener = null;

            m_HIDV3HostNamePairedToBTTDeviceProp.Unregister(serviceIPC, serviceHID);
            m_HIDV3BTConnectionStatusProp.Unregister(serviceIPC, serviceHID);

            Unregister(serviceIPC);
        }

        public void Enable() 
        { 
            m_HIDV3BTConnectionStatusProp.Enable();
            m_HIDV3HostNamePairedToBTTDeviceProp.Enable();
        }

        public void Disable()
        {
            m_HIDV3BTConnectionStatusProp.Disable();
            m_HIDV3HostNamePairedToBTTDeviceProp.Disable();
        }

        /// <summary>
        /// Only the status is refreshed; the name follows through OnBluetoothStateChanged when the
        /// status is on.
        /// </summary>
        public void Refresh() => m_HIDV3BTConnectionStatusProp.Refresh();

        protected void OnBluetoothStateChanged(in HIDV3_STATE bluetoothState)
        {
            if (bluetoothState.On)
            {
                m_ProductBluetoothStateProp.Notify(CONNECTED_STATE);
                m_HIDV3HostNamePairedToBTTDeviceProp.Refresh();
            }
            else
            {
                // On disconnect the name is cleared on both the product property and the listener,
                // so no stale host name remains.
                m_ProductBluetoothStateProp.Notify(DISCONNECTED_STATE);
                m_ProductBluetoothNameProp.Notify("");
                m_pListener?.OnBluetoothDeviceNameChanged?.Invoke("");
            }
        }

        protected void OnBluetoothDeviceNameChanged(in HIDV3_FEATURE_RAW_DATA bluetoothDeviceName)
        {
            // The raw feature data is turned into a string by ToUtf8String, and that same string
            // is logged, published and passed to the listener.
            string sBluetoothName = bluetoothDeviceName.ToUtf8String();

            Log.Info($"[Bluetooth] Bluetooth Name={sBluetoothName}");

            m_ProductBluetoothNameProp.Notify(sBluetoothName);
            m_pListener?.OnBluetoothDeviceNameChanged?.Invoke(sBluetoothName);
        }
    }
}
