/*
 * Keeps a game's art as a PNG made from its executable's icon. The cache file name is a SHA-256 of
 * the lower-cased executable path, under the given platform folder. The icon is extracted only
 * when that file does not exist yet. Callers get the PNG path with a hash, or Empty when there is
 * no file, no icon or any failure.
 */
#nullable enable

using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text;
using QECommon;

namespace QuantumOSC.Features;

internal readonly record struct ExecutableIconArtInfo(string Path, string Hash)
{
    public static ExecutableIconArtInfo Empty => new(string.Empty, string.Empty);
}

/// <summary>
/// A game's art taken from the icon of its executable, kept as a PNG in the platform's folder of the game art cache.
/// </summary>
internal static class ExecutableIconArt
{
    public static string BuildArtCachePath(string executablePath, string platformFolderName)
    {
        // Lower-casing first makes paths that differ only in letter case share one cache file.
        string key = UtilEncrypt.ComputeSHA256(Encoding.UTF8.GetBytes(executablePath.ToLowerInvariant()));
        return Path.Combine(UtilPath.GetGameDetectionGameCacheFolder(), platformFolderName, key + ".png");
    }

    public static ExecutableIconArtInfo TryCreateArtInfo(string executablePath, string platformFolderName, string logContext)
    {
        if (string.IsNullOrWhiteSpace(executablePath) || !File.Exists(executablePath))
        {
            return ExecutableIconArtInfo.Empty;
        }

        string artPath = BuildArtCachePath(executablePath, platformFolderName);
        try
        {
            // An existing PNG is reused as it is, and the icon is not extracted again.
            if (!File.Exists(artPath))
            {
                using Icon? icon = Icon.ExtractAssociatedIcon(executablePath);
                if (icon == null)
                {
                    return ExecutableIconArtInfo.Empty;
                }
                // The platform folder may not exist yet, and Save would fail without it.
                Directory.CreateDirectory(Path.GetDirectoryName(artPath)!);
                using Bitmap bitmap = icon.ToBitmap();
                bitmap.Save(artPath, ImageFormat.Png);
            }
            return new ExecutableIconArtInfo(artPath, UtilEncrypt.ComputeSHA256(artPath));
        }
        catch (Exception ex)
        {
            // Any failure is logged and returns Empty, the same result the caller gets when there
            // is no icon.
            QEDebug.Log.Warning($"[GameDetection] {logContext}: no icon art for '{executablePath}'. {ex.Message}");
            return ExecutableIconArtInfo.Empty;
        }
    }
}
