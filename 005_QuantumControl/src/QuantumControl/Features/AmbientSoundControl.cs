/*
 * Builds the press-mode screen for ambient sound control: a content class that stacks a shared
 * background, a mode panel and an optional association icon, and a value class that draws one arc.
 * OnCreate makes the background and the mode panel once through Window, and each state of the
 * content class then attaches locators to those same objects through Class. A mode change comes in
 * through SetAmbientSoundControl, which starts the background's transition and hands the new state
 * to the nested panel. The panel cross-fades from the old mode's title and icon to the new one,
 * then settles in its own idle state. SetAssociationNotified stores a flag and picks the outer
 * state; with the flag set, a timed transition animates the icon and then drops into idle, which
 * keeps a copy of it at opacity 60.
 */
using System.Collections.Generic;
using System.IO;
using QESUI;
using QuantumControl.Controls;
using LOCATOR = QESUI.SUILocator;

namespace QuantumControl.Features
{
    /// <summary>
    /// Owns the background and mode panel objects, and its two states only attach locators to them,
    /// so both must exist before either state is entered. OnCreate fills them, OnDestroy releases
    /// them, and the public methods forward opacity, mode and association changes.
    /// </summary>
    public class SAmbientSoundControlPressModeContent : SUIClass<SAmbientSoundControlPressModeContent>
    {
        /// <summary>
        /// Resting state. Each entry rebuilds its locators from the objects made in OnCreate and
        /// adds the association icon only while m_bAssociationNotified is true, so the flag must be
        /// stored before this state is entered.
        /// </summary>
        private class SIdle : SUIConstructState<SIdle, EmptyParam>
        {
            protected override bool OnEnter(in EmptyParam? pParam)
            {
                var locatorBackGround = base.AddLocator(0);
                // A failed locator or a missing background fails the entry; if OnCreate failed or
                // OnDestroy has run, m_pBackGround is null and the state stays unbuilt.
                if ((locatorBackGround == null) || (Class.m_pBackGround == null))
                {
                    QEDebug.Log.Error(
                        "Failed to create ambient sound control press mode background locator or background is unavailable.");
                    return false;
                }

                // The locator points at the background made in OnCreate, so this state creates no
                // background of its own; the object changed through Opacity or TriggerTransition
                // is the one attached here.
                locatorBackGround.Resource = Class.m_pBackGround.GetGraphResource();

                var locatorExcessiveContent = base.AddLocator(0);
                if ((locatorExcessiveContent == null) || (Class.m_pExcessiveContent == null))
                {
                    QEDebug.Log.Error(
                        "Failed to create ambient sound control press mode content locator or content is unavailable.");
                    return false;
                }

                locatorExcessiveContent.Resource = Class.m_pExcessiveContent.GetGraphResource();
                // SetAssociationNotified stores the flag before entering a state, and it stays set
                // when STransition's timer returns here. The icon shown during the transition is
                // therefore kept here at opacity 60 once that transition ends.
                if (Class.m_bAssociationNotified)
                {
                    var associationImage = base.AddObject<SImage, SImage.ImageValueParam>(SImage.ID, new SImage.ImageValueParam
                    {
                        Image = Path.Combine("res", "sidetone_off.png"),
                        Opacity = 60
                    });
                    if (associationImage == null)
                    {
                        QEDebug.Log.Error(
                            "Failed to create ambient sound control press mode association image.");
                        return false;
                    }

                    var associationLocator = base.AddLocator(0);
                    if (associationLocator == null)
                    {
                        QEDebug.Log.Error(
                            "Failed to create ambient sound control press mode association locator.");
                        return false;
                    }

                    // The icon is placed at (180, 89); STransition uses the same point, so the
                    // icon keeps its position when the timer switches states.
                    associationLocator.X = 180f;
                    associationLocator.Y = 89f;
                    associationLocator.Resource = associationImage.GetGraphResource();
                }

                return true;
            }
        }

