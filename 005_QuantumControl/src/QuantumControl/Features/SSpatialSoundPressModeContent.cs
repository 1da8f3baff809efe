/*
 * Shows the current spatial sound mode as an icon with a caption over a shared inner-circle
 * background, and animates a change from one mode to another. OnCreate creates the background
 * object through Window and OnDestroy releases it. Both states place that one background as their
 * first locator. SetSpatialSoundMode records the previous and new modes and enters STransition
 * with both. STransition cross-fades the old mode's content against the new one while scaling
 * them, then its locator callback enters SIdle, which redraws the new mode without animation.
 */
#define QE_DEBUG_L1

using QECommon;
using QEDebug;
using QESUI;
using QuantumControl.Controls;
using System.Collections.Generic;
using System.IO;

namespace QuantumControl.Features
{
    public class SSpatialSoundPressModeContent : SUIClass<SSpatialSoundPressModeContent>
    {
        protected override bool OnCreate()
        {
            // The background is created through Window, not as a child of a state, so OnDestroy
            // has to release it through Window.DestroyObject. Returning false here fails the
            // creation of this class.
            m_pBackGround = Window.CreateObject<SInnerCircleBackGround>(SInnerCircleBackGround.ID);
            if (m_pBackGround == null)
            {
                Log.Error("Failed to create spatial sound press mode background.");
                return false;
            }

            return true;
        }

        protected override void OnDestroy()
        {
            if (m_pBackGround != null)
            {
                Window.DestroyObject(m_pBackGround);
                // Clearing the field makes Opacity, SetSpatialSoundMode and both states' null
                // checks skip a background that has already been destroyed.
                m_pBackGround = null;
            }
        }

        /// <summary>
        /// Only the background takes this opacity. The icon and caption that the states draw are
        /// not changed by this call.
        /// </summary>
        public void Opacity(byte opacity)
        {
            if (m_pBackGround == null)
                return;

            m_pBackGround.Opacity(opacity);
        }

        /// <summary>
        /// Calling this with the mode that is already set still plays the full transition, with the
        /// same icon and caption on both sides of the cross-fade.
        /// </summary>
        public void SetSpatialSoundMode(HIDV3SpatialSoundMode mode)
        {
            // m_LastState has to be copied before m_State is overwritten, or OldState and NewState
            // would both get the new mode.
            m_LastState = m_State;
            m_State = mode;

            if (m_pBackGround != null)
                m_pBackGround.TriggerTransition();

            var param = new ExcessiveParam()
            {
                OldState = m_LastState,
                NewState = m_State,
            };
            // STransition receives the old and new pair as a parameter. Its callback later enters
            // SIdle, which reads m_State, so m_State must be assigned before this call.
            this.Enter(STransition.ID, param);
        }

        /// <summary>
        /// Static view for the current m_State: the background first, then the caption, then the
        /// icon locator.
        /// </summary>
        private class SIdle : SUIConstructState<SIdle, EmptyParam>
        {
            protected override bool OnEnter(in EmptyParam? pParam)
            {
                var pLocator = this.AddLocator(0, null);
                // The background is null if OnCreate failed or after OnDestroy. In that case the
                // state entry fails instead of drawing content without a background.
                if (pLocator == null || Class.m_pBackGround == null)
                {
                    Log.Error("Failed to create spatial sound press mode background locator or background is unavailable.");
                    return false;
                }

                pLocator.Resource = Class.m_pBackGround.GetGraphResource();
                var pText = AddTextBox(0, null);
                if (pText == null)
                {
                    Log.Error("Failed to create spatial sound press mode title text.");
                    return false;
                }

                string pngNmae = string.Empty;
                string text = string.Empty;
                // Each supported mode picks an image under res and a caption. For example,
                // HEAD_TRACKING gives res/head_tracking.png and "HEAD TRACKING". Any other value
                // logs and fails the entry. The same mapping is repeated in SOldContent and
                // SNewContent, so a new mode needs all three switches changed.
                switch (Class.m_State)
                {
                    case HIDV3SpatialSoundMode.OFF:
                        pngNmae = "spatial_sound_off.png";
                        text = "SPATIAL SOUND";
                        break;
                    case HIDV3SpatialSoundMode.HEAD_TRACKING:
                        pngNmae = "head_tracking.png";
                        text = "HEAD TRACKING";
                        break;
                    case HIDV3SpatialSoundMode.FIXED:
                        pngNmae = "spatial_sound.png";
                        text = "FIXED";
                        break;
                    default:
                        Log.Error($"The non-acceptance status value, state:{Class.m_State} ");
                        return false;
                }

                pText.DynamicText = text;
                // The 240-wide box spans x 60 to 300, so it is centred on x 180, the X of the icon
                // locator. Vertically it spans 98 to 178, above the icon at y 206.
                pText.X = 60f;
                pText.Y = 98f;
                pText.Height = 80f;
                pText.Width = 240f;
                pText.VerticalTextAlignment = Layout.QESUI_L_CENTER;
                pText.HorizontalTextAlignment = Layout.QESUI_L_CENTER;
                pText.LineBreakMode = LineBreakMode.QESUI_LBM_WORD_WRAP;
                pText.TextColor = new SUICOLOR(255, 255, 255);
                pText.DynamicFont = new FONT("Bai Jamjuree", 24, true, false, false, false);

                // The icon is looked up as res/<name> for the file chosen in the switch. A failed
                // load fails the whole state entry.
                var image = LoadImage(Path.Combine("res", pngNmae), 0.5f, 0.5f);
                if (image == null)
                {
                    Log.Error("Failed to load spatial sound press mode image: " + pngNmae);
                    return false;
                }

                var pImageLocator = this.AddLocator(0, null);
                if (pImageLocator == null)
                {
                    Log.Error("Failed to create spatial sound press mode image locator.");
                    return false;
                }

                pImageLocator.X = 180f;
                pImageLocator.Y = 206f;
                pImageLocator.Scale = 0.33333334f;//50/150（图片的原尺寸）；50对应项目中的尺寸
                pImageLocator.Resource = image;
                return true;
            }
        }

