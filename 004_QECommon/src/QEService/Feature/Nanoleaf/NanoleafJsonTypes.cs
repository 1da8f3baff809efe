/*
 * Defines the JSON bodies exchanged with the device API. JsonPropertyName maps each property to
 * its wire key, and scalar settings are nested one level as an object with a single value field.
 */
#define QE_DEBUG_L1

using System.Text.Json.Serialization;

namespace QEService.Feature.Nanoleaf;

public class NanoleafAuthResponse
{
    [JsonPropertyName("auth_token")]
    public string AuthToken { get; set; } = string.Empty;
}

public class NanoleafBoolValue
{
    [JsonPropertyName("value")]
    public bool Value { get; set; }
}

public class NanoleafIntValue
{
    [JsonPropertyName("value")]
    public int Value { get; set; }
}

/// <summary>
/// Serializes as {"on":{"value":true}}, with the flag wrapped in NanoleafBoolValue.
/// </summary>
public class NanoleafOnState
{
    [JsonPropertyName("on")]
    public NanoleafBoolValue On { get; set; } = new();
}

public class NanoleafBrightnessState
{
    [JsonPropertyName("brightness")]
    public NanoleafIntValue Brightness { get; set; } = new();
}

public class NanoleafSelectEffect
{
    [JsonPropertyName("select")]
    public string Select { get; set; } = string.Empty;
}

/// <summary>
/// Sends hue, sat and brightness together, each wrapped as {"value":n}.
/// </summary>
public class NanoleafHsbState
{
    [JsonPropertyName("hue")]
    public NanoleafIntValue Hue { get; set; } = new();

    [JsonPropertyName("sat")]
    public NanoleafIntValue Sat { get; set; } = new();

    [JsonPropertyName("brightness")]
    public NanoleafIntValue Brightness { get; set; } = new();
}
