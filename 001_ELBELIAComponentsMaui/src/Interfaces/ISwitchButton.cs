/*
 * Declares the colour contract for a two-state switch button. It has eight bindable colours: for
 * the on and off states, for the background and for the foreground element, each in a normal and a
 * highlighted variant. Every property is a static BindableProperty owned by the interface plus an
 * instance accessor, and all bind OneWay by default. Any change runs the shared callback, which
 * asserts the target is an IElement and calls InvalidateMeasure, so a colour change also triggers
 * a new measure pass.
 */
using ELBELIA.Debug;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace ELBELIA.Components.Maui.Interfaces
{
	internal interface ISwitchButton : IElement
	{
		public static readonly BindableProperty OnBackColorProperty =
			BindableProperty.Create(
				nameof(OnBackColor),
				typeof(Color),
				typeof(ISwitchButton),
				Color.FromArgb("#6506FF"),
				defaultBindingMode: BindingMode.OneWay,
				propertyChanged: (bindable, oldvalue, newvalue) =>
				{
					// Verify states the expectation; the cast that follows throws
					// InvalidCastException if the bindable is not an IElement.
					HMDebug.Verify(bindable is IElement);
					((IElement)bindable).InvalidateMeasure();
				}
			);
		/// <summary>
		/// 开启状态背景色
		/// </summary>
		Color OnBackColor
		{
			get;
			set;
		}

		/// <summary>
		/// Its default equals OnBackColor's, so with defaults the on-state background looks the
		/// same whether highlighted or not. Set it explicitly to get a visible highlight.
		/// </summary>
		public static readonly BindableProperty OnBackHilightedColorProperty =
			BindableProperty.Create(
				nameof(OnBackHilightedColor),
				typeof(Color),
				typeof(ISwitchButton),
				Color.FromArgb("#6506FF"),
				defaultBindingMode: BindingMode.OneWay,
				propertyChanged: (bindable, oldvalue, newvalue) =>
				{
					HMDebug.Verify(bindable is IElement);
					((IElement)bindable).InvalidateMeasure();
				}
			);
		/// <summary>
		/// 开启状态高亮背景色
		/// </summary>
		Color OnBackHilightedColor
		{
			get;
			set;
		}


		public static readonly BindableProperty OffBackColorProperty =
			BindableProperty.Create(
				nameof(OffBackColor),
				typeof(Color),
				typeof(ISwitchButton),
				Color.FromArgb("#37364C"),
				defaultBindingMode: BindingMode.OneWay,
				propertyChanged: (bindable, oldvalue, newvalue) =>
				{
					HMDebug.Verify(bindable is IElement);
					((IElement)bindable).InvalidateMeasure();
				}
			);
		/// <summary>
		/// 关闭状态背景色
		/// </summary>
		Color OffBackColor
		{
			get;
			set;
		}

		/// <summary>
		/// Unlike the on state, the off-state highlighted background defaults to a value different
		/// from OffBackColor, so the off state does show a change when highlighted with defaults.
		/// </summary>
		public static readonly BindableProperty OffBackHilightedColorProperty =
			BindableProperty.Create(
				nameof(OffBackHilightedColor),
				typeof(Color),
				typeof(ISwitchButton),
				Color.FromArgb("#38374D"),
				defaultBindingMode: BindingMode.OneWay,
				propertyChanged: (bindable, oldvalue, newvalue) =>
				{
					HMDebug.Verify(bindable is IElement);
					((IElement)bindable).InvalidateMeasure();
				}
			);
		/// <summary>
		/// 关闭状态高亮背景色
		/// </summary>
		Color OffBackHilightedColor
		{
			get;
			set;
		}

		/// <summary>
		/// All four foreground colours (on and off, normal and highlighted) share the same default.
		/// By default the foreground element therefore does not change with state, and only the
		/// background colours tell the states apart.
		/// </summary>
		public static readonly BindableProperty OnColorProperty =
			BindableProperty.Create(
				nameof(OnColor),
				typeof(Color),
				typeof(ISwitchButton),
				Color.FromArgb("#FFFFFF"),
				defaultBindingMode: BindingMode.OneWay,
				propertyChanged: (bindable, oldvalue, newvalue) =>
				{
					HMDebug.Verify(bindable is IElement);
					((IElement)bindable).InvalidateMeasure();
				}
			);
		/// <summary>
		/// 开启时元素颜色
		/// </summary>
		Color OnColor
		{
			get;
			set;
		}

		public static readonly BindableProperty OnHilightedColorProperty =
			BindableProperty.Create(
				nameof(OnHilightedColor),
				typeof(Color),
				typeof(ISwitchButton),
				Color.FromArgb("#FFFFFF"),
				defaultBindingMode: BindingMode.OneWay,
				propertyChanged: (bindable, oldvalue, newvalue) =>
				{
					HMDebug.Verify(bindable is IElement);
					((IElement)bindable).InvalidateMeasure();
				}
			);
		/// <summary>
		/// 开启时元素高亮颜色
		/// </summary>
		Color OnHilightedColor
		{
			get;
			set;
		}

		public static readonly BindableProperty OffColorProperty =
			BindableProperty.Create(
				nameof(OffColor),
				typeof(Color),
				typeof(ISwitchButton),
				Color.FromArgb("#FFFFFF"),
				defaultBindingMode: BindingMode.OneWay,
				propertyChanged: (bindable, oldvalue, newvalue) =>
				{
					HMDebug.Verify(bindable is IElement);
					((IElement)bindable).InvalidateMeasure();
				}
			);
		Color OffColor
		{
			get;
			set;
		}

		public static readonly BindableProperty OffHilightedColorProperty =
			BindableProperty.Create(
				nameof(OffHilightedColor),
				typeof(Color),
				typeof(ISwitchButton),
				Color.FromArgb("#FFFFFF"),
				defaultBindingMode: BindingMode.OneWay,
				propertyChanged: (bindable, oldvalue, newvalue) =>
				{
					HMDebug.Verify(bindable is IElement);
					((IElement)bindable).InvalidateMeasure();
				}
			);
		Color OffHilightedColor
		{
			get;
			set;
		}
	}
}
