namespace EntitiesExporters.Importers.FBX {
    /// <summary>The choices for reading FBX files, kept in the player preferences. No choice is read yet: the callers
    /// only keep and pass the object along.</summary>
    public class FbxImporterOptions {
    }
}
