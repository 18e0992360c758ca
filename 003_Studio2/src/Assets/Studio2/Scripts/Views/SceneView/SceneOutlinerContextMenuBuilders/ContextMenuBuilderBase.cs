/*
 * Shared base for the outliner context-menu builders. It holds the active scene for subclasses,
 * declares GetContextMenuItems, and provides helpers for visibility submenus and position resets.
 * The visibility helper builds separate lists of mesh, actor and character items, disables each
 * item that matches the current state, and joins the non-empty lists under labelled dividers. Each
 * visibility item sends its change through the scene presenter and can run an optional callback
 * afterwards.
 */
using System;
using System.Collections.Generic;
using Entities;
using Entities.Abstractions.Generics;
using Entities.Components;
using Entities.Components.Animation;
using Entities.Components.LiveInput;
using Entities.Extensions;
using Entities.Helper;
using Entities.Helper.Enums;
using Studio2.Scripts.Models.Sources.ContextMenu;
using StudioRuntimes;
using StudioRuntimes.Utilities;
using UnityEngine;

namespace Assets.Studio2.Scripts.Views.SceneView.SceneOutlinerContextMenuBuilders
{
    public abstract class ContextMenuBuilderBase
    {
        /// <summary>
        /// Set by the constructor and used by subclasses for scene queries and edits.
        /// </summary>
        protected IStudioScene ActiveScene;

        public abstract List<IContextMenuItem> GetContextMenuItems();

        public ContextMenuBuilderBase(IStudioScene activeScene)
        {
            ActiveScene = activeScene;
        }

        /// <summary>
        /// Either component may be null, but if both are null no list gets items and
        /// InvalidOperationException is thrown. Mesh states are offered only when an actor
        /// component exists. Picking one applies it to the actor and, if present, to the character
        /// as well.
        /// </summary>
        protected EventList<IContextMenuItem> GetVisibilityOptionsForActorCharacter(AnimatableComponent characterAnimatableComponent,
            AnimatableComponent actorAnimatableComponent,
            Action postActionCallback = null)
        {
            var contextMenuMeshSpecificStates = new EventList<IContextMenuItem>();
            var contextMenuCharacterStates = new EventList<IContextMenuItem>();
            var contextMenuActorStates = new EventList<IContextMenuItem>();
            if (actorAnimatableComponent != null)
            {
                // Distinct drops enum members that share an underlying value, so aliases do not
                // produce duplicate entries.
                foreach (MeshVisibilityState state in System.Linq.Enumerable.Distinct(Enum.GetValues<MeshVisibilityState>()))
                {
                    // DontOverride is never offered as a menu choice.
                    if (state == MeshVisibilityState.DontOverride)
                    {
                        continue;
                    }

                    // The item is disabled for the state the actor's humanoid mesh is already in.
                    contextMenuMeshSpecificStates.Add(new ContextMenuItem(state.GetDescription(),
                            () =>
                            {
                                ScenePresenter.instance.ChangeMeshVisibilityState(actorAnimatableComponent, state);
                                if (characterAnimatableComponent != null)
                                {
                                    ScenePresenter.instance.ChangeMeshVisibilityState(characterAnimatableComponent, state);
                                }
                            },
                            state != actorAnimatableComponent.HumanoidMeshVisibilityState,
                            postActionCallback: postActionCallback));
                }
            }

            // Each entity visibility state yields one actor item and one character item when those
            // components exist, with an icon looked up by state from the icon config.
            foreach (EntityVisibilityState state in System.Linq.Enumerable.Distinct(Enum.GetValues<EntityVisibilityState>()))
            {
                if (actorAnimatableComponent != null)
                {
                    contextMenuActorStates.Add(new ContextMenuItem(state.GetDescription(),
                                                                   () => { ScenePresenter.instance.SetEntityVisibilityState(actorAnimatableComponent, state); },
                                                                   state != actorAnimatableComponent.entityVisibilityState,
                                                                   icon: StudioIconManager.Config.visibilityIcons[state].texture,
                                                                   postActionCallback: postActionCallback));
                }

                if (characterAnimatableComponent != null)
                {
                    contextMenuCharacterStates.Add(new ContextMenuItem(state.GetDescription(),
                                                                       () => { ScenePresenter.instance.SetEntityVisibilityState(characterAnimatableComponent, state); },
                                                                       state != characterAnimatableComponent.entityVisibilityState,
                                                                       icon: StudioIconManager.Config.visibilityIcons[state].texture,
                                                                       postActionCallback: postActionCallback));
                }
            }

            var contextMenuOptions = new EventList<IContextMenuItem>();

            // Layout by case: both components give Mesh, Actor and Character sections. Actor only
            // gives Mesh and Actor sections. Character only gives its items with no divider.
            if (contextMenuActorStates.Count > 0 && contextMenuCharacterStates.Count > 0)
            {
                contextMenuOptions.Add(new ContextMenuDivider("Mesh"));
                contextMenuOptions.AddRange(contextMenuMeshSpecificStates);
                contextMenuOptions.Add(new ContextMenuDivider("Actor"));
                contextMenuOptions.AddRange(contextMenuActorStates);
                contextMenuOptions.Add(new ContextMenuDivider("Character"));
                contextMenuOptions.AddRange(contextMenuCharacterStates);
            }
            else if (contextMenuActorStates.Count > 0)
            {
                contextMenuOptions.Add(new ContextMenuDivider("Mesh"));
                contextMenuOptions.AddRange(contextMenuMeshSpecificStates);
                contextMenuOptions.Add(new ContextMenuDivider("Actor"));
                contextMenuOptions.AddRange(contextMenuActorStates);
            }
            else if (contextMenuCharacterStates.Count > 0)
            {
                contextMenuOptions.AddRange(contextMenuCharacterStates);
            }
            else
            {
                throw new InvalidOperationException("Neither actor or character have valid animatable component");
            }

            return contextMenuOptions;
        }

        /// <summary>
        /// Only entities that carry a NewtonComponent themselves are supported; any other entity
        /// throws.
        /// </summary>
        protected void ResetPositionToLocalOrigin(Entity entity)
        {
            if (!entity.TryGetComponent(out NewtonComponent actor))
            {
                throw new NotImplementedException();
            }

            ActiveScene.ResetActorPositionToLocalOrigin(actor.entity);
        }

        /// <summary>
        /// For an actor with a connected coil, PlaceCoilProToHaveActorInOrigin is called with the
        /// coil and the actor. Every other entity gets a plain world-origin reset.
        /// </summary>
        protected void ResetPositionToWorldOrigin(Entity entity)
        {
            if (entity.TryGetComponent(out NewtonComponent actor) && CoilProHelper.IsCoilProConnected(actor, out CoilProComponent coilProComponent))
            {
                ActiveScene.PlaceCoilProToHaveActorInOrigin(coilProComponent, actor);
            }
            else
            {
                ActiveScene.ResetPositionToWorldOrigin(entity);
            }
        }
    }
}
