// Stand-in for SkiaSharp.Extended.UI's Lottie view: keeps the animation source and playback settings, draws nothing.
using System.ComponentModel;
using System.Globalization;
using Microsoft.Maui.Controls;

namespace SkiaSharp.Extended.UI.Controls
{
    public abstract class SKLottieImageSource : Element
    {
    }

    public class SKFileLottieImageSource : SKLottieImageSource
    {
        public string File { get; set; }
    }

    /// <summary>
    /// Unlike SkiaSharp's Lottie view, this stub never loads its Source, plays anything or draws
    /// anything. The three properties only hold the values they are given.
    /// </summary>
    public class SKLottieView : View
    {
        public static readonly BindableProperty SourceProperty = BindableProperty.Create(nameof(Source), typeof(SKLottieImageSource), typeof(SKLottieView));
        public static readonly BindableProperty RepeatCountProperty = BindableProperty.Create(nameof(RepeatCount), typeof(int), typeof(SKLottieView), 0);
        public static readonly BindableProperty IsAnimationEnabledProperty = BindableProperty.Create(nameof(IsAnimationEnabled), typeof(bool), typeof(SKLottieView), true);

        public SKLottieImageSource Source
        {
            get => (SKLottieImageSource)GetValue(SourceProperty);
            set => SetValue(SourceProperty, value);
        }

        public int RepeatCount
        {
            get => (int)GetValue(RepeatCountProperty);
            set => SetValue(RepeatCountProperty, value);
        }

        public bool IsAnimationEnabled
        {
            get => (bool)GetValue(IsAnimationEnabledProperty);
            set => SetValue(IsAnimationEnabledProperty, value);
        }
    }
}

namespace SkiaSharp.Extended.UI.Controls.Converters
{
    public class SKLottieImageSourceConverter : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType) => sourceType == typeof(string);

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value) =>
            value is string file && !string.IsNullOrWhiteSpace(file) ? new SKFileLottieImageSource { File = file } : null;
    }
}
