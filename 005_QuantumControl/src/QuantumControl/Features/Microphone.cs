/*
 * Draws a microphone status widget in two parts: SMicrophoneContent shows a background, a title, a
 * level icon and a number (or an "UNAVAILABLE" label), and SMicrophoneValue shows the level as an
 * arc. Each part keeps its own volume, muted and ready flags, and the owner drives both through
 * Volume, Muted and SetEnable. Each call that changes a value re-enters a state that rebuilds the
 * view. A change that silences an audible microphone goes through a transition state instead of
 * SIdle. This happens when the volume drops to 0 while unmuted, or when muting at a nonzero
 * volume. In the content, STransition cross-fades the old icon into a muted picture, and a timer
 * then moves to SExcessive, which animates that picture's opacity and returns to SIdle. In the
 * value part, STransition animates the arc colour and re-enters SIdle when the animation
 * completes.
 */
#define QE_DEBUG_L1

using QuantumControl.Controls;
using QESUI;
using System.Collections.Generic;
using System.IO;

namespace QuantumControl.Features
{
    #region Content

    public class SMicrophoneContent : SUIClass<SMicrophoneContent>
    {
        /// <summary>
        /// Created in OnCreate and released in OnDestroy; every content state uses its graph
        /// resource as the backdrop and fails entry while it is null.
        /// </summary>
        private SInnerCircleBackGround? m_pBackGround;
        private int m_Volume;
        /// <summary>
        /// Volume before the latest change, so the transition can still pick the level icon after
        /// the volume has dropped to 0 (for example 50 then 0 leaves m_LastVolume at 50).
        /// </summary>
        private int m_LastVolume;
        private bool m_bMuted;
        /// <summary>
        /// Starts true, so SIdle shows the icon and number until SetEnable(false) switches it to
        /// the unavailable label.
        /// </summary>
        private bool m_bReady = true;


        /// <summary>
        /// Returning false when the background cannot be created reports creation failure to the
        /// caller.
        /// </summary>
        protected override bool OnCreate()
        {
            m_pBackGround = Window.CreateObject<SInnerCircleBackGround>(SInnerCircleBackGround.ID);
            if (m_pBackGround == null) { QEDebug.Log.Error("Failed to create microphone background."); return false; }
            return true;
        }


        protected override void OnDestroy()
        {
            if (m_pBackGround != null) { Window.DestroyObject(m_pBackGround); m_pBackGround = null; }
        }


        /// <summary>
        /// Maps a level to an icon name: 67 and above high, 34 to 66 mid, 1 to 33 low, and 0 or
        /// below the muted icon; for example 34 gives mid and 33 gives low.
        /// </summary>
        private string QueryUnmutedIcon(int volume)
        {
            if (volume >= 67) { return "unmuted_high.png"; }
            if (volume >= 34) { return "unmuted_mid.png"; }
            if (volume >= 1) { return "unmuted_low.png"; }
            return "muted.png";
        }


        /// <summary>
        /// Without a background this returns before m_bReady changes. Otherwise it always re-enters
        /// SIdle, even when the flag is unchanged, so the view is rebuilt in the ready or
        /// unavailable layout.
        /// </summary>
        public void SetEnable(bool bEnable)
        {
            if (m_pBackGround == null) { return; }

            m_pBackGround.SetEnable(bEnable);
            if (!bEnable) { m_pBackGround.TriggerTransition(); }

            m_bReady = bEnable;
            Enter<SIdle>();
        }


        public void Opacity(byte opacity)
        {
            if (m_pBackGround == null) { return; }
            m_pBackGround.Opacity(opacity);
        }


        /// <summary>
        /// A repeated value returns early so m_LastVolume keeps the last distinct level. Only a
        /// drop to 0 while unmuted animates; a muted widget already shows the muted picture, so
        /// every other change rebuilds SIdle directly.
        /// </summary>
        public void Volume(int volume)
        {
            if (volume == m_Volume) { return; }
            m_LastVolume = m_Volume;
            m_Volume = volume;

            if ((m_Volume == 0) && !m_bMuted) { if (m_pBackGround != null) { m_pBackGround.TriggerTransition(); } Enter<STransition>(); }
            else { Enter<SIdle>(); }
        }


