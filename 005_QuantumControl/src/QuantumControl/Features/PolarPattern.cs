/*
 * Draws the press-mode screen for the current polar pattern: a shared background, a centred title
 * and a one-third-scale image chosen from four supported patterns. SetPolarPattern is the only way
 * the shown pattern changes. It records the previous and new pattern, triggers the background's
 * transition and enters STransition. STransition shows both patterns around the origin inside
 * SContent, cross-fades them while scaling the group, then its locator callback returns to the
 * static SIdle layout. A second class draws a fixed green arc on the same 360-wide, 180-centred
 * layout.
 */
using System.Collections.Generic;
using System.IO;
using QECommon;
using QuantumControl.Controls;
using QESUI;

namespace QuantumControl.Features
{
    /// <summary>
    /// Polar pattern press mode content.
    /// </summary>
    public class SPolarPatternPressModeContent : SUIClass<SPolarPatternPressModeContent>
    {
        /// <summary>
        /// Created in OnCreate and released in OnDestroy; every state reuses its graph resource as
        /// the bottom layer, so each state and Opacity check it for null rather than assume
        /// OnCreate succeeded.
        /// </summary>
        private SInnerCircleBackGround m_pBackGround;
        /// <summary>
        /// Holds the pattern that was showing before the latest SetPolarPattern call; it is only
        /// read to fill the transition parameter.
        /// </summary>
        private PolarPattern m_LastState;
        /// <summary>
        /// Until SetPolarPattern runs, this holds the enum's default value, and SIdle fails on
        /// entry if that value is not one of the four cases it handles.
        /// </summary>
        private PolarPattern m_State;

        /// <summary>
        /// Returning false when the background cannot be created reports the failure to the caller
        /// instead of leaving a content object with nothing to draw behind it.
        /// </summary>
        protected override bool OnCreate()
        {
            m_pBackGround = Window.CreateObject(SInnerCircleBackGround.ID) as SInnerCircleBackGround;
            if (m_pBackGround == null)
            {
                QEDebug.Log.Error("Failed to create polar pattern press mode background.");
                return false;
            }

            return true;
        }

        /// <summary>
        /// The reference is nulled after DestroyObject so Opacity and any later state entry see the
        /// null and skip the background, instead of using a destroyed object.
        /// </summary>
        protected override void OnDestroy()
        {
            if (m_pBackGround != null)
            {
                Window.DestroyObject(m_pBackGround);
                m_pBackGround = null;
            }
        }

        /// <summary>
        /// Forwards the value to the background only. Calls made before OnCreate or after OnDestroy
        /// are silently ignored.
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
        /// The order matters: the current state is copied into m_LastState before being
        /// overwritten, otherwise old and new would be equal and the cross-fade would fade a
        /// pattern into itself. Each call enters STransition again with a fresh parameter, so rapid
        /// changes restart the animation from the latest pair.
        /// </summary>
        public void SetPolarPattern(POLAR_PATTERN value)
        {
            m_LastState = m_State;
            m_State = value.eValue;
            if (m_pBackGround != null)
            {
                m_pBackGround.TriggerTransition();
            }
            // The pair is copied into a value-type parameter here, so STransition and its content
            // work from this snapshot even if m_State changes again before they are built.
            ExcessiveParam param = new ExcessiveParam();
            param.OldState = m_LastState;
            param.NewState = m_State;
            Enter(STransition.ID, param);
        }

