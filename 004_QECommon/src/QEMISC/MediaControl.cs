namespace QEMISC
{
    /// <summary>
    /// Sends a media key (press and release) through the input queue.
    /// </summary>
    public static class MediaControl
    {
        public static void Send(MediaKeyType type)
        {
            string key = type switch
            {
                MediaKeyType.MEDIA_PLAY_PAUSE => "play pause",
                MediaKeyType.MEDIA_NEXT => "next track",
                MediaKeyType.MEDIA_PREVIOUS => "previous track",
                MediaKeyType.MEDIA_VOLUME_UP => "volume up",
                MediaKeyType.MEDIA_VOLUME_DOWN => "volume down",
                _ => "volume mute",
            };
            if (InputEventInjector.InjectKey(key, true))
                InputEventInjector.InjectKey(key, false);
        }
    }
}
