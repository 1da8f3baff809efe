/*
 * Streams an HTTP GET body into a caller's stream or a new file and reports the outcome as a
 * DownloadState instead of throwing on common failures. DownloadFileAsync opens the file, hands it
 * to DownloadAsync, and deletes it unless the result is success. Every call shares one HttpClient
 * with its own timeout turned off, so each download's time limit comes from its own token source.
 */
using System.Net.Http;

namespace QECommon
{
    /// <summary>
    /// Downloads over HTTP into a file or a stream, with a time limit and cancellation.
    /// </summary>
    public static class UtilDownload
    {
        /// <summary>
        /// TIMEOUT and CANCEL come only from a caught OperationCanceledException.
        /// </summary>
        public enum DownloadState
        {
            DOWNLOAD_SUCCEED,
            DOWNLOAD_FAILED,
            DOWNLOAD_TIMEOUT,
            DOWNLOAD_CANCEL,
        }

        /// <summary>
        /// Each read takes up to this many bytes, so a 200,000-byte body needs at least three reads
        /// through one fixed buffer.
        /// </summary>
        private const int BUFFER_SIZE = 81920;

        private static readonly HttpClient s_HttpClient = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };

        /// <summary>
        /// Returns the whole body as text. It has no time limit of its own, and a non-success
        /// status or a cancelled token reaches the caller as an exception.
        /// </summary>
        public static async Task<string> GetUrlInfo(string url, CancellationToken token)
        {
            return await s_HttpClient.GetStringAsync(url, token);
        }

        public static async Task<DownloadState> DownloadAsync(string url, Stream destination, Action<long>? pOnBytesDownloaded,
            int timeoutMilliseconds, CancellationToken token, string? userAgent = null)
        {
            // The timer starts here, so one budget covers both headers and body. -1 means no limit
            // and 0 cancels at once.
            using var timeout = new CancellationTokenSource(timeoutMilliseconds);
            using var linked = CancellationTokenSource.CreateLinkedTokenSource(token, timeout.Token);
            try
            {
                using var request = new HttpRequestMessage(HttpMethod.Get, url);
                if (!string.IsNullOrEmpty(userAgent))
                {
                    request.Headers.UserAgent.ParseAdd(userAgent);
                }
                // ResponseHeadersRead returns once the headers arrive, so the body streams through
                // the buffer instead of being loaded whole.
                using var response = await s_HttpClient.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, linked.Token);
                // A bad status returns before anything is written to destination.
                if (!response.IsSuccessStatusCode)
                {
                    QEDebug.Log.Warning($"Download failed, url={url}, status={(int)response.StatusCode}");
                    return DownloadState.DOWNLOAD_FAILED;
                }

                await using var source = await response.Content.ReadAsStreamAsync(linked.Token);
                byte[] buffer = new byte[BUFFER_SIZE];
                int bytesRead;
                while ((bytesRead = await source.ReadAsync(buffer, linked.Token)) > 0)
                {
                    await destination.WriteAsync(buffer.AsMemory(0, bytesRead), linked.Token);
                    // The callback receives the size of this chunk, not a running total.
                    pOnBytesDownloaded?.Invoke(bytesRead);
                }
                return DownloadState.DOWNLOAD_SUCCEED;
            }
            catch (OperationCanceledException)
            {
                // If the caller's token is set, the result is CANCEL, even when the timer also
                // fired. Otherwise the cause was the timeout. Bytes already written stay in
                // destination.
                return token.IsCancellationRequested ? DownloadState.DOWNLOAD_CANCEL : DownloadState.DOWNLOAD_TIMEOUT;
            }
            catch (Exception e) when (e is HttpRequestException or IOException)
            {
                QEDebug.Log.Warning($"Download failed, url={url}, {e.Message}");
                return DownloadState.DOWNLOAD_FAILED;
            }
        }

        public static async Task<DownloadState> DownloadFileAsync(string url, string filePath, Action<long>? pOnBytesDownloaded,
            int timeoutMilliseconds, CancellationToken token)
        {
            DownloadState state;
            // The using block closes the file before the delete below. FileMode.Create truncates a
            // file that already exists.
            await using (var file = new FileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.None))
            {
                state = await DownloadAsync(url, file, pOnBytesDownloaded, timeoutMilliseconds, token);
            }
            // Any result other than success removes the partial file.
            if (state != DownloadState.DOWNLOAD_SUCCEED)
            {
                File.Delete(filePath);
            }
            return state;
        }

        /// <summary>
        /// Forwards unchanged, so it behaves exactly like DownloadFileAsync.
        /// </summary>
        public static Task<DownloadState> DownloadFileAsyncReportDownloadBytes(string url, string filePath, Action<long>? pOnBytesDownloaded,
            int timeoutMilliseconds, CancellationToken token)
        {
            return DownloadFileAsync(url, filePath, pOnBytesDownloaded, timeoutMilliseconds, token);
        }
    }
}
