/*
 * Shared base for Coil Pro diagnostics entries: it holds the selected coil, two glove lists and
 * the refresh logic that keeps glove rows current. Initialize stores the coil, collects the gloves
 * connected to a coil, asks the subclass for the gloves to show, and decides whether LateUpdate
 * refreshes every frame. Outside clip isolation mode the refresh runs each frame while any glove
 * is connected. In isolation it comes from the world animator's time updates, and only for
 * playback entities. Connection status properties depend on whether any collected glove reports a
 * Coil Pro.
 */
using System.Collections.Generic;
using Assets.Studio2.Scripts.Managers;
using DeviceLibrary;
using Entities.Abstractions.Generics;
using Entities.Abstractions.Helper;
using Entities.Animation.Actions.LiveActions;
using Entities.Animator;
using Entities.Components;
using Entities.Components.LiveInput;
using Entities.Extensions;
using Entities.Helper;
using Serilog;
using ILogger = Serilog.ILogger;
using Studio2.Scripts.Managers;
using Studio2.Scripts.UI.ColorManagement;
using Studio2.Scripts.Utilities;
using UnityEngine;
using Logger = Entities.Abstractions.Helper.Logger;

namespace Assets.Studio2.Scripts.Views.SceneView.UI.DeviceDiagnostics
{
    public abstract class CoilProDiagnosticsEntryBase : SerializedPropertyBase
    {
        #region Editor Variables

        [SerializeField] private CoilProDiagnosticsPairedDevicesInstancer _connectedSmartglovesInstancer;

        [SerializeField] private CoilProDiagnosticsResidualVolumeOptions _residualVolumeOptions;

        #endregion

        #region Variables

        private readonly InputDevices _inputDevice = InputDevices.CoilPro;
        /// <summary>
        /// Gloves shown in this entry, chosen by the subclass; the glove instancer is bound to this
        /// list in Awake.
        /// </summary>
        protected readonly EventList<SmartglovesComponent> ConnectedSmartgloves = new EventList<SmartglovesComponent>();
        /// <summary>
        /// Gloves connected to a coil, used for the live status and to decide whether per-frame
        /// updates run.
        /// </summary>
        protected readonly List<SmartglovesComponent> AllCoilConnectedSmartgloves = new List<SmartglovesComponent>();
        protected CoilProComponent _coilProComponent;
        protected Entities.Entity LeftHandPlaybackEntity;
        protected Entities.Entity RightHandPlaybackEntity;
        protected bool RunUpdate;

        #endregion

        protected ILogger _logger;

        protected abstract List<SmartglovesComponent> GetConnectedSmartgloves();

        protected bool HasPlaybackEntities => LeftHandPlaybackEntity != null && RightHandPlaybackEntity != null;

        protected override void Awake()
        {
            base.Awake();
            _logger = Logger.GetLogger<CoilProDiagnosticsEntryBase>().WithUnityContext(this);
            _connectedSmartglovesInstancer.SetDataSource(ConnectedSmartgloves);

            // Both handlers are removed in OnDestroy.
            StudioUIManager.uiContextManager.IsInClipIsolationMode.onValueChanged +=
                IsInClipIsolationMode_onValueChanged;
            HideFeaturesManager.liveInputDebugInfo.isVisible.onValueChanged += LiveInputDebugInfo_onValueChanged;
        }

        public void LateUpdate()
        {
            if (RunUpdate) UpdateUIValues();
        }

        protected void OnDestroy()
        {
            StudioUIManager.uiContextManager.IsInClipIsolationMode.onValueChanged -=
                IsInClipIsolationMode_onValueChanged;
            HideFeaturesManager.liveInputDebugInfo.isVisible.onValueChanged -= LiveInputDebugInfo_onValueChanged;
            // The animator may be unset, so the time subscription is removed only when it exists;
            // removing a handler that was never added has no effect.
            if (StudioRuntimeUnity.worldAnimator.Value != null)
                StudioRuntimeUnity.worldAnimator.Value.onTimeUpdated -= Value_onTimeUpdated;
        }

