/*
 * Tracks local remote-control devices by UID and exchanges JSON messages about them through the
 * QERC base class. Register and Unregister update the map and announce the device online or
 * offline. RespPairedInfo answers a pairing with the refreshed info of every registered device.
 * OnMessage receives incoming messages and routes get, set and set-response messages to the device
 * whose UID they name. m_Devices is locked on itself for each access; device handlers and
 * announcements run after the lock is released, while RespPairedInfo refreshes and serializes
 * inside it.
 */
using QECommon;
using QERC;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection.Metadata.Ecma335;
using System.Text.Json;

namespace QEService.Feature
{
    public class RCManager : QERC.RCManager
    {
        /// <summary>
        /// Keyed by DeviceInformation.UID, and also the lock object for every lookup and change.
        /// </summary>
        private readonly Dictionary<long, RCDevice> m_Devices = new();

        public void Register(RCDevice deviceInfo)
        {
            lock (m_Devices)
            {
                QEDebug.QE.Verify( !m_Devices.ContainsKey(deviceInfo.DeviceInformation.UID));
                // Dictionary.Add throws ArgumentException on a duplicate UID, so a UID can be
                // registered once until it is unregistered.
                m_Devices.Add(deviceInfo.DeviceInformation.UID, deviceInfo);

            }
            // The device JSON is refreshed before DeviceOnline serializes it, outside the lock.
            deviceInfo.DeviceInfoJson?.Invalidate(deviceInfo);
            DeviceOnline(deviceInfo);
        }

        public void Unregister(RCDevice deviceInfo)
        {
            lock (m_Devices)
            {
                // Remove does nothing for an unknown UID, but DeviceOffline is still sent.
                m_Devices.Remove(deviceInfo.DeviceInformation.UID);
            }

            DeviceOffline(deviceInfo);
        }

        public bool Exist(long deviceUid)
        {
            lock (m_Devices)
            {
                return m_Devices.ContainsKey(deviceUid);
            }
        }

        public bool Send<_ValueType>(QERCMsgType msgType, _ValueType value)
        {
            // Null members are left out of outgoing JSON, so partly filled objects such as the
            // offline payload carry only their set fields.
            var _options = new JsonSerializerOptions
            {
                PropertyNameCaseInsensitive = true,
                WriteIndented = false,
                DefaultIgnoreCondition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull
            };

            string jsonMsg = System.Text.Json.JsonSerializer.Serialize(value, _options);

            // Only messages over 1000 characters are logged, in 1000-character slices: for 2500
            // characters the slices start at 0, 1000 and 2000, and the last is 500 long. Shorter
            // messages are sent without logging.
            if (jsonMsg.Length > 1000)
            {
                for (int i = 0; i < jsonMsg.Length; i += 1000)
                {
                    QEDebug.Log.Info("[RC] Send=>" + jsonMsg.Substring(i, jsonMsg.Length - i > 1000 ? 1000 : jsonMsg.Length - i));
                }
            }

            // The result comes straight from the base class SendJson; the logging above does not
            // affect it.
            return SendJson(msgType, jsonMsg);
        }

        public bool SetDeviceInfo<_ValueType>(_ValueType value)
        {
            return Send(QERCMsgType.SET_DEVICE_INFO, value);
        }

        public void RespPairedInfo(in QECommon.RC_CONNECTION_INFO info)
        {
            var response = new PairResponse
            {
                ServerHostInfo = info.ServerHostInfo,
                ClientHostInfo = info.ClientHostInfo,
                Token = info.Token
            };

            string jsonMsg;
            // Refreshing, collecting and serializing happen under one lock, so the device list
            // reflects a single state of m_Devices.
            lock (m_Devices)
            {
                foreach (var item in m_Devices.Values)
                {
                    item.DeviceInfoJson?.Invalidate(item);
                }

                response.DeviceList = new List<RCDeviceJson.DeviceInfo>(m_Devices.Values.Select(item => item.DeviceInfoJson.content)).ToArray();

                // Unlike Send, these options do not drop nulls, so null members appear in the
                // pairing reply.
                jsonMsg = System.Text.Json.JsonSerializer.Serialize(response, new JsonSerializerOptions
                {
                    PropertyNameCaseInsensitive = true,
                    WriteIndented = false
                });
            }

            RespPairInfo(jsonMsg);
        }

