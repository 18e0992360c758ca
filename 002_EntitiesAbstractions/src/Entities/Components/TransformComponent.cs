/*
 * Stores local position, rotation and scale and derives world values by walking the parent chain
 * on every read, with nothing cached. Local setters go through SetProperty and raise their events
 * only when it reports a change; world setters convert to local space and assign through those
 * same setters, so every path raises the same notifications.
 */
using System;
using System.Numerics;
using EntityMathematics.Extensions;

namespace Entities.Components {
    /// <summary>Where an entity is: position, rotation and scale relative to its parent, and the world values
    /// they compose to.</summary>
    public class TransformComponent : EntityComponent {
        private Vector3 _localPosition = Vector3.Zero;
        private Quaternion _localRotation = Quaternion.Identity;
        private Vector3 _localScale = Vector3.One;

        public event EventHandler<Vector3> onLocalPositionChanged;
        public event EventHandler<Quaternion> onLocalRotationChanged;
        public event EventHandler<Vector3> onLocalScaleChanged;

        public TransformComponent parent => entity?.parent?.transform;

        public Vector3 localPosition {
            get => _localPosition;
            set {
                if (SetProperty(ref _localPosition, value, nameof(localPosition)))
                    onLocalPositionChanged?.Invoke(this, value);
            }
        }

        public Quaternion localRotation {
            get => _localRotation;
            set {
                // A rejected set returns before the Euler notification, so localRotationEuler
                // announces only when the quaternion changed.
                if (!SetProperty(ref _localRotation, value, nameof(localRotation)))
                    return;
                RaisePropertyChanged(nameof(localRotationEuler));
                onLocalRotationChanged?.Invoke(this, value);
            }
        }

        /// <summary>The local rotation as Euler angles in degrees.</summary>
        public Vector3 localRotationEuler {
            get => _localRotation.ToEuler();
            // Routes through localRotation so the same change check and events apply.
            set => localRotation = value.Euler();
        }

        public Vector3 localScale {
            get => _localScale;
            set {
                if (SetProperty(ref _localScale, value, nameof(localScale)))
                    onLocalScaleChanged?.Invoke(this, value);
            }
        }

        public void SetLocalPosition(Vector3 value) => localPosition = value;
        public void SetLocalRotation(Quaternion value) => localRotation = value;
        public void SetLocalScale(Vector3 value) => localScale = value;

        /// <summary>Local to world, row-vector convention (scale, then rotate, then move, then the parent's).</summary>
        public Matrix4x4 localToWorldMatrix {
            get {
                // Example: scale 2, no rotation and position (1,0,0) map the local point (1,0,0)
                // to (3,0,0); the parent's matrix then multiplies on the right.
                var local = Matrix4x4.CreateScale(_localScale) * Matrix4x4.CreateFromQuaternion(_localRotation) *
                            Matrix4x4.CreateTranslation(_localPosition);
                // Recurses to the root, so each read costs in proportion to the hierarchy depth.
                return parent == null ? local : local * parent.localToWorldMatrix;
            }
        }

        public Vector3 position {
            get => parent == null ? _localPosition : Vector3.Transform(_localPosition, parent.localToWorldMatrix);
            set {
                // When the parent matrix cannot be inverted, for example with a zero scale axis,
                // the world value is stored as the local one unchanged.
                if (parent == null || !Matrix4x4.Invert(parent.localToWorldMatrix, out var toLocal))
                    localPosition = value;
                else
                    localPosition = Vector3.Transform(value, toLocal);
            }
        }

        public Quaternion rotation {
            // Composes rotations only; parent scale and position play no part here.
            get => parent == null ? _localRotation : parent.rotation * _localRotation;
            set => localRotation = parent == null ? value : Quaternion.Inverse(parent.rotation) * value;
        }

        /// <summary>
        /// Component-wise product up the chain that ignores parent rotations; e.g. parent (2,1,1)
        /// and local (1,3,1) give (2,3,1).
        /// </summary>
        public Vector3 lossyScale => parent == null ? _localScale : parent.lossyScale * _localScale;

        public Vector3 right => Vector3.Transform(Vector3.UnitX, rotation);
        public Vector3 up => Vector3.Transform(Vector3.UnitY, rotation);
        public Vector3 forward => Vector3.Transform(Vector3.UnitZ, rotation);

        public Vector3 GetWorldPosition() => position;
        public void SetWorldPosition(Vector3 value) => position = value;
        public void SetWorldRotation(Quaternion value) => rotation = value;
        public Quaternion GetWorldRotation() => rotation;
    }
}
