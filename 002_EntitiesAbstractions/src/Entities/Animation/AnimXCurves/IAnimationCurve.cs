using EntityTypes;

namespace Entities.Animation.AnimXCurves {
    /// <summary>Keys over time for one animated value, named by the path of what it animates.</summary>
    public interface IAnimationCurve {
        string path { get; }
        CurveKeyType keyType { get; }
        int keyCount { get; }
        TimeLong GetKeyTime(int index);
        int GetNearestIndex(TimeLong time);
        void MoveKey(int index, TimeLong time);
        object Evaluate(TimeLong time);
    }
}
