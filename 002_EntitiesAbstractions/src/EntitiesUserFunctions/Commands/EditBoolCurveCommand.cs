using System.Collections.Generic;
using Entities.Animation.Actions;
using Entities.Animation.AnimXCurves;
using Entities.Helper;

namespace EntitiesUserFunctions.Commands {
    /// <summary>Applies a list of key operations to a bool curve (a foot-lock segment edit) as one step; undo gives
    /// back the keys the curve had before.</summary>
    public class EditBoolCurveCommand : ICommand {
        private readonly FloatCurve _curve;
        private readonly List<EditCurveOperation> _operations;
        private KeyInfo[] _previousKeys;

        public EditBoolCurveCommand(BaseAction action, FloatCurve curve, List<EditCurveOperation> operations) {
            _curve = curve;
            _operations = new List<EditCurveOperation>(operations);
        }

        public void Do() {
            _previousKeys = new KeyInfo[_curve.keyCount];
            for (var i = 0; i < _previousKeys.Length; i++) _curve.GetKeyInfo(i, ref _previousKeys[i]);
            foreach (var operation in _operations) operation.Apply(_curve);
        }

        public void Undo() {
            for (var i = _curve.keyCount - 1; i >= 0; i--) _curve.RemoveKey(i);
            foreach (var key in _previousKeys) {
                var restored = key;
                restored.index = _curve.AddKey(key.time, key.value);
                _curve.SetKeyInfo(restored);
            }
        }
    }
}
