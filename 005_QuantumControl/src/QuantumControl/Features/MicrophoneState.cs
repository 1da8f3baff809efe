/*
 * Draws a microphone mute indicator in two parts: a content panel and a value ring.
 * SMicrophoneStateContent creates a background object and a nested SContent object in OnCreate and
 * destroys them in OnDestroy, and its states place those objects' graph resources through
 * locators. Each public setter stores a flag and then re-enters a state, and that state's OnEnter
 * adds elements based on the stored flags, so a flag must be set before the Enter call that
 * depends on it. STransition plays a 1000 ms opacity animation on the association image, then a
 * bound timer enters SIdle. SMicrophoneStateValue draws two arcs colored by mute state, or one dim
 * arc when disabled, and forwards pointer selection only while ready.
 */
using QECommon;
using QEDebug;
using QESUI;
using QuantumControl.Controls;
using System;
using System.Collections.Generic;
using System.IO;

namespace QuantumControl.Features
{
    /// <summary>
    /// The content of the microphone state feature.
    /// </summary>
    public class SMicrophoneStateContent : SUIClass<SMicrophoneStateContent>
    {
        /// <summary>
        /// Created in OnCreate and released in OnDestroy; both states read these through Class and
        /// fail OnEnter when either is null.
        /// </summary>
        private SInnerCircleBackGround? m_pBackGround = null;
        private SContent? m_pContent = null;
        /// <summary>
        /// While true, SIdle adds the association image. Muted(false) clears it.
        /// </summary>
        private bool m_bAssociationNotified = false;

        /// <summary>
        /// Returns false at the first failed creation. If the content fails, the background stays
        /// assigned, and the null checks in OnDestroy release whatever was created.
        /// </summary>
        protected override bool OnCreate()
        {
            m_pBackGround = Window.CreateObject<SInnerCircleBackGround>();
            if(null == m_pBackGround)
            {
                QEDebug.Log.Error("Failed to create microphone state background.");
                return false;
            }

            m_pContent = Window.CreateObject<SContent>();
            if(null == m_pContent)
            {
                QEDebug.Log.Error("Failed to create microphone state content.");
                return false;
            }

            return true;
        }

        protected override void OnDestroy()
        {
            // Objects are destroyed in reverse order of creation, and each field is nulled so that
            // a later SetEnable or state entry sees them as gone.
            if(null != m_pContent)
            {
                Window.DestroyObject(m_pContent);
                m_pContent = null;
            }

            if(null != m_pBackGround)
            {
                Window.DestroyObject(m_pBackGround);
                m_pBackGround = null;
            }
        }

        /// <summary>
        /// Returns without touching the content when the background is missing. Disabling also
        /// triggers the background transition. Ready(false) makes the content re-enter its SIdle
        /// and show the UNAVAILABLE text instead of the icon and value.
        /// </summary>
        public void SetEnable(bool bEnable)
        {
            if(null == m_pBackGround) return;

            m_pBackGround.SetEnable(bEnable);
            if(!bEnable)
            {
                m_pBackGround.TriggerTransition();
            }
            if(null != m_pContent)
            {
                m_pContent.Ready(bEnable);
            }
        }

        public void Opacity(byte opacity)
        {
            if(null == m_pBackGround) return;

            m_pBackGround.Opacity(opacity);
        }

        /// <summary>
        /// The content is updated first. Only unmuting clears an active association notice, which
        /// re-enters SIdle without the image. Muting leaves the notice and the current state as
        /// they are.
        /// </summary>
        public void Muted(bool bMuted)
        {
            if(null != m_pContent)
            {
                m_pContent.Muted(bMuted);
            }
            if(bMuted)
            {
                return;
            }
            if(m_bAssociationNotified)
            {
                SetAssociationNotified(false);
            }
        }

        /// <summary>
        /// The flag is stored before Enter because the entered state reads it. True enters
        /// STransition, which enters SIdle after 1000 ms; the flag is still true then, so SIdle
        /// keeps the association image. False enters SIdle directly.
        /// </summary>
        public void SetAssociationNotified(bool notified)
        {
            m_bAssociationNotified = notified;
            if(m_bAssociationNotified)
            {
                Enter(SUIState<STransition, EmptyParam>.ID);
                return;
            }

            Enter(SUIState<SIdle, EmptyParam>.ID);
        }

