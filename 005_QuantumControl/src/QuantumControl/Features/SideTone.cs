/*
 * Builds the sidetone screens. SSidetoneContent stacks an inner-circle background and a nested
 * SContent, which shows the level text or a microphone-unavailable notice, and adds association
 * icons for ANC and the mute state above them. SetAssociationNotified and SwitchSidetone update
 * the association flags and pick a state: STransition blinks the icons, then after 1000 a timer
 * enters SIdle, which shows them fixed at opacity 60. SSidetoneValue draws four arc segments lit
 * up to the current level, plus a pointer. Every class stores its data in fields first and then
 * enters a state, because the states read those fields while they build.
 */
using static QuantumControl.Controls.SInnerCircleBackGround;
using static QuantumControl.Features.SSidetoneContent;
using QuantumControl.Controls;
using QECommon;
using QESUI;
using System.Text.Json;
using System.Collections.Generic;
using static QuantumControl.Controls.SImage;

namespace QuantumControl.Features
{
    /// <summary>
    /// Class demonstrating the feature specific UI.
    /// </summary>
    public class SSidetoneContent : SUIClass<SSidetoneContent>
    {
        /// <summary>
        /// Both objects are owned here: created in OnCreate, destroyed in OnDestroy, and drawn by
        /// SIdle and STransition through their graph resources.
        /// </summary>
        private SInnerCircleBackGround m_pBackGround = null;
        private SContent m_pContent = null;

        /// <summary>
        /// A set of association bits. While notification goes on, the MUTE_STATE bit is carried
        /// over between calls (see SetAssociationNotified), and SwitchSidetone can clear the ANC
        /// bit.
        /// </summary>
        private AssociationFlag m_AssociationFlag = AssociationFlag.NONE;
        /// <summary>
        /// The icons are drawn only while this is true and the flag is not NONE.
        /// </summary>
        private bool m_bAssociationNotified = false;

        protected override bool OnCreate()
        {
            m_pBackGround = Window.CreateObject<SInnerCircleBackGround>(SInnerCircleBackGround.ID);
            if (m_pBackGround == null)
            {
                QEDebug.Log.Error("Failed to create sidetone background.");
                return false;
            }

            m_pContent = Window.CreateObject<SContent>(SContent.ID);
            if (m_pContent == null)
            {
                QEDebug.Log.Error("Failed to create sidetone content.");
                return false;
            }
            return true;
        }

        protected override void OnDestroy()
        {
            // Destroys the two objects in the reverse order of their creation in OnCreate.
            if (m_pContent != null)
            {
                Window.DestroyObject(m_pContent);
                m_pContent = null;
            }
            if (m_pBackGround != null)
            {
                Window.DestroyObject(m_pBackGround);
                m_pBackGround = null;
            }
        }

