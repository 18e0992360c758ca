/*
 * Drags a set of curve keys as one undoable step. Move is called repeatedly during a drag with
 * offsets measured from the keys' original positions, and Do and Undo replay the stored offset or
 * zero. Each placement removes the keys at the times they last held, then re-adds every original
 * key shifted by the offset.
 */
using Entities.Animation.Actions;
using Entities.Animation.AnimXCurves;
using EntityTypes;

namespace EntitiesUserFunctions.Commands {
    /// <summary>Drags keys of a curve together: each move offsets the keys from where they were when the drag began, so
    /// redo puts them at the last offset and undo back where they began.</summary>
    public class MoveMultipleAnimationKeysCommand : ICommand {
        private readonly FloatCurve _curve;
        private readonly KeyInfo[] _keys;
        /// <summary>
        /// Holds the times the keys sit at now, so Place can find and remove them before re-adding
        /// them.
        /// </summary>
        private readonly TimeLong[] _currentTimes;
        private TimeLong _timeOffset;
        private float _valueOffset;

        public MoveMultipleAnimationKeysCommand(BaseAction action, FloatCurve curve, KeyInfo[] keys) {
            _curve = curve;
            _keys = keys;
            _currentTimes = new TimeLong[keys.Length];
            for (var i = 0; i < keys.Length; i++) _currentTimes[i] = keys[i].time;
        }

        public void Move(TimeLong timeOffset, float valueOffset) {
            _timeOffset = timeOffset;
            _valueOffset = valueOffset;
            Place(timeOffset, valueOffset);
        }

        public void Do() => Place(_timeOffset, _valueOffset);

        public void Undo() => Place(TimeLong.zero, 0f);

        private void Place(TimeLong timeOffset, float valueOffset) {
            foreach (var time in _currentTimes) {
                var index = AddAnimationKeyCommand.IndexAt(_curve, time);
                if (index >= 0) _curve.RemoveKey(index);
            }
            for (var i = 0; i < _keys.Length; i++) {
                var key = _keys[i];
                // Offsets apply to the original key. For example, a key at 10 moved by 5 and then
                // by 3: the first Place removes 10 and adds 15, and the second removes 15 and adds
                // 13.
                key.time += timeOffset;
                key.value += valueOffset;
                key.index = _curve.AddKey(key.time, key.value);
                _curve.SetKeyInfo(key);
                _currentTimes[i] = key.time;
            }
        }
    }
}
