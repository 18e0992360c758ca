/*
 * Lets the user switch the scene camera to one of seven fixed views, by clicking or by keyboard
 * shortcut. Shortcuts are registered only while a scene is loaded: each scene load subscribes one
 * shortcut per entry in the name map, and each unload releases them all through the stored tokens.
 * The panel keeps no selection of its own. The Is…Selected properties read the shared UI config
 * value, and a change to that value raises the panel's change event so listeners re-read them.
 * SetCameraView only forwards a request, records it for tracking and closes the panel.
 */
using System.Collections.Generic;
using Jalvorix.Smartsuit.Studio;
using Studio2.Scripts.DependencyInjection;
using Studio2.Scripts.Managers;
using Studio2.Scripts.Managers.ShortcutsManager;
using Studio2.Scripts.Managers.ShortcutsManager.DataStructures;
using Studio2.Scripts.Models.DataClasses;
using StudioRuntimes;
using StudioRuntimes.Managers;

namespace Assets.Studio2.Scripts.Views.SceneView.UI.StandardCameraViews
{
    public class CameraViewsFloatingPanel : PopupFloatingPanelSerializedProperty
    {
        public override FloatingPanelIdentity Identity { get; } = FloatingPanelIdentity.CAMERA_VIEWS_PANEL;
        
        [StudioInject(StudioInjectionKey.IStudioSceneManager)]
        private readonly ISceneManager _sceneManager;
        
        [StudioInject(StudioInjectionKey.IMixPanelTrackingManager)]
        private readonly IStudioMixPanelTrackingManager _mixPanelTrackingManager;
        
        /// <summary>
        /// Maps each view to the shortcut name used both to subscribe on scene load and to look up
        /// display text; a view absent from this map gets no shortcut and makes
        /// GetCameraViewShortcutText throw KeyNotFoundException.
        /// </summary>
        private readonly Dictionary<FixedCameraViews, string> _cameraViewsShortcutNames = new()
        {
            { FixedCameraViews.Top, "camera-view-top" },
            { FixedCameraViews.Front, "camera-view-front" },
            { FixedCameraViews.Back, "camera-view-back" },
            { FixedCameraViews.Left, "camera-view-left" },
            { FixedCameraViews.Right, "camera-view-right" },
            { FixedCameraViews.Bottom, "camera-view-bottom" },
            { FixedCameraViews.Perspective, "camera-view-perspective" },
        };

        private ShortcutsManager _shortcutsManager => StudioRuntimeUnity.shortcutsManager;
        
        /// <summary>
        /// Holds the tokens for the current scene's subscriptions so they can all be released in
        /// one call on unload.
        /// </summary>
        private readonly List<ShortcutSubscriptionToken> _shortcutsSubscriptionTokens = new List<ShortcutSubscriptionToken>();

        /// <summary>
        /// Read from the shared config on every access, so the selection always mirrors the config
        /// rather than the last click on this panel.
        /// </summary>
        private FixedCameraViews _selectedCameraView => (FixedCameraViews) StudioUIManager.config.FixedCameraView;
        
        protected override void Awake()
        {
            base.Awake();
            // These three subscriptions pair with the removals in OnDestroy; without those
            // removals, the scene manager and config would keep calling handlers on a destroyed
            // panel.
            _sceneManager.onSceneLoaded += SceneManager_onSceneLoaded;
            _sceneManager.onSceneUnloaded += SceneManager_onSceneUnloaded;
            StudioUIManager.config.FixedCameraView.onValueChanged += FixedCameraView_onValueChanged;
        }
        
        protected override void OnDestroy()
        {
            base.OnDestroy();
            _sceneManager.onSceneLoaded -= SceneManager_onSceneLoaded;
            _sceneManager.onSceneUnloaded -= SceneManager_onSceneUnloaded;
            StudioUIManager.config.FixedCameraView.onValueChanged -= FixedCameraView_onValueChanged;
        }

        #region UI UPDATE REACTION METHODS

        private void SceneManager_onSceneLoaded(object sender, IStudioScene e)
        {
            foreach (var entry in _cameraViewsShortcutNames)
            {
                // Each foreach iteration has its own entry variable, so every lambda captures its
                // own view, and pressing the Front shortcut calls
                // SetCameraView(FixedCameraViews.Front).
                _shortcutsSubscriptionTokens.Add(_shortcutsManager.SubscribeToKeyboardShortcut(entry.Value, () =>
                {
                    SetCameraView(entry.Key);
                }));
            }
        }

        private void SceneManager_onSceneUnloaded(object sender, string e)
        {
            // Releases every token collected on load, and clears the list so the next unload does
            // not release them a second time.
            _shortcutsManager.UnsubscribeFrom(_shortcutsSubscriptionTokens);
            _shortcutsSubscriptionTokens.Clear();
        }

        private void FixedCameraView_onValueChanged(object sender, FixedCameraViews e)
        {
            // Raised for any config change, including one made outside this panel, so the
            // selection highlights stay in step with the config.
            RaiseOnValueChanged();
        }

        #endregion
        
        #region CAMERA VIEW SELECTORS

        public bool IsTopCameraViewSelected => _selectedCameraView == FixedCameraViews.Top;

        public bool IsFrontCameraViewSelected => _selectedCameraView == FixedCameraViews.Front;

        public bool IsBackCameraViewSelected => _selectedCameraView == FixedCameraViews.Back;

        public bool IsLeftCameraViewSelected => _selectedCameraView == FixedCameraViews.Left;

        public bool IsRightCameraViewSelected => _selectedCameraView == FixedCameraViews.Right;

        public bool IsBottomCameraViewSelected => _selectedCameraView == FixedCameraViews.Bottom;

        public bool IsPerspectiveCameraViewSelected => _selectedCameraView == FixedCameraViews.Perspective;

        #endregion
        
        #region SHORTCUTS

        public string TopCameraViewShortcutText => GetCameraViewShortcutText(FixedCameraViews.Top);

        public string FrontCameraViewShortcutText => GetCameraViewShortcutText(FixedCameraViews.Front);

        public string BackCameraViewShortcutText => GetCameraViewShortcutText(FixedCameraViews.Back);

        public string LeftCameraViewShortcutText => GetCameraViewShortcutText(FixedCameraViews.Left);

        public string RightCameraViewShortcutText => GetCameraViewShortcutText(FixedCameraViews.Right);

        public string BottomCameraViewShortcutText => GetCameraViewShortcutText(FixedCameraViews.Bottom);

        public string PerspectiveCameraViewShortcutText => GetCameraViewShortcutText(FixedCameraViews.Perspective);

        #endregion
        
        public void SetCameraView(FixedCameraViews cameraView)
        {
            // When the context manager reports the action blocked for this flag combination,
            // nothing is requested, tracked or closed, and the panel stays open.
            if(StudioUIManager.uiContextManager.BlockActionInStates(false, true, false, false))
                return;
            
            // The view is only requested here; the selection properties change once the config's
            // FixedCameraView value raises onValueChanged.
            StudioUIManager.FireOnFixedCameraViewRequested(cameraView);
            // The enum name is tracked, so choosing Perspective sends "Perspective".
            _mixPanelTrackingManager.TrackCameraStateChange(cameraView.ToString());
            CloseFloatingPanel();
        }

        public string GetCameraViewShortcutText(FixedCameraViews cameraView)
        {
            // Converts the view to its shortcut name and asks the manager for display text; for
            // example, Back looks up "camera-view-back".
            return StudioRuntimeUnity.shortcutsManager.GetShortcutNiceString(_cameraViewsShortcutNames[cameraView]);
        }
    }
}
