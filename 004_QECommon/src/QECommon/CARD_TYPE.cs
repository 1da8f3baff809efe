/*
 * Wraps a CardType enum in a packed struct, used as the Type field of CARD_INFO.
 */
using System.Runtime.InteropServices;
using System.Text.Json.Serialization;

namespace QECommon
{
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
    public struct CARD_TYPE
    {
        [JsonInclude] public CardType eValue;
    }
}
