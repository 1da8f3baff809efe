/*
 * A tab control that paints its header row of tab names on a SkiaSharp canvas and shows the
 * selected tab's content view in a scroll view below it. Show builds a two-row grid with the
 * canvas in a row of TabHeight and the scroll view filling the rest, and Close tears it down
 * again. A tab is chosen either by a pointer release, which is hit-tested against equal-width
 * header cells, or by setting CurrentIndex, whose change callback slides the indicator bar and
 * swaps the scroll view's content. The cell width and indicator position are kept in two fields
 * shared by painting, hit-testing, resizing and the animation. Changing ItemsSource moves the
 * PropertyChanged subscriptions from the old model list to the new one, so edits to a model
 * repaint the header.
 */
using System;
using System.Collections.Generic;

using ELBELIA.Components.Maui.Extensions;
using ELBELIA.Components.Maui.Interfaces;
using ELBELIA.Components.Maui.Models;

using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Layouts;
using Microsoft.Maui.Platform;

using SkiaSharp.Views.Maui;
using SkiaSharp.Views.Maui.Controls;

using static ELBELIA.Debug.HMDebug;

using Colors = Microsoft.Maui.Graphics.Colors;
using Extensions = SkiaSharp.Views.Maui.Extensions;
using GridLength = Microsoft.Maui.GridLength;
using GridUnitType = Microsoft.Maui.GridUnitType;
using PointerEventArgs = Microsoft.Maui.Controls.PointerEventArgs;
using ScrollBarVisibility = Microsoft.Maui.ScrollBarVisibility;
using SKPaint = SkiaSharp.SKPaint;
using SKPoint = SkiaSharp.SKPoint;
using SKRect = SkiaSharp.SKRect;
using SKTextAlign = SkiaSharp.SKTextAlign;
using SKTypeface = SkiaSharp.SKTypeface;
using IElement = ELBELIA.Components.Maui.Interfaces.IElement;

namespace ELBELIA.Components.Maui.Controls;

public class TabView: ContentView, ITabViewElement
{
   /// <summary>
   /// The callback does its work only once Content has been assigned, as Show does. Before that a
   /// new index is just stored, and Show later opens on ItemsSource[CurrentIndex].
   /// </summary>
   public static readonly BindableProperty CurrentIndexProperty =
      BindableProperty.Create(nameof(CurrentIndex),
                              typeof(int),
                              typeof(TabView),
                              0,
                              propertyChanged: (bindable, oldValue, newValue) =>
                                               {
                                                  Verify(bindable is TabView);
                                                  Verify(oldValue is int);
                                                  Verify(newValue is int);

                                                  if (((TabView)bindable).Content != null)
                                                     ((TabView)bindable).CurrentIndexChanged((int)oldValue, (int)newValue);
                                               });

   public static readonly BindableProperty FontSizeProperty         = IFontElement.FontSizeProperty;
   public static readonly BindableProperty FontWeightProperty       = ITabViewElement.FontWeightProperty;
   public static readonly BindableProperty TabColorProperty         = ITabViewElement.TabColorProperty;
   public static readonly BindableProperty SelectTabColorProperty   = ITabViewElement.SelectTabColorProperty;
   public static readonly BindableProperty FontColorProperty        = ITabViewElement.FontColorProperty;
   /// <summary>
   /// FontFamily is the one property declared here rather than taken from an interface. Its default
   /// is an empty string, and the painter passes it directly to SKTypeface.FromFamilyName.
   /// </summary>
   public static readonly BindableProperty FontFamilyProperty       = IElement.CreateProperty(nameof(FontFamily), typeof (string), typeof (TabView), string.Empty);
   public static readonly BindableProperty FontHighlightColorProperty = ITabViewElement.FontHighlightColorProperty;
   public static readonly BindableProperty TabHeightProperty        = ITabViewElement.TabHeightProperty;
   public static readonly BindableProperty TabIndicatorHeightProperty = ITabViewElement.TabIndicatorHeightProperty;
   public static readonly BindableProperty TabUnderLineHeightProperty = ITabViewElement.TabUnderLineHeightProperty;
   public static readonly BindableProperty AnimationDurationProperty = ITabViewElement.AnimationDurationProperty;
   public static readonly BindableProperty VerticalScrollBarVisibilityProperty = ITabViewElement.VerticalScrollBarVisibilityProperty;
   public static readonly BindableProperty HorizontalScrollBarVisibilityProperty = ITabViewElement.HorizontalScrollBarVisibilityProperty;

