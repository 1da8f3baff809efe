/*
 * Draws a horizontal level meter of 17 rounded bricks on a GraphicsView that acts as its own
 * drawable. Each Draw fills the background, lays out and paints all 17 bricks in a back colour,
 * then turns Value into a rate between Minimum and Maximum and lights bricks outward from the
 * centre in mirrored pairs, one colour slot for each threshold in LEVEL_MIN. Three extra slots
 * draw overlay colours over the outermost pairs near the top of the range. The layout numbers live
 * in fields that DrawBrickItems sets before it calls DrawBrickByIndex, so those two methods only
 * give correct positions when called in that order within one Draw.
 */
using ELBELIA.Components.Maui.Extensions;
using ELBELIA.Components.Maui.Interfaces;
using ELBELIA.Debug;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using IElement = ELBELIA.Components.Maui.Interfaces.IElement;

namespace ELBELIA.Components.Maui.Controls
{
    public class LevelBox : GraphicsView, IDrawable, IElement
    {
        /// <summary>
        /// Brick 8 is the centre, with eight bricks on each side of it.
        /// </summary>
        private const int BRICK_COUNT = 17;
        /// <summary>
        /// Also the number of pairs on each side; BRICK_COUNT - CENTER_BRICK_INDEX = 9 is the
        /// number of blur steps between the full blur and zero.
        /// </summary>
        private const int CENTER_BRICK_INDEX = 8;
        /// <summary>
        /// Shadow alpha on a 0–255 scale; it is divided by 255 when used, giving about 0.59.
        /// </summary>
        private const int SHADOW_OPACITY = 150;
        /// <summary>
        /// Lowest opacity of the centre brick, which fades from 0.6 up to 1 across its own band.
        /// </summary>
        private const float BASE_OPACITY = 0.6f;
        
        /// <summary>
        /// Layout state written by DrawBrickItems and read by DrawBrickByIndex; -1 means not laid
        /// out yet, and the Verify calls in DrawBrickByIndex expect non-negative values. m_BrickX
        /// is overwritten for every brick drawn.
        /// </summary>
        private float m_BrickX = -1;
        private float m_BrickY = -1;
        private float m_BrickWidth = -1;
        private float m_BrickHeight = -1;
        /// <summary>
        /// m_OriginBlur is half the shorter side of the view, m_StepBlur is that divided by 9 and
        /// also serves as the left and right margin, and m_Blur holds the blur for the brick being
        /// drawn.
        /// </summary>
        private float m_Blur = -1;
        private float m_OriginBlur = -1;
        private float m_StepBlur = -1;

        /// <summary>
        /// Lower bound of the band for each colour slot; slot i is lit once the rate reaches
        /// LEVEL_MIN[i]. Bands are 0.1 wide up to 0.8, then 0.08, then 0.04.
        /// </summary>
        private static readonly float[] LEVEL_MIN =
        {
            0.0f, 0.1f, 0.2f, 0.3f, 0.4f, 0.5f, 0.6f, 0.7f, 0.8f, 0.88f, 0.92f, 0.96f
        };

        /// <summary>
        /// Upper bound of each band, used only to scale opacity inside the band; each entry must be
        /// greater than the matching LEVEL_MIN entry.
        /// </summary>
        private static readonly float[] LEVEL_MAX =
        {
            0.1f, 0.2f, 0.3f, 0.4f, 0.5f, 0.6f, 0.7f, 0.8f, 0.88f, 0.92f, 0.96f, 1.0f
        };
        
        /// <summary>
        /// One colour slot per band, 12 in all, matching the tables (checked by Verify). Slot 0 is
        /// the centre, slots 1–8 move outward one pair at a time, and slots 9–11 are overlays for
        /// pairs 0/16, 1/15 and 2/14. The static property fields are initialised before any
        /// instance exists, so no entry is null.
        /// </summary>
        private readonly BindableProperty[] BRICK_COLORS = new[]
        {
            BrickColorCenterProperty, BrickColor1Property, BrickColor2Property, BrickColor3Property, 
            BrickColor4Property, BrickColor5Property, BrickColor6Property, BrickColor7Property, BrickColor8Property,
            BrickColorOverlay8Property, BrickColorOverlay7Property, BrickColorOverlay6Property
        };

