/*
 * Renders the equalizer overlay as two UI classes. Each tracks the previous and current preset
 * name and switches to a short transition state only when the name changes. SEqualizerContent
 * shows a title and the preset name over a circular background; its transition cross-fades the old
 * name out and the new one in, then a 200 timer returns it to SIdle. SEqualizerValue splits a
 * 177.6° track into one arc per preset and highlights the current one; its transition animates the
 * old and new arcs for 150 before SIdle redraws them with static colours.
 */
using System;
using System.Collections.Generic;
using QECommon;
using QESUI;
using QuantumControl.Controls;

namespace QuantumControl.Features;

public class SEqualizerContent : SUIClass<SEqualizerContent>
{
    /// <summary>
    /// Owned by this class: created in OnCreate, destroyed and nulled in OnDestroy. Both states
    /// show its graph resource.
    /// </summary>
    private SInnerCircleBackGround? m_pBackGround;

    /// <summary>
    /// Previous and current preset names. Both start empty, so an empty name passed to SetEqualizer
    /// is ignored until a real name has been set.
    /// </summary>
    private string m_LastName = string.Empty;
    private string m_CurrentName = string.Empty;

    protected override bool OnCreate()
    {
        m_pBackGround = Window.CreateObject<SInnerCircleBackGround>();
        if (m_pBackGround == null)
        {
            QEDebug.Log.Error("Failed to create equalizer background.");
            return false;
        }
        return true;
    }

    protected override void OnDestroy()
    {
        if (m_pBackGround != null)
        {
            Window.DestroyObject(m_pBackGround);
            m_pBackGround = null;
        }
    }

    public void Opacity(byte opacity)
    {
        if (m_pBackGround == null)
        {
            return;
        }
        m_pBackGround.Opacity(opacity);
    }

    public void SetEqualizer(string name)
    {
        // Repeated names are dropped, so the transition runs only on a real change. After an
        // update, m_LastName always differs from m_CurrentName.
        if (name == m_CurrentName)
        {
            return;
        }

        // The shift has to happen before entering STransition, which builds its old and new texts
        // from these two fields.
        m_LastName = m_CurrentName;
        m_CurrentName = name;
        Enter(SUIClass<SEqualizerContent>.SUIState<SEqualizerContent.STransition>.ID);
    }

    private class SIdle : SUIConstructState<SIdle>
    {
        protected override bool OnEnter(in EmptyParam? pParam)
        {
            SUILocator? pLocator = AddLocator();
            if (pLocator == null || Class.m_pBackGround == null)
            {
                QEDebug.Log.Error("Failed to create equalizer background locator or background is unavailable.");
                return false;
            }
            pLocator.Resource = Class.m_pBackGround.GetGraphResource();

            SUITextBox? pTitleTextBox = AddTextBox();
            if (pTitleTextBox == null)
            {
                QEDebug.Log.Error("Failed to create equalizer title text.");
                return false;
            }
            pTitleTextBox.DynamicText = "EQUALIZER";
            pTitleTextBox.X = 60f;
            pTitleTextBox.Y = 110f;
            pTitleTextBox.Height = 48f;
            pTitleTextBox.Width = 240f;
            pTitleTextBox.VerticalTextAlignment = Layout.QESUI_L_CENTER;
            pTitleTextBox.HorizontalTextAlignment = Layout.QESUI_L_CENTER;
            pTitleTextBox.LineBreakMode = LineBreakMode.QESUI_LBM_WORD_WRAP;
            pTitleTextBox.TextColor = new SUICOLOR(0xFF, 0xFF, 0xFF);
            pTitleTextBox.DynamicFont = new FONT("Bai Jamjuree", 24);

            SUITextBox? pValueTextBox = AddTextBox();
            if (pValueTextBox == null)
            {
                QEDebug.Log.Error("Failed to create equalizer value text.");
                return false;
            }
            // This state shows only the current name. SContent uses the same box, colour and font,
            // so the text does not move when the fade hands over to this state.
            pValueTextBox.DynamicText = Class.m_CurrentName;
            pValueTextBox.X = 60f;
            pValueTextBox.Y = 158f;
            pValueTextBox.Height = 84f;
            pValueTextBox.Width = 240f;
            pValueTextBox.VerticalTextAlignment = Layout.QESUI_L_CENTER;
            pValueTextBox.HorizontalTextAlignment = Layout.QESUI_L_CENTER;
            pValueTextBox.LineBreakMode = LineBreakMode.QESUI_LBM_WORD_WRAP;
            pValueTextBox.TextColor = new SUICOLOR(0x70, 0xC3, 0xFF);
            pValueTextBox.DynamicFont = new FONT("Bai Jamjuree", 40);
            return true;
        }
    }

