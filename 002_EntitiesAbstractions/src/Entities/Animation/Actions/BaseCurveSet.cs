using System.Collections.Generic;
using Entities.Animation.AnimXCurves;

namespace Entities.Animation.Actions {
    /// <summary>Curves of any value type (floats, positions) of an action, by "target key|animatable path".</summary>
    public class BaseCurveSet {
        private readonly Dictionary<string, IAnimationCurve> _curves = new Dictionary<string, IAnimationCurve>();

        /// <summary>The curve of a path, or null when the action has none.</summary>
        public IAnimationCurve GetBaseCurve(string path) => _curves.TryGetValue(path, out var curve) ? curve : null;

        public void SetBaseCurve(string path, IAnimationCurve curve) => _curves[path] = curve;

        public IEnumerable<string> paths => _curves.Keys;
    }
}
