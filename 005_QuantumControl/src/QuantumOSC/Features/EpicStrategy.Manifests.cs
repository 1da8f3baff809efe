/*
 * Defines the value types read from Epic item manifests and the artwork derived from them, and
 * wraps the shared executable-icon helpers under the Epic platform name. TryCreateArtInfo maps a
 * result with no path to EpicArtInfo.Empty. TryCreateArtInfoSafely turns any exception from the
 * art delegate into that same empty value, so a failing icon never stops a manifest from becoming
 * a game entry.
 */
#define QE_DEBUG_L1

using System.Runtime.Versioning;
using QECommon;
using QECommon.Feature;

namespace QuantumOSC.Features;


using System.Diagnostics.CodeAnalysis;
using System.Text.Json;

[SupportedOSPlatform("windows")]
public sealed partial class EpicStrategy
{
    internal readonly record struct EpicItemManifest(string DisplayName, string AppName, string InstallLocation, string LaunchExecutable, bool IsGame)
    {
        public string DisplayName { get; init; } = DisplayName;
        public string AppName { get; init; } = AppName;
        public string InstallLocation { get; init; } = InstallLocation;
        public string LaunchExecutable { get; init; } = LaunchExecutable;
        public bool IsGame { get; init; } = IsGame;
    }

    internal readonly record struct EpicArtInfo(string Path, string Hash)
    {
        public string Path { get; init; } = Path;
        public string Hash { get; init; } = Hash;

        /// <summary>
        /// Blank path and hash; TryCreateGameInfo maps a blank path to GameArtType.NONE.
        /// </summary>
        public static EpicArtInfo Empty => new(string.Empty, string.Empty);
    }

    internal static string BuildArtCachePath(string executablePath)
    {
        return ExecutableIconArt.BuildArtCachePath(executablePath, PLATFORM_NAME);
    }

    internal static string ComputeSHA256(byte[] content)
    {
        return UtilEncrypt.ComputeSHA256(content);
    }

    private static EpicArtInfo TryCreateArtInfo(string executablePath)
    {
        ExecutableIconArtInfo artInfo = ExecutableIconArt.TryCreateArtInfo(executablePath, PLATFORM_NAME, PLATFORM_NAME);
        return string.IsNullOrWhiteSpace(artInfo.Path)
            ? EpicArtInfo.Empty
            : new EpicArtInfo(artInfo.Path, artInfo.Hash);
    }

    [SuppressMessage("Design", "CA1031:Do not catch general exception types", Justification = "Artwork cache failures should not break manifest ingestion.")]
    private static EpicArtInfo TryCreateArtInfoSafely(string executablePath, Func<string, EpicArtInfo> tryCreateArtInfo)
    {
        try
        {
            return tryCreateArtInfo(executablePath);
        }
        catch (Exception ex)
        {
            QEDebug.Log.Warning($"[GameDetection] Failed to resolve Epic art for {executablePath}. {ex.Message}");
            return EpicArtInfo.Empty;
        }
    }
}
