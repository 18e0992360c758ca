/*
 * Tests the entity World: lookups by id, type and hierarchy, property-change notifications, how an
 * actor is built from profile measurements, and save/load round trips. Each test builds its own
 * World and entities, so no state is shared between tests. The assertions pin down behaviour that
 * is easy to break, such as which entity becomes a root, which events fire and what serialization
 * has to keep.
 */
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using Entities;
using Entities.Components;
using Entities.Components.Animation;
using Entities.Components.LiveInput;
using Entities.Events;
using Entities.Helper;
using Entities.Helper.Enums;
using Entities.Persistence;
using Entities.Persistence.Serializer;
using Entities.Pipeline;
using EntityTypes.Animation;
using EntityTypes.Enums;
using Xunit;

namespace Studio.Tests.EntityModel
{
    public class WorldTests
    {
        [Fact]
        public void Entities_and_components_are_found_by_id_type_and_hierarchy()
        {
            var world = new World("w");
            var coil = new Entity("Coil");
            var child = new Entity("Child");
            child.SetParent(coil);
            var coilPro = child.AddComponent<CoilProComponent>();
            var removed = new List<Entity>();
            world.onEntityRemoved += (_, e) => removed.Add(e);
            world.Add(child);

            Assert.Same(world, child.world);
            Assert.Same(child, world.FindEntity(child.guid));
            Assert.Same(coilPro, coil.GetComponentInChildren<CoilProComponent>());
            Assert.Same(coilPro, world.GetCoilPro());
            Assert.Equal(EntityType.CoilPro, coil.GetEntityType());
            Assert.False(coil.TryGetComponent<CoilProComponent>(out _));

            var other = new Entity("Other");
            // Reparenting an entity that was added as a root must remove it from RootEntities,
            // leaving only coil, while it keeps its world reference.
            world.AddEntityAsRoot(other);
            other.SetParent(coil);
            Assert.Equal(new[] { coil }, world.RootEntities);
            Assert.Same(world, other.world);

            // Removing the root also takes its descendants out of the id lookup. The removed
            // handler is expected to fire once, for coil only, and not once per descendant.
            Assert.True(world.Remove(coil));
            Assert.Null(world.FindEntity(child.guid));
            Assert.Equal(new[] { coil }, removed);
        }

        [Fact]
        public void Registered_property_changes_raise_their_key_until_unregistered()
        {
            var world = new World();
            var entity = new Entity("e");
            world.AddEntityAsRoot(entity);
            var animatable = entity.AddComponent<AnimatableComponent>();
            var events = new List<ComponentPropertyChangedEvent>();
            world.OnComponentPropertyValueChanged += (_, e) => events.Add(e);
            // Each registration returns a key that identifies its own property, and every raised
            // event carries that key. The visibility key and the transform rotation key are
            // distinct.
            var key = world.RegisterComponentPropertyValueChange(animatable, nameof(AnimatableComponent.entityVisibilityState));
            var rotationKey = world.RegisterComponentPropertyValueChange(entity.transform, nameof(TransformComponent.localRotationEuler));

            // Of these five assignments, the test expects exactly two events, in order: the first
            // visibility change and the rotation change. The unchanged value, the unregistered
            // mesh property and the change made after unregistering must all stay silent.
            animatable.entityVisibilityState = EntityVisibilityState.Hide;
            animatable.entityVisibilityState = EntityVisibilityState.HIDDEN; // same value: no event
            animatable.HumanoidMeshVisibilityState = MeshVisibilityState.FaceOnly; // not registered
            entity.transform.localRotationEuler = new Vector3(0, 90, 0);
            world.UnRegisterComponentPropertyValueChange(key);
            animatable.entityVisibilityState = EntityVisibilityState.Default;

            Assert.Equal(new[] { key, rotationKey }, events.Select(e => e.Key));
            Assert.Same(animatable, events[0].Component);
            // The third argument is the decimal precision, so the stored Euler Y must read back as
            // 90 to three places.
            Assert.Equal(90, entity.transform.localRotationEuler.Y, 3);
        }

