/*
 * Button content layouts, numbered explicitly from 1 to 6.
 */
using ELBELIA.Debug;
using SkiaSharp.Views.Maui;

namespace ELBELIA.Components.Maui.Controls;

public enum SimpleButtonType
{
    TEXT = 1,
    IMAGE = 2,
    TEXT_WITH_IMAGE = 3,
    IMAGE_WITH_TEXT = 4,
    LOTTIE_WITH_TEXT = 5,
    DYNAMIC_IMAGE_WITH_TEXT = 6
}