    private class STransition : SUIState<STransition>
    {
        /// <summary>
        /// Carries one name into SContent's SIdle state through AddObject.
        /// </summary>
        private struct ValueParam
        {
            public string Value;
        }

        /// <summary>
        /// One fading copy of the name text. STransition creates two of them, one per name, each
        /// wrapped in its own opacity stylist.
        /// </summary>
        public class SContent : SUIClass<SContent>
        {
            private class SIdle : SUIConstructState<SIdle, ValueParam>
            {
                protected override bool OnEnter(in ValueParam? pParam)
                {
                    // The state cannot build its text without a name, so entering it without a
                    // parameter fails.
                    if (!pParam.HasValue)
                    {
                        QEDebug.Log.Error("Equalizer transition value parameter is missing.");
                        return false;
                    }

                    SUITextBox? pValueTextBox = AddTextBox();
                    if (pValueTextBox == null)
                    {
                        QEDebug.Log.Error("Failed to create equalizer transition value text.");
                        return false;
                    }
                    pValueTextBox.DynamicText = pParam.Value.Value;
                    pValueTextBox.X = 60f;
                    pValueTextBox.Y = 158f;
                    pValueTextBox.Height = 84f;
                    pValueTextBox.Width = 240f;
                    pValueTextBox.VerticalTextAlignment = Layout.QESUI_L_CENTER;
                    pValueTextBox.HorizontalTextAlignment = Layout.QESUI_L_CENTER;
                    pValueTextBox.LineBreakMode = LineBreakMode.QESUI_LBM_WORD_WRAP;
                    pValueTextBox.TextColor = new SUICOLOR(0x70, 0xC3, 0xFF);
                    pValueTextBox.DynamicFont = new FONT("Bai Jamjuree", 40);
                    return true;
                }
            }
        }

        protected override bool OnEnter(in EmptyParam? pParam)
        {
            SUILocator? pLocator = AddLocator();
            if (pLocator == null || Class.m_pBackGround == null)
            {
                QEDebug.Log.Error("Failed to create equalizer transition background locator or background is unavailable.");
                return false;
            }
            pLocator.Resource = Class.m_pBackGround.GetGraphResource();

            SUITextBox? pTitleTextBox = AddTextBox();
            if (pTitleTextBox == null)
            {
                QEDebug.Log.Error("Failed to create equalizer transition title text.");
                return false;
            }
            pTitleTextBox.DynamicText = "EQUALIZER";
            pTitleTextBox.X = 60f;
            pTitleTextBox.Y = 110f;
            pTitleTextBox.Height = 48f;
            pTitleTextBox.Width = 240f;
            pTitleTextBox.VerticalTextAlignment = Layout.QESUI_L_CENTER;
            pTitleTextBox.HorizontalTextAlignment = Layout.QESUI_L_CENTER;
            pTitleTextBox.LineBreakMode = LineBreakMode.QESUI_LBM_WORD_WRAP;
            pTitleTextBox.TextColor = new SUICOLOR(0xFF, 0xFF, 0xFF);
            pTitleTextBox.DynamicFont = new FONT("Bai Jamjuree", 24);

            // After 200 the class returns to SIdle, which rebuilds the static title and name. This
            // is the same 200 given to both opacity stylists below.
            BindTimer(200, () => Enter(SUIClass<SEqualizerContent>.SUIState<SEqualizerContent.SIdle>.ID));

            ValueParam oldParam = new ValueParam() { Value = Class.m_LastName };
            // The old name is added first and is animated from opacity 1 to 0.
            SContent? pOldContent = AddObject<SContent, ValueParam>(SContent.ID, oldParam);
            if (pOldContent == null)
            {
                QEDebug.Log.Error("Failed to create equalizer old value content.");
                return false;
            }
            SUIOpacityStylist? pOldOpacityStylist = AddOpacityStylist(200);
            if (pOldOpacityStylist == null)
            {
                QEDebug.Log.Error("Failed to create equalizer old value opacity stylist.");
                return false;
            }
            pOldOpacityStylist.Opacity = 1f;
            pOldOpacityStylist.Resource = pOldContent.GetGraphResource();
            pOldOpacityStylist.BindOpacity(new ANIMATION_FLOAT(1f, 0f));

            ValueParam newParam = new ValueParam() { Value = Class.m_CurrentName };
            SContent? pNewContent = AddObject<SContent, ValueParam>(SContent.ID, newParam);
            if (pNewContent == null)
            {
                QEDebug.Log.Error("Failed to create equalizer new value content.");
                return false;
            }
            SUIOpacityStylist? pNewOpacityStylist = AddOpacityStylist(200);
            if (pNewOpacityStylist == null)
            {
                QEDebug.Log.Error("Failed to create equalizer new value opacity stylist.");
                return false;
            }
            // The new name starts invisible and is animated to fully visible, so the two texts
            // cross-fade in the same place.
            pNewOpacityStylist.Opacity = 0f;
            pNewOpacityStylist.Resource = pNewContent.GetGraphResource();
            pNewOpacityStylist.BindOpacity(new ANIMATION_FLOAT(0f, 1f));
            return true;
        }
    }
}

