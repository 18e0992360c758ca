/*
 * A blend shape channel that holds its shapes and a deform value, and raises onDeformValueChanged
 * only when that value actually changes.
 */
using System;

namespace EntityTypes.BlendShapes {
    /// <summary>A named blend shape of a mesh with its current deform value.</summary>
    public class BlendshapeChannel {
        public string name;
        public BlendshapeShape[] Shapes = Array.Empty<BlendshapeShape>();
        private float _deformValue;

        public event EventHandler<float> onDeformValueChanged;

        public int numberOfShapes => Shapes?.Length ?? 0;

        public float deformValue {
            get => _deformValue;
            set {
                // Assigning an equal value returns early, so listeners fire only on a real change.
                if (_deformValue == value)
                    return;
                _deformValue = value;
                onDeformValueChanged?.Invoke(this, value);
            }
        }
    }
}