        /// <summary>
        /// Setting Drawable to itself makes the GraphicsView call this instance's Draw on every
        /// redraw.
        /// </summary>
        public LevelBox()
        {
            Drawable = this;
            VerticalOptions = new LayoutOptions(LayoutAlignment.Center, true); 
            HorizontalOptions = new LayoutOptions(LayoutAlignment.Center, true); 
        }

        /// <summary>
        /// An empty rect returns early, since zero or negative sizes would give a negative brick
        /// width below.
        /// </summary>
        public void Draw(ICanvas canvas, RectF dirtyRect)
        {
            if (dirtyRect.Width <= 0 || dirtyRect.Height <= 0)
            {
                return;
            }

            DrawBackGround(canvas, dirtyRect);
            DrawBrickItems(canvas, dirtyRect);
        }

        /// <summary>
        /// Fills from the origin using the rect's size, then resets state so the fill colour does
        /// not carry into the brick drawing.
        /// </summary>
        private void DrawBackGround(ICanvas canvas, in RectF dirtyRect)
        {
            canvas.FillColor = BackgroundColor;
            canvas.FillRectangle(0.0f, 0.0f, dirtyRect.Width, dirtyRect.Height);
            
            canvas.ResetState();
        }

        private void DrawBrickItems(ICanvas canvas, in RectF dirtyRect)
        {
            HMDebug.Verify(LEVEL_MIN.Length == LEVEL_MAX.Length && LEVEL_MIN.Length == BRICK_COLORS.Length);
            HMDebug.Verify(Maximum > Minimum);
            
            // Example: a 200 x 40 view gives m_OriginBlur = 20 and m_StepBlur = 20 / 9 ≈ 2.22.
            m_OriginBlur = dirtyRect.Width < dirtyRect.Height ? dirtyRect.Width / 2.0f : dirtyRect.Height / 2.0f;
            m_StepBlur = m_OriginBlur / (BRICK_COUNT - CENTER_BRICK_INDEX);
            
            // The width leaves room for 16 gaps and one margin of m_StepBlur on each side; with
            // width 200 and Spacing 2: (200 - 32 - 4.44) / 17 ≈ 9.62, and 17 bricks plus gaps plus
            // margins add back up to 200.
            m_BrickWidth = (dirtyRect.Width - Spacing * (BRICK_COUNT - 1) - m_StepBlur * 2) / BRICK_COUNT;
            m_BrickHeight = dirtyRect.Height * 0.4f;
            m_BrickX = m_StepBlur;
            m_BrickY = dirtyRect.Height * 0.3f;
            
            //drawBackground
            var backBrushColor = BackBrickColor;
            canvas.FillColor = backBrushColor;
            // Every brick is first painted in the back colour, so unlit bricks stay visible and
            // lit bricks are drawn on top.
            for (int i = 0; i < BRICK_COUNT; ++i)
            {
                canvas.FillRoundedRectangle((float)m_BrickX, (float)m_BrickY, m_BrickWidth, m_BrickHeight, CornerRadius);
                m_BrickX += m_BrickWidth + Spacing;
            }

            // The loop above moved m_BrickX past the last brick, and m_Blur may hold a value from
            // an earlier Draw, so both are reset before lighting.
            m_BrickX = m_StepBlur;
            m_Blur = m_OriginBlur;
            // Precondition Maximum > Minimum, since the rate divides by their difference. Example:
            // Value 45 with the default range 0–100 gives 0.45, which lights slots 0 to 4.
            var valueRate = (Value - Minimum) / (Maximum - Minimum);
            
            // A disabled control shows only the back bricks.
            if (!IsEnabled)
            {
                canvas.ResetState();
                return;
            }
            
            for (int i = 0; i < BRICK_COLORS.Length; ++i)
            {
                // The negated comparison stops at the first band not yet reached and also stops on
                // a NaN rate. Example: a rate of 0.9 passes slot 9 (0.88) and stops at slot 10
                // (0.92).
                if (!(valueRate >= LEVEL_MIN[i]))
                {
                    break;
                }
                
                HMDebug.Verify(GetValue(BRICK_COLORS[i]) is Color);
                var brickColor = (Color)GetValue(BRICK_COLORS[i]);
                DrawBrickByIndex(valueRate, i, brickColor, canvas);
            }
            
            canvas.ResetState();
        }

