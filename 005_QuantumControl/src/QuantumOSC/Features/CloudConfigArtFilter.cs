/*
 * Decides, from a cloud-supplied art flag, whether a game entry keeps its art. Apply classifies
 * the art path by location and extension: the Cloud folder under the game cache, an .ico file,
 * another file in the game cache, or anything else. IsAllowed then checks that source against the
 * flag. When the source is not allowed, Apply either deletes the cached file or blanks the path
 * and hash.
 */
#nullable enable

using System;
using System.IO;
using QECommon;
using QECommon.Feature;

namespace QuantumOSC.Features;

internal static class CloudConfigArtFilter
{
    internal static GAME_INFO Apply(CloudArtFlag artFlag, GAME_INFO gameInfo)
    {
        // Entries without art pass through untouched, so classification never sees an empty path.
        if (string.IsNullOrWhiteSpace(gameInfo.ArtPath))
        {
            return gameInfo;
        }

        var source = ClassifyArtSource(gameInfo.ArtPath);
        if (IsAllowed(artFlag, source))
        {
            return gameInfo;
        }

        // Disallowed cloud art is deleted through the cloud art cache, and the entry is returned
        // as given.
        if (source == ArtSource.CloudConfigUrl)
        {
            GameDetectionCloudArtCache.DeleteCachedArt(gameInfo.ArtPath);
            return gameInfo;
        }

        // A disallowed process icon or cache file is deleted only when it lies in the game cache
        // folder and exists; otherwise control falls through to blanking.
        if ((source == ArtSource.ProcessIcon || source == ArtSource.PlatformCacheArt) &&
            TryDeleteManagedCacheFile(gameInfo.ArtPath))
        {
            return gameInfo;
        }

        // Reached for disallowed external art and for local files that could not be deleted. Path
        // and hash are blanked together, so neither is left pointing at art the flag rejects.
        var filtered = gameInfo;
        filtered.ArtPath = string.Empty;
        filtered.ArtHash = string.Empty;
        return filtered;
    }

    private static bool IsAllowed(CloudArtFlag artFlag, ArtSource artSource)
    {
        switch (artFlag)
        {
            case CloudArtFlag.Disable:
                return false;
            case CloudArtFlag.All:
                return true;
            case CloudArtFlag.ProcessIconOnly:
                return artSource == ArtSource.ProcessIcon;
            case CloudArtFlag.CloudConfigUrlOnly:
                return artSource == ArtSource.CloudConfigUrl;
            case CloudArtFlag.ProcessIconOrCloudConfigUrl:
                return artSource == ArtSource.ProcessIcon ||
                       artSource == ArtSource.CloudConfigUrl;
            case CloudArtFlag.PlatformCacheOrCloudConfigUrl:
                return artSource == ArtSource.PlatformCacheArt ||
                       artSource == ArtSource.CloudConfigUrl;
            case CloudArtFlag.PlatformRemoteOrCloudConfigUrl:
                return artSource == ArtSource.PlatformCacheArt ||
                       artSource == ArtSource.PlatformExternalArt ||
                       artSource == ArtSource.CloudConfigUrl;
            // Any flag value outside the listed cases allows every source.
            default:
                return true;
        }
    }

    /// <summary>
    /// Order matters. The Cloud folder sits inside the game cache folder, so testing the cache
    /// folder first would class cloud art as cache art. With cache C: C/Cloud/a.png gives
    /// CloudConfigUrl, C/b.ico gives ProcessIcon, C/c.png gives PlatformCacheArt, and a file
    /// elsewhere gives PlatformExternalArt.
    /// </summary>
    private static ArtSource ClassifyArtSource(string artPath)
    {
        if (string.IsNullOrWhiteSpace(artPath))
        {
            return ArtSource.None;
        }
        if (IsCloudConfigArtPath(artPath))
        {
            return ArtSource.CloudConfigUrl;
        }
        if (string.Equals(Path.GetExtension(artPath), ".ico", StringComparison.OrdinalIgnoreCase))
        {
            return ArtSource.ProcessIcon;
        }
        if (IsManagedGameCachePath(artPath))
        {
            return ArtSource.PlatformCacheArt;
        }
        return ArtSource.PlatformExternalArt;
    }

    private static bool IsCloudConfigArtPath(string artPath)
    {
        // Both sides go through GetFullPath, so relative segments and mixed separators are
        // normalized before the parent-folder comparison.
        var cloudDirectory = Path.GetFullPath(Path.Combine(UtilPath.GetGameDetectionGameCacheFolder(), "Cloud"));
        var candidate = Path.GetFullPath(artPath);
        return GameDetectionPathFilter.IsSameOrChildPath(cloudDirectory, candidate);
    }

    private static bool IsManagedGameCachePath(string artPath)
    {
        var gameDirectory = Path.GetFullPath(UtilPath.GetGameDetectionGameCacheFolder());
        var candidate = Path.GetFullPath(artPath);
        return GameDetectionPathFilter.IsSameOrChildPath(gameDirectory, candidate);
    }

    private static bool TryDeleteManagedCacheFile(string artPath)
    {
        try
        {
            // Deletion is limited to existing files under the game cache folder. Any exception,
            // from path normalization or File.Delete, yields false, and Apply then blanks the
            // entry instead.
            if (!IsManagedGameCachePath(artPath) || !File.Exists(artPath))
            {
                return false;
            }
            File.Delete(artPath);
            return true;
        }
        catch
        {
            return false;
        }
    }

    private enum ArtSource
    {
        None,
        CloudConfigUrl,
        ProcessIcon,
        PlatformCacheArt,
        PlatformExternalArt,
    }
}
