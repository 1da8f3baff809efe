using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Layouts;
using ELBELIA.Components.Maui.Models;
using ELBELIA.Components.Maui.Interfaces;
using ELBELIA.Debug;
using SkiaSharp;
using SkiaSharp.Views.Maui;
using SkiaSharp.Views.Maui.Controls;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using ELBELIA.Components.Maui.Extensions;
#if WINDOWS
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Input;
#endif
using IElement = ELBELIA.Components.Maui.Interfaces.IElement;

namespace ELBELIA.Components.Maui.Controls
{
    ///
    /// Icon Level Slider control.
    ///
    public class IconLevelSlider: ContentView, IElement
    {
        public enum LevelSliderType
        {
            LEVEL = 1,
            VALUE = 2,
        }
        #region bindable

        public static readonly BindableProperty ItemsSourceProperty = IElement.CreateProperty("ItemsSource", typeof(IEnumerable), typeof(IconLevelSlider), Array.Empty<LevelSliderModel>());
        public static readonly BindableProperty CurrentModelProperty = IElement.CreateProperty("CurrentModel",typeof(string),typeof(IconLevelSlider), string.Empty, defaultBindingMode: BindingMode.TwoWay);
		public static readonly BindableProperty ValueProperty = IElement.CreateProperty("Value", typeof(float), typeof(IconLevelSlider), (float)0, propertyChanged: null, defaultBindingMode: BindingMode.TwoWay);
		public static readonly BindableProperty MaximumProperty = IElement.CreateProperty("Maximum", typeof(float), typeof(IconLevelSlider), (float)100);
		public static readonly BindableProperty MinimumProperty = IElement.CreateProperty("Minimum", typeof(float), typeof(IconLevelSlider), (float)0);
		public static readonly BindableProperty StepValueProperty = IElement.CreateProperty("StepValue", typeof(float), typeof(IconLevelSlider), (float)1);
		public static readonly BindableProperty IconSizeProperty = IElement.CreateProperty("IconSize", typeof(SizeF), typeof(IconLevelSlider), new SizeF(20,20), propertyChanged: (bind, oldVal, newVal) => ((IconLevelSlider)bind).OnIconSizeChanged());
		public static readonly BindableProperty TextSuffixProperty = IElement.CreateProperty("TextSuffix", typeof(string), typeof(IconLevelSlider), "");
		public static readonly BindableProperty TypeProperty = IElement.CreateProperty("Type", typeof(LevelSliderType), typeof(IconLevelSlider), LevelSliderType.VALUE);
		public static readonly BindableProperty BackColorProperty = IBackElement.BackColorProperty;
		public static readonly BindableProperty BorderColorProperty = IBackElement.BorderColorProperty;
		public static readonly BindableProperty BorderWidthProperty = IBackElement.BorderWidthProperty;
		public static readonly BindableProperty CornerRadiusProperty = IBackElement.CornerRadiusProperty;
		public static readonly BindableProperty InternalPaddingProperty = IBackElement.InternalPaddingProperty;
		public static readonly BindableProperty BarColorProperty = IElement.CreateProperty("BarColor", typeof(Color), typeof(IconLevelSlider), Color.FromRgba("#6506FF59"));
		public static readonly BindableProperty RulerColorProperty = IElement.CreateProperty("RulerColor", typeof(Color), typeof(IconLevelSlider), Color.FromRgba("#38374D"));
		public static readonly BindableProperty RulerWidthProperty = IElement.CreateProperty("RulerWidth", typeof(float), typeof(IconLevelSlider), (float)2);
		public static readonly BindableProperty NormalThumbBackColorProperty = IElement.CreateProperty("NormalThumbBackColor", typeof(Color),typeof(IconLevelSlider),Color.FromRgba("#6506FF"));
		public static readonly BindableProperty NormalThumbStrokeColorProperty = IElement.CreateProperty("NormalThumbStrokeColor", typeof(Color),typeof(IconLevelSlider),Color.FromRgba("#262533"));
		public static readonly BindableProperty NormalThumbIconColorProperty = IElement.CreateProperty("NormalThumbIconColor", typeof(Color),typeof(IconLevelSlider),Color.FromRgba("#FFFFFF"));
		public static readonly BindableProperty NormalThumbStrokeSizeProperty = IElement.CreateProperty("NormalThumbStrokeSize", typeof(float), typeof(IconLevelSlider), (float)1);
		public static readonly BindableProperty HoverThumbBackColorProperty = IElement.CreateProperty("HoverThumbBackColor", typeof(Color),typeof(IconLevelSlider),Color.FromRgba("#6506FF"));
		public static readonly BindableProperty HoverThumbStrokeColorProperty = IElement.CreateProperty("HoverThumbStrokeColor", typeof(Color),typeof(IconLevelSlider),Color.FromRgba("#8862FF"));
		public static readonly BindableProperty HoverThumbIconColorProperty = IElement.CreateProperty("HoverThumbIconColor", typeof(Color),typeof(IconLevelSlider),Color.FromRgba("#FFFFFF"));
		public static readonly BindableProperty HoverThumbStrokeSizeProperty = IElement.CreateProperty("HoverThumbStrokeSize", typeof(float), typeof(IconLevelSlider), (float)1);
		public static readonly BindableProperty DragThumbBackColorProperty = IElement.CreateProperty("DragThumbBackColor", typeof(Color),typeof(IconLevelSlider),Color.FromRgba("#4B2BA7"));
		public static readonly BindableProperty DragThumbStrokeColorProperty = IElement.CreateProperty("DragThumbStrokeColor", typeof(Color),typeof(IconLevelSlider),Color.FromRgba("#8862FF"));
		public static readonly BindableProperty DragThumbIconColorProperty = IElement.CreateProperty("DragThumbIconColor", typeof(Color),typeof(IconLevelSlider),Color.FromRgba("#B8A1FF"));
		public static readonly BindableProperty DragThumbStrokeSizeProperty = IElement.CreateProperty("DragThumbStrokeSize", typeof(float), typeof(IconLevelSlider), (float)1);
		public static readonly BindableProperty MinThumbBackColorProperty = IElement.CreateProperty("MinThumbBackColor", typeof(Color),typeof(IconLevelSlider),Color.FromRgba("#40258E"));
		public static readonly BindableProperty MinThumbStrokeColorProperty = IElement.CreateProperty("MinThumbStrokeColor", typeof(Color),typeof(IconLevelSlider),Color.FromRgba("#262533"));
		public static readonly BindableProperty MinThumbIconColorProperty = IElement.CreateProperty("MinThumbIconColor", typeof(Color),typeof(IconLevelSlider),Color.FromRgba("#8380B2"));
		public static readonly BindableProperty MinThumbStrokeSizeProperty = IElement.CreateProperty("MinThumbStrokeSize", typeof(float), typeof(IconLevelSlider), (float)1);
        public static readonly BindableProperty MouseHoldProperty =
            BindableProperty.Create(
                nameof(MouseHold),
                typeof(bool),
                typeof(IconLevelSlider)
            );

