/*
 * Draws a circular progress ring with a gap, using SkiaSharp. It can also show an icon at the top
 * and, in the centre, a percentage with a suffix, or a fallback text when the progress is not
 * valid. Bindable properties hold the style and values. The OnPropertyChanged override turns
 * changes into cached state: UpdateDisplayText sets the value string and the normalized progress,
 * RecalculateAngles sets the arc geometry, UpdateIcon loads the bitmap, and other changes mark the
 * text layout dirty. Each paint clears the surface and then draws the background, ring, icon and
 * text in that order. EnsureTextMetrics recomputes text positions only when they are marked dirty
 * or the surface size changes, and an intro animation fades the progress arc and the text from
 * alpha 0 to 1 on a timeline built from the delay and duration properties.
 */
using ELBELIA.Components.Maui.Interfaces;
using SkiaSharp;
using SkiaSharp.Views.Maui;
using SkiaSharp.Views.Maui.Controls;
using IElement = ELBELIA.Components.Maui.Interfaces.IElement;

namespace ELBELIA.Components.Maui.Controls
{
    /// <summary>
    /// Implements the library's IElement interface, whose CreateProperty helper builds every
    /// bindable property below.
    /// </summary>
    public class CircularProgressBar : SKCanvasView, IElement
    {
        #region Bindable Properties

        /// <summary>
        /// Fill colour for the whole surface, painted first on each frame; the transparent default
        /// leaves whatever is behind the control visible.
        /// </summary>
        public static readonly BindableProperty BackColorProperty = IElement.CreateProperty(
            nameof(BackColor),
            typeof(Color),
            typeof(CircularProgressBar),
            Colors.Transparent);
        public Color BackColor
        {
            get => (Color)GetValue(BackColorProperty);
            set => SetValue(BackColorProperty, value);
        }
        #region 进度计算
        /// <summary>
        /// Raw progress in the Minimum..Maximum range; it counts as valid only when Minimum &lt;
        /// Progress &lt;= Maximum, so the default of 0 with Minimum 0 is invalid and shows
        /// DisplayText while EnableDisplayText is on.
        /// </summary>
        public static readonly BindableProperty ProgressProperty = IElement.CreateProperty(
            nameof(Progress),
            typeof(float),
            typeof(CircularProgressBar),
            default(float));
        public float Progress
        {
            get => (float)GetValue(ProgressProperty);
            set => SetValue(ProgressProperty, value);
        }


        public static readonly BindableProperty MinimumProperty = IElement.CreateProperty(
            nameof(Minimum),
            typeof(float),
            typeof(CircularProgressBar),
            default(float));
        public float Minimum
        {
            get => (float)GetValue(MinimumProperty);
            set => SetValue(MinimumProperty, value);
        }

        /// <summary>
        /// Upper bound, defaulting to 1, so a Progress of 0.42 is shown as 42.
        /// </summary>
        public static readonly BindableProperty MaximumProperty = IElement.CreateProperty(
            nameof(Maximum),
            typeof(float),
            typeof(CircularProgressBar),
            1f);
        public float Maximum
        {
            get => (float)GetValue(MaximumProperty);
            set => SetValue(MaximumProperty, value);
        }

        /// <summary>
        /// Width of the coloured progress arc only; the track is stroked with the larger of this
        /// and TrackThickness, so a thinner progress arc sits inside the track.
        /// </summary>
        public static readonly BindableProperty ProgressThicknessProperty = IElement.CreateProperty(
            nameof(ProgressThickness),
            typeof(float),
            typeof(CircularProgressBar),
            8f);
        public float ProgressThickness
        {
            get => (float)GetValue(ProgressThicknessProperty);
            set => SetValue(ProgressThicknessProperty, value);
        }

        public static readonly BindableProperty ProgressColorProperty = IElement.CreateProperty(
            nameof(ProgressColor),
            typeof(Color),
            typeof(CircularProgressBar),
            Color.FromArgb("#00F1C0"));
        public Color ProgressColor
        {
            get => (Color)GetValue(ProgressColorProperty);
            set => SetValue(ProgressColorProperty, value);
        }

        /// <summary>
        /// Colour of the full-length track arc; unlike the progress arc, it is not faded by the
        /// intro animation.
        /// </summary>
        public static readonly BindableProperty TrackColorProperty = IElement.CreateProperty(
            nameof(TrackColor),
            typeof(Color),
            typeof(CircularProgressBar),
            Color.FromArgb("#262533"));
        public Color TrackColor
        {
            get => (Color)GetValue(TrackColorProperty);
            set => SetValue(TrackColorProperty, value);
        }

        /// <summary>
        /// Also feeds the ring radius: DrawProgress subtracts half of max(TrackThickness,
        /// ProgressThickness) so the stroke stays inside the surface.
        /// </summary>
        public static readonly BindableProperty TrackThicknessProperty = IElement.CreateProperty(
            nameof(TrackThickness),
            typeof(float),
            typeof(CircularProgressBar),
            10f);
        public float TrackThickness
        {
            get => (float)GetValue(TrackThicknessProperty);
            set => SetValue(TrackThicknessProperty, value);
        }

