using System.Numerics;
using EntityTypes.Enums;

namespace StudioRuntimes.TransformHandles
{
    /// <summary>An entity's position, rotation (Euler degrees) or scale, edited live and committed as one undoable change.</summary>
    public interface ITransformHandle
    {
        TransformAxis AvailableAxes { get; }
        Vector3 GetCurrentValue();
        void UpdateContinuous(Vector3 value);
        void Commit();
    }
}
