/*
 * Declares the bindable settings of a color-editing control as an interface that extends IElement.
 * Each setting pairs a static BindableProperty field, registered with IColorEditor as owner, with
 * an instance property that implementers must supply. Every registration uses OneWay binding and
 * the same change callback, which checks that the target is an IElement and then calls
 * InvalidateMeasure. Changing any setting, even a pure color, therefore asks layout to measure the
 * element again. Defaults cover the frame, an eight-color palette, the title, a close image, a hex
 * label and entry, and an illegal-value label.
 */
using System.Collections.Generic;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using ELBELIA.Debug;

namespace ELBELIA.Components.Maui.Interfaces
{
    /// <summary>
    /// Static fields inside an interface need C# 8 or later. The property declarations have no
    /// bodies, so each implementer writes its own accessors, and how they reach the
    /// BindableProperty fields is up to that implementer.
    /// </summary>
    internal interface IColorEditor : IElement
    {
        #region BindableProperty

        /// <summary>
        /// The callback runs after the stored value has changed. If the bindable is not an
        /// IElement, the cast after the check throws InvalidCastException. A hex string with six
        /// digits, as here, yields a fully opaque color.
        /// </summary>
        public static readonly BindableProperty BorderColorProperty = BindableProperty.Create(nameof(BorderColor), typeof(Color), typeof(IColorEditor), Color.FromArgb("#38374D"), BindingMode.OneWay, null, (bindable, oldValue, newValue) =>
        {
            HMDebug.Verify(bindable is IElement);
            ((IElement)bindable).InvalidateMeasure();
        });
        public Color BorderColor { get; set; }

        public static readonly BindableProperty BackgroundColorProperty = BindableProperty.Create(nameof(BackgroundColor), typeof(Color), typeof(IColorEditor), Color.FromArgb("#262533"), BindingMode.OneWay, null, (bindable, oldValue, newValue) =>
        {
            HMDebug.Verify(bindable is IElement);
            ((IElement)bindable).InvalidateMeasure();
        });
        public Color BackgroundColor { get; set; }

        /// <summary>
        /// CornerRadius is declared as int, so the default must be an int literal;
        /// BindableProperty.Create rejects a default whose type does not match the declared return
        /// type.
        /// </summary>
        public static readonly BindableProperty CornerRadiusProperty = BindableProperty.Create(nameof(CornerRadius), typeof(int), typeof(IColorEditor), 16, BindingMode.OneWay, null, (bindable, oldValue, newValue) =>
        {
            HMDebug.Verify(bindable is IElement);
            ((IElement)bindable).InvalidateMeasure();
        });
        public int CornerRadius { get; set; }

        /// <summary>
        /// The eight-color default list is created once, when the static field initializes, so
        /// every element that never sets ColorList reads that same List object. Assigning a new
        /// list fires the callback, but adding to or removing from the list does not, because the
        /// property value itself stays the same object.
        /// </summary>
        public static readonly BindableProperty ColorListProperty = BindableProperty.Create(nameof(ColorList), typeof(List<Color>), typeof(IColorEditor), new List<Color> { Color.FromArgb("#FF0000"), Color.FromArgb("#FF6E01"), Color.FromArgb("#FFF500"), Color.FromArgb("#05FF00"), Color.FromArgb("#00FFF0"), Color.FromArgb("#0029FF"), Color.FromArgb("#7C13FF"), Color.FromArgb("#DB00FF") }, BindingMode.OneWay, null, (bindable, oldValue, newValue) =>
        {
            HMDebug.Verify(bindable is IElement);
            ((IElement)bindable).InvalidateMeasure();
        });
        public List<Color> ColorList { get; set; }

        /// <summary>
        /// With OneWay, a binding pushes values from its source into CurrentColor but not back. A
        /// caller that needs the editor's chosen color returned to its view model must request
        /// TwoWay on the binding itself. The default is opaque white.
        /// </summary>
        public static readonly BindableProperty CurrentColorProperty = BindableProperty.Create(nameof(CurrentColor), typeof(Color), typeof(IColorEditor), Color.FromArgb("#FFFFFF"), BindingMode.OneWay, null, (bindable, oldValue, newValue) =>
        {
            HMDebug.Verify(bindable is IElement);
            ((IElement)bindable).InvalidateMeasure();
        });
        public Color CurrentColor { get; set; }

        public static readonly BindableProperty IsIllegalProperty = BindableProperty.Create(nameof(IsIllegal), typeof(bool), typeof(IColorEditor), false, BindingMode.OneWay, null, (bindable, oldValue, newValue) =>
        {
            HMDebug.Verify(bindable is IElement);
            ((IElement)bindable).InvalidateMeasure();
        });
        public bool IsIllegal { get; set; }

        public static readonly BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(IColorEditor), string.Empty, BindingMode.OneWay, null, (bindable, oldValue, newValue) =>
        {
            HMDebug.Verify(bindable is IElement);
            ((IElement)bindable).InvalidateMeasure();
        });
        public string Title { get; set; }

        public static readonly BindableProperty TitleColorProperty = BindableProperty.Create(nameof(TitleColor), typeof(Color), typeof(IColorEditor), Color.FromArgb("#FFFFFF"), BindingMode.OneWay, null, (bindable, oldValue, newValue) =>
        {
            HMDebug.Verify(bindable is IElement);
            ((IElement)bindable).InvalidateMeasure();
        });
        public Color TitleColor { get; set; }