        /// <summary>
        /// The content object.
        /// </summary>
        public class SContent : SUIClass<SContent>
        {
            /// <summary>
            /// Defaults are ready and unmuted, so the first SIdle entry shows the unmuted image and
            /// a green ON.
            /// </summary>
            private bool m_bReady = true, m_bMuted = false;

            /// <summary>
            /// The idle state of the content.
            /// </summary>
            private class SIdle : SUIConstructState<SIdle, EmptyParam>
            {
                /// <summary>
                /// The title is always added. The ready branch adds the mute icon and the ON/OFF
                /// value, and the not-ready branch adds only UNAVAILABLE. Any failed element
                /// creation returns false.
                /// </summary>
                protected override bool OnEnter(in EmptyParam? pParam)
                {
                    SUITextBox pTitle = AddTextBox();
                    if (null == pTitle)
                    {
                        QEDebug.Log.Error("Failed to create microphone state title text.");
                        return false;
                    }
                    pTitle.DynamicText = "MICROPHONE";
                    pTitle.X = 60f;
                    pTitle.Y = 110f;
                    pTitle.Height = 48f;
                    pTitle.Width = 240f;
                    pTitle.VerticalTextAlignment = QESUI.Layout.QESUI_L_CENTER;
                    pTitle.HorizontalTextAlignment = QESUI.Layout.QESUI_L_CENTER;
                    pTitle.LineBreakMode = LineBreakMode.QESUI_LBM_WORD_WRAP;
                    pTitle.TextColor = new SUICOLOR(255, 255, 255);
                    pTitle.DynamicFont = new FONT("Bai Jamjuree", 24);

                    if (Class.m_bReady)
                    {
                        // The file is chosen from m_bMuted, and the locator below draws the image
                        // at one third scale with its position at (138, 206).
                        SUIImage? pImage = LoadImage(Path.Combine("res", Class.m_bMuted ? "muted.png" : "unmuted.png"), 0.5f, 0.5f);
                        if (null == pImage)
                        {
                            QEDebug.Log.Error("Failed to load microphone state image.");
                            return false;
                        }

                        SUILocator? pImageLocator = AddLocator();
                        if (null == pImageLocator)
                        {
                            QEDebug.Log.Error("Failed to create microphone state image locator.");
                            return false;
                        }
                        pImageLocator.X = 138f;
                        pImageLocator.Y = 206f;
                        pImageLocator.Scale = 1f / 3f;
                        pImageLocator.Resource = pImage;

                        SUITextBox? pValue = AddTextBox();
                        if (null == pValue)
                        {
                            QEDebug.Log.Error("Failed to create microphone state value text.");
                            return false;
                        }

                        // Starts as ON in (106, 255, 166) and switches to OFF in (193, 56, 8) when
                        // muted. These are the same values SMicrophoneStateValue uses for its two
                        // full-color arcs.
                        SUICOLOR valueColor = new SUICOLOR(106, 255, 166);
                        string valueText = "ON";
                        if (Class.m_bMuted)
                        {
                            valueColor = new SUICOLOR(193, 56, 8);
                            valueText = "OFF";
                        }
                        pValue.DynamicText = valueText;
                        pValue.X = 161f;
                        pValue.Y = 165f;
                        pValue.Height = 84f;
                        pValue.Width = 100f;
                        pValue.VerticalTextAlignment = QESUI.Layout.QESUI_L_CENTER;
                        pValue.HorizontalTextAlignment = QESUI.Layout.QESUI_L_CENTER;
                        pValue.LineBreakMode = LineBreakMode.QESUI_LBM_WORD_WRAP;
                        pValue.TextColor = valueColor;
                        pValue.DynamicFont = new FONT("Bai Jamjuree", 40);
                    }
                    else
                    {
                        SUITextBox? pUnavailable = AddTextBox();
                        if (null == pUnavailable)
                        {
                            QEDebug.Log.Error("Failed to create microphone state unavailable text.");
                            return false;
                        }
                        pUnavailable.DynamicText = "UNAVAILABLE";
                        pUnavailable.X = 60f;
                        pUnavailable.Y = 165f;
                        pUnavailable.Height = 84f;
                        pUnavailable.Width = 240f;
                        pUnavailable.VerticalTextAlignment = QESUI.Layout.QESUI_L_CENTER;
                        pUnavailable.HorizontalTextAlignment = QESUI.Layout.QESUI_L_CENTER;
                        pUnavailable.LineBreakMode = LineBreakMode.QESUI_LBM_WORD_WRAP;
                        pUnavailable.TextColor = new SUICOLOR(255, 0, 92);
                        pUnavailable.DynamicFont = new FONT("Bai Jamjuree", 24);
                    }

                    return true;
                }
            }
            /// <summary>
            /// Both setters store their flag and re-enter SIdle so that the panel is rebuilt from
            /// the new value. The outer SetEnable calls Ready, and the outer Muted calls Muted.
            /// </summary>
            public void Ready(bool bReady)
            {
                m_bReady = bReady;
                Enter(SUIState<SIdle, EmptyParam>.ID);
            }
            public void Muted(bool bMuted)
            {
                m_bMuted = bMuted;
                Enter(SUIState<SIdle, EmptyParam>.ID);
            }
        }

