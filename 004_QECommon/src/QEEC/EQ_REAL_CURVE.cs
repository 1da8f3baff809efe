/*
 * An EQ curve held as two float arrays, one per axis.
 */
namespace QEEC
{
    public struct EQ_REAL_CURVE
    {
        public float[] axisX;
        public float[] axisY;
    }
};
