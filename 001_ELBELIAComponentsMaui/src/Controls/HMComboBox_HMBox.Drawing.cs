using ELBELIA.Components.Maui.Extensions;
using ELBELIA.Components.Maui.Interfaces;
using ELBELIA.Components.Maui.Models;
using ELBELIA.Debug;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Graphics.Platform;
using QuantumApp;
using System.Collections;
using CanvasExtension = ELBELIA.Components.Maui.Extensions.CanvasExtension;
using Application = Microsoft.Maui.Controls.Application;
using Button = Microsoft.Maui.Controls.Button;
using ContentView = Microsoft.Maui.Controls.ContentView;
using ContextMenu = ELBELIA.Components.Maui.Controls.HMContextMenu;
using Grid = Microsoft.Maui.Controls.Grid;
using Thickness = Microsoft.Maui.Thickness;
using View = Microsoft.Maui.Controls.View;
using VisualElement = Microsoft.Maui.Controls.VisualElement;

#if ANDROID

using static Android.Views.ViewGroup;
using AndroidGraphics = Android.Graphics;
using AndroidView = Android.Views.View;

#elif IOS

using UIKit;
using CoreGraphics;
using ObjCRuntime;
using ELBELIA.Configurations;

#elif WINDOWS

using Canvas=Microsoft.Maui.Graphics.Win2D.W2DCanvas;
using GraphicBitmap=Microsoft.Maui.Graphics.Platform.PlatformBitmap;
using GraphicColor=Microsoft.Maui.Graphics.Color;
using GraphicRectangleF = Microsoft.Maui.Graphics.RectF;

#endif
using IElement = ELBELIA.Components.Maui.Interfaces.IElement;

namespace ELBELIA.Components.Maui.Controls
{
    public partial class HMComboBox : ContentView, IBackElement
    {
        private partial class HMBox : GraphicsView, IDrawable, IElement
        {
            private void OnTapped(object pSender, TappedEventArgs e)
            {
                if (!IsEnabled)
                {
                    return;
                }

                HMDebug.Verify(m_pComboBox != null);
                if (m_pComboBox.ItemsSource == null)
                {
                    return;
                }

                HMDebug.Verify(m_pComboBox.ItemsSource is ICollection);
                if (((ICollection)m_pComboBox.ItemsSource).Count <= 1)
                {
                    return;
                }

                if (DiscardReleased != null)
                {
                    DiscardReleased(pSender, e);
                    return;
                }

                m_IsPointerPressed = false;

                this.AbortAnimation(TOUCH_DOWN_ANIMATION);
                m_TouchUpAnimation.Reset();
                m_TouchUpAnimation.Commit(this, TOUCH_UP_ANIMATION, 16, TOUCH_UP_ANIMATION_DURATION, Easing.Linear);

                if (!m_Menu.bOpend)
                {
                    IsEnabled = false;
                    HMDebug.Verify(m_pComboBox != null);
                    m_DropDownBox.Scale = 0.9f;
                    m_DropDownBox.Opacity = 0;
                    m_DropDownBox.RefreshView();
                    ResizeMenuSize();
                    m_Menu.Show(this, m_pComboBox.Direction, new Point(m_MenuShowX, m_MenuShowY));

                    this.AbortAnimation(DROP_DOWN_END_ANIMATION);
                    m_DropDownAnimationStart.Reset();
                    m_DropDownAnimationStart.Commit(this, DROP_DOWN_START_ANIMATION, 16, DROP_DOWN_START_ANIMATION_DURATION, Easing.CubicInOut, (double d, bool v) =>
                    {
                        IsEnabled = true;
                    });
                }
            }

            private void OnClosedAnimation()
            {

                m_IsPointerPressed = false;
                this.AbortAnimation(DROP_DOWN_START_ANIMATION);
                this.AbortAnimation(LEAVE_ANIMATION);
                m_DropDownAnimationEnd.Reset();
                m_DropDownAnimationEnd.Commit(this, DROP_DOWN_END_ANIMATION, 16, DROP_DOWN_END_ANIMATION_DURATION, Easing.CubicInOut, (double d, bool v) =>
                {
                    m_Menu.Close();
                    Invalidate();
                });
                m_DropDownBox.ClearDropDownItems(); 
                ExecuteLeaveAnimation();
            }

