namespace QECommon
{
    /// <summary>
    /// Ids of the profile properties that the profile manager reads and writes by id: the ids of their classes.
    /// </summary>
    public enum ProfileProperty
    {
        CurrentProfileProf = CurrentProfileProf.ID,
        ProfilePresetProf = ProfilePresetProf.ID,
        ProfileCreateActionInfoProf = ProfileCreateActionInfoProf.ID,
        ProfileCaptureEqActionInfoProf = ProfileCaptureEqActionInfoProf.ID,
        ProfileLightingActionInfoProf = ProfileLightingActionInfoProf.ID,
        ProfileRenderEqActionInfoProf = ProfileRenderEqActionInfoProf.ID,
    }
}