   /// <summary>
   /// The defaultValueCreator gives each TabView its own list instead of one shared default.
   /// Mutating that list in place does not run OnItemsSourceChanged, which is why Clear calls
   /// ItemsSourceChanged itself.
   /// </summary>
   public static readonly BindableProperty ItemsSourceProperty =
      BindableProperty.Create(nameof(ItemsSource),
                              typeof(List<TabViewModel>),
                              typeof(TabView),
                              null,
                              propertyChanged: OnItemsSourceChanged,
                              defaultValueCreator: _ => new List<TabViewModel>());

   public static readonly BindableProperty OnlyShowTabHeadProperty = ITabViewElement.OnlyShowTabHeadProperty;

   /// <summary>
   /// Width of one header cell, equal to Width / ItemsSource.Count. For example, Width 300 with 3
   /// tabs gives 100.
   /// </summary>
   private float                  m_TabItemWidth;
   /// <summary>
   /// Left edge of the selected-tab indicator. At rest it equals m_TabItemWidth * CurrentIndex;
   /// while the animation runs it holds an in-between value.
   /// </summary>
   private float                  m_TabIndicatorX;
   /// <summary>
   /// Set together with m_pScrollView by Show and cleared together by Close. OnPropertyChanged()
   /// verifies that the two are both null or both set.
   /// </summary>
   private SKCanvasView?          m_pSKCanvasView;
   private ScrollView?            m_pScrollView;
   /// <summary>
   /// Raised from CurrentIndexChanged after the scroll view content has already been swapped to the
   /// new tab.
   /// </summary>
   public  CurrentTabChangedHandler? CurrentTabChanged;
   public  delegate void          CurrentTabChangedHandler(int index);

   #region Operator

   /// <summary>
   /// Preconditions: at least one item, and not already shown (Close must run before a second
   /// Show). Cell width is first computed at paint time or on the next size change.
   /// </summary>
   public void Show()
   {
      Verify(ItemsSource.Count != 0);
      Verify(m_pSKCanvasView == null);
      Verify(m_pScrollView   == null);

      m_pSKCanvasView = new SKCanvasView();
      m_pSKCanvasView.PaintSurface += OnTabViewPaintSurface;

      var pTapGestureRecognizer = new PointerGestureRecognizer();
      pTapGestureRecognizer.PointerReleased += OnPointerReleased;
      m_pSKCanvasView.GestureRecognizers.Add(pTapGestureRecognizer);

      // WidthRequest is taken from the current Width only once. Later size changes just recompute
      // the cell geometry in OnSizeChanged.
      m_pSKCanvasView.WidthRequest = Width;

      m_pScrollView = new ScrollView
                      {
                         VerticalScrollBarVisibility   = VerticalScrollBarVisibility,
                         HorizontalScrollBarVisibility = HorizontalScrollBarVisibility,
                         HorizontalOptions             = LayoutOptions.FillAndExpand,
                         VerticalOptions               = LayoutOptions.FillAndExpand,
                         Content                       = ItemsSource[CurrentIndex].pTabView
                      };

      var pGrid = new Grid
                  {
                     RowDefinitions =
                     {
                        new RowDefinition { Height = TabHeight },
                        new RowDefinition { Height = new GridLength( 1, GridUnitType.Star ) }
                     }
                  };

      // Subscribed here and removed in Close, so Show and Close must stay paired.
      SizeChanged += OnSizeChanged;
      pGrid.Add(m_pSKCanvasView, 0, 0);
      pGrid.Add(m_pScrollView,   0, 1);

      Content = pGrid;
   }