        /// <summary>
        /// Entered by SetAssociationNotified(true). It draws the same background and panel as SIdle
        /// and adds the icon with a transparency animation. After its timer it returns to SIdle,
        /// which rebuilds the scene with the flag still set.
        /// </summary>
        private class STransition : SUIState<STransition, EmptyParam>
        {
            protected override bool OnEnter(in EmptyParam? pParam)
            {
                var locatorBackGround = base.AddLocator(0);
                if ((locatorBackGround == null) || (Class.m_pBackGround == null))
                {
                    QEDebug.Log.Error(
                        "Failed to create ambient sound control press mode transition background locator or background is unavailable.");
                    return false;
                }

                locatorBackGround.Resource = Class.m_pBackGround.GetGraphResource();

                var locatorExcessiveContent = base.AddLocator(0);
                if ((locatorExcessiveContent == null) || (Class.m_pExcessiveContent == null))
                {
                    QEDebug.Log.Error(
                        "Failed to create ambient sound control press mode transition content locator or content is unavailable.");
                    return false;
                }

                locatorExcessiveContent.Resource = Class.m_pExcessiveContent.GetGraphResource();

                // Unlike SIdle, no Opacity is set on this image; its transparency is driven by the
                // animation triggered below.
                var associationImage = AddObject<SImage, SImage.ImageValueParam>(SImage.ID, new SImage.ImageValueParam
                {
                    Image = Path.Combine("res", "sidetone_off.png")
                });
                if (associationImage == null)
                {
                    QEDebug.Log.Error(
                        "Failed to create ambient sound control press mode transition association image.");
                    return false;
                }

                LOCATOR? associationLocator = base.AddLocator(0);
                if(associationLocator == null)
                {
                    QEDebug.Log.Error(
                        "Failed to create ambient sound control press mode transition association locator.");
                    return false;
                }

                // In these keyframes, the second component of each item rises in order from 0.1 to
                // 1. The first component alternates between 0.6 and 1, so the value runs 0.6, 0.6,
                // 1, 0.6, 1, 0.6 and ends where it started.
                var animation = new MULTI_ANIMATION_FLOAT(
                    0,
                    0,
                    new List<ANIMATION_ITEM_FLOAT>
                    {
                            new ANIMATION_ITEM_FLOAT(
                                0.6f,
                                0.1f),
                            new ANIMATION_ITEM_FLOAT(
                               0.6f,
                               0.2f),
                            new ANIMATION_ITEM_FLOAT(
                                1f,
                                0.4f),
                            new ANIMATION_ITEM_FLOAT(
                                0.6f,
                                0.6f),
                            new ANIMATION_ITEM_FLOAT(
                                1f,
                                0.8f),
                            new ANIMATION_ITEM_FLOAT(
                                0.6f,
                                1f),
                    });
                // Keep this 1000 equal to the BindTimer value below so the state change and the
                // animation use the same length. The 60 is the same figure SIdle gives its icon's
                // Opacity.
                associationImage.TriggerTransparencyAnimation(
                    animation,
                    60,
                    1000);
                associationLocator.X = 180f;
                associationLocator.Y = 89f;
                associationLocator.Resource = associationImage.GetGraphResource();
                // When the timer fires, OnTimeOut enters the outer SIdle. Apart from
                // SetAssociationNotified, that is the only way this class leaves the state.
                base.BindTimer(1000, OnTimeOut, false);
                return true;

                void OnTimeOut()
                {
                    // SIdle here resolves to SAmbientSoundControlPressModeContent.SIdle, since
                    // STransition sits directly in that class.
                    Enter(SIdle.ID);
                }
            }
        }

        /// <summary>
        /// Mode panel that tracks the current and previous AmbientSoundControlState.
        /// SetAmbientSoundControl records both and enters STransition, which cross-fades the two
        /// modes and then enters SIdle to redraw only the current one.
        /// </summary>
        private class SExcessiveContent : SUIClass<SExcessiveContent>
        {
            /// <summary>
            /// Carries both ends of a mode change from SetAmbientSoundControl through STransition
            /// into SContent's idle state.
            /// </summary>
            private struct ExcessiveParam
            {
                public AmbientSoundControlState OldState;
                public AmbientSoundControlState NewState;
            }

            /// <summary>
            /// Holds a single state, handed to SOldContent or SNewContent so each draws exactly one
            /// mode.
            /// </summary>
            private struct StateParam
            {
                public AmbientSoundControlState State;
            }

