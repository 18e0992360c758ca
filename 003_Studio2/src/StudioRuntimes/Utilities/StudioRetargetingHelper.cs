/*
 * Builds menu entries for pairing actors with characters. It performs a pairing by pointing a
 * RetargetedSkinSourceComponent on the actor's root at the character's humanoid. The entry lists
 * come from the scene world's characters or actors. Each entry carries a closure that calls
 * RetargetActorToCharacter when chosen, plus an availability flag from RetargetingHelper. Both
 * pairing and detaching tell a StudioScene about the change, passing the actor's Newton component
 * and the previous and new animatable components.
 */
using System;
using System.Collections.Generic;
using Entities;
using Entities.Components;
using Entities.Components.Animation;
using Entities.Helper;
using StudioRuntimes.Managers;

namespace StudioRuntimes.Utilities
{
    /// <summary>Retargets an actor onto a character (the actor's skin source points at the character's humanoid) and
    /// detaches it, through the scene's undoable commands; lists the retargeting choices the menus offer.</summary>
    public static class StudioRetargetingHelper
    {
        /// <summary>
        /// One menu entry: its label, the action run when it is chosen, and whether it may be
        /// chosen.
        /// </summary>
        public class RetargetingOptions
        {
            public string TargetName { get; }
            public Action RetargetingAction { get; }
            public bool IsAvailable { get; }

            public RetargetingOptions(string targetName, Action retargetingAction, bool isAvailable)
            {
                TargetName = targetName;
                RetargetingAction = retargetingAction;
                IsAvailable = isAvailable;
            }
        }

        /// <summary>Every character of the scene; one already driven (by this actor or another) is not available.</summary>
        public static List<RetargetingOptions> GetRetargetingActionsForActor(IStudioScene scene, Entity actor)
        {
            var options = new List<RetargetingOptions>();
            foreach (Entity character in scene.world.GetCharacters())
            {
                // The driving actor is discarded; any existing driver, this actor included, marks
                // the character unavailable.
                bool isDriven = RetargetingHelper.IsRetargetedToActor(character, out _);
                // The closure captures this iteration's character and runs only when the entry is
                // picked, so the scene may have changed by then.
                options.Add(new RetargetingOptions(character.name, () => RetargetActorToCharacter(scene, actor, character), !isDriven));
            }
            return options;
        }

        /// <summary>Every actor of the scene that drives no character yet, and the actor driving this character now.</summary>
        public static List<RetargetingOptions> GetRetargetingActionsForCharacter(IStudioScene scene, Entity character, out Entity currentRetargetedActor)
        {
            // Only the out value is used; the bool result is discarded.
            RetargetingHelper.IsRetargetedToActor(character, out currentRetargetedActor);
            var options = new List<RetargetingOptions>();
            foreach (Entity actor in scene.world.GetActors())
            {
                // An actor already driving any character, including this one, is marked
                // unavailable.
                bool isBusy = actor.IsRetargetedToCharacter(out _);
                options.Add(new RetargetingOptions(actor.name, () => RetargetActorToCharacter(scene, actor, character), !isBusy));
            }
            return options;
        }

        public static void RetargetActorToCharacter(IStudioScene scene, Entity actor, Entity character)
        {
            // The humanoid is searched for under the character's root, so any entity of the
            // character works. A null character or one without a humanoid makes the call return
            // without changes.
            HumanoidComponent humanoid = character?.root.GetComponentInChildren<HumanoidComponent>();
            if (actor == null || humanoid == null)
                return;
            Entity actorRoot = actor.root;
            // Reusing an existing source means retargeting an attached actor replaces its target
            // instead of adding a second component.
            if (!actorRoot.TryGetComponent(out RetargetedSkinSourceComponent source))
            {
                scene.AddComponent(actorRoot, typeof(RetargetedSkinSourceComponent));
                // AddComponent takes a type, so the new instance is read back from the root.
                source = actorRoot.GetComponent<RetargetedSkinSourceComponent>();
            }
            // Read before SetTarget so the event can report what was driven before. The
            // null-conditional reads give null when the source had no earlier target.
            AnimatableComponent previous = source.target.component?.entity?.root.GetComponentInChildren<AnimatableComponent>();
            source.SetTarget(humanoid);
            (scene as StudioScene)?.RaiseActorRetargetUpdated(actorRoot.GetComponentInChildren<NewtonComponent>(), previous, humanoid.entity.root.GetComponentInChildren<AnimatableComponent>());
        }

        public static void DetachActorFromCharacter(IStudioScene scene, Entity actor)
        {
            // Does nothing unless the actor currently has a source pointing at a character.
            if (actor != null && actor.IsRetargetedToCharacter(out Entity character, out RetargetedSkinSourceComponent source))
            {
                // Removing the component through the scene ends the pairing. The event then
                // reports the old character and null as the new target.
                scene.RemoveComponent(source);
                (scene as StudioScene)?.RaiseActorRetargetUpdated(actor.root.GetComponentInChildren<NewtonComponent>(), character.root.GetComponentInChildren<AnimatableComponent>(), null);
            }
        }
    }
}
