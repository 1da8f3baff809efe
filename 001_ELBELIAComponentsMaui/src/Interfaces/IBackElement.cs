/*
 * Declares shared bindable properties for an element's background, border, corner radius and
 * internal padding. Their change callbacks all follow one pattern: they check that the bindable is
 * an IElement, then call its InvalidateMeasure. So a change to any of the five, even a colour
 * change, asks for a new measure pass. The CLR properties at the end are the accessors each
 * implementer must supply.
 */
using Microsoft.Maui;
using Microsoft.Maui.Graphics;

namespace ELBELIA.Components.Maui.Interfaces;

internal interface IBackElement : IElement
{
    /// <summary>
    /// The default is parsed from a hex string by Color.FromRgba. Because declaringType is the
    /// interface, every implementing type shares this one property object.
    /// </summary>
    public static readonly BindableProperty BackColorProperty
        = BindableProperty.Create(
                      propertyName: "BackColor",
                      returnType: typeof(Color),
                      declaringType: typeof(IBackElement),
                      defaultValue: Color.FromRgba("#262533"),
                      propertyChanged: (bindable, oldvalue, newvalue) =>
                      {
                          // The bindable must implement IElement. The as-cast below yields null
                          // for any other type, and the call on it would then throw.
                          Debug.HMDebug.Verify(bindable is IElement);
                          (bindable as IElement).InvalidateMeasure();
                      });

    /// <summary>
    /// The default is Transparent, so no border shows even though BorderWidth defaults to 1.
    /// </summary>
    public static readonly BindableProperty BorderColorProperty
        = BindableProperty.Create(
                      propertyName: "BorderColor",
                      returnType: typeof(Color),
                      declaringType: typeof(IBackElement),
                      defaultValue: Colors.Transparent,
                      propertyChanged: (bindable, oldvalue, newvalue) =>
                      {
                          Debug.HMDebug.Verify(bindable is IElement);
                          (bindable as IElement).InvalidateMeasure();
                      });

    /// <summary>
    /// The default is written as 1.0f because BindableProperty.Create checks the default against
    /// returnType, and a plain double literal would not match typeof(float).
    /// </summary>
    public static readonly BindableProperty BorderWidthProperty
        = BindableProperty.Create(
                      propertyName: "BorderWidth",
                      returnType: typeof(float),
                      declaringType: typeof(IBackElement),
                      defaultValue: 1.0f,
                      propertyChanged: (bindable, oldvalue, newvalue) =>
                      {
                          Debug.HMDebug.Verify(bindable is IElement);
                          (bindable as IElement).InvalidateMeasure();
                      });

    public static readonly BindableProperty CornerRadiusProperty
        = BindableProperty.Create(
                      propertyName: "CornerRadius",
                      returnType: typeof(float),
                      declaringType: typeof(IBackElement),
                      defaultValue: 8.0f,
                      propertyChanged: (bindable, oldvalue, newvalue) =>
                      {
                          Debug.HMDebug.Verify(bindable is IElement);
                          (bindable as IElement).InvalidateMeasure();
                      });

    public static readonly BindableProperty InternalPaddingProperty
        = BindableProperty.Create(
                      propertyName: "InternalPadding",
                      returnType: typeof(float),
                      declaringType: typeof(IBackElement),
                      defaultValue: 15.0f,
                      propertyChanged: (bindable, oldvalue, newvalue) =>
                      {
                          Debug.HMDebug.Verify(bindable is IElement);
                          (bindable as IElement).InvalidateMeasure();
                      });

    /// <summary>
    /// The interface stores no values itself; implementers provide these accessors.
    /// </summary>
    Color BackColor { get; set; }
    Color BorderColor { get; set; }
    float BorderWidth { get; set; }
    float CornerRadius { get; set; }
    float InternalPadding { get; set; }
}