            /// <summary>
            /// Redraws the panel for Class.m_State alone, in panel coordinates; it is reached when
            /// the transition's scale animation ends.
            /// </summary>
            private class SIdle : SUIConstructState<SIdle, EmptyParam>
            {
                protected override bool OnEnter(in EmptyParam? pParam)
                {
                    var titleTextBox = AddTextBox(0);
                    if (titleTextBox == null)
                    {
                        QEDebug.Log.Error(
                            "Failed to create ambient sound control press mode title text.");
                        return false;
                    }

                    string imageFileName = string.Empty;
                    string modeName = string.Empty;
                    // Each accepted state picks an image file and a title. Any other value logs
                    // the state and fails the entry, so imageFileName is never used while still
                    // empty.
                    switch (Class.m_State)
                    {
                        case AmbientSoundControlState.OFF:
                            imageFileName = "ambient_off.png";
                            modeName = "AMBIENT SOUND CONTROL";
                            break;
                        case AmbientSoundControlState.ANC_ON:
                            imageFileName = "ambient_anc.png";
                            modeName = "NOISE CANCELLING";
                            break;
                        case AmbientSoundControlState.AA_ON:
                            modeName = "AMBIENT AWARE";
                            imageFileName = "ambient_aa.png";
                            break;
                        default:
                            QEDebug.Log.Error(
                                $"The non-acceptance status value, state:{Class.m_State} ");
                            return false;
                    }

                    // The text box spans x 60 to 300 and y 98 to 178, so its horizontal center is
                    // 180, the same as the image below. These are the transition layout shifted by
                    // its locator at (180, 180): 60 = 180 - 120 and 98 = 180 - 82.
                    titleTextBox.DynamicText = modeName;
                    titleTextBox.X = 60;
                    titleTextBox.Y = 98;
                    titleTextBox.Height = 80;
                    titleTextBox.Width = 240;
                    titleTextBox.VerticalTextAlignment = Layout.QESUI_L_CENTER;
                    titleTextBox.HorizontalTextAlignment = Layout.QESUI_L_CENTER;
                    titleTextBox.LineBreakMode = LineBreakMode.QESUI_LBM_WORD_WRAP;
                    titleTextBox.TextColor = new SUICOLOR(255, 255, 255);
                    titleTextBox.DynamicFont = new FONT(
                        "Bai Jamjuree",
                        24,
                        true,
                        false,
                        false,
                        false);
                    // The chosen file name is joined under res; for example, ANC_ON loads res
                    // joined with ambient_anc.png.
                    var image = base.LoadImage(Path.Combine("res", imageFileName), 0.5f, 0.5f);
                    if (image == null)
                    {
                        QEDebug.Log.Error(
                            "Failed to load ambient sound control press mode image: " + imageFileName);
                        return false;
                    }

                    var imageLocator = base.AddLocator(0);
                    if (imageLocator == null)
                    {
                        QEDebug.Log.Error(
                            "Failed to create ambient sound control press mode image locator.");
                        return false;
                    }

                    // The image at (180, 206) sits 26 below the panel center, matching the (0, 26)
                    // used by the transition contents, and is drawn at one third scale.
                    imageLocator.X = 180f;
                    imageLocator.Y = 206f;
                    imageLocator.Scale = 1f / 3f;
                    imageLocator.Resource = image;
                    return true;
                }
            }

