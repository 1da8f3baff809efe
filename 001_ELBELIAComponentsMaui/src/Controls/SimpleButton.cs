/*
 * SimpleButton is a clickable Border whose content is a layered grid: two gradient BoxViews sit
 * under a content grid that TypeRefresh rebuilds from Type, Text and Source. While IsRequestState
 * is true, an activity indicator replaces that content. Pointer and tap recognizers are attached
 * once by InitGestures, either when a binding context arrives or on Loaded, and are torn down when
 * the context becomes null; m_bInit guards this. Each pointer handler either fades the two boxes
 * (HasAnimation) or copies the Normal, Hover or Press colors into StartColor, EndColor, Stroke and
 * FontColor (UseNormalAnimation), then raises its event. Most bindable-property callbacks push the
 * new value straight onto one of the private child views.
 */
using ELBELIA.Components.Maui.Interfaces;
using ObdeTix.Maui;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Graphics;
using SkiaSharp;
using System.ComponentModel;
using System.Windows.Input;
using IElement = ELBELIA.Components.Maui.Interfaces.IElement;

namespace ELBELIA.Components.Maui.Controls
{
    /// <summary>
    /// Derives from Border so that CornerRadius, BorderColor, BorderWidth and BackColor map onto
    /// the border's own StrokeShape, Stroke, StrokeThickness and BackgroundColor, while everything
    /// visible inside lives in m_BackGrid.
    /// </summary>
    public class SimpleButton : Border, IElement
    {
        public event EventHandler? Clicked;
        public event EventHandler? Pressed;
        public event EventHandler? Entered;
        public event EventHandler? Exited;
        /// <summary>
        /// True while the gesture recognizers, the label PropertyChanged handler and the indicator
        /// color binding are attached. InitGestures sets it, and the BindingContextChanged handler
        /// clears it when the context becomes null, so that wiring is added once per attach.
        /// </summary>
        private bool m_bInit;
        /// <summary>
        /// Records whether the pointer is over the control, even while it is disabled, so that
        /// re-enabling can replay the enter animation.
        /// </summary>
        private bool m_bHovered;
        /// <summary>
        /// Length in milliseconds passed to every FadeTo call on the two gradient boxes.
        /// </summary>
        private const int ANIMATION_DURATION = 200;
        /// <summary>
        /// Top layer of m_BackGrid. Its children are replaced wholesale by TypeRefresh and
        /// ChangeRequestStateDisplay, so nothing else should be added to it.
        /// </summary>
        private readonly Grid m_Grid = new();
        /// <summary>
        /// Holds the composite layouts in three columns: an item in column 0, an empty spacer
        /// column sized by Spacing, and an item in column 2.
        /// </summary>
        private readonly Grid m_GridImageText = new();
        private readonly Image m_Image = new();
        private readonly ObdeTixView m_LottieView = new();
        private readonly Label m_Label = new();
        /// <summary>
        /// Set as the Border's Content, and its Background follows EndColor. When both boxes are
        /// faded out, that plain color is what shows behind m_Grid.
        /// </summary>
        private readonly Grid m_BackGrid = new();
        /// <summary>
        /// Painted StartColor to EndColor from left to right. It is added after m_BoxBottom, so it
        /// covers it until hover fades it to 0.
        /// </summary>
        private readonly BoxView m_BoxTop = new();
        /// <summary>
        /// Painted with the mirrored gradient, EndColor to StartColor. It is revealed on hover,
        /// faded out on press and faded back in on release.
        /// </summary>
        private readonly BoxView m_BoxBottom = new();
        private readonly ActivityIndicator m_ActivityIndicator = new ActivityIndicator();
        /// <summary>
        /// No change callback is passed, so toggling AutoSize only takes effect on the next Text,
        /// Type, Spacing, Source, FontSize or FontFamily change that reaches RefreshAutoSize.
        /// </summary>
        public static readonly BindableProperty AutoSizeProperty = IElement.CreateProperty(nameof(AutoSize), typeof(bool), typeof(SimpleButton), false);
        public bool AutoSize { get { ELBELIA.Debug.HMDebug.Verify(GetValue(AutoSizeProperty) is bool); return (bool)GetValue(AutoSizeProperty); } set => SetValue(AutoSizeProperty, value); }

        /// <summary>
        /// Reuses the property objects from ICommandElement instead of creating new ones, so
        /// bindings to them target the same keys.
        /// </summary>
        public static readonly BindableProperty CommandProperty = ICommandElement.CommandProperty;
        public ICommand Command { get { ELBELIA.Debug.HMDebug.Verify(GetValue(CommandProperty) is ICommand || GetValue(CommandProperty) == null); return (ICommand)GetValue(CommandProperty); } set => SetValue(CommandProperty, value); }

        public static readonly BindableProperty CommandParameterProperty = ICommandElement.CommandParameterProperty;
        public object CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }

        /// <summary>
        /// Source is used by every Type except TEXT. Changing it rebuilds the content grid so the
        /// image or animation view picks up the new value.
        /// </summary>
        public static readonly BindableProperty SourceProperty = IElement.CreateProperty(nameof(Source), typeof(string), typeof(SimpleButton), string.Empty, (bindable, oldValue, newValue) => { ELBELIA.Debug.HMDebug.Verify(bindable is SimpleButton); ((SimpleButton)bindable).TypeRefresh(); });
        public string Source { get { ELBELIA.Debug.HMDebug.Verify(GetValue(SourceProperty) is string); return (string)GetValue(SourceProperty); } set => SetValue(SourceProperty, value); }

        /// <summary>
        /// The callback routes the flag to the animation view or to m_Image, depending on the Type
        /// current at the moment the flag changes.
        /// </summary>
        public static readonly BindableProperty IsAnimationPlayingProperty = IElement.CreateProperty(nameof(IsAnimationPlaying), typeof(bool), typeof(SimpleButton), false, (bindable, oldValue, newValue) => { ELBELIA.Debug.HMDebug.Verify(bindable is SimpleButton); ((SimpleButton)bindable).OnIsAnimationPlayingChange(); });
        public bool IsAnimationPlaying { get => (bool)GetValue(IsAnimationPlayingProperty); set => SetValue(IsAnimationPlayingProperty, value); }

