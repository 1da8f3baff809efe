/*
 * Matches a detected game against a list of cloud presets and, on a match, overwrites some of its
 * fields with that preset's values. Both entry points turn the presets into matcher descriptors
 * and ask GameDetectionCloudPresetMatcher for a match. Apply matches by anchor directory and
 * observed path, and ApplyByExePath matches by executable path. The matched descriptor goes to
 * Rewrite. With no presets or no match, the game info comes back as passed in.
 */
#nullable enable

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using QECommon;
using QECommon.Feature;

namespace QuantumOSC.Features;

/// <summary>
/// Rewrites a detected game with the cloud preset that matches it: its display name, the
/// profile linked to it and, where the art flag lets it, the preset's art.
/// </summary>
internal static class CloudConfigPresetApplier
{
    public static GAME_INFO Apply(GAME_INFO gameInfo, string anchorDirectory, IReadOnlyList<CloudGamePreset> presets,
        bool allowCloudArt, string observedGamePath, CancellationToken ct)
    {
        // A null or empty preset list returns before any descriptors are built or the matcher is
        // called.
        if (presets == null || presets.Count == 0)
        {
            return gameInfo;
        }
        // A null observed path reaches the matcher as an empty string.
        GameDetectionCloudPresetMatch? match = GameDetectionCloudPresetMatcher.TryMatch(anchorDirectory, ToDescriptors(presets), observedGamePath ?? string.Empty);
        return match == null ? gameInfo : Rewrite(gameInfo, match.Value.Descriptor, allowCloudArt, ct);
    }

    public static GAME_INFO ApplyByExePath(GAME_INFO gameInfo, string exePath, IReadOnlyList<CloudGamePreset> presets,
        bool allowCloudArt, CancellationToken ct)
    {
        if (presets == null || presets.Count == 0)
        {
            return gameInfo;
        }
        GameDetectionCloudPresetMatch? match = GameDetectionCloudPresetMatcher.TryMatchByExePath(exePath, ToDescriptors(presets));
        return match == null ? gameInfo : Rewrite(gameInfo, match.Value.Descriptor, allowCloudArt, ct);
    }

    private static List<GameDetectionCloudPresetDescriptor> ToDescriptors(IReadOnlyList<CloudGamePreset> presets)
    {
        // Null presets are dropped. A preset without art gets an empty URL and hash, and Rewrite
        // then skips art because it checks ArtUrl.
        return presets.Where(preset => preset != null).Select(preset => new GameDetectionCloudPresetDescriptor(
            preset.DisplayName,
            preset.DefaultProfileId,
            preset.Art?.Url ?? string.Empty,
            preset.Art?.Hash ?? string.Empty,
            preset.MatchRule.WindowsProfileMatchEntries
                .Select(entry => new GameDetectionCloudPresetEntry(entry.Key, entry.ValueList))
                .ToList())).ToList();
    }

    private static GAME_INFO Rewrite(GAME_INFO gameInfo, GameDetectionCloudPresetDescriptor preset, bool allowCloudArt, CancellationToken ct)
    {
        GAME_INFO result = gameInfo;
        // Blank preset values leave the existing field as it is, so a preset can set the name, the
        // profile or the art independently of the others.
        if (!string.IsNullOrWhiteSpace(preset.DisplayName))
        {
            result.Name = preset.DisplayName;
        }
        if (!string.IsNullOrWhiteSpace(preset.DefaultProfileId))
        {
            result.LinkedProfileId = preset.DefaultProfileId;
        }
        if (allowCloudArt && !string.IsNullOrWhiteSpace(preset.ArtUrl))
        {
            // Art fields change only when the cache returns a non-empty path. Path, hash and type
            // are then set together, so they describe the same image.
            string? artPath = GameDetectionCloudArtCache.EnsureCached(preset.ArtUrl, preset.ArtHash, ct);
            if (!string.IsNullOrEmpty(artPath))
            {
                result.ArtPath = artPath;
                result.ArtHash = preset.ArtHash;
                result.ArtType = GameArtType.CDN_IMAGE;
            }
        }
        return result;
    }
}
