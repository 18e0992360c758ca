namespace StudioRuntimes.Syncing
{
    /// <summary>Where one synced item stands.</summary>
    public enum SyncItemStatus
    {
        Unsynced,
        WAITING,
        UPLOADING,
        SYNCED,
        FAILED,
    }
}
