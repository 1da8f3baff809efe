/*
 * Renders the audio/voice mix overlay as two separate UI classes. The first is a content panel: a
 * title, two icons and two percentage texts over a circular background. The second is a dial: two
 * arcs and a rotated cursor. Both turn a 0–16 balance byte into an audio percentage the same way,
 * then enter their SIdle state, whose OnEnter builds every element from that stored percentage.
 * The voice share is always 100 minus the audio share. So the two texts sum to 100, and the
 * magenta arc covers the voice part of the dial.
 */
using System;
using System.IO;
using QECommon;
using QESUI;
using QuantumControl.Controls;

namespace QuantumControl.Features;

public class SAudioVoiceMonitorContent : SUIClass<SAudioVoiceMonitorContent>
{
    /// <summary>
    /// Owned by this class: created in OnCreate, destroyed and nulled in OnDestroy. SIdle shows its
    /// graph resource, and Opacity forwards to it.
    /// </summary>
    private SInnerCircleBackGround? m_pBackGround;

    /// <summary>
    /// Audio share in percent, kept in 0 to 100 by SetAudioVoiceBalance and read by SIdle when it
    /// builds the texts.
    /// </summary>
    private int m_Vlaue = 0;

    protected override bool OnCreate()
    {
        m_pBackGround = Window.CreateObject<SInnerCircleBackGround>();
        if (m_pBackGround == null)
        {
            QEDebug.Log.Error("Failed to create audio voice monitor background.");
            return false;
        }
        return true;
    }

    protected override void OnDestroy()
    {
        if (m_pBackGround != null)
        {
            Window.DestroyObject(m_pBackGround);
            // Nulling the field turns later Opacity calls into no-ops and makes SIdle fail instead
            // of using a destroyed object.
            m_pBackGround = null;
        }
    }

    public void Opacity(byte opacity)
    {
        if (m_pBackGround == null)
        {
            // Before OnCreate succeeds, or after OnDestroy, the opacity change is silently
            // dropped.
            return;
        }
        m_pBackGround.Opacity(opacity);
    }

    public void SetAudioVoiceBalance(byte value)
    {
        // Scales 0–16 to 0–100 using Math.Round's default round-half-to-even. For example, 8 gives
        // 50, 1 gives 6.25 → 6, 2 gives 12.5 → 12, and 16 gives 100.
        int nValue = (int)Math.Round(value * 100.0 / 16.0);
        // Bytes above 16 would pass 100 (20 gives 125), so the result is clamped to 0–100.
        m_Vlaue = Math.Clamp(nValue, 0, 100);
        // SIdle's OnEnter reads m_Vlaue, so the field has to be stored before this call.
        Enter(SUIClass<SAudioVoiceMonitorContent>.SUIState<SAudioVoiceMonitorContent.SIdle>.ID);
    }

