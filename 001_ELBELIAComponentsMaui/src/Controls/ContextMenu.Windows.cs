/*
 * Windows side of the context menu: the menu's MAUI content becomes a native view hosted in a
 * WinUI Flyout, which is built on the first show and reused after that, and is anchored to the
 * native form of the given view. The requested direction chooses the flyout placement. With a hide
 * transition enabled, closing takes two passes: the first Closing is cancelled while the
 * transition runs, and the next one is let through.
 */
using ELBELIA.Debug;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Platform;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Style = Microsoft.UI.Xaml.Style;
using Setter = Microsoft.UI.Xaml.Setter;
using FlyoutBase = Microsoft.UI.Xaml.Controls.Primitives.FlyoutBase;

namespace ELBELIA.Components.Maui.Controls
{
    public partial class HMContextMenu : ContentView
    {
        /// <summary>
        /// Created on the first PlatformShow and kept; its Closed and Closing handlers are attached
        /// only then, so they are never added twice.
        /// </summary>
        private Microsoft.UI.Xaml.Controls.Flyout m_pContainer;
        private FrameworkElement m_pPlatformAnchor;
        /// <summary>
        /// Shared by every menu instance and built once in the static constructor.
        /// </summary>
        private static readonly Style m_FlyoutStyle;

        static HMContextMenu()
        {
            // Strips the presenter's margin, padding, border, size caps, background and shadow, so
            // the flyout shows only the menu's own view at that view's size.
            m_FlyoutStyle = new Style(typeof(FlyoutPresenter));
            m_FlyoutStyle.Setters.Add(new Setter(FrameworkElement.MarginProperty, new Microsoft.UI.Xaml.Thickness(0)));
            m_FlyoutStyle.Setters.Add(new Setter(Control.PaddingProperty, new Microsoft.UI.Xaml.Thickness(0)));
            m_FlyoutStyle.Setters.Add(new Setter(Microsoft.UI.Xaml.Controls.Control.BorderThicknessProperty, new Microsoft.UI.Xaml.Thickness(0)));
            m_FlyoutStyle.Setters.Add(new Setter(FrameworkElement.MaxWidthProperty, double.PositiveInfinity));
            m_FlyoutStyle.Setters.Add(new Setter(FrameworkElement.MaxHeightProperty, double.PositiveInfinity));
            m_FlyoutStyle.Setters.Add(new Setter(Microsoft.UI.Xaml.Controls.Control.BackgroundProperty, new Microsoft.UI.Xaml.Media.SolidColorBrush(Colors.Transparent.ToWindowsColor())));
            m_FlyoutStyle.Setters.Add(new Setter(FlyoutPresenter.IsDefaultShadowEnabledProperty, false));

        }


        /// <summary>
        /// Set when a Closing was cancelled to play the hide transition; the next Closing finds it
        /// set, clears it and lets the flyout close.
        /// </summary>
        public bool m_bHide;
        private void OnClosing(FlyoutBase sender, FlyoutBaseClosingEventArgs args)
        {
            // Without a hide transition every close goes through at once.
            if (!this.HasHideTransition)
            {
                return;
            }

            if (!m_bHide)
            {
                // The flyout stays open while HideTransition runs.
                args.Cancel = true;
                m_bHide = true;

                HMDebug.Verify(sender is Flyout);
                HMDebug.Verify(this.HideTransition != null);
                HideTransition();
                
                return;
            }
            else
            {
                m_bHide = false;
            }
        }

        bool PlatformShow(View anchor, ContextMenuDirection eDirection, Microsoft.Maui.Graphics.Point location = default)
        {
            HMDebug.Verify(anchor.Handler != null);
            var context = anchor.Handler.MauiContext;
            HMDebug.Verify(context != null);
            
            // Converted on each call, but handed to the flyout only when the flyout is first
            // created.
            var content = this.ToPlatform(context);
            m_pPlatformAnchor = anchor.ToPlatform(context);
            if (m_pContainer == null)
            {
                this.m_pContainer = new Microsoft.UI.Xaml.Controls.Flyout() { FlyoutPresenterStyle = m_FlyoutStyle};
                this.m_pContainer.AllowFocusOnInteraction = true;
                // Animations and the light-dismiss overlay are off, and the flyout may extend past
                // the root window bounds.
                this.m_pContainer.AreOpenCloseAnimationsEnabled = false;
                this.m_pContainer.ShouldConstrainToRootBounds = false;
                this.m_pContainer.LightDismissOverlayMode = LightDismissOverlayMode.Off;
                this.m_pContainer.Content = content;

                this.m_pContainer.Closed += OnClosed;
                this.m_pContainer.Closing += OnClosing;
            }

            var showOptions = new FlyoutShowOptions()
            {
                Placement = GetFlyoutPlacementMode(eDirection)
            };
            this.m_pContainer.ShowAt(m_pPlatformAnchor, showOptions);
            return true;
        }

        void PlatformClose()
        {
            HMDebug.Verify(this.m_pContainer != null);
            this.m_pContainer.Hide();
        }

        FlyoutPlacementMode GetFlyoutPlacementMode(ContextMenuDirection eDirection)
        {
            // Each direction opens the flyout on that side of the anchor with one edge aligned;
            // for example, LEFT gives LeftEdgeAlignedTop, which places the flyout left of the
            // anchor with the tops lined up.
            if(eDirection == ContextMenuDirection.LEFT)
            {
                return ( FlyoutPlacementMode.LeftEdgeAlignedTop);
            }
            else if(eDirection == ContextMenuDirection.RIGHT)
            {
                return ( FlyoutPlacementMode.RightEdgeAlignedTop);
            }
            else if(eDirection == ContextMenuDirection.TOP)
            {
                return ( FlyoutPlacementMode.TopEdgeAlignedLeft);
            }
            else if(eDirection == ContextMenuDirection.BOTTOM)
            {
                return ( FlyoutPlacementMode.BottomEdgeAlignedLeft);
            }
            else
            {
                // Any other value fails the debug check and falls back to plain Bottom placement.
                HMDebug.Verify(false);
                return (FlyoutPlacementMode.Bottom);
            }
        }
    }
}
