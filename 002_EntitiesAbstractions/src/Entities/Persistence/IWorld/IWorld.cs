namespace Entities.Persistence.IWorld {
    /// <summary>The persistence surface of a world: a name, and the hook run once it was read.</summary>
    public interface IWorld : IWorldOfEntities {
        new string Name { get; set; }
        void OnDeserialize();
    }
}