    private class SIdle : SUIConstructState<SIdle>
    {
        protected override bool OnEnter(in EmptyParam? pParam)
        {
            // Every element is built here, so any failed creation ends the state by returning
            // false.
            SUILocator? pLocator = AddLocator();
            if (pLocator == null || Class.m_pBackGround == null)
            {
                QEDebug.Log.Error("Failed to create audio voice monitor background locator or background is unavailable.");
                return false;
            }
            pLocator.Resource = Class.m_pBackGround.GetGraphResource();

            SUITextBox? pTitleTextBox = AddTextBox();
            if (pTitleTextBox == null)
            {
                QEDebug.Log.Error("Failed to create audio voice monitor title text.");
                return false;
            }
            pTitleTextBox.DynamicText = "AUDIO/VOICE MONITOR";
            pTitleTextBox.X = 60f;
            pTitleTextBox.Y = 98f;
            pTitleTextBox.Height = 80f;
            pTitleTextBox.Width = 240f;
            pTitleTextBox.VerticalTextAlignment = Layout.QESUI_L_CENTER;
            pTitleTextBox.HorizontalTextAlignment = Layout.QESUI_L_CENTER;
            pTitleTextBox.LineBreakMode = LineBreakMode.QESUI_LBM_WORD_WRAP;
            pTitleTextBox.TextColor = new SUICOLOR(0xFF, 0xFF, 0xFF);
            pTitleTextBox.DynamicFont = new FONT("Bai Jamjuree", 24);

            SUIImage? pAudioImage = LoadImage(Path.Combine("res", "audio_overlay.png"), centerX: 0.5f, centerY: 0.5f);
            if (pAudioImage == null)
            {
                QEDebug.Log.Error("Failed to load audio voice monitor audio image.");
                return false;
            }
            SUILocator? pAudioLocator = AddLocator();
            if (pAudioLocator == null)
            {
                QEDebug.Log.Error("Failed to create audio voice monitor audio locator.");
                return false;
            }
            pAudioLocator.X = 138f;
            pAudioLocator.Y = 198f;
            // A scale of 16/48 draws the image at one third of its size.
            pAudioLocator.Scale = 16f / 48f;
            pAudioLocator.Resource = pAudioImage;
            SUITextBox? pAudioTextBox = AddTextBox();
            if (pAudioTextBox == null)
            {
                QEDebug.Log.Error("Failed to create audio voice monitor audio text.");
                return false;
            }
            // The audio percentage is cyan, the same colour as the base arc of
            // SAudioVoiceMonitorValue.
            pAudioTextBox.DynamicText = Class.m_Vlaue.ToString();
            pAudioTextBox.X = 110f;
            pAudioTextBox.Y = 222f;
            pAudioTextBox.Height = 40f;
            pAudioTextBox.Width = 60f;
            pAudioTextBox.VerticalTextAlignment = Layout.QESUI_L_CENTER;
            pAudioTextBox.HorizontalTextAlignment = Layout.QESUI_L_CENTER;
            pAudioTextBox.LineBreakMode = LineBreakMode.QESUI_LBM_WORD_WRAP;
            pAudioTextBox.TextColor = new SUICOLOR(0x00, 0xFF, 0xFF);
            pAudioTextBox.DynamicFont = new FONT("Bai Jamjuree", 28);

            SUIImage? pVoiceImage = LoadImage(Path.Combine("res", "voice_overlay.png"), centerX: 0.5f, centerY: 0.5f);
            if (pVoiceImage == null)
            {
                QEDebug.Log.Error("Failed to load audio voice monitor voice image.");
                return false;
            }
            SUILocator? pVoiceLocator = AddLocator();
            if (pVoiceLocator == null)
            {
                QEDebug.Log.Error("Failed to create audio voice monitor voice locator.");
                return false;
            }
            pVoiceLocator.X = 224f;
            pVoiceLocator.Y = 198f;
            pVoiceLocator.Scale = 16f / 48f;
            pVoiceLocator.Resource = pVoiceImage;
            SUITextBox? pVoiceTextBox = AddTextBox();
            if (pVoiceTextBox == null)
            {
                QEDebug.Log.Error("Failed to create audio voice monitor voice text.");
                return false;
            }
            // The voice share is derived, not stored. With m_Vlaue 75, the audio side shows 75 and
            // this side shows 25.
            pVoiceTextBox.DynamicText = (100 - Class.m_Vlaue).ToString();
            pVoiceTextBox.X = 194f;
            pVoiceTextBox.Y = 222f;
            pVoiceTextBox.Height = 40f;
            pVoiceTextBox.Width = 60f;
            pVoiceTextBox.VerticalTextAlignment = Layout.QESUI_L_CENTER;
            pVoiceTextBox.HorizontalTextAlignment = Layout.QESUI_L_CENTER;
            pVoiceTextBox.LineBreakMode = LineBreakMode.QESUI_LBM_WORD_WRAP;
            pVoiceTextBox.TextColor = new SUICOLOR(0xFF, 0x00, 0xFF);
            pVoiceTextBox.DynamicFont = new FONT("Bai Jamjuree", 28);
            return true;
        }
    }
}

/// <summary>
/// The dial keeps its own copy of the audio share, separate from SAudioVoiceMonitorContent, so each
/// class has to be given the balance on its own.
/// </summary>
public class SAudioVoiceMonitorValue : SUIClass<SAudioVoiceMonitorValue>
{
    private int m_Vlaue = 0;

