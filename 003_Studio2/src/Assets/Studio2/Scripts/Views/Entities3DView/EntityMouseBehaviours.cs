/*
 * Handles mouse and drag-and-drop input for one scene entity, with the behaviour chosen by the
 * entity type worked out in Initialize. Clicking in the 3D viewport selects the entity's root.
 * Hovering sets or clears the shared hovered actor or character. Only actors become drop targets:
 * a dropped body, hand or face device is paired with the actor's NewtonComponent, and a dropped
 * character triggers retargeting. Failures in the drop handler are turned into error codes and
 * shown in a popup rather than thrown to the caller.
 */
using Studio2.Scripts.Exceptions;
using Assets.Studio2.Scripts.UI.DragAndDrop;
using Studio2.Scripts.UI.MessageBox;
using Assets.Studio2.Scripts.Views.SceneView;
using Entities;
using Entities.Animation.Actions.LiveActions;
using Entities.Components;
using Entities.Components.LiveInput;
using Entities.Helper;
using StudioRuntimes;
using System;
using Studio2.Scripts.UI;
using StudioRuntimes.Utilities;
using UnityEngine;
using UnityEngine.EventSystems;
using EntityTypes.Enums;

namespace Assets.Studio2.Scripts.Views.Entities3DView
{
    public class EntityMouseBehaviours : MonoBehaviour
    {
        private DragAndDropReceiver3D _dragAndDropReceiver;
        private Entity _entity;
        private NewtonComponent _newtonComponent;
        private IStudioScene _activeScene;
        private EntityType _entityType;

        /// <summary>
        /// These point at shared state in StudioUIManager.config and are read fresh on each access
        /// rather than cached.
        /// </summary>
        private EventVariable<Entity> _hoveredActor => StudioUIManager.config.hoveredActor;
        private EventVariable<Entity> _hoveredCharacter => StudioUIManager.config.hoveredCharacter;
        private EventVariable<bool> _isHovering3DViewport => StudioUIManager.config.isHovering3DViewport;

        private void OnDestroy()
        {
            // Only the actor path assigns _newtonComponent and subscribes to the receiver, so
            // other entity types skip the unsubscribe.
            if (_newtonComponent != null)
            {
                _dragAndDropReceiver.onDragAndDropOperationReceived -= DragAndDropReceiver_onDragAndDropOperationReceived;
            }
        }

        public void Initialize(Entity entity, DragAndDropReceiver3D receiver3D, IStudioScene activeScene)
        {
            _entity = entity;
            _activeScene = activeScene;

            _entityType = EntityTypeHelper.GetEntityType(entity);

            // Entity types other than Actor need no setup here; their mouse handlers act on
            // _entityType alone.
            switch (_entityType)
            {
                case EntityType.Actor:
                    // The receiver must be stored before InitializeActorDragAndDrop uses it.
                    SetDragAndDropReceiverReference(receiver3D);

                    // Searched from the entity's root, so the pairing target can sit on one of its
                    // children.
                    _newtonComponent = entity.root.GetComponentInChildren<NewtonComponent>();
                    InitializeActorDragAndDrop();
                    break;
            }
        }

        private void InitializeActorDragAndDrop()
        {
            // Flag values are combined with bitwise OR into the single set passed to
            // SetReceiverValidTypes.
            var validDropTypes = DragAndDropObjectType.INPUT_DEVICE_BODY |
                                 DragAndDropObjectType.INPUT_DEVICE_HAND_LEFT |
                                 DragAndDropObjectType.INPUT_DEVICE_FACE |
                                 DragAndDropObjectType.INPUT_DEVICE_HAND_RIGHT |
                                 DragAndDropObjectType.CHARACTER;

            _dragAndDropReceiver.SetReceiverValidTypes(validDropTypes);
            // The valid types are set before the receiver's Initialize is called.
            _dragAndDropReceiver.Initialize();

            _dragAndDropReceiver.onDragAndDropOperationReceived += DragAndDropReceiver_onDragAndDropOperationReceived;
        }

        private void SetDragAndDropReceiverReference(DragAndDropReceiver3D receiver)
        {
            _dragAndDropReceiver = receiver;
        }