        public void DeviceOnline(RCDevice deviceInfo)
        {
            Send(QERCMsgType.DEVICE_ONLINE, deviceInfo.DeviceInfoJson);
        }

        public void DeviceOffline(RCDevice deviceInfo)
        {
            // Only the header and UID are filled; because Send drops nulls, other members left
            // null are omitted from the message.
            var jsonDev = new RCDeviceJson
            {
                header = deviceInfo.HeaderInformation,
                content = new RCDeviceJson.DeviceInfo
                {
                    uid = deviceInfo.DeviceInformation.UID
                }
            };

            Send(QERCMsgType.DEVICE_OFFLINE, jsonDev);
        }

        protected override void OnMessage(QERCMsgType msgType, string msg)
        {
            try
            {
                // Messages are dispatched by type, and any exception a handler lets through is
                // logged with the raw message instead of propagating.
                switch (msgType)
                {
                    case QERCMsgType.GET_DEVICE_INFO:
                        OnGet(msg);
                        break;
                    case QERCMsgType.SET_DEVICE_INFO:
                        OnSet(msg);
                        break;
                    case QERCMsgType.SET_DEVICE_INFO_RESP:
                        OnNotify(msg);
                        break;
                    default:
                        QEDebug.Log.Warning($"[RC] Unexpected msg: {msgType}");
                        break;
                }
            }
            catch (Exception e)
            {
                QEDebug.Log.Warning("[RC] OnMessage exception:" + e.Message + ", \nmsg:" + msg);
            }
        }

#region OnMessage
        public void OnGet(string msg)
        {
            try
            {
                // Deserialized with default options, which match property names case-sensitively.
                GetDeviceMsgTemplate getTemplate = JsonSerializer.Deserialize<GetDeviceMsgTemplate>(msg);

                // The request is ignored unless content, uid and feature_list are all present, and
                // also when no device has that UID.
                if (getTemplate?.content != null
                    && getTemplate.content.uid is not null
                    && getTemplate.content.feature_list is not null)
                {
                    RCDevice? pDeviceInfo = null;
                    lock (m_Devices)
                    {
                        // Only the lookup is held under the lock; the device's OnGet runs after it
                        // is released.
                        m_Devices.TryGetValue(getTemplate.content.uid.Value, out pDeviceInfo);
                    }

                    pDeviceInfo?.OnGet(getTemplate);
                }
            }
            catch (Exception e)
            {
                QEDebug.Log.Warning("[RC] OnGet exception:" + e.Message + ", \nmsg:" + msg);
            }
        }

        public void OnSet(string msg)
        {
            try
            {
                RCDeviceJson deviceJson = JsonSerializer.Deserialize<RCDeviceJson>(msg);

                var uid = ((long?)deviceJson?.content?.uid);
                if (uid != null)
                {
                    RCDevice? pDeviceInfo = null;
                    lock (m_Devices)
                    {
                        m_Devices.TryGetValue(uid.Value, out pDeviceInfo);
                    }

                    if (pDeviceInfo != null)
                    {
                        QEDebug.QE.Verify(deviceJson != null);
                        // The device receives both the raw text and the parsed object.
                        pDeviceInfo.OnSet(msg, deviceJson);
                    }
                }
            }
            catch (Exception e)
            {
                QEDebug.Log.Warning("[RC] OnSet exception:" + e.Message + ", \nmsg:" + msg);
            }
        }

        public void OnNotify(string msg)
        {
            try
            {
                // Same lookup as OnSet but for set-info responses; a missing or unknown uid is
                // dropped without logging.
                RCDeviceJson deviceJson = JsonSerializer.Deserialize<RCDeviceJson>(msg);

                var uid = ((long?)deviceJson?.content?.uid);
                if (uid != null)
                {
                    RCDevice? pDeviceInfo = null;
                    lock (m_Devices)
                    {
                        m_Devices.TryGetValue(uid.Value, out pDeviceInfo);
                    }

                    if (pDeviceInfo != null)
                    {
                        QEDebug.QE.Verify(deviceJson != null);
                        pDeviceInfo.OnNotify(deviceJson);
                    }
                }
            }
            catch (Exception e)
            {
                QEDebug.Log.Warning("[RC] OnNotify exception:" + e.Message + ", \nmsg:" + msg);
            }
        }
#endregion OnMessage
    }
}
