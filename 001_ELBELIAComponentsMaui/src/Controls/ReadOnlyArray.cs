using System.Collections.ObjectModel;

namespace ELBELIA.Components.Maui.Controls;

/// <summary>A read-only list over an array (the selected views handed to SwitchableView.SelectionViewsChanged).</summary>
public sealed class ReadOnlyArray<T> : ReadOnlyCollection<T>
{
    public ReadOnlyArray(T[] items) : base(items)
    {
    }
}