        /// <summary>
        /// Muting at a nonzero volume animates; muting at volume 0 or unmuting just rebuilds SIdle.
        /// Example: at volume 40, Muted(true) enters STransition and Muted(false) enters SIdle.
        /// </summary>
        public void Muted(bool bMuted)
        {
            if (bMuted == m_bMuted) { return; }
            m_bMuted = bMuted;

            if (m_bMuted && (m_Volume != 0)) { if (m_pBackGround != null) { m_pBackGround.TriggerTransition(); } Enter<STransition>(); }
            else { Enter<SIdle>(); }
        }


        /// <summary>
        /// Rebuilds the resting view from the current volume, muted and ready flags each time it is
        /// entered.
        /// </summary>
        private class SIdle : SUIConstructState<SIdle>
        {
            protected override bool OnEnter(in EmptyParam? pParam)
            {
                SUILocator? pBackLocator = AddLocator();
                // Entry fails if either the locator or the shared background is missing, so the
                // view is never built without its backdrop.
                if ((pBackLocator == null) || (Class.m_pBackGround == null))
                {
                    QEDebug.Log.Error("Failed to create microphone background locator or background is unavailable."); return false;
                }
                pBackLocator.Resource = Class.m_pBackGround.GetGraphResource();

                SUITextBox? pTitleText = AddTextBox();
                if (pTitleText == null) { QEDebug.Log.Error("Failed to create microphone title text."); return false; }
                pTitleText.DynamicText = "MICROPHONE";
                pTitleText.X = 60.0f; pTitleText.Y = 110.0f; pTitleText.Height = 48.0f; pTitleText.Width = 240.0f;
                pTitleText.VerticalTextAlignment = Layout.QESUI_L_CENTER; pTitleText.HorizontalTextAlignment = Layout.QESUI_L_CENTER;
                pTitleText.LineBreakMode = LineBreakMode.QESUI_LBM_WORD_WRAP;
                pTitleText.TextColor = new SUICOLOR(255, 255, 255); pTitleText.DynamicFont = new FONT("Bai Jamjuree", 24);

                if (Class.m_bReady)
                {
                    // Zero volume or muted selects the muted icon; otherwise the level picks it,
                    // so volume 80 unmuted loads the high icon from the res folder.
                    SUIImage? pIcon = LoadImage(Path.Combine("res", ((Class.m_Volume == 0) || Class.m_bMuted) ? "muted.png" : Class.QueryUnmutedIcon(Class.m_Volume)),
                                                0.5f, 0.5f);
                    if (pIcon == null)
                    {
                        QEDebug.Log.Error($"Failed to load microphone icon. Volume={Class.m_Volume}, Muted={Class.m_bMuted}"); return false;
                    }
                    SUILocator? pIconLocator = AddLocator();
                    if (pIconLocator == null) { QEDebug.Log.Error("Failed to create microphone icon locator."); return false; }
                    // Same position and one-third scale as in SOldContent and SNewContent, so the
                    // icons coincide when the states swap.
                    pIconLocator.X = 143.0f; pIconLocator.Y = 206.0f; pIconLocator.Scale = (1.0f / 3.0f); pIconLocator.Resource = pIcon;

                    SUITextBox? pValueText = AddTextBox();
                    if (pValueText == null) { QEDebug.Log.Error("Failed to create microphone value text."); return false; }

                    SUICOLOR volumeTextColor = new SUICOLOR(106, 255, 166);
                    string strVolumeText = Class.m_Volume.ToString();
                    // Zero or muted overrides both colour and text, so a muted microphone at
                    // volume 70 shows a red-orange "0" instead of a green "70".
                    if ((Class.m_Volume == 0) || Class.m_bMuted) { volumeTextColor = new SUICOLOR(193, 56, 8); strVolumeText = "0"; }

                    pValueText.Text = strVolumeText; pValueText.X = 161.0f; pValueText.Y = 165.0f; pValueText.Height = 84.0f; pValueText.Width = 100.0f;
                    pValueText.VerticalTextAlignment = Layout.QESUI_L_CENTER; pValueText.HorizontalTextAlignment = Layout.QESUI_L_CENTER;
                    pValueText.LineBreakMode = LineBreakMode.QESUI_LBM_WORD_WRAP;
                    pValueText.TextColor = volumeTextColor; pValueText.DynamicFont = new FONT("Bai Jamjuree", 40);
                }
                else
                {
                    SUITextBox? pUnavailableText = AddTextBox();
                    if (pUnavailableText == null) { QEDebug.Log.Error("Failed to create microphone unavailable text."); return false; }

                    pUnavailableText.DynamicText = "UNAVAILABLE";
                    pUnavailableText.X = 60.0f; pUnavailableText.Y = 165.0f; pUnavailableText.Height = 84.0f; pUnavailableText.Width = 240.0f;
                    pUnavailableText.VerticalTextAlignment = Layout.QESUI_L_CENTER; pUnavailableText.HorizontalTextAlignment = Layout.QESUI_L_CENTER;
                    pUnavailableText.LineBreakMode = LineBreakMode.QESUI_LBM_WORD_WRAP;
                    pUnavailableText.TextColor = new SUICOLOR(255, 0, 92); pUnavailableText.DynamicFont = new FONT("Bai Jamjuree", 24);
                }

                return true;
            }
        }

