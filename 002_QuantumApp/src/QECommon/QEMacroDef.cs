/*
 * Defines a two-byte packed record pairing a reminder byte with a save choice, plus internal
 * interfaces for launching URLs or app paths and for injecting keys or media keys behind an
 * accessibility permission check.
 */
using System.Runtime.InteropServices;

namespace QECommon
{
    public enum MacroSwitchStatus : byte
    {
        UNDEFINED = 0
        , NOT_SAVE
        , SAVE
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode, Pack = 1)]
    public struct SWITCH_MACRO_REMINDER
    {
        /// <summary>
        /// JsonInclude makes System.Text.Json serialize these public fields.
        /// </summary>
        [System.Text.Json.Serialization.JsonInclude]
        public byte Reminder;

        [System.Text.Json.Serialization.JsonInclude]
        public MacroSwitchStatus Status;
    }

}



namespace QECommon.Macro
{
    interface ISystemLauncher
    {
        void LaunchUrl(string url);
        void LaunchAppPath(string path);
    }

    interface IKeyExecutor
    {
        bool HasAccessibilityPermission();
        void RequestAccessibilityPermission();

        void InjectKey(string key, bool bPressed);
        void SendMedia(QEMISC.MediaKeyType type);
    }
}