        /// <summary>
        /// Perform the requested action based on the drag and drop succeeded
        /// </summary>
        private void DragAndDropReceiver_onDragAndDropOperationReceived(object sender, DragAndDropOperationEventArgs e)
        {
            try
            {
                // Each branch wraps its own failure in an ErrorCodeException with a specific code,
                // which the outer catch shows. An operation type matching no branch does nothing.
                if (e.operationType == DragAndDropObjectType.INPUT_DEVICE_BODY)
                {
                    try
                    {
                        BodyCaptureLiveAction liveActionToSend = e.sender.BodyCaptureLiveActionToSend;
                        // Pairs the device's live input component with the actor's
                        // NewtonComponent.
                        ScenePresenter.instance.PairLiveInputWithActor(_newtonComponent, liveActionToSend.GetLiveInputComponent<BaseLiveInputComponent>());
                    }
                    catch (Exception exception)
                    {
                        throw new ErrorCodeException(ErrorCode.PAIR_BODY_TO_ACTOR_FAILED, innerException: exception);
                    }
                }
                else if (e.operationType == DragAndDropObjectType.INPUT_DEVICE_HAND_LEFT
                         || e.operationType == DragAndDropObjectType.INPUT_DEVICE_HAND_RIGHT)
                {
                    try
                    {
                        // Left and right hands share this branch, the same smartglove component
                        // type and the same error code.
                        Entities.Animation.Actions.LiveActions.SmartgloveLiveAction liveActionToSend = e.sender.SmartgloveLiveActionToSend;
                        ScenePresenter.instance.PairLiveInputWithActor(_newtonComponent, liveActionToSend.GetLiveInputComponent<SmartglovesComponent>());
                    }
                    catch (Exception exception)
                    {
                        throw new ErrorCodeException(ErrorCode.PAIR_HAND_TO_ACTOR_FAILED, innerException: exception);
                    }
                }
                else if (e.operationType == DragAndDropObjectType.INPUT_DEVICE_FACE)
                {
                    try
                    {
                        FaceCaptureLiveAction liveActionToSend = e.sender.FaceCaptureLiveActionToSend;
                        ScenePresenter.instance.PairLiveInputWithActor(_newtonComponent, liveActionToSend.GetLiveInputComponent<FaceCaptureComponent>());
                    }
                    catch (Exception exception)
                    {
                        throw new ErrorCodeException(ErrorCode.PAIR_FACE_TO_ACTOR_FAILED, innerException: exception);
                    }
                }
                else if (e.operationType == DragAndDropObjectType.CHARACTER)
                {
                    try
                    {
                        // Retargets this actor to the dropped character, using the active scene
                        // passed to Initialize.
                        StudioRetargetingHelper.RetargetActorToCharacter(_activeScene, _entity, e.sender.CharacterObjectToSend);
                    }
                    catch (Exception exception)
                    {
                        throw new ErrorCodeException(ErrorCode.RETARGET_ACTOR_FAILED, innerException: exception);
                    }
                }
            }
            catch (ErrorCodeException exception)
            {
                // The specific codes raised by the branches above end up here.
                ErrorPopupPanel.ShowMessage(exception, transform);
            }
            catch (Exception exception)
            {
                // Any other exception, e.g. one raised while reading the event arguments outside
                // the inner try blocks, is shown under the generic DRAG_AND_DROP_FAILED code.
                ErrorPopupPanel.ShowMessage(ErrorCode.DRAG_AND_DROP_FAILED, exception, transform);
            }
        }

        /// <summary>
        /// Select the specific item on the scene
        /// </summary>
        private void OnMouseDown()
        {
            // Returns early whenever the UI context blocks actions for the given flags.
            if (StudioUIManager.uiContextManager.BlockActionInStates(false, true)) return;

            // Acts only while the pointer is over the 3D viewport and Left Alt is not held.
            if (_isHovering3DViewport.Value && !Input.GetKey(KeyCode.LeftAlt))
            {
                switch (_entityType)
                {
                    case EntityType.LiveStream:
                        break;
                    case EntityType.Zone:
                    case EntityType.Actor:
                    case EntityType.Character:
                    case EntityType.CoilPro:
                        // Selects the entity's root rather than the clicked entity itself.
                        ScenePresenter.instance.SelectSceneItem(_entity.root);
                        break;
                    default:
                        // Types not listed here throw instead of being ignored.
                        throw new NotSupportedException(_entityType.ToString());
                }
            }
        }

        /// <summary>
        /// Set the hovered actor or character
        /// </summary>
        private void OnMouseEnter()
        {
            if (StudioUIManager.uiContextManager.BlockActionInStates(false, true)) return;

            if (_isHovering3DViewport.Value)
            {
                switch (_entityType)
                {
                    case EntityType.Actor:
                        // Actor and character hover are set through config methods, while
                        // OnMouseExit clears the same variables by setting them to null directly.
                        StudioUIManager.config.HoverActor(_entity);
                        break;
                    case EntityType.Character:
                        StudioUIManager.config.HoverCharacter(_entity);
                        break;
                    case EntityType.Zone:
                    case EntityType.LiveStream:
                    case EntityType.CoilPro:
                        break;
                    default:
                        // Unlisted types throw, as they do in OnMouseExit.
                        throw new ArgumentOutOfRangeException();
                }
            }
        }

        /// <summary>
        /// Reset the hovered actor or character
        /// </summary>
        private void OnMouseExit()
        {
            if (StudioUIManager.uiContextManager.BlockActionInStates(false, true)) return;

            // Clearing happens only while the pointer is over the viewport, matching the check in
            // OnMouseEnter.
            if (_isHovering3DViewport.Value)
            {
                switch (_entityType)
                {
                    case EntityType.Actor:
                        _hoveredActor.Value = null;
                        break;
                    case EntityType.Character:
                        _hoveredCharacter.Value = null;
                        break;
                    case EntityType.Zone:
                    case EntityType.LiveStream:
                    case EntityType.CoilPro:
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
        }
    }
}
