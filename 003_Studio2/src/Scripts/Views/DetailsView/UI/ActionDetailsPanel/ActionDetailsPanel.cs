/*
 * Shows the exposed properties of the live action selected in the scene and keeps them current.
 * Awake binds the component manager to a linked list, then listens for scene load and unload and
 * for selection changes. Selecting an action resolves its live object, asks the property factory
 * for its exposed details against the loaded scene's world, and links the list to them. While a
 * scene is loaded, remote changes to action instances refresh the entries by path on the main
 * thread. Each state change ends with RaiseOnValueChanged so bound UI redraws.
 */
using System;
using Assets.Studio2.Scripts.Views.SceneView;
using Entities.Abstractions.Generics;
using Entities.Animation.Actions.LiveActions;
using Entities.Connection;
using Entities.ExposedDetails;
using Entities.ExposedDetails.DetailContainers;
using Studio2.Scripts.DependencyInjection;
using Studio2.Scripts.Models;
using Studio2.Scripts.Views.DetailsView.UI.StudioComponentPropertyEntry;
using StudioRuntimes;
using StudioRuntimes.Managers;
using StudioRuntimes.Utilities;
using UnityEngine;

namespace Studio2.Scripts.Views.DetailsView.UI.ActionDetailsPanel
{
    public class ActionDetailsPanel : SerializedPropertyBase
    {
        /// <summary>
        /// Data source of the component manager; it is relinked to a fresh list on each selection
        /// instead of being replaced, so the manager's binding from Awake stays valid.
        /// </summary>
        private readonly LinkedEventList<BaseExposedDetail> _actionProperties = new LinkedEventList<BaseExposedDetail>();

        private IStudioScene _activeScene;
        private BaseLiveAction _selectedLiveAction;
        public string ActionName => _selectedLiveAction?.name;
        
        [SerializeField]
        private StudioComponentManager studioComponentManager;
        public bool IsExpanded { get; private set; } = true;

        [StudioInject(StudioInjectionKey.IStudioSceneManager)] private readonly ISceneManager _sceneManager;
        protected override void Awake()
        {
            base.Awake();
            
            
            studioComponentManager.SetDataSource(_actionProperties);
            
            // _sceneManager and ScenePresenter.instance are dereferenced here, so both must exist
            // before this Awake runs.
            _sceneManager.onSceneLoaded += SceneManager_onSceneLoaded;
            _sceneManager.onSceneUnloaded += SceneManager_onSceneUnloaded;
            
            ScenePresenter.instance.onSelectedSceneItemChanged += ScenePresenter_onSelectedSceneItemChanged;
            
        }



        private void OnDestroy()
        {
            _sceneManager.onSceneLoaded -= SceneManager_onSceneLoaded;
            _sceneManager.onSceneUnloaded -= SceneManager_onSceneUnloaded;
            
            ScenePresenter.instance.onSelectedSceneItemChanged -= ScenePresenter_onSelectedSceneItemChanged;
        }
        
        private void SceneManager_onSceneLoaded(object sender, IStudioScene studioScene)
        {
            _activeScene = studioScene;

            studioScene.onRemoteChangesApplied += CurrentScene_OnRemoteChangesApplied;
        }
        
        private void SceneManager_onSceneUnloaded(object sender, string e)
        {
            if (_activeScene != null)
            {
                _activeScene.onRemoteChangesApplied -= CurrentScene_OnRemoteChangesApplied;
                _activeScene = null;
            }
        }
        
        private void CurrentScene_OnRemoteChangesApplied(object sender, SerializedPropertyChange e)
        {
            // The UI update is posted with RunOnMainThread; only ActionInstance changes refresh
            // entries, matched by the change's path, and all other change types are ignored.
            AsyncThread.RunOnMainThread(()=>
            {
                if (e.GetChangeType() == PropertyChangeObjectType.ActionInstance)
                {
                    studioComponentManager.UpdateChildrenValues(e.path);
                    RaiseOnValueChanged();
                }
            });
        }

        
        private void ScenePresenter_onSelectedSceneItemChanged(object sender, SelectedSceneItemChangedEventArgs e)
        {
            // The old details are unlinked and the selection dropped before the scene check, so
            // even when the throw below fires the panel is already empty.
            _actionProperties.UnLinkAndClear();
            _selectedLiveAction = null;
            if (_activeScene == null)
            {
                throw new NullReferenceException(nameof(_activeScene));
            }

            // Any other item type, or no selection, leaves the list empty and the panel showing
            // nothing.
            if (e.NewSelectedItem?.ItemType == SceneElementType.Action)
            {
                _selectedLiveAction = ScenePresenter.instance.LiveInputHandler.GetSceneElement(e.NewSelectedItem);
                var properties = ExposedPropertyFactory.GetProperties(
                    _selectedLiveAction,
                    _activeScene.world);
                // The factory's details are copied into a new EventList that the linked list then
                // follows.
                var exposedDetails = new EventList<BaseExposedDetail>();
                exposedDetails.AddRange(properties.exposedDetails);
                _actionProperties.LinkTo(exposedDetails);
            }

            RaiseOnValueChanged();
        }

        public void ToggleExpanded()
        {
            IsExpanded = !IsExpanded;
            RaiseOnValueChanged();
        }
    }
}
