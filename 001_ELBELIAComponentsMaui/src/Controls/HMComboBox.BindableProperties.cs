/*
 * Declares the bindable properties of a combo box that shows either an editable bordered entry
 * (m_Border) or a custom-drawn box (m_Box, an HMBox), switching between them through IsEdit. Most
 * property-changed callbacks check the bindable's type, cast it, and then push the new value into
 * m_Box or m_Border, repaint m_Box, or invalidate measure. Entry text length is capped in two
 * places when AutoOmission is on. The EntryText callback trims bound values, and
 * OnEntryTextChanged reverts typed edits. Selection events raised by m_Box are forwarded to the
 * combo box's own SelectionChanged and UISelectionChanged, and the first one also runs
 * SelectionChangedCommand.
 */
using ELBELIA.Debug;
using ELBELIA.Components.Maui.Interfaces;
using ELBELIA.Components.Maui.Models;
using Microsoft.Maui.Graphics.Text;
using SkiaSharp;
using SkiaSharp.Views.Maui;
using System.Collections;
using System.Runtime.InteropServices;
using Colors = Microsoft.Maui.Graphics.Colors;
using VerticalAlignment = Microsoft.Maui.Graphics.VerticalAlignment;
using static ELBELIA.Components.Maui.Controls.HMComboBox;
using IElement = ELBELIA.Components.Maui.Interfaces.IElement;

namespace ELBELIA.Components.Maui.Controls
{
    public partial class HMComboBox : ContentView, IBackElement, IElement
    {
        #region private constant

        /// <summary>
        /// 清除按鈕與框邊緣的間距
        /// </summary>
        private static readonly Thickness ENTRY_CLEAR_IMAGE_MARGIN = new(14, 16);

        /// <summary>
        /// 輸入框輸入文字起始位置
        /// </summary>
        private static readonly Thickness ENTRY_TEXT_MARGIN = new(0, 0, 48, 0);

        #endregion private constant

        #region Attributes

        #region BindableProperty

        /// <summary>
        /// Has no change callback, so assigning it neither repaints m_Box nor updates the entry.
        /// </summary>
        public static readonly BindableProperty DefaultStrProperty =
            IElement.CreateProperty(nameof(DefaultStr), typeof(string), typeof(HMComboBox), string.Empty);

        // 寫入 property
        public static readonly BindableProperty PlaceholderProperty =
            IElement.CreateProperty(nameof(Placeholder), typeof(string), typeof(HMComboBox), string.Empty,
                propertyChanged: (bindable, _, _) =>
                {
                    // The type check runs before the cast that follows; this callback does the
                    // same work as the PlaceholderEnabled callback.
                    HMDebug.Verify(bindable is HMComboBox);
                    var comboBox = (HMComboBox)bindable;
                    // The entry's placeholder is updated first, and then m_Box is invalidated so
                    // that the drawn box also repaints with the new placeholder state.
                    comboBox.UpdateEntryPlaceholder();
                    comboBox.m_Box.Invalidate();
                });

        /// <summary>
        /// Shares its callback logic with Placeholder, so toggling it refreshes both the entry and
        /// the drawn box.
        /// </summary>
        public static readonly BindableProperty PlaceholderEnabledProperty =
            IElement.CreateProperty(nameof(PlaceholderEnabled), typeof(bool), typeof(HMComboBox), false,
                propertyChanged: (bindable, _, _) =>
                {
                    HMDebug.Verify(bindable is HMComboBox);
                    var comboBox = (HMComboBox)bindable;
                    comboBox.UpdateEntryPlaceholder();
                    comboBox.m_Box.Invalidate();
                });