        /// <summary>
        /// ConvertLineCap maps this to a Skia cap, which both arcs use; Round and Square caps
        /// extend past the arc ends by half the stroke width, which narrows the visible gap.
        /// </summary>
        public static readonly BindableProperty StrokeLineCapProperty = IElement.CreateProperty(
            nameof(StrokeLineCap),
            typeof(LineCap),
            typeof(CircularProgressBar),
            LineCap.Round);
        public LineCap StrokeLineCap
        {
            get => (LineCap)GetValue(StrokeLineCapProperty);
            set => SetValue(StrokeLineCapProperty, value);
        }
        #endregion

        #region 图标
        /// <summary>
        /// Resource path that UpdateIcon reads through MainAssembly.GetResourceFileStream; an empty
        /// or whitespace value removes the icon.
        /// </summary>
        public static readonly BindableProperty IconSourceProperty = IElement.CreateProperty(
            nameof(IconSource),
            typeof(string),
            typeof(CircularProgressBar),
            string.Empty);
        public string IconSource
        {
            get => (string)GetValue(IconSourceProperty);
            set => SetValue(IconSourceProperty, value);
        }

        /// <summary>
        /// When set, the icon is tinted with an SrcIn blend filter, which keeps the icon's alpha
        /// shape and replaces its colours; null draws the bitmap's own colours.
        /// </summary>
        public static readonly BindableProperty IconColorProperty = IElement.CreateProperty(
            nameof(IconColor),
            typeof(Color),
            typeof(CircularProgressBar),
            null);
        public Color IconColor
        {
            get => (Color)GetValue(IconColorProperty);
            set => SetValue(IconColorProperty, value);
        }

        /// <summary>
        /// Destination size of the icon, which is drawn horizontally centred at the top edge of the
        /// surface; a width or height of zero or less hides it, and the whole bitmap is scaled to
        /// this size.
        /// </summary>
        public static readonly BindableProperty IconSizeProperty = IElement.CreateProperty(
            nameof(IconSize),
            typeof(SizeF),
            typeof(CircularProgressBar),
            new SizeF(16, 16));
        public SizeF IconSize
        {
            get => (SizeF)GetValue(IconSizeProperty);
            set => SetValue(IconSizeProperty, value);
        }
        #endregion

        #region 间隙
        public static readonly BindableProperty GapRatioProperty = IElement.CreateProperty(
            nameof(GapRatio),
            typeof(float),
            typeof(CircularProgressBar),
            0.15f);
        /// <summary>间隙占圆心角的比例（0==不间隙，0.15==占15%）</summary>
        public float GapRatio
        {
            // RecalculateAngles clamps the value to [0,1] before use, so negative values act as 0
            // and values above 1 act as a full gap.
            get => (float)GetValue(GapRatioProperty);
            set => SetValue(GapRatioProperty, value);
        }
        #endregion

        #region 播放组件
        public static readonly BindableProperty RingPaddingProperty = IElement.CreateProperty(
            nameof(RingPadding),
            typeof(float),
            typeof(CircularProgressBar),
            0f);
        /// <summary>环内边距（调大后，圆环会缩小）</summary>
        public float RingPadding
        {
            // Subtracted from the ring radius; once the radius would fall below zero, the ring is
            // not drawn at all.
            get => (float)GetValue(RingPaddingProperty);
            set => SetValue(RingPaddingProperty, value);
        }

        /// <summary>
        /// Text size in canvas units; since IgnorePixelScaling is set, these match the view's
        /// device-independent units.
        /// </summary>
        public static readonly BindableProperty ValueFontSizeProperty = IElement.CreateProperty(
            nameof(ValueFontSize), 
            typeof(float), 
            typeof(CircularProgressBar), 
            20f);
        public float ValueFontSize
        {
            get => (float)GetValue(ValueFontSizeProperty);
            set => SetValue(ValueFontSizeProperty, value);
        }

        public static readonly BindableProperty ValueFontColorProperty = IElement.CreateProperty(
            nameof(ValueFontColor), 
            typeof(Color), 
            typeof(CircularProgressBar), 
            Colors.White);
        public Color ValueFontColor
        {
            get => (Color)GetValue(ValueFontColorProperty);
            set => SetValue(ValueFontColorProperty, value);
        }


        /// <summary>
        /// Empty or whitespace makes ResolveTypeface ask Skia for its default family at the
        /// requested weight.
        /// </summary>
        public static readonly BindableProperty ValueFontFamilyProperty = IElement.CreateProperty(
            nameof(ValueFontFamily),
            typeof(string),
            typeof(CircularProgressBar),
            string.Empty);
        public string ValueFontFamily
        {
            get => (string)GetValue(ValueFontFamilyProperty);
            set => SetValue(ValueFontFamilyProperty, value);
        }

