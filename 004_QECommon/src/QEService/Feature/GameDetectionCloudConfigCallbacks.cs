/*
 * Groups two SetResp<STRING> callbacks for app-config and control-config changes.
 */
using QECommon;
using QEService;

namespace QEService.Feature;

internal struct GameDetectionCloudConfigCallbacks
{
    public SetResp<STRING> OnCloudAppConfigChanged;
    public SetResp<STRING> OnCloudControlConfigChanged;
}
