namespace StudioRuntimes.Syncing
{
    /// <summary>Whether the cloud syncing is reachable and working.</summary>
    public enum SyncStatus
    {
        Offline,
        Connecting,
        Synced,
        Syncing,
        Failed,
    }
}
