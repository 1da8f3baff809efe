/*
 * Draws the combo box's visible face and drives its hover, press and drop-down visuals. The
 * constructor makes the view its own drawable and wires the tap and pointer gestures, the
 * drop-down's selection events and the menu's hide transition. InitAnimation builds every
 * Animation object from the owning combo box's colors, so it must run after m_pComboBox is set;
 * the pointer handlers later Reset and Commit those objects. ResizeMenuSize lays the drop-down box
 * and two overlay borders into a three-by-three grid inside m_Menu and works out the menu offset
 * from the combo box's Direction. The pointer handlers share the m_IsPointerOver and
 * m_IsPointerPressed flags and do nothing while the view is disabled or the items source has fewer
 * than two entries.
 */
using ELBELIA.Components.Maui.Extensions;
using ELBELIA.Components.Maui.Interfaces;
using ELBELIA.Components.Maui.Models;
using ELBELIA.Debug;
using Microsoft.Maui.Controls.Shapes;
using System;
using System.Collections;
using System.Collections.Generic;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Microsoft.Maui;
using ELBELIA.Components.Maui;
using SkiaSharp;
using Microsoft.Maui.Accessibility;
using Microsoft.Maui.Layouts;

namespace ELBELIA.Components.Maui.Controls
{
    /// <summary>
    /// 下拉下选菜单控件
    /// </summary>
    public partial class HMComboBox : ContentView, IBackElement, Interfaces.IElement
    {
        /// <summary>
        /// 下选菜单显示控件
        /// </summary>
        private partial class HMBox : GraphicsView, IDrawable, Interfaces.IElement
        {
            /// <summary>
            /// Gradient endpoints that the enter, leave and touch animations rewrite frame by
            /// frame; the constructor seeds them from BackColorFrom and BackColorTo.
            /// </summary>
            private Color m_FromColor = Colors.Black;

            private Color m_ToColor = Colors.Black;

            /// <summary>
            /// Solid fill used when the combo box has no gradient background; InitDrawColor,
            /// InitAnimation and the solid-color animations replace it.
            /// </summary>
            private Color m_DrawColorNormal = Colors.Transparent;

            /// <summary>
            /// Border color that touch-down moves to CLICK_BORDER_COLOR and the drop-down close
            /// animation moves back to the combo box's BorderColor.
            /// </summary>
            private Color m_BorderColor = Colors.Transparent;

            /// <summary>
            /// Popup that hosts m_MenuContextGrid; its hide transition runs OnClosedAnimation.
            /// </summary>
            private readonly HMContextMenu m_Menu = new HMContextMenu();

            private readonly HMDropDownBox m_DropDownBox = new HMDropDownBox();

            /// <summary>
            /// Two overlay borders stacked under the drop-down box; they start at opacity 0 and
            /// only appear during the staggered pulses in m_DropDownAnimationStart.
            /// </summary>
            private readonly Border m_Purple1 = new Border();
            private readonly Border m_Purple2 = new Border();
            private readonly Grid m_MenuContextGrid = new Grid();

            public string DisplayText { get; private set; } = string.Empty;

            public HMBox()
            {
                // Seeding both endpoints here lets the first Invalidate draw the base gradient
                // before any animation has run.
                m_FromColor = this.BackColorFrom;
                m_ToColor = this.BackColorTo;

                // 构造菜单容器
                this.InitMenuContext();

                // With the view as its own drawable, each Invalidate call in the animation
                // callbacks makes the GraphicsView repaint through this class.
                this.Drawable = this;

                // The flag is set together with the HideTransition handler, so closing the menu
                // runs OnClosedAnimation.
                this.m_Menu.HasHideTransition = true;
                this.m_Menu.HideTransition += OnClosedAnimation;

                // Both the SelectionChanged and the UISelectionChanged events of the drop-down box
                // are forwarded to handlers in this class.
                this.m_DropDownBox.SelectionChanged += OnSelectionChanged;
                this.m_DropDownBox.UISelectionChanged += OnUISelectionChanged;

                // add gesture
                TapGestureRecognizer tapGesture = new TapGestureRecognizer();
                tapGesture.Tapped += OnTapped;
                this.GestureRecognizers.Add(tapGesture);
                // The pointer recognizer feeds the hover and press handlers below, and taps go to
                // OnTapped.
                PointerGestureRecognizer pointerGesture = new PointerGestureRecognizer();
                pointerGesture.PointerEntered += OnPointerEntered;
                pointerGesture.PointerExited += OnPointerExited;
                pointerGesture.PointerPressed += OnPointerPressed;
                this.GestureRecognizers.Add(pointerGesture);
            }

