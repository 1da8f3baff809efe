using ELBELIA.Components.Maui.Interfaces;
using ELBELIA.Debug;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Layouts;

namespace ELBELIA.Components.Maui.Controls
{
    /// <summary>
    /// ComboBox component.
    /// </summary>
    public partial class HMComboBox : ContentView, IBackElement
    {
        /// <summary>
        /// Gets or sets the font color of the component.
        /// Return : Color - The font color of the component.
        /// </summary>
        public Color FontColor
        {
            get
            {
                HMDebug.Verify( GetValue( FontColorProperty ) is Color );
                return (Color)GetValue( FontColorProperty );
            }
            set { SetValue( FontColorProperty, value ); }
        }

        /// <summary>
        /// Gets or sets the font size of the component.
        /// Return : float - The font size of the component.
        /// </summary>
        public float FontSize
        {
            get
            {
                HMDebug.Verify( GetValue( FontSizeProperty ) is float );
                return (float)GetValue( FontSizeProperty );
            }
            set { SetValue( FontSizeProperty, value ); }
        }

        /// <summary>
        /// Gets or sets the font weight of the component.
        /// Return : int - The font weight of the component.
        /// </summary>
        public int FontWeight
        {
            get
            {
                HMDebug.Verify( GetValue( FontWeightProperty ) is int );
                return (int)GetValue( FontWeightProperty );
            }
            set { SetValue( FontWeightProperty, value ); }
        }

        /// <summary>
        /// Gets or sets the context font weight of the component.
        /// Return : int - The context font weight of the component.
        /// </summary>
        public int ContextFontWeight
        {
            get
            {
                HMDebug.Verify( GetValue( ContextFontWeightProperty ) is int );
                return (int)GetValue( ContextFontWeightProperty );
            }
            set { SetValue( ContextFontWeightProperty, value ); }
        }

        /// <summary>
        /// Gets or sets the context font size of the component.
        /// Return : float - The context font size of the component.
        /// </summary>
        public float ContextFontSize
        {
            get
            {
                HMDebug.Verify( GetValue( ContextFontSizeProperty ) is float );
                return (float)GetValue( ContextFontSizeProperty );
            }
            set { SetValue( ContextFontSizeProperty, value ); }
        }

        /// <summary>
        /// Gets or sets the font family of the component.
        /// Return : string - The font family of the component.
        /// </summary>
        public string FontFamily
        {
            get
            {
                HMDebug.Verify( GetValue( FontFamilyProperty ) is string );
                return (string)GetValue( FontFamilyProperty );
            }
            set { SetValue( FontFamilyProperty, value ); }
        }

        /// <summary>
        /// Gets or sets the context font family of the component.
        /// Return : string - The context font family of the component.
        /// </summary>
        public string ContextFontFamily
        {
            get
            {
                HMDebug.Verify( GetValue( ContextFontFamilyProperty ) is string );
                return (string)GetValue( ContextFontFamilyProperty );
            }
            set { SetValue( ContextFontFamilyProperty, value ); }
        }

        /// <summary>
        /// Gets or sets the background color of the component.
        /// Return : Color - The background color of the component.
        /// </summary>
        public Color BackColor
        {
            get
            {
                HMDebug.Verify( GetValue( BackColorProperty ) is Color );
                return (Color)GetValue( BackColorProperty );
            }
            set { SetValue( BackColorProperty, value ); }
        }

        /// <summary>
        /// Gets or sets the border color of the component.
        /// Return : Color - The border color of the component.
        /// </summary>
        public Color BorderColor
        {
            get
            {
                HMDebug.Verify( GetValue( BorderColorProperty ) is Color );
                return (Color)GetValue( BorderColorProperty );
            }
            set { SetValue( BorderColorProperty, value ); }
        }

        /// <summary>
        /// Gets or sets the border width of the component.
        /// Return : float - The border width of the component.
        /// </summary>
        public float BorderWidth
        {
            get
            {
                HMDebug.Verify( GetValue( BorderWidthProperty ) is float );
                return (float)GetValue( BorderWidthProperty );
            }
            set { SetValue( BorderWidthProperty, value ); }
        }

