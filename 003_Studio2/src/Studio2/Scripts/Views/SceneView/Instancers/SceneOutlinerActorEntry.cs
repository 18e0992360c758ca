/*
 * Presents one actor in the scene outliner. It exposes the actor's name, icons, device pairing and
 * visibility state as read-only properties that reread the wrapped UIActor on each access. It
 * routes drops to the actor and visibility clicks to the scene presenter. The drop handler is
 * subscribed when the entry starts and removed when it is destroyed, so it is attached only for
 * the entry's lifetime. Errors raised while a drop is handled are shown in an error popup anchored
 * to this entry rather than propagated.
 */
using Assets.Studio2.Scripts.Managers;
using Assets.Studio2.Scripts.UI.DragAndDrop;
using Studio2.Scripts.Exceptions;
using Studio2.Scripts.UI.MessageBox;
using Studio2.Scripts.Utilities;
using DeviceLibrary;
using Entities.Extensions;
using StudioRuntimes.Utilities;
using System;
using UnityEngine;

namespace Assets.Studio2.Scripts.Views.SceneView.Entries
{
    public class SceneOutlinerActorEntry : SceneOutlinerEntry
    {
        /// <summary>
        /// Reinterprets the shared base value as an actor on every access. Every actor-specific
        /// member below goes through it and nothing is cached, so each read reflects the actor's
        /// current state.
        /// </summary>
        private UIActor _valueCast => value as UIActor;

        protected override void OnEntryStart()
        {
            base.OnEntryStart();

            // Paired with the removal in OnEntryDestroyed; subscribing here without that removal
            // would leave the receiver calling into a destroyed entry.
            dragAndDropReceiver.onDragAndDropOperationReceived += DragAndDropReceiver_onDragAndDropOperationReceived;
        }

        public override void OnEntryDestroyed()
        {
            base.OnEntryDestroyed();

            dragAndDropReceiver.onDragAndDropOperationReceived -= DragAndDropReceiver_onDragAndDropOperationReceived;
        }

        /// <summary>
        /// Actor entries accept drops but never send them. They can be renamed, selected and
        /// double-clicked, and never hold child entries.
        /// </summary>
        public override void SetEntryParameters()
        {
            canBeRenamed = true;
            IsDragAndDropSender = false;
            canBeSelected = true;
            IsDragAndDropReceiver = true;
            HasContextMenu = true;
            CanHaveChildren = false;
            entryCanBeDoubleClicked = true;
        }

        public override void SetupDragAndDropReceiver()
        {
            base.SetupDragAndDropReceiver();

            // Initialization follows the base setup, which this override extends rather than
            // replaces.
            dragAndDropReceiver.Initialize();
        }

        #region Drag and drop

        private void DragAndDropReceiver_onDragAndDropOperationReceived(object sender, DragAndDropOperationEventArgs e)
        {
            try
            {
                // The actor handles the drop itself and is also passed as the drop target. An
                // ErrorCodeException is shown with its own code; any other exception is reported
                // under the generic drag-and-drop failure code.
                _valueCast.DragAndDropReceivedCallback(e, _valueCast);
            }
            catch (ErrorCodeException ex)
            {
                ErrorPopupPanel.ShowMessage(ex, transform);
            }
            catch (Exception ex)
            {
                ErrorPopupPanel.ShowMessage(ErrorCode.DRAG_AND_DROP_FAILED, ex, transform);
            }
        }

        #endregion

        private string GetPairedCoilTooltipText() 
        {
            // Three cases. An attached coil gives the "driven" message. Otherwise, a live coil
            // signal gives the message about too few paired input devices. Otherwise, the
            // no-signal message is used.
            return _valueCast.IsCoilProAttached 
                ? "Actor position is driven by the attached Coil Pro"
                : _valueCast.IsAttachedCoilLive
                    ? "Not enough paired input devices with a Coil Pro signal to drive the Actor position"
                    : "No signal from the attached Coil Pro";
        }

