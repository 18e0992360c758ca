namespace StudioRuntimes
{
    public enum StudioSceneFolderOperation
    {
        Add,
        Move,
        Remove,
    }
}
