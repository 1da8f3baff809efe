/*
 * Declares OSCQ950Feature as an internal subclass that adds nothing to OSCProductFeature.
 */
namespace QECommon.Feature
{
    internal class OSCQ950Feature : OSCProductFeature
    {

    }
}
