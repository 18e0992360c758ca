/*
 * Tests foot locking and humanoid retargeting. A FootKinematicConstraint holds the hips while its
 * left foot lock is on. LocomotionConstraint and LocomotionLegacyConstraint detect locks by
 * sampling an action at 10 frames per second. HumanoidRetargeter carries an actor's bone turn and
 * hip position onto the character set as its target.
 */
using System;
using System.Numerics;
using Entities;
using Entities.Animation;
using Entities.Animation.Actions;
using Entities.Animation.Constraints;
using Entities.Animation.Layers;
using Entities.Components;
using Entities.Components.Animation;
using Entities.Persistence;
using EntityTypes;
using EntityTypes.Animation;
using Xunit;

namespace Studio.Tests.Animation
{
    public class ConstraintAndRetargetingTests
    {
        [Fact]
        public void A_locked_foot_holds_where_the_lock_began_until_it_is_released()
        {
            var world = new World();
            var hips = new Entity("Hips");
            var foot = new Entity("Foot");
            foot.SetParent(hips);
            foot.transform.localPosition = new Vector3(0.1f, -1f, 0f);
            world.Add(hips);
            var action = new TimeAction();
            // Hips x stays 0 until 0.5 s, then rises to 1 at 1 s. The left foot lock is on from
            // 0.5 s and off at 1 s.
            var x = action.fCurves.GetOrAdd(TimeAction.CurvePath(hips.guid, "localPosition.x"));
            x.AddKey(TimeLong.zero, 0f);
            x.AddKey(new TimeLong(0.5), 0f);
            x.AddKey(new TimeLong(1.0), 1f);
            var locks = new FootKinematicConstraint(hips.guid, foot.guid, Guid.Empty);
            locks.leftFootLock.AddKey(new TimeLong(0.5), 1f);
            locks.leftFootLock.AddKey(new TimeLong(1.0), 0f);
            action.constraints.Add(locks);
            var layer = new BaseTimeActionLayer(action, TimeLong.zero);
            Assert.True(layer.IsLocomotionActive());

            // At 0.75 s the curve alone would move the hips past 0, but the lock holds them where
            // it began. Once the lock is released at 1 s, the curve's value of 1 is used.
            layer.Evaluate(new TimeLong(0.75), world);
            Assert.Equal(0f, hips.transform.localPosition.X, 4);
            layer.Evaluate(new TimeLong(1.0), world);
            Assert.Equal(1f, hips.transform.localPosition.X, 4);

            var detected = new FootKinematicConstraint(hips.guid, foot.guid, Guid.Empty);
            // Sampling at 10 frames per second, the detector turns the lock on and releases it at
            // 0.6 s, the first sample after the hips leave x = 0 at 0.5 s.
            new LocomotionConstraint().DetectFootLocks(action, world, layer.range, 10, detected);
            Assert.Equal((1f, 0f), (detected.leftFootLock.GetKeyValue(0), detected.leftFootLock.GetKeyValue(1)));
            Assert.Equal(new TimeLong(0.6), detected.leftFootLock.GetKeyTime(1));
            var legacy = new FootKinematicConstraint(hips.guid, foot.guid, Guid.Empty);
            // Given the same input, the legacy detector writes only one key.
            new LocomotionLegacyConstraint().DetectFootLocks(action, world, layer.range, 10, legacy);
            Assert.Equal(1, legacy.leftFootLock.keyCount);
        }

        [Fact]
        public void An_actor_turn_from_its_reference_pose_is_applied_to_its_character()
        {
            var world = new World();
            // Builds a root with hips and spine, places the hips at the given height, and records
            // that pose as the humanoid's reference pose.
            HumanoidComponent Skeleton(string name, float hipHeight)
            {
                var root = new Entity(name);
                var hips = new Entity("Hips");
                var spine = new Entity("Spine");
                hips.SetParent(root);
                spine.SetParent(hips);
                hips.transform.localPosition = new Vector3(0, hipHeight, 0);
                world.Add(root);
                var humanoid = root.AddComponent<HumanoidComponent>();
                humanoid.SetBoneEntity(HumanBodyBone.Hips, hips);
                humanoid.SetBoneEntity(HumanBodyBone.Spine, spine);
                humanoid.SetAsReferencePose();
                return humanoid;
            }
            var actor = Skeleton("Actor", 1f);
            var character = Skeleton("Character", 2f);
            character.GetBoneEntity(HumanBodyBone.Spine).transform.localRotation = Quaternion.CreateFromAxisAngle(Vector3.UnitY, 1f);
            // The character's reference spine is turned 1 radian about Y while the actor's
            // reference spine stays unrotated. Only turns away from each reference carry over.
            character.SetAsReferencePose();
            actor.entity.AddComponent<RetargetedSkinSourceComponent>().SetTarget(character);
            var turn = Quaternion.CreateFromAxisAngle(Vector3.UnitX, 0.5f);
            actor.GetBoneEntity(HumanBodyBone.Spine).transform.localRotation = turn;
            actor.hip.localPosition = new Vector3(0.5f, 1f, 0f);

            // The actor's 0.5 radian spine turn about X is applied on top of the character's
            // reference turn, and the dot-product check allows for float error. The hip position
            // is scaled by the ratio of hip heights, 2 to 1, so (0.5, 1, 0) becomes (1, 2, 0).
            HumanoidRetargeter.RetargetAll(world);

            var expected = Quaternion.CreateFromAxisAngle(Vector3.UnitY, 1f) * turn;
            Assert.True(Quaternion.Dot(expected, character.GetBoneEntity(HumanBodyBone.Spine).transform.localRotation) > 0.9999f);
            Assert.Equal(new Vector3(1f, 2f, 0f), character.hip.localPosition);
        }
    }
}
