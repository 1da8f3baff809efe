/*
 * Gives the head-tracking spatial sound feature another name and adds no members.
 */
namespace QECommon.Feature;

public class HXSurroundAndDTSWithHeartbeatFeature : HX3DAndDTSWithHeadTrackingFeature
{
}
