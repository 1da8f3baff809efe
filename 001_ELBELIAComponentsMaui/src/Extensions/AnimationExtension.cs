/*
 * Two extension methods build MAUI Animation objects that tween from a start value to a target and
 * hand each intermediate value to a callback. AnimationColorTo tweens the four colour channels
 * together. AnimationSizeTo combines three child animations over the same span: two write shared
 * width and height locals, and the third reads them to report a SizeF. Neither method starts
 * anything; the caller must commit the returned Animation for the callbacks to fire.
 */
using System;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace ELBELIA.Components.Maui.Extensions
{
    public static class AnimationExtension
    {
        public static Animation AnimationColorTo(this Color self, Color toColor, Easing easing, Action<Color> callback)
        {
            // The eased progress v runs from 0 to 1; for example, red going from 0.2 to 0.6 gives
            // 0.2 + 0.4 × 0.5 = 0.4 at v = 0.5.
            return new Animation(
                (v) =>
                {
                    // 将颜色差值切分成RGBA，根据动画插值得到中间颜色
                    double r = self.Red + (toColor.Red - self.Red) * v;
                    double g = self.Green + (toColor.Green - self.Green) * v;
                    double b = self.Blue + (toColor.Blue - self.Blue) * v;
                    double a = self.Alpha + (toColor.Alpha - self.Alpha) * v;
                    callback(new Color((float)r, (float)g, (float)b, (float)a));
                },
                0,
                1,
                easing
            );
        }

        public static Animation AnimationSizeTo(this SizeF self, Size toSize, Easing easing, Action<SizeF> callback)
        {
            // These locals are captured by all three child closures and are the only state they
            // share, so the callback sees the latest written width and height.
            float width = self.Width;
            float height = self.Height;
            Animation animation = new Animation();
            animation.Add(0, 1,
                new Animation(
                    (v) =>
                    {
                        // v arrives as a double between the start and target width, because toSize
                        // is a double-based Size, and it is narrowed to float here.
                        width = (float)v;
                    },
                    self.Width,
                    toSize.Width,
                    easing
                )
            );
            animation.Add(0, 1,
                new Animation(
                    (v) =>
                    {
                        height = (float)v;
                    },
                    self.Height,
                    toSize.Height,
                    easing
                )
            );
            // This child ignores its own v and only reports the captured width and height. Its
            // range of 0 to 1 just gives it the same timing as the other two children.
            animation.Add(0, 1,
                new Animation(
                    (v) =>
                    {
                        callback(new SizeF(width, height));
                    },
                    0,
                    1,
                    easing
                )
            );
            return animation;
        }
    }
}
