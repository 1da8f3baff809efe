/*
 * Enumerates the cross-control kinds, with zero reserved for an unknown type.
 */
namespace CrossControl
{
    public enum CrossControlType
    {
        TYPE_UNKNOWN = 0,
        TYPE_BS_CONTROL = 1,
    }
}
