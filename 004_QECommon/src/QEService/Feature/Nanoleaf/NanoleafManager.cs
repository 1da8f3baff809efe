#define QE_DEBUG_L1

using QECommon.Nanoleaf;
using System.Collections.Concurrent;
using System.Threading.Tasks;

namespace QEService.Feature.Nanoleaf;

/// <summary>
/// Shared Nanoleaf device registry + API entry point. Owns the discovery loop
/// (NanoleafDiscovery) and the client so every Nanoleaf command can land in one
/// place (scene display, brightness, power).
/// </summary>
public class NanoleafManager
{
    private readonly NanoleafDiscovery m_Discovery = new();
    private readonly NanoleafClient m_Client = new();
    private readonly ConcurrentDictionary<string, NanoleafDeviceInfo> m_Devices = new();

    public event Action<NanoleafDeviceInfo>? OnDeviceFound;

    public IReadOnlyCollection<NanoleafDeviceInfo> Devices => m_Devices.Values.ToArray();

    public void Start()
    {
        m_Discovery.OnDeviceFound += HandleDeviceFound;
        m_Discovery.Start();
    }

    public void Rescan() => m_Discovery.Rescan();

    public void Stop()
    {
        m_Discovery.OnDeviceFound -= HandleDeviceFound;
        m_Discovery.Stop();
        m_Devices.Clear();
    }

    public NanoleafDeviceInfo? GetDevice(string host)
    {
        m_Devices.TryGetValue(host, out var device);
        return device;
    }

    public NanoleafDeviceInfo GetOrAddDevice(string host)
    {
        return m_Devices.GetOrAdd(host, h => new NanoleafDeviceInfo { Host = h, Name = h });
    }

    public Task<string?> PairAsync(NanoleafDeviceInfo device, CancellationToken ct = default)
    {
        return m_Client.PairAsync(device, ct);
    }

    public Task<bool> UnpairAsync(NanoleafDeviceInfo device, CancellationToken ct = default)
    {
        return m_Client.UnpairAsync(device, ct);
    }

    // Per-device mutex so concurrent callers can't stomp each other on a single panel.
    private readonly ConcurrentDictionary<string, SemaphoreSlim> _deviceLocks = new();

    private SemaphoreSlim GetDeviceLock(string host) =>
        _deviceLocks.GetOrAdd(host, _ => new SemaphoreSlim(1, 1));

    public async Task<bool> SetOnAsync(NanoleafDeviceInfo d, bool on, CancellationToken ct = default)
    {
        var sem = GetDeviceLock(d.Host);
        await sem.WaitAsync(ct);
        try { return await m_Client.SetOnAsync(d, on, ct); }
        finally { sem.Release(); }
    }

    public async Task<bool?> GetLightingStateAsync(NanoleafDeviceInfo d, TimeSpan timeout, CancellationToken ct = default)
    {
        var sem = GetDeviceLock(d.Host);
        await sem.WaitAsync(ct);
        try { return await m_Client.GetLightingStateAsync(d, timeout, ct); }
        finally { sem.Release(); }
    }

    public async Task<bool> SetBrightnessAsync(NanoleafDeviceInfo d, int value, CancellationToken ct = default)
    {
        var sem = GetDeviceLock(d.Host);
        await sem.WaitAsync(ct);
        try { return await m_Client.SetBrightnessAsync(d, value, ct); }
        finally { sem.Release(); }
    }

    /// <summary>
    /// Activate a Nanoleaf scene by name.
    /// Per-device mutexed end-to-end.
    /// </summary>
    public async Task<bool> SelectEffectAsync(NanoleafDeviceInfo d, string effectName, CancellationToken ct = default)
    {
        var sem = GetDeviceLock(d.Host);
        await sem.WaitAsync(ct);
        try { return await m_Client.SelectEffectAsync(d, effectName, ct); }
        finally { sem.Release(); }
    }

