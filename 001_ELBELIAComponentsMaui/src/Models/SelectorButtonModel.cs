using Microsoft.Maui.Graphics;
#if WINDOWS
using Microsoft.UI.Xaml;
#endif

namespace ELBELIA.Components.Maui.Models;

public class SelectorButtonModel : BindableObject
{
    public static readonly BindableProperty NameProperty = BindableProperty.Create("Name", typeof(string), typeof(SelectorButtonModel), defaultValue: string.Empty);
    public static readonly BindableProperty IconProperty = BindableProperty.Create("Icon", typeof(string), typeof(SelectorButtonModel), defaultValue: string.Empty);
    public static readonly BindableProperty HoverBubbleTextProperty = BindableProperty.Create("HoverBubbleText", typeof(string), typeof(SelectorButtonModel), defaultValue: string.Empty);
    public static readonly BindableProperty ValueProperty = BindableProperty.Create("Value", typeof(string), typeof(SelectorButtonModel), defaultValue: string.Empty);
    public static readonly BindableProperty RectProperty = BindableProperty.Create("Rect", typeof(RectF), typeof(SelectorButtonModel), defaultValue: default(RectF));
    public static readonly BindableProperty IsEnabledProperty = BindableProperty.Create("IsEnabled", typeof(bool), typeof(SelectorButtonModel), defaultValue: true);

    public SelectorButtonModel()
    {
        Name = string.Empty;
        Icon = string.Empty;
        HoverBubbleText = string.Empty;
        Value = string.Empty;
    }

    public SelectorButtonModel(string name, string icon, string value)
    {
        Name = name;
        Icon = icon;
        HoverBubbleText = string.Empty;
        Value = value;
    }

    /// <summary>
    /// 顯示文字。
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
    /// 圖示路徑。
    /// </summary>
    public string Icon
    {
        get
        {
            Debug.HMDebug.Verify(GetValue(IconProperty) is string);
            return (string)GetValue(IconProperty);
        }
        set { SetValue(IconProperty, value); }
    }

    /// <summary>
    /// 滑鼠停留時出現的提示文字。
    /// </summary>
    public string HoverBubbleText
    {
        get
        {
            Debug.HMDebug.Verify(GetValue(HoverBubbleTextProperty) is string);
            return (string)GetValue(HoverBubbleTextProperty);
        }
        set { SetValue(HoverBubbleTextProperty, value); }
    }

    /// <summary>
    /// 選項值。
    /// </summary>
    public string Value
    {
        get
        {
            Debug.HMDebug.Verify(GetValue(ValueProperty) is string);
            return (string)GetValue(ValueProperty);
        }
        set { SetValue(ValueProperty, value); }
    }

    /// <summary>
    /// 按鈕座標。
    /// </summary>
    public RectF Rect
    {
        get
        {
            Debug.HMDebug.Verify(GetValue(RectProperty) is RectF);
            return (RectF)GetValue(RectProperty);
        }
        set { SetValue(RectProperty, value); }
    }

    /// <summary>
    /// 是否啟用。
    /// </summary>
    public bool IsEnabled
    {
        get
        {
            Debug.HMDebug.Verify(GetValue(IsEnabledProperty) is bool);
            return (bool)GetValue(IsEnabledProperty);
        }
        set { SetValue(IsEnabledProperty, value); }
    }
}
