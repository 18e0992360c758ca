/*
 * Works out whether the tools panel shows. It copies two UI context flags, actor profile editing
 * and calibration in progress, into local fields and raises a change notice each time either flag
 * changes. Bound views then re-read ShowPanel.
 */
using Jalvorix.Smartsuit.Studio;

namespace Studio2.Scripts.Views.SceneView.UI.SceneHeader
{
    public class SceneHeaderToolsPanel : SerializedPropertyBase
    {
        private bool _isActorProfileEditActive;
        private bool _isCalibrationInProgress;

        protected override void Awake()
        {
            base.Awake();

            // Subscribed here and removed in OnDestroy. The current values are not read at start,
            // so both fields stay false and ShowPanel stays true until a change event arrives.
            StudioUIManager.uiContextManager.isActorProfileEditActive.onValueChanged += IsActorProfileEditActive_onValueChanged;
            StudioUIManager.uiContextManager.isCalibrationInProgress.onValueChanged += IsCalibrationInProgress_onValueChanged;
        }

        private void OnDestroy()
        {
            StudioUIManager.uiContextManager.isActorProfileEditActive.onValueChanged -= IsActorProfileEditActive_onValueChanged;
            StudioUIManager.uiContextManager.isCalibrationInProgress.onValueChanged -= IsCalibrationInProgress_onValueChanged;
        }

        private void IsCalibrationInProgress_onValueChanged(object sender, bool isCalibrationInProgress)
        {
            _isCalibrationInProgress = isCalibrationInProgress;
            RaiseOnValueChanged();
        }

        private void IsActorProfileEditActive_onValueChanged(object sender, bool isActorProfileEditActive)
        {
            _isActorProfileEditActive = isActorProfileEditActive;
            RaiseOnValueChanged();
        }

        /// <summary>
        /// The panel is hidden while either flag is set, and shown only when both are false.
        /// </summary>
        public bool ShowPanel => !_isActorProfileEditActive && !_isCalibrationInProgress;
    }
}
