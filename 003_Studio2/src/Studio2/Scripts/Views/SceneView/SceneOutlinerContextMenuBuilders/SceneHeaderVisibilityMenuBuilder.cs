/*
 * Builds the visibility menu for an actor or character entity in the scene header. Both overloads
 * first require the entity visualizer to allow visibility changes for the entity. They then
 * collect the animatable component of the entity and of its retarget partner. Either failure
 * throws InvalidOperationException. The options come from GetVisibilityOptionsForActorCharacter,
 * which receives the character component first and the actor component second; the callback
 * overload also passes its callback along.
 */
using Studio2.Scripts.Models.Sources.ContextMenu;
using Assets.Studio2.Scripts.Views.Entities3DView;
using Entities;
using Entities.Components.Animation;
using Entities.Extensions;
using Entities.Helper;
using StudioRuntimes;
using System;
using System.Collections.Generic;

namespace Assets.Studio2.Scripts.Views.SceneView.SceneOutlinerContextMenuBuilders
{
    public class SceneHeaderVisibilityMenuBuilder : ContextMenuBuilderBase
    {
        private readonly Entity _entity;

        public SceneHeaderVisibilityMenuBuilder(IStudioScene activeScene, Entity entity) : base(activeScene)
        {
            _entity = entity;
        }

        public override List<IContextMenuItem> GetContextMenuItems()
        {
            // Throws rather than returning an empty menu, so a caller that may reach an entity
            // without visibility support has to check or catch first.
            if (!EntityVisualizer.Instance.CanSetVisibilityState(_entity)) throw new InvalidOperationException($"Cannot set visibility state for entity {_entity.name}");

            // Get relevant animatable components for the entity pairs, ignoring retargeting if not given an Actor or Character
            bool hasAnimatableComponents = TryGetActorCharacterAnimatableComponents(_entity, out AnimatableComponent actorAnimatable, out AnimatableComponent characterAnimatable);
            if (!hasAnimatableComponents) throw new InvalidOperationException($"Could not get any animatable component for {_entity.name}");

            // Note the argument order: character first, then actor, the reverse of the out
            // parameters above.
            return GetVisibilityOptionsForActorCharacter(characterAnimatable, actorAnimatable);
        }

        /// <summary>
        /// Applies the same checks as the parameterless overload; only the forwarding of the
        /// callback differs.
        /// </summary>
        public List<IContextMenuItem> GetContextMenuItems(Action postActionCallback)
        {
            if (!EntityVisualizer.Instance.CanSetVisibilityState(_entity)) throw new InvalidOperationException($"Cannot set visibility state for entity {_entity.name}");

            // Get relevant animatable components for the entity pairs, ignoring retargeting if not given an Actor or Character
            bool hasAnimatableComponents = TryGetActorCharacterAnimatableComponents(_entity, out AnimatableComponent actorAnimatable, out AnimatableComponent characterAnimatable);
            if (!hasAnimatableComponents) throw new InvalidOperationException($"Could not get any animatable component for {_entity.name}");

            return GetVisibilityOptionsForActorCharacter(characterAnimatable, actorAnimatable, postActionCallback);
        }

        /// <summary>
        /// For an actor, the actor side is its own component and the character side comes from the
        /// character it is retargeted to, if any; for a character, the roles are mirrored. Any
        /// other entity type leaves both sides null.
        /// </summary>
        private bool TryGetActorCharacterAnimatableComponents(Entity entity, out AnimatableComponent actorAnimatable, out AnimatableComponent characterAnimatable)
        {
            characterAnimatable = null;
            actorAnimatable = null;

            switch (EntityTypeHelper.GetEntityType(entity))
            {
                case EntityTypes.Enums.EntityType.ACTOR:
                    actorAnimatable = entity.GetComponent<AnimatableComponent>();
                    characterAnimatable = RetargetingHelper.IsRetargetedToCharacter(entity, out Entity retargetCharacterEntity) ? retargetCharacterEntity.GetComponent<AnimatableComponent>() : null;
                    break;
                case EntityTypes.Enums.EntityType.CHARACTER:
                    characterAnimatable = entity.GetComponent<AnimatableComponent>();
                    actorAnimatable = RetargetingHelper.IsRetargetedToActor(entity, out Entity retargetActorEntity) ? retargetActorEntity.GetComponent<AnimatableComponent>() : null;
                    break;
            }

            // True when at least one side was found, so an actor with no retarget still succeeds,
            // with a null character component.
            return characterAnimatable != null || actorAnimatable != null;
        }
    }
}
