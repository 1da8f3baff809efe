/*
 * Get-only value types holding game-detection rules from cloud config. A snapshot carries version
 * strings, per-platform overrides keyed by platform name, and an ordered list of game presets;
 * overrides hold a registry reference, and presets hold an art reference. Constructors turn null
 * strings and null collections into empty ones, so only the members typed nullable need null
 * tests. Each type implements equality by comparing its members and delegating to the nested
 * types' Equals, so snapshots built from the same data compare equal. The snapshot and override
 * hashes use list counts rather than contents.
 */
#nullable enable

using System;
using System.Collections.Generic;

namespace QuantumOSC.Features;

internal sealed class CloudDetectRuleSnapshot : IEquatable<CloudDetectRuleSnapshot>
{
    public string ConfigVersion { get; }
    public string GamePresetsHash { get; }
    public string GamePresetsVersion { get; }
    public IReadOnlyDictionary<string, CloudPlatformOverride> Platforms { get; }
    public IReadOnlyList<CloudGamePreset> GamePresets { get; }

    public CloudDetectRuleSnapshot(
        string configVersion,
        IReadOnlyDictionary<string, CloudPlatformOverride>? platforms,
        IReadOnlyList<CloudGamePreset>? gamePresets,
        string gamePresetsHash = "",
        string gamePresetsVersion = "")
    {
        ConfigVersion = configVersion ?? string.Empty;
        GamePresetsHash = gamePresetsHash ?? string.Empty;
        GamePresetsVersion = gamePresetsVersion ?? string.Empty;
        // A supplied dictionary keeps its own key comparer, which then governs GetPlatform and
        // PlatformsEqual lookups; the empty default uses ordinal, case-sensitive keys.
        Platforms = platforms ?? new Dictionary<string, CloudPlatformOverride>(StringComparer.Ordinal);
        GamePresets = gamePresets ?? Array.Empty<CloudGamePreset>();
    }

    public CloudPlatformOverride? GetPlatform(string platformName)
    {
        // Null or empty names return null before any dictionary lookup.
        if (string.IsNullOrEmpty(platformName))
        {
            return null;
        }
        return Platforms.TryGetValue(platformName, out var o) ? o : null;
    }

    /// <summary>
    /// Builds a fresh list on each call. It keeps the presets whose GamePlatform matches exactly,
    /// ordinal and case-sensitive, in their original order; for example "pc" does not match "PC".
    /// </summary>
    public IReadOnlyList<CloudGamePreset> GetPresetsForPlatform(string platformName)
    {
        if (string.IsNullOrEmpty(platformName) || GamePresets.Count == 0)
        {
            return Array.Empty<CloudGamePreset>();
        }

        var list = new List<CloudGamePreset>();
        foreach (var p in GamePresets)
        {
            if (string.Equals(p.GamePlatform, platformName, StringComparison.Ordinal))
            {
                list.Add(p);
            }
        }
        return list;
    }

    public bool Equals(CloudDetectRuleSnapshot? other)
    {
        if (other == null)
        {
            return false;
        }
        if (ReferenceEquals(this, other))
        {
            return true;
        }

        // Platforms compare as a map regardless of order, while presets compare position by
        // position. The same presets in a different order therefore make two snapshots unequal.
        return ConfigVersion == other.ConfigVersion &&
               GamePresetsHash == other.GamePresetsHash &&
               GamePresetsVersion == other.GamePresetsVersion &&
               PlatformsEqual(Platforms, other.Platforms) &&
               PresetsEqual(GamePresets, other.GamePresets);
    }

    public override bool Equals(object? obj)
    {
        return Equals(obj as CloudDetectRuleSnapshot);
    }

    public override int GetHashCode()
    {
        // Counts instead of contents keep the hash cheap but consistent, since equal snapshots
        // have equal version strings and equal collection sizes.
        return HashCode.Combine(ConfigVersion, GamePresetsHash, GamePresetsVersion, Platforms.Count, GamePresets.Count);
    }

    private static bool PlatformsEqual(
        IReadOnlyDictionary<string, CloudPlatformOverride> a,
        IReadOnlyDictionary<string, CloudPlatformOverride> b)
    {
        // With equal counts, finding every key of a in b with an equal value means the two maps
        // hold the same entries.
        if (a.Count != b.Count)
        {
            return false;
        }
        foreach (var pair in a)
        {
            if (!b.TryGetValue(pair.Key, out var other))
            {
                return false;
            }
            if (!pair.Value.Equals(other))
            {
                return false;
            }
        }
        return true;
    }

    private static bool PresetsEqual(IReadOnlyList<CloudGamePreset> a, IReadOnlyList<CloudGamePreset> b)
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

internal sealed class CloudPlatformOverride : IEquatable<CloudPlatformOverride>
{
    /// <summary>
    /// Shared empty arrays stand in for missing lists, so the list properties are never null.
    /// </summary>
    private static readonly IReadOnlyList<string> s_EmptyApplications = Array.Empty<string>();
    private static readonly IReadOnlyList<string> s_EmptyBlacklistKeywords = Array.Empty<string>();

    public bool? Enable { get; }
    public int? ArtFlag { get; }
    public CloudRegistryRef? Registry { get; }
    public IReadOnlyList<string> SteamBlacklistKeywords { get; }
    public IReadOnlyList<string> MacOSApplications { get; }