            /// <summary>
            /// Runs one mode change. It places SContent, which holds both modes, on a locator that
            /// scales it, and enters SIdle when that locator's animation ends.
            /// </summary>
            private class STransition : SUIState<STransition, ExcessiveParam>
            {
                /// <summary>
                /// Container whose idle state fades the old mode out and the new one in at the same
                /// time.
                /// </summary>
                private class SContent : SUIClass<SContent>
                {
                    /// <summary>
                    /// Draws one mode around its own origin; the transition locator at (180, 180)
                    /// maps it onto the same panel position SIdle uses.
                    /// </summary>
                    private class SOldContent : SUIClass<SOldContent>
                    {
                        private class SIdle : SUIConstructState<SIdle, StateParam>
                        {
                            /// <summary>
                            /// Uses the same switch and layout as the panel's SIdle, but is fed
                            /// from the parameter and offset so the origin is the panel center: the
                            /// title spans x -120 to 120 and y -82 to -2, and the image sits at (0,
                            /// 26).
                            /// </summary>
                            protected override bool OnEnter(in StateParam? pParam)
                            {
                                // Without a parameter there is no state to draw, so the entry
                                // fails.
                                if (!pParam.HasValue)
                                {
                                    QEDebug.Log.Error(
                                        "Ambient sound control old content state parameter is missing.");
                                    return false;
                                }

                                var titleTextBox = AddTextBox(0);
                                if (titleTextBox == null)
                                {
                                    QEDebug.Log.Error(
                                        "Failed to create ambient sound control old content title text.");
                                    return false;
                                }

                                string imageFileName = string.Empty;
                                string modeName = string.Empty;
                                switch (pParam.Value.State)
                                {
                                    case AmbientSoundControlState.OFF:
                                        imageFileName = "ambient_off.png";
                                        modeName = "AMBIENT SOUND CONTROL";
                                        break;
                                    case AmbientSoundControlState.ANC_ON:
                                        imageFileName = "ambient_anc.png";
                                        modeName = "NOISE CANCELLING";
                                        break;
                                    case AmbientSoundControlState.AA_ON:
                                        modeName = "AMBIENT AWARE";
                                        imageFileName = "ambient_aa.png";
                                        break;
                                    default:
                                        QEDebug.Log.Error(
                                            $"The non-acceptance status value, state:{pParam.Value.State} ");
                                        return false;
                                }

                                titleTextBox.DynamicText = modeName;
                                titleTextBox.X = -120;
                                titleTextBox.Y = -82;
                                titleTextBox.Height = 80;
                                titleTextBox.Width = 240;
                                titleTextBox.VerticalTextAlignment = Layout.QESUI_L_CENTER;
                                titleTextBox.HorizontalTextAlignment = Layout.QESUI_L_CENTER;
                                titleTextBox.LineBreakMode = LineBreakMode.QESUI_LBM_WORD_WRAP;
                                titleTextBox.TextColor = new SUICOLOR(255, 255, 255);
                                titleTextBox.DynamicFont = new FONT(
                                    "Bai Jamjuree",
                                    24,
                                    true,
                                    false,
                                    false,
                                    false);
                                var imageOld = base.LoadImage(Path.Combine("res", imageFileName), 0.5f, 0.5f);
                                if (imageOld == null)
                                {
                                    QEDebug.Log.Error(
                                        "Failed to load ambient sound control old content image: " + imageFileName);
                                    return false;
                                }

                                var imageOldLocator = base.AddLocator(0);
                                if (imageOldLocator == null)
                                {
                                    QEDebug.Log.Error(
                                        "Failed to create ambient sound control old content image locator.");
                                    return false;
                                }

                                imageOldLocator.X = 0f;
                                imageOldLocator.Y = 26f;
                                imageOldLocator.Scale = 1f / 3f;
                                imageOldLocator.Resource = imageOld;
                                return true;
                            }
                        }
                    }

