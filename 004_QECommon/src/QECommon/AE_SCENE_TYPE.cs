/*
 * Wraps a RoomType in a packed struct, checks that a RoomType is a named value and maps room types
 * onto QESE audio scenes.
 */
using System.Runtime.InteropServices;
using System.Text.Json.Serialization;

namespace QECommon
{
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
    public struct AE_SCENE_TYPE
    {
        [JsonInclude] public RoomType eType;

        public static bool Valid(RoomType type)
        {
            // Enum.IsDefined is true only for a named RoomType, so a cast number such as
            // (RoomType)99 fails.
            return Enum.IsDefined(type);
        }

        public static QESE.AESpkSpatialAudioScene ToAEAudioScene(RoomType type)
        {
            // PRECISE gives SCENE_GAME and IMMERSE gives SCENE_MOVIE; every other value, including
            // one that Valid rejects, falls through to SCENE_MUSIC.
            return type switch
            {
                RoomType.PRECISE => QESE.AESpkSpatialAudioScene.SCENE_GAME,
                RoomType.IMMERSE => QESE.AESpkSpatialAudioScene.SCENE_MOVIE,
                _ => QESE.AESpkSpatialAudioScene.SCENE_MUSIC,
            };
        }
    }
}
