/*
 * Keeps one outliner item per live input action (body, face and glove capture) in step with its
 * device: whether data is arriving, the display name, whether it can be renamed and, for gloves,
 * whether a coil signal is available. The constructor subscribes to update events of each device
 * the manager already holds, then follows additions and removals, so name changes reach the item
 * found through the device-ID map. CreateSceneItem and RemoveSceneItem pair their subscriptions
 * and map entries. SetLiveState shows or hides the item in the outliner, tints the device ring LED
 * with the paired actor's profile colour, and raises onLiveStateChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Entities.Animation.Actions.LiveActions;
using Entities.Events.LiveInputEvents;
using Entities.Extensions;
using Entities.Persistence.Notifications;
using Serilog;
using StudioRuntimes.Managers;
using StudioRuntimes.JalvorixDevices;
using Studio2.Scripts.Exceptions;
using Studio2.Scripts.Managers;
using Assets.Studio2.Scripts.UI.DragAndDrop;
using Studio2.Scripts.UI.MessageBox;
using Studio2.Scripts.Utilities;
using Assets.Studio2.Scripts.Views.SceneView.SceneOutlinerContextMenuBuilders;

namespace Assets.Studio2.Scripts.Views.SceneView
{
    public class LiveInputHandler : BaseSceneElementHandler<BaseLiveAction, UILiveInput>
    {
        private readonly IJalvorixDeviceManager _jalvorixDeviceManager;
        private readonly ActorHandler _actorHandler;

        /// <summary>
        /// Device update events carry only the device, so this map from device ID to item is how
        /// they find their item. CreateSceneItem writes an entry and RemoveSceneItem deletes it. A
        /// repeated ID overwrites the earlier entry.
        /// </summary>
        private readonly Dictionary<string, UILiveInput> _deviceIdToUILiveInput = new();

        /// <summary>
        /// Both events are raised after the new state has been applied to the item, so listeners
        /// read the updated flags.
        /// </summary>
        public event EventHandler<UILiveInput> onLiveStateChanged;
        public event EventHandler<UILiveInput> onCoilProConnectedStateChanged;

        public LiveInputHandler(IJalvorixDeviceManager jalvorixDeviceManager, ActorHandler actorHandler, IStudioMixPanelTrackingManager mixPanelTrackingManager, ILogger logger) : base(mixPanelTrackingManager, logger)
        {
            _jalvorixDeviceManager = jalvorixDeviceManager;
            _actorHandler = actorHandler;

            // Devices present before construction raise no added event for this handler, so they
            // are subscribed here directly.
            foreach (var device in _jalvorixDeviceManager.Devices)
            {
                device.onDeviceUpdated += Device_onDeviceUpdated;
            }

            _jalvorixDeviceManager.onAnyDeviceAddedOrRemoved += JalvorixDeviceManager_onAnyDeviceAddedOrRemoved;
        }

        public override void Dispose()
        {
            base.Dispose();

            // Detaches from the manager, so device additions or removals after disposal no longer
            // reach this handler.
            _jalvorixDeviceManager.onAnyDeviceAddedOrRemoved -= JalvorixDeviceManager_onAnyDeviceAddedOrRemoved;
        }

        private void JalvorixDeviceManager_onAnyDeviceAddedOrRemoved(object sender, DeviceAddedRemovedArgs e)
        {
            // Keeps the per-device subscriptions matched to the manager's device list, so a
            // removed device stops driving item updates.
            if (e.Added)
            {
                e.Device.onDeviceUpdated += Device_onDeviceUpdated;
            }
            else
            {
                e.Device.onDeviceUpdated -= Device_onDeviceUpdated;
            }
        }

        /// <summary>
        /// Refreshes the name and rename state of the item for the device that raised the update.
        /// Updates are ignored when the device is not yet initialised, its ID is blank, or no item
        /// is mapped to that ID.
        /// </summary>
        private void Device_onDeviceUpdated(object sender, EventArgs e)
        {
            var inputDevice = sender as IJalvorixDevice;

            if (!inputDevice.HasInitialized)
            {
                return;
            }

            var deviceId = inputDevice.DeviceID;

            if (string.IsNullOrWhiteSpace(deviceId))
            {
                return;
            }

            var ok = _deviceIdToUILiveInput.TryGetValue(deviceId, out var uiInput);

            if (!ok)
            {
                return;
            }

            uiInput.SetName(inputDevice.DisplayNameWithID);

            UpdateLiveInputRenameState(uiInput, inputDevice);
        }

        /// <summary>
        /// Actions of type CoilProLiveAction get no item, and null is returned. Every other action
        /// has its rename state and live state applied at once from its current data, so an item
        /// for an already-live device enters the outliner immediately. Glove actions also get their
        /// current coil signal state.
        /// </summary>
        public override UILiveInput CreateSceneItem(BaseLiveAction sceneElement)
        {
            if (sceneElement is CoilProLiveAction)
            {
                return null;
            }

            var newItem = base.CreateSceneItem(sceneElement);
            UpdateLiveInputRenameState(newItem, sceneElement);

            // SetLiveState looks the item up with GetSceneItem, so it runs only after
            // base.CreateSceneItem has made the item.
            sceneElement.onDataReceiverLiveStateChanged += BaseLiveAction_onDataReceiverLiveStateChanged;
            SetLiveState(sceneElement);

            if (sceneElement is SmartgloveLiveAction sgLiveAction)
            {
                sgLiveAction.OnCoilProAvailableStateChanged += SgLiveAction_OnCoilProAvailableStateChanged;
                SetCoilProAvailableState(sgLiveAction, sgLiveAction.IsCoilProAvailable);
            }

            // The map entry is written once the item is fully set up. The indexer replaces any
            // earlier item stored under the same device ID.
            _deviceIdToUILiveInput[sceneElement.DeviceID] = newItem;
            return newItem;
        }

        /// <summary>
        /// Picks the drag-and-drop sender type from the concrete action type: body, face, or a left
        /// or right glove chosen by IsRight. The typed action is stored in the matching args field.
        /// Any other action type throws NotImplementedException, so new live action kinds need a
        /// case here.
        /// </summary>
        protected override UILiveInput SceneItemConstructor(BaseLiveAction sceneElement)
        {
            var args = new DragAndDropSenderInitializationArgs { senderTypes = DragAndDropObjectType.NONE };

            switch (sceneElement)
            {
                case BodyCaptureLiveAction suitLiveAction:
                    args.senderTypes = DragAndDropObjectType.INPUT_DEVICE_BODY;
                    args.suitLiveAction = suitLiveAction;
                    break;
                case FaceCaptureLiveAction faceLiveAction:
                    args.senderTypes = DragAndDropObjectType.INPUT_DEVICE_FACE;
                    args.faceLiveAction = faceLiveAction;
                    break;
                case SmartgloveLiveAction gloveLiveAction:
                    args.senderTypes = gloveLiveAction.IsRight ? DragAndDropObjectType.INPUT_DEVICE_SMARTGLOVE_RIGHT : DragAndDropObjectType.INPUT_DEVICE_SMARTGLOVE_LEFT;
                    args.gloveLiveAction = gloveLiveAction;
                    break;
                default:
                    throw new NotImplementedException($"BaseLiveAction of type {sceneElement.GetType()} is not supported in the {nameof(LiveInputHandler)}");
            }

            return new UILiveInput(sceneElement, args);
        }


        /// <summary>
        /// Undoes the wiring done in CreateSceneItem. The live-state handler is detached first,
        /// then SetLiveState applies the action's current state to the item once more before the
        /// map entry and the base item are removed.
        /// </summary>
        public override void RemoveSceneItem(UILiveInput item)
        {
            var baseLiveAction = GetSceneElement(item);

            baseLiveAction.onDataReceiverLiveStateChanged -= BaseLiveAction_onDataReceiverLiveStateChanged;
            SetLiveState(baseLiveAction);

            if (baseLiveAction is SmartgloveLiveAction sgLiveAction)
            {
                sgLiveAction.OnCoilProAvailableStateChanged -= SgLiveAction_OnCoilProAvailableStateChanged;
            }

            _deviceIdToUILiveInput.Remove(baseLiveAction.DeviceID);
            base.RemoveSceneItem(item);
        }

        private void BaseLiveAction_onDataReceiverLiveStateChanged(object sender, bool isLive)
        {
            SetLiveState(sender as BaseLiveAction);
        }

        /// <summary>
        /// Reads the receiver state, pushes it to the item and asks the paired actor's item to
        /// raise its update. When live, the item is added to the outliner and its rename state
        /// refreshed. If the device is also found and an actor is paired, the ring LED is set to
        /// the actor's profile colour. When not live, the item is removed from the outliner.
        /// onLiveStateChanged fires in both cases.
        /// </summary>
        private void SetLiveState(BaseLiveAction baseLiveAction)
        {
            var liveInput = GetSceneItem(baseLiveAction);

            var isLive = baseLiveAction.IsDataReceiverLive();
            liveInput.SetIsLive(isLive);

            liveInput.PairedActor?.RaiseOnValueUpdated();

            if (isLive)
            {
                View.AddOutlinerItem(liveInput);

                UpdateLiveInputRenameState(liveInput, baseLiveAction);

                if (_jalvorixDeviceManager.TryGetJalvorixDevice(baseLiveAction, out var device))
                {
                    if (_actorHandler != null && liveInput.PairedActor != null)
                    {
                        var paintColor = _actorHandler.GetSceneElement(liveInput.PairedActor)
                                                      .GetComponent<Entities.Components.NewtonComponent>()
                                                      .actorProfileComponent.color;

                        // Float channels are scaled to 0–255 and clamped before the byte cast. For
                        // example, r = 0.5 gives 127.5, which the cast truncates to 127, and r =
                        // 1.2 gives 306, which is clamped to 255.
                        _jalvorixDeviceManager.SetRingLed(device, (byte)Math.Clamp(paintColor.r * 255.0f, 0, 255),
                                                        (byte)Math.Clamp(paintColor.g * 255.0f, 0, 255),
                                                        (byte)Math.Clamp(paintColor.b * 255.0f, 0, 255));
                    }
                }
            }
            else
            {
                View.RemoveOutlinerItem(liveInput);
            }

            onLiveStateChanged?.Invoke(this, liveInput);
        }

        private void SgLiveAction_OnCoilProAvailableStateChanged(object sender, SmartglovesCoilProAvailableEventArg e)
        {
            SetCoilProAvailableState(sender as SmartgloveLiveAction, e.IsCoilProAvailable);
        }

        /// <summary>
        /// Finds the item by the action's guid rather than by device ID, sets its coil signal flag,
        /// and then notifies listeners.
        /// </summary>
        private void SetCoilProAvailableState(SmartgloveLiveAction liveAction, bool isCoilProAvailable)
        {
            var liveInput = GetSceneItem(liveAction.guid);
            liveInput.SetHasCoilSignal(isCoilProAvailable);

            onCoilProConnectedStateChanged?.Invoke(this, liveInput);
        }

        /// <summary>
        /// Because this method is async void, the caller cannot observe its failures, so every
        /// exception is caught here and shown in an error popup. ErrorCodeException is shown with
        /// its own code. Anything else, including the missing-device InvalidOperationException, is
        /// shown as DEVICE_RENAME_FAILED.
        /// </summary>
        public override async void RenameSceneElement(RenameEntryArgs args)
        {
            var item = GetSceneElement(args.Entry);
            try
            {
                if (!InputDeviceUtilities.TryGetDevice(_jalvorixDeviceManager, item, out IJalvorixDevice device))
                {
                    throw new InvalidOperationException($"Live action {item.DeviceID} not found as a {typeof(IJalvorixDevice)}");
                }

                await device.RenameDevice(args.NewName, MixPanelTrackingManager);
            }
            catch (ErrorCodeException e)
            {
                ErrorPopupPanel.ShowMessage(e);
            }
            catch (Exception e)
            {
                ErrorPopupPanel.ShowMessage(ErrorCode.DEVICE_RENAME_FAILED, e);
            }
        }

        /// <summary>
        /// Throws when the action's device cannot be resolved, so a context menu is built only for
        /// items that have a device behind them.
        /// </summary>
        protected override ContextMenuBuilderBase GetContextMenuBuilder(UILiveInput item)
        {
            var action = GetSceneElement(item);

            if (!InputDeviceUtilities.TryGetDevice(_jalvorixDeviceManager, action, out IJalvorixDevice device))
            {
                throw new InvalidOperationException($"{action.DeviceID} not found as a {typeof(IJalvorixDevice)}");
            }

            return new LiveInputContextMenuBuilder(device, action, item, ActiveScene, MixPanelTrackingManager);
        }

        /// <summary>
        /// Callers pass either a device (from update events) or a live action (from item creation
        /// and live changes). The item receives the device when the input is an IJalvorixDevice or
        /// can be resolved through the manager, and null otherwise.
        /// </summary>
        public void UpdateLiveInputRenameState(UILiveInput uiLiveInput, EntityTypes.IInputDevice inputDevice)
        {
            // When the type test fails, TryGetDevice's out parameter assigns device before the
            // branch uses it.
            if (inputDevice is IJalvorixDevice device || InputDeviceUtilities.TryGetDevice(_jalvorixDeviceManager, inputDevice, out device))
            {
                uiLiveInput.SetCanBeRenamed(device);
            }
            else
            {
                uiLiveInput.SetCanBeRenamed(null);
            }
        }

        /// <summary>
        /// Returns only the actors of live items. The query is lazy, so it reflects the items
        /// present when it is enumerated.
        /// </summary>
        public IEnumerable<UIActor> GetActorsWithPairedLiveInput()
        {
            return GetAllSceneItems().Where(x => x.IsLive && x.PairedActor != null).Select(x => x.PairedActor);
        }

        public bool HasAnyActorPairedDisconnectedInputDevices()
        {
            // True when at least one item still has a paired actor while its device is not live.
            return GetAllSceneItems().Any(x => !x.IsLive && x.HasPairedActor);
        }

        public void RemovePairedActorFromLiveInputs(UIActor actor)
        {
            // Actors are compared by reference, and every item paired to this actor is unpaired,
            // not just the first.
            foreach (var liveInput in GetAllSceneItems().Where(x => x.PairedActor == actor))
            {
                liveInput.UnpairActor();
            }
        }
    }
}
