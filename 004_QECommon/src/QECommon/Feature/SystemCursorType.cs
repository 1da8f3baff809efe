/*
 * System cursor kinds with explicit codes 0 to 5, so reordering them keeps their values.
 */
namespace QECommon.Feature
{
    public enum SystemCursorType
    {
        ARROW = 0x0,
        IBEAM = 0x1,
        CROSS = 0x2,

        HAND = 0x3,
        NOT_ALLOWED = 0x4,
        DRAG_COPY = 0x5,
    }
}
