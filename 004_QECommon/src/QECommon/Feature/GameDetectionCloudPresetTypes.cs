using System.Collections.Generic;

namespace QECommon.Feature
{
    /// <summary>
    /// One cloud preset descriptor: display name, default profile id,
    /// art location and hash, and the entries used for matching.
    /// </summary>
    internal sealed record GameDetectionCloudPresetDescriptor(
        string DisplayName,
        string DefaultProfileId,
        string ArtUrl,
        string ArtHash,
        IReadOnlyList<GameDetectionCloudPresetEntry> ProfileMatchEntries);

    /// <summary>
    /// `{Key, ValueList}` pair of a preset entry. This type is just a
    /// thin holder.
    /// </summary>
    internal sealed record GameDetectionCloudPresetEntry(
        string Key,
        IReadOnlyList<string> ValueList);

    /// <summary>
    /// Successful match outcome: the descriptor, the entry that matched
    /// and the resolved anchor.
    /// </summary>
    internal readonly record struct GameDetectionCloudPresetMatch(
        GameDetectionCloudPresetDescriptor Descriptor,
        GameDetectionCloudPresetEntry MatchedEntry,
        string ResolvedAnchor);
}
