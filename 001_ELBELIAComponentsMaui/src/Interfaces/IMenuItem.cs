/*
 * Declares the bindable row height and item colors for a menu item, on top of the background and
 * font members it inherits. Each change callback checks the target against IElement, not
 * IMenuItem, and calls InvalidateMeasure through that interface.
 */
using ELBELIA.Debug;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace ELBELIA.Components.Maui.Interfaces;

internal interface IMenuItem : IBackElement, IFontElement
{
    /// <summary>
    /// Positional arguments set the default 50f, TwoWay binding and no validateValue, followed by
    /// the change callback. Keep 50f a float literal to match typeof(float).
    /// </summary>
    public static readonly BindableProperty RowHeightProperty = BindableProperty.Create(nameof(RowHeight), typeof(float), typeof(IMenuItem), 50f, BindingMode.TwoWay, null, (bindable, oldvalue, newvalue) =>
    {
        HMDebug.Verify(bindable is IElement);
        ((IElement)bindable).InvalidateMeasure();
    });

    public static readonly BindableProperty ItemBackColorProperty = BindableProperty.Create(nameof(ItemBackColor), typeof(Color), typeof(IMenuItem), Colors.White, defaultBindingMode: BindingMode.TwoWay, propertyChanged: (bindable, oldvalue, newvalue) =>
    {
        HMDebug.Verify(bindable is IElement);
        ((IElement)bindable).InvalidateMeasure();
    });

    public static readonly BindableProperty SelectedItemColorProperty = BindableProperty.Create(nameof(SelectedItemColor), typeof(Color), typeof(IMenuItem), Colors.LightGray, defaultBindingMode: BindingMode.TwoWay, propertyChanged: (bindable, oldvalue, newvalue) =>
    {
        HMDebug.Verify(bindable is IElement);
        ((IElement)bindable).InvalidateMeasure();
    });

    float RowHeight { get; set; }
    Color ItemBackColor { get; set; }
    Color SelectedItemColor { get; set; }
}
