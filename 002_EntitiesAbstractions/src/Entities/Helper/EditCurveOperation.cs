using Entities.Animation.AnimXCurves;
using EntityTypes;

namespace Entities.Helper {
    /// <summary>One change to a curve's keys (keys are found by their time), applied by the scene as an undoable edit.</summary>
    public class EditCurveOperation {
        public enum OperationType { AddKey, RemoveKey, MoveKey }

        public OperationType type { get; }
        public TimeLong time { get; }
        public TimeLong newTime { get; }
        public float value { get; }

        private EditCurveOperation(OperationType type, TimeLong time, TimeLong newTime, float value) {
            this.type = type;
            this.time = time;
            this.newTime = newTime;
            this.value = value;
        }

        public static EditCurveOperation AddKey(TimeLong time, float value) => new EditCurveOperation(OperationType.AddKey, time, time, value);
        public static EditCurveOperation RemoveKey(TimeLong time) => new EditCurveOperation(OperationType.RemoveKey, time, time, 0f);
        public static EditCurveOperation MoveKey(TimeLong time, TimeLong newTime) => new EditCurveOperation(OperationType.MoveKey, time, newTime, 0f);

        /// <summary>Applies the change; false when the key to remove or move is not at its time.</summary>
        public bool Apply(FloatCurve curve) {
            if (type == OperationType.AddKey) {
                curve.AddKey(time, value);
                return true;
            }
            var index = curve.GetNearestIndex(time);
            if (index < 0 || curve.GetKeyTime(index) != time) return false;
            if (type == OperationType.RemoveKey) curve.RemoveKey(index);
            else curve.MoveKey(index, newTime);
            return true;
        }
    }
}
