/*
 * Declares the bindable styling settings shared by icon buttons: a corner radius, a border width,
 * a scale factor, and icon, background and border colors for each of five states (enable, disable,
 * hover, press, selected). The BindableProperty fields are static members of the interface, so
 * every implementer shares the same registrations, defaults and TwoWay default binding mode. Every
 * change callback passes a check on the target's type to HMDebug.Verify and then calls
 * InvalidateMeasure on it, so a color change triggers the same response as a size change.
 */
using ELBELIA.Debug;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace ELBELIA.Components.Maui.Interfaces;

/// <summary>
/// Implementers must also supply InvalidateMeasure through IElement, because every callback below
/// casts the bindable to this interface and calls it.
/// </summary>
internal interface IIconButton : IElement
{
    /// <summary>
    /// After the name and types come positional arguments: the default 6f, TwoWay binding, then
    /// null for validateValue. The trailing nulls fill propertyChanging and coerceValue, so the
    /// binding system itself neither rejects nor adjusts any value.
    /// </summary>
    public static readonly BindableProperty CornerRadiusProperty = BindableProperty.Create(
      nameof(CornerRadius), typeof(float), typeof(IIconButton), 6f, BindingMode.TwoWay, null, propertyChanged: (b, o, n) =>
      {
          // Only the target's type is checked here. Unlike BorderWidth, the new value has no type
          // or range check, so a negative radius still reaches InvalidateMeasure.
          HMDebug.Verify(b is IIconButton);
          ((IIconButton)b).InvalidateMeasure();
      }, null, null);


    /// <summary>
    /// The default is written as 1f so that it is a float, matching typeof(float).
    /// </summary>
    public static readonly BindableProperty BorderWidthProperty =
      BindableProperty.Create(nameof(BorderWidth), typeof(float), typeof(IIconButton), 1f, BindingMode.TwoWay, null, propertyChanged: (b, o, n) =>
      {
          HMDebug.Verify(b is IIconButton);
          // This runs before the next check because the unboxing cast (float)n there needs a boxed
          // float. A boxed double or int would throw InvalidCastException instead.
          HMDebug.Verify(n is float);
          // Zero is accepted as a width and -1 is not.
          HMDebug.Verify((float)n >= 0);
          ((IIconButton)b).InvalidateMeasure();
      }, null, null);

    /// <summary>
    /// ScaleFactor is an int property with default 4, so its default literal and the casts in its
    /// callback use int rather than float.
    /// </summary>
    public static readonly BindableProperty ScaleFactorProperty =
       BindableProperty.Create(nameof(ScaleFactor), typeof(int), typeof(IIconButton), 4, BindingMode.TwoWay, null, propertyChanged: (b, o, n) =>
       {
           HMDebug.Verify(b is IIconButton);
           HMDebug.Verify(n is int);
           // A scale factor of 0 passes this check and reaches InvalidateMeasure. Only values
           // below zero, such as -1, fail it.
           HMDebug.Verify((int)n >= 0);
           ((IIconButton)b).InvalidateMeasure();
       }, null, null);

    /// <summary>
    /// The color properties use named arguments, leaving validateValue, propertyChanging and
    /// coerceValue unset. Their callbacks check only the target's type, not the new Color value.
    /// </summary>
    public static readonly BindableProperty EnableIconColorProperty = BindableProperty.Create(
        nameof(EnableIconColor),
        typeof(Color),
        typeof(IIconButton),
       Colors.White,
        defaultBindingMode: BindingMode.TwoWay,
        propertyChanged: (b, o, n) =>
        {
            HMDebug.Verify(b is IIconButton);
            ((IIconButton)b).InvalidateMeasure();
        });

    /// <summary>
    /// Color.FromArgb runs once, when the static field is initialized. The resulting Color object
    /// is the default shared by every instance that has no value of its own.
    /// </summary>
    public static readonly BindableProperty DisableIconColorProperty = BindableProperty.Create(
        nameof(DisableIconColor),
        typeof(Color),
        typeof(IIconButton),
        Color.FromArgb("#6D6D70"),
        defaultBindingMode: BindingMode.TwoWay,
        propertyChanged: (b, o, n) =>
        {
            HMDebug.Verify(b is IIconButton);
            ((IIconButton)b).InvalidateMeasure();
        });

    public static readonly BindableProperty HoverIconColorProperty = BindableProperty.Create(
       nameof(HoverIconColor),
       typeof(Color),
       typeof(IIconButton),
       Color.FromArgb("#FFFFFF"),
       defaultBindingMode: BindingMode.TwoWay,
       propertyChanged: (b, o, n) =>
       {
           HMDebug.Verify(b is IIconButton);
           ((IIconButton)b).InvalidateMeasure();
       });

    public static readonly BindableProperty SelectedIconColorProperty = BindableProperty.Create(
       nameof(SelectedIconColor),
       typeof(Color),
       typeof(IIconButton),
       Color.FromArgb("#FFFFFF"),
       defaultBindingMode: BindingMode.TwoWay,
       propertyChanged: (b, o, n) =>
       {
           HMDebug.Verify(b is IIconButton);
           ((IIconButton)b).InvalidateMeasure();
       });

    public static readonly BindableProperty PressIconColorProperty = BindableProperty.Create(
      nameof(PressIconColor),
      typeof(Color),
      typeof(IIconButton),
      Color.FromArgb("#8862FF"),
      defaultBindingMode: BindingMode.TwoWay,
      propertyChanged: (b, o, n) =>
      {
          HMDebug.Verify(b is IIconButton);
          ((IIconButton)b).InvalidateMeasure();
      });

