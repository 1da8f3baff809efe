/*
 * Wraps one base station control mode in a packed struct that JSON includes.
 */
using System.Runtime.InteropServices;
using System.Text.Json.Serialization;
using static FeatureRoute.FRBSControlFeature;

namespace QECommon
{
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
    public struct CONTROL_MODE
    {
        [JsonInclude] public BSControlMode Mode;
    }
}
