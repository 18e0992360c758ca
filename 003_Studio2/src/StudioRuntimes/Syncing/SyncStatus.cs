namespace StudioRuntimes.Syncing
{
    /// <summary>Whether the cloud syncing is reachable and working.</summary>
    public enum SyncStatus
    {
        UP_TO_DATE,
        SYNCING,
        OFFLINE,
        ERROR,
    }
}
