/*
 * Drives an animated overlay that shows which profile the app is switching to for a detected game,
 * built as nested state machines. ZoomIn fades the background in, waits, swaps the profile icon
 * through a GIF-to-image crossfade, stretches the strip from an 80-wide badge to a 320-wide bar,
 * and then fades in two lines of text. ZoomOut runs the reverse chain down to an invisible idle
 * state. The outer class creates the background, which creates the icon and label objects. Each
 * level keeps a flag (m_bShown, m_bStretch, m_bLoaded, m_bGif) that its idle state reads to redraw
 * the settled layout once an animation ends. Profile and game data come from the last Update call
 * and are read only when the timers fire, so Update has to come before those steps.
 */
#define QE_DEBUG_L1

using System.IO;
using QESUI;
using QuantumControl;
using QECommon;

namespace QuantumControl.Views
{
    /// <summary>
    /// Top-level overlay state machine. The public methods pick the entry state, and each state's
    /// timer or animation callback picks the next one, so a full ZoomIn runs SFadeIn, SWaitSwitch,
    /// SStretch and SLoadText and ends in SIdle without any further calls.
    /// </summary>
    public class SGameDetectionOverlay : SUIClass<SGameDetectionOverlay>
    {
        /// <summary>
        /// Fallback icon file used when a profile id has no entry in the image list. SProfileIcon's
        /// idle state also compares against it to decide whether to draw a colour-filled circle
        /// behind the icon.
        /// </summary>
        public const string DEFAULT_PROFILE_ICON = "profile_logo.png";

        /// <summary>
        /// Background object that holds the icon and label. Every state checks it for null and
        /// fails its OnEnter if it is missing.
        /// </summary>
        private SBackGround? m_pBackGround;
        /// <summary>
        /// Whether the overlay is meant to be visible; SIdle maps it to opacity 1 or 0. It is set
        /// true as the fade-in starts and false when the fade-out finishes or on Reset.
        /// </summary>
        private bool m_bShown;

        /// <summary>
        /// Latest data from Update. It is read only when the SWaitSwitch and SLoadText timers fire,
        /// not when ZoomIn is called, so an Update made during the wait still takes effect.
        /// </summary>
        private GAME_DETECTION_OVERLAY_INFO m_Info = new GAME_DETECTION_OVERLAY_INFO();

        /// <summary>
        /// Returns false, after logging, when the background child cannot be made; the background
        /// itself creates the icon and label.
        /// </summary>
        protected override bool OnCreate()
        {
            // The background's own OnCreate builds the icon and label, so a null here also covers
            // a failure of either of those.
            m_pBackGround = Window.CreateObject(SBackGround.ID);

            if (m_pBackGround == null)
            {
                QEDebug.Log.Error("Failed to create game detection overlay background.");
                return false;
            }

            return true;
        }

        protected override void OnDestroy()
        {
            // Destroys the background only if creation got that far.
            if (m_pBackGround != null)
                Window.DestroyObject(m_pBackGround);
        }

        /// <summary>
        /// Only stores the info; nothing is redrawn here, so new data shows up only at the next
        /// switch or text-load step of a ZoomIn sequence.
        /// </summary>
        public void Update(in GAME_DETECTION_OVERLAY_INFO info)
        {
            m_Info = info;
        }

        /// <summary>
        /// Puts the whole tree back to its start: the background returns to the compact badge with
        /// the GIF showing and no text. SIdle then sets opacity 0, because m_bShown is cleared
        /// before the state is entered.
        /// </summary>
        public void Reset()
        {
            QEDebug.Log.Info("Reset!");
            m_pBackGround?.Reset();
            m_bShown = false;

            Enter<SGameDetectionOverlay.SIdle, EmptyParam>();
        }

        /// <summary>
        /// Starts the show sequence: SFadeIn (opacity 0 to 1 over 200), SWaitSwitch (timer 2700,
        /// then the icon switch), SStretch (timer 300, then the stretch), SLoadText (timer 210,
        /// then the text), and finally SIdle.
        /// </summary>
        public void ZoomIn()
        {
            QEDebug.Log.Info("ZoomIn Start");

            Enter<SFadeIn, EmptyParam>();
        }

        /// <summary>
        /// Starts the hide sequence. SUnloadText fades the text out; after 100, SCompress shrinks
        /// the bar; after another 100, SFadeOut fades the whole overlay to 0 and settles in SIdle
        /// with m_bShown false. Each fade or shrink is given 200, so the steps overlap.
        /// </summary>
        public void ZoomOut()
        {
            QEDebug.Log.Info("ZoomOut Start");

            Enter<SUnloadText, EmptyParam>();
        }

        /// <summary>
        /// Dark strip that carries the profile icon and, when stretched, the label. m_bStretch
        /// decides which of its two layouts SIdle draws.
        /// </summary>
        private class SBackGround : SUIClass<SBackGround>
        {
            /// <summary>
            /// True for the wide 320 bar and false for the 80 badge. It is set before entering
            /// SStretch or SCompress, so SIdle, which is entered when the animation finishes, draws
            /// the matching end layout.
            /// </summary>
            private bool m_bStretch;
            private SProfileIcon? m_pProfileIcon;
            private SProfileLabel? m_pProfileLabel;

            /// <summary>
            /// Creates the icon and then the label. If the label fails, the icon is destroyed again
            /// so that no half-built pair is left.
            /// </summary>
            protected override bool OnCreate()
            {
                m_pProfileIcon = Window.CreateObject(SProfileIcon.ID);
                if (m_pProfileIcon == null)
                {
                    QEDebug.Log.Error("Failed to create game detection profile icon.");
                    return false;
                }

                m_pProfileLabel = Window.CreateObject(SProfileLabel.ID);
                if (m_pProfileLabel == null)
                {
                    QEDebug.Log.Error("Failed to create game detection profile label.");
                    Window.DestroyObject(m_pProfileIcon);
                    return false;
                }

                return true;
            }

            protected override void OnDestroy()
            {
                // Destroys the label first and then the icon, the reverse of creation order.
                if (m_pProfileLabel != null)
                    Window.DestroyObject(m_pProfileLabel);

                if (m_pProfileIcon != null)
                    Window.DestroyObject(m_pProfileIcon);
            }

            /// <summary>
            /// Chooses the new icon first and then starts the crossfade, so SSwitch reads the
            /// updated icon name when it builds the image.
            /// </summary>
            public void Switch(string profileId, uint profileColor)
            {
                if (m_pProfileIcon == null)
                    return;

                m_pProfileIcon.UpdateIcon(profileId, profileColor);
                m_pProfileIcon.Switch();
            }

