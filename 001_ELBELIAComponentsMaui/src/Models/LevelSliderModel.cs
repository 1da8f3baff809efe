using Microsoft.Maui.Graphics;
#if WINDOWS
using Microsoft.UI.Xaml;
#endif

namespace ELBELIA.Components.Maui.Models;

public class LevelSliderModel : BindableObject
{
    public static readonly BindableProperty NameProperty = BindableProperty.Create("Name", typeof(string), typeof(LevelSliderModel), defaultValue: string.Empty);
    public static readonly BindableProperty KeyProperty = BindableProperty.Create("Key", typeof(string), typeof(LevelSliderModel), defaultValue: string.Empty);
    public static readonly BindableProperty ValueProperty = BindableProperty.Create("Value", typeof(string), typeof(LevelSliderModel), defaultValue: string.Empty);

    public LevelSliderModel()
    {
        Name = string.Empty;
        Key = string.Empty;
        Value = string.Empty;
    }

    public LevelSliderModel(string name, string value)
    {
        Name = name;
        Value = value;
    }

    public LevelSliderModel(string name, string key, string value)
    {
        Name = name;
        Key = key;
        Value = value;
    }

    /// <summary>
    /// Name
    /// </summary>
    public string Name
    {
        get { return (string)GetValue(NameProperty); }

        set { SetValue(NameProperty, value); }
    }

    /// <summary>
    /// Key
    /// </summary>
    public string Key
    {
        get { return (string)GetValue(KeyProperty); }

        set { SetValue(KeyProperty, value); }
    }

    /// <summary>
    /// Value
    /// </summary>
    public string Value
    {
        get { return (string)GetValue(ValueProperty); }

        set { SetValue(ValueProperty, value); }
    }
}