            public void SetBinding(HMComboBox combo)
            {
                BindingContext = combo;
                m_pComboBox = combo;

                m_DropDownBox.BindingContext = combo;
                m_DrawColorNormal = combo.BackColorCombo;

                m_ArrowWidth = combo.ArrowSize / 5f;
                m_ArrowAnimationWidth = combo.ArrowSize / 4f;

                this.SetBinding(CornerRadiusProperty, "CornerRadius");
                this.SetBinding(BackColorFromProperty, "BackColorFrom");
                this.SetBinding(BackColorToProperty, "BackColorTo");

                m_DropDownBox.SetBinding(HMDropDownBox.VerticalTextAlignmentProperty, "VerticalTextAlignment");
                m_DropDownBox.SetBinding(HMDropDownBox.HorizontalTextAlignmentProperty, "HorizontalTextAlignment");
                m_DropDownBox.SetBinding(HMDropDownBox.FontFamilyProperty, "FontFamily");
                m_DropDownBox.SetBinding(HMDropDownBox.FontSizeProperty, "FontSize");
                m_DropDownBox.SetBinding(HMDropDownBox.ContextFontFamilyProperty, "ContextFontFamily");
                m_DropDownBox.SetBinding(HMDropDownBox.ContextFontSizeProperty, "ContextFontSize");
                m_DropDownBox.SetBinding(HMDropDownBox.ContextFontWeightProperty, "ContextFontWeight");
                m_DropDownBox.SetBinding(GraphicsView.WidthRequestProperty, "Width");

                m_DropDownBox.SetBinding(HMDropDownBox.DropDownBackColorProperty, "DropDownBackColor");
                m_DropDownBox.SetBinding(HMDropDownBox.BorderColorProperty, "BorderColor");
                m_DropDownBox.SetBinding(HMDropDownBox.ItemsSourceProperty, "ItemsSource");
                m_DropDownBox.SetBinding(HMDropDownBox.DisableSelectItemsProperty, "DisableSelectItems");
                m_DropDownBox.SetBinding(HMDropDownBox.FontSizeProperty, "FontSize");
                m_DropDownBox.SetBinding(HMDropDownBox.FontColorProperty, "FontColor");
                m_DropDownBox.SetBinding(HMDropDownBox.FontAttributesProperty, "FontAttribute");
                m_DropDownBox.SetBinding(HMDropDownBox.ItemBackColorProperty, "ItemBackColor");
                m_DropDownBox.SetBinding(HMDropDownBox.SelectedItemColorProperty, "SelectedItemColor");
                m_DropDownBox.SetBinding(HMDropDownBox.RowHeightProperty, "RowHeight");
                m_DropDownBox.SetBinding(HMDropDownBox.SelectedKeyProperty, "SelectedKey");
                m_DropDownBox.SetBinding(HMDropDownBox.DefaultStrProperty, "DefaultStr");
                m_DropDownBox.SetBinding(HMDropDownBox.EmptyViewProperty, "EmptyView");
                m_DropDownBox.SetBinding(HMDropDownBox.DropDownMaxHeightProperty, "DropDownMaxHeight");
                m_DropDownBox.SetBinding(HMDropDownBox.InternalPaddingProperty, "InternalPadding");
                m_DropDownBox.SetBinding(HMDropDownBox.ItemColorFromProperty, "ItemColorFrom");
                m_DropDownBox.SetBinding(HMDropDownBox.ItemColorToProperty, "ItemColorTo");
                m_DropDownBox.SetBinding(HMDropDownBox.CornerRadiusProperty, "MenuCornerRadius");
                m_DropDownBox.SetBinding(HMDropDownBox.DirectionProperty, "Direction");
                 
                Invalidate();

                if (m_pComboBox.IsBackColorGradient)
                {
                    InitAnimation();
                }
            }

