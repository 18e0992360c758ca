using Entities.Animation.AnimXCurves;
using System.Collections.Generic;
using System.Linq;

namespace Entities.Animation.Actions {
    /// <summary>The curves of a <see cref="TimeAction"/>, one per path.</summary>
    public class CurveSet {
        private readonly Dictionary<string, FloatCurve> _curves = new Dictionary<string, FloatCurve>();

        /// <summary>The curve of a path, made (with the given key type) when the set has none yet.</summary>
        public FloatCurve GetOrAdd(string path, CurveKeyType keyType = CurveKeyType.Linear) {
            if (!_curves.TryGetValue(path, out var curve)) _curves[path] = curve = new FloatCurve(path, keyType);
            return curve;
        }

        public bool TryGetCurve(string path, out FloatCurve curve) => _curves.TryGetValue(path, out curve);

        public List<IAnimationCurve> GetAllCurves() => _curves.Values.Cast<IAnimationCurve>().ToList();
    }
}
