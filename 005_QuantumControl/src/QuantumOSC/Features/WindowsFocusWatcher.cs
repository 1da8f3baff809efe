/*
 * Polls the foreground window every 250 ms on a System.Threading timer. It maps the window to the
 * main module path of its process through user32 and hands that path, with a flag telling whether
 * one was found, to the base class's FocusChanged. The timer is created and disposed under a lock
 * by the start and stop overrides.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading;

namespace QuantumOSC.Features
{
	/// <summary>
	/// Watches which program owns the foreground window: it asks user32 for the foreground window
	/// a few times a second and reports the path of its process when it changes.
	/// </summary>
	internal sealed class WindowsFocusWatcher : FocusWatcher
	{
		private const int POLL_INTERVAL_MS = 250;
		/// <summary>
		/// Guards creating and disposing the timer, so a start and a stop on different threads do
		/// not race.
		/// </summary>
		private readonly object m_TimerLock = new();
		private Timer? m_pTimer;

		public WindowsFocusWatcher(Action<string> onFocusChanged)
			: base(onFocusChanged)
		{
		}

		protected override string? TryGetCurrentFocusedPathFromNative()
		{
			try
			{
				IntPtr hWindow = GetForegroundWindow();
				// No foreground window, a failed thread-and-process lookup or process id 0 all
				// mean nothing to report.
				if (hWindow == IntPtr.Zero || GetWindowThreadProcessId(hWindow, out uint processId) == 0 || processId == 0)
				{
					return null;
				}
				using Process process = Process.GetProcessById((int)processId);
				// MainModule can be null, and the path is then null.
				return process.MainModule?.FileName;
			}
			catch (Exception ex) when (ex is ArgumentException || ex is InvalidOperationException || ex is System.ComponentModel.Win32Exception || ex is NotSupportedException)
			{
				// A process that has exited, or one whose modules cannot be read, yields null
				// rather than an exception from the timer callback.
				return null;
			}
		}

		protected override bool StartPlatformWatcher()
		{
			lock (m_TimerLock)
			{
				// The ??= means a second start keeps the running timer. A due time of 0 runs the
				// first poll at once.
				m_pTimer ??= new Timer(OnPoll, null, 0, POLL_INTERVAL_MS);
			}
			return true;
		}

		protected override void StopPlatformWatcher()
		{
			lock (m_TimerLock)
			{
				m_pTimer?.Dispose();
				m_pTimer = null;
			}
		}

		private void OnPoll(object? state)
		{
			string? path = TryGetCurrentFocusedPathFromNative();
			// The flag is true only for a non-empty path.
			FocusChanged(path, !string.IsNullOrEmpty(path));
		}

		[DllImport("user32")]
		private static extern IntPtr GetForegroundWindow();

		[DllImport("user32")]
		private static extern uint GetWindowThreadProcessId(IntPtr hWnd, out uint processId);
	}
}
