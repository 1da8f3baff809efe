/*
 * Keeps local copies of cloud-hosted game art, named by their expected hash, in a "Cloud"
 * subfolder of the game detection cache folder. A cache path is the expected hash plus the URL's
 * extension, so a lookup counts as a hit only when that file exists and its SHA-256 matches the
 * hash. EnsureCached first tries that hit path; on a miss it downloads to a ".download" temp file
 * next to the target, checks the hash and then moves the file into place. EnsureCachedAsync runs
 * the same steps on a thread-pool task and hands only verified paths to its callback.
 * DeleteCachedArt removes a file only when it lies inside the cloud folder.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace QECommon.Feature
{
    internal static class GameDetectionCloudArtCache
    {
        private const string CLOUD_FOLDER_NAME = "Cloud";
        private const string DEFAULT_EXTENSION = ".png";
        /// <summary>
        /// Passed to UtilDownload as the timeout, so a single download attempt gets 15 seconds.
        /// </summary>
        private const int DOWNLOAD_TIMEOUT_MS = 15000;

        public static void DeleteCachedArt(string artPath)
        {
            if (string.IsNullOrWhiteSpace(artPath))
            {
                return;
            }

            try
            {
                // Both paths are made full so that relative segments such as ".." are resolved
                // before the containment check compares them.
                string cloudFolder = Path.GetFullPath(
                    Path.Combine(UtilPath.GetGameDetectionGameCacheFolder(),
                        CLOUD_FOLDER_NAME));
                string full = Path.GetFullPath(artPath);
                // Only allow deletion inside the cloud cache folder.
                if (!GameDetectionPathFilter.IsSameOrChildPath(cloudFolder, full))
                {
                    return;
                }

                TryDeleteQuietly(full);
            }
            catch (Exception ex)
            {
                QEDebug.Log.Warning(
                    "[GameDetection] Failed to delete cloud art cache '" + artPath + "'. " + ex.Message);
            }
        }

        /// <summary>
        /// Creates the cloud folder as a side effect and returns empty when the hash is blank or
        /// the folder cannot be prepared. For example, hash "ab12" and URL ".../cover.jpg?x=1" give
        /// "&lt;cache&gt;/Cloud/ab12.jpg".
        /// </summary>
        public static string BuildCachePath(string expectedHash, string url)
        {
            if (string.IsNullOrWhiteSpace(expectedHash))
            {
                return string.Empty;
            }

            string cloudFolder;
            try
            {
                cloudFolder = Path.Combine(UtilPath.GetGameDetectionGameCacheFolder(), CLOUD_FOLDER_NAME);
                if (!Directory.Exists(cloudFolder))
                {
                    Directory.CreateDirectory(cloudFolder);
                }
            }
            catch (Exception ex)
            {
                QEDebug.Log.Warning("[GameDetection] Failed to prepare cloud art cache folder. " + ex.Message);
                return string.Empty;
            }

            string extension = GetExtensionOrDefault(url);
            return Path.Combine(cloudFolder, expectedHash + extension);
        }

        public static bool TryGetCachedPath(string expectedHash, string url, out string localPath)
        {
            // An empty result here means a blank hash or a folder failure, and both are reported
            // as a miss.
            localPath = BuildCachePath(expectedHash, url);
            if (string.IsNullOrEmpty(localPath) || !File.Exists(localPath))
            {
                localPath = string.Empty;
                return false;
            }

            // A file whose contents do not match is reported as a miss but left on disk;
            // EnsureCached later deletes it before moving a verified download into its place.
            if (!HashMatchesFile(localPath, expectedHash))
            {
                localPath = string.Empty;
                return false;
            }

            return true;
        }

        // Blocking download + SHA-256 verify + rename into place. On success
        // returns the local path. On hash mismatch deletes the temp file
        // and returns null.
        public static string EnsureCached(string url, string expectedHash, CancellationToken ct)
        {
            if (string.IsNullOrWhiteSpace(expectedHash) || string.IsNullOrWhiteSpace(url))
            {
                return null;
            }

            // Hit path: file already on disk and its hash matches.
            if (TryGetCachedPath(expectedHash, url, out string cached))
            {
                return cached;
            }

            string targetPath = BuildCachePath(expectedHash, url);
            if (string.IsNullOrEmpty(targetPath))
            {
                return null;
            }

            // Cancellation is checked before any file is touched, so a cancelled call leaves the
            // cache unchanged.
            ct.ThrowIfCancellationRequested();

            // Downloading to a temp name keeps partial files off the target path. A leftover temp
            // file from an earlier attempt is removed first.
            string tempPath = targetPath + ".download";
            UtilDownload.DownloadState state;
            try
            {
                if (File.Exists(tempPath))
                {
                    File.Delete(tempPath);
                }

                state = UtilDownload.DownloadFileAsync(url, tempPath, null,
                        DOWNLOAD_TIMEOUT_MS, ct)
                    .GetAwaiter()
                    .GetResult();
                // A cancel state becomes an exception only when this token was actually cancelled.
                // Any other cancel state falls through and is logged as an ordinary failure that
                // returns null.
                if (state == UtilDownload.DownloadState.DOWNLOAD_CANCEL && ct.IsCancellationRequested)
                {
                    throw new OperationCanceledException(ct);
                }

                if (state != UtilDownload.DownloadState.DOWNLOAD_SUCCEED)
                {
                    QEDebug.Log.Warning(
                        $"[GameDetection] Failed to download cloud art {url}. state={state}");
                    return null;
                }
            }
            catch (Exception ex) when (!(ex is OperationCanceledException && ct.IsCancellationRequested))
            {
                // The filter above lets a real cancellation of ct reach the caller. Every other
                // exception is logged and turned into a null result.
                QEDebug.Log.Warning(
                    "[GameDetection] Failed to download cloud art " + url + ". " + ex.Message);
                return null;
            }

            if (!File.Exists(tempPath))
            {
                return null;
            }

            // The hash is checked on the temp file, so a corrupted or substituted download never
            // reaches the target path.
            string actualHash = UtilEncrypt.ComputeSHA256(tempPath);
            if (!string.Equals(actualHash, expectedHash, StringComparison.OrdinalIgnoreCase))
            {
                QEDebug.Log.Warning(
                    $"[GameDetection] Cloud art hash mismatch for {url}. expected={expectedHash}, actual={actualHash}");
                TryDeleteQuietly(tempPath);
                return null;
            }

            try
            {
                // File.Move with two arguments throws if the destination exists, so a stale or
                // mismatched target is deleted first.
                if (File.Exists(targetPath))
                {
                    File.Delete(targetPath);
                }

                File.Move(tempPath, targetPath);
            }
            catch (Exception ex)
            {
                QEDebug.Log.Warning(
                    "[GameDetection] Failed to persist cloud art to " + targetPath + ". " + ex.Message);
                TryDeleteQuietly(tempPath);
                return null;
            }

            return targetPath;
        }

        // Fire-and-forget variant. On a cache miss the download runs in
        // the background and onReady is only invoked when the file
        // actually lands on disk and the hash checks out.
        public static Task EnsureCachedAsync(string url, string expectedHash,
            Action<string> onReady, CancellationToken ct = default)
        {
            // Without a callback there is nothing to report, so no download is started.
            if (onReady == null
                || string.IsNullOrWhiteSpace(url)
                || string.IsNullOrWhiteSpace(expectedHash))
            {
                return Task.CompletedTask;
            }

            // Passing ct to Task.Run cancels the task without running it if the token is already
            // cancelled. Cancellation raised inside the task is swallowed by the empty catch
            // below.
            return Task.Run(() =>
            {
                try
                {
                    // onReady runs on a thread-pool thread. If it throws, the exception is caught
                    // and logged below as a download failure.
                    string path = EnsureCached(url, expectedHash, ct);
                    if (!string.IsNullOrEmpty(path))
                    {
                        onReady(path);
                    }
                }
                catch (OperationCanceledException)
                {
                }
                catch (Exception ex)
                {
                    QEDebug.Log.Warning(
                        "[GameDetection] Async cloud art download for " + url + " failed. " + ex.Message);
                }
            }, ct);
        }

        private static bool HashMatchesFile(string filePath, string expectedHash)
        {
            try
            {
                string hash = UtilEncrypt.ComputeSHA256(filePath);
                // An empty hash from ComputeSHA256 counts as a mismatch, and any exception while
                // reading the file returns false.
                return !string.IsNullOrEmpty(hash)
                       && string.Equals(hash, expectedHash, StringComparison.OrdinalIgnoreCase);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Errors are ignored on purpose, because this runs on cleanup paths that have already
        /// logged or chosen their result.
        /// </summary>
        private static void TryDeleteQuietly(string filePath)
        {
            try
            {
                if (!string.IsNullOrEmpty(filePath) && File.Exists(filePath))
                {
                    File.Delete(filePath);
                }
            }
            catch
            {
            }
        }

        private static string GetExtensionOrDefault(string url)
        {
            if (string.IsNullOrWhiteSpace(url))
            {
                return DEFAULT_EXTENSION;
            }

            try
            {
                // Strip query string and fragment before taking the extension.
                string path = url;
                int qIndex = path.IndexOf('?');
                if (qIndex >= 0)
                {
                    path = path.Substring(0, qIndex);
                }

                int fIndex = path.IndexOf('#');
                if (fIndex >= 0)
                {
                    path = path.Substring(0, fIndex);
                }

                string ext = Path.GetExtension(path);
                return string.IsNullOrWhiteSpace(ext) ? DEFAULT_EXTENSION : ext;
            }
            catch (Exception ex)
            {
                QEDebug.Log.Warning(
                    "[GameDetection] GetExtensionOrDefault failed. url='" + url + "', error=" + ex.Message);
                return DEFAULT_EXTENSION;
            }
        }
    }
}
