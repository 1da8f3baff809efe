/*
 * Maps a running process path back to a game install root (the anchor) using preset
 * profile_match_name entries, then expands a matched entry into absolute target paths. An anchor
 * comes either from GetAnchorFromInstallDir or GetAnchorFromExePath, which is then probed by
 * TryMatch for anchor/key on disk, or from TryMatchByExePath, which derives it from the exe path
 * text alone without touching the disk. A match carries the preset, the entry and the anchor that
 * ResolveTargetPathList needs. Presets and entries are tried in list order and the first hit wins.
 * Path errors are logged as warnings and become empty strings, null or skipped items rather than
 * exceptions.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace QECommon.Feature
{
    /// <summary>
    /// 按云端 profile_match_name 预设把当前进程路径反推到游戏根目录并生成最终 targetList。
    /// </summary>
    internal static class GameDetectionCloudPresetMatcher
    {
        /// <summary>
        /// 把当前进程安装目录折回到游戏候选锚点。
        /// </summary>
        /// <remarks>
        /// 去掉结尾分隔符后取 `installDir` 的上一级目录；失败时返回空串。
        /// </remarks>
        public static string GetAnchorFromInstallDir(string installDir)
        {
            // Blank input short-circuits to empty, the same value used for every failure here, so
            // callers only test for empty.
            if (string.IsNullOrWhiteSpace(installDir))
            {
                return string.Empty;
            }

            try
            {
                // Trailing separators must go first, because GetDirectoryName("D:\Games\Foo\")
                // returns "D:\Games\Foo" itself; after trimming, "D:\Games\Foo" yields "D:\Games".
                var trimmed = installDir.TrimEnd(
                    Path.DirectorySeparatorChar,
                    Path.AltDirectorySeparatorChar);

                // GetDirectoryName gives null for a root path; that null is mapped to empty.
                return Path.GetDirectoryName(trimmed) ?? string.Empty;
            }
            catch (Exception ex)
            {
                QEDebug.Log.Warning(
                    $"[GameDetection] GetAnchorFromInstallDir failed. installDir='{installDir}', error={ex.Message}");
                return string.Empty;
            }
        }

        /// <summary>
        /// 从当前进程完整路径反推游戏候选锚点。
        /// </summary>
        /// <remarks>
        /// 这条规则取得的是 `exePath` 父目录的父目录；失败时返回空串。
        /// </remarks>
        public static string GetAnchorFromExePath(string exePath)
        {
            if (string.IsNullOrWhiteSpace(exePath))
            {
                return string.Empty;
            }

            try
            {
                // Two parent steps: "D:\Games\Foo\bin\foo.exe" gives "D:\Games\Foo\bin" here and
                // then "D:\Games\Foo" as the anchor, the exe's grandparent.
                var processDir = Path.GetDirectoryName(exePath);
                // A bare file name has no directory part, so there is no grandparent to take.
                if (string.IsNullOrWhiteSpace(processDir))
                {
                    return string.Empty;
                }

                return Path.GetDirectoryName(processDir) ?? string.Empty;
            }
            catch (Exception ex)
            {
                QEDebug.Log.Warning(
                    $"[GameDetection] GetAnchorFromExePath failed. exePath='{exePath}', error={ex.Message}");
                return string.Empty;
            }
        }

        /// <summary>
        /// 遍历所有预设根条目，按顺序挑出第一个能匹配的命中。
        /// </summary>
        /// <remarks>
        /// 候选路径为 `<anchorDirectory>/<key>`，文件或目录存在即命中。
        /// <paramref name="observedGamePath"/> 非空时，预设候选必须与该路径位于同一安装树内（互为包含）。
        /// </remarks>
        public static GameDetectionCloudPresetMatch? TryMatch(
            string anchorDirectory,
            IReadOnlyList<GameDetectionCloudPresetDescriptor> presets)
        {
            // An empty observed path turns off the scope filter in the full overload.
            return TryMatch(anchorDirectory, presets, string.Empty);
        }

        public static GameDetectionCloudPresetMatch? TryMatch(
            string anchorDirectory,
            IReadOnlyList<GameDetectionCloudPresetDescriptor> presets,
            string observedGamePath)
        {
            // A null or empty preset list or a blank anchor cannot produce a candidate, so there
            // is no disk probing at all.
            if (string.IsNullOrWhiteSpace(anchorDirectory)
                || presets == null
                || presets.Count == 0)
            {
                return null;
            }

            // Normalized once outside the loops; it is empty when observedGamePath is blank or
            // cannot be resolved, and then every candidate skips the scope check.
            var normalizedObservedPath = NormalizePathForScope(observedGamePath);
            foreach (var preset in presets)
            {
                // Null presets, entry lists and blank keys are skipped so one bad record does not
                // stop the remaining ones from being tried.
                if (preset == null || preset.ProfileMatchEntries == null)
                {
                    continue;
                }

                foreach (var entry in preset.ProfileMatchEntries)
                {
                    if (entry == null || string.IsNullOrWhiteSpace(entry.Key))
                    {
                        continue;
                    }

                    string candidatePath;
                    try
                    {
                        // When entry.Key is rooted, such as "C:/...", Path.Combine returns the key
                        // unchanged, so the anchor plays no part in that candidate.
                        candidatePath = Path.Combine(anchorDirectory, entry.Key);
                    }
                    catch (Exception ex)
                    {
                        QEDebug.Log.Warning(
                            $"[GameDetection] TryMatch Path.Combine failed. anchor='{anchorDirectory}', key='{entry.Key}', error={ex.Message}");
                        continue;
                    }

                    // The scope test runs before the disk probe, so out-of-scope candidates never
                    // touch the file system.
                    if (!string.IsNullOrEmpty(normalizedObservedPath)
                        && !IsCandidateInObservedGameScope(candidatePath, normalizedObservedPath))
                    {
                        continue;
                    }

                    // Either a file or a directory counts, so a key may name a folder or an
                    // executable; the match stores the caller's anchor, not candidatePath.
                    if (File.Exists(candidatePath) || Directory.Exists(candidatePath))
                    {
                        return new GameDetectionCloudPresetMatch(preset, entry, anchorDirectory);
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// 无路径上下文时，按当前 <paramref name="exePath"/> 自身反推候选 anchor。
        /// key 含 * 时按文件名通配匹配；否则要求 key 为 exePath 的结尾路径段，anchor 取其前面的部分。
        /// 与 <see cref="TryMatch(string, IReadOnlyList{GameDetectionCloudPresetDescriptor}, string)"/> 不同，不依赖观测游戏路径作用域。
        /// </summary>
        public static GameDetectionCloudPresetMatch? TryMatchByExePath(
            string exePath,
            IReadOnlyList<GameDetectionCloudPresetDescriptor> presets)
        {
            // Same preconditions as TryMatch, with the exe path taking the place of the anchor.
            if (string.IsNullOrWhiteSpace(exePath)
                || presets == null
                || presets.Count == 0)
            {
                return null;
            }

            var normalizedExe = NormalizeSeparators(exePath);
            foreach (var preset in presets)
            {
                if (preset == null || preset.ProfileMatchEntries == null)
                {
                    continue;
                }

                foreach (var entry in preset.ProfileMatchEntries)
                {
                    if (entry == null || string.IsNullOrWhiteSpace(entry.Key))
                    {
                        continue;
                    }

                    // With separators unified, a leading separator is trimmed so a key like
                    // "/Applications/Foo.app" is compared as a relative suffix; a drive key such
                    // as "C:/Foo/a.exe" keeps its drive.
                    var normalizedKey = NormalizeSeparators(entry.Key).TrimStart(Path.DirectorySeparatorChar);
                    if (normalizedKey.Length == 0)
                    {
                        continue;
                    }

                    // Wildcard keys are tried first; a key without '*' returns false there and
                    // falls through to the literal suffix rule below.
                    if (TryResolveWildcardExeAnchor(normalizedExe, normalizedKey, out var wildcardAnchor))
                    {
                        return new GameDetectionCloudPresetMatch(preset, entry, wildcardAnchor);
                    }

                    // The key must be strictly shorter than the exe path and a case-insensitive
                    // suffix of it, so that text is left over for the anchor.
                    if (normalizedKey.Length >= normalizedExe.Length
                        || !normalizedExe.EndsWith(normalizedKey, StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }

                    // Example: exe "D:\S\Foo\foo.exe" (16 chars) and key "Foo\foo.exe" (11 chars)
                    // give idx 5; char 4 is '\', so the anchor is "D:\S\" trimmed to "D:\S".
                    var idx = normalizedExe.Length - normalizedKey.Length;
                    // This boundary check rejects "D:\S\XFoo\foo.exe", where the key text starts
                    // in the middle of a folder name.
                    if (normalizedExe[idx - 1] != Path.DirectorySeparatorChar)
                    {
                        continue;
                    }

                    // An exe path that is just a separator plus the key leaves only separators,
                    // which trim to empty and are skipped.
                    var anchor = normalizedExe.Substring(0, idx).TrimEnd(Path.DirectorySeparatorChar);
                    if (string.IsNullOrEmpty(anchor))
                    {
                        continue;
                    }

                    return new GameDetectionCloudPresetMatch(preset, entry, anchor);
                }
            }

            return null;
        }

        /// <summary>
        /// 从命中的 entry + anchorDirectory 还原出真正的目标列表。
        /// </summary>
        /// <remarks>
        /// value_list 非空时逐项拼接到 anchor；value_list 为空时以 entry.Key 作为唯一 suffix。
        /// 返回绝对拼接路径数组。
        /// </remarks>
        public static string[] ResolveTargetPathList(string anchorDirectory, GameDetectionCloudPresetEntry entry)
        {
            // A null entry yields no targets rather than an error.
            if (entry == null)
            {
                return Array.Empty<string>();
            }

            // An empty ValueList makes the key the single suffix: anchor "D:\S" with key
            // "Foo\foo.exe" gives "D:\S\Foo\foo.exe".
            IReadOnlyList<string> suffixes = entry.ValueList.Count > 0
                ? entry.ValueList
                : new[] { entry.Key };

            var list = new List<string>(suffixes.Count);
            foreach (var suffix in suffixes)
            {
                // Empty suffixes and failed combines are dropped, so the array can be shorter than
                // the suffix list or even empty.
                if (string.IsNullOrEmpty(suffix))
                {
                    continue;
                }

                try
                {
                    // A null anchor is treated as empty, which returns the suffix as-is; a rooted
                    // suffix also ignores the anchor.
                    list.Add(Path.Combine(anchorDirectory ?? string.Empty, suffix));
                }
                catch (Exception ex)
                {
                    QEDebug.Log.Warning(
                        $"[GameDetection] ResolveTargetPathList Path.Combine failed. anchor='{anchorDirectory}', suffix='{suffix}', error={ex.Message}");
                }
            }

            return list.ToArray();
        }

        /// <summary>
        /// 把备用分隔符统一成当前平台分隔符，便于在 `EndsWith` 判定时与运行时 `exePath` 对齐。
        /// </summary>
        private static string NormalizeSeparators(string value)
        {
            // Where both separators are the same character, as on Unix with '/', nothing needs
            // replacing.
            if (Path.AltDirectorySeparatorChar == Path.DirectorySeparatorChar)
            {
                return value;
            }

            return value.Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar);
        }

        // 只允许候选路径与已识别到的游戏路径有包含关系，避免误匹配。
        private static bool IsCandidateInObservedGameScope(string candidate, string normalizedObservedPath)
        {
            // The candidate is normalized like the observed path, as a full path without a
            // trailing separator, so that the string comparisons line up.
            var normalizedCandidate = NormalizePathForScope(candidate);
            if (string.IsNullOrEmpty(normalizedCandidate))
            {
                return false;
            }

            // Containment in either direction passes: with observed "D:\S\Foo\foo.exe", both
            // "D:\S\Foo" and the exe itself pass, but "D:\S\Bar" fails.
            return IsSameOrNestedPath(normalizedCandidate, normalizedObservedPath)
                || IsSameOrNestedPath(normalizedObservedPath, normalizedCandidate);
        }

        private static bool IsSameOrNestedPath(string path, string parent)
        {
            if (path.Equals(parent, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }

            // Requiring a separator right after the prefix stops "D:\GamesX" from counting as
            // nested under "D:\Games".
            return path.Length > parent.Length
                && path.StartsWith(parent, StringComparison.OrdinalIgnoreCase)
                && path[parent.Length] == Path.DirectorySeparatorChar;
        }

        private static string NormalizePathForScope(string path)
        {
            if (string.IsNullOrWhiteSpace(path))
            {
                return string.Empty;
            }

            try
            {
                // GetFullPath resolves relative and ".." parts against the current directory;
                // trimming makes "D:\Games\" and "D:\Games" compare equal.
                return NormalizeSeparators(Path.GetFullPath(path)).TrimEnd(Path.DirectorySeparatorChar);
            }
            catch (Exception ex)
            {
                QEDebug.Log.Warning(
                    $"[GameDetection] NormalizePathForScope failed. path='{path}', error={ex.Message}");
                return string.Empty;
            }
        }

        // 仅当 profile_match_name.key 本体含 * 且满足「目录段为当前 exe 父目录的结尾段」「文件名 glob」时，生成 anchor。
        private static bool TryResolveWildcardExeAnchor(string normalizedExe, string normalizedKey, out string anchor)
        {
            anchor = string.Empty;
            // Only keys containing '*' take this route.
            if (normalizedKey.IndexOf('*') < 0)
            {
                return false;
            }

            var keyFileName = Path.GetFileName(normalizedKey);
            // The glob applies only to the last key segment; any '*' in the directory part is
            // compared literally below.
            if (string.IsNullOrWhiteSpace(keyFileName) || keyFileName.IndexOf(Path.DirectorySeparatorChar) >= 0)
            {
                return false;
            }

            var exeFileName = Path.GetFileName(normalizedExe);
            if (string.IsNullOrWhiteSpace(exeFileName) || !IsWildcardFilenameMatch(exeFileName, keyFileName))
            {
                return false;
            }

            var exeParent = Path.GetDirectoryName(normalizedExe) ?? string.Empty;
            var keyDirRel = Path.GetDirectoryName(normalizedKey) ?? string.Empty;

            // A key that is only a file pattern, such as "*.exe", anchors at the exe's own folder.
            if (string.IsNullOrEmpty(keyDirRel))
            {
                anchor = exeParent;
                return !string.IsNullOrEmpty(anchor);
            }

            // Otherwise the key's folders must be whole trailing folders of the exe's parent: for
            // exe "D:\G\Bin\Win64\a.exe" and key "Bin\Win64\a*.exe", exeParent is "D:\G\Bin\Win64"
            // and keyDirRel is "Bin\Win64", giving idx 5 and anchor "D:\G".
            if (keyDirRel.Length >= exeParent.Length
                || !exeParent.EndsWith(keyDirRel, StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }

            var idx = exeParent.Length - keyDirRel.Length;
            if (exeParent[idx - 1] != Path.DirectorySeparatorChar)
            {
                return false;
            }

            anchor = exeParent.Substring(0, idx).TrimEnd(Path.DirectorySeparatorChar);
            return !string.IsNullOrEmpty(anchor);
        }

        private static bool IsWildcardFilenameMatch(string value, string pattern)
        {
            if (string.IsNullOrEmpty(value) || string.IsNullOrEmpty(pattern))
            {
                return false;
            }

            // A lone '*' accepts any non-empty name.
            if (pattern == "*")
            {
                return true;
            }

            // The pieces between stars must appear in order, each search starting after the
            // previous hit, case-insensitively; empty pieces from leading, trailing or doubled
            // stars are skipped.
            var segments = pattern.Split('*', StringSplitOptions.None);
            var cursor = 0;
            var startsWithWildcard = pattern[0] == '*';
            var endsWithWildcard = pattern[pattern.Length - 1] == '*';

            for (var index = 0; index < segments.Length; index++)
            {
                var segment = segments[index];
                if (string.IsNullOrEmpty(segment))
                {
                    continue;
                }

                var found = value.IndexOf(segment, cursor, StringComparison.OrdinalIgnoreCase);
                if (found < 0)
                {
                    return false;
                }

                // Without a leading star, the first piece must sit at position 0.
                if (index == 0 && !startsWithWildcard && found != 0)
                {
                    return false;
                }

                cursor = found + segment.Length;
            }

            // Without a trailing star, the name must end with the last piece: for "Foo*.exe"
            // against "FooLauncher.exe", "Foo" is at 0, ".exe" is at 11, and the name ends in
            // ".exe", so it matches.
            if (!endsWithWildcard)
            {
                var last = segments[segments.Length - 1];
                return value.EndsWith(last, StringComparison.OrdinalIgnoreCase);
            }

            return true;
        }
    }
}