            private void OnSelectionChanged(object sender, ItemModel model)
            {
                HMDebug.Verify(m_pComboBox != null);
                if (SelectionChanged != null)
                {
                    SelectionChanged?.Invoke(sender, model);
                }

                if (m_Menu.bOpend)
                {
                    m_Menu.Close();
                    Invalidate();
                }
            }

            private void OnUISelectionChanged(object sender, ItemModel model)
            {
                UISelectionChanged?.Invoke(sender, model); 
            }

            public void Draw(ICanvas canvas, RectF dirtyRect)
            {
                if (dirtyRect.Width <= 0 || dirtyRect.Height <= 0)
                {
                    return;
                }

                DrawBackGround(canvas, in dirtyRect);
                HMDebug.Verify(m_pComboBox != null);

                if (m_pComboBox.ShowSelectedIcon)
                {
                    DrawIcon(canvas, in dirtyRect);
                }

                DrawText(canvas, in dirtyRect);
                if (m_pComboBox.ItemsSource == null)
                {
                    return;
                }

                HMDebug.Verify(m_pComboBox.ItemsSource is ICollection);
                if (((ICollection)m_pComboBox.ItemsSource).Count > 1)
                {
                    DrawArrow(canvas, in dirtyRect);
                }
            }

            private bool ShouldDrawArrow()
            {
                var itemsSource = m_pComboBox?.ItemsSource as ICollection;
                if (itemsSource == null)
                {
                    return false;
                }

                return itemsSource.Count > 1;
            }

            private ContextMenuDirection GetCurrentArrowDirection()
            {
                HMDebug.Verify(m_pComboBox != null);
                var direction = m_pComboBox.Direction;
                if (!m_Menu.bOpend)
                {
                    return direction;
                }

                switch (m_pComboBox.Direction)
                {
                    case ContextMenuDirection.RIGHT:
                        return ContextMenuDirection.LEFT;
                    case ContextMenuDirection.BOTTOM:
                        return ContextMenuDirection.TOP;
                    case ContextMenuDirection.TOP:
                        return ContextMenuDirection.BOTTOM;
                    case ContextMenuDirection.LEFT:
                        return ContextMenuDirection.RIGHT;
                }

                return direction;
            }

            private float GetArrowLeftBoundary(in RectF dirtyRect)
            {
                HMDebug.Verify(m_pComboBox != null);
                switch (GetCurrentArrowDirection())
                {
                    case ContextMenuDirection.RIGHT:
                        return dirtyRect.Width - m_pComboBox.InternalPadding - m_pComboBox.ArrowSize + m_ArrowUp;
                    case ContextMenuDirection.BOTTOM:
                        return dirtyRect.Width - m_pComboBox.InternalPadding - (m_pComboBox.ArrowSize * 2);
                    case ContextMenuDirection.TOP:
                        return dirtyRect.Width - m_pComboBox.InternalPadding - (m_pComboBox.ArrowSize * 2);
                    case ContextMenuDirection.LEFT:
                        return dirtyRect.Width - m_pComboBox.InternalPadding - m_pComboBox.ArrowSize + m_ArrowUp;
                    default:
                        return dirtyRect.Width - m_pComboBox.InternalPadding;
                }
            }

            private void DrawBackGround(ICanvas canvas, in RectF dirtyRect)
            {
                HMDebug.Verify(m_pComboBox != null);
                canvas.ResetState();
                if (m_pComboBox.IsBackColorGradient)
                {
                    LinearGradientPaint paintBackGround = new LinearGradientPaint()
                    {
                        StartColor = m_FromColor,
                        EndColor = m_ToColor,
                        EndPoint = new Point(1, 0)
                    };

                    RectF inner = new RectF(dirtyRect.X + 1, dirtyRect.Y + 1, dirtyRect.Width - 2, dirtyRect.Height - 2);
                    canvas.SetFillPaint(paintBackGround, inner);
                    canvas.FillRoundedRectangle(inner, m_pComboBox.CornerRadius);
                    if (m_IsPointerOver && !m_IsPointerPressed && !m_Menu.bOpend)
                    {
                        m_pComboBox.DrawHoverDecoration(canvas, inner);
                    }
                }
                else
                {
                    RectF inner = new RectF(dirtyRect.X + 1, dirtyRect.Y + 1, dirtyRect.Width - 2, dirtyRect.Height - 2);
                    canvas.FillColor = m_DrawColorNormal;

                    canvas.StrokeColor = m_BorderColor;
                    canvas.StrokeSize = 1;

                    canvas.FillRoundedRectangle(inner, m_pComboBox.CornerRadius);
                    canvas.DrawRoundedRectangle(inner, m_pComboBox.CornerRadius);
                }
            }

