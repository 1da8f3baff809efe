/*
 * Declares two internal contracts: one for permission checks plus key and media injection, and one
 * for opening URLs and application paths.
 */
using QECommon.Macro;

namespace QECommon.Macro
{
    interface IKeyExecutor
    {
        bool HasAccessibilityPermission();

        void RequestAccessibilityPermission();

        void InjectKey(string key, bool bPressed);

        void SendMedia(QEMISC.MediaKeyType type);
    }

    interface ISystemLauncher
    {
        void LaunchUrl(string url);

        void LaunchAppPath(string path);
    }
}
