/*
 * Declares profile notification delegates and DEVICE_PROFILE_NOTIFY, which groups the copy,
 * removal and data-change handlers. The pFinished argument of OnProfileDataChanged defaults to
 * null when omitted, so an implementation calling it needs a null check.
 */
using QECommon;
using QEMISC;
using System;
using System.Collections.Concurrent;

namespace QEService
{
    public delegate void OnProfileSwitchFail(in PROFILE_SWITCH_FAIL info);

    public delegate void OnProfileDataChanged(string productName, bool bModify , Action<string> pFinished = null);
    public delegate void OnProfileRemoved(PROPERTY_ITEM[] removeDatas);
    public delegate void OnProfileCopied(string destPath);

    public struct DEVICE_PROFILE_NOTIFY
    {
        public OnProfileCopied ProfileCopied;
        public OnProfileRemoved ProfileRemoved;
        public OnProfileDataChanged ProfileDataChanged;
    }
}
