/*
 * Extension helpers for MAUI elements. They sum layout positions up the parent chain, find an
 * ancestor by name or by StyleId, compute the midpoints of a view's sides, and reduce a brush to a
 * single color.
 */
using SkiaSharp;

namespace ELBELIA.Components.Maui.Controls
{
    public static class Extenstions
    {
        /// <summary>
        /// Adds each ancestor's X/Y to the element's own position, but stops before pRootElement,
        /// so the root's own offset is never added. pRootElement must be an ancestor, or null to
        /// walk to the top. Scroll offsets are subtracted: a child at X=10 inside a ScrollView at
        /// X=5 scrolled by 30 yields 10+5-30 = -15.
        /// </summary>
        public static Point GetRelativeLocation(this VisualElement element, VisualElement? pRootElement = null)
        {
            double x = element.X;
            double y = element.Y;
            VisualElement? pParent = element.Parent as VisualElement;
            while (pParent != pRootElement)
            {
                Debug.HMDebug.Verify(pParent != null);
                x += pParent.X;
                y += pParent.Y;
                ScrollView? pScrollView = pParent as ScrollView;
                if (pScrollView != null)
                {
                    x -= pScrollView.ScrollX;
                    y -= pScrollView.ScrollY;
                }

                pParent = pParent.Parent as VisualElement;
            }

            return new Point(x, y);
        }

        /// <summary>
        /// At each ancestor, the name lookup uses that ancestor's name scope. The first match can
        /// therefore be any element named there, not necessarily the ancestor itself.
        /// </summary>
        public static VisualElement? GetParentVisualElementByName(this VisualElement? element, string name)
        {
            VisualElement? pParent = element.Parent as VisualElement;
            while (pParent != null)
            {
                VisualElement? pResult = pParent.FindByName<VisualElement>(name);
                if (pResult != null)
                {
                    return pResult;
                }

                pParent = pParent.Parent as VisualElement;
            }

            return null;
        }

        /// <summary>
        /// The points are midpoints of a rectangle whose top-left corner is at the offset. With
        /// width 100, height 40 and offset (10,20): top (60,20), left (10,40), right (110,40),
        /// bottom (60,60).
        /// </summary>
        public static (Point TopCenter, Point LeftCenter, Point RightCenter, Point BottomCenter) GetViewRectangleSideCenters(this View view, double xOffset, double yOffset)
        {
            return (new Point(xOffset + (view.Width / 2), yOffset),
                    new Point(xOffset, yOffset + (view.Height / 2)),
                    new Point(xOffset + view.Width, yOffset + (view.Height / 2)),
                    new Point(xOffset + (view.Width / 2), yOffset + view.Height));
        }

        /// <summary>
        /// An ancestor matches only if it is of type T and is a VisualElement whose StyleId equals
        /// name. Otherwise the result is null.
        /// </summary>
        public static T? FindAncestor<T>(this Element element, string name) where T : Element
        {
            var parent = element.Parent;

            while (parent != null)
            {
                if (parent is T typedParent)
                {
                    if (typedParent is VisualElement visualElement && visualElement.StyleId == name)
                    {
                        return typedParent;
                    }
                }

                parent = parent.Parent;
            }

            return default;
        }

        /// <summary>
        /// A gradient brush yields its first stop's color. A gradient with no stops, and any other
        /// brush type, yields Transparent.
        /// </summary>
        public static Microsoft.Maui.Graphics.Color ToColor(this Brush brush)
        {
            return brush switch
            {
                SolidColorBrush solidColorBrush => solidColorBrush.Color,
                LinearGradientBrush linearGradientBrush => linearGradientBrush.GradientStops?.FirstOrDefault()?.Color ?? Colors.Transparent,
                RadialGradientBrush radialGradientBrush => radialGradientBrush.GradientStops?.FirstOrDefault()?.Color ?? Colors.Transparent,
                _ => Colors.Transparent
            };
        }
    }
}