        /// <summary>
        /// Only the Content swap happens here: true shows m_Border (the editable entry) and false
        /// shows m_Box. The callback runs only on an actual change, so setting the default false
        /// again swaps nothing.
        /// </summary>
        public static readonly BindableProperty IsEditProperty = BindableProperty.Create(nameof(IsEdit),
            typeof(bool), typeof(HMComboBox), false, BindingMode.OneWay,
            propertyChanged: (bindable, oldValue, newValue) =>
            {
                HMDebug.Verify(bindable is HMComboBox);
                HMDebug.Verify(newValue is bool);
                var comboBox = (HMComboBox)bindable;
                // The view that is not chosen is left as it is and simply detached from Content.
                comboBox.Content = (bool)newValue ? comboBox.m_Border : comboBox.m_Box;
            }
        );

        /// <summary>
        /// Defaults to true. It gates truncation both in the EntryText callback and in
        /// OnEntryTextChanged, and a change only invalidates measure.
        /// </summary>
        public static readonly BindableProperty AutoOmissionProperty = BindableProperty.Create(nameof(AutoOmission),
            typeof(bool), typeof(HMComboBox), true, BindingMode.OneWay,
            propertyChanged: (bindable, oldValue, newValue) =>
            {
                HMDebug.Verify(bindable is IElement);
                ((IElement)bindable).InvalidateMeasure();
            }
        );

        /// <summary>
        /// Null is accepted and assigned straight to m_Border.Stroke.
        /// </summary>
        public static readonly BindableProperty EntryBorderStrokeProperty = BindableProperty.Create(nameof(EntryBorderStroke),
            typeof(Brush), typeof(HMComboBox), new SolidColorBrush(Color.FromArgb("#EAE8FC")), BindingMode.OneWay,
            propertyChanged: (bindable, oldValue, newValue) =>
            {
                HMDebug.Verify(bindable is IElement);
                HMDebug.Verify(newValue is Brush || newValue is null);
                ((HMComboBox)bindable).m_Border.Stroke = (Brush)newValue;
                ((IElement)bindable).InvalidateMeasure();
            });

        /// <summary>
        /// Bound text longer than EntryLengthLimit is cut here when AutoOmission is on. Typed text
        /// is handled separately by OnEntryTextChanged.
        /// </summary>
        public static readonly BindableProperty EntryTextProperty = BindableProperty.Create(nameof(EntryText), typeof(string), typeof(HMComboBox),
            string.Empty, BindingMode.OneWay, propertyChanged: (bindable, oldValue, newValue) =>
            {
                HMDebug.Verify(bindable is HMComboBox);
                HMDebug.Verify(newValue is string);
                var comboBox = (HMComboBox)bindable;
                // By this point EntryText already returns newValue. With a limit of 32 and a
                // 40-character value, the property is reassigned to the first 32 characters. That
                // re-enters this callback, where length 32 is not greater than 32, so the
                // recursion stops.
                if (comboBox.AutoOmission && comboBox.EntryText.Length > comboBox.EntryLengthLimit)
                {
                    // A negative EntryLengthLimit would make this range throw. A value at or under
                    // the limit, including an empty string, never reaches this line.
                    comboBox.EntryText = ((string)newValue)[..comboBox.EntryLengthLimit];
                }
                // In the truncating case this line runs twice, once in the nested callback and
                // once here, both times with the trimmed text.
                comboBox.UpdateClearButtonVisibility();
            });

        /// <summary>
        /// Registered under the name EntryLengthLimit, defaulting to 32. With no callback, lowering
        /// the limit does not re-trim text that is already set.
        /// </summary>
        public static readonly BindableProperty EntryLengthProperty = BindableProperty.Create(nameof(EntryLengthLimit), typeof(int), typeof(HMComboBox),
            32, BindingMode.OneWay);

        /// <summary>
        /// Reuses the very same BindableProperty instance as IDropDownBox, so both names read and
        /// write one value on this object.
        /// </summary>
        public static readonly BindableProperty DirectionProperty = IDropDownBox.DirectionProperty;

