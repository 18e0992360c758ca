using Entities.Exporters;

namespace EntitiesExporters.Export {
    /// <summary>The name of the skeleton's root node: the actor's name, or plain "Root".</summary>
    public enum ExportRootNodeNaming {
        [ExportOption("Actor name")] ActorName = 0,
        [ExportOption("Root", IsAdvanced = true)] Root = 1,
    }
}
