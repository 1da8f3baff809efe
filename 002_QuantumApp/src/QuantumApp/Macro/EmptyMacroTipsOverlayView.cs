/*
 * Shows an overlay that highlights one target element, places a tips panel (image plus localized
 * description) beside it, and draws a dashed curved arrow from the panel to the bottom centre of
 * the target. AttachTarget stores the target and a root element and listens to their size changes.
 * RefreshLayout does the geometry: it sets the highlight border's margins, sizes and shifts the
 * panel, and hands the arrow's start and end points to the nested drawable. RefreshLayout runs on
 * Loaded, on size changes of the overlay, its grid or the attached elements, and when the overlay
 * becomes visible. Tapping the highlight raises CreateNewTapped.
 */
using System;
using ELBELIA.Components.Maui.Controls;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Graphics;
using QuantumApp.Localization;
using QECommon.Localization;

namespace QuantumApp.Macro
{
    public class EmptyMacroTipsOverlayView : ContentView
    {
        private const string MACRO_TIPS_IMAGE_NAME = "macro_tips.png";
        private const double MACRO_TIPS_IMAGE_WIDTH = 425;
        private const double MACRO_TIPS_IMAGE_HEIGHT = 294;
        private const float MACRO_ARROW_HEAD_SIZE = 12;
        private const double MACRO_DESCRIPTION_GAP = 16;
        private const double MACRO_PANEL_LEFT_MARGIN = 16;
        private const double MACRO_PANEL_RIGHT_MARGIN = 32;
        private const float MACRO_ARROW_TAIL_OFFSET_Y = 10;
        private const float MACRO_ARROW_HEAD_ANGLE_DEGREES = 32;

        private readonly Grid m_RootGrid;
        private readonly VerticalStackLayout m_TipsPanel;
        private readonly GraphicsView m_ArrowView;
        private readonly ArrowDrawable m_ArrowDrawable;
        private readonly Image m_TipsImage;
        private readonly Label m_DescriptionLabel;
        private readonly Border m_HighlightBorder;

        private VisualElement? m_TargetElement;
        private VisualElement? m_RootElement;

        public event EventHandler? CreateNewTapped;

        public EmptyMacroTipsOverlayView()
        {
            // InputTransparent is false, so the overlay takes touches itself instead of letting
            // them reach the views beneath it.
            SetDynamicResource(BackgroundColorProperty, "TransparentColor");
            InputTransparent = false;

            // With Fill options the border's rectangle is set only by its Margin, which
            // RefreshLayout sets to frame the target.
            m_HighlightBorder = new Border
            {
                BackgroundColor = Colors.Transparent,
                StrokeThickness = 4,
                StrokeShape = new RoundRectangle
                {
                    CornerRadius = 6
                },
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill
            };
            m_HighlightBorder.SetDynamicResource(Border.StrokeProperty, "QE1");
            TapGestureRecognizer createNewTap = new TapGestureRecognizer();
            // A tap on the highlighted target raises CreateNewTapped with the overlay as sender.
            createNewTap.Tapped += (_, _) => CreateNewTapped?.Invoke(this, EventArgs.Empty);
            m_HighlightBorder.GestureRecognizers.Add(createNewTap);

            // The arrow view is input-transparent, so it never blocks taps meant for the highlight
            // border.
            m_ArrowDrawable = new ArrowDrawable();
            m_ArrowView = new GraphicsView
            {
                Drawable = m_ArrowDrawable,
                InputTransparent = true,
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill
            };

            m_TipsImage = new Image
            {
                Source = MACRO_TIPS_IMAGE_NAME,
                Aspect = Aspect.AspectFit,
                WidthRequest = MACRO_TIPS_IMAGE_WIDTH,
                HeightRequest = MACRO_TIPS_IMAGE_HEIGHT
            };

            m_DescriptionLabel = new Label
            {
                Margin = new Thickness(MACRO_PANEL_LEFT_MARGIN),
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.Fill
            };
            m_DescriptionLabel.Translate(Label.TextProperty, Localized.Str("With macros, you can make one action do more. Launch your favorite apps or websites instantly, or automate repetitive tasks by triggering a sequence of keystrokes."));
            m_DescriptionLabel.SetDynamicResource(VisualElement.StyleProperty, "Body2_Regular_Lbl");

            m_TipsPanel = new VerticalStackLayout
            {
                Spacing = MACRO_DESCRIPTION_GAP,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = MACRO_TIPS_IMAGE_WIDTH
            };
            m_TipsPanel.Add(m_TipsImage);
            m_TipsPanel.Add(m_DescriptionLabel);

            m_RootGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill
            };
            // Later children draw on top, so the order is arrow, then panel, then highlight
            // border; the border stays above the others and receives the tap.
            m_RootGrid.Add(m_ArrowView);
            m_RootGrid.Add(m_TipsPanel);
            m_RootGrid.Add(m_HighlightBorder);