    /// <summary>
    /// Display a built-in scene preset.
    /// Per-device mutexed end-to-end.
    /// </summary>
    public async Task<bool> DisplayScenePresetAsync(NanoleafDeviceInfo d, NANOLEAF_PRESET preset, bool bUseHexPalette, CancellationToken ct = default)
    {
        var sem = GetDeviceLock(d.Host);
        await sem.WaitAsync(ct);
        try { return await m_Client.DisplayScenePresetAsync(d, preset, bUseHexPalette, ct); }
        finally { sem.Release(); }
    }

    public Task<string[]> RequestPluginUuidsAsync(NanoleafDeviceInfo d, CancellationToken ct = default)
        => m_Client.RequestPluginUuidsAsync(d, ct);

    public Task<string[]> GetEffectsListAsync(NanoleafDeviceInfo d, CancellationToken ct = default)
        => m_Client.GetEffectsListAsync(d, ct);

    /// <summary>
    /// Drive a scene to sync with music from an energy level and 32 FFT bins.
    /// </summary>
    public Task<bool> SendRhythmFeaturesAsync(NanoleafDeviceInfo d, ushort energy, IReadOnlyList<byte> fft32, CancellationToken ct = default)
        => m_Client.SendRhythmFeaturesAsync(d, energy, fft32, ct);

    public Task<bool> EnableExtControlAsync(NanoleafDeviceInfo d, CancellationToken ct = default)
        => m_Client.EnableExtControlAsync(d, ct);

    /// <summary>
    /// Stream a batch of per-panel colors. The caller constructs the color list.
    /// </summary>
    public Task<bool> SendStreamFrameAsync(NanoleafDeviceInfo d, IReadOnlyList<NanoleafLedColor> leds, CancellationToken ct = default)
        => m_Client.SendStreamFrameAsync(d, leds, ct);

    public Task<bool> DisplayCustomAnimationAsync(NanoleafDeviceInfo d, string animData, bool loop, CancellationToken ct = default)
        => m_Client.DisplayCustomAnimationAsync(d, animData, loop, ct);

