using System;

namespace QECommon.Feature
{
    /// <summary>
    /// 「无游戏时视为 Desktop」的默认 name + source 与判定 helper。
    /// </summary>
    public static class GameDetectionDefaultGame
    {
        /// <summary>QE 内部默认游戏名。</summary>
        public const string NAME = "Desktop";
        /// <summary>QE GameDetector 默认 source / gamePlatform。</summary>
        public const string SOURCE = "Preset";

        /// <summary>以默认参数构造一条 GAME_INFO：<c>Path</c> 为空，<c>LinkedProfileId</c> 取参数。</summary>
        public static GAME_INFO Create(string linkedProfileId = "")
        {
            return new GAME_INFO
            {
                Name = NAME,
                Path = string.Empty,
                LinkedProfileId = linkedProfileId,
                GamePlatform = SOURCE,
                Removed = false,
                Uninstalled = false,
            };
        }

        /// <summary>
        /// 判断 <paramref name="value"/> 是否等价于「无游戏」：
        /// 即 <c>Path</c> 为空，且 <c>Name</c> 和 <c>GamePlatform</c> 严格匹配 QE 默认。
        /// </summary>
        public static bool IsDefaultGame(in GAME_INFO value)
        {
            return IsDefaultGame(value.Name, value.Path, value.GamePlatform);
        }

        public static bool IsDefaultGame(string name, string path, string source)
        {
            return string.IsNullOrWhiteSpace(path)
                && string.Equals(name, NAME, StringComparison.Ordinal)
                && string.Equals(source, SOURCE, StringComparison.Ordinal);
        }
    }
}