        private void IsInClipIsolationMode_onValueChanged(object sender, bool isInIsolationMode)
        {
            // Entering isolation adds the time-driven refresh and leaving removes it. RunUpdate is
            // then recomputed, so the per-frame loop stops in isolation and can resume afterwards.
            if (isInIsolationMode)
                StudioRuntimeUnity.worldAnimator.Value.onTimeUpdated += Value_onTimeUpdated;
            else
                StudioRuntimeUnity.worldAnimator.Value.onTimeUpdated -= Value_onTimeUpdated;

            SetUpdateUIOnUpdate();
            UpdateUIValues();
        }

        private void Value_onTimeUpdated(object sender, TimeUpdateEventArgs e)
        {
            // The RunUpdate check prevents a second refresh on top of the one LateUpdate already
            // does.
            if (HasPlaybackEntities && !RunUpdate)
                UpdateUIValues();
        }

        private void LiveInputDebugInfo_onValueChanged(object sender, bool e)
        {
            UpdateUIValues();
        }

        protected void Initialize(CoilProComponent coilProComponent)
        {
            _coilProComponent = coilProComponent;
            // Order matters: _coilProComponent is stored before the subclass's
            // GetConnectedSmartgloves, which may read it, and the full glove list is filled before
            // SetUpdateUIOnUpdate reads its count.
            _residualVolumeOptions.Initialize(ScenePresenter.instance.CoilProHandler.GetSceneItem(_coilProComponent));
            AllCoilConnectedSmartgloves.Clear();
            AllCoilConnectedSmartgloves.AddRange(CoilProHelper.GetCoilConnectedSmartgloves(coilProComponent.entity
                .world, null, false, false, false, true));
            ConnectedSmartgloves.Clear();
            ConnectedSmartgloves.AddRange(GetConnectedSmartgloves());
            SetUpdateUIOnUpdate();
            RaiseOnValueChanged();
        }

        /// <summary>
        /// Example: outside isolation with two gloves connected to a coil, RunUpdate is true; with
        /// none, or in isolation, it is false.
        /// </summary>
        private void SetUpdateUIOnUpdate() =>
            RunUpdate = !StudioUIManager.uiContextManager.IsInClipIsolationMode.Value &&
                        AllCoilConnectedSmartgloves.Count > 0;

        protected virtual void UpdateUIValues()
        {
            _connectedSmartglovesInstancer.UpdateAllEntriesCoilData();
            RaiseOnValueChanged();
        }

        public virtual void ResetDiagnosticData()
        {
            // Reset leaves AllCoilConnectedSmartgloves and RunUpdate unchanged, so IsCoilLive and
            // the per-frame refresh keep their last state until the next Initialize.
            _coilProComponent = null;
            _residualVolumeOptions.ResetData();
            ConnectedSmartgloves.Clear();
            RaiseOnValueChanged();
        }

        public bool HasConnectedDevice()
        {
            return _coilProComponent != null;
        }

        /// <summary>
        /// An empty list gives false, which shows "No Coil Pro detected" and the disconnected
        /// colour.
        /// </summary>
        private bool IsCoilProLive() =>
            AllCoilConnectedSmartgloves.Exists(x => x.IsCoilProAvailable());

        #region UI Properties

        public bool IsCoilLive => IsCoilProLive();

        public bool HasConnectedSmartgloves => ConnectedSmartgloves.Count > 0;
        public string DeviceName => _inputDevice.GetDescription();

        public string ConnectionStatus
        {
            get
            {
                if (!IsCoilLive) return "No Coil Pro detected";

                return "Connected";
            }
        }

        public Sprite DeviceIcon => _inputDevice.GetInputDeviceIcon(SpriteSizes.SMALL);

        public Color ConnectionStatusColor =>
            StudioColorManager.GetColor(IsCoilLive
                ? UIColorTags.DeviceDiagnosticConnected
                : UIColorTags.DeviceDiagnosticDisconnected);

        #endregion
    }
}
