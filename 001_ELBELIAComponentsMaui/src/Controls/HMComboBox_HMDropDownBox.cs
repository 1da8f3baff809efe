/*
 * Declares the bindable properties of the combo box's drop-down panel and how it reacts when they
 * change. Many fields reuse shared BindableProperty objects from the element interfaces or from
 * ItemsView. The rest are created here with their own defaults and change callbacks. Replacing
 * ItemsSource recomputes the height request and raises ResizeMenuSize, and setting SelectedKey
 * looks up the matching item by Name and raises SelectionChanged. Replacing DisableSelectItems
 * refreshes the data view, and changing AnimationCornerRadius rebuilds the border's stroke shape.
 * The typed getters run HMDebug.Verify on the stored value's type before casting it.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Maui;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Controls;
using ELBELIA.Debug;
using ELBELIA.Components.Maui.Interfaces;
using ELBELIA.Components.Maui.Models;
using Microsoft.Maui.Controls.Shapes;
using IElement = ELBELIA.Components.Maui.Interfaces.IElement;

namespace ELBELIA.Components.Maui.Controls;

public partial class HMComboBox
{
    private partial class HMDropDownBox : ContentView, IDropDownBox
    {
        /// <summary>
        /// Getters read from the BindableProperty store; the Verify call asserts that the stored
        /// object is a Color before the cast.
        /// </summary>
        public Color ItemColorTo
        {
            get
            {
                HMDebug.Verify( GetValue( ItemColorToProperty ) is Color );

                return (Color)GetValue( ItemColorToProperty );
            }
            set
            {
                SetValue( ItemColorToProperty, value );
            }
        }

        /// <summary>
        /// Also supplies the bottom-corner radii when AnimationCornerRadius rebuilds the border.
        /// </summary>
        public float CornerRadius
        {
            get
            {
                HMDebug.Verify( GetValue( CornerRadiusProperty ) is float );

                return (float)GetValue( CornerRadiusProperty );
            }
            set
            {
                SetValue( CornerRadiusProperty, value );
            }
        }

        /// <summary>
        /// Radius for the top corners of the border; setting a new value replaces the stroke shape.
        /// </summary>
        public float AnimationCornerRadius
        {
            get
            {
                HMDebug.Verify( GetValue( AnimationCornerRadiusProperty ) is float );

                return (float)GetValue( AnimationCornerRadiusProperty );
            }
            set
            {
                SetValue( AnimationCornerRadiusProperty, value );
            }
        }

        public IEnumerable DisableSelectItems
        {
            get
            {
                // Unlike the other getters, this one also accepts null, which matches the
                // property's null default.
                HMDebug.Verify( GetValue( DisableSelectItemsProperty ) is IEnumerable || GetValue( DisableSelectItemsProperty ) is null );

                return (IEnumerable)GetValue( DisableSelectItemsProperty );
            }
            set
            {
                SetValue( DisableSelectItemsProperty, value );
            }
        }

        public HorizontalAlignment HorizontalTextAlignment
        {
            get
            {
                HMDebug.Verify( GetValue( HorizontalTextAlignmentProperty ) is HorizontalAlignment );

                return (HorizontalAlignment)GetValue( HorizontalTextAlignmentProperty );
            }
            set
            {
                SetValue( HorizontalTextAlignmentProperty, value );
            }
        }

        public VerticalAlignment VerticalTextAlignment
        {
            get
            {
                HMDebug.Verify( GetValue( VerticalTextAlignmentProperty ) is VerticalAlignment );

                return (VerticalAlignment)GetValue( VerticalTextAlignmentProperty );
            }
            set
            {
                SetValue( VerticalTextAlignmentProperty, value );
            }
        }

        #region Binding Properties

        /// <summary>
        /// These fields hold the very same BindableProperty objects as the interfaces, so a value
        /// set through either name lands in the same property slot.
        /// </summary>
        public static readonly BindableProperty InternalPaddingProperty = IBackElement.InternalPaddingProperty;

        public static readonly BindableProperty FontAttributesProperty = IFontElement.FontAttributesProperty;

        public static readonly BindableProperty FontColorProperty = IFontElement.FontColorProperty;

        public static readonly BindableProperty FontSizeProperty = IFontElement.FontSizeProperty;

        /// <summary>
        /// Properties created here carry their own defaults, for example 14 for the context font
        /// size and 400 for the context font weight.
        /// </summary>
        public static readonly BindableProperty ContextFontSizeProperty = IElement.CreateProperty( nameof( ContextFontSize ), typeof( float ), typeof( HMDropDownBox ), 14f );

        public static readonly BindableProperty FontFamilyProperty = IElement.CreateProperty( nameof( FontFamily ), typeof( string ), typeof( HMDropDownBox ), string.Empty );

        public static readonly BindableProperty ContextFontFamilyProperty = IElement.CreateProperty( nameof( ContextFontFamily ), typeof( string ), typeof( HMDropDownBox ), string.Empty );

        public static readonly BindableProperty ContextFontWeightProperty = IElement.CreateProperty( nameof( ContextFontWeight ), typeof( int ), typeof( HMDropDownBox ), 400 );

        public static readonly BindableProperty SelectedItemColorProperty = IMenuItem.SelectedItemColorProperty;

        public static readonly BindableProperty ItemBackColorProperty = IMenuItem.ItemBackColorProperty;

        public static readonly BindableProperty ItemTemplateProperty = ItemsView.ItemTemplateProperty;

        public static readonly BindableProperty RowHeightProperty = IMenuItem.RowHeightProperty;

        public static readonly BindableProperty BorderColorProperty = IBackElement.BorderColorProperty;

        public static readonly BindableProperty DropDownBackColorProperty = IDropDownBox.DropDownBackColorProperty;

        public static readonly BindableProperty DropDownMaxHeightProperty = IDropDownBox.DropDownMaxHeightProperty;

        public static readonly BindableProperty DirectionProperty = IDropDownBox.DirectionProperty;

        /// <summary>
        /// The callback runs when the collection object is replaced, not when items are added to an
        /// existing collection. The height request is refreshed first, then ResizeMenuSize is
        /// raised if it has subscribers.
        /// </summary>
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(
            nameof( ItemsSource ),
            typeof( IEnumerable ),
            typeof( HMDropDownBox ),
            null,
            BindingMode.OneWay, null,
            ( bindable, oldvalue, newvalue ) =>
            {
                HMDebug.Verify( bindable is HMDropDownBox );

                HMDropDownBox box = (HMDropDownBox)bindable;

                box.RefreshHeightRequest();

                box.ResizeMenuSize?.Invoke();
            } );

        /// <summary>
        /// Two-way, so a key pushed back from the control can update the bound source. Setting the
        /// same key again does not rerun the callback.
        /// </summary>
        public static readonly BindableProperty SelectedKeyProperty = BindableProperty.Create(
            nameof( SelectedKey ),
            typeof( string ),
            typeof( HMDropDownBox ),
            string.Empty,
            BindingMode.TwoWay, null,
            ( bindable, oldvalue, newvalue ) =>
            {
                // A null key fails the string pattern and is ignored. The lookup only works when
                // ItemsSource is an IEnumerable<ItemModel>; any other sequence gives null, and no
                // event is raised. The first item whose Name equals the key wins, so for key "B"
                // over items A, B, B the event carries the first B.
                if ( bindable is HMDropDownBox box && newvalue is string newKey )
                {
                    if ( box.ItemsSource != null )
                    {
                        ItemModel model = ( box.ItemsSource as IEnumerable<ItemModel> )?.FirstOrDefault( m => m.Name == newKey );

                        if ( model != null )
                        {
                            box.SelectionChanged?.Invoke( box, model );
                        }
                    }
                }
            } );

        public static readonly BindableProperty DefaultStrProperty = IElement.CreateProperty( nameof( DefaultStr ), typeof( string ), typeof( HMDropDownBox ), string.Empty );

        /// <summary>
        /// The default is one non-null object created once and shared by every instance. So
        /// CreateEmptyView runs only when EmptyView is explicitly set to null.
        /// </summary>
        public static readonly BindableProperty EmptyViewProperty = BindableProperty.Create(
            nameof( EmptyView ),
            typeof( object ),
            typeof( HMDropDownBox ),
            new object(),
            BindingMode.TwoWay, null,
            ( bindable, oldvalue, newvalue ) =>
            {
                HMDebug.Verify( bindable is HMDropDownBox );

                if ( ( (HMDropDownBox)bindable ).EmptyView == null )
                {
                    ( (HMDropDownBox)bindable ).CreateEmptyView();
                }
            } );

        /// <summary>
        /// Created without a change callback, so updating either colour does nothing in this class
        /// by itself.
        /// </summary>
        public static readonly BindableProperty ItemColorFromProperty = BindableProperty.Create(
            nameof( ItemColorFrom ),
            typeof( Color ),
            typeof( HMDropDownBox ),
            Color.FromArgb( "#262533" ) );

        public static readonly BindableProperty ItemColorToProperty = BindableProperty.Create(
            nameof( ItemColorTo ),
            typeof( Color ),
            typeof( HMDropDownBox ),
            Color.FromArgb( "#13121a" ) );

        public static readonly BindableProperty CornerRadiusProperty = IBackElement.CornerRadiusProperty;

        /// <summary>
        /// Default 8. CornerRadius takes top-left, top-right, bottom-left and bottom-right in that
        /// order. With a value of 12 and CornerRadius 4, the top corners get 12 and the bottom
        /// corners get 4. CornerRadius is read at that moment, so it should be set before this
        /// property.
        /// </summary>
        public static readonly BindableProperty AnimationCornerRadiusProperty = BindableProperty.Create(
            nameof( AnimationCornerRadius ),
            typeof( float ),
            typeof( HMDropDownBox ),
            8f,
            BindingMode.TwoWay, null,
            ( bindable, oldvalue, newvalue ) =>
            {
                HMDebug.Verify( bindable is HMDropDownBox );

                HMDebug.Verify( newvalue is float );

                HMDropDownBox box = (HMDropDownBox)bindable;

                float value = (float)newvalue;

                // A fresh RoundRectangle replaces the shape, so the previous shape object no
                // longer affects the border.
                box.m_Border.StrokeShape = new RoundRectangle() 
                {
                    HorizontalOptions = LayoutOptions.Fill,
                    VerticalOptions   = LayoutOptions.Fill,
                    CornerRadius      = new CornerRadius( value, value, box.CornerRadius, box.CornerRadius )
                };
            } );

        /// <summary>
        /// Any replacement, including null, triggers RefreshDataView.
        /// </summary>
        public static readonly BindableProperty DisableSelectItemsProperty = BindableProperty.Create(
            nameof( DisableSelectItems ),
            typeof( IEnumerable ),
            typeof( HMDropDownBox ),
            null,
            BindingMode.OneWay, null,
            ( bindable, oldvalue, newvalue ) =>
            {
                HMDebug.Verify( bindable is HMDropDownBox );

                ( (HMDropDownBox)bindable ).RefreshDataView();
            } );

        /// <summary>
        /// Defaults place text on the left horizontally and centred vertically.
        /// </summary>
        public static readonly BindableProperty HorizontalTextAlignmentProperty = IElement.CreateProperty(
            nameof( HorizontalTextAlignment ),
            typeof( HorizontalAlignment ),
            typeof( HMDropDownBox ),
            HorizontalAlignment.Left );

        public static readonly BindableProperty VerticalTextAlignmentProperty = IElement.CreateProperty(
            nameof( VerticalTextAlignment ),
            typeof( VerticalAlignment ),
            typeof( HMDropDownBox ),
            VerticalAlignment.Center );

        #endregion
    }
}