                    /// <summary>
                    /// Identical to SOldContent except for which field of ExcessiveParam feeds it;
                    /// keep both layouts equal so the two modes overlap exactly during the
                    /// cross-fade.
                    /// </summary>
                    private class SNewContent : SUIClass<SNewContent>
                    {
                        private class SIdle : SUIConstructState<SIdle, StateParam>
                        {
                            protected override bool OnEnter(in StateParam? pParam)
                            {
                                if (!pParam.HasValue)
                                {
                                    QEDebug.Log.Error(
                                        "Ambient sound control new content state parameter is missing.");
                                    return false;
                                }

                                var titleTextBox = AddTextBox(0);
                                if (titleTextBox == null)
                                {
                                    QEDebug.Log.Error(
                                        "Failed to create ambient sound control new content title text.");
                                    return false;
                                }

                                string imageFileName = string.Empty;
                                string modeName = string.Empty;
                                // Unknown values fail here as in the other two switches, so a bad
                                // NewState leaves this content unbuilt after logging it.
                                switch (pParam.Value.State)
                                {
                                    case AmbientSoundControlState.OFF:
                                        imageFileName = "ambient_off.png";
                                        modeName = "AMBIENT SOUND CONTROL";
                                        break;
                                    case AmbientSoundControlState.ANC_ON:
                                        imageFileName = "ambient_anc.png";
                                        modeName = "NOISE CANCELLING";
                                        break;
                                    case AmbientSoundControlState.AA_ON:
                                        modeName = "AMBIENT AWARE";
                                        imageFileName = "ambient_aa.png";
                                        break;
                                    default:
                                        QEDebug.Log.Error(
                                            $"The non-acceptance status value, state:{pParam.Value.State} ");
                                        return false;
                                }

                                titleTextBox.DynamicText = modeName;
                                titleTextBox.X = -120;
                                titleTextBox.Y = -82;
                                titleTextBox.Height = 80;
                                titleTextBox.Width = 240;
                                titleTextBox.VerticalTextAlignment = Layout.QESUI_L_CENTER;
                                titleTextBox.HorizontalTextAlignment = Layout.QESUI_L_CENTER;
                                titleTextBox.LineBreakMode = LineBreakMode.QESUI_LBM_WORD_WRAP;
                                titleTextBox.TextColor = new SUICOLOR(255, 255, 255);
                                titleTextBox.DynamicFont = new FONT(
                                    "Bai Jamjuree",
                                    24,
                                    true,
                                    false,
                                    false,
                                    false);
                                var imageNew = base.LoadImage(Path.Combine("res", imageFileName), 0.5f, 0.5f);
                                if (imageNew == null)
                                {
                                    QEDebug.Log.Error(
                                        "Failed to load ambient sound control new content image: " + imageFileName);
                                    return false;
                                }

                                var imageNewLocator = base.AddLocator(0);
                                if (imageNewLocator == null)
                                {
                                    QEDebug.Log.Error(
                                        "Failed to create ambient sound control new content image locator.");
                                    return false;
                                }

                                imageNewLocator.X = 0f;
                                imageNewLocator.Y = 26f;
                                imageNewLocator.Scale = 1f / 3f;
                                imageNewLocator.Resource = imageNew;
                                return true;
                            }
                        }
                    }

                    /// <summary>
                    /// Builds the cross-fade from two opacity stylists, each given 200 and each
                    /// wrapping one content object.
                    /// </summary>
                    private class SIdle : SUIConstructState<SIdle, ExcessiveParam>
                    {
                        protected override bool OnEnter(in ExcessiveParam? pParam)
                        {
                            if (!pParam.HasValue)
                            {
                                QEDebug.Log.Error(
                                    "Ambient sound control transition content parameter is missing.");
                                return false;
                            }

                            // The old mode's stylist is added first and bound from 1 to 0. The new
                            // one below is bound from 0 to 1 with the same 200, so one fades out
                            // as the other fades in.
                            var oldOpacity = AddOpacityStylist(200, OldAnimationFinished);
                            if (oldOpacity == null)
                            {
                                QEDebug.Log.Error(
                                    "Failed to create ambient sound control old opacity stylist.");
                                return false;
                            }

                            // OldState becomes the old content's StateParam. For example, a change
                            // from OFF to ANC_ON draws AMBIENT SOUND CONTROL here and NOISE
                            // CANCELLING in the new content.
                            var oldContent = AddObject<SOldContent, StateParam>(SOldContent.ID, new StateParam { State = pParam.Value.OldState });
                            if (oldContent == null)
                            {
                                QEDebug.Log.Error(
                                    "Failed to create ambient sound control old content object.");
                                return false;
                            }

                            oldOpacity.Resource = oldContent.GetGraphResource();
                            oldOpacity.BindOpacity(new ANIMATION_FLOAT(1, 0));
                            var newOpacity = AddOpacityStylist(200, NewAnimationFinished);
                            if (newOpacity == null)
                            {
                                QEDebug.Log.Error(
                                    "Failed to create ambient sound control new opacity stylist.");
                                return false;
                            }

                            var newContent = AddObject<SNewContent, StateParam>(SNewContent.ID, new StateParam { State = pParam.Value.NewState });
                            if (newContent == null)
                            {
                                QEDebug.Log.Error(
                                    "Failed to create ambient sound control new content object.");
                                return false;
                            }

                            newOpacity.Resource = newContent.GetGraphResource();
                            newOpacity.BindOpacity(new ANIMATION_FLOAT(0, 1));
                            return true;


                            // Both finish callbacks do nothing; leaving the transition is driven
                            // by the scale locator's callback in STransition.OnEnter.
                            void OldAnimationFinished() { }

                            void NewAnimationFinished() { }
                        }
                    }
                }

