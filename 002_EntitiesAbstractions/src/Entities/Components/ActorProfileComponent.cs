/*
 * Holds an actor's colour and entered measurements, reports each change to the world, and turns
 * the measurements into a skeleton pose. Dimension values and limits come from ActorProfileHelper,
 * which also reports through isAutoset whether a value was filled in rather than entered.
 * SetFromActorProfileData replaces the whole profile from a data copy and then calls
 * ApplyProfileToSkeleton. That method places each bound bone of the root's humanoid at its T-pose
 * position in world space, parents before children.
 */
using System.Collections.Generic;
using System.Linq;
using Entities.Helper;
using EntityTypes.Color;
using Entities.ExposedDetails.Methods;

namespace Entities.Components {
    /// <summary>An actor's profile on its root entity: colour and body measurements, which shape its skeleton.</summary>
    public class ActorProfileComponent : EntityComponent, IHaveActorDimensions {
        private Color _color = new Color(1f, 1f, 1f);
        /// <summary>
        /// Holds only the entered dimensions; ClearDimension removes a key, after which lookups
        /// return whatever ActorProfileHelper gives for a dimension not in the dictionary.
        /// </summary>
        private Dictionary<ActorDimension, float> _dimensions = new();
        private bool _isEditProfileMode;

        public Color color {
            get => _color;
            set => SetProperty(ref _color, value, nameof(color));
        }

        public bool IsEditProfileMode {
            get => _isEditProfileMode;
            set => SetProperty(ref _isEditProfileMode, value, nameof(IsEditProfileMode));
        }

        public IReadOnlyDictionary<ActorDimension, float> EnteredDimensions => _dimensions;

        public float totalHeight => GetDimensionValue(ActorDimension.TotalHeight, out _);

        /// <summary>The leg length: from the hip joint to the floor.</summary>
        public float LegLength() => GetDimensionValue(ActorDimension.HipHeight, out _);

        public float GetDimensionValue(ActorDimension dimension, out bool isAutoset) =>
            ActorProfileHelper.GetDimensionValue(_dimensions, dimension, out isAutoset);

        public void GetMinimumMaximum(ActorDimension dimension, out float minimum, out float maximum) =>
            ActorProfileHelper.GetMinimumMaximum(dimension, out minimum, out maximum);

        public void SetDimension(ActorDimension dimension, float value) {
            _dimensions[dimension] = value;
            // The dictionary changes in place, so SetProperty cannot see the change; the report is
            // raised by hand, even when the value is unchanged.
            RaisePropertyChanged(nameof(EnteredDimensions));
        }

        public void ClearDimension(ActorDimension dimension) {
            // Remove returns false for a dimension that was never entered, so clearing it raises
            // no change report.
            if (_dimensions.Remove(dimension))
                RaisePropertyChanged(nameof(EnteredDimensions));
        }

        public void SetFromActorProfileData(ActorProfileData data) {
            // A null or empty name keeps the root's current name, and with no entity the rename is
            // skipped.
            if (!string.IsNullOrEmpty(data.Name))
                entity?.root.Rename(data.Name);
            color = data.Color;
            // Copies the measurements, so later edits to the data object do not reach this
            // component.
            _dimensions = new Dictionary<ActorDimension, float>(data.Measurements);
            RaisePropertyChanged(nameof(EnteredDimensions));
            // Runs after the new dimensions are in place, because the helper reads the T-pose from
            // this component.
            ApplyProfileToSkeleton();
        }

        /// <summary>Moves the bones of the entity's humanoid to the T-pose the measurements give, parents first.</summary>
        [ExposedMethod]
        public void ApplyProfileToSkeleton() {
            var humanoid = entity?.root.GetComponentInChildren<HumanoidComponent>();
            if (humanoid == null)
                return;
            var positions = ActorProfileHelper.GetTPoseBonePositions(this);
            var origin = entity.root.transform;
            // Sorting by depth moves parents first; moving a parent after its child would carry
            // the already-placed child away from its position.
            foreach (var pair in positions.OrderBy(p => Depth(p.Key))) {
                var bone = humanoid.GetBoneEntity(pair.Key);
                // The root is skipped because it is the origin whose matrix turns every T-pose
                // position into world space.
                if (bone != null && bone != entity.root)
                    bone.transform.position = System.Numerics.Vector3.Transform(pair.Value, origin.localToWorldMatrix);
            }
        }

        private static int Depth(EntityTypes.Animation.HumanBodyBone bone) {
            var depth = 0;
            // Walks up the helper's parent table until a bone has no parent entry, reusing bone as
            // the out value; a bone with no entry gets 0, its direct children 1.
            while (ActorProfileHelper.s_TPoseBoneParents.TryGetValue(bone, out bone))
                depth++;
            return depth;
        }
    }
}
