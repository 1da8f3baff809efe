#nullable enable

using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace QuantumOSC.Features;

/// <summary>
/// One `{key, value_list}` entry of a preset's match rule.
/// </summary>
internal sealed class CloudPresetMatchEntry : IEquatable<CloudPresetMatchEntry>
{
    public string Key { get; }
    public IReadOnlyList<string> ValueList { get; }

    public CloudPresetMatchEntry(string? key, IReadOnlyList<string>? valueList)
    {
        Key = key ?? string.Empty;
        ValueList = valueList ?? Array.Empty<string>();
    }

    public bool Equals(CloudPresetMatchEntry? other)
    {
        if (other == null || Key != other.Key || ValueList.Count != other.ValueList.Count)
        {
            return false;
        }
        for (var i = 0; i < ValueList.Count; i++)
        {
            if (ValueList[i] != other.ValueList[i])
            {
                return false;
            }
        }
        return true;
    }

    public override bool Equals(object? obj) => Equals(obj as CloudPresetMatchEntry);

    public override int GetHashCode() => HashCode.Combine(Key, ValueList.Count);
}

/// <summary>
/// The `match_rule` of a preset: its Windows and macOS `profile_match_name` entries.
/// </summary>
internal sealed class CloudPresetMatch : IEquatable<CloudPresetMatch>
{
    public IReadOnlyList<CloudPresetMatchEntry> WindowsProfileMatchEntries { get; }
    public IReadOnlyList<CloudPresetMatchEntry> MacOSProfileMatchEntries { get; }

    public CloudPresetMatch(IReadOnlyList<CloudPresetMatchEntry>? windows, IReadOnlyList<CloudPresetMatchEntry>? macOS)
    {
        WindowsProfileMatchEntries = windows ?? Array.Empty<CloudPresetMatchEntry>();
        MacOSProfileMatchEntries = macOS ?? Array.Empty<CloudPresetMatchEntry>();
    }

    public bool Equals(CloudPresetMatch? other)
    {
        return other != null &&
               EntriesEqual(WindowsProfileMatchEntries, other.WindowsProfileMatchEntries) &&
               EntriesEqual(MacOSProfileMatchEntries, other.MacOSProfileMatchEntries);
    }

    public override bool Equals(object? obj) => Equals(obj as CloudPresetMatch);

    public override int GetHashCode() => HashCode.Combine(WindowsProfileMatchEntries.Count, MacOSProfileMatchEntries.Count);

    private static bool EntriesEqual(IReadOnlyList<CloudPresetMatchEntry> a, IReadOnlyList<CloudPresetMatchEntry> b)
    {
        if (a.Count != b.Count)
        {
            return false;
        }
        for (var i = 0; i < a.Count; i++)
        {
            if (!a[i].Equals(b[i]))
            {
                return false;
            }
        }
        return true;
    }
}

/// <summary>
/// Reads the control payload of the service's cloud config: `config_version`, the `detect_rule`
/// object (one override a platform: `enable`, `art_flag`, `registry` {hive, path, value},
/// `steam_blacklist_keywords`, `macos_applications`) and the game presets of the file that
/// `game_presets_file_abs_path` names (`game_presets`: display_name, game_platform,
/// default_profile_id, art {url, hash}, match_rule {windows|macos: {profile_match_name}}).
/// </summary>
internal static class CloudConfigParser
{
    public static CloudDetectRuleSnapshot CreateDefaultSnapshot()
    {
        return new CloudDetectRuleSnapshot(string.Empty, null, null);
    }

    public static CloudDetectRuleSnapshot? TryParse(string rawJson)
    {
        try
        {
            using JsonDocument document = JsonDocument.Parse(rawJson);
            JsonElement root = document.RootElement;
            if (root.ValueKind != JsonValueKind.Object)
            {
                return null;
            }

            var platforms = new Dictionary<string, CloudPlatformOverride>(StringComparer.Ordinal);
            if (root.TryGetProperty("detect_rule", out JsonElement detectRule) && detectRule.ValueKind == JsonValueKind.Object)
            {
                foreach (JsonProperty platform in detectRule.EnumerateObject())
                {
                    if (platform.Value.ValueKind == JsonValueKind.Object)
                    {
                        platforms[platform.Name] = ParseOverride(platform.Value);
                    }
                }
            }

            IReadOnlyList<CloudGamePreset> presets = Array.Empty<CloudGamePreset>();
            string presetsPath = GetString(root, "game_presets_file_abs_path");
            if (!string.IsNullOrEmpty(presetsPath) && File.Exists(presetsPath))
            {
                presets = ParsePresets(File.ReadAllText(presetsPath));
            }

            return new CloudDetectRuleSnapshot(
                GetString(root, "config_version"),
                platforms,
                presets,
                GetString(root, "game_presets_hash"),
                GetString(root, "game_presets_version"));
        }
        catch (Exception ex) when (ex is JsonException || ex is IOException || ex is UnauthorizedAccessException || ex is InvalidOperationException)
        {
            QEDebug.Log.Warning($"[GameDetection] CloudConfig: parse failed. {ex.Message}");
            return null;
        }
    }

