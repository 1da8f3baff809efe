/*
 * Draws a horizontal two-colour progress bar by placing two full-size rounded bars and clipping
 * each through its own view. SIdle creates one Bar object per colour and two views that show their
 * graph resources. UpdateProgress then sizes the left view to the progress fraction and moves the
 * right view to start where the left one ends. The setters store width, height or progress on the
 * control and call the matching update on the current SIdle, so they work only after that state
 * has been entered. Progress is a fraction from 0 to 1, checked on every set.
 */
using QESUI;
using QECommon;

namespace QuantumControl.Controls
{
    public class SProgressBar : SUIClass<SProgressBar>
    {
        protected float m_Width = 0;
        protected float m_Height = 0;
        protected float m_Progress = 0;

        /// <summary>
        /// Values outside 0 to 1 fail the Verify here and again in UpdateProgress.
        /// </summary>
        public void SetProgress(float progress)
        {
            QEDebug.QE.Verify(progress >= 0.0f && progress <= 1.0f);
            m_Progress = progress;
            this.GetCurState<SIdle, CONSTRUCT_PARAM>().UpdateProgress();
        }

        /// <summary>
        /// Stores the width, then SIdle resizes both bars and redoes the progress split for the new
        /// width.
        /// </summary>
        public void SetWidth(float width)
        {
            m_Width = width;
            this.GetCurState<SIdle, CONSTRUCT_PARAM>().UpdateWidth();
        }

        /// <summary>
        /// A height change resizes the bars and views but leaves the progress widths unchanged.
        /// </summary>
        public void SetHeight(float height)
        {
            m_Height = height;
            this.GetCurState<SIdle, CONSTRUCT_PARAM>().UpdateHeight();
        }

        public struct CONSTRUCT_PARAM
        {
            public float Width;
            public float Height;
            public SUICOLOR LeftColor;
            public SUICOLOR RightColor;
        }

        /// <summary>
        /// A float parameter named "Progress" registered on the engine; values written through it
        /// go to SetProgress and its range check.
        /// </summary>
        public class Progress : SUIParamFloat32<Progress>
        {
            public static bool Register(SUIEngine engine)
            {
                return Bind(engine, "Progress", SetProgress, null);
            }

            private static void SetProgress(SProgressBar bar, float value)
            {
                bar.SetProgress(value);
            }
        }

        /// <summary>
        /// A single pill-shaped round rect; its owner shows it through a view rather than adding it
        /// directly.
        /// </summary>
        public class Bar : SUIClass<Bar>
        {
            private SUIRoundRect? m_pRect = null;

            public void SetWidth(float width)
            {
                QEDebug.QE.Verify(m_pRect is not null);
                m_pRect.Width = width;
            }

            public void SetHeight(float height)
            {
                QEDebug.QE.Verify(m_pRect is not null);
                m_pRect.Height = height;
                // A corner radius of half the height keeps both ends fully rounded as the height
                // changes.
                m_pRect.CornerRadius = height / 2.0f;
            }

            /// <summary>
            /// Separate from the outer CONSTRUCT_PARAM: it holds one colour per bar instead of a
            /// left and a right colour.
            /// </summary>
            public struct CONSTRUCT_PARAM
            { public float Width; public float Height; public SUICOLOR Color; }

            public class SIdle : SUIConstructState<SIdle, CONSTRUCT_PARAM>
            {
                protected override bool OnEnter(in CONSTRUCT_PARAM? pParam)
                {
                    QEDebug.QE.Verify(pParam.HasValue);
                    // Each Bar builds its rect only once; entering this state again would find
                    // m_pRect already set.
                    QEDebug.QE.Verify(Class.m_pRect == null);

                    Class.m_pRect = AddRoundRect(0, null);
                    if (Class.m_pRect == null)
                    {
                        QEDebug.Log.Error("Failed to create progress bar round rect.");
                        return false;
                    }

                    Class.m_pRect.Width = pParam.Value.Width;
                    Class.m_pRect.Height = pParam.Value.Height;
                    Class.m_pRect.FillColor = pParam.Value.Color;
                    Class.m_pRect.CornerRadius = pParam.Value.Height / 2.0f;
                    Class.m_pRect.BorderWidth = 0;

                    return true;
                }
            }
        }

        /// <summary>
        /// The window fields are the clipping views; the bar fields are the Bar objects whose graph
        /// resources those views display.
        /// </summary>
        public class SIdle : SUIConstructState<SIdle, CONSTRUCT_PARAM>
        {
            protected SUIView? m_pLeftWindow;
            protected SUIView? m_pRightWindow;
            protected Bar? m_pLeftBar;
            protected Bar? m_pRightBar;

