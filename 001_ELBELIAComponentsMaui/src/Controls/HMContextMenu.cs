/*
 * Platform-neutral side of the context menu: it holds the view to show, sizes itself to that
 * view's requested size and passes showing and closing to the platform methods. Show sets bOpend,
 * and OnClosed clears it.
 */
using System;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Graphics;
using ELBELIA.Debug;

namespace ELBELIA.Components.Maui.Controls
{
    public partial class HMContextMenu : ContentView
    {
        public Action HideTransition;
        public bool HasHideTransition { get; set; }
        public bool bOpend { get; private set; }
        
        public event EventHandler<object> Closed;

		/// <summary>
		/// Wired to the native flyout's Closed event; Content is cleared only after Closed
		/// subscribers have run.
		/// </summary>
		void OnClosed(object sender , object e)
		{
			bOpend = false;

			Closed?.Invoke( sender , e );
            this.Content = null;
		}

        public void SetView(View view)
        {
            this.Content = view;
            // These bindings keep the requested size, and so MeasureOverride's result, in step
            // with the view.
            this.SetBinding(WidthRequestProperty, new Binding("WidthRequest", source: view));
            this.SetBinding(HeightRequestProperty, new Binding("HeightRequest", source: view));
        }

        public void Show(View anchor, ContextMenuDirection eDirection, Point location = default)
        {
            HMDebug.Verify(!bOpend);
            
            // Constraints are ignored, so a view requesting 200 by 120 measures as 200 by 120.
            MeasureOverride(double.PositiveInfinity, double.PositiveInfinity);
            bOpend = PlatformShow(anchor, eDirection, location);
        }

        public void Close()
        { 
            if (bOpend)
            {
                PlatformClose();
            }
        }

        protected override Size MeasureOverride(double widthConstraint, double heightConstraint)
        {
            DesiredSize = new Size(WidthRequest , HeightRequest);
            return DesiredSize;
        }
    }
}