   /// <summary>
   /// Only the views are dropped; ItemsSource and CurrentIndex are kept, so a later Show rebuilds
   /// on the same tab. While closed, index changes neither animate nor swap content.
   /// </summary>
   public void Close()
   {
      SizeChanged    -= OnSizeChanged;
      m_pScrollView = null;
      m_pSKCanvasView = null;
      Content        = null;
   }

   /// <summary>
   /// Verify checks that the index is in range and that the model has a view before returning it.
   /// </summary>
   public ContentView GetTabView(int index)
   {
      Verify(index >= 0);
      Verify(index < ItemsSource.Count);

      var pView = ItemsSource[index].pTabView;
      Verify(pView != null);

      return pView;
   }

   public int Count()
   {
      return ItemsSource.Count;
   }

   /// <summary>
   /// CurrentIndex is reset before the list is emptied. If the control is shown,
   /// CurrentIndexChanged therefore still runs against the full list and animates toward tab 0.
   /// ItemsSourceChanged then clears the content and zeroes the geometry.
   /// </summary>
   public void Clear()
   {
      m_TabIndicatorX      = 0;
      m_TabItemWidth       = 0;
      CurrentIndex         = 0;
      ItemsSource.Clear();
      ItemsSourceChanged();
   }

   /// <summary>
   /// Any running slide is stopped and the indicator snaps to the current tab at the new size. For
   /// example, Width 400 with 4 tabs at index 2 gives cell width 100 and indicator X 200.
   /// </summary>
   private void OnSizeChanged( object? sender, EventArgs e )
   {
      if( m_pSKCanvasView == null )
         return;

      Verify(ItemsSource.Count >=1);

      m_pSKCanvasView.AbortAnimation("Animation");

      m_TabItemWidth = (float)Width / ItemsSource.Count;
      m_TabIndicatorX = m_TabItemWidth * CurrentIndex;
      m_pSKCanvasView.InvalidateSurface();
   }

   /// <summary>
   /// Runs only while shown. The indicator is tweened from oldValue * m_TabItemWidth to newValue *
   /// m_TabItemWidth, so with 100-wide cells going from 0 to 2 slides X from 0 to 200. The content
   /// is swapped at once rather than when the slide ends.
   /// </summary>
   private void CurrentIndexChanged( int         oldValue,
                                     int         newValue )
   {
      if( m_pSKCanvasView == null )
         return;

      // When the User switches TabView
      Verify(newValue >= 0);
      Verify(oldValue >= 0);

      // Aborting first keeps an earlier, unfinished slide from writing m_TabIndicatorX alongside
      // the new one.
      m_pSKCanvasView.AbortAnimation("Animation");

      Verify(newValue < ItemsSource.Count);
      Verify(ItemsSource.Count > 0);
      Verify(m_pScrollView != null);

      var pAnimation = new Animation(v =>
                                     {
                                        m_TabIndicatorX = (float)v;
                                        m_pSKCanvasView?.InvalidateSurface();
                                     },
                                     oldValue * m_TabItemWidth,
                                     newValue * m_TabItemWidth);

      // The owner and name must match the AbortAnimation calls so they can cancel this slide. It
      // updates every 16 ms for AnimationDuration milliseconds.
      pAnimation.Commit(m_pSKCanvasView, "Animation", rate: 16, length: AnimationDuration);
      m_pScrollView.Content = ItemsSource[newValue].pTabView;
      CurrentTabChanged?.Invoke(newValue);
   }

