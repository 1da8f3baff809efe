using ELBELIA.Components.Maui.Interfaces;
using ELBELIA.Components.Maui.Models;
using System.Collections;
using ELBELIA.Debug;
using Microsoft.Maui.Layouts;
using CornerRadius = Microsoft.Maui.CornerRadius;
#if __APPLE__
using UIKit;
using CGSize = CoreGraphics.CGSize;
using Microsoft.Maui.Platform;
#elif WINDOWS
using Microsoft.UI.Xaml.Shapes;
using Microsoft.Maui.Platform;
#elif ANDROID
using Android.Content;
using Android.Views;
using AndroidX.AppCompat.Widget;
using Color = Android.Graphics.Color;
using Microsoft.Maui.Platform;
using Point = Microsoft.Maui.Graphics.Point;
#endif
using IElement = ELBELIA.Components.Maui.Interfaces.IElement;
#pragma warning disable IDE0130
#pragma warning disable CS0168
namespace ELBELIA.Components.Maui.Controls
{
    using Debug = ELBELIA.Debug.HMDebug;
    #region HMComboBox
    public partial class HMComboBox : ContentView, IBackElement, IElement
    {
        #region HMBox
        private partial class HMBox : GraphicsView, IDrawable, IElement
        {
            #region Members
            private static readonly Color FROM_COLOR_NORMAL = Color.FromArgb( "#1C1B26" );
            private static readonly Color TO_COLOR_NORMAL = Color.FromArgb( "#262533" );
            private static readonly Color CLICK_COLOR_NORMAL = Color.FromArgb( "#38374d" );
            private static readonly Color TOUCH_UP_COLOR_NORMAL = Color.FromArgb( "#1C1B26" );
            private static readonly Color CLICK_BORDER_COLOR = Color.FromArgb( "#8862FF" );
            #endregion

            #region BindableProperty
            public static readonly BindableProperty BackColorFromProperty = BindableProperty.Create( "BackColorFrom",
                typeof( Color ),
                typeof( HMBox ),
                Color.FromArgb( "#41269c" ),
                BindingMode.TwoWay,
                null,
                propertyChanged: ( bindable, _, newvalue ) =>
                {
                    Debug.Verify( bindable is HMBox );
                    Debug.Verify( newvalue is Color );
                    HMBox box = (HMBox)bindable;
                    box.m_FromColor = (Color)newvalue;
                    if( box.m_pComboBox?.IsBackColorGradient ?? false ) {
                        box.InitAnimation();
                    }
                    box.Invalidate();
                } );

            public Color BackColorFrom
            {
                get
                {
                    Debug.Verify( GetValue( BackColorFromProperty ) is Color );
                    return (Color)GetValue( BackColorFromProperty );
                }
                set
                {
                    SetValue( BackColorFromProperty, value );
                }
            }

            public static readonly BindableProperty BackColorToProperty = BindableProperty.Create( "BackColorTo",
                typeof( Color ),
                typeof( HMBox ),
                Color.FromArgb( "#311e6d" ),
                BindingMode.TwoWay,
                null,
                propertyChanged: ( bindable, _, newvalue ) =>
                {
                    Debug.Verify( bindable is HMBox );
                    Debug.Verify( newvalue is Color );
                    HMBox box = (HMBox)bindable;
                    box.m_ToColor = (Color)newvalue;
                    if( box.m_pComboBox?.IsBackColorGradient ?? false ) {
                        box.InitAnimation();
                    }
                    box.Invalidate();
                } );

            public Color BackColorTo
            {
                get
                {
                    Debug.Verify( GetValue( BackColorToProperty ) is Color );
                    return (Color)GetValue( BackColorToProperty );
                }
                set
                {
                    SetValue( BackColorToProperty, value );
                }
            }

            public static readonly BindableProperty CornerRadiusProperty = IBackElement.CornerRadiusProperty;

            public float CornerRadius
            {
                get
                {
                    Debug.Verify( GetValue( CornerRadiusProperty ) is float );
                    return (float)GetValue( CornerRadiusProperty );
                }
                set
                {
                    SetValue( CornerRadiusProperty, value );
                }
            }

            public static readonly BindableProperty HorizontalTextAlignmentProperty = IElement.CreateProperty( "HorizontalTextAlignment",
                typeof( HorizontalAlignment ),
                typeof( HMBox ),
                HorizontalAlignment.Left );

