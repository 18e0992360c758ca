namespace Entities.Animation
{
    /// <summary>What a take was recorded on: the character hierarchy its main target belongs to.</summary>
    public class TakeMetaData
    {
        public Entity referenceHierarchy { get; }

        public TakeMetaData(Entity referenceHierarchy)
        {
            this.referenceHierarchy = referenceHierarchy;
        }
    }
}
