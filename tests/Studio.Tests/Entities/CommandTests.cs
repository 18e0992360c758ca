/*
 * Checks that EntitiesCommandManager's Do, Undo and Redo restore entity state in three cases: a
 * glove moving from one actor to another, the characterization of a humanoid's bones, and an
 * exposed component method run after a rename. Each test builds its entities in memory with no
 * scene, runs commands and compares state before and after undo.
 */
using System.Linq;
using Entities;
using Entities.Components;
using Entities.Components.LiveInput;
using Entities.ExposedDetails.Methods;
using Entities.Persistence;
using Entities.Pipeline;
using EntitiesUserFunctions;
using EntitiesUserFunctions.Commands;
using EntitiesUserFunctions.Commands.ExposedDetailCommands;
using EntitiesUserFunctions.Commands.LiveInputPairing;
using EntityTypes.Animation;
using Xunit;

namespace Studio.Tests.EntityModel
{
    public class CommandTests
    {
        [Fact]
        public void A_device_drives_one_actor_and_undo_restores_the_pairs()
        {
            // The pairing command takes this world, so all three entities are added to it as
            // roots.
            var world = new World();
            var a = EntityFactory.CreateEntityWithActorProfile().GetComponent<NewtonComponent>();
            var b = EntityFactory.CreateEntityWithActorProfile().GetComponent<NewtonComponent>();
            var glove = new Entity("Glove").AddComponent<SmartglovesComponent>();
            foreach (var root in new[] { a.entity, b.entity, glove.entity })
                world.AddEntityAsRoot(root);
            var commands = new EntitiesCommandManager(false);

            commands.Do(new PairNewtonWithSmartglovesCommand(world, a, glove));
            // Pairing the same glove with b takes it away from a, so one device drives only one
            // actor.
            commands.Do(new PairNewtonWithSmartglovesCommand(world, b, glove));
            Assert.False(a.TryGetPairedSmartgloveLeft(out _));
            Assert.Same(glove, b.GetPairedSmartgloveLeft().device);

            // Undo gives the glove back to a, and b has no paired devices left.
            commands.Undo();
            Assert.Same(glove, a.GetPairedSmartgloveLeft().device);
            Assert.Empty(b.GetPairedDevices());
            Assert.False(commands.CanUndo); // the initial command stays
            commands.Redo();
            Assert.Same(glove, b.GetPairedSmartgloveLeft().device);
        }

        [Fact]
        public void Undo_of_characterizing_a_humanoid_puts_its_bones_and_reference_pose_back()
        {
            var root = new Entity("Robot");
            var (pelvis, hips) = (new Entity("Pelvis"), new Entity("Hips"));
            pelvis.SetParent(root);
            hips.SetParent(root);
            // The pelvis sits at Y = 1 and is stored as the hips in the reference pose, which undo
            // must bring back.
            pelvis.transform.localPosition = new System.Numerics.Vector3(0, 1, 0);
            var humanoid = root.AddComponent<HumanoidComponent>();
            humanoid.SetBoneEntity(HumanBodyBone.Hips, pelvis);
            humanoid.SetAsReferencePose();
            var commands = new EntitiesCommandManager(true);

            commands.Do(new CharacterizeCommand(root));
            // After characterization, the hips bone is the entity named Hips rather than the
            // pelvis.
            Assert.Same(hips, humanoid.GetBoneEntity(HumanBodyBone.Hips));
            commands.Undo();
            Assert.Same(pelvis, humanoid.GetBoneEntity(HumanBodyBone.Hips));
            Assert.Equal(1f, humanoid.referencePose[HumanBodyBone.Hips].position.Y);
        }

        [Fact]
        public void Undo_of_a_component_method_puts_its_fields_back()
        {
            var coil = new Entity("Coil").AddComponent<CoilProComponent>();
            // One residual sample of 0.7 is stored; the coil's single exposed method clears it.
            coil.AddResidualSample(System.Numerics.Vector3.UnitX, 0.7f);
            var commands = new EntitiesCommandManager(true);

            commands.Do(new RenameEntityCommand(coil.entity, "Coil Pro"));
            // Single requires the coil to expose exactly one method, which is wrapped as an
            // undoable command.
            commands.Do(ExposedMethodManager.CreateMethodCommand(ExposedMethodFactory.GetMethods(coil).Single()));
            Assert.Empty(coil.ResidualSamples);

            // The two undos run in reverse order: first the method's change to the samples, then
            // the rename.
            commands.Undo();
            commands.Undo();
            Assert.Equal(0.7f, coil.ResidualSamples.Single().residual);
            Assert.Equal("Coil", coil.entity.name);
        }
    }
}
