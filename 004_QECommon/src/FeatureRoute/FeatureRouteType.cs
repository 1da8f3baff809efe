/*
 * Unknown is 0, so a default value means no route.
 */
namespace FeatureRoute
{
    public enum FeatureRouteType
    {
        TYPE_UNKNOWN = 0,
        TYPE_BS_CONTROL = 1,
        TYPE_GCL_CONTROL = 2,
    }
}
