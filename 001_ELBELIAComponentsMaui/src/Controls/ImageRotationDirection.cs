/*
 * Two rotation directions for an image: clockwise or counter-clockwise.
 */
using ELBELIA.Debug;
using SkiaSharp.Views.Maui;

namespace ELBELIA.Components.Maui.Controls;

public enum ImageRotationDirection
{
    CLOCKWISE,
    COUNTER_CLOCKWISE
}