        /// <summary>
        /// Gets or sets the corner radius of the component.
        /// Return : float - The corner radius of the component.
        /// </summary>
        public float CornerRadius
        {
            get
            {
                HMDebug.Verify( GetValue( CornerRadiusProperty ) is float );
                return (float)GetValue( CornerRadiusProperty );
            }
            set { SetValue( CornerRadiusProperty, value ); }
        }

        /// <summary>
        /// Gets or sets the corner radius of the menu.
        /// Return : float - The corner radius of the menu.
        /// </summary>
        public float MenuCornerRadius
        {
            get
            {
                HMDebug.Verify( GetValue( MenuCornerRadiusProperty ) is float );
                return (float)GetValue( MenuCornerRadiusProperty );
            }
            set { SetValue( MenuCornerRadiusProperty, value ); }
        }

        /// <summary>
        /// Gets or sets whether or not the selected icon is shown.
        /// Return : bool - If true shows the selected icon.
        /// </summary>
        public bool ShowSelectedIcon
        {
            get
            {
                HMDebug.Verify( GetValue( ShowSelectedIconProperty ) is bool );
                return (bool)GetValue( ShowSelectedIconProperty );
            }
            set { SetValue( ShowSelectedIconProperty, value ); }
        }

        /// <summary>
        /// Gets or sets the horizontal text alignment of the component.
        /// Return : HorizontalAlignment - The horizontal text alignment of the component.
        /// </summary>
        public HorizontalAlignment HorizontalTextAlignment
        {
            get
            {
                HMDebug.Verify( GetValue( HorizontalTextAlignmentProperty ) is HorizontalAlignment );
                return (HorizontalAlignment)GetValue( HorizontalTextAlignmentProperty );
            }
            set { SetValue( HorizontalTextAlignmentProperty, value ); }
        }

        /// <summary>
        /// Gets or sets the vertical text alignment of the component.
        /// Return : VerticalAlignment - The vertical text alignment of the component.
        /// </summary>
        public VerticalAlignment VerticalTextAlignment
        {
            get
            {
                HMDebug.Verify( GetValue( VerticalTextAlignmentProperty ) is VerticalAlignment );
                return (VerticalAlignment)GetValue( VerticalTextAlignmentProperty );
            }
            set { SetValue( VerticalTextAlignmentProperty, value ); }
        }

        /// <summary>
        /// Gets or sets wheter or not the button displays a gradient background.
        /// Return  : bool - If true displays a gradient background.
        /// </summary>
        public bool IsBackColorGradient
        {
            get
            {
                HMDebug.Verify( GetValue( IsBackColorGradientProperty ) is bool );
                return (bool)GetValue( IsBackColorGradientProperty );
            }

            set { SetValue( IsBackColorGradientProperty, value ); }
        }

        /// <summary>
        /// Gets or sets the container padding of the component.
        /// Return : float - The container padding of the component.
        /// </summary>
        public float InternalPadding
        {
            get
            {
                HMDebug.Verify( GetValue( InternalPaddingProperty ) is float );
                return (float)GetValue( InternalPaddingProperty );
            }

            set { SetValue( InternalPaddingProperty, value ); }
        }

        /// <summary>
        /// Gets or sets the selection changed command.
        /// Return : ICommand - The selection changed command of the component.
        /// </summary>
        public System.Windows.Input.ICommand SelectionChangedCommand
        {
            get
            {
                HMDebug.Verify( GetValue( SelectionChangedCommandProperty ) is System.Windows.Input.ICommand || GetValue( SelectionChangedCommandProperty ) == null );
                return (System.Windows.Input.ICommand)GetValue( SelectionChangedCommandProperty );
            }
            set { SetValue( SelectionChangedCommandProperty, value ); }
        }

        /// <summary>
        /// Gets or sets the enumerable items to disable select.
        /// Return : IEnumerable - The enumerable items to disable select.
        /// </summary>
        public System.Collections.IEnumerable DisableSelectItems
        {
            get
            {
                HMDebug.Verify( GetValue( DisableSelectItemsProperty ) is System.Collections.IEnumerable || GetValue( DisableSelectItemsProperty ) is null );
                return (System.Collections.IEnumerable)GetValue( DisableSelectItemsProperty );
            }
            set { SetValue( DisableSelectItemsProperty, value ); }
        }
    }
}