            m_TipsImage.WidthRequest = MACRO_TIPS_IMAGE_WIDTH;
            m_TipsImage.HeightRequest = MACRO_TIPS_IMAGE_HEIGHT;

            m_DescriptionLabel.WidthRequest = MACRO_TIPS_IMAGE_WIDTH;

            // With a zero margin the border covers the whole overlay until the first successful
            // RefreshLayout shrinks it onto the target.
            m_HighlightBorder.Margin = new Thickness(0);

            Content = m_RootGrid;

            // Several triggers exist because any one of them may fire before the overlay or the
            // target has a real size; RefreshLayout ignores the early calls.
            Loaded += OnLoaded;
            SizeChanged += (_, _) => RefreshLayout();
            m_RootGrid.SizeChanged += (_, _) => RefreshLayout();
        }

        /// <summary>
        /// DetachTarget runs first, so a second attach does not leave SizeChanged handlers on the
        /// old elements or add duplicate handlers.
        /// </summary>
        public void AttachTarget(VisualElement targetElement, VisualElement rootElement)
        {
            DetachTarget();
            m_TargetElement = targetElement;
            m_RootElement = rootElement;

            m_TargetElement.SizeChanged += OnSizeChanged;
            m_RootElement.SizeChanged += OnSizeChanged;
            RefreshLayout();
        }

        /// <summary>
        /// Removes the size handlers and clears both references. It does nothing when nothing is
        /// attached and leaves the last layout as it was.
        /// </summary>
        public void DetachTarget()
        {
            if (m_TargetElement != null)
            {
                m_TargetElement.SizeChanged -= OnSizeChanged;
                m_TargetElement = null;
            }

            if (m_RootElement != null)
            {
                m_RootElement.SizeChanged -= OnSizeChanged;
                m_RootElement = null;
            }
        }

        private void OnLoaded(object? sender, EventArgs e)
        {
            RefreshLayout();
        }

        protected override void OnPropertyChanged(string? propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            // RefreshLayout does nothing while the overlay is hidden, so the layout is redone as
            // soon as IsVisible turns true.
            if (propertyName == nameof(IsVisible) && IsVisible)
            {
                RefreshLayout();
            }
        }

