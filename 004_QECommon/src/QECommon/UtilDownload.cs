using System;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace QECommon
{
    /// <summary>
    /// Downloads over HTTP: a page's text, or a file written to a path.
    /// </summary>
    public static class UtilDownload
    {
        public enum DownloadState
        {
            DOWNLOAD_SUCCEED,
            DOWNLOAD_FAILED,
            DOWNLOAD_TIMEOUT,
            DOWNLOAD_CANCEL,
        }

        private const int BUFFER_SIZE = 81920;
        private static readonly HttpClient s_HttpClient = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };

        /// <summary>
        /// The text that the url answers, or an empty string when it can't be had.
        /// </summary>
        public static async Task<string> GetUrlInfo(string url, CancellationToken token)
        {
            try
            {
                return await s_HttpClient.GetStringAsync(url, token);
            }
            catch (Exception ex) when (ex is HttpRequestException || ex is InvalidOperationException || ex is UriFormatException)
            {
                QEDebug.Log.Warning($"UtilDownload: get {url} failed. {ex.Message}");
                return string.Empty;
            }
        }

        /// <param name="pOnProgress">percent downloaded, when the size is known</param>
        public static Task<DownloadState> DownloadFileAsync(string url, string filePath, Action<int> pOnProgress, int timeoutMs, CancellationToken token)
        {
            return DownloadAsync(url, filePath, (done, total) =>
            {
                if (total > 0)
                {
                    pOnProgress?.Invoke((int)(done * 100 / total));
                }
            }, timeoutMs, token);
        }

        /// <param name="pOnBytesDownloaded">the bytes of each piece read</param>
        public static Task<DownloadState> DownloadFileAsyncReportDownloadBytes(string url, string filePath, Action<long> pOnBytesDownloaded, int timeoutMs, CancellationToken token)
        {
            long reported = 0;
            return DownloadAsync(url, filePath, (done, total) =>
            {
                pOnBytesDownloaded?.Invoke(done - reported);
                reported = done;
            }, timeoutMs, token);
        }

        private static async Task<DownloadState> DownloadAsync(string url, string filePath, Action<long, long> onRead, int timeoutMs, CancellationToken token)
        {
            using var timeout = new CancellationTokenSource(timeoutMs);
            using var linked = CancellationTokenSource.CreateLinkedTokenSource(token, timeout.Token);
            try
            {
                using HttpResponseMessage response = await s_HttpClient.GetAsync(url, HttpCompletionOption.ResponseHeadersRead, linked.Token);
                if (!response.IsSuccessStatusCode)
                {
                    QEDebug.Log.Warning($"UtilDownload: {url} answered {(int)response.StatusCode}.");
                    return DownloadState.DOWNLOAD_FAILED;
                }

                long total = response.Content.Headers.ContentLength ?? -1;
                await using Stream source = await response.Content.ReadAsStreamAsync(linked.Token);
                await using FileStream target = new FileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.None);
                byte[] buffer = new byte[BUFFER_SIZE];
                long done = 0;
                int read;
                while ((read = await source.ReadAsync(buffer, linked.Token)) > 0)
                {
                    await target.WriteAsync(buffer.AsMemory(0, read), linked.Token);
                    done += read;
                    onRead(done, total);
                }
                return DownloadState.DOWNLOAD_SUCCEED;
            }
            catch (OperationCanceledException)
            {
                return token.IsCancellationRequested ? DownloadState.DOWNLOAD_CANCEL : DownloadState.DOWNLOAD_TIMEOUT;
            }
            catch (Exception ex) when (ex is HttpRequestException || ex is IOException || ex is UnauthorizedAccessException || ex is InvalidOperationException)
            {
                QEDebug.Log.Warning($"UtilDownload: download {url} failed. {ex.Message}");
                return DownloadState.DOWNLOAD_FAILED;
            }
        }
    }
}