            private void InitMenuContext()
            {
                // 构造容器

                this.m_Purple1.BackgroundColor = Color.FromArgb("#596506FF");
                // The corner radius is copied as a value when the borders are built, so a later
                // change to CornerRadius does not reach them.
                this.m_Purple1.Opacity = 0;
                this.m_Purple1.StrokeShape = new RoundRectangle() { CornerRadius = this.CornerRadius };

                this.m_Purple2.BackgroundColor = Color.FromArgb("#596506FF");
                this.m_Purple2.Opacity = 0;
                this.m_Purple2.StrokeShape = new RoundRectangle() { CornerRadius = this.CornerRadius };
            }

            private void ResizeMenuSize()
            {
                // Every row and column size is derived from the drop-down's size requests, so
                // without a positive height the grid and the menu view keep their previous layout.
                if (this.m_DropDownBox.HeightRequest <= 0)
                {
                    return;
                }

                // Clearing first lets repeated calls rebuild the grid without adding the same
                // three children twice.
                this.m_MenuContextGrid.Clear();

                // Rows are a 7.5% margin, the full height and another 7.5% margin; a HeightRequest
                // of 200 gives 15, 200 and 15, so 230 in total.
                this.m_MenuContextGrid.RowDefinitions =
                    new RowDefinitionCollection()
                {
                    new RowDefinition(){ Height = new GridLength(0.075f * this.m_DropDownBox.HeightRequest) },
                    new RowDefinition(){ Height = new GridLength(this.m_DropDownBox.HeightRequest) },
                    new RowDefinition(){ Height = new GridLength(0.075f * this.m_DropDownBox.HeightRequest) },
                };
                this.m_MenuContextGrid.ColumnDefinitions =
                    new ColumnDefinitionCollection()
                    {
                        new ColumnDefinition(){ Width = new GridLength(0.075f * this.m_DropDownBox.WidthRequest) },
                        new ColumnDefinition(){ Width = new GridLength(this.m_DropDownBox.WidthRequest) },
                        new ColumnDefinition(){ Width = new GridLength(0.075f * this.m_DropDownBox.WidthRequest) },
                    };

                // All three children start in cell (0,0) and are then spanned over the full
                // three-by-three grid, so they overlap; the drop-down box is added last and sits
                // above the two borders.
                this.m_MenuContextGrid.Add(m_Purple1, 0, 0);
                this.m_MenuContextGrid.Add(m_Purple2, 0, 0);
                this.m_MenuContextGrid.Add(m_DropDownBox, 0, 0);

                this.m_MenuContextGrid.SetColumnSpan(m_Purple1, 3);
                this.m_MenuContextGrid.SetRowSpan(m_Purple1, 3);
                this.m_MenuContextGrid.SetColumnSpan(m_Purple2, 3);
                this.m_MenuContextGrid.SetRowSpan(m_Purple2, 3);
                this.m_MenuContextGrid.SetColumnSpan(m_DropDownBox, 3);
                this.m_MenuContextGrid.SetRowSpan(m_DropDownBox, 3);

                this.m_Menu.SetView(this.m_MenuContextGrid);
                HMDebug.Verify(this.m_pComboBox != null);
                // The offset pulls the grid back by its margin so the drop-down box itself lands
                // where it should. For RIGHT with WidthRequest 200 and HeightRequest 100, X = -15
                // + 200 + 5 = 190 and Y = -7.5, so the box begins at x 205. For BOTTOM with
                // Bounds.Height 40, Y = 40 - 2 - 7.5 = 30.5, so the box's top row begins at 38.
                // LEFT and TOP leave the previous offsets unchanged.
                switch(this.m_pComboBox.Direction)
                {
                    case ContextMenuDirection.RIGHT:
                    {
                        this.m_MenuShowX = -0.075f * this.m_DropDownBox.WidthRequest + this.m_DropDownBox.WidthRequest + 5;
                        this.m_MenuShowY = -0.075f * this.m_DropDownBox.HeightRequest;
                        break;
                    }
                    case ContextMenuDirection.BOTTOM:
                    {
                        this.m_MenuShowX = -0.075f * this.m_DropDownBox.WidthRequest;
                        this.m_MenuShowY = this.Bounds.Height - 2 - 0.075f * this.m_DropDownBox.HeightRequest;
                        break;
                    }
                    case ContextMenuDirection.LEFT:
                    {
                        break;
                    }
                    case ContextMenuDirection.TOP:
                    {
                        break;
                    }
                    default:
                    {
                        HMDebug.Verify(false);
                        break;
                    }
                }
            }

