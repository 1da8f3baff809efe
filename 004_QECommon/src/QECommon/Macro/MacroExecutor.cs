/*
 * Supplies the executors that macro actions call: key and media injection, URL and application
 * launching, and mouse event injection. Each is a thin layer over InputEventInjector,
 * MediaControl, Process or ProcessLauncher.
 */
using System;
using System.Diagnostics;
using QEMISC;

namespace QECommon.Macro
{
	class OSCMacroKeyExecutor
	{
		public static bool HasAccessibilityPermission()
		{
			return InputEventInjector.HasAccessibilityPermission();
		}

		public static void RequestAccessibilityPermission()
		{
			if (!HasAccessibilityPermission())
			{
				InputEventInjector.RequestAccessibilityPermissionIfNeeded();
			}
		}

		/// <summary>
		/// Virtual so a subclass can replace injection; null becomes an empty string before it
		/// reaches the injector.
		/// </summary>
		public virtual bool InjectKey(string key, bool bPressed)
		{
			if (key == null)
				key = string.Empty;

			return InputEventInjector.InjectKey(key, bPressed);
		}

        public void SendMedia(MediaKeyType type)
        {
            MediaControl.Send(type);
        }
	}

    sealed class OSCMacroSystemLauncher
    {
        public void LaunchUrl(string url)
        {
            if (string.IsNullOrWhiteSpace(url))
                return;

            var normalized = url.Trim();

            if (!normalized.StartsWith("http://", StringComparison.OrdinalIgnoreCase) && !normalized.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
                normalized = "https://" + normalized;

            try
            {
                Process.Start(new ProcessStartInfo
                {
                    FileName = normalized,
                    UseShellExecute = true
                });
            }
            catch (Exception ex)
            {
                // Launch failures are logged and not rethrown, so a bad URL cannot break the
                // macro.
                QEDebug.Log.Warning($"Failed to launch URL: {normalized}. Exception: {ex}");
            }
        }

        public void LaunchAppPath(string path)
        {
            if (string.IsNullOrWhiteSpace(path))
                return;

            // The path goes to the launcher untrimmed, unlike the URL, with an empty argument
            // string.
            QEMISC.ProcessLauncher.Launch(path, string.Empty, true);
        }

        public void LaunchAppBundle(string bundleIdentifier)
        {
            if (string.IsNullOrWhiteSpace(bundleIdentifier))
                return;

            QEDebug.Log.Warning($"Application bundles are not supported on this platform: {bundleIdentifier}");
        }
    }

	class MouseExcutor
	{
		public virtual bool TriggerMouseEvent(MouseEvent mouseEvent)
		{
			return InputEventInjector.InjectMouseEvent(mouseEvent);
		}
	}
}
