/*
 * Backs the centre panel's bindings by listening to config, UI-context, player-pref,
 * scene-presenter and scene-manager events. Most handlers only call RaiseOnValueChanged so that
 * bound properties are read again. A scene load stores the scene, hooks its world's active-clip
 * events, registers the undo, redo and presentation-mode shortcuts, and starts receiving
 * post-process request messages. A scene unload reverses each of these steps. Apart from
 * IsRecording and the full-post-process flag, the properties are computed from shared state on
 * every read.
 */
using System.Collections.Generic;
using Studio2.Scripts.Views.Messages;
using Assets.Studio2.Scripts.Views.SceneView;
using Entities.Abstractions.Helper;
using Entities.Animation.ClipPlayer;
using Entities.Animator;
using Entities.Persistence.IWorld;
using EntityMathematics;
using Serilog;
using Studio2.Scripts.DependencyInjection;
using Studio2.Scripts.Managers;
using Studio2.Scripts.Managers.ShortcutsManager.DataStructures;
using Studio2.Scripts.UI.MessageBox;
using Studio2.Scripts.Utilities;
using TMPro;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using static Entities.Animation.AnimationClip;
using static Studio2.Scripts.Managers.Messenger;
using static StudioRuntimeUnity;

namespace Assets.Studio2.Scripts.Views.CenterPanelView
{
    public class CenterPanel : SerializedPropertyBase
    {
        [SerializeField]
        private LocomotionPostProcessProgressIndicator locomotionPostProcessProgressIndicator;

        /// <summary>
        /// Set on scene load and reset to null on unload. Undo, Redo and GetActiveClipName all use
        /// null-conditional access, so they work while no scene is loaded.
        /// </summary>
        private StudioRuntimes.IStudioScene _activeScene;

        /// <summary>
        /// Filled on each scene load and handed back to shortcutsManager in one call on unload. It
        /// is then cleared so the next load starts with an empty list.
        /// </summary>
        private readonly List<ShortcutSubscriptionToken> _shortcutsSubscriptionTokens = new List<ShortcutSubscriptionToken>();

        [StudioInject(StudioInjectionKey.IStudioSceneManager)]
        private readonly StudioRuntimes.Managers.ISceneManager _sceneManager;

        [StudioInject(StudioInjectionKey.WorldAnimatorController)]
        private readonly EventVariable<WorldAnimatorController> _worldAnimationControllerEventVariable;

        /// <summary>
        /// Set from each PostProcessRequestMessage and cleared when the world clears its active
        /// clip or the scene unloads. It only shows through DisplayFullPostProcess, which also
        /// requires clip isolation mode.
        /// </summary>
        private bool _shouldDisplayFullPostProcessButton;

        /// <summary>
        /// The subscriptions made here are not tied to a scene and are removed one for one in
        /// OnDestroy. Scene-bound subscriptions are made in SceneManager_onSceneLoaded instead.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();

            StudioUIManager.config.ClipLocomotionFilter.onValueChanged += ClipLocomotionFilter_onValueChanged;
            StudioUIManager.uiContextManager.isInPresentationMode.onValueChanged += IsInPresentationMode_onValueChanged;
            StudioUIManager.uiContextManager.IsRecording.onValueChanged += IsRecording_onValueChanged;

            playerPrefs.isFootLockGizmosShown.onValueChanged += IsFootLockGizmosShown_onValueChanged;

            ScenePresenter.instance.onActiveClipChanged += ScenePresenter_onActiveClipChanged;

            _sceneManager.onSceneLoaded += SceneManager_onSceneLoaded;
            _sceneManager.onSceneUnloaded += SceneManager_onSceneUnloaded;

        }

        private void OnDestroy()
        {
            StudioUIManager.config.ClipLocomotionFilter.onValueChanged -= ClipLocomotionFilter_onValueChanged;
            StudioUIManager.uiContextManager.isInPresentationMode.onValueChanged -= IsInPresentationMode_onValueChanged;
            StudioUIManager.uiContextManager.IsRecording.onValueChanged -= IsRecording_onValueChanged;

            playerPrefs.isFootLockGizmosShown.onValueChanged -= IsFootLockGizmosShown_onValueChanged;

            ScenePresenter.instance.onActiveClipChanged -= ScenePresenter_onActiveClipChanged;

            _sceneManager.onSceneLoaded -= SceneManager_onSceneLoaded;
            _sceneManager.onSceneUnloaded -= SceneManager_onSceneUnloaded;
        }

        private void OnPostProcessRequestMessage(PostProcessRequestMessage message)
        {
            // The flag is the inverse of the request, so a request with IsFull false turns the
            // full post-process button on and a request with IsFull true hides it.
            _shouldDisplayFullPostProcessButton = !message.IsFull;
            RaiseOnValueChanged();
        }

        private void SceneManager_onSceneLoaded(object sender, StudioRuntimes.IStudioScene studioScene)
        {
            _activeScene = studioScene;
            // These handlers are attached to this scene's world. The unload handler must detach
            // them while _activeScene still refers to the same world.
            _activeScene.world.onSetActiveClip += World_onSetActiveClip;
            _activeScene.world.onClearActiveClip += World_onClearActiveClip;

            if (locomotionPostProcessProgressIndicator != null)
            {
                locomotionPostProcessProgressIndicator.SetOnSceneLoaded(studioScene);
            }

            // Shortcut subscriptions are registered on each load and their tokens kept, so the
            // unload handler can release exactly these.
            _shortcutsSubscriptionTokens.Add(shortcutsManager.SubscribeToKeyboardShortcut("undo", Undo));
            _shortcutsSubscriptionTokens.Add(shortcutsManager.SubscribeToKeyboardShortcut("redo", Redo));
            _shortcutsSubscriptionTokens.Add(shortcutsManager.SubscribeToKeyboardShortcut("presentation-mode", StudioUIManager.uiContextManager.TogglePresentationMode));

            // Registered here and unregistered on unload, so post-process requests reach this
            // panel only while a scene is loaded.
            Messenger.Register<PostProcessRequestMessage>(this, OnPostProcessRequestMessage);
            IsRecording = false;
        }

