using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using EntityTypes;

namespace Entities.Animation.AnimXCurves {
    /// <summary>A curve of rotation keys, kept in time order, evaluated by spherical interpolation (or as steps for
    /// Constant keys). The graph shows it as one composite entry over its four channels.</summary>
    public class QuaternionCurve : IAnimationCurve {
        private readonly SortedList<long, Quaternion> _keys = new SortedList<long, Quaternion>();

        public string path { get; }
        public CurveKeyType keyType { get; set; }
        public int keyCount => _keys.Count;

        public QuaternionCurve(string path, CurveKeyType keyType = CurveKeyType.Linear) {
            this.path = path;
            this.keyType = keyType;
        }

        public TimeLong GetKeyTime(int index) => new TimeLong(_keys.Keys[index]);

        public Quaternion GetKeyValue(int index) => _keys.Values[index];

        /// <summary>Adds a key, or sets the value of the key already at that time. Returns its index.</summary>
        public int AddKey(TimeLong time, Quaternion value) {
            _keys[time.ticks] = value;
            return _keys.IndexOfKey(time.ticks);
        }

        public void MoveKey(int index, TimeLong time) {
            var value = _keys.Values[index];
            _keys.RemoveAt(index);
            _keys[time.ticks] = value;
        }

        /// <summary>The index of the key closest in time, or -1 when there are none.</summary>
        public int GetNearestIndex(TimeLong time) =>
            _keys.Count == 0 ? -1 : Enumerable.Range(0, _keys.Count).OrderBy(i => Math.Abs(_keys.Keys[i] - time.ticks)).First();

        public Quaternion Evaluate(TimeLong time) {
            if (_keys.Count == 0) return Quaternion.Identity;
            int next = Enumerable.Range(0, _keys.Count).FirstOrDefault(i => _keys.Keys[i] > time.ticks, _keys.Count);
            if (next == 0) return _keys.Values[0];
            if (next == _keys.Count || keyType == CurveKeyType.Constant) return _keys.Values[next - 1];
            long t0 = _keys.Keys[next - 1], t1 = _keys.Keys[next];
            return Quaternion.Slerp(_keys.Values[next - 1], _keys.Values[next], (float)((time.ticks - t0) / (double)(t1 - t0)));
        }

        object IAnimationCurve.Evaluate(TimeLong time) => Evaluate(time);
    }
}
