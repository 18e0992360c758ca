/*
 * An undoable command that adds or updates a humanoid binding on an entity, records the current
 * pose as the reference and makes sure the entity is animatable. Do notes which components it
 * added. For a humanoid that was already there, it snapshots the bindings and reference pose, so
 * Undo can remove exactly what was added or put the old state back.
 */
using System;
using System.Collections.Generic;
using System.Numerics;
using Entities;
using Entities.Components;
using Entities.Components.Animation;
using EntityTypes.Animation;

namespace EntitiesUserFunctions.Commands {
    /// <summary>Makes an imported hierarchy a character: a humanoid bound by bone names, in its current (reference)
    /// pose, and animatable.</summary>
    public class CharacterizeCommand : ICommand {
        private readonly Entity _entity;
        private HumanoidComponent _addedHumanoid;
        private AnimatableComponent _addedAnimatable;
        private HumanoidComponent _existingHumanoid;
        /// <summary>
        /// Copied because automapping changes the humanoid's bone dictionary in place.
        /// </summary>
        private Dictionary<HumanBodyBone, Guid> _previousBoneGuids;
        /// <summary>
        /// Held by reference: SetAsReferencePose replaces the dictionary rather than editing it, so
        /// this one keeps the old pose.
        /// </summary>
        private IReadOnlyDictionary<HumanBodyBone, (Vector3 position, Quaternion rotation)> _previousReferencePose;

        public CharacterizeCommand(Entity entity) {
            _entity = entity;
        }

        public void Do() {
            if (!_entity.TryGetComponent<HumanoidComponent>(out var humanoid))
                humanoid = _addedHumanoid = _entity.AddComponent<HumanoidComponent>();
            else
                (_existingHumanoid, _previousBoneGuids, _previousReferencePose) = (humanoid, new Dictionary<HumanBodyBone, Guid>(humanoid.boneGuids), humanoid.referencePose);
            humanoid.AutoMapFromMotionLibraryConvention();
            humanoid.SetAsReferencePose();
            if (!_entity.TryGetComponent<AnimatableComponent>(out _))
                _addedAnimatable = _entity.AddComponent<AnimatableComponent>();
        }

        public void Undo() {
            if (_addedHumanoid != null)
                _entity.RemoveComponent(_addedHumanoid);
            else
                _existingHumanoid?.Restore(_previousBoneGuids, _previousReferencePose);
            if (_addedAnimatable != null)
                _entity.RemoveComponent(_addedAnimatable);
        }
    }
}