        /// <summary>
        /// Static layout used once no transition is running. It is reached through the callback on
        /// STransition's scaling locator, and it reads the pattern directly from the owning class
        /// instead of from a parameter.
        /// </summary>
        private class SIdle : SUIConstructState<SIdle>
        {
            protected override bool OnEnter(in EmptyParam? pParam)
            {
                // The background locator is added first so the title and image added after it are
                // layered above it.
                SUILocator pLocator = AddLocator(0, null);
                if (pLocator == null || Class.m_pBackGround == null)
                {
                    QEDebug.Log.Error("Failed to create polar pattern press mode background locator or background is unavailable.");
                    return false;
                }
                pLocator.Resource = Class.m_pBackGround.GetGraphResource();

                SUITextBox pText = AddTextBox(0, null);
                if (pText == null)
                {
                    QEDebug.Log.Error("Failed to create polar pattern press mode title text.");
                    return false;
                }
                string stateFile = string.Empty;
                string stateString = string.Empty;
                // Maps each supported pattern to an image file under res and an upper-case label;
                // any other value logs an error and aborts entry, so nothing beyond the background
                // and an empty text box is built.
                switch (Class.m_State)
                {
                    case PolarPattern.OMNIDIRECTIONAL:
                        {
                            stateFile = "omni_directional.png";
                            stateString = "OMNI-DIRECTIONAL";
                            break;
                        }

                    case PolarPattern.STEREO:
                        {
                            stateFile = "stereo.png";
                            stateString = "STEREO";
                            break;
                        }

                    case PolarPattern.CARDIOID:
                        {
                            stateFile = "cardioid.png";
                            stateString = "CARDIOID";
                            break;
                        }

                    case PolarPattern.BIDIRECTIONAL:
                        {
                            stateFile = "bi_directioanl.png";
                            stateString = "BI-DIRECTIONAL";
                            break;
                        }

                    default:
                        {
                            QEDebug.Log.Error($"The non-acceptance status value, state:{Class.m_State} ");
                            return false;
                        }
                }
                pText.DynamicText = stateString;
                // Centres the 240-wide box on x = 180: 180 - 120 gives a left edge of 60 and a
                // right edge of 300. The 80-high box spans y 98 to 178, above the image.
                pText.X = 180.0f - (240.0f / 2.0f);
                pText.Y = 98.0f;
                pText.Height = 80.0f;
                pText.Width = 240.0f;
                pText.VerticalTextAlignment = Layout.QESUI_L_CENTER;
                pText.HorizontalTextAlignment = Layout.QESUI_L_CENTER;
                pText.LineBreakMode = LineBreakMode.QESUI_LBM_WORD_WRAP;
                pText.TextColor = new SUICOLOR(0xFF, 0xFF, 0xFF);
                pText.DynamicFont = new FONT("Bai Jamjuree", 24, true, false, false, false);


                // The 0.5, 0.5 arguments are the same for every image load in this file; the
                // resulting image is placed by its locator at (180, 206) and drawn at a third of
                // its size.
                SUIImage? pImage = LoadImage(Path.Combine("res", stateFile), 0.5f, 0.5f);
                if (pImage == null)
                {
                    QEDebug.Log.Error("Failed to load polar pattern press mode image: " + stateFile);
                    return false;
                }

                SUILocator pImageLocator = AddLocator(0, null);
                if (pImageLocator == null)
                {
                    QEDebug.Log.Error("Failed to create polar pattern press mode image locator.");
                    return false;
                }
                pImageLocator.X = 180.0f;
                pImageLocator.Y = 206;
                pImageLocator.Scale = 1.0f / 3.0f;
                pImageLocator.Resource = pImage;
                return true;
            }
        }

        /// <summary>
        /// Carries the outgoing and incoming patterns from SetPolarPattern into STransition and
        /// then on to SContent's SIdle, which splits them into one StateParam for each side.
        /// </summary>
        private struct ExcessiveParam
        {
            public PolarPattern OldState;
            public PolarPattern NewState;
        }

        /// <summary>
        /// Single-pattern parameter for SOldContent and SNewContent, which draw the same layout for
        /// whichever pattern they are given.
        /// </summary>
        private struct StateParam
        {
            public PolarPattern State;
        }

