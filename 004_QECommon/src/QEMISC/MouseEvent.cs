/*
 * Mouse button down and up and wheel direction events, numbered from zero.
 */
namespace QEMISC
{
    public enum MouseEvent
    {
        LBUTTON_DOWN,
        LBUTTON_UP,
        RBUTTON_DOWN,
        RBUTTON_UP,
        MBUTTON_DOWN,
        MBUTTON_UP,
        WHEEL_UP,
        WHEEL_DOWN
    }
}