        /// <summary>
        /// The idle state of the microphone state content.
        /// </summary>
        private class SIdle : SUIConstructState<SIdle, EmptyParam>
        {
            protected override bool OnEnter(in EmptyParam? pParam)
            {
                // The background and the content are both required. A failure to add either
                // locator, or a null object, makes entry fail before anything else is added.
                SUILocator? pLocator = AddLocator();
                if (null == pLocator || null == Class.m_pBackGround)
                {
                    QEDebug.Log.Error("Failed to create microphone state background locator or background is unavailable.");
                    return false;
                }
                pLocator.Resource = Class.m_pBackGround.GetGraphResource();

                SUILocator? pContentLocator = AddLocator();
                if (null == pContentLocator || null == Class.m_pContent)
                {
                    QEDebug.Log.Error("Failed to create microphone state content locator or content is unavailable.");
                    return false;
                }
                pContentLocator.Resource = Class.m_pContent.GetGraphResource();

                if (Class.m_bAssociationNotified)
                {
                    // Added only while the association notice is active, with Opacity 60 and at
                    // the same position (180, 89) that STransition uses.
                    SImage? pAssociationImage = AddObject<SImage, SImage.ImageValueParam>(
                        SImage.ID,
                        new SImage.ImageValueParam()
                        {
                            Image = Path.Combine("res", "sidetone_off.png"),
                            Opacity = 60
                        });
                    if (null == pAssociationImage)
                    {
                        QEDebug.Log.Error("Failed to create microphone state association image.");
                        return false;
                    }

                    SUILocator? pAssociationLocator = AddLocator();
                    if (null == pAssociationLocator)
                    {
                        QEDebug.Log.Error("Failed to create microphone state association locator.");
                        return false;
                    }
                    pAssociationLocator.X = 180f;
                    pAssociationLocator.Y = 89f;
                    pAssociationLocator.Resource = pAssociationImage.GetGraphResource();
                }

                return true;
            }
        }

