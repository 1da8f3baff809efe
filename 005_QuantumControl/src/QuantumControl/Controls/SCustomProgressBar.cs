/*
 * Draws a semicircular progress gauge from two arcs that share one centre and split 180 degrees
 * between them, plus a rotating cursor that can be switched on at construction. The outer SIdle
 * state builds a disabled stub rect, a view holding a Bar object and a locator holding a Cursor,
 * then draws progress 0. The public setters reach that state through GetCurState, so they only
 * work once the control has entered SIdle. That state passes progress to Bar, which resizes both
 * arcs, and turns the cursor locator itself. Progress runs from 0 to 100, since 100 maps to the
 * full 180 degrees.
 */
using QESUI;
using QECommon;

namespace QuantumControl.Controls
{
    public class SCustomProgressBar : SUIClass<SCustomProgressBar>
    {
        protected float m_Progress = 0;

        /// <summary>
        /// Passes the value to the current SIdle state, which stores it, updates both arcs and,
        /// when enabled, the cursor.
        /// </summary>
        public void SetProgress(float progress)
        {
            this.GetCurState<SIdle, CONSTRUCT_PARAM>().UpdateProgress(progress);
        }

        /// <summary>
        /// Restyles both arcs with new colours and one shared stroke width; the cursor is not
        /// affected.
        /// </summary>
        public void SetBarStyle(SUICOLOR leftColor, SUICOLOR rightColor, uint barWidth)
        {
            this.GetCurState<SIdle, CONSTRUCT_PARAM>().SetBarStyle(leftColor, rightColor, barWidth);
        }

        /// <summary>
        /// Construction input for the outer SIdle. It is also passed unchanged to Bar's SIdle,
        /// whose CONSTRUCT_PARAM resolves to this struct because Bar declares none.
        /// </summary>
        public struct CONSTRUCT_PARAM
        {
            public bool CursorVisible;
            public uint BorderWidth;
            public SUICOLOR LeftColor;
            public SUICOLOR RightColor;

            /// <summary>
            /// Defaults: cursor hidden, stroke width 5, left arc white and right arc grey.
            /// </summary>
            public CONSTRUCT_PARAM()
            {
                CursorVisible = false;
                BorderWidth = 5;
                LeftColor = new SUICOLOR(255, 255, 255);
                RightColor = new SUICOLOR(100, 100, 100);
            }
        }

        public class SIdle : SUIConstructState<SIdle, CONSTRUCT_PARAM>
        {
            /// <summary>
            /// Copied from CursorVisible at entry; UpdateProgress reads it, so it must be set
            /// before the first UpdateProgress call.
            /// </summary>
            protected bool m_bCursorVisible;
            protected SUILocator? m_pCursorLocator;
            /// <summary>
            /// Cleared in OnLeave so the Verify in OnEnter holds when the state is entered again.
            /// </summary>
            private Bar? m_pBar = null;

            /// <summary>
            /// A small white round rect placed inside the cursor locator; the outer state turns it
            /// by setting the locator's Angle.
            /// </summary>
            private class Cursor : SUIClass<Cursor>
            {
                public class SIdle : SUIConstructState<SIdle, EmptyParam>
                {
                    protected override bool OnEnter(in EmptyParam? pParam)
                    {
                        SUIRoundRect? pRound = AddRoundRect(0, null);
                        if (pRound is null)
                        {
                            QEDebug.Log.Error("Failed to create custom progress bar cursor rect.");
                            return false;
                        }

                        pRound.X = 76;
                        pRound.Y = -1;
                        pRound.Width = 8;
                        pRound.Height = 2;
                        pRound.CornerRadius = 1;
                        pRound.BorderWidth = 0;
                        pRound.FillColor = new SUICOLOR(255, 255, 255);

                        return true;
                    }
                }
            }

            /// <summary>
            /// Holds the two arcs: the left sweeps with progress and the right covers the
            /// remainder, so together they always span 180 degrees.
            /// </summary>
            private class Bar : SUIClass<Bar>
            {
                protected SUIArc? m_pLeftArc;
                protected SUIArc? m_pRightArc;

                public void UpdateProgress(float progress)
                {
                    QEDebug.QE.Verify(m_pLeftArc is not null);
                    QEDebug.QE.Verify(m_pRightArc is not null);

                    // Maps 0 to 100 onto 0 to 180 degrees. Example: progress 25 gives 45, so the
                    // left arc sweeps -45 from its start of 180 and the right arc sweeps 135 from
                    // 0, and 45 plus 135 makes the full half circle.
                    float currentAngle = 1.8f * progress;
                    m_pLeftArc.SweepAngle = -currentAngle;
                    m_pRightArc.SweepAngle = 180 - currentAngle;
                }

                /// <summary>
                /// Only stroke colour and width change; the sweeps stay as the last UpdateProgress
                /// left them.
                /// </summary>
                public void SetBarStyle(SUICOLOR leftColor, SUICOLOR rightColor, uint barWidth)
                {
                    QEDebug.QE.Verify(m_pLeftArc is not null);
                    QEDebug.QE.Verify(m_pRightArc is not null);
                    m_pLeftArc.BorderColor = leftColor;
                    m_pLeftArc.BorderWidth = barWidth;
                    m_pRightArc.BorderColor = rightColor;
                    m_pRightArc.BorderWidth = barWidth;
                }

