namespace Entities.Components {
    /// <summary>The Newton actor's head mesh, with its face.</summary>
    public class NewtonHeadMeshComponent : MeshComponent {
    }
}