            /// <summary>
            /// Forwards to the label, which stores the names and fades in its two lines.
            /// </summary>
            public void LoadText(string profileName, string gameName)
            {
                if (m_pProfileLabel == null)
                    return;

                m_pProfileLabel.LoadText(profileName, gameName);
            }

            /// <summary>
            /// Forwards to the label, which fades its lines out and clears m_bLoaded only when that
            /// fade ends.
            /// </summary>
            public void UnloadText()
            {
                if (m_pProfileLabel == null)
                    return;

                m_pProfileLabel.UnloadText();
            }

            public void Stretch()
            {
                m_bStretch = true;
                // Enters the 200-long badge-to-bar animation; its end callback lands in SIdle with
                // the stretched layout.
                Enter<SStretch, EmptyParam>();
            }

            public void Compress()
            {
                m_bStretch = false;
                // Enters the reverse animation; its end callback lands in SIdle with the compact
                // layout.
                Enter<SCompress, EmptyParam>();
            }

            /// <summary>
            /// Clears the stretch flag, then resets the icon and the label and redraws the compact
            /// layout. If the icon is missing, it returns before touching the label. If the label
            /// is missing, it returns without entering SIdle.
            /// </summary>
            public void Reset()
            {
                m_bStretch = false;
                if (m_pProfileIcon == null)
                    return;

                // The icon's Reset rewinds the GIF and shows it again in place of the profile
                // image.
                m_pProfileIcon.Reset();

                if (m_pProfileLabel == null)
                    return;

                m_pProfileLabel.Reset();

                Enter<SIdle, EmptyParam>();
            }

            /// <summary>
            /// Two-line text block: "Switch to {0}" with the profile name, above "Detected {0}"
            /// with the game name. m_bLoaded tells SIdle whether to draw the lines at all.
            /// </summary>
            private class SProfileLabel : SUIClass<SProfileLabel>
            {
                private string m_ProfileName = string.Empty;
                private string m_GameName = string.Empty;
                /// <summary>
                /// Set as soon as the fade-in starts and cleared only when the fade-out ends. This
                /// way, SIdle entered after either animation draws the matching end result.
                /// </summary>
                private bool m_bLoaded;

                /// <summary>
                /// Stores the names before entering SLoad, because SLoad reads them while building
                /// the lines.
                /// </summary>
                public void LoadText(string profileName, string gameName)
                {
                    m_ProfileName = profileName;
                    m_GameName = gameName;
                    Enter<SLoad, EmptyParam>();
                }

                public void UnloadText()
                {
                    Enter<SUnload, EmptyParam>();
                }

                /// <summary>
                /// Clears the names and the flag, so the SIdle entered next draws nothing.
                /// </summary>
                public void Reset()
                {
                    m_ProfileName = string.Empty;
                    m_GameName = string.Empty;
                    m_bLoaded = false;

                    Enter<SIdle, EmptyParam>();
                }

                /// <summary>
                /// One line of text in a fixed 232 by 24 box. Its idle state builds the line from
                /// CONSTRUCT_PARAM, so the text is fixed for the life of each object; new text
                /// means a new object.
                /// </summary>
                private class SContent : SUIClass<SContent>
                {
                    /// <summary>
                    /// Colour, format string, value inserted at {0}, font size and top-left
                    /// position of one line.
                    /// </summary>
                    public struct CONSTRUCT_PARAM
                    {
                        public SUICOLOR Color;
                        public string Format;
                        public string Text;
                        public uint FontSize;
                        public float X;
                        public float Y;
                    }

                    private class SIdle : SUIConstructState<SIdle, CONSTRUCT_PARAM>
                    {
                        /// <summary>
                        /// Fails when no parameter is passed, since every property of the line
                        /// comes from it.
                        /// </summary>
                        protected override bool OnEnter(in CONSTRUCT_PARAM? pParam)
                        {
                            if (pParam == null)
                            {
                                QEDebug.Log.Error("Game detection profile label content parameter is missing.");
                                return false;
                            }

                            SUITextBox? pTextBox = AddTextBox();
                            if (pTextBox == null)
                            {
                                QEDebug.Log.Error("Failed to create game detection profile label text.");
                                return false;
                            }

                            // Copies the format and the value into locals, so the callback
                            // captures plain strings rather than the parameter.
                            string formatText = pParam.Value.Format;
                            string contentText = pParam.Value.Text;
                            // Builds the shown text on demand. The format is first looked up
                            // through the mapper, and the raw format is used when the lookup
                            // returns null. With Format "Switch to {0}", Text "Work" and no
                            // mapping, the box shows "Switch to Work". A mapped format whose
                            // placeholders go past {0} makes string.Format throw a
                            // FormatException.
                            pTextBox.TextCallback = (string textBoxText, TextBoxTextMapper textMapper) =>
                            {
                                string? localizedFormatText = textMapper.MapText(formatText);
                                return string.Format(localizedFormatText ?? formatText, contentText);
                            };
                            // X and Y come from the caller: 68 for both lines, with 13.5 and 32.5
                            // stacking them inside the 72-high strip.
                            pTextBox.X = pParam.Value.X;
                            pTextBox.Y = pParam.Value.Y;
                            pTextBox.Height = 24;
                            pTextBox.Width = 232;
                            pTextBox.VerticalTextAlignment = Layout.QESUI_L_CENTER;
                            pTextBox.HorizontalTextAlignment = Layout.QESUI_L_START;
                            // No wrapping, so a long name stays on a single line within the 232
                            // width.
                            pTextBox.LineBreakMode = QESUI.LineBreakMode.QESUI_LBM_NO_WRAP;
                            pTextBox.TextColor = pParam.Value.Color;
                            pTextBox.DynamicFont = new FONT("Bai Jamjuree", pParam.Value.FontSize, true);

                            return true;
                        }
                    }
                }

