using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Handlers;
#if WINDOWS
using Microsoft.UI.Xaml;
#endif
using System.Runtime.CompilerServices;
using Microsoft.Maui.Hosting;
using SkiaSharp.Extended.UI.Controls;
using SkiaSharp.Extended.UI.Controls.Converters;
#if WINDOWS
using FrameworkElement = Microsoft.UI.Xaml.FrameworkElement;
#endif

namespace ObdeTix.Maui
{
    public interface IObdeTixView : IView
    {
        string Source { get; set; }
        int RepeatCount { get; set; }
        bool IsAnimationEnabled { get; set; }
        bool IsCPURenderEnabled { get; set; }
        void PlaybackCompleted();
    }
    public class ObdeTixView : ContentView
    {
        public static readonly BindableProperty SourceProperty = BindableProperty.Create(nameof(Source), typeof(string), typeof(ObdeTixView),string.Empty,BindingMode.TwoWay,propertyChanged:OnSourcePropertyChanged);
        public static readonly BindableProperty RepeatCountProperty = BindableProperty.Create(nameof(RepeatCount), typeof(int), typeof(ObdeTixView),null,BindingMode.TwoWay,propertyChanged:OnRepeatCountPropertyChanged);
        public static readonly BindableProperty IsAnimationEnabledProperty = BindableProperty.Create(nameof(IsAnimationEnabled), typeof(bool), typeof(ObdeTixView),true,BindingMode.TwoWay,propertyChanged:OnIsAnimationEnabledPropertyChanged);
        public static readonly BindableProperty IsCPURenderEnabledProperty = BindableProperty.Create(nameof(IsCPURenderEnabled), typeof(bool), typeof(ObdeTixView),false,BindingMode.TwoWay,propertyChanged:OnIsCPURenderEnabledPropertyChanged);
        public string Source { get => (string)GetValue(SourceProperty); set => SetValue(SourceProperty, value); }
        public int RepeatCount { get => (int)GetValue(RepeatCountProperty); set => SetValue(RepeatCountProperty, value); }
        public bool IsAnimationEnabled { get => (bool)GetValue(IsAnimationEnabledProperty); set => SetValue(IsAnimationEnabledProperty, value); }
        public bool IsCPURenderEnabled { get => (bool)GetValue(IsCPURenderEnabledProperty); set => SetValue(IsCPURenderEnabledProperty, value); }
        SKLottieView lottieView = new SKLottieView();

        static void OnSourcePropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is ObdeTixView lv)
                lv.OnSourceChanged((string)oldValue, (string)newValue);
        }

        static void OnRepeatCountPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is ObdeTixView lv)
                lv.OnRepeatCountChanged((int)oldValue, (int)newValue);
        }

        static void OnIsAnimationEnabledPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is ObdeTixView lv)
                lv.OnIsAnimationEnabledChanged((bool)oldValue, (bool)newValue);
        }

        static void OnIsCPURenderEnabledPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is ObdeTixView lv)
                lv.OnIsCPURenderEnabledChanged((bool)oldValue, (bool)newValue);
        }

        public static void RegisteHandler(IMauiHandlersCollection handlers)
        {

        }
        public ObdeTixView()
        {
            Content = lottieView;
        }

        void OnSourceChanged(string oldValue, string newValue)
        {
            if (string.IsNullOrEmpty(newValue))
            {
                lottieView.Source = null;
                return;
            }
           
            SKLottieImageSourceConverter converter = new SKLottieImageSourceConverter();
            lottieView.Source = converter.ConvertFromString(newValue) as SKLottieImageSource;

        }

        void OnRepeatCountChanged(int oldValue, int newValue)
        {
            lottieView.RepeatCount = newValue;
        }

        void OnIsAnimationEnabledChanged(bool oldValue, bool newValue)
        {
            lottieView.IsAnimationEnabled = newValue;
        }

        void OnIsCPURenderEnabledChanged(bool oldValue, bool newValue)
        {

        }
    }
}