        /// <summary>
        /// A colour change only invalidates measure; the property is not pushed into m_Box here.
        /// </summary>
        public static readonly BindableProperty ArrowColorProperty = BindableProperty.Create(nameof(ArrowColor),
                typeof(Color), typeof(HMComboBox), Colors.White, BindingMode.OneWay,
                propertyChanged: (bindable, oldvalue, newvalue) =>
                {
                    HMDebug.Verify(bindable is IElement);
                    ((IElement)bindable).InvalidateMeasure();
                }
        );

        /// <summary>
        /// Has no callback, so a new arrow size takes effect only when something else causes a
        /// redraw.
        /// </summary>
        public static readonly BindableProperty ArrowSizeProperty = BindableProperty.Create(nameof(ArrowSize), typeof(float),
            typeof(HMComboBox), 6f);

        /// <summary>
        /// The two BackColor properties give the start and end colours of the box background;
        /// neither triggers a repaint on change.
        /// </summary>
        public static readonly BindableProperty BackColorFromProperty = BindableProperty.Create(nameof(BackColorFrom),
            typeof(Color), typeof(HMComboBox), Color.FromArgb("#41269c"), BindingMode.OneWay);

        public static readonly BindableProperty BackColorToProperty = BindableProperty.Create(nameof(BackColorTo),
            typeof(Color), typeof(HMComboBox), Color.FromArgb("#311e6d"), BindingMode.OneWay);

        /// <summary>
        /// A change passes the new colour straight to m_Box.InitDrawColor, which lets the box reset
        /// its drawing colour.
        /// </summary>
        public static readonly BindableProperty BackColorComboProperty = BindableProperty.Create(nameof(BackColorCombo), typeof(Color), typeof(HMComboBox),
            Colors.Gray, BindingMode.OneWay,
            propertyChanged: (bindable, oldvalue, newvalue) =>
            {
                HMDebug.Verify(bindable is HMComboBox);
                HMDebug.Verify(newvalue is Color);
                ((HMComboBox)bindable).m_Box.InitDrawColor((Color)newvalue);
            });

        /// <summary>
        /// Like the other aliased properties, this shares its key with IMenuItem, so it cannot hold
        /// a value separate from IMenuItem.RowHeight on the same object.
        /// </summary>
        public static readonly BindableProperty RowHeightProperty = IMenuItem.RowHeightProperty;

        public static readonly BindableProperty SelectedItemColorProperty = IMenuItem.SelectedItemColorProperty;

        public static readonly BindableProperty ItemColorFromProperty = BindableProperty.Create(nameof(ItemColorFrom),
        typeof(Color), typeof(HMComboBox), Color.FromArgb("#262533"), BindingMode.OneWay);

        public static readonly BindableProperty ItemColorToProperty = BindableProperty.Create(nameof(ItemColorTo),
            typeof(Color), typeof(HMComboBox), Color.FromArgb("#13121a"), BindingMode.OneWay);

        /// <summary>
        /// Exposes m_Box.DiscardReleased as a bindable handler, so a binding can attach or replace
        /// the release callback.
        /// </summary>
        public static readonly BindableProperty ReleasedProperty = BindableProperty.Create(
                                propertyName: nameof(Released),
                                returnType: typeof(EventHandler),
                                declaringType: typeof(HMComboBox),
                                defaultBindingMode: BindingMode.OneWay,
                                propertyChanged: (bindable, oldValue, newValue) =>
                                {
                                    HMDebug.Verify(bindable is HMComboBox);
                                    HMDebug.Verify(newValue is EventHandler || newValue is null);
                                    HMDebug.Verify(oldValue is EventHandler || oldValue is null);
                                    // The old handler is unsubscribed before the new one is added,
                                    // so at most the current handler stays attached. Setting null
                                    // just detaches.
                                    if (oldValue != null)
                                    {
                                        ((HMComboBox)bindable).m_Box.DiscardReleased -= (EventHandler)oldValue;
                                    }
                                    if (newValue != null)
                                    {
                                        ((HMComboBox)bindable).m_Box.DiscardReleased += (EventHandler)newValue;
                                    }
                                }
                                );