            #region 动画

            /// <summary>
            /// 入场动画
            /// </summary>
            private Animation m_EnterAnimation = new Animation();

            /// <summary>
            /// 离场动画
            /// </summary>
            private Animation m_LeaveAnimation = new Animation();

            /// <summary>
            /// The press and release animations are replaced each time InitAnimation runs.
            /// </summary>
            private Animation m_TouchDownAnimation = new Animation();

            private Animation m_TouchUpAnimation = new Animation();

            /// <summary>
            /// Open and close animations for the drop-down menu, also rebuilt by InitAnimation.
            /// </summary>
            private Animation m_DropDownAnimationStart = new Animation();

            private Animation m_DropDownAnimationEnd = new Animation();

            /// <summary>
            /// 初始化绘制颜色
            /// </summary>
            public void InitDrawColor(Color color)
            {
                // 正常状态颜色
                this.m_DrawColorNormal = color;
                // Repaint at once so the new base color shows without waiting for an animation
                // frame.
                this.Invalidate();
            }

            public void InitAnimation()
            {
                // All children of one Animation share its timeline; in the gradient branch the
                // enter animation swaps the two endpoints while m_ArrowUp rises from 0 to
                // m_ArrowAnimationWidth, and the leave animation runs the swap and the arrow in
                // reverse.
                HMDebug.Verify(this.m_pComboBox != null);
                // 如果使用了渐变色背景
                if (this.m_pComboBox.IsBackColorGradient)
                {
                    // _DownColor can be null. The touch-down From channel then runs from
                    // BackColorTo to BackColorFrom, and the To channel is not animated at all.
                    var _DownColor = this.m_pComboBox.GetPressedBackgroundColor();
                    this.m_EnterAnimation = new Animation()
                    {
                        { 0d, 1d, this.BackColorFrom.AnimationColorTo(this.BackColorTo, Easing.Linear, v => {
                            this.m_FromColor = v;
                            this.Invalidate();
                        }) },
                        { 0d, 1d, this.BackColorTo.AnimationColorTo(this.BackColorFrom, Easing.Linear, v => {
                            this.m_ToColor = v;
                        }) },
                        { 0d, 1d, new Animation(v => {
                            this.m_ArrowUp = (float)v;
                            this.Invalidate();
                        }, 0d, this.m_ArrowAnimationWidth)}
                    };
                    this.m_LeaveAnimation = new Animation()
                    {
                         { 0d, 1d, this.BackColorFrom.AnimationColorTo(this.BackColorTo, Easing.Linear, v => {
                            this.m_ToColor = v;
                            this.Invalidate();
                        }) },
                        { 0d, 1d, this.BackColorTo.AnimationColorTo(this.BackColorFrom, Easing.Linear, v => {
                            this.m_FromColor = v;
                        }) },
                        { 0d, 1d, new Animation(v => {
                            this.m_ArrowUp = (float)v;
                            this.Invalidate();
                        }, this.m_ArrowAnimationWidth, 0d)}
                    };
                    this.m_TouchDownAnimation = new Animation()
                    {
                        { 0d, 1d, (_DownColor ?? this.BackColorTo).AnimationColorTo(_DownColor ?? this.BackColorFrom, Easing.Linear, v => {
                            this.m_FromColor = v;
                            this.Invalidate();
                        }) }
                    };
                    // A To channel is added only when there is a pressed color to move toward.
                    if (_DownColor != null)
                    {
                        this.m_TouchDownAnimation.Add(0d, 1d, this.BackColorTo.AnimationColorTo(_DownColor, Easing.Linear, v => { this.m_ToColor = v; }));
                    }

                    // The restoring variant starts from the values m_FromColor and m_ToColor hold
                    // when InitAnimation runs, not from their values at release.
                    this.m_TouchUpAnimation = this.m_pComboBox.ShouldAnimateRestoreGradientOnRelease()
                        ? new Animation()
                        {
                            { 0d, 1d, this.m_FromColor.AnimationColorTo(this.BackColorFrom, Easing.Linear, v => {
                                this.m_FromColor = v;
                                this.Invalidate();
                            }) },
                            { 0d, 1d, this.m_ToColor.AnimationColorTo(this.BackColorTo, Easing.Linear, v => {
                                this.m_ToColor = v;
                            }) }
                        }
                        : new Animation()
                        {
                            { 0d, 1d, this.BackColorFrom.AnimationColorTo(this.BackColorTo, Easing.Linear, v => {
                                this.m_FromColor = v;
                                this.Invalidate();
                            }) }
                        };
                }
                // 如果使用了单色背景
                else
                {
                    HMDebug.Verify(this.m_pComboBox != null);
                    // The solid-color branch animates m_DrawColorNormal between the fixed
                    // *_COLOR_NORMAL constants, and the arrow children here do not call
                    // Invalidate, so they repaint through the color child's callback.
                    this.m_EnterAnimation = new Animation()
                    {
                        { 0d, 1d, FROM_COLOR_NORMAL.AnimationColorTo(TO_COLOR_NORMAL, Easing.Linear, v => {
                            this.m_DrawColorNormal = v;
                            this.Invalidate();
                        }) },
                        { 0d, 1d, new Animation(v => {
                            this.m_ArrowUp = (float)v;
                        }, 0d, this.m_ArrowAnimationWidth)}
                    };
                    this.m_LeaveAnimation = new Animation()
                    {
                        { 0d, 1d, TO_COLOR_NORMAL.AnimationColorTo(FROM_COLOR_NORMAL, Easing.Linear, v => {
                            this.m_DrawColorNormal = v;
                            this.Invalidate();
                        }) },
                        { 0d, 1d, new Animation(v => {
                            this.m_ArrowUp = (float)v;
                        }, this.m_ArrowAnimationWidth, 0d)}
                    };
                    // Touch-down also moves the border from the combo box's BorderColor toward
                    // CLICK_BORDER_COLOR, which the drop-down close animation later undoes.
                    this.m_TouchDownAnimation = new Animation()
                    {
                        { 0d, 1d, TO_COLOR_NORMAL.AnimationColorTo(CLICK_COLOR_NORMAL, Easing.Linear, v => {
                            this.m_DrawColorNormal = v;
                            this.Invalidate();
                        }) },
                        { 0d, 1d, this.m_pComboBox.BorderColor.AnimationColorTo(CLICK_BORDER_COLOR, Easing.Linear, v => { this.m_BorderColor = v; }) }
                    };

                    this.m_TouchUpAnimation = new Animation()
                    {
                        { 0d, 1d, CLICK_COLOR_NORMAL.AnimationColorTo(TOUCH_UP_COLOR_NORMAL, Easing.Linear, v => {
                            this.m_DrawColorNormal = v;
                            this.Invalidate();
                        }) }
                    };

                    // Once the animations are built, the border and fill are reset to the combo
                    // box's current values so the idle state draws correctly.
                    this.m_BorderColor = this.m_pComboBox.BorderColor;
                    this.m_DrawColorNormal = this.m_pComboBox.BackColorCombo;
                }

                // 展开下拉菜单的动作
                this.m_DropDownAnimationStart = new Animation()
                {
                    { 0d, 0.8, new Animation(v => {
                        // Over the first 80% of the timeline the drop-down box fades from 0 to 1
                        // and scales from 0.9 to 1; at v = 0.5 its scale is 0.95.
                        this.m_DropDownBox.Opacity = v;
                        this.m_DropDownBox.Scale = 0.9f + 0.1 * v;
                        this.Invalidate();
                    }, 0d, 1d, Easing.CubicInOut) },
                    { 0d, 0.8, new Animation(v => {
                            // m_Purple1 shrinks from 1 to 0.87 over 0–0.8 while its opacity rises
                            // to 0.6 by 0.2 and falls back to 0 by 0.8; m_Purple2 repeats the same
                            // pulse 0.2 later, over 0.2–1.
                            this.m_Purple1.Scale = v;
                        }, 1d, 0.87, Easing.CubicInOut) },
                    { 0d, 0.2, new Animation(v => {
                            this.m_Purple1.Opacity = v;
                        }, 0d, 0.6, Easing.CubicInOut) },
                    { 0.2, 0.8, new Animation(v => {
                            this.m_Purple1.Opacity = v;
                        }, 0.6, 0, Easing.CubicInOut) },
                    { 0.2, 1, new Animation(v => {
                            this.m_Purple2.Scale = v;
                        }, 1d, 0.87, Easing.CubicInOut) },
                    { 0.2, 0.4, new Animation(v => {
                            this.m_Purple2.Opacity = v;
                        }, 0, 0.6, Easing.CubicInOut) },
                    { 0.4, 1, new Animation(v => {
                            this.m_Purple2.Opacity = v;
                        }, 0.6, 0, Easing.CubicInOut) },

                    { 0, 0.4, new Animation(v => {
                        // During the first 40% the arrow returns from m_ArrowAnimationWidth to 0.
                        this.m_ArrowUp = (float)v;
                        this.Invalidate();
                    }, this.m_ArrowAnimationWidth, 0, Easing.CubicInOut) },
                };

                // 收起下拉菜单的动作
                this.m_DropDownAnimationEnd = new Animation()
                {
                    { 0.5, 1, new Animation(v => {
                        // The drop-down fades out only in the second half of the close timeline,
                        // while the border color is restored across the whole span.
                        this.m_DropDownBox.Opacity = v;
                    }, 1d, 0, Easing.CubicInOut) },
                    // 这里需要把开始控件的颜色改回原始色
                    { 0d, 1, CLICK_BORDER_COLOR.AnimationColorTo(this.m_pComboBox.BorderColor, Easing.Linear, v => { this.m_BorderColor = v; }) },
                };
            }
            #endregion

