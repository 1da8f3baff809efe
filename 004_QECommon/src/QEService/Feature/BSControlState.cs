namespace QEService.Feature
{
    /// <summary>
    /// The rotation count that a feature reports to the overlay's pointer when no rotation is in progress.
    /// </summary>
    public static class BSControlState
    {
        public const int NONE = 0;
    }
}