/// <summary>
/// Preset dial that keeps the whole OVERLAY_EQUALIZER, so both states can lay out one arc per
/// DataList entry.
/// </summary>
public class SEqualizerValue : SUIClass<SEqualizerValue>
{
    private string m_LastName = string.Empty;
    private string m_CurrentName = string.Empty;

    /// <summary>
    /// Last accepted preset data. It is replaced only when its Name differs from m_CurrentName.
    /// </summary>
    private OVERLAY_EQUALIZER m_Value;

    public void SetEqualizer(in OVERLAY_EQUALIZER value)
    {
        // A value with the same Name is dropped entirely, including any change to DataList or
        // DataCount.
        if (value.Name == m_CurrentName)
        {
            return;
        }

        m_LastName = m_CurrentName;
        m_CurrentName = value.Name;

        m_Value = value;

        Enter(SUIClass<SEqualizerValue>.SUIState<SEqualizerValue.STransition>.ID);
    }

    private class SIdle : SUIConstructState<SIdle>
    {
        protected override bool OnEnter(in EmptyParam? pParam)
        {
            // DataList must hold at least DataCount entries, because the loop indexes it up to
            // DataCount - 1. A zero or negative count draws no arcs and still succeeds.
            int nCount = Class.m_Value.DataCount;
            if (nCount <= 0)
            {
                return true;
            }

            // Gap between segments, in degrees: 2·asin(4/324) is the angle of a chord of 4 on the
            // 162-radius centreline, about 1.415°.
            float sweepDegrees = 2.0f * (float)Math.Asin(4.0f / 324f) * 180f / MathF.PI;
            // At about 1.415° per gap, 126 or more entries leave no room for segments (125.5 ×
            // 1.415 ≈ 177.6), so the layout is rejected.
            if (nCount * sweepDegrees >= 177.6f)
            {
                QEDebug.Log.Error("Equalizer arc layout is invalid.");
                return false;
            }

            // Each segment's sweep. For example, 5 entries give (177.6 − 5 × 1.415) / 5 ≈ 34.11°.
            float nSpaceSweepDegrees = (177.6f - nCount * sweepDegrees) / nCount;

            float nRectX = 18f;
            float nRectY = 18f;
            float nRectW = 324f;
            float nRectH = 324f;

            for (int i = 0; i < nCount; i++)
            {
                // Segments step by one segment plus one gap. With 5 entries, segment 0 spans 2° to
                // about 36.1°, segment 1 starts at about 37.5°, and the last ends one gap short of
                // 179.6°.
                float startAngle = 2 + i * (nSpaceSweepDegrees + sweepDegrees);
                float sweepAngle = nSpaceSweepDegrees;

                // Entries that do not match use the four-component colour with 0x33 first. Every
                // entry equal to Name, duplicates included, gets the three-component colour.
                SUICOLOR color = new SUICOLOR(0x33, 0x70, 0xC3, 0xFF);
                if (Class.m_Value.Name == Class.m_Value.DataList[i])
                {
                    color = new SUICOLOR(0x70, 0xC3, 0xFF);
                }

                SUIArc? pArc = AddArc();
                if (pArc == null)
                {
                    QEDebug.Log.Error("Failed to create equalizer outer arc.");
                    return false;
                }
                pArc.X = nRectX;
                pArc.Y = nRectY;
                pArc.Width = nRectW;
                pArc.Height = nRectH;
                pArc.StartAngle = startAngle;
                pArc.SweepAngle = sweepAngle;
                pArc.BorderWidth = 12;
                pArc.BorderColor = color;
                pArc.LineCap = LineCap.QESUI_LC_FLAT;
            }
            return true;
        }
    }