        /// <summary>
        /// Animated state entered on every pattern change. It draws the background, then the
        /// SContent group through a locator at (180, 180) whose scale follows kAniScale.
        /// </summary>
        private class STransition : SUIState<STransition, ExcessiveParam>
        {
            protected override bool OnEnter(in ExcessiveParam? pParam)
            {
                // Entry requires the pair; without it nothing is drawn and entry fails.
                if (!pParam.HasValue)
                {
                    QEDebug.Log.Error("Polar pattern press mode transition parameter is missing.");
                    return false;
                }

                SUILocator pLocator = AddLocator(0, null);
                if (pLocator == null || Class.m_pBackGround == null)
                {
                    QEDebug.Log.Error("Failed to create polar pattern press mode transition background locator or background is unavailable.");
                    return false;
                }
                pLocator.Resource = Class.m_pBackGround.GetGraphResource();

                ExcessiveParam value = pParam.Value;
                // The whole pair is handed to SContent, which builds both the fading-out and
                // fading-in layers from it.
                SContent? pContent = this.AddObject(SContent.ID, value);
                if (pContent == null)
                {
                    QEDebug.Log.Error("Failed to create polar pattern press mode transition content.");
                    return false;
                }

                // Within STransition's scope, SIdle names the outer class's static SIdle, not
                // SContent.SIdle, so this callback is the only shown way back to the static layout
                // after a change. The 200 here matches the value given to both opacity stylists in
                // SContent.
                var pLoc = AddLocator(200, () =>
                {
                    Enter(SIdle.ID);
                });

                if (pLoc == null)
                {
                    QEDebug.Log.Error("Failed to create polar pattern press mode transition locator.");
                    return false;
                }

                // Keyframed scale from 0 to 1, with intermediate items (0.95, 0.5) and (1, 1),
                // applied to the whole SContent group so both patterns scale together.
                MULTI_ANIMATION_FLOAT kAniScale = new MULTI_ANIMATION_FLOAT(0f, 1f,
                    new List<ANIMATION_ITEM_FLOAT>
                    {
                        new ANIMATION_ITEM_FLOAT(0.95f, 0.5f),
                        new ANIMATION_ITEM_FLOAT(1f, 1f),
                    });

                // SContent lays its children out around the origin, so positioning this locator at
                // (180, 180) moves them onto the same coordinates SIdle uses.
                pLoc.X = 180.0f;
                pLoc.Y = 180.0f;
                pLoc.Resource = pContent.GetGraphResource();
                pLoc.BindScaleM(kAniScale);

                return true;
            }

            /// <summary>
            /// Container for the cross-fade. Its SIdle holds one opacity stylist per side, each
            /// wrapping an SOldContent or SNewContent, so each can fade on its own.
            /// </summary>
            private class SContent : SUIClass<SContent>
            {
                /// <summary>
                /// Draws the outgoing pattern. Its layout matches SNewContent's exactly, so the two
                /// overlap while one fades out and the other fades in.
                /// </summary>
                private class SOldContent : SUIClass<SOldContent>
                {
                    private class SIdle : SUIConstructState<SIdle, StateParam>
                    {
                        protected override bool OnEnter(in StateParam? pParam)
                        {
                            if (!pParam.HasValue)
                            {
                                QEDebug.Log.Error("Polar pattern old transition state parameter is missing.");
                                return false;
                            }

                            SUITextBox pText = AddTextBox(0, null);
                            if (pText == null)
                            {
                                QEDebug.Log.Error("Failed to create polar pattern old transition title text.");
                                return false;
                            }
                            string stateFile = string.Empty;
                            string stateString = string.Empty;
                            // Uses the same pattern-to-file and pattern-to-label mapping as the
                            // outer SIdle; an unsupported pattern aborts entry, and SContent then
                            // fails to build this side.
                            switch (pParam.Value.State)
                            {
                                case PolarPattern.OMNIDIRECTIONAL:
                                    {
                                        stateFile = "omni_directional.png";
                                        stateString = "OMNI-DIRECTIONAL";
                                        break;
                                    }

                                case PolarPattern.STEREO:
                                    {
                                        stateFile = "stereo.png";
                                        stateString = "STEREO";
                                        break;
                                    }

                                case PolarPattern.CARDIOID:
                                    {
                                        stateFile = "cardioid.png";
                                        stateString = "CARDIOID";
                                        break;
                                    }

                                case PolarPattern.BIDIRECTIONAL:
                                    {
                                        stateFile = "bi_directioanl.png";
                                        stateString = "BI-DIRECTIONAL";
                                        break;
                                    }

                                default:
                                    {
                                        QEDebug.Log.Error($"The non-acceptance status value, state:{pParam.Value.State} ");
                                        return false;
                                    }
                            }
                            pText.DynamicText = stateString;
                            // Origin-relative equivalents of the outer SIdle's title box: x -120
                            // and y -82, offset by the (180, 180) locator, give 60 and 98.
                            pText.X = -(240.0f / 2.0f);
                            pText.Y = -82.0f;
                            pText.Height = 80.0f;
                            pText.Width = 240.0f;
                            pText.VerticalTextAlignment = Layout.QESUI_L_CENTER;
                            pText.HorizontalTextAlignment = Layout.QESUI_L_CENTER;
                            pText.LineBreakMode = LineBreakMode.QESUI_LBM_WORD_WRAP;
                            pText.TextColor = new SUICOLOR(0xFF, 0xFF, 0xFF);
                            pText.DynamicFont = new FONT("Bai Jamjuree", 24, true, false, false, false);

                            SUIImage? pImage = LoadImage(Path.Combine("res", stateFile), 0.5f, 0.5f);
                            if (pImage == null)
                            {
                                QEDebug.Log.Error("Failed to load polar pattern old transition image: " + stateFile);
                                return false;
                            }

                            SUILocator pImageLocator = AddLocator(0, null);
                            if (pImageLocator == null)
                            {
                                QEDebug.Log.Error("Failed to create polar pattern old transition image locator.");
                                return false;
                            }
                            // Offset by the transition locator, (0, 26) lands on (180, 206), the
                            // same image position the static SIdle uses, so the final frame lines
                            // up with the layout that replaces it.
                            pImageLocator.X = 0;
                            pImageLocator.Y = 26;
                            pImageLocator.Scale = 1.0f / 3.0f;
                            pImageLocator.Resource = pImage;
                            
                            return true;
                        }
                    }
                }
            