            public HorizontalAlignment HorizontalTextAlignment
            {
                get
                {
                    Debug.Verify( GetValue( HorizontalTextAlignmentProperty ) is HorizontalAlignment );
                    return (HorizontalAlignment)GetValue( HorizontalTextAlignmentProperty );
                }
                set
                {
                    SetValue( HorizontalTextAlignmentProperty, value );
                }
            }

            public static readonly BindableProperty VerticalTextAlignmentProperty = IElement.CreateProperty( "VerticalTextAlignment",
                typeof( VerticalAlignment ),
                typeof( HMBox ),
                VerticalAlignment.Center );

            public VerticalAlignment VerticalTextAlignment
            {
                get
                {
                    Debug.Verify( GetValue( VerticalTextAlignmentProperty ) is VerticalAlignment );
                    return (VerticalAlignment)GetValue( VerticalTextAlignmentProperty );
                }
                set
                {
                    SetValue( VerticalTextAlignmentProperty, value );
                }
            }
            #endregion
        }
        #endregion

        #region HMDropDownBox
        private partial class HMDropDownBox : ContentView, IDropDownBox, IElement
        {
            public Action<object, ItemModel> SelectionChanged;
            public Action<object, ItemModel> UISelectionChanged;
            public Action ResizeMenuSize;

            private DropDownItem m_pSelectedItem = null;

            private readonly Border m_Border = new Border();
            private readonly HMScrollView m_ScrollView = new HMScrollView();
            private readonly StackLayout m_StackLayout = new StackLayout();

            public HMDropDownBox()
            {
                BindingContext = this;
                Content = m_Border;
                m_Border.Content = m_ScrollView;
                m_Border.Stroke = BorderColor;
                m_Border.StrokeThickness = 1;
                m_ScrollView.HorizontalOptions = LayoutOptions.Fill;
                m_ScrollView.VerticalOptions = LayoutOptions.Fill;
                m_ScrollView.MainArea = m_StackLayout;
                m_ScrollView.VerticalBarWidth = 3;
                m_ScrollView.VerticalSliderWidth = 3;
                m_ScrollView.VerticalScrollBarWidth = 11;
                m_ScrollView.BackgroundColor = ItemColorFrom;
                m_ScrollView.HorizontalScrollBarVisible = false;
                m_Border.StrokeShape = new Microsoft.Maui.Controls.Shapes.RoundRectangle()
                {
                    HorizontalOptions = LayoutOptions.Fill,
                    VerticalOptions = LayoutOptions.Fill,
                    CornerRadius = CornerRadius
                };
                m_ScrollView.SetBinding( ItemsView.EmptyViewProperty, "EmptyView" );
                this.SetBinding( MaximumHeightRequestProperty, "DropDownMaxHeight" );
            }

            #region Public Method
            public void RefreshView()
            {
                RefreshDataView();
                RefreshHeightRequest();
            }
            #endregion

            #region Private Method
            private void SelectedChanged( object sender, ItemModel model )
            {
                if( model.Name == SelectedKey ) {
                    SelectionChanged?.Invoke( this, model );
                }
                SelectedKey = model.Name;

                if( m_pSelectedItem != null && m_pSelectedItem != sender ) {
                    m_pSelectedItem.PlayUnSelectedItem();
                }
                m_pSelectedItem = sender as DropDownItem;
            }
            private void UISelectedChanged( object sender, ItemModel model )
            {
                UISelectionChanged?.Invoke( this, model );
            }

            public void ClearDropDownItems()
            {
                foreach( var child in m_StackLayout.Children ) {
                    if( child is not DropDownItem item ) {
                        continue;
                    }
                    item.RemoveSubscription();
                    item.SelectionChanged -= SelectedChanged;
                    item.UISelectionChanged -= UISelectedChanged;
                }
            }

            public void RefreshHeightRequest()
            {
                if( ItemsSource != null ) {
                    Debug.Verify( ItemsSource is ICollection );
                    int count = ((ICollection)ItemsSource).Count;
                    HeightRequest = MathF.Max(
                        MathF.Min( count * RowHeight, DropDownMaxHeight ),
                        RowHeight )
                            + m_Border.StrokeThickness * 2;
                    if( count == 0 ) {
                        SelectedKey = string.Empty;
                    }
                }
            }