        /// <summary>
        /// Writes the same m_Image.Aspect that ImageAspect writes, so whichever of the two
        /// properties was set last decides the image scaling.
        /// </summary>
        public static readonly BindableProperty AspectProperty = IElement.CreateProperty(nameof(Aspect), typeof(Aspect), typeof(SimpleButton), Aspect.Fill, (bindable, oldValue, newValue) => { ELBELIA.Debug.HMDebug.Verify(bindable is SimpleButton); ELBELIA.Debug.HMDebug.Verify(newValue is Aspect); ((SimpleButton)bindable).m_Image.Aspect = (Aspect)newValue; });
        public Aspect Aspect { get => (Aspect)GetValue(AspectProperty); set => SetValue(AspectProperty, value); }

        /// <summary>
        /// Each change builds a fresh RoundRectangle with all four corners set to the new radius
        /// and assigns it as the Border's StrokeShape.
        /// </summary>
        public static readonly BindableProperty CornerRadiusProperty = IElement.CreateProperty(nameof(CornerRadius), typeof(float), typeof(SimpleButton), 0f, (bindable, oldValue, newValue) => { ELBELIA.Debug.HMDebug.Verify(bindable is SimpleButton); ELBELIA.Debug.HMDebug.Verify(newValue is float); ((SimpleButton)bindable).StrokeShape = new RoundRectangle() { HorizontalOptions = LayoutOptions.Fill, VerticalOptions = LayoutOptions.Fill, CornerRadius = new CornerRadius((float)newValue) }; });
        public float CornerRadius { get { ELBELIA.Debug.HMDebug.Verify(GetValue(CornerRadiusProperty) is float); return (float)GetValue(CornerRadiusProperty); } set => SetValue(CornerRadiusProperty, value); }

        /// <summary>
        /// Goes onto the Border's own BackgroundColor, underneath m_BackGrid and the gradient
        /// boxes, so it is only seen where they are transparent.
        /// </summary>
        public static readonly BindableProperty BackColorProperty = IElement.CreateProperty(nameof(BackColor), typeof(Color), typeof(SimpleButton), Colors.Transparent, (bindable, oldValue, newValue) => { ELBELIA.Debug.HMDebug.Verify(bindable is SimpleButton); ELBELIA.Debug.HMDebug.Verify(newValue is Color); ((SimpleButton)bindable).BackgroundColor = (Color)newValue; });
        public Color BackColor { get { ELBELIA.Debug.HMDebug.Verify(GetValue(BackColorProperty) is Color); return (Color)GetValue(BackColorProperty); } set => SetValue(BackColorProperty, value); }

        /// <summary>
        /// Becomes the Border's Stroke. The exit handler, the release handler and OnLoaded also
        /// write BorderColor back into Stroke in UseNormalAnimation mode.
        /// </summary>
        public static readonly BindableProperty BorderColorProperty = IElement.CreateProperty(nameof(BorderColor), typeof(Color), typeof(SimpleButton), Colors.White, (bindable, oldValue, newValue) => { ELBELIA.Debug.HMDebug.Verify(bindable is SimpleButton); ELBELIA.Debug.HMDebug.Verify(newValue is Color); ((SimpleButton)bindable).Stroke = (Color)newValue; });
        public Color BorderColor { get { ELBELIA.Debug.HMDebug.Verify(GetValue(BorderColorProperty) is Color); return (Color)GetValue(BorderColorProperty); } set => SetValue(BorderColorProperty, value); }

        /// <summary>
        /// Has no callback. It is read only by ExecuteEnterAnimation in UseNormalAnimation mode.
        /// </summary>
        public static readonly BindableProperty HoverBorderColorProperty = IElement.CreateProperty(nameof(HoverBorderColor), typeof(Color), typeof(SimpleButton), Colors.White);
        public Color HoverBorderColor { get { ELBELIA.Debug.HMDebug.Verify(GetValue(HoverBorderColorProperty) is Color); return (Color)GetValue(HoverBorderColorProperty); } set => SetValue(HoverBorderColorProperty, value); }

        /// <summary>
        /// Has no callback. It is read only by OnPointerPressed in UseNormalAnimation mode.
        /// </summary>
        public static readonly BindableProperty PressBorderColorProperty = IElement.CreateProperty(nameof(PressBorderColor), typeof(Color), typeof(SimpleButton), Colors.White);
        public Color PressBorderColor { get { ELBELIA.Debug.HMDebug.Verify(GetValue(PressBorderColorProperty) is Color); return (Color)GetValue(PressBorderColorProperty); } set => SetValue(PressBorderColorProperty, value); }

        /// <summary>
        /// Maps onto the Border's StrokeThickness.
        /// </summary>
        public static readonly BindableProperty BorderWidthProperty = IElement.CreateProperty(nameof(BorderWidth), typeof(float), typeof(SimpleButton), 0f, (bindable, oldValue, newValue) => { ELBELIA.Debug.HMDebug.Verify(bindable is SimpleButton); ELBELIA.Debug.HMDebug.Verify(newValue is float); ((SimpleButton)bindable).StrokeThickness = (float)newValue; });
        public float BorderWidth { get { ELBELIA.Debug.HMDebug.Verify(GetValue(BorderWidthProperty) is float); return (float)GetValue(BorderWidthProperty); } set => SetValue(BorderWidthProperty, value); }

        /// <summary>
        /// Rebuilds both box brushes as horizontal gradients from (0,0) to (1,0). The top box runs
        /// new StartColor to current EndColor and the bottom box runs the reverse, so setting one
        /// color keeps the other end intact.
        /// </summary>
        public static readonly BindableProperty StartColorProperty = IElement.CreateProperty(nameof(StartColor), typeof(Color), typeof(SimpleButton), Colors.White, (bindable, oldValue, newValue) => { ELBELIA.Debug.HMDebug.Verify(bindable is SimpleButton); ELBELIA.Debug.HMDebug.Verify(newValue is Color); SimpleButton button = (SimpleButton)bindable; button.m_BoxTop.Background = new LinearGradientBrush() { StartPoint = new Microsoft.Maui.Graphics.Point(0d, 0d), EndPoint = new Microsoft.Maui.Graphics.Point(1d, 0d), GradientStops = { new GradientStop((Color)newValue, 0f), new GradientStop(button.EndColor, 1f), }, }; button.m_BoxBottom.Background = new LinearGradientBrush() { StartPoint = new Microsoft.Maui.Graphics.Point(0d, 0d), EndPoint = new Microsoft.Maui.Graphics.Point(1d, 0d), GradientStops = { new GradientStop(button.EndColor, 0f), new GradientStop((Color)newValue, 1f), }, }; });
        public Color StartColor { get { ELBELIA.Debug.HMDebug.Verify(GetValue(StartColorProperty) is Color); return (Color)GetValue(StartColorProperty); } set => SetValue(StartColorProperty, value); }