        /// <summary>
        /// Static picture of the outgoing icon plus a green "0", used by STransition as the layer
        /// that fades out.
        /// </summary>
        public class SOldContent : SUIClass<SOldContent>
        {
            private class SIdle : SUIConstructState<SIdle, ExpandParam>
            {
                protected override bool OnEnter(in ExpandParam? pParam)
                {
                    // The icon name must come through ExpandParam; without it entry fails.
                    if (!pParam.HasValue) { QEDebug.Log.Error("Microphone old content parameter is missing."); return false; }

                    SUIImage? pIcon = LoadImage(Path.Combine("res", pParam.Value.Icon), 0.5f, 0.5f);
                    if (pIcon == null) { QEDebug.Log.Error($"Failed to load microphone old content icon: {pParam.Value.Icon}"); return false; }

                    SUILocator? pIconLocator = AddLocator();
                    if (pIconLocator == null) { QEDebug.Log.Error("Failed to create microphone old content icon locator."); return false; }
                    pIconLocator.X = 143.0f; pIconLocator.Y = 206.0f; pIconLocator.Scale = (1.0f / 3.0f); pIconLocator.Resource = pIcon;

                    SUITextBox? pValueText = AddTextBox();
                    if (pValueText == null) { QEDebug.Log.Error("Failed to create microphone old content value text."); return false; }
                    pValueText.Text = "0"; pValueText.X = 161.0f; pValueText.Y = 164.0f; pValueText.Height = 84.0f; pValueText.Width = 100.0f;
                    pValueText.VerticalTextAlignment = Layout.QESUI_L_CENTER; pValueText.HorizontalTextAlignment = Layout.QESUI_L_CENTER;
                    pValueText.LineBreakMode = LineBreakMode.QESUI_LBM_WORD_WRAP;
                    pValueText.TextColor = new SUICOLOR(106, 255, 166); pValueText.DynamicFont = new FONT("Bai Jamjuree", 40);
                    return true;
                }
            }
        }


        /// <summary>
        /// Static muted picture with a fixed muted icon and a red-orange "0", the end image of both
        /// STransition and SExcessive.
        /// </summary>
        public class SNewContent : SUIClass<SNewContent>
        {
            private class SIdle : SUIConstructState<SIdle>
            {
                protected override bool OnEnter(in EmptyParam? pParam)
                {
                    SUIImage? pIcon = LoadImage(Path.Combine("res", "muted.png"), 0.5f, 0.5f);
                    if (pIcon == null) { QEDebug.Log.Error("Failed to load muted microphone icon."); return false; }

                    SUILocator? pIconLocator = AddLocator();
                    if (pIconLocator == null) { QEDebug.Log.Error("Failed to create muted microphone icon locator."); return false; }
                    pIconLocator.X = 143.0f; pIconLocator.Y = 206.0f; pIconLocator.Scale = (1.0f / 3.0f); pIconLocator.Resource = pIcon;

                    SUITextBox? pValueText = AddTextBox();
                    if (pValueText == null) { QEDebug.Log.Error("Failed to create muted microphone value text."); return false; }
                    pValueText.Text = "0"; pValueText.X = 161.0f; pValueText.Y = 164.0f; pValueText.Height = 84.0f; pValueText.Width = 100.0f;
                    pValueText.VerticalTextAlignment = Layout.QESUI_L_CENTER; pValueText.HorizontalTextAlignment = Layout.QESUI_L_CENTER;
                    pValueText.LineBreakMode = LineBreakMode.QESUI_LBM_WORD_WRAP;
                    pValueText.TextColor = new SUICOLOR(193, 56, 8); pValueText.DynamicFont = new FONT("Bai Jamjuree", 40);
                    return true;
                }
            }
        }