   /// <summary>
   /// A change in IsEnabled repaints because the header text alpha depends on it. A hidden control
   /// skips the repaint.
   /// </summary>
   protected override void OnPropertyChanged( string? propertyName = null )
   {
      if( propertyName == nameof(IsEnabled)
          && IsVisible )
         m_pSKCanvasView?.InvalidateSurface();

      base.OnPropertyChanged( propertyName );
   }

   /// <summary>
   /// Recomputes the cell width on every paint, so it stays current even before any SizeChanged has
   /// fired.
   /// </summary>
   private void OnTabViewPaintSurface( object? sender, SkiaSharp.Views.Maui.SKPaintSurfaceEventArgs e )
   {
      m_TabItemWidth = (float)Width / ItemsSource.Count;

      var      pCanvas   = e.Surface.Canvas;
      pCanvas.Clear();

      // Converts device-independent units to surface pixels so all later drawing can use layout
      // units. For example, a 900-pixel surface over a Bounds width of 300 gives a scale of 3.
      var scale = (float)(e.Info.Width / Bounds.Width);
      pCanvas.Scale( scale );

      Verify(scale > 0);

      var rect = new SKRect( e.Info.Rect.Left,
                             e.Info.Rect.Top,
                             (float)Bounds.Width,
                             (float)Bounds.Height );

      var sKPaint = new SKPaint
                    {
                       IsAntialias   = true,
                       FilterQuality = SkiaSharp.SKFilterQuality.High,
                       TextSize      = FontSize,
                       TextAlign     = SKTextAlign.Center,
                       Typeface      = SKTypeface.FromFamilyName(FontFamily, (SkiaSharp.SKFontStyleWeight)FontWeight, SkiaSharp.SKFontStyleWidth.Normal, SkiaSharp.SKFontStyleSlant.Upright)
                    };

      Verify(sKPaint.Typeface != null, "Please check font-family name is correct.");

      // Each name is drawn into its own cell of width m_TabItemWidth and height TabHeight. The
      // current tab uses FontHighlightColor, and every name is drawn at half alpha (128) when the
      // control is disabled. Text colour follows CurrentIndex immediately, while the bar below
      // follows the animated m_TabIndicatorX.
      for( var i = 0; i < ItemsSource.Count; i++ )
      {
         sKPaint.Color = CurrentIndex == i ?
                            FontHighlightColor.ToSKColor() :
                            FontColor.ToSKColor();

         sKPaint.Color = sKPaint.Color
            .WithAlpha( IsEnabled ?
                           (byte)255 :
                           (byte)128 );

         pCanvas.DrawElideText( ItemsSource[ i ].Name,
                                sKPaint,
                                m_TabItemWidth * i,
                                0,
                                m_TabItemWidth,
                                TabHeight );
      }

      // LineView
      sKPaint.Color = TabColor.ToSKColor();
      // Full-width underline along the bottom of the header band, TabUnderLineHeight tall. It is
      // drawn before the indicator so the indicator paints over it.
      pCanvas.DrawRect( new SKRect( 0, TabHeight - TabUnderLineHeight, rect.Width, TabHeight ), sKPaint );

      // Draw Select
      sKPaint.Color = SelectTabColor.ToSKColor();
      // Indicator bar, one cell wide and TabIndicatorHeight tall, also aligned to the bottom of
      // the header band.
      pCanvas.DrawRect( new SKRect( m_TabIndicatorX,
                                    TabHeight - TabIndicatorHeight,
                                    m_TabIndicatorX + m_TabItemWidth,
                                    TabHeight ),
                        sKPaint );
   }

   /// <summary>
   /// Releases are ignored while disabled. The position is taken relative to the TabView, whose
   /// top-left matches the header row.
   /// </summary>
   private void OnPointerReleased( object? sender, PointerEventArgs e )
   {
      if (!IsEnabled)
         return;
      
      var pPoint = e.GetPosition( this );
      Verify(pPoint != null);

      SelectTabItemAt( pPoint.Value.ToSKPoint() );
   }