        /// <summary>
        /// Besides rebuilding both gradients against the current StartColor, EndColor also paints
        /// m_BackGrid. The UseNormalAnimation handlers set StartColor and then EndColor to the same
        /// value, which leaves both boxes and the back grid one solid color.
        /// </summary>
        public static readonly BindableProperty EndColorProperty = IElement.CreateProperty(nameof(EndColor), typeof(Color), typeof(SimpleButton), Colors.White, (bindable, oldValue, newValue) => { ELBELIA.Debug.HMDebug.Verify(bindable is SimpleButton); ELBELIA.Debug.HMDebug.Verify(newValue is Color); SimpleButton button = (SimpleButton)bindable; button.m_BackGrid.Background = (Color)newValue; button.m_BoxTop.Background = new LinearGradientBrush() { StartPoint = new Microsoft.Maui.Graphics.Point(0d, 0d), EndPoint = new Microsoft.Maui.Graphics.Point(1d, 0d), GradientStops = { new GradientStop(button.StartColor, 0f), new GradientStop((Color)newValue, 1f), }, }; button.m_BoxBottom.Background = new LinearGradientBrush() { StartPoint = new Microsoft.Maui.Graphics.Point(0d, 0d), EndPoint = new Microsoft.Maui.Graphics.Point(1d, 0d), GradientStops = { new GradientStop((Color)newValue, 0f), new GradientStop(button.StartColor, 1f), }, }; });
        public Color EndColor { get { ELBELIA.Debug.HMDebug.Verify(GetValue(EndColorProperty) is Color); return (Color)GetValue(EndColorProperty); } set => SetValue(EndColorProperty, value); }

        /// <summary>
        /// The Normal, Hover and Press back colors have no callbacks. They matter only in
        /// UseNormalAnimation mode, where the handlers copy them into StartColor and EndColor.
        /// </summary>
        public static readonly BindableProperty NormalBackColorProperty = IElement.CreateProperty(nameof(NormalBackColor), typeof(Color), typeof(SimpleButton), Colors.Transparent);
        public Color NormalBackColor
        {
            get => (Color)GetValue(NormalBackColorProperty);
            set => SetValue(NormalBackColorProperty, value);
        }

        public static readonly BindableProperty HoverBackColorProperty = IElement.CreateProperty(nameof(HoverBackColor), typeof(Color), typeof(SimpleButton), Colors.Transparent);
        public Color HoverBackColor
        {
            get => (Color)GetValue(HoverBackColorProperty);
            set => SetValue(HoverBackColorProperty, value);
        }

        public static readonly BindableProperty PressBackColorProperty = IElement.CreateProperty(nameof(PressBackColor), typeof(Color), typeof(SimpleButton), Colors.Transparent);
        public Color PressBackColor
        {
            get => (Color)GetValue(PressBackColorProperty);
            set => SetValue(PressBackColorProperty, value);
        }

        /// <summary>
        /// Copies the text into m_Label and then rebuilds the layout. The rebuild is what
        /// recomputes the auto width for the new text.
        /// </summary>
        public static readonly BindableProperty TextProperty = IElement.CreateProperty(nameof(Text), typeof(string), typeof(SimpleButton), string.Empty, (bindable, oldValue, newValue) => { ELBELIA.Debug.HMDebug.Verify(bindable is SimpleButton); ELBELIA.Debug.HMDebug.Verify(newValue is string); SimpleButton button = (SimpleButton)bindable; button.m_Label.Text = newValue.ToString(); button.TypeRefresh(); });
        public string Text { get { ELBELIA.Debug.HMDebug.Verify(GetValue(TextProperty) is string); return (string)GetValue(TextProperty); } set => SetValue(TextProperty, value); }

