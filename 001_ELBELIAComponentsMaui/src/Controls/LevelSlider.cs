using System.Collections;
using System.ComponentModel;

using ELBELIA.Debug;
using ELBELIA.Components.Maui.Extensions;
using ELBELIA.Components.Maui.Models;

using Microsoft.Maui.Graphics;
using Font = Microsoft.Maui.Graphics.Font;

namespace ELBELIA.Components.Maui.Controls;

/// <summary>
/// ステップインジケーターコントロールクラス
/// </summary>
public class LevelSlider : GraphicsView,
                           IDrawable,
                           Interfaces.IBackElement,
                           Interfaces.IElement
{
    #region Event

    public event EventHandler<string>? SelectionModelChanged;

    #endregion

    #region Constructor

    public LevelSlider()
    {
        VerticalOptions = new LayoutOptions( LayoutAlignment.Fill, true );
        HorizontalOptions = new LayoutOptions( LayoutAlignment.Fill, true );

        SetDefaultVaue();

        Loaded += OnLoaded;
        Unloaded += OnUnloaded;
    }

    #endregion

    #region method

    private void SetDefaultVaue()
    {
        HeightRequest = 16;

        InternalPadding = 0f;

        BackColor = Colors.Transparent;

        FontColor = Color.FromRgba( "#67658C" );
        FontAttribute = FontAttributes.Bold;

        InternalPadding = 5f;
        DisplayCaption = true;

        m_Font = new Font( FontFamily, 300, FontStyleType.Normal );
        m_FontBold = new Font( FontFamily, 700, FontStyleType.Normal );
    }

    #endregion

    private void OnLoaded( object? pSender, EventArgs e )
    {
        Drawable = this;
        m_PointerGesture.PointerMoved += OnPointerMoved;
        m_PointerGesture.PointerPressed += OnPointerPressed;
        m_PointerGesture.PointerReleased += OnPointerReleased;
        GestureRecognizers.Add( m_PointerGesture );

        foreach( INotifyPropertyChanged model in ItemsSource ?? Array.Empty<object>() )
        {
            model.PropertyChanged -= ItemModelPropertyChanged;
            model.PropertyChanged += ItemModelPropertyChanged;
        }
    }

    private void OnUnloaded( object? pSender, EventArgs e )
    {
        Drawable = null;
        m_PointerGesture.PointerMoved -= OnPointerMoved;
        m_PointerGesture.PointerPressed -= OnPointerPressed;
        m_PointerGesture.PointerReleased -= OnPointerReleased;
        GestureRecognizers.Remove( m_PointerGesture );

        foreach( INotifyPropertyChanged model in ItemsSource ?? Array.Empty<object>() )
        {
            model.PropertyChanged -= ItemModelPropertyChanged;
        }
    }

    #region Draw

    public void Draw( ICanvas canvas, RectF dirtyRect )
    {
        RefreshStateValue( canvas );

        DrawBackground( canvas, dirtyRect );
        DrawBar( canvas, dirtyRect );
        DrawThumb( canvas, dirtyRect );
    }

    private void RefreshStateValue( ICanvas canvas )
    {
        if( m_Models.Count > 0 )
        {
            var strs = new List<string>();
            foreach( var model in m_Models )
            {
                strs.Add( model.Value.Name );
            }

            if( DisplayCaption is true )
            {
                m_TextSize = GetTextMaxSize( canvas, strs.ToArray() );
            }
            else
            {
                m_TextSize = new SizeF( 0.0f );
            }
        }
    }

    private void DrawBackground( ICanvas canvas, in RectF dirtyRect ) => canvas.DrawBackground( this, dirtyRect );

    private void DrawBar( ICanvas canvas, in RectF dirtyRect )
    {
        m_Cap = SelectedThumbSize / 2;
        m_BarLengthWidth = dirtyRect.Width - InternalPadding * 2 - m_Cap * 2;

        var xpos = InternalPadding + m_Cap;
        var ypos = ( dirtyRect.Height - m_Cap * 2 - m_TextSize.Height - 4 - InternalPadding * 2 ) / 2 + InternalPadding + m_Cap;

        canvas.FillColor = BarColor;
        canvas.FillRoundedRectangle( xpos,
                                     ypos,
                                     m_BarLengthWidth,
                                     BarHeight,
                                     BarCornerRadius );
    }

    private void DrawThumb( ICanvas canvas, in RectF dirtyRect )
    {
        var models = m_Models.ToList();
        var count = models.Count();

        HMDebug.Verify( count > 1 );

        var interval = m_BarLengthWidth / ( count - 1 );

        float x, y, r;
        for( var i = 0; i < count; i++ )
        {
            x = i * interval + InternalPadding + m_Cap;
            y = ( dirtyRect.Height - m_Cap * 2 - m_TextSize.Height - 4 - InternalPadding * 2 ) / 2 + InternalPadding + m_Cap + BarHeight / 2;

            if( models[i].Value.Value == m_CurrentProvisionalModel )
            {
                r = m_Cap - SelectedThumbStrokeSize / 2;
                canvas.DrawCircle( x,
                                   y,
                                   r,
                                   SelectedThumbStrokeSize,
                                   SelectedThumbStrokeColor,
                                   SelectedThumbColor );

                canvas.FontColor = SelectedFontColor;
            }
            else
            {
                r = ThumbSize / 2;
                canvas.DrawCircle( x,
                                   y,
                                   r,
                                   ThumbStrokeSize,
                                   ThumbStrokeColor,
                                   ThumbColor );

                canvas.FontColor = FontColor;
            }

            if( DisplayCaption is true )
            {
                y += m_Cap + 4;

                canvas.FontSize = FontSize;

                if( IsBoldFirst is true )
                {
                    HMDebug.Verify( BoldSize > 0 );
                    HMDebug.Verify( models[i].Value.Name.Length >= BoldSize );

                    var boldStr = models[i].Value.Name.Substring( 0, BoldSize );
                    var normalStr = models[i].Value.Name.Substring( BoldSize );
                    var boldSize = canvas.GetStringSize( boldStr, m_FontBold, FontSize );
                    var normalSize = canvas.GetStringSize( normalStr, m_Font, FontSize );
                    var height = Math.Max( boldSize.Height, normalSize.Height ) + 6;

                    if( i == 0 )
                    {
                        x = InternalPadding;

                        canvas.Font = m_FontBold;
                        canvas.DrawString( boldStr, x, y, boldSize.Width + 3, height, HorizontalAlignment.Left, VerticalAlignment.Top, TextFlow.OverflowBounds, 0 );

                        canvas.Font = m_Font;
                        canvas.DrawString( normalStr, x + boldSize.Width + 3, y, normalSize.Width + 3, height, HorizontalAlignment.Left, VerticalAlignment.Top, TextFlow.OverflowBounds, 0 );
                    }
                    else if( i == ( count - 1 ) )
                    {
                        x = dirtyRect.Width - InternalPadding - m_TextSize.Width;

                        canvas.Font = m_FontBold;
                        canvas.DrawString( boldStr, x, y, boldSize.Width + 3, height, HorizontalAlignment.Right, VerticalAlignment.Top, TextFlow.OverflowBounds, 0 );

                        canvas.Font = m_Font;
                        canvas.DrawString( normalStr, x + boldSize.Width + 3, y, normalSize.Width + 3, height, HorizontalAlignment.Right, VerticalAlignment.Top, TextFlow.OverflowBounds, 0 );
                    }
                    else
                    {
                        x -= m_TextSize.Width / 2;

                        canvas.Font = m_FontBold;
                        canvas.DrawString( boldStr, x, y, boldSize.Width + 3, height, HorizontalAlignment.Center, VerticalAlignment.Top, TextFlow.OverflowBounds, 0 );

                        canvas.Font = m_Font;
                        canvas.DrawString( normalStr, x + boldSize.Width + 3, y, normalSize.Width + 3, height, HorizontalAlignment.Center, VerticalAlignment.Top, TextFlow.OverflowBounds, 0 );
                    }
                }
                else
                {
                    canvas.Font = m_Font;

                    if( i == 0 )
                    {
                        x = InternalPadding;
                        canvas.DrawString( models[i].Value.Name, x, y, m_TextSize.Width, m_TextSize.Height, HorizontalAlignment.Left, VerticalAlignment.Top, TextFlow.OverflowBounds, 0 );
                    }
                    else if( i == ( count - 1 ) )
                    {
                        x = dirtyRect.Width - InternalPadding - m_TextSize.Width;
                        canvas.DrawString( models[i].Value.Name, x, y, m_TextSize.Width, m_TextSize.Height, HorizontalAlignment.Right, VerticalAlignment.Top, TextFlow.OverflowBounds, 0 );
                    }
                    else
                    {
                        x -= m_TextSize.Width / 2;
                        canvas.DrawString( models[i].Value.Name, x, y, m_TextSize.Width, m_TextSize.Height, HorizontalAlignment.Center, VerticalAlignment.Top, TextFlow.OverflowBounds, 0 );
                    }
                }
            }
        }
    }

    #endregion

    #region Override Method

    protected override void OnPropertyChanged( string? propertyName = null )
    {
        base.OnPropertyChanged( propertyName );

        if( propertyName == nameof( IsEnabled ) )
        {
            Opacity = IsEnabled ? 1.0d : 0.5d;
        }
    }

    #endregion

    #region Action

    /// <summary>
    /// プロパティが変更されたことを通知します。
    /// </summary>
    public void OnPropertyChanged() => Invalidate();

    /// <summary>
    /// Modelプロパティが変更されたことを通知します。
    /// </summary>
    private void ItemModelPropertyChanged( object? pSender, EventArgs eventArgs ) => OnPropertyChanged();

    #endregion

    #region Event

    private void OnPointerReleased( object? sender, PointerEventArgs e )
    {
        if( !m_bPressed )
        {
            return;
        }

#if WINDOWS
        HMDebug.Verify( pCondition: e.PlatformArgs != null );
        ( e.PlatformArgs.Sender as Microsoft.UI.Xaml.UIElement )!.ReleasePointerCapture( e.PlatformArgs.PointerRoutedEventArgs.Pointer );
#endif

        m_bPressed = false;

        var pPoint = e.GetPosition( this );
        HMDebug.Verify( pPoint != null );

        UpdateValue( pPoint.Value );

        // 選択したモデルを PropertyChanged で通知
        SelectionModelChanged?.Invoke( this, m_CurrentProvisionalModel );
        CurrentModel = m_CurrentProvisionalModel;
    }

    private void OnPointerPressed( object? sender, PointerEventArgs e )
    {
        m_bPressed = true;

#if WINDOWS
        HMDebug.Verify( pCondition: e.PlatformArgs != null );
        ( e.PlatformArgs.Sender as Microsoft.UI.Xaml.UIElement )!.CapturePointer( e.PlatformArgs.PointerRoutedEventArgs.Pointer );
#endif

        var pPoint = e.GetPosition( this );
        HMDebug.Verify( pPoint != null );

        UpdateValue( pPoint.Value );
    }

    private void OnPointerMoved( object? sender, PointerEventArgs e )
    {
        if( m_bPressed )
        {
            var pPoint = e.GetPosition( this );
            HMDebug.Verify( pPoint != null );

            UpdateValue( pPoint.Value );
        }
    }

    private void UpdateValue( Point point )
    {
        var models = m_Models.ToList();
        var count = m_Models.Count;
        HMDebug.Verify( count > 1 );

        var interval = m_BarLengthWidth / ( count - 1 );
        var xpos = InternalPadding + m_Cap;

        var nearest = 0;
        var min = Math.Abs( (float)( xpos + interval * nearest - point.X ) );
        for( var i = 1; i < count; i++ )
        {
            var value = Math.Abs( (float)( xpos + interval * i - point.X ) );

            if( value < min )
            {
                min = value;
                nearest = i;
            }
        }

        m_CurrentProvisionalModel = models[nearest].Value.Value;

        Invalidate();
    }
    #endregion

    #region Util

    private void UpdateCurrentName()
    {
        m_CurrentProvisionalModel = CurrentModel!;

        if( !m_Models.Values.Any( d => d != null && d.Value == m_CurrentProvisionalModel ) )
        {
            return;
        }

        var models = m_Models.ToList();
        HMDebug.Verify( pCondition: m_Models.Count > 1 );

        HMDebug.Verify( pCondition: models.Any( d => d.Value.Value == m_CurrentProvisionalModel ) );
        var pModel = models.Find( d => d.Value.Value == m_CurrentProvisionalModel ).Value;

        HMDebug.Verify( pModel != null );
        SetBinding( CurrentNameProperty, new Binding( nameof( LevelSliderModel.Name ),
                                                      BindingMode.Default,
                                                      source: pModel ) );
    }

    private void LoadResources()
    {
        HMDebug.Verify( ItemsSource != null );

        m_Models.Clear();
        foreach( LevelSliderModel model in ItemsSource ?? Array.Empty<LevelSliderModel>() )
        {
            m_Models.Add( model.Value, model );
        }
    }

    private SizeF GetTextMaxSize( ICanvas canvas, string[] strs )
    {
        SizeF Max = new();
        for( var i = 0; i < strs.Length; i++ )
        {
            if( IsBoldFirst is true )
            {
                HMDebug.Verify( pCondition: strs[i].Length > 0 );
            }

            var size = canvas.GetStringSize( strs[i], m_Font, FontSize );
            Max.Width = MathF.Max( Max.Width, size.Width );
            Max.Height = MathF.Max( Max.Height, size.Height );
        }

        Max.Width += 4;
        Max.Height += 4;

        return Max;
    }

    #endregion

    private float m_Cap;
    private float m_BarLengthWidth;

    private bool m_bPressed;
    private SizeF m_TextSize;

    private Font? m_Font;
    private Font? m_FontBold;

    private Dictionary<string, LevelSliderModel?> m_Models = [];
    private string m_CurrentProvisionalModel = string.Empty;

    private readonly PointerGestureRecognizer m_PointerGesture = new();

    #region BindableProperty

    public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create( nameof( ItemsSource ),
                                                                                               typeof( IEnumerable ),
                                                                                               typeof( LevelSlider ),
                                                                                               Array.Empty<LevelSliderModel>(),
                                                                                               BindingMode.OneWay,
                                                                                               propertyChanged: OnItemsSourceChanged );

    public static readonly BindableProperty CurrentModelProperty = Interfaces.IElement.CreateProperty( nameof( CurrentModel ),
                                                                                                       typeof( string ),
                                                                                                       typeof( LevelSlider ),
                                                                                                       string.Empty,
                                                                                                       propertyChanged: ( bindable, oldValue, newValue ) =>
                                                                                                       {
                                                                                                           HMDebug.Verify( pCondition: bindable is LevelSlider );
                                                                                                           HMDebug.Verify( pCondition: newValue is string );

                                                                                                           if( (string)newValue != string.Empty )
                                                                                                           {
                                                                                                               ( (LevelSlider)bindable ).UpdateCurrentName();
                                                                                                           }
                                                                                                       },
                                                                                                       defaultBindingMode: BindingMode.TwoWay );
    public static readonly BindableProperty CurrentNameProperty = Interfaces.IElement.CreateProperty( nameof( CurrentName ),
                                                                                                      typeof( string ),
                                                                                                      typeof( LevelSlider ),
                                                                                                      string.Empty,
                                                                                                      defaultBindingMode: BindingMode.OneWay );

    public static readonly BindableProperty BarColorProperty = Interfaces.IElement.CreateProperty( nameof( BarColor ),
                                                                                                    typeof( Color ),
                                                                                                    typeof( LevelSlider ),
                                                                                                    Color.FromRgba( "#8380B233" ),
                                                                                                    defaultBindingMode: BindingMode.OneWay );

    public static readonly BindableProperty BarHeightProperty = Interfaces.IElement.CreateProperty( nameof( BarHeight ),
                                                                                                    typeof( float ),
                                                                                                    typeof( LevelSlider ),
                                                                                                    4.0f,
                                                                                                    defaultBindingMode: BindingMode.OneWay );

    public static readonly BindableProperty BarCornerRadiusProperty = Interfaces.IElement.CreateProperty( nameof( BarCornerRadius ),
                                                                                                          typeof( float ),
                                                                                                          typeof( LevelSlider ),
                                                                                                          2.0f,
                                                                                                          defaultBindingMode: BindingMode.OneWay );

    public static readonly BindableProperty ThumbColorProperty = Interfaces.IElement.CreateProperty( nameof( ThumbColor ),
                                                                                                     typeof( Color ),
                                                                                                     typeof( LevelSlider ),
                                                                                                     Color.FromRgba( "#262533" ),
                                                                                                     defaultBindingMode: BindingMode.OneWay );

    public static readonly BindableProperty ThumbStrokeColorProperty = Interfaces.IElement.CreateProperty( nameof( ThumbStrokeColor ),
                                                                                                           typeof( Color ),
                                                                                                           typeof( LevelSlider ),
                                                                                                           Color.FromArgb( "#67658C" ),
                                                                                                           defaultBindingMode: BindingMode.OneWay );

    public static readonly BindableProperty ThumbStrokeSizeProperty = Interfaces.IElement.CreateProperty( nameof( ThumbStrokeSize ),
                                                                                                         typeof( float ),
                                                                                                         typeof( LevelSlider ),
                                                                                                         2.0f,
                                                                                                         defaultBindingMode: BindingMode.OneWay );

    public static readonly BindableProperty ThumbSizeProperty = Interfaces.IElement.CreateProperty( nameof( ThumbSize ),
                                                                                                    typeof( float ),
                                                                                                    typeof( LevelSlider ),
                                                                                                    8.0f,
                                                                                                    defaultBindingMode: BindingMode.OneWay );

    public static readonly BindableProperty SelectedThumbColorProperty = Interfaces.IElement.CreateProperty( nameof( SelectedThumbColor ),
                                                                                                              typeof( Color ),
                                                                                                              typeof( LevelSlider ),
                                                                                                              Colors.White,
                                                                                                              defaultBindingMode: BindingMode.OneWay );

    public static readonly BindableProperty SelectedThumbStrokeColorProperty = Interfaces.IElement.CreateProperty( nameof( SelectedThumbStrokeColor ),
                                                                                                                   typeof( Color ),
                                                                                                                   typeof( LevelSlider ),
                                                                                                                   Color.FromRgba( "#6506FF" ),
                                                                                                                   defaultBindingMode: BindingMode.OneWay );

    public static readonly BindableProperty SelectedThumbStrokeSizeProperty = Interfaces.IElement.CreateProperty( nameof( SelectedThumbStrokeSize ),
                                                                                                                 typeof( float ),
                                                                                                                 typeof( LevelSlider ),
                                                                                                                 2.0f,
                                                                                                                 defaultBindingMode: BindingMode.OneWay );

    public static readonly BindableProperty SelectedThumbSizeProperty = Interfaces.IElement.CreateProperty( nameof( SelectedThumbSize ),
                                                                                                            typeof( float ),
                                                                                                            typeof( LevelSlider ),
                                                                                                            16.0f,
                                                                                                            defaultBindingMode: BindingMode.OneWay );

    public static readonly BindableProperty BackColorProperty = Interfaces.IBackElement.BackColorProperty;
    public static readonly BindableProperty BorderColorProperty = Interfaces.IBackElement.BorderColorProperty;
    public static readonly BindableProperty BorderWidthProperty = Interfaces.IBackElement.BorderWidthProperty;
    public static readonly BindableProperty CornerRadiusProperty = Interfaces.IBackElement.CornerRadiusProperty;
    public static readonly BindableProperty InternalPaddingProperty = Interfaces.IBackElement.InternalPaddingProperty;

    public static readonly BindableProperty DisplayCaptionProperty = BindableProperty.Create( nameof( DisplayCaption ),
                                                                                              typeof( bool ),
                                                                                              typeof( LevelSlider ),
                                                                                              true,
                                                                                              BindingMode.OneWay,
                                                                                              propertyChanged: ( bindable, oldvalue, newvalue ) =>
                                                                                              {
                                                                                                  HMDebug.Verify( pCondition: bindable is Interfaces.IElement );
                                                                                                  ( (Interfaces.IElement)bindable ).InvalidateMeasure();
                                                                                              } );

    public static readonly BindableProperty FontAttributesProperty = Interfaces.IFontElement.FontAttributesProperty;
    public static readonly BindableProperty FontColorProperty = Interfaces.IFontElement.FontColorProperty;
    public static readonly BindableProperty FontSizeProperty = Interfaces.IFontElement.FontSizeProperty;

    public static readonly BindableProperty SelectedFontColorProperty = Interfaces.IElement.CreateProperty( nameof( SelectedFontColor ),
                                                                                                            typeof( Color ),
                                                                                                            typeof( LevelSlider ),
                                                                                                            Colors.White,
                                                                                                            defaultBindingMode: BindingMode.OneWay );

    public static readonly BindableProperty FontFamilyProperty = Interfaces.IElement.CreateProperty( nameof( FontFamily ),
                                                                                                     typeof( string ),
                                                                                                     typeof( LevelSlider ),
                                                                                                     string.Empty,
                                                                                                     propertyChanged: ( bindable, oldvalue, newvalue ) =>
                                                                                                     {
                                                                                                         HMDebug.Verify( pCondition: bindable is Interfaces.IElement );
                                                                                                         HMDebug.Verify( pCondition: bindable is LevelSlider );

                                                                                                         var pControl = (LevelSlider)bindable;

                                                                                                         pControl.m_Font = new Font( pControl.FontFamily, 300, FontStyleType.Normal );
                                                                                                         pControl.m_FontBold = new Font( pControl.FontFamily, 700, FontStyleType.Normal );
                                                                                                     },
                                                                                                     defaultBindingMode: BindingMode.OneWay );

    public static readonly BindableProperty FontWeightProperty = Interfaces.IElement.CreateProperty( nameof( FontWeight ),
                                                                                                     typeof( int ),
                                                                                                     typeof( LevelSlider ),
                                                                                                     300,
                                                                                                     defaultBindingMode: BindingMode.OneWay );

    public static readonly BindableProperty IsBoldFirstProperty = Interfaces.IElement.CreateProperty( nameof( IsBoldFirst ),
                                                                                                      typeof( bool ),
                                                                                                      typeof( LevelSlider ),
                                                                                                      false,
                                                                                                      defaultBindingMode: BindingMode.OneWay );

    public static readonly BindableProperty BoldSizeProperty = Interfaces.IElement.CreateProperty( nameof( BoldSize ),
                                                                                                   typeof( int ),
                                                                                                   typeof( LevelSlider ),
                                                                                                   1,
                                                                                                   defaultBindingMode: BindingMode.OneWay );

    public IEnumerable? ItemsSource
    {
        get
        {
            HMDebug.Verify( pCondition: GetValue( ItemsSourceProperty ) is IEnumerable || GetValue( ItemsSourceProperty ) is null );
            return (IEnumerable?)GetValue( ItemsSourceProperty );
        }

        set => SetValue( ItemsSourceProperty, value );
    }

    private static void OnItemsSourceChanged( BindableObject bindable, object oldValue, object newValue )
    {
        HMDebug.Verify( pCondition: bindable is Interfaces.IElement );
        HMDebug.Verify( pCondition: bindable is LevelSlider );

        var control = (LevelSlider)bindable;

        HMDebug.Verify( pCondition: oldValue is IEnumerable );
        foreach( INotifyPropertyChanged model in (IEnumerable?)oldValue ?? Array.Empty<object>() )
        {
            model.PropertyChanged -= control.ItemModelPropertyChanged;
        }

        HMDebug.Verify( pCondition: newValue is IEnumerable );
        foreach( INotifyPropertyChanged model in (IEnumerable?)newValue ?? Array.Empty<object>() )
        {
            model.PropertyChanged += control.ItemModelPropertyChanged;
        }

        control.LoadResources();
        if( !string.IsNullOrEmpty( control.CurrentModel ) )
        {
            control.UpdateCurrentName();
        }
        control.InvalidateMeasure();
    }

    public string? CurrentModel
    {
        get
        {
            HMDebug.Verify( pCondition: GetValue( CurrentModelProperty ) is string );
            return (string?)GetValue( CurrentModelProperty );
        }

        set => SetValue( CurrentModelProperty, value );
    }

    public string? CurrentName
    {
        get
        {
            HMDebug.Verify( pCondition: GetValue( CurrentNameProperty ) is string );
            return (string?)GetValue( CurrentNameProperty );
        }

        set => SetValue( CurrentNameProperty, value );
    }

    public Color BarColor
    {
        get
        {
            HMDebug.Verify( pCondition: GetValue( BarColorProperty ) is Color );
            return (Color)GetValue( BarColorProperty );
        }

        set => SetValue( BarColorProperty, value );
    }


    public float BarHeight
    {
        get
        {
            HMDebug.Verify( pCondition: GetValue( BarHeightProperty ) is float );
            return (float)GetValue( BarHeightProperty );
        }

        set => SetValue( BarHeightProperty, value );
    }

    public float BarCornerRadius
    {
        get
        {
            HMDebug.Verify( pCondition: GetValue( BarCornerRadiusProperty ) is float );
            return (float)GetValue( BarCornerRadiusProperty );
        }

        set => SetValue( BarCornerRadiusProperty, value );
    }

    public Color ThumbColor
    {
        get
        {
            HMDebug.Verify( pCondition: GetValue( ThumbColorProperty ) is Color );
            return (Color)GetValue( ThumbColorProperty );
        }

        set => SetValue( ThumbColorProperty, value );
    }

    public Color ThumbStrokeColor
    {
        get
        {
            HMDebug.Verify( pCondition: GetValue( ThumbStrokeColorProperty ) is Color );
            return (Color)GetValue( ThumbStrokeColorProperty );
        }

        set => SetValue( ThumbStrokeColorProperty, value );
    }

    public float ThumbStrokeSize
    {
        get
        {
            HMDebug.Verify( pCondition: GetValue( ThumbStrokeSizeProperty ) is float );
            return (float)GetValue( ThumbStrokeSizeProperty );
        }

        set => SetValue( ThumbStrokeSizeProperty, value );
    }

    public float ThumbSize
    {
        get
        {
            HMDebug.Verify( pCondition: GetValue( ThumbSizeProperty ) is float );
            return (float)GetValue( ThumbSizeProperty );
        }

        set => SetValue( ThumbSizeProperty, value );
    }

    public Color SelectedThumbColor
    {
        get
        {
            HMDebug.Verify( pCondition: GetValue( SelectedThumbColorProperty ) is Color );
            return (Color)GetValue( SelectedThumbColorProperty );
        }

        set => SetValue( SelectedThumbColorProperty, value );
    }

    public Color SelectedThumbStrokeColor
    {
        get
        {
            HMDebug.Verify( pCondition: GetValue( SelectedThumbStrokeColorProperty ) is Color );
            return (Color)GetValue( SelectedThumbStrokeColorProperty );
        }

        set => SetValue( SelectedThumbStrokeColorProperty, value );
    }

    public float SelectedThumbStrokeSize
    {
        get
        {
            HMDebug.Verify( pCondition: GetValue( SelectedThumbStrokeSizeProperty ) is float );
            return (float)GetValue( SelectedThumbStrokeSizeProperty );
        }

        set => SetValue( SelectedThumbStrokeSizeProperty, value );
    }

    public float SelectedThumbSize
    {
        get
        {
            HMDebug.Verify( pCondition: GetValue( SelectedThumbSizeProperty ) is float );
            return (float)GetValue( SelectedThumbSizeProperty );
        }

        set => SetValue( SelectedThumbSizeProperty, value );
    }
    public Color BackColor
    {
        get 
        {
            HMDebug.Verify(pCondition: GetValue(BackColorProperty) is Color);
            return (Color)GetValue( BackColorProperty )!;
        }

        set => SetValue( BackColorProperty, value );
    }

    public Color BorderColor
    {
        get 
        {
            HMDebug.Verify(pCondition: GetValue(BorderColorProperty) is Color);
            return (Color)GetValue( BorderColorProperty )!;
        }

        set => SetValue( BorderColorProperty, value );
    }

    public float BorderWidth
    {
        get
        {
            HMDebug.Verify(pCondition: GetValue(BorderWidthProperty) is float);
            return (float)GetValue( BorderWidthProperty );
        }

        set => SetValue( BorderWidthProperty, value );
    }

    public float CornerRadius
    {
        get
        {
            HMDebug.Verify(pCondition: GetValue(CornerRadiusProperty) is float);
            return (float)GetValue( CornerRadiusProperty );
        }

        set => SetValue( CornerRadiusProperty, value );
    }

    public float InternalPadding
    {
        get
        {
            HMDebug.Verify(pCondition: GetValue(InternalPaddingProperty) is float);
            return (float)GetValue( InternalPaddingProperty );
        }

        set => SetValue( InternalPaddingProperty, value );
    }


    public bool DisplayCaption
    {
        get
        {
            HMDebug.Verify( pCondition: GetValue( DisplayCaptionProperty ) is bool );
            return (bool)GetValue( DisplayCaptionProperty );
        }

        set => SetValue( DisplayCaptionProperty, value );
    }

    public FontAttributes FontAttribute
    {
        get
        {
            HMDebug.Verify( pCondition: GetValue( FontAttributesProperty ) is FontAttributes );
            return (FontAttributes)GetValue( FontAttributesProperty );
        }

        set => SetValue( FontAttributesProperty, value );
    }

    public Color FontColor
    {
        get
        {
            HMDebug.Verify( pCondition: GetValue( FontColorProperty ) is Color );
            return (Color)GetValue( FontColorProperty );
        }

        set => SetValue( FontColorProperty, value );
    }


    public float FontSize
    {
        get
        {
            HMDebug.Verify( pCondition: GetValue( FontSizeProperty ) is float );
            return (float)GetValue( FontSizeProperty );
        }

        set => SetValue( FontSizeProperty, value );
    }

    public Color SelectedFontColor
    {
        get
        {
            HMDebug.Verify( pCondition: GetValue( SelectedFontColorProperty ) is Color );
            return (Color)GetValue( SelectedFontColorProperty );
        }

        set => SetValue( SelectedFontColorProperty, value );
    }

    public string FontFamily
    {
        get
        {
            HMDebug.Verify( pCondition: GetValue( FontFamilyProperty ) is string );
            return (string)GetValue( FontFamilyProperty )!;
        }

        set => SetValue( FontFamilyProperty, value );
    }

    public int FontWeight
    {
        get
        {
            HMDebug.Verify( pCondition: GetValue( FontWeightProperty ) is int );
            return (int)GetValue( FontWeightProperty );
        }

        set => SetValue( FontWeightProperty, value );
    }

    public bool IsBoldFirst
    {
        get
        {
            HMDebug.Verify( pCondition: GetValue( IsBoldFirstProperty ) is bool );
            return (bool)GetValue( IsBoldFirstProperty );
        }

        set => SetValue( IsBoldFirstProperty, value );
    }

    public int BoldSize
    {
        get
        {
            HMDebug.Verify( pCondition: GetValue( BoldSizeProperty ) is int );
            return (int)GetValue( BoldSizeProperty );
        }

        set => SetValue( BoldSizeProperty, value );
    }

    #endregion
}
