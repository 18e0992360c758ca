namespace Entities.Components {
    /// <summary>A mesh read from a resource or an import.</summary>
    public class MeshComponent : MeshBaseComponent {
    }
}
