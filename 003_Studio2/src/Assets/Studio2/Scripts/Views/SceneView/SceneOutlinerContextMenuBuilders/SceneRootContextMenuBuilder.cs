/*
 * Builds the right-click menu for an actor in the scene outliner. The constructor captures the
 * pairing manager, the scene, the actor entity, its UI item and the actor profile panel.
 * GetContextMenuItems checks that the actor has a required component, then assembles the entries
 * from top to bottom, handing the calibration, pairing, visibility and retargeting sub-menus to
 * private helpers. Each entry holds a lambda that calls ScenePresenter, StudioUIManager or a
 * helper when it is chosen. Enabled flags and which entries appear are decided from device,
 * calibration and isolation-mode state at build time, so the menu reflects the state when it was
 * opened.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Studio2.Scripts.Views.Entities3DView;
using Assets.Studio2.Scripts.Views.SceneView.UI.ActorProfile;
using Assets.Studio2.Scripts.Views.SceneView.UI.Calibration;
using DeviceLibrary;
using DeviceLibrary.Helpers;
using Entities;
using Entities.Abstractions.Generics;
using Entities.Components;
using Entities.Components.Animation;
using Entities.Components.LiveInput;
using Entities.Helper;
using Jalvorix.Smartsuit.Studio;
using Studio2.Scripts.Models.Sources.ContextMenu;
using Studio2.Scripts.Utilities;
using StudioRuntimes;
using StudioRuntimes.Managers;
using StudioRuntimes.Utilities;
using UnityEngine;
using static Studio2.Scripts.Utilities.InputDeviceUtilities;
using ILogger = Serilog.ILogger;
using Logger = Entities.Abstractions.Helper.Logger;

namespace Assets.Studio2.Scripts.Views.SceneView.SceneOutlinerContextMenuBuilders
{
    public class ActorContextMenuBuilder : ContextMenuBuilderBase
    {
        private readonly IInputPairingManager _inputPairingManager;
        private readonly Entity _actorEntity;
        private readonly UIActor _uiActor;
        
        private readonly ActorProfileFloatingPanel _actorProfilePanel;
        private readonly ILogger _logger;

        /// <param name="inputPairingManager">For pairing devices with this actor.</param>
        /// <param name="activeScene">For retargeting actions/retargeting menu options.</param>
        /// <param name="actorEntity">The actor entity.</param>
        /// <param name="uiEntity">The ui entity.</param>
        public ActorContextMenuBuilder(IInputPairingManager inputPairingManager, IStudioScene activeScene, Entity actorEntity, ISceneOutlinerItem uiEntity) : base(activeScene)
        {
            _logger = Logger.GetLogger<ActorHandler>();
            
            _inputPairingManager = inputPairingManager;
            _actorEntity = actorEntity;
            // The cast yields null for any other item type. GetContextMenuItems dereferences
            // _uiActor without a check, so callers must pass a UIActor.
            _uiActor = uiEntity as UIActor;
            // The panel is looked up once here and reused by the "Edit Actor profile" entry each
            // time it is chosen.
            _actorProfilePanel = FloatingPanel.Get<ActorProfileFloatingPanel>(FloatingPanelIdentity.ACTOR_PROFILE_PANEL);
        }

        public override List<IContextMenuItem> GetContextMenuItems()
        {
            // The calibration and pairing sections both need this component, so an actor without
            // it makes the whole menu fail with an exception instead of producing a partial menu.
            if (!_actorEntity.TryGetComponent<NewtonComponent>(out var newtonComponent))
                throw new MissingComponentException("provided entity does not have a newton component");
            
            // The bool result is ignored. Only retargetedCharacter is used below, and it is
            // null-checked where it is read.
            RetargetingHelper.IsRetargetedToCharacter(_actorEntity, out var retargetedCharacter);
            var options = new List<IContextMenuItem>
            {
                new ContextMenuItem("Rename", () => _uiActor.RaiseOnStartRenameRequested()),
            };
            
            // The && short-circuits, so the component lookup only runs when the visualizer allows
            // a visibility change for this entity.
            if (EntityVisualizer.Instance.CanSetVisibilityState(_actorEntity) && _actorEntity.TryGetComponent<AnimatableComponent>(out var actorComponent))
                options.Add(GetVisibilityMenuItem(actorComponent, retargetedCharacter));
            
            // The label and action toggle on the current follow state, so only one of the two
            // camera entries ever appears.
            if (_uiActor.IsFollowedByCamera)
                options.Add(new ContextMenuItem("Stop camera follow", ScenePresenter.instance.RequestStopCameraFollow, iconId: "follow-with-camera"));
            else
                options.Add(new ContextMenuItem("Follow with camera", () => ScenePresenter.instance.SetAndRequestCameraFollow(_uiActor), iconId: "follow-with-camera"));

            options.Add(new ContextMenuDivider());

            options.Add(new ContextMenuItem("Edit Actor profile", () => _actorProfilePanel.OpenActorEdit(_actorEntity, ActorProfilePanelMode.EDITING_ACTOR)));
            // In clip isolation mode the calibration and pairing entries are left out completely
            // rather than shown disabled.
            if (!StudioUIManager.uiContextManager.IsInClipIsolationMode.Value)
            {
                options.Add(GetCalibrationOptions(newtonComponent, _uiActor));
                options.AddRange(
                    GetPairingContextMenuOptions(newtonComponent)
                );
            }
            options.Add(new ContextMenuItem("Reset to local origin", () => ResetPositionToLocalOrigin(_actorEntity)));
            options.Add(new ContextMenuItem("Reset to world origin", () => ResetPositionToWorldOrigin(_actorEntity)));
            options.Add(new ContextMenuDivider());
            options.AddRange(GetRetargetingContextMenuOptions(_actorEntity, retargetedCharacter));
            options.Add(new ContextMenuDivider());
            // The removal request targets the entity's root rather than the actor entity itself,
            // and the entry is disabled when the item type cannot be deleted in the active scene.
            options.Add(new ContextMenuItem("Remove from scene", () => ScenePresenter.instance.RequestRemoveEntity(_actorEntity.root), isActive: _uiActor.ItemType.CanBeDeleted(ActiveScene), iconId: "delete"));
            return options;
        }

        /// <summary>
        /// Gets the possible retargeting actions and their corresponding menu options.
        /// </summary>
        /// <returns>A list of context menu items.</returns>
        private List<IContextMenuItem> GetRetargetingContextMenuOptions(Entity actor, Entity targetCharacter)
        {
            var options = new List<IContextMenuItem>();

            var retargetTo = new EventList<IContextMenuItem>();
            // Each action supplies a target name, a callback and an availability flag, and these
            // map directly onto one sub-menu entry.
            var retargetingActions = StudioRetargetingHelper.GetRetargetingActionsForActor(ActiveScene, actor);
            
            foreach (var retargetingAction in retargetingActions)
            {
                    // Unavailable targets still appear, but disabled. For example, with two
                    // actions that are both unavailable, the parent entry is active (count 2)
                    // while both children are greyed out.
                    retargetTo.Add(new ContextMenuItem(
                    retargetingAction.TargetName, 
                    retargetingAction.RetargetingAction, 
                    retargetingAction.IsAvailable));
            }
            
            // Disable retarget to menu item if no actions are available
            options.Add(new ContextMenuItem("Retarget to Character", subMenuItems: retargetTo, isActive: retargetingActions.Count > 0));
            
            // "Detach" appears only when the actor is already retargeted, and its label uses that
            // character's name.
            if (targetCharacter != null)
                options.Add(new ContextMenuItem($"Detach from {targetCharacter.name}", () => StudioRetargetingHelper.DetachActorFromCharacter(ActiveScene, actor)));
            
            return options;
        }

        private List<IContextMenuItem> GetPairingContextMenuOptions(NewtonComponent newtonComponent)
        {
            var options = new List<IContextMenuItem>();
            var pairLiveInputSubMenuOptions = new EventList<IContextMenuItem>();
            
            // Enum.GetValues returns one entry per named member, so names that share a value would
            // repeat. Distinct keeps one, which stops a device type's devices from being listed
            // twice.
            foreach (var inputDeviceType in Enum.GetValues(typeof(InputDeviceTypes)).Cast<InputDeviceTypes>().Distinct())
            {
                if (inputDeviceType.CanPairToActor() == false)
                    continue;
                
                // Each pair's Key becomes the label, with null shown as an empty string, and its
                // Value is what gets paired. The foreach variable is fresh on each pass, so each
                // lambda pairs its own device.
                var pairableDevices = _inputPairingManager.GetPairableDevicesOfType(inputDeviceType, ActiveScene.world);
                var icon = inputDeviceType.GetInputDeviceTypeIcon(SpriteSizes.EXTRA_SMALL).texture;

                foreach (var pairableDevice in pairableDevices) 
                    pairLiveInputSubMenuOptions.Add(new ContextMenuItem(
                        pairableDevice.Key ?? "", 
                        () => ScenePresenter.instance.PairLiveInputWithActor(newtonComponent, pairableDevice.Value), 
                        icon: icon));
            }
            
            // Devices of every pairable type share this one sub-menu, which is disabled only when
            // no device of any type is available.
            options.Add(new ContextMenuItem("Pair with live input", subMenuItems: pairLiveInputSubMenuOptions, 
                isActive: pairLiveInputSubMenuOptions.Count > 0));
            
            var unpairLiveInputSubMenuOptions = new EventList<IContextMenuItem>();
            
            // Add individual unpair options
            if (newtonComponent.TryGetPairedBodyCapture(out var pairedBodyCapture))
                unpairLiveInputSubMenuOptions.Add(GetUnpairMenuItem(pairedBodyCapture.device, newtonComponent));

            // Add both individual unpair options
            if (newtonComponent.TryGetPairedSmartgloveLeft(out var left))
                unpairLiveInputSubMenuOptions.Add(GetUnpairMenuItem(left.device, newtonComponent));

            if (newtonComponent.TryGetPairedSmartgloveRight(out var right))
                unpairLiveInputSubMenuOptions.Add(GetUnpairMenuItem(right.device, newtonComponent));
            
            if (newtonComponent.TryGetPairedFaceCapture(out var faceCapture))
                unpairLiveInputSubMenuOptions.Add(GetUnpairMenuItem(faceCapture.device, newtonComponent));
            
            // Only show the unpair all devices option when more than one device is paired
            if(unpairLiveInputSubMenuOptions.Count > 1)
                unpairLiveInputSubMenuOptions.Add(new ContextMenuItem("Unpair all devices", 
                        () => ScenePresenter.instance.UnpairAllInputDevicesFromActor(newtonComponent)));

            // This count includes the optional "Unpair all" entry. That entry only exists when the
            // count is already above 1, so it never changes whether the result is true.
            var canUnpair = unpairLiveInputSubMenuOptions.Count > 0; 

            options.Add(new ContextMenuItem("Unpair live input", subMenuItems: unpairLiveInputSubMenuOptions, 
                isActive: canUnpair));

            return options;
        }
        
        private IContextMenuItem GetCalibrationOptions(NewtonComponent newtonComponent, UIActor uiActor)
        {
            var calibrateOptions = new EventList<IContextMenuItem>();

            // If either the UI context or the component forbids calibration, the result is a
            // disabled "Calibrate" entry with an empty sub-menu. The reason the component gives is
            // discarded.
            if (!StudioUIManager.uiContextManager.IsCalibrationAllowed() || 
                !newtonComponent.IsCalibrationAllowed(out _))
                return new ContextMenuItem("Calibrate", subMenuItems: calibrateOptions, isActive: false);

            // When a coil is attached, the "Pose" and "Position" requests differ only in the
            // boolean passed to CalibrationRequestArgs. The position and re-initialize entries are
            // enabled only while the attached coil is live.
            if (uiActor.IsCoilProAttached)
            {
                calibrateOptions.Add(new ContextMenuItem("Pose", 
                    () => StudioUIManager.FireOnRequestNewtonCalibration(new CalibrationRequestArgs(newtonComponent, true)), iconId: "calibrate-selected-newton"));
                
                calibrateOptions.Add(new ContextMenuItem("Position (all actors)", 
                    () => StudioUIManager.FireOnRequestNewtonCalibration(new CalibrationRequestArgs(newtonComponent, false)), uiActor.AttachedCoil.IsLive, iconId: "calibrate-all"));
                
                calibrateOptions.Add(new ContextMenuDivider());
                
                // The async lambda awaits the reset inside itself. Choosing the entry only starts
                // that work, and the menu does not wait for it to finish.
                calibrateOptions.Add(new ContextMenuItem("Re-initialize Coil Pro",
                    async () =>
                    {
                        await InputDeviceUtilities.ResetEMF(newtonComponent);
                    },
                    uiActor.AttachedCoil.IsLive));
            }
            else
            {
                // Without a coil, "Pose" is always enabled. The body-only and glove-only
                // calibrations are each enabled only when the matching device is paired.
                calibrateOptions.Add(new ContextMenuItem("Pose",
                    () =>
                        StudioUIManager.FireOnRequestNewtonCalibration(
                            new CalibrationRequestArgs(newtonComponent, false)), iconId: "calibrate-selected-newton"));
                
                    calibrateOptions.Add(new ContextMenuDivider());
                    
                    calibrateOptions.Add(new ContextMenuItem("Smartsuit Pro only",
                        () =>
                            StudioUIManager.FireOnRequestNewtonCalibration(
                                new CalibrationRequestArgs(true, false, newtonComponent)),
                        newtonComponent.IsPairedToBodyCapture(true)));
                    calibrateOptions.Add(new ContextMenuItem("Smartgloves only",
                        () =>
                            StudioUIManager.FireOnRequestNewtonCalibration(
                                new CalibrationRequestArgs(false, true, newtonComponent)),
                        newtonComponent.IsPairedToSmartgloves(true)));

            }
            return new ContextMenuItem("Calibrate", subMenuItems: calibrateOptions, isActive: true);
        }
        
        
        private IContextMenuItem GetVisibilityMenuItem(AnimatableComponent animatableComponent, Entity targetCharacter)
        {
            // When the actor is not retargeted, targetCharacter is null and the ?. passes null as
            // the character component to the helper.
            var menuOptions =  GetVisibilityOptionsForActorCharacter(targetCharacter?.GetComponent<AnimatableComponent>(), animatableComponent);

            // The sub-menu is disabled when the helper returns no options.
            return new ContextMenuItem("Set visibility", subMenuItems: menuOptions, isActive: menuOptions.Count > 0);
        }

        private IContextMenuItem GetUnpairMenuItem(BaseLiveInputComponent baseLiveInputComponent, NewtonComponent newtonComponent)
        {
            // Unpairing is requested by device type rather than by this component instance. The
            // icon here uses the small size, while the pairing list uses the extra-small size.
            var inputDeviceType = baseLiveInputComponent.GetInputDeviceType();
            var icon = inputDeviceType.GetInputDeviceTypeIcon(SpriteSizes.SMALL).texture;
            
            return new ContextMenuItem(baseLiveInputComponent.GetDisplayName(true),
                () => ScenePresenter.instance.UnpairInputDeviceFromActorOfType(inputDeviceType, newtonComponent),
                icon: icon);
        }
    }
}
