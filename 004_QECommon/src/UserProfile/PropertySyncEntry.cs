namespace UserProfile
{
    partial class ProfileValidator
    {
        /// <summary>
        /// How one local property of a device is merged with its custom setting on the server.
        /// </summary>
        readonly record struct PropertySyncEntry(string Name, DeviceValidator TryMerge);

        /// <summary>
        /// Names of the profile properties, as the profile files store them.
        /// </summary>
        static class PropertyName
        {
            public const string BSClassicPressRotateProf = nameof(BSClassicPressRotateProf);
            public const string BSClassicMacroSelectionProf = nameof(BSClassicMacroSelectionProf);
            public const string BSRadialItemsProf = nameof(BSRadialItemsProf);
            public const string AEFootStepSelectedNameProf = nameof(AEFootStepSelectedNameProf);
            public const string AEFootStepEnableProf = nameof(AEFootStepEnableProf);
            public const string AEFootStepPercentProf = nameof(AEFootStepPercentProf);
            public const string CardLayoutOrderProf = nameof(CardLayoutOrderProf);
            public const string OverlayEnableProf = nameof(OverlayEnableProf);
            public const string OverlaySizeProf = nameof(OverlaySizeProf);
        }
    }
}