    internal static IReadOnlyList<CloudGamePreset> ParsePresets(string json)
    {
        using JsonDocument document = JsonDocument.Parse(json);
        var presets = new List<CloudGamePreset>();
        if (!document.RootElement.TryGetProperty("game_presets", out JsonElement list) || list.ValueKind != JsonValueKind.Array)
        {
            return presets;
        }

        foreach (JsonElement item in list.EnumerateArray())
        {
            if (item.ValueKind != JsonValueKind.Object)
            {
                continue;
            }

            CloudArtRef? art = null;
            if (item.TryGetProperty("art", out JsonElement artElement) && artElement.ValueKind == JsonValueKind.Object)
            {
                art = new CloudArtRef(GetString(artElement, "url"), GetString(artElement, "hash"));
            }

            CloudPresetMatch? match = null;
            if (item.TryGetProperty("match_rule", out JsonElement rule) && rule.ValueKind == JsonValueKind.Object)
            {
                match = new CloudPresetMatch(ParseEntries(rule, "windows"), ParseEntries(rule, "macos"));
            }

            presets.Add(new CloudGamePreset(
                GetString(item, "display_name"),
                GetString(item, "game_platform"),
                GetString(item, "default_profile_id"),
                art,
                match));
        }
        return presets;
    }

    private static CloudPlatformOverride ParseOverride(JsonElement element)
    {
        bool? enable = element.TryGetProperty("enable", out JsonElement e) && (e.ValueKind == JsonValueKind.True || e.ValueKind == JsonValueKind.False)
            ? e.GetBoolean()
            : null;
        int? artFlag = element.TryGetProperty("art_flag", out JsonElement a) && a.ValueKind == JsonValueKind.Number && a.TryGetInt32(out int flag)
            ? flag
            : null;
        CloudRegistryRef? registry = null;
        if (element.TryGetProperty("registry", out JsonElement r) && r.ValueKind == JsonValueKind.Object)
        {
            registry = new CloudRegistryRef(GetString(r, "hive"), GetString(r, "path"), GetString(r, "value"));
        }
        return new CloudPlatformOverride(enable, artFlag, registry,
            GetStrings(element, "steam_blacklist_keywords"), GetStrings(element, "macos_applications"));
    }

    private static IReadOnlyList<CloudPresetMatchEntry> ParseEntries(JsonElement rule, string scope)
    {
        var entries = new List<CloudPresetMatchEntry>();
        if (rule.TryGetProperty(scope, out JsonElement scopeElement) && scopeElement.ValueKind == JsonValueKind.Object &&
            scopeElement.TryGetProperty("profile_match_name", out JsonElement list) && list.ValueKind == JsonValueKind.Array)
        {
            foreach (JsonElement entry in list.EnumerateArray())
            {
                if (entry.ValueKind == JsonValueKind.Object)
                {
                    entries.Add(new CloudPresetMatchEntry(GetString(entry, "key"), GetStrings(entry, "value_list")));
                }
            }
        }
        return entries;
    }

    private static string GetString(JsonElement element, string name)
    {
        return element.TryGetProperty(name, out JsonElement value) && value.ValueKind == JsonValueKind.String
            ? value.GetString() ?? string.Empty
            : string.Empty;
    }

    private static IReadOnlyList<string> GetStrings(JsonElement element, string name)
    {
        var result = new List<string>();
        if (element.TryGetProperty(name, out JsonElement list) && list.ValueKind == JsonValueKind.Array)
        {
            foreach (JsonElement item in list.EnumerateArray())
            {
                if (item.ValueKind == JsonValueKind.String)
                {
                    result.Add(item.GetString() ?? string.Empty);
                }
            }
        }
        return result;
    }
}
