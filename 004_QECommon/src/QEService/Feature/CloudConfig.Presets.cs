using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using QECommon;

namespace QEService.Feature;

internal partial class GameDetectionCloudConfigController {
    /// <summary>
    /// 预校验 envelope：不依赖 presets，只到 root object / schema 意义下可落地那一步。
    /// 用于 RunFetchAsync 拉 presets 之前的「要不要去 GET presets body」判定。
    /// 逻辑上 presets 是 envelope（容器）的子物，子物的取舍必须以容器合法性为前提。
    /// 预校验失败不写日志。
    /// </summary>
    private static bool TryPreValidateEnvelope(string rawJson) {
        try {
            using var doc = JsonDocument.Parse(rawJson);
            var root = doc.RootElement;
            if (root.ValueKind != JsonValueKind.Object) {
                return false;
            }
            if (!TryGetInt(root, "schema_version", out var schemaVersion) || schemaVersion != SUPPORTED_SCHEMA_VERSION) {
                return false;
            }
            if (!TryCheckMinClientVersion(root, logOnFailure: false)) {
                return false;
            }
            if (!TryGetString(root, "config_version", out var cfgVer) || string.IsNullOrEmpty(cfgVer)) {
                return false;
            }
            if (!TryGetObject(root, "detect_rule", out _)) {
                return false;
            }
            // refresh_interval / game_presets 都属于可选 / 由调用方单独判定的字段，不在这里卡住
            return true;
        }
        catch {
            return false;
        }
    }

    /// <summary>
    /// 从 envelope 抠 game_presets.hash / game_presets.url。
    /// 只在「已通过 TryPreValidateEnvelope」的前提下用，
    /// 专门给 RunFetchAsync 拉 presets 之前的决策点用，不重复 schema 校验。
    /// </summary>
    private static bool TryReadEnvelopePresetsMeta(string rawJson, out string declaredHash, out string presetsUrl) {
        declaredHash = string.Empty;
        presetsUrl = string.Empty;
        try {
            using var doc = JsonDocument.Parse(rawJson);
            var root = doc.RootElement;
            if (root.ValueKind != JsonValueKind.Object) {
                return false;
            }
            if (!TryGetObject(root, "game_presets", out var presets)) {
                return false;
            }
            if (!TryReadTopLevelString(presets, "hash", out var hash)) {
                return false;
            }
            declaredHash = hash;
            if (TryReadTopLevelString(presets, "url", out var url)) {
                presetsUrl = url;
            }
            return true;
        }
        catch {
            return false;
        }
    }

    /// <summary>
    /// 上一轮已经落盘的 presets 文件若 hash 仍命中 envelope 的 game_presets.hash（同 hash 视为可复用），
    ///   直接拿来跳过本轮 HTTP GET，避免每次 timer 周期都把整份 presets 体拉一次。
    ///   只要文件 content hash == declared hash 就视为本地一致。
    /// 任何读 / 解析 / hash 不匹配的情况都返回 false，由调用方走 HTTP 兜底。
    /// </summary>
    private static bool TryReadLocalPresetsIfHashMatches(string cachePath, string declaredHash, out string cachedBody) {
        cachedBody = null;
        if (string.IsNullOrEmpty(cachePath) || string.IsNullOrWhiteSpace(declaredHash)) {
            return false;
        }
        try {
            if (!File.Exists(cachePath)) {
                return false;
            }
            var text = File.ReadAllText(cachePath, new UTF8Encoding(false));
            if (string.IsNullOrEmpty(text)) {
                return false;
            }
            var actualHash = ComputeSha256Lowercase(text);
            if (!string.Equals(actualHash, declaredHash.Trim(), StringComparison.OrdinalIgnoreCase)) {
                return false;
            }
            cachedBody = text;
            return true;
        }
        catch {
            return false;
        }
    }

    // 把字节 SHA256 小写 hex 化
    // 用途主要是两个：
    //   * 给 game_presets.hash 校验远端 body 是否损坏 / 被替换；
    //   * 比对本地已落盘的 presets 文件是否仍与 envelope 一致。
    private static string ComputeSha256Lowercase(string body) {
        var bytes = Encoding.UTF8.GetBytes(body);
        var hash = SHA256.HashData(bytes);
        return Convert.ToHexString(hash).ToLowerInvariant();
    }

    private static bool TryParsePresetsBody(string body) {
        try {
            using var doc = JsonDocument.Parse(body);
            return true;
        }
        catch {
            return false;
        }
    }

    /// <summary>
    /// 同目录 .tmp 临时写 → File.Move 覆盖替换。
    /// 任何一步失败都尝试删除临时文件并返回 false。
    /// </summary>
    private static bool TryAtomicWriteText(string targetPath, string body) {
        var dir = Path.GetDirectoryName(targetPath);
        if (string.IsNullOrEmpty(dir)) {
            return false;
        }
        try {
            Directory.CreateDirectory(dir);
        }
        catch {
            return false;
        }
        var tempPath = Path.Combine(dir, $"{Path.GetFileName(targetPath)}.{Guid.NewGuid():N}.tmp");
        try {
            File.WriteAllText(tempPath, body, new UTF8Encoding(false));
            File.Move(tempPath, targetPath, overwrite: true);
            return true;
        }
        catch (Exception ex) {
            QEDebug.Log.Error(
                $"[GameDetection] CloudConfig presets: write failed. path={targetPath}, error={ex.Message}.");
            try {
                if (File.Exists(tempPath)) {
                    File.Delete(tempPath);
                }
            }
            catch {
                // tmp cleanup 失败不再二次上报，避免日志被噪音淹没
            }
            return false;
        }
    }
}
