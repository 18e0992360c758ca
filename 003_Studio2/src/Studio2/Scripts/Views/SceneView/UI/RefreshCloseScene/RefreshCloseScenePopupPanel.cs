/*
 * Hands the scene set by SetActiveScene to one of two requests, then closes itself. A click on the
 * refresh button goes to OnRefreshClicked and a click on the close button goes to
 * OnCloseSceneClicked. Each raises its event with that scene before CloseFloatingPanel runs.
 */
using System;
using Jalvorix.Smartsuit.Studio;
using StudioRuntimes;
using UnityEngine;
using UnityEngine.UI;

namespace Studio2.Scripts.Views.SceneView.UI
{
    /// <summary>The popup shown when someone else changed the open scene: the user refreshes the scene to take the
    /// changes or closes it.</summary>
    public class RefreshCloseScenePopupPanel : FloatingPanel
    {
        public override FloatingPanelIdentity Identity => FloatingPanelIdentity.REFRESH_CLOSE_SCENE_PANEL;

        [SerializeField] private Button _refreshButton;
        [SerializeField] private Button _closeSceneButton;

        private IStudioScene _activeScene;

        public event EventHandler<IStudioScene> onRefreshSceneRequest;
        public event EventHandler<IStudioScene> onCloseSceneRequest;

        protected override void Awake()
        {
            base.Awake();
            // The ?. skips a button left unassigned in the inspector; its handler method can still
            // be called directly.
            _refreshButton?.onClick.AddListener(OnRefreshClicked);
            _closeSceneButton?.onClick.AddListener(OnCloseSceneClicked);
        }

        /// <summary>
        /// Until this is called, both events carry null.
        /// </summary>
        public void SetActiveScene(IStudioScene scene) => _activeScene = scene;

        public void OnRefreshClicked()
        {
            onRefreshSceneRequest?.Invoke(this, _activeScene);
            CloseFloatingPanel();
        }

        public void OnCloseSceneClicked()
        {
            onCloseSceneRequest?.Invoke(this, _activeScene);
            CloseFloatingPanel();
        }
    }
}