            #region 控件事件

            /// <summary>
            /// 鼠标离开
            /// </summary>
            private void OnPointerExited(object? sender, PointerEventArgs e)
            {
                // 已经禁用则不反应
                if (!this.IsEnabled)
                {
                    return;
                }

                HMDebug.Verify(this.m_pComboBox != null);
                // With a null source, or one with zero or one entry, the hover, leave and press
                // handlers return before touching any state or animation.
                if (this.m_pComboBox.ItemsSource == null)
                {
                    return;
                }

                HMDebug.Verify(this.m_pComboBox.ItemsSource is ICollection);
                if (((ICollection)this.m_pComboBox.ItemsSource).Count <= 1)
                {
                    return;
                }

                // 设置状态
                this.m_IsPointerOver = false;
                // 如果有按下则取消掉
                if (this.m_IsPointerPressed)
                {
                    // Dropping the press flag on exit keeps a press that leaves the control from
                    // still counting as pressed.
                    this.m_IsPointerPressed = false;
                }
                // 离开动画
                this.ExecuteLeaveAnimation();
            }

            /// <summary>
            /// 执行鼠标离开动画
            /// </summary>
            private void ExecuteLeaveAnimation()
            {
                // 已经禁用则不反应
                if (!this.IsEnabled || this.Handler == null)
                {
                    // Without a handler there is no platform view to animate, so the leave
                    // animation is skipped.
                    return;
                }

                // Enter and touch-up write the same color fields, so they are aborted before the
                // reused leave animation is reset and started over.
                this.AbortAnimation(ENTER_ANIMATION);
                this.AbortAnimation(TOUCH_UP_ANIMATION);
                this.m_LeaveAnimation.Reset();
                // The rate of 16 ms gives roughly 60 frames per second. On finish, the solid-color
                // case snaps m_DrawColorNormal to BackColorCombo instead of leaving it at
                // FROM_COLOR_NORMAL, while gradient colors stay where the animation ended.
                this.m_LeaveAnimation.Commit(this, LEAVE_ANIMATION, 16, LEAVE_ANIMATION_DURATION, Easing.Linear
                    , (d, v) => {
                        // 只有动画中有颜色变化时才最后复位颜色
                        HMDebug.Verify(this.m_pComboBox != null);
                        if (!this.m_pComboBox.IsBackColorGradient)
                        {
                            this.m_DrawColorNormal = this.m_pComboBox.BackColorCombo;
                            this.Invalidate();
                        }
                    }
                );
            }

