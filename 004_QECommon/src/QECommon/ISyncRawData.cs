namespace QECommon
{
    /// <summary>
    /// An item of a profile that is merged with its copy on the server, found by its id.
    /// </summary>
    public interface ISyncRawData
    {
        string GetID();

        void SetID(string id);

        string GetName();

        long GetCreatedTime();

        long GetLastUpdateTime();

        /// <summary>
        /// Takes the settings of the newer copy; an item that has nothing beside its own fields keeps them.
        /// </summary>
        void CopyConfig(ISyncRawData remoteRawData, SyncProfileMergeType type)
        {
        }

        /// <summary>
        /// Brings the fields that carry their own timestamps to the newer value on both copies.
        /// </summary>
        void SyncConfig(ISyncRawData remoteRawData)
        {
        }
    }
}