        /// <summary>
        /// Draws the centre brick alone for slot 0, or for other slots a mirrored pair with opacity
        /// scaled inside the slot's band and a blur that shrinks toward the edges.
        /// </summary>
        private void DrawBrickByIndex(float levelRate, int index, Color brickColor, ICanvas canvas)
        {
            HMDebug.Verify(levelRate >= 0 && levelRate <= 1);
            HMDebug.Verify(index >= 0);
            HMDebug.Verify(index < LEVEL_MIN.Length && index < LEVEL_MAX.Length);
            HMDebug.Verify(m_BrickX >= 0);
            HMDebug.Verify(m_BrickY >= 0);
            HMDebug.Verify(m_BrickWidth > 0);
            HMDebug.Verify(m_BrickHeight > 0);
            HMDebug.Verify(m_OriginBlur >= 0);
            HMDebug.Verify(LEVEL_MAX[index] > LEVEL_MIN[index]);
            HMDebug.Verify(m_StepBlur > 0);

            float opacity = 1.0f;
            
            //CenterBrick
            if (index == 0)
            {                
                // Example: a rate of 0.05 gives 0.6 + 0.5 * 0.4 = 0.8.
                opacity = BASE_OPACITY + (levelRate - LEVEL_MIN[index]) / (LEVEL_MAX[index] - LEVEL_MIN[index]) * (1 - BASE_OPACITY);
                
                var brush = Color.FromRgba(brickColor.Red, brickColor.Green, brickColor.Blue, opacity);
                var shadowBrush = Color.FromRgba(brickColor.Red, brickColor.Green, brickColor.Blue, SHADOW_OPACITY / 255.0f);
                // Slot 0 is always the first brick lit after m_Blur was reset, so the centre gets
                // the full blur m_OriginBlur.
                m_BrickX = GetBrickPositionX(m_StepBlur, m_BrickWidth, CENTER_BRICK_INDEX);
                canvas.DrawBrick(brush, shadowBrush, m_Blur, CornerRadius, new Rect(m_BrickX, m_BrickY, m_BrickWidth, m_BrickHeight));
                return;
            }

            var leftBrickIndex = -1;
            var rightBrickIndex = -1;
            //left and right
            if (index > CENTER_BRICK_INDEX)
            {
                leftBrickIndex = index - CENTER_BRICK_INDEX - 1;
                rightBrickIndex = (BRICK_COUNT - 1 + CENTER_BRICK_INDEX) - index + 1;
            }
            else
            {
                // Slot n up to 8 maps to bricks 8 - n and 8 + n; for example slot 1 gives 7 and 9,
                // and slot 8 gives 0 and 16.
                leftBrickIndex = CENTER_BRICK_INDEX - index;
                rightBrickIndex = CENTER_BRICK_INDEX + index;
            }
            
            // The blur drops by one step for each brick away from the centre; with m_StepBlur
            // 2.22, slot 1 (left 7) gets about 17.8 and slot 8 (left 0) gets 2.22.
            m_Blur = m_OriginBlur - m_StepBlur * (CENTER_BRICK_INDEX - leftBrickIndex);            
            // Example: slot 4 has band 0.4–0.5, so a rate of 0.45 gives opacity 0.5.
            opacity  = (levelRate - LEVEL_MIN[index]) / (LEVEL_MAX[index] - LEVEL_MIN[index]);
            var brickColorEntity = Color.FromRgba(brickColor.Red, brickColor.Green,  brickColor.Blue, opacity);
            var shadowColorEntity = Color.FromRgba(brickColor.Red, brickColor.Green, brickColor.Blue, SHADOW_OPACITY / 255.0f);
            // Both bricks of the pair get the same colours, blur and corner radius and differ only
            // in x, which keeps the meter mirrored.
            m_BrickX = GetBrickPositionX(m_StepBlur, m_BrickWidth, leftBrickIndex);
            canvas.DrawBrick(brickColorEntity, shadowColorEntity, m_Blur, CornerRadius, new Rect(m_BrickX, m_BrickY, m_BrickWidth, m_BrickHeight));
            
            m_BrickX = GetBrickPositionX(m_StepBlur, m_BrickWidth, rightBrickIndex);
            canvas.DrawBrick(brickColorEntity, shadowColorEntity, m_Blur, CornerRadius, new Rect(m_BrickX, m_BrickY, m_BrickWidth, m_BrickHeight));
        }

