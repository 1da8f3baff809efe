namespace QEService.Platform.Windows
{
    /// <summary>
    /// The effect CLSIDs that an audio endpoint of a product must keep (null: not checked).
    /// </summary>
    public class Effect
    {
        public string m_pStreamEffect;
        public string m_pModeEffect;
        public string m_pEndpointEffect;
    }
}