        /// <summary>
        /// Typed as IEnumerable, and null is allowed by the check below.
        /// </summary>
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(
            propertyName: nameof(ItemsSource),
            returnType: typeof(IEnumerable),
            declaringType: typeof(HMComboBox),
            defaultBindingMode: BindingMode.OneWay,
            propertyChanged: (bindable, oldValue, newValue) =>
            {
                HMDebug.Verify(bindable is HMComboBox);
                HMDebug.Verify(newValue is IEnumerable || newValue is null);
                var comboBox = (HMComboBox)bindable;
                // OnItemsSourceChanged runs before the invalidate, so the repaint sees the rebuilt
                // item state.
                comboBox.OnItemsSourceChanged();
                comboBox.m_Box.Invalidate();
            }
        );

        /// <summary>
        /// Borrowed from ItemsView, so the key and default value are those of
        /// ItemsView.EmptyViewProperty.
        /// </summary>
        public static readonly BindableProperty EmptyViewProperty = ItemsView.EmptyViewProperty;

        public static readonly BindableProperty DropDownBackColorProperty = IDropDownBox.DropDownBackColorProperty;

        public static readonly BindableProperty DropDownMaxHeightProperty = IDropDownBox.DropDownMaxHeightProperty;

        /// <summary>
        /// SelectedKey shares its key with IDropDownBox, like Direction and the other drop-down
        /// properties.
        /// </summary>
        public static readonly BindableProperty SelectedKeyProperty = IDropDownBox.SelectedKeyProperty;

        public static readonly BindableProperty FontAttributesProperty = IFontElement.FontAttributesProperty;

        public static readonly BindableProperty FontColorProperty = IFontElement.FontColorProperty;

        public static readonly BindableProperty FontSizeProperty = IFontElement.FontSizeProperty;

        #endregion BindableProperty

        #region IElement BindableProperty

        public static readonly BindableProperty FontWeightProperty =
          IElement.CreateProperty(nameof(FontWeight), typeof(int), typeof(HMDropDownBox), 600);

        public static readonly BindableProperty ContextFontWeightProperty =
            IElement.CreateProperty(nameof(ContextFontWeight), typeof(int), typeof(HMDropDownBox), 400);

        /// <summary>
        /// ContextFontSize defaults to 14, a separate value from FontSize, which comes from
        /// IFontElement.
        /// </summary>
        public static readonly BindableProperty ContextFontSizeProperty =
            IElement.CreateProperty(nameof(ContextFontSize), typeof(float), typeof(HMComboBox), 14f);

        /// <summary>
        /// Both font family properties default to an empty string and have no callback.
        /// </summary>
        public static readonly BindableProperty FontFamilyProperty =
            IElement.CreateProperty(nameof(FontFamily), typeof(string), typeof(HMComboBox),
                string.Empty);

        public static readonly BindableProperty ContextFontFamilyProperty =
            IElement.CreateProperty(nameof(ContextFontFamily), typeof(string), typeof(HMComboBox),
                string.Empty);

        #endregion IElement BindableProperty

        #region IBackElement BindableProperty

        /// <summary>
        /// These four reuse the IBackElement keys, so any object implementing IBackElement reads
        /// the same properties.
        /// </summary>
        public static readonly BindableProperty BackColorProperty =
            IBackElement.BackColorProperty;

        public static readonly BindableProperty BorderColorProperty =
            IBackElement.BorderColorProperty;

        public static readonly BindableProperty BorderWidthProperty =
            IBackElement.BorderWidthProperty;

        public static readonly BindableProperty CornerRadiusProperty =
            IBackElement.CornerRadiusProperty;

        // 因為 IBackElement.CornerRadiusProperty 的值是　object ，
        // 因此要再額外包一層，下拉選單列表的節點圓角 property 
        public static readonly BindableProperty MenuCornerRadiusProperty =
            IBackElement.CornerRadiusProperty;

