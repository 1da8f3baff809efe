using System.Runtime.InteropServices;
using System.Text.Json.Serialization;

namespace QECommon
{
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
    public struct HX_ROOM_TYPE
    {
        [JsonInclude] public RoomType eRoomType;

        public readonly bool Valid()
        {
            return Enum.IsDefined(eRoomType);
        }
    }
}