                /// <summary>
                /// Static end state of the label. When m_bLoaded is set, it rebuilds both lines at
                /// full opacity, each placed through a locator. When the flag is clear, it adds
                /// nothing, which leaves the label empty.
                /// </summary>
                private class SIdle : SUIConstructState<SIdle>
                {
                    protected override bool OnEnter(in EmptyParam? pParam)
                    {
                        if (Class.m_bLoaded)
                        {
                            // Profile line: light colour, size 16, top at 13.5. These values
                            // repeat in SLoad and SUnload, so a layout change has to be made in
                            // all three states.
                            SContent? pContent = AddObject(SContent.ID, new SContent.CONSTRUCT_PARAM
                            {
                                Color = new(234, 232, 252),
                                FontSize = 16,
                                Format = "Switch to {0}",
                                Text = Class.m_ProfileName,
                                X = 68f,
                                Y = 13.5f
                            });

                            if (pContent == null)
                            {
                                QEDebug.Log.Error("Failed to create game detection profile name content.");
                                return false;
                            }

                            SUILocator? pContentLocator = AddLocator();
                            if (pContentLocator == null)
                            {
                                QEDebug.Log.Error("Failed to create game detection profile name locator.");
                                return false;
                            }

                            // The locator carries the line's graph resource, the same way
                            // SBackGround places its icon and label.
                            pContentLocator.Resource = pContent.GetGraphResource();

                            // Game line below the profile line: dimmer colour, size 14, top at
                            // 32.5, and the same X of 68.
                            pContent = AddObject(SContent.ID, new SContent.CONSTRUCT_PARAM
                            {
                                Color = new(131, 128, 178),
                                FontSize = 14,
                                Format = "Detected {0}",
                                Text = Class.m_GameName,
                                X = 68f,
                                Y = 32.5f
                            });

                            if (pContent == null)
                            {
                                QEDebug.Log.Error("Failed to create game detection game name content.");
                                return false;
                            }

                            pContentLocator = AddLocator();
                            if (pContentLocator == null)
                            {
                                QEDebug.Log.Error("Failed to create game detection game name locator.");
                                return false;
                            }

                            pContentLocator.Resource = pContent.GetGraphResource();
                        }

                        return true;
                    }
                }

                /// <summary>
                /// Fades both lines in from opacity 0 to 1 over 200. The end callback of the second
                /// fade moves to SIdle, which redraws the lines statically.
                /// </summary>
                private class SLoad : SUIState<SLoad>
                {
                    protected override bool OnEnter(in EmptyParam? pParam)
                    {
                        SContent? pContent = AddObject(SContent.ID, new SContent.CONSTRUCT_PARAM
                        {
                            Color = new(234, 232, 252),
                            FontSize = 16,
                            Format = "Switch to {0}",
                            Text = Class.m_ProfileName,
                            X = 68f,
                            Y = 13.5f
                        });

                        if (pContent == null)
                        {
                            QEDebug.Log.Error("Failed to create game detection loading profile name content.");
                            return false;
                        }

                        SUIOpacityStylist? pContentOpacityStylist = AddOpacityStylist(200);
                        if (pContentOpacityStylist == null)
                        {
                            QEDebug.Log.Error("Failed to create game detection loading profile name opacity stylist.");
                            return false;
                        }

                        // The starting value matches the 0 start of the binding below.
                        pContentOpacityStylist.Opacity = 0f;
                        pContentOpacityStylist.Resource = pContent.GetGraphResource();
                        pContentOpacityStylist.BindOpacity(new(0f, 1f, SUIEasing.CubicInOut));

                        pContent = AddObject(SContent.ID, new SContent.CONSTRUCT_PARAM
                        {
                            Color = new(131, 128, 178),
                            FontSize = 14,
                            Format = "Detected {0}",
                            Text = Class.m_GameName,
                            X = 68f,
                            Y = 32.5f
                        });

                        if (pContent == null)
                        {
                            QEDebug.Log.Error("Failed to create game detection loading game name content.");
                            return false;
                        }

                        // Only this second stylist carries the end callback. Both fades have the
                        // same 200 length, so they finish together.
                        pContentOpacityStylist = AddOpacityStylist(200, OnLoadFinished);
                        if (pContentOpacityStylist == null)
                        {
                            QEDebug.Log.Error("Failed to create game detection loading game name opacity stylist.");
                            return false;
                        }

                        pContentOpacityStylist.Opacity = 0f;
                        pContentOpacityStylist.Resource = pContent.GetGraphResource();
                        pContentOpacityStylist.BindOpacity(new(0f, 1f, SUIEasing.CubicInOut));
                        // Set before the fade ends, so that the SIdle entered from OnLoadFinished
                        // draws the lines. A Reset during the fade clears it again.
                        Class.m_bLoaded = true;

                        return true;
                    }

                    private void OnLoadFinished()
                    {
                        Enter<SIdle, EmptyParam>();
                    }
                }

                /// <summary>
                /// Mirror of SLoad: fades both lines from opacity 1 to 0 over 200.
                /// </summary>
                private class SUnload : SUIState<SUnload>
                {
                    protected override bool OnEnter(in EmptyParam? pParam)
                    {
                        SContent? pContent = AddObject(SContent.ID, new SContent.CONSTRUCT_PARAM
                        {
                            Color = new(234, 232, 252),
                            FontSize = 16,
                            Format = "Switch to {0}",
                            Text = Class.m_ProfileName,
                            X = 68f,
                            Y = 13.5f
                        });

                        if (pContent == null)
                        {
                            QEDebug.Log.Error("Failed to create game detection unloading profile name content.");
                            return false;
                        }

                        SUIOpacityStylist? pContentOpacityStylist = AddOpacityStylist(200);
                        if (pContentOpacityStylist == null)
                        {
                            QEDebug.Log.Error("Failed to create game detection unloading profile name opacity stylist.");
                            return false;
                        }

                        pContentOpacityStylist.Opacity = 1f;
                        pContentOpacityStylist.Resource = pContent.GetGraphResource();
                        pContentOpacityStylist.BindOpacity(new(1f, 0f, SUIEasing.CubicInOut));

                        pContent = AddObject(SContent.ID, new SContent.CONSTRUCT_PARAM
                        {
                            Color = new(131, 128, 178),
                            FontSize = 14,
                            Format = "Detected {0}",
                            Text = Class.m_GameName,
                            X = 68f,
                            Y = 32.5f
                        });

                        if (pContent == null)
                        {
                            QEDebug.Log.Error("Failed to create game detection unloading game name content.");
                            return false;
                        }

                        // As in SLoad, the end callback rides on the second fade.
                        pContentOpacityStylist = AddOpacityStylist(200, OnUnloadFinished);
                        if (pContentOpacityStylist == null)
                        {
                            QEDebug.Log.Error("Failed to create game detection unloading game name opacity stylist.");
                            return false;
                        }

                        pContentOpacityStylist.Opacity = 1f;
                        pContentOpacityStylist.Resource = pContent.GetGraphResource();
                        pContentOpacityStylist.BindOpacity(new(1f, 0f, SUIEasing.CubicInOut));

                        return true;
                    }

