/*
 * Builds the right-click menu for a character entity in the scene outliner. GetContextMenuItems
 * finds the character's animatable and retargeted-skin components once, then builds a fixed
 * sequence of groups separated by dividers: rename and visibility, position resets, retargeting,
 * and removal. Each item holds a lambda that runs only when the user picks it, so values captured
 * while building, such as the components and the current actor, are what the click uses. The
 * visibility submenu and the world-origin reset both come from the shared base class.
 */
using System.Collections.Generic;
using Assets.Studio2.Scripts.Views.Entities3DView;
using Entities;
using Entities.Abstractions.Generics;
using Entities.Animation.ClipPlayer;
using Entities.Components.Animation;
using Entities.Helper;
using Entities.Helper.Enums;
using Studio2.Scripts.Models.Sources.ContextMenu;
using StudioRuntimes;
using StudioRuntimes.Utilities;
using UnityEngine;

namespace Assets.Studio2.Scripts.Views.SceneView.SceneOutlinerContextMenuBuilders
{
    public class CharacterContextMenuBuilder : ContextMenuBuilderBase
    {
        /// <summary>
        /// The entity whose menu is built; removal targets its root rather than this entity.
        /// </summary>
        private readonly Entity _character;
        /// <summary>
        /// Outliner row for the character; it is cast to UICharacter for renaming and supplies the
        /// item type that decides whether removal is enabled.
        /// </summary>
        private readonly ISceneOutlinerItem _uiCharacter;

        public CharacterContextMenuBuilder(IStudioScene activeScene,
                                           ISceneOutlinerItem uiCharacter,
                                           Entity character) : base(activeScene)
        {
            _character = character;
            _uiCharacter = uiCharacter;
        }

        public override List<IContextMenuItem> GetContextMenuItems()
        {
            var contextMenuItems = new List<IContextMenuItem>();

            // Both components are searched for in children and captured by the item lambdas below,
            // so the menu works with whatever was found at build time.
            var characterAnimatable = _character.GetComponentInChildren<AnimatableComponent>();
            var characterRetargetedSkinConfig = _character.GetComponentInChildren<RetargetedSkinConfigurationsComponent>();

            // The null-forgiving cast requires the row to be a UICharacter; with any other row
            // type the click dereferences null.
            contextMenuItems.Add(new ContextMenuItem("Rename",
                                                     () =>
                                                     {
                                                         (_uiCharacter as UICharacter)!.RaiseOnStartRenameRequested();
                                                     }));

            // When the visualizer refuses this character, the visibility item is left out entirely
            // rather than shown disabled.
            if (EntityVisualizer.Instance.CanSetVisibilityState(_character))
            {
                contextMenuItems.Add(GetVisibilityMenuItem(characterAnimatable));
            }

            contextMenuItems.Add(new ContextMenuDivider(string.Empty));

            // This reset is offered only to characters retargeted to an actor, because it resets
            // relative to that actor's origin using the retargeted skin configuration.
            if (RetargetingHelper.IsRetargetedToActor(_character, out var actorEntity))
            {
                contextMenuItems.Add(new ContextMenuItem("Reset position to Actor origin",
                                                         () =>
                                                         {
                                                             ActiveScene.ResetCustomCharacterToOrigin(characterRetargetedSkinConfig);
                                                         }));
            }

            // Uses the base helper, which moves a connected coil when the entity has a
            // NewtonComponent with a CoilProComponent and does a plain world reset otherwise.
            contextMenuItems.Add(new ContextMenuItem("Reset position to world origin",
                                                     () => { ResetPositionToWorldOrigin(_character); }));

            contextMenuItems.Add(new ContextMenuItem("Reset scale",
                                                     () =>
                                                     {
                                                         ActiveScene.ResetTransformScale(_character);
                                                     }));

            contextMenuItems.Add(new ContextMenuDivider(string.Empty));

            // Adds the retarget submenu and, when the character is already attached, a detach
            // item.
            var retargetingActions = GetRetargetingContextMenuOptions();
            contextMenuItems.AddRange(retargetingActions);

            contextMenuItems.Add(new ContextMenuDivider(string.Empty));
            // The item is disabled when the scene helper says this item type cannot be deleted,
            // and it is bound to the delete shortcut.
            contextMenuItems.Add(new ContextMenuItem("Remove from scene",
                                                     () =>
                                                     {
                                                         ScenePresenter.instance.RequestRemoveEntity(_character.root);
                                                     },
                                                     StudioSceneHelper.CanBeDeleted(_uiCharacter.ItemType, ActiveScene),
                                                     shortcutKeyName: "delete"));
            return contextMenuItems;
        }

        /// <summary>
        /// Returns one or two items: a 'Retarget to Actor' parent listing every option from the
        /// helper, and a detach item only when the helper reports a current actor. With zero
        /// options the parent still appears but is disabled.
        /// </summary>
        private List<IContextMenuItem> GetRetargetingContextMenuOptions()
        {
            var retargetingOptions = StudioRetargetingHelper.GetRetargetingActionsForCharacter(ActiveScene, _character, out var currentRetargetedActor);

            var contextMenuItems = new List<IContextMenuItem>();

            var submenuItems = new EventList<IContextMenuItem>();
            foreach (var option in retargetingOptions)
            {
                // Each option keeps its own availability flag, so unavailable targets stay listed
                // but cannot be picked.
                submenuItems.Add(new ContextMenuItem(option.TargetName, option.RetargetingAction, option.IsAvailable));
            }

            // A null action means the item only opens its submenu.
            contextMenuItems.Add(new ContextMenuItem("Retarget to Actor",
                                                     null,
                                                     retargetingOptions.Count > 0,
                                                     submenuItems));

            // The actor reported at build time is captured, so detaching acts on that actor even
            // if the scene changed since the menu opened.
            if (currentRetargetedActor != null)
            {
                contextMenuItems.Add(new ContextMenuItem($"Detach from {currentRetargetedActor.name}",
                                                         () =>
                                                         {
                                                             StudioRetargetingHelper.DetachActorFromCharacter(ActiveScene, currentRetargetedActor);
                                                         }));
            }

            return contextMenuItems;
        }

        /// <summary>
        /// Resolves the actor's animatable only when the character is retargeted and passes null
        /// otherwise, so the base helper builds character-only options in that case. The item is
        /// always enabled and has no direct action.
        /// </summary>
        private IContextMenuItem GetVisibilityMenuItem(AnimatableComponent characterAnimatable)
        {
            var actorAnimatableComponent = RetargetingHelper.IsRetargetedToActor(characterAnimatable.entity, out var actorEntity) ? actorEntity.GetComponent<AnimatableComponent>() : null;
            return new ContextMenuItem("Set visibility",
                                       null,
                                       true,
                                       GetVisibilityOptionsForActorCharacter(characterAnimatable, actorAnimatableComponent));
        }
    }
}
