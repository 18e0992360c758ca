namespace Entities.Components {
    /// <summary>The Newton actor's body mesh.</summary>
    public class NewtonMeshComponent : MeshComponent {
    }
}
