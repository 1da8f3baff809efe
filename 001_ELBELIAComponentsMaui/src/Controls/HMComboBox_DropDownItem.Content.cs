using ELBELIA.Components.Maui.Extensions;
using ELBELIA.Components.Maui.Interfaces;
using ELBELIA.Components.Maui.Models;
using ELBELIA.Debug;
using ObdeTix.Maui;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Graphics.Platform;
#if WINDOWS
using Microsoft.UI.Xaml.Media;
using System.Runtime.InteropServices.WindowsRuntime;
#endif
using Visibility = Microsoft.Maui.Visibility;
using IElement = ELBELIA.Components.Maui.Interfaces.IElement;

namespace ELBELIA.Components.Maui.Controls
{
    public partial class HMComboBox : ContentView, IBackElement
    {
        public partial class DropDownItem : GraphicsView, IDrawable, IFontElement
        {
            public static readonly BindableProperty ModelProperty = BindableProperty.Create(nameof( Model ), typeof( ItemModel ), typeof( DropDownItem ), new ItemModel( ), BindingMode.TwoWay,
                propertyChanged: ( bindable, oldvalue, newvalue ) =>
                {
                    HMDebug.Verify( bindable is DropDownItem , $"" );
                    var menuItem = (DropDownItem)bindable;
                    if( menuItem.IsLoaded )
                    {
                        HMDebug.Verify( oldvalue is ItemModel );
                        var model = (ItemModel)oldvalue;
                        model.PropertyChanged -= menuItem.ItemModelPropertyChanged;
                        HMDebug.Verify( newvalue is ItemModel );
                        model = (ItemModel)newvalue;
                        model.PropertyChanged += menuItem.ItemModelPropertyChanged;
                    }
                    menuItem.LoadResources( );
                    menuItem.Invalidate( );
                } );
            public static readonly BindableProperty SelectedItemColorProperty = IElement.CreateProperty( nameof( SelectedItemColor ), typeof( Color ), typeof( DropDownItem ), Color.FromRgba( "#38384133" ) );
            public static readonly BindableProperty BackColorProperty = IBackElement.BackColorProperty;
            public static readonly BindableProperty InternalPaddingProperty = IBackElement.InternalPaddingProperty;
            public static readonly BindableProperty DirectionProperty = IDropDownBox.DirectionProperty;
            public static readonly BindableProperty FontAttributesProperty = IFontElement.FontAttributesProperty;
            public static readonly BindableProperty FontColorProperty = IFontElement.FontColorProperty;
            public static readonly BindableProperty FontSizeProperty = IFontElement.FontSizeProperty;
            public static readonly BindableProperty FontFamilyProperty = IElement.CreateProperty( nameof( FontFamily ), typeof( string ), typeof( DropDownItem ), string.Empty );
            public static readonly BindableProperty FontWeightProperty = IElement.CreateProperty( nameof( FontWeight ), typeof( int ), typeof( DropDownItem ), 400 );
            public static readonly BindableProperty ItemColorFromProperty = BindableProperty.Create( nameof( ItemColorFrom ), typeof( Color ), typeof( DropDownItem ), Color.FromArgb( "#262533" ), BindingMode.TwoWay );
            public static readonly BindableProperty ItemColorToProperty = BindableProperty.Create( nameof( ItemColorTo ), typeof( Color ), typeof( DropDownItem ), Color.FromArgb( "#13121a" ), BindingMode.TwoWay );
            public static readonly BindableProperty EnableSelectionProperty = BindableProperty.Create( nameof( EnableSelection ), typeof( bool ), typeof( DropDownItem ), true, BindingMode.TwoWay,
                propertyChanged: ( BindableObject bindable, object oldValue, object newValue ) =>
                {
                    HMDebug.Verify( newValue is bool );
                    HMDebug.Verify( bindable is DropDownItem );
                    var b = (bool)newValue;
                    var pMenuItem = (DropDownItem)bindable;
                    pMenuItem.m_DrawFontColor = b ? pMenuItem.FontColor : pMenuItem.DisableFontColor;
                    pMenuItem.Invalidate( );
                } );
            public static readonly BindableProperty DisableFontColorProperty = BindableProperty.Create( nameof( DisableFontColor ), typeof( Color ), typeof( DropDownItem ), Color.FromArgb( "#868494" ), BindingMode.TwoWay );
            public static readonly BindableProperty HorizontalTextAlignmentProperty = IElement.CreateProperty( nameof( HorizontalTextAlignment ), typeof( HorizontalAlignment ), typeof( DropDownItem ), HorizontalAlignment.Left );
            public static readonly BindableProperty VerticalTextAlignmentProperty = IElement.CreateProperty( nameof( VerticalTextAlignment ), typeof( VerticalAlignment ), typeof( DropDownItem ), VerticalAlignment.Center );

