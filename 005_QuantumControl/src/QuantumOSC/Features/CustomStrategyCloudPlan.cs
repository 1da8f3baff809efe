/*
 * Turns a list of cloud presets into a plan that maps each normalised absolute path to its
 * metadata, and compares two plans. BuildPlan reads each preset's Windows profile match entries,
 * checks and normalises each key, and keeps the first metadata seen for each path. ComputeDiff
 * compares a previous plan with a next one and sorts their keys into added, removed and
 * metadata-changed lists. It returns the next plan with those lists, so the caller can pass it
 * back as "previous" on the next round. The only side effect is a warning log entry for each
 * rejected path.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace QuantumOSC.Features
{
    // Pure planning layer that decides which cloud-preset match keys we want to
    // keep active on the Custom strategy watchlist. Keeping the computation
    // side-effect-free means every caller shares one code path.
    internal static class CustomStrategyCloudPlan
    {
        // Snapshot of the per-path metadata taken from a cloud preset.
        internal sealed class CloudWatchMetadata : IEquatable<CloudWatchMetadata>
        {
            public string DisplayName { get; }
            public string DefaultProfileId { get; }
            public string ArtUrl { get; }
            public string ArtHash { get; }
            public IReadOnlyList<string> OverridePathList { get; }

            public CloudWatchMetadata(string displayName, string defaultProfileId, string artUrl, string artHash, IReadOnlyList<string> overridePathList = null)
            {
                // Nulls become empty strings or an empty list, so a preset with a missing field
                // equals one with an empty value, and Equals and GetHashCode never meet null.
                DisplayName = displayName ?? string.Empty;
                DefaultProfileId = defaultProfileId ?? string.Empty;
                ArtUrl = artUrl ?? string.Empty;
                ArtHash = artHash ?? string.Empty;
                OverridePathList = overridePathList ?? Array.Empty<string>();
            }

            public bool Equals(CloudWatchMetadata other)
            {
                if (other == null)
                {
                    return false;
                }
                // Display name, profile id and art URL must match exactly, but the art hash and
                // override paths ignore case, so "AB12" and "ab12" count as the same hash.
                return string.Equals(DisplayName, other.DisplayName, StringComparison.Ordinal)
                    && string.Equals(DefaultProfileId, other.DefaultProfileId, StringComparison.Ordinal)
                    && string.Equals(ArtUrl, other.ArtUrl, StringComparison.Ordinal)
                    && string.Equals(ArtHash, other.ArtHash, StringComparison.OrdinalIgnoreCase)
                    && OverridePathListsEqual(OverridePathList, other.OverridePathList);
            }

            public override bool Equals(object obj) => Equals(obj as CloudWatchMetadata);

            /// <summary>
            /// Only the override list's count goes into the hash, not its contents, so lists that
            /// Equals treats as equal (same length, paths differing only in case) always hash the
            /// same.
            /// </summary>
            public override int GetHashCode() => HashCode.Combine(DisplayName, DefaultProfileId, ArtUrl, StringComparer.OrdinalIgnoreCase.GetHashCode(ArtHash), OverridePathList.Count);

            private static bool OverridePathListsEqual(IReadOnlyList<string> left, IReadOnlyList<string> right)
            {
                // Order matters: ["a","b"] and ["b","a"] are unequal even with the same contents.
                if (left.Count != right.Count)
                {
                    return false;
                }
                for (int i = 0; i < left.Count; i++)
                {
                    if (!string.Equals(left[i], right[i], StringComparison.OrdinalIgnoreCase))
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        // Outcome of diffing two plans. `MetadataChangedPaths` covers the case
        // where a preset's metadata changed but its executable key stayed the
        // same; such keys are reported without being dropped.
        internal readonly record struct CloudPlanDiff(
            IReadOnlyList<string> AddedPaths,
            IReadOnlyList<string> RemovedPaths,
            IReadOnlyList<string> MetadataChangedPaths,
            IReadOnlyDictionary<string, CloudWatchMetadata> NextPlan);

        // Transform the cloud presets into the plan. We normalise each key to
        // its absolute full path once up front so every later lookup hits the
        // same canonical form. A key that is not absolute or fails to resolve
        // is logged and dropped.
        public static IReadOnlyDictionary<string, CloudWatchMetadata> BuildPlan(IReadOnlyList<CloudGamePreset> presets)
        {
            // The case-insensitive comparer makes "C:\Game\a.exe" and "c:\game\A.exe" one key, and
            // ComputeDiff lookups on this plan use the same rule.
            Dictionary<string, CloudWatchMetadata> plan = new Dictionary<string, CloudWatchMetadata>(StringComparer.OrdinalIgnoreCase);
            // Callers always get a dictionary, never null, even when there are no presets.
            if (presets == null || presets.Count == 0)
            {
                return plan;
            }

            foreach (CloudGamePreset preset in presets)
            {
                if (preset == null)
                {
                    continue;
                }
                IReadOnlyList<CloudPresetMatchEntry> profileMatchEntryList = preset.MatchRule?.WindowsProfileMatchEntries ?? Array.Empty<CloudPresetMatchEntry>();
                // A preset with no windows profile match entries contributes nothing.
                if (profileMatchEntryList.Count == 0)
                {
                    continue;
                }

                // Art is read once per preset and shared by every path entry of that preset.
                string artUrl = preset.Art?.Url ?? string.Empty;
                string artHash = preset.Art?.Hash ?? string.Empty;
                foreach (CloudPresetMatchEntry entry in profileMatchEntryList)
                {
                    if (entry == null || string.IsNullOrWhiteSpace(entry.Key))
                    {
                        continue;
                    }
                    string resolvedKey = entry.Key;
                    // Relative keys are rejected before GetFullPath, because GetFullPath would
                    // otherwise resolve them against the process's current directory.
                    if (!Path.IsPathFullyQualified(resolvedKey))
                    {
                        QEDebug.Log.Warning($"[GameDetection] CloudConfig[Custom]: ignoring non-absolute cloud path '{resolvedKey}'.");
                        continue;
                    }
                    try
                    {
                        // Normalises forms such as "C:\Games\..\Games\x.exe" to "C:\Games\x.exe",
                        // so the same file written two ways gives one key.
                        resolvedKey = Path.GetFullPath(resolvedKey);
                    }
                    catch (Exception exc)
                    {
                        QEDebug.Log.Warning($"[GameDetection] CloudConfig[Custom]: Path.GetFullPath failed for '{entry.Key}'. error={exc.Message}");
                        continue;
                    }
                    // When several entries resolve to the same path, the first one in preset order
                    // wins and later ones are skipped without a log entry.
                    if (plan.ContainsKey(resolvedKey))
                    {
                        continue;
                    }
                    // A null ValueList becomes an empty list in the constructor, so a null list
                    // and an empty one give equal metadata.
                    CloudWatchMetadata meta = new CloudWatchMetadata(
                        displayName: preset.DisplayName,
                        defaultProfileId: preset.DefaultProfileId,
                        artUrl: artUrl,
                        artHash: artHash,
                        overridePathList: entry.ValueList);
                    plan.Add(resolvedKey, meta);
                }
            }

            return plan;
        }

        public static CloudPlanDiff ComputeDiff(IReadOnlyDictionary<string, CloudWatchMetadata> previous, IReadOnlyDictionary<string, CloudWatchMetadata> next)
        {
            // A null previous plan counts as empty, so every key in next is reported as added.
            previous ??= new Dictionary<string, CloudWatchMetadata>(StringComparer.OrdinalIgnoreCase);
            List<string> added = new List<string>();
            List<string> removed = new List<string>();
            List<string> metadataChanged = new List<string>();

            foreach (KeyValuePair<string, CloudWatchMetadata> kv in next)
            {
                // The lookup uses previous's own comparer, which is case-insensitive when previous
                // came from BuildPlan.
                if (!previous.TryGetValue(kv.Key, out CloudWatchMetadata prior))
                {
                    added.Add(kv.Key);
                    continue;
                }
                // A key present in both plans with unequal metadata is reported as changed but is
                // not added to the removed or added lists.
                if (!kv.Value.Equals(prior))
                {
                    metadataChanged.Add(kv.Key);
                }
            }

            // Only keys that no longer appear in next are reported as removed; their metadata is
            // not compared.
            foreach (string path in previous.Keys)
            {
                if (!next.ContainsKey(path))
                {
                    removed.Add(path);
                }
            }

            // The next plan is returned as is, so the caller can store it and pass it as
            // "previous" to the next diff.
            return new CloudPlanDiff(added, removed, metadataChanged, next);
        }
    }
}
