/*
 * Shows the microphone equalizer preset, as a name in SMicEqualizerContent and as a row of arc
 * segments in SMicEqualizerValue. Both classes keep the previous and current preset name; a
 * SetEqualizer call with a new name records the old one and enters STransition, which animates
 * from old to new and, after a timer, enters SIdle to draw the settled state. A call repeating the
 * current name returns early, so no transition restarts. The content class owns a circular
 * background object for its whole lifetime, created in OnCreate and destroyed in OnDestroy, and
 * both of its states draw it first.
 */
using QECommon;
using QESUI;
using static QESUI.Layout;
using QuantumControl.Controls;
using System;

namespace QuantumControl.Features
{
    /// <summary>
    /// Title plus preset name on the shared background, with a cross-fade between names when the
    /// preset changes.
    /// </summary>
    public class SMicEqualizerContent : SUIClass<SMicEqualizerContent>
    {
        private SInnerCircleBackGround m_pBackGround;

        /// <summary>
        /// Creation fails if the background cannot be made, because SIdle and STransition both need
        /// it.
        /// </summary>
        protected override bool OnCreate()
        {
            m_pBackGround = Window.CreateObject<SInnerCircleBackGround>(SInnerCircleBackGround.ID);
            if (m_pBackGround == null)
            {
                QEDebug.Log.Error("Failed to create mic equalizer background.");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Destroys the background through the Window that created it and clears the field, so
        /// repeated calls and later Opacity calls are ignored.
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
        /// Only the background's opacity is changed; the title and name text keep their own.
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
        /// Both names start empty, so the first change fades out an empty text and a first call
        /// with an empty name is ignored.
        /// </summary>
        private string m_LastName = string.Empty;
        private string m_CurrentName = string.Empty;
        public void SetEqualizer(string name)
        {
            if (name == m_CurrentName)
            {
                return;
            }

            // The previous name must be saved before the current one is overwritten, since
            // STransition reads both to build its fade-out and fade-in.
            m_LastName = m_CurrentName;
            m_CurrentName = name;
            Enter(STransition.ID);
        }

        /// <summary>
        /// Settled view: background, "MIC EQ" title and the current name, at the same position and
        /// font used by the transition content.
        /// </summary>
        private class SIdle : SUIConstructState<SIdle>
        {
            protected override bool OnEnter(in EmptyParam? pParam)
            {
                var bgLocator = AddLocator();
                if (bgLocator == null || Class.m_pBackGround == null)
                {
                    QEDebug.Log.Error("Failed to create mic equalizer background locator or background is unavailable.");
                    return false;
                }
                bgLocator.Resource = Class.m_pBackGround.GetGraphResource();

                var text = AddTextBox();
                if (text == null)
                {
                    QEDebug.Log.Error("Failed to create mic equalizer title text.");
                    return false;
                }
                text.DynamicText = "MIC EQ";
                text.X = 60;
                text.Y = 110;
                text.Height = 48;
                text.Width = 240;
                text.VerticalTextAlignment = QESUI_L_CENTER;
                text.HorizontalTextAlignment = QESUI_L_CENTER;
                text.LineBreakMode = LineBreakMode.QESUI_LBM_WORD_WRAP;
                text.TextColor = new SUICOLOR(255, 255, 255);
                text.DynamicFont = new FONT("Bai Jamjuree", 24, true);

                var textValue = AddTextBox();
                if (textValue == null)
                {
                    QEDebug.Log.Error("Failed to create mic equalizer value text.");
                    return false;
                }
                // Shows m_CurrentName as set by the most recent SetEqualizer call that changed it.
                textValue.DynamicText = Class.m_CurrentName;
                textValue.X = 60;
                textValue.Y = 158;
                textValue.Height = 84;
                textValue.Width = 240;
                textValue.VerticalTextAlignment = QESUI_L_CENTER;
                textValue.HorizontalTextAlignment = QESUI_L_CENTER;
                textValue.LineBreakMode = LineBreakMode.QESUI_LBM_WORD_WRAP;
                textValue.TextColor = new SUICOLOR(112, 195, 255);
                textValue.DynamicFont = new FONT("Bai Jamjuree", 40, true);
                return true;
            }
        }
        /// <summary>
        /// Draws the background and title statically and fades only the name: the old name fades
        /// out while the new one fades in over the same box.
        /// </summary>
        private class STransition : SUIState<STransition>
        {
            protected override bool OnEnter(in EmptyParam? pParam)
            {
                var bgLocator = AddLocator();
                if (bgLocator == null || Class.m_pBackGround == null)
                {
                    QEDebug.Log.Error("Failed to create mic equalizer transition background locator or background is unavailable.");
                    return false;
                }
                bgLocator.Resource = Class.m_pBackGround.GetGraphResource();

                var text = AddTextBox();
                if (text == null)
                {
                    QEDebug.Log.Error("Failed to create mic equalizer transition title text.");
                    return false;
                }
                text.DynamicText = "MIC EQ";
                text.X = 60;
                text.Y = 110;
                text.Height = 48;
                text.Width = 240;
                text.VerticalTextAlignment = QESUI_L_CENTER;
                text.HorizontalTextAlignment = QESUI_L_CENTER;
                text.LineBreakMode = LineBreakMode.QESUI_LBM_WORD_WRAP;
                text.TextColor = new SUICOLOR(255, 255, 255);
                text.DynamicFont = new FONT("Bai Jamjuree", 24, true);

                // After 200 the state switches to SIdle, the same length given to both opacity
                // stylists, so the static view replaces the fade as it ends.
                BindTimer(200, EnterIdle);

                {
                    // Each name is built as a separate SContent object so that its graphic can be
                    // handed to its own opacity stylist.
                    var content = AddObject<SContent, ValueParam>(SContent.ID, new ValueParam()
                    {
                        Value = Class.m_LastName,
                    });
                    if (content == null)
                    {
                        QEDebug.Log.Error("Failed to create mic equalizer old value content.");
                        return false;
                    }

                    var opacityStylist = AddOpacityStylist(200);
                    if (opacityStylist == null)
                    {
                        QEDebug.Log.Error("Failed to create mic equalizer old value opacity stylist.");
                        return false;
                    }
                    // Starts fully visible to match the first value of the 1-to-0 binding, so the
                    // old name does not flash before fading out.
                    opacityStylist.Opacity = 1;
                    opacityStylist.Resource = content.GetGraphResource();
                    opacityStylist.BindOpacity(new(1, 0));
                }

                {
                    var content = AddObject<SContent, ValueParam>(SContent.ID, new ValueParam()
                    {
                        Value = Class.m_CurrentName,
                    });
                    if (content == null)
                    {
                        QEDebug.Log.Error("Failed to create mic equalizer new value content.");
                        return false;
                    }

                    var opacityStylist = AddOpacityStylist(200);
                    if (opacityStylist == null)
                    {
                        QEDebug.Log.Error("Failed to create mic equalizer new value opacity stylist.");
                        return false;
                    }
                    // The new name starts invisible and rises to 1; both stylists share one box,
                    // so the names overlap while they cross.
                    opacityStylist.Opacity = 0;
                    opacityStylist.Resource = content.GetGraphResource();
                    opacityStylist.BindOpacity(new(0, 1));
                }

                return true;
            }
            private void EnterIdle()
                => Enter(SIdle.ID);

            /// <summary>
            /// Holds one text box built from a ValueParam, using the same geometry and 40-point
            /// font as SIdle's name text.
            /// </summary>
            public class SContent : SUIClass<SContent>
            {
                private class SIdle : SUIConstructState<SIdle, ValueParam>
                {
                    protected override bool OnEnter(in ValueParam? pParam)
                    {
                        // The name arrives only through the parameter; without one, nothing is
                        // drawn and the state reports failure.
                        if (!pParam.HasValue)
                        {
                            QEDebug.Log.Error("Mic equalizer transition value parameter is missing.");
                            return false;
                        }

                        var textValue = AddTextBox();
                        if (textValue == null)
                        {
                            QEDebug.Log.Error("Failed to create mic equalizer transition value text.");
                            return false;
                        }
                        textValue.DynamicText = pParam.Value.Value;
                        textValue.X = 60;
                        textValue.Y = 158;
                        textValue.Height = 84;
                        textValue.Width = 240;
                        textValue.VerticalTextAlignment = QESUI_L_CENTER;
                        textValue.HorizontalTextAlignment = QESUI_L_CENTER;
                        textValue.LineBreakMode = LineBreakMode.QESUI_LBM_WORD_WRAP;
                        textValue.TextColor = new SUICOLOR(112, 195, 255);
                        textValue.DynamicFont = new FONT("Bai Jamjuree", 40, true);
                        return true;
                    }
                }
            }
            /// <summary>
            /// Carries the name into SContent's SIdle state.
            /// </summary>
            private struct ValueParam
            {
                public string Value;
            }
        }
    }

    /// <summary>
    /// Ring of arc segments, one per entry in the equalizer's list, with the entry matching the
    /// current preset name drawn in a highlight color.
    /// </summary>
    public class SMicEqualizerValue : SUIClass<SMicEqualizerValue>
    {
        /// <summary>
        /// Whole equalizer record; only its Name, DataCount and DataList are read here.
        /// </summary>
        private OVERLAY_EQUALIZER m_Value;

        private string m_LastName = string.Empty;
        private string m_CurrentName = string.Empty;

        /// <summary>
        /// Only Name is compared, so a record with the same Name but other list data is dropped and
        /// m_Value keeps the old record.
        /// </summary>
        public void SetEqualizer(in OVERLAY_EQUALIZER value)
        {
            if (value.Name == m_CurrentName)
            {
                return;
            }

            // The old name is kept so STransition can find the segment that loses its highlight.
            m_LastName = m_CurrentName;

            m_CurrentName = value.Name;
            m_Value = value;
            Enter(STransition.ID);
        }

        /// <summary>
        /// Draws the settled ring: the entry equal to Name gets color (112,195,255) and every other
        /// entry gets (51,112,195,255).
        /// </summary>
        private class SIdle : SUIConstructState<SIdle>
        {
            protected override bool OnEnter(in EmptyParam? pParam)
            {
                // An empty or negative count draws nothing and still reports success.
                var length = Class.m_Value.DataCount;
                if (length <= 0)
                {
                    return true;
                }

                // Fixed gap between segments: 2 * asin(1/81) is about 0.0247 radians, about 1.415
                // degrees.
                float gapRadians = 2f * (float)Math.Asin(1f / 81f);
                float gapAngle = gapRadians * 180f / (float)Math.PI;

                // 177.6 degrees are shared between segments and gaps; with gaps of about 1.415
                // degrees, counts up to 125 fit and 126 or more are rejected.
                if (length * gapAngle >= 177.6f)
                {
                    QEDebug.Log.Error("Mic equalizer arc layout is invalid.");
                    return false;
                }

                // Segment width fills what the gaps leave, for example 5 entries give (177.6 -
                // 7.07) / 5 ≈ 34.1 degrees each.
                float cursor_angle_width = (177.6f - length * gapAngle) / length;
                float x = 18;
                float y = 18;
                float Width = 324;
                float Height = 324;

                for (int i = 0; i < length; i++)
                {
                    // Segment i starts at 2 plus i steps of width plus gap, so with 5 entries the
                    // starts are 2, about 37.5, 73.0, 108.6 and 144.1, and the last ends near
                    // 178.2.
                    float cursor_angle_offset = (float)(2 + i * (cursor_angle_width + gapAngle));

                    float angle_width = cursor_angle_width;
                    var cc = new SUICOLOR(51, 112, 195, 255);
                    // The match is by string equality, so duplicate entries in DataList are all
                    // highlighted.
                    if (Class.m_Value.Name == Class.m_Value.DataList[i])
                    {
                        cc = new SUICOLOR(112, 195, 255);
                    }

                    var arc = AddArc();
                    if (arc == null)
                    {
                        QEDebug.Log.Error("Failed to create mic equalizer outer arc.");
                        return false;
                    }
                    arc.X = x;
                    arc.Y = y;
                    arc.Width = Width;
                    arc.Height = Height;
                    arc.StartAngle = cursor_angle_offset;
                    arc.SweepAngle = angle_width;
                    arc.BorderWidth = 12;
                    arc.BorderColor = cc;
                    arc.LineCap = LineCap.QESUI_LC_FLAT;
                }
                return true;
            }
        }
        /// <summary>
        /// Same ring geometry as SIdle, but the segments for the previous and new names animate
        /// their colors for 150 before SIdle redraws the settled ring.
        /// </summary>
        private class STransition : SUIClass<SMicEqualizerValue>.SUIState<STransition>
        {
            protected override bool OnEnter(in EmptyParam? pParam)
            {
                var length = Class.m_Value.DataCount;
                if (length <= 0)
                {
                    return true;
                }

                float gapRadians = 2f * (float)Math.Asin(1f / 81f);
                float gapAngle = gapRadians * 180f / (float)Math.PI;

                if (length * gapAngle >= 177.6f)
                {
                    QEDebug.Log.Error("Mic equalizer transition arc layout is invalid.");
                    return false;
                }

                float cursor_angle_width = (177.6f - length * gapAngle) / length;
                float x = 18;
                float y = 18;
                float Width = 324;
                float Height = 324;
                // The timer length matches the 150 passed to AddArc for the animated segments, so
                // SIdle takes over once their color animation ends.
                BindTimer(150, () => Enter(SIdle.ID));

                for (int i = 0; i < length; i++)
                {
                    float cursor_angle_offset = (float)(2 + i * (cursor_angle_width + gapAngle));

                    float angle_width = cursor_angle_width;

                    SUIArc arc;
                    // Previous name is checked first; SetEqualizer keeps the two names different,
                    // so one entry cannot match both branches.
                    if (Class.m_LastName == Class.m_Value.DataList[i])
                    {
                        arc = AddArc(150);
                        if (arc == null)
                        {
                            QEDebug.Log.Error("Failed to create mic equalizer previous-selection arc.");
                            return false;
                        }
                        arc.BorderColor = new SUICOLOR(112, 195, 255);
                        // The outgoing segment starts at the highlight color (112,195,255),
                        // reaches (51,112,195,255) at 0.66 and holds it to the end.
                        arc.BindBorderColorM(new(0f, new SUICOLOR(112, 195, 255), new() { new(new SUICOLOR(51, 112, 195, 255), 0.66f), new(new SUICOLOR(51, 112, 195, 255), 1f) }));
                    }
                    else if (Class.m_CurrentName == Class.m_Value.DataList[i])
                    {
                        arc = AddArc(150);
                        if (arc == null)
                        {
                            QEDebug.Log.Error("Failed to create mic equalizer current-selection arc.");
                            return false;
                        }
                        arc.BorderColor = new SUICOLOR(51, 112, 195, 255);
                        // The incoming segment starts at (51,112,195,255) and passes through the
                        // listed colors at 0.33, 0.66 and 1 before SIdle draws it in the highlight
                        // color.
                        arc.BindBorderColorM(new(0f, new SUICOLOR(51, 112, 195, 255), new() { new(new SUICOLOR(255, 112, 195, 255), 0.33f), new(new SUICOLOR(0, 112, 195, 255), 0.66f), new(new SUICOLOR(255, 112, 195, 255), 1f) }));
                    }
                    else
                    {
                        // Entries matching neither name are drawn with a fixed color and no
                        // animation.
                        arc = AddArc();
                        if (arc == null)
                        {
                            QEDebug.Log.Error("Failed to create mic equalizer idle arc.");
                            return false;
                        }
                        arc.BorderColor = new SUICOLOR(51, 112, 195, 255);
                    }

                    // Geometry is set after the branch so all three kinds of segment share the
                    // same box, angles and stroke.
                    arc.X = x;
                    arc.Y = y;
                    arc.Width = Width;
                    arc.Height = Height;
                    arc.StartAngle = cursor_angle_offset;
                    arc.SweepAngle = angle_width;
                    arc.BorderWidth = 12;
                    arc.LineCap = LineCap.QESUI_LC_FLAT;
                }
                return true;
            }
        }
    }
}