        /// <summary>
        /// Offsets by the margin plus one brick width and gap per index; with width 9.62, Spacing 2
        /// and margin 2.22, index 8 is at about 95.2.
        /// </summary>
        private float GetBrickPositionX(float blur, float brickWidth, int index)
        {
            HMDebug.Verify(index < BRICK_COUNT);
            return blur + (brickWidth + Spacing) * index;
        }

        #region PropertyHandler
        /// <summary>
        /// Invalidate asks the view to redraw; Draw recomputes the whole layout each time, so no
        /// cached state needs clearing.
        /// </summary>
        public void OnPropertyChanged()
        {
            Invalidate();
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gap between bricks; it is subtracted 16 times from the width before dividing by 17, so
        /// large values shrink the bricks.
        /// </summary>
        public float Spacing
        {
            get
            {
                HMDebug.Verify(GetValue(SpacingProperty) is float);
                return (float)GetValue(SpacingProperty);
            }
            set
            {
                SetValue(SpacingProperty, value);
            }
        }
        
        public static readonly BindableProperty SpacingProperty =
            IElement.CreateProperty(
                nameof(Spacing),
                typeof(float),
                typeof(LevelBox),
                default(float)
            );
        
        /// <summary>
        /// Passed to both the back bricks and the lit bricks.
        /// </summary>
        public float CornerRadius
        {
            get
            {
                HMDebug.Verify(GetValue(CornerRadiusProperty) is float);
                return (float)GetValue(CornerRadiusProperty);
            }
            set
            {
                SetValue(CornerRadiusProperty, value);
            }
        }
        
        public static readonly BindableProperty CornerRadiusProperty =
            IElement.CreateProperty(
                nameof(CornerRadius),
                typeof(float),
                typeof(LevelBox),
                default(float)
            );
        
        /// <summary>
        /// Upper end of the Value range; it must stay above Minimum.
        /// </summary>
        public float Maximum
        {
            get
            {
                HMDebug.Verify(GetValue(MaximumProperty) is float);
                return (float)GetValue(MaximumProperty);
            }
            set
            {
                SetValue(MaximumProperty, value);
            }
        }
        
        public static readonly BindableProperty MaximumProperty =
            IElement.CreateProperty(
                nameof(Maximum),
                typeof(float),
                typeof(LevelBox),
                100.0f
            );
        
        /// <summary>
        /// Lower end of the Value range; Value at or below it lights nothing except the centre
        /// brick when the rate is exactly 0.
        /// </summary>
        public float Minimum
        {
            get
            {
                HMDebug.Verify(GetValue(MinimumProperty) is float);
                return (float)GetValue(MinimumProperty);
            }
            set
            {
                SetValue(MinimumProperty, value);
            }
        }
        
        public static readonly BindableProperty MinimumProperty =
            IElement.CreateProperty(
                nameof(Minimum),
                typeof(float),
                typeof(LevelBox),
                default(float)
            );
        
        /// <summary>
        /// The setter does not clamp; a Value below Minimum gives a negative rate, which stops the
        /// lighting loop before slot 0.
        /// </summary>
        public float Value
        {
            get
            {
                HMDebug.Verify(GetValue(ValueProperty) is float);
                return (float)GetValue(ValueProperty);
            }
            set
            {
                SetValue(ValueProperty, value);
            }
        }
        
        public static readonly BindableProperty ValueProperty =
            IElement.CreateProperty(
                nameof(Value),
                typeof(float),
                typeof(LevelBox),
                default(float)
            );
        
        /// <summary>
        /// Colour of all 17 unlit bricks, drawn even when the control is disabled.
        /// </summary>
        public Color BackBrickColor
        {
            get
            {
                HMDebug.Verify(GetValue(BackBrickColorProperty) is Color);
                return (Color)GetValue(BackBrickColorProperty);
            }
            set
            {
                SetValue(BackBrickColorProperty, value);
            }
        }
        
        public static readonly BindableProperty BackBrickColorProperty =
            IElement.CreateProperty(
                nameof(BackBrickColor),
                typeof(Color),
                typeof(LevelBox),
                Color.FromArgb("#4C67658C")
            );
        
        /// <summary>
        /// Slot 0, lit from a rate of 0 and drawn only on brick 8.
        /// </summary>
        public Color BrickColorCenter
        {
            get
            {
                HMDebug.Verify(GetValue(BrickColorCenterProperty) is Color);
                return (Color)GetValue(BrickColorCenterProperty);
            }
            set
            {
                SetValue(BrickColorCenterProperty, value);
            }
        }
        public static readonly BindableProperty BrickColorCenterProperty =
            IElement.CreateProperty(
                nameof(BrickColorCenter),
                typeof(Color),
                typeof(LevelBox),
                Color.FromArgb("#E7B3FF")
            );
        
        /// <summary>
        /// BrickColorN is slot N and lights bricks 8 - N and 8 + N once the rate reaches
        /// LEVEL_MIN[N]; BrickColor1 covers bricks 7 and 9 from 0.1.
        /// </summary>
        public Color BrickColor1
        {
            get
            {
                HMDebug.Verify(GetValue(BrickColor1Property) is Color);
                return (Color)GetValue(BrickColor1Property);
            }
            set
            {
                SetValue(BrickColor1Property, value);
            }
        }
        public static readonly BindableProperty BrickColor1Property =
            IElement.CreateProperty(
                nameof(BrickColor1),
                typeof(Color),
                typeof(LevelBox),
                Color.FromArgb("#D898FF")
            );
        
        public Color BrickColor2
        {
            get
            {
                HMDebug.Verify(GetValue(BrickColor2Property) is Color);
                return (Color)GetValue(BrickColor2Property);
            }
            set
            {
                SetValue(BrickColor2Property, value);
            }
        }
        public static readonly BindableProperty BrickColor2Property =
            IElement.CreateProperty(
                nameof(BrickColor2),
                typeof(Color),
                typeof(LevelBox),
                Color.FromArgb("#BE6BFF")
            );
        
        public Color BrickColor3
        {
            get
            {
                HMDebug.Verify(GetValue(BrickColor3Property) is Color);
                return (Color)GetValue(BrickColor3Property);
            }
            set
            {
                SetValue(BrickColor3Property, value);
            }
        }
        public static readonly BindableProperty BrickColor3Property =
            IElement.CreateProperty(
                nameof(BrickColor3),
                typeof(Color),
                typeof(LevelBox),
                Color.FromArgb("#AE5DFF")
            );
        
        public Color BrickColor4
        {
            get
            {
                HMDebug.Verify(GetValue(BrickColor4Property) is Color);
                return (Color)GetValue(BrickColor4Property);
            }
            set
            {
                SetValue(BrickColor4Property, value);
            }
        }
        public static readonly BindableProperty BrickColor4Property =
            IElement.CreateProperty(
                nameof(BrickColor4),
                typeof(Color),
                typeof(LevelBox),
                Color.FromArgb("#9D50FF")
            );
        
        public Color BrickColor5
        {
            get
            {
                HMDebug.Verify(GetValue(BrickColor5Property) is Color);
                return (Color)GetValue(BrickColor5Property);
            }
            set
            {
                SetValue(BrickColor5Property, value);
            }
        }
        public static readonly BindableProperty BrickColor5Property =
            IElement.CreateProperty(
                nameof(BrickColor5),
                typeof(Color),
                typeof(LevelBox),
                Color.FromArgb("#8B43FF")
            );
        
        public Color BrickColor6
        {
            get
            {
                HMDebug.Verify(GetValue(BrickColor6Property) is Color);
                return (Color)GetValue(BrickColor6Property);
            }
            set
            {
                SetValue(BrickColor6Property, value);
            }
        }
        public static readonly BindableProperty BrickColor6Property =
            IElement.CreateProperty(
                nameof(BrickColor6),
                typeof(Color),
                typeof(LevelBox),
                Color.FromArgb("#7E2FFF")
            );
        
        public Color BrickColor7
        {
            get
            {
                HMDebug.Verify(GetValue(BrickColor7Property) is Color);
                return (Color)GetValue(BrickColor7Property);
            }
            set
            {
                SetValue(BrickColor7Property, value);
            }
        }
        public static readonly BindableProperty BrickColor7Property =
            IElement.CreateProperty(
                nameof(BrickColor7),
                typeof(Color),
                typeof(LevelBox),
                Color.FromArgb("#661FFF")
            );
        
        /// <summary>
        /// Slot 8, lit from 0.8 on the outermost bricks 0 and 16.
        /// </summary>
        public Color BrickColor8
        {
            get
            {
                HMDebug.Verify(GetValue(BrickColor8Property) is Color);
                return (Color)GetValue(BrickColor8Property);
            }
            set
            {
                SetValue(BrickColor8Property, value);
            }
        }
        public static readonly BindableProperty BrickColor8Property =
            IElement.CreateProperty(
                nameof(BrickColor8),
                typeof(Color),
                typeof(LevelBox),
                Color.FromArgb("#591FFF")
            );
        
        /// <summary>
        /// Slot 11, lit from 0.96 and drawn over bricks 2 and 14, which BrickColor6 lit earlier.
        /// </summary>
        public Color BrickColorOverlay6
        {
            get
            {
                HMDebug.Verify(GetValue(BrickColorOverlay6Property) is Color);
                return (Color)GetValue(BrickColorOverlay6Property);
            }
            set
            {
                SetValue(BrickColorOverlay6Property, value);
            }
        }
        public static readonly BindableProperty BrickColorOverlay6Property =
            IElement.CreateProperty(
                nameof(BrickColorOverlay6),
                typeof(Color),
                typeof(LevelBox),
                Color.FromArgb("#AC43FF")
            );
        
        /// <summary>
        /// Slot 10, lit from 0.92 and drawn over bricks 1 and 15, which BrickColor7 lit earlier.
        /// </summary>
        public Color BrickColorOverlay7
        {
            get
            {
                HMDebug.Verify(GetValue(BrickColorOverlay7Property) is Color);
                return (Color)GetValue(BrickColorOverlay7Property);
            }
            set
            {
                SetValue(BrickColorOverlay7Property, value);
            }
        }
        public static readonly BindableProperty BrickColorOverlay7Property =
            IElement.CreateProperty(
                nameof(BrickColorOverlay7),
                typeof(Color),
                typeof(LevelBox),
                Color.FromArgb("#E335FF")
            );
        
        /// <summary>
        /// Slot 9, lit from 0.88 and drawn over bricks 0 and 16, which BrickColor8 lit earlier.
        /// </summary>
        public Color BrickColorOverlay8
        {
            get
            {
                HMDebug.Verify(GetValue(BrickColorOverlay8Property) is Color);
                return (Color)GetValue(BrickColorOverlay8Property);
            }
            set
            {
                SetValue(BrickColorOverlay8Property, value);
            }
        }
        public static readonly BindableProperty BrickColorOverlay8Property =
            IElement.CreateProperty(
                nameof(BrickColorOverlay8),
                typeof(Color),
                typeof(LevelBox),
                Color.FromArgb("#FF299C")
            );
        #endregion
    }
}
