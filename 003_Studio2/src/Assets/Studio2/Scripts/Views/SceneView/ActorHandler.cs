/*
 * Manages scene outliner items for actor entities on top of the shared entity handler. Each
 * UIActor is built with a drag-and-drop callback, and each actor tracks changes to its visibility
 * state and local position and rotation. A drop onto an actor either pairs the dragged body, hand
 * or face live input with the actor's NewtonComponent or retargets the actor to a dragged
 * character. Any failure is rethrown as an ErrorCodeException with a case-specific code. It also
 * answers coil pro and visibility queries across actors.
 */
namespace Assets.Studio2.Scripts.Views.SceneView
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using Entities.Animation.Actions.LiveActions;
	using Entities.Components;
	using Entities.Components.Animation;
	using Entities.Components.LiveInput;
	using Entities.Helper.Enums;
	using Entities.Persistence.IWorld;
	using global::Studio2.Scripts.Managers;
	using Studio2.Scripts.UI.DragAndDrop;
	using StudioRuntimes.Managers;
	using Serilog;
	using global::Studio2.Scripts.Exceptions;
	using global::Studio2.Scripts.UI.MessageBox;
	using StudioRuntimes.Utilities;

	/// <summary>
	/// This class deals with all actions needed to update Scene Outliner Actor list (from old UIActorManager)
	/// </summary>
	public class ActorHandler : BaseEntityHandler<UIActor>
	{
		private readonly IInputPairingManager _inputPairingManager;

		public ActorHandler(IInputPairingManager inputPairingManager, IStudioMixPanelTrackingManager mixPanelTrackingManager, ILogger logger) : base(mixPanelTrackingManager, logger)
		{
			_inputPairingManager = inputPairingManager;
		}

		protected override UIActor SceneItemConstructor(Entities.Entity sceneElement)
		{
			// Passing DragAndDropReceived lets a drop onto this actor's row call back into the
			// handler together with the receiving UIActor.
			UIActor item = new UIActor(sceneElement, DragAndDropReceived);
			return item;
		}

		protected override List<int> RegisterComponentPropertyValueChanges(IWorldOfEntities world, Entities.Entity sceneElement)
		{
			// The base returns an empty list; each id appended here is mapped to this item's Guid
			// by BaseEntityHandler.CreateSceneItem, so changes to these properties reach
			// OnComponentPropertyValueChanged.
			List<int> commands = base.RegisterComponentPropertyValueChanges(world, sceneElement);
			if (sceneElement.TryGetComponent(out AnimatableComponent animatableComponent))
			{
				commands.Add(world.RegisterComponentPropertyValueChange(animatableComponent, nameof(AnimatableComponent.entityVisibilityState)));
			}
			if (sceneElement.TryGetComponent(out TransformComponent transformComponent))
			{
				commands.Add(world.RegisterComponentPropertyValueChange(transformComponent, nameof(TransformComponent.localPosition)));
				// Unlike CharacterHandler, localScale is not tracked for actors.
				commands.Add(world.RegisterComponentPropertyValueChange(transformComponent, nameof(TransformComponent.localRotationEuler)));
			}
			return commands;
		}

		public override void RemoveSceneItem(UIActor item)
		{
			base.RemoveSceneItem(item);
			// The null-conditional skips this when no item is linked through RetargetedTo.
			item.RetargetedTo?.SetRetargetedTo(null);
		}

		// DragAndDrop stuff
		private void DragAndDropReceived(DragAndDropOperationEventArgs dragAndDropArgs, UIActor actorThatReceived)
		{
			Entities.Entity activeEntity = GetSceneElement(actorThatReceived);
			// GetSceneElement logs and throws if the actor is not registered; this NewtonComponent
			// is the target for all three pairing cases.
			NewtonComponent newtonComponent = activeEntity.GetComponent<NewtonComponent>();

			switch (dragAndDropArgs.operationType)
			{
				case DragAndDropObjectType.NONE:
				case DragAndDropObjectType.ENTITY:
				{
					// Do Nothing, this should rarely, if ever happen.
				}
				break;
				case DragAndDropObjectType.INPUT_DEVICE_BODY:
				{
					try
					{
						BodyCaptureLiveAction bodyCaptureLiveAction = dragAndDropArgs.sender.BodyCaptureLiveActionToSend;
						ScenePresenter.instance.PairLiveInputWithActor(newtonComponent, bodyCaptureLiveAction.GetLiveInputComponent<BaseLiveInputComponent>());
					}
					catch (Exception e)
					{
						// The original exception is kept as the inner exception; the hand, face
						// and character cases wrap failures the same way, each with its own code.
						throw new ErrorCodeException(ErrorCode.PAIR_BODY_TO_ACTOR_FAILED, e);
					}
				}
				break;
				case DragAndDropObjectType.INPUT_DEVICE_HAND_RIGHT:
				case DragAndDropObjectType.INPUT_DEVICE_HAND_LEFT:
				{
					// Hand property is stored within SmartgloveComponent.
					try
					{
						SmartgloveLiveAction smartgloveLiveAction = dragAndDropArgs.sender.SmartgloveLiveActionToSend;
						ScenePresenter.instance.PairLiveInputWithActor(newtonComponent, smartgloveLiveAction.GetLiveInputComponent<SmartglovesComponent>());
					}
					catch (Exception e)
					{
						throw new ErrorCodeException(ErrorCode.PAIR_HAND_TO_ACTOR_FAILED, e);
					}
				}
				break;
				case DragAndDropObjectType.INPUT_DEVICE_FACE:
				{
					try
					{
						FaceCaptureLiveAction faceCaptureLiveAction = dragAndDropArgs.sender.FaceCaptureLiveActionToSend;
						ScenePresenter.instance.PairLiveInputWithActor(newtonComponent, faceCaptureLiveAction.GetLiveInputComponent<FaceCaptureComponent>());
					}
					catch (Exception e)
					{
						throw new ErrorCodeException(ErrorCode.PAIR_FACE_TO_ACTOR_FAILED, e);
					}
				}
				break;
				case DragAndDropObjectType.CHARACTER:
				{
					try
					{
						// Retargeting works on the entity itself rather than its NewtonComponent.
						StudioRetargetingHelper.RetargetActorToCharacter(ActiveScene, activeEntity, dragAndDropArgs.sender.CharacterObjectToSend);
					}
					catch (Exception e)
					{
						throw new ErrorCodeException(ErrorCode.RETARGET_ACTOR_FAILED, e);
					}
				}
				break;
				// Clip drops and any unlisted type are ignored.
				case DragAndDropObjectType.CLIP:
				default:
					break;
			}
		}

		/// <summary>
		/// Gets all the actors connected to a coil pro.
		/// </summary>
		public IEnumerable<NewtonComponent> GetCoilProConnectedActors()
		{
			// Entities without a NewtonComponent are skipped before the coil pro check runs, since
			// && short-circuits; Select fetches the component again because the out variable is
			// local to the Where lambda. The query runs lazily over a copied list of elements.
			return GetAllSceneElements()
				.Where(entity => entity.TryGetComponent(out NewtonComponent actorComponent) && Entities.Helper.CoilProHelper.IsCoilProConnected(actorComponent, out _))
				.Select(entity => entity.GetComponent<NewtonComponent>());
		}

		/// <summary>
		/// Check if any of our paired actors are visible, or a character retargeted for them is visible.
		/// </summary>
		/// <param name="pairedActors">A list of actors that are paired to inputs.</param>
		/// <returns>True if any of our paired actors or characters retargeted for them are visible. False, otherwise.</returns>
		public bool IsAnyActorOrRetargetedCharacterVisible(IEnumerable<UIActor> pairedActors)
		{
			// Returns false for an empty sequence and stops at the first visible entry.
			return pairedActors.Any(x => x.IsSelfOrCharacterVisible());
		}

		protected override SceneOutlinerContextMenuBuilders.ContextMenuBuilderBase GetContextMenuBuilder(UIActor item)
		{
			// A new builder is created for each request from the pairing manager, the active
			// scene, the actor's entity and the item.
			return new SceneOutlinerContextMenuBuilders.ActorContextMenuBuilder(_inputPairingManager, ActiveScene, GetSceneElement(item), item);
		}
	}
}
