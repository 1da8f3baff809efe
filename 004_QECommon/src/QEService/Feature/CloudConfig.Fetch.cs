using System;
using QECommon;

namespace QEService.Feature;

// ----------------------------------------------------------------------
//  CloudConfig HTTP fetch 相关字段。
//
//  本 partial 只声明 fetcher 句柄与注入点。
// ----------------------------------------------------------------------
internal partial class GameDetectionCloudConfigController {
    // envelope 与 presets body 的抓取实现。
    private readonly IGameDetectionCloudConfigFetcher m_Fetcher;

    // fetch 与 presets body 使用的 ambient 超时（毫秒）。测试可以压低以验证超时行为。
    private readonly int m_HttpTimeoutMs;

    // 异步 fetch / timer 回调的 post 端点。默认是直接调用；
    // 可由 BindPostToWorker 替换为 worker 线程投递。
    private Action<Action> m_PostToWorker;

    // 刷新节奏。三个值都用于运行时，但语义互斥（每个调度点只命中一个）：
    //   * 成功：远端 envelope 提供 refresh_interval，并由
    //     TryApplyEnvelope 缓存到 m_LastRefreshIntervalSec；此处没有配置常量。
    //   * 网络 / envelope 解析失败：NetworkRetryIntervalMs。
    //   * 可解析但不兼容（min_client_version 过高）：IncompatibleRetryIntervalMs。
    private readonly int m_NetworkRetryIntervalMs;
    private readonly int m_IncompatibleRetryIntervalMs;
}