            private void CreateEmptyView()
            {
                var label = new Label()
                {
                    Text = "No items to display.",
                    BindingContext = this,
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalTextAlignment = TextAlignment.Center,
                };
                label.SetBinding( Label.FontSizeProperty, "FontSize" );
                label.SetBinding( Label.TextColorProperty, "FontColor" );
                label.SetBinding( Label.FontAttributesProperty, "FontAttribute" );
                label.SetBinding( Label.HeightRequestProperty, "RowHeight" );

                EmptyView = label;
            }

            private void RefreshDataView()
            {
                if( ItemsSource != null ) {
                    m_StackLayout.Children.Clear();
                    HMComboBox comboBox = BindingContext as HMComboBox;
                    foreach( ItemModel model in ItemsSource ) {
                        DropDownItem item = comboBox?.CreateDropDownItem() ?? new DropDownItem();
                        item.HeightRequest = RowHeight;
                        item.ItemColorFrom = ItemColorFrom;
                        item.ItemColorTo = ItemColorTo;
                        item.FontFamily = ContextFontFamily;
                        item.FontWeight = ContextFontWeight;
                        item.FontSize = ContextFontSize;
                        item.HorizontalTextAlignment = HorizontalTextAlignment;
                        item.VerticalTextAlignment = VerticalTextAlignment;
                        item.InitAnimation();

                        item.SelectionChanged += SelectedChanged;
                        item.UISelectionChanged += UISelectedChanged;
                        item.EnableSelection = IsItemEnableSelection( model );

                        if( model.Name == SelectedKey ) {
                            item.Select();
                            m_pSelectedItem = item;
                        }

                        item.SetModel( model );
                        item.AddSubscription();
                        m_StackLayout.Add( item );
                    }
                    if( m_StackLayout.Children.Count == 0 ) {
                        Debug.Verify( EmptyView is View );
                        m_StackLayout.Add( (View)EmptyView );
                    }
                }
            }

            private bool IsItemEnableSelection( ItemModel item )
            {
                bool isEnable = true;

                if( DisableSelectItems != null ) {
                    foreach( var disableItem in DisableSelectItems ) {
                        if( disableItem.Equals( item.Name ) ) {
                            isEnable = false;
                            break;
                        }
                    }
                }
                return isEnable;
            }

            #endregion

            #region BindableProperty

            public float InternalPadding
            {
                get
                {
                    Debug.Verify( GetValue( InternalPaddingProperty ) is float );
                    return (float)GetValue( InternalPaddingProperty );
                }
                set
                {
                    SetValue( InternalPaddingProperty, value );
                }
            }

            public FontAttributes FontAttribute
            {
                get
                {
                    Debug.Verify( GetValue( FontAttributesProperty ) is FontAttributes );
                    return (FontAttributes)GetValue( FontAttributesProperty );
                }
                set
                {
                    SetValue( FontAttributesProperty, value );
                }
            }
            public Color FontColor
            {
                get
                {
                    Debug.Verify( GetValue( FontColorProperty ) is Color );
                    return (Color)GetValue( FontColorProperty );
                }
                set
                {
                    SetValue( FontColorProperty, value );
                }
            }

            public float FontSize
            {
                get
                {
                    Debug.Verify( GetValue( FontSizeProperty ) is float );
                    return (float)GetValue( FontSizeProperty );
                }
                set
                {
                    SetValue( FontSizeProperty, value );
                }
            }

            public float ContextFontSize
            {
                get
                {
                    Debug.Verify( GetValue( ContextFontSizeProperty ) is float );
                    return (float)GetValue( ContextFontSizeProperty );
                }
                set
                {
                    SetValue( ContextFontSizeProperty, value );
                }
            }

            public string FontFamily
            {
                get
                {
                    Debug.Verify( GetValue( FontFamilyProperty ) is string ); ;
                    return (string)GetValue( FontFamilyProperty );
                }
                set
                {
                    SetValue( FontFamilyProperty, value );
                }
            }

            public string ContextFontFamily
            {
                get
                {
                    Debug.Verify( GetValue( ContextFontFamilyProperty ) is string );
                    return (string)GetValue( ContextFontFamilyProperty );
                }
                set
                {
                    SetValue( ContextFontFamilyProperty, value );
                }
            }

