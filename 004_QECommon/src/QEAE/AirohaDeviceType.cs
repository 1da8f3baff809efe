/*
 * The implicit values are UNKNOWN -1, HEADSET 0, EARBUDS 1 and DONGLE 2.
 */
using System.Text.Json.Serialization;

namespace QEAE
{
    public enum AirohaDeviceType
    {
        UNKNOWN = -1,
        HEADSET,
        EARBUDS,
        DONGLE
    }
}
