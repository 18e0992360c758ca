namespace StudioRuntimes
{
    /// <summary>What a remote change touched.</summary>
    public enum PropertyChangeObjectType
    {
        Edit,
        Component,
        Take,
        ActionInstance,
    }
}
