/*
 * Typed read helpers over System.Text.Json elements, used by the envelope and presets code. Each
 * one returns false with a default out value when a property is missing or has the wrong JSON
 * kind, so callers can chain checks without exceptions. TryCheckMinClientVersion compares the
 * envelope's min_client_version with the executing assembly's version, and it has a silent variant
 * for pre-validation.
 */
using System;
using System.Text.Json;
using QECommon;

namespace QEService.Feature;

internal partial class GameDetectionCloudConfigController {
    private static bool TryGetInt(JsonElement obj, string name, out int value) {
        value = 0;
        if (!obj.TryGetProperty(name, out var el)) {
            return false;
        }
        if (el.ValueKind != JsonValueKind.Number) {
            return false;
        }
        // TryGetInt32 rejects fractions and values outside the Int32 range, so 1.5 or 3000000000
        // return false with value 0.
        return el.TryGetInt32(out value);
    }

    /// <summary>
    /// Unlike TryReadTopLevelString, an empty or whitespace string counts as found and is returned
    /// untrimmed.
    /// </summary>
    private static bool TryGetString(JsonElement obj, string name, out string value) {
        value = string.Empty;
        if (!obj.TryGetProperty(name, out var el)) {
            return false;
        }
        if (el.ValueKind != JsonValueKind.String) {
            return false;
        }
        value = el.GetString() ?? string.Empty;
        return true;
    }

    private static bool TryGetObject(JsonElement obj, string name, out JsonElement value) {
        value = default;
        if (!obj.TryGetProperty(name, out var el)) {
            return false;
        }
        if (el.ValueKind != JsonValueKind.Object) {
            return false;
        }
        value = el;
        return true;
    }

    private static bool TryCheckMinClientVersion(JsonElement root) {
        return TryCheckMinClientVersion(root, logOnFailure: true);
    }

    /// <summary>
    /// 校验 envelope.min_client_version：
    ///   * 字段缺失 / 非字符串 / 空串 → 视同不限（容忍兼容）。
    ///   * 解析失败 → 视同「版本校验失败」（整体应用失败）。
    ///   * 解析出版本 &gt; 当前版本（CompareTo &lt; 0）→ 校验失败。
    ///   * 正好等于、或小于当前版本 → 校验通过（不一定是最新，但能跑）。
    /// 当前版本来自程序集 Version 属性；取不到 Assembly.Version 则放行 = 不阻塞配置下发。
    /// logOnFailure = false 时校验失败不写日志（用于预校验）。
    /// </summary>
    private static bool TryCheckMinClientVersion(JsonElement root, bool logOnFailure) {
        if (!root.TryGetProperty("min_client_version", out var el)) {
            return true;
        }
        if (el.ValueKind != JsonValueKind.String) {
            return true;
        }
        var raw = el.GetString();
        if (string.IsNullOrWhiteSpace(raw)) {
            return true;
        }
        if (!Version.TryParse(raw, out var requiredVersion) || requiredVersion == null) {
            if (logOnFailure) {
                QEDebug.Log.Error(
                    "[GameDetection] CloudConfig envelope: min_client_version unparseable. value=" + raw + ".");
            }
            return false;
        }

        // The version comes from the executing assembly's name, so the floor is checked against
        // the assembly that contains this controller.
        var currentVersion = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
        if (currentVersion == null) {
            return true;
        }
        if (currentVersion.CompareTo(requiredVersion) < 0) {
            if (logOnFailure) {
                QEDebug.Log.Error(
                    $"[GameDetection] CloudConfig envelope: client too old. current={currentVersion}, min={requiredVersion}.");
            }
            return false;
        }

        return true;
    }

    /// <summary>
    /// Trims the result and rejects empty or whitespace strings, so a blank presets hash or url
    /// counts as absent.
    /// </summary>
    private static bool TryReadTopLevelString(JsonElement root, string name, out string value) {
        value = string.Empty;
        if (!root.TryGetProperty(name, out var el) || el.ValueKind != JsonValueKind.String) {
            return false;
        }
        var raw = el.GetString();
        if (string.IsNullOrWhiteSpace(raw)) {
            return false;
        }
        value = raw.Trim();
        return true;
    }
}
