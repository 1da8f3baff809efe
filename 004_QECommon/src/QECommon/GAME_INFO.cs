using System.Runtime.InteropServices;
using System.Text.Json.Serialization;

namespace QECommon
{
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
    public struct GAME_INFO : ICustomMarshalType<GAME_INFO>, IEquatable<GAME_INFO>
    {
        [JsonInclude] public string Name;
        [JsonInclude] public string Path;
        [JsonInclude] public string[] RelocatePathList;
        [JsonInclude] public string LinkedProfileId;
        [JsonInclude] public string GamePlatform;
        [JsonInclude] public string ArtPath;
        [JsonInclude] public string ArtHash;
        [JsonInclude] public GameArtType ArtType;
        [JsonInclude] public long CreateTime;
        [JsonInclude] public bool ProfileEnabled;
        [JsonInclude] public bool Removed;
        [JsonInclude] public bool Uninstalled;

        public readonly int GetLength() => FieldMarshaler.Len(this);

        public readonly void MarshalValue(ref nint p) => FieldMarshaler.Write(this, ref p);

        public readonly GAME_INFO UnmarshalValue(ref nint p) => FieldMarshaler.Read<GAME_INFO>(ref p);

        public static bool operator ==(GAME_INFO left, GAME_INFO right) => left.Equals(right);

        public static bool operator !=(GAME_INFO left, GAME_INFO right) => !left.Equals(right);

        public override readonly bool Equals(object obj) => obj is GAME_INFO other && Equals(other);

        public override readonly int GetHashCode() => HashCode.Combine(Name, Path, LinkedProfileId, GamePlatform);

        public readonly bool Equals(GAME_INFO other)
        {
            return Name == other.Name && Path == other.Path && LinkedProfileId == other.LinkedProfileId
                && GamePlatform == other.GamePlatform && ArtPath == other.ArtPath && ArtHash == other.ArtHash
                && ArtType == other.ArtType && CreateTime == other.CreateTime && ProfileEnabled == other.ProfileEnabled
                && Removed == other.Removed && Uninstalled == other.Uninstalled
                && (RelocatePathList ?? []).SequenceEqual(other.RelocatePathList ?? []);
        }
    }
}
