/*
 * Declares the bindable styling and state contract for a selector-style button. It covers the
 * selected item's background, border colour, border width and corner radius, a current value, and
 * hover-bubble settings. Each property pairs a static BindableProperty owned by the interface with
 * an instance accessor that implementers supply. Every property-changed callback does the same two
 * things: it asserts that the target is an IElement, then calls InvalidateMeasure. So any change,
 * even a colour, makes the control measure itself again.
 */
using ELBELIA.Components.Maui.Controls;
using ELBELIA.Debug;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace ELBELIA.Components.Maui.Interfaces
{
	internal interface ISelectorButton : IElement
	{
		public static readonly BindableProperty SelectedItemBackColorProperty =
			BindableProperty.Create(
				nameof(SelectedItemBackColor),
				typeof(Color),
				typeof(ISelectorButton),
				Color.FromRgba("#3C1A7A"),
				defaultBindingMode: BindingMode.OneWay,
				propertyChanged: (bindable, oldvalue, newvalue) =>
				{
					// Verify only states the expectation. The explicit cast below it still throws
					// InvalidCastException if the bindable does not implement IElement.
					HMDebug.Verify(bindable is IElement);
					((IElement)bindable).InvalidateMeasure();
				}
			);
		/// <summary>
		/// 选定项背景色
		/// </summary>
		Color SelectedItemBackColor
		{
			get;
			set;
		}

		public static readonly BindableProperty SelectedItemBorderColorProperty =
			BindableProperty.Create(
				nameof(SelectedItemBorderColor),
				typeof(Color),
				typeof(ISelectorButton),
				Color.FromRgba("#FFFFFF"),
				defaultBindingMode: BindingMode.OneWay,
				propertyChanged: (bindable, oldvalue, newvalue) =>
				{
					HMDebug.Verify(bindable is IElement);
					((IElement)bindable).InvalidateMeasure();
				}
			);
		/// <summary>
		/// 选定项边框色
		/// </summary>
		Color SelectedItemBorderColor
		{
			get;
			set;
		}

		/// <summary>
		/// The default is written as a float literal because it must match the declared float type.
		/// </summary>
		public static readonly BindableProperty SelectedItemBorderWidthProperty =
			BindableProperty.Create(
				nameof(SelectedItemBorderWidth),
				typeof(float),
				typeof(ISelectorButton),
				1.0f,
				defaultBindingMode: BindingMode.OneWay,
				propertyChanged: (bindable, oldvalue, newvalue) =>
				{
					HMDebug.Verify(bindable is IElement);
					((IElement)bindable).InvalidateMeasure();
				}
			);
		/// <summary>
		/// 选定项边框宽度
		/// </summary>
		float SelectedItemBorderWidth
		{
			get;
			set;
		}

		public static readonly BindableProperty SelectedItemCornerRadiusProperty =
			BindableProperty.Create(
				nameof(SelectedItemCornerRadius),
				typeof(float),
				typeof(ISelectorButton),
				6.0f,
				defaultBindingMode: BindingMode.OneWay,
				propertyChanged: (bindable, oldvalue, newvalue) =>
				{
					HMDebug.Verify(bindable is IElement);
					((IElement)bindable).InvalidateMeasure();
				}
			);
		/// <summary>
		/// 选定项圆角半径
		/// </summary>
		float SelectedItemCornerRadius
		{
			get;
			set;
		}


		/// <summary>
		/// Unlike the other properties here, this one binds TwoWay by default, so when the control
		/// changes CurrentModel a plain binding writes the new value back to its source. It starts
		/// as an empty string, not null.
		/// </summary>
		public static readonly BindableProperty CurrentModelProperty =
			BindableProperty.Create(
				nameof(CurrentModel),
				typeof(string),
				typeof(ISelectorButton),
				string.Empty,
				defaultBindingMode: BindingMode.TwoWay,
				propertyChanged: (bindable, oldvalue, newvalue) =>
				{
					HMDebug.Verify(bindable is IElement);
					((IElement)bindable).InvalidateMeasure();
				}
			);
		string CurrentModel
		{
			get;
			set;
		}


		public static readonly BindableProperty ShowItemHoverBubbleProperty =
			BindableProperty.Create(
				nameof(ShowItemHoverBubble),
				typeof(bool),
				typeof(ISelectorButton),
				false,
				defaultBindingMode: BindingMode.OneWay,
				propertyChanged: (bindable, oldvalue, newvalue) =>
				{
					HMDebug.Verify(bindable is IElement);
					((IElement)bindable).InvalidateMeasure();
				}
			);
		/// <summary>
		/// 是否显示提示气泡
		/// </summary>
		bool ShowItemHoverBubble
		{
			get;
			set;
		}


		/// <summary>
		/// The enum comes from HoverBubbleBehavior, which is why the Controls namespace is
		/// imported. By default the tip is placed at the bottom centre.
		/// </summary>
		public static readonly BindableProperty HoverBubbleTipPositionProperty =
			BindableProperty.Create(
				nameof(HoverBubbleTipPosition),
				typeof(HoverBubbleBehavior.TIP_POSITION),
				typeof(ISelectorButton),
				HoverBubbleBehavior.TIP_POSITION.BOTTOM_CENTER,
				defaultBindingMode: BindingMode.OneWay,
				propertyChanged: (bindable, oldvalue, newvalue) =>
				{
					HMDebug.Verify(bindable is IElement);
					((IElement)bindable).InvalidateMeasure();
				}
			);
		/// <summary>
		/// 气泡的指示位置
		/// </summary>
		HoverBubbleBehavior.TIP_POSITION HoverBubbleTipPosition
		{
			get;
			set;
		}
	}
}
