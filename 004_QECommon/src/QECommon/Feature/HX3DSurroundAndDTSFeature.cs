/*
 * Gives the head-tracking spatial sound feature another name and adds no members.
 */
namespace QECommon.Feature;

public class HX3DSurroundAndDTSFeature : HX3DAndDTSWithHeadTrackingFeature
{
}