        public void RefreshLayout()
        {
            // The layout needs an attached target and root, plus positive sizes for both the
            // overlay and the target; otherwise the previous layout stays.
            if (!IsVisible ||
                m_TargetElement == null ||
                m_RootElement == null ||
                Width <= 0 ||
                Height <= 0 ||
                m_TargetElement.Width <= 0 ||
                m_TargetElement.Height <= 0)
            {
                return;
            }

            // The target's position relative to the root element is used directly as coordinates
            // inside this overlay.
            Point relativeLocation = m_TargetElement.GetRelativeLocation(m_RootElement);
            double targetX = relativeLocation.X;
            double targetY = relativeLocation.Y;
            double targetWidth = m_TargetElement.Width;
            double targetHeight = m_TargetElement.Height;

            // Right and bottom margins are the space left after the target. Example: overlay
            // 800x600, target at (100,50) sized 200x40 gives margins (100, 50, 500, 510).
            m_HighlightBorder.Margin = new Thickness(
                targetX,
                targetY,
                Width - targetX - targetWidth,
                Height - targetY - targetHeight);

            // Panel width is the overlay width minus both side margins (48), clamped to 240..425.
            // Width 800 gives 425, width 300 gives 252, width 200 gives 240.
            double tipsWidth = Math.Min(MACRO_TIPS_IMAGE_WIDTH, Math.Max(240, Width - MACRO_PANEL_LEFT_MARGIN - MACRO_PANEL_RIGHT_MARGIN));
            double tipsImageWidth = tipsWidth;
            // The image height keeps the 425:294 ratio. Example: width 252 gives 294*252/425,
            // about 174.3.
            double tipsHeight = MACRO_TIPS_IMAGE_HEIGHT * tipsImageWidth / MACRO_TIPS_IMAGE_WIDTH;
            double maxPanelShiftLeft = Math.Max(0, Width - tipsWidth - MACRO_PANEL_RIGHT_MARGIN);
            // The panel's left edge starts centred, but no further right than 32 from the right
            // edge and no further left than 16. Width 800: centred 187.5, limit 343, so 187.5.
            // Width 300: centred 24, limit 16, so 16.
            double panelShiftLeft = Math.Max(MACRO_PANEL_LEFT_MARGIN, Math.Min((Width - tipsWidth) / 2, maxPanelShiftLeft));
            // Subtracts the label's 16-per-side margin. Example: 425 gives 393.
            double descriptionWidth = Math.Max(0, tipsWidth - m_DescriptionLabel.Margin.HorizontalThickness);

            m_TipsPanel.WidthRequest = tipsWidth;
            m_TipsImage.WidthRequest = tipsImageWidth;
            m_TipsImage.HeightRequest = tipsHeight;
            m_DescriptionLabel.WidthRequest = descriptionWidth;
            m_DescriptionLabel.MaximumWidthRequest = descriptionWidth;

            // The panel is measured at the chosen width with unbounded height, so the wrapped
            // description text is included in panelHeight.
            double panelHeight = m_TipsPanel.Measure(tipsWidth, double.PositiveInfinity).Height;

            double maxPanelShiftDown = Math.Max(0, Height - panelHeight - 24);
            // The top offset starts centred, but leaves at least 24 below the panel and at least
            // 12 above it. Example: height 600, panel 400: centred 100, limit 176, so 100.
            double panelShiftDown = Math.Max(12, Math.Min((Height - panelHeight) / 2, maxPanelShiftDown));

            // The panel is laid out centred by its Center options, so the translations move it
            // from that centred spot to the computed offsets. In the centred case both are 0.
            m_TipsPanel.TranslationX = panelShiftLeft - ((Width - tipsWidth) / 2);
            m_TipsPanel.TranslationY = panelShiftDown - ((Height - panelHeight) / 2);

            // The arrow starts at the panel's left edge (panelShiftLeft), level with the image's
            // vertical centre; the image is the panel's first child.
            float panelRightX = (float)panelShiftLeft;
            float panelImageCenterY = (float)(panelShiftDown + (tipsHeight / 2));
            float targetCenterX = (float)(targetX + (targetWidth / 2));
            float targetBottomY = (float)(targetY + targetHeight);

            // Both points are in overlay coordinates because the arrow view fills the same grid.
            m_ArrowDrawable.StartPoint = new PointF(panelRightX, panelImageCenterY);
            m_ArrowDrawable.EndPoint = new PointF(targetCenterX, targetBottomY);
            // Invalidate makes the GraphicsView call Draw again with the new points.
            m_ArrowView.Invalidate();
        }

        private void OnSizeChanged(object? sender, EventArgs e)
        {
            RefreshLayout();
        }