            private static readonly Color SELECTED_FONT_COLOR = Color.FromArgb( "#8862ff" );
            private static readonly Color SELECTED_BACK_COLOR = Color.FromArgb( "#596506ff" );

            private void DrawIcon( ICanvas canvas,in RectF dirtyRect )
            {
                canvas.Antialias = true;

                if( m_pImage == null )
                {
                    if( Model == null || Model.IconColor!.Alpha <= 0 )
                    {
                        m_ImageSize = SizeF.Zero;
                        return;
                    }


                    float x = InternalPadding;
                    float y = ( dirtyRect.Height - 24 ) / 2;

                    x = SnapToPhysicalPixel( x );
                    y = SnapToPhysicalPixel( y );

                    // 實色背景
                    m_ImageSize = new SizeF( 24 );
                    canvas.FillColor = Model.IconColor;
                    canvas.FillEllipse( x, y, 24, 24 );

                    // 繪製 16x16 overlay 圖片（置中對齊）
                    if( m_pColorBadgeOverlayImage != null )
                    {
                        float overlayX = x + 4; //(24 - 16) / 2
                        float overlayY = y + 4;

                        overlayX = SnapToPhysicalPixel( overlayX );
                        overlayY = SnapToPhysicalPixel( overlayY );

                        canvas.DrawImage( m_pColorBadgeOverlayImage, overlayX, overlayY, 16, 16 );
                    }

                    return;
                }


                m_ImageSize = new SizeF( 24 );

                float imageX = InternalPadding;
                float imageY = ( dirtyRect.Height - m_ImageSize.Height ) / 2;

                // 將起始座標與大小精確於實體畫素
                imageX = SnapToPhysicalPixel( imageX );
                imageY = SnapToPhysicalPixel( imageY );
                float w = SnapToPhysicalPixel( m_ImageSize.Width );
                float h = SnapToPhysicalPixel( m_ImageSize.Height );

                canvas.DrawImage( m_pImage, imageX, imageY, w, h );
            }

            private void DrawText( ICanvas canvas, in RectF dirtyRect )
            {
                var boundsToClear = dirtyRect;
                if( boundsToClear.IsEmpty )
                    return;

                if( Model != null )
                {
                    float x = m_ImageSize.Width > 0 ? InternalPadding + m_ImageSize.Width + 4 : InternalPadding;
                    float y = 0;
                    float width = dirtyRect.Width - InternalPadding * 2 - ( m_ImageSize.Width > 0 ? m_ImageSize.Width + 4 : 0 );
                    float height = dirtyRect.Height;

                    canvas.FontSize = FontSize;
                    canvas.FontColor = m_bSelected ? SELECTED_FONT_COLOR : m_DrawFontColor;
                    var f = QuantumApp.AppFontManager.CreateFont( FontFamily, FontWeight );

                    canvas.Font = f;
                    canvas.DrawElideText2( Model!.TranslatedName + Model!.SuffixTranslatedName, x, y, width, height, f, FontSize, HorizontalTextAlignment, VerticalTextAlignment );
                }
            }

            public void OnPropertyChanged( )
            {
                Invalidate( );
            }

            private void ItemModelPropertyChanged( object? pSender, EventArgs eventArgs )
            {
                OnPropertyChanged( );
            }

            private void LoadResources( )
            {
                if( Model == null )
                    return;

                // 若有顏色，則處理 overlay 圖示
                if( Model.IconColor!.Alpha > 0 )
                {
                    m_pColorBadgeOverlayImage = HMComboBox.LoadImageWithSkiaHighQuality( COLOR_BADGE_OVERLAY_RESOURCE, COLOR_BADGE_OVERLAY_SIZE );
                }

                if( string.IsNullOrWhiteSpace( Model.Icon ) )
                {
                    m_pImage = null;
                    return;
                }

                m_pImage = HMComboBox.LoadImageWithSkiaHighQuality( Model.Icon!, COLOR_BADGE_ICON_SIZE );
            }

            public void SetModel( ItemModel model )
            {
                Model = model;
            }

            public void Select( )
            {
                m_bSelected = true;
            }

            protected virtual bool ShouldAnimateHover( )
            {
                return true;
            }

            protected virtual Color GetHoverBackColor( )
            {
                return ItemColorTo;
            }

