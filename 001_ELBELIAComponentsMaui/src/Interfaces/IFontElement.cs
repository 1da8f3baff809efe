/*
 * Declares font size, color and attributes as bindable properties for text-drawing controls. Each
 * change is routed through IElement.InvalidateMeasure, as in the other element interfaces.
 * FontAttributesConverter maps the MAUI attribute flags onto a Microsoft.Maui.Graphics font for
 * drawing.
 */
using ELBELIA.Debug;
using Microsoft.Maui.Controls;

namespace ELBELIA.Components.Maui.Interfaces {
    internal interface IFontElement : IElement {
        /// <summary>
        /// Size is stored as a float with a default of 14.
        /// </summary>
        public static readonly BindableProperty FontSizeProperty =
            BindableProperty.Create(nameof(FontSize), typeof(float), typeof(IFontElement), 14f, BindingMode.TwoWay, propertyChanged: (bindable, oldvalue, newvalue) => {
                HMDebug.Verify(bindable is IElement);
                ((IElement)bindable).InvalidateMeasure();
            });

        public static readonly BindableProperty FontColorProperty =
            BindableProperty.Create(nameof(FontColor), typeof(Microsoft.Maui.Graphics.Color), typeof(IFontElement), Microsoft.Maui.Graphics.Colors.White, BindingMode.TwoWay, propertyChanged: (bindable, oldvalue, newvalue) => {
                HMDebug.Verify(bindable is IElement);
                ((IElement)bindable).InvalidateMeasure();
            });

        /// <summary>
        /// Registered under the name FontAttribute, matching the interface property, even though
        /// the field is called FontAttributesProperty.
        /// </summary>
        public static readonly BindableProperty FontAttributesProperty =
            BindableProperty.Create(nameof(FontAttribute), typeof(FontAttributes), typeof(IFontElement), FontAttributes.None, BindingMode.TwoWay, propertyChanged: (bindable, oldvalue, newvalue) => {
                HMDebug.Verify(bindable is IElement);
                ((IElement)bindable).InvalidateMeasure();
            });

        static Microsoft.Maui.Graphics.Font FontAttributesConverter(FontAttributes font) {
            // Only the Bold flag is tested. Bold or Bold|Italic gives DefaultBold, while Italic
            // alone or None gives Default, so italic is not carried over.
            return ( ( font & FontAttributes.Bold ) == FontAttributes.Bold ) ? Microsoft.Maui.Graphics.Font.DefaultBold : Microsoft.Maui.Graphics.Font.Default;
        }
        
        float FontSize { get; set; }

        Microsoft.Maui.Graphics.Color FontColor { get; set; }

        FontAttributes FontAttribute { get; set; }
    }
}