                /// <summary>
                /// Draws the incoming pattern with the same layout as SOldContent, so the image and
                /// label fade in exactly where the old ones fade out.
                /// </summary>
                private class SNewContent : SUIClass<SNewContent>
                {
                    private class SIdle : SUIConstructState<SIdle, StateParam>
                    {
                        protected override bool OnEnter(in StateParam? pParam)
                        {
                            if (!pParam.HasValue)
                            {
                                QEDebug.Log.Error("Polar pattern new transition state parameter is missing.");
                                return false;
                            }

                            SUITextBox pText = AddTextBox(0, null);
                            if (pText == null)
                            {
                                QEDebug.Log.Error("Failed to create polar pattern new transition title text.");
                                return false;
                            }
                            string stateFile = string.Empty;
                            string stateString = string.Empty;
                            // Same four-case mapping as the other copies; any change to file names
                            // or labels has to be made in all three switches to keep the
                            // transition frames and the static screen consistent.
                            switch (pParam.Value.State)
                            {
                                case PolarPattern.OMNIDIRECTIONAL:
                                    {
                                        stateFile = "omni_directional.png";
                                        stateString = "OMNI-DIRECTIONAL";
                                        break;
                                    }

                                case PolarPattern.STEREO:
                                    {
                                        stateFile = "stereo.png";
                                        stateString = "STEREO";
                                        break;
                                    }

                                case PolarPattern.CARDIOID:
                                    {
                                        stateFile = "cardioid.png";
                                        stateString = "CARDIOID";
                                        break;
                                    }

                                case PolarPattern.BIDIRECTIONAL:
                                    {
                                        stateFile = "bi_directioanl.png";
                                        stateString = "BI-DIRECTIONAL";
                                        break;
                                    }

                                default:
                                    {
                                        QEDebug.Log.Error($"The non-acceptance status value, state:{pParam.Value.State} ");
                                        return false;
                                    }
                            }
                            pText.DynamicText = stateString;
                            // Same origin-relative title box as SOldContent, ending at (60, 98)
                            // once the (180, 180) transition locator is applied.
                            pText.X = -(240.0f / 2.0f);
                            pText.Y = -82.0f;
                            pText.Height = 80.0f;
                            pText.Width = 240.0f;
                            pText.VerticalTextAlignment = Layout.QESUI_L_CENTER;
                            pText.HorizontalTextAlignment = Layout.QESUI_L_CENTER;
                            pText.LineBreakMode = LineBreakMode.QESUI_LBM_WORD_WRAP;
                            pText.TextColor = new SUICOLOR(0xFF, 0xFF, 0xFF);
                            pText.DynamicFont = new FONT("Bai Jamjuree", 24, true, false, false, false);


                            SUIImage? pImage = LoadImage(Path.Combine("res", stateFile), 0.5f, 0.5f);
                            if (pImage == null)
                            {
                                QEDebug.Log.Error("Failed to load polar pattern new transition image: " + stateFile);
                                return false;
                            }

                            SUILocator pImageLocator = AddLocator(0, null);
                            if (pImageLocator == null)
                            {
                                QEDebug.Log.Error("Failed to create polar pattern new transition image locator.");
                                return false;
                            }
                            // Same (0, 26) image offset as SOldContent, so both images share one
                            // centre during the fade.
                            pImageLocator.X = 0;
                            pImageLocator.Y = 26;
                            pImageLocator.Scale = 1.0f / 3.0f;
                            pImageLocator.Resource = pImage;

                            return true;
                        }
                    }
                }