    /// <summary>
    /// Find the first discovered device whose Model field starts with the supplied prefix
    /// (case-insensitive). Used to target a specific hardware model.
    /// </summary>
    public NanoleafDeviceInfo? FindByModelPrefix(string modelPrefix)
    {
        return m_Devices.Values.FirstOrDefault(d =>
            !string.IsNullOrEmpty(d.Model) &&
            d.Model.StartsWith(modelPrefix, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// Retry pair until the deadline, targeting a device by model prefix.
    /// </summary>
    public async Task<bool> PairByModelPrefixAsync(string modelPrefix, TimeSpan pairTimeout, CancellationToken ct = default)
    {
        var device = FindByModelPrefix(modelPrefix);
        if (device == null)
        {
            QEDebug.Log.Warning($"[Nanoleaf] PairByModelPrefix '{modelPrefix}': no device discovered.");
            return false;
        }

        if (!string.IsNullOrEmpty(device.AuthToken)) device.AuthToken = string.Empty;
        var deadline = DateTime.UtcNow + pairTimeout;
        int attempt = 0;
        while (!ct.IsCancellationRequested && DateTime.UtcNow < deadline)
        {
            attempt++;
            var token = await PairAsync(device, ct);
            if (!string.IsNullOrEmpty(token)) return true;
            try { await Task.Delay(500, ct); } catch { return false; }
        }

        QEDebug.Log.Warning($"[Nanoleaf] PairByModelPrefix '{modelPrefix}' timed out after {attempt} attempt(s).");
        return false;
    }

    /// <summary>
    /// Retry pair until the deadline, targeting a specific <see cref="NanoleafDeviceInfo"/>
    /// directly — keeps trying so the user has time to press the panel power button.
    /// </summary>
    public async Task<bool> PairByDeviceAsync(NanoleafDeviceInfo device, TimeSpan pairTimeout, CancellationToken ct = default)
    {
        if (device == null)
        {
            QEDebug.Log.Warning($"[Nanoleaf] PairByDeviceAsync '{device?.Name}': no device discovered.");
            return false;
        }

        if (!string.IsNullOrEmpty(device.AuthToken)) device.AuthToken = string.Empty;
        var deadline = DateTime.UtcNow + pairTimeout;
        int attempt = 0;
        while (!ct.IsCancellationRequested && DateTime.UtcNow < deadline)
        {
            attempt++;
            var token = await PairAsync(device, ct);
            if (!string.IsNullOrEmpty(token)) return true;
            try { await Task.Delay(500, ct); } catch { return false; }
        }

        QEDebug.Log.Warning($"[Nanoleaf] PairByDeviceAsync '{device.Name}' timed out after {attempt} attempt(s).");
        return false;
    }

    /// <summary>
    /// Set a single panel to the supplied RGB via the external-control stream.
    /// Powers the device on and enables external control first.
    /// </summary>
    public async Task<bool> SetPanelColorAsync(NanoleafDeviceInfo d, ushort panelId, byte r, byte g, byte b, int transMs = 100, CancellationToken ct = default)
    {
        if (string.IsNullOrEmpty(d.AuthToken))
        {
            QEDebug.Log.Warning("[Nanoleaf] SetPanelColor: device not paired (AuthToken empty).");
            return false;
        }

        // Power on, then enable external control before streaming the color.
        if (!await m_Client.SetOnAsync(d, true, ct)) return false;
        if (!await m_Client.EnableExtControlAsync(d, ct)) return false;

        ushort frames = (ushort)Math.Max(1, Math.Round(transMs / 100.0));
        var leds = new[] { new NanoleafLedColor(panelId, r, g, b, frames) };
        return await m_Client.SendStreamFrameAsync(d, leds, ct);
    }

    /// <summary>
    /// Diagnostic: paint panel ids 0..29 with a repeating rainbow. Lets the user verify
    /// which panels actually light up.
    /// </summary>
    public async Task<bool> TestRainbowFirst30Async(NanoleafDeviceInfo d, CancellationToken ct = default)
    {
        if (string.IsNullOrEmpty(d.AuthToken))
        {
            QEDebug.Log.Warning("[Nanoleaf] TestRainbowFirst30: device not paired (AuthToken empty).");
            return false;
        }

        // Seven RGB colors cycled across the panels so neighbouring panels look obviously different.
        var palette = new (byte r, byte g, byte b)[]
        {
            (255,   0,   0),   // red
            (255, 127,   0),   // orange
            (255, 255,   0),   // yellow
            (  0, 255,   0),   // green
            (  0, 255, 255),   // cyan
            (  0,   0, 255),   // blue
            (139,   0, 255),   // violet
        };

        var leds = new NanoleafLedColor[30];
        for (int i = 0; i < 30; i++)
        {
            var pick = palette[i % palette.Length];
            leds[i] = new NanoleafLedColor((ushort)i, pick.r, pick.g, pick.b, 5);
        }

        // Power on + brightness up before streaming.
        if (!await m_Client.SetOnAsync(d, true, ct)) return false;
        if (!await m_Client.SetBrightnessAsync(d, 80, ct)) return false;
        if (!await m_Client.EnableExtControlAsync(d, ct)) return false;
        if (!await m_Client.SendStreamFrameAsync(d, leds, ct)) return false;
        return true;
    }

    private void HandleDeviceFound(NanoleafDeviceInfo device)
    {
        var stored = m_Devices.AddOrUpdate(
            device.Host,
            _ => device,
            (_, existing) =>
            {
                if (!string.IsNullOrEmpty(device.Name)) existing.Name = device.Name;
                if (device.Port > 0) existing.Port = device.Port;
                if (!string.IsNullOrEmpty(device.Model)) existing.Model = device.Model;
                if (!string.IsNullOrEmpty(device.FirmwareVersion)) existing.FirmwareVersion = device.FirmwareVersion;
                // only adopt a fresh token if we don't already have one — re-discovery must not
                // wipe the AuthToken the user paired between sessions
                if (!string.IsNullOrEmpty(device.AuthToken) && string.IsNullOrEmpty(existing.AuthToken))
                    existing.AuthToken = device.AuthToken;
                return existing;
            });

        OnDeviceFound?.Invoke(stored);
    }
}