        [Fact]
        public void An_actor_is_built_from_its_profile_measurements()
        {
            var actor = EntityFactory.CreateEntityWithActorProfile();
            var other = EntityFactory.CreateEntityWithActorProfile();
            var humanoid = actor.GetComponent<HumanoidComponent>();
            var profile = actor.GetComponent<ActorProfileComponent>();

            profile.SetFromActorProfileData(new ActorProfileData("Tall", new EntityTypes.Color.Color(1, 0, 0),
                new Dictionary<ActorDimension, float> { { ActorDimension.TotalHeight, 2f }, { ActorDimension.HipHeight, 1.2f } }));

            Assert.NotEqual(actor.guid, other.guid);
            // Applying profile data also renames the entity to the profile name.
            Assert.Equal("Tall", actor.name);
            Assert.Equal(2f, humanoid.GetBoneEntity(HumanBodyBone.HeadTop).transform.position.Y, 4);
            Assert.Equal(1.2f, humanoid.GetBoneEntity(HumanBodyBone.Hips).transform.position.Y, 4);
            Assert.Equal(1.2f, profile.LegLength(), 4);
            Assert.Equal(2f * 0.818f, humanoid.GetBoneEntity(HumanBodyBone.LeftUpperArm).transform.position.Y, 4);
            Assert.Equal(1f - 0.216f, humanoid.GetBoneEntity(HumanBodyBone.LeftHand).transform.position.X, 4);
            Assert.True(profile.GetDimensionValue(ActorDimension.KneeHeight, out var autoset) > 0 && autoset);
        }

        [Fact]
        public void A_saved_world_loads_back_the_same()
        {
            var world = new World("Scene");
            var actor = EntityFactory.CreateEntityWithActorProfile();
            world.AddEntityAsRoot(actor);
            actor.transform.localPosition = new Vector3(1, 2, 3);
            // AddComponent returns the component, so the glove entity is reached through
            // glove.entity when it is added to the world.
            var glove = new Entity("Glove").AddComponent<SmartglovesComponent>();
            glove.IsRight = true;
            world.AddEntityAsRoot(glove.entity);
            actor.GetComponent<NewtonComponent>().Pair(glove);
            // A fresh Newton world is loaded only to borrow its first root, which is a character
            // with a HumanoidComponent to retarget onto.
            var character = EntityFactory.LoadNewtonWorld(false).RootEntities[0];
            world.AddEntityAsRoot(character);
            actor.AddComponent<RetargetedSkinSourceComponent>().SetTarget(character.GetComponent<HumanoidComponent>());

            // A full round trip through the serializer. The checks below only compare the two
            // worlds, so anything that serialization drops shows up as a mismatch.
            var loaded = WorldSerializer.Deserialize(WorldSerializer.Serialize(world));

            Assert.Equal("Scene", loaded.Name);
            // Entity order, guids, names, parent guids and world positions must all match one for
            // one.
            Assert.Equal(world.Entities.Select(e => (e.guid, e.name, e.parent?.guid, e.transform.position)),
                loaded.Entities.Select(e => (e.guid, e.name, e.parent?.guid, e.transform.position)));
            var loadedActor = loaded.FindEntity(actor.guid);
            Assert.Equal(actor.components.Select(c => c.GetType()), loadedActor.components.Select(c => c.GetType()));
            // After loading, the transform must still be the first component and the same instance
            // that the transform property returns.
            Assert.Same(loadedActor.transform, loadedActor.components[0]);
            // References across entities, such as the bone mapping, the glove pairing and the
            // retarget target, are expected to be restored by guid into the loaded entities rather
            // than the originals.
            Assert.Equal(actor.GetComponent<HumanoidComponent>().GetBoneEntity(HumanBodyBone.Head).guid,
                loadedActor.GetComponent<HumanoidComponent>().GetBoneEntity(HumanBodyBone.Head).guid);
            Assert.True(loadedActor.GetComponent<NewtonComponent>().TryGetPairedSmartgloveRight(out var paired));
            Assert.Equal(glove.guid, paired.device.guid);
            Assert.True(RetargetingHelper.IsRetargetedToActor(loaded.FindEntity(character.guid), out var retargetedActor));
            Assert.Same(loadedActor, retargetedActor);
            Assert.Equal(EntityType.Character, loaded.FindEntity(character.guid).GetEntityType());
        }
    }
}
