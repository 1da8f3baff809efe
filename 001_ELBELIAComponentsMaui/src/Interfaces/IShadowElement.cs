/*
 * Declares the shadow settings an element can expose through bindings: colour, blur amount and
 * offset, each stored in a static BindableProperty owned by this interface. Changing any of them
 * runs a callback that checks the target is an IElement and requests a new measure.
 */
using ELBELIA.Debug;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace ELBELIA.Components.Maui.Interfaces
{
	internal interface IShadowElement : IElement
	{
		public static readonly BindableProperty ShadowColorProperty =
			BindableProperty.Create(
				nameof(ShadowColor),
				typeof(Color),
				typeof(IShadowElement),
				new Color(255, 0, 63, 255),
				defaultBindingMode: BindingMode.OneWay,
				propertyChanged: (bindable, oldValue, newValue) =>
				{
					HMDebug.Verify(bindable is IElement);
					((IElement)bindable).InvalidateMeasure();
				}
			);
		Color ShadowColor
		{
			get;
			set;
		}


		public static readonly BindableProperty ShadowBlurProperty =
			BindableProperty.Create(
				nameof(ShadowBlur),
				typeof(float),
				typeof(IShadowElement),
				20f,
				defaultBindingMode: BindingMode.OneWay,
				propertyChanged: (bindable, oldValue, newValue) =>
				{
					HMDebug.Verify(bindable is IElement);
					((IElement)bindable).InvalidateMeasure();
				}
			);
		float ShadowBlur
		{
			get;
			set;
		}

		/// <summary>
		/// The default offset is zero in both directions, so the shadow is not shifted and spreads
		/// only by the blur.
		/// </summary>
		public static readonly BindableProperty ShadowOffsetProperty =
			BindableProperty.Create(
				nameof(ShadowOffset),
				typeof(SizeF),
				typeof(IShadowElement),
				new SizeF(0, 0),
				defaultBindingMode: BindingMode.OneWay,
				propertyChanged: (bindable, oldValue, newValue) =>
				{
					HMDebug.Verify(bindable is IElement);
					((IElement)bindable).InvalidateMeasure();
				}
			);
		SizeF ShadowOffset
		{
			get;
			set;
		}
	}
}
