namespace Entities.Helper {
    /// <summary>Something holding actor measurements: entered ones, and the others derived from the height.</summary>
    public interface IHaveActorDimensions {
        /// <summary>The value of a dimension; isAutoset tells it was derived, not entered.</summary>
        float GetDimensionValue(ActorDimension dimension, out bool isAutoset);
        void GetMinimumMaximum(ActorDimension dimension, out float minimum, out float maximum);
        void SetDimension(ActorDimension dimension, float value);
        void ClearDimension(ActorDimension dimension);
    }
}