        /// <summary>
        /// Follows STransition: it redraws the background and title and shows the muted picture
        /// under an animated opacity.
        /// </summary>
        private class SExcessive : SUIState<SExcessive>
        {
            protected override bool OnEnter(in EmptyParam? pParam)
            {
                SUILocator? pBackLocator = AddLocator();
                if ((pBackLocator == null) || (Class.m_pBackGround == null))
                {
                    QEDebug.Log.Error("Failed to create microphone excessive background locator or background is unavailable."); return false;
                }
                pBackLocator.Resource = Class.m_pBackGround.GetGraphResource();

                SUITextBox? pTitleText = AddTextBox();
                if (pTitleText == null) { QEDebug.Log.Error("Failed to create microphone excessive title text."); return false; }
                pTitleText.DynamicText = "MICROPHONE";
                pTitleText.X = 60.0f; pTitleText.Y = 110.0f; pTitleText.Height = 48.0f; pTitleText.Width = 240.0f;
                pTitleText.VerticalTextAlignment = Layout.QESUI_L_CENTER; pTitleText.HorizontalTextAlignment = Layout.QESUI_L_CENTER;
                pTitleText.LineBreakMode = LineBreakMode.QESUI_LBM_WORD_WRAP;
                pTitleText.TextColor = new SUICOLOR(255, 255, 255); pTitleText.DynamicFont = new FONT("Bai Jamjuree", 24);

                // The completion callback re-enters SIdle, which ends the animated sequence with
                // the resting view for whatever state holds by then.
                SUIOpacityStylist? pOpacityStylist = AddOpacityStylist(100, () => { Enter<SIdle>(); });
                if (pOpacityStylist == null) { QEDebug.Log.Error("Failed to create microphone excessive opacity stylist."); return false; }

                SNewContent? pNewContent = AddObject<SNewContent>();
                if (pNewContent == null) { QEDebug.Log.Error("Failed to create microphone excessive new content."); return false; }
                pOpacityStylist.Resource = pNewContent.GetGraphResource();

                // Keyframes are given as value then position: 0.72 at the midpoint and 1.0 at the
                // end.
                MULTI_ANIMATION_FLOAT opacityAnim = new MULTI_ANIMATION_FLOAT(
                                                    0.0f, 1.0f,
                                                    new List<ANIMATION_ITEM_FLOAT>
                                                    {
                                                        new ANIMATION_ITEM_FLOAT(0.72f, 0.5f),
                                                        new ANIMATION_ITEM_FLOAT(1.0f, 1.0f)
                                                    });
                pOpacityStylist.BindOpacityM(opacityAnim);

                return true;
            }
        }


