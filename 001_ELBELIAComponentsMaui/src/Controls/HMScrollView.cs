using Microsoft.Maui.Controls.Shapes;
using ELBELIA.Components.Maui.Interfaces;
using Microsoft.Maui.Layouts;

namespace ELBELIA.Components.Maui.Controls;

using Debug = ELBELIA.Debug.HMDebug;

public class HMScrollView :
    ContentView
{
    /// //////////////////////////////////////////////////////////////////////
    public static readonly BindableProperty MainAreaProperty = BindableProperty.Create(
        nameof( MainArea ) , typeof ( View ) , typeof ( HMScrollView ) , propertyChanged : ( bindable , oldValue , newValue ) =>
        {
            Debug.Verify( bindable is HMScrollView );
            ( ( HMScrollView ) bindable ).OnMainAreaPropertyChanged( oldValue , newValue );
        } );

    public static readonly BindableProperty HorizontalScrollBarWidthProperty = BindableProperty.Create(
        nameof( HorizontalScrollBarWidth ) , typeof ( float ) , typeof ( HMScrollView ) , 16f );

    public static readonly BindableProperty HorizontalScrollBarVisibleProperty = BindableProperty.Create(
        nameof( HorizontalScrollBarVisible ) , typeof ( bool ) , typeof ( HMScrollView ) , true );

    public static readonly BindableProperty HorizontalCornerRadiusProperty = BindableProperty.Create(
        nameof( HorizontalCornerRadius ) , typeof ( float ) , typeof ( HMScrollView ) , 0f );

    public static readonly BindableProperty HorizontalBorderWidthProperty = BindableProperty.Create(
        nameof( HorizontalBorderWidth ) , typeof ( float ) , typeof ( HMScrollView ) , 0f );

    public static readonly BindableProperty HorizontalBorderColorProperty = BindableProperty.Create(
        nameof( HorizontalBorderColor ) , typeof ( Color ) , typeof ( HMScrollView ), Color.FromRgba("#1C1B26"));
    
    public static readonly BindableProperty HorizontalBarWidthProperty = BindableProperty.Create(
        nameof( HorizontalBarWidth ) , typeof ( float ) , typeof ( HMScrollView ) , 6f);

    public static readonly BindableProperty HorizontalBarColorProperty = BindableProperty.Create(
        nameof( HorizontalBarColor ) , typeof ( Color ) , typeof ( HMScrollView ), Color.FromRgba("#1C1B26"));

    public static readonly BindableProperty HorizontalSliderWidthProperty = BindableProperty.Create(
        nameof( HorizontalSliderWidth ) , typeof ( float ) , typeof ( HMScrollView ), 6f);

    public static readonly BindableProperty HorizontalSliderColorProperty = BindableProperty.Create(
        nameof( HorizontalSliderColor ) , typeof ( Color ) , typeof ( HMScrollView ) , Color.FromRgba("#38374D"));

    public static readonly BindableProperty HorizontalTopSpacingProperty = BindableProperty.Create(
        nameof( HorizontalTopSpacing ) , typeof ( double ) , typeof ( HMScrollView ), 16.0);

    public static readonly BindableProperty HorizontalBottomSpacingProperty = BindableProperty.Create(
        nameof( HorizontalBottomSpacing ) , typeof ( double ) , typeof ( HMScrollView ), 16.0);

    public static readonly BindableProperty VerticalScrollBarWidthProperty = BindableProperty.Create(
        nameof( VerticalScrollBarWidth ) , typeof ( float ) , typeof ( HMScrollView ) , 16f);

    public static readonly BindableProperty VerticalScrollBarVisibleProperty = BindableProperty.Create(
        nameof( VerticalScrollBarVisible ) , typeof ( bool ) , typeof ( HMScrollView ) , true);

    public static readonly BindableProperty VerticalCornerRadiusProperty = BindableProperty.Create(
        nameof( VerticalCornerRadius ) , typeof ( float ) , typeof ( HMScrollView ) , 0f );

    public static readonly BindableProperty VerticalBorderWidthProperty = BindableProperty.Create(
        nameof( VerticalBorderWidth ) , typeof ( float ) , typeof ( HMScrollView ) , 0f );

    public static readonly BindableProperty VerticalBorderColorProperty = BindableProperty.Create(
        nameof( VerticalBorderColor ) , typeof ( Color ) , typeof ( HMScrollView ), Color.FromRgba("#1C1B26"));

    public static readonly BindableProperty VerticalBarWidthProperty = BindableProperty.Create(
        nameof( VerticalBarWidth ) , typeof ( float ) , typeof ( HMScrollView ) , 6f);

    public static readonly BindableProperty VerticalBarColorProperty = BindableProperty.Create(
        nameof( VerticalBarColor ) , typeof ( Color ) , typeof ( HMScrollView ), Color.FromRgba("#1C1B26"));

    public static readonly BindableProperty VerticalSliderWidthProperty = BindableProperty.Create(
        nameof( VerticalSliderWidth ) , typeof ( float ) , typeof ( HMScrollView ), 6f);

    public static readonly BindableProperty VerticalSliderColorProperty = BindableProperty.Create(
        nameof( VerticalSliderColor ) , typeof ( Color ) , typeof ( HMScrollView ) , Color.FromRgba("#38374D"));

    public static readonly BindableProperty VerticalTopSpacingProperty = BindableProperty.Create(
        nameof( VerticalTopSpacing ) , typeof ( double ) , typeof ( HMScrollView ), 16.0);

    public static readonly BindableProperty VerticalBottomSpacingProperty = BindableProperty.Create(
        nameof( VerticalBottomSpacing ) , typeof ( double ) , typeof ( HMScrollView ), 16.0);

    ////////////////////////////////////////////////////////////////////////
    public HMScrollView()
    {
        AbsoluteLayout root = new AbsoluteLayout();

        m_ScrollBar = new PrivateScrollView();
        m_ScrollBar.Orientation = ScrollOrientation.Both;
        m_ScrollBar.HorizontalScrollBarVisibility = ScrollBarVisibility.Never;
        m_ScrollBar.VerticalScrollBarVisibility = ScrollBarVisibility.Never;
        AbsoluteLayout.SetLayoutBounds( m_ScrollBar , new Rect( 0 , 0 , 1 , 1 ) );
        AbsoluteLayout.SetLayoutFlags( m_ScrollBar , AbsoluteLayoutFlags.All );

        ContentView scrollBarContent = new();
        scrollBarContent.SetBinding( ContentProperty , new Binding( nameof( MainArea ) , source : this ) );
        m_ScrollBar.Content = scrollBarContent;
        
        root.Children.Add( m_ScrollBar );

        m_VerticalScrollBar = new CustomizationScrollBar( m_ScrollBar , CustomizationScrollBar.BarOrientation.Vertical );
        m_VerticalScrollBar.SetBinding( HeightRequestProperty, new Binding( nameof( AbsoluteLayout.Height ) , source :  root ) );
        m_VerticalScrollBar.SetBinding( CustomizationScrollBar.ValueProperty , new Binding( nameof( ScrollY ) , source : m_ScrollBar ) );
        m_VerticalScrollBar.SetBinding( WidthRequestProperty , new Binding( nameof( VerticalScrollBarWidth ) , source : this ) );
        m_VerticalScrollBar.SetBinding( IsVisibleProperty , new Binding( nameof( VerticalScrollBarVisible ) , source : this ) );
        m_VerticalScrollBar.SetBinding( CustomizationScrollBar.CornerRadiusProperty , new Binding( nameof( VerticalCornerRadius ) , source : this ) );
        m_VerticalScrollBar.SetBinding( CustomizationScrollBar.BorderWidthProperty , new Binding( nameof( VerticalBorderWidth ) , source : this ) );
        m_VerticalScrollBar.SetBinding( CustomizationScrollBar.BorderColorProperty , new Binding( nameof( VerticalBorderColor ) , source : this ) );
        m_VerticalScrollBar.SetBinding( CustomizationScrollBar.BarWidthProperty , new Binding( nameof( VerticalBarWidth ) , source : this ) );
        m_VerticalScrollBar.SetBinding( CustomizationScrollBar.BarColorProperty , new Binding( nameof( VerticalBarColor ) , source : this ) );
        m_VerticalScrollBar.SetBinding( CustomizationScrollBar.SliderWidthProperty , new Binding( nameof( VerticalSliderWidth ) , source : this ) );
        m_VerticalScrollBar.SetBinding( CustomizationScrollBar.SliderColorProperty , new Binding( nameof( VerticalSliderColor ) , source : this ) );
        m_VerticalScrollBar.SetBinding( CustomizationScrollBar.TopSpacingProperty , new Binding( nameof( VerticalTopSpacing ) , source : this ) );
        m_VerticalScrollBar.SetBinding( CustomizationScrollBar.BottomSpacingProperty , new Binding( nameof( VerticalBottomSpacing ) , source : this ) );
        AbsoluteLayout.SetLayoutBounds( m_VerticalScrollBar , new Rect( 1 , 0 , -1 , -1 ) );
        AbsoluteLayout.SetLayoutFlags( m_VerticalScrollBar , AbsoluteLayoutFlags.YProportional | AbsoluteLayoutFlags.XProportional );
        root.Children.Add( m_VerticalScrollBar );
        
        m_HorizontalScrollBar = new CustomizationScrollBar( m_ScrollBar, CustomizationScrollBar.BarOrientation.Horizontal );
        m_HorizontalScrollBar.SetBinding( WidthRequestProperty , new Binding( nameof( AbsoluteLayout.Width ) , source : root ) );
        m_HorizontalScrollBar.SetBinding( CustomizationScrollBar.ValueProperty , new Binding( nameof( ScrollX ) , source : m_ScrollBar ) );
        m_HorizontalScrollBar.SetBinding( HeightRequestProperty , new Binding( nameof( HorizontalScrollBarWidth ) , source : this ) );
        m_HorizontalScrollBar.SetBinding( IsVisibleProperty , new Binding( nameof( HorizontalScrollBarVisible ) , source : this ) );
        m_HorizontalScrollBar.SetBinding( CustomizationScrollBar.CornerRadiusProperty , new Binding( nameof( HorizontalCornerRadius ) , source : this ) );
        m_HorizontalScrollBar.SetBinding( CustomizationScrollBar.BorderWidthProperty , new Binding( nameof( HorizontalBorderWidth ) , source : this ) );
        m_HorizontalScrollBar.SetBinding( CustomizationScrollBar.BorderColorProperty , new Binding( nameof( HorizontalBorderColor ) , source : this ) );
        m_HorizontalScrollBar.SetBinding( CustomizationScrollBar.BarWidthProperty , new Binding( nameof( HorizontalBarWidth ) , source : this ) );
        m_HorizontalScrollBar.SetBinding( CustomizationScrollBar.BarColorProperty , new Binding( nameof( HorizontalBarColor ) , source : this ) );
        m_HorizontalScrollBar.SetBinding( CustomizationScrollBar.SliderWidthProperty , new Binding( nameof( HorizontalSliderWidth ) , source : this ) );
        m_HorizontalScrollBar.SetBinding( CustomizationScrollBar.SliderColorProperty , new Binding( nameof( HorizontalSliderColor ) , source : this ) );
        m_HorizontalScrollBar.SetBinding( CustomizationScrollBar.TopSpacingProperty , new Binding( nameof( HorizontalTopSpacing ) , source : this ) );
        m_HorizontalScrollBar.SetBinding( CustomizationScrollBar.BottomSpacingProperty , new Binding( nameof( HorizontalBottomSpacing ) , source : this ) );
        AbsoluteLayout.SetLayoutBounds( m_HorizontalScrollBar , new Rect( 0 , 1 , -1 , -1 ) );
        AbsoluteLayout.SetLayoutFlags( m_HorizontalScrollBar , AbsoluteLayoutFlags.XProportional | AbsoluteLayoutFlags.YProportional );
        root.Children.Add( m_HorizontalScrollBar );

        Content = root;
        SizeChanged += OnSizeChanged;
    }

    /// //////////////////////////////////////////////////////////////////////
    public double ScrollY
    {
        get => m_ScrollBar.ScrollY;
    }
    
    public double ScrollX
    {
        get => m_ScrollBar.ScrollX;
    }

    public void RegisterScroll( EventHandler<ScrolledEventArgs> eventHandler )
    {
        m_ScrollBar.Scrolled += eventHandler;
    }

    public void UnRegisterScroll( EventHandler<ScrolledEventArgs> eventHandler )
    {
        m_ScrollBar.Scrolled -= eventHandler;
    }
    
    /// //////////////////////////////////////////////////////////////////////
    public void OnMainAreaPropertyChanged( object? oldValue , object? newValue )
    {
        Debug.Verify( newValue is View || newValue is null );
        if ( oldValue != null )
        {
            Debug.Verify( oldValue is View );
            ( ( View ) oldValue ).SizeChanged -= OnSizeChanged;
        }

        if ( newValue != null )
            ( ( View ) newValue ).SizeChanged += OnSizeChanged;
    }

    private void OnSizeChanged( object? sender , EventArgs e )
    {
        if (MainArea == null)
            return;
        m_VerticalScrollBar.InvalidateMeasure();
        m_HorizontalScrollBar.InvalidateMeasure();
        Size size = new Size( Width - Padding.Left - Padding.Right -
                             m_ScrollBar.Padding.Left - m_ScrollBar.Padding.Right -
                             m_ScrollBar.Margin.Left - m_ScrollBar.Margin.Right  ,
            Height - Padding.Top - Padding.Bottom - m_ScrollBar.Padding.Bottom - m_ScrollBar.Padding.Top -
             m_ScrollBar.Margin.Top - m_ScrollBar.Margin.Bottom);
        m_VerticalScrollBar.OnSizeChanged( size , MainArea!.DesiredSize );
        m_HorizontalScrollBar.OnSizeChanged( size , MainArea!.DesiredSize );
    }

    public void GetScrollInfo( out double scrollX , out double scrollY , out double scrollWidth ,
        out double scrollHeight )
    {
        scrollX = m_ScrollBar.ScrollX;
        scrollY = m_ScrollBar.ScrollY;
        scrollHeight = m_ScrollBar.Bounds.Height;
        scrollWidth = m_ScrollBar.Bounds.Width;
    }

    public Point GetElementAbsoluteLocation(View element)
    {
        Debug.Verify(element != null);
        Double x = element.Bounds.X;
        Double y = element.Bounds.Y;
        View? parent = element.Parent as View;
        Debug.Verify(parent != null);
        while (parent != this)
        {
            x += parent.Bounds.X;
            y += parent.Bounds.Y;
            parent = parent?.Parent as View;
            Debug.Verify(parent != null);
        }

        return new Point(x, y);
    }
    
    public async Task ScrollToAsync( double x , double y , bool animated )
    {
        await m_ScrollBar.ScrollToAsync(x,y,animated);
    }

    public async Task ScrollToAsync( Element element , ScrollToPosition position , bool animated )
    {
        await m_ScrollBar.ScrollToAsync(element,position,animated);
    }

     /// //////////////////////////////////////////////////////////////////////
     public View? MainArea
     {
         get
         {
             Debug.Verify( GetValue( MainAreaProperty ) is View || GetValue( MainAreaProperty ) is null );
             return ( View? ) GetValue( MainAreaProperty );
         }
         set => SetValue( MainAreaProperty , value );
     }

     public float HorizontalScrollBarWidth
     {
         get
         {
             Debug.Verify( GetValue( HorizontalScrollBarWidthProperty ) is float );
             return ( float ) GetValue( HorizontalScrollBarWidthProperty );
         }
         set => SetValue( HorizontalScrollBarWidthProperty , value );
     }

     public bool HorizontalScrollBarVisible
     {
         get
         {
             Debug.Verify( GetValue( HorizontalScrollBarVisibleProperty ) is bool );
             return ( bool ) GetValue( HorizontalScrollBarVisibleProperty );
         }
         set => SetValue( HorizontalScrollBarVisibleProperty , value );
     }

     public float HorizontalCornerRadius
     {
         get
         {
             Debug.Verify( GetValue( HorizontalCornerRadiusProperty ) is float );
             return ( float ) GetValue( HorizontalCornerRadiusProperty );
         }
         set => SetValue( HorizontalCornerRadiusProperty , value );
     }

     public float HorizontalBorderWidth
     {
         get
         {
             Debug.Verify( GetValue( HorizontalBorderWidthProperty ) is float );
             return ( float ) GetValue( HorizontalBorderWidthProperty );
         }
         set => SetValue( HorizontalBorderWidthProperty , value );
     }

     public Color HorizontalBorderColor
     {
         get
         {
             Debug.Verify( GetValue( HorizontalBorderColorProperty ) is Color );
             return ( Color ) GetValue( HorizontalBorderColorProperty );
         }
         set => SetValue( HorizontalBorderColorProperty , value );
     }

     public float HorizontalBarWidth
     {
         get
         {
             Debug.Verify( GetValue( HorizontalBarWidthProperty ) is float );
             return ( float ) GetValue( HorizontalBarWidthProperty );
         }
         set => SetValue( HorizontalBarWidthProperty , value );
     }

     public Color HorizontalBarColor
     {
         get
         {
             Debug.Verify( GetValue( HorizontalBarColorProperty ) is Color );
             return ( Color ) GetValue( HorizontalBarColorProperty );
         }
         set => SetValue( HorizontalBarColorProperty , value );
     }

     public float HorizontalSliderWidth
     {
         get
         {
             Debug.Verify( GetValue( HorizontalSliderWidthProperty ) is float );
             return ( float ) GetValue( HorizontalSliderWidthProperty );
         }
         set => SetValue( HorizontalSliderWidthProperty , value );
     }

     public Color HorizontalSliderColor
     {
         get
         {
             Debug.Verify( GetValue( HorizontalSliderColorProperty ) is Color );
             return ( Color ) GetValue( HorizontalSliderColorProperty );
         }
         set => SetValue( HorizontalSliderColorProperty , value );
     }

     public double HorizontalTopSpacing
     {
         get
         {
             Debug.Verify( GetValue( HorizontalTopSpacingProperty ) is double );
             return (double) GetValue( HorizontalTopSpacingProperty );
         }
         set => SetValue(HorizontalTopSpacingProperty,value);
     }

     public double HorizontalBottomSpacing
     {
         get
         {
             Debug.Verify( GetValue( HorizontalBottomSpacingProperty ) is double );
             return (double) GetValue( HorizontalBottomSpacingProperty );
         }
         set => SetValue(HorizontalBottomSpacingProperty,value);
     }

     public float VerticalScrollBarWidth
     {
         get
         {
             Debug.Verify( GetValue( VerticalScrollBarWidthProperty ) is float );
             return ( float ) GetValue( VerticalScrollBarWidthProperty );
         }
         set => SetValue( VerticalScrollBarWidthProperty , value );
     }

     public bool VerticalScrollBarVisible
     {
         get
         {
             Debug.Verify( GetValue( VerticalScrollBarVisibleProperty ) is bool );
             return ( bool ) GetValue( VerticalScrollBarVisibleProperty );
         }
         set => SetValue( VerticalScrollBarVisibleProperty , value );
     }

     public float VerticalCornerRadius
     {
         get
         {
             Debug.Verify( GetValue( VerticalCornerRadiusProperty ) is float );
             return ( float ) GetValue( VerticalCornerRadiusProperty );
         }
         set => SetValue( VerticalCornerRadiusProperty , value );
     }

     public float VerticalBorderWidth
     {
         get
         {
             Debug.Verify( GetValue( VerticalBorderWidthProperty ) is float );
             return ( float ) GetValue( VerticalBorderWidthProperty );
         }
         set => SetValue( VerticalBorderWidthProperty , value );
     }

     public Color VerticalBorderColor
     {
         get
         {
             Debug.Verify( GetValue( VerticalBorderColorProperty ) is Color );
             return ( Color ) GetValue( VerticalBorderColorProperty );
         }
         set => SetValue( VerticalBorderColorProperty , value );
     }

     public float VerticalBarWidth
     {
         get
         {
             Debug.Verify( GetValue( VerticalBarWidthProperty ) is float );
             return ( float ) GetValue( VerticalBarWidthProperty );
         }
         set => SetValue( VerticalBarWidthProperty , value );
     }

     public Color VerticalBarColor
     {
         get
         {
             Debug.Verify( GetValue( VerticalBarColorProperty ) is Color );
             return ( Color ) GetValue( VerticalBarColorProperty );
         }
         set => SetValue( VerticalBarColorProperty , value );
     }

     public float VerticalSliderWidth
     {
         get
         {
             Debug.Verify( GetValue( VerticalSliderWidthProperty ) is float );
             return ( float ) GetValue( VerticalSliderWidthProperty );
         }
         set => SetValue( VerticalSliderWidthProperty , value );
     }

     public Color VerticalSliderColor
     {
         get
         {
             Debug.Verify( GetValue( VerticalSliderColorProperty ) is Color );
             return ( Color ) GetValue( VerticalSliderColorProperty );
         }
         set => SetValue( VerticalSliderColorProperty , value );
     }

     public double VerticalTopSpacing
     {
         get
         {
             Debug.Verify( GetValue( VerticalTopSpacingProperty ) is double );
             return (double) GetValue( VerticalTopSpacingProperty );
         }
         set => SetValue(VerticalTopSpacingProperty,value);
     }

     public double VerticalBottomSpacing
     {
         get
         {
             Debug.Verify( GetValue( VerticalBottomSpacingProperty ) is double );
             return (double) GetValue( VerticalBottomSpacingProperty );
         }
         set => SetValue(VerticalBottomSpacingProperty,value);
     }

     /// /////////////////////////////////////////////////////////////////////
     private readonly PrivateScrollView m_ScrollBar;
     private readonly CustomizationScrollBar m_VerticalScrollBar;
     private readonly CustomizationScrollBar m_HorizontalScrollBar;
     
     private class PrivateScrollView : ScrollView
     {
     }
     
     private class CustomizationScrollBar : GraphicsView, IDrawable, Interfaces.IElement
     {
         private readonly PrivateScrollView m_ScrollBar;
         private readonly BarOrientation m_Orientation;
         private readonly PointerGestureRecognizer m_Pointer = new PointerGestureRecognizer();
         private Size m_FullSize;
         private bool m_bPressed;
         private bool m_bPointerAttached;
         private double m_PressedScrollValue;
         private Point m_PressedPoint;
         private double m_RangeValue;
         public CustomizationScrollBar( PrivateScrollView owner , BarOrientation orientation )
         {
             Drawable = this;
             m_ScrollBar = owner;
             m_Orientation = orientation;
             Loaded += OnLoaded;
             Unloaded += OnUnloaded;
             AttachPointerRecognizer();
         }
         
         private void OnLoaded( object? sender , EventArgs e )
         {
             AttachPointerRecognizer();
         }

         private void OnUnloaded( object? sender , EventArgs e )
         {
             DetachPointerRecognizer();
         }

         private void AttachPointerRecognizer()
         {
             m_bPointerAttached = ScrollBarPointerRecognizerLifecycle.Attach(
                 m_bPointerAttached,
                 () => GestureRecognizers.Contains(m_Pointer),
                 () =>
                 {
                     m_Pointer.PointerPressed += OnPointerPressed;
                     m_Pointer.PointerReleased += OnPointerReleased;
                     m_Pointer.PointerMoved += OnPointerMoved;
                 },
                 () => GestureRecognizers.Add(m_Pointer));
         }

         private void DetachPointerRecognizer()
         {
             m_bPointerAttached = ScrollBarPointerRecognizerLifecycle.Detach(
                 m_bPointerAttached,
                 () => m_bPressed = false,
                 () => GestureRecognizers.Remove(m_Pointer),
                 () =>
                 {
                     m_Pointer.PointerPressed -= OnPointerPressed;
                     m_Pointer.PointerReleased -= OnPointerReleased;
                     m_Pointer.PointerMoved -= OnPointerMoved;
                 });
         }

         private void OnPointerPressed( object? sender , PointerEventArgs e )
         {
#if WINDOWS
             Debug.Verify(e.PlatformArgs != null);
             e.PlatformArgs.Sender.CapturePointer(e.PlatformArgs.PointerRoutedEventArgs.Pointer);
#endif
             Point? point = e.GetPosition( this );
             Debug.Verify( point != null );
             m_PressedScrollValue = m_Orientation == BarOrientation.Horizontal ? m_ScrollBar.ScrollX : m_ScrollBar.ScrollY;
             m_PressedPoint = point.Value;
             m_bPressed = true;
         }

         private void OnPointerReleased( object? sender , PointerEventArgs e )
         {
             m_bPressed = false;
#if WINDOWS
             Debug.Verify(e.PlatformArgs != null);
             e.PlatformArgs.Sender.ReleasePointerCapture(e.PlatformArgs.PointerRoutedEventArgs.Pointer);
#endif
         }

         private void OnPointerMoved( object? sender , PointerEventArgs e )
         {
             if ( !m_bPressed )
                 return;
             Point? point = e.GetPosition( this );
             Debug.Verify( point != null );
             double value = m_PressedScrollValue+(m_Orientation == BarOrientation.Horizontal ? ( point.Value.X - m_PressedPoint.X ) / ( ( Width ) / m_FullSize.Width ) : ( point.Value.Y - m_PressedPoint.Y ) / ( ( Height ) / m_FullSize.Height ));
             value = Math.Clamp( value , 0 , Math.Abs(m_Orientation == BarOrientation.Horizontal ? m_FullSize.Width - Width : m_FullSize.Height - Height) );

             double scrollX = m_Orientation == BarOrientation.Horizontal ? value : m_ScrollBar.ScrollX;
             double scrollY = m_Orientation == BarOrientation.Horizontal ? m_ScrollBar.ScrollY : value;
             m_ScrollBar.ScrollToAsync(scrollX, scrollY, false);
         }

         public void OnSizeChanged( Size displayAreaSize , Size fullSize )
         {
             m_RangeValue =  m_Orientation == BarOrientation.Horizontal ? displayAreaSize.Width / fullSize.Width : displayAreaSize.Height / fullSize.Height;
             m_FullSize = fullSize;
             Invalidate();
         }

         /// /////////////////////////////////////////////////////////////////
         public enum BarOrientation
         {
             Vertical,
             Horizontal,
         }
         public static readonly BindableProperty ValueProperty = Interfaces.IElement.CreateProperty( "Value" , typeof(double) , typeof(CustomizationScrollBar) , 0.0 );
         public static readonly BindableProperty TopSpacingProperty = Interfaces.IElement.CreateProperty("TopSpacing", typeof(double), typeof(CustomizationScrollBar), 16.0);
         public static readonly BindableProperty BottomSpacingProperty = Interfaces.IElement.CreateProperty("BottomSpacing", typeof(double), typeof(CustomizationScrollBar), 16.0);
         public static readonly BindableProperty OffsetProperty = Interfaces.IElement.CreateProperty( "Offset" , typeof ( double ) , typeof ( CustomizationScrollBar ) , 0.0 );
         public static readonly BindableProperty CornerRadiusProperty = Interfaces.IElement.CreateProperty( "CornerRadius" , typeof ( float ) , typeof ( CustomizationScrollBar ) , 0f );
         public static readonly BindableProperty BorderWidthProperty = Interfaces.IElement.CreateProperty( "BorderWidth" , typeof ( float ) , typeof ( CustomizationScrollBar ) , 0f );
         public static readonly BindableProperty BorderColorProperty =
             Interfaces.IElement.CreateProperty( "BorderColor" , typeof ( Color ) , typeof ( CustomizationScrollBar ) , Color.FromRgba("#1C1B26") );
         public static readonly BindableProperty BarWidthProperty = Interfaces.IElement.CreateProperty( "BarWidth" , typeof ( float ) , typeof ( CustomizationScrollBar ) , 6f );
         public static readonly BindableProperty BarColorProperty = Interfaces.IElement.CreateProperty( "BarColor" , typeof ( Color ) , typeof ( CustomizationScrollBar ), Color.FromRgba("#1C1B26") );
         public static readonly BindableProperty SliderWidthProperty = Interfaces.IElement.CreateProperty( "SliderWidth" , typeof ( float ) , typeof ( CustomizationScrollBar ) , 6f );
         public static readonly BindableProperty SliderColorProperty = Interfaces.IElement.CreateProperty( "SliderColor" , typeof ( Color ) , typeof ( CustomizationScrollBar ) , Color.FromRgba("#38374D") );
         public double Value
         {
             get
             {
                 Debug.Verify( GetValue( ValueProperty ) is double );
                 return ( double ) GetValue( ValueProperty );
             }
             set => SetValue( ValueProperty , value );
         }
         public double TopSpacing
         {
             get
             {
                 Debug.Verify( GetValue( TopSpacingProperty ) is double);
                 return (double)GetValue(TopSpacingProperty);
             }
             set => SetValue(TopSpacingProperty, value);
         }

         public double BottomSpacing
         {
             get
             {
                 Debug.Verify( GetValue( BottomSpacingProperty ) is double);
                 return (double)GetValue(BottomSpacingProperty);
             }
             set => SetValue(BottomSpacingProperty, value);
         }
         
         public double Offset
         {
             get
             {
                 Debug.Verify( GetValue( OffsetProperty ) is double );
                 return ( double ) GetValue( OffsetProperty );
             }
             set => SetValue( OffsetProperty , value );
         }

         public float CornerRadius
         {
             get
             {
                 Debug.Verify( GetValue( CornerRadiusProperty ) is float );
                 return ( float ) GetValue( CornerRadiusProperty );
             }
             set => SetValue( CornerRadiusProperty , value );
         }

         public float BorderWidth
         {
             get
             {
                 Debug.Verify( GetValue( BorderWidthProperty ) is float );
                 return ( float ) GetValue( BorderWidthProperty );
             }
             set => SetValue( BorderWidthProperty , value );
         }

         public Color BorderColor
         {
             get
             {
                 Debug.Verify( GetValue( BorderColorProperty ) is Color );
                 return ( Color ) GetValue( BorderColorProperty );
             }
             set => SetValue( BorderColorProperty , value );
         }

         public float BarWidth
         {
             get
             {
                 Debug.Verify( GetValue( BarWidthProperty ) is float );
                 return ( float ) GetValue( BarWidthProperty );
             }
             set => SetValue( BarWidthProperty , value );
         }

         public Color BarColor
         {
             get
             {
                 Debug.Verify( GetValue( BarColorProperty ) is Color );
                 return ( Color ) GetValue( BarColorProperty );
             }
             set => SetValue( BarColorProperty , value );
         }

         public float SliderWidth
         {
             get
             {
                 Debug.Verify( GetValue( SliderWidthProperty ) is float );
                 return ( float ) GetValue( SliderWidthProperty );
             }
             set => SetValue( SliderWidthProperty , value );
         }

         public Color SliderColor
         {
             get
             {
                 Debug.Verify( GetValue( SliderColorProperty ) is Color );
                 return ( Color ) GetValue( SliderColorProperty );
             }
             set => SetValue( SliderColorProperty , value );
         }

         public void OnPropertyChanged()
         {
             Invalidate();
         }

         public void Draw( ICanvas canvas , RectF dirtyRect )
         {
             if ( m_RangeValue >= 1.0 )
                 return;
             RectF track = dirtyRect;
             double value = Value;
             value = Math.Clamp(value, 0, m_Orientation == BarOrientation.Horizontal ? m_FullSize.Width - dirtyRect.Width : m_FullSize.Height - dirtyRect.Height);
             track.X = m_Orientation == BarOrientation.Horizontal ? (float) (BorderWidth + TopSpacing) : ( dirtyRect.Width - BorderWidth * 2 - BarWidth ) / 2 + BorderWidth;
             track.Y = m_Orientation == BarOrientation.Horizontal ? ( dirtyRect.Height - BorderWidth * 2 - BarWidth ) / 2 + BorderWidth : (float) (BorderWidth + TopSpacing);
             track.Width = m_Orientation == BarOrientation.Horizontal?(float) (dirtyRect.Width - TopSpacing - BottomSpacing - BorderWidth * 2): BarWidth;
             track.Height = m_Orientation == BarOrientation.Horizontal ? BarWidth : (float) (dirtyRect.Height - TopSpacing - BottomSpacing - BorderWidth * 2);
             
             canvas.FillColor = BarColor;
             canvas.StrokeSize = BorderWidth;
             canvas.StrokeColor = BorderColor;

             canvas.FillRoundedRectangle( track , CornerRadius );
             canvas.DrawRoundedRectangle( track , CornerRadius );

             RectF slider = track;
             double offset = BorderWidth + Offset;
             offset *= 2;
             
             slider.X = m_Orientation == BarOrientation.Horizontal ?
                 (float) ( ( ( dirtyRect.Width - TopSpacing - BottomSpacing - offset ) * ( value / m_FullSize.Width ) + TopSpacing) + BorderWidth + Offset)
                     : ( dirtyRect.Width - BorderWidth * 2 - SliderWidth ) / 2 + BorderWidth;
             slider.Y = m_Orientation == BarOrientation.Horizontal ?
                 ( dirtyRect.Height - BorderWidth * 2 - SliderWidth ) / 2 + BorderWidth
                     : (float) ( ( ( dirtyRect.Height - TopSpacing - BottomSpacing - offset ) * ( value / m_FullSize.Height ) + TopSpacing) + BorderWidth + Offset);
             slider.Width = m_Orientation == BarOrientation.Horizontal ? (float) ( ( Width - TopSpacing - BottomSpacing - offset ) * m_RangeValue ) : SliderWidth;
             slider.Height = m_Orientation == BarOrientation.Horizontal ? SliderWidth : (float) ( ( Height - TopSpacing - BottomSpacing - offset ) * m_RangeValue );
             canvas.FillColor = SliderColor;
             canvas.FillRoundedRectangle( slider , CornerRadius * SliderWidth / ( m_Orientation == BarOrientation.Horizontal ? dirtyRect.Height : dirtyRect.Width ) );
         }
     }
}