                    /// <summary>
                    /// Clearing the flag only now keeps the lines drawn until the fade has run;
                    /// SIdle then draws nothing.
                    /// </summary>
                    private void OnUnloadFinished()
                    {
                        Class.m_bLoaded = false;
                        Enter<SIdle, EmptyParam>();
                    }
                }
            }

            /// <summary>
            /// Settled layout, chosen by m_bStretch. Compact: rect at X 240 with width 80 (spanning
            /// 240 to 320), left corners at 248, icon at 280, no label. Stretched: rect at X 0 with
            /// width 320, left corners at 8, icon at 40, label shown. Height is 72 in both.
            /// </summary>
            private class SIdle : SUIConstructState<SIdle>
            {
                protected override bool OnEnter(in EmptyParam? pParam)
                {
                    float backgroundX = Class.m_bStretch ? 0f : 240f;
                    float backgroundWidth = Class.m_bStretch ? 320f : 80f;
                    float cornerLeftX = Class.m_bStretch ? 8f : 248f;

                    SUIRect? pRect = AddRect();
                    if (pRect == null)
                    {
                        QEDebug.Log.Error("Failed to create game detection overlay background rect.");
                        return false;
                    }

                    pRect.X = backgroundX;
                    pRect.Y = 0f;
                    pRect.Width = backgroundWidth;
                    pRect.BorderWidth = 0;
                    pRect.Height = 72f;
                    pRect.FillColor = new(178, 0, 0, 0);

                    // Four corner marks, with indices 0 to 3 going top-left, top-right,
                    // bottom-right, bottom-left. Each one is the same image rotated by its index
                    // times 90. The right corners sit at 312, and the top and bottom ones at 7.26
                    // and 64.74, which are 8 and 7.26 in from the 320 and 72 edges.
                    for (int cornerIndex = 0; cornerIndex < 4; cornerIndex++)
                    {
                        // The image is loaded once per corner, so there are four loads on each
                        // entry.
                        SUIImage? pCornerImage = LoadImage(Path.Combine("res", "profile", "vector.png"));
                        if (pCornerImage == null)
                        {
                            QEDebug.Log.Error("Failed to load game detection overlay corner vector image.");
                            return false;
                        }

                        SUILocator? pCornerLocator = AddLocator();
                        if (pCornerLocator == null)
                        {
                            QEDebug.Log.Error("Failed to create game detection overlay corner vector locator.");
                            return false;
                        }

                        // Indices 1 and 2 are on the right; indices 2 and 3 are at the bottom.
                        bool useRightCornerX = cornerIndex == 1 || cornerIndex == 2;
                        bool useBottomCornerY = cornerIndex >= 2;
                        pCornerLocator.X = useRightCornerX ? 312f : cornerLeftX;
                        pCornerLocator.Y = useBottomCornerY ? 64.74f : 7.26f;
                        pCornerLocator.Angle = cornerIndex * 90;
                        pCornerLocator.Scale = 0.33333334f;
                        pCornerLocator.Resource = pCornerImage;
                    }

                    SUILocator? pIconLocator = AddLocator();
                    if (pIconLocator == null || Class.m_pProfileIcon == null)
                    {
                        QEDebug.Log.Error("Failed to create game detection overlay profile icon locator or icon is unavailable.");
                        return false;
                    }

                    // When compact, the icon sits at the centre of the 80-wide badge (240 + 40);
                    // when stretched, it sits 40 from the left edge. Y 36 is half the 72 height.
                    pIconLocator.X = Class.m_bStretch ? 40 : 280;
                    pIconLocator.Y = 36f;
                    pIconLocator.Resource = Class.m_pProfileIcon.GetGraphResource();

                    // The label is placed only in the stretched layout, so a compact idle shows no
                    // text even if the label holds loaded lines.
                    if (Class.m_bStretch)
                    {
                        SUILocator? pLabelLocator = AddLocator();
                        if (pLabelLocator == null || Class.m_pProfileLabel == null)
                        {
                            QEDebug.Log.Error("Failed to create game detection overlay profile label locator or label is unavailable.");
                            return false;
                        }

                        pLabelLocator.Resource = Class.m_pProfileLabel.GetGraphResource();
                    }

                    return true;
                }
            }

            /// <summary>
            /// Badge-to-bar animation over 200. The rect's left edge runs from 240 to 0 and its
            /// width from 80 to 320, so the right edge stays at 320. The left corners follow from
            /// 248 to 8, the icon from 280 to 40 and the label from 242 to 0; the right corners
            /// stay at 312. The rect's end callback enters SIdle, which draws the same end
            /// positions statically.
            /// </summary>
            private class SStretch : SUIState<SStretch>
            {
                protected override bool OnEnter(in EmptyParam? pParam)
                {
                    SUIRect? pRect = AddRect(200, OnStretchFinished);
                    if (pRect == null)
                    {
                        QEDebug.Log.Error("Failed to create game detection overlay stretch rect.");
                        return false;
                    }

                    pRect.X = 240f;
                    pRect.Y = 0f;
                    pRect.Width = 80f;
                    pRect.BorderWidth = 0;
                    pRect.Height = 72f;
                    pRect.FillColor = new(178, 0, 0, 0);
                    pRect.BindX(new(240f, 0f, SUIEasing.CubicInOut));
                    pRect.BindWidth(new(80f, 320f, SUIEasing.CubicInOut));

                    for (int cornerIndex = 0; cornerIndex < 4; cornerIndex++)
                    {
                        SUIImage? pCornerImage = LoadImage(Path.Combine("res", "profile", "vector.png"));
                        if (pCornerImage == null)
                        {
                            QEDebug.Log.Error("Failed to load game detection stretch corner vector image.");
                            return false;
                        }

                        SUILocator? pCornerLocator = AddLocator(200);
                        if (pCornerLocator == null)
                        {
                            QEDebug.Log.Error("Failed to create game detection stretch corner vector locator.");
                            return false;
                        }

                        pCornerLocator.X = (cornerIndex == 1 || cornerIndex == 2) ? 312f : 248f;
                        pCornerLocator.Y = (cornerIndex >= 2) ? 64.74f : 7.26f;
                        pCornerLocator.Angle = cornerIndex * 90;
                        pCornerLocator.Scale = 0.33333334f;
                        pCornerLocator.Resource = pCornerImage;

                        // Only the left pair (indices 0 and 3) moves, since the right pair already
                        // sits where the stretched layout puts it.
                        if (cornerIndex == 0 || cornerIndex == 3)
                            pCornerLocator.BindX(new(248f, 8f, SUIEasing.CubicInOut));
                    }

                    SUILocator? pIconLocator = AddLocator(200);
                    if (pIconLocator == null || Class.m_pProfileIcon == null)
                    {
                        QEDebug.Log.Error("Failed to create game detection stretch icon locator or icon is unavailable.");
                        return false;
                    }

                    pIconLocator.X = 280f;
                    pIconLocator.Y = 36f;
                    pIconLocator.BindX(new(280f, 40f, SUIEasing.CubicInOut));
                    pIconLocator.Resource = Class.m_pProfileIcon.GetGraphResource();

                    SUILocator? pLabelLocator = AddLocator(200);
                    if (pLabelLocator == null || Class.m_pProfileLabel == null)
                    {
                        QEDebug.Log.Error("Failed to create game detection stretch label locator or label is unavailable.");
                        return false;
                    }

                    pLabelLocator.Resource = Class.m_pProfileLabel.GetGraphResource();
                    // The label slides in from 242, near the badge, as the bar opens.
                    pLabelLocator.BindX(new(242f, 0f, SUIEasing.CubicInOut));

                    return true;
                }

