/*
 * Drives the scene view's right-hand panel: which tab is shown, whether the panel and its tab bar
 * are visible, and whether the selected team may use live streaming. The selected tab is stored in
 * a persisted player preference. Every tab flag reads it fresh, and every write saves the
 * preferences and raises a change. Awake subscribes to the UI context flags, the
 * feature-visibility flags, the preference and the team entitlements, and OnDestroy removes the
 * same handlers. Recording forces the Details tab and remembers the earlier tab so it can be
 * restored afterwards. Hiding the debug or history feature while its tab is open falls back to
 * Details.
 */
using Studio2.Scripts.DependencyInjection;
using StudioRuntimes;
using StudioRuntimes.FileAPI.Team;
using StudioRuntimes.Managers;

namespace Assets.Studio2.Scripts.Views.SceneView.RightPanel
{
    public class SceneRightPanel : SerializedPropertyBase
    {
        const                  SceneViewRightPanelTabsEnum DEFAULT_PANEL = SceneViewRightPanelTabsEnum.Details;
        /// <summary>
        /// Read from the preference on every access, so the five tab flags always agree with the
        /// stored value.
        /// </summary>
        private                SceneViewRightPanelTabsEnum _selectedRightPanel => (SceneViewRightPanelTabsEnum)StudioRuntimeUnity.playerPrefs.sceneViewSelectedRightPanelTab;
        
        /// <summary>
        /// Injected, and used in Awake without a null check.
        /// </summary>
        [StudioInject(StudioInjectionKey.ICommercialManager)] private readonly ICommercialManager _commercialManager;

        /// <summary>
        /// The panel is hidden during calibration, while an actor profile is being edited, and in
        /// presentation mode. Any one of these is enough to hide it.
        /// </summary>
        public                 bool ShowPanel => !StudioUIManager.uiContextManager.isCalibrationInProgress.Value
                                              && !StudioUIManager.uiContextManager.isActorProfileEditActive.Value
                                              && !StudioUIManager.uiContextManager.isInPresentationMode.Value;

        /// <summary>
        /// The tab bar is hidden while recording, so the forced Details tab cannot be changed until
        /// recording ends.
        /// </summary>
        public bool ShowTabs => !_isRecording;
        
        public bool DebugPanelSelected        => _selectedRightPanel == SceneViewRightPanelTabsEnum.Debug;
        public bool DetailsPanelSelected      => _selectedRightPanel == SceneViewRightPanelTabsEnum.Details;
        public bool LiveForwardPanelSelected  => _selectedRightPanel == SceneViewRightPanelTabsEnum.LiveForward;
        public bool ExportPanelSelected       => _selectedRightPanel == SceneViewRightPanelTabsEnum.Export;
        public bool SceneHistorySelected      => _selectedRightPanel == SceneViewRightPanelTabsEnum.SceneHistory;
        public bool AccessLiveStreaming       { get; private set; }
        /// <summary>
        /// The selected tab as its integer enum value, for bindings that work with numbers.
        /// </summary>
        public int  SelectedRightPanelInt     => (int)_selectedRightPanel;

        /// <summary>
        /// The tab that was open when recording began. It stays null when recording started on
        /// Details, and it is cleared once the tab is restored.
        /// </summary>
        private  SceneViewRightPanelTabsEnum? _prevSelectedRightPanel;
        private  bool                         _isRecording;

        protected override void Awake()
        {
            base.Awake();

            _commercialManager.onSelectedTeamEntitlementsChanged += CommercialManager_onSelectedTeamEntitlementsChanged;
            // Applies the current entitlements straight away instead of waiting for the first
            // change event.
            SetCommercialManagerValues(_commercialManager.GetSelectedTeamEntitlementsOrDefault());

            StudioRuntimeUnity.playerPrefs.sceneViewSelectedRightPanelTab.onValueChanged += SceneViewSelectedRightPanel_onValueChanged;
            StudioUIManager.uiContextManager.isCalibrationInProgress.onValueChanged += IsCalibrationInProgress_onValueChanged;
            StudioUIManager.uiContextManager.isActorProfileEditActive.onValueChanged += IsActorProfileEditActive_onValueChanged;
            StudioUIManager.uiContextManager.isInPresentationMode.onValueChanged += IsInPresentationMode_onValueChanged;
            StudioUIManager.uiContextManager.IsRecording.onValueChanged += IsRecording_onValueChanged;
            global::Studio2.Scripts.Managers.HideFeaturesManager.debugPanel.isVisible.onValueChanged += DebugPanelVisible_onValueChanged;
            global::Studio2.Scripts.Managers.HideFeaturesManager.sceneHistory.isVisible.onValueChanged += SceneHistoryVisibility_onValueChanged;
        }