    public void SetAudioVoiceBalance(byte value)
    {
        // Uses the same 0–16 to 0–100 conversion as the content panel, so the same byte gives the
        // same percentage in both.
        int nValue = (int)Math.Round(value * 100.0 / 16.0);
        m_Vlaue = Math.Clamp(nValue, 0, 100);
        Enter(SUIClass<SAudioVoiceMonitorValue>.SUIState<SAudioVoiceMonitorValue.SIdle>.ID);
    }

    /// <summary>
    /// Cursor draws a small bar 162 along X from its own origin. SIdle puts that origin at the dial
    /// centre and rotates it.
    /// </summary>
    private class Cursor : SUIClass<Cursor>
    {
        public class SIdle : SUIConstructState<SIdle>
        {
            protected override bool OnEnter(in EmptyParam? pParam)
            {
                SUIRoundRect? pRoundRect = AddRoundRect();
                if (pRoundRect == null)
                {
                    QEDebug.Log.Error("Failed to create audio voice monitor cursor round rect.");
                    return false;
                }
                // Centres the 16-wide bar on x = 162, which is the arc radius (324 / 2). Y of -2
                // with height 4 centres it on the rotation axis.
                pRoundRect.X = 162f - 8f;
                pRoundRect.Y = -2f;
                pRoundRect.Width = 16f;
                pRoundRect.Height = 4f;
                pRoundRect.CornerRadius = 2f;
                pRoundRect.BorderWidth = 0;
                pRoundRect.FillColor = new SUICOLOR(0xFF, 0xFF, 0xFF);
                return true;
            }
        }
    }

    private class SIdle : SUIConstructState<SIdle>
    {
        protected override bool OnEnter(in EmptyParam? pParam)
        {
            // A 324 square at 18, 18 has its centre at 180, 180 and a radius of 162, which matches
            // the cursor's pivot and offset.
            float nRectX = 18f;
            float nRectY = 18f;
            float nRectW = 324f;
            float nRectH = 324f;

            SUIArc? pArc = AddArc();
            if (pArc == null)
            {
                QEDebug.Log.Error("Failed to create audio voice monitor base arc.");
                return false;
            }
            pArc.X = nRectX;
            pArc.Y = nRectY;
            pArc.Width = nRectW;
            pArc.Height = nRectH;
            // The base track runs from 2° to 178° (2 + 176) with a flat cap at each end.
            pArc.StartAngle = 2f;
            pArc.SweepAngle = 176f;
            pArc.BorderWidth = 12;
            pArc.BorderColor = new SUICOLOR(0, 255, 255);
            pArc.LineCap = LineCap.QESUI_LC_FLAT;

            // Angle where the voice share ends. m_Vlaue 75 gives 2 + 176 × 25 / 100 = 46. m_Vlaue
            // 100 gives 2, so there is no magenta. m_Vlaue 0 gives 178, the full track.
            float valueAngle = 2f + 176f * (100 - Class.m_Vlaue) / 100f;

            SUIArc? pArc1 = AddArc();
            if (pArc1 == null)
            {
                QEDebug.Log.Error("Failed to create audio voice monitor value arc.");
                return false;
            }
            pArc1.X = nRectX;
            pArc1.Y = nRectY;
            pArc1.Width = nRectW;
            pArc1.Height = nRectH;
            pArc1.StartAngle = 2f;
            // Drawn on the same rectangle and width from 2° to valueAngle, so its length is the
            // voice share of the 176° track.
            pArc1.SweepAngle = valueAngle - 2f;
            pArc1.BorderWidth = 12;
            pArc1.BorderColor = new SUICOLOR(0xff, 0, 0xff);
            pArc1.LineCap = LineCap.QESUI_LC_FLAT;

            SUILocator? pLocator = AddLocator<SAudioVoiceMonitorValue.Cursor>();
            if (pLocator == null)
            {
                QEDebug.Log.Error("Failed to create audio voice monitor cursor locator.");
                return false;
            }
            pLocator.X = 180f;
            pLocator.Y = 180f;
            // The cursor is turned by the negated valueAngle, which ties it to the end of the
            // magenta arc.
            pLocator.Angle = -valueAngle;
            return true;
        }
    }
}