                private void OnStretchFinished()
                {
                    Enter<SIdle, EmptyParam>();
                }
            }

            /// <summary>
            /// Reverse of SStretch over 200. The rect goes from X 0 and width 320 back to X 240 and
            /// width 80, the left corners from 8 to 248, the icon from 40 to 280 and the label from
            /// 0 to 242. Here the end callback is on the icon locator rather than the rect; all the
            /// moves share the 200 length.
            /// </summary>
            private class SCompress : SUIState<SCompress>
            {
                protected override bool OnEnter(in EmptyParam? pParam)
                {
                    SUIRect? pRect = AddRect(200);
                    if (pRect == null)
                    {
                        QEDebug.Log.Error("Failed to create game detection overlay compress rect.");
                        return false;
                    }

                    pRect.X = 0f;
                    pRect.Y = 0f;
                    pRect.Width = 320f;
                    pRect.BorderWidth = 0;
                    pRect.Height = 72f;
                    pRect.FillColor = new(178, 0, 0, 0);
                    pRect.BindX(new(0f, 240f, SUIEasing.CubicInOut));
                    pRect.BindWidth(new(320f, 80f, SUIEasing.CubicInOut));

                    for (int cornerIndex = 0; cornerIndex < 4; cornerIndex++)
                    {
                        SUIImage? pCornerImage = LoadImage(Path.Combine("res", "profile", "vector.png"));
                        if (pCornerImage == null)
                        {
                            QEDebug.Log.Error("Failed to load game detection compress corner vector image.");
                            return false;
                        }

                        SUILocator? pCornerLocator = AddLocator(200);
                        if (pCornerLocator == null)
                        {
                            QEDebug.Log.Error("Failed to create game detection compress corner vector locator.");
                            return false;
                        }

                        bool useRightCornerX = cornerIndex == 1 || cornerIndex == 2;
                        bool useBottomCornerY = cornerIndex >= 2;
                        pCornerLocator.X = useRightCornerX ? 312f : 8f;
                        pCornerLocator.Y = useBottomCornerY ? 64.74f : 7.26f;
                        pCornerLocator.Angle = cornerIndex * 90;
                        pCornerLocator.Scale = 0.33333334f;
                        pCornerLocator.Resource = pCornerImage;

                        // Same left pair as in SStretch, indices 0 and 3.
                        if (!useRightCornerX)
                            pCornerLocator.BindX(new(8f, 248f, SUIEasing.CubicInOut));
                    }

                    // This locator's end callback is what returns the background to SIdle, where
                    // m_bStretch, already false, selects the compact layout.
                    SUILocator? pIconLocator = AddLocator(200, OnCompressFinished);
                    if (pIconLocator == null || Class.m_pProfileIcon == null)
                    {
                        QEDebug.Log.Error("Failed to create game detection compress icon locator or icon is unavailable.");
                        return false;
                    }

                    pIconLocator.X = 40f;
                    pIconLocator.Y = 36f;
                    pIconLocator.Resource = Class.m_pProfileIcon.GetGraphResource();
                    pIconLocator.BindX(new(40f, 280f, SUIEasing.CubicInOut));

                    SUILocator? pLabelLocator = AddLocator(200);
                    if (pLabelLocator == null || Class.m_pProfileLabel == null)
                    {
                        QEDebug.Log.Error("Failed to create game detection compress label locator or label is unavailable.");
                        return false;
                    }

                    pLabelLocator.Resource = Class.m_pProfileLabel.GetGraphResource();
                    pLabelLocator.BindX(new(0f, 242f, SUIEasing.CubicInOut));

                    return true;
                }

                private void OnCompressFinished()
                {
                    Enter<SIdle, EmptyParam>();
                }
            }
        }

        /// <summary>
        /// Profile badge image. m_bGif picks what its idle state shows: the switch GIF, playing,
        /// after Reset, or the chosen profile image after Switch.
        /// </summary>
        private class SProfileIcon : SUIClass<SProfileIcon>
        {
            /// <summary>
            /// File name under res/profile. It stays empty until UpdateIcon runs, and while it is
            /// empty the image branch of SIdle draws nothing.
            /// </summary>
            private string m_Icon = string.Empty;
            /// <summary>
            /// Fill colour for the circle behind the default icon. It is written only when the
            /// profile id is not in the image list.
            /// </summary>
            private uint m_Color;
            /// <summary>
            /// One GIF, loaded at create and shared by SIdle, SSwitch and SGifContent; both states
            /// pause it when they are left.
            /// </summary>
            private SUIGIF? m_pGif;
            private bool m_bGif;

            protected override bool OnCreate()
            {
                // The GIF is loaded once for the life of the object and unloaded in OnDestroy.
                m_pGif = Window.LoadGIF(Path.Combine(Path.Combine("res", "profile"), "switch.gif"), 0.5f, 0.5f);
                if (m_pGif == null)
                {
                    QEDebug.Log.Error("Failed to load game detection switch GIF.");
                    return false;
                }

                return true;
            }