    public CloudPlatformOverride(
        bool? enable,
        int? artFlag,
        CloudRegistryRef? registry,
        IReadOnlyList<string>? steamBlacklistKeywords = null,
        IReadOnlyList<string>? macOSApplications = null)
    {
        Enable = enable;
        ArtFlag = artFlag;
        Registry = registry;
        SteamBlacklistKeywords = steamBlacklistKeywords ?? s_EmptyBlacklistKeywords;
        MacOSApplications = macOSApplications ?? s_EmptyApplications;
    }

    public bool Equals(CloudPlatformOverride? other)
    {
        if (other == null)
        {
            return false;
        }
        if (ReferenceEquals(this, other))
        {
            return true;
        }
        // The static object.Equals on Registry treats two nulls as equal and a null against a
        // non-null as unequal. Both string lists compare in order and case-sensitively.
        return Enable == other.Enable &&
               ArtFlag == other.ArtFlag &&
               Equals(Registry, other.Registry) &&
               ApplicationsEqual(SteamBlacklistKeywords, other.SteamBlacklistKeywords) &&
               ApplicationsEqual(MacOSApplications, other.MacOSApplications);
    }

    public override bool Equals(object? obj)
    {
        return Equals(obj as CloudPlatformOverride);
    }

    public override int GetHashCode()
    {
        // Registry contributes its case-insensitive hash, and the two lists contribute only their
        // counts, which equal overrides share.
        return HashCode.Combine(Enable, ArtFlag, Registry, SteamBlacklistKeywords.Count, MacOSApplications.Count);
    }

    private static bool ApplicationsEqual(IReadOnlyList<string> a, IReadOnlyList<string> b)
    {
        if (a.Count != b.Count)
        {
            return false;
        }
        for (var i = 0; i < a.Count; i++)
        {
            if (!string.Equals(a[i], b[i], StringComparison.Ordinal))
            {
                return false;
            }
        }
        return true;
    }
}

internal sealed class CloudRegistryRef : IEquatable<CloudRegistryRef>
{
    public string Hive { get; }
    public string Path { get; }
    public string Value { get; }

    public CloudRegistryRef(string? hive, string? path, string? value)
    {
        Hive = hive ?? string.Empty;
        Path = path ?? string.Empty;
        Value = value ?? string.Empty;
    }

    public bool Equals(CloudRegistryRef? other)
    {
        if (other == null)
        {
            return false;
        }
        if (ReferenceEquals(this, other))
        {
            return true;
        }
        // Hive, path and value all compare ignoring case, so "HKCU" equals "hkcu".
        return string.Equals(Hive, other.Hive, StringComparison.OrdinalIgnoreCase) &&
               string.Equals(Path, other.Path, StringComparison.OrdinalIgnoreCase) &&
               string.Equals(Value, other.Value, StringComparison.OrdinalIgnoreCase);
    }

    public override bool Equals(object? obj)
    {
        return Equals(obj as CloudRegistryRef);
    }

    public override int GetHashCode()
    {
        // Lowercasing before hashing gives references that differ only in case the same hash, in
        // line with Equals.
        return HashCode.Combine(Hive.ToLowerInvariant(), Path.ToLowerInvariant(), Value.ToLowerInvariant());
    }
}

internal sealed class CloudGamePreset : IEquatable<CloudGamePreset>
{
    public string DisplayName { get; }
    public string GamePlatform { get; }
    public string DefaultProfileId { get; }
    public CloudArtRef? Art { get; }
    public CloudPresetMatch MatchRule { get; }

    public CloudGamePreset(string? displayName, string? gamePlatform, string? defaultProfileId, CloudArtRef? art, CloudPresetMatch? matchRule)
    {
        DisplayName = displayName ?? string.Empty;
        GamePlatform = gamePlatform ?? string.Empty;
        DefaultProfileId = defaultProfileId ?? string.Empty;
        Art = art;
        // A missing match rule becomes an empty CloudPresetMatch, so Equals and GetHashCode can
        // use MatchRule without a null check.
        MatchRule = matchRule ?? new CloudPresetMatch(null, null);
    }

    public bool Equals(CloudGamePreset? other)
    {
        if (other == null)
        {
            return false;
        }
        if (ReferenceEquals(this, other))
        {
            return true;
        }
        // Art may be null and goes through the static object.Equals; the strings compare ordinally
        // through ==.
        return DisplayName == other.DisplayName &&
               GamePlatform == other.GamePlatform &&
               DefaultProfileId == other.DefaultProfileId &&
               Equals(Art, other.Art) &&
               MatchRule.Equals(other.MatchRule);
    }

    public override bool Equals(object? obj)
    {
        return Equals(obj as CloudGamePreset);
    }

    public override int GetHashCode()
    {
        return HashCode.Combine(DisplayName, GamePlatform, DefaultProfileId, Art, MatchRule);
    }
}

internal sealed class CloudArtRef : IEquatable<CloudArtRef>
{
    public string Url { get; }
    public string Hash { get; }

    public CloudArtRef(string? url, string? hash)
    {
        Url = url ?? string.Empty;
        Hash = hash ?? string.Empty;
    }

    public bool Equals(CloudArtRef? other)
    {
        if (other == null)
        {
            return false;
        }
        if (ReferenceEquals(this, other))
        {
            return true;
        }
        // Url and hash compare exactly and case-sensitively, so two references that differ only in
        // letter case are unequal.
        return Url == other.Url && Hash == other.Hash;
    }

    public override bool Equals(object? obj)
    {
        return Equals(obj as CloudArtRef);
    }

    public override int GetHashCode()
    {
        return HashCode.Combine(Url, Hash);
    }
}
