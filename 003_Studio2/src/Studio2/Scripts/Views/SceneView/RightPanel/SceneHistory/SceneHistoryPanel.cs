/*
 * Backs the scene history panel. It mirrors the loaded scene's command list into a local
 * LinkedEventList that the history instancer renders, and exposes undo and redo for that scene.
 * Each scene load unhooks the previous scene's handlers and clears its list before linking the new
 * one, so rows from two scenes never mix. Added, removed and updated commands all raise a change
 * so that CanUndo and CanRedo bindings refresh.
 */
using System;
using Entities.Abstractions.Generics;
using Studio2.Scripts.Models;
using StudioRuntimes;
using UnityEngine;

namespace Assets.Studio2.Scripts.Views.SceneView.RightPanel.SceneHistory
{
    public class SceneHistoryPanel : SerializedPropertyBase
    {
        [SerializeField] private SceneHistoryInstancer _sceneHistoryInstancer;

        /// <summary>
        /// The same list object is given to the instancer once in Awake. Only its link to a scene's
        /// commands changes.
        /// </summary>
        private readonly LinkedEventList<StudioSceneCommand> _sceneCommands = new LinkedEventList<StudioSceneCommand>();
        private          IStudioScene _activeScene;
        
        /// <summary>
        /// Both are false while no scene is loaded.
        /// </summary>
        public bool CanUndo => _activeScene?.CanUndo ?? false;
        public bool CanRedo => _activeScene?.CanRedo ?? false;

        protected override void Awake()
        {
            base.Awake();

            _sceneHistoryInstancer.SetDataSource(_sceneCommands);

            ScenePresenter.instance.onSceneLoaded += ScenePresenter_onSceneLoaded;
        }

        private void OnDestroy()
        {
            if(_activeScene != null)
            {
                _activeScene.onSceneCommandUpdated -= _activeScene_onSceneCommandUpdated;

                _sceneCommands.onItemAdded -= _sceneCommands_onItemAdded;
                _sceneCommands.onItemRemoved -= _sceneCommands_onItemRemoved;

                // Detaches the list from the scene's commands and empties it before the reference
                // is dropped.
                _sceneCommands.UnLinkAndClear();
                _activeScene = null;
            }

            _sceneHistoryInstancer.Dispose(false);
            
            ScenePresenter.instance.onSceneLoaded -= ScenePresenter_onSceneLoaded;
        }

        private void ScenePresenter_onSceneLoaded(object sender, IStudioScene scene)
        {
            // The old scene's handlers and link are removed before the reference is replaced, so
            // later events from that scene do not reach this panel.
            if(_activeScene != null)
            {
                _activeScene.onSceneCommandUpdated -= _activeScene_onSceneCommandUpdated;

                _sceneCommands.onItemAdded -= _sceneCommands_onItemAdded;
                _sceneCommands.onItemRemoved -= _sceneCommands_onItemRemoved;

                _sceneCommands.UnLinkAndClear();
            }

            // The scene may be null. In that case the list stays empty and CanUndo and CanRedo
            // read false.
            _activeScene = scene;
            
            if(_activeScene != null)
            {
                _sceneCommands.LinkTo(_activeScene.SceneCommands);

                _sceneCommands.onItemAdded += _sceneCommands_onItemAdded;
                _sceneCommands.onItemRemoved += _sceneCommands_onItemRemoved;

                _activeScene.onSceneCommandUpdated += _activeScene_onSceneCommandUpdated;
            }

            RaiseOnValueChanged();
        }

        private void _activeScene_onSceneCommandUpdated(object sender, StudioSceneCommand command)
        {
            // A command changing in place is neither an add nor a remove on the list, so the rows
            // are refreshed here to update the latest-action mark and colours.
            _sceneHistoryInstancer.RefreshAllEntries();
            RaiseOnValueChanged();
        }

        private void _sceneCommands_onItemRemoved(object sender, StudioSceneCommand e)
        {
            RaiseOnValueChanged();
        }

        private void _sceneCommands_onItemAdded(object sender, StudioSceneCommand e)
        {
            RaiseOnValueChanged();
        }

        public void UndoLatest()
        {
            if(_activeScene == null)
            {
                // Throws when no scene is loaded, so callers depend on a scene being present
                // (CanUndo or CanRedo being true).
                throw new NullReferenceException(nameof(_activeScene));
            }
            _activeScene.Undo();
        }

        public void RedoLatest()
        {
            if(_activeScene == null)
            {
                throw new NullReferenceException(nameof(_activeScene));
            }
            _activeScene.Redo();
        }
    }
}
