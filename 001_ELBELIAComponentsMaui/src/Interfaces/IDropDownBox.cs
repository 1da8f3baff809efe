/*
 * Declares bindable properties for a drop-down control: background color, maximum height, selected
 * key and opening direction. Each property's change callback checks that the owner implements
 * IElement and then calls its InvalidateMeasure. By default that call forwards to
 * OnPropertyChanged, so any change reaches the implementer's refresh hook.
 */
using ELBELIA.Debug;

using ELBELIA.Components.Maui.Controls;
using Microsoft.Maui.Controls;

namespace ELBELIA.Components.Maui.Interfaces {
    internal interface IDropDownBox : IElement {
        public static readonly BindableProperty DropDownBackColorProperty =
            BindableProperty.Create(nameof(DropDownBackColor), typeof(Microsoft.Maui.Graphics.Color), typeof(IDropDownBox), Microsoft.Maui.Graphics.Colors.White, BindingMode.TwoWay, propertyChanged: (bindable, oldValue, newValue) => {
                HMDebug.Verify(bindable is IElement);
                ((IElement)bindable).InvalidateMeasure();
            });

        public static readonly BindableProperty DropDownMaxHeightProperty =
            BindableProperty.Create(nameof(DropDownMaxHeight), typeof(float), typeof(IDropDownBox), 400f, BindingMode.TwoWay, propertyChanged: (bindable, oldValue, newValue) => {
                HMDebug.Verify(bindable is IElement);
                ((IElement)bindable).InvalidateMeasure();
            });

        /// <summary>
        /// SelectedKey uses OneWayToSource, so a binding copies the control's value out to the
        /// source rather than pushing source values in. Its default is an empty string.
        /// </summary>
        public static readonly BindableProperty SelectedKeyProperty =
            BindableProperty.Create(nameof(SelectedKey), typeof(string), typeof(IDropDownBox), string.Empty, BindingMode.OneWayToSource, propertyChanged: (bindable, oldValue, newValue) => {
                HMDebug.Verify(bindable is IElement);
                ((IElement)bindable).InvalidateMeasure();
            });

        /// <summary>
        /// Defaults to ContextMenuDirection.BOTTOM, and a change triggers the same remeasure
        /// callback as the other properties.
        /// </summary>
        public static readonly BindableProperty DirectionProperty = BindableProperty.Create(nameof(Direction), typeof(ContextMenuDirection), typeof(IDropDownBox), ContextMenuDirection.BOTTOM, BindingMode.TwoWay, propertyChanged: (b,o,n) => { 
            HMDebug.Verify(b is IElement);
            ((IElement)b).InvalidateMeasure();
        });

        Microsoft.Maui.Graphics.Color DropDownBackColor { get; set; }

        float DropDownMaxHeight { get; set; }

        string SelectedKey { get; set; }

        ContextMenuDirection Direction { get; set; }
    }
}