        #endregion IBackElement BindableProperty

        #region IDropDownBox BindableProperty

        #region 下拉式選單BindableProperty

        /// <summary>
        /// Defaults to true; no callback, so a change shows only on the next redraw.
        /// </summary>
        public static readonly BindableProperty ShowSelectedIconProperty =
            IElement.CreateProperty(nameof(ShowSelectedIcon), typeof(bool), typeof(HMDropDownBox),
                defaultValue: true);

        public static readonly BindableProperty HorizontalTextAlignmentProperty =
             IElement.CreateProperty(nameof(HorizontalTextAlignment), typeof(HorizontalAlignment), typeof(HMDropDownBox),
                 defaultValue: HorizontalAlignment.Left);

        public static readonly BindableProperty VerticalTextAlignmentProperty =
             IElement.CreateProperty(nameof(VerticalTextAlignment), typeof(VerticalAlignment), typeof(HMDropDownBox),
                 defaultValue: VerticalAlignment.Center);

        /// <summary>
        /// Defaults to TwoWay binding. Only a switch to false does anything: it calls
        /// m_Box.InitAnimation. Switching back to true does nothing.
        /// </summary>
        public static readonly BindableProperty IsBackColorGradientProperty = IElement.CreateProperty(nameof(IsBackColorGradient),
               typeof(bool), typeof(HMDropDownBox), true, defaultBindingMode: BindingMode.TwoWay,
               propertyChanged: (bindable, oldvalue, newvalue) =>
               {
                   HMDebug.Verify(bindable is HMComboBox);
                   HMDebug.Verify(newvalue is bool);
                   if (!(bool)newvalue)
                   {
                       ((HMComboBox)bindable).m_Box.InitAnimation();
                   }
               }
               );

        /// <summary>
        /// InternalPadding comes from IBackElement, so the padding key is shared with other back
        /// elements.
        /// </summary>
        public static readonly BindableProperty InternalPaddingProperty =
            IBackElement.InternalPaddingProperty;

        /// <summary>
        /// The command is stored under ICommandElement.CommandProperty, so this and Command are one
        /// property.
        /// </summary>
        public static readonly BindableProperty SelectionChangedCommandProperty =
            ICommandElement.CommandProperty;

        /// <summary>
        /// Defaults to null, meaning no items are listed as disabled.
        /// </summary>
        public static readonly BindableProperty DisableSelectItemsProperty =
            IElement.CreateProperty(nameof(DisableSelectItems), typeof(IEnumerable), typeof(HMDropDownBox),
                null);

        #endregion 下拉式選單BindableProperty

        #endregion IDropDownBox BindableProperty

    #endregion Attributes

    #region private method

    /// <summary>
    /// Handles typed changes in m_Entry. Null text makes the length comparison false, so it passes
    /// through.
    /// </summary>
    private void OnEntryTextChanged(object s, TextChangedEventArgs e)
        {
            // With a limit of 32, an edit that makes 35 characters restores the previous text and
            // returns early. That edit is never forwarded, and the restore raises this handler
            // again with text within the limit.
            if (AutoOmission && m_Entry.Text?.Length > EntryLengthLimit)
            {
                m_Entry.Text = e.OldTextValue;
                return;
            }
            // Fires only for accepted changes, then refreshes the clear button for the new text.
            TextChanged?.Invoke(this, e);
            UpdateClearButtonVisibility();
        }

        /// <summary>
        /// 下拉項目改變
        /// </summary>
        /// <param name="s">sender</param>
        /// <param name="e">事件 Arg</param>
        private void OnBoxSelectionChanged(object s, ItemModel e)
        {
            // The event fires before the command, and the sender is passed through unchanged (the
            // box, not the combo box).
            SelectionChanged?.Invoke(s, e);
            // The selected ItemModel serves as both the CanExecute and the Execute parameter. A
            // null command or a false CanExecute skips execution but not the event.
            if (SelectionChangedCommand != null && SelectionChangedCommand.CanExecute(e))
            {
                SelectionChangedCommand.Execute(e);
            }
        }