        /// <summary>
        /// 300	Light  |  400	Regular(Normal)  |  500	Medium  |  600	Semibold  |  700	Bold
        /// </summary>
        public static readonly BindableProperty ValueFontWeightProperty = IElement.CreateProperty(
            nameof(ValueFontWeight),
            typeof(int),
            typeof(CircularProgressBar),
            700);
        public int ValueFontWeight
        {
            get => (int)GetValue(ValueFontWeightProperty);
            set => SetValue(ValueFontWeightProperty, value);
        }

        public static readonly BindableProperty SuffixProperty = IElement.CreateProperty(
            nameof(Suffix), 
            typeof(string), 
            typeof(CircularProgressBar), 
            "%");

        /// <summary>→ 若为 null 或空字符串：禁用 Suffix</summary>
        public string Suffix
        {
            get => (string)GetValue(SuffixProperty);
            set => SetValue(SuffixProperty, value);
        }

        /// <summary>Suffix 后缀字体补丁</summary>
        public static readonly BindableProperty SuffixLeftPaddingProperty = IElement.CreateProperty(
            nameof(SuffixLeftPadding), 
            typeof(float), 
            typeof(CircularProgressBar), 
            0f);
        /// <summary>
        /// Horizontal gap between the value's width and the suffix's glyph box; it also widens the
        /// total width used for centring.
        /// </summary>
        public float SuffixLeftPadding
        {
            get => (float)GetValue(SuffixLeftPaddingProperty);
            set => SetValue(SuffixLeftPaddingProperty, value);
        }

        public static readonly BindableProperty SuffixFontSizeProperty = IElement.CreateProperty(
            nameof(SuffixFontSize),
            typeof(float),
            typeof(CircularProgressBar), 
            14f);
        public float SuffixFontSize
        {
            get => (float)GetValue(SuffixFontSizeProperty);
            set => SetValue(SuffixFontSizeProperty, value);
        }

        public static readonly BindableProperty SuffixFontColorProperty = IElement.CreateProperty(
            nameof(SuffixFontColor),
            typeof(Color),
            typeof(CircularProgressBar), 
            Colors.White);
        public Color SuffixFontColor
        {
            get => (Color)GetValue(SuffixFontColorProperty);
            set => SetValue(SuffixFontColorProperty, value);
        }

        public static readonly BindableProperty SuffixFontFamilyProperty = IElement.CreateProperty(
            nameof(SuffixFontFamily),
            typeof(string),
            typeof(CircularProgressBar),
            string.Empty);
        public string SuffixFontFamily
        {
            get => (string)GetValue(SuffixFontFamilyProperty);
            set => SetValue(SuffixFontFamilyProperty, value);
        }

        public static readonly BindableProperty SuffixFontWeightProperty = IElement.CreateProperty(
            nameof(SuffixFontWeight),
            typeof(int),
            typeof(CircularProgressBar), 
            400);
        public int SuffixFontWeight
        {
            get => (int)GetValue(SuffixFontWeightProperty);
            set => SetValue(SuffixFontWeightProperty, value);
        }

        /// <summary>入场圆环：延迟，ms</summary>
        public static readonly BindableProperty RingDelayProperty = IElement.CreateProperty(
            nameof(RingDelay),
            typeof(uint),
            typeof(CircularProgressBar), 
            400u);
        /// <summary>
        /// Delays and durations share one timeline in StartIntroAnimation; a duration of 0 skips
        /// that part's fade and shows it at full alpha.
        /// </summary>
        public uint RingDelay
        {
            get => (uint)GetValue(RingDelayProperty);
            set => SetValue(RingDelayProperty, value);
        }

        /// <summary>入场圆环：时长，ms</summary>
        public static readonly BindableProperty RingDurationProperty = IElement.CreateProperty(
            nameof(RingDuration), 
            typeof(uint), 
            typeof(CircularProgressBar), 
            200u);
        public uint RingDuration
        {
            get => (uint)GetValue(RingDurationProperty);
            set => SetValue(RingDurationProperty, value);
        }

        /// <summary>入场文本延迟，ms</summary>
        public static readonly BindableProperty TextDelayProperty = IElement.CreateProperty(
            nameof(TextDelay), 
            typeof(uint), 
            typeof(CircularProgressBar), 
            400u);
        public uint TextDelay
        {
            get => (uint)GetValue(TextDelayProperty);
            set => SetValue(TextDelayProperty, value);
        }

        /// <summary>入场文本时长，ms</summary>
        public static readonly BindableProperty TextDurationProperty = IElement.CreateProperty(
            nameof(TextDuration),
            typeof(uint),
            typeof(CircularProgressBar),
            200u);
        public uint TextDuration
        {
            get => (uint)GetValue(TextDurationProperty);
            set => SetValue(TextDurationProperty, value);
        }

        /// <summary>文本内容整体偏移（正=右移；负=左移）</summary>
        public static readonly BindableProperty TextLeftPaddingProperty = IElement.CreateProperty(
            nameof(TextLeftPadding), 
            typeof(float), 
            typeof(CircularProgressBar), 
            0f);
        /// <summary>
        /// Used twice in EnsureTextMetrics: it is part of the centred total width and is then added
        /// to the left edge, so a value of 10 moves the text 5 units right of centre.
        /// </summary>
        public float TextLeftPadding
        {
            get => (float)GetValue(TextLeftPaddingProperty);
            set => SetValue(TextLeftPaddingProperty, value);
        }
        #endregion