            protected override void OnDestroy()
            {
                if (m_pGif != null)
                    Window.UnloadGIF(m_pGif);
            }

            public void Switch()
            {
                // Clears m_bGif before SSwitch, so the idle state reached after the crossfade
                // shows the image rather than the GIF.
                m_bGif = false;
                Enter<SSwitch, EmptyParam>();
            }

            /// <summary>
            /// Looks the id up in the image list. For a known id, its file is used and m_Color
            /// keeps whatever it held before. For an unknown id, the default file is used and the
            /// given colour is stored for the circle.
            /// </summary>
            public void UpdateIcon(string profileId, uint profileColor)
            {
                if (!ProfileGameImage.PROFILE_ID_IMAGE_LIST.TryGetValue(profileId, out string? icon))
                {
                    icon = DEFAULT_PROFILE_ICON;
                    m_Color = profileColor;
                }

                m_Icon = icon;
            }

            /// <summary>
            /// Rewinds the GIF to frame 0 and shows it through SIdle. With no GIF, it does nothing
            /// and the state is left as it was.
            /// </summary>
            public void Reset()
            {
                if (m_pGif == null)
                    return;

                m_bGif = true;
                m_pGif.FrameIndex = 0;

                Enter<SIdle, EmptyParam>();
            }

            private class SIdle : SUIConstructState<SIdle>
            {
                /// <summary>
                /// Shows either the GIF, started with Play, or the profile image. For the default
                /// file, it first draws a 40-wide circle, radius 20, spanning -20 to 20 around the
                /// locator point and filled with m_Color, and then draws the image at 0.2222 scale
                /// instead of 0.3333.
                /// </summary>
                protected override bool OnEnter(in EmptyParam? pParam)
                {
                    if (Class.m_bGif)
                    {
                        SUILocator? pLocator = AddLocator();
                        if (pLocator == null)
                        {
                            QEDebug.Log.Error("Failed to create game detection GIF icon locator.");
                            return false;
                        }

                        pLocator.Scale = 0.22222222f;
                        pLocator.Resource = Class.m_pGif;

                        if (Class.m_pGif != null)
                            Class.m_pGif.Play();
                    }
                    else
                    {
                        float iconScale = 0.33333334f;

                        if (Class.m_Icon == DEFAULT_PROFILE_ICON)
                        {
                            SUIRoundRect? pBackground = AddRoundRect();
                            if (pBackground == null)
                            {
                                QEDebug.Log.Error("Failed to create default game detection profile icon background.");
                                return false;
                            }

                            pBackground.X = -20f;
                            pBackground.Y = -20f;
                            pBackground.Width = 40f;
                            pBackground.Height = 40f;
                            pBackground.CornerRadius = 20f;
                            pBackground.BorderWidth = 0;
                            // The uint colour is cast to int for the SUICOLOR constructor. In the
                            // default unchecked context the bits are kept, so values above
                            // int.MaxValue become negative ints.
                            pBackground.FillColor = new SUICOLOR((int)Class.m_Color);

                            iconScale = 0.22222222f;
                        }

                        // There is nothing to load when no icon name has been set yet.
                        if (string.IsNullOrWhiteSpace(Class.m_Icon))
                            return true;

                        SUIImage? pIconImage = LoadImage(Path.Combine(Path.Combine("res", "profile"), Class.m_Icon));
                        if (pIconImage == null)
                        {
                            QEDebug.Log.Error("Failed to load game detection profile icon: " + Class.m_Icon);
                            return false;
                        }

                        SUILocator? pLocator = AddLocator();
                        if (pLocator == null)
                        {
                            QEDebug.Log.Error("Failed to create game detection profile icon locator.");
                            return false;
                        }

                        pLocator.Scale = iconScale;
                        pLocator.Resource = pIconImage;
                    }

                    return true;
                }

                protected override void OnLeave()
                {
                    // Pauses the shared GIF whenever this state is left.
                    if (Class.m_pGif != null)
                        Class.m_pGif.Pause();
                }
            }

            /// <summary>
            /// Crossfade over 500. The GIF is played and fades from 1 to 0 while the profile image
            /// fades from 0 to 1. The end callback of the GIF fade enters SIdle, which, with m_bGif
            /// false, shows the image alone.
            /// </summary>
            private class SSwitch : SUIState<SSwitch>
            {
                protected override bool OnEnter(in EmptyParam? pParam)
                {
                    // The GIF is needed both for the content object and for Play below, so entry
                    // fails without it.
                    if (Class.m_pGif == null)
                    {
                        QEDebug.Log.Error("Game detection switch animation GIF is unavailable.");
                        return false;
                    }

                    SGifContent? pGif = AddObject(SGifContent.ID, new SGifContent.CONSTRUCT_PARAM
                    {
                        Gif = Class.m_pGif
                    });

                    if (pGif == null)
                    {
                        QEDebug.Log.Error("Failed to create game detection switch GIF content.");
                        return false;
                    }

                    SUIOpacityStylist? pGifOpacityStylist = AddOpacityStylist(500, OnGifFadedOut);
                    if (pGifOpacityStylist == null)
                    {
                        QEDebug.Log.Error("Failed to create game detection switch GIF opacity stylist.");
                        return false;
                    }

                    pGifOpacityStylist.Opacity = 1f;
                    pGifOpacityStylist.Resource = pGif.GetGraphResource();
                    // Play is called once the fade has its resource, so the GIF runs while it
                    // fades out.
                    Class.m_pGif.Play();
                    pGifOpacityStylist.BindOpacity(new(1f, 0f, SUIEasing.CubicInOut));

                    SPngContent? pPng = AddObject(SPngContent.ID, new SPngContent.CONSTRUCT_PARAM
                    {
                        Icon = Class.m_Icon
                    });

                    if (pPng == null)
                    {
                        QEDebug.Log.Error("Failed to create game detection switch PNG content.");
                        return false;
                    }

                    // No end callback here; the GIF fade, of the same 500 length, ends the state.
                    SUIOpacityStylist? pPngOpacityStylist = AddOpacityStylist(500);
                    if (pPngOpacityStylist == null)
                    {
                        QEDebug.Log.Error("Failed to create game detection switch PNG opacity stylist.");
                        return false;
                    }

                    pPngOpacityStylist.Opacity = 0;
                    pPngOpacityStylist.Resource = pPng.GetGraphResource();
                    pPngOpacityStylist.BindOpacity(new(0f, 1f, SUIEasing.CubicInOut));

                    return true;
                }