            /// <summary>
            /// 鼠标进入
            /// </summary>
            private void OnPointerEntered(object? sender, PointerEventArgs e)
            {
                // 已经禁用则不反应
                if (!this.IsEnabled)
                {
                    return;
                }

                HMDebug.Verify(this.m_pComboBox != null);
                if (this.m_pComboBox.ItemsSource == null)
                {
                    return;
                }

                HMDebug.Verify(this.m_pComboBox.ItemsSource is ICollection);
                if (((ICollection)this.m_pComboBox.ItemsSource).Count <= 1)
                {
                    return;
                }
                // The hover flag is set even when hover animation is off, and a plain Invalidate
                // then repaints without animating.
                this.m_IsPointerOver = true;
                if (!this.m_pComboBox.ShouldAnimateHover())
                {
                    this.Invalidate();
                    return;
                }

                // Aborting the leave animation first keeps it from overwriting the colors the
                // enter animation is writing.
                this.AbortAnimation(LEAVE_ANIMATION);
                this.m_EnterAnimation.Reset();

                // 让动画定时开始
                this.m_EnterAnimation.Commit(this, ENTER_ANIMATION, 16, ENTER_ANIMATION_DURATION, Easing.Linear);
            }

            /// <summary>
            /// 鼠标按下
            /// </summary>
            private void OnPointerPressed(object? pSender, PointerEventArgs e)
            {
                // 已经禁用则不反应
                if (!this.IsEnabled)
                {
                    return;
                }
                HMDebug.Verify(this.m_pComboBox != null);
                if (this.m_pComboBox.ItemsSource == null)
                {
                    return;
                }

                HMDebug.Verify(this.m_pComboBox.ItemsSource is ICollection);
                if (((ICollection)this.m_pComboBox.ItemsSource).Count <= 1)
                {
                    return;
                }
                // Aborting touch-up lets a quick second press restart touch-down cleanly instead
                // of racing the release animation.
                this.m_IsPointerPressed = true;
                this.AbortAnimation(TOUCH_UP_ANIMATION);
                this.m_TouchDownAnimation.Reset();

                // 让动画定时开始
                this.m_TouchDownAnimation.Commit(this, TOUCH_DOWN_ANIMATION, 16, TOUCH_DOWN_ANIMATION_DURATION, Easing.Linear);
            }
            #endregion
        }
    }
}