            protected virtual Color GetNormalBackColor( )
            {
                return ItemColorFrom;
            }

            public ItemModel Model
            {
                get
                {
                    HMDebug.Verify( GetValue( ModelProperty ) is ItemModel );
                    return (ItemModel)GetValue( ModelProperty );
                }
                set { SetValue( ModelProperty, value ); }
            }

            public Color SelectedItemColor
            {
                get
                {
                    HMDebug.Verify( GetValue( SelectedItemColorProperty ) is Color );
                    return (Color)GetValue( SelectedItemColorProperty );
                }
                set { SetValue( SelectedItemColorProperty, value ); }
            }

            public Color BackColor
            {
                get
                {
                    HMDebug.Verify( GetValue( BackColorProperty ) is Color );
                    return (Color)GetValue( BackColorProperty );
                }
                set { SetValue( BackColorProperty, value ); }
            }

            public float InternalPadding
            {
                get
                {
                    HMDebug.Verify( GetValue( InternalPaddingProperty ) is float );
                    return (float)GetValue( InternalPaddingProperty );
                }
                set { SetValue( InternalPaddingProperty, value ); }
            }

            public ContextMenuDirection Direction
            {
                get
                {
                    HMDebug.Verify( GetValue( DirectionProperty ) is ContextMenuDirection );
                    return (ContextMenuDirection)GetValue( DirectionProperty );
                }
                set { SetValue( DirectionProperty, value ); }
            }

            public FontAttributes FontAttribute
            {
                get
                {
                    HMDebug.Verify( GetValue( FontAttributesProperty ) is FontAttributes );
                    return (FontAttributes)GetValue( FontAttributesProperty );
                }
                set { SetValue( FontAttributesProperty, value ); }
            }

            public Color FontColor
            {
                get
                {
                    HMDebug.Verify( GetValue( FontColorProperty ) is Color );
                    return (Color)GetValue( FontColorProperty );
                }
                set { SetValue( FontColorProperty, value ); }
            }

            public float FontSize
            {
                get
                {
                    HMDebug.Verify( GetValue( FontSizeProperty ) is float );
                    return (float)GetValue( FontSizeProperty );
                }
                set { SetValue( FontSizeProperty, value ); }
            }

            public string FontFamily
            {
                get
                {
                    HMDebug.Verify( GetValue( FontFamilyProperty ) is string );
                    return (string)GetValue( FontFamilyProperty );
                }
                set { SetValue( FontFamilyProperty, value ); }
            }

            public int FontWeight
            {
                get
                {
                    HMDebug.Verify( GetValue( FontWeightProperty ) is int );
                    return (int)GetValue( FontWeightProperty );
                }
                set { SetValue( FontWeightProperty, value ); }
            }

            public Color ItemColorFrom
            {
                get
                {
                    HMDebug.Verify( GetValue( ItemColorFromProperty ) is Color );
                    return (Color)GetValue( ItemColorFromProperty );
                }
                set { SetValue( ItemColorFromProperty, value ); }
            }

            public Color ItemColorTo
            {
                get
                {
                    HMDebug.Verify( GetValue( ItemColorToProperty ) is Color );
                    return (Color)GetValue( ItemColorToProperty );
                }
                set { SetValue( ItemColorToProperty, value ); }
            }

            public bool EnableSelection
            {
                get
                {
                    HMDebug.Verify( GetValue( EnableSelectionProperty ) is bool );
                    return (bool)GetValue( EnableSelectionProperty );
                }
                set { SetValue( EnableSelectionProperty, value ); }
            }

            public Color DisableFontColor
            {
                get
                {
                    HMDebug.Verify( GetValue( DisableFontColorProperty ) is Color );
                    return (Color)GetValue( DisableFontColorProperty );
                }
                set { SetValue( DisableFontColorProperty, value ); }
            }

            public HorizontalAlignment HorizontalTextAlignment
            {
                get
                {
                    HMDebug.Verify( GetValue( HorizontalTextAlignmentProperty ) is HorizontalAlignment );
                    return (HorizontalAlignment)GetValue( HorizontalTextAlignmentProperty );
                }
                set { SetValue( HorizontalTextAlignmentProperty, value ); }
            }

            public VerticalAlignment VerticalTextAlignment
            {
                get
                {
                    HMDebug.Verify( GetValue( VerticalTextAlignmentProperty ) is VerticalAlignment );
                    return (VerticalAlignment)GetValue( VerticalTextAlignmentProperty );
                }
                set { SetValue( VerticalTextAlignmentProperty, value ); }
            }
        }
    }
}
