using System.Collections.Generic;
using System.Numerics;
using Entities.Helper;
using Entities.Pipeline.Passes;
using EntityTypes.Color;
using Entities.ExposedDetails.Methods;

namespace Entities.Components.LiveInput {
    /// <summary>A Coil Pro: its capture space (ranges around it), its height, and the residual volume it measured.</summary>
    public class CoilProComponent : BaseLiveInputComponent, IGizmoPassHandler {
        private bool _isCaptureSpaceVisible = true;
        private bool _useCustomHeight;
        private float _customHeight;
        private bool _isResidualVolumeVisible;
        private VolumeDrawType _residualVolumeDrawType = VolumeDrawType.Full;
        private float _residualVolumeThreshold = 0.5f;
        private List<ResidualSample> _residualSamples = new();

        public float MinimumRange = 0.3f;
        public float SafeRange = 2.5f;
        public float MaximumRange = 3.5f;
        /// <summary>The edge of one residual volume cell, in metres.</summary>
        public float ResidualCellSize = 0.25f;

        public struct ResidualSample {
            public Vector3 position;
            public float residual;
        }

        public bool IsCaptureSpaceVisible {
            get => _isCaptureSpaceVisible;
            set => SetProperty(ref _isCaptureSpaceVisible, value, nameof(IsCaptureSpaceVisible));
        }

        public bool UseCustomHeight {
            get => _useCustomHeight;
            set => SetProperty(ref _useCustomHeight, value, nameof(UseCustomHeight));
        }

        public float CustomHeight {
            get => _customHeight;
            set => SetProperty(ref _customHeight, value, nameof(CustomHeight));
        }

        public bool IsResidualVolumeVisible {
            get => _isResidualVolumeVisible;
            set => SetProperty(ref _isResidualVolumeVisible, value, nameof(IsResidualVolumeVisible));
        }

        public VolumeDrawType ResidualVolumeDrawType {
            get => _residualVolumeDrawType;
            set => SetProperty(ref _residualVolumeDrawType, value, nameof(ResidualVolumeDrawType));
        }

        public float ResidualVolumeThreshold {
            get => _residualVolumeThreshold;
            set => SetProperty(ref _residualVolumeThreshold, value, nameof(ResidualVolumeThreshold));
        }

        public IReadOnlyList<ResidualSample> ResidualSamples => _residualSamples;

        /// <summary>The coil hangs upside down when its up axis points below the horizon.</summary>
        public bool IsUpsideDown() => entity.transform.up.Y < 0f;

        public float GetHeightFromFloor() => _useCustomHeight ? _customHeight : entity.transform.position.Y;

        /// <summary>Records a residual measured at a position relative to the coil.</summary>
        public void AddResidualSample(Vector3 position, float residual) {
            _residualSamples.Add(new ResidualSample { position = position, residual = residual });
        }

        [ExposedMethod]
        public void ResetResidualVolume() {
            _residualSamples.Clear();
        }

        /// <summary>The viewport's gizmo pass: a Coil Pro draws its residual volume.</summary>
        public void OnGizmoDraw(bool isSelected) => DrawResidualVolume();

        /// <summary>Draws, when visible, the cells whose residual passes the threshold: whole cells, or their centre
        /// lines only with <see cref="VolumeDrawType.Outline"/>, or only those at the coil's height with Slice.</summary>
        public void DrawResidualVolume() {
            if (!_isResidualVolumeVisible)
                return;
            var origin = entity.transform.position;
            var size = new Vector3(ResidualCellSize);
            foreach (var sample in _residualSamples) {
                if (sample.residual < _residualVolumeThreshold)
                    continue;
                if (_residualVolumeDrawType == VolumeDrawType.Slice && System.Math.Abs(sample.position.Y) > ResidualCellSize / 2f)
                    continue;
                var centre = origin + sample.position;
                var colour = new Color(1f, 1f - sample.residual, 0f, 0.5f);
                if (_residualVolumeDrawType == VolumeDrawType.Outline)
                    EntitiesGizmo.DrawLine(origin, centre, colour);
                else
                    EntitiesGizmo.DrawWireCube(centre, size, colour);
            }
        }
    }
}
