/*
 * Wraps the custom Slider in a ContentView that adds a row of level labels under the track and a
 * hover bubble showing the current value. The constructor makes this control the slider's binding
 * context. Most look properties flow one way from here into the slider, while Value and the
 * pointer state (drag point, hold, over) flow back through two-way bindings. Their change
 * callbacks drive the bubble: its text follows Value plus TextSuffix, its position follows the
 * drag point, and it shows only while enabled and held or hovered. Setting ItemsSource rebuilds
 * the whole content, and Content is assigned only there.
 */
using System.Collections;
using System.Diagnostics.CodeAnalysis;
using ELBELIA.Components.Maui.Interfaces;
using ELBELIA.Components.Maui.Models;
using ELBELIA.Debug;
using Microsoft.Maui.Graphics;
using Slider = ELBELIA.Components.Maui.Controls.Slider;
using IElement = ELBELIA.Components.Maui.Interfaces.IElement;

namespace ELBELIA.Components.Maui.Controls;

    /// <summary>
    /// Implements IBackElement and IFontElement partly by reusing those interfaces' shared
    /// BindableProperty objects for background, border, padding, font attributes and font size.
    /// </summary>
    public class LevelSliderWithBubbles : ContentView, IBackElement, IFontElement
    {
        /// <summary>
        /// Level models keyed by their Value string. The dictionary is refilled on each ItemsSource
        /// change, and Add throws ArgumentException if two items share a Value.
        /// </summary>
        private Dictionary<string, LevelSliderModel> m_Models = new Dictionary<string, LevelSliderModel>();
        /// <summary>
        /// The inner slider is created once and kept across ItemsSource changes; each rebuild
        /// places this same instance into the newly built layout.
        /// </summary>
        private Slider m_Slider = new Slider();
        /// <summary>
        /// Bubble behavior attached to m_Slider. Its text, position and visibility are set from
        /// this class's property-changed callbacks.
        /// </summary>
        private readonly HoverBubbleBehavior m_HoverBubbleBehavior;
        
        public LevelSliderWithBubbles()
        {
            // With this control as binding context, each path below names a property of this
            // class, so the slider mirrors that property's value.
            m_Slider.BindingContext = this;
            m_Slider.SetBinding(Slider.MaximumProperty, nameof(Maximum), BindingMode.OneWay);
            m_Slider.SetBinding(Slider.MinimumProperty, nameof(Minimum), BindingMode.OneWay);
            // Two-way, so a drag on the slider writes back into Value, whose change callback then
            // refreshes the bubble text.
            m_Slider.SetBinding(Slider.ValueProperty, nameof(Value), BindingMode.TwoWay);
            m_Slider.SetBinding(Slider.StepValueProperty, nameof(StepValue), BindingMode.OneWay);
            m_Slider.SetBinding(Slider.BarColorProperty, nameof(BarColor), BindingMode.OneWay);
            m_Slider.SetBinding(Slider.BarHeightProperty, nameof(BarHeight), BindingMode.OneWay);
            m_Slider.SetBinding(Slider.BarCornerRadiusProperty, nameof(BarCornerRadius), BindingMode.OneWay);
            m_Slider.SetBinding(Slider.ThumbColorProperty, nameof(ThumbColor), BindingMode.OneWay);
            m_Slider.SetBinding(Slider.ThumbStrokeColorProperty, nameof(ThumbStrokeColor), BindingMode.OneWay);
            m_Slider.SetBinding(Slider.ThumbStrokeSizeProperty, nameof(ThumbStrokeSize), BindingMode.OneWay);
            m_Slider.SetBinding(Slider.BackColorProperty, nameof(BackColor), BindingMode.OneWay);
            m_Slider.SetBinding(Slider.BorderColorProperty, nameof(BorderColor), BindingMode.OneWay);
            m_Slider.SetBinding(Slider.BorderWidthProperty, nameof(BorderWidth), BindingMode.OneWay);
            m_Slider.SetBinding(Slider.CornerRadiusProperty, nameof(CornerRadius), BindingMode.OneWay);
            m_Slider.SetBinding(Slider.InternalPaddingProperty, nameof(InternalPadding), BindingMode.OneWay);
            // These three properties are declared OneWay by default, but the explicit TwoWay here
            // lets the slider push pointer state back into this control. That write-back is what
            // fires OnSliderDragPointChanged and OnSliderStateChanged.
            m_Slider.SetBinding(Slider.MouseDragPointProperty, nameof(SliderDragPoint),BindingMode.TwoWay);
            m_Slider.SetBinding(Slider.MouseHoldProperty, nameof(SliderHold),BindingMode.TwoWay);
            m_Slider.SetBinding(Slider.MouseOverProperty, nameof(SliderOver),BindingMode.TwoWay);
            // Created with m_bSelfMonitor off; its Show and Hide calls come from
            // OnSliderStateChanged.
            m_HoverBubbleBehavior = new HoverBubbleBehavior(){m_bSelfMonitor = false,BindingContext = this};
            m_HoverBubbleBehavior.SetBinding(HoverBubbleBehavior.MarginProperty, nameof(HoverBubbleBehaviorMargin), BindingMode.OneWay);
            m_HoverBubbleBehavior.SetBinding(HoverBubbleBehavior.FontSizeProperty, nameof(FontSize), BindingMode.OneWay);
            m_HoverBubbleBehavior.SetBinding(HoverBubbleBehavior.BackgroundColorProperty, nameof(HoverBubbleBehaviorBackgroundColor), BindingMode.OneWay);
            m_HoverBubbleBehavior.SetBinding(HoverBubbleBehavior.TextColorProperty, nameof(HoverBubbleBehaviorTextColor), BindingMode.OneWay);
            // The single HoverBubbleBehaviorFadeTime feeds the fade-in delay, fade-in time and
            // fade-out time alike, so all three always share one value.
            m_HoverBubbleBehavior.SetBinding(HoverBubbleBehavior.FadeInDelayTimeProperty, nameof(HoverBubbleBehaviorFadeTime), BindingMode.OneWay);
            m_HoverBubbleBehavior.SetBinding(HoverBubbleBehavior.FadeInTimeProperty, nameof(HoverBubbleBehaviorFadeTime), BindingMode.OneWay);
            m_HoverBubbleBehavior.SetBinding(HoverBubbleBehavior.FadeOutTimeProperty, nameof(HoverBubbleBehaviorFadeTime), BindingMode.OneWay);
            m_HoverBubbleBehavior.SetBinding(HoverBubbleBehavior.GapProperty, nameof(HoverBubbleBehaviorGap), BindingMode.OneWay);
            m_HoverBubbleBehavior.SetBinding(HoverBubbleBehavior.FontFamilyProperty, nameof(FontFamily), BindingMode.OneWay);
            m_Slider.SetDefaultVaue();
            // Attached only after all of the behavior's bindings above are set.
            m_Slider.Behaviors.Add(m_HoverBubbleBehavior);
            // Re-raises the slider's event with the inner slider as sender, not this control, so
            // handlers comparing sender to this view will not match.
            m_Slider.ValueChanged += (sender, value) => ValueChanged?.Invoke(sender, value);
        }
        
        public Color HoverBubbleBehaviorBackgroundColor
        {
            get
            {
                // Each getter below follows the same pattern: check the stored value's type with
                // HMDebug.Verify, then cast it.
                HMDebug.Verify(GetValue(HoverBubbleBehaviorBackgroundColorProperty) is Color);
                return (Color)GetValue(HoverBubbleBehaviorBackgroundColorProperty);
            }
            set => SetValue(HoverBubbleBehaviorBackgroundColorProperty, value);
        }
        public Color HoverBubbleBehaviorTextColor
        {
            get
            {
                HMDebug.Verify(GetValue(HoverBubbleBehaviorTextColorProperty) is Color);
                return (Color)GetValue(HoverBubbleBehaviorTextColorProperty);
            }
            set => SetValue(HoverBubbleBehaviorTextColorProperty, value);
        }
        public uint HoverBubbleBehaviorGap
        {
            get
            {
                HMDebug.Verify(GetValue(HoverBubbleBehaviorGapProperty) is uint);
                return (uint)GetValue(HoverBubbleBehaviorGapProperty);
            }
            set => SetValue(HoverBubbleBehaviorGapProperty, value);
        }
        public uint HoverBubbleBehaviorFadeTime
        {
            get
            {
                HMDebug.Verify(GetValue(HoverBubbleBehaviorFadeTimeProperty) is uint);
                return (uint)GetValue(HoverBubbleBehaviorFadeTimeProperty);
            }
            set => SetValue(HoverBubbleBehaviorFadeTimeProperty, value);
        }
     
        public double HoverBubbleBehaviorMargin
        {
            get
            {
                HMDebug.Verify(GetValue(HoverBubbleBehaviorMarginProperty) is double);
                return (double)GetValue(HoverBubbleBehaviorMarginProperty);
            }
            set => SetValue(HoverBubbleBehaviorMarginProperty, value);
        }
        
        public IEnumerable ItemsSource
        {
            get
            {
                // Unlike the other getters, this check accepts null, since ItemsSource has no
                // default value and is null until it is set.
                HMDebug.Verify(GetValue(ItemsSourceProperty) is IEnumerable || GetValue(ItemsSourceProperty) is null);
                return (IEnumerable)GetValue(ItemsSourceProperty);
            }
            set => SetValue(ItemsSourceProperty, value);
        }
        /// <summary>
        /// Bound one way into the slider's range. This class does not clamp Value against Minimum
        /// and Maximum itself.
        /// </summary>
        public float Maximum
        {
            get
            {
                HMDebug.Verify(GetValue(MaximumProperty) is float);
                return (float)GetValue(MaximumProperty);
            }
            set => SetValue(MaximumProperty, value);
        }
        public float Minimum
        {
            get
            {
                HMDebug.Verify(GetValue(MinimumProperty) is float);
                return (float)GetValue(MinimumProperty);
            }
            set => SetValue(MinimumProperty, value);
        }
        /// <summary>
        /// Written both by callers and by the slider through the two-way binding. Either way,
        /// ValueProperty's callback updates the bubble text.
        /// </summary>
        public float Value
        {
            get
            {
                HMDebug.Verify(GetValue(ValueProperty) is float);
                return (float)GetValue(ValueProperty);
            }
            set
            {
                SetValue(ValueProperty, value);
            }
        }

        /// <summary>
        /// Appended as text after Value for the bubble; for example, Value 42 with suffix % gives
        /// 42%.
        /// </summary>
        public string TextSuffix
        {
            get
            {
                HMDebug.Verify(GetValue(TextSuffixProperty) is string);
                return (string)GetValue(TextSuffixProperty);
            }
            set => SetValue(TextSuffixProperty, value);
        }
        
        public FontAttributes FontAttribute
        {
            get
            {
                HMDebug.Verify(GetValue(FontAttributesProperty) is FontAttributes);
                return (FontAttributes)GetValue(FontAttributesProperty);
            }
            set => SetValue(FontAttributesProperty, value);
        }
      
        /// <summary>
        /// Copied into each label when ItemsSourceChanged builds them, and also bound into the
        /// bubble. The bubble follows later changes, but the labels see them only on the next
        /// ItemsSource change.
        /// </summary>
        public string FontFamily
        {
            get
            {
                HMDebug.Verify(GetValue(FontFamilyProperty) is string);
                return (string)GetValue(FontFamilyProperty);
            }
            set => SetValue(FontFamilyProperty, value);
        }
        
        /// <summary>
        /// Used only as the labels' text color, copied at build time, so a change reaches them only
        /// when ItemsSource is set again.
        /// </summary>
        public Color FontColor
        {
            get
            {
                HMDebug.Verify(GetValue(FontColorProperty) is Color);
                return (Color)GetValue(FontColorProperty);
            }
            set => SetValue(FontColorProperty, value);
        }
        
        /// <summary>
        /// Copied into the labels at build time and bound into the bubble's font size.
        /// </summary>
        public float FontSize
        {
            get
            {
                HMDebug.Verify(GetValue(FontSizeProperty) is float);
                return (float)GetValue(FontSizeProperty);
            }
            set => SetValue(FontSizeProperty, value);
        }
      
        public float StepValue
        {
            get
            {
                HMDebug.Verify(GetValue(StepValueProperty) is float);
                return (float)GetValue(StepValueProperty);
            }
            set => SetValue(StepValueProperty, value);
        }
        
        public Color BarColor
        {
            get
            {
                HMDebug.Verify(GetValue(BarColorProperty) is Color);
                return (Color)GetValue(BarColorProperty);
            }
            set => SetValue(BarColorProperty, value);
        }
        
        public float BarHeight
        {
            get
            {
                HMDebug.Verify(GetValue(BarHeightProperty) is float);
                return (float)GetValue(BarHeightProperty);
            }
            set => SetValue(BarHeightProperty, value);
        }
        
        public float BarCornerRadius
        {
            get
            {
                HMDebug.Verify(GetValue(BarCornerRadiusProperty) is float);
                return (float)GetValue(BarCornerRadiusProperty);
            }
            set => SetValue(BarCornerRadiusProperty, value);
        }
       
        /// <summary>
        /// Not bound to the slider. ItemsSourceChanged copies it into the slider's BarColor, so
        /// TrackColor takes effect only when ItemsSource is set.
        /// </summary>
        public Color TrackColor
        {
            get
            {
                HMDebug.Verify(GetValue(TrackColorProperty) is Color);
                return (Color)GetValue(TrackColorProperty);
            }
            set => SetValue(TrackColorProperty, value);
        }
        
        public Color ThumbColor
        {
            get
            {
                HMDebug.Verify(GetValue(ThumbColorProperty) is Color);
                return (Color)GetValue(ThumbColorProperty);
            }
            set => SetValue(ThumbColorProperty, value);
        }
      
        public Color ThumbStrokeColor
        {
            get
            {
                HMDebug.Verify(GetValue(ThumbStrokeColorProperty) is Color);
                return (Color)GetValue(ThumbStrokeColorProperty);
            }
            set => SetValue(ThumbStrokeColorProperty, value);
        }
      
        public float ThumbStrokeSize
        {
            get
            {
                HMDebug.Verify(GetValue(ThumbStrokeSizeProperty) is float);
                return (float)GetValue(ThumbStrokeSizeProperty);
            }
            set => SetValue(ThumbStrokeSizeProperty, value);
        }
       
        /// <summary>
        /// Pointer position reported by the slider. Only X is used, to center the bubble
        /// horizontally.
        /// </summary>
        public Point SliderDragPoint
        {
            get
            {
                HMDebug.Verify(GetValue(SliderDragPointProperty) is Point);
                return (Point)GetValue(SliderDragPointProperty);
            }
            set => SetValue(SliderDragPointProperty, value);
        }
       
        /// <summary>
        /// Together with SliderOver and IsEnabled, this decides whether the bubble is visible.
        /// </summary>
        public bool SliderHold
        {
            get
            {
                HMDebug.Verify(GetValue(SliderHoldProperty) is bool);
                return (bool)GetValue(SliderHoldProperty);
            }
            set => SetValue(SliderHoldProperty, value);
        }
        
        public bool SliderOver
        {
            get
            {
                HMDebug.Verify(GetValue(SliderOverProperty) is bool);
                return (bool)GetValue(SliderOverProperty);
            }
            set => SetValue(SliderOverProperty, value);
        }
     
        public Color BackColor
        {
            get
            {
                HMDebug.Verify(GetValue(BackColorProperty) is Color);
                return (Color)GetValue(BackColorProperty);
            }
            set => SetValue(BackColorProperty, value);
        }
        
        public Color BorderColor
        {
            get
            {
                HMDebug.Verify(GetValue(BorderColorProperty) is Color);
                return (Color)GetValue(BorderColorProperty);
            }
            set => SetValue(BorderColorProperty, value);
        }
        
        public float BorderWidth
        {
            get
            {
                HMDebug.Verify(GetValue(BorderWidthProperty) is float);
                return (float)GetValue(BorderWidthProperty);
            }
            set => SetValue(BorderWidthProperty, value);
        }
        
        public float CornerRadius
        {
            get
            {
                HMDebug.Verify(GetValue(CornerRadiusProperty) is float);
                return (float)GetValue(CornerRadiusProperty);
            }
            set => SetValue(CornerRadiusProperty, value);
        }
        
        /// <summary>
        /// Bound into the slider, and also used as the padding of the stack around the slider when
        /// the content is built.
        /// </summary>
        public float InternalPadding
        {
            get
            {
                HMDebug.Verify(GetValue(InternalPaddingProperty) is float);
                return (float)GetValue(InternalPaddingProperty);
            }
            set => SetValue(InternalPaddingProperty, value);
        }
        #region Binding Property
        
        /// <summary>
        /// Defaults for the bubble's look and timing. They reach HoverBubbleBehavior through the
        /// constructor's bindings.
        /// </summary>
        public static readonly BindableProperty HoverBubbleBehaviorBackgroundColorProperty = BindableProperty.Create(nameof(HoverBubbleBehaviorBackgroundColor), typeof(Color), typeof(LevelSliderWithBubbles), defaultValue: Color.FromArgb("#38374D"), defaultBindingMode: BindingMode.OneWay);
        public static readonly BindableProperty HoverBubbleBehaviorTextColorProperty = BindableProperty.Create(nameof(HoverBubbleBehaviorTextColor), typeof(Color), typeof(LevelSliderWithBubbles), defaultValue: Color.FromArgb("#EAE8FC"), defaultBindingMode: BindingMode.OneWay);
        public static readonly BindableProperty HoverBubbleBehaviorGapProperty = BindableProperty.Create(nameof(HoverBubbleBehaviorGap), typeof(uint), typeof(LevelSliderWithBubbles), defaultValue: (uint)8, defaultBindingMode: BindingMode.OneWay);
        public static readonly BindableProperty HoverBubbleBehaviorFadeTimeProperty = BindableProperty.Create(nameof(HoverBubbleBehaviorFadeTime), typeof(uint), typeof(LevelSliderWithBubbles), defaultValue: (uint)200, defaultBindingMode: BindingMode.OneWay);
        public static readonly BindableProperty HoverBubbleBehaviorMarginProperty = BindableProperty.Create(nameof(HoverBubbleBehaviorMargin), typeof(double), typeof(LevelSliderWithBubbles), defaultValue:6d);
        /// <summary>
        /// Each new ItemsSource rebuilds the content and then requests a new measure through
        /// IElement, because the label row and layout are replaced.
        /// </summary>
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(LevelSliderWithBubbles),propertyChanged:(bindable,oldValue,newValue)=>
        {
            HMDebug.Verify(bindable is IElement);
            HMDebug.Verify(bindable is LevelSliderWithBubbles);
            ((LevelSliderWithBubbles)bindable).ItemsSourceChanged();
            ((IElement)bindable).InvalidateMeasure();
        });
        public static readonly BindableProperty MaximumProperty = BindableProperty.Create(nameof(Maximum), typeof(float), typeof(LevelSliderWithBubbles), defaultValue: 100.0f);
        public static readonly BindableProperty MinimumProperty = BindableProperty.Create(nameof(Minimum), typeof(float), typeof(LevelSliderWithBubbles), defaultValue: 0.0f);
        /// <summary>
        /// TwoWay by default so consumers can bind Value in both directions. Every change, whether
        /// from the slider or from outside, rewrites the bubble text.
        /// </summary>
        public static readonly BindableProperty ValueProperty = BindableProperty.Create(nameof(Value), typeof(float), typeof(LevelSliderWithBubbles), defaultValue: 0f, defaultBindingMode: BindingMode.TwoWay,propertyChanged:(bindable,oldValue,newValue)=>
        {
            HMDebug.Verify(bindable is IElement);
            HMDebug.Verify(bindable is LevelSliderWithBubbles);
            ((LevelSliderWithBubbles)bindable).OnSliderValueChanged();
        });
        public static readonly BindableProperty TextSuffixProperty = BindableProperty.Create(nameof(TextSuffix), typeof(string), typeof(LevelSliderWithBubbles), defaultValue: "");
        /// <summary>
        /// The same object as IFontElement's property, so a value set through either name lands in
        /// one slot; the IBackElement properties below are shared the same way.
        /// </summary>
        public static readonly BindableProperty FontAttributesProperty = IFontElement.FontAttributesProperty;
        public static readonly BindableProperty FontFamilyProperty = IElement.CreateProperty(nameof(FontFamily), typeof(string), typeof(LevelSliderWithBubbles), defaultValue: string.Empty, defaultBindingMode: BindingMode.OneWay);
        public static readonly BindableProperty FontColorProperty = BindableProperty.Create(nameof(FontColor), typeof(Color), typeof(IFontElement), defaultValue: Color.FromRgba("#67658C"), defaultBindingMode: BindingMode.OneWay);
        public static readonly BindableProperty FontSizeProperty = IFontElement.FontSizeProperty;
        public static readonly BindableProperty StepValueProperty = BindableProperty.Create(nameof(StepValue), typeof(float), typeof(LevelSliderWithBubbles), defaultValue: 1.0f);
        public static readonly BindableProperty BarColorProperty = BindableProperty.Create(nameof(BarColor), typeof(Color), typeof(Slider), defaultValue: Color.FromRgba("#8380B233"), defaultBindingMode: BindingMode.OneWay);
        public static readonly BindableProperty BarHeightProperty = BindableProperty.Create(nameof(BarHeight), typeof(float), typeof(LevelSliderWithBubbles), defaultValue: 4f, defaultBindingMode: BindingMode.OneWay);
        public static readonly BindableProperty BarCornerRadiusProperty = BindableProperty.Create(nameof(BarCornerRadius), typeof(float), typeof(LevelSliderWithBubbles), defaultValue: 10f, defaultBindingMode: BindingMode.OneWay);
        public static readonly BindableProperty TrackColorProperty = BindableProperty.Create(nameof(TrackColor), typeof(Color), typeof(LevelSliderWithBubbles), defaultValue: Color.FromRgba("#8862FF"), defaultBindingMode: BindingMode.OneWay);
        public static readonly BindableProperty ThumbColorProperty = BindableProperty.Create(nameof(ThumbColor), typeof(Color), typeof(LevelSliderWithBubbles), defaultValue: Colors.White, defaultBindingMode: BindingMode.OneWay);
        public static readonly BindableProperty ThumbStrokeColorProperty = BindableProperty.Create(nameof(ThumbStrokeColor), typeof(Color), typeof(LevelSliderWithBubbles), defaultValue: Color.FromRgba("#6506FF"), defaultBindingMode: BindingMode.OneWay);
        public static readonly BindableProperty ThumbStrokeSizeProperty = BindableProperty.Create(nameof(ThumbStrokeSize), typeof(float), typeof(LevelSliderWithBubbles), defaultValue: 2f, defaultBindingMode: BindingMode.OneWay);
        /// <summary>
        /// The callback recenters the bubble on each drag-point change.
        /// </summary>
        public static readonly BindableProperty SliderDragPointProperty = BindableProperty.Create(nameof(SliderDragPoint), typeof(Point), typeof(LevelSliderWithBubbles), defaultValue: default(Point), defaultBindingMode: BindingMode.OneWay,propertyChanged:(bindable,oldValue,newValue)=>
        {
            HMDebug.Verify(bindable is LevelSliderWithBubbles);
            ((LevelSliderWithBubbles)bindable).OnSliderDragPointChanged();
        });
        /// <summary>
        /// Hold and hover changes share OnSliderStateChanged, which re-evaluates visibility from
        /// the current values of both.
        /// </summary>
        public static readonly BindableProperty SliderHoldProperty = BindableProperty.Create(nameof(SliderHold), typeof(bool), typeof(Slider), defaultValue: false, defaultBindingMode: BindingMode.OneWay,propertyChanged:(bindable,oldValue,newValue)=>
        {
            HMDebug.Verify(bindable is LevelSliderWithBubbles);
            ((LevelSliderWithBubbles)bindable).OnSliderStateChanged();
        });
        public static readonly BindableProperty SliderOverProperty = BindableProperty.Create(nameof(SliderOver), typeof(bool), typeof(Slider), defaultValue: false, defaultBindingMode: BindingMode.OneWay,propertyChanged:(bindable,oldValue,newValue)=>
        {
            HMDebug.Verify(bindable is LevelSliderWithBubbles);
            ((LevelSliderWithBubbles)bindable).OnSliderStateChanged();
        });
        public static readonly BindableProperty BackColorProperty = IBackElement.BackColorProperty;
        public static readonly BindableProperty BorderColorProperty = IBackElement.BorderColorProperty;
        public static readonly BindableProperty BorderWidthProperty = IBackElement.BorderWidthProperty;
        public static readonly BindableProperty CornerRadiusProperty = IBackElement.CornerRadiusProperty;
        public static readonly BindableProperty InternalPaddingProperty = IBackElement.InternalPaddingProperty;


        #endregion
        /// <summary>
        /// Raised from the slider's ValueChanged; the sender is the inner slider.
        /// </summary>
        public event EventHandler<float> ValueChanged;
        /// <summary>
        /// Rebuilds Content from ItemsSource. It builds a star-width grid with one label per model
        /// and stacks it under the padded slider with negative spacing. It runs on each ItemsSource
        /// change and replaces the previous layout.
        /// </summary>
        private void ItemsSourceChanged()
        {
            HMDebug.Verify(ItemsSource != null);
            // Gives the slider's bar the TrackColor on every rebuild.
            m_Slider.BarColor = TrackColor;
            Grid grid = new Grid()
                        {
                            HorizontalOptions = LayoutOptions.Fill,
                            VerticalOptions = LayoutOptions.Start,
                            Margin = new Thickness(10d, 0)
                        };
            // Cleared first so models from an earlier ItemsSource do not linger. The foreach then
            // casts every item to LevelSliderModel, so items of any other type throw
            // InvalidCastException.
            m_Models.Clear();
            // A null ItemsSource falls back to an empty array, giving a grid with no columns or
            // labels.
            foreach (LevelSliderModel item in ItemsSource ?? Array.Empty<LevelSliderModel>())
            {
                // If two items share a Value, Add throws, leaving m_Models partly filled and
                // Content unchanged, because Content is assigned only after the loops.
                m_Models.Add(item.Value,item);
            }
            foreach (var item in m_Models.Values)
            {
                // Equal star columns spread the labels evenly across the width, one column per
                // model.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                // grid.Count is the number of labels added so far, so for three models, labels 0,
                // 1 and 2 get Start, Center and End, pinning the outer labels to the track ends.
                // With one model, the first test wins and its label aligns Start. Font values are
                // copied here, not bound.
                var label = new Label()
                 {
                     FontFamily = FontFamily,
                     FontSize = FontSize,
                     TextColor = FontColor,
                     HorizontalOptions = grid.Count == 0 ? LayoutOptions.Start : grid.Count == m_Models.Count - 1 ? LayoutOptions.End : LayoutOptions.Center,
                     VerticalOptions = LayoutOptions.Start
                 };
                // Text is bound to the model's Name with the model as source, rather than copied
                // like the font values.
                label.SetBinding(Label.TextProperty, new Binding(nameof(item.Name), source: item));
                // The same grid.Count, read before Add, is this label's column index, matching the
                // column just defined.
                grid.SetColumn(label, grid.Count);
                grid.Add(label);
            }
            
            // The slider sits in its own padded stack. The Spacing of -10 pulls the label grid up
            // by 10 so it overlaps the bottom of the slider's area.
            StackLayout rootStackLayout = new StackLayout()
                                          {
                                              Children =
                                              {
                                                  new StackLayout()
                                                  {
                                                      Children =
                                                      {
                                                          m_Slider
                                                      },
                                                      Padding = InternalPadding
                                                  },
                                                 grid
                                              },
                                              Spacing = -10d
                                          };
                                          
            
            // The only place Content is assigned, so the control shows nothing until ItemsSource
            // is set.
            Content = rootStackLayout;
        }

        /// <summary>
        /// Concatenates the float with the suffix using the float's default string form, which
        /// follows the current culture. For example, Value 2.5 with suffix x gives 2.5x, with a
        /// comma as separator in some cultures.
        /// </summary>
        private void OnSliderValueChanged()
        {
            m_HoverBubbleBehavior.Text = Value+ TextSuffix;
        }

        /// <summary>
        /// Centers the bubble over the pointer. With drag X at 150 and a bubble 40 wide from
        /// GetRect, ShowPoint becomes (130, 0).
        /// </summary>
        private void OnSliderDragPointChanged()
        {
            m_HoverBubbleBehavior.ShowPoint = new Point(this.SliderDragPoint.X - m_HoverBubbleBehavior.GetRect().Width / 2d, 0);
        }

        /// <summary>
        /// Shows the bubble while the control is enabled and the slider is held or hovered, and
        /// hides it otherwise. Only hold and hover changes call this, so toggling IsEnabled alone
        /// does not show or hide the bubble until one of them changes.
        /// </summary>
        private void OnSliderStateChanged()
        {
            if (IsEnabled && (SliderHold || SliderOver))
            {
                m_HoverBubbleBehavior.Show();
            }
            else
            {
                m_HoverBubbleBehavior.Hide();
            }
        }
    }
