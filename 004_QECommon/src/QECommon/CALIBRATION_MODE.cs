/*
 * Wraps one CalibrationMode in a packed struct, with Set writing and Get reading that field.
 */
using System.Runtime.InteropServices;

namespace QECommon
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct CALIBRATION_MODE
    {
        public CalibrationMode eValue;

        /// <summary>
        /// Takes the value by in reference; the enum value is copied into eValue.
        /// </summary>
        public void Set(in CalibrationMode value)
        {
            eValue = value;
        }

        public readonly CalibrationMode Get()
        {
            return eValue;
        }
    }
}
