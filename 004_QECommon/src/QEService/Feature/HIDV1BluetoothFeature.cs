/*
 * Tracks an HIDV1 device's Bluetooth connection state and connected device name, and publishes
 * them through the shared product properties and an optional listener. A connected state waits 500
 * ms and then refreshes the name property. The name callback builds the name from one frame ending
 * in a truncation mark, or requests further chunks by offset until the full length is read. Chunk
 * progress is kept in fields that are reset at the start of each name callback.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using QECommon;

namespace QEService.Feature;

internal class HIDV1BluetoothFeature : BluetoothFeature
{
    public class Service : BluetoothFeature.Service
    {
        /// <summary>
        /// Caps how many chunks one name callback parses before it gives up and uses whatever bytes
        /// it has.
        /// </summary>
        private const int PARSE_DEVICE_NAME_MAX_TIMES = 5;
        /// <summary>
        /// When truncation is enabled, this value as the last byte of the name marks the name as
        /// shortened.
        /// </summary>
        private const byte TRUNCATION_MARK = 0xFF;

        public struct LISTENER
        {
            public OnProfilePropertyChanged<string> OnBluetoothDeviceNameChanged;

            public LISTENER()
            {
                OnBluetoothDeviceNameChanged = null;
            }
        };

        private readonly BluetoothStateProp.Service m_BluetoothStateProp = new();
        private readonly ConnectedBluetoothDeviceNameProp.Service m_ConnectedBluetoothDeviceNameProp = new();
        /// <summary>
        /// Name bytes gathered across chunks, decoded together as UTF-8 only after the loop ends.
        /// </summary>
        private readonly List<byte> m_DeviceNameData = new();

        private bool m_bIsTruncated = false;
        /// <summary>
        /// Next name byte position expected from the device; m_MsgDataLength holds the total name
        /// length taken from the first chunk and is sent back in each follow-up request.
        /// </summary>
        private int m_MsgOffset = 0;
        private int m_MsgDataLength = 0;
        private int m_ParseDeviceNameTimes = 0;

        private LISTENER? m_pListener;

        public void Register(ServiceIPC serviceIPC, HIDV1Device serviceHID, bool bIsTruncated = false, int hidLength = 0, LISTENER? pListener = null)
        {
            Register(serviceIPC);

            m_bIsTruncated = bIsTruncated;
            m_pListener = pListener;

            m_BluetoothStateProp.Register(serviceIPC, serviceHID, OnBluetoothStateChanged, null, default);
            if (hidLength > 0)
            {
                m_ConnectedBluetoothDeviceNameProp.Register(serviceIPC, serviceHID, OnBluetoothDeviceNameChanged, default, hidLength);
            }
            else
            {
                m_ConnectedBluetoothDeviceNameProp.Register(serviceIPC, serviceHID, OnBluetoothDeviceNameChanged, default);
            }            
        }

        public void Unregister(ServiceIPC serviceIPC, HIDV1Device serviceHID)
        {
            m_ConnectedBluetoothDeviceNameProp.Unregister(serviceIPC);
            m_BluetoothStateProp.Unregister(serviceIPC, serviceHID);

            m_pListener = null;
            Unregister(serviceIPC);
        }
        public void Enable() 
        {
            m_BluetoothStateProp.Enable();
            m_ConnectedBluetoothDeviceNameProp.Enable();
        }
        public void Disable()
        {
            m_BluetoothStateProp.Disable();
            m_ConnectedBluetoothDeviceNameProp.Disable();
        }
        public void Refresh() => m_BluetoothStateProp.Refresh();

        protected void OnBluetoothStateChanged( in BLUETOOTH_STATE bluetoothState)
        {
            bool bluetoothConnectState = (bluetoothState.Get() == BluetoothState.CONNECTED);
            if (bluetoothConnectState)
            {
                Task.Delay(500).GetAwaiter().GetResult();
                m_ConnectedBluetoothDeviceNameProp.Refresh();
            }
            m_ProductBluetoothStateProp.Notify(BYTE.Convert(bluetoothConnectState));
        }

        protected void OnBluetoothDeviceNameChanged(in CONNECT_BLUETOOTH_DEVICE_NAME bluetoothDeviceName)
        {
            QEDebug.Log.Info($"[Bluetooth] DeviceName-ReceviceStart NameLength:{bluetoothDeviceName.NameLength} ; Offset:{bluetoothDeviceName.Offset}");

            bool truncated = false;

            m_ParseDeviceNameTimes = 0;
            m_MsgOffset = 0;
            m_MsgDataLength = 0;

            m_DeviceNameData.Clear();
            // Example: with truncation enabled, NameLength 5 and bytes 'ABCD' followed by 0xFF
            // give 'ABCD...', and no further chunks are requested.
            if (m_bIsTruncated && bluetoothDeviceName.NameLength > 0 && bluetoothDeviceName.Data[bluetoothDeviceName.NameLength - 1] == TRUNCATION_MARK)
            {
                truncated = true;
                m_DeviceNameData.AddRange(bluetoothDeviceName.Data.Take(bluetoothDeviceName.NameLength - 1));
            }
            else
            {
                CONNECT_BLUETOOTH_DEVICE_NAME deviceName = bluetoothDeviceName;
                while (!IsReceiveDeviceNameDone(deviceName))
                {
                    QEDebug.Log.Info($"[Bluetooth] DeviceName-ReceviceContinue NameLength:{bluetoothDeviceName.NameLength} ; Offset:{bluetoothDeviceName.Offset}");
                    // Each follow-up request asks for the bytes starting at the next expected
                    // offset and carries the total length taken from the first chunk.
                    CONNECT_BLUETOOTH_DEVICE_NAME tmpDeviceName = new() { Offset = (byte)m_MsgOffset, NameLength = (byte)m_MsgDataLength };
                    deviceName = m_ConnectedBluetoothDeviceNameProp.DirectGet(tmpDeviceName);

                    // The count is raised inside IsReceiveDeviceNameDone, so this ends the loop
                    // once five chunks have been parsed without completing the name.
                    if (m_ParseDeviceNameTimes >= PARSE_DEVICE_NAME_MAX_TIMES)
                    {
                        QEDebug.Log.Info($"[Bluetooth] DeviceName-Recevice exceed max times - {PARSE_DEVICE_NAME_MAX_TIMES}");
                        break;
                    }
                }
            }
            QEDebug.Log.Info($"[Bluetooth] DeviceName-ReceviceDone NameLength:{bluetoothDeviceName.NameLength} ; Offset:{bluetoothDeviceName.Offset}");
            // Decoding the joined bytes in one step keeps a multi-byte UTF-8 character that was
            // split across chunks intact.
            string deviceNameStr = Encoding.UTF8.GetString(m_DeviceNameData.ToArray());
            if (truncated)
            {
                deviceNameStr += "...";
            }

            m_ProductBluetoothNameProp.Notify(deviceNameStr);
            m_pListener?.OnBluetoothDeviceNameChanged?.Invoke(deviceNameStr);
        }

        /// <summary>
        /// Appends one chunk and reports whether the whole name has arrived. Example with a 40-byte
        /// name and a 16-byte Data buffer: offset 0 takes 16 bytes (next offset 16), offset 16
        /// takes 16 (next 32), and offset 32 takes the remaining 8 and reaches 40, so it returns
        /// true.
        /// </summary>
        private bool IsReceiveDeviceNameDone(in CONNECT_BLUETOOTH_DEVICE_NAME bluetoothDeviceName)
        {
            ++m_ParseDeviceNameTimes;
            // A chunk whose offset lies past the name length, or before bytes already read, ends
            // the loop with the bytes gathered so far.
            if (bluetoothDeviceName.Offset > bluetoothDeviceName.NameLength || bluetoothDeviceName.Offset < m_MsgOffset)
            {
                QEDebug.Log.Error($"[Bluetooth] Invalid DeviceName Data NameLength-{bluetoothDeviceName.NameLength}; Offset-{bluetoothDeviceName.Offset}.");
                return true;
            }

            if (m_MsgDataLength == 0)
            {
                m_MsgDataLength = bluetoothDeviceName.NameLength;
            }

            // Takes the smaller of the bytes still missing and the chunk's buffer size.
            var parseLength = bluetoothDeviceName.NameLength - m_MsgOffset > bluetoothDeviceName.Data.Length
                                  ? bluetoothDeviceName.Data.Length
                                  : bluetoothDeviceName.NameLength - m_MsgOffset;
            m_DeviceNameData.AddRange(bluetoothDeviceName.Data.Take(parseLength));
            m_MsgOffset = bluetoothDeviceName.Offset + parseLength;
            return m_MsgOffset >= bluetoothDeviceName.NameLength;
        }
    }
}
