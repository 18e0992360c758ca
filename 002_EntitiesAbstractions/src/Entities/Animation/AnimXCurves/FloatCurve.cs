using System;
using System.Collections.Generic;
using EntityTypes;

namespace Entities.Animation.AnimXCurves {
    /// <summary>A curve of float keys, kept in time order, evaluated linearly, as bezier spans or as steps.</summary>
    public class FloatCurve : IAnimationCurve {
        private readonly List<KeyInfo> _keys = new List<KeyInfo>();

        public string path { get; }
        public CurveKeyType keyType { get; set; }
        public int keyCount => _keys.Count;
        public TimeLong startTime => _keys.Count == 0 ? TimeLong.zero : _keys[0].time;
        public TimeLong duration => _keys.Count == 0 ? TimeLong.zero : _keys[_keys.Count - 1].time - _keys[0].time;

        /// <summary>Raised with the time at which the curve changed.</summary>
        public event EventHandler<TimeLong> onChangeRequested;

        public FloatCurve(string path = null, CurveKeyType keyType = CurveKeyType.Linear) {
            this.path = path;
            this.keyType = keyType;
        }

        public TimeLong GetKeyTime(int index) => _keys[index].time;

        public float GetKeyValue(int index) => _keys[index].value;

        /// <summary>A key of a boolean curve: any value but 0 is true.</summary>
        public bool GetKeyBoolValue(int index) => _keys[index].value != 0f;

        public void GetKeyInfo(int index, ref KeyInfo info) {
            info = _keys[index];
            info.index = index;
        }

        /// <summary>Replaces the value, tangents and interpolation of the key at info.index (its time through MoveKey).</summary>
        public void SetKeyInfo(KeyInfo info) {
            var key = _keys[info.index];
            key.value = info.value;
            key.tanIn = info.tanIn;
            key.tanOut = info.tanOut;
            key.linearInterpolation = info.linearInterpolation;
            _keys[info.index] = key;
            onChangeRequested?.Invoke(this, key.time);
        }

        /// <summary>Adds a key of a true/false curve (1 or 0).</summary>
        public int AddKey(TimeLong time, bool value) => AddKey(time, value ? 1f : 0f);

        /// <summary>Tells the curve's listeners it changed from this time on.</summary>
        public void RaiseChangeRequested(TimeLong time) => onChangeRequested?.Invoke(this, time);

        /// <summary>Adds a key, or sets the value of the key already at that time. Returns its index.</summary>
        public int AddKey(TimeLong time, float value) {
            var index = FindInsertIndex(time);
            if (index > 0 && _keys[index - 1].time == time) {
                var key = _keys[index - 1];
                key.value = value;
                _keys[index - 1] = key;
                index--;
            }
            else _keys.Insert(index, new KeyInfo { time = time, value = value });
            onChangeRequested?.Invoke(this, time);
            return index;
        }

        public void RemoveKey(int index) {
            var time = _keys[index].time;
            _keys.RemoveAt(index);
            onChangeRequested?.Invoke(this, time);
        }

        /// <summary>Moves a key in time; keys keep their time order.</summary>
        public void MoveKey(int index, TimeLong time) {
            var key = _keys[index];
            var from = key.time <= time ? key.time : time;
            _keys.RemoveAt(index);
            key.time = time;
            _keys.Insert(FindInsertIndex(time), key);
            onChangeRequested?.Invoke(this, from);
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

        public float Evaluate(TimeLong time) {
            if (_keys.Count == 0) return 0f;
            if (time <= _keys[0].time) return _keys[0].value;
            var last = _keys[_keys.Count - 1];
            if (time >= last.time) return last.value;

            var next = FindInsertIndex(time);
            var k0 = _keys[next - 1];
            var k1 = _keys[next];
            var t0 = k0.time.GetSecondsDouble();
            var t1 = k1.time.GetSecondsDouble();
            var t = time.GetSecondsDouble();
            if (keyType == CurveKeyType.Constant && !k0.linearInterpolation) return k0.value;
            if (keyType == CurveKeyType.Linear || k0.linearInterpolation)
                return (float)(k0.value + (k1.value - k0.value) * (t - t0) / (t1 - t0));

            // Bezier span: control points are the keys and their handles; find the parameter whose x is the time.
            double x1 = t0 + k0.tanOut.x, x2 = t1 + k1.tanIn.x;
            double y1 = k0.value + k0.tanOut.y, y2 = k1.value + k1.tanIn.y;
            double lo = 0, hi = 1, s = 0.5;
            for (var i = 0; i < 40; i++) {
                s = (lo + hi) / 2;
                if (Bezier(t0, x1, x2, t1, s) < t) lo = s; else hi = s;
            }
            return (float)Bezier(k0.value, y1, y2, k1.value, s);
        }

        object IAnimationCurve.Evaluate(TimeLong time) => Evaluate(time);

        private static double Bezier(double p0, double p1, double p2, double p3, double s) {
            var u = 1 - s;
            return u * u * u * p0 + 3 * u * u * s * p1 + 3 * u * s * s * p2 + s * s * s * p3;
        }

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
