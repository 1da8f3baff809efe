/*
 * A tab view's shared styling and behaviour settings are declared here as bindable properties.
 * They live on an interface extending IElement, and each has a matching instance property that
 * implementers must supply. All the bindables use one-way binding and the same change handler. The
 * handler checks through HMDebug that the target is an ITabViewElement, then calls
 * InvalidateMeasure. So any change, colours included, triggers a new measure pass rather than only
 * a redraw.
 */
using ELBELIA.Debug;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Layouts;

namespace ELBELIA.Components.Maui.Interfaces
{
    internal interface ITabViewElement : IElement
    {
        /// <summary>
        /// The default must match the declared return type, which is why it is written 16f and not
        /// 16. BindableProperty.Create rejects a default that cannot be assigned to typeof(float).
        /// </summary>
        public static readonly BindableProperty FontSizeProperty = BindableProperty.Create(
            nameof(FontSize),
            typeof(float),
            typeof(ITabViewElement),
            16f,
            BindingMode.OneWay,
            propertyChanged: (bindable, oldValue, newValue) =>
            {
                // The Verify call is only a diagnostic check. If bindable were not an
                // ITabViewElement, the cast on the next line would still throw
                // InvalidCastException.
                HMDebug.Verify(bindable is ITabViewElement);
                ((ITabViewElement)bindable).InvalidateMeasure();
            }
        );
        /// <summary>
        /// Colour defaults are parsed from ARGB hex strings, and the leading FF makes them fully
        /// opaque.
        /// </summary>
        public static readonly BindableProperty TabColorProperty = BindableProperty.Create(
            nameof(TabColor),
            typeof(Color),
            typeof(ITabViewElement),
            Color.FromArgb("#FF201F2B"),
            BindingMode.OneWay,
            propertyChanged: (bindable, oldValue, newValue) =>
            {
                HMDebug.Verify(bindable is ITabViewElement);
                ((ITabViewElement)bindable).InvalidateMeasure();
            }
        );
        /// <summary>
        /// The selected-tab colour has its own default, separate from TabColor, and it triggers the
        /// same re-measure when changed.
        /// </summary>
        public static readonly BindableProperty SelectTabColorProperty = BindableProperty.Create(
            nameof(SelectTabColor),
            typeof(Color),
            typeof(ITabViewElement),
            Color.FromArgb("#FF6506FF"),
            BindingMode.OneWay,
            propertyChanged: (bindable, oldValue, newValue) =>
            {
                HMDebug.Verify(bindable is ITabViewElement);
                ((ITabViewElement)bindable).InvalidateMeasure();
            }
        );
        public static readonly BindableProperty FontColorProperty = BindableProperty.Create(
            nameof(FontColor),
            typeof(Color),
            typeof(ITabViewElement),
            Color.FromArgb("#FF67658C"),
            BindingMode.OneWay,
            propertyChanged: (bindable, oldValue, newValue) =>
            {
                HMDebug.Verify(bindable is ITabViewElement);
                ((ITabViewElement)bindable).InvalidateMeasure();
            }
        );
        /// <summary>
        /// Unlike the other colours, this default uses a named colour constant instead of a hex
        /// string.
        /// </summary>
        public static readonly BindableProperty FontHighlightColorProperty = BindableProperty.Create(
            nameof(FontHighlightColor),
            typeof(Color),
            typeof(ITabViewElement),
            Colors.White,
            BindingMode.OneWay,
            propertyChanged: (bindable, oldValue, newValue) =>
            {
                HMDebug.Verify(bindable is ITabViewElement);
                ((ITabViewElement)bindable).InvalidateMeasure();
            }
        );
        /// <summary>
        /// The height defaults are floats: 40f for the tab, 4f for the indicator and 1f for the
        /// underline. Each must stay a float literal to pass the type check.
        /// </summary>
        public static readonly BindableProperty TabHeightProperty = BindableProperty.Create(
            nameof(TabHeight),
            typeof(float),
            typeof(ITabViewElement),
            40f,
            BindingMode.OneWay,
            propertyChanged: (bindable, oldValue, newValue) =>
            {
                HMDebug.Verify(bindable is ITabViewElement);
                ((ITabViewElement)bindable).InvalidateMeasure();
            }
        );
        public static readonly BindableProperty TabIndicatorHeightProperty = BindableProperty.Create(
            nameof(TabIndicatorHeight),
            typeof(float),
            typeof(ITabViewElement),
            4f,
            BindingMode.OneWay,
            propertyChanged: (bindable, oldValue, newValue) =>
            {
                HMDebug.Verify(bindable is ITabViewElement);
                ((ITabViewElement)bindable).InvalidateMeasure();
            }
        );
        public static readonly BindableProperty TabUnderLineHeightProperty = BindableProperty.Create(
            nameof(TabUnderLineHeight),
            typeof(float),
            typeof(ITabViewElement),
            1f,
            BindingMode.OneWay,
            propertyChanged: (bindable, oldValue, newValue) =>
            {
                HMDebug.Verify(bindable is ITabViewElement);
                ((ITabViewElement)bindable).InvalidateMeasure();
            }
        );
        /// <summary>
        /// The unsigned type requires the u suffix on the default of 200. A plain int default would
        /// not match typeof(uint).
        /// </summary>
        public static readonly BindableProperty AnimationDurationProperty = BindableProperty.Create(
            nameof(AnimationDuration),
            typeof(uint),
            typeof(ITabViewElement),
            200u,
            BindingMode.OneWay,
            propertyChanged: (bindable, oldValue, newValue) =>
            {
                HMDebug.Verify(bindable is ITabViewElement);
                ((ITabViewElement)bindable).InvalidateMeasure();
            }
        );
        /// <summary>
        /// Both scroll bar visibilities default to Never.
        /// </summary>
        public static readonly BindableProperty VerticalScrollBarVisibilityProperty = BindableProperty.Create(
            nameof(VerticalScrollBarVisibility),
            typeof(ScrollBarVisibility),
            typeof(ITabViewElement),
            ScrollBarVisibility.Never,
            BindingMode.OneWay,
            propertyChanged: (bindable, oldValue, newValue) =>
            {
                HMDebug.Verify(bindable is ITabViewElement);
                ((ITabViewElement)bindable).InvalidateMeasure();
            }
        );
        public static readonly BindableProperty HorizontalScrollBarVisibilityProperty = BindableProperty.Create(
            nameof(HorizontalScrollBarVisibility),
            typeof(ScrollBarVisibility),
            typeof(ITabViewElement),
            ScrollBarVisibility.Never,
            BindingMode.OneWay,
            propertyChanged: (bindable, oldValue, newValue) =>
            {
                HMDebug.Verify(bindable is ITabViewElement);
                ((ITabViewElement)bindable).InvalidateMeasure();
            }
        );
        /// <summary>
        /// Defaults to false, and toggling it invalidates measure like every other property here.
        /// </summary>
        public static readonly BindableProperty OnlyShowTabHeadProperty = BindableProperty.Create(
            nameof(OnlyShowTabHead),
            typeof(bool),
            typeof(ITabViewElement),
            false,
            BindingMode.OneWay,
            propertyChanged: (bindable, oldValue, newValue) =>
            {
                HMDebug.Verify(bindable is ITabViewElement);
                ((ITabViewElement)bindable).InvalidateMeasure();
            }
        );
        /// <summary>
        /// The name is a string literal because this interface declares no FontWeight member, so
        /// nameof could not be used. The value is an int defaulting to 600, and it can only be
        /// reached through this BindableProperty.
        /// </summary>
        public static readonly BindableProperty FontWeightProperty = BindableProperty.Create(
            "FontWeight",
            typeof(int),
            typeof(ITabViewElement),
            600,
            BindingMode.OneWay,
            propertyChanged: (bindable, oldValue, newValue) =>
            {
                HMDebug.Verify(bindable is ITabViewElement);
                ((ITabViewElement)bindable).InvalidateMeasure();
            }
        );
        /// <summary>
        /// These members hold no storage of their own; implementers provide it. Each member's type
        /// must match its BindableProperty's return type, for example float for FontSize and Color
        /// for TabColor.
        /// </summary>
        float FontSize { get; set; }
        Color TabColor { get; set; }
        Color SelectTabColor { get; set; }

        Color FontColor { get; set; }

        Color FontHighlightColor { get; set; }

        float TabHeight { get; set; }

        float TabIndicatorHeight { get; set; }
        float TabUnderLineHeight { get; set; }

        /// <summary>
        /// Declared as uint to match AnimationDurationProperty's typeof(uint) and its 200u default.
        /// </summary>
        uint AnimationDuration { get; set; }

        bool OnlyShowTabHead { get; set; }

        /// <summary>
        /// Both scroll bar members use ScrollBarVisibility, matching their bindables, which default
        /// to Never.
        /// </summary>
        ScrollBarVisibility VerticalScrollBarVisibility { get; set; }

        ScrollBarVisibility HorizontalScrollBarVisibility { get; set; }
    }

}
