/*
 * Gives the head-tracking spatial feature another name and adds no members.
 */
namespace QECommon.Feature;

public class AESurroundFeature : AESpatialWithHeadTrackingFeature
{
}
