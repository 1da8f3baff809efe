/*
 * Draws a volume indicator with two UI classes that each keep their own volume and muted state.
 * SVolumeContent owns an inner-circle background object and shows a "VOLUME" title, an icon chosen
 * by level, and the numeric value. SVolumeValue draws a full-length base arc, plus a second arc
 * whose length is proportional to the volume. In both classes every setter stores its value and
 * then enters the nested SIdle state, whose OnEnter builds the elements from the stored fields. A
 * volume of -1 means no value has been set yet.
 */
using System.IO;
using QEDebug;
using QESUI;
using QuantumControl.Controls;
using QuantumControl.Extensions;

namespace QuantumControl.Features
{
    public class SVolumeContent : SUIClass<SVolumeContent>
    {
        /// <summary>
        /// Created in OnCreate and destroyed in OnDestroy. SIdle needs it for its graph resource
        /// and fails without it.
        /// </summary>
        private SInnerCircleBackGround? m_pBackGround;
        private int m_Volume;
        private bool m_bMuted;

        protected override bool OnCreate()
        {
            m_pBackGround = Window.CreateObject<SInnerCircleBackGround>(SUIClass<SInnerCircleBackGround>.ID);
            if (m_pBackGround == null)
            {
                Log.Error($"Failed to create volume background.");
                return false;
            }
            // -1 is the "no volume yet" marker that SIdle shows as "--".
            m_Volume = -1;
            m_bMuted = false;

            return true;
        }
        protected override void OnDestroy()
        {
            if(m_pBackGround != null)
            {
                Window.DestroyObject(m_pBackGround);
                m_pBackGround = null;
            }
        }

        /// <summary>
        /// Bands: 67 and up is high, 34–66 is mid, 1–33 is low, and anything else is mute. For
        /// example, 50 gives volume_mid.png. SIdle only calls this with a volume above 0 and not
        /// muted.
        /// </summary>
        private string QueryUnmutedIcon(int volume)
        {
            if (volume >= 67)
                return "volume_high.png";
            else if (volume >= 34)
                return "volume_mid.png";
            else if (volume >= 1)
                return "volume_low.png";
            else
                return "volume_mute.png";
        }

        /// <summary>
        /// Does nothing before OnCreate or after OnDestroy, when there is no background.
        /// </summary>
        public void Opacity(byte opacity)
        {
            if(m_pBackGround == null)
                return;

            m_pBackGround.Opacity(opacity);
        }

        /// <summary>
        /// Volume and Muted can be called in any order, because each call enters SIdle with both
        /// current fields.
        /// </summary>
        public void Volume(int volume)
        {
            m_Volume = volume;
            Enter(SUIState<SIdle, EmptyParam>.ID);
        }
        public void Muted(bool bMuted)
        {
            m_bMuted = bMuted;
            Enter(SUIState<SIdle, EmptyParam>.ID);
        }

        private class SIdle : SUIConstructState<SVolumeContent.SIdle, EmptyParam>
        {
            /// <summary>
            /// Adds the background, title, icon and number in that order. It returns false at the
            /// first element that cannot be created, logging which one failed.
            /// </summary>
            protected override bool OnEnter(in EmptyParam? pParam)
            {
                // The icon image is drawn at one third of its loaded size.
                const float kVolumeScale = 1.0f / 3.0f;
                SUILocator? pBackGroundLocator = this.AddLocator();
                if (pBackGroundLocator == null || Class.m_pBackGround == null)
                {
                    Log.Error($"Failed to create volume background locator or background is unavailable.");
                    return false;
                }
                pBackGroundLocator.Resource = Class.m_pBackGround.GetGraphResource();
                SUITextBox? pTitleTextBox = this.AddTextBox();
                if (pTitleTextBox == null)
                {
                    Log.Error($"Failed to create volume title text.");
                    return false;
                }
                pTitleTextBox.DynamicText = "VOLUME";
                pTitleTextBox.X = 60;
                pTitleTextBox.Y = 110;
                pTitleTextBox.Height = 48;
                pTitleTextBox.Width = 240;
                pTitleTextBox.VerticalTextAlignment = Layout.QESUI_L_CENTER;
                pTitleTextBox.HorizontalTextAlignment = Layout.QESUI_L_CENTER;
                pTitleTextBox.LineBreakMode = LineBreakMode.QESUI_LBM_WORD_WRAP;
                pTitleTextBox.TextColor = new SUICOLOR(255, 255, 255);
                // "Bai Jamjuree" is one of the Key names in MultilingualUtils.DynamicTextMetas.
                pTitleTextBox.DynamicFont = new FONT("Bai Jamjuree", 24, true, false, false, false);
                // Being muted or having a volume of 0 or less forces the mute icon. For example,
                // 80 while muted shows volume_mute.png, and 80 unmuted shows volume_high.png.
                SUIImage? pVolumeImg = this.LoadImage(Path.Combine("res", 
                    Class.m_Volume <= 0 || Class.m_bMuted ? "volume_mute.png" : Class.QueryUnmutedIcon(Class.m_Volume)), 
                    0.5f, 0.5f);
                if (pVolumeImg == null)
                {
                    Log.Error($"Failed to load volume icon image. Volume={Class.m_Volume}, Muted={Class.m_bMuted}");
                    return false;
                }
                SUILocator? pVolumeLocator = this.AddLocator();
                if (pVolumeLocator == null)
                {
                    Log.Error($"Failed to create volume icon locator.");
                    return false;
                }
                pVolumeLocator.X = 143;
                pVolumeLocator.Y = 206;
                pVolumeLocator.Scale = kVolumeScale;
                pVolumeLocator.Resource = pVolumeImg;
                SUITextBox? pVolumeTextBox = this.AddTextBox();
                if (pVolumeTextBox == null)
                {
                    Log.Error($"Failed to create volume value text.");
                    return false;
                }
                // The number is shown even while muted. Only a negative volume becomes "--", so 0
                // shows as "0".
                pVolumeTextBox.Text = Class.m_Volume < 0 ? "--" : $"{Class.m_Volume}";
                pVolumeTextBox.X = 161;
                pVolumeTextBox.Y = 164;
                pVolumeTextBox.Height = 84;
                pVolumeTextBox.Width = 100;
                pVolumeTextBox.VerticalTextAlignment = Layout.QESUI_L_CENTER;
                pVolumeTextBox.HorizontalTextAlignment = Layout.QESUI_L_CENTER;
                pVolumeTextBox.LineBreakMode = LineBreakMode.QESUI_LBM_WORD_WRAP;
                pVolumeTextBox.TextColor = new SUICOLOR(166, 111, 255);
                pVolumeTextBox.DynamicFont = new FONT("Bai Jamjuree", 40, true, false, false, false);

                return true;
            }
        }
    }
    public class SVolumeValue : SUIClass<SVolumeValue>
    {
        private int m_Volume;
        private bool m_bMuted;