        /// <summary>
        /// First stage of the silencing animation: it cross-fades the previous icon picture into
        /// the muted picture over the background and title.
        /// </summary>
        private class STransition : SUIState<STransition>
        {
            protected override bool OnEnter(in EmptyParam? pParam)
            {
                SUILocator? pBackLocator = AddLocator();
                if ((pBackLocator == null) || (Class.m_pBackGround == null))
                {
                    QEDebug.Log.Error("Failed to create microphone transition background locator or background is unavailable."); return false;
                }
                pBackLocator.Resource = Class.m_pBackGround.GetGraphResource();

                SUITextBox? pTitleText = AddTextBox();
                if (pTitleText == null) { QEDebug.Log.Error("Failed to create microphone transition title text."); return false; }
                pTitleText.DynamicText = "MICROPHONE";
                pTitleText.X = 60.0f; pTitleText.Y = 110.0f; pTitleText.Height = 48.0f; pTitleText.Width = 240.0f;
                pTitleText.VerticalTextAlignment = Layout.QESUI_L_CENTER; pTitleText.HorizontalTextAlignment = Layout.QESUI_L_CENTER;
                pTitleText.LineBreakMode = LineBreakMode.QESUI_LBM_WORD_WRAP;
                pTitleText.TextColor = new SUICOLOR(255, 255, 255); pTitleText.DynamicFont = new FONT("Bai Jamjuree", 24);
                // After 100, the timer hands over to SExcessive, matching the 100 given to both
                // opacity stylists below.
                BindTimer(100, () => { EnterExcessive(); });

                SUIOpacityStylist? pOldOpacityStylist = AddOpacityStylist(100);
                if (pOldOpacityStylist == null) { QEDebug.Log.Error("Failed to create microphone old transition stylist."); return false; }

                // When muting, m_Volume is still nonzero and supplies the icon; when the volume
                // fell to 0, m_LastVolume does. For example, 90 then Muted(true) gives the high
                // icon, and 50 then Volume(0) gives the mid icon.
                SOldContent? pOldContent = AddObject<SOldContent, ExpandParam>(SOldContent.ID, new ExpandParam { Icon = Class.QueryUnmutedIcon((Class.m_Volume != 0) ? Class.m_Volume : Class.m_LastVolume) } );
                if (pOldContent == null) { QEDebug.Log.Error("Failed to create microphone old transition content."); return false; }
                // The starting opacity of 1.0 matches the start of the fade-out bound below.
                pOldOpacityStylist.Opacity = 1.0f; pOldOpacityStylist.Resource = pOldContent.GetGraphResource();

                SUIOpacityStylist? pNewOpacityStylist = AddOpacityStylist(100);
                if (pNewOpacityStylist == null) { QEDebug.Log.Error("Failed to create microphone new transition stylist."); return false; }

                SNewContent? pNewContent = AddObject<SNewContent>();
                if (pNewContent == null) { QEDebug.Log.Error("Failed to create microphone new transition content."); return false; }
                // Starts invisible so only the old picture shows until the fade-in runs.
                pNewOpacityStylist.Opacity = 0.0f; pNewOpacityStylist.Resource = pNewContent.GetGraphResource();

                // Opposite fades on the two layers make the old picture give way to the muted one.
                pOldOpacityStylist.BindOpacity(new ANIMATION_FLOAT(1.0f, 0.0f));
                pNewOpacityStylist.BindOpacity(new ANIMATION_FLOAT(0.0f, 1.0f));

                return true;
            }


            /// <summary>
            /// Called from the timer callback bound in OnEnter.
            /// </summary>
            void EnterExcessive()
            {
                Enter<SExcessive>();
            }
        }


        /// <summary>
        /// Carries the icon file name from STransition into SOldContent's SIdle.
        /// </summary>
        private struct ExpandParam
        {
            public string Icon;
        }
    }

    #endregion / CONTENT


    #region VALUE

    /// <summary>
    /// Arc indicator with the same volume and muted rules as SMicrophoneContent, but with no
    /// background and no memory of the previous volume.
    /// </summary>
    public class SMicrophoneValue : SUIClass<SMicrophoneValue>
    {
        private int m_Volume;
        private bool m_bMuted;
        private bool m_bReady = true;


        public void Volume(int volume)
        {
            // Equal values are ignored; otherwise a drop to 0 while unmuted animates and every
            // other change rebuilds SIdle.
            if (volume == m_Volume) { return; }
            m_Volume = volume;

            if ((m_Volume == 0) && !m_bMuted) { Enter<STransition>(); }
            else { Enter<SIdle>(); }
        }


        /// <summary>
        /// Has no early return, so every call rebuilds SIdle with the new ready flag.
        /// </summary>
        public void SetEnable(bool bEnable)
        {
            m_bReady = bEnable;
            Enter<SIdle>();
        }


        /// <summary>
        /// Muting at a nonzero volume animates the arc; muting at 0 or unmuting rebuilds SIdle.
        /// </summary>
        public void Muted(bool bMuted)
        {
            if (bMuted == m_bMuted) { return; }
            m_bMuted = bMuted;

            if (m_bMuted && (m_Volume != 0)) { Enter<STransition>(); }
            else { Enter<SIdle>(); }
        }


