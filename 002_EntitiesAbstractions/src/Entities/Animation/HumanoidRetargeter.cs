using System;
using System.Numerics;
using Entities.Components;
using Entities.Components.Animation;
using Entities.Helper;
using Entities.Persistence.IWorld;
using EntityTypes.Animation;

namespace Entities.Animation {
    /// <summary>Puts an actor's motion on the character it is retargeted to (see <see cref="RetargetingHelper"/>): each
    /// bone bound on both gets the actor bone's turn away from its reference pose, applied to the character's reference
    /// pose; the hips move by the actor's hips offset scaled by the ratio of hip heights.</summary>
    public static class HumanoidRetargeter {
        public static void RetargetAll(IWorldOfEntities world) {
            foreach (var source in world.GetComponents<RetargetedSkinSourceComponent>())
                if (source.entity.IsRetargetedToCharacter(out var character, out _))
                    Retarget(source.entity.root.GetComponentInChildren<HumanoidComponent>(), character.GetComponentInChildren<HumanoidComponent>());
        }

        public static void Retarget(HumanoidComponent actor, HumanoidComponent character) {
            if (actor == null || character == null) return;
            foreach (HumanBodyBone bone in Enum.GetValues(typeof(HumanBodyBone))) {
                var from = actor.GetBoneEntity(bone);
                var to = character.GetBoneEntity(bone);
                if (from == null || to == null) continue;
                var fromReference = Reference(actor, bone, from);
                var toReference = Reference(character, bone, to);
                var turn = Quaternion.Inverse(fromReference.rotation) * from.transform.localRotation;
                to.transform.localRotation = Quaternion.Normalize(toReference.rotation * turn);
                if (bone != HumanBodyBone.Hips) continue;
                var scale = fromReference.position.Y > 0f ? toReference.position.Y / fromReference.position.Y : 1f;
                to.transform.localPosition = toReference.position + (from.transform.localPosition - fromReference.position) * scale;
            }
        }

        /// <summary>The bone's reference pose, or identity turn at the origin when none was kept.</summary>
        private static (Vector3 position, Quaternion rotation) Reference(HumanoidComponent humanoid, HumanBodyBone bone, Entity boneEntity) =>
            humanoid.referencePose.TryGetValue(bone, out var pose) ? pose : (Vector3.Zero, Quaternion.Identity);
    }
}
