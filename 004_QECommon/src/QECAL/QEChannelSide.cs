/*
 * Left is 0 and right 1, one below CalibrationMode.
 */
namespace QECAL
{
    public enum QEChannelSide
    {
        QE_SIDE_LEFT = 0,
        QE_SIDE_RIGHT,
    }
}
