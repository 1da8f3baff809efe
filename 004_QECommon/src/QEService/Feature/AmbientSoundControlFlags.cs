/*
 * Byte-sized flag set for ambient sound modes; OFF takes bit 0x01 rather than zero.
 */
using System;

namespace QEService.Feature
{
    [Flags]
    public enum AmbientSoundControlFlags : byte
    {
        OFF = 0x01,
        ANC = 0x02,
        AMBIENT_AWARE = 0x04,
        TALK_THROUGH = 0x08
    }
}