        /// <summary>
        /// Animated state entered by SetSpatialSoundMode. It places the background, the SContent
        /// that holds both the old and the new mode, and a timed locator whose callback returns to
        /// SIdle.
        /// </summary>
        private class STransition : SUIState<STransition, ExcessiveParam>
        {
            /// <summary>
            /// Holds the old and new contents as one graph, so the outer locator can scale both
            /// together.
            /// </summary>
            private class SContent : SUIClass<SContent>
            {
                /// <summary>
                /// Draws the mode given in StateParam around its own origin; used for the mode
                /// being faded out.
                /// </summary>
                private class SOldContent : SUIClass<SOldContent>
                {
                    private class SIdle : SUIConstructState<SIdle, StateParam>
                    {
                        protected override bool OnEnter(in StateParam? pParam)
                        {
                            // The parameter arrives as a nullable struct. Without it no mode can
                            // be chosen, so the entry fails.
                            if (!pParam.HasValue)
                            {
                                Log.Error("Spatial sound old transition state parameter is missing.");
                                return false;
                            }

                            var pText = AddTextBox(0, null);
                            if (pText == null)
                            {
                                Log.Error("Failed to create spatial sound old transition title text.");
                                return false;
                            }

                            string pngNmae = string.Empty;
                            string text = string.Empty;
                            switch (pParam.Value.State)
                            {
                                case HIDV3SpatialSoundMode.OFF:
                                    pngNmae = "spatial_sound_off.png";
                                    text = "SPATIAL SOUND";
                                    break;
                                case HIDV3SpatialSoundMode.HEAD_TRACKING:
                                    pngNmae = "head_tracking.png";
                                    text = "HEAD TRACKING";
                                    break;
                                case HIDV3SpatialSoundMode.FIXED:
                                    pngNmae = "spatial_sound.png";
                                    text = "FIXED";
                                    break;
                                default:
                                    Log.Error($"The non-acceptance status value, state:{pParam.Value.State} ");
                                    return false;
                            }
                            pText.DynamicText = text;
                            // These coordinates are relative to the origin. Under the transition
                            // locator at (180, 180), the text spans x 60 to 300 and y 98 to 178,
                            // and the icon lands at (180, 206). That matches SIdle's layout, so at
                            // scale 1 nothing moves when SIdle takes over.
                            pText.X = -120f;
                            pText.Y = -82f;
                            pText.Height = 80f;
                            pText.Width = 240f;
                            pText.VerticalTextAlignment = Layout.QESUI_L_CENTER;
                            pText.HorizontalTextAlignment = Layout.QESUI_L_CENTER;
                            pText.LineBreakMode = LineBreakMode.QESUI_LBM_WORD_WRAP;
                            pText.TextColor = new SUICOLOR(255, 255, 255);
                            pText.DynamicFont = new FONT("Bai Jamjuree", 24, true, false, false, false);

                            var image = LoadImage(Path.Combine("res", pngNmae), 0.5f, 0.5f);
                            if (image == null)
                            {
                                Log.Error("Failed to load spatial sound old transition image: " + pngNmae);
                                return false;
                            }

                            var pImageLocator = this.AddLocator(0, null);
                            if (pImageLocator == null)
                            {
                                Log.Error("Failed to create spatial sound old transition image locator.");
                                return false;
                            }

                            pImageLocator.X = 0;
                            pImageLocator.Y = 26f;
                            pImageLocator.Scale = 0.33333334f;//50/150（图片的原尺寸）；50对应项目中的尺寸
                            pImageLocator.Resource = image;
                            return true;
                        }
                    }
                }

