/*
 * Describes the JSON layout of a presets file: a game_presets list whose entries pair an optional
 * default profile id with per-OS match rules, each a list of key and value_list pairs.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace QuantumApp.Feature;

internal struct AppPresetDto
{
    [JsonPropertyName("default_profile_id")]
    public string? DefaultProfileId;

    /// <summary>
    /// Nullable, so an entry without match_rule can be held as null.
    /// </summary>
    [JsonPropertyName("match_rule")]
    public AppPresetMatchRule? MatchRule;
}

internal struct AppPresetMatchRule
{
    [JsonPropertyName("windows")]
    public AppPresetMatchOsScope? Windows;

    [JsonPropertyName("macos")]
    public AppPresetMatchOsScope? MacOS;
}

internal struct AppPresetMatchOsScope
{
    [JsonPropertyName("profile_match_name")]
    public List<AppPresetMatchEntry>? ProfileMatchName;
}

internal struct AppPresetMatchEntry
{
    [JsonPropertyName("key")]
    public string? Key;

    [JsonPropertyName("value_list")]
    public List<string>? ValueList;
}

internal struct AppPresetsFileDto
{
    [JsonPropertyName("game_presets")]
    public List<AppPresetDto>? GamePresets;
}