        #region 显示文本
        public static readonly BindableProperty EnableDisplayTextProperty = IElement.CreateProperty(
            nameof(EnableDisplayText),
            typeof(bool),
            typeof(CircularProgressBar), 
            true);

        /// <summary>进度值非法时是否改为显示 DisplayText</summary>
        public bool EnableDisplayText
        {
            // When false, an invalid progress still shows a number: UpdateDisplayText clamps it,
            // so for example Progress -5 with range 0..1 shows 0 with the suffix and no progress
            // arc.
            get => (bool)GetValue(EnableDisplayTextProperty);
            set => SetValue(EnableDisplayTextProperty, value);
        }

        public static readonly BindableProperty DisplayTextProperty = IElement.CreateProperty(
            nameof(DisplayText),
            typeof(string),
            typeof(CircularProgressBar), 
            "--");

        /// <summary>文本显示内容（优先于自动计算）</summary>
        public string DisplayText
        {
            // Shown instead of the number only while IsTextOverride is true; in that mode it is
            // centred on its own glyph box and the suffix is hidden.
            get => (string)GetValue(DisplayTextProperty);
            set => SetValue(DisplayTextProperty, value);
        }
        #endregion

        #endregion

        /// <summary>
        /// Decoded icon owned by this control; it is disposed whenever it is replaced, when the
        /// source is cleared or fails to load, and on Unloaded.
        /// </summary>
        private SKBitmap m_pBitmap;
        /// <summary>
        /// Arc geometry in Skia degrees (0 at three o'clock, increasing clockwise), derived from
        /// GapRatio by RecalculateAngles and shared by the track and progress arcs.
        /// </summary>
        private float m_GapStartAngle;
        private float m_SweepAngle;

        public CircularProgressBar()
        {
            // GapRatio keeps its default without raising a change notification, so the angles are
            // computed once here.
            RecalculateAngles();
            // Sizes the canvas in device-independent units, so thicknesses, paddings and font
            // sizes need no density scaling.
            IgnorePixelScaling = true;
            PaintSurface += OnPaintSurface;
            Unloaded += OnUnloaded;
            Loaded += OnLoaded;
        }

        //目前还没看到不自动让回收。
        //所以手动保证可以执行回收
        ~CircularProgressBar()
        {
            Unloaded -= OnUnloaded;
            Loaded -= OnLoaded;
        }

        /// <summary>因为SKParent里被禁用了Visibility的变更。需要使用UI组件自定义的RestartAnimation；不能依赖事件触发</summary>
        public void RestartIntroAnimation()
        {
            // Both alphas go to 0 first, so the fade starts from invisible even if an earlier
            // intro has finished.
            m_RingAlphaProgress = 0f;
            m_TextAlphaProgress = 0f;
            StartIntroAnimation();
        }

        public void HideRingAndText()
        {
            // Alpha 0 hides the text completely (DrawText returns early) and makes the progress
            // arc transparent, but the background, track and icon are still drawn.
            m_RingAlphaProgress = 0f;
            m_TextAlphaProgress = 0f;
            InvalidateSurface();
        }

        public void OnPropertyChanged()
        {
            // Only requests a redraw; the cached text layout stays as it is unless a property
            // change has marked it dirty.
            InvalidateSurface();
        }

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            // Each case only updates cached state; this method itself requests no redraw.
            switch (propertyName)
            {
                case nameof(IsEnabled):
                    // Disabled controls are drawn at half opacity.
                    Opacity = IsEnabled ? 1 : 0.5;
                    break;
                #region 文本位置影响量（UpdateDisplayText要先执行到，因为指向 IsTextOverride()，所以UpdateDisplayText要先执行一次）
                case nameof(Progress):
                case nameof(Minimum):
                case nameof(Maximum):
                case nameof(DisplayText):
                case nameof(EnableDisplayText):
                    // Example: Progress 0.5 with range 0..1 sets the text to 50, while Progress 0
                    // sets it to DisplayText; the text length may change, so the layout is marked
                    // dirty as well.
                    UpdateDisplayText();
                    InvalidateTextMetrics();
                    break;
                case nameof(RingPadding):
                case nameof(ValueFontFamily):
                case nameof(ValueFontWeight):
                case nameof(TextLeftPadding):

                case nameof(SuffixFontFamily):
                case nameof(SuffixFontWeight):
                case nameof(Suffix):

                case nameof(ValueFontSize):
                case nameof(SuffixFontSize):
                case nameof(TrackThickness):
                case nameof(SuffixLeftPadding):
                case nameof(ProgressThickness):
                    // All of these are treated as layout inputs, so the next paint recomputes the
                    // text positions.
                    InvalidateTextMetrics();
                    break;
                #endregion
                case nameof(GapRatio):
                    // Arc geometry is cached, so a new GapRatio has no effect until it is
                    // recomputed here.
                    RecalculateAngles();
                    break;
                case nameof(IconSource):
                    // The bitmap is decoded once per change rather than on every paint.
                    UpdateIcon();
                    break;
            }
        }

