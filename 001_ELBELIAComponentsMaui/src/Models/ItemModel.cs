using Microsoft.Maui.Graphics;
#if WINDOWS
using Microsoft.UI.Xaml;
#endif

namespace ELBELIA.Components.Maui.Models;

public class ItemModel : BindableObject
{
    public static readonly BindableProperty NameProperty = BindableProperty.Create("Name", typeof(string), typeof(ItemModel), defaultValue: string.Empty);
    public static readonly BindableProperty TranslatedNameProperty = BindableProperty.Create("TranslatedName", typeof(string), typeof(ItemModel), defaultValue: string.Empty);
    public static readonly BindableProperty SuffixTranslatedNameProperty = BindableProperty.Create("SuffixTranslatedName", typeof(string), typeof(ItemModel), defaultValue: string.Empty);
    public static readonly BindableProperty ValueProperty = BindableProperty.Create("Value", typeof(object), typeof(ItemModel));
    public static readonly BindableProperty IconProperty = BindableProperty.Create("Icon", typeof(string), typeof(ItemModel), defaultValue: string.Empty);
    public static readonly BindableProperty IconColorProperty = BindableProperty.Create("IconColor", typeof(Color), typeof(ItemModel), defaultValue: Colors.Transparent);

    public ItemModel()
    {
        Name = string.Empty;
        TranslatedName = string.Empty;
        SuffixTranslatedName = string.Empty;
        Value = string.Empty;
        Icon = string.Empty;
    }

    public ItemModel(string name)
    {
        Name = name;
        TranslatedName = name;
        SuffixTranslatedName = string.Empty;
        Value = string.Empty;
        Icon = string.Empty;
    }

    public ItemModel(string name, object value, string icon = "")
    {
        Name = name;
        TranslatedName = name;
        SuffixTranslatedName = string.Empty;
        Value = value;
        Icon = icon;
        IconColor = Colors.Transparent;
    }

    public ItemModel(string name, object value, string icon, Color iconColor)
    {
        Name = name;
        TranslatedName = name;
        SuffixTranslatedName = string.Empty;
        Value = value;
        Icon = icon;
        IconColor = iconColor;
    }

    /// <summary>
    /// Name is for temporary saving
    /// TranslatedName is to save translated name
    /// </summary>
    /// <param name="name"></param>
    /// <param name="subTitle"></param>
    /// <param name="value"></param>
    /// <param name="icon"></param>
    /// <param name="iconColor"></param>
    public ItemModel(string name, string subTitle, object value, string icon, Color iconColor)
    {
        Name = name;
        TranslatedName = name;
        SuffixTranslatedName = subTitle;
        Value = value;
        Icon = icon;
        IconColor = iconColor;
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

    /// <summary>
    /// 用來放翻譯名稱
    /// </summary>
    public string TranslatedName
    {
        get
        {
            Debug.HMDebug.Verify(GetValue(TranslatedNameProperty) is string);
            return (string)GetValue(TranslatedNameProperty);
        }

        set { SetValue(TranslatedNameProperty, value); }
    }

    /// <summary>
    /// 用來放翻譯名稱的小附註
    /// </summary>
    public string SuffixTranslatedName
    {
        get
        {
            Debug.HMDebug.Verify(GetValue(SuffixTranslatedNameProperty) is string);
            return (string)GetValue(SuffixTranslatedNameProperty);
        }

        set { SetValue(SuffixTranslatedNameProperty, value); }
    }

    public object Value
    {
        get { return (object)GetValue(ValueProperty); }
        set { SetValue(ValueProperty, value); }
    }

    public string Icon
    {
        get
        {
            Debug.HMDebug.Verify(GetValue(IconProperty) is string);
            return (string)GetValue(IconProperty);
        }
        set { SetValue(IconProperty, value); }
    }

    public Color IconColor
    {
        get
        {
            Debug.HMDebug.Verify(GetValue(IconColorProperty) is Color);
            return (Color)GetValue(IconColorProperty);
        }
        set { SetValue(IconColorProperty, value); }
    }
}
