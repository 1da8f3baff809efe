using System.Threading;
using System.Threading.Tasks;
using QECommon;

namespace QEService.Feature;

/// <summary>CloudConfig envelope 和 presets body 的默认 HTTP 抓取实现。</summary>
internal sealed class GameDetectionCloudConfigFetcher : IGameDetectionCloudConfigFetcher {
    public Task<string> FetchAsync(string url, CancellationToken token) {
        return UtilDownload.GetUrlInfo(url, token);
    }
}