        /// <summary>若为文本模式：禁用 Suffix 百分比符号</summary>
        private bool ShouldDrawSuffix()
        {
            // 禁用：TextOnly 或 Suffix 为空
            return !string.IsNullOrEmpty(Suffix) && !IsTextOverride();
        }



        /// <summary>是否开启文本覆盖（且值非法时）</summary>
        private bool IsTextOverride()
        {
            // True only when the fallback is enabled and the progress is invalid; DrawProgress,
            // ShouldDrawSuffix and EnsureTextMetrics all branch on it.
            return EnableDisplayText && !IsValidProgress();
        }

        /// <summary>min &lt; max &amp;&amp; min &lt; value &lt;= max</summary>
        private bool IsValidProgress()
        {
            var min = Minimum;
            var max = Maximum;

            if (max <= min)
            {
                return false;
            } // 逻辑错误：max <= min

            var value = Progress;
            // Minimum itself is excluded: with range 0..100, Progress 0 is invalid and 100 is
            // valid.
            return value > min && value <= max;
        }

        /// <summary>返回 [0,1] 之间的值（若 max&lt;=min：返回 0）</summary>
        private float GetNormalizedProgress()
        {
            var min = Minimum;
            var max = Maximum;
            // Example: range 20..120 gives 100; Progress 70 yields 0.5, and Progress 150 clamps to
            // 120 and yields 1.
            var range = max - min;
            if (range <= 0)
            {
                return 0f;
            }

            var value = System.Math.Clamp(Progress, min, max);
            return (value - min) / range;
        }

        private void UpdateDisplayText()
        {
            // 文本直接覆盖
            if (EnableDisplayText && !IsValidProgress())
            {
                m_ValueText = DisplayText;
                return;
            }

            m_NormalizedProgress = GetNormalizedProgress();
            // Rounded to a whole percentage, so 0.456 becomes 46; m_NormalizedProgress is also the
            // fraction DrawProgress uses for the arc, and it is left unchanged while the fallback
            // text is shown.
            var percent = (int)MathF.Round(m_NormalizedProgress * 100);

            m_ValueText = percent.ToString();
        }


        private float m_RingAlphaProgress = 1f;
        private float m_TextAlphaProgress = 1f;

        private void DrawBackground(SKCanvas canvas, in SKRect dirtyRect)
        {
            using var bkgPaint = new SKPaint
            {
                Color = BackColor.ToSKColor(),
                Style = SKPaintStyle.Fill
            };
            // This overload takes left, top, width and height; with the full surface rectangle it
            // covers the whole canvas.
            canvas.DrawRect(dirtyRect.Left, dirtyRect.Top, dirtyRect.Width, dirtyRect.Height, bkgPaint);
        }

        
        /// <summary>绘制进度环</summary>
        private void DrawProgress(SKCanvas canvas, in SKRect dirtyRect)
        {
            // The track uses the thicker of the two strokes, so the single radius computed here
            // keeps both arcs inside the surface.
            var strokeWidth = MathF.Max(TrackThickness, ProgressThickness);
            var padding = RingPadding;

            // 半径（用“较短边”计算）
            var radius = MathF.Min
                (dirtyRect.Width, dirtyRect.Height) / 2-
                strokeWidth / 2-
                padding;

            // Example: a 200x150 surface with thicknesses 10 and 8 and no padding gives 150/2 -
            // 10/2 = 70; a padding above 70 makes the radius negative and skips the ring.
            if (radius < 0f)
            {
                return;
            }

            // 圆心
            var ringRect = new SKRect(
                dirtyRect.MidX - radius, dirtyRect.MidY - radius,
                dirtyRect.MidX + radius, dirtyRect.MidY + radius
            );
            // The track is stroked at the combined width and is never faded by
            // m_RingAlphaProgress.
            using var baseStroke = new SKPaint
            {
                IsAntialias = true,
                Style = SKPaintStyle.Stroke,
                StrokeWidth = strokeWidth,
                StrokeCap = ConvertLineCap(StrokeLineCap),
                Color = TrackColor.ToSKColor()
            };
            // Only the progress arc carries the intro fade: its colour alpha is multiplied by
            // m_RingAlphaProgress.
            using var progStroke = new SKPaint
            {
                IsAntialias = true,
                Style = SKPaintStyle.Stroke,
                StrokeWidth = ProgressThickness,
                StrokeCap = ConvertLineCap(StrokeLineCap),
                Color = ProgressColor.WithAlpha(ProgressColor.Alpha * m_RingAlphaProgress).ToSKColor()
            };

            // 绘制底环
            var startAngle = m_GapStartAngle;
            var sweepAngle = m_SweepAngle;
            using (var path = new SKPath())
            {
                // Example: GapRatio 0.15 gives start -63 and sweep 306, so the arc runs clockwise
                // from -63 to 243 degrees and leaves a 54-degree gap centred at the top.
                path.AddArc(ringRect, startAngle, sweepAngle);
                canvas.DrawPath(path, baseStroke);
            }

            // 绘制进度环
            if (m_NormalizedProgress <= 0f || IsTextOverride())
            {
                // No progress arc is drawn for zero progress or while the fallback text is shown,
                // because m_NormalizedProgress is not refreshed in that mode.
                return;
            }

            // The arc starts at the gap's clockwise edge; progress 0.5 with a sweep of 306 draws
            // 153 degrees.
            var progressSweepAngle = m_SweepAngle * m_NormalizedProgress;

            using var progressPath = new SKPath();
            progressPath.AddArc(ringRect, m_GapStartAngle, progressSweepAngle);
            canvas.DrawPath(progressPath, progStroke);
        }