        /// <summary>
        /// Unlike OnBoxSelectionChanged, this forwards only the event and never runs the command.
        /// </summary>
        private void OnBoxUISelectionChanged(object s, ItemModel e)
        {
            UISelectionChanged?.Invoke(s, e);
        }

        #endregion private method

        #region private class

        private partial class HMBox : GraphicsView, IDrawable, IElement
        {
            /// <summary>
            /// Back-reference to the owning combo box, used by the box to read its owner's
            /// properties.
            /// </summary>
            private HMComboBox m_pComboBox;
            private SizeF m_IconSize;
            /// <summary>
            /// The two pointer flags track hover and press separately, so a press can occur while
            /// the pointer is over the box.
            /// </summary>
            private bool m_IsPointerOver;
            private bool m_IsPointerPressed;
            /// <summary>
            /// Arrow state for drawing and animation, kept as a float next to the arrow widths
            /// below.
            /// </summary>
            private float m_ArrowUp;
            /// <summary>
            /// Stores the position where the drop-down menu is shown, as doubles in layout units.
            /// </summary>
            private double m_MenuShowX;
            private double m_MenuShowY;
            private float m_ArrowWidth;            // 箭頭寬度，因為要處理箭頭與文字之中間區域，用於調整中間區域寬度
            private float m_ArrowAnimationWidth;   // 箭頭大小改變時，開始改變的顯示箭頭邊緣位置

            /// <summary>
            /// Only the box can set this; outside code can read it to learn whether the drawn text
            /// was cut.
            /// </summary>
            public bool IsTextTruncated { get; private set; }

            /// <summary>
            /// Raised by the box and forwarded by OnBoxSelectionChanged, which also runs the
            /// command.
            /// </summary>
            public event EventHandler<ItemModel> SelectionChanged;

            /// <summary>
            /// Forwarded by OnBoxUISelectionChanged with no command.
            /// </summary>
            public event EventHandler<ItemModel> UISelectionChanged;

            /// <summary>
            /// The Released bindable property attaches and detaches its handler on this event.
            /// </summary>
            public event EventHandler DiscardReleased;

            #region const value

            /// <summary>
            /// Names that identify each animation, so a running animation can be found or replaced
            /// by name.
            /// </summary>
            private const string ENTER_ANIMATION = "EnterAnimation";
            private const string LEAVE_ANIMATION = "LeaveAnimation";
            private const string TOUCH_DOWN_ANIMATION = "TouchDowmAnimation";
            private const string TOUCH_UP_ANIMATION = "TouchUpAnimation";
            private const string DROP_DOWN_START_ANIMATION = "DropDownStartAnimation";
            private const string DROP_DOWN_END_ANIMATION = "DropDownEndAnimation";

            /// <summary>
            /// Each duration pairs with the animation name of the same prefix; drop-down opening
            /// (500) runs longer than closing (400).
            /// </summary>
            private const int LEAVE_ANIMATION_DURATION = 200;

            private const int ENTER_ANIMATION_DURATION = 200;
            private const int TOUCH_DOWN_ANIMATION_DURATION = 200;
            private const int TOUCH_UP_ANIMATION_DURATION = 200;
            private const int DROP_DOWN_START_ANIMATION_DURATION = 500;
            private const int DROP_DOWN_END_ANIMATION_DURATION = 400;
            /// <summary>
            /// Scale factors for the box and the drop-down animation.
            /// </summary>
            private const float PURPLE_SCALE_RATE = 1.15f;
            private const float DROP_DOWN_SCALE = 0.9f;
            /// <summary>
            /// Gap between the text and the arrow, counted in the middle region that m_ArrowWidth
            /// adjusts.
            /// </summary>
            private const float TEXT_ARROW_SPACING = 8f;

            #endregion const value
        }

        #endregion private class
    }
}
