using Microsoft.Maui.Controls;
#if WINDOWS
using Microsoft.UI.Xaml;
#endif

namespace ELBELIA.Components.Maui.Models;

public class TabViewModel : BindableObject
{
    public ContentView pTabView;

    public static readonly BindableProperty NameProperty = BindableProperty.Create("Name", typeof(string), typeof(TabViewModel), defaultValue: string.Empty);

    public TabViewModel(string name, ContentView pContentView)
    {
        Name = name;
        pTabView = pContentView;
    }

    /// <summary>
    /// Name
    /// </summary>
    public string Name
    {
        get
        {
            Debug.HMDebug.Verify(GetValue(NameProperty) is string);
            return (string)GetValue(NameProperty);
        }

        set { SetValue(NameProperty, value); }
    }
}
