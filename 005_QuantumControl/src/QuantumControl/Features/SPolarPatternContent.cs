/*
 * Shows the current polar pattern on an inner circle background. OnCreate makes the background,
 * SetPolarPattern stores the pattern and re-enters SIdle, and SIdle rebuilds the layers:
 * background, title text and a pattern icon. Only four patterns have a title and icon; any other
 * value makes SIdle log the value and fail.
 */
namespace QuantumControl.Features
{
    using System.IO;

    using QECommon;
    using QESUI;
    using static QESUI.Layout;
    using global::QuantumControl.Controls;

    /// <summary>
    /// Polar pattern main content.
    /// </summary>
    public class SPolarPatternContent
        : SUIClass<SPolarPatternContent>
    {
        /// <summary>
        /// Only the background is created here. The title and icon are rebuilt on every SIdle
        /// entry.
        /// </summary>
        protected override bool OnCreate()
        {
            m_pBackGround = Window.CreateObject<SInnerCircleBackGround>(SInnerCircleBackGround.ID);
            if (m_pBackGround == null)
            {
                QEDebug.Log.Error("Failed to create polar pattern background.");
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

        /// <summary>
        /// Set the background opacity.
        /// </summary>
        public void Opacity(byte opacity)
        {
            // Calls made while the background is null, before OnCreate succeeds or after
            // OnDestroy, are ignored.
            if (m_pBackGround == null)
                return;

            m_pBackGround.Opacity(opacity);
        }


        /// <summary>
        /// Only value.eValue is kept. Within this class this is the only call that enters SIdle, so
        /// nothing is laid out until a pattern is set.
        /// </summary>
        public void SetPolarPattern(POLAR_PATTERN value)
        {
            m_Mode = value.eValue;
            Enter(SIdle.ID);
        }

        /// <summary>
        /// Idle state.
        /// </summary>
        private class SIdle : SUIConstructState<SIdle>
        {
            /// <summary>
            /// Adds the layers in order: background locator, title text box, then the icon locator.
            /// </summary>
            protected override bool OnEnter(in EmptyParam? pParam)
            {
                var pBackGroundLoc = AddLocator();
                if (pBackGroundLoc == null || Class.m_pBackGround == null)
                {
                    QEDebug.Log.Error("Failed to create polar pattern background locator or background is unavailable.");
                    return false;
                }

                pBackGroundLoc.Resource = Class.m_pBackGround.GetGraphResource();

                var pModeTextBox = AddTextBox();
                if (pModeTextBox == null)
                {
                    QEDebug.Log.Error("Failed to create polar pattern title text.");
                    return false;
                }

                var resourceName = string.Empty;
                var text = string.Empty;
                // Each accepted pattern maps to one image under res and one title. For example,
                // CARDIOID gives cardioid.png with the title CARDIOID.
                switch (Class.m_Mode)
                {
                    case PolarPattern.OMNIDIRECTIONAL:
                        resourceName = "omni_directional.png";
                        text = "OMNI-DIRECTIONAL";
                        break;
                    case PolarPattern.STEREO:
                        resourceName = "stereo.png";
                        text = "STEREO";
                        break;
                    case PolarPattern.CARDIOID:
                        resourceName = "cardioid.png";
                        text = "CARDIOID";
                        break;
                    case PolarPattern.BIDIRECTIONAL:
                        resourceName = "bi_directioanl.png";
                        text = "BI-DIRECTIONAL";
                        break;
                    // An unlisted value fails the entry after the background locator and the title
                    // box have already been added. The log message includes the value.
                    default:
                        QEDebug.Log.Error($"The non-acceptance status value, state:{Class.m_Mode} ");
                        return false;
                }

                pModeTextBox.DynamicText = text;
                // The title box spans x 60 to 300 and y 98 to 178, so it is centered on x 180, the
                // same x the icon locator uses below.
                pModeTextBox.X = 60.0f;
                pModeTextBox.Y = 98.0f;
                pModeTextBox.Height = 80.0f;
                pModeTextBox.Width = 240.0f;
                pModeTextBox.VerticalTextAlignment = QESUI_L_CENTER;
                pModeTextBox.HorizontalTextAlignment = QESUI_L_CENTER;
                pModeTextBox.LineBreakMode = LineBreakMode.QESUI_LBM_WORD_WRAP;
                pModeTextBox.TextColor = new SUICOLOR(0xFF, 0xFF, 0xFF);
                pModeTextBox.DynamicFont = new FONT("Bai Jamjuree", 24, true, false);

                var pTextLoc = LoadImage(Path.Combine("res", resourceName), 0.5f, 0.5f);
                if (pTextLoc == null)
                {
                    QEDebug.Log.Error("Failed to load polar pattern image: " + resourceName);
                    return false;
                }

                var pImageLoc = AddLocator();
                if (pImageLoc == null)
                {
                    QEDebug.Log.Error("Failed to create polar pattern image locator.");
                    return false;
                }

                pImageLoc.X = 180.0f;
                pImageLoc.Y = 206.0f;
                // 400 / 1200 shows the icon at one third of its size, the same scale as the
                // microphone icon.
                pImageLoc.Scale = 400.0f / 1200.0f;
                pImageLoc.Resource = pTextLoc;

                return true;
            }
        }

        private SInnerCircleBackGround? m_pBackGround;
        private PolarPattern m_Mode;
    }
}