                /// <summary>
                /// Same layout and mapping as SOldContent; only its log texts differ. It is a
                /// separate class so that it gets its own ID and can be added as a second object
                /// next to the old one.
                /// </summary>
                private class SNewContent : SUIClass<SNewContent>
                {
                    private class SIdle : SUIConstructState<SIdle, StateParam>
                    {
                        protected override bool OnEnter(in StateParam? pParam)
                        {
                            if (!pParam.HasValue)
                            {
                                Log.Error("Spatial sound new transition state parameter is missing.");
                                return false;
                            }

                            var pText = AddTextBox(0, null);
                            if (pText == null)
                            {
                                Log.Error("Failed to create spatial sound new transition title text.");
                                return false;
                            }

                            string pngNmae = string.Empty;
                            string text = string.Empty;
                            switch (pParam.Value.State)
                            {
                                case HIDV3SpatialSoundMode.OFF:
                                    pngNmae = "spatial_sound_off.png";
                                    text = "SPATIAL SOUND";
                                    break;
                                case HIDV3SpatialSoundMode.HEAD_TRACKING:
                                    pngNmae = "head_tracking.png";
                                    text = "HEAD TRACKING";
                                    break;
                                case HIDV3SpatialSoundMode.FIXED:
                                    pngNmae = "spatial_sound.png";
                                    text = "FIXED";
                                    break;
                                default:
                                    Log.Error($"The non-acceptance status value, state:{pParam.Value.State} ");
                                    return false;
                            }
                            pText.DynamicText = text;
                            pText.X = -120f;
                            pText.Y = -82f;
                            pText.Height = 80f;
                            pText.Width = 240f;
                            pText.VerticalTextAlignment = Layout.QESUI_L_CENTER;
                            pText.HorizontalTextAlignment = Layout.QESUI_L_CENTER;
                            pText.LineBreakMode = LineBreakMode.QESUI_LBM_WORD_WRAP;
                            pText.TextColor = new SUICOLOR(255, 255, 255);
                            pText.DynamicFont = new FONT("Bai Jamjuree", 24, true, false, false, false);

                            var image = LoadImage(Path.Combine("res", pngNmae), 0.5f, 0.5f);
                            if (image == null)
                            {
                                Log.Error("Failed to load spatial sound new transition image: " + pngNmae);
                                return false;
                            }

                            var pImageLocator = this.AddLocator(0, null);
                            if (pImageLocator == null)
                            {
                                Log.Error("Failed to create spatial sound new transition image locator.");
                                return false;
                            }

                            pImageLocator.X = 0;
                            pImageLocator.Y = 26f;
                            pImageLocator.Scale = 0.33333334f;//50/150（图片的原尺寸）；50对应项目中的尺寸
                            pImageLocator.Resource = image;
                            return true;
                        }
                    }
                }