        /// <summary>
        /// Rebuilds m_Grid for the current Type and then recomputes the auto width. It returns at
        /// once while IsRequestState is true so the activity indicator stays;
        /// ChangeRequestStateDisplay calls it again when request state ends.
        /// </summary>
        private void TypeRefresh()
        {
            if (IsRequestState)
            {
                return;
            }
            // The same child instances are re-added on every refresh, so the grid must be emptied
            // first or a view would be added a second time.
            m_Grid.Clear();
            switch (Type)
            {
                // TEXT shows only the label, placed directly in m_Grid.
                case SimpleButtonType.TEXT:
                    {
                        m_Grid.Add(m_Label);
                    }
                    break;
                case SimpleButtonType.IMAGE:
                    {
                        // IMAGE shows only m_Image. The label keeps its text but is not in the
                        // tree.
                        m_Image.Source = Source;
                        m_Grid.Add(m_Image);
                    }
                    break;
                case SimpleButtonType.TEXT_WITH_IMAGE:
                    {
                        m_Image.Source = Source;
                        // Clearing first matters because the label and image may still sit in
                        // other columns from a previous Type.
                        m_GridImageText.Children.Clear();
                        // The spacer column is rebuilt on each refresh because Spacing is baked
                        // into it. For example, Spacing 8 gives Auto, 8, Auto, and the empty
                        // middle column becomes an 8-unit gap between the image and the label.
                        m_GridImageText.ColumnDefinitions = new() { new ColumnDefinition(GridLength.Auto), new ColumnDefinition(Spacing), new ColumnDefinition(GridLength.Auto) };
                        // TEXT_WITH_IMAGE puts the label on the left and the image on the right;
                        // IMAGE_WITH_TEXT in the next case swaps them.
                        m_GridImageText.Add(m_Label, 0, 0);
                        m_GridImageText.Add(m_Image, 2, 0);
                        m_Grid.Add(m_GridImageText);
                        break;
                    }
                case SimpleButtonType.IMAGE_WITH_TEXT:
                    {
                        m_Image.Source = Source;
                        m_GridImageText.Children.Clear();
                        m_GridImageText.ColumnDefinitions = new() { new ColumnDefinition(GridLength.Auto), new ColumnDefinition(Spacing), new ColumnDefinition(GridLength.Auto) };
                        m_GridImageText.Add(m_Image, 0, 0);
                        m_GridImageText.Add(m_Label, 2, 0);
                        m_Grid.Add(m_GridImageText);
                        break;
                    }
                case SimpleButtonType.LOTTIE_WITH_TEXT:
                    {
                        // LOTTIE_WITH_TEXT uses m_LottieView in place of m_Image and receives the
                        // same Source string.
                        m_LottieView.Source = Source;
                        // With an empty Source the view is hidden, so the row shows only the
                        // spacer column and the label.
                        m_LottieView.IsVisible = Source != string.Empty;
                        m_GridImageText.Children.Clear();
                        m_GridImageText.ColumnDefinitions = new() { new ColumnDefinition(GridLength.Auto), new ColumnDefinition(Spacing), new ColumnDefinition(GridLength.Auto) };
                        m_GridImageText.Add(m_LottieView, 0, 0);
                        m_GridImageText.Add(m_Label, 2, 0);
                        m_Grid.Add(m_GridImageText);
                        break;
                    }
                case SimpleButtonType.DYNAMIC_IMAGE_WITH_TEXT:
                    {
                        m_Image.Source = Source;
                        m_GridImageText.Children.Clear();
                        // A Star third column lets the label take all remaining width. The 10-unit
                        // horizontal margin is assigned only in this case, and the other cases do
                        // not reset it.
                        m_GridImageText.ColumnDefinitions = new() { new ColumnDefinition(GridLength.Auto), new ColumnDefinition(Spacing), new ColumnDefinition(GridLength.Star) };
                        m_GridImageText.Margin = new Thickness(10d, 0d);
                        m_GridImageText.Add(m_Image, 0, 0);
                        m_GridImageText.Add(m_Label, 2, 0);
                        m_Grid.Add(m_GridImageText);
                        break;
                    }
                // An unrecognised Type is flagged through HMDebug.Verify and leaves m_Grid empty.
                default:
                    {
                        ELBELIA.Debug.HMDebug.Verify(false);
                        break;
                    }
            }

            RefreshAutoSize();
        }
        /// <summary>
        /// Changing Type rebuilds the content grid and, through it, the auto width.
        /// </summary>
        public static readonly BindableProperty TypeProperty = IElement.CreateProperty(nameof(Type), typeof(SimpleButtonType), typeof(SimpleButton), SimpleButtonType.TEXT, (bindable, oldValue, newValue) => { ELBELIA.Debug.HMDebug.Verify(bindable is SimpleButton); ((SimpleButton)bindable).TypeRefresh(); });
        public SimpleButtonType Type { get { ELBELIA.Debug.HMDebug.Verify(GetValue(TypeProperty) is SimpleButtonType); return (SimpleButtonType)GetValue(TypeProperty); } set => SetValue(TypeProperty, value); }

        /// <summary>
        /// Updates the label first and then recomputes the width, because RefreshAutoSize measures
        /// with m_Label.FontSize rather than with this property.
        /// </summary>
        public static readonly BindableProperty FontSizeProperty = IElement.CreateProperty(nameof(FontSize), typeof(float), typeof(SimpleButton), 0f, (bindable, oldValue, newValue) => { ELBELIA.Debug.HMDebug.Verify(bindable is SimpleButton); ELBELIA.Debug.HMDebug.Verify(newValue is float); SimpleButton button = (SimpleButton)bindable; button.m_Label.FontSize = (float)newValue; button.RefreshAutoSize(); });
        public float FontSize { get { ELBELIA.Debug.HMDebug.Verify(GetValue(FontSizeProperty) is float); return (float)GetValue(FontSizeProperty); } set => SetValue(FontSizeProperty, value); }

        /// <summary>
        /// FontColor is the label's live color. The pointer handlers overwrite it with the Normal,
        /// Hover or Press font colors when UseNormalAnimation is in effect.
        /// </summary>
        public static readonly BindableProperty FontColorProperty = IElement.CreateProperty(nameof(FontColor), typeof(Color), typeof(SimpleButton), Colors.Black, (bindable, oldValue, newValue) => { ELBELIA.Debug.HMDebug.Verify(bindable is SimpleButton); ELBELIA.Debug.HMDebug.Verify(newValue is Color); ((SimpleButton)bindable).m_Label.TextColor = (Color)newValue; });
        public Color FontColor { get { ELBELIA.Debug.HMDebug.Verify(GetValue(FontColorProperty) is Color); return (Color)GetValue(FontColorProperty); } set => SetValue(FontColorProperty, value); }

        public static readonly BindableProperty NormalFontColorProperty = IElement.CreateProperty(nameof(NormalFontColor), typeof(Color), typeof(SimpleButton), Colors.Black);
        public Color NormalFontColor { get { ELBELIA.Debug.HMDebug.Verify(GetValue(NormalFontColorProperty) is Color); return (Color)GetValue(NormalFontColorProperty); } set => SetValue(NormalFontColorProperty, value); }

        public static readonly BindableProperty HoverFontColorProperty = IElement.CreateProperty(nameof(HoverFontColor), typeof(Color), typeof(SimpleButton), Colors.Black);
        public Color HoverFontColor { get { ELBELIA.Debug.HMDebug.Verify(GetValue(HoverFontColorProperty) is Color); return (Color)GetValue(HoverFontColorProperty); } set => SetValue(HoverFontColorProperty, value); }

        public static readonly BindableProperty PressFontColorProperty = IElement.CreateProperty(nameof(PressFontColor), typeof(Color), typeof(SimpleButton), Colors.Black);
        public Color PressFontColor { get { ELBELIA.Debug.HMDebug.Verify(GetValue(PressFontColorProperty) is Color); return (Color)GetValue(PressFontColorProperty); } set => SetValue(PressFontColorProperty, value); }

        public static readonly BindableProperty FontAttributesProperty = IElement.CreateProperty(nameof(FontAttributes), typeof(FontAttributes), typeof(SimpleButton), FontAttributes.None, (bindable, oldValue, newValue) => { ELBELIA.Debug.HMDebug.Verify(bindable is SimpleButton); ELBELIA.Debug.HMDebug.Verify(newValue is FontAttributes); ((SimpleButton)bindable).m_Label.FontAttributes = (FontAttributes)newValue; });
        public FontAttributes FontAttributes { get { ELBELIA.Debug.HMDebug.Verify(GetValue(FontAttributesProperty) is FontAttributes); return (FontAttributes)GetValue(FontAttributesProperty); } set => SetValue(FontAttributesProperty, value); }

