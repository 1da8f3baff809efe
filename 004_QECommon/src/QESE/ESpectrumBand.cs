namespace QESE
{
    /// <summary>
    /// Bands of the speaker spectrum: one a band of the engine's ten-band equalizer (QESEP_EQ_BAND1..10).
    /// </summary>
    public enum ESpectrumBand
    {
        AUDIO_SPECTRUM_BAND_NUM = 10,
    }
}
