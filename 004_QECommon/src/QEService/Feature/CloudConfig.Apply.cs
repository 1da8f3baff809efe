/*
 * Validates a cloud config envelope, whether freshly fetched or persisted, and turns it into two
 * raw JSON payloads: one for the app side and one for the control side. TryApplyEnvelope checks
 * schema, client version, config_version and detect_rule. It can also verify a presets body
 * against its declared SHA-256 hash and store it, then builds both payloads while the parsed
 * document is still alive. Only after every check passes does it overwrite the version, payloads
 * and refresh interval that the fetch scheduler reads. It then persists the raw envelope and, if
 * asked and the version changed, pushes both payloads to the registered callbacks.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using QECommon;

namespace QEService.Feature;

internal partial class GameDetectionCloudConfigController {
    /// <summary>
    /// OnFetchCompleted reads this only when the apply fails: IncompatibleVersion picks the
    /// incompatible retry delay, and every other value picks the network delay.
    /// </summary>
    private enum CloudConfigApplyResult {
        // 本轮有效，且 config_version 与上一轮不同；notify 时已通知端点。
        //   控制器已持久化「当前 config」并更新了下次刷新所用的 refresh interval。
        AppliedChanged,

        // 本轮有效，且云端给出的 config_version 与上一轮一致。
        //   不会触发端点通知；调用方可以跳过下游处理。
        AppliedUnchanged,

        // 文档结构 / schema_version / detect_rule 子树缺失之类的解析层错误。
        //   所有路径都按「网络失败」策略 = 重试等待，不闪 version-gate。
        InvalidEnvelope,

        // 版本校验失败时走这条路：调用方按 IncompatibleRetryIntervalMs 重试。
        IncompatibleVersion,
    }

    // ------------------------------------------------------------------ apply

    /// <summary>
    /// 把 envelope（+ 可选 presets body）落地：落 presets 体 → 构造 raw app / control payload →
    /// 持久化 → 推送。
    /// raw app / control payload 的构造见 <see cref="BuildAppPayload"/> /
    /// <see cref="BuildControlPayload"/>，按 config_version 去重。
    /// </summary>
    private bool TryApplyEnvelope(
        string rawJson,
        string presetsResponse,
        bool presetsAlreadyPersisted,
        bool notify,
        out CloudConfigApplyResult result) {

        // Every early false return below reports InvalidEnvelope unless it reassigns result, and
        // only the min_client_version branch does.
        result = CloudConfigApplyResult.InvalidEnvelope;

        string newConfigVersion = string.Empty;
        string presetsHash = string.Empty;
        string presetsFileAbsPath = string.Empty;
        int nextRefreshIntervalSec;
        string newAppPayload;
        string newControlPayload;

        try {
            using var doc = JsonDocument.Parse(rawJson);
            var root = doc.RootElement;
            if (root.ValueKind != JsonValueKind.Object) {
                QEDebug.Log.Error("[GameDetection] CloudConfig envelope: root is not object.");
                return false;
            }

            if (!TryGetInt(root, "schema_version", out var schemaVersion) || schemaVersion != SUPPORTED_SCHEMA_VERSION) {
                QEDebug.Log.Error($"[GameDetection] CloudConfig envelope: unsupported schema_version. expected={SUPPORTED_SCHEMA_VERSION}.");
                return false;
            }

            // min_client_version 优先级高于业务字段校验：版本不兼容时直接整体失败，
            // 调用方按不兼容策略退避，不闪中间态。
            if (!TryCheckMinClientVersion(root)) {
                result = CloudConfigApplyResult.IncompatibleVersion;
                return false;
            }

            // An empty config_version is rejected; storing it would leave m_LastConfigVersion
            // empty, which the unchanged check below treats as having no previous config.
            if (!TryGetString(root, "config_version", out var rawConfigVersion) || string.IsNullOrEmpty(rawConfigVersion)) {
                QEDebug.Log.Error("[GameDetection] CloudConfig envelope: missing config_version.");
                return false;
            }
            newConfigVersion = rawConfigVersion;

            if (!TryGetObject(root, "detect_rule", out var detectRuleElement)) {
                QEDebug.Log.Error("[GameDetection] CloudConfig envelope: missing detect_rule.");
                return false;
            }

            // refresh_interval 可选：允许缺省或非法；任一不合法时回退默认值，避免怪异下发直接打破服务
            nextRefreshIntervalSec = DEFAULT_REFRESH_INTERVAL_SEC;
            // With 3600 the next refresh comes after one hour, while 0, -5, 1.5 or a string keep
            // the 86400-second default.
            if (TryGetInt(root, "refresh_interval", out var parsedRefresh) && parsedRefresh > 0) {
                nextRefreshIntervalSec = parsedRefresh;
            }

            // presets meta 是可选的：缺省表示远端本轮不携带 presets body，
            // app / control 两条 raw payload 也省略 presets 字段
            var presetsVersion = string.Empty;
            var declaredPresetsHash = string.Empty;
            if (root.TryGetProperty("game_presets", out var presetsElement) &&
                presetsElement.ValueKind == JsonValueKind.Object) {
                if (TryGetString(presetsElement, "version", out var presetsVersionValue)) {
                    presetsVersion = presetsVersionValue;
                }
                if (TryGetString(presetsElement, "hash", out var presetsHashValue)) {
                    declaredPresetsHash = presetsHashValue;
                }
            }

            // Presets are verified only when a non-blank hash is declared; a declared version
            // without a hash still reaches the control payload.
            if (!string.IsNullOrWhiteSpace(declaredPresetsHash)) {
                var declaredHash = declaredPresetsHash.Trim();
                var presetsCachePath = m_PresetsFilePathProvider();

                var effectivePresetsResponse = presetsResponse;
                // If no body was supplied but presetsAlreadyPersisted is set, as on the
                // LoadPersisted seed path, the cache file is used only if its content still hashes
                // to the declared value. Otherwise the body stays empty and the apply fails just
                // below.
                if (string.IsNullOrEmpty(effectivePresetsResponse)
                    && presetsAlreadyPersisted
                    && TryReadLocalPresetsIfHashMatches(presetsCachePath, declaredHash, out var hashedCachedHashBody))
                {
                    effectivePresetsResponse = hashedCachedHashBody;
                }

                if (string.IsNullOrEmpty(effectivePresetsResponse)) {
                    QEDebug.Log.Error("[GameDetection] CloudConfig presets: envelope advertises hash but presets body is empty.");
                    return false;
                }

                // The declared hash is trimmed and compared case-insensitively, so an uppercase or
                // space-padded declaration still matches the lowercase hex digest of the same
                // UTF-8 bytes.
                var actualHash = ComputeSha256Lowercase(effectivePresetsResponse);
                if (!string.Equals(actualHash, declaredHash, StringComparison.OrdinalIgnoreCase)) {
                    QEDebug.Log.Error(
                        $"[GameDetection] CloudConfig presets: hash mismatch. declared={declaredHash}, actual={actualHash}.");
                    return false;
                }
                // Both the hash and the JSON validity are checked before anything is written, so a
                // corrupt or non-JSON body never replaces the cached presets file.
                if (!TryParsePresetsBody(effectivePresetsResponse)) {
                    QEDebug.Log.Error("[GameDetection] CloudConfig presets: body is not valid JSON.");
                    return false;
                }
                // The write is skipped when the body came from the cache file, which already holds
                // exactly these bytes.
                if (!presetsAlreadyPersisted && !TryAtomicWriteText(presetsCachePath, effectivePresetsResponse)) {
                    QEDebug.Log.Error($"[GameDetection] CloudConfig presets: atomic write failed. path={presetsCachePath}.");
                    return false;
                }

                presetsHash = actualHash;
                presetsFileAbsPath = presetsCachePath;
            }

            // raw payload 用 Utf8JsonWriter 重组，保留远端原始结构
            //   - app   只暴露 config_version + 落盘 presets 元数据
            //   - contro 带完整 detect_rule + presets 元数据
            newAppPayload = BuildAppPayload(newConfigVersion, presetsHash, presetsFileAbsPath);
            // Both builders run inside the using scope because detectRuleElement is backed by doc
            // and becomes unusable once doc is disposed.
            newControlPayload = BuildControlPayload(newConfigVersion, detectRuleElement, presetsHash, presetsVersion, presetsFileAbsPath);
        }
        catch (JsonException e) {
            QEDebug.Log.Error("[GameDetection] CloudConfig envelope parse failed. error=" + e.Message);
            return false;
        }

        // dirty is true only when a previous version exists and equals the new one. For example,
        // LoadPersisted seeds v3 without notifying; a later fetch of v3 yields AppliedUnchanged,
        // while v4 yields AppliedChanged. The first apply always counts as changed.
        var dirty = !string.IsNullOrEmpty(m_LastConfigVersion) && m_LastConfigVersion == newConfigVersion;

        // State is replaced even when the version is unchanged, so a new refresh_interval or
        // presets path under the same config_version still reaches ScheduleNextRefresh and the
        // payload getters.
        m_LastConfigVersion = newConfigVersion;
        m_AppPayload = newAppPayload;
        m_ControlPayload = newControlPayload;
        m_LastRefreshIntervalSec = nextRefreshIntervalSec;

        // The raw envelope is persisted only once LoadPersisted has started the profile; before
        // that the payloads change in memory only.
        if (m_bProfileStarted) {
            m_RawProf.Set(in rawJson);
        }

        if (dirty) {
            result = CloudConfigApplyResult.AppliedUnchanged;
            return true;
        }

        // notify is false for the persisted seed, so startup restores payloads silently; unset
        // callbacks are skipped by the null-conditional invoke, and the app callback fires before
        // the control callback.
        if (notify) {
            var appRaw = new STRING(newAppPayload);
            var controlRaw = new STRING(newControlPayload);
            m_Callbacks.OnCloudAppConfigChanged?.Invoke(in appRaw);
            m_Callbacks.OnCloudControlConfigChanged?.Invoke(in controlRaw);
        }
        result = CloudConfigApplyResult.AppliedChanged;
        return true;
    }

    // ------------------------------------------------------------------ payload builders

    /// <summary>
    /// app payload core：只带 config_version + 落盘 presets 元数据。
    /// 完整 detect_rule 只放在 contro payload 里。
    /// </summary>
    private static string BuildAppPayload(
        string configVersion,
        string presetsHash,
        string presetsFileAbsPath) {

        // The inner using block disposes the writer, which flushes its buffered bytes into the
        // stream before ToArray reads it; reading earlier could give truncated JSON.
        using var stream = new MemoryStream();
        using (var writer = new Utf8JsonWriter(stream)) {
            writer.WriteStartObject();
            writer.WriteString("config_version", configVersion);
            // Hash and path are written together and only for verified presets; otherwise the
            // payload is just {"config_version":"v3"} for version v3.
            if (!string.IsNullOrEmpty(presetsHash)) {
                writer.WriteString("game_presets_hash", presetsHash);
                writer.WriteString("game_presets_file_abs_path", presetsFileAbsPath);
            }
            writer.WriteEndObject();
        }
        return Encoding.UTF8.GetString(stream.ToArray());
    }

    /// <summary>
    /// control payload core：完整保留远端 detect_rule 子树 + presets 元数据。
    /// </summary>
    private static string BuildControlPayload(
        string configVersion,
        JsonElement detectRule,
        string presetsHash,
        string presetsVersion,
        string presetsFileAbsPath) {

        using var stream = new MemoryStream();
        using (var writer = new Utf8JsonWriter(stream)) {
            writer.WriteStartObject();
            writer.WriteString("config_version", configVersion);
            writer.WritePropertyName("detect_rule");
            detectRule.WriteTo(writer);
            if (!string.IsNullOrEmpty(presetsVersion)) {
                writer.WriteString("game_presets_version", presetsVersion);
            }
            if (!string.IsNullOrEmpty(presetsHash)) {
                writer.WriteString("game_presets_hash", presetsHash);
                writer.WriteString("game_presets_file_abs_path", presetsFileAbsPath);
            }
            writer.WriteEndObject();
        }
        return Encoding.UTF8.GetString(stream.ToArray());
    }
}