                public class SIdle : SUIConstructState<SIdle, CONSTRUCT_PARAM>
                {
                    /// <summary>
                    /// Both arcs get the same 160 by 160 box at the same position, so they share a
                    /// centre and differ only in colour, start angle and sweep.
                    /// </summary>
                    protected override bool OnEnter(in CONSTRUCT_PARAM? pParam)
                    {
                        QEDebug.QE.Verify(pParam != null);

                        // The arcs are stored on the Bar instance (Class) so Bar's UpdateProgress
                        // and SetBarStyle can reach them after construction.
                        Class.m_pLeftArc = AddArc(0, null);
                        if (Class.m_pLeftArc is null)
                        {
                            QEDebug.Log.Error("Failed to create custom progress bar left arc.");
                            return false;
                        }

                        Class.m_pRightArc = AddArc(0, null);
                        if (Class.m_pRightArc is null)
                        {
                            QEDebug.Log.Error("Failed to create custom progress bar right arc.");
                            return false;
                        }

                        Class.m_pLeftArc.X = 10;
                        Class.m_pLeftArc.Y = -81;
                        Class.m_pLeftArc.Width = 160;
                        Class.m_pLeftArc.Height = 160;
                        Class.m_pLeftArc.BorderColor = pParam.Value.LeftColor;
                        Class.m_pLeftArc.BorderWidth = pParam.Value.BorderWidth;
                        Class.m_pLeftArc.LineCap = LineCap.QESUI_LC_FLAT;
                        // Both sweeps start at zero; the outer state's closing UpdateProgress(0)
                        // sets the real values.
                        Class.m_pLeftArc.StartAngle = 180;
                        Class.m_pLeftArc.SweepAngle = 0;

                        Class.m_pRightArc.X = 10;
                        Class.m_pRightArc.Y = -81;
                        Class.m_pRightArc.Width = 160;
                        Class.m_pRightArc.Height = 160;
                        Class.m_pRightArc.BorderColor = pParam.Value.RightColor;
                        Class.m_pRightArc.BorderWidth = pParam.Value.BorderWidth;
                        Class.m_pRightArc.LineCap = LineCap.QESUI_LC_FLAT;
                        Class.m_pRightArc.StartAngle = 0;
                        Class.m_pRightArc.SweepAngle = 0;

                        return true;
                    }
                }
            }

            /// <summary>
            /// Order matters: the cursor flag and both children must exist before the closing
            /// UpdateProgress(0), which verifies the bar and the locator. If creating a child
            /// fails, the method returns false before any progress is drawn.
            /// </summary>
            protected override bool OnEnter(in CONSTRUCT_PARAM? pParam)
            {
                QEDebug.QE.Verify(pParam != null);

                SUIRect? pStubBackgroundRect = AddRect(0, null);
                if (pStubBackgroundRect is null)
                {
                    QEDebug.Log.Error("Failed to create custom progress bar stub rect.");
                    return false;
                }

                pStubBackgroundRect.Y = 2;
                pStubBackgroundRect.Enable = false;

                m_bCursorVisible = pParam.Value.CursorVisible;

                SUIView? pView = AddView(Bar.ID, pParam.Value, 0, null);
                if (pView is null)
                {
                    QEDebug.Log.Error("Failed to create custom progress bar view.");
                    return false;
                }

                QEDebug.QE.Verify(m_pBar == null);
                // Keeps a direct reference to the Bar object behind the view, so progress and
                // style calls need not go through the view.
                m_pBar = pView.GetClassResource<Bar>();

                m_pCursorLocator = AddLocator(Cursor.ID, 0, null);
                if (m_pCursorLocator is null)
                {
                    QEDebug.Log.Error("Failed to create custom progress bar cursor locator.");
                    return false;
                }

                pView.X = 0; pView.Y = 92; pView.Width = 180; pView.Height = 86;
                // Sets initial visibility from the flag; with the cursor visible, the
                // UpdateProgress(0) below disables it again because progress is 0.
                m_pCursorLocator.Enable = m_bCursorVisible;
                m_pCursorLocator.X = 90;
                m_pCursorLocator.Y = 91;

                UpdateProgress(0);

                return true;
            }

            protected override void OnLeave()
            {
                m_pBar = null;
            }

            /// <summary>
            /// Stores the value on the control and resizes the arcs, then updates the cursor only
            /// if it was enabled at construction; a hidden cursor stays disabled at every value.
            /// </summary>
            public void UpdateProgress(float progress)
            {
                QEDebug.QE.Verify(m_pBar is not null);
                QEDebug.QE.Verify(m_pCursorLocator is not null);

                Class.m_Progress = progress;

                m_pBar.UpdateProgress(progress);

                if (m_bCursorVisible)
                {
                    float currentAngle = 1.8f * progress;
                    // The cursor is hidden at exactly 0 and exactly 100 and shown at anything in
                    // between.
                    m_pCursorLocator.Enable = !(progress == 0 || progress == 100);
                    // The angle runs from -180 at progress 0 to 0 at 100; progress 25 gives -(180
                    // - 45) = -135.
                    m_pCursorLocator.Angle = -(180 - currentAngle);
                }
            }

            public void SetBarStyle(SUICOLOR leftColor, SUICOLOR rightColor, uint barWidth)
            {
                QEDebug.QE.Verify(m_pBar is not null);
                m_pBar.SetBarStyle(leftColor, rightColor, barWidth);
            }
        }
    }
}
