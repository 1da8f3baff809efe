/*
 * Declares a command and its parameter as bindable properties owned by ICommandElement; both
 * default to null, have no change callback, and leave invoking the command to implementers.
 */
using System.Windows.Input;
using ELBELIA.Debug;
using Microsoft.Maui;
using Microsoft.Maui.Controls;

namespace ELBELIA.Components.Maui.Interfaces
{
    internal interface ICommandElement
    {
        #region BindableProperty

        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(ICommandElement), null);
        public ICommand Command { get; set; }

        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(ICommandElement), null);
        public object CommandParameter { get; set; }
        
        #endregion
    }
}