        /// <summary>
        /// The f suffix makes 20f a float to match typeof(float). A bare 20 would be an int and
        /// fail the same type check when the static field initializes.
        /// </summary>
        public static readonly BindableProperty TitleFontSizeProperty = BindableProperty.Create(nameof(TitleFontSize), typeof(float), typeof(IColorEditor), 20f, BindingMode.OneWay, null, (bindable, oldValue, newValue) =>
        {
            HMDebug.Verify(bindable is IElement);
            ((IElement)bindable).InvalidateMeasure();
        });
        public float TitleFontSize { get; set; }

        /// <summary>
        /// Holds a file name as a plain string rather than an ImageSource, so turning it into an
        /// image is left to whichever control reads the property.
        /// </summary>
        public static readonly BindableProperty CloseImageSourceProperty = BindableProperty.Create(nameof(CloseImageSource), typeof(string), typeof(IColorEditor), "close.png", BindingMode.OneWay, null, (bindable, oldValue, newValue) =>
        {
            HMDebug.Verify(bindable is IElement);
            ((IElement)bindable).InvalidateMeasure();
        });
        public string CloseImageSource { get; set; }

        public static readonly BindableProperty HexLabelTextProperty = BindableProperty.Create(nameof(HexLabelText), typeof(string), typeof(IColorEditor), "Hex", BindingMode.OneWay, null, (bindable, oldValue, newValue) =>
        {
            HMDebug.Verify(bindable is IElement);
            ((IElement)bindable).InvalidateMeasure();
        });
        public string HexLabelText { get; set; }

        public static readonly BindableProperty HexLabelColorProperty = BindableProperty.Create(nameof(HexLabelColor), typeof(Color), typeof(IColorEditor), Color.FromArgb("#FFFFFF"), BindingMode.OneWay, null, (bindable, oldValue, newValue) =>
        {
            HMDebug.Verify(bindable is IElement);
            ((IElement)bindable).InvalidateMeasure();
        });
        public Color HexLabelColor { get; set; }

        public static readonly BindableProperty HexLabelFontSizeProperty = BindableProperty.Create(nameof(HexLabelFontSize), typeof(float), typeof(IColorEditor), 16f, BindingMode.OneWay, null, (bindable, oldValue, newValue) =>
        {
            HMDebug.Verify(bindable is IElement);
            ((IElement)bindable).InvalidateMeasure();
        });
        public float HexLabelFontSize { get; set; }

        public static readonly BindableProperty HexEntryColorProperty = BindableProperty.Create(nameof(HexEntryColor), typeof(Color), typeof(IColorEditor), Color.FromArgb("#EAE8FC"), BindingMode.OneWay, null, (bindable, oldValue, newValue) =>
        {
            HMDebug.Verify(bindable is IElement);
            ((IElement)bindable).InvalidateMeasure();
        });
        public Color HexEntryColor { get; set; }

        public static readonly BindableProperty HexEntryFontSizeProperty = BindableProperty.Create(nameof(HexEntryFontSize), typeof(float), typeof(IColorEditor), 14f, BindingMode.OneWay, null, (bindable, oldValue, newValue) =>
        {
            HMDebug.Verify(bindable is IElement);
            ((IElement)bindable).InvalidateMeasure();
        });
        public float HexEntryFontSize { get; set; }

        public static readonly BindableProperty HexEntryBackgroundColorProperty = BindableProperty.Create(nameof(HexEntryBackgroundColor), typeof(Color), typeof(IColorEditor), Color.FromArgb("#201F2B"), BindingMode.OneWay, null, (bindable, oldValue, newValue) =>
        {
            HMDebug.Verify(bindable is IElement);
            ((IElement)bindable).InvalidateMeasure();
        });
        public Color HexEntryBackgroundColor { get; set; }

        public static readonly BindableProperty HexEntryPlaceholderProperty = BindableProperty.Create(nameof(HexEntryPlaceholder), typeof(string), typeof(IColorEditor), "#HexColor", BindingMode.OneWay, null, (bindable, oldValue, newValue) =>
        {
            HMDebug.Verify(bindable is IElement);
            ((IElement)bindable).InvalidateMeasure();
        });
        public string HexEntryPlaceholder { get; set; }
        
        /// <summary>
        /// The default of 7 fits one '#' plus six hex digits; for example, "#FF0000" from the
        /// palette is 7 characters. No validateValue is passed, so this registration also accepts
        /// zero or negative lengths.
        /// </summary>
        public static readonly BindableProperty HexEntryMaxLengthProperty = BindableProperty.Create(nameof(HexEntryMaxLength), typeof(int), typeof(IColorEditor), 7, BindingMode.OneWay, null, (bindable, oldValue, newValue) =>
        {
            HMDebug.Verify(bindable is IElement);
            ((IElement)bindable).InvalidateMeasure();
        });
        public int HexEntryMaxLength { get; set; }

        /// <summary>
        /// Uses the named Colors.Red instead of a hex string. It is the same opaque red as
        /// "#FF0000" in the default palette.
        /// </summary>
        public static readonly BindableProperty IllegalLabelColorProperty = BindableProperty.Create(nameof(IllegalLabelColor), typeof(Color), typeof(IColorEditor), Colors.Red, BindingMode.OneWay, null, (bindable, oldValue, newValue) =>
        {
            HMDebug.Verify(bindable is IElement);
            ((IElement)bindable).InvalidateMeasure();
        });
        public Color IllegalLabelColor { get; set; }

        public static readonly BindableProperty IllegalLabelFontSizeProperty = BindableProperty.Create(nameof(IllegalLabelFontSize), typeof(float), typeof(IColorEditor), 14f, BindingMode.OneWay, null, (bindable, oldValue, newValue) =>
        {
            HMDebug.Verify(bindable is IElement);
            ((IElement)bindable).InvalidateMeasure();
        });
        public float IllegalLabelFontSize { get; set; }

        #endregion
    }
}