            protected override bool OnEnter(in CONSTRUCT_PARAM? pParam)
            {
                QEDebug.QE.Verify(pParam != null);
                // Entry starts at half progress, replacing the field's initial 0.
                Class.m_Progress= 0.5f;
                Class.m_Width = pParam.Value.Width;
                Class.m_Height = pParam.Value.Height;

                // Both bars are full size; the views decide how much of each is visible.
                m_pLeftBar = AddObject<Bar, Bar.CONSTRUCT_PARAM>(Bar.ID, new Bar.CONSTRUCT_PARAM
                {
                    Width = Class.m_Width,
                    Height = Class.m_Height,
                    Color = pParam.Value.LeftColor
                });
                if (m_pLeftBar == null)
                {
                    QEDebug.Log.Error("Failed to create left progress bar.");
                    return false;
                }

                m_pRightBar = AddObject<Bar, Bar.CONSTRUCT_PARAM>(Bar.ID, new Bar.CONSTRUCT_PARAM
                {
                    Width = Class.m_Width,
                    Height = Class.m_Height,
                    Color = pParam.Value.RightColor
                });
                if (m_pRightBar == null)
                {
                    QEDebug.Log.Error("Failed to create right progress bar.");
                    return false;
                }

                m_pLeftWindow = AddView(0, null);
                if (m_pLeftWindow == null)
                {
                    QEDebug.Log.Error("Failed to create left progress bar view.");
                    return false;
                }

                // The view shows the bar's graph resource, so resizing the view clips the bar
                // instead of resizing it.
                m_pLeftWindow.Resource = m_pLeftBar.GetGraphResource();
                m_pLeftWindow.X = 0;
                m_pLeftWindow.Y = 0;

                m_pRightWindow = AddView(0, null);
                if (m_pRightWindow == null)
                {
                    QEDebug.Log.Error("Failed to create right progress bar view.");
                    return false;
                }

                m_pRightWindow.Resource = m_pRightBar.GetGraphResource();

                // UpdateWidth runs UpdateProgress, so both views get their progress-based widths
                // before entry returns. UpdateHeight then sets the heights, which UpdateProgress
                // does not touch.
                UpdateWidth();
                UpdateHeight();

                return true;
            }

            public void UpdateProgress()
            {
                QEDebug.QE.Verify(m_pLeftWindow != null);
                QEDebug.QE.Verify(m_pRightWindow != null);
                QEDebug.QE.Verify(Class.m_Progress >= 0.0f && Class.m_Progress <= 1.0f);
                // Example: width 200 and progress 0.5 give a left view 101 wide; at progress 0 the
                // view is still 1 wide.
                m_pLeftWindow.Width = Class.m_Progress * Class.m_Width + 1;

                // The right view starts where the left one ends, and OffsetX is set to the
                // negative of X. Continuing the example, X is 101, OffsetX is -101 and the width
                // is 200 − 101 + 2 = 101.
                m_pRightWindow.X = m_pLeftWindow.Width;
                m_pRightWindow.OffsetX = -m_pLeftWindow.Width;
                m_pRightWindow.Width = Class.m_Width - m_pRightWindow.X + 2;
            }

            public void UpdateWidth()
            {
                QEDebug.QE.Verify(m_pLeftBar != null);
                QEDebug.QE.Verify(m_pRightBar != null);
                QEDebug.QE.Verify(m_pLeftWindow != null);
                QEDebug.QE.Verify(m_pRightWindow != null);

                // The views are first set to full width; UpdateProgress then overwrites their
                // widths and the right view's position for the new width.
                m_pLeftWindow.Width = Class.m_Width;
                m_pRightWindow.Width = Class.m_Width;
                m_pLeftBar.SetWidth(Class.m_Width);
                m_pRightBar.SetWidth(Class.m_Width);
                UpdateProgress();
            }

            public void UpdateHeight()
            {
                QEDebug.QE.Verify(m_pLeftBar != null);
                QEDebug.QE.Verify(m_pRightBar != null);
                QEDebug.QE.Verify(m_pLeftWindow != null);
                QEDebug.QE.Verify(m_pRightWindow != null);

                // Each view is 2 taller than the bar it shows.
                m_pLeftWindow.Height = Class.m_Height + 2;
                m_pRightWindow.Height = Class.m_Height + 2;
                m_pLeftBar.SetHeight(Class.m_Height);
                m_pRightBar.SetHeight(Class.m_Height);
            }
        }
    }
}
