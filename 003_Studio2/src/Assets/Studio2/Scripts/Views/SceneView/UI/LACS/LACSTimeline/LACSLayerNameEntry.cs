/*
 * Name-column entry for one layer. It exposes the layer's name, capture source, colour and
 * locomotion flags as properties for the bound view, and asks the view to re-read them when global
 * settings change. Name, capture source, colour and both filter flags are copied once in
 * OnEntryStart, while IsLocomotionEnabled and Is3DGizmosOn are read live. Resetting or upgrading
 * foot locks goes through a confirmation dialog, and the matching event is raised only on
 * confirmation.
 */
using Assets.Studio2.Scripts.UI.Elements;
using Jalvorix.Smartsuit.Studio;
using System;
using Studio2.Scripts.UI.ColorManagement;
using Studio2.Scripts.UI.MessageBox;
using System.Threading.Tasks;
using UnityEngine;
using EntityTypes;

namespace Assets.Studio2.Scripts.Views.SceneView.UI.LACS.LACSTimeline
{
    public class LACSLayerNameEntry : DataViewEntryWithProperty<UILayer>
    {
       public event EventHandler onLocomotionResetRequested;
       public event EventHandler onLocomotionUpgradeRequested;
        
       protected override string ViewName => value.guid.ToString();

        /// <summary>
        /// Subscribes to three global settings, which OnEntryDestroyed removes again. The snapshot
        /// properties are then filled and the view is refreshed once.
        /// </summary>
        protected override void OnEntryStart()
        {
            base.OnEntryStart();
            StudioRuntimeUnity.playerPrefs.isFootLockGizmosShown.onValueChanged += IsFootLockGizmosShown_onValueChanged;
            StudioUIManager.uiContextManager.IsInClipIsolationMode.onValueChanged += IsInClipIsolationMode_onValueChanged;
            StudioUIManager.config.IsElevationTrackingEnabled.onValueChanged += IsElevationTrackingEnabled_onValueChanged;

            HasLocomotionFilter = value.hasAnyLocomotionFilter;
            // Reset availability comes from hasLocomotionFilter, a different field from the
            // hasAnyLocomotionFilter used for HasLocomotionFilter.
            CanResetLocomotionValues = value.hasLocomotionFilter;
            LayerColor = StudioColorManager.GetColor(value.layerColor);
            CaptureSourceName = value.captureSource;
            LayerName = value.name;

            RaiseOnValueChanged();
        }
        public override void OnEntryDestroyed()
        {
            base.OnEntryDestroyed();
            StudioRuntimeUnity.playerPrefs.isFootLockGizmosShown.onValueChanged -= IsFootLockGizmosShown_onValueChanged;
            StudioUIManager.uiContextManager.IsInClipIsolationMode.onValueChanged -= IsInClipIsolationMode_onValueChanged;
            StudioUIManager.config.IsElevationTrackingEnabled.onValueChanged -= IsElevationTrackingEnabled_onValueChanged;
        }
        #region UI Callbacks
        private void LayerSettingsPanel_onLocomotionResetRequested(object sender, EventArgs e)
        {
            onLocomotionResetRequested?.Invoke(this, EventArgs.Empty);
        }
        private void LayerSettingsPanel_onLocomotionUpgradeRequested(object sender, EventArgs e)
        {
            onLocomotionUpgradeRequested?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// All three setting changes only refresh the view; no stored value is recalculated.
        /// </summary>
        private void IsInClipIsolationMode_onValueChanged(object sender, bool e)
        {
            RaiseOnValueChanged();
        }
        private void IsElevationTrackingEnabled_onValueChanged(object sender, bool e)
        {
            RaiseOnValueChanged();
        }
        private void IsFootLockGizmosShown_onValueChanged(object sender, bool e)
        {
            RaiseOnValueChanged();
        }

        #endregion

        /// <summary>
        /// Changes the layer's isLocomotionOn, which IsLocomotionEnabled reads, then refreshes the
        /// view.
        /// </summary>
        public void UpdateLocomotionState(bool locomotionSate)
        {
            value.isLocomotionOn = locomotionSate;
            RaiseOnValueChanged();
        }

        #region UI Get Size
        /// <summary>
        /// Set only in OnEntryStart, so later changes to the layer do not update these values.
        /// </summary>
        public bool CanResetLocomotionValues { get; private set; }
        public bool HasLocomotionFilter { get; private set; }
        /// <summary>
        /// Read live, but always false when the snapshot says the layer has no filter.
        /// </summary>
        public bool IsLocomotionEnabled => HasLocomotionFilter && value.isLocomotionOn;
        public bool Is3DGizmosOn => StudioRuntimeUnity.playerPrefs.isFootLockGizmosShown;
        public string LayerName { get; private set; }
        public string CaptureSourceName { get; private set; }
        public Color LayerColor { get; private set; }
        public Color FootLockLColor => StudioColorManager.GetColor(StudioColorTags.FootLockL);
        public Color FootLockRColor => StudioColorManager.GetColor(StudioColorTags.FootLockR);


        #endregion

        /// <summary>
        /// Toggles the gizmo state through StudioUIManager, then refreshes so the view reads
        /// Is3DGizmosOn again.
        /// </summary>
        public void FootGizmosButtonClicked()
        {
             StudioUIManager.ToggleLocomotionGizmosState();
             RaiseOnValueChanged();
        }

        /// <summary>
        /// Nothing is raised if the dialog is dismissed. The confirm callback raises the event and
        /// returns an already completed task.
        /// </summary>
        public void ResetLocomotionValues()
        {
            FloatingPanel.Get<ConfirmationDialogPanel>(FloatingPanelIdentity.CONFIRMATION_DIALOG_PANEL).SetValuesAndOpen(
                "Revert foot locks?",
                $"This will revert all foot locks to their original state.",
                () =>
                { 
                    onLocomotionResetRequested?.Invoke(this,EventArgs.Empty);
                    return Task.CompletedTask;
                },
                ErrorCode.UNKNOWN
            );
        }

        /// <summary>
        /// Same confirmation flow as ResetLocomotionValues, but it raises the upgrade event.
        /// </summary>
        public void UpgradeLocomotionValues()
        {
            FloatingPanel.Get<ConfirmationDialogPanel>(FloatingPanelIdentity.CONFIRMATION_DIALOG_PANEL).SetValuesAndOpen(
                "Revert foot locks?",
                $"This will revert all foot locks to their original state by using the new locomotion solver (II).",
                () =>
                { 
                    onLocomotionUpgradeRequested?.Invoke(this,EventArgs.Empty);
                    return Task.CompletedTask;
                },
                ErrorCode.UNKNOWN
            );
        }
    }
}
