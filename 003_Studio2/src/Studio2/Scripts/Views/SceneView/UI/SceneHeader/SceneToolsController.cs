/*
 * Backs the scene header tool buttons. It mirrors presentation mode, the mirrored scene view
 * setting, whether the camera views panel is open, and whether any live forwarding item exists,
 * and raises a change notice on each update. Toggle actions write to the shared config or UI
 * context, not to the local properties; those change only when the matching event comes back.
 * Subscriptions are made in Awake, plus Start for the camera panel, and removed in OnDestroy.
 */
using Assets.Studio2.Scripts.Views.UI.LiveStreamingView;
using Jalvorix.Smartsuit.Studio;
using System;
using Assets.Studio2.Scripts.Views.SceneView.UI.StandardCameraViews;
using Assets.Studio2.Scripts.Views.SceneView.UI.StudioSettings;

namespace Studio2.Scripts.Views.SceneView.UI.SceneHeader
{
    public class SceneToolsController : SerializedPropertyBase
    {
        /// <summary>
        /// Cache for the lazy lookup below. The panel is fetched on first access and kept. A null
        /// result is looked up again on the next access.
        /// </summary>
        private CameraViewsFloatingPanel _mCameraViewsFloatingPanel;
        private CameraViewsFloatingPanel _cameraViewsFloatingPanel =>
            _mCameraViewsFloatingPanel != null
                ? _mCameraViewsFloatingPanel
                : _mCameraViewsFloatingPanel = FloatingPanel.Get<CameraViewsFloatingPanel>(FloatingPanelIdentity.CAMERA_VIEWS_PANEL);

        private StudioSettingsFloatingPanelView _mStudioSettingsFloatingPanel;
        private StudioSettingsFloatingPanelView _studioSettingsFloatingPanel =>
            _mStudioSettingsFloatingPanel != null
                ? _mStudioSettingsFloatingPanel
                : _mStudioSettingsFloatingPanel = FloatingPanel.Get<StudioSettingsFloatingPanelView>(FloatingPanelIdentity.STUDIO_SETTINGS_PANEL);

        protected override void Awake()
        {
            base.Awake();

            StudioUIManager.uiContextManager.isInPresentationMode.onValueChanged += IsInPresentationMode_onValueChanged;
            StudioUIManager.config.sceneViewMirroredState.onValueChanged += SceneViewMirroredState_onValueChanged;
            StudioUIManager.config.liveForwardItems.onObjectAdded += LiveForwardItems_onObjectAdded;
            StudioUIManager.config.liveForwardItems.onObjectRemoved += LiveForwardItems_onObjectRemoved;

            // The keyboard shortcut calls the same toggle as the button. OnDestroy unsubscribes
            // with the same id and method.
            StudioRuntimeUnity.shortcutsManager.SubscribeToKeyboardShortcut("mirror-camera", ToggleMirrorCameraState);
        }

        private void Start()
        {
            // The first access here triggers the panel lookup through the lazy getter.
            _cameraViewsFloatingPanel.onPanelOpen += CameraViewsFloatingPanel_onPanelOpen;
            _cameraViewsFloatingPanel.onPanelClose += CameraViewsFloatingPanel_onPanelClose;
        }

        private void OnDestroy()
        {
            // The getter looks up again when the cache is null, so this check covers a panel that
            // still cannot be found.
            if (_cameraViewsFloatingPanel != null)
            {
                _cameraViewsFloatingPanel.onPanelOpen -= CameraViewsFloatingPanel_onPanelOpen;
                _cameraViewsFloatingPanel.onPanelClose -= CameraViewsFloatingPanel_onPanelClose;
            }

            StudioUIManager.uiContextManager.isInPresentationMode.onValueChanged -= IsInPresentationMode_onValueChanged;
            StudioUIManager.config.sceneViewMirroredState.onValueChanged -= SceneViewMirroredState_onValueChanged;
            StudioUIManager.config.liveForwardItems.onObjectAdded -= LiveForwardItems_onObjectAdded;
            StudioUIManager.config.liveForwardItems.onObjectRemoved -= LiveForwardItems_onObjectRemoved;

            StudioRuntimeUnity.shortcutsManager.UnsubscribeFromKeyboardShortcut("mirror-camera", ToggleMirrorCameraState);
        }

        private void IsInPresentationMode_onValueChanged(object sender, bool isInPresentationMode)
        {
            IsInPresentationMode = isInPresentationMode;
            RaiseOnValueChanged();
        }

        private void SceneViewMirroredState_onValueChanged(object sender, bool sceneViewMirroredState)
        {
            IsMirrorCameraEnabled = sceneViewMirroredState;
            RaiseOnValueChanged();
        }

        private void CameraViewsFloatingPanel_onPanelOpen(object sender, EventArgs e)
        {
            IsCameraViewsPanelOpen = true;
            RaiseOnValueChanged();
        }

        private void CameraViewsFloatingPanel_onPanelClose(object sender, EventArgs e)
        {
            IsCameraViewsPanelOpen = false;
            RaiseOnValueChanged();
        }

        /// <summary>
        /// IsLiveForwarding reads the count live, so both list handlers only need to notify.
        /// </summary>
        private void LiveForwardItems_onObjectRemoved(object sender, object e)
        {
            RaiseOnValueChanged();
        }

        private void LiveForwardItems_onObjectAdded(object sender, object e)
        {
            RaiseOnValueChanged();
        }

        /// <summary>
        /// These three start false and change only through their events. The current state is not
        /// read at startup.
        /// </summary>
        public bool IsCameraViewsPanelOpen { get; private set; }
        public bool IsMirrorCameraEnabled { get; private set; }
        public bool IsInPresentationMode { get; private set; }
        public bool IsLiveForwarding => StudioUIManager.config.liveForwardItems.Count > 0;

        public void ToggleMirrorCameraState()
        {
            // Flips the cached value and not the config's own value. Example: cached false writes
            // true, and the config's change event then sets the property to true.
            StudioUIManager.config.sceneViewMirroredState.Value = !IsMirrorCameraEnabled;
        }

        public void TogglePresentationMode()
        {
            StudioUIManager.uiContextManager.TogglePresentationMode();
        }

        public void OpenSceneSettings()
        {
            // The settings panel is looked up lazily on first use, like the camera panel.
            _studioSettingsFloatingPanel.OpenPanelOnTab(StudioSettingsTabs.SCENE);
        }
    }
}