        private void DrawIcon(SKCanvas canvas, in SKRect dirtyRect)
        {
            // Nothing to draw without a decoded bitmap or with an empty destination size.
            if (IconSize.Width <= 0 || IconSize.Height <= 0 || m_pBitmap == null)
            {
                return;
            }

            var w = IconSize.Width;
            var h = IconSize.Height;
            var left = dirtyRect.MidX - w / 2;
            // Top-aligned: the rectangle starts at y 0 and is centred horizontally, so a 16x16
            // icon on a 200-wide surface spans x 92..108.
            var destRect = new SKRect(left, 0, left + w, h);

            // 使用原图原始尺寸作为贴图源
            var srcW = m_pBitmap.Width;
            var srcH = m_pBitmap.Height;
            var srcRect = new SKRect(0, 0, srcW, srcH);


            using var paint = new SKPaint
            {
                IsAntialias = true,
                FilterQuality = SKFilterQuality.High
            };
            if (IconColor != null)
            {
                //应用颜色滤镜
                paint.ColorFilter = SKColorFilter.CreateBlendMode(IconColor.ToSKColor(), SKBlendMode.SrcIn);
            }

            // The whole source bitmap is scaled into the destination rectangle with high filter
            // quality.
            canvas.DrawBitmap(m_pBitmap, srcRect, destRect, paint);
        }

        private void DrawText(SKCanvas canvas, in SKRect dirtyRect)
        {
            // Alpha 0 means the intro has not reached the text yet or HideRingAndText was called;
            // measuring is skipped as well.
            if (m_TextAlphaProgress <= 0f)
            {
                return;
            }

            // Layout is computed lazily here because measuring needs the current surface size.
            EnsureTextMetrics(canvas,in dirtyRect);

            var alpha = m_TextAlphaProgress;
            using var valuePaint = new SKPaint
            {
                IsAntialias = true,
                Color = ValueFontColor.WithAlpha(ValueFontColor.Alpha * alpha).ToSKColor(),
                TextSize = ValueFontSize,
                Typeface = ResolveTypeface(ValueFontFamily, ValueFontWeight),
            };
            // Positions are text baselines computed by EnsureTextMetrics, not top-left corners.
            canvas.DrawText(m_ValueText, m_ValuePosition.X, m_ValuePosition.Y, valuePaint);

            // The suffix shares the value's fade alpha but has its own size, colour and typeface.
            if (ShouldDrawSuffix())
            {
                using var suffixPaint = new SKPaint
                {
                    IsAntialias = true,
                    Color = SuffixFontColor.WithAlpha(SuffixFontColor.Alpha * alpha).ToSKColor(),
                    TextSize = SuffixFontSize,
                    Typeface = ResolveTypeface(SuffixFontFamily, SuffixFontWeight),
                };
                canvas.DrawText(Suffix, m_SuffixPosition.X, m_SuffixPosition.Y, suffixPaint);
            }
        }
        private void InvalidateTextMetrics()
        {
            // Only sets a flag; the next DrawText call does the measuring.
            m_bTextDirty = true;
        }

        /// <summary>
        /// Set by UpdateDisplayText, so it stays empty until one of the progress-related properties
        /// changes.
        /// </summary>
        private string m_ValueText = string.Empty;
        /// <summary>
        /// Baseline origins for the value and the suffix, valid for m_LastMeasureSize.
        /// </summary>
        private PointF m_ValuePosition;

        private PointF m_SuffixPosition;