        private void SceneManager_onSceneUnloaded(object sender, string e)
        {
            // Unload can run without a stored scene. In that case the world and shortcut cleanup
            // is skipped, but the flag, message and recording resets below still run.
            if (_activeScene is not null)
            {
                // The world's active clip is removed before its handlers are detached.
                _activeScene.world.RemoveActiveClip();

                _activeScene.world.onSetActiveClip -= World_onSetActiveClip;
                _activeScene.world.onClearActiveClip -= World_onClearActiveClip;

                if (locomotionPostProcessProgressIndicator != null)
                {
                    locomotionPostProcessProgressIndicator.SetOnSceneUnloaded();
                }
                shortcutsManager.UnsubscribeFrom(_shortcutsSubscriptionTokens);
                _shortcutsSubscriptionTokens.Clear();
                _activeScene = null;
            }

            _shouldDisplayFullPostProcessButton = false;

            Messenger.Unregister<PostProcessRequestMessage>(this);
            IsRecording = false;
        }

        private void World_onClearActiveClip(object sender, ActiveClipEventArgs e)
        {
            _shouldDisplayFullPostProcessButton = false;
            RaiseOnValueChanged();
        }


        private void World_onSetActiveClip(object sender, ActiveClipEventArgs e)
        {
            RaiseOnValueChanged();
        }

        private void IsRecording_onValueChanged(object sender, bool isRecording)
        {
            IsRecording = isRecording;
            RaiseOnValueChanged();
        }

        private void IsFootLockGizmosShown_onValueChanged(object sender, bool e)
        {
            RaiseOnValueChanged();
        }

        private void ClipLocomotionFilter_onValueChanged(object sender, LocomotionFilterArgs e)
        {
            RaiseOnValueChanged();
        }

        private void ScenePresenter_onActiveClipChanged(object sender, ActiveClipChangedEventArgs args)
        {
            RaiseOnValueChanged();
        }

        private void IsInPresentationMode_onValueChanged(object sender, bool e)
        {
            RaiseOnValueChanged();
        }

        private void Undo()
        {
            // Returns early when the UI context reports the action as blocked. Otherwise the call
            // goes to the scene's command stack, and the null-conditional call skips it when no
            // scene is loaded. The cast requires the scene object to implement
            // IStudioCommandStack.
            if (StudioUIManager.uiContextManager.BlockActionInStates(false, false, false, false)) return;
            ((StudioRuntimes.IStudioCommandStack)_activeScene)?.Undo();
        }

        private void Redo()
        {
            if (StudioUIManager.uiContextManager.BlockActionInStates(false, false, false, false)) return;
            ((StudioRuntimes.IStudioCommandStack)_activeScene)?.Redo();
        }

        #region Properties and Bindings

        /// <summary>
        /// True only when clip isolation mode is on and a request message asked for the full
        /// post-process button.
        /// </summary>
        public bool DisplayFullPostProcess => IsInClipIsolationMode && _shouldDisplayFullPostProcessButton;

        /// <summary>
        /// The negation of presentation mode, so it reads true whenever the panel is shown
        /// normally.
        /// </summary>
        public bool HideInPresentationMode => !StudioUIManager.uiContextManager.isInPresentationMode.Value;

        public bool IsRecording { get; private set; }

        public bool IsInClipIsolationMode => StudioUIManager.uiContextManager.IsInClipIsolationMode.Value;

        public bool IsLocomotionFilterEnabled => StudioUIManager.config.ClipLocomotionFilter.Value.State;

        /// <summary>
        /// Null when no controller is set. Otherwise the current time in seconds is formatted with
        /// two decimals, for example 3.14159 becomes "3.14".
        /// </summary>
        public string RecordingTime => _worldAnimationControllerEventVariable.Value?.currentTime.GetSeconds().ToString("0.00");

        /// <summary>
        /// The foot-lock gizmo control is visible only in clip isolation with the locomotion filter
        /// on. Whether the gizmos are shown comes separately from player prefs.
        /// </summary>
        public bool LocomotionFootlockGizmoVisible => IsInClipIsolationMode && IsLocomotionFilterEnabled;

        public bool LocomotionFootlockGizmoEnabled => playerPrefs.isFootLockGizmosShown.Value;

        public string ActiveClipName => GetActiveClipName();

        /// <summary>
        /// Falls back to "No Active clip" when there is no scene, no world or no active clip.
        /// </summary>
        private string GetActiveClipName()
        {
            var activeClip = _activeScene?.world?.activeClip;
            if (activeClip is null)
            {
                return "No Active clip";
            }

            return activeClip.name;
        }

        /// <summary>
        /// Raises the change right after toggling, so bindings refresh without waiting for another
        /// event.
        /// </summary>
        public void ToggleLocomotionGizmos()
        {
            StudioUIManager.ToggleLocomotionGizmosState();
            RaiseOnValueChanged();
        }

        /// <summary>
        /// Only sends the command. The panel's flag stays set until a message, clip clear or unload
        /// changes it.
        /// </summary>
        public void DoFullPostProcess()
        {
            Messenger.Send(new FinalizePostProcessCommand());
        }

        #endregion Properties and Bindings
    }
}