    private class STransition : SUIState<STransition>
    {
        protected override bool OnEnter(in EmptyParam? pParam)
        {
            int nCount = Class.m_Value.DataCount;
            if (nCount <= 0)
            {
                return true;
            }

            // Uses the same layout as SIdle, so every arc keeps its position when the timer
            // switches back.
            float sweepDegrees = 2.0f * (float)Math.Asin(4.0f / 324f) * 180f / MathF.PI;
            if (nCount * sweepDegrees >= 177.6f)
            {
                QEDebug.Log.Error("Equalizer transition arc layout is invalid.");
                return false;
            }

            float nSpaceSweepDegrees = (177.6f - nCount * sweepDegrees) / nCount;

            float nRectX = 18f;
            float nRectY = 18f;
            float nRectW = 324f;
            float nRectH = 324f;

            // After 150, SIdle redraws the arcs with static colours. The animated arcs below are
            // added with the same 150.
            BindTimer(150, () => Enter(SUIClass<SEqualizerValue>.SUIState<SEqualizerValue.SIdle>.ID));

            for (int i = 0; i < nCount; i++)
            {
                float startAngle = 2 + i * (nSpaceSweepDegrees + sweepDegrees);
                float sweepAngle = nSpaceSweepDegrees;

                // Animation
                SUIArc? pArc;
                // Checked before the current name. SetEqualizer keeps the two names different, so
                // no entry can need both animations.
                if (Class.m_LastName == Class.m_Value.DataList[i])
                {
                    pArc = AddArc(150);
                    if (pArc == null)
                    {
                        QEDebug.Log.Error("Failed to create equalizer previous-selection arc.");
                        return false;
                    }
                    pArc.BorderColor = new SUICOLOR(0x70, 0xC3, 0xFF);

                    // Starts at the highlight colour, reaches the 0x33 colour at 0.66 and holds it
                    // until 1. That is the colour SIdle then gives to an entry that is not
                    // selected.
                    MULTI_ANIMATION_COLOR color = new MULTI_ANIMATION_COLOR(0, new SUICOLOR(0x70, 0xC3, 0xFF), new List<ANIMATION_ITEM_COLOR>()
                    {
                        new ANIMATION_ITEM_COLOR(new SUICOLOR(0x33, 0x70, 0xC3, 0xFF), 0.66f),
                        new ANIMATION_ITEM_COLOR(new SUICOLOR(0x33, 0x70, 0xC3, 0xFF), 1f)
                    });
                    pArc.BindBorderColorM(color);
                }
                else
                {
                    if (Class.m_CurrentName == Class.m_Value.DataList[i])
                    {
                        pArc = AddArc(150);
                        if (pArc == null)
                        {
                            QEDebug.Log.Error("Failed to create equalizer current-selection arc.");
                            return false;
                        }
                        pArc.BorderColor = new SUICOLOR(0x33, 0x70, 0xC3, 0xFF);

                        // The first component goes from 0x33 to 0xFF at 0.33, 0x00 at 0.66 and
                        // 0xFF at 1, so the newly selected arc pulses before SIdle gives it the
                        // highlight colour.
                        MULTI_ANIMATION_COLOR color = new MULTI_ANIMATION_COLOR(0, new SUICOLOR(0x33, 0x70, 0xC3, 0xFF), new List<ANIMATION_ITEM_COLOR>()
                        {
                            new ANIMATION_ITEM_COLOR(new SUICOLOR(0xFF, 0x70, 0xC3, 0xFF), 0.33f),
                            new ANIMATION_ITEM_COLOR(new SUICOLOR(0x00, 0x70, 0xC3, 0xFF), 0.66f),
                            new ANIMATION_ITEM_COLOR(new SUICOLOR(0xFF, 0x70, 0xC3, 0xFF), 1f)
                        });
                        pArc.BindBorderColorM(color);
                    }
                    else
                    {
                        // Entries that match neither name get no animation and keep the colour for
                        // unselected entries.
                        pArc = AddArc();
                        if (pArc == null)
                        {
                            QEDebug.Log.Error("Failed to create equalizer idle arc.");
                            return false;
                        }
                        pArc.BorderColor = new SUICOLOR(0x33, 0x70, 0xC3, 0xFF);
                    }
                }
                // Geometry is set after the branch because all three kinds of arc share it; only
                // their colour handling differs.
                pArc.X = nRectX;
                pArc.Y = nRectY;
                pArc.Width = nRectW;
                pArc.Height = nRectH;
                pArc.StartAngle = startAngle;
                pArc.SweepAngle = sweepAngle;
                pArc.BorderWidth = 12;
                pArc.LineCap = LineCap.QESUI_LC_FLAT;
            }
            return true;
        }
    }
}
