/*
 * Singleton that computes the global UI scale as max(1, screen height / referenceHeight) times the
 * user scale stored in player prefs, and publishes it through scaleFactor. Its onValueChanged
 * handler pushes each new value to every registered StudioCanvasScaler. Update polls the screen
 * height and fullscreen mode every frame and recomputes on change, and maximized-window mode
 * forces the resolution to the display size. Scaler registration is delegated to UICanvasRegister.
 */
using Jalvorix.Smartsuit.Studio;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Studio2.CustomInspector;
using Assets.Studio2.Scripts.Managers;
using Entities.Abstractions.Helper;
using Serilog;

namespace Studio.Scripts.Jalvorix.UI
{
    public class UIScaler : MonoBehaviour, IUIScaler
    {
        public EventVariable<float> scaleFactor = new EventVariable<float>();

        /// <summary>
        /// Reads through to the player-prefs setting on every access.
        /// </summary>
        public EventVariable<float> scaleFactor_user => StudioRuntimeUnity.playerPrefs.studioSettingsOptions.userScale;

        /// <summary>
        /// Editor-only slider; its value reaches the user scale only through ApplyUserScaleValue.
        /// </summary>
        [Range(0.5f, 2f)]
        public float editorUserScaleFactorValue = 1f;

        public float referenceHeight = 1080f;
        UICanvasRegister uICanvasRegister;

        private float screenHeight;

        private FullScreenMode mode;
        private bool hasInitialized;
        public static UIScaler instance;

        private Serilog.ILogger _logger;

        private void Awake()
        {

            _logger = Entities.Abstractions.Helper.Logger.GetLogger<UIScaler>().WithUnityContext(this);

            // Attached before the duplicate check; OnDestroy detaches the same pair.
            scaleFactor_user.onValueChanged += ScaleFactor_userOnonValueChanged;
            scaleFactor.onValueChanged += ScaleFactor_onValueChanged;

            if (FindObjectsOfType<UIScaler>().Length > 1)
            {
                Destroy(gameObject);
                return;
            }
            if (canvasesSortedEvent == null)
                canvasesSortedEvent = new UnityEvent();
            instance = this;
            uICanvasRegister = FindObjectOfType<UICanvasRegister>();
            screenHeight = Screen.height;
            mode = Screen.fullScreenMode;
            CheckForMaximizedFullscreen();
            // A zero height falls back to referenceHeight, which gives a ratio of 1.
            if (screenHeight < 1)
            {
                screenHeight = referenceHeight;
            }
            UpdateScaleFactorValue();
        }

        private void OnDestroy()
        {
            scaleFactor.onValueChanged -= ScaleFactor_onValueChanged;
            scaleFactor_user.onValueChanged -= ScaleFactor_userOnonValueChanged;
        }

        private void Update()
        {
            if (mode != Screen.fullScreenMode)
            {
                mode = Screen.fullScreenMode;
                CheckForMaximizedFullscreen();
            }

            // Compared as whole pixels because screenHeight is stored as a float.
            if ((int)screenHeight != Screen.height)
            {
                _logger.Verbose("Changed resolution to: {Width}:{Height} and Fullscreen:{Mode}", Screen.width,Screen.height,Screen.fullScreenMode);
                screenHeight = Screen.height;
                if (screenHeight < 1)
                {
                    screenHeight = referenceHeight;
                }
                UpdateScaleFactorValue();
            }
        }

        private void CheckForMaximizedFullscreen()
        {
            if(mode == FullScreenMode.MaximizedWindow)
            {
                // Sizes the window to the display it is on.
                Screen.SetResolution(Screen.mainWindowDisplayInfo.width, Screen.mainWindowDisplayInfo.height, mode);
                _logger.Verbose("Manually changed fullscreen Resolution");
            }
        }

        private void ScaleFactor_userOnonValueChanged(object sender, float e)
        {
            UpdateScaleFactorValue();
        }

        private void UpdateScaleFactorValue()
        {
            // For example, 2160 / 1080 gives a ratio of 2, so a user scale of 1.25 yields 2.5. A
            // 720-pixel screen gives max(1, 0.67) = 1, so the scale never drops below the user
            // value.
            var ratio = Mathf.Max(1f, screenHeight / referenceHeight);
            scaleFactor.Value = ratio * scaleFactor_user.Value;
            // This direct push runs only once, the first time a value is computed while at least
            // one scaler is registered. Until then, each later call tries again.
            if (!hasInitialized && uICanvasRegister.canvasScalers.Count > 0)
            {
                ApplyScaleToAll(scaleFactor.Value);
                hasInitialized = true;
            }
        }

        [Studio2.CustomInspector.Button]
        public void ApplyUserScaleValue()
        {
            // Goes through the user-scale EventVariable, whose onValueChanged subscription in
            // Awake recomputes scaleFactor.
            scaleFactor_user.Value = editorUserScaleFactorValue;
        }

        private void ApplyScaleToAll(float newValue)
        {
            foreach (var studioScaler in uICanvasRegister.canvasScalers)
            {
                studioScaler.ApplyScale(newValue);
            }
        }

        private void ScaleFactor_onValueChanged(object sender, float e)
        {
            ApplyScaleToAll(e);
        }


        /// <summary>
        /// Only registers the scaler; it gets a scale on the next scaleFactor change or on the
        /// one-time initial push.
        /// </summary>
        public void AddCanvasScaler(StudioCanvasScaler cs)
        {
            uICanvasRegister.AddCanvasScaler(cs);
        }

        public void RemoveCanvasScaler(StudioCanvasScaler cs)
        {
            uICanvasRegister.RemoveCanvasScaler(cs);
        }

        public float GetScaleFactor()
        {
            return scaleFactor.Value;
        }

        public UnityEvent canvasesSortedEvent;
    }
}