                /// <summary>
                /// Builds the cross-fade from the ExcessiveParam passed to SContent. OldState goes
                /// to SOldContent and NewState to SNewContent.
                /// </summary>
                private class SIdle : SUIConstructState<SIdle, ExcessiveParam>
                {
                    protected override bool OnEnter(in ExcessiveParam? pParam)
                    {
                        if (!pParam.HasValue)
                        {
                            Log.Error("Spatial sound transition parameter is missing.");
                            return false;
                        }

                        // The stylist is created before the content it controls and is bound to it
                        // afterwards through Resource. Its callback is empty, so finishing the
                        // fade triggers nothing.
                        var pStylist = AddOpacityStylist(200, () => { });
                        if (pStylist == null)
                        {
                            Log.Error("Failed to create spatial sound old transition opacity stylist.");
                            return false;
                        }

                        var pOld = AddObject<SOldContent, StateParam>(SOldContent.ID, new StateParam()
                        {
                            State = pParam.Value.OldState,
                        });
                        if (pOld == null)
                        {
                            Log.Error("Failed to create spatial sound old transition content.");
                            return false;
                        }

                        pStylist.Resource = pOld.GetGraphResource();
                        // The old content fades from opacity 1 to 0, while the new one below goes
                        // from 0 to 1 with the same duration of 200, so the two fades cover the
                        // same span.
                        pStylist.BindOpacity(new ANIMATION_FLOAT(1.0f, 0.0f));

                        var pNewStylist = AddOpacityStylist(200, () => { });
                        if (pNewStylist == null)
                        {
                            Log.Error("Failed to create spatial sound new transition opacity stylist.");
                            return false;
                        }

                        var pNew = AddObject<SNewContent, StateParam>(SNewContent.ID, new StateParam()
                        {
                            State = pParam.Value.NewState,
                        });
                        if (pNew == null)
                        {
                            Log.Error("Failed to create spatial sound new transition content.");
                            return false;
                        }

                        pNewStylist.Resource = pNew.GetGraphResource();
                        pNewStylist.BindOpacity(new ANIMATION_FLOAT(0, 1.0f));
                        return true;
                    }
                }
            }

            /// <summary>
            /// Enters with the old and new modes set by SetSpatialSoundMode; a missing parameter
            /// fails the entry.
            /// </summary>
            protected override bool OnEnter(in ExcessiveParam?  pParam)
            {
                if (!pParam.HasValue)
                {
                    Log.Error("Spatial sound press mode transition parameter is missing.");
                    return false;
                }

                var pLocator = this.AddLocator(0, null);
                if (pLocator == null || Class.m_pBackGround == null)
                {
                    Log.Error("Failed to create spatial sound press mode transition background locator or background is unavailable.");
                    return false;
                }

                // The background locator is added before the content, giving the background the
                // same first position it has in SIdle.
                pLocator.Resource = Class.m_pBackGround.GetGraphResource();

                var param = pParam.Value;
                // The pair is passed on unchanged; SContent's SIdle splits it into one StateParam
                // for each side.
                var pContent = AddObject<SContent, ExcessiveParam>(SContent.ID, param);
                if (pContent == null)
                {
                    Log.Error("Failed to create spatial sound press mode transition content.");
                    return false;
                }

                // The content is placed at (180, 180), the point its child coordinates are drawn
                // around.
                var pPressModelLocator = AddLocator(200, ()=> 
                {
                    // SIdle resolves to the outer class's static state here, not SContent's nested
                    // SIdle, because that one is visible only inside SContent.
                    Enter(SIdle.ID);
                });
                if (pPressModelLocator == null)
                {
                    Log.Error("Failed to create spatial sound press mode transition locator.");
                    return false;
                }

                pPressModelLocator.X = 180f;
                pPressModelLocator.Y = 180f;
                pPressModelLocator.Resource = pContent.GetGraphResource();
                // The scale is animated from 0 to 1 through the listed items, (0.95, 0.5) and then
                // (1, 1), so the content grows in while the cross-fade runs.
                pPressModelLocator.BindScaleM(new MULTI_ANIMATION_FLOAT(0f, 1f, new List<ANIMATION_ITEM_FLOAT>
                {
                    new ANIMATION_ITEM_FLOAT(0.95f, 0.5f),
                    new ANIMATION_ITEM_FLOAT(1f, 1f),
                }));


                return true;
            }
        }

        /// <summary>
        /// Carries the mode before and after a change from SetSpatialSoundMode into STransition and
        /// then into SContent.
        /// </summary>
        private struct ExcessiveParam
        {
            public HIDV3SpatialSoundMode OldState;

            public HIDV3SpatialSoundMode NewState;
        }

        /// <summary>
        /// Selects the single mode that SOldContent or SNewContent draws.
        /// </summary>
        private struct StateParam
        {
            public HIDV3SpatialSoundMode State;
        }

        /// <summary>
        /// Written only by SetSpatialSoundMode, and read only to fill OldState.
        /// </summary>
        private HIDV3SpatialSoundMode m_LastState;

        /// <summary>
        /// Read by SIdle to choose its icon and caption.
        /// </summary>
        private HIDV3SpatialSoundMode m_State;

        /// <summary>
        /// Owned by this class: null until OnCreate succeeds and again after OnDestroy.
        /// </summary>
        private SInnerCircleBackGround? m_pBackGround;

    }
}
