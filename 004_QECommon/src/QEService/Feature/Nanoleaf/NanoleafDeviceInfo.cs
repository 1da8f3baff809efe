/*
 * Describes one Nanoleaf device's connection and pairing state. BaseUrl joins Host and Port into
 * the API root, and AuthUrl appends AuthToken to it.
 */
#define QE_DEBUG_L1

using System.Net;

namespace QEService.Feature.Nanoleaf;

public class NanoleafDeviceInfo
{
    public string Name    { get; set; } = string.Empty;
    public string Host    { get; set; } = string.Empty;
    public int    Port    { get; set; } = 16021;
    public string Model            { get; set; } = string.Empty;
    public string FirmwareVersion  { get; set; } = string.Empty;

    // user-paired AuthToken. Empty until pair succeeds.
    public string AuthToken { get; set; } = string.Empty;
    public bool   AuthTokenValid { get; set; } = true;

    /// <summary>
    /// Cached local interface IP for this device.
    /// </summary>
    internal IPAddress? CachedLocalAddr { get; set; }

    public string BaseUrl  => $"http://{Host}:{Port}/api/v1";

    public string AuthUrl  => $"{BaseUrl}/{AuthToken}";
}