        public static readonly BindableProperty HorizontalTextAlignmentProperty = IElement.CreateProperty(nameof(HorizontalTextAlignment), typeof(TextAlignment), typeof(SimpleButton), TextAlignment.Center, (bindable, oldValue, newValue) => { ELBELIA.Debug.HMDebug.Verify(bindable is SimpleButton); ELBELIA.Debug.HMDebug.Verify(newValue is TextAlignment); ((SimpleButton)bindable).m_Label.HorizontalTextAlignment = (TextAlignment)newValue; });
        public TextAlignment HorizontalTextAlignment { get { ELBELIA.Debug.HMDebug.Verify(GetValue(HorizontalTextAlignmentProperty) is TextAlignment); return (TextAlignment)GetValue(HorizontalTextAlignmentProperty); } set => SetValue(HorizontalTextAlignmentProperty, value); }

        public static readonly BindableProperty VerticalTextAlignmentProperty = IElement.CreateProperty(nameof(VerticalTextAlignment), typeof(TextAlignment), typeof(SimpleButton), TextAlignment.Center, (bindable, oldValue, newValue) => { ELBELIA.Debug.HMDebug.Verify(bindable is SimpleButton); ELBELIA.Debug.HMDebug.Verify(newValue is TextAlignment); ((SimpleButton)bindable).m_Label.VerticalTextAlignment = (TextAlignment)newValue; });
        public TextAlignment VerticalTextAlignment { get { ELBELIA.Debug.HMDebug.Verify(GetValue(VerticalTextAlignmentProperty) is TextAlignment); return (TextAlignment)GetValue(VerticalTextAlignmentProperty); } set => SetValue(VerticalTextAlignmentProperty, value); }

        /// <summary>
        /// Sizes both m_Image and m_LottieView so either layout uses it. RefreshAutoSize also adds
        /// it to the computed width.
        /// </summary>
        public static readonly BindableProperty ImageWidthProperty = IElement.CreateProperty(nameof(ImageWidth), typeof(float), typeof(SimpleButton), 0f, (bindable, oldValue, newValue) => { ELBELIA.Debug.HMDebug.Verify(bindable is SimpleButton); ELBELIA.Debug.HMDebug.Verify(newValue is float); SimpleButton button = (SimpleButton)bindable; button.m_Image.WidthRequest = (float)newValue; button.m_LottieView.WidthRequest = (float)newValue; });
        public float ImageWidth { get { ELBELIA.Debug.HMDebug.Verify(GetValue(ImageWidthProperty) is float); return (float)GetValue(ImageWidthProperty); } set => SetValue(ImageWidthProperty, value); }

        public static readonly BindableProperty ImageHeightProperty = IElement.CreateProperty(nameof(ImageHeight), typeof(float), typeof(SimpleButton), 0f, (bindable, oldValue, newValue) => { ELBELIA.Debug.HMDebug.Verify(bindable is SimpleButton); ELBELIA.Debug.HMDebug.Verify(newValue is float); SimpleButton button = (SimpleButton)bindable; button.m_Image.HeightRequest = (float)newValue; button.m_LottieView.HeightRequest = (float)newValue; });
        public float ImageHeight { get { ELBELIA.Debug.HMDebug.Verify(GetValue(ImageHeightProperty) is float); return (float)GetValue(ImageHeightProperty); } set => SetValue(ImageHeightProperty, value); }

        public static readonly BindableProperty ImageAspectProperty = IElement.CreateProperty(nameof(ImageAspect), typeof(Aspect), typeof(SimpleButton), Aspect.Center, (bindable, oldValue, newValue) => { ELBELIA.Debug.HMDebug.Verify(bindable is SimpleButton); ELBELIA.Debug.HMDebug.Verify(newValue is Aspect); ((SimpleButton)bindable).m_Image.Aspect = (Aspect)newValue; });
        public Aspect ImageAspect { get { ELBELIA.Debug.HMDebug.Verify(GetValue(ImageAspectProperty) is Aspect); return (Aspect)GetValue(ImageAspectProperty); } set => SetValue(ImageAspectProperty, value); }

        /// <summary>
        /// Triggers a full TypeRefresh because the gap only exists in the ColumnDefinitions created
        /// there.
        /// </summary>
        public static readonly BindableProperty SpacingProperty = IElement.CreateProperty(nameof(Spacing), typeof(float), typeof(SimpleButton), 0f, (bindable, oldValue, newValue) => { ELBELIA.Debug.HMDebug.Verify(bindable is SimpleButton); ((SimpleButton)bindable).TypeRefresh(); });
        public float Spacing { get { ELBELIA.Debug.HMDebug.Verify(GetValue(SpacingProperty) is float); return (float)GetValue(SpacingProperty); } set => SetValue(SpacingProperty, value); }

        /// <summary>
        /// Extra width, 30 by default, added to the measured text width before any image width.
        /// </summary>
        public static readonly BindableProperty AutoSIzeSafePaddingProperty = IElement.CreateProperty(nameof(AutoSIzeSafePadding), typeof(float), typeof(SimpleButton), 30f);
        public float AutoSIzeSafePadding { get { ELBELIA.Debug.HMDebug.Verify(GetValue(AutoSIzeSafePaddingProperty) is float); return (float)GetValue(AutoSIzeSafePaddingProperty); } set => SetValue(AutoSIzeSafePaddingProperty, value); }

        /// <summary>
        /// Defaults to true. In every handler the HasAnimation branch is tested first, so the
        /// color-swapping UseNormalAnimation path only runs when this is false.
        /// </summary>
        public static readonly BindableProperty HasAnimationProperty = IElement.CreateProperty(nameof(HasAnimation), typeof(bool), typeof(SimpleButton), true, IElement.NoRefresh);
        public bool HasAnimation { get { ELBELIA.Debug.HMDebug.Verify(GetValue(HasAnimationProperty) is bool); return (bool)GetValue(HasAnimationProperty); } set => SetValue(HasAnimationProperty, value); }

        public static readonly BindableProperty UseNormalAnimationProperty = IElement.CreateProperty(nameof(UseNormalAnimation), typeof(bool), typeof(SimpleButton), false, IElement.NoRefresh);
        public bool UseNormalAnimation
        {
            get => (bool)GetValue(UseNormalAnimationProperty);
            set => SetValue(UseNormalAnimationProperty, value);
        }