            public int ContextFontWeight
            {
                get
                {
                    Debug.Verify( GetValue( ContextFontWeightProperty ) is int );
                    return (int)GetValue( ContextFontWeightProperty );
                }
                set
                {
                    SetValue( ContextFontWeightProperty, value );
                }
            }

            public Color SelectedItemColor
            {
                get
                {
                    Debug.Verify( GetValue( SelectedItemColorProperty ) is Color );
                    return (Color)GetValue( SelectedItemColorProperty );
                }
                set
                {
                    SetValue( SelectedItemColorProperty, value );
                }
            }

            public Color ItemBackColor
            {
                get
                {
                    Debug.Verify( GetValue( ItemBackColorProperty ) is Color );
                    return (Color)GetValue( ItemBackColorProperty );
                }
                set
                {
                    SetValue( ItemBackColorProperty, value );
                }
            }

            public DataTemplate ItemTemplate
            {
                get
                {
                    Debug.Verify( GetValue( ItemTemplateProperty ) is DataTemplate
                        || GetValue( ItemTemplateProperty ) is null );
                    return (DataTemplate)GetValue( ItemTemplateProperty );
                }
                set
                {
                    SetValue( ItemTemplateProperty, value );
                }
            }

            public float RowHeight
            {
                get
                {
                    Debug.Verify( GetValue( RowHeightProperty ) is float );
                    return (float)GetValue( RowHeightProperty );
                }
                set
                {
                    SetValue( RowHeightProperty, value );
                }
            }

            public Color BorderColor
            {
                get
                {
                    Debug.Verify( GetValue( BorderColorProperty ) is Color );
                    return (Color)GetValue( BorderColorProperty );
                }
                set
                {
                    SetValue( BorderColorProperty, value );
                }
            }

            public Color DropDownBackColor
            {
                get
                {
                    Debug.Verify( GetValue( DropDownBackColorProperty ) is Color );
                    return (Color)GetValue( DropDownBackColorProperty );
                }
                set
                {
                    SetValue( DropDownBackColorProperty, value );
                }
            }

            public float DropDownMaxHeight
            {
                get
                {
                    Debug.Verify( GetValue( DropDownMaxHeightProperty ) is float );
                    return (float)GetValue( DropDownMaxHeightProperty );
                }
                set
                {
                    SetValue( DropDownMaxHeightProperty, value );
                }
            }

            public ContextMenuDirection Direction
            {
                get
                {
                    Debug.Verify( GetValue( DirectionProperty ) is ContextMenuDirection );
                    return (ContextMenuDirection)GetValue( DirectionProperty );
                }
                set
                {
                    SetValue( DirectionProperty, value );
                }
            }

            public IEnumerable ItemsSource
            {
                get
                {
                    Debug.Verify( GetValue( ItemsSourceProperty ) is IEnumerable
                        || GetValue( ItemsSourceProperty ) is null );
                    return (IEnumerable)GetValue( ItemsSourceProperty );
                }
                set
                {
                    SetValue( ItemsSourceProperty, value );
                }
            }

            public string SelectedKey
            {
                get
                {
                    Debug.Verify( GetValue( SelectedKeyProperty ) is string );
                    return (string)GetValue( SelectedKeyProperty );
                }
                set
                {
                    SetValue( SelectedKeyProperty, value );
                }
            }

            public string DefaultStr
            {
                get
                {
                    Debug.Verify( GetValue( DefaultStrProperty ) is string );
                    return (string)GetValue( DefaultStrProperty );
                }
                set
                {
                    SetValue( DefaultStrProperty, value );
                }
            }

            public object EmptyView
            {
                get
                {
                    return GetValue( EmptyViewProperty );
                }
                set
                {
                    SetValue( EmptyViewProperty, value );
                }
            }

            public Color ItemColorFrom
            {
                get
                {
                    Debug.Verify( GetValue( ItemColorFromProperty ) is Color );
                    return (Color)GetValue( ItemColorFromProperty );
                }
                set
                {
                    SetValue( ItemColorFromProperty, value );
                }
            }
            #endregion
        }
        #endregion
    }
    #endregion
}