        /// <summary>
        /// Draws a dashed path of three cubic Bézier segments from just below StartPoint to
        /// EndPoint: in to a joint, a loop to the right, then down into the end. A solid two-line
        /// arrowhead follows the final tangent.
        /// </summary>
        private sealed class ArrowDrawable : IDrawable
        {
            private const string STROKE_COLOR = "#6506FF";
            private const float STROKE_SIZE = 2;
            private const float ARROW_HEAD_SIZE = 12;
            private const float DASH_LENGTH = 2;
            private const float DASH_GAP = 3;
            /// <summary>
            /// The joint, where the loop begins, sits 40% of the horizontal distance and 30% of the
            /// vertical distance from the tail.
            /// </summary>
            private const float JOINT_X_RATIO = 0.4f;
            private const float JOINT_Y_RATIO = 0.3f;
            /// <summary>
            /// The loop size is 20% of each distance, then clamped by ClampLoopWidth and
            /// ClampLoopHeight.
            /// </summary>
            private const float LOOP_WIDTH_RATIO = 0.2f;
            private const float LOOP_HEIGHT_RATIO = 0.2f;
            private const float TAIL_DROP_RATIO = 0.19f;
            /// <summary>
            /// Segment ratios scale different bases: deltaX/deltaY for segment 1's first control,
            /// loopWidth/loopHeight for the joint-relative points, and deltaX/tailDropY for segment
            /// 3's second control.
            /// </summary>
            private const float SEGMENT1_CONTROL1_X_RATIO = 0f;
            private const float SEGMENT1_CONTROL1_Y_RATIO = 0f;
            private const float SEGMENT1_CONTROL2_X_RATIO = 0f;
            private const float SEGMENT1_CONTROL2_Y_RATIO = 1.5f;
            private const float SEGMENT2_CONTROL1_X_RATIO = 0f;
            private const float SEGMENT2_CONTROL1_Y_RATIO = -3f;
            private const float SEGMENT2_CONTROL2_X_RATIO = 3f;
            private const float SEGMENT2_CONTROL2_Y_RATIO = -2f;
            private const float SEGMENT2_END_X_RATIO = 1.6f;
            private const float SEGMENT2_END_Y_RATIO = -0.7f;
            private const float SEGMENT3_CONTROL1_X_RATIO = -0.2f;
            private const float SEGMENT3_CONTROL1_Y_RATIO = 0f;
            private const float SEGMENT3_CONTROL2_X_RATIO = 0.25f;
            private const float SEGMENT3_CONTROL2_Y_RATIO = -2f;

            public PointF StartPoint { get; set; }

            public PointF EndPoint { get; set; }

            /// <summary>
            /// Keeps the loop 36..88 wide. Example: a 300 horizontal distance gives 60; 100 gives
            /// 20, raised to 36.
            /// </summary>
            private static float ClampLoopWidth(float value)
            {
                return Math.Max(36, Math.Min(88, value));
            }

            /// <summary>
            /// Keeps the loop 28..72 tall, so short or long vertical distances still give a visible
            /// loop.
            /// </summary>
            private static float ClampLoopHeight(float value)
            {
                return Math.Max(28, Math.Min(72, value));
            }