        /// <summary>
        /// The choice of target follows Type only at the moment the flag changes; changing Type
        /// afterwards does not move the flag to the other view.
        /// </summary>
        private void OnIsAnimationPlayingChange()
        {
            if (Type == SimpleButtonType.LOTTIE_WITH_TEXT)
            {
                m_LottieView.IsAnimationEnabled = IsAnimationPlaying;
                return;
            }
            m_Image.IsAnimationPlaying = IsAnimationPlaying;
        }
        /// <summary>
        /// Measures Text with a SkiaSharp paint built from the label's font family and size, adds
        /// AutoSIzeSafePadding, and writes WidthRequest for the current Type. For example, text
        /// measuring 62 with padding 30 gives 92; TEXT sets 92, and an image layout with ImageWidth
        /// 24 sets 92 + 24 + 4 = 120.
        /// </summary>
        private void RefreshAutoSize()
        {
            if (!AutoSize)
            {
                return;
            }
            SKPaint paint = new()
            {
                Typeface = SKTypeface.FromFamilyName(m_Label.FontFamily),
                TextSize = (float)m_Label.FontSize,
            };
            float textWidth = paint.MeasureText(Text) + AutoSIzeSafePadding;
            // SKPaint wraps a native object, so it is disposed as soon as the measurement is
            // taken.
            paint.Dispose();
            switch (Type)
            {
                case SimpleButtonType.TEXT:
                    {
                        WidthRequest = textWidth;
                        break;
                    }
                case SimpleButtonType.TEXT_WITH_IMAGE:
                case SimpleButtonType.IMAGE_WITH_TEXT:
                case SimpleButtonType.DYNAMIC_IMAGE_WITH_TEXT:
                    {
                        // Sums the text width, ImageWidth and a fixed 4. The Spacing column is not
                        // part of this sum.
                        WidthRequest = textWidth + ImageWidth + 4;
                        break;
                    }
                case SimpleButtonType.LOTTIE_WITH_TEXT:
                    {
                        WidthRequest = textWidth + ImageWidth + 4;
                        break;
                    }
                // IMAGE does not touch WidthRequest, so any earlier or externally set width stays.
                case SimpleButtonType.IMAGE:
                    {
                        break;
                    }
                default:
                    {
                        ELBELIA.Debug.HMDebug.Verify(false);
                        break;
                    }
            }
        }
        /// <summary>
        /// Passed NoRefresh because the value reaches the indicator through the binding created in
        /// InitGestures, not through a callback.
        /// </summary>
        public static readonly BindableProperty ActivityIndicatorColorProperty = IElement.CreateProperty(nameof(ActivityIndicatorColor), typeof(Color), typeof(SimpleButton), Colors.White, IElement.NoRefresh);
        public Color ActivityIndicatorColor
        {
            get { ELBELIA.Debug.HMDebug.Verify(GetValue(ActivityIndicatorColorProperty) is Color); return (Color)GetValue(ActivityIndicatorColorProperty); }
            set => SetValue(ActivityIndicatorColorProperty, value);
        }

        /// <summary>
        /// Switches the content between the activity indicator and the normal layout. Entering
        /// request state replaces m_Grid with the indicator; leaving it runs TypeRefresh, which
        /// would otherwise have returned early. The animation view repeats indefinitely (-1) during
        /// request state and stops repeating (0) after it.
        /// </summary>
        private void ChangeRequestStateDisplay()
        {
            m_Grid.Children.Clear();
            m_LottieView.RepeatCount = IsRequestState ? -1 : 0;
            if (IsRequestState)
            {
                m_Grid.Children.Clear();
                m_Grid.Add(m_ActivityIndicator);
                return;
            }
            TypeRefresh();
        }

        /// <summary>
        /// While true, TypeRefresh is suppressed and both the press and release handlers ignore
        /// input, so neither Clicked nor Command fires.
        /// </summary>
        public bool IsRequestState
        {
            get { ELBELIA.Debug.HMDebug.Verify(GetValue(IsRequestStateProperty) is bool); return (bool)GetValue(IsRequestStateProperty); }
            set => SetValue(IsRequestStateProperty, value);
        }
        public static readonly BindableProperty IsRequestStateProperty = IElement.CreateProperty(nameof(IsRequestState), typeof(bool), typeof(SimpleButton), false, (bindable, oldValue, newValue) => { ELBELIA.Debug.HMDebug.Verify(bindable is SimpleButton); ELBELIA.Debug.HMDebug.Verify(newValue is bool); ((SimpleButton)bindable).ChangeRequestStateDisplay(); });

        /// <summary>
        /// Has no callback. OnPropertyChanged applies it to the label when a change notification
        /// for this name arrives.
        /// </summary>
        public Style FontStyle
        {
            get { ELBELIA.Debug.HMDebug.Verify(GetValue(FontStyleProperty) is Style); return (Style)GetValue(FontStyleProperty); }
            set => SetValue(FontStyleProperty, value);
        }
        public static readonly BindableProperty FontStyleProperty = IElement.CreateProperty(nameof(FontStyle), typeof(Style), typeof(SimpleButton), null, IElement.NoRefresh);

        public string FontFamily
        {
            get { ELBELIA.Debug.HMDebug.Verify(GetValue(FontFamilyProperty) is string); return (string)GetValue(FontFamilyProperty); }
            set => SetValue(FontFamilyProperty, value);
        }
        /// <summary>
        /// Sets the label's family and recomputes the width, since the SkiaSharp typeface is looked
        /// up by this family name.
        /// </summary>
        public static readonly BindableProperty FontFamilyProperty = IElement.CreateProperty(nameof(FontFamily), typeof(string), typeof(SimpleButton), null, (bindable, oldValue, newValue) => { ELBELIA.Debug.HMDebug.Verify(bindable is SimpleButton); SimpleButton button = (SimpleButton)bindable; button.m_Label.FontFamily = (string)newValue; button.RefreshAutoSize(); });