                protected override void OnLeave()
                {
                    if (Class.m_pGif != null)
                        Class.m_pGif.Pause();
                }

                private void OnGifFadedOut()
                {
                    Enter<SIdle, EmptyParam>();
                }

                /// <summary>
                /// Profile image used for the crossfade, built once from the icon file name at a
                /// fixed 0.3333 scale.
                /// </summary>
                private class SPngContent : SUIClass<SPngContent>
                {
                    public struct CONSTRUCT_PARAM
                    {
                        public string Icon;
                    }

                    private class SIdle : SUIConstructState<SIdle, CONSTRUCT_PARAM>
                    {
                        protected override bool OnEnter(in CONSTRUCT_PARAM? pParam)
                        {
                            if (pParam == null)
                            {
                                QEDebug.Log.Error("Game detection PNG icon parameter is missing.");
                                return false;
                            }

                            // A missing file fails the state's entry and logs the file name.
                            SUIImage? pRoundRectImage = LoadImage(Path.Combine(Path.Combine("res", "profile"), pParam.Value.Icon));
                            if (pRoundRectImage == null)
                            {
                                QEDebug.Log.Error("Failed to load game detection switch PNG icon: " + pParam.Value.Icon);
                                return false;
                            }

                            SUILocator? pRoundRectLocator = AddLocator();
                            if (pRoundRectLocator == null)
                            {
                                QEDebug.Log.Error("Failed to create game detection switch PNG icon locator.");
                                return false;
                            }

                            pRoundRectLocator.Scale = 0.33333334f;
                            pRoundRectLocator.Resource = pRoundRectImage;

                            return true;
                        }
                    }
                }

                /// <summary>
                /// Wraps the shared GIF so that it can have its own opacity stylist. It is drawn at
                /// the same 0.2222 scale as the GIF in SIdle.
                /// </summary>
                private class SGifContent : SUIClass<SGifContent>
                {
                    public struct CONSTRUCT_PARAM
                    {
                        public SUIGIF Gif;
                    }

