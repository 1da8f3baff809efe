/*
 * Keeps a list of Nanoleaf devices seen in mDNS records for the Nanoleaf API service. Records are
 * merged by host, and OnDeviceFound is raised for each record. Start and Stop attach and detach
 * the record handler, and Stop also empties the list.
 */
using System.Net.Sockets;
using QEService.Feature.Common;

namespace QEService.Feature.Nanoleaf
{
    /// <summary>
    /// Nanoleaf 设备 mDNS 发现器
    /// </summary>
    public class NanoleafDiscovery
    {
        private readonly object m_Lock = new();
        private readonly List<NanoleafDeviceInfo> m_Found = [];

        private const string SERVICE_NAME = "_nanoleafapi._tcp.local";
        private readonly Mdns m_Mdns = new(SERVICE_NAME);

        public event Action<NanoleafDeviceInfo>? OnDeviceFound;

        public void Start()
        {
            // The handler is removed before it is added, so calling Start twice still leaves one
            // subscription.
            m_Mdns.OnRecordFound -= HandleRecordFound;
            m_Mdns.OnRecordFound += HandleRecordFound;
            m_Mdns.Start();
            QEDebug.Log.Info($"[Nanoleaf] Discovery started.");
        }

        public void Stop()
        {
            lock (m_Lock)
            {
                // Clearing on Stop means a later Start reports every device as new again.
                m_Found.Clear();
            }

            m_Mdns.OnRecordFound -= HandleRecordFound;
            m_Mdns.Stop();
            QEDebug.Log.Info($"[Nanoleaf] Discovery stopped.");
        }

        public void Rescan() => m_Mdns.Rescan();

        public IReadOnlyList<NanoleafDeviceInfo> GetFoundDevices()
        {
            lock (m_Lock)
            {
                // The list is copied, but the device objects are shared, so later record updates
                // show through in earlier results.
                return [.. m_Found];
            }
        }

        private void HandleRecordFound(Feature.Common.Mdns.Record record)
        {

            NanoleafDeviceInfo? device;
            lock (m_Lock)
            {
                // Matched by host only. Blank names, models and firmware, and a port of 0, never
                // overwrite values already stored.
                NanoleafDeviceInfo? existing = m_Found.FirstOrDefault(d => d.Host == record.Host);
                if (existing != null)
                {
                    // 更新名字和端口（有些返回的端口才是正确的 API 端口）
                    if (!string.IsNullOrEmpty(record.InstanceName))
                        existing.Name = record.InstanceName;
                    if (record.Port > 0)
                        existing.Port = record.Port;
                    if (!string.IsNullOrEmpty(record.Model))
                        existing.Model = record.Model;
                    if (!string.IsNullOrEmpty(record.FirmwareVersion))
                        existing.FirmwareVersion = record.FirmwareVersion;
                    device = existing;
                }
                else
                {
                    device = new NanoleafDeviceInfo
                    {
                        Name = record.InstanceName,
                        Host = record.Host,
                        Port = record.Port,
                        Model = record.Model,
                        FirmwareVersion = record.FirmwareVersion,
                    };

                    m_Found.Add(device);
                }
            }

            // Raised outside the lock for both new and updated devices, so handlers may see the
            // same device many times.
            OnDeviceFound?.Invoke(device);
        }
    }
}