        public int MaxLines
        {
            get { ELBELIA.Debug.HMDebug.Verify(GetValue(MaxLinesProperty) is int); return (int)GetValue(MaxLinesProperty); }
            set => SetValue(MaxLinesProperty, value);
        }
        /// <summary>
        /// Default -1 is passed straight to the label's MaxLines.
        /// </summary>
        public static readonly BindableProperty MaxLinesProperty = IElement.CreateProperty(nameof(MaxLines), typeof(int), typeof(SimpleButton), -1, (bindable, oldValue, newValue) => { ELBELIA.Debug.HMDebug.Verify(bindable is SimpleButton); ELBELIA.Debug.HMDebug.Verify(newValue is int); ((SimpleButton)bindable).m_Label.MaxLines = (int)newValue; });

        public LineBreakMode LineBreakMode
        {
            get { ELBELIA.Debug.HMDebug.Verify(GetValue(LineBreakModeProperty) is LineBreakMode); return (LineBreakMode)GetValue(LineBreakModeProperty); }
            set => SetValue(LineBreakModeProperty, value);
        }
        public static readonly BindableProperty LineBreakModeProperty = IElement.CreateProperty(nameof(LineBreakMode), typeof(LineBreakMode), typeof(SimpleButton), LineBreakMode.WordWrap, (bindable, oldValue, newValue) => { ELBELIA.Debug.HMDebug.Verify(bindable is SimpleButton); ELBELIA.Debug.HMDebug.Verify(newValue is LineBreakMode); ((SimpleButton)bindable).m_Label.LineBreakMode = (LineBreakMode)newValue; });

        /// <summary>
        /// Has no callback. OnPropertyChanged copies it into the hidden Style property so the style
        /// applies to the Border itself.
        /// </summary>
        public Style ButtonStyle
        {
            get { ELBELIA.Debug.HMDebug.Verify(GetValue(ButtonStyleProperty) is Style); return (Style)GetValue(ButtonStyleProperty); }
            set => SetValue(ButtonStyleProperty, value);
        }
        public static readonly BindableProperty ButtonStyleProperty = IElement.CreateProperty(nameof(ButtonStyle), typeof(Style), typeof(SimpleButton), null, IElement.NoRefresh);

        /// <summary>
        /// Hides the inherited Style from the editor so callers use ButtonStyle; it still forwards
        /// to the base property.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public new Style Style
        {
            get => base.Style;
            set => base.Style = value;
        }
    #pragma warning disable CS8622