        public string Name => _valueCast.Name;
        public Sprite Icon => value.Icon;
        public bool IsAttachedToCoil => _valueCast.IsCoilProAttached; 

        public bool IsBodyPaired => _valueCast.IsBodyDevicePaired;
        public bool IsHandLeftPaired => _valueCast.IsHandLeftDevicePaired;
        public bool IsHandRightPaired => _valueCast.IsHandRightDevicePaired;
        public bool IsFacePaired => _valueCast.IsFaceDevicePaired;

        public bool IsRetargeted => _valueCast.IsRetargeted;
        /// <summary>
        /// Device pairing icons are hidden while the UI is in clip isolation mode.
        /// </summary>
        public bool ShowPairedDeviceIcons => !StudioUIManager.uiContextManager.IsInClipIsolationMode.Value;
        /// <summary>
        /// The visibility icon appears only when the actor's visibility state is not a visible one,
        /// so a visible actor shows no icon.
        /// </summary>
        public bool ShowVisibilityIcon => !_valueCast.VisibilityState.IsVisible();

        /// <summary>
        /// Each color helper is passed the negated live flag, so the argument is true when that
        /// paired device has no live signal.
        /// </summary>
        public Color PairedCoilColor => GetAttachedEntryIconColor(!_valueCast.IsAttachedCoilLive);
        public Color PairedBodyColor => GetAttachedEntryIconColor(!_valueCast.IsPairedBodyLive);
        public Color PairedHandLeftColor => GetAttachedEntryIconColor(!_valueCast.IsPairedHandLeftLive);
        public Color PairedHandRightColor => GetAttachedEntryIconColor(!_valueCast.IsPairedHandRightLive);
        public Color PairedFaceColor => GetAttachedEntryIconColor(!_valueCast.IsPairedFaceLive);

        /// <summary>
        /// The null-conditional access yields null when nothing is paired in that slot.
        /// </summary>
        public string PairedBodyName => _valueCast.PairedSuit?.Name;
        public string PairedHandLeftName => _valueCast.PairedGloveLeft?.Name;
        public string PairedHandRightName => _valueCast.PairedGloveRight?.Name;
        public string PairedFaceName => _valueCast.PairedFace?.Name;
        public string RetargetedCharacterName => _valueCast.RetargetedTo?.Name;
        public string VisibilityStateName => _valueCast.VisibilityState.GetDescription();
        public string PairedCoilTooltipText => GetPairedCoilTooltipText();

        public Sprite CharacterSprite => StudioIconManager.Config.SceneEntryTypes[SceneElementType.GUIDED_ACTOR];
        public Sprite BodySprite => InputDeviceUtilities.GetInputDeviceTypeIcon(InputDeviceTypes.SUIT, size: SpriteSizes.SMALL);
        public Sprite HandLeftSprite => InputDeviceUtilities.GetInputDeviceTypeIcon(InputDeviceTypes.SMARTGLOVE_LEFT, size: SpriteSizes.SMALL);
        public Sprite HandRightSprite => InputDeviceUtilities.GetInputDeviceTypeIcon(InputDeviceTypes.SMARTGLOVE_RIGHT, size: SpriteSizes.SMALL);
        public Sprite FaceSprite => InputDeviceUtilities.GetInputDeviceTypeIcon(InputDeviceTypes.FACE_MOUNT, size: SpriteSizes.SMALL);
        public Sprite CoilSprite => InputDeviceUtilities.GetInputDeviceTypeIcon(InputDeviceTypes.COIL, size: SpriteSizes.SMALL);
        /// <summary>
        /// Indexed by the current visibility state, so the configured icon map needs an entry for
        /// every state an actor can take.
        /// </summary>
        public Sprite VisibilitySprite => StudioIconManager.Config.visibilityIcons[_valueCast.VisibilityState];

        public void CycleVisibilityState()
        {
            // The presenter decides which state comes next; the entry only forwards the request.
            ScenePresenter.instance.CycleVisibilityState(_valueCast);
        }
    }
}
