using System;
using System.Linq;
using System.Numerics;
using Entities.Helper;

namespace Entities.Components.LiveInput {
    /// <summary>A Smartglove, and the Coil Pro it is assigned to for positional tracking.</summary>
    public class SmartglovesComponent : BaseLiveInputComponent {
        private bool _isRight;
        private Guid _assignedCoilProGuid;
        private bool _hasArmSensorPose;
        private Vector3 _armSensorPosition;
        private Quaternion _armSensorRotation = Quaternion.Identity;

        /// <summary>The location sensor's view of the coil field, as the last live frame gave it.</summary>
        public CoilSignalStatus CoilSignalStatus { get; set; }

        /// <summary>The residual of the last location solve against the coil (lower is better).</summary>
        public float CoilResidual { get; set; }

        /// <summary>The glove's coil sensor residual, in percent of the worst usable one.</summary>
        public float GetCoilProSensorEmfResidual() => Math.Clamp(CoilResidual, 0f, 1f) * 100f;

        public bool IsCoilProSensorEmfFlipDecided() => CoilSignalStatus != CoilSignalStatus.FlipUndecided;

        /// <summary>How far the coil position can be trusted: 1 with no residual, 0 at (or past) the worst usable one.</summary>
        public float GetCoilProSensorPositionTrust() =>
            CoilSignalStatus == CoilSignalStatus.SignalFound ? 1f - Math.Clamp(CoilResidual, 0f, 1f) : 0f;

        /// <summary>The glove's sensor of a given MCU sensor type, among the glove entity's hierarchy.</summary>
        public MCUSensorComponent GetMCUComponentForSensorType(byte sensorType) =>
            entity.GetComponentsInChildren<MCUSensorComponent>().FirstOrDefault(s => s.sensorType == sensorType);

        public bool IsRight {
            get => _isRight;
            set => SetProperty(ref _isRight, value, nameof(IsRight));
        }

        public void AssignCoilPro(CoilProComponent coilPro) {
            _assignedCoilProGuid = coilPro?.guid ?? Guid.Empty;
            RaisePropertyChanged(nameof(AssignCoilPro));
        }

        public bool TryGetAssignedCoilPro(out CoilProComponent coilPro) {
            coilPro = null;
            if (_assignedCoilProGuid == Guid.Empty || entity?.world == null)
                return false;
            foreach (var candidate in entity.world.GetComponents<CoilProComponent>())
                if (candidate.guid == _assignedCoilProGuid)
                    coilPro = candidate;
            return coilPro != null;
        }

        /// <summary>The glove tracks against a Coil Pro when its assigned coil is live.</summary>
        public bool IsCoilProAvailable() => TryGetAssignedCoilPro(out var coilPro) && coilPro.IsLive;

        /// <summary>The arm sensor's pose relative to the coil, as the last live frame gave it.</summary>
        public void SetArmSensorPose(Vector3 position, Quaternion rotation) {
            _armSensorPosition = position;
            _armSensorRotation = rotation;
            _hasArmSensorPose = true;
        }

        public bool TryGetArmSensorPosition(out Vector3 position, out Quaternion rotation) {
            position = _armSensorPosition;
            rotation = _armSensorRotation;
            return _hasArmSensorPose;
        }

        /// <summary>Whether the arm sensor is inside the coil's minimum range; gives the distance.</summary>
        public bool IsCoilProTooClose(out float distance) {
            distance = float.MaxValue;
            if (!TryGetAssignedCoilPro(out var coilPro) || !_hasArmSensorPose)
                return false;
            distance = _armSensorPosition.Length();
            return distance < coilPro.MinimumRange;
        }
    }
}
