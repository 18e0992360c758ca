using System;
using System.Collections.Generic;
using System.Numerics;
using EntityTypes;

namespace Entities.Animation.AnimXCurves {
    /// <summary>A curve of position keys, kept in time order, evaluated linearly (or as steps for Constant keys).</summary>
    public class Vector3Curve : IAnimationCurve {
        private readonly List<(TimeLong time, Vector3 value)> _keys = new List<(TimeLong, Vector3)>();

        public string path { get; }
        public CurveKeyType keyType { get; set; }
        public int keyCount => _keys.Count;

        public Vector3Curve(string path, CurveKeyType keyType = CurveKeyType.Linear) {
            this.path = path;
            this.keyType = keyType;
        }

        public TimeLong GetKeyTime(int index) => _keys[index].time;

        public Vector3 GetKeyValue(int index) => _keys[index].value;

        /// <summary>Adds a key, or sets the value of the key already at that time. Returns its index.</summary>
        public int AddKey(TimeLong time, Vector3 value) {
            var index = FindInsertIndex(time);
            if (index > 0 && _keys[index - 1].time == time) {
                _keys[index - 1] = (time, value);
                return index - 1;
            }
            _keys.Insert(index, (time, value));
            return index;
        }

        public void MoveKey(int index, TimeLong time) {
            var value = _keys[index].value;
            _keys.RemoveAt(index);
            _keys.Insert(FindInsertIndex(time), (time, value));
        }

        /// <summary>The index of the key closest in time, or -1 when there are none.</summary>
        public int GetNearestIndex(TimeLong time) {
            var nearest = -1;
            var best = long.MaxValue;
            for (var i = 0; i < _keys.Count; i++) {
                var distance = Math.Abs(_keys[i].time.ticks - time.ticks);
                if (distance < best) { best = distance; nearest = i; }
            }
            return nearest;
        }

        public Vector3 Evaluate(TimeLong time) {
            if (_keys.Count == 0) return Vector3.Zero;
            if (time <= _keys[0].time) return _keys[0].value;
            if (time >= _keys[_keys.Count - 1].time) return _keys[_keys.Count - 1].value;
            var next = FindInsertIndex(time);
            var (t0, v0) = _keys[next - 1];
            var (t1, v1) = _keys[next];
            if (keyType == CurveKeyType.Constant) return v0;
            var s = (time.GetSecondsDouble() - t0.GetSecondsDouble()) / (t1.GetSecondsDouble() - t0.GetSecondsDouble());
            return Vector3.Lerp(v0, v1, (float)s);
        }

        object IAnimationCurve.Evaluate(TimeLong time) => Evaluate(time);

        /// <summary>The index of the first key later than time.</summary>
        private int FindInsertIndex(TimeLong time) {
            int lo = 0, hi = _keys.Count;
            while (lo < hi) {
                var mid = (lo + hi) / 2;
                if (_keys[mid].time <= time) lo = mid + 1; else hi = mid;
            }
            return lo;
        }
    }
}
