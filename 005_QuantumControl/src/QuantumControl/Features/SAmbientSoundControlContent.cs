/*
 * Builds a round ambient sound control view from two child objects, a background and a content
 * object, and shows them through one of two states. OnCreate makes both children and OnDestroy
 * releases them. Opacity and SetAmbientSoundControl forward to those children.
 * SetAssociationNotified stores a flag and picks the state. When true, STransition plays an
 * animated side-tone image and its 1000 timer then enters SIdle. SIdle reads the flag again and
 * either draws that image still at opacity 60 or leaves it out. The nested SContent draws the
 * label and icon for the current AmbientSoundControlState.
 */
#define QE_DEBUG_L1

using System.Collections.Generic;
using System.IO;
using QESUI;
using QuantumControl.Controls;

namespace QuantumControl.Features
{
    public class SAmbientSoundControlContent
        : SUIClass<SAmbientSoundControlContent>
    {
        /// <summary>
        /// Owned by this view: created in OnCreate and destroyed in OnDestroy, while the states
        /// only place their graph resources in locators.
        /// </summary>
        private SInnerCircleBackGround m_pBackGround;
        private SContent m_pContent;

        /// <summary>
        /// Read by SIdle each time it is entered, so it has to hold the new value before the state
        /// switch, as SetAssociationNotified arranges.
        /// </summary>
        private bool m_bAssociationNotified;

        /// <summary>
        /// Fails if either child cannot be created; if only the content fails, the background
        /// already made stays in m_pBackGround and is released only if OnDestroy later runs.
        /// </summary>
        protected override bool OnCreate()
        {
            m_pBackGround = Window.CreateObject<SInnerCircleBackGround>(SInnerCircleBackGround.ID);

            if (m_pBackGround == null)
            {
                QEDebug.Log.Error("Failed to create ambient sound control background.");
                return false;
            }

            m_pContent = Window.CreateObject<SContent>(SContent.ID);

            if (m_pContent == null)
            {
                QEDebug.Log.Error("Failed to create ambient sound control content.");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Releases the content before the background, the reverse of creation, and nulls each
        /// field so the null checks in Opacity, SetAmbientSoundControl and the states skip released
        /// objects.
        /// </summary>
        protected override void OnDestroy()
        {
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
        /// Only the background takes this opacity; the content and the side-tone image keep their
        /// own.
        /// </summary>
        public void Opacity(byte opacity)
        {
            if (m_pBackGround == null)
            {
                return;
            }

            m_pBackGround.Opacity(opacity);
        }

        /// <summary>
        /// Does nothing when the content was never created or has been destroyed.
        /// </summary>
        public void SetAmbientSoundControl(AmbientSoundControlState value)
        {
            if (m_pContent == null)
            {
                return;
            }

            m_pContent.SetAmbientSoundControl(value);
        }

        /// <summary>
        /// The flag is stored before Enter so that the entered state, and a later SIdle entered
        /// from the transition timer, see the new value.
        /// </summary>
        public void SetAssociationNotified(bool notified)
        {
            m_bAssociationNotified = notified;

            if (m_bAssociationNotified)
            {
                Enter(STransition.ID);
                return;
            }

            Enter(SIdle.ID);
        }

        private class SIdle
            : SUIConstructState<SIdle, EmptyParam>
        {
            /// <summary>
            /// Adds the background locator first and the content locator second, the same order
            /// STransition uses; either one missing fails the entry.
            /// </summary>
            protected override bool OnEnter(in EmptyParam? pParam)
            {
                SUILocator pLocator = base.AddLocator(0);

                if (pLocator == null || Class.m_pBackGround == null)
                {
                    QEDebug.Log.Error("Failed to create ambient sound control background locator or background is unavailable.");
                    return false;
                }

                pLocator.Resource = Class.m_pBackGround.GetGraphResource();

                SUILocator pContentLocator = base.AddLocator(0);

                if (pContentLocator == null || Class.m_pContent == null)
                {
                    QEDebug.Log.Error("Failed to create ambient sound control content locator or content is unavailable.");
                    return false;
                }

                pContentLocator.Resource = Class.m_pContent.GetGraphResource();

                // The same side-tone image as in STransition, drawn without animation at opacity
                // 60 and at the same point (180, 89), so when the transition ends the image stays
                // where the animation left it.
                if (Class.m_bAssociationNotified)
                {
                    SImage.ImageValueParam pAssociationImageParam =
                        new SImage.ImageValueParam
                        {
                            Image = Path.Combine("res", "sidetone_off.png"),
                            Opacity = 60
                        };

                    SImage pAssociationImage =
                        AddObject<SImage, SImage.ImageValueParam>(SImage.ID, in pAssociationImageParam);

                    if (pAssociationImage == null)
                    {
                        QEDebug.Log.Error("Failed to create ambient sound control association image.");
                        return false;
                    }

                    SUILocator pAssociationLocator = base.AddLocator(0);

                    if (pAssociationLocator == null)
                    {
                        QEDebug.Log.Error("Failed to create ambient sound control association locator.");
                        return false;
                    }

                    // The x of 180 matches the column used for the content's centred text and its
                    // icon.
                    pAssociationLocator.X = 180;
                    pAssociationLocator.Y = 89;
                    pAssociationLocator.Resource = pAssociationImage.GetGraphResource();
                }

                return true;
            }
        }

        private class STransition
            : SUIState<STransition, EmptyParam>
        {
            protected override bool OnEnter(in EmptyParam? pParam)
            {
                // Each state adds its own locators, so the background and content are placed here
                // again just as in SIdle.
                SUILocator pLocator = base.AddLocator(0);

                if (pLocator == null || Class.m_pBackGround == null)
                {
                    QEDebug.Log.Error("Failed to create ambient sound control transition background locator or background is unavailable.");
                    return false;
                }

                pLocator.Resource = Class.m_pBackGround.GetGraphResource();

                SUILocator pContentLocator = base.AddLocator(0);

                if (pContentLocator == null || Class.m_pContent == null)
                {
                    QEDebug.Log.Error("Failed to create ambient sound control transition content locator or content is unavailable.");
                    return false;
                }

                pContentLocator.Resource = Class.m_pContent.GetGraphResource();

                // No Opacity is set here, unlike SIdle; the transparency animation below drives
                // how the image shows.
                SImage.ImageValueParam pAssociationImageParam =
                    new SImage.ImageValueParam
                    {
                        Image = Path.Combine("res", "sidetone_off.png")
                    };

                SImage pAssociationImage =
                    AddObject<SImage, SImage.ImageValueParam>(SImage.ID, in pAssociationImageParam);

                if (pAssociationImage == null)
                {
                    QEDebug.Log.Error("Failed to create ambient sound control transition association image.");
                    return false;
                }

                SUILocator pAssociationLocator = base.AddLocator(0);

                if (pAssociationLocator == null)
                {
                    QEDebug.Log.Error("Failed to create ambient sound control transition association locator.");
                    return false;
                }

                // The first value of each item steps between 0.6 and 1 and ends on 0.6, the same
                // ratio as the opacity 60 that SIdle gives the still image afterwards.
                MULTI_ANIMATION_FLOAT pTransparencyAnimation =
                    new MULTI_ANIMATION_FLOAT(0, 0, new List<ANIMATION_ITEM_FLOAT> {
                        new ANIMATION_ITEM_FLOAT(0.6f, 0.1f),
                        new ANIMATION_ITEM_FLOAT(0.6f, 0.2f),
                        new ANIMATION_ITEM_FLOAT(1, 0.4f),
                        new ANIMATION_ITEM_FLOAT(0.6f, 0.6f),
                        new ANIMATION_ITEM_FLOAT(1, 0.8f),
                        new ANIMATION_ITEM_FLOAT(0.6f, 1) }
                );

                // The last argument, 1000, equals the timer period below, so the switch to SIdle
                // comes when the animation's run is over.
                pAssociationImage.TriggerTransparencyAnimation(pTransparencyAnimation, 60, 1000);

                pAssociationLocator.X = 180;
                pAssociationLocator.Y = 89;
                pAssociationLocator.Resource = pAssociationImage.GetGraphResource();

                // On firing, SIdle is entered, which keeps the side-tone image, now still, only if
                // m_bAssociationNotified is still true.
                BindTimer(1000, () =>
                {
                    Enter(SIdle.ID);
                }, false);

                return true;
            }
        }

        /// <summary>
        /// Carries the state into SContent.SIdle; the nullable parameter there lets that state tell
        /// a real value from an entry made with none.
        /// </summary>
        private struct ValueParam
        {
            public AmbientSoundControlState Value;
        }

        public class SContent
            : SUIClass<SContent>
        {
            private class SIdle
                : SUIConstructState<SIdle, ValueParam>
            {
                protected override bool OnEnter(in ValueParam? pParam)
                {
                    // Entered without a value: succeed with nothing drawn.
                    if (!pParam.HasValue)
                    {
                        return true;
                    }

                    SUITextBox pDynamicTextBox = AddTextBox(0, null);

                    if (pDynamicTextBox == null)
                    {
                        QEDebug.Log.Error("Failed to create ambient sound control title text.");
                        return false;
                    }

                    string Image = string.Empty;
                    string Text = string.Empty;

                    // Each accepted state picks an icon file under res and an upper-case label;
                    // any other value logs the state and fails the entry.
                    switch (pParam.Value.Value)
                    {
                        case AmbientSoundControlState.OFF:
                            Image = "ambient_off.png";
                            Text = "AMBIENT SOUND CONTROL";
                            break;
                        case AmbientSoundControlState.ANC_ON:
                            Image = "ambient_anc.png";
                            Text = "NOISE CANCELLING";
                            break;
                        case AmbientSoundControlState.AA_ON:
                            Image = "ambient_aa.png";
                            Text = "AMBIENT AWARE";
                            break;
                        default:
                            QEDebug.Log.Error($"The non-acceptance status value, state:{pParam.Value.Value} ");
                            return false;
                    }

                    // The box spans x 60 to 300 and y 98 to 178, so centred text sits on x 180,
                    // the column shared with the icon and the side-tone image.
                    pDynamicTextBox.DynamicText = Text;
                    pDynamicTextBox.X = 60;
                    pDynamicTextBox.Y = 98;
                    pDynamicTextBox.Height = 80;
                    pDynamicTextBox.Width = 240;
                    pDynamicTextBox.VerticalTextAlignment = Layout.QESUI_L_CENTER;
                    pDynamicTextBox.HorizontalTextAlignment = Layout.QESUI_L_CENTER;
                    pDynamicTextBox.LineBreakMode = LineBreakMode.QESUI_LBM_WORD_WRAP;
                    pDynamicTextBox.TextColor = new SUICOLOR(255, 255, 255);
                    pDynamicTextBox.DynamicFont = new FONT("Bai Jamjuree", 24, true, false, false, false);

                    // The file name chosen above is joined to the res folder here.
                    SUIImage pImage = this.LoadImage(Path.Combine("res", Image), 0.5f, 0.5f);

                    if (pImage == null)
                    {
                        QEDebug.Log.Error("Failed to load ambient sound control image: " + Image);
                        return false;
                    }

                    SUILocator pImageLocator = base.AddLocator(0);

                    if (pImageLocator == null)
                    {
                        QEDebug.Log.Error("Failed to create ambient sound control image locator.");
                        return false;
                    }

                    pImageLocator.X = 180;
                    pImageLocator.Y = 206;
                    // One third of the loaded image size, below the text box at y 206.
                    pImageLocator.Scale = 1 / (float)3;
                    pImageLocator.Resource = pImage;

                    return true;
                }
            }

            /// <summary>
            /// Each call re-enters SIdle with the new value, so the label and icon are rebuilt from
            /// the state passed in.
            /// </summary>
            public void SetAmbientSoundControl(AmbientSoundControlState value)
            {
                ValueParam Param =
                    new ValueParam
                    {
                        Value = value
                    };

                this.Enter(SIdle.ID, in Param);
            }
        }
    }
}