        public static readonly BindableProperty MouseHoverProperty =
            BindableProperty.Create(
                nameof(MouseHover),
                typeof(bool),
                typeof(IconLevelSlider)
            );

        public static readonly BindableProperty ThumbRectProperty =
            BindableProperty.Create(
                nameof(ThumbRect),
                typeof(RectF),
                typeof(IconLevelSlider),
                defaultValue:RectF.Zero,
                defaultBindingMode:BindingMode.OneWay,
                propertyChanged:(b,o,n)=>((IconLevelSlider)b).OnThumbRectChanged()
            );
       #endregion
        private Slider m_Slider = new();
        private LevelIcon m_LevelIcon = new();
        private AbsoluteLayout m_AbsoluteLayout= new();

        
        public IconLevelSlider()
        {
            Content = m_AbsoluteLayout;
            m_AbsoluteLayout.Add(m_Slider);
            m_AbsoluteLayout.Add(m_LevelIcon);
            m_AbsoluteLayout.SetLayoutFlags(m_Slider, AbsoluteLayoutFlags.All);
            m_AbsoluteLayout.SetLayoutBounds(m_Slider, new Rect(0, 0, 1, 1));
            m_AbsoluteLayout.SetLayoutFlags(m_LevelIcon, AbsoluteLayoutFlags.PositionProportional);
            m_AbsoluteLayout.SetLayoutBounds(m_LevelIcon, new Rect(0.5, 0.5, IconSize.Width, IconSize.Height));
            m_LevelIcon.WidthRequest = IconSize.Width;
            m_LevelIcon.HeightRequest = IconSize.Height;
            m_Slider.BindingContext = this;
            m_LevelIcon.BindingContext = m_Slider;
            m_LevelIcon.InputTransparent = true;
            
            //bind hmslider property to LevelIcon
            m_LevelIcon.SetBinding(LevelIcon.SourceProperty, "Source");
            m_LevelIcon.SetBinding(LevelIcon.IconColorProperty, "IconColor");
            
            //bind property to hmslider
            m_Slider.SetBinding(Slider.ItemsSourceProperty, "ItemsSource");
            m_Slider.SetBinding(Slider.CurrentModelProperty, "CurrentModel");
            m_Slider.SetBinding(Slider.ValueProperty, "Value");
            m_Slider.SetBinding(Slider.MaximumProperty, "Maximum");
            m_Slider.SetBinding(Slider.MinimumProperty, "Minimum");
            m_Slider.SetBinding(Slider.StepValueProperty, "StepValue");
            m_Slider.SetBinding(Slider.TextSuffixProperty, "TextSuffix");
            m_Slider.SetBinding(Slider.TypeProperty, "Type");
            m_Slider.SetBinding(Slider.BackColorProperty, "BackColor");
            m_Slider.SetBinding(Slider.BorderColorProperty, "BorderColor");
            m_Slider.SetBinding(Slider.BorderWidthProperty, "BorderWidth");
            m_Slider.SetBinding(Slider.CornerRadiusProperty, "CornerRadius");
            m_Slider.SetBinding(Slider.InternalPaddingProperty, "InternalPadding");
            m_Slider.SetBinding(Slider.BarColorProperty, "BarColor");
            m_Slider.SetBinding(Slider.RulerColorProperty, "RulerColor");
            m_Slider.SetBinding(Slider.RulerWidthProperty, "RulerWidth");
            m_Slider.SetBinding(Slider.NormalThumbBackColorProperty, "NormalThumbBackColor");
            m_Slider.SetBinding(Slider.NormalThumbStrokeColorProperty, "NormalThumbStrokeColor");
            m_Slider.SetBinding(Slider.NormalThumbIconColorProperty, "NormalThumbIconColor");
            m_Slider.SetBinding(Slider.NormalThumbStrokeSizeProperty, "NormalThumbStrokeSize");
            m_Slider.SetBinding(Slider.HoverThumbBackColorProperty, "HoverThumbBackColor");
            m_Slider.SetBinding(Slider.HoverThumbStrokeColorProperty, "HoverThumbStrokeColor");
            m_Slider.SetBinding(Slider.HoverThumbIconColorProperty, "HoverThumbIconColor");
            m_Slider.SetBinding(Slider.HoverThumbStrokeSizeProperty, "HoverThumbStrokeSize");
            m_Slider.SetBinding(Slider.DragThumbBackColorProperty, "DragThumbBackColor");
            m_Slider.SetBinding(Slider.DragThumbStrokeColorProperty, "DragThumbStrokeColor");
            m_Slider.SetBinding(Slider.DragThumbIconColorProperty, "DragThumbIconColor");
            m_Slider.SetBinding(Slider.DragThumbStrokeSizeProperty, "DragThumbStrokeSize");
            m_Slider.SetBinding(Slider.MinThumbBackColorProperty, "MinThumbBackColor");
            m_Slider.SetBinding(Slider.MinThumbStrokeColorProperty, "MinThumbStrokeColor");
            m_Slider.SetBinding(Slider.MinThumbIconColorProperty, "MinThumbIconColor");
            m_Slider.SetBinding(Slider.MinThumbStrokeSizeProperty, "MinThumbStrokeSize");
            m_Slider.SetBinding(Slider.MouseHoldProperty, "MouseHold");
            m_Slider.SetBinding(Slider.MouseHoverProperty, "MouseHover");
            SetBinding(IconLevelSlider.ThumbRectProperty, new Binding("ThumbRect", BindingMode.Default, source: m_Slider));
        }

        private void OnIconSizeChanged()
        {
            m_LevelIcon.WidthRequest = IconSize.Width;
            m_LevelIcon.HeightRequest = IconSize.Height;
            m_AbsoluteLayout.SetLayoutBounds(m_LevelIcon, new Rect(0.5, 0.5, IconSize.Width, IconSize.Height));
        }

        private void OnThumbRectChanged()
        {
            m_LevelIcon.TranslationX = ThumbRect.X - Width / 2.0 + Padding.Left + ThumbRect.Width / 2.0f;
            m_LevelIcon.TranslationY = ThumbRect.Y - InternalPadding;
            m_LevelIcon.WidthRequest = IconSize.Width;
            m_LevelIcon.HeightRequest = IconSize.Height;
        }

        #region  public property
        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

		public string CurrentModel
        {
            get => (string)GetValue(CurrentModelProperty);
            set => SetValue(CurrentModelProperty, value);
        }