        private class SIdle : SUIConstructState<SIdle>
        {
            protected override bool OnEnter(in EmptyParam? pParam)
            {
                // A 324-unit square inset by 18 on each side, so the arc sits inside a 360-unit
                // area.
                float left = 18.0f, top = 18.0f, width = 324.0f, height = 324.0f;
                SUIArc? pBaseArc = AddArc();
                if (pBaseArc == null) { QEDebug.Log.Error("Failed to create microphone base arc."); return false; }
                pBaseArc.X = left; pBaseArc.Y = top; pBaseArc.Width = width; pBaseArc.Height = height;
                // The base arc runs from 2 to 178 degrees and marks the full range.
                pBaseArc.StartAngle = 2.0f; pBaseArc.SweepAngle = 176.0f;
                pBaseArc.BorderWidth = 12;
                // When ready, the arc is red-orange if silent and otherwise uses the
                // four-component green with leading 51. When not ready, it uses the four-component
                // red-orange with leading 102.
                pBaseArc.BorderColor = Class.m_bReady ?
                                       ((Class.m_Volume == 0) || Class.m_bMuted) ? new SUICOLOR(193, 56, 8) : new SUICOLOR(51, 106, 255, 166) :
                                       new SUICOLOR(102, 193, 56, 8);
                pBaseArc.LineCap = LineCap.QESUI_LC_FLAT;

                // The level arc is drawn only when the microphone is audible and ready.
                if ((Class.m_Volume != 0) && !Class.m_bMuted && Class.m_bReady)
                {
                    // The sweep is proportional to volume out of 100: volume 50 gives end 90 and
                    // sweep 88, and volume 100 gives a sweep of 176 that covers the base arc.
                    float end = 2.0f + 176.0f * Class.m_Volume / 100.0f;
                    SUIArc? pValueArc = AddArc();
                    if (pValueArc == null) { QEDebug.Log.Error("Failed to create microphone value arc."); return false; }
                    pValueArc.X = left; pValueArc.Y = top; pValueArc.Width = width; pValueArc.Height = height;
                    pValueArc.StartAngle = 2.0f; pValueArc.SweepAngle = end - 2.0f;
                    pValueArc.BorderWidth = 12;
                    pValueArc.BorderColor = new SUICOLOR(106, 255, 166);
                    pValueArc.LineCap = LineCap.QESUI_LC_FLAT;
                }

                return true;
            }
        }


        /// <summary>
        /// Animates the full-range arc's colour from the active green to red-orange, then rebuilds
        /// the resting arc.
        /// </summary>
        private class STransition : SUIState<STransition>
        {
            protected override bool OnEnter(in EmptyParam? pParam)
            {
                float left = 18.0f, top = 18.0f, width = 324.0f, height = 324.0f;
                // The completion callback after 200 enters SIdle, which redraws the arc from the
                // flags current at that moment.
                SUIArc? pArc = AddArc(200, () => { Enter<SIdle>(); });
                if (pArc == null) { QEDebug.Log.Error("Failed to create microphone transition arc."); return false; }
                SUICOLOR fromColor = new SUICOLOR(51, 106, 255, 166);
                pArc.X = left; pArc.Y = top; pArc.Width = width; pArc.Height = height;
                pArc.StartAngle = 2.0f; pArc.SweepAngle = 176.0f;
                pArc.BorderWidth = 12;
                pArc.BorderColor = fromColor;
                pArc.LineCap = LineCap.QESUI_LC_FLAT;

                // The colour starts at fromColor, reaches the three-component red-orange halfway
                // and ends at the red-orange with leading 51.
                MULTI_ANIMATION_COLOR colorAnim = new MULTI_ANIMATION_COLOR(
                                                    0.0f, fromColor,
                                                    new List<ANIMATION_ITEM_COLOR>
                                                    {
                                                        new ANIMATION_ITEM_COLOR(new SUICOLOR(255, 193, 56, 8), 0.5f),
                                                        new ANIMATION_ITEM_COLOR(new SUICOLOR(51, 193, 56, 8), 1.0f)
                                                    });
                pArc.BindBorderColorM(colorAnim);

                return true;
            }
        }
    }

    #endregion / VALUE
}
