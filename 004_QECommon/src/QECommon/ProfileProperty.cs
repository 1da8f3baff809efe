namespace QECommon
{
    /// <summary>
    /// Ids of the profile properties that the profile manager reads and writes by id: the ids of their classes.
    /// </summary>
    public enum ProfileProperty
    {
        CurrentProfileProf = QECommon.CurrentProfileProf.ID,
        ProfilePresetProf = QECommon.ProfilePresetProf.ID,
        ProfileCreateActionInfoProf = QECommon.ProfileCreateActionInfoProf.ID,
        ProfileCaptureEqActionInfoProf = QECommon.ProfileCaptureEqActionInfoProf.ID,
        ProfileLightingActionInfoProf = QECommon.ProfileLightingActionInfoProf.ID,
        ProfileRenderEqActionInfoProf = QECommon.ProfileRenderEqActionInfoProf.ID,
    }
}
