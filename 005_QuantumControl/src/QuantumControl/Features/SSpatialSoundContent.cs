/*
 * Shows the current spatial sound mode as a round panel: an inner-circle background, a label and
 * an icon for the mode. OnCreate creates the background and OnDestroy destroys it.
 * SetSpatialSoundMode stores the mode and enters SIdle, which builds the whole layout from that
 * stored mode and the background. The background must exist before a mode is set, because SIdle
 * fails without it.
 */
using static QuantumControl.Controls.SInnerCircleBackGround;
using static QuantumControl.Features.SSpatialSoundContent;
using QuantumControl.Controls;
using QECommon;
using QESUI;

namespace QuantumControl.Features
{
    public class SSpatialSoundContent : SUIClass<SSpatialSoundContent>
    {
        /// <summary>
        /// Owned by this class: created in OnCreate, destroyed in OnDestroy, and drawn by SIdle
        /// through its graph resource.
        /// </summary>
        private SInnerCircleBackGround m_pBackGround = null;
        /// <summary>
        /// Starts at OFF, so entering SIdle before any SetSpatialSoundMode call shows the OFF label
        /// and icon.
        /// </summary>
        private HIDV3SpatialSoundMode m_Mode = HIDV3SpatialSoundMode.OFF;

        protected override bool OnCreate()
        {
            m_pBackGround = Window.CreateObject<SInnerCircleBackGround>(SInnerCircleBackGround.ID);
            if (m_pBackGround == null)
            {
                QEDebug.Log.Error("Failed to create spatial sound background.");
                return false;
            }

            return true;
        }

        protected override void OnDestroy()
        {
            if (m_pBackGround != null)
            {
                // Set to null after destruction so that later Opacity calls and SIdle see no
                // background instead of using a destroyed one.
                Window.DestroyObject(m_pBackGround);
                m_pBackGround = null;
            }
        }

        /// <summary>
        /// Does nothing until OnCreate has produced the background.
        /// </summary>
        public void Opacity(byte opacity)
        {
            if (m_pBackGround == null)
            {
                return;
            }
            m_pBackGround.Opacity(opacity);
        }

        public void SetSpatialSoundMode(HIDV3SpatialSoundMode mode)
        {
            // Stored before Enter because SIdle reads m_Mode while it builds the layout.
            m_Mode = mode;
            Enter(SIdle.ID);
        }

        private class SIdle : SUIConstructState<SIdle, EmptyParam>
        {
            protected override bool OnEnter(in EmptyParam? pParam)
            {
                SUILocator pLocator = AddLocator();
                if((pLocator == null) || (Class.m_pBackGround == null))
                {
                    QEDebug.Log.Error("Failed to create spatial sound background locator or background is unavailable.");
                    return false;
                }
                pLocator.Resource = Class.m_pBackGround.GetGraphResource();

                SUITextBox pTextBox = AddTextBox();
                if (pTextBox == null)
                {
                    QEDebug.Log.Error("Failed to create spatial sound title text.");
                    return false;
                }
                string imageName = string.Empty;
                string desc = string.Empty;

                // Picks both the icon file and the label from the mode. Any mode outside the three
                // cases logs an error and fails the state after the background locator and an
                // empty text box are already added.
                switch (Class.m_Mode)
                {
                    case HIDV3SpatialSoundMode.OFF :
                        imageName = "spatial_sound_off.png";
                        desc = "SPATIAL SOUND";
                        break;
                    case HIDV3SpatialSoundMode.HEAD_TRACKING :
                        imageName = "head_tracking.png";
                        desc = "HEAD TRACKING";
                        break;
                    case HIDV3SpatialSoundMode.FIXED:
                        imageName = "spatial_sound.png";
                        desc = "FIXED";
                        break;

                    default :
                        {
                            QEDebug.Log.Error($"The non-acceptance status value, state:{Class.m_Mode} ");
                            return false;
                        }
                }
                pTextBox.DynamicText = desc;
                // The box spans x 60 to 300, so its centre is at x 180, the same x as the icon
                // locator below.
                pTextBox.X = 60.0f;
                pTextBox.Y = 98.0f;
                pTextBox.Height = 80.0f;
                pTextBox.Width = 240.0f;
                pTextBox.VerticalTextAlignment  = Layout.QESUI_L_CENTER;
                pTextBox.HorizontalTextAlignment = Layout.QESUI_L_CENTER;
                pTextBox.LineBreakMode = LineBreakMode.QESUI_LBM_WORD_WRAP;
                pTextBox.TextColor = new SUICOLOR(255, 255, 255);
                pTextBox.DynamicFont = new FONT("Bai Jamjuree", 24, true);

                // The file is looked up under "res", for example res/head_tracking.png for
                // HEAD_TRACKING.
                SUIImage pImage = LoadImage(Path.Combine("res",imageName), 0.5f, 0.5f);
                if (pImage == null)
                {
                    QEDebug.Log.Error($"Failed to load spatial sound image: {imageName}");
                    return false;
                }
                SUILocator pLocator2 = AddLocator();
                if (pLocator2 == null)
                {
                    QEDebug.Log.Error($"Failed to create spatial sound image locator.");
                    return false;
                }
                pLocator2.X = 180.0f;
                pLocator2.Y = 206.0f;
                // The icon is drawn at one third of its loaded size.
                pLocator2.Scale = 1.0f/3.0f;
                pLocator2.Resource = pImage;
                return true;
            }
        }
    }
}