                    private class SIdle : SUIConstructState<SIdle, CONSTRUCT_PARAM>
                    {
                        protected override bool OnEnter(in CONSTRUCT_PARAM? pParam)
                        {
                            if (pParam == null)
                            {
                                QEDebug.Log.Error("Game detection GIF icon parameter is missing.");
                                return false;
                            }

                            SUILocator? pLocator = AddLocator();
                            if (pLocator == null)
                            {
                                QEDebug.Log.Error("Failed to create game detection switch GIF icon locator.");
                                return false;
                            }

                            pLocator.Scale = 0.22222222f;
                            pLocator.Resource = pParam.Value.Gif;

                            return true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Resting state. Opacity is set without animation, 1 while shown and 0 otherwise, so this
        /// state is the end point of ZoomIn, ZoomOut and Reset alike.
        /// </summary>
        private class SIdle : SUIConstructState<SIdle>
        {
            protected override bool OnEnter(in EmptyParam? pParam)
            {
                if (Class.m_pBackGround == null)
                {
                    QEDebug.Log.Error("Game detection overlay idle state entered without background.");
                    return false;
                }

                SUIOpacityStylist? pOpacityStylist = AddOpacityStylist();
                if (pOpacityStylist == null)
                {
                    QEDebug.Log.Error("Failed to create game detection overlay idle opacity stylist.");
                    return false;
                }

                pOpacityStylist.Resource = Class.m_pBackGround.GetGraphResource();
                // The flag, rather than a fixed value, lets the same state serve as both the
                // visible end of ZoomIn and the hidden end of ZoomOut.
                pOpacityStylist.Opacity = Class.m_bShown ? 1f : 0f;

                return true;
            }
        }

        /// <summary>
        /// Holds the background at full opacity and returns to SIdle after a 400 timer.
        /// </summary>
        private class SLoading : SUIState<SLoading>
        {
            protected override bool OnEnter(in EmptyParam? pParam)
            {
                if (Class.m_pBackGround == null)
                {
                    QEDebug.Log.Error("Game detection overlay loading state entered without background.");
                    return false;
                }

                SUIOpacityStylist? pOpacityStylist = AddOpacityStylist();
                if (pOpacityStylist == null)
                {
                    QEDebug.Log.Error("Failed to create game detection overlay loading opacity stylist.");
                    return false;
                }

                pOpacityStylist.Resource = Class.m_pBackGround.GetGraphResource();
                // Every non-idle state sets the opacity itself, so each one pins the background at
                // 1 for as long as it runs.
                pOpacityStylist.Opacity = 1f;

                BindTimer(400, OnLoadingTimeout);

                return true;
            }

            private void OnLoadingTimeout()
            {
                Enter<SIdle, EmptyParam>();
            }
        }

        private class SLoadText : SUIState<SLoadText>
        {
            protected override bool OnEnter(in EmptyParam? pParam)
            {
                if (Class.m_pBackGround == null)
                {
                    QEDebug.Log.Error("Game detection overlay load-text state entered without background.");
                    return false;
                }

                SUIOpacityStylist? pOpacityStylist = AddOpacityStylist();
                if (pOpacityStylist == null)
                {
                    QEDebug.Log.Error("Failed to create game detection overlay load-text opacity stylist.");
                    return false;
                }

                pOpacityStylist.Resource = Class.m_pBackGround.GetGraphResource();
                pOpacityStylist.Opacity = 1f;

                // 210 is just past the 200 given to the background's stretch, which SStretch's
                // timeout starts at the same moment as this state.
                BindTimer(210, OnLoadTextTimeout);

                return true;
            }

            private void OnLoadTextTimeout()
            {
                // Reads the names from m_Info as they stand now, then settles in SIdle, where
                // m_bShown keeps the opacity at 1.
                Class.m_pBackGround.LoadText(Class.m_Info.ProfileName, Class.m_Info.GameName);
                Enter<SIdle, EmptyParam>();
            }
        }

        /// <summary>
        /// Waits 300 at full opacity after the icon switch has started. The crossfade itself runs
        /// 500, so the stretch begins while it is still fading.
        /// </summary>
        private class SStretch : SUIState<SStretch>
        {
            protected override bool OnEnter(in EmptyParam? pParam)
            {
                if (Class.m_pBackGround == null)
                {
                    QEDebug.Log.Error("Game detection overlay stretch state entered without background.");
                    return false;
                }

                SUIOpacityStylist? pOpacityStylist = AddOpacityStylist();
                if (pOpacityStylist == null)
                {
                    QEDebug.Log.Error("Failed to create game detection overlay stretch opacity stylist.");
                    return false;
                }

                pOpacityStylist.Resource = Class.m_pBackGround.GetGraphResource();
                pOpacityStylist.Opacity = 1f;

                BindTimer(300, OnStretchTimeout);

                return true;
            }

            private void OnStretchTimeout()
            {
                // Enters SLoadText first, so its 210 timer and the background's 200 stretch start
                // together.
                Enter<SLoadText, EmptyParam>();
                Class.m_pBackGround.Stretch();
            }
        }

        /// <summary>
        /// Holds the shown badge for 2700 before switching the icon.
        /// </summary>
        private class SWaitSwitch : SUIState<SWaitSwitch>
        {
            protected override bool OnEnter(in EmptyParam? pParam)
            {
                if (Class.m_pBackGround == null)
                {
                    QEDebug.Log.Error("Game detection overlay wait-switch state entered without background.");
                    return false;
                }

                SUIOpacityStylist? pOpacityStylist = AddOpacityStylist();
                if (pOpacityStylist == null)
                {
                    QEDebug.Log.Error("Failed to create game detection overlay wait-switch opacity stylist.");
                    return false;
                }

                pOpacityStylist.Resource = Class.m_pBackGround.GetGraphResource();
                pOpacityStylist.Opacity = 1f;
                BindTimer(2700, OnWaitSwitchTimeout);

                return true;
            }

            private void OnWaitSwitchTimeout()
            {
                // Passes the profile id and colour from m_Info to choose the icon, then moves on
                // to the stretch wait.
                Class.m_pBackGround.Switch(Class.m_Info.ProfileId, Class.m_Info.ProfileIconColor);
                Enter<SStretch, EmptyParam>();
            }
        }

        private class SFadeIn : SUIState<SFadeIn>
        {
            protected override bool OnEnter(in EmptyParam? pParam)
            {
                if (Class.m_pBackGround == null)
                {
                    QEDebug.Log.Error("Game detection overlay fade-in state entered without background.");
                    return false;
                }

                // Resets the background to the compact GIF badge before fading in, so every ZoomIn
                // starts from the same layout.
                Class.m_pBackGround.Reset();

                SUIOpacityStylist? pOpacityStylist = AddOpacityStylist(200, OnFadeInFinished);
                if (pOpacityStylist == null)
                {
                    QEDebug.Log.Error("Failed to create game detection overlay fade-in opacity stylist.");
                    return false;
                }

                pOpacityStylist.Resource = Class.m_pBackGround.GetGraphResource();
                pOpacityStylist.Opacity = 0f;
                pOpacityStylist.BindOpacity(new(0f, 1f, SUIEasing.CubicInOut));
                // Set at the start of the fade, so any SIdle entered from here on keeps the
                // overlay visible.
                Class.m_bShown = true;

                return true;
            }

            private void OnFadeInFinished()
            {
                Enter<SWaitSwitch, EmptyParam>();
            }
        }

        /// <summary>
        /// Starts the 200-long text fade-out and moves on after 100, so the bar begins to compress
        /// while the text is halfway through its fade.
        /// </summary>
        private class SUnloadText : SUIState<SUnloadText>
        {
            protected override bool OnEnter(in EmptyParam? pParam)
            {
                if (Class.m_pBackGround == null)
                {
                    QEDebug.Log.Error("Game detection overlay unload-text state entered without background.");
                    return false;
                }

                SUIOpacityStylist? pOpacityStylist = AddOpacityStylist();
                if (pOpacityStylist == null)
                {
                    QEDebug.Log.Error("Failed to create game detection overlay unload-text opacity stylist.");
                    return false;
                }

                pOpacityStylist.Resource = Class.m_pBackGround.GetGraphResource();
                pOpacityStylist.Opacity = 1f;
                Class.m_pBackGround.UnloadText();
                BindTimer(100, OnUnloadTextTimeout);

                return true;
            }

            private void OnUnloadTextTimeout()
            {
                Enter<SCompress, EmptyParam>();
            }
        }

        /// <summary>
        /// Starts the background's 200-long compress and moves to the fade-out after 100, so the
        /// two overlap.
        /// </summary>
        private class SCompress : SUIState<SCompress>
        {
            protected override bool OnEnter(in EmptyParam? pParam)
            {
                if (Class.m_pBackGround == null)
                {
                    QEDebug.Log.Error("Game detection overlay compress state entered without background.");
                    return false;
                }

                SUIOpacityStylist? pOpacityStylist = AddOpacityStylist();
                if (pOpacityStylist == null)
                {
                    QEDebug.Log.Error("Failed to create game detection overlay compress opacity stylist.");
                    return false;
                }

                pOpacityStylist.Resource = Class.m_pBackGround.GetGraphResource();
                pOpacityStylist.Opacity = 1f;
                Class.m_pBackGround.Compress();
                BindTimer(100, OnCompressTimeout);

                return true;
            }

            private void OnCompressTimeout()
            {
                Enter<SFadeOut, EmptyParam>();
            }
        }

        /// <summary>
        /// Fades the whole overlay from 1 to 0 over 200. The local callback clears m_bShown and
        /// enters SIdle, which then holds the opacity at 0.
        /// </summary>
        private class SFadeOut : SUIState<SFadeOut>
        {
            protected override bool OnEnter(in EmptyParam? pParam)
            {
                if (Class.m_pBackGround == null)
                {
                    QEDebug.Log.Error("Game detection overlay fade-out state entered without background.");
                    return false;
                }

                SUIOpacityStylist? pOpacityStylist = AddOpacityStylist(200, OnFadeOutFinished);
                if (pOpacityStylist == null)
                {
                    QEDebug.Log.Error("Failed to create game detection overlay fade-out opacity stylist.");
                    return false;
                }

                pOpacityStylist.Resource = Class.m_pBackGround.GetGraphResource();
                pOpacityStylist.Opacity = 1f;
                pOpacityStylist.BindOpacity(new(1f, 0f, SUIEasing.CubicInOut));

                // Local function passed to the stylist above; C# allows it to be named before its
                // declaration.
                void OnFadeOutFinished()
                {
                    Class.m_bShown = false;
                    Enter<SIdle, EmptyParam>();
                }

                return true;
            }
        }
    }
}
