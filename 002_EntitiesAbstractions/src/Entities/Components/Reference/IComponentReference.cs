namespace Entities.Components.Reference {
    /// <summary>A reference from one component to another, kept by id so it survives saving.</summary>
    public interface IComponentReference {
        EntityComponent BaseComponent { get; }
    }
}