                /// <summary>
                /// Builds the cross-fade from the pair passed down by STransition: the old pattern
                /// goes from opacity 1 to 0, and the new one from 0 to 1.
                /// </summary>
                private class SIdle : SUIConstructState<SIdle, ExcessiveParam>
                {
                    protected override bool OnEnter(in ExcessiveParam? pParam)
                    {
                        if (!pParam.HasValue)
                        {
                            QEDebug.Log.Error("Polar pattern transition parameter is missing.");
                            return false;
                        }

                        // The callback is empty, so nothing happens when the fade finishes;
                        // returning to the static layout is left to the locator callback in
                        // STransition.
                        var pOldOpa = AddOpacityStylist(200, () =>
                        {
                        });
                        if (pOldOpa == null)
                        {
                            QEDebug.Log.Error("Failed to create polar pattern old transition opacity stylist.");
                            return false;
                        }
                        // The stylist is created before its content, and the content's graph is
                        // then assigned as the stylist's resource, so the opacity change applies
                        // to the whole old layer.
                        SOldContent? pOldContent = 
                            this.AddObject(SOldContent.ID, new StateParam { State = pParam.Value.OldState });
                        if (pOldContent == null)
                        {
                            QEDebug.Log.Error("Failed to create polar pattern old transition content.");
                            return false;
                        }
                        pOldOpa.Resource = pOldContent.GetGraphResource();
                        pOldOpa.BindOpacity(new ANIMATION_FLOAT (1f, 0f));


                        // Added after the old-side stylist, so the incoming pattern is layered
                        // above the outgoing one while both are partly visible.
                        var pNewOpa = AddOpacityStylist(200, () =>
                        {
                        });
                        if (pNewOpa == null)
                        {
                            QEDebug.Log.Error("Failed to create polar pattern new transition opacity stylist.");
                            return false;
                        }
                        SNewContent? pNewContent = 
                            this.AddObject(SNewContent.ID, new StateParam { State = pParam.Value.NewState });
                        if (pNewContent == null)
                        {
                            QEDebug.Log.Error("Failed to create polar pattern new transition content.");
                            return false;
                        }
                        // Starting the new side at opacity 0 keeps it hidden at first, so only the
                        // outgoing pattern is visible when the animation starts.
                        pNewOpa.Resource = pNewContent.GetGraphResource();
                        pNewOpa.BindOpacity(new ANIMATION_FLOAT(0f, 1f));

                        return true;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Polar pattern press mode value display.
    /// </summary>
    public class SPolarPatternPressModeValue : SUIClass<SPolarPatternPressModeValue>
    {
        /// <summary>
        /// Accepts the pattern but changes nothing, so the arc drawn by SIdle looks the same for
        /// every pattern.
        /// </summary>
        public void SetPolarPattern(POLAR_PATTERN value)
        {
        }

        /// <summary>
        /// Draws one thick arc with flat ends and builds nothing else.
        /// </summary>
        private class SIdle : SUIConstructState<SIdle>
        {
            protected override bool OnEnter(in EmptyParam? pParam)
            {
                var topOuterArc = AddArc(0, null);
                if (topOuterArc == null)
                {
                    QEDebug.Log.Error("Failed to create polar pattern press mode outer arc.");
                    return false;
                }
                // The 324-square bounding box at (18, 18) is centred on (180, 180), since 18 + 162
                // = 180, giving the same centre as the content screen. The arc starts at 1.5
                // degrees and sweeps 177, ending at 178.5, which leaves a 1.5-degree margin inside
                // each end of a half turn.
                float toa111 = 18.0f;
                float toa222 = 18.0f;
                float toa333 = 324.0f;
                float toa444 = 324.0f;
                float toa555 = 1.5f;
                float toa666 = 177.0f;
                topOuterArc.X = toa111;
                topOuterArc.Y = toa222;
                topOuterArc.Width = toa333;
                topOuterArc.Height = toa444;
                topOuterArc.StartAngle = toa555;
                topOuterArc.SweepAngle = toa666;
                // A 12-unit stroke in opaque green, with flat caps so the ends stop exactly at the
                // start and sweep angles instead of extending past them.
                topOuterArc.BorderWidth = 12;
                topOuterArc.BorderColor = new SUICOLOR(0x33, 0xA6, 0x6F, 0xFF);
                topOuterArc.LineCap = LineCap.QESUI_LC_FLAT;

                return true;
            }
        }
    }
}