            private void DrawIcon(ICanvas canvas, in RectF dirtyRect)
            {
                HMDebug.Verify(m_pComboBox != null);
                var itemModel = m_pComboBox.GetItemModel(m_pComboBox.SelectedKey);
                var image = m_pComboBox.GetIconSource();

                canvas.Antialias = true;

                if (image == null)
                {
                    if (itemModel == null || itemModel.IconColor.Alpha <= 0f)
                    {
                        m_IconSize = SizeF.Zero;
                        return;
                    }

                    var drawX = m_pComboBox.InternalPadding;
                    var drawY = (dirtyRect.Height - COLOR_BADGE_ICON_SIZE) / 2f;

                    drawX = SnapToPhysicalPixel(drawX);
                    drawY = SnapToPhysicalPixel(drawY);

                    m_IconSize = new SizeF(COLOR_BADGE_ICON_SIZE);
                    canvas.FillColor = itemModel.IconColor;
                    canvas.FillEllipse(drawX, drawY, COLOR_BADGE_ICON_SIZE, COLOR_BADGE_ICON_SIZE);

                    var overlayImage = m_pComboBox.GetColorBadgeOverlayImage();
                    if (overlayImage != null)
                    {
                        var overlayX = drawX + 4f;
                        var overlayY = drawY + 4f;
                        overlayX = SnapToPhysicalPixel(overlayX);
                        overlayY = SnapToPhysicalPixel(overlayY);
                        canvas.DrawImage(overlayImage, overlayX, overlayY, COLOR_BADGE_OVERLAY_SIZE, COLOR_BADGE_OVERLAY_SIZE);
                    }

                    return;
                }

                m_IconSize = new SizeF(COLOR_BADGE_ICON_SIZE);

                var x = m_pComboBox.InternalPadding;
                var y = (dirtyRect.Height - m_IconSize.Height) / 2f;

                x = SnapToPhysicalPixel(x);
                y = SnapToPhysicalPixel(y);
                var width = SnapToPhysicalPixel(m_IconSize.Width);
                var height = SnapToPhysicalPixel(m_IconSize.Height);

                canvas.DrawImage(image, x, y, width, height);
            }

            private void DrawText(ICanvas canvas, in RectF dirtyRect)
            {
                HMDebug.Verify(m_pComboBox != null);
                IsTextTruncated = false;
                DisplayText = string.Empty;
                var isSelected = m_pComboBox.SelectedKey != null && m_pComboBox.SelectedKey.Length > 0;
                var shouldDrawPlaceholder = m_pComboBox.PlaceholderEnabled && !isSelected && !string.IsNullOrWhiteSpace(m_pComboBox.Placeholder);

                if (shouldDrawPlaceholder || m_pComboBox.DefaultStr != string.Empty || isSelected)
                {
                    var x = m_IconSize.Width > 0 ? m_pComboBox.InternalPadding + m_IconSize.Width + 4 : m_pComboBox.InternalPadding;
                    var y = 0.0f;
                    var currentArrowLeftBoundary = dirtyRect.Width - m_pComboBox.InternalPadding;
                    if (ShouldDrawArrow())
                    {
                        currentArrowLeftBoundary = Math.Min(currentArrowLeftBoundary, GetArrowLeftBoundary(in dirtyRect) - 8);
                    }

                    var width = Math.Max(0, currentArrowLeftBoundary - x);
                    if (width <= 0)
                    {
                        return;
                    }

                    var height = dirtyRect.Height;
                    canvas.FontSize = m_pComboBox.FontSize;
                    canvas.FontColor = m_pComboBox.FontColor;

                    var font = AppFontManager.CreateFont(m_pComboBox.FontFamily, m_pComboBox.FontWeight);
                    canvas.Font = font;

                    var text = shouldDrawPlaceholder ? m_pComboBox.Placeholder : m_pComboBox.DefaultStr;
                    var model = m_pComboBox.SelectedKey == null ? null : m_pComboBox.GetItemModel(m_pComboBox.SelectedKey);

                    if (model != null)
                    {
                        text = model.TranslatedName;
                    }

                    DisplayText = text;
                    IsTextTruncated = canvas.GetStringSize(text, font, m_pComboBox.FontSize).Width > width;

                    canvas.DrawElideText2(text, x, y, width, height,
                        font, m_pComboBox.FontSize, m_pComboBox.HorizontalTextAlignment,
                        m_pComboBox.VerticalTextAlignment);
                }
            }