    public static readonly BindableProperty EnableBackColorProperty = BindableProperty.Create(
     nameof(EnableBackColor),
     typeof(Color),
     typeof(IIconButton),
    Colors.Transparent,
    defaultBindingMode: BindingMode.TwoWay,
    propertyChanged: (b, o, n) =>
    {
        HMDebug.Verify(b is IIconButton);
        ((IIconButton)b).InvalidateMeasure();
    });

    public static readonly BindableProperty DisableBackColorProperty = BindableProperty.Create(
     nameof(DisableBackColor),
     typeof(Color),
     typeof(IIconButton),
     Colors.Transparent,
     defaultBindingMode: BindingMode.TwoWay,
     propertyChanged: (b, o, n) =>
     {
         HMDebug.Verify(b is IIconButton);
         ((IIconButton)b).InvalidateMeasure();
     });

    public static readonly BindableProperty HoverBackColorProperty = BindableProperty.Create(
       nameof(HoverBackColor),
       typeof(Color),
       typeof(IIconButton),
       Color.FromArgb("#596506FF"),
       defaultBindingMode: BindingMode.TwoWay,
       propertyChanged: (b, o, n) =>
       {
           HMDebug.Verify(b is IIconButton);
           ((IIconButton)b).InvalidateMeasure();
       });

    /// <summary>
    /// SelectedBackColor and PressBackColor start from the same default string, so those two states
    /// get equal backgrounds until one of them is set.
    /// </summary>
    public static readonly BindableProperty SelectedBackColorProperty = BindableProperty.Create(
       nameof(SelectedBackColor),
       typeof(Color),
       typeof(IIconButton),
       Color.FromArgb("#40258E"),
       defaultBindingMode: BindingMode.TwoWay,
       propertyChanged: (b, o, n) =>
       {
           HMDebug.Verify(b is IIconButton);
           ((IIconButton)b).InvalidateMeasure();
       });

    public static readonly BindableProperty PressBackColorProperty = BindableProperty.Create(
      nameof(PressBackColor),
      typeof(Color),
      typeof(IIconButton),
      Color.FromArgb("#40258E"),
      defaultBindingMode: BindingMode.TwoWay,
      propertyChanged: (b, o, n) =>
      {
          HMDebug.Verify(b is IIconButton);
          ((IIconButton)b).InvalidateMeasure();
      });

    public static readonly BindableProperty EnableBorderColorProperty = BindableProperty.Create(
     nameof(EnableBorderColor),
     typeof(Color),
     typeof(IIconButton),
     Colors.Transparent,
     defaultBindingMode: BindingMode.TwoWay,
     propertyChanged: (b, o, n) =>
     {
         HMDebug.Verify(b is IIconButton);
         ((IIconButton)b).InvalidateMeasure();
     });

    public static readonly BindableProperty DisableBorderColorProperty = BindableProperty.Create(
     nameof(DisableBorderColor),
     typeof(Color),
     typeof(IIconButton),
     Colors.Transparent,
     defaultBindingMode: BindingMode.TwoWay,
     propertyChanged: (b, o, n) =>
     {
         HMDebug.Verify(b is IIconButton);
         ((IIconButton)b).InvalidateMeasure();
     });

    public static readonly BindableProperty HoverBorderColorProperty = BindableProperty.Create(
       nameof(HoverBorderColor),
       typeof(Color),
       typeof(IIconButton),
       Color.FromArgb("#8862FF"),
       defaultBindingMode: BindingMode.TwoWay,
       propertyChanged: (b, o, n) =>
       {
           HMDebug.Verify(b is IIconButton);
           ((IIconButton)b).InvalidateMeasure();
       });

    /// <summary>
    /// Of the five border colors, only HoverBorderColor has a default other than
    /// Colors.Transparent.
    /// </summary>
    public static readonly BindableProperty SelectedBorderColorProperty = BindableProperty.Create(
       nameof(SelectedBorderColor),
       typeof(Color),
       typeof(IIconButton),
       Colors.Transparent,
       defaultBindingMode: BindingMode.TwoWay,
       propertyChanged: (b, o, n) =>
       {
           HMDebug.Verify(b is IIconButton);
           ((IIconButton)b).InvalidateMeasure();
       });

    public static readonly BindableProperty PressBorderColorProperty = BindableProperty.Create(
      nameof(PressBorderColor),
      typeof(Color),
      typeof(IIconButton),
      Colors.Transparent,
      defaultBindingMode: BindingMode.TwoWay,
      propertyChanged: (b, o, n) =>
      {
          HMDebug.Verify(b is IIconButton);
          ((IIconButton)b).InvalidateMeasure();
      });

    /// <summary>
    /// Each property name matches the nameof argument of its field above, and bindings and change
    /// notifications use that name. Renaming one side without the other breaks the pairing.
    /// </summary>
    float CornerRadius { get; set; }
    float BorderWidth { get; set; }
    /// <summary>
    /// This is declared as int to match typeof(int) in ScaleFactorProperty, unlike the two float
    /// sizes above it.
    /// </summary>
    int ScaleFactor { get; set; }
    Color EnableIconColor { get; set; }
    Color DisableIconColor { get; set; }
    Color HoverIconColor { get; set; }
    /// <summary>
    /// Press comes before Selected here, while the fields declare Selected first. The order has no
    /// effect, since properties pair with fields by name.
    /// </summary>
    Color PressIconColor { get; set; }
    Color SelectedIconColor { get; set; }
    Color EnableBackColor { get; set; }
    Color DisableBackColor { get; set; }
    Color HoverBackColor { get; set; }
    Color PressBackColor { get; set; }
    Color SelectedBackColor { get; set; }
    Color EnableBorderColor { get; set; }
    Color DisableBorderColor { get; set; }
    Color HoverBorderColor { get; set; }
    Color PressBorderColor { get; set; }
    Color SelectedBorderColor { get; set; }
}