        /// <summary>
        /// Associated notification transition state.
        /// </summary>
        private class STransition : SUIState<STransition, EmptyParam>
        {
            /// <summary>
            /// Builds the same background and content layout as SIdle, but always adds the
            /// association image, animates it, and schedules the return to SIdle.
            /// </summary>
            protected override bool OnEnter(in EmptyParam? pParam)
            {
                SUILocator? pLocator = AddLocator();
                if (null == pLocator || null == Class.m_pBackGround)
                {
                    QEDebug.Log.Error("Failed to create microphone state transition background locator or background is unavailable.");
                    return false;
                }
                pLocator.Resource = Class.m_pBackGround.GetGraphResource();

                SUILocator? pContentLocator = AddLocator();
                if (null == pContentLocator || null == Class.m_pContent)
                {
                    QEDebug.Log.Error("Failed to create microphone state transition content locator or content is unavailable.");
                    return false;
                }
                pContentLocator.Resource = Class.m_pContent.GetGraphResource();

                SImage? pAssociationImage = AddObject<SImage, SImage.ImageValueParam>(
                    SImage.ID,
                    new SImage.ImageValueParam()
                    {
                        Image = Path.Combine("res", "sidetone_off.png")
                    });
                if (null == pAssociationImage)
                {
                    QEDebug.Log.Error("Failed to create microphone state transition association image.");
                    return false;
                }

                SUILocator? pAssociationLocator = AddLocator();
                if (null == pAssociationLocator)
                {
                    QEDebug.Log.Error("Failed to create microphone state transition association locator.");
                    return false;
                }

                // The six items' second arguments rise from 0.1 to 1.0, while their first
                // arguments alternate between 0.6 and 1.0.
                MULTI_ANIMATION_FLOAT animation = new MULTI_ANIMATION_FLOAT(0.0f, 0.0f,
                    new List<QESUI.ANIMATION_ITEM_FLOAT>()
                    {
                        new ANIMATION_ITEM_FLOAT(0.6f, 0.1f),
                        new ANIMATION_ITEM_FLOAT(0.6f, 0.2f),
                        new ANIMATION_ITEM_FLOAT(1.0f, 0.4f),
                        new ANIMATION_ITEM_FLOAT(0.6f, 0.6f),
                        new ANIMATION_ITEM_FLOAT(1.0f, 0.8f),
                        new ANIMATION_ITEM_FLOAT(0.6f, 1.0f)
                    });

                // The 1000u passed here equals the timer period bound below.
                pAssociationImage.TriggerTransparencyAnimation(animation, 60, 1000u);
                pAssociationLocator.X = 180f;
                pAssociationLocator.Y = 89f;
                pAssociationLocator.Resource = pAssociationImage.GetGraphResource();

                // After 1000 ms the state enters SIdle. m_bAssociationNotified is still true at
                // that point unless Muted(false) cleared it, so SIdle adds the association image.
                BindTimer(1000u, () =>
                {
                    Enter(SUIState<SIdle, EmptyParam>.ID);
                });

                return true;
            }
        }
    }

    /// <summary>
    /// The value of the microphone state feature.
    /// </summary>
    public class SMicrophoneStateValue : SUIClass<SMicrophoneStateValue>
    {
        /// <summary>
        /// Number of arcs drawn while ready. It matches the 2 passed to SwitchValue in Muted.
        /// </summary>
        private const int ITEM_COUNT = 2;
        /// <summary>
        /// When false, SIdle draws a single dim arc and FeaturePointer drops selections.
        /// </summary>
        private bool m_bReady = true;
        private bool m_bMuted = false;
        private SPointer? m_pPointer = null;

        protected override bool OnCreate()
        {
            m_pPointer = Window.CreateObject<SPointer>();
            if (null == m_pPointer)
            {
                QEDebug.Log.Error("Failed to create microphone state pointer.");
                return false;
            }

            return true;
        }

        protected override void OnDestroy()
        {
            if (null != m_pPointer)
            {
                Window.DestroyObject(m_pPointer);
                m_pPointer = null;
            }
        }

        /// <summary>
        /// Unlike the content's SetEnable, there is no null guard, so this always re-enters SIdle.
        /// </summary>
        public void SetEnable(bool bEnable)
        {
            m_bReady = bEnable;
            Enter(SUIState<SIdle, EmptyParam>.ID);
        }

        /// <summary>
        /// The pointer is switched before the flag is stored and the ring is rebuilt. Index 0 when
        /// muted and 1 when unmuted matches the arc that gets the three-component color in SIdle.
        /// </summary>
        public void Muted(bool bMuted)
        {
            if(null != m_pPointer)
            {
                m_pPointer.SwitchValue(2, bMuted ? 0 : 1);
            }
            m_bMuted = bMuted;
            Enter(SUIState<SIdle, EmptyParam>.ID);
        }

        /// <summary>
        /// Selection changes are ignored while disabled or when there is no pointer.
        /// </summary>
        public void FeaturePointer(in FEATURE_SELECTION value)
        {
            if(null != m_pPointer && m_bReady)
            {
                m_pPointer.OnPointerSelectionChanged(value);
            }
        }