        /// <summary>
        /// Builds the fixed visual tree. The add order into m_BackGrid sets the stacking: bottom
        /// box, then top box, then content. Gesture wiring is deferred to a non-null binding
        /// context or to Loaded, both of which go through the idempotent InitGestures.
        /// </summary>
        public SimpleButton()
        {
            Content = m_BackGrid;
            m_BackGrid.Add(m_BoxBottom);
            m_BackGrid.Add(m_BoxTop);
            m_BackGrid.Add(m_Grid);
            m_Label.Padding = new Thickness(5d, 0d);
            m_Label.HorizontalTextAlignment = TextAlignment.Center;
            m_Label.VerticalTextAlignment = TextAlignment.Center;
            m_GridImageText.HorizontalOptions = LayoutOptions.Center;
            // These initial columns, Star, 0 and Star, are replaced by the first composite-type
            // refresh.
            m_GridImageText.ColumnDefinitions = new() { new ColumnDefinition(), new ColumnDefinition(0d), new ColumnDefinition() };
            m_Grid.ColumnSpacing = 4d;
            // Centered with expansion so the image sits in the middle of whatever cell it lands
            // in.
            m_Image.HorizontalOptions = new LayoutOptions(LayoutAlignment.Center, true);
            m_Image.VerticalOptions = new LayoutOptions(LayoutAlignment.Center, true);
            m_LottieView.HorizontalOptions = new LayoutOptions(LayoutAlignment.Center, true);
            m_LottieView.VerticalOptions = new LayoutOptions(LayoutAlignment.Center, true);
            // The indicator is left running permanently. It only appears while request state has
            // added it to m_Grid.
            m_ActivityIndicator.IsRunning = true;
            m_ActivityIndicator.WidthRequest = 17d;
            m_ActivityIndicator.HeightRequest = 17d;
            // A null context tears down what InitGestures attached and resets m_bInit, so a later
            // non-null context or Loaded can attach it again. A non-null context attaches it
            // unless it is already there.
            this.BindingContextChanged += (s, e) =>
            {
                if (this.BindingContext == null)
                {
                    if (m_bInit)
                    {
                        // Clears every recognizer on the control, not only the two InitGestures
                        // added.
                        this.GestureRecognizers.Clear();
                        m_Label.PropertyChanged -= OnLabelPropertyChanged;
                        m_ActivityIndicator.RemoveBinding(ActivityIndicator.ColorProperty);
                        m_LottieView.RepeatCount = 0;
                        m_bInit = false;
                    }
                    return;
                }
                InitGestures();
            };

            this.Loaded += OnLoaded;
        }
        /// <summary>
        /// Attaches, once per m_bInit cycle, the indicator color binding, a pointer recognizer for
        /// enter, exit and press, a tap recognizer whose Tapped acts as release and click, and the
        /// label font-family watcher.
        /// </summary>
        private void InitGestures()
        {
                if (m_bInit)
                {
                    return;
                }
                m_ActivityIndicator.SetBinding(ActivityIndicator.ColorProperty, new Binding(nameof(ActivityIndicatorColor), source: this));
                PointerGestureRecognizer pointGestureRecognizer = new();
                pointGestureRecognizer.PointerEntered += OnPointerEntered;
                pointGestureRecognizer.PointerExited += OnPointerExited;
                pointGestureRecognizer.PointerPressed += OnPointerPressed;
                this.GestureRecognizers.Add(pointGestureRecognizer);
                TapGestureRecognizer tapGestureRecognizer = new();
                tapGestureRecognizer.Tapped += OnPointerReleased;
                this.GestureRecognizers.Add(tapGestureRecognizer);
                m_Label.PropertyChanged += OnLabelPropertyChanged;
                    m_bInit = true;
        }
    #pragma warning restore CS8622
        /// <summary>
        /// Covers the case where Loaded happens without a binding context and resets hover. In
        /// UseNormalAnimation mode it paints the normal colors, which fade mode does not need
        /// because the boxes start opaque.
        /// </summary>
        private void OnLoaded(object? pObject, EventArgs e)
        {
            InitGestures();
            m_bHovered = false;
            if (HasAnimation)
            {
                return;
            }
            if (UseNormalAnimation)
            {
                StartColor = NormalBackColor;
                EndColor = NormalBackColor;
                Stroke = BorderColor;
            }
        }
        /// <summary>
        /// The label's family can change through FontStyle as well as through FontFamily, so any
        /// change is caught here and the width is recomputed.
        /// </summary>
        private void OnLabelPropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(Label.FontFamily))
            {
                RefreshAutoSize();
            }
        }
        /// <summary>
        /// Runs on Tapped. Fade mode brings the bottom box back, since the press handler faded it
        /// out; normal mode returns to hover colors because the pointer is still over the control.
        /// Clicked is raised first, then Command executes if CanExecute allows it.
        /// </summary>
        private void OnPointerReleased(object? pSender, EventArgs? e)
        {
            if (!IsEnabled)
            {
                return;
            }
            if (IsRequestState)
            {
                return;
            }
            if (HasAnimation)
            {
                // Only the bottom box fades in here. The top box stays hidden until the pointer
                // exits.
                m_BoxBottom.FadeTo(1d, ANIMATION_DURATION);
            }
            else if (UseNormalAnimation)
            {
                StartColor = HoverBackColor;
                EndColor = HoverBackColor;
                Stroke = BorderColor;
                FontColor = HoverFontColor;
            }
            Clicked?.Invoke(pSender, e);
            if (Command != null && Command.CanExecute(CommandParameter))
            {
                Command.Execute(CommandParameter);
            }
        }
        /// <summary>
        /// Fade mode hides the bottom box; with the top box already hidden by hover, this exposes
        /// m_BackGrid's plain EndColor. Normal mode applies the press colors. Pressed is raised in
        /// both modes.
        /// </summary>
        private void OnPointerPressed(object? pSender, EventArgs? e)
        {
            if (!IsEnabled)
            {
                return;
            }
            if (IsRequestState)
            {
                return;
            }
            if (HasAnimation)
            {
                m_BoxBottom.FadeTo(0d, ANIMATION_DURATION);
            }
            else if (UseNormalAnimation)
            {
                StartColor = PressBackColor;
                EndColor = PressBackColor;
                Stroke = PressBorderColor;
                FontColor = PressFontColor;
            }
            Pressed?.Invoke(pSender, e);
        }
        /// <summary>
        /// Clears the hover flag before the IsEnabled check, so a disabled control that loses the
        /// pointer will not replay the enter animation when re-enabled.
        /// </summary>
        private void OnPointerExited(object? pSender, EventArgs? e)
        {
            m_bHovered = false;
            if (!IsEnabled)
            {
                return;
            }
            ExecuteExitAnimation(pSender, e);
        }
        /// <summary>
        /// Sets the hover flag even while disabled, so OnPropertyChanged can run the enter
        /// animation once the control becomes enabled again.
        /// </summary>
        private void OnPointerEntered(object? pSender, EventArgs? e)
        {
            m_bHovered = true;
            if (!IsEnabled)
            {
                return;
            }
            ExecuteEnterAnimation(pSender, e);
        }
        /// <summary>
        /// Does nothing until the control is loaded. Fade mode hides the top box to reveal the
        /// mirrored gradient beneath it; normal mode applies the hover colors. Entered is raised
        /// either way.
        /// </summary>
        private void ExecuteEnterAnimation(object? pSender, EventArgs? e)
        {
            if (!IsLoaded)
            {
                return;
            }
            if (HasAnimation)
            {
                m_BoxTop.FadeTo(0d, ANIMATION_DURATION);
            }
            else if (UseNormalAnimation)
            {
                StartColor = HoverBackColor;
                EndColor = HoverBackColor;
                Stroke = HoverBorderColor;
                FontColor = HoverFontColor;
            }
            Entered?.Invoke(pSender, e);
        }
        /// <summary>
        /// Restores the resting look: both boxes fade back to opaque, or normal mode reapplies the
        /// normal colors. Exited is raised either way, and, like the enter path, this is skipped
        /// before the control has loaded.
        /// </summary>
        private void ExecuteExitAnimation(object? pSender, EventArgs? e)
        {
            if (!IsLoaded)
            {
                return;
            }
            if (HasAnimation)
            {
                m_BoxTop.FadeTo(1d, ANIMATION_DURATION);
                m_BoxBottom.FadeTo(1d, ANIMATION_DURATION);
            }
            else if (UseNormalAnimation)
            {
                StartColor = NormalBackColor;
                EndColor = NormalBackColor;
                Stroke = BorderColor;
                FontColor = NormalFontColor;
            }
            Exited?.Invoke(pSender, e);
        }
        /// <summary>
        /// Reacts to inherited and custom property names that have no callback of their own, after
        /// the base handling has run.
        /// </summary>
        protected override void OnPropertyChanged(string propertyName)
        {
            base.OnPropertyChanged(propertyName);
            if (propertyName == nameof(IsEnabled))
            {
                // Disabled dims the whole control to 0.5 and the label to 0.95. Disabling also
                // runs the exit animation so it does not stay in hover or press colors;
                // re-enabling under the pointer replays the enter animation.
                Opacity = IsEnabled ? 1f : 0.5f;
                m_Label.Opacity = IsEnabled ? 1f : 0.95f;
                if (!IsEnabled)
                {
                    ExecuteExitAnimation(this, new PointerEventArgs());
                }
                else if (m_bHovered)
                {
                    ExecuteEnterAnimation(this, new PointerEventArgs());
                }
            }
            else if (propertyName == nameof(IsVisible))
            {
                // Hiding a loaded control clears the hover state and runs the exit path, so it
                // reappears in its resting look.
                if (!IsVisible && IsLoaded)
                {
                    m_bHovered = false;
                    ExecuteExitAnimation(this, new PointerEventArgs());
                }
            }
            else if (propertyName == nameof(FontStyle))
            {
                // After the style is applied, the label padding gets a top value of 5 instead of
                // 0, but only when the label's family equals the name tested here.
                m_Label.Style = FontStyle;
                if (m_Label.FontFamily == "Bahnschrift")
                {
                    m_Label.Padding = new Thickness(5d, 5d, 5d, 0d);
                }
            }
            else if (propertyName == nameof(ButtonStyle))
            {
                // Routes ButtonStyle through the hidden Style property so the style targets the
                // Border itself.
                Style = ButtonStyle;
            }
        }
    }
}