        /// <summary>
        /// Fraction of the range in [0,1], set only on the number path of UpdateDisplayText.
        /// </summary>
        private float m_NormalizedProgress;
        /// <summary>
        /// Starts true so that the first paint measures the text.
        /// </summary>
        private bool m_bTextDirty = true;
        private SKSize m_LastMeasureSize;
        private void EnsureTextMetrics(SKCanvas canvas, in SKRect dirtyRect)
        {
            // Cached positions are reused only if no layout input has changed and the surface
            // still has the same size.
            if
            (
                !m_bTextDirty && //式样改变，需要重新获得其尺寸之类
                m_LastMeasureSize.Equals(dirtyRect.Size)
            ) 
            {
                return;
            }

            using var valuePaint = new SKPaint
            {
                TextSize = ValueFontSize,
                Typeface = ResolveTypeface(ValueFontFamily, ValueFontWeight),
                IsAntialias = true,
            };
            using var suffixPaint = new SKPaint
            {
                TextSize = SuffixFontSize,
                Typeface = ResolveTypeface(SuffixFontFamily, SuffixFontWeight),
                IsAntialias = true,
            };

            // Bounds are relative to the baseline origin: Left can be non-zero because of side
            // bearing, and Top is negative above the baseline.
            var valueBounds = MeasureTextBounds(valuePaint, m_ValueText);
            // No suffix bounds are needed when the suffix is hidden; the empty rectangle keeps the
            // later suffix widths at 0.
            var suffixBounds = ShouldDrawSuffix() ? 
                                MeasureTextBounds(suffixPaint, Suffix) : 
                                default;
            var placeOffsetX = 0f;

            //（TextOnly 或文本为空占位）值和百分号模式应该重新计算，文本模式全居中
            float totalWidth;
            float valueX;
            if (IsTextOverride()) 
            {
                totalWidth = valueBounds.Width;
                // Fallback text: the glyph box is centred on the surface, ignoring both paddings.
                valueX = dirtyRect.MidX - valueBounds.MidX;
            }
            else
            {
                var ssWidth = ShouldDrawSuffix() ? suffixBounds.Width : 0f;
                totalWidth = TextLeftPadding + valueBounds.Width + 
                             (ShouldDrawSuffix() ? 
                                SuffixLeftPadding + ssWidth : 
                                0f);

                // Example: width 200, value width 40, suffix padding 2, suffix width 18 and no
                // text padding give a total of 60 and a content left of 70; subtracting
                // valueBounds.Left puts the visible glyphs, not the origin, at x 70.
                var contentLeft = (dirtyRect.Width - totalWidth) / 2 + TextLeftPadding;
                placeOffsetX = contentLeft;
                valueX = contentLeft - valueBounds.Left;
            }
            // Subtracting the glyph box's centre from the surface centre places the baseline so
            // that the value's ink is vertically centred.
            var y = dirtyRect.MidY - valueBounds.MidY;

            m_ValuePosition = new Point(valueX, y);

            if (ShouldDrawSuffix())
            {
                //需要注意的是：文本排在下方后。原点在左下角

                var suffixX = placeOffsetX + valueBounds.Width + SuffixLeftPadding - suffixBounds.Left;
                // The suffix starts after the value's width plus SuffixLeftPadding (x 112 in the
                // example above) and is centred on its own box, so a smaller suffix lines up with
                // the middle of the value rather than with its baseline.
                var suffixY = dirtyRect.MidY - suffixBounds.MidY;
                m_SuffixPosition = new Point(suffixX, suffixY);
            }
            // Recording the size means a resize alone triggers remeasuring.
            m_LastMeasureSize = dirtyRect.Size;
            m_bTextDirty = false;
        }


        private void UpdateIcon()
        {
            var path = IconSource;
            try
            {
                // Every exit disposes the previous bitmap before dropping or replacing it, so at
                // most one bitmap is held at a time.
                if (string.IsNullOrWhiteSpace(path))
                {
                    m_pBitmap?.Dispose();
                    m_pBitmap = null;
                    return;
                }

                // The stream is disposed at the end of this block, after decoding has read it.
                using var stream = MainAssembly.GetResourceFileStream(path);
                if (stream == null)
                {
                    m_pBitmap?.Dispose();
                    m_pBitmap = null;
                    return;
                }

                m_pBitmap?.Dispose();
                // A stream that cannot be decoded leaves the field null, which DrawIcon skips.
                m_pBitmap = SKBitmap.Decode(stream);
            }
            catch (Exception)
            {
                // Any loading error removes the icon instead of propagating.
                m_pBitmap?.Dispose();
                m_pBitmap = null;
            }
        }

        /// <summary>根据 GapRatio 重新计算角度</summary>
        private void RecalculateAngles()
        {
            // Clamped to [0,1]; a ratio of 1 leaves a sweep of 0.
            var gapRatio = MathF.Max(0f, MathF.Min(GapRatio, 1f));

            var gapAngle = gapRatio * 360f;

            // -90 is twelve o'clock in Skia's clockwise, y-down angles; starting half the gap past
            // it centres the gap at the top.
            var gapAngleStart = -90f + gapAngle / 2f;
            var sweepAngle = 360f - gapAngle;

            m_GapStartAngle = gapAngleStart;
            m_SweepAngle = sweepAngle;
        }


        private void OnLoaded(object sender, EventArgs e)
        {
            // Reloads the icon, because OnUnloaded disposed it.
            UpdateIcon();
            // Reattaches the paint handler that OnUnloaded removed.
            PaintSurface += OnPaintSurface;
        }

