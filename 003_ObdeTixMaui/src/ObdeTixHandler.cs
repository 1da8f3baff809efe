/*
 * Defines a .NET MAUI handler for IObdeTixView and a bindable View that implements the interface.
 * The handler's Mapper sends four property names, and its command mapper sends "Reset", to static
 * methods whose bodies do nothing. CreatePlatformView stores the same value in the platformView
 * field that it returns. ObdeTixHandlerView keeps each interface value in a two-way
 * BindableProperty.
 */
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Handlers;
using Microsoft.UI.Xaml;
using SkiaSharp.Extended.UI.Controls;
using System.Runtime.CompilerServices;
using Microsoft.UI.Xaml.Controls;

namespace ObdeTix.Maui
{
    public class ObdeTixHandler : ViewHandler<IObdeTixView, FrameworkElement>
    {
        /// <summary>
        /// Chaining from ViewMapper keeps the base view mappings in place. The nameof keys keep
        /// each entry in step if an interface member is renamed.
        /// </summary>
        public static readonly PropertyMapper<IObdeTixView, ObdeTixHandler> Mapper = new PropertyMapper<IObdeTixView, ObdeTixHandler>(ViewMapper)
        {
            [nameof(IObdeTixView.Source)] = MapSource,
            [nameof(IObdeTixView.RepeatCount)] = MapRepeatCount,
            [nameof(IObdeTixView.IsAnimationEnabled)] = MapIsAnimationEnabled,
            [nameof(IObdeTixView.IsCPURenderEnabled)] = MapIsCPURenderEnabled,
        };

        /// <summary>
        /// The key is the literal string "Reset", so a caller must pass that exact command name to
        /// reach MapResetAnimation.
        /// </summary>
        public static readonly CommandMapper<IObdeTixView, ObdeTixHandler> CommmandMapper = new()
        {
            ["Reset"] = MapResetAnimation
        };

        FrameworkElement platformView;
        /// <summary>
        /// Handing both mappers to the base constructor is what makes MAUI consult them on property
        /// changes and command invocations.
        /// </summary>
        public ObdeTixHandler() : base(Mapper, CommmandMapper)
        {
        }

        static void MapResetAnimation(ObdeTixHandler handler, IObdeTixView view, object args)
        {

        }

        public static void MapSource(ObdeTixHandler handler, IObdeTixView view)
        {

        }

        public static void MapIsAnimationEnabled(ObdeTixHandler handler, IObdeTixView view)
        {

        }

        public static void MapRepeatCount(ObdeTixHandler handler, IObdeTixView view)
        {

        }

        public static void MapIsCPURenderEnabled(ObdeTixHandler handler, IObdeTixView view)
        {

        }

        protected override FrameworkElement CreatePlatformView()
        {
            platformView = null;
            return platformView;
        }
    }

    public class ObdeTixHandlerView : View, IObdeTixView
    {
        /// <summary>
        /// Defaults are an empty Source, RepeatCount -1, IsAnimationEnabled and IsPlaying true, and
        /// IsCPURenderEnabled false. TwoWay lets bound targets write values back.
        /// </summary>
        public static readonly BindableProperty SourceProperty = BindableProperty.Create(nameof(Source), typeof(string), typeof(ObdeTixHandlerView), string.Empty, BindingMode.TwoWay);
        public static readonly BindableProperty RepeatCountProperty = BindableProperty.Create(nameof(RepeatCount), typeof(int), typeof(ObdeTixHandlerView), -1, BindingMode.TwoWay);
        public static readonly BindableProperty IsAnimationEnabledProperty = BindableProperty.Create(nameof(IsAnimationEnabled), typeof(bool), typeof(ObdeTixHandlerView), true, BindingMode.TwoWay);
        /// <summary>
        /// IsPlaying is not a member of IObdeTixView and has no Mapper entry, so its changes reach
        /// no handler method.
        /// </summary>
        public static readonly BindableProperty IsPlayingProperty = BindableProperty.Create(nameof(IsPlaying), typeof(bool), typeof(ObdeTixHandlerView), true, BindingMode.TwoWay);
        public static readonly BindableProperty IsCPURenderEnabledProperty = BindableProperty.Create(nameof(IsCPURenderEnabled), typeof(bool), typeof(ObdeTixHandlerView), false, BindingMode.TwoWay);
        public string Source { get => (string)GetValue(SourceProperty); set => SetValue(SourceProperty, value); }
        public int RepeatCount { get => (int)GetValue(RepeatCountProperty); set => SetValue(RepeatCountProperty, value); }
        public bool IsAnimationEnabled { get => (bool)GetValue(IsAnimationEnabledProperty); set => SetValue(IsAnimationEnabledProperty, value); }
        public bool IsPlaying { get => (bool)GetValue(IsPlayingProperty); set => SetValue(IsPlayingProperty, value); }

        public void PlaybackCompleted()
        {
        }

        public bool IsCPURenderEnabled { get => (bool)GetValue(IsCPURenderEnabledProperty); set => SetValue(IsCPURenderEnabledProperty, value); }
    }
}
