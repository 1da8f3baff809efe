/*
 * Declares binary encoding kinds, where ENCODE_NORMAL aliases ENCODE_NONE (both 0) and ENCODE_QFP
 * is 1. Profile-switch error codes run from 0 to 3.
 */
using QECommon;
using QESUI;
using System.Collections.Concurrent;

namespace QEService
{
    public enum BinaryEncodeType
    {
        ENCODE_NONE,
        ENCODE_QFP,
        ENCODE_NORMAL = ENCODE_NONE,
    }

    public enum ProfileSwitchError
    {
        PROFILE_ACTIVED,
        PROFILE_NOT_FOUND,
        PROFILE_INVALID_ID,
        PROFILE_NOT_READY,
    }
}