		public float Value
		{
			get => (float)GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

		public float Maximum
		{
			get => (float)GetValue(MaximumProperty);
            set => SetValue(MaximumProperty, value);
        }

		public float Minimum
		{
			get => (float)GetValue(MinimumProperty);
            set => SetValue(MinimumProperty, value);
        }

		public float StepValue
		{
			get => (float)GetValue(StepValueProperty);
            set => SetValue(StepValueProperty, value);
        }

		public SizeF IconSize
		{
			get => (SizeF)GetValue(IconSizeProperty);
            set => SetValue(IconSizeProperty, value);
        }

		public string TextSuffix
		{
			get => (string)GetValue(TextSuffixProperty);
            set => SetValue(TextSuffixProperty, value);
        }

		public LevelSliderType Type
		{
			get => (LevelSliderType)GetValue(TypeProperty);
            set => SetValue(TypeProperty, value);
        }

		public Color BackColor
		{
			get => (Color)GetValue(BackColorProperty);
            set => SetValue(BackColorProperty, value);
        }

		public Color BorderColor
		{
			get => (Color)GetValue(BorderColorProperty);
            set => SetValue(BorderColorProperty, value);
        }

		public float BorderWidth
		{
			get => (float)GetValue(BorderWidthProperty);
            set => SetValue(BorderWidthProperty, value);
        }

		public float CornerRadius
		{
			get => (float)GetValue(CornerRadiusProperty);
            set => SetValue(CornerRadiusProperty, value);
        }

		public float InternalPadding
		{
			get => (float)GetValue(InternalPaddingProperty);
            set => SetValue(InternalPaddingProperty, value);
        }

		public Color BarColor
		{
			get => (Color)GetValue(BarColorProperty);
            set => SetValue(BarColorProperty, value);
        }

		public Color RulerColor
		{
			get => (Color)GetValue(RulerColorProperty);
            set => SetValue(RulerColorProperty, value);
        }

		public float RulerWidth
		{
			get => (float)GetValue(RulerWidthProperty);
            set => SetValue(RulerWidthProperty, value);
        }

		public Color NormalThumbBackColor
		{
			get => (Color)GetValue(NormalThumbBackColorProperty);
            set => SetValue(NormalThumbBackColorProperty, value);
        }

		public Color NormalThumbStrokeColor
		{
			get => (Color)GetValue(NormalThumbStrokeColorProperty);
            set => SetValue(NormalThumbStrokeColorProperty, value);
        }

		public Color NormalThumbIconColor
		{
			get => (Color)GetValue(NormalThumbIconColorProperty);
            set => SetValue(NormalThumbIconColorProperty, value);
        }

		public float NormalThumbStrokeSize
		{
			get => (float)GetValue(NormalThumbStrokeSizeProperty);
            set => SetValue(NormalThumbStrokeSizeProperty, value);
        }

		public Color HoverThumbBackColor
		{
			get => (Color)GetValue(HoverThumbBackColorProperty);
            set => SetValue(HoverThumbBackColorProperty, value);
        }

		public Color HoverThumbStrokeColor
		{
			get => (Color)GetValue(HoverThumbStrokeColorProperty);
            set => SetValue(HoverThumbStrokeColorProperty, value);
        }

		public Color HoverThumbIconColor
		{
			get => (Color)GetValue(HoverThumbIconColorProperty);
            set => SetValue(HoverThumbIconColorProperty, value);
        }

		public float HoverThumbStrokeSize
		{
			get => (float)GetValue(HoverThumbStrokeSizeProperty);
            set => SetValue(HoverThumbStrokeSizeProperty, value);
        }

		public Color DragThumbBackColor
		{
			get => (Color)GetValue(DragThumbBackColorProperty);
            set => SetValue(DragThumbBackColorProperty, value);
        }

		public Color DragThumbStrokeColor
		{
			get => (Color)GetValue(DragThumbStrokeColorProperty);
            set => SetValue(DragThumbStrokeColorProperty, value);
        }

		public Color DragThumbIconColor
		{
			get => (Color)GetValue(DragThumbIconColorProperty);
            set => SetValue(DragThumbIconColorProperty, value);
        }

		public float DragThumbStrokeSize
		{
			get => (float)GetValue(DragThumbStrokeSizeProperty);
            set => SetValue(DragThumbStrokeSizeProperty, value);
        }

		public Color MinThumbBackColor
		{
			get => (Color)GetValue(MinThumbBackColorProperty);
            set => SetValue(MinThumbBackColorProperty, value);
        }

		public Color MinThumbStrokeColor
		{
			get => (Color)GetValue(MinThumbStrokeColorProperty);
            set => SetValue(MinThumbStrokeColorProperty, value);
        }

		public Color MinThumbIconColor
		{
			get => (Color)GetValue(MinThumbIconColorProperty);
            set => SetValue(MinThumbIconColorProperty, value);
        }

		public float MinThumbStrokeSize
		{
			get => (float)GetValue(MinThumbStrokeSizeProperty);
            set => SetValue(MinThumbStrokeSizeProperty, value);
        }

        public bool MouseHold
        {
            get => (bool)GetValue(MouseHoldProperty);
            set => SetValue(MouseHoldProperty, value);
        }

        public bool MouseHover
        {
            get => (bool)GetValue(MouseHoverProperty);
            set => SetValue(MouseHoverProperty, value);
        }

        public RectF ThumbRect
        {
            get => (RectF)GetValue(ThumbRectProperty);
            set => SetValue(ThumbRectProperty, value);
        }
        #endregion
        
        private class Slider:GraphicsView,IDrawable,IBackElement,IElement
        {

            #region bindable
            public static readonly BindableProperty ItemsSourceProperty = IElement.CreateProperty("ItemsSource", typeof(IEnumerable), typeof(IconLevelSlider.Slider), Array.Empty<LevelSliderModel>(), propertyChanged: (bindable, oldValue, newValue) => ((IconLevelSlider.Slider)bindable).OnItemsSourceChanged(oldValue, newValue));
            public static readonly BindableProperty CurrentModelProperty = IElement.CreateProperty("CurrentModel",typeof(string),typeof(IconLevelSlider.Slider),string.Empty, defaultBindingMode: BindingMode.TwoWay);
            public static readonly BindableProperty ValueProperty = IElement.CreateProperty("Value", typeof(float), typeof(IconLevelSlider.Slider), (float)0, propertyChanged: null, defaultBindingMode: BindingMode.TwoWay);
			public static readonly BindableProperty MaximumProperty = IElement.CreateProperty("Maximum", typeof(float), typeof(IconLevelSlider.Slider), (float)100);
			public static readonly BindableProperty MinimumProperty = IElement.CreateProperty("Minimum", typeof(float), typeof(IconLevelSlider.Slider), (float)0);
			public static readonly BindableProperty StepValueProperty = IElement.CreateProperty("StepValue", typeof(float), typeof(IconLevelSlider.Slider), (float)1);
			public static readonly BindableProperty TextSuffixProperty = IElement.CreateProperty("TextSuffix", typeof(string), typeof(IconLevelSlider.Slider), "");
			public static readonly BindableProperty TypeProperty = IElement.CreateProperty("Type", typeof(LevelSliderType), typeof(IconLevelSlider.Slider), LevelSliderType.VALUE);
			public static readonly BindableProperty BackColorProperty = IBackElement.BackColorProperty;
			public static readonly BindableProperty BorderColorProperty = IBackElement.BorderColorProperty;
			public static readonly BindableProperty BorderWidthProperty = IBackElement.BorderWidthProperty;
			public static readonly BindableProperty CornerRadiusProperty = IBackElement.CornerRadiusProperty;
			public static readonly BindableProperty InternalPaddingProperty = IBackElement.InternalPaddingProperty;
			public static readonly BindableProperty BarColorProperty = IElement.CreateProperty("BarColor", typeof(Color), typeof(IconLevelSlider.Slider), Color.FromRgba("#6506FF59"));
			public static readonly BindableProperty RulerColorProperty = IElement.CreateProperty("RulerColor", typeof(Color), typeof(IconLevelSlider.Slider), Color.FromRgba("#38374D"));
			public static readonly BindableProperty RulerWidthProperty = IElement.CreateProperty("RulerWidth", typeof(float), typeof(IconLevelSlider.Slider), (float)2);
			public static readonly BindableProperty NormalThumbBackColorProperty = IElement.CreateProperty("NormalThumbBackColor", typeof(Color),typeof(IconLevelSlider.Slider),Color.FromRgba("#6506FF"));
			public static readonly BindableProperty NormalThumbStrokeColorProperty = IElement.CreateProperty("NormalThumbStrokeColor", typeof(Color),typeof(IconLevelSlider.Slider),Color.FromRgba("#262533"));
			public static readonly BindableProperty NormalThumbIconColorProperty = IElement.CreateProperty("NormalThumbIconColor", typeof(Color),typeof(IconLevelSlider.Slider),Color.FromRgba("#FFFFFF"));
			public static readonly BindableProperty NormalThumbStrokeSizeProperty = IElement.CreateProperty("NormalThumbStrokeSize", typeof(float), typeof(IconLevelSlider.Slider), (float)1);
			public static readonly BindableProperty HoverThumbBackColorProperty = IElement.CreateProperty("HoverThumbBackColor", typeof(Color),typeof(IconLevelSlider.Slider),Color.FromRgba("#6506FF"));
			public static readonly BindableProperty HoverThumbStrokeColorProperty = IElement.CreateProperty("HoverThumbStrokeColor", typeof(Color),typeof(IconLevelSlider.Slider),Color.FromRgba("#8862FF"));
			public static readonly BindableProperty HoverThumbIconColorProperty = IElement.CreateProperty("HoverThumbIconColor", typeof(Color),typeof(IconLevelSlider.Slider),Color.FromRgba("#FFFFFF"));
			public static readonly BindableProperty HoverThumbStrokeSizeProperty = IElement.CreateProperty("HoverThumbStrokeSize", typeof(float), typeof(IconLevelSlider.Slider), (float)1);
			public static readonly BindableProperty DragThumbBackColorProperty = IElement.CreateProperty("DragThumbBackColor", typeof(Color),typeof(IconLevelSlider.Slider),Color.FromRgba("#4B2BA7"));
			public static readonly BindableProperty DragThumbStrokeColorProperty = IElement.CreateProperty("DragThumbStrokeColor", typeof(Color),typeof(IconLevelSlider.Slider),Color.FromRgba("#8862FF"));
			public static readonly BindableProperty DragThumbIconColorProperty = IElement.CreateProperty("DragThumbIconColor", typeof(Color),typeof(IconLevelSlider.Slider),Color.FromRgba("#B8A1FF"));
			public static readonly BindableProperty DragThumbStrokeSizeProperty = IElement.CreateProperty("DragThumbStrokeSize", typeof(float), typeof(IconLevelSlider.Slider), (float)1);
			public static readonly BindableProperty MinThumbBackColorProperty = IElement.CreateProperty("MinThumbBackColor", typeof(Color),typeof(IconLevelSlider.Slider),Color.FromRgba("#40258E"));
			public static readonly BindableProperty MinThumbStrokeColorProperty = IElement.CreateProperty("MinThumbStrokeColor", typeof(Color),typeof(IconLevelSlider.Slider),Color.FromRgba("#262533"));
			public static readonly BindableProperty MinThumbIconColorProperty = IElement.CreateProperty("MinThumbIconColor", typeof(Color),typeof(IconLevelSlider.Slider),Color.FromRgba("#8380B2"));
			public static readonly BindableProperty MinThumbStrokeSizeProperty = IElement.CreateProperty("MinThumbStrokeSize", typeof(float), typeof(IconLevelSlider.Slider), (float)1);
            public static readonly BindableProperty MouseHoldProperty =
                BindableProperty.Create(
                    nameof(MouseHold),
                    typeof(bool),
                    typeof(IconLevelSlider.Slider),
                    propertyChanged:(bindable,oldValue,newValue)=>
                    {
                        HMDebug.Verify(bindable is Slider);
                        ((IconLevelSlider.Slider)bindable).OnMouseHoldChanged();
                    }
                );

            public static readonly BindableProperty MouseHoverProperty =
                BindableProperty.Create(
                    nameof(MouseHover),
                    typeof(bool),
                    typeof(IconLevelSlider.Slider),
                    propertyChanged:(bindable,oldValue,newValue)=>((IconLevelSlider.Slider)bindable).OnMouseHoverChanged()
                );
            public static readonly BindableProperty IconColorProperty =
                IElement.CreateProperty(
                    "IconColor",
                    typeof(Microsoft.Maui.Graphics.Color),
                    typeof(IconLevelSlider.Slider),
                    Microsoft.Maui.Graphics.Color.FromRgba("#FFFFFF"),
                    defaultBindingMode: BindingMode.TwoWay
                );

            public static readonly BindableProperty ThumbRectProperty =
                BindableProperty.Create(
                    nameof(ThumbRect),
                    typeof(RectF),
                    typeof(IconLevelSlider.Slider),
                    defaultValue:RectF.Zero,
                    defaultBindingMode:BindingMode.TwoWay
                );

            public static readonly BindableProperty SourceProperty =
                BindableProperty.Create(
                    nameof(Source),
                    typeof(string),
                    typeof(IconLevelSlider.Slider),
                    defaultValue:string.Empty,
                    defaultBindingMode:BindingMode.TwoWay
                );
            #endregion

            private readonly HoverBubbleBehavior m_HoverBubbleBehavior;
            private Microsoft.Maui.Graphics.SizeF m_ThumbSize;
            private readonly PointerGestureRecognizer m_PointerGesture = new PointerGestureRecognizer();
            private Dictionary<string, LevelSliderModel> m_Models = new Dictionary<string, LevelSliderModel>();
            private Microsoft.Maui.Graphics.Color m_ThumbBackColor = new Color();
            private Microsoft.Maui.Graphics.Color m_ThumbBorderColor = new Color();
            private List<float> m_RulerPoints = new ();
            public Slider()
			{
                Drawable = this;
                VerticalOptions = new LayoutOptions(LayoutAlignment.Fill, true);
                HorizontalOptions = new LayoutOptions(LayoutAlignment.Fill, true);
                m_HoverBubbleBehavior = new HoverBubbleBehavior
                {
                    m_bSelfMonitor = false,
                    BindingContext = this
                };
                SetDefaultVaue();
                Behaviors.Add(m_HoverBubbleBehavior);
                Loaded += OnLoaded;
                Unloaded += OnUnloaded;
            }

            private void SetDefaultVaue()
			{
				BorderWidth = 1f;
				InternalPadding = 1f;
				CornerRadius = 6f;
				BackColor = Color.FromRgba("#201F2B");
				BorderColor = Color.FromRgba("#201F2B");
                m_ThumbBackColor = NormalThumbBackColor;
                m_ThumbBorderColor = NormalThumbStrokeColor;
                IconColor = NormalThumbIconColor;
            }
            
            protected override void OnPropertyChanged(
                [System.Runtime.CompilerServices.CallerMemberName] 
                string? propertyName = null
            )
            {
                base.OnPropertyChanged(propertyName);
                if (propertyName == nameof(Type))
                {
                    LoadResources();
                }
                UpdateValue();
                
                if (propertyName == "IsEnabled")
                {
                    Opacity = IsEnabled ? 1.0 : 0.5;
                }else if (propertyName=="Value" && IsEnabled && m_HoverBubbleBehavior!=null && Type==LevelSliderType.VALUE)
                {
                    m_HoverBubbleBehavior.Text = MathF.Round(Value)+ TextSuffix;
                }
            }

            private void ItemModelPropertyChanged(object pSender, EventArgs eventArgs)
            {
                OnPropertyChanged();
            }
            
            public void OnPropertyChanged()
            {
                Invalidate();
            }

            private void OnLoaded(object pSender, EventArgs e)
            {
                m_PointerGesture.PointerEntered += OnPointerEntered;
                m_PointerGesture.PointerExited += OnPointerExited;
                m_PointerGesture.PointerMoved += OnPointerMoved;
                m_PointerGesture.PointerPressed += OnPointerPressed;
                m_PointerGesture.PointerReleased += OnPointerReleased;
                GestureRecognizers.Add(m_PointerGesture);
                UpdateValue();
            }

            private void OnUnloaded(object pSender, EventArgs e)
            {
                m_PointerGesture.PointerEntered -= OnPointerEntered;
                m_PointerGesture.PointerExited -= OnPointerExited;
                m_PointerGesture.PointerMoved -= OnPointerMoved;
                m_PointerGesture.PointerPressed -= OnPointerPressed;
                m_PointerGesture.PointerReleased -= OnPointerReleased;
                GestureRecognizers.Remove(m_PointerGesture);
            }
            
            private void OnPointerEntered(object sender, PointerEventArgs e)
            {
                Microsoft.Maui.Graphics.Point? point = e.GetPosition(this);
                
                if (!point.HasValue)
                {
                    return;
                }
                
                this.MouseHover = ThumbRect.Contains((PointF)point.Value)?true:false;
            }

            private void OnPointerExited(object sender, PointerEventArgs e)
            {
                this.MouseHover = false;
            }
            private void OnPointerReleased(object sender, PointerEventArgs e)
            {
                if (this.MouseHold == true)
                {
#if WINDOWS
                    e.PlatformArgs?.Sender.ReleasePointerCapture(e.PlatformArgs.PointerRoutedEventArgs.Pointer);
#endif
                    Microsoft.Maui.Graphics.Point? point = e.GetPosition(this);
                    
                    if (!point.HasValue)
                    {
                        return;
                    }
                    RefreshTemporaryValue(point.Value,true);
                    this.MouseHover = ThumbRect.Contains((PointF)point.Value)?true:false;
                    this.MouseHold = false;
                }
            }
            private void OnPointerPressed(object sender, PointerEventArgs e)
            {
                if (!IsEnabled)
                {
                    return;
                }
                this.MouseHold = true;
#if WINDOWS
                e.PlatformArgs?.Sender.CapturePointer(e.PlatformArgs.PointerRoutedEventArgs.Pointer);
#endif
                Microsoft.Maui.Graphics.Point? point = e.GetPosition(this);
                
                if (!point.HasValue)
                {
                    return;
                }
                
                RefreshTemporaryValue(point.Value);
            }
            private void OnPointerMoved(object sender, PointerEventArgs e)
            {
                if (!IsEnabled)
                {
#if WINDOWS
                    e.PlatformArgs?.Sender.ReleasePointerCapture(e.PlatformArgs.PointerRoutedEventArgs.Pointer);
#endif
                    return;
                }
                Microsoft.Maui.Graphics.Point? point = e.GetPosition(this);
                if (!point.HasValue)
                {
                    return;
                }
                if(MouseHold)
                {
                    RefreshTemporaryValue(point.Value);
                }

                this.MouseHover = ThumbRect.Contains((PointF)point.Value)?true:false;
            }

            private void OnItemsSourceChanged(object oldValue,object newValue)
            {
                
                foreach (LevelSliderModel oItemTitleModel in (IEnumerable)oldValue ?? Array.Empty<LevelSliderModel>())
                {
                    oItemTitleModel.PropertyChanged-= ItemModelPropertyChanged;
                }

                foreach (LevelSliderModel item in (IEnumerable)newValue ?? Array.Empty<LevelSliderModel>())
                {
                    item.PropertyChanged+=ItemModelPropertyChanged;
                }
                LoadResources();
                InvalidateMeasure();
            }

            private void LoadResources()
            {
                if (ItemsSource == null)
                {
                    return;
                }
                m_Models.Clear();
                foreach (LevelSliderModel itemTitleModel in ItemsSource)
                {
                    m_Models.Add(Type == LevelSliderType.LEVEL ? itemTitleModel.Key : itemTitleModel.Name, itemTitleModel);
                }
            }

            private void UpdateValue()
            {
                
                float firstRulerPos,everyRulerWidth;
                float width = (float)Width;
                float height = (float)Height;
                m_ThumbSize = new Microsoft.Maui.Graphics.SizeF(height-InternalPadding*2,height-InternalPadding*2);
                if (Type == LevelSliderType.LEVEL)
                {
                    m_RulerPoints.Clear();
                    everyRulerWidth = (width - InternalPadding*2 - m_ThumbSize.Width) / (m_Models.Count - 1);
                    firstRulerPos = InternalPadding + m_ThumbSize.Width / 2.0f;
                    m_RulerPoints.Add(firstRulerPos);
                    for (int i = 1; i < m_Models.Count; i++)
                    {
                        firstRulerPos+=everyRulerWidth;
                        m_RulerPoints.Add(firstRulerPos);
                    }

                    if (ItemsSource != null && m_HoverBubbleBehavior != null && m_HoverBubbleBehavior.Text==null && CurrentModel!=string.Empty)
                    {
                        foreach (LevelSliderModel itemTitleModel in ItemsSource)
                        {
                            if (itemTitleModel.Key == CurrentModel)
                            {
                                m_HoverBubbleBehavior.Text = itemTitleModel.Name;
                                break;
                            }
                        }
                    }
                }
                else
                {
                    if (m_HoverBubbleBehavior != null && m_HoverBubbleBehavior.Text == null && Value != 0)
                    {
                        m_HoverBubbleBehavior.Text = MathF.Round(Value) + TextSuffix;
                    }
                }
                OnPropertyChanged();
            }

            private void RefreshTemporaryValue(Microsoft.Maui.Graphics.Point point,bool bRela = false)
            {
                float pRPre,x,y,width,height;
                float vWidth = (float)Width;
                x = MathF.Min(MathF.Max((float)(point.X - m_ThumbSize.Width / 2), InternalPadding), vWidth - InternalPadding - m_ThumbSize.Width);
                y = InternalPadding;
                width = m_ThumbSize.Width;
                height = m_ThumbSize.Height;
                RectF thumbRect = new RectF(x,y,width,height);
                string sSource = string.Empty;
                if (Type == LevelSliderType.LEVEL)
                {
                    var index = FindNearestRulerIndex(point.X);
                    if(index != -1 && index < m_Models.Count)
                    {
                        var key = m_Models.Keys.ToList()[index];
                        if (bRela == true)
                        {
                            CurrentModel = key;
                            thumbRect = new RectF( m_RulerPoints[index] - m_ThumbSize.Width / 2, InternalPadding, m_ThumbSize.Width, m_ThumbSize.Height);
                        }
                        sSource = m_Models.Values.ToList()[index].Value;
                        if (index >= 0 && ItemsSource != null)
                        {
                            if (ItemsSource is System.Collections.Generic.IList<LevelSliderModel> list)
                            {
                                if (index < list.Count)
                                {
                                    m_HoverBubbleBehavior.Text = list[index].Name;
                                }
                            }
                            else
                            {
                                int count = 0;
                                foreach (var item in ItemsSource)
                                {
                                    if (count == index)
                                    {
                                        var oValue = item as LevelSliderModel;
                                        if (oValue == null)
                                        {
                                            break;
                                        }
                                        m_HoverBubbleBehavior.Text = oValue.Name;
                                        break;
                                    }
                                    count++;
                                }
                            }
                        }
                    }
                }
                else
                {
                    pRPre = (vWidth - InternalPadding*2 - m_ThumbSize.Width) / ((Maximum - Minimum) / StepValue);
                    float rValue = Minimum + (float)(point.X - InternalPadding - m_ThumbSize.Width / 2) / (pRPre) * StepValue;
                    rValue = MathF.Min(MathF.Max(rValue, Minimum), Maximum);
                    m_HoverBubbleBehavior.Text = MathF.Round(rValue) + TextSuffix;
                    foreach (string key in m_Models.Keys)
                    {
                        if ((int)rValue <= float.Parse(key))
                        {
                            sSource = m_Models[key].Value;
                            if (bRela == true)
                            {
                                Value = rValue;
                                break;
                            }
                            break;
                        }
                    }
                }
                if (bRela != true)
                {
                    this.Source = sSource;
                }
                if (IsEnabled && MouseHold)
                {
                    m_HoverBubbleBehavior.ShowPoint = new Microsoft.Maui.Graphics.Point(ThumbRect.X + m_ThumbSize.Width / 2.0f - m_HoverBubbleBehavior.GetRect().Width / 2.0d, 0);
                }
                ThumbRect = thumbRect;
                OnPropertyChanged();
            }

            private int FindNearestRulerIndex(double x)
            {
                if (m_RulerPoints.Count == 0)
                {
                    return -1;
                }
                if (m_RulerPoints.Count == 1)
                {
                    return 0;
                }
                if (x <= m_RulerPoints[0])
                {
                    return 0;
                }
                if (x >= m_RulerPoints[^1])
                {
                    return m_RulerPoints.Count - 1;
                }

                int left = 0, right = m_RulerPoints.Count - 1;
                while (right - left > 1)
                {
                    int mid = (left + right) / 2;
                    if (x >= m_RulerPoints[mid])
                    {
                        left = mid;
                    }
                    else
                    {
                        right = mid;
                    }
                }
                return (x - m_RulerPoints[left]) <= (m_RulerPoints[right] - x) ? left : right;
            }
            
            public void Draw(ICanvas canvas, RectF dirtyRect)
            {
                DrawBackGround(canvas, dirtyRect);
                if (Type == LevelSliderType.LEVEL)
                {
                    DrawRuler(canvas, dirtyRect);
                }

                if (!MouseHold)
                {
                    float x, rPrePos;
                    var sValue = string.Empty;
                    if (Type == LevelSliderType.LEVEL)
                    {
                        var index = m_Models.Keys.ToList().IndexOf(CurrentModel);
                        if (index == -1)
                        {
                            return;
                        }
                        x = m_RulerPoints[index] - m_ThumbSize.Width / 2;
                        m_Models.TryGetValue(CurrentModel, out var itemTitleModel);
                        if (itemTitleModel != null)
                        {
                            sValue = itemTitleModel.Value;
                        }
                    }
                    else
                    {
                        rPrePos = (float)(Width - InternalPadding * 2 - m_ThumbSize.Width) / ((Maximum - Minimum) / StepValue);
                        x = InternalPadding  + (MathF.Min(MathF.Max(Value, Minimum), Maximum) - Minimum) / StepValue * rPrePos;
                        
                        foreach (string key in m_Models.Keys)
                        {
                            if (Value <= float.Parse(key))
                            {
                                sValue = m_Models[key].Value;
                                break;
                            }
                        }
                    }
                    ThumbRect = new RectF(x, InternalPadding, m_ThumbSize.Width, m_ThumbSize.Height);
                    this.Source = sValue;
                }
                
                
                DrawBar(canvas, dirtyRect);
                if (!MouseHold && !MouseHover)
                {
                    bool isMin = false;
                    if (Type == LevelSliderType.LEVEL)
                    {
                        isMin = CurrentModel == m_Models.First().Key;
                    }
                    else
                    {
                        isMin = Value == Minimum;
                    }
                    
                    if (isMin)
                    {
                        m_ThumbBackColor = MinThumbBackColor;
                        m_ThumbBorderColor = MinThumbStrokeColor;
                        IconColor = MinThumbIconColor;
                    }
                    else
                    {
                        m_ThumbBackColor = NormalThumbBackColor;
                        m_ThumbBorderColor = NormalThumbStrokeColor;
                        IconColor = NormalThumbIconColor;
                    }
                }
                DrawThumb(canvas, dirtyRect);
            }

            private void DrawBackGround(ICanvas canvas, in RectF dirtyRect)
            {
                canvas.DrawBackground(this, dirtyRect);
            }
            private void DrawRuler(ICanvas canvas, in RectF dirtyRect)
            {
                canvas.StrokeLineJoin = LineJoin.Round;
                canvas.StrokeLineCap = LineCap.Round;
                canvas.StrokeColor = this.RulerColor;
                canvas.StrokeSize = this.RulerWidth;
                float rlue_top_y = InternalPadding + m_ThumbSize.Height / 2.0f - 3, rlue_bottom_y = rlue_top_y + 7;
                
                for (int i = 0; i < m_RulerPoints.Count; i++)
                {
                    float x = m_RulerPoints[i];
                    canvas.DrawLine(x, rlue_top_y, x, rlue_bottom_y);
                }
            }
            private void DrawBar(ICanvas canvas, in RectF dirtyRect)
            {
                float x = InternalPadding, y = InternalPadding, width = ThumbRect.X - InternalPadding + m_ThumbSize.Width / 2.0f, height = m_ThumbSize.Height;
                canvas.ResetStroke();
                canvas.FillColor = BarColor;
                canvas.FillRoundedRectangle(x, y, width, height, CornerRadius);
            }
            private void DrawThumb(ICanvas canvas, in RectF dirtyRect)
            {
                if (m_ThumbSize.IsZero)
                {
                    return;
                }
                canvas.FillColor = this.m_ThumbBackColor;
                canvas.FillRoundedRectangle(ThumbRect,CornerRadius);
                canvas.StrokeColor = this.m_ThumbBorderColor;
                canvas.StrokeSize = MouseHold ? this.DragThumbStrokeSize
                    : MouseHover ? this.HoverThumbStrokeSize
                    : (Type == LevelSliderType.LEVEL ? CurrentModel == m_Models.First().Key : Value == Minimum) ? this.MinThumbStrokeSize
                    : this.NormalThumbStrokeSize;
                canvas.DrawRoundedRectangle(ThumbRect,CornerRadius);
            }
            
            private void OnMouseHoldChanged()
            {
                if (IsEnabled && MouseHold)
                {
                    
                    m_HoverBubbleBehavior.Show();
                    m_ThumbBackColor = DragThumbBackColor;
                    m_ThumbBorderColor = DragThumbStrokeColor;
                    IconColor = DragThumbIconColor;
                    return;
                }

                if (Type == LevelSliderType.LEVEL)
                {
                    int index = m_Models.Keys.ToList().IndexOf(CurrentModel);
                    if (index != -1)
                    {
                        m_HoverBubbleBehavior.ShowPoint = new Microsoft.Maui.Graphics.Point(m_RulerPoints[index] - (m_HoverBubbleBehavior.GetRect().Width / 2.0d) , 0);
                    }
                }
                if (!MouseHover)
                {
                    m_HoverBubbleBehavior.Hide();
                    m_ThumbBackColor = NormalThumbBackColor;
                    m_ThumbBorderColor = NormalThumbStrokeColor;
                    IconColor = NormalThumbIconColor;
                }
                else
                {
                    m_ThumbBackColor = HoverThumbBackColor;
                    m_ThumbBorderColor = HoverThumbStrokeColor;
                    IconColor = HoverThumbIconColor;
                }
            }
            
            private void OnMouseHoverChanged()
            {
                if (IsEnabled && MouseHover)
                {
                    if (Type == LevelSliderType.LEVEL)
                    {
                        int index = FindNearestRulerIndex(ThumbRect.X + m_ThumbSize.Width / 2);
                        if (index != -1)
                        {
                            if (index >= 0 && ItemsSource != null)
                            {
                                if (ItemsSource is System.Collections.Generic.IList<LevelSliderModel> list)
                                {
                                    if (index < list.Count)
                                    {
                                        m_HoverBubbleBehavior.Text = list[index].Name;
                                    }
                                }
                                else
                                {
                                    int count = 0;
                                    foreach (var item in ItemsSource)
                                    {
                                        if (count == index)
                                        {
                                            var oValue = item as LevelSliderModel;
                                            if (oValue == null)
                                            {
                                                break;
                                            }
                                            m_HoverBubbleBehavior.Text = oValue.Name;
                                            break;
                                        }
                                        count++;
                                    }
                                }
                            }
                        }
                    }else if (!MouseHold)
                    {
                        m_HoverBubbleBehavior.Text = MathF.Round(Value) + TextSuffix;
                    }
                    m_HoverBubbleBehavior.ShowPoint = new Microsoft.Maui.Graphics.Point(ThumbRect.X + m_ThumbSize.Width / 2.0f - m_HoverBubbleBehavior.GetRect().Width / 2.0d, 0);
                    m_HoverBubbleBehavior.Show();
                    if (!MouseHold)
                    {
                        m_ThumbBackColor = HoverThumbBackColor;
                        m_ThumbBorderColor = HoverThumbStrokeColor;
                        IconColor = HoverThumbIconColor;
                    }
                }else if (!MouseHold)
                {
                    m_HoverBubbleBehavior.Hide();
                    m_ThumbBackColor = NormalThumbBackColor;
                    m_ThumbBorderColor = NormalThumbStrokeColor;
                    IconColor = NormalThumbIconColor;
                }
            }

            #region  public property
            public IEnumerable ItemsSource
            {
                get => (IEnumerable)GetValue(ItemsSourceProperty);
                set => SetValue(ItemsSourceProperty, value);
            }

            public string CurrentModel
            {
                get => (string)GetValue(CurrentModelProperty);
                set => SetValue(CurrentModelProperty, value);
            }

            public float Value
            {
                get => (float)GetValue(ValueProperty);
                set => SetValue(ValueProperty, value);
            }

            public float Maximum
            {
                get => (float)GetValue(MaximumProperty);
                set => SetValue(MaximumProperty, value);
            }

            public float Minimum
            {
                get => (float)GetValue(MinimumProperty);
                set => SetValue(MinimumProperty, value);
            }

            public float StepValue
            {
                get => (float)GetValue(StepValueProperty);
                set => SetValue(StepValueProperty, value);
            }

            public string TextSuffix
            {
                get => (string)GetValue(TextSuffixProperty);
                set => SetValue(TextSuffixProperty, value);
            }

            public LevelSliderType Type
            {
                get => (LevelSliderType)GetValue(TypeProperty);
                set => SetValue(TypeProperty, value);
            }

            public Color BackColor
            {
                get => (Color)GetValue(BackColorProperty);
                set => SetValue(BackColorProperty, value);
            }

            public Color BorderColor
            {
                get => (Color)GetValue(BorderColorProperty);
                set => SetValue(BorderColorProperty, value);
            }

            public float BorderWidth
            {
                get => (float)GetValue(BorderWidthProperty);
                set => SetValue(BorderWidthProperty, value);
            }

            public float CornerRadius
            {
                get => (float)GetValue(CornerRadiusProperty);
                set => SetValue(CornerRadiusProperty, value);
            }

            public float InternalPadding
            {
                get => (float)GetValue(InternalPaddingProperty);
                set => SetValue(InternalPaddingProperty, value);
            }

            public Color BarColor
            {
                get => (Color)GetValue(BarColorProperty);
                set => SetValue(BarColorProperty, value);
            }

            public Color RulerColor
            {
                get => (Color)GetValue(RulerColorProperty);
                set => SetValue(RulerColorProperty, value);
            }

            public float RulerWidth
            {
                get => (float)GetValue(RulerWidthProperty);
                set => SetValue(RulerWidthProperty, value);
            }

            public Color NormalThumbBackColor
            {
                get => (Color)GetValue(NormalThumbBackColorProperty);
                set => SetValue(NormalThumbBackColorProperty, value);
            }

            public Color NormalThumbStrokeColor
            {
                get => (Color)GetValue(NormalThumbStrokeColorProperty);
                set => SetValue(NormalThumbStrokeColorProperty, value);
            }

            public Color NormalThumbIconColor
            {
                get => (Color)GetValue(NormalThumbIconColorProperty);
                set => SetValue(NormalThumbIconColorProperty, value);
            }

            public float NormalThumbStrokeSize
            {
                get => (float)GetValue(NormalThumbStrokeSizeProperty);
                set => SetValue(NormalThumbStrokeSizeProperty, value);
            }

            public Color HoverThumbBackColor
            {
                get => (Color)GetValue(HoverThumbBackColorProperty);
                set => SetValue(HoverThumbBackColorProperty, value);
            }

            public Color HoverThumbStrokeColor
            {
                get => (Color)GetValue(HoverThumbStrokeColorProperty);
                set => SetValue(HoverThumbStrokeColorProperty, value);
            }

            public Color HoverThumbIconColor
            {
                get => (Color)GetValue(HoverThumbIconColorProperty);
                set => SetValue(HoverThumbIconColorProperty, value);
            }

            public float HoverThumbStrokeSize
            {
                get => (float)GetValue(HoverThumbStrokeSizeProperty);
                set => SetValue(HoverThumbStrokeSizeProperty, value);
            }

            public Color DragThumbBackColor
            {
                get => (Color)GetValue(DragThumbBackColorProperty);
                set => SetValue(DragThumbBackColorProperty, value);
            }

            public Color DragThumbStrokeColor
            {
                get => (Color)GetValue(DragThumbStrokeColorProperty);
                set => SetValue(DragThumbStrokeColorProperty, value);
            }

            public Color DragThumbIconColor
            {
                get => (Color)GetValue(DragThumbIconColorProperty);
                set => SetValue(DragThumbIconColorProperty, value);
            }

            public float DragThumbStrokeSize
            {
                get => (float)GetValue(DragThumbStrokeSizeProperty);
                set => SetValue(DragThumbStrokeSizeProperty, value);
            }

            public Color MinThumbBackColor
            {
                get => (Color)GetValue(MinThumbBackColorProperty);
                set => SetValue(MinThumbBackColorProperty, value);
            }

            public Color MinThumbStrokeColor
            {
                get => (Color)GetValue(MinThumbStrokeColorProperty);
                set => SetValue(MinThumbStrokeColorProperty, value);
            }

            public Color MinThumbIconColor
            {
                get => (Color)GetValue(MinThumbIconColorProperty);
                set => SetValue(MinThumbIconColorProperty, value);
            }

            public float MinThumbStrokeSize
            {
                get => (float)GetValue(MinThumbStrokeSizeProperty);
                set => SetValue(MinThumbStrokeSizeProperty, value);
            }

            public bool MouseHold
            {
                get => (bool)GetValue(MouseHoldProperty);
                set => SetValue(MouseHoldProperty, value);
            }

            public bool MouseHover
            {
                get => (bool)GetValue(MouseHoverProperty);
                set => SetValue(MouseHoverProperty, value);
            }

            public Microsoft.Maui.Graphics.Color IconColor
            {
                get => (Microsoft.Maui.Graphics.Color)GetValue(IconColorProperty);
                set => SetValue(IconColorProperty, value);
            }

            public RectF ThumbRect
            {
                get => (RectF)GetValue(ThumbRectProperty);
                set => SetValue(ThumbRectProperty, value);
            }

            public string Source
            {
                get => (string)GetValue(SourceProperty);
                set => SetValue(SourceProperty, value);
            }
            #endregion
            
        }
        private class LevelIcon:ContentView, IElement
        {
            
            #region bindable
            public static readonly BindableProperty IconColorProperty =
                IElement.CreateProperty(
                    "IconColor",
                    typeof(Microsoft.Maui.Graphics.Color),
                    typeof(IconLevelSlider.LevelIcon)
                );

            public static readonly BindableProperty SourceProperty =
                IElement.CreateProperty(
                    "Source",
                    typeof(string),
                    typeof(IconLevelSlider.LevelIcon),
                    string.Empty,
                    propertyChanged: (bind,oVal,nVal)=>((IconLevelSlider.LevelIcon)bind).LoadImage()
                );
            #endregion
            private SKCanvasView m_ImageView = new SKCanvasView();
            private SKBitmap? m_pBitmap;
            public LevelIcon()
            {
                this.Loaded += OnLoaded;
                this.Unloaded += OnUnloaded;
            }

            ~LevelIcon()
            {
                this.Loaded -= OnLoaded;
                this.Unloaded -= OnUnloaded;
                UnloadImage();
            }

            private void OnLoaded(object pSender,EventArgs e)
            {
                m_ImageView.PaintSurface += OnPaintSurface;
                Content = m_ImageView;
            }

            private void OnUnloaded(object pSender, EventArgs e)
            {
                m_ImageView.PaintSurface -= OnPaintSurface;
                Content = null;
            }

            protected override void OnPropertyChanged(
                [System.Runtime.CompilerServices.CallerMemberName] 
                string? propertyName = null
            )
            {
                base.OnPropertyChanged(propertyName);
                if(propertyName=="IsEnabled")
                {
                    Opacity = IsEnabled?1.0:0.5;
                }
            }
            
            public void OnPropertyChanged()
            {
                m_ImageView.InvalidateSurface();
            }

            public void LoadImage()
            {
                if (Source != string.Empty)
                {
                    UnloadImage();
			        using Stream pFileStream = MainAssembly.GetResourceFileStream(Source);
			        m_pBitmap = SKBitmap.Decode(pFileStream);
                    
                    m_ImageView.InvalidateSurface();
                }
            }

            public void UnloadImage()
            {
                if (m_pBitmap != null)
                {
                    m_pBitmap.Dispose();
                    m_pBitmap = null;
                }
            }
            
            private void OnPaintSurface(object? sender, SKPaintSurfaceEventArgs e)
            {
                if (m_pBitmap == null)
                {
                    return;
                }
                var canvas = e.Surface.Canvas;
                var rect = e.Info.Rect;
            
                canvas.Clear();
                var p = new SKPaint
                {
                    IsAntialias = true,
                    Style = SKPaintStyle.Fill,
                    FilterQuality = SKFilterQuality.High,
                };
                
                if (IconColor != null)
                {
                    p.Color = IconColor.ToSKColor();
                    p.ColorFilter = SKColorFilter.CreateBlendMode(p.Color,SKBlendMode.SrcIn);
                }

                canvas.DrawBitmap(m_pBitmap, rect, p);
            }
            public Microsoft.Maui.Graphics.Color IconColor
            {
                get => (Microsoft.Maui.Graphics.Color)GetValue(IconColorProperty);
                set => SetValue(IconColorProperty, value);
            }

            public string Source
            {
                get => (string)GetValue(SourceProperty);
                set => SetValue(SourceProperty, value);
            }
        }
    }
}
