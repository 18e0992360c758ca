namespace Assets.Studio2.Scripts.Views.SceneView
{
	using System.Collections.Generic;
	using Entities.Animation.Actions;
	using Entities.Components.Animation;
	using Entities.Persistence.IWorld;
	using global::Studio2.Scripts.Managers;
	using Studio2.Scripts.UI.DragAndDrop;
	using Serilog;
	using System.Linq;
	using Entities.Helper.Enums;
	using Entities.Components;

	/// <summary>
	/// This class deals with all actions needed to update Scene Outliner Character list (from old UIActorManager)
	/// </summary>
	public class CharacterHandler : BaseEntityHandler<UICharacter>
	{
		/// <summary>
		/// Characters need no input pairing, unlike actors.
		/// </summary>
		public CharacterHandler(IStudioMixPanelTrackingManager mixPanelTrackingManager, ILogger logger) : base(mixPanelTrackingManager, logger)
		{

		}

		protected override UICharacter SceneItemConstructor(Entities.Entity sceneElement)
		{
			// Each row is a drag source of type CHARACTER; only the entity argument is filled.
			UICharacter item = new UICharacter(sceneElement, new DragAndDropSenderInitializationArgs(DragAndDropObjectType.CHARACTER, null, null, null, null, null, sceneElement));
			return item;
		}

		protected override List<int> RegisterComponentPropertyValueChanges(IWorldOfEntities world, Entities.Entity sceneElement)
		{
			List<int> commands = base.RegisterComponentPropertyValueChanges(world, sceneElement);
			if (sceneElement.TryGetComponent(out AnimatableComponent animatableComponent))
			{
				commands.Add(world.RegisterComponentPropertyValueChange(animatableComponent, nameof(AnimatableComponent.entityVisibilityState)));
			}
			if (sceneElement.TryGetComponent(out TransformComponent transformComponent))
			{
				commands.Add(world.RegisterComponentPropertyValueChange(transformComponent, nameof(TransformComponent.localPosition)));
				commands.Add(world.RegisterComponentPropertyValueChange(transformComponent, nameof(TransformComponent.localRotationEuler)));
				// Unlike actors, characters also track scale.
				commands.Add(world.RegisterComponentPropertyValueChange(transformComponent, nameof(TransformComponent.localScale)));
			}
			return commands;
		}

		public override void RemoveSceneItem(UICharacter item)
		{
			base.RemoveSceneItem(item);
			// Runs after base removal and clears the counterpart's link so it does not keep
			// pointing at the removed character.
			item.RetargetedTo?.SetRetargetedTo(null);
		}

		protected override SceneOutlinerContextMenuBuilders.ContextMenuBuilderBase GetContextMenuBuilder(UICharacter item)
		{
			return new SceneOutlinerContextMenuBuilders.CharacterContextMenuBuilder(ActiveScene, item, GetSceneElement(item));
		}

		/// <summary>
		/// Updates all the visibility states of all characters, which is stored on their associated entities.
		/// See <see cref="SetCharacterVisibilityStateFromEntity(UICharacter)"/> for more information.
		/// </summary>
		public void UpdateVisibilityStateOfAllCharacters()
		{
			// Iterates a copied list, so changes to the handler during the loop do not affect it.
			IReadOnlyList<UICharacter> characters = GetAllSceneItems();
			foreach (var character in characters)
			{
				SetCharacterVisibilityStateFromEntity(character);
			}
		}

		/// <summary>
		/// Applies visibility state stored in the animatable component within the characters associated 
		/// entity, to the given character.
		/// </summary>
		/// <param name="character">The character that requires a visibility state.</param>
		public void SetCharacterVisibilityStateFromEntity(UICharacter character)
		{
			Entities.Entity entity = GetSceneElement(character);
			// Visibility is read from the entity's AnimatableComponent each time rather than
			// stored on the character.
			EntityVisibilityState visibilityState = entity.GetComponentInChildren<AnimatableComponent>().entityVisibilityState;

			character.SetVisibilityState(visibilityState);
		}
	}
}
