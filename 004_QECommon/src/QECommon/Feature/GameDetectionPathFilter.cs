/*
 * Path helpers for matching game locations, all working on normalized paths compared ordinally
 * without regard to case. NormalizeGamePath trims whitespace, makes the path absolute and strips
 * trailing separators. IsSameGamePath and both FindGameIndexByPath overloads need exact equality
 * after normalization. IsSameOrChildPath and IsPathCoveredByFolder also accept paths below a
 * folder, matching at separator boundaries. IsFolderPath checks the file system and falls back to
 * an extension test for paths that do not exist.
 */
namespace QECommon.Feature;
using System;
using System.IO;

public static class GameDetectionPathFilter
{
    public const string STEAM_PLATFORM_NAME = "Steam";
    public const string EPIC_PLATFORM_NAME = "Epic";
    public const string XBOX_PLATFORM_NAME = "Xbox";
    public const string CUSTOM_PLATFORM_NAME = "Custom";

    public static string NormalizeGamePath(string gamePath)
    {
        // Null, empty or whitespace-only input yields an empty string.
        if (string.IsNullOrWhiteSpace(gamePath))
        {
            return string.Empty;
        }

        string trimmedPath = gamePath.Trim();

        try
        {
            // For example " C:\Games\X\ " becomes "C:\Games\X"; a relative path resolves against
            // the current directory, and a root such as "C:\" loses its separator and becomes
            // "C:".
            return Path
                .GetFullPath(trimmedPath)
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
        }
        catch
        {
            // GetFullPath can throw on a malformed path, so the trimmed input is used without
            // resolution.
            return trimmedPath.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
        }
    }

    /// <summary>
    /// Both comparison helpers ignore case ordinally, so "C:\Game" and "c:\GAME" match.
    /// </summary>
    public static StringComparison GetPathComparison()
    {
        return StringComparison.OrdinalIgnoreCase;
    }

    public static System.StringComparer GetStringComparer()
    {
        return StringComparer.OrdinalIgnoreCase;
    }

    /// <summary>
    /// An existing directory counts as a folder and an existing file does not. A path that does not
    /// exist counts as a folder only when it has no extension: "D:\Games\Foo" yes,
    /// "D:\Games\foo.exe" no.
    /// </summary>
    private static bool IsFolderPath(string gamePath)
    {
        string normalizedPath = NormalizeGamePath(gamePath);
        if (string.IsNullOrWhiteSpace(normalizedPath))
        {
            return false;
        }

        if (Directory.Exists(normalizedPath))
        {
            return true;
        }

        if (File.Exists(normalizedPath))
        {
            return false;
        }

        return string.IsNullOrWhiteSpace(Path.GetExtension(normalizedPath));
    }

    /// <summary>
    /// This method normalizes game paths for comparison purposes.
    /// Two paths are considered to get the same key if they are the same game location.
    /// Paths for game process are normalized to their containing folder, while folder paths are used as-is.
    /// This ensures that all processes of the same game are considered identical,
    /// regardless of how they are referenced (folder vs. process).
    /// </summary>
    private static string GetGamePathKey(string normalizedPath, out bool isFolder)
    {
        if (string.IsNullOrWhiteSpace(normalizedPath))
        {
            isFolder = false;
            return string.Empty;
        }

        isFolder = IsFolderPath(normalizedPath);
        if (isFolder)
        {
            return normalizedPath;
        }

        // A process path gives its directory, so "C:\G\game.exe" gives "C:\G"; a path with no
        // directory part keeps the path itself.
        string? processFilePath = Path.GetDirectoryName(normalizedPath);
        if (string.IsNullOrWhiteSpace(processFilePath))
        {
            return normalizedPath;
        }

        return processFilePath.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
    }

    private static bool PathsMatchByKey(string? leftPath, string? rightPath)
    {
        string normalizedLeftPath = NormalizeGamePath(leftPath);
        string normalizedRightPath = NormalizeGamePath(rightPath);

        string leftKey = GetGamePathKey(normalizedLeftPath, out bool isLeftFolder);
        string rightKey = GetGamePathKey(normalizedRightPath, out bool isRightFolder);

        if (string.IsNullOrWhiteSpace(leftKey) || string.IsNullOrWhiteSpace(rightKey))
        {
            return false;
        }

        // The prefix test compares characters, not path segments, so the folder key "c:\g" also
        // accepts the key "c:\games".
        if (isLeftFolder)
        {
            // prefix match is allowed to compare path for the same folder or sub folders. 
            leftKey = leftKey.ToLower();
            rightKey = rightKey.ToLower();
            return rightKey.StartsWith(leftKey);
        }

        if (isRightFolder)
        {
            leftKey = leftKey.ToLower();
            rightKey = rightKey.ToLower();
            return leftKey.StartsWith(rightKey);
        }

        // When neither side is a folder, the full normalized paths are compared rather than the
        // directory keys, so two executables in one folder do not match.
        return string.Equals(normalizedLeftPath, normalizedRightPath, GetPathComparison());
    }

    public static bool IsPathCoveredByFolder(string? folderPath, string? targetPath)
    {
        string normalizedFolderPath = NormalizeGamePath(folderPath);
        string normalizedTargetPath = NormalizeGamePath(targetPath);

        if (string.IsNullOrWhiteSpace(normalizedFolderPath) || string.IsNullOrWhiteSpace(normalizedTargetPath))
        {
            return false;
        }

        // The folder argument must pass IsFolderPath, so passing an executable path returns false.
        if (!IsFolderPath(normalizedFolderPath))
        {
            return false;
        }

        return IsSameOrChildPath(normalizedFolderPath, normalizedTargetPath);
    }

    public static bool IsSameOrChildPath(string? parentPath, string? childPath)
    {
        string normalizedParentPath = NormalizeGamePath(parentPath);
        string normalizedChildPath = NormalizeGamePath(childPath);

        if (string.IsNullOrWhiteSpace(normalizedParentPath) || string.IsNullOrWhiteSpace(normalizedChildPath))
        {
            return false;
        }

        if (string.Equals(normalizedParentPath, normalizedChildPath, GetPathComparison()))
        {
            return true;
        }

        // The added separator keeps the match on a segment boundary: parent "C:\G" covers
        // "C:\G\a.exe" but not "C:\Games"; a root "C:" becomes "C:\".
        string parentPrefix = normalizedParentPath + Path.DirectorySeparatorChar;
        return normalizedChildPath.StartsWith(parentPrefix, GetPathComparison());
    }

    public static int FindGameIndexByPath(GAME_INFO[] gameInfoList, string? gamePath)
    {
        // Returns -1 when nothing matches; matching is exact after normalization, not by folder.
        return Array.FindIndex(gameInfoList, item => IsSameGamePath(item.Path, gamePath));
    }

    public static int FindGameIndexByPath(string[] gamePathList, string? gamePath)
    {
        return Array.FindIndex(gamePathList, item => IsSameGamePath(item, gamePath));
    }

    /// <summary>
    /// Two null or blank paths both normalize to an empty string and so compare equal here.
    /// </summary>
    public static bool IsSameGamePath(string? leftPath, string? rightPath)
    {
        string normalizedGamePath = NormalizeGamePath(leftPath);
        string normalizedRequestPath = NormalizeGamePath(rightPath);

        return string.Equals(normalizedGamePath, normalizedRequestPath, GetPathComparison());
    }
}