        /// <summary>
        /// Returns before touching the content when the background is missing, so in that case the
        /// content's ready state stays as it was. On disable, the background also runs its
        /// transition, and the content switches to the microphone-unavailable text.
        /// </summary>
        public void SetEnable(bool bEnable)
        {
            if (m_pBackGround == null)
            {
                return;
            }
            m_pBackGround.SetEnable(bEnable);
            if (!bEnable)
            {
                m_pBackGround.TriggerTransition();
            }

            if (m_pContent != null)
            {
                m_pContent.Ready(bEnable);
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

        /// <summary>
        /// A value of 0 removes the ANC association, but only while notification is active and the
        /// ANC bit is set. For example, with ANC|MUTE_STATE and value 0 the flag becomes MUTE_STATE
        /// and STransition blinks the single mic_on icon at x 180. With ANC alone the flag becomes
        /// NONE and SIdle shows no icons.
        /// </summary>
        public void SwitchSidetone(byte value)
        {
            if (m_pContent == null)
            {
                return;
            }
            m_pContent.SwitchSidetone(value);

            if ((value == 0) && (m_bAssociationNotified))
            {
                if (m_AssociationFlag.HasFlag(AssociationFlag.ANC))
                {
                    m_AssociationFlag &= ~AssociationFlag.ANC;
                    if (m_AssociationFlag != AssociationFlag.NONE)
                    {
                        Enter(STransition.ID);
                    }
                    else
                    {
                        Enter(SIdle.ID);
                    }
                }
            }
        }

        public void SetAssociationNotified(AssociationFlag flag, bool notified)
        {
            // A repeat notification with the same flag is ignored, so the blinking is not
            // restarted.
            if ((flag == m_AssociationFlag) && (m_bAssociationNotified) && (notified))
            {
                return;
            }
            // A MUTE_STATE bit that is already set is kept while notification continues. For
            // example, a stored MUTE_STATE followed by a notified ANC gives ANC|MUTE_STATE and
            // both icons. When notified is false the flag is simply replaced, but SIdle then draws
            // no icons, because m_bAssociationNotified is false.
            if (m_AssociationFlag.HasFlag(AssociationFlag.MUTE_STATE) & notified)
            {
                m_AssociationFlag = flag | AssociationFlag.MUTE_STATE;
            }
            else
            {
                m_AssociationFlag = flag;
            }
            m_bAssociationNotified = notified;
            // A new or changed association first blinks in STransition. Ending notification, or a
            // NONE flag, goes straight to the static SIdle.
            if ((m_bAssociationNotified) && (m_AssociationFlag != AssociationFlag.NONE))
            {
                Enter(STransition.ID);
            }
            else
            {
                Enter(SIdle.ID);
            }
        }

        /// <summary>
        /// The text part of the sidetone panel. Each setter stores its field and enters SIdle
        /// again, so the title and the value or notice text are rebuilt from the latest m_bReady
        /// and m_Value.
        /// </summary>
        public class SContent : SUIClass<SContent> 
        {
            /// <summary>
            /// True by default, so the level text shows until Ready(false) is called.
            /// </summary>
            private bool m_bReady = true;
            /// <summary>
            /// Must be 0 to 3, because SIdle uses it directly as an index into SIDETONE_TEXTS.
            /// </summary>
            private byte m_Value = 0;

            /// <summary>
            /// Sets the sidetone as enable or disable.
            /// </summary>
            public void Ready(bool bReady)
            {
                m_bReady = bReady;
                Enter(SIdle.ID);
            }

            /// <summary>
            /// Switches to the given sidetone.
            /// </summary>
            public void SwitchSidetone(byte value)
            {
                m_Value = value;
                Enter(SIdle.ID);
            }

            /// <summary>
            /// Indexed by the sidetone value: 0 is OFF, 1 LOW, 2 MID, 3 HIGH. Its four entries
            /// match SIDETONE_RANGE_LENGTH in SSidetoneValue.
            /// </summary>
            private static string[] SIDETONE_TEXTS = new string[]
            {
                "OFF",
                "LOW",
                "MID",
                "HIGH",
            };

            private class SIdle : SUIConstructState<SIdle,EmptyParam>
            {
                protected override bool OnEnter(in EmptyParam? pParam)
                {
                    // The title is always drawn. It covers y 110 to 158, where the value box below
                    // begins.
                    SUITextBox pTitleText = AddTextBox();
                    if (pTitleText == null)
                    {
                        QEDebug.Log.Error("Failed to create sidetone title text.");
                        return false;
                    }
                    pTitleText.DynamicText = "SIDETONE";
                    pTitleText.X = 60f;
                    pTitleText.Y = 110f;
                    pTitleText.Height = 48f;
                    pTitleText.Width = 240f;
                    pTitleText.VerticalTextAlignment = Layout.QESUI_L_CENTER;
                    pTitleText.HorizontalTextAlignment = Layout.QESUI_L_CENTER;
                    pTitleText.LineBreakMode = LineBreakMode.QESUI_LBM_WORD_WRAP;
                    pTitleText.TextColor = new SUICOLOR(255, 255, 255);
                    pTitleText.DynamicFont = new FONT("Bai Jamjuree", 24, true);

                    // When ready, the level is shown in larger yellow text, the same colour as the
                    // lit arcs in SSidetoneValue. Otherwise a taller red box, y 141 to 273, holds
                    // the notice so that its wrapped lines fit.
                    if (Class.m_bReady)
                    {
                        SUITextBox pValueText = AddTextBox();
                        if (pValueText == null)
                        {
                            QEDebug.Log.Error("Failed to create sidetone value text.");
                            return false;
                        }
                        pValueText.X = 60f;
                        pValueText.Y = 158f;
                        pValueText.Height = 84f;
                        pValueText.Width = 240f;
                        pValueText.DynamicText = SIDETONE_TEXTS[Class.m_Value];
                        pValueText.VerticalTextAlignment = Layout.QESUI_L_CENTER;
                        pValueText.HorizontalTextAlignment = Layout.QESUI_L_CENTER;
                        pValueText.LineBreakMode = LineBreakMode.QESUI_LBM_WORD_WRAP;
                        pValueText.TextColor = new SUICOLOR(255, 252, 87);
                        pValueText.DynamicFont = new FONT("Bai Jamjuree", 40, true);
                    }
                    else
                    {
                        SUITextBox pDescText = AddTextBox();
                        if (pDescText == null)
                        {
                            QEDebug.Log.Error("Failed to create sidetone unavailable text.");
                            return false;
                        }
                        pDescText.X = 60f;
                        pDescText.Y = 141f;
                        pDescText.Height = 132f;
                        pDescText.Width = 240f;
                        pDescText.DynamicText = "MICROPHONE UNAVAILABLE";
                        pDescText.VerticalTextAlignment = Layout.QESUI_L_CENTER;
                        pDescText.HorizontalTextAlignment = Layout.QESUI_L_CENTER;
                        pDescText.LineBreakMode = LineBreakMode.QESUI_LBM_WORD_WRAP;
                        pDescText.TextColor = new SUICOLOR(255, 0, 92);
                        pDescText.DynamicFont = new FONT("Bai Jamjuree", 24, true);
                    }

                    return true;
                }
            }
        }

        /// <summary>
        /// The resting layout. It draws the background and then the content, and adds association
        /// icons at a fixed opacity while notification is active and the flag is not NONE.
        /// </summary>
        private class SIdle : SUIConstructState<SIdle, EmptyParam>
        {
            protected override bool OnEnter(in EmptyParam? pParam)
            {
                SUILocator pLocator = AddLocator();
                if ((pLocator == null) || (Class.m_pBackGround == null))
                {
                    QEDebug.Log.Error("Failed to create sidetone background locator or background is unavailable.");
                    return false;
                }
                pLocator.Resource = Class.m_pBackGround.GetGraphResource();

                SUILocator pContentLocator = AddLocator();
                if ((pContentLocator == null) || (Class.m_pContent == null))
                {
                    QEDebug.Log.Error("Failed to create sidetone content locator or content is unavailable.");
                    return false;
                }
                pContentLocator.Resource = Class.m_pContent.GetGraphResource();

                if ((Class.m_bAssociationNotified) && (Class.m_AssociationFlag != AssociationFlag.NONE))
                {
                    // When ANC and MUTE_STATE are both set, two icons sit at x 160 and x 200, on
                    // either side of the panel centre at 180. Otherwise a single icon sits at x
                    // 180: the ambient-off icon if ANC is set, and mic_on in every other case,
                    // such as MUTE_STATE alone.
                    if (Class.m_AssociationFlag.HasFlag(AssociationFlag.ANC) && Class.m_AssociationFlag.HasFlag(AssociationFlag.MUTE_STATE))
                    {
                        // (byte)(0.60f * 100.0f) evaluates to 60, the same fixed opacity for every
                        // icon in this state.
                        SImage pImg0 = AddObject<SImage, ImageValueParam>(SImage.ID, new ImageValueParam()
                        {
                            Image = Path.Combine("res", "sound_ambient_off.png"),
                            Opacity = (byte)(0.60f * 100.0f),
                        });
                        if (pImg0 == null)
                        {
                            QEDebug.Log.Error("Failed to create sidetone ANC association image.");
                            return false;
                        }
                        SUILocator pAncLocator = AddLocator();
                        if (pAncLocator == null)
                        {
                            QEDebug.Log.Error("Failed to create sidetone ANC association locator.");
                            return false;
                        }
                        pAncLocator.X = 160.0f;
                        pAncLocator.Y = 89.0f;
                        pAncLocator.Resource = pImg0.GetGraphResource();

                        SImage pImg1 = AddObject<SImage, ImageValueParam>(SImage.ID, new ImageValueParam()
                        {
                            Image = Path.Combine("res", "mic_on.png"),
                            Opacity = (byte)(0.60f * 100.0f),
                        });
                        if (pImg1 == null)
                        {
                            QEDebug.Log.Error("Failed to create sidetone microphone association image.");
                            return false;
                        }
                        SUILocator pLocator2 = AddLocator();
                        if (pLocator2 == null)
                        {
                            QEDebug.Log.Error("Failed to create sidetone microphone association locator.");
                            return false;
                        }
                        pLocator2.X = 200f;
                        pLocator2.Y = 89f;
                        pLocator2.Resource = pImg1.GetGraphResource();
                    }
                    else
                    {
                        SImage pImg2 = AddObject<SImage, ImageValueParam>(SImage.ID, new ImageValueParam() 
                        {
                            Image = Path.Combine("res", Class.m_AssociationFlag.HasFlag(AssociationFlag.ANC) ? "sound_ambient_off.png" : "mic_on.png"),
                            Opacity = (byte)(0.60f * 100.0f),
                        });
                        if (pImg2 == null)
                        {
                            QEDebug.Log.Error("Failed to create sidetone association image.");
                            return false;
                        }
                        SUILocator pLocator3 = AddLocator();
                        if (pLocator3 == null)
                        {
                            QEDebug.Log.Error("Failed to create sidetone association locator.");
                            return false;
                        }
                        pLocator3.X = 180f;
                        pLocator3.Y = 89f;
                        pLocator3.Resource = pImg2.GetGraphResource();
                    }
                }
                return true;
            }
        }

        /// <summary>
        /// Uses the same layout and icon positions as SIdle, but the icons get no fixed opacity.
        /// Each one runs the transparency animation instead, and after 1000 the timer enters SIdle,
        /// where the icons are redrawn at opacity 60.
        /// </summary>
        private class STransition : SUIState<STransition, EmptyParam>
        {
            protected override bool OnEnter(in EmptyParam? pParam)
            {
                SUILocator pLocator = AddLocator();
                if ((pLocator == null) || (Class.m_pBackGround == null))
                {
                    QEDebug.Log.Error("Failed to create sidetone transition background locator or background is unavailable.");
                    return false;
                }
                pLocator.Resource = Class.m_pBackGround.GetGraphResource();

                SUILocator pContentLocator = AddLocator();
                if ((pContentLocator == null) || (Class.m_pContent == null))
                {
                    QEDebug.Log.Error("Failed to create sidetone transition content locator or content is unavailable.");
                    return false;
                }
                pContentLocator.Resource = Class.m_pContent.GetGraphResource();

                // One keyframe list is shared by every icon started in this state, so two icons
                // pulse in step. The 1000 passed with it below equals the timer's 1000.
                MULTI_ANIMATION_FLOAT transitions = new MULTI_ANIMATION_FLOAT(0.0f, 0.0f, new List<ANIMATION_ITEM_FLOAT>()
                {
                    new ANIMATION_ITEM_FLOAT(0.6f, 0.1f),
                    new ANIMATION_ITEM_FLOAT(0.6f, 0.2f),
                    new ANIMATION_ITEM_FLOAT(1.0f, 0.4f),
                    new ANIMATION_ITEM_FLOAT(0.6f, 0.6f),
                    new ANIMATION_ITEM_FLOAT(1.0f, 0.8f),
                    new ANIMATION_ITEM_FLOAT(0.6f, 1f),
                });

                if ((Class.m_bAssociationNotified) && (Class.m_AssociationFlag != AssociationFlag.NONE))
                {
                    if (Class.m_AssociationFlag.HasFlag(AssociationFlag.ANC) && Class.m_AssociationFlag.HasFlag(AssociationFlag.MUTE_STATE))
                    {
                        SImage pImg0 = AddObject<SImage, ImageValueParam>(SImage.ID, new ImageValueParam() 
                        { 
                            Image = Path.Combine("res", "sound_ambient_off.png"),
                        });
                        if (pImg0 == null)
                        {
                            QEDebug.Log.Error("Failed to create sidetone transition ANC association image.");
                            return false;
                        }
                        SUILocator pAncLocator = AddLocator();
                        if (pAncLocator == null)
                        {
                            QEDebug.Log.Error("Failed to create sidetone transition ANC association locator.");
                            return false;
                        }
                        pImg0.TriggerTransparencyAnimation(transitions, 60, 1000);
                        pAncLocator.X = 160.0f;
                        pAncLocator.Y = 89.0f;
                        pAncLocator.Resource = pImg0.GetGraphResource();

                        SImage pImg1 = AddObject<SImage, ImageValueParam>(SImage.ID, new ImageValueParam() 
                        { 
                            Image = Path.Combine("res", "mic_on.png"),
                        });
                        if (pImg1 == null)
                        {
                            QEDebug.Log.Error("Failed to create sidetone transition microphone association image.");
                            return false;
                        }
                        SUILocator pLocator2 = AddLocator();
                        if (pLocator2 == null)
                        {
                            QEDebug.Log.Error("Failed to create sidetone transition microphone association locator.");
                            return false;
                        }
                        pImg1.TriggerTransparencyAnimation(transitions, 60, 1000);
                        pLocator2.X = 200.0f;
                        pLocator2.Y = 89.0f;
                        pLocator2.Resource = pImg1.GetGraphResource();
                    }
                    else
                    {
                        SImage pImg2 = AddObject<SImage, ImageValueParam>(SImage.ID, new ImageValueParam() 
                        { 
                            Image = Path.Combine("res", Class.m_AssociationFlag.HasFlag(AssociationFlag.ANC) ? "sound_ambient_off.png" : "mic_on.png"),
                        });
                        if (pImg2 == null)
                        {
                            QEDebug.Log.Error("Failed to create sidetone transition association image.");
                            return false;
                        }
                        SUILocator pLocator3 = AddLocator();
                        if (pLocator3 == null)
                        {
                            QEDebug.Log.Error("Failed to create sidetone transition association locator.");
                            return false;
                        }
                        pImg2.TriggerTransparencyAnimation(transitions, 60, 1000);
                        pLocator3.X = 180.0f;
                        pLocator3.Y = 89.0f;
                        pLocator3.Resource = pImg2.GetGraphResource();
                    }
                }

                // Leaving for SIdle ends the blinking; the association icons then stay static
                // until the next notification change.
                BindTimer(1000, () => 
                {
                    Enter(SIdle.ID);
                });
                return true;
            }
        }
    }

    /// <summary>
    /// Draws the sidetone level as a row of arc segments, one per level, lit up to the current
    /// value, with a pointer above them while ready. SwitchSidetone and SetEnable store their
    /// values and enter SIdle to redraw.
    /// </summary>
    public class SSidetoneValue : SUIClass<SSidetoneValue>
    {
        /// <summary>
        /// The number of sidetone levels. It sets both the number of arc segments and the range
        /// passed to the pointer, and it matches the four texts in SContent.
        /// </summary>
        private const int SIDETONE_RANGE_LENGTH = 4;

        /// <summary>
        /// Must stay within 0 to SIDETONE_RANGE_LENGTH - 1; SIdle lights every segment whose index
        /// is no greater than it.
        /// </summary>
        private byte m_CurrentValue = 0;
        private bool m_bReady = true;
        private SPointer m_pPointer = null;

        protected override bool OnCreate()
        {
            m_pPointer = Window.CreateObject<SPointer>(SPointer.ID);
            if (m_pPointer == null)
            {
                QEDebug.Log.Error("Failed to create sidetone pointer.");
                return false;
            }
            return true;
        }

        protected override void OnDestroy()
        {
            if (m_pPointer != null)
            {
                Window.DestroyObject(m_pPointer);
                m_pPointer = null;
            }
        }

        /// <summary>
        /// When disabled, every segment is drawn unlit, the pointer locator is left out, and
        /// FeaturePointer ignores selections.
        /// </summary>
        public void SetEnable(bool bEnable)
        {
            m_bReady = bEnable;
            Enter(SIdle.ID);
        }

        public void SwitchSidetone(byte value)
        {
            if (m_pPointer != null)
            {
                // The pointer gets the range and the value before the arcs are rebuilt.
                m_pPointer.SwitchValue(SIDETONE_RANGE_LENGTH, value);
            }
            m_CurrentValue = value;
            Enter(SIdle.ID);
        }

        /// <summary>
        /// Selections are forwarded only while the pointer exists and the panel is enabled.
        /// </summary>
        public void FeaturePointer(in FEATURE_SELECTION value)
        {
            if ((m_pPointer != null) && (m_bReady))
            {
                m_pPointer.OnPointerSelectionChanged(value);
            }
        }

        private class SIdle : SUIConstructState<SIdle,EmptyParam>
        {
            protected override bool OnEnter(in EmptyParam? pParam)
            {
                // The gap between segments, in degrees: 2 * asin(1/81) is about 0.02469 rad, or
                // about 1.41°.
                float threeDegree = 2.0f * (float)Math.Asin(1.0f / 81.0f) * 180.0f / (float)Math.PI;

                // With four segments the gaps total about 5.66°, well below 177.6°, so this check
                // passes for the current constants. It stops a negative sweep if the count grows.
                if (SIDETONE_RANGE_LENGTH * threeDegree >= 177.6f)
                {
                    QEDebug.Log.Error("Sidetone arc layout is invalid.");
                    return false;
                }
                // About (177.6 - 5.66) / 4 = 42.99° for each segment.
                var sectorSweepAngle = ((177.6f - (SIDETONE_RANGE_LENGTH * threeDegree)) / SIDETONE_RANGE_LENGTH);
                var endX = 18.0f;
                var endY = 18.0f;

                for (int i = 0; i < SIDETONE_RANGE_LENGTH; i++)
                {
                    // The start angles come out near 2°, 46.4°, 90.8° and 135.2°, so the last
                    // segment ends near 178.2°.
                    float rightStartAngle = 2.0f + i * (sectorSweepAngle + threeDegree);
                    float rightSweepAngle = sectorSweepAngle;
                    // Unlit segments use the four-argument colour with 0x33 as its first value;
                    // lit ones use the plain (255, 252, 87) yellow.
                    SUICOLOR color = new SUICOLOR(0x33, 255, 252, 87);

                    // Segment 0 is lit even at value 0 (OFF), and value 3 lights all four
                    // segments.
                    if ((i <= Class.m_CurrentValue) && (Class.m_bReady))
                    {
                        color = new SUICOLOR(255, 252, 87);
                    }

                    SUIArc pArc = AddArc();
                    if (pArc == null)
                    {
                        QEDebug.Log.Error("Failed to create sidetone outer arc.");
                        return false;
                    }
                    // The 324 by 324 bounds start at 18, so the arc circle spans 18 to 342 and is
                    // centred at 180, like the text and icons in the other panels.
                    pArc.X = endX;
                    pArc.Y = endY;
                    pArc.Width = 324.0f;
                    pArc.Height = 324.0f;
                    pArc.StartAngle = rightStartAngle;
                    pArc.SweepAngle = rightSweepAngle;
                    pArc.BorderWidth = 12;
                    pArc.BorderColor = color;
                    pArc.LineCap = LineCap.QESUI_LC_FLAT;
                }

                // The pointer is added after the arcs and only while ready, matching the check in
                // FeaturePointer.
                if ((Class.m_pPointer != null) && (Class.m_bReady))
                {
                    SUILocator pPointerLocator = AddLocator();
                    if (pPointerLocator == null)
                    {
                        QEDebug.Log.Error("Failed to create sidetone pointer locator.");
                        return false;
                    }
                    pPointerLocator.Resource = Class.m_pPointer.GetGraphResource();
                }
                return true;
            }
        }
    }
}