                /// <summary>
                /// Fails without a parameter; otherwise passes the whole ExcessiveParam to
                /// SContent, whose SIdle state takes the same type.
                /// </summary>
                protected override bool OnEnter(in ExcessiveParam? pParam)
                {
                    if (!pParam.HasValue)
                    {
                        QEDebug.Log.Error(
                            "Ambient sound control transition parameter is missing.");
                        return false;
                    }

                    var content = AddObject<SContent, ExcessiveParam>(SContent.ID, pParam.Value);
                    if (content == null)
                    {
                        QEDebug.Log.Error(
                            "Failed to create ambient sound control transition content.");
                        return false;
                    }

                    // The locator is given 200, the same figure as the opacity stylists inside
                    // SContent, and calls OnAnimationFinished when it ends.
                    var contentLocator = AddLocator(200, OnAnimationFinished);
                    if (contentLocator == null)
                    {
                        QEDebug.Log.Error(
                            "Failed to create ambient sound control transition locator.");
                        return false;
                    }

                    // Two keyframes, (0.95, 0.5) and (1, 1), are bound to the locator's scale
                    // below, so the scale ends at a value of 1.
                    var animation = new MULTI_ANIMATION_FLOAT(
                        0,
                        1,
                        new List<ANIMATION_ITEM_FLOAT>
                        {
                            new ANIMATION_ITEM_FLOAT(
                                0.95f,
                                0.5f),
                            new ANIMATION_ITEM_FLOAT(
                                1f,
                                1f),
                        });
                    // Centering at (180, 180) puts the contents' origin at the panel center, so
                    // their offsets land on the coordinates SIdle uses.
                    contentLocator.X = 180f;
                    contentLocator.Y = 180f;
                    contentLocator.Resource = content.GetGraphResource();
                    contentLocator.BindScaleM(animation);
                    return true;

                    void OnAnimationFinished()
                    {
                        // Resolves to SExcessiveContent.SIdle, which redraws from m_State.
                        // SetAmbientSoundControl stored the new state before entering the
                        // transition, so only the new mode remains.
                        Enter(SIdle.ID);
                    }
                }
            }

            /// <summary>
            /// Previous mode, copied from m_State at each change; it only feeds
            /// ExcessiveParam.OldState.
            /// </summary>
            private AmbientSoundControlState m_LastState;

            /// <summary>
            /// Current mode, read by SIdle; until the first SetAmbientSoundControl call it holds
            /// the enum's default value.
            /// </summary>
            private AmbientSoundControlState m_State;

            /// <summary>
            /// Order matters here: m_State is copied to m_LastState before it is overwritten, or
            /// both ends would carry the new value. For example, after OFF, a call with AA_ON gives
            /// the transition OldState OFF and NewState AA_ON. A call with the current value still
            /// runs a transition between two identical modes.
            /// </summary>
            public void SetAmbientSoundControl(AmbientSoundControlState value)
            {
                m_LastState = m_State;
                m_State = value;
                this.Enter(SExcessiveContent.STransition.ID, new ExcessiveParam()
                {
                    OldState = m_LastState,
                    NewState = m_State
                });
            }
        }
        /// <summary>
        /// Created in OnCreate and attached by both states through Class. It is null before
        /// creation, after a failed create and after OnDestroy.
        /// </summary>
        private SInnerCircleBackGround? m_pBackGround;
        private SExcessiveContent? m_pExcessiveContent;
        /// <summary>
        /// Set only by SetAssociationNotified and read whenever SIdle is entered.
        /// </summary>
        private bool m_bAssociationNotified;

