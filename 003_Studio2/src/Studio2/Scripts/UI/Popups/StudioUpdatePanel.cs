/*
 * Offers the new Studio version reported by StudioUpdateManager. UpdateStudio runs the update with
 * progress and status callbacks, which set this panel's properties and raise a change for bound
 * UI. A cancellation source lets CancelStudioUpdate stop the update. While the update runs,
 * CanClose is false and the close handling returns early. A completed close records the offered
 * version as skipped and resets the displayed state.
 */
using Assets.Studio2.Scripts.Views.SceneView.UI;
using Jalvorix.Smartsuit.Studio;
using StudioRuntimes;
using Studio2.Scripts.UI.MessageBox;
using Studio2.Scripts.Utilities;
using UnityEngine;

namespace Assets.Studio2.Scripts.UI.Popups
{
    public class StudioUpdatePanel : PopupFloatingPanelSerializedProperty
    {
        public override FloatingPanelIdentity Identity => FloatingPanelIdentity.STUDIO_UPDATE_PANEL;

        private System.Threading.CancellationTokenSource _cancellationTokenSource;
        
        /// <summary>
        /// Read fresh on every access and may be null, which is why each use is null-conditional.
        /// </summary>
        private IVersionInfo _versionInfo => StudioUpdateManager.Instance.NewVersionInfo;
        
        protected override void OnPanelClose()
        {
            // Returns before base.OnPanelClose, so neither the base close logic nor the skip is
            // run while an update is in progress.
            if (!CanClose)
                return;
            
            base.OnPanelClose();

            // Closing the panel by any path marks the offered version as skipped. A missing
            // version info passes null.
            StudioRuntimeUnity.playerPrefs.StudioVersionChecks.SkipVersion(_versionInfo?.Version);
            
            IsUpdating = false;
            ShowProgressBar = false;
            StatusMessage = null;
            Progress = 0f;
        }

        private void SetIsUpdating(bool isUpdating)
        {
            IsUpdating = isUpdating;
            RaiseOnValueChanged();
        }

        private void SetStatusMessage(string message)
        {
            StatusMessage = message;
            RaiseOnValueChanged();
        }

        /// <summary>
        /// A null percentage hides the bar but keeps the last Progress value.
        /// </summary>
        private void SetProgress(int? percentage)
        {
            if (percentage.HasValue)
            {
                ShowProgressBar = true;
                // The int percentage is stored as a float, for example 42 becomes 42f.
                Progress = percentage.Value;
            }
            else
            {
                ShowProgressBar = false;
            }

            RaiseOnValueChanged();
        }

        public bool IsUpdating { get; private set; }

        public bool ShowProgressBar { get; private set; }

        /// <summary>
        /// False when the version info is null, because the type pattern does not match null.
        /// </summary>
        public bool ShowRecommendedUpdate => _versionInfo?.UpdateType is IVersionInfo.VersionUpdateType.UpdateRecommended or IVersionInfo.VersionUpdateType.UpdateRequired;

        public bool CanClose => !IsUpdating;

        public string StatusMessage { get; private set; }

        public string CurrentStudioVersion => $"{BuildVersionFileReader.Version}";

        public string NewStudioVersion => $"{_versionInfo?.Version}";

        public float Progress { get; private set; }

        public async void UpdateStudio()
        {
            // Any source from an earlier run is disposed before a new one replaces it.
            _cancellationTokenSource?.Dispose();
            _cancellationTokenSource = new System.Threading.CancellationTokenSource();
            
            try
            {
                SetIsUpdating(true);

                await StudioUpdateManager.Instance.PerformStudioUpdate(SetProgress, SetStatusMessage, StudioUpdateManager.UpdateSource.UpdatePanel, _cancellationTokenSource.Token);
            }
            catch (System.Exception e)
            {
                // Any failure, including cancellation, is shown as STUDIO_UPDATE_FAILED, parented
                // to this panel's game object.
                ErrorPopupPanel.ShowMessage(ErrorCode.STUDIO_UPDATE_FAILED, e, gameObject);
            }
            finally
            {
                _cancellationTokenSource.Dispose();

                // Progress is reset to 0 before the updating flag clears, and the panel becomes
                // closable again.
                SetProgress(0);
                SetIsUpdating(false);
            }
        }

        public void CancelStudioUpdate()
        {
            _cancellationTokenSource?.Cancel();
        }
        
        public void OpenReleaseNotes()
        {
            // Falls back to the general release notes help article when the version info gives no
            // release notes URL.
            UrlHyperlink.OpenUrl(string.IsNullOrWhiteSpace(_versionInfo?.ReleaseNotesUrl) ? UiUtilities.GetUrl(HelpArticles.STUDIO_RELEASE_NOTES) : _versionInfo.ReleaseNotesUrl);
        }
    }
}
