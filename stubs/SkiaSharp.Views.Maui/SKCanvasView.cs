// Stand-in for SkiaSharp.Views.Maui: draws the view into a raster SKSurface of its size on each invalidation.
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace SkiaSharp.Views.Maui
{
    public enum SKTouchAction { Entered, Pressed, Moved, Released, Cancelled, Exited, WheelChanged }

    public class SKPaintSurfaceEventArgs : EventArgs
    {
        public SKPaintSurfaceEventArgs(SKSurface surface, SKImageInfo info)
        {
            Surface = surface;
            Info = info;
        }

        public SKSurface Surface { get; }
        public SKImageInfo Info { get; }
    }

    public class SKTouchEventArgs : EventArgs
    {
        public SKTouchEventArgs(long id, SKTouchAction type, SKPoint location, bool inContact)
        {
            Id = id;
            ActionType = type;
            Location = location;
            InContact = inContact;
        }

        public long Id { get; }
        public SKTouchAction ActionType { get; }
        public SKPoint Location { get; }
        public bool InContact { get; }
        public bool Handled { get; set; }
    }

    public static class Extensions
    {
        public static SKColor ToSKColor(this Color color)
        {
            color.ToRgba(out byte r, out byte g, out byte b, out byte a);
            return new SKColor(r, g, b, a);
        }

        public static SKPoint ToSKPoint(this Point point) => new SKPoint((float)point.X, (float)point.Y);
    }
}

namespace SkiaSharp.Views.Maui.Controls
{
    public class SKCanvasView : View
    {
        public static readonly BindableProperty IgnorePixelScalingProperty = BindableProperty.Create(nameof(IgnorePixelScaling), typeof(bool), typeof(SKCanvasView), false);
        public static readonly BindableProperty EnableTouchEventsProperty = BindableProperty.Create(nameof(EnableTouchEvents), typeof(bool), typeof(SKCanvasView), false);

        public event EventHandler<SKPaintSurfaceEventArgs> PaintSurface;
        public event EventHandler<SKTouchEventArgs> Touch;

        public bool IgnorePixelScaling
        {
            get => (bool)GetValue(IgnorePixelScalingProperty);
            set => SetValue(IgnorePixelScalingProperty, value);
        }

        public bool EnableTouchEvents
        {
            get => (bool)GetValue(EnableTouchEventsProperty);
            set => SetValue(EnableTouchEventsProperty, value);
        }

        /// <summary>Paints the view now: a raster surface of its size (one pixel a unit) is handed to the PaintSurface handlers.</summary>
        public void InvalidateSurface()
        {
            // SkiaSharp's view scales its surface by the display density unless IgnorePixelScaling
            // is set. This stub always uses one pixel per unit and never reads IgnorePixelScaling.
            // For example, a view of 100.4 by 50 units gets a surface of 101 by 50 pixels.
            int width = (int)Math.Ceiling(Width), height = (int)Math.Ceiling(Height);
            if (width <= 0 || height <= 0 || PaintSurface == null)
                return;

            var info = new SKImageInfo(width, height, SKImageInfo.PlatformColorType, SKAlphaType.Premul);
            using var surface = SKSurface.Create(info);
            surface.Canvas.Clear(SKColors.Transparent);
            // The PaintSurface handlers run here, synchronously, before InvalidateSurface returns.
            // SkiaSharp's InvalidateSurface only asks for a redraw that the platform carries out
            // later.
            OnPaintSurface(new SKPaintSurfaceEventArgs(surface, info));
            surface.Canvas.Flush();
        }

        protected virtual void OnPaintSurface(SKPaintSurfaceEventArgs e) => PaintSurface?.Invoke(this, e);

        /// <summary>Raises a touch that the caller sends (the platform's pointer input on a device).</summary>
        public void OnTouch(SKTouchEventArgs e)
        {
            if (EnableTouchEvents)
                Touch?.Invoke(this, e);
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            InvalidateSurface();
        }
    }
}