            public void Draw(ICanvas canvas, RectF dirtyRect)
            {
                // Start and end are both (0,0) until RefreshLayout first sets them, so nothing is
                // drawn before layout.
                if (StartPoint == EndPoint)
                {
                    return;
                }

                // The line begins 10 below the start point.
                PointF tailPoint = new PointF(StartPoint.X, StartPoint.Y + MACRO_ARROW_TAIL_OFFSET_Y);

                // The stroke settings are wrapped in SaveState/RestoreState so they do not carry
                // over to other drawing on the canvas.
                canvas.SaveState();
                canvas.StrokeColor = Color.FromArgb(STROKE_COLOR);
                canvas.StrokeSize = STROKE_SIZE;
                canvas.StrokeLineCap = LineCap.Round;
                canvas.StrokeLineJoin = LineJoin.Round;
                // Dashes are 2 long with 3-unit gaps; the arrowhead turns the pattern off later.
                canvas.StrokeDashPattern = new float[] { DASH_LENGTH, DASH_GAP };

                PathF path = new PathF();
                path.MoveTo(tailPoint.X, tailPoint.Y);

                float deltaX = EndPoint.X - tailPoint.X;
                float deltaY = EndPoint.Y - tailPoint.Y;
                float absDeltaX = Math.Abs(deltaX);
                float absDeltaY = Math.Abs(deltaY);

                float jointX = tailPoint.X + (deltaX * JOINT_X_RATIO);
                float jointY = tailPoint.Y + (deltaY * JOINT_Y_RATIO);
                float loopWidth = ClampLoopWidth(absDeltaX * LOOP_WIDTH_RATIO);
                float loopHeight = ClampLoopHeight(absDeltaY * LOOP_HEIGHT_RATIO);
                // tailDropY sets how far below the end the last control point sits, with a minimum
                // of 18.
                float tailDropY = Math.Max(18, absDeltaY * TAIL_DROP_RATIO);

                // Both control points of segment 1 sit at the tail or directly below the joint
                // (1.5 loop heights), so the curve leaves the tail and arrives at the joint
                // heading upward.
                path.CurveTo(
                    tailPoint.X + (deltaX * SEGMENT1_CONTROL1_X_RATIO),
                    tailPoint.Y + (deltaY * SEGMENT1_CONTROL1_Y_RATIO),
                    jointX + (loopWidth * SEGMENT1_CONTROL2_X_RATIO),
                    jointY + (loopHeight * SEGMENT1_CONTROL2_Y_RATIO),
                    jointX,
                    jointY);

                // The loop runs up (3 loop heights), right and up, and ends 1.6 loop widths right
                // and 0.7 loop heights above the joint. Example: loop 60x40 ends at joint + (96,
                // -28).
                path.CurveTo(
                    jointX + (loopWidth * SEGMENT2_CONTROL1_X_RATIO),
                    jointY + (loopHeight * SEGMENT2_CONTROL1_Y_RATIO),
                    jointX + (loopWidth * SEGMENT2_CONTROL2_X_RATIO),
                    jointY + (loopHeight * SEGMENT2_CONTROL2_Y_RATIO),
                    jointX + (loopWidth * SEGMENT2_END_X_RATIO),
                    jointY + (loopHeight * SEGMENT2_END_Y_RATIO));

                // The last control point is 0.25 deltaX back and 2*tailDropY below the end, so the
                // path arrives at the target's bottom edge moving upward.
                path.CurveTo(
                    jointX + (loopWidth * SEGMENT3_CONTROL1_X_RATIO),
                    jointY + (loopHeight * SEGMENT3_CONTROL1_Y_RATIO),
                    EndPoint.X - (deltaX * SEGMENT3_CONTROL2_X_RATIO),
                    EndPoint.Y - (tailDropY * SEGMENT3_CONTROL2_Y_RATIO),
                    EndPoint.X,
                    EndPoint.Y);

                canvas.DrawPath(path);

                // This works out to (0.25*deltaX, -2*tailDropY), the tangent from the last control
                // point to the end. Example: deltaX 300, tailDropY 18 gives (75, -36) before
                // normalising.
                System.Numerics.Vector2 direction = new System.Numerics.Vector2(
                    EndPoint.X - (EndPoint.X - (deltaX * SEGMENT3_CONTROL2_X_RATIO)),
                    EndPoint.Y - (EndPoint.Y - (tailDropY * SEGMENT3_CONTROL2_Y_RATIO)));
                if (direction.LengthSquared() <= 0)
                {
                    direction = new System.Numerics.Vector2(0, -1);
                }

                direction = System.Numerics.Vector2.Normalize(direction);

                const float ARROW_HEAD_ANGLE_RADIANS = MACRO_ARROW_HEAD_ANGLE_DEGREES * MathF.PI / 180f;

                // The arrowhead is drawn solid, with the same colour and width.
                canvas.StrokeDashPattern = null;
                PathF arrowheadPath = new PathF();
                // The two head points lie 12 back from the end along the direction, rotated by
                // plus and minus 32 degrees (about 0.5585 radians).
                System.Numerics.Vector2 leftDirection = Rotate(direction, ARROW_HEAD_ANGLE_RADIANS);
                System.Numerics.Vector2 rightDirection = Rotate(direction, -ARROW_HEAD_ANGLE_RADIANS);
                PointF leftPoint = new PointF(EndPoint.X - (leftDirection.X * ARROW_HEAD_SIZE), EndPoint.Y - (leftDirection.Y * ARROW_HEAD_SIZE));
                PointF rightPoint = new PointF(EndPoint.X - (rightDirection.X * ARROW_HEAD_SIZE), EndPoint.Y - (rightDirection.Y * ARROW_HEAD_SIZE));

                arrowheadPath.MoveTo(leftPoint.X, leftPoint.Y);
                arrowheadPath.LineTo(EndPoint.X, EndPoint.Y);
                arrowheadPath.LineTo(rightPoint.X, rightPoint.Y);

                canvas.DrawPath(arrowheadPath);
                canvas.RestoreState();
            }

            /// <summary>
            /// Standard 2D rotation matrix applied to the vector.
            /// </summary>
            private static System.Numerics.Vector2 Rotate(System.Numerics.Vector2 vector, float radians)
            {
                float cos = MathF.Cos(radians);
                float sin = MathF.Sin(radians);
                return new System.Numerics.Vector2(
                    (vector.X * cos) - (vector.Y * sin),
                    (vector.X * sin) + (vector.Y * cos));
            }
        }
    }
}
