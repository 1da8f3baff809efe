/*
 * Copies a local art file into a per-platform cache folder under a name built from its SHA-256
 * hash, and returns the cached path with that hash. Blank input, a missing source, an empty hash
 * or any exception yields the empty info instead.
 */
using System;
using System.IO;
using QEDebug;

namespace QECommon.Feature
{
    readonly record struct GameDetectionLocalArtInfo(string Path, string Hash)
    {
        /// <summary>
        /// Both fields are empty strings. This value is returned for every rejected input and for
        /// any caught exception.
        /// </summary>
        public static GameDetectionLocalArtInfo Empty
        {
            get { return new GameDetectionLocalArtInfo(string.Empty, string.Empty); }
        }
    }

    static class GameDetectionLocalArtCache
    {
        private const string DEFAULT_EXTENSION = ".png";

        public static GameDetectionLocalArtInfo EnsureCached(string sourceArtPath, string platformFolderName, string logContext)
        {
            if (string.IsNullOrWhiteSpace(sourceArtPath) || string.IsNullOrWhiteSpace(platformFolderName))
            {
                return GameDetectionLocalArtInfo.Empty;
            }

            try
            {
                string fullSourcePath = Path.GetFullPath(sourceArtPath);
                if (!File.Exists(fullSourcePath))
                {
                    return GameDetectionLocalArtInfo.Empty;
                }

                string cacheFolder = Path.Combine(UtilPath.GetGameDetectionGameCacheFolder(), platformFolderName);
                if (!Directory.Exists(cacheFolder))
                {
                    Directory.CreateDirectory(cacheFolder);
                }

                string fileHash = UtilEncrypt.ComputeSHA256(fullSourcePath);
                if (string.IsNullOrWhiteSpace(fileHash))
                {
                    return GameDetectionLocalArtInfo.Empty;
                }

                // A source that the path filter places inside the cache folder is returned where
                // it is, with its hash, and not copied again.
                if (GameDetectionPathFilter.IsSameOrChildPath(cacheFolder, fullSourcePath))
                {
                    return new GameDetectionLocalArtInfo(fullSourcePath, fileHash);
                }

                string extension = Path.GetExtension(fullSourcePath);
                if (string.IsNullOrWhiteSpace(extension))
                {
                    extension = DEFAULT_EXTENSION;
                }

                // For example, source "C:\art\box.jpg" becomes "<cache>\<platform>\<hash>.jpg".
                // Identical content from any source maps to the same name, so an existing copy is
                // reused.
                string cachedPath = Path.Combine(cacheFolder, fileHash + extension);
                if (!File.Exists(cachedPath))
                {
                    File.Copy(fullSourcePath, cachedPath, false);
                }

                return new GameDetectionLocalArtInfo(cachedPath, fileHash);
            }
            catch (Exception e)
            {
                // The log shows sourceArtPath as given, not the resolved full path.
                Log.Warning($"[GameDetection] Failed to cache local art for {logContext} from '{sourceArtPath}'. {e.Message}");
                return GameDetectionLocalArtInfo.Empty;
            }
        }
    }
}
