
/*
 * App cursor kinds for hovering, dragging, cutting and stretching, numbered from zero.
 */
namespace QECommon.Feature
{
    public enum AppCursorType
    {
        HAND_HOVER,
        HAND_DRAGING,
        CUT,
        STRETCH_LEFT_RIGHT,
        STRETCH_LEFT,
        STRETCH_RIGHT
    }
}