        protected override bool OnCreate()
        {
            m_Volume = -1;
            m_bMuted = false;

            return true;
        }

        public void Volume(int volume)
        {
            m_Volume = volume;
            Enter(SUIState<SIdle, EmptyParam>.ID);
        }
        public void Muted(bool bMuted)
        {
            m_bMuted = bMuted;
            Enter(SUIState<SIdle, EmptyParam>.ID);
        }

        /// <summary>
        /// Builds the arcs from m_Volume and m_bMuted each time the state is entered.
        /// </summary>
        private class SIdle : SUIConstructState<SVolumeValue.SIdle, EmptyParam>
        {
            protected override bool OnEnter(in EmptyParam? pParam)
            {
                // A 324-unit square at offset 18 places the arc's circle with an 18-unit margin on
                // each side.
                const float kArcX = 18.0f;
                const float kArcY = 18.0f;
                const float kArcWidth = 324.0f;
                const float kArcHeight = kArcWidth;
                SUIArc? pBaseArc = this.AddArc();
                if (pBaseArc == null)
                {
                    Log.Error($"Failed to create volume base arc.");
                    return false;
                }
                pBaseArc.X = kArcX;
                pBaseArc.Y = kArcY;
                pBaseArc.Width = kArcWidth;
                pBaseArc.Height = kArcHeight;
                // The base arc starts at 2 degrees and sweeps 176 degrees. The value arc uses the
                // same start, so it grows along the base arc from one end.
                pBaseArc.StartAngle = 2.0f;
                pBaseArc.SweepAngle = 176;
                pBaseArc.BorderWidth = 12;
                pBaseArc.BorderColor = new SUICOLOR(77, 166, 111, 255);
                pBaseArc.LineCap = LineCap.QESUI_LC_FLAT;
                // A volume of zero or less, or muted, draws only the base arc.
                if(Class.m_Volume > 0 && !Class.m_bMuted)
                {
                    // The float arithmetic avoids integer division. For example, volume 50 gives 2
                    // + 88 = 90, and volume 100 gives 178.
                    float sweepAngle = 2.0f + (176.0f * Class.m_Volume / 100.0f);
                    SUIArc? pValueArc = this.AddArc();
                    if (pValueArc == null)
                    {
                        Log.Error($"Failed to create volume value arc.");
                        return false;
                    }
                    pValueArc.X = kArcX;
                    pValueArc.Y = kArcY;
                    pValueArc.Width = kArcWidth;
                    pValueArc.Height = kArcHeight;
                    pValueArc.StartAngle = 2.0f;
                    // Subtracting the start angle leaves 176 × volume / 100, so 50 sweeps 88
                    // degrees and 100 covers the whole base arc.
                    pValueArc.SweepAngle = sweepAngle - 2.0f;
                    pValueArc.BorderWidth = 12;
                    pValueArc.BorderColor = new SUICOLOR(166, 111, 255);
                    pValueArc.LineCap = LineCap.QESUI_LC_FLAT;
                }

                return true;
            }
        }
    }
}
