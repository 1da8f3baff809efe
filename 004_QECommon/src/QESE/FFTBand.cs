namespace QESE
{
    /// <summary>
    /// Size of an FFT frame: the engine's default band count (QESECreateFFT).
    /// </summary>
    public enum FFTBand
    {
        FFT_DATA_SIZE = 128,
    }
}
