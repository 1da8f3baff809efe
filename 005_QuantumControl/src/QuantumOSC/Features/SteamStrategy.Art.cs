/*
 * Pairs a cached Steam art file path with the hash of its content; Empty marks a game that has no
 * art.
 */
#region

using System.IO;
using QECommon;

#endregion

namespace QuantumOSC.Features;

public sealed partial class SteamStrategy
{
    internal readonly record struct SteamArtInfo( string Path, string Hash )
    {
        public static SteamArtInfo Empty => new( string.Empty, string.Empty );
    }
}
