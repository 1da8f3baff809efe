/*
 * Callbacks a SOTA manager client receives when status, download percent, availability,
 * auto-update, error code, version, release-notes flag or upgrade mode change.
 */
using System;

namespace QECommon.Feature
{
    public interface ISOTAManagerClientListened
    {
        void OnSOTAStatusChanged(SOTAManager.SOTAStatus value);
        void OnSOTADownloadPercentChanged(int value);
        void OnSOTAAvailableChanged(Boolean value);
        void OnSOTAAutoUpdateChanged(Boolean value);
        void OnSOTAErrorCodeChanged(SOTAManager.SOTAErrorCode value);
        void OnSOTAVersionChanged(SOTAVersion value);
        void OnSOTAFullReleaseNotesChanged(Boolean value);
        void OnSOTAModeChanged(UpgradeMode value);
    }
}