   /// <summary>
   /// Cells span y from 0 to TabHeight and step by m_TabItemWidth across. A point outside every
   /// cell leaves the index unchanged. Assigning CurrentIndex triggers CurrentIndexChanged only
   /// when the value actually differs, since BindableProperty skips the callback for an equal
   /// value.
   /// </summary>
   private void SelectTabItemAt( SKPoint location )
   {
      Verify( ItemsSource.Count != 0 );
      var pRect = new SKRect( 0, 0, m_TabItemWidth, TabHeight );

      for( var i = 0; i < ItemsSource.Count; i++ )
      {
         pRect.Left  = m_TabItemWidth * i;
         pRect.Right = pRect.Left     + m_TabItemWidth;

         if( pRect.Contains( location ) )
         {
            CurrentIndex = i;

            return;
         }
      }
   }

   /// <summary>
   /// Repaint helper, which does nothing while the control is not shown.
   /// </summary>
   private void OnPropertyChanged()
   {
      if( m_pSKCanvasView == null )
      {
         Verify(m_pScrollView == null);

         return;
      }

      Verify(m_pScrollView != null);

      m_pSKCanvasView.InvalidateSurface();
   }

   /// <summary>
   /// Repaints when any subscribed TabViewModel reports a change, such as a renamed tab.
   /// </summary>
   private void ItemModelPropertyChanged( object? pSender, EventArgs eventArgs )
   {
      OnPropertyChanged();
   }

   /// <summary>
   /// Clamps the index into range first, which goes through the property and so can animate if
   /// shown. For example, index 4 with a new 3-item list becomes 2, and an empty list gives 0. The
   /// shown content and geometry are then refreshed; the zero-count branch avoids dividing by zero.
   /// </summary>
   private void ItemsSourceChanged()
   {
      if ( ItemsSource.Count == 0 )
         CurrentIndex = 0;
      else if (  CurrentIndex >= ItemsSource.Count )
         CurrentIndex = ItemsSource.Count - 1;

      if ( m_pScrollView != null )
      {
         m_pScrollView.Content = ItemsSource.Count == 0 ? null : ItemsSource[CurrentIndex].pTabView;
         m_TabItemWidth        = ItemsSource.Count == 0 ? 0 : (float)Width / ItemsSource.Count;
         m_TabIndicatorX       = m_TabItemWidth * CurrentIndex;
      }

      OnPropertyChanged();
   }

   /// <summary>
   /// Unsubscribes the handler from every old model before subscribing it to every new one, so a
   /// model moved between lists is not hooked twice by this view.
   /// </summary>
   private static void OnItemsSourceChanged( BindableObject bindable,
                                             object?       oldValue,
                                             object?       newValue )
   {
      Verify(bindable is TabView);
      var pTabView = (TabView)bindable;

      // Clear
      Verify( oldValue is List<TabViewModel> );

      foreach( var pItem in (List<TabViewModel>)oldValue )
         pItem.PropertyChanged -= pTabView.ItemModelPropertyChanged;

      // Add new
      Verify( newValue is List<TabViewModel> );

      foreach( var pItem in (List<TabViewModel>)newValue )
         pItem.PropertyChanged += pTabView.ItemModelPropertyChanged;

      pTabView.ItemsSourceChanged();
   }

   #endregion Operator

   #region Properties

   /// <summary>
   /// Every getter below verifies the stored type before casting. Setters go through SetValue, so
   /// registered change callbacks still run.
   /// </summary>
   public int CurrentIndex
   {
      get
      {
         Verify(GetValue(CurrentIndexProperty) is int);

         return (int)GetValue( CurrentIndexProperty );
      }
      set => SetValue( CurrentIndexProperty, value );
   }

   public float FontSize
   {
      get
      {
         Verify(GetValue(FontSizeProperty) is float);

         return (float)GetValue( FontSizeProperty );
      }
      set => SetValue( FontSizeProperty, value );
   }