        protected void OnDestroy()
        {
            _commercialManager.onSelectedTeamEntitlementsChanged -= CommercialManager_onSelectedTeamEntitlementsChanged;

            StudioRuntimeUnity.playerPrefs.sceneViewSelectedRightPanelTab.onValueChanged -= SceneViewSelectedRightPanel_onValueChanged;
            StudioUIManager.uiContextManager.isCalibrationInProgress.onValueChanged -= IsCalibrationInProgress_onValueChanged;
            StudioUIManager.uiContextManager.isActorProfileEditActive.onValueChanged -= IsActorProfileEditActive_onValueChanged;
            StudioUIManager.uiContextManager.isInPresentationMode.onValueChanged -= IsInPresentationMode_onValueChanged;
            StudioUIManager.uiContextManager.IsRecording.onValueChanged -= IsRecording_onValueChanged;
            global::Studio2.Scripts.Managers.HideFeaturesManager.debugPanel.isVisible.onValueChanged -= DebugPanelVisible_onValueChanged;
            global::Studio2.Scripts.Managers.HideFeaturesManager.sceneHistory.isVisible.onValueChanged -= SceneHistoryVisibility_onValueChanged;
        }

        private void SceneViewSelectedRightPanel_onValueChanged(object sender, SceneViewRightPanelTabsEnum e)
        {
            RaiseOnValueChanged();
        }

        private void IsCalibrationInProgress_onValueChanged(object sender, bool e)
        {
            RaiseOnValueChanged();
        }

        private void IsActorProfileEditActive_onValueChanged(object sender, bool e)
        {
            RaiseOnValueChanged();
        }

        private void IsInPresentationMode_onValueChanged(object sender, bool e)
        {
            RaiseOnValueChanged();
        }

        private void DebugPanelVisible_onValueChanged(object sender, bool isVisible)
        {
            // Falls back only when the hidden feature's tab is the one open.
            // SetSelectedPanelToDefault raises the change itself, so the else branch is the only
            // other place a change is raised.
            if(!isVisible && DebugPanelSelected)
            {
                SetSelectedPanelToDefault();
            }
            else
            {
                RaiseOnValueChanged();
            }
        }

        private void SceneHistoryVisibility_onValueChanged(object sender, bool isVisible)
        {
            // Same rule as the debug panel: hiding the history feature while its tab is open
            // returns the panel to Details.
            if(!isVisible && SceneHistorySelected)
            {
                SetSelectedPanelToDefault();
            }
            else
            {
                RaiseOnValueChanged();
            }
        }

        private void IsRecording_onValueChanged(object sender, bool isRecording)
        {
            _isRecording = isRecording;
            if(_isRecording)
            {
                if(_selectedRightPanel != SceneViewRightPanelTabsEnum.Details)
                {
                    // Example: recording starts on Export, so Export is remembered and Details is
                    // selected. When recording stops, Export is selected again and the remembered
                    // value is cleared.
                    _prevSelectedRightPanel = _selectedRightPanel;
                    SetSelectedPanel(SceneViewRightPanelTabsEnum.Details);
                }
            }
            else if(_prevSelectedRightPanel.HasValue)
            {
                if(_prevSelectedRightPanel != SceneViewRightPanelTabsEnum.Details)
                {
                    SetSelectedPanel(_prevSelectedRightPanel.Value);
                    _prevSelectedRightPanel = null;
                }
            }

            // Raised even when no tab changed, because ShowTabs depends on _isRecording.
            RaiseOnValueChanged();
        }

        private void CommercialManager_onSelectedTeamEntitlementsChanged(object sender, IPlanEntitlements e)
        {
            SetCommercialManagerValues(e);
        }
        private void SetCommercialManagerValues(IPlanEntitlements entitlements)
        {
            // Only the live-streaming entitlement is copied. The change is raised so bindings that
            // depend on AccessLiveStreaming refresh.
            AccessLiveStreaming = entitlements.AccessLiveStreaming;
            RaiseOnValueChanged();
        }

        public void SetSelectedPanel(SceneViewRightPanelTabsEnum enumValue)
        {
            StudioRuntimeUnity.playerPrefs.sceneViewSelectedRightPanelTab.Value = enumValue;
            // Saving writes the tab to the stored preferences, so the chosen tab is reloaded the
            // next time the app starts.
            StudioRuntimeUnity.playerPrefs.Save();
            RaiseOnValueChanged();
        }

        private void SetSelectedPanelToDefault()
        {
            StudioRuntimeUnity.playerPrefs.sceneViewSelectedRightPanelTab.Value = DEFAULT_PANEL;
            StudioRuntimeUnity.playerPrefs.Save();
            RaiseOnValueChanged();
        }
    }
}
