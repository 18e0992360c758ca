/*
 * Builds the context menu for a live input device shown in the scene outliner. Rename and
 * boost-mode items appear only when the linked device supports them. They are followed by an item
 * that opens the device manager on the device, then a pair/unpair group. That group scans the
 * active scene's actor root entities to find which actor, if any, already holds this live action
 * in the slot for the device type. It then builds a submenu of actors to pair with, plus an unpair
 * item.
 */
using Studio2.Scripts.Models.Sources.ContextMenu;
using Jalvorix.Smartsuit.Studio;
using Assets.Studio2.Scripts.Views.DeviceManagerView;
using Entities;
using Entities.Abstractions.Generics;
using Entities.Animation.Actions.LiveActions;
using Entities.Components;
using Entities.Components.LiveInput;
using Entities.Helper;
using Entities.Persistence.IWorld;
using Studio2.Scripts.Managers;
using Studio2.Scripts.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Assets.Studio2.Scripts.Views.SceneView.SceneOutlinerContextMenuBuilders
{
    public class LiveInputContextMenuBuilder : ContextMenuBuilderBase
    {
        private DeviceManagerFloatingPanel _mDeviceManager;
        /// <summary>
        /// Looked up on first use and cached; the lookup is repeated on later reads for as long as
        /// the cached field still compares equal to null.
        /// </summary>
        private DeviceManagerFloatingPanel _deviceManager
        {
            get
            {
                if (_mDeviceManager == null)
                {
                    _mDeviceManager = FloatingPanel.Get<DeviceManagerFloatingPanel>(FloatingPanelIdentity.DEVICE_MANAGER);
                }
                return _mDeviceManager;
            }
        }
        private readonly UILiveInput _uiLiveInput;
        private readonly StudioRuntimes.JalvorixDevices.IJalvorixDevice _linkedDevice;
        private readonly BaseLiveAction _baseLiveAction;
        private readonly IStudioMixPanelTrackingManager _mixPanelTrackingManager;

        /// <summary>
        /// Every argument except the scene is required, and a null one throws
        /// ArgumentNullException. The scene is handed to the base builder.
        /// </summary>
        public LiveInputContextMenuBuilder(StudioRuntimes.JalvorixDevices.IJalvorixDevice linkedDevice,
            BaseLiveAction baseLiveAction, UILiveInput uiLiveInput,
            StudioRuntimes.IStudioScene activeScene, IStudioMixPanelTrackingManager mixPanelTrackingManager) : base(activeScene)
        {
            _linkedDevice = linkedDevice 
                ?? throw new ArgumentNullException(nameof(_linkedDevice));
            _baseLiveAction = baseLiveAction
                ?? throw new ArgumentNullException(nameof(_baseLiveAction));
            _uiLiveInput = uiLiveInput 
                ?? throw new ArgumentNullException(nameof(_uiLiveInput));
            _mixPanelTrackingManager = mixPanelTrackingManager
                ?? throw new ArgumentNullException(nameof(_mixPanelTrackingManager));
        }

        public override List<IContextMenuItem> GetContextMenuItems()
        {
            List<IContextMenuItem> contextMenuItems = new List<IContextMenuItem>();

            if (_linkedDevice.SupportsCustomName)
            {
                contextMenuItems.Add(new ContextMenuItem("Rename", () => _uiLiveInput.RaiseOnStartRenameRequested()));
            }

            if (_linkedDevice.SupportsBoostMode)
            {
                // Read once when the menu is built, so a click requests the opposite of the state
                // shown in the label, even if the device changed in between.
                bool boostModeEnabled = _linkedDevice.IsBoostModeEnabled;
                contextMenuItems.Add(new ContextMenuItem(label: boostModeEnabled ? "Disable boost mode" : "Enable boost mode", onClick: async () =>
                {
                    await InputDeviceUtilities.SetBoostModeEnabled(_linkedDevice, !boostModeEnabled, _mixPanelTrackingManager);
                }));
            }

            contextMenuItems.Add(new ContextMenuItem("Open in device manager", () => _deviceManager.SetDeviceAndOpen(_linkedDevice)));

			List<IContextMenuItem> pairUnpairContextMenuItems = GetPairUnpairContextMenuItems(_baseLiveAction);
            contextMenuItems.AddRange(pairUnpairContextMenuItems);

            return contextMenuItems;
        }

        private List<IContextMenuItem> GetPairUnpairContextMenuItems(BaseLiveAction baseLiveAction)
        {
            List<IContextMenuItem> pairUnpairContextMenuItems = new List<IContextMenuItem>();
            // The device type decides which pairing slot of each actor is checked below.
            DeviceLibrary.InputDeviceTypes deviceType = DeviceLibrary.Helpers.DeviceLibraryHelper.GetInputDeviceType(baseLiveAction);

            // Pair with actor
            EventList<IContextMenuItem> actorContextMenuItems = new EventList<IContextMenuItem>();
            NewtonComponent currentPairedActor = default;
            // Only root entities typed as actors are considered, each through its NewtonComponent.
            foreach (NewtonComponent actor in ActiveScene.world.RootEntities
                .Where(x => EntityTypeHelper.GetEntityType(x) == EntityTypes.Enums.EntityType.ACTOR)
                .Select(x => x.GetComponent<NewtonComponent>()))
            {
                bool isPaired = false;

                // An actor counts as paired when the slot for this device type holds a live action
                // with the same guid. Device types without a case here, and actors with an empty
                // slot, leave isPaired false.
                switch (deviceType)
                {
                    case DeviceLibrary.InputDeviceTypes.SUIT:
                        if (actor.TryGetPairedBodyCapture(out PairedSensorhubDevice<BaseLiveInputComponent> suit))
                        {
                            isPaired = suit.liveAction.guid == baseLiveAction.guid;
                        }
                        break;
                    case DeviceLibrary.InputDeviceTypes.SMARTGLOVE_LEFT:
                        if (actor.TryGetPairedSmartgloveLeft(out PairedSensorhubDevice<SmartglovesComponent> gloveLeft))
                        {
                            isPaired = gloveLeft.liveAction.guid == baseLiveAction.guid;
                        }
                        break;
                    case DeviceLibrary.InputDeviceTypes.SMARTGLOVE_RIGHT:
                        if (actor.TryGetPairedSmartgloveRight(out PairedSensorhubDevice<SmartglovesComponent> gloveRight))
                        {
                            isPaired = gloveRight.liveAction.guid == baseLiveAction.guid;
                        }
                        break;
                    case DeviceLibrary.InputDeviceTypes.FACE_MOUNT:
                        if (actor.TryGetPairedFaceCapture(out PairedSensorhubDevice<FaceCaptureComponent> face))
                        {
                            isPaired = face.liveAction.guid == baseLiveAction.guid;
                        }
                        break;
                }

                // Every actor gets an entry, but the one already paired with this device is
                // disabled so it cannot be paired again. Each lambda captures its own foreach
                // variable, so a click pairs the actor the entry was built for.
                actorContextMenuItems.Add(new ContextMenuItem(
                    label: actor.entity.name,
                    onClick: () => ScenePresenter.instance.PairLiveInputWithActor(actor, baseLiveAction.GetLiveInputComponent<BaseLiveInputComponent>()),
                    isEnabled: !isPaired
                ));

                if (isPaired)
                {
                    // If more than one actor matched, the last one scanned wins.
                    currentPairedActor = actor;
                }
            }

            // A parent item with an empty click action that only holds the actor submenu; it is
            // disabled when the scene has no actors. Example: with actors A and B and the device
            // paired to B, the children are A (enabled) and B (disabled), and "Unpair from B" is
            // enabled below.
            pairUnpairContextMenuItems.Add(new ContextMenuItem(
                label: "Pair with Actor",
                onClick: () => { },
                isEnabled: actorContextMenuItems.Count > 0,
                children: actorContextMenuItems
            ));

            // Unpair from actor
            string unpairLabel = currentPairedActor != null ? $"Unpair from {currentPairedActor.entity.name}" : "Unpair";
            // When no actor holds this device, the item is disabled and labelled plain "Unpair";
            // otherwise it unpairs this device type from that actor.
            pairUnpairContextMenuItems.Add(new ContextMenuItem(
                label: unpairLabel,
                onClick: () => ScenePresenter.instance.UnpairInputDeviceFromActorOfType(deviceType, currentPairedActor),
                isEnabled: currentPairedActor != null
            ));

            return pairUnpairContextMenuItems;
        }
    }
}
