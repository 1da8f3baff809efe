/*
 * Builds the microphone press-mode screen from two child objects, an inner circle background and
 * an SContent panel, which OnCreate creates and whichever outer state is active places through
 * locators. SetEnable and Muted push flags into SContent, which rebuilds its own idle layout:
 * either a MICROPHONE title with a muted or unmuted icon and an ON or OFF value, or UNAVAILABLE.
 * SetAssociationNotified switches the outer object between SIdle and STransition. STransition
 * animates a sidetone icon and, when its 1000 timer fires, enters SIdle, which keeps the icon at
 * reduced opacity for as long as the flag stays set. Unmuting clears that flag.
 */
namespace QuantumControl.Features
{
    using System.IO;

    using QESUI;
    using static QESUI.Layout;
    using global::QuantumControl.Controls;

    /// <summary>
    /// Main content used by microphone state press mode.
    /// </summary>
    public class SMicrophoneStatePressModeContent
        : SUIClass<SMicrophoneStatePressModeContent>
    {
        /// <summary>
        /// Creates both children that SIdle and STransition need, because both states fail if
        /// either field is still null. If the background fails, the content is never attempted. If
        /// the content fails, the background already created stays in m_pBackGround.
        /// </summary>
        protected override bool OnCreate()
        {
            m_pBackGround = Window.CreateObject<SInnerCircleBackGround>(SInnerCircleBackGround.ID);
            if (m_pBackGround == null)
            {
                QEDebug.Log.Error("Failed to create microphone state press mode background.");
                return false;
            }

            m_pContent = Window.CreateObject<SContent>(SContent.ID);
            if (m_pContent == null)
            {
                QEDebug.Log.Error("Failed to create microphone state press mode content.");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Destroys the children in reverse creation order and nulls each field. Later Opacity,
        /// SetEnable or Muted calls then hit their null checks and do nothing.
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
        /// Set whether microphone state press mode is controllable.
        /// </summary>
        public void SetEnable(bool bEnable)
        {
            // Without a background nothing is updated, not even the content's ready flag, so
            // enable changes are dropped while m_pBackGround is null.
            if (m_pBackGround == null)
                return;

            m_pBackGround.SetEnable(bEnable);

            // Only disabling triggers the background transition; enabling just passes the flag to
            // the background.
            if (bEnable == false)
                m_pBackGround.TriggerTransition();

            // Ready re-enters SContent's SIdle, so the panel switches between the icon with ON/OFF
            // and the UNAVAILABLE text.
            if (m_pContent != null)
                m_pContent.Ready(bEnable);
        }


        /// <summary>
        /// Set the background opacity.
        /// </summary>
        public void Opacity(byte opacity)
        {
            if (m_pBackGround == null)
                return;

            // Only the background receives the opacity; the content panel and the sidetone icon
            // are not changed here.
            m_pBackGround.Opacity(opacity);
        }


        /// <summary>
        /// Update the mute visual state.
        /// </summary>
        public void Muted(bool bMuted)
        {
            if (m_pContent != null)
                m_pContent.Muted(bMuted);

            // Unmuting while the sidetone notice is set clears it and enters SIdle without the
            // icon. Muting, or unmuting with no notice set, leaves the outer state as it is.
            if (bMuted == false && m_bAssociationNotified)
                SetAssociationNotified(false);
        }


        /// <summary>
        /// Update the sidetone association notification visual state.
        /// </summary>
        public void SetAssociationNotified(bool notified)
        {
            // Stored before Enter so that the entered state's OnEnter reads the new value. SIdle
            // draws the dim sidetone icon only while this is true.
            m_bAssociationNotified = notified;

            if (m_bAssociationNotified)
            {
                // true plays the animated icon through STransition, whose timer later enters SIdle
                // with the flag still set.
                Enter(STransition.ID);
            }
            else
            {
                // false goes straight to SIdle, which then leaves the sidetone icon out.
                Enter(SIdle.ID);
            }
        }



        /// <summary>
        /// Inner content state.
        /// </summary>
        public class SContent
            : SUIClass<SContent>
        {
            /// <summary>
            /// Set ready state.
            /// </summary>
            public void Ready(bool bReady)
            {
                // Each change to either flag re-enters SIdle, which rebuilds the whole panel
                // layout from the current pair of flags.
                m_bReady = bReady;
                Enter(SIdle.ID);
            }

            /// <summary>
            /// Set mute state.
            /// </summary>
            public void Muted(bool bMuted)
            {
                m_bMuted = bMuted;
                Enter(SIdle.ID);
            }


            /// <summary>
            /// Idle state.
            /// </summary>
            private class SIdle : SUIConstructState<SIdle>
            {
                /// <summary>
                /// Rebuilds the panel on each entry. The MICROPHONE title is always added first,
                /// then one of two layouts chosen by m_bReady. Any element that fails to load or
                /// create is logged and makes the entry return false.
                /// </summary>
                protected override bool OnEnter(in EmptyParam? pParam)
                {
                    var pMuteTextBox = AddTextBox();
                    if (pMuteTextBox == null)
                    {
                        QEDebug.Log.Error("Failed to create microphone state press mode title text.");
                        return false;
                    }

                    pMuteTextBox.DynamicText = "MICROPHONE";
                    // The title box spans x 60 to 300, so it is centered on x 180. The UNAVAILABLE
                    // box below uses the same width.
                    pMuteTextBox.X = 60.0f;
                    pMuteTextBox.Y = 110.0f;
                    pMuteTextBox.Height = 48.0f;
                    pMuteTextBox.Width = 240.0f;
                    pMuteTextBox.VerticalTextAlignment = QESUI_L_CENTER;
                    pMuteTextBox.HorizontalTextAlignment = QESUI_L_CENTER;
                    pMuteTextBox.LineBreakMode = LineBreakMode.QESUI_LBM_WORD_WRAP;
                    pMuteTextBox.TextColor = new SUICOLOR((byte)255, (byte)255, (byte)255);
                    pMuteTextBox.DynamicFont = new FONT("Bai Jamjuree", 24, true, false);


                    // When ready, the muted.png or unmuted.png icon is shown with an ON/OFF value.
                    // When not ready, only UNAVAILABLE is shown, whatever m_bMuted holds.
                    if (Class.m_bReady)
                    {
                        var pImage = LoadImage(
                            Path.Combine("res", Class.m_bMuted ? "muted.png" : "unmuted.png"),
                            0.5f,
                            0.5f);
                        if (pImage == null)
                        {
                            QEDebug.Log.Error("Failed to load microphone state press mode image.");
                            return false;
                        }

                        var pImageLoc = AddLocator();
                        if (pImageLoc == null)
                        {
                            QEDebug.Log.Error("Failed to create microphone state press mode image locator.");
                            return false;
                        }

                        pImageLoc.X = 138.0f;
                        pImageLoc.Y = 206.0f;
                        // 400 / 1200 draws the icon at one third of its size, about 0.333.
                        pImageLoc.Scale = 400.0f / 1200.0f;
                        pImageLoc.Resource = pImage;

                        var pStateTextBox = AddTextBox();
                        if (pStateTextBox == null)
                        {
                            QEDebug.Log.Error("Failed to create microphone state press mode value text.");
                            return false;
                        }

                        // Starts with the unmuted color and ON and switches to the muted color and
                        // OFF only when m_bMuted is set. These two RGB values are the same ones
                        // SMicrophoneStatePressModeValue uses for its arc.
                        var stateColor = new SUICOLOR(0x6A, 0xFF, 0xA6);
                        var stateText = "ON";
                        if (Class.m_bMuted)
                        {
                            stateColor = new SUICOLOR(0xC1, 0x38, 0x08);
                            stateText = "OFF";
                        }

                        pStateTextBox.DynamicText = stateText;
                        // x 161 with a width of 100 centers this box on x 211, to the right of the
                        // title's center at 180.
                        pStateTextBox.X = 161.0f;
                        pStateTextBox.Y = 165.0f;
                        pStateTextBox.Height = 84.0f;
                        pStateTextBox.Width = 100.0f;
                        pStateTextBox.VerticalTextAlignment = QESUI_L_CENTER;
                        pStateTextBox.HorizontalTextAlignment = QESUI_L_CENTER;
                        pStateTextBox.LineBreakMode = LineBreakMode.QESUI_LBM_WORD_WRAP;
                        pStateTextBox.TextColor = stateColor;
                        pStateTextBox.DynamicFont = new FONT("Bai Jamjuree", 40, true, false);
                    }
                    else
                    {
                        var pTextBox = AddTextBox();
                        if (pTextBox == null)
                        {
                            QEDebug.Log.Error("Failed to create microphone state press mode unavailable text.");
                            return false;
                        }

                        // Same x and width as the title, but placed on the value row at y 165 with
                        // a height of 84.
                        pTextBox.DynamicText = "UNAVAILABLE";
                        pTextBox.X = 60.0f;
                        pTextBox.Y = 165.0f;
                        pTextBox.Height = 84.0f;
                        pTextBox.Width = 240.0f;
                        pTextBox.VerticalTextAlignment = QESUI_L_CENTER;
                        pTextBox.HorizontalTextAlignment = QESUI_L_CENTER;
                        pTextBox.LineBreakMode = LineBreakMode.QESUI_LBM_WORD_WRAP;
                        pTextBox.TextColor = new SUICOLOR(0xFF, 0, 0x5C);
                        pTextBox.DynamicFont = new FONT("Bai Jamjuree", 24, true, false);
                    }

                    return true;
                }
            }

            /// <summary>
            /// Starts ready and unmuted, so the first SIdle build shows the icon and ON until Ready
            /// or Muted says otherwise.
            /// </summary>
            private bool m_bReady = true;
            private bool m_bMuted = false;
        }


        /// <summary>
        /// Idle state.
        /// </summary>
        private class SIdle
            : SUIConstructState<SIdle>
        {
            /// <summary>
            /// Stacks the layers in order: the background, then the content panel, then the
            /// sidetone icon when m_bAssociationNotified is set. Each layer goes through its own
            /// locator.
            /// </summary>
            protected override bool OnEnter(in EmptyParam? pParam)
            {
                var pBackGroundLoc = AddLocator();
                // Fails the state if the background has been destroyed or never created, for
                // example after OnDestroy has nulled it.
                if (pBackGroundLoc == null || Class.m_pBackGround == null)
                {
                    QEDebug.Log.Error("Failed to create microphone state press mode background locator or background is unavailable.");
                    return false;
                }

                pBackGroundLoc.Resource = Class.m_pBackGround.GetGraphResource();


                var pContentLoc = AddLocator();
                if (pContentLoc == null || Class.m_pContent == null)
                {
                    QEDebug.Log.Error("Failed to create microphone state press mode content locator or content is unavailable.");
                    return false;
                }

                pContentLoc.Resource = Class.m_pContent.GetGraphResource();


                if (Class.m_bAssociationNotified)
                {
                    // Static form of the sidetone icon, drawn at Opacity 60 with no animation and
                    // at the same (180, 89) position STransition uses.
                    var pSideToneImage = AddObject<SImage, SImage.ImageValueParam>(SImage.ID, new()
                    {
                        Image = Path.Combine("res", "sidetone_off.png"),
                        Opacity = 60,
                    });
                    if (pSideToneImage == null)
                    {
                        QEDebug.Log.Error("Failed to create microphone state press mode association image.");
                        return false;
                    }

                    var pSideToneLoc = AddLocator();
                    if (pSideToneLoc == null)
                    {
                        QEDebug.Log.Error("Failed to create microphone state press mode association locator.");
                        return false;
                    }

                    pSideToneLoc.X = 180.0f;
                    pSideToneLoc.Y = 89.0f;
                    pSideToneLoc.Resource = pSideToneImage.GetGraphResource();
                }

                return true;
            }
        }


        /// <summary>
        /// Sidetone association notification state.
        /// </summary>
        private class STransition
            : SUIState<STransition>
        {
            /// <summary>
            /// Adds the same background and content layers as SIdle, plus the sidetone icon with a
            /// transparency animation. A 1000 timer then enters SIdle, which redraws the icon
            /// statically because m_bAssociationNotified is still true.
            /// </summary>
            protected override bool OnEnter(in EmptyParam? pParam)
            {
                var pBackGroundLoc = AddLocator();
                if (pBackGroundLoc == null || Class.m_pBackGround == null)
                {
                    QEDebug.Log.Error("Failed to create microphone state press mode transition background locator or background is unavailable.");
                    return false;
                }

                pBackGroundLoc.Resource = Class.m_pBackGround.GetGraphResource();


                var pContentLoc = AddLocator();
                if (pContentLoc == null || Class.m_pContent == null)
                {
                    QEDebug.Log.Error("Failed to create microphone state press mode transition content locator or content is unavailable.");
                    return false;
                }

                pContentLoc.Resource = Class.m_pContent.GetGraphResource();


                var pSideToneImage = AddObject<SImage, SImage.ImageValueParam>(SImage.ID, new()
                {
                    Image = Path.Combine("res", "sidetone_off.png"),
                });
                if (pSideToneImage == null)
                {
                    QEDebug.Log.Error("Failed to create microphone state press mode transition association image.");
                    return false;
                }

                var pSideToneLoc = AddLocator();
                if (pSideToneLoc == null)
                {
                    QEDebug.Log.Error("Failed to create microphone state press mode transition association locator.");
                    return false;
                }

                // In each keyframe the second value rises from 0.1 to 1.0, while the first
                // alternates between 0.6 and 1.0 and ends on 0.6.
                var animation = new MULTI_ANIMATION_FLOAT(0.0f, 0.0f,
                [
                    new(0.6f, 0.1f),
                    new(0.6f, 0.2f),
                    new(1.0f, 0.4f),
                    new(0.6f, 0.6f),
                    new(1.0f, 0.8f),
                    new(0.6f, 1.0f),
                ]);

                // The 1000 passed here matches the BindTimer period below. The 60 matches the
                // Opacity SIdle later gives the same icon.
                pSideToneImage.TriggerTransparencyAnimation(animation, 60, 1000);
                pSideToneLoc.X = 180.0f;
                pSideToneLoc.Y = 89.0f;
                pSideToneLoc.Resource = pSideToneImage.GetGraphResource();

                // Timer callback that enters the outer SIdle, not SContent's. It leaves
                // m_bAssociationNotified unchanged, so the icon stays in its dim static form.
                void Notify()
                {
                    Enter(SIdle.ID);
                }

                BindTimer(1000, Notify);

                return true;
            }
        }



        /// <summary>
        /// Owned child objects, created in OnCreate and destroyed and nulled in OnDestroy. Both
        /// states read them through Class.
        /// </summary>
        private SInnerCircleBackGround? m_pBackGround;
        private SContent? m_pContent;
        /// <summary>
        /// SIdle reads this flag to decide whether to keep the dim sidetone icon. It is cleared by
        /// SetAssociationNotified(false) or by unmuting.
        /// </summary>
        private bool m_bAssociationNotified = false;
    }
}
