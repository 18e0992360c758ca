/*
 * Do finds any key already at the exact time, stores its full KeyInfo, then adds the new key. Undo
 * looks up the key at that time again and either writes the stored info back or removes the key.
 */
using Entities.Animation.Actions;
using Entities.Animation.AnimXCurves;
using EntityTypes;

namespace EntitiesUserFunctions.Commands {
    /// <summary>Keys a value on a curve; undo removes the key, or gives back the value of the key that was already there.</summary>
    public class AddAnimationKeyCommand : ICommand {
        private readonly FloatCurve _curve;
        private readonly TimeLong _time;
        private readonly float _value;
        /// <summary>
        /// Null means no key existed at _time before Do.
        /// </summary>
        private KeyInfo? _replaced;

        public AddAnimationKeyCommand(BaseAction parentAction, FloatCurve curve, TimeLong time, float value) {
            _curve = curve;
            _time = time;
            _value = value;
        }

        public void Do() {
            var existing = IndexAt(_curve, _time);
            _replaced = null;
            if (existing >= 0) {
                var key = new KeyInfo();
                _curve.GetKeyInfo(existing, ref key);
                _replaced = key;
            }
            _curve.AddKey(_time, _value);
        }

        public void Undo() {
            var index = IndexAt(_curve, _time);
            // If no key is found at that time anymore, Undo does nothing.
            if (index < 0) return;
            if (_replaced is { } key) {
                // The stored index may be stale, so the current index is used.
                key.index = index;
                _curve.SetKeyInfo(key);
            }
            else _curve.RemoveKey(index);
        }

        /// <summary>
        /// This is a linear scan with exact time equality; it returns −1 when no key matches.
        /// </summary>
        internal static int IndexAt(FloatCurve curve, TimeLong time) {
            for (var i = 0; i < curve.keyCount; i++)
                if (curve.GetKeyTime(i) == time) return i;
            return -1;
        }
    }
}
