namespace QECommon
{
    /// <summary>
    /// The profile property that holds the current preset of each equalizer kind.
    /// </summary>
    public enum EqualizerCategoryExType : uint
    {
        RenderEq = RenderCurrentEqProf.ID,
        CaptureEq = CaptureCurrentEqProf.ID,
    }
}
