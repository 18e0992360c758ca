namespace StudioRuntimes.Syncing
{
    /// <summary>Where one synced item stands.</summary>
    public enum SyncItemStatus
    {
        Pending,
        Syncing,
        Synced,
        Failed,
    }
}
