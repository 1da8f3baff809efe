/*
 * Turns a list of MACRO_ACTION records into executable IAction objects and defines how each one
 * runs against a MacroActionContext that holds a key executor, a system launcher and a mouse
 * executor. MacroActionCompiler.Compile maps each record's Type to one action, reading IntValue,
 * StringValue or StringArrayValue as that type needs, and skips unknown types with a warning. Only
 * DelayAction does asynchronous work. Every other action performs its injection or launch
 * synchronously and returns a completed task, ignoring the cancellation token.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using QEMISC;

namespace QECommon.Macro
{
	// Runtime context for "what can the executor do" (adapter/injector)
	readonly record struct MacroActionContext(
		OSCMacroKeyExecutor KeyExecutor,
		OSCMacroSystemLauncher SystemLauncher,
        MouseExcutor MouseExcutor);

	sealed class DelayAction : IAction
	{
		readonly int m_DelayMs;

		public DelayAction(int delayMs)
		{
			// Negative delays clamp to zero, so -50 becomes 0 and ExecuteAsync returns a completed
			// task without waiting.
			m_DelayMs = Math.Max(0, delayMs);
		}

		public Task ExecuteAsync(MacroActionContext context, CancellationToken ct)
		{
			// Passing ct lets a cancelled macro stop mid-wait; the returned task then ends
			// cancelled.
			return m_DelayMs > 0 ? Task.Delay(m_DelayMs, ct) : Task.CompletedTask;
		}
	}

	sealed class KeyAction : IAction
	{
		readonly string m_Key;
		readonly bool m_bPressed;

		public KeyAction(string key, bool bPressed)
		{
			// A null key is stored as an empty string, so InjectKey never receives null from here.
			m_Key = key ?? string.Empty;
			m_bPressed = bPressed;
		}

		public Task ExecuteAsync(MacroActionContext context, CancellationToken ct)
		{
			// The bool returned by InjectKey is dropped, so a failed injection does not fail the
			// task.
			context.KeyExecutor.InjectKey(m_Key, m_bPressed);
			return Task.CompletedTask;
		}
	}

	sealed class MouseAction : IAction
	{
		readonly MouseEvent m_Event;

		public MouseAction(MouseEvent pEvent)
		{
			m_Event = pEvent;
		}

		public Task ExecuteAsync(MacroActionContext context, CancellationToken ct)
		{
			context.MouseExcutor.TriggerMouseEvent(m_Event);
			return Task.CompletedTask;
		}
	}

	sealed class OpenUrlAction : IAction
	{
		readonly string m_Url;

		public OpenUrlAction(string url)
		{
			m_Url = url ?? string.Empty;
		}

		public Task ExecuteAsync(MacroActionContext context, CancellationToken ct)
		{
			context.SystemLauncher.LaunchUrl(m_Url);
			return Task.CompletedTask;
		}
	}

	sealed class OpenApplicationAction : IAction
	{
		readonly string m_Path;

		public OpenApplicationAction(string path)
		{
			m_Path = path ?? string.Empty;
		}

		public Task ExecuteAsync(MacroActionContext context, CancellationToken ct)
		{
			context.SystemLauncher.LaunchAppPath(m_Path);
			return Task.CompletedTask;
		}
	}

	sealed class MediaControlAction : IAction
	{
		readonly MediaKeyType m_Type;

		public MediaControlAction(MediaKeyType type)
		{
			m_Type = type;
		}

		public Task ExecuteAsync(MacroActionContext context, CancellationToken ct)
		{
			context.KeyExecutor.SendMedia(m_Type);
			return Task.CompletedTask;
		}
	}

	sealed class MouseScrollAction : IAction
	{
		readonly int m_ScrollAmount;
		readonly MouseEvent m_Event;
		private readonly string[] m_Hotkeys;

		/// <summary>
		/// Direction comes from the event, not from the sign of scrollAmount.
		/// </summary>
		public MouseScrollAction(int scrollAmount, MouseEvent pEvent, string[]? pHotKeys)
		{
			m_ScrollAmount = scrollAmount;
			m_Event = pEvent;
			m_Hotkeys = pHotKeys ?? Array.Empty<string>();
		}

		public Task ExecuteAsync(MacroActionContext context, CancellationToken ct)
		{
			// Non-wheel events are rejected before any hotkey is pressed, so nothing is left held
			// down.
			if (!IsWheelButtonEvent())
			{
				QEDebug.Log.Warning($"MouseScrollAction: Invalid mouse event type: {m_Event}");
				return Task.CompletedTask;
			}

			foreach (var key in m_Hotkeys)
			{
				context.KeyExecutor.InjectKey(key, true);
			}

			// Because of Math.Abs, -3 and 3 both fire three events; Compile passes 1, giving one
			// event per action.
			for (int i = 0; i < Math.Abs(m_ScrollAmount); i++)
			{
				context.MouseExcutor.TriggerMouseEvent(m_Event);
			}

			// Hotkeys are released in the same order they were pressed, so modifiers held for the
			// scroll are let go afterwards.
			foreach (var key in m_Hotkeys)
			{
				context.KeyExecutor.InjectKey(key, false);
			}

			return Task.CompletedTask;
		}

		bool IsWheelButtonEvent() => m_Event == MouseEvent.WHEEL_UP || m_Event == MouseEvent.WHEEL_DOWN;
	}

    /// <summary>
    /// Not sealed, so fixed combinations can subclass it. Every key is pressed in array order, then
    /// all are released in that same order; for example, left windows, left shift and S go down,
    /// then left windows, left shift and S come up.
    /// </summary>
    class HotkeyAction : IAction
    {
        readonly string[] m_Hotkeys;

        public HotkeyAction(string[]? pHotKeys)
        {
            m_Hotkeys = pHotKeys ?? Array.Empty<string>();
        }

        public Task ExecuteAsync(MacroActionContext context, CancellationToken ct)
        {
            foreach (var key in m_Hotkeys)
            {
                context.KeyExecutor.InjectKey(key, true);
            }

            foreach (var key in m_Hotkeys)
            {
                context.KeyExecutor.InjectKey(key, false);
            }

            return Task.CompletedTask;
        }
    }

    sealed class ScreenshotAction : HotkeyAction
    {
        /// <summary>
        /// Static and shared by every instance; the base keeps this array reference, not a copy.
        /// </summary>
        private static readonly string[] HOTKEYS = { "left windows", "left shift", "S" };

        public ScreenshotAction() : base(HOTKEYS)
        {
        }
    }

    // 打开XBox游戏栏
    sealed class XboxGameBarAction : HotkeyAction
    {
        private static readonly string[] HOTKEYS = { "left windows", "g" };

        public XboxGameBarAction() : base(HOTKEYS)
        {
        }
    }

    sealed class SearchAction : HotkeyAction
    {
        private static readonly string[] HOTKEYS = { "left windows", "s" };

        public SearchAction() : base(HOTKEYS)
        {
        }
    }

    // Compile-time action list (structure/semantics)
    static class MacroActionCompiler
    {
        public static IReadOnlyList<IAction> Compile(List<MACRO_ACTION>? actions)
        {
            // Null and empty inputs both return the shared empty array rather than allocating a
            // list.
            if (actions is null || actions.Count == 0)
                return Array.Empty<IAction>();

            var list = new List<IAction>(actions.Count);

            foreach (var action in actions)
            {
                switch (action.Type)
                {
                    case MacroActionType.KEY_DELAY:
                        list.Add(new DelayAction(action.IntValue));
                        break;
                    case MacroActionType.KEY_PRESS:
                        // The null-forgiving operator only silences the compiler; a null
                        // StringValue still reaches the action, which turns it into an empty
                        // string.
                        list.Add(new KeyAction(action.StringValue!, true));
                        break;
                    case MacroActionType.KEY_RELEASE:
                        list.Add(new KeyAction(action.StringValue!, false));
                        break;
					case MacroActionType.BASIC_URL:
						list.Add(new OpenUrlAction(action.StringValue!));
						break;
					case MacroActionType.BASIC_APP:
						list.Add(new OpenApplicationAction(action.StringValue!));
						break;
					case MacroActionType.BASIC_HOTKEY:
						list.Add(new HotkeyAction(action.StringArrayValue));
						break;
					case MacroActionType.MEDIA_PLAY_PAUSE:
						list.Add(new MediaControlAction(MediaKeyType.MEDIA_PLAY_PAUSE));
						break;
					case MacroActionType.MEDIA_NEXT:
						list.Add(new MediaControlAction(MediaKeyType.MEDIA_NEXT));
						break;
					case MacroActionType.MEDIA_PREVIOUS:
						list.Add(new MediaControlAction(MediaKeyType.MEDIA_PREVIOUS));
						break;
					case MacroActionType.MEDIA_VOLUME_UP:
						list.Add(new MediaControlAction(MediaKeyType.MEDIA_VOLUME_UP));
						break;
					case MacroActionType.MEDIA_VOLUME_DOWN:
						list.Add(new MediaControlAction(MediaKeyType.MEDIA_VOLUME_DOWN));
						break;
					case MacroActionType.MEDIA_MUTE:
						list.Add(new MediaControlAction(MediaKeyType.MEDIA_MUTE));
						break;
                    case MacroActionType.SYSTEM_MOUSE_SCROLL:
                        // IntValue is cast to MouseEvent without checking; a non-wheel value
                        // compiles fine and is rejected with a warning only when the action runs.
                        list.Add(new MouseScrollAction(1, (MouseEvent)action.IntValue, action.StringArrayValue));
                        break;
                    case MacroActionType.SYSTEM_SCREENSHOT:
                        list.Add(new ScreenshotAction());
                        break;
                    case MacroActionType.SYSTEM_XBOX_GAMEBAR:
                        list.Add(new XboxGameBarAction());
                        break;
                    case MacroActionType.SYSTEM_SEARCH:
                        list.Add(new SearchAction());
                        break;
                    // Mouse delays compile to the same DelayAction as key delays.
                    case MacroActionType.MOUSE_DELAY:
                        list.Add(new DelayAction(action.IntValue));
                        break;
                    // Press, release and wheel share one action that fires the event from IntValue
                    // once, with no hotkeys and no wheel check.
                    case MacroActionType.MOUSE_PRESS:
                    case MacroActionType.MOUSE_RELEASE:
                    case MacroActionType.MOUSE_WHEEL:
                        list.Add(new MouseAction((MouseEvent)action.IntValue));
                        break;
					// Unknown types add nothing, so the result can be shorter than the input and
					// its indexes no longer line up with it.
					default:
						QEDebug.Log.Warning($"Unknown macro action type: {action.Type}");
						break;
				}
			}

			return list;
		}
	}
}