   public int FontWeight
   {
      get
      {
         Verify(GetValue(FontWeightProperty) is int);

         return (int)GetValue( FontWeightProperty );
      }
      set => SetValue( FontWeightProperty, value );
   }

   public Color TabColor
   {
      get
      {
         Verify(GetValue(TabColorProperty) is Color);

         return (Color)GetValue( TabColorProperty );
      }
      set => SetValue( TabColorProperty, value );
   }

   public Color SelectTabColor
   {
      get
      {
         Verify(GetValue(SelectTabColorProperty) is Color);

         return (Color)GetValue( SelectTabColorProperty );
      }
      set => SetValue( SelectTabColorProperty, value );
   }

   public Color FontColor
   {
      get
      {
         Verify(GetValue(FontColorProperty) is Color);

         return (Color)GetValue( FontColorProperty );
      }
      set => SetValue( FontColorProperty, value );
   }

   public string FontFamily
   {
      get
      {
         Verify(GetValue(FontFamilyProperty) is string);

         return (string)GetValue( FontFamilyProperty );
      }
      set => SetValue( FontFamilyProperty, value );
   }

   public Color FontHighlightColor
   {
      get
      {
         Verify(GetValue(FontHighlightColorProperty) is Color);

         return (Color)GetValue( FontHighlightColorProperty );
      }
      set => SetValue( FontHighlightColorProperty, value );
   }

   public float TabHeight
   {
      get
      {
         Verify(GetValue(TabHeightProperty) is float);

         return (float)GetValue( TabHeightProperty );
      }
      set => SetValue( TabHeightProperty, value );
   }

   public float TabIndicatorHeight
   {
      get
      {
         Verify(GetValue(TabIndicatorHeightProperty) is float);

         return (float)GetValue( TabIndicatorHeightProperty );
      }
      set => SetValue( TabIndicatorHeightProperty, value );
   }

   public float TabUnderLineHeight
   {
      get
      {
         Verify(GetValue(TabUnderLineHeightProperty) is float);

         return (float)GetValue( TabUnderLineHeightProperty );
      }
      set => SetValue( TabUnderLineHeightProperty, value );
   }

   /// <summary>
   /// Passed as the animation length in milliseconds.
   /// </summary>
   public uint AnimationDuration
   {
      get
      {
         Verify(GetValue(AnimationDurationProperty) is uint);

         return (uint)GetValue( AnimationDurationProperty );
      }
      set => SetValue( AnimationDurationProperty, value );
   }

   public ScrollBarVisibility VerticalScrollBarVisibility
   {
      get
      {
         Verify(GetValue(VerticalScrollBarVisibilityProperty) is ScrollBarVisibility);

         return (ScrollBarVisibility)GetValue( VerticalScrollBarVisibilityProperty );
      }
      set => SetValue( VerticalScrollBarVisibilityProperty, value );
   }

   public ScrollBarVisibility HorizontalScrollBarVisibility
   {
      get
      {
         Verify(GetValue(HorizontalScrollBarVisibilityProperty) is ScrollBarVisibility);

         return (ScrollBarVisibility)GetValue( HorizontalScrollBarVisibilityProperty );
      }
      set => SetValue( HorizontalScrollBarVisibilityProperty, value );
   }

   public List<TabViewModel> ItemsSource
   {
      get
      {
         Verify(GetValue(ItemsSourceProperty) is List<TabViewModel>);

         return (List<TabViewModel>)GetValue( ItemsSourceProperty );
      }
      set => SetValue( ItemsSourceProperty, value );
   }

   public bool OnlyShowTabHead
   {
      get
      {
         Verify(GetValue(OnlyShowTabHeadProperty) is bool);

         return (bool)GetValue( OnlyShowTabHeadProperty );
      }
      set => SetValue( OnlyShowTabHeadProperty, value );
   }

   #endregion Properties
}
