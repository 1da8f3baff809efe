/*
 * Builds a combo box that shows one of two views, chosen once in the constructor from IsEdit: the
 * drop-down HMBox, or a bordered Entry with its own clear button. The Entry and the clear button
 * sit in one grid, and the Entry's font, color and text are bound back to this control's bindable
 * properties. Selection events from the HMBox are re-raised from this control, and the selection
 * also runs SelectionChangedCommand. When ItemsSource changes, the icon cache m_Resources is
 * rebuilt and the PropertyChanged handlers are moved from the old items to the new ones, so that
 * an item edit redraws the box. Icons are decoded and resized with SkiaSharp to the device's pixel
 * density before MAUI gets them.
 */
using ELBELIA.Components.Maui.Interfaces;
using ELBELIA.Components.Maui.Models;
using ELBELIA.Debug;
using Microsoft.Maui.Animations;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Graphics.Platform;
using SkiaSharp;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace ELBELIA.Components.Maui.Controls
{
    public partial class HMComboBox : ContentView, IBackElement
    {
        public event EventHandler<TextChangedEventArgs>? TextChanged;
        public event EventHandler<ItemModel>? SelectionChanged;
        public event EventHandler<ItemModel>? UISelectionChanged;

        /// <summary>
        /// Size in device-independent units of each item icon; LoadResources converts it to
        /// physical pixels.
        /// </summary>
        private const float COLOR_BADGE_ICON_SIZE = 24f;
        /// <summary>
        /// Size in device-independent units of the lazily loaded overlay image in
        /// GetColorBadgeOverlayImage.
        /// </summary>
        private const float COLOR_BADGE_OVERLAY_SIZE = 16f;
        private const string COLOR_BADGE_OVERLAY_RESOURCE = "profile_logo.png";

        private const string ENTRY_CLEAR_IMAGE_RESOURCE = "input_clear.png";
        /// <summary>
        /// Used as both width and height of the clear button, so the button is square.
        /// </summary>
        private const int ENTRY_CLEAR_IMAGE_SIZE = 20;

        // -------------------------------------------------------------------------
        /// <remarks>
        /// コントロールの初期化
        /// </remarks>
        // -------------------------------------------------------------------------
        public HMComboBox()
        {
            MinimumWidthRequest = 100;
            MinimumHeightRequest = 30;
            HeightRequest = 50;

            // Field initializers run before this body, so m_Box exists here; m_Entry and m_Border
            // are replaced below by new instances.
            m_Box.SetBinding( this );

            // BindingContext = this makes the binding paths below resolve to this control's own
            // properties.
            m_Entry = new Entry()
            {
                BackgroundColor = Colors.Transparent,
                BindingContext = this,
                FontSize = FontSize,
                ClearButtonVisibility = ClearButtonVisibility.Never,
            };

            m_Entry.SetBinding( Entry.FontSizeProperty, nameof(FontSize) );
            m_Entry.SetBinding( Entry.FontAttributesProperty, nameof(FontAttribute) );
            m_Entry.SetBinding( Entry.TextColorProperty, nameof(FontColor) );
            // Entry.Text binds TwoWay by default, so typing updates EntryText and setting
            // EntryText updates the box.
            m_Entry.SetBinding( Entry.TextProperty, nameof(EntryText) );
            m_Entry.SetBinding(Entry.FontFamilyProperty, nameof(FontFamily));
            m_Entry.TextChanged += (s, e) =>
            {
                // With AutoOmission on, input past EntryLengthLimit is undone. With a limit of 5,
                // typing "f" after "abcde" gives "abcdef" of length 6, so the text goes back to
                // "abcde". A null Text gives a null length, the comparison is false, and nothing
                // is undone.
                if (AutoOmission)
                {
                    if (m_Entry.Text?.Length > EntryLengthLimit)
                    {
                        // Setting Text raises TextChanged again with the restored value, which
                        // then takes the normal path below; the return skips forwarding the
                        // rejected edit.
                        m_Entry.Text = e.OldTextValue;
                        return;
                    }
                }

                this.TextChanged?.Invoke(this, e);
                // Keeps the clear button in step with every accepted edit, including the clear
                // button's own reset to empty.
                UpdateClearButtonVisibility();
            };

            m_Entry.Margin = ENTRY_TEXT_MARGIN;
            UpdateEntryPlaceholder();

            m_ClearButton.Source = ENTRY_CLEAR_IMAGE_RESOURCE;
            m_ClearButton.BackgroundColor = Colors.Transparent;
            m_ClearButton.WidthRequest = ENTRY_CLEAR_IMAGE_SIZE;
            m_ClearButton.HeightRequest = ENTRY_CLEAR_IMAGE_SIZE;
            m_ClearButton.Margin = ENTRY_CLEAR_IMAGE_MARGIN;
            m_ClearButton.Padding = 0;
            m_ClearButton.HorizontalOptions = LayoutOptions.End;
            m_ClearButton.VerticalOptions = LayoutOptions.Center;
            m_ClearButton.Clicked += OnClearButtonClicked;

            m_EntryLayout.Add( m_Entry );
            m_EntryLayout.Add( m_ClearButton );
            // Initial sync, since no TextChanged has fired yet for the starting EntryText.
            UpdateClearButtonVisibility();

            m_Border = new Border()
            {
                BackgroundColor = Colors.Transparent,
                Stroke = EntryBorderStroke,
                StrokeThickness = 1,
                StrokeShape = new Microsoft.Maui.Controls.Shapes.RoundRectangle()
                {
                    CornerRadius = this.CornerRadius,
                },
                Content = m_EntryLayout,
            };

            // Picked once, from IsEdit's value at construction time.
            Content = IsEdit ? m_Border : m_Box;

            // The event is raised before the command runs; a null command makes the
            // null-conditional chain give null, and ?? false then skips it.
            m_Box.SelectionChanged += (s, e) =>
            {
                SelectionChanged?.Invoke( s, e );
                if (SelectionChangedCommand?.CanExecute( e ) ?? false)
                {
                    SelectionChangedCommand.Execute( e );
                }
            };

            // Forwarded separately from SelectionChanged, which also runs the command.
            m_Box.UISelectionChanged += (s, e) =>
            {
                UISelectionChanged?.Invoke( s, e );
            };
        }

        public bool IsOpened() => m_Box.IsOpened();

        /// <summary>
        /// Puts the caret after the last character, but only when the Entry actually took focus.
        /// </summary>
        public bool Focus()
        {
            bool result = m_Entry.Focus();
            if (result)
            {
                m_Entry.CursorPosition = m_Entry.Text.Length;
            }

            return result;
        }

        public void Close()
        {
            m_Box.Close();
        }

        /// <summary>
        /// The cleared EntryText flows into the Entry through the binding; refocusing lets the user
        /// type again at once.
        /// </summary>
        private void OnClearButtonClicked( object? sender, EventArgs e )
        {
            EntryText = string.Empty;
            m_Entry.Focus();
        }

        private void UpdateClearButtonVisibility()
        {
            // The button shows only while there is text to clear.
            m_ClearButton.IsVisible = !string.IsNullOrEmpty( EntryText );

            // 重要: 一部の環境で Entry の標準 Clear ボタンが「黒丸×」を描画することがあるため、
            // クリアボタン表示中は Entry 側のクリアボタンを強制的に非表示にする。
            if (m_ClearButton.IsVisible)
            {
                m_Entry.ClearButtonVisibility = ClearButtonVisibility.Never;
            }
        }

        /// <summary>
        /// When the control is disabled, any open drop-down is closed first and the control is
        /// dimmed to half opacity; re-enabling restores full opacity.
        /// </summary>
        protected override void OnPropertyChanged( string? propertyName = null )
        {
            base.OnPropertyChanged( propertyName );

            if (propertyName == nameof( IsEnabled ))
            {
                if (!IsEnabled)
                {
                    Close();
                }

                Opacity = IsEnabled ? 1 : 0.5;
            }
        }

        /// <summary>
        /// Takes no parameters, so a call with no arguments picks this overload over the override
        /// with an optional parameter; it only redraws the box.
        /// </summary>
        public void OnPropertyChanged()
        {
            m_Box.Invalidate();
        }

        protected virtual DropDownItem CreateDropDownItem() => new DropDownItem();
        protected virtual bool ShouldAnimateHover() => true;
        protected bool IsSelectedTextTruncated => m_Box.IsTextTruncated;
        protected string SelectedDisplayText => m_Box.DisplayText;

        protected virtual void DrawHoverDecoration(
            Microsoft.Maui.Graphics.ICanvas canvas,
            in Microsoft.Maui.Graphics.RectF dirtyRect )
        {
            // no-op by default
        }

        protected virtual Microsoft.Maui.Graphics.Color? GetPressedBackgroundColor() => null;

        protected virtual bool ShouldAnimateRestoreGradientOnRelease() => false;
        protected virtual bool ShouldDeferOpenedMenuCloseUntilPointerRelease() => false;

        /// <summary>
        /// Handler attached to each ItemModel by OnItemsSourceChanged, so an item property change
        /// triggers a redraw.
        /// </summary>
        private void ItemModelPropertyChanged( object? pSender, EventArgs eventArgs )
        {
            OnPropertyChanged();
        }

        // -------------------------------------------------------------------------
        /// <remarks>
        /// リソース読込
        /// </remarks>
        // -------------------------------------------------------------------------
        private void LoadResources()
        {
            // Expects a non-null source and an empty cache; OnItemsSourceChanged unloads first and
            // calls this only for a non-null source.
            HMDebug.Verify( ItemsSource != null, "", "" );
            HMDebug.Verify( m_Resources.Count == 0, "", "" );

            // Each item is cast to ItemModel, so any other element type throws
            // InvalidCastException in the loop.
            foreach (ELBELIA.Components.Maui.Models.ItemModel item in ItemsSource)
            {
                // Items whose Icon is the empty string get no cached image and no key.
                if (item.Icon != string.Empty)
                {
                    // Keyed by item Name; Dictionary.Add throws on a repeated key, so names must
                    // be unique among items with icons.
                    m_Resources.Add( item.Name, LoadImageWithSkiaHighQuality( item.Icon, COLOR_BADGE_ICON_SIZE ) );
                }
            }
        }

        // -------------------------------------------------------------------------
        /// <remarks>
        /// リソース破棄
        /// </remarks>
        // -------------------------------------------------------------------------
        private void UnloadResources()
        {
            // The cache owns these images; entries are disposed before the dictionary is cleared
            // so no disposed image stays reachable.
            foreach (var image in m_Resources.Values)
            {
                image?.Dispose();
            }
            m_Resources.Clear();
        }

        /// <summary>
        /// Linear scan by Name, the first match wins; returns null for a null source or when no
        /// name matches.
        /// </summary>
        private ELBELIA.Components.Maui.Models.ItemModel? GetItemModel( string keyName )
        {
            if (ItemsSource == null)
            {
                return null;
            }

            foreach (var item in ItemsSource)
            {
                HMDebug.Verify( item is ELBELIA.Components.Maui.Models.ItemModel, "", "" );

                ELBELIA.Components.Maui.Models.ItemModel itemModel = (ELBELIA.Components.Maui.Models.ItemModel)item;

                if (itemModel.Name == keyName)
                {
                    return itemModel;
                }
            }

            return null;
        }

        // -------------------------------------------------------------------------
        /// <remarks>
        /// 選択されているアイコンのソースを返す
        /// </remarks>
        // -------------------------------------------------------------------------
        public Microsoft.Maui.Graphics.IImage? GetIconSource()
        {
            if (m_Resources.ContainsKey( SelectedKey ))
            {
                return m_Resources[SelectedKey];
            }

            return null;
        }

        private Microsoft.Maui.Graphics.IImage? GetColorBadgeOverlayImage()
        {
            // Loaded on first use and kept; if loading returns null, the next call tries again.
            if (m_ColorBadgeOverlayImage == null)
            {
                m_ColorBadgeOverlayImage = LoadImageWithSkiaHighQuality( COLOR_BADGE_OVERLAY_RESOURCE, COLOR_BADGE_OVERLAY_SIZE );
            }

            return m_ColorBadgeOverlayImage;
        }

        // -------------------------------------------------------------------------
        /// <remarks>
        /// SkiaSharp を用いた高品質なリサイズ付き画像読み込み
        /// </remarks>
        // -------------------------------------------------------------------------
        private static Microsoft.Maui.Graphics.IImage? LoadImageWithSkiaHighQuality( string resourceName, float targetDipSize )
        {
            using Stream stream = MainAssembly.GetResourceFileStream( resourceName );

            // 1. SKBitmapとして読み込み (③色空間の検討　元データの情報を保持)
            using SKBitmap sourceBitmap = SKBitmap.Decode( stream );
            // SKBitmap.Decode gives null for data it cannot decode, so nothing below runs for such
            // a resource.
            if (sourceBitmap == null) return null;

            // 2. リサイズ先のピクセル数を計算 (⑤実機テスト用の分解能)
            float density = (float)Microsoft.Maui.Devices.DeviceDisplay.Current.MainDisplayInfo.Density;
            // A zero or negative density would give a zero-size target, so 1 is used instead.
            if (density <= 0) density = 1.0f;

            // At density 2.625, 24 dip gives 63 px and 16 dip gives 42 px; Math.Max keeps at least
            // 1 px for tiny sizes.
            int targetPx = Math.Max( 1, (int)MathF.Round( targetDipSize * density ) );

            // 3. 高品質リサイズ
            // SKFilterQuality.High はバイキュービック補間相当の滑らかな縮小
            var info = new SKImageInfo( targetPx, targetPx, sourceBitmap.ColorType, sourceBitmap.AlphaType );
            using SKBitmap resizedBitmap = new SKBitmap( info );
            using SKCanvas canvas = new SKCanvas( resizedBitmap );
            // The new bitmap's memory is not cleared, so the canvas is first filled with
            // transparency to keep the pixels the icon does not cover free of leftover data.
            canvas.Clear( SKColors.Transparent );

            using var paint = new SKPaint
            {
                IsAntialias = true,
                FilterQuality = SKFilterQuality.High,
                IsDither = true
            };

            // The whole source rectangle is mapped onto the full square, so a source that is not
            // square is stretched to fit.
            canvas.DrawBitmap( sourceBitmap, new SKRect( 0, 0, sourceBitmap.Width, sourceBitmap.Height ), new SKRect( 0, 0, targetPx, targetPx ), paint );

            // 4. Mauiで使える形式に変換して返す
            using (var skImage = SKImage.FromBitmap( resizedBitmap ))
            using (var data = skImage.Encode( SKEncodedImageFormat.Png, 100 ))
            {
                // Encode returns null when the image cannot be encoded, which is passed on as a
                // missing image.
                if (data == null)
                {
                    return null;
                }

                using var memoryStream = new MemoryStream();
                data.SaveTo( memoryStream );
                // SaveTo leaves the position at the end, so it is rewound for the reader to start
                // at the first byte.
                memoryStream.Position = 0;

                return MainAssembly.GetImage( memoryStream );
            }
        }

        /// <summary>
        /// Rounds a dip value to the nearest whole physical pixel: at density 2, 10.3 becomes
        /// round(20.6) / 2 = 10.5.
        /// </summary>
        private static float SnapToPhysicalPixel( float value )
        {
            float density = (float)Microsoft.Maui.Devices.DeviceDisplay.Current.MainDisplayInfo.Density;
            if (density <= 0)
            {
                density = 1f;
            }

            return MathF.Round( value * density ) / density;
        }

        private void OnItemsSourceChanged()
        {
            // The cache is always dropped first, so a change to null leaves no icons behind.
            UnloadResources();
            if (ItemsSource != null)
            {
                LoadResources();
            }

            // Handlers are moved only while the control is loaded; otherwise m_OldModels keeps its
            // earlier contents.
            if (IsLoaded)
            {
                // 前回のイベントハンドラを削除
                foreach (var item in m_OldModels)
                {
                    // Detaching from the earlier items first keeps an item that stays in the new
                    // source from getting the handler twice.
                    item.PropertyChanged -= ItemModelPropertyChanged;
                }

                // イベントハンドラの登録
                if (ItemsSource != null)
                {
                    List<ItemModel> newModels = new List<ItemModel>();
                    foreach (ItemModel item in ItemsSource)
                    {
                        item.PropertyChanged += ItemModelPropertyChanged;
                        newModels.Add( item );
                    }
                    // Kept so the next change can detach exactly these items.
                    m_OldModels = newModels.ToArray();
                }
                else
                {
                    m_OldModels = Array.Empty<ItemModel>();
                }
            }
        }

        private void UpdateEntryPlaceholder()
        {
            // With PlaceholderEnabled off, the Entry shows no hint at all, whatever Placeholder
            // holds.
            m_Entry.Placeholder = PlaceholderEnabled ? Placeholder : string.Empty;
        }

        // プロパティ群
        public string DefaultStr
        {
            get
            {
                HMDebug.Verify( GetValue( DefaultStrProperty ) is string, "", "" );
                return (string)GetValue( DefaultStrProperty );
            }

            set
            {
                SetValue( DefaultStrProperty, value );
            }
        }

        public string Placeholder
        {
            get
            {
                HMDebug.Verify( GetValue( PlaceholderProperty ) is string, "", "" );
                return (string)GetValue( PlaceholderProperty );
            }

            set
            {
                SetValue( PlaceholderProperty, value );
            }
        }

        public bool PlaceholderEnabled
        {
            get
            {
                HMDebug.Verify( GetValue( PlaceholderEnabledProperty ) is bool, "", "" );
                return (bool)GetValue( PlaceholderEnabledProperty );
            }

            set
            {
                SetValue( PlaceholderEnabledProperty, value );
            }
        }

        public bool IsEdit
        {
            get
            {
                HMDebug.Verify( GetValue( IsEditProperty ) is bool, "", "" );
                return (bool)GetValue( IsEditProperty );
            }

            set
            {
                SetValue( IsEditProperty, value );
                // Switching to edit mode copies the selected item's Name into the Entry; with no
                // matching item the text is left as it is.
                if (value)
                {
                    ItemModel? item = GetItemModel( SelectedKey );
                    if (item != null)
                    {
                        EntryText = item.Name;
                    }
                }
            }
        }

        public bool AutoOmission
        {
            get
            {
                HMDebug.Verify( GetValue( AutoOmissionProperty ) is bool, "", "" );
                return (bool)GetValue( AutoOmissionProperty );
            }

            set
            {
                SetValue( AutoOmissionProperty, value );
            }
        }

        public Microsoft.Maui.Controls.Brush EntryBorderStroke
        {
            get
            {
                HMDebug.Verify( GetValue( EntryBorderStrokeProperty ) is Microsoft.Maui.Controls.Brush, "", "" );
                return (Microsoft.Maui.Controls.Brush)GetValue( EntryBorderStrokeProperty );
            }

            set
            {
                SetValue( EntryBorderStrokeProperty, value );
            }
        }

        public string EntryText
        {
            get
            {
                HMDebug.Verify( GetValue( EntryTextProperty ) is string, "", "" );
                return (string)GetValue( EntryTextProperty );
            }

            set
            {
                SetValue( EntryTextProperty, value );
            }
        }

        /// <summary>
        /// Upper bound on Entry text length, enforced only while AutoOmission is on.
        /// </summary>
        public int EntryLengthLimit
        {
            get
            {
                HMDebug.Verify( GetValue( EntryLengthProperty ) is int, "", "" );
                return (int)GetValue( EntryLengthProperty );
            }

            set
            {
                SetValue( EntryLengthProperty, value );
            }
        }

        public ContextMenuDirection Direction
        {
            get
            {
                HMDebug.Verify( GetValue( DirectionProperty ) is ContextMenuDirection, "", "" );
                return (ContextMenuDirection)GetValue( DirectionProperty );
            }

            set
            {
                SetValue( DirectionProperty, value );
            }
        }

        public Microsoft.Maui.Graphics.Color ArrowColor
        {
            get
            {
                HMDebug.Verify( GetValue( ArrowColorProperty ) is Microsoft.Maui.Graphics.Color, "", "" );
                return (Microsoft.Maui.Graphics.Color)GetValue( ArrowColorProperty );
            }

            set
            {
                SetValue( ArrowColorProperty, value );
            }
        }

        public float ArrowSize
        {
            get
            {
                HMDebug.Verify( GetValue( ArrowSizeProperty ) is float, "", "" );
                return (float)GetValue( ArrowSizeProperty );
            }

            set
            {
                SetValue( ArrowSizeProperty, value );
            }
        }

        public Microsoft.Maui.Graphics.Color BackColorFrom
        {
            get
            {
                HMDebug.Verify( GetValue( BackColorFromProperty ) is Microsoft.Maui.Graphics.Color, "", "" );
                return (Microsoft.Maui.Graphics.Color)GetValue( BackColorFromProperty );
            }

            set
            {
                SetValue( BackColorFromProperty, value );
            }
        }

        public Microsoft.Maui.Graphics.Color BackColorTo
        {
            get
            {
                HMDebug.Verify( GetValue( BackColorToProperty ) is Microsoft.Maui.Graphics.Color, "", "" );
                return (Microsoft.Maui.Graphics.Color)GetValue( BackColorToProperty );
            }

            set
            {
                SetValue( BackColorToProperty, value );
            }
        }


        public Microsoft.Maui.Graphics.Color BackColorCombo
        {
            get
            {
                HMDebug.Verify( GetValue( BackColorComboProperty ) is Microsoft.Maui.Graphics.Color, "", "" );
                return (Microsoft.Maui.Graphics.Color)GetValue( BackColorComboProperty );
            }

            set
            {
                SetValue( BackColorComboProperty, value );
            }
        }


        public float RowHeight
        {
            get
            {
                HMDebug.Verify( GetValue( RowHeightProperty ) is float, "", "" );
                return (float)GetValue( RowHeightProperty );
            }

            set
            {
                SetValue( RowHeightProperty, value );
            }
        }

        public Microsoft.Maui.Graphics.Color SelectedItemColor
        {
            get
            {
                HMDebug.Verify( GetValue( SelectedItemColorProperty ) is Microsoft.Maui.Graphics.Color, "", "" );
                return (Microsoft.Maui.Graphics.Color)GetValue( SelectedItemColorProperty );
            }

            set
            {
                SetValue( SelectedItemColorProperty, value );
            }
        }

        public Microsoft.Maui.Graphics.Color ItemColorFrom
        {
            get
            {
                HMDebug.Verify( GetValue( ItemColorFromProperty ) is Microsoft.Maui.Graphics.Color, "", "" );
                return (Microsoft.Maui.Graphics.Color)GetValue( ItemColorFromProperty );
            }

            set
            {
                SetValue( ItemColorFromProperty, value );
            }
        }

        public Microsoft.Maui.Graphics.Color ItemColorTo
        {
            get
            {
                HMDebug.Verify( GetValue( ItemColorToProperty ) is Microsoft.Maui.Graphics.Color, "", "" );
                return (Microsoft.Maui.Graphics.Color)GetValue( ItemColorToProperty );
            }

            set
            {
                SetValue( ItemColorToProperty, value );
            }
        }

        public EventHandler Released
        {
            get
            {
                // A null handler is accepted here, unlike most properties in this class.
                HMDebug.Verify( GetValue( ReleasedProperty ) is EventHandler || GetValue( ReleasedProperty ) == null, "", "" );
                return (EventHandler)GetValue( ReleasedProperty );
            }

            set
            {
                SetValue( ReleasedProperty, value );
            }
        }

        public IEnumerable ItemsSource
        {
            get
            {
                // Null is allowed; OnItemsSourceChanged treats it as an empty source and
                // GetItemModel returns null.
                HMDebug.Verify( GetValue( ItemsSourceProperty ) is IEnumerable || GetValue( ItemsSourceProperty ) == null, "", "" );
                return (IEnumerable)GetValue( ItemsSourceProperty );
            }

            set
            {
                SetValue( ItemsSourceProperty, value );
            }
        }

        /// <summary>
        /// Returned without a type check, so any object may be stored.
        /// </summary>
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

        public Microsoft.Maui.Graphics.Color DropDownBackColor
        {
            get
            {
                HMDebug.Verify( GetValue( DropDownBackColorProperty ) is Microsoft.Maui.Graphics.Color, "", "" );
                return (Microsoft.Maui.Graphics.Color)GetValue( DropDownBackColorProperty );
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
                HMDebug.Verify( GetValue( DropDownMaxHeightProperty ) is float, "", "" );
                return (float)GetValue( DropDownMaxHeightProperty );
            }

            set
            {
                SetValue( DropDownMaxHeightProperty, value );
            }
        }

        /// <summary>
        /// Matched against ItemModel.Name by GetItemModel and used as the key into m_Resources by
        /// GetIconSource.
        /// </summary>
        public string SelectedKey
        {
            get
            {
                HMDebug.Verify( GetValue( SelectedKeyProperty ) is string, "", "" );
                return (string)GetValue( SelectedKeyProperty );
            }

            set
            {
                SetValue( SelectedKeyProperty, value );
            }
        }

        public Microsoft.Maui.Controls.FontAttributes FontAttribute
        {
            get
            {
                HMDebug.Verify( GetValue( FontAttributesProperty ) is Microsoft.Maui.Controls.FontAttributes, "", "" );
                return (Microsoft.Maui.Controls.FontAttributes)GetValue( FontAttributesProperty );
            }

            set
            {
                SetValue( FontAttributesProperty, value );
            }
        }

        private readonly HMComboBox.HMBox m_Box = new HMComboBox.HMBox();
        private readonly Border m_Border = new Border();
        private readonly Grid m_EntryLayout = new Grid();
        private readonly Entry m_Entry = new Entry();
        private readonly ImageButton m_ClearButton = new ImageButton();
        /// <summary>
        /// Resized item icons keyed by item Name; this control disposes them in UnloadResources.
        /// </summary>
        private Dictionary<string, Microsoft.Maui.Graphics.IImage> m_Resources = new Dictionary<string, Microsoft.Maui.Graphics.IImage>();
        /// <summary>
        /// The items currently carrying ItemModelPropertyChanged, kept so they can be detached on
        /// the next ItemsSource change.
        /// </summary>
        private ItemModel[] m_OldModels = Array.Empty<ItemModel>();
        /// <summary>
        /// Cached result of GetColorBadgeOverlayImage, null until the first successful load.
        /// </summary>
        private Microsoft.Maui.Graphics.IImage? m_ColorBadgeOverlayImage;
    }
}
