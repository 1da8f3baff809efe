/*
 * Gives controls a shared refresh path and a helper for declaring bindable properties.
 * InvalidateMeasure forwards to OnPropertyChanged, and implementers can replace either default
 * member. Refresh and NoRefresh are ready-made change callbacks, and CreateProperty wires in
 * Refresh whenever no callback is supplied.
 */
using System;
using System.Runtime.CompilerServices;
using ELBELIA.Debug;
using Microsoft.Maui.Controls;

namespace ELBELIA.Components.Maui.Interfaces
{
    internal interface IElement
    {
        /// <summary>
        /// The default body is empty, so an implementing type supplies its own to react to changes.
        /// </summary>
        public void OnPropertyChanged() { }

        public void InvalidateMeasure() {
            OnPropertyChanged();
        }

        //以下の様な個別のメソッドでもOK
        protected static void Refresh(BindableObject bindable, object oldValue, object newValue)
        {
            // The cast is needed because default interface members can be called only through an
            // interface-typed reference.
            HMDebug.Verify(bindable is IElement);
            ((IElement)bindable).InvalidateMeasure();
        }

        /// <summary>
        /// Pass this as propertyChanged to CreateProperty to opt out of refreshing, since a null
        /// callback is replaced by Refresh.
        /// </summary>
        protected static void NoRefresh(BindableObject bindable, object oldValue, object newValue)
        {
        }

        //INPC機構を省略してBindablePropertyを作成する。
        //bindingModeはデフォルトでTwoWay(Vlue <=> UI)
        //buindabilityを省略するとこのinterfaceを実装しているElementがInvalidateMeasure()を呼び出す
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected static BindableProperty CreateProperty(string propertyName, Type returnType, Type declaringType, object? defaultValue = default, BindableProperty.BindingPropertyChangedDelegate? propertyChanged = default,
            BindingMode defaultBindingMode = BindingMode.TwoWay, BindableProperty.ValidateValueDelegate? pValidateValue = default, BindableProperty.BindingPropertyChangingDelegate? propertyChanging = default,
            BindableProperty.CoerceValueDelegate? pCoerceValue = default, BindableProperty.CreateDefaultValueDelegate? dDefaultValueCreator = default)
        {
            propertyChanged ??= Refresh;
            return BindableProperty.Create(propertyName, returnType, declaringType, defaultValue, defaultBindingMode, pValidateValue, propertyChanged, propertyChanging, pCoerceValue, dDefaultValueCreator);
        }
    }
}
