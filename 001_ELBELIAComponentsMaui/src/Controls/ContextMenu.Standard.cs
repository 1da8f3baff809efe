#if !WINDOWS
// The context menu's piece for platforms without a native flyout: the menu is shown in the MAUI view tree, above the anchor's page layout.
using ELBELIA.Debug;
using Microsoft.Maui.Layouts;

namespace ELBELIA.Components.Maui.Controls
{
    public partial class HMContextMenu : ContentView
    {
        private Layout m_pHost;
        public bool m_bHide;

        bool PlatformShow(View anchor, ContextMenuDirection eDirection, Microsoft.Maui.Graphics.Point location = default)
        {
            HMDebug.Verify(anchor != null);

            // The outermost layout above the anchor hosts the menu; the anchor's offset in it is summed on the way up.
            double x = 0, y = 0, offsetX = 0, offsetY = 0;
            for (Element pElement = anchor; pElement != null; pElement = pElement.Parent)
            {
                if (pElement is Layout pLayout && pElement != anchor)
                {
                    m_pHost = pLayout;
                    x = offsetX;
                    y = offsetY;
                }
                if (pElement is VisualElement pVisual)
                {
                    offsetX += pVisual.X + pVisual.TranslationX;
                    offsetY += pVisual.Y + pVisual.TranslationY;
                }
            }
            if (m_pHost == null)
            {
                return false;
            }

            x += location.X - (eDirection == ContextMenuDirection.LEFT ? WidthRequest : 0);
            y += location.Y - (eDirection == ContextMenuDirection.TOP ? HeightRequest : 0);
            ZIndex = int.MaxValue;
            if (m_pHost is AbsoluteLayout)
            {
                AbsoluteLayout.SetLayoutFlags(this, AbsoluteLayoutFlags.None);
                AbsoluteLayout.SetLayoutBounds(this, new Rect(x, y, WidthRequest, HeightRequest));
            }
            else
            {
                HorizontalOptions = LayoutOptions.Start;
                VerticalOptions = LayoutOptions.Start;
                TranslationX = x;
                TranslationY = y;
                if (m_pHost is Grid pGrid)
                {
                    Grid.SetRowSpan(this, Math.Max(1, pGrid.RowDefinitions.Count));
                    Grid.SetColumnSpan(this, Math.Max(1, pGrid.ColumnDefinitions.Count));
                }
            }
            m_pHost.Children.Add(this);
            return true;
        }

        void PlatformClose()
        {
            // As the flyout's closing does: the hide transition runs first and closes the menu again when it ends.
            if (HasHideTransition && !m_bHide)
            {
                m_bHide = true;
                HMDebug.Verify(HideTransition != null);
                HideTransition();
                return;
            }

            m_bHide = false;
            m_pHost?.Children.Remove(this);
            m_pHost = null;
            OnClosed(this, null);
        }
    }
}
#endif