            private void DrawArrow(ICanvas canvas, in RectF dirtyRect)
            {
                HMDebug.Verify(m_pComboBox != null);
                HMDebug.Verify(m_ArrowWidth > 0);

                float x, y;

                var arrowType = GetCurrentArrowDirection();
                var pathArrow = new PathF();
                switch (arrowType)
                {
                    case ContextMenuDirection.RIGHT:
                        x = dirtyRect.Width - m_pComboBox.InternalPadding - m_pComboBox.ArrowSize + m_ArrowUp;
                        y = dirtyRect.Height / 2 - m_pComboBox.ArrowSize;
                        pathArrow.MoveTo(x, y);
                        pathArrow.LineTo(x + m_pComboBox.ArrowSize, y + m_pComboBox.ArrowSize);
                        pathArrow.LineTo(x, y + m_pComboBox.ArrowSize * 2);
                        break;
                    case ContextMenuDirection.BOTTOM:
                        x = dirtyRect.Width - m_pComboBox.InternalPadding - m_pComboBox.ArrowSize;
                        y = dirtyRect.Height / 2 - m_pComboBox.ArrowSize / 2 + m_ArrowUp;
                        pathArrow.MoveTo(x - m_pComboBox.ArrowSize, y);
                        pathArrow.LineTo(x, y + m_pComboBox.ArrowSize);
                        pathArrow.LineTo(x + m_pComboBox.ArrowSize, y);
                        break;
                    case ContextMenuDirection.TOP:
                        x = dirtyRect.Width - m_pComboBox.InternalPadding - m_pComboBox.ArrowSize;
                        y = dirtyRect.Height / 2 - m_pComboBox.ArrowSize / 2 - m_ArrowUp;
                        pathArrow.MoveTo(x - m_pComboBox.ArrowSize, y + m_pComboBox.ArrowSize);
                        pathArrow.LineTo(x, y);
                        pathArrow.LineTo(x + m_pComboBox.ArrowSize, y + m_pComboBox.ArrowSize);
                        break;
                    case ContextMenuDirection.LEFT:
                        x = dirtyRect.Width - m_pComboBox.InternalPadding - m_pComboBox.ArrowSize * 2 + m_ArrowUp;
                        y = dirtyRect.Height / 2 - m_pComboBox.ArrowSize;
                        pathArrow.MoveTo(x + m_pComboBox.ArrowSize * 2, y);
                        pathArrow.LineTo(x + m_pComboBox.ArrowSize, y + m_pComboBox.ArrowSize);
                        pathArrow.LineTo(x + m_pComboBox.ArrowSize * 2, y + m_pComboBox.ArrowSize * 2);
                        break;
                    default:
                        HMDebug.Verify(false);
                        break;
                }

                canvas.StrokeSize = m_ArrowWidth;
                canvas.StrokeColor = m_pComboBox.ArrowColor;
                canvas.DrawPath(pathArrow);
            }

            public void Close()
            {
                ExecuteLeaveAnimation();
                m_Menu.Close();
                Invalidate();
            }

            public bool IsOpened()
            {
                return m_Menu.bOpend;
            }
        }
    }
}