        private class SIdle : SUIConstructState<SIdle, EmptyParam>
        {
            protected override bool OnEnter(in EmptyParam? pParam)
            {
                if(Class.m_bReady)
                {
                    // 4/324 ≈ 0.012346. Its arcsine, doubled and converted to degrees, gives
                    // fArcWidth ≈ 1.415, and that value becomes the spacing between the two arcs.
                    double outerEdgeRatio = 4f / 324f;
                    float fArcWidth = 2f * (float)Math.Asin(outerEdgeRatio) * 180f / (float)Math.PI;
                    // With these constants, 2 × 1.415 ≈ 2.83, which is well under 177.6, so this
                    // check passes and entry continues.
                    if(2f * fArcWidth >= 177.6f)
                    {
                        QEDebug.Log.Error("Microphone state arc layout is invalid.");
                        return false;
                    }
                    // fGap is used as each arc's sweep: (177.6 − 2.83) / 2 ≈ 87.385. Arc 0 then
                    // spans 2° to ≈89.39°, and arc 1 starts at ≈90.80° and ends at ≈178.19°.
                    float fGap = (177.6f - 2f * fArcWidth) / 2f;
                    float x = 18;
                    float y = 18;
                    float width = 324;
                    float height = 324;
                    for(int i = 0;i < ITEM_COUNT;++i)
                    {
                        float start = 2f + (float)i * (fGap + fArcWidth);
                        float sweep = fGap;

                        SUICOLOR borderColor;
                        // When muted, arc 0 gets the three-component color (193, 56, 8) and arc 1
                        // a four-component color beginning 51. When unmuted it is reversed, so
                        // exactly one arc uses the three-component form.
                        if (i == 0)
                        {
                            borderColor = Class.m_bMuted ?
                                new SUICOLOR(193, 56, 8) :
                                new SUICOLOR(51, 193, 56, 8);
                        }
                        else
                        {
                            borderColor = Class.m_bMuted ?
                                new SUICOLOR(51, 106, 255, 166) :
                                new SUICOLOR(106, 255, 166);
                        }

                        SUIArc? pArc = AddArc();
                        if (null == pArc)
                        {
                            QEDebug.Log.Error("Failed to create microphone state outer arc.");
                            return false;
                        }
                        pArc.X = x;
                        pArc.Y = y;
                        pArc.Width = width;
                        pArc.Height = height;
                        pArc.StartAngle = start;
                        pArc.SweepAngle = sweep;
                        pArc.BorderWidth = 12;
                        pArc.BorderColor = borderColor;
                        pArc.LineCap = LineCap.QESUI_LC_FLAT;
                    }

                    // A missing pointer skips its locator instead of failing entry. A pointer that
                    // exists but whose locator cannot be added fails entry.
                    if (null != Class.m_pPointer)
                    {
                        SUILocator? pPointerLocator = AddLocator();
                        if (null == pPointerLocator)
                        {
                            QEDebug.Log.Error("Failed to create microphone state pointer locator.");
                            return false;
                        }
                        pPointerLocator.Resource = Class.m_pPointer.GetGraphResource();
                    }
                }
                else
                {
                    // When disabled, one arc replaces the pair: it starts at 2°, sweeps 180 − 4 =
                    // 176° to end at 178°, and uses a four-component color beginning 102.
                    float x = 18;
                    float y = 18;
                    float width = 324;
                    float height = 324;

                    SUIArc? pArc = AddArc();
                    if (null == pArc)
                    {
                        QEDebug.Log.Error("Failed to create disabled microphone state arc.");
                        return false;
                    }
                    pArc.X = x;
                    pArc.Y = y;
                    pArc.Width = width;
                    pArc.Height = height;
                    pArc.StartAngle = 2f;
                    pArc.SweepAngle = 180f - 2f * 2f;
                    pArc.BorderWidth = 12;
                    pArc.BorderColor = new SUICOLOR(102, 193, 56, 8);
                    pArc.LineCap = LineCap.QESUI_LC_FLAT;
                }

                return true;
            }
        }
    }
}
