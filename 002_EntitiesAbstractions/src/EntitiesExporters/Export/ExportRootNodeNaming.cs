namespace EntitiesExporters.Export {
    /// <summary>The name of the skeleton's root node: the actor's name, or plain "Root".</summary>
    public enum ExportRootNodeNaming {
        ActorName = 0,
        Root = 1,
    }
}
