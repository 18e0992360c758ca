namespace Entities.Components {
    /// <summary>The Newton actor's head mesh without a face.</summary>
    public class NewtonHeadFacelessMeshComponent : MeshComponent {
    }
}