        private void OnPaintSurface(object sender, SKPaintSurfaceEventArgs e)
        {
            var surface = e.Surface;
            var canvas = surface.Canvas;
            var info = e.Info;
            // The full surface rectangle in canvas units, used for all layout.
            var dirtyRect = (SKRect)info.Rect;

            // --- 绘制自己 ---
            {
                // Clears to transparent before drawing; later steps paint over earlier ones, so
                // the text sits on top of the icon and the ring.
                canvas.Clear();

                // 背景
                DrawBackground(canvas,in dirtyRect);

                // 进度环
                DrawProgress(canvas,in dirtyRect);

                // 图标
                DrawIcon(canvas,in dirtyRect);

                // 文本 
                DrawText(canvas,in dirtyRect);
            }
        }

        private void OnUnloaded(object sender, EventArgs e)
        {
            // Stops painting and frees the bitmap; OnLoaded restores both.
            PaintSurface -= OnPaintSurface;
            m_pBitmap?.Dispose();
            m_pBitmap = null;
        }


        private void StartIntroAnimation()
        {
            // Cancels a running intro with the same name so that restarts do not overlap.
            this.AbortAnimation("CircularProgressBarIntro");

            var ringDelay = RingDelay;
            var ringDuration = RingDuration;
            var textDelay = TextDelay;
            var textDuration = TextDuration;

            // A part with zero duration is not animated and is shown at full alpha immediately.
            var hasRingAnimation = ringDuration > 0;
            var hasTextAnimation = textDuration > 0;
            if (!hasRingAnimation && !hasTextAnimation)
            {
                m_RingAlphaProgress = 1f;
                m_TextAlphaProgress = 1f;
                InvalidateSurface();
                return;
            }

            // 计算动画总时长
            var ringEnd = ringDelay + ringDuration;
            var textEnd = textDelay + textDuration;
            // Example with the defaults: ring 400+200 and text 400+200 give a 600 ms timeline,
            // which Animate then runs at 16 ms ticks.
            var total = Math.Max(ringEnd, textEnd);

            if (total == 0)
            {
                m_RingAlphaProgress = 1f;
                m_TextAlphaProgress = 1f;
                InvalidateSurface();
                return;
            }

            // 总总动画（两段绝对时间线动画）
            var v = new Animation();

            if (hasRingAnimation)
            {
                // Child animations take fractions of the whole timeline: with the defaults, the
                // ring runs from 400/600 = 0.667 to 1.0.
                var start = (double)ringDelay / total;
                var end = (double)(ringDelay + ringDuration) / total;

                // CubicOut makes the ring fade in quickly at first; each tick requests a redraw.
                v.Add(start, end, new Animation(value =>
                 {
                     m_RingAlphaProgress = (float)value;
                     InvalidateSurface();
                 }, 0, 1, Easing.CubicOut));
            }
            else
            {
                // Without its own fade window, the ring is shown at full alpha throughout the
                // text's fade.
                m_RingAlphaProgress = 1f;
            }

            if (hasTextAnimation)
            {
                var start = (double)textDelay / total;
                var end = (double)(textDelay + textDuration) / total;
                // The text fades in linearly over its own window.
                v.Add(start, end, new Animation(value =>
                {
                    m_TextAlphaProgress = (float)value;
                    InvalidateSurface();
                }, 0, 1, Easing.Linear));
            }
            else
            {
                m_TextAlphaProgress = 1f;
            }


            //执行
            this.Animate(
                "CircularProgressBarIntro",
                v,
                rate: 16,
                length: total,
                easing: null,
                finished: (_, _) =>
                {
                    // 确保最终值精确（虽说 ring 是 Ease.Out，末了会很快趋于下一个值）
                    m_RingAlphaProgress = 1f;
                    m_TextAlphaProgress = 1f;
                    InvalidateSurface();
                });
        }

        #region 工具函数[均与  当前类 没有依赖]
        /// <summary>
        /// Any value other than Butt or Square, including Round, maps to a round cap.
        /// </summary>
        private static SKStrokeCap ConvertLineCap(LineCap cap)
        {
            return cap switch
            {
                LineCap.Butt => SKStrokeCap.Butt,
                LineCap.Square => SKStrokeCap.Square,
                _ => SKStrokeCap.Round,
            };
        }

        /// <summary>
        /// 300	Light  |  400	Regular(Normal)  |  500	Medium  |  600	Semibold  |  700	Bold
        /// </summary>
        private static SKTypeface ResolveTypeface(string family, int weight)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(family))
                {
                    // Width 5 is Skia's normal width, and the weight uses the scale in the
                    // summary, for example 700 for bold; a null family lets Skia choose its
                    // default family.
                    return SKTypeface.FromFamilyName(null, new SKFontStyle(weight, 5, SKFontStyleSlant.Upright));
                }

                return SKTypeface.FromFamilyName(family, new SKFontStyle(weight, 5, SKFontStyleSlant.Upright));
            }
            catch
            {
                // Falls back to the default typeface if the lookup throws.
                return SKTypeface.Default;
            }
        }

        private static SKRect MeasureTextBounds(SKPaint paint, string text)
        {
            var bounds = new SKRect();
            // Fills bounds with the ink box relative to the origin; the advance width it returns
            // is not used.
            paint.MeasureText(text, ref bounds);
            return bounds;
        }
        #endregion
    }
}
