/*
 * Fills the device diagnostics section from either the active clip's recorded device layers or the
 * live devices tied to the current selection, and exposes flags the view binds to. UpdateContent
 * always clears every entry through ResetData first. It then uses live mode when no clip is
 * active, or playback mode when nothing or the active clip itself is selected. Live mode tries a
 * selected actor, then a selected live input, then a selected CoilPro, and only the first that
 * matches is used. The entry components hold the device state, and the flags at the bottom read it
 * back, so they reflect whatever the last UpdateContent loaded.
 */
using Assets.Studio2.Scripts.UIComponents;
using Assets.Studio2.Scripts.UIComponents.Elements;
using Assets.Studio2.Scripts.Views.SceneView.UI;
using Assets.Studio2.Scripts.Views.SceneView.UI.DeviceDiagnostics;
using DeviceLibrary;
using DeviceLibrary.Helpers;
using Entities;
using Entities.Animation; // ActorClip 
using Entities.Animation.Actions.LiveActions; // BaseLiveAction
using Entities.Components;
using Entities.Components.LiveInput; // SmartglovesComponent
using Entities.Extensions;
using Entities.Helper;
using Studio2.Scripts.InfoContent;
using Studio2.Scripts.Managers;
using Studio2.Scripts.Utilities;
using Studio2.Scripts.Views.SceneView;
using StudioRuntimes.JalvorixDevices;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace Assets.Studio2.Scripts.Views.SceneView.RightPanel.SceneSelectionDetails
{
    public class SceneDeviceDiagnostics : DetailsPanelSectionContentBase
    {
        [SerializeField] private SmartsuitDiagnosticsEntry bodyDiagnosticsEntry;

        [SerializeField] private SmartgloveDiagnosticsEntry leftHandDiagnosticsEntry;

        [SerializeField] private SmartgloveDiagnosticsEntry rightHandDiagnosticsEntry;

        [SerializeField] private CoilProDiagnosticsInlineEntry _coilProDiagnosticsInlineEntry;
        [SerializeField] private CoilProDiagnosticsEntry _coilProDiagnosticsEntry;

        /// <summary>
        /// Read only by ShowPairedDeviceHelpLink; both ResetData and SetPlaybackDiagnostics set it
        /// to false.
        /// </summary>
        private bool _isLiveDiagnostics; // distinguish live vs playback

        public override CollapsibleSections CollapsibleSection => CollapsibleSections.DETAILS_DEVICE_DIAGNOSTICS;
        public override OnboardingSection OnboardingSection => OnboardingSection.DETAILS_DEVICE_DIAGNOSTICS;
        public override bool ShowDuringRecording { get;} = true;

        /// <summary>
        /// Counts only the body and glove entries; CoilPro entries are not included here.
        /// </summary>
        private bool _isPairedToAnySensorDevice => HasPairedBodyDevice || HasPairedHandDeviceAny;

        public override void UpdateContent()
        {
            // Clearing first means a selection that matches none of the branches below leaves the
            // entries empty instead of showing the previous device.
            ResetData();

            UIClip activeUIClip = ScenePresenter.instance.ActiveUIClip;
            ISceneOutlinerItem selected = ScenePresenter.instance.SelectedSceneItem;

            // No clip active so look at live inputs
            if (activeUIClip == null)
            {
                SetLiveDiagnostics();
                return;
            }

            // Show clip diagnostics when nothing or the active clip is selected
            if (selected == null || ReferenceEquals(selected, activeUIClip))
            {
                // With a clip active and some other item selected, neither branch runs, so the
                // entries keep the state ResetData left them in.
                SetPlaybackDiagnostics();
            }
        }

        private void SetPlaybackDiagnostics()
        {
            _isLiveDiagnostics = false;

            // Only an ActorClip with diagnostic device layers is read; any other motion returns
            // here without a second RaiseOnValueChanged, since ResetData already raised one.
            if (ScenePresenter.instance.ActiveMotion is not ActorClip actorClip || 
                !actorClip.HasDiagnosticDeviceLayers()) return;

            // Body diagnostics
            Entity bodyLayer = actorClip.GetBodyLayerEntity();
            // Each layer is optional, and a missing body or glove layer leaves its entry in the
            // reset state.
            if (bodyLayer != null)
                bodyDiagnosticsEntry.SetPlaybackDiagnosticsDevice(bodyLayer);

            // Left glove diagnostics
            Entity leftHandLayer = actorClip.GetLeftHandLayerEntity();
            if (leftHandLayer != null)
                leftHandDiagnosticsEntry.SetPlaybackDiagnosticsDevice(leftHandLayer);

            // Right glove diagnostics
            Entity rightHandLayer = actorClip.GetRightHandLayerEntity();
            if (rightHandLayer != null)
                rightHandDiagnosticsEntry.SetPlaybackDiagnosticsDevice(rightHandLayer);

            // CoilPro layer
            Entity coilProEntity = actorClip.GetCoilProLayerEntity();
            if (coilProEntity != null)
            {
                // The glove layers found above, which may be null, are passed to the inline entry
                // together with the CoilPro layer.
                _coilProDiagnosticsInlineEntry.SetPlaybackEntityAndInitialize(
                    coilProEntity,
                    leftHandLayer,
                    rightHandLayer);
            }

            // Notify listeners that values changed
            RaiseOnValueChanged();
        }

        private void SetLiveDiagnostics()
        {
            _isLiveDiagnostics = true;

            // Check for actor with live input devices
            if (ScenePresenter.instance.TryGetSelectedActor(out UIActor uiActor, out Entity entity, out NewtonComponent newtonActor, out IActorClip actorClip))
            {
                // Body diagnostics
                if (newtonActor.TryGetPairedBodyCapture(out var bodyCapture, false, false))
                {
                    // The paired-device lookups run independently, so an actor with a suit and
                    // both gloves fills all three entries. SetSelectedLiveDevice routes each
                    // action by its reported device type, not by which lookup found it.
                    SetSelectedLiveDevice(bodyCapture.liveAction);
                }

                // Left glove diagnostics
                if (newtonActor.TryGetPairedSmartgloveLeft(out var leftHand, false))
                {
                    SetSelectedLiveDevice(leftHand.liveAction);
                }

                // Right glove diagnostics
                if (newtonActor.TryGetPairedSmartgloveRight(out var rightHand, false))
                {
                    SetSelectedLiveDevice(rightHand.liveAction);
                }

                // CoilPro live
                if (newtonActor.TryGetPairedCoilPro(out var coilProActorComponent, false))
                {
                    // For an actor, the CoilPro goes only to the inline entry; the full
                    // _coilProDiagnosticsEntry is filled only in the directly selected CoilPro
                    // branch below.
                    _coilProDiagnosticsInlineEntry.SetActorAndInitialize(newtonActor, coilProActorComponent.device);
                }

                // Only the actor branch sets this flag, and the out devices are not used
                // afterwards; the other branches keep the false value from ResetData.
                HasInvalidSmartglovesPair = InputDeviceUtilities.HasInvalidSmartglovesPair(
                    newtonActor,
                    out IJalvorixDevice selectedLeftDevice,
                    out IJalvorixDevice selectedRightDevice);
            }
            // Otherwise, check for directly selected live input
            else if (ScenePresenter.instance.TryGetSelectedLiveInput(out var uiLiveInput, out var liveAction))
            {
                var deviceType = DeviceLibraryHelper.GetInputDeviceType(liveAction);
                // This type filter keeps other actions out of SetSelectedLiveDevice. The CoilPro
                // check below is a separate if, so it runs whatever the result here.
                if (deviceType == InputDeviceTypes.Body ||
                    deviceType == InputDeviceTypes.LeftHand ||
                    deviceType == InputDeviceTypes.RightHand)
                {
                    SetSelectedLiveDevice(liveAction);
                }

                // If selected device is a CoilPro then show it in the small diag section
                if (CoilProHelper.TryGetCoilProComponent(liveAction, out var selectedCoilPro))
                {
                    _coilProDiagnosticsInlineEntry.SetLiveActionAndInitialize(liveAction, selectedCoilPro);
                }
            }
            // Otherwise, check for selected device itself (e.g. CoilPro in outliner)
            else if (ScenePresenter.instance.TryGetSelectedCoilPro(out var coilHandle, out var coilPro))
            {
                _coilProDiagnosticsEntry.SetCoilAndInitialize(coilPro);
            }

            // Notify listeners that values changed
            RaiseOnValueChanged();
        }

        private void SetSelectedLiveDevice(BaseLiveAction liveAction)
        {
            var deviceType = DeviceLibraryHelper.GetInputDeviceType(liveAction);

            // Device types other than Body, LeftHand and RightHand fall through without touching
            // any entry.
            switch (deviceType)
            {
                case InputDeviceTypes.Body:
                    bodyDiagnosticsEntry.SetLiveDiagnosticsDevice(liveAction);
                    break;

                case InputDeviceTypes.LeftHand:
                    leftHandDiagnosticsEntry.SetLiveDiagnosticsDevice(liveAction);
                    break;

                case InputDeviceTypes.RightHand:
                    rightHandDiagnosticsEntry.SetLiveDiagnosticsDevice(liveAction);
                    break;
            }
        }

        /// <summary>
        /// Returns every entry and flag to empty and notifies listeners. A refresh that loads data
        /// therefore raises the change notification twice: once here and once after loading.
        /// </summary>
        private void ResetData()
        {
            bodyDiagnosticsEntry.ResetDiagnosticDevice();
            leftHandDiagnosticsEntry.ResetDiagnosticDevice();
            rightHandDiagnosticsEntry.ResetDiagnosticDevice();
            _coilProDiagnosticsInlineEntry.ResetDiagnosticData();
            _coilProDiagnosticsEntry.ResetDiagnosticData();
            HasInvalidSmartglovesPair = false;
            _isLiveDiagnostics = false;
            RaiseOnValueChanged();
        }

        /// <summary>
        /// A body or glove device, or a directly selected CoilPro, makes the section show. An
        /// actor's attached CoilPro alone does not, because HasAttachedCoilProDevice is not part of
        /// this check.
        /// </summary>
        public override bool HasContent => _isPairedToAnySensorDevice || HasSelectedCoilProDevice;

        public bool HasPairedBodyDevice => bodyDiagnosticsEntry.HasConnectedDevice();
        /// <summary>
        /// A body device counts as unsupported when it is connected but its entry reports no
        /// diagnostics data.
        /// </summary>
        public bool HasUnsupportedBodyDevice => HasPairedBodyDevice && !bodyDiagnosticsEntry.HasDiagnosticsData();
        
        /// <summary>
        /// Covers both cases: no paired body device, or a paired device with no data. For example,
        /// a connected body device whose entry has no data gives false || true, which is true.
        /// </summary>
        public bool ShowBodyDeviceBlocker => !HasPairedBodyDevice || HasUnsupportedBodyDevice;
        public bool HasPairedLeftHandDevice => leftHandDiagnosticsEntry.HasConnectedDevice();
        public bool HasPairedRightHandDevice => rightHandDiagnosticsEntry.HasConnectedDevice();

        public bool HasPairedHandDeviceAny => HasPairedLeftHandDevice || HasPairedRightHandDevice;

        public bool HasAttachedCoilProDevice => _coilProDiagnosticsInlineEntry.HasConnectedDevice();
        public bool HasSelectedCoilProDevice => _coilProDiagnosticsEntry.HasConnectedDevice();

        /// <summary>
        /// Live mode only; a playback clip with recorded devices never shows the link, because
        /// SetPlaybackDiagnostics clears _isLiveDiagnostics.
        /// </summary>
        public bool ShowPairedDeviceHelpLink => _isLiveDiagnostics && _isPairedToAnySensorDevice;

        public bool HasInvalidSmartglovesPair { get; private set; }

        /// <summary>
        /// Null unless HasUnsupportedBodyDevice is true; the message uses the device type name
        /// reported by the body entry.
        /// </summary>
        public string UnsupportedBodyDeviceText => HasUnsupportedBodyDevice ? $"Diagnostics not supported for {bodyDiagnosticsEntry.DeviceTypeName}" : null;
    }
}
