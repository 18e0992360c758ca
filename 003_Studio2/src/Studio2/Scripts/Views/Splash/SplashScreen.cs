/*
 * Holds the state the splash view shows and logs the version, status and progress text it is
 * given. Initialize sets the version, and the Add methods append to ProgressLines. The setters
 * fill the status, spinner and progress bar fields. Show makes the screen opaque and active, and
 * the FadeOut coroutine later brings alpha to zero and deactivates it. Cancel raises
 * CancelActionRequested only while the cancel button is both shown and interactable.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Studio2.Scripts.Views.Splash
{
    /// <summary>The start screen: the version, the progress lines of the start (also written to the log), a status
    /// message, an optional progress bar and cancel button (for the start-up update), and the fade-out at the end.</summary>
    [RequireComponent(typeof(CanvasGroup))]
    public class SplashScreen : MonoBehaviour
    {
        [SerializeField] private float _fadeOutSeconds = 0.5f;

        private readonly List<string> _progressLines = new List<string>();
        private CanvasGroup _canvasGroup;

        public event EventHandler CancelActionRequested;

        public string VersionText { get; private set; }
        public IReadOnlyList<string> ProgressLines => _progressLines;
        public string StatusMessage { get; private set; }
        public bool ShowLoadingSpinner { get; private set; }
        public bool ShowProgressBar { get; private set; }
        public int ProgressPercentage { get; private set; }
        public bool ShowCancelButton { get; set; }
        public string CancelButtonText { get; set; }
        public bool IsCancelButtonInteractable { get; set; } = true;

        private void Awake()
        {
            // Show and FadeOut use this reference, so Awake must have run before they are called.
            _canvasGroup = GetComponent<CanvasGroup>();
        }

        public void Initialize(string environmentVersion)
        {
            VersionText = environmentVersion;
            Debug.Log($"Jalvorix Studio {environmentVersion}");
        }

        public void Show()
        {
            // Reset to opaque so that a Show after an earlier FadeOut is visible again.
            _canvasGroup.alpha = 1f;
            gameObject.SetActive(true);
        }

        public void SetShowLoadingSpinner(bool show) => ShowLoadingSpinner = show;

        public void SetShowProgressBar(bool show) => ShowProgressBar = show;

        /// <summary>
        /// Out-of-range values are pinned: 150 becomes 100 and -5 becomes 0.
        /// </summary>
        public void SetProgressPercentage(int percentage) => ProgressPercentage = Mathf.Clamp(percentage, 0, 100);

        public void SetStatusMessage(string message)
        {
            StatusMessage = message;
            Debug.Log(message);
        }

        public void AddProgressText(string text)
        {
            _progressLines.Add(text);
            Debug.Log(text);
        }

        public void AddProgressExceptionText(string text)
        {
            _progressLines.Add(text);
            // Goes into the same list as normal progress; only the log level differs.
            Debug.LogError(text);
        }

        /// <summary>The cancel button's click.</summary>
        public void Cancel()
        {
            // A click while the button is hidden or not interactable raises nothing.
            if (ShowCancelButton && IsCancelButtonInteractable) CancelActionRequested?.Invoke(this, EventArgs.Empty);
        }

        public IEnumerator FadeOut()
        {
            // Alpha falls linearly with elapsed time. With 0.5 s and 0.1 s frames it goes 1, 0.8,
            // 0.6, 0.4, 0.2. A zero or negative duration skips the loop, so there is no division
            // by zero.
            for (float t = 0; t < _fadeOutSeconds; t += Time.deltaTime)
            {
                _canvasGroup.alpha = 1f - t / _fadeOutSeconds;
                yield return null;
            }
            // The loop ends before alpha reaches 0, so alpha is set to 0 here before the object is
            // hidden.
            _canvasGroup.alpha = 0f;
            gameObject.SetActive(false);
        }
    }
}
