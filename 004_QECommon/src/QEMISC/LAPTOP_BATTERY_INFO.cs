/*
 * Laptop battery reading holding the remaining amount as an unsigned integer.
 */
using System;

namespace QEMISC
{
    public struct LAPTOP_BATTERY_INFO
    {
        public UInt32 BatteryRemain;
    }
}