        /// <summary>
        /// Creates the background first, then the panel. A failure in either logs and returns
        /// false; if only the panel fails, the background already made stays in m_pBackGround.
        /// </summary>
        protected override bool OnCreate()
        {
            m_pBackGround = Window.CreateObject<SInnerCircleBackGround>(SInnerCircleBackGround.ID);
            if (m_pBackGround == null)
            {
                QEDebug.Log.Error(
                    "Failed to create ambient sound control press mode background.");
                return false;
            }

            m_pExcessiveContent = Window.CreateObject<SExcessiveContent>(SExcessiveContent.ID);
            if (m_pExcessiveContent == null)
            {
                QEDebug.Log.Error(
                    "Failed to create ambient sound control press mode content.");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Destroys the panel before the background and nulls each field. A second call then does
        /// nothing, and Opacity and SetAmbientSoundControl become no-ops.
        /// </summary>
        protected override void OnDestroy()
        {
            if (m_pExcessiveContent != null)
            {
                Window.DestroyObject(m_pExcessiveContent);
                m_pExcessiveContent = null;
            }

            if (m_pBackGround != null)
            {
                Window.DestroyObject(m_pBackGround);
                m_pBackGround = null;
            }
        }

        /// <summary>
        /// Only the background receives this opacity; the panel and association icon are left
        /// unchanged. Nothing happens before OnCreate or after OnDestroy.
        /// </summary>
        public void Opacity(byte opacity)
        {
            if (m_pBackGround == null)
                return;

            m_pBackGround.Opacity(opacity);
        }

        /// <summary>
        /// Starts the background's transition and the panel's mode change together. Each half is
        /// skipped on its own when its object is missing, so one can run without the other.
        /// </summary>
        public void SetAmbientSoundControl(AmbientSoundControlState value)
        {
            if(m_pBackGround != null)
                m_pBackGround.TriggerTransition();
            if(m_pExcessiveContent != null)
                m_pExcessiveContent.SetAmbientSoundControl(value);
        }

        /// <summary>
        /// The flag is stored before Enter because SIdle reads it on entry. A true value goes
        /// through STransition, which returns to SIdle after its timer; a false value goes straight
        /// to SIdle, which then draws no icon.
        /// </summary>
        public void SetAssociationNotified(bool notified)
        {
            m_bAssociationNotified = notified;
            if(m_bAssociationNotified)
                Enter(STransition.ID);
            else
                Enter(SIdle.ID);
        }
    }

    /// <summary>
    /// Draws a single arc and keeps no state of its own.
    /// </summary>
    public class SAmbientSoundControlPressModeValue : SUIClass<SAmbientSoundControlPressModeValue>
    {
        private class SIdle : SUIConstructState<SIdle, EmptyParam>
        {
            protected override bool OnEnter(in EmptyParam? pParam)
            {
                // The bounds add up as 18 + 324 + 18 = 360, so the arc sits in a 360 by 360 area
                // with an 18 margin and is centered at (180, 180), the same center the content
                // class uses.
                float x = 18f;
                float y = 18f;
                float width = 324f;
                float height = 324f;
                // The arc starts at 1.5 and sweeps 177, ending at 178.5 in the arc's angle units.
                float startAngle = 1.5f;
                float sweepAngle = 177f;

                var arc = AddArc(0);

                if (arc == null)
                {
                    QEDebug.Log.Error(
                        "Failed to create ambient sound control press mode outer arc.");
                    return false;
                }

                arc.X = x;
                arc.Y = y;
                arc.Width = width;
                arc.Height = height;
                arc.StartAngle = startAngle;
                arc.SweepAngle = sweepAngle;
                // The stroke has a border width of 12 and uses flat caps at both ends.
                arc.BorderWidth = 12;
                arc.BorderColor = new SUICOLOR(51, 205, 83, 229);
                arc.LineCap = LineCap.QESUI_LC_FLAT;

                return true;
            }
        }

        public void SetAmbientSoundControl(AmbientSoundControlState value)
        {

        }
    }
}
