/*
 * Fills the right details panel with one entry per entity component and keeps those entries in
 * step with the loaded scene. It remembers which component types are expanded, starting with
 * TransformComponent, so that state carries over when entries are rebuilt. Load and unload events
 * from the injected scene manager set or clear the active scene. Remote changes of the Edit or
 * Component kind refresh every entry on the main thread.
 */
using System;
using System.Collections.Generic;
using Entities.Components;
using Entities.Connection;
using EntityTypes;
using Studio2.Scripts.DependencyInjection;
using StudioRuntimes.Managers;
using UnityEngine;

namespace Studio2.Scripts.DetailsView.UI
{
    using Studio2.Scripts.Models;
    using StudioRuntimes;

    public class SceneRightDetailsPanelManager : EntryGenericInstancer<DetailsEntityComponentViewEntry>
    {
        /// <summary>
        /// Filled through the injection attribute. Awake subscribes to it straight away, so it must
        /// already be set by then.
        /// </summary>
        [StudioInject(StudioInjectionKey.IStudioSceneManager)]
        private readonly ISceneManager _sceneManager;

        /// <summary>
        /// Keyed by runtime type, so expanding one component expands every later entry of the same
        /// type, for example every TransformComponent.
        /// </summary>
        private readonly HashSet<Type> _componentsExpandedHash = new();
        private IStudioScene _activeScene;

        protected override void Awake()
        {
            base.Awake();

            _componentsExpandedHash.Add(typeof(TransformComponent));
            _sceneManager.onSceneLoaded += SceneManager_onSceneLoaded;
            _sceneManager.onSceneUnloaded += SceneManager_onSceneUnloaded;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            _sceneManager.onSceneLoaded -= SceneManager_onSceneLoaded;
            _sceneManager.onSceneUnloaded -= SceneManager_onSceneUnloaded;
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
            }

            _activeScene = null;
        }

        private void CurrentScene_OnRemoteChangesApplied(object sender, SerializedPropertyChange e)
        {
            // Entries are Unity objects, so the refresh is posted to the main thread instead of
            // running where the event was raised.
            AsyncThread.RunOnMainThread(() =>
            {
                var propertyChange = e.GetChangeType();

                // Take changes are not handled here; TakeDetailsPanel listens for those.
                if (propertyChange == PropertyChangeObjectType.Edit || propertyChange == PropertyChangeObjectType.Component)
                {
                    // We use the entry run updates on itself and children.
                    foreach (var entityComponentViewEntry in entries)
                    {
                        entityComponentViewEntry.UpdateValues(e.path);
                    }
                }
            });
        }

        protected override void OnEntryToBeCreated(DetailsEntityComponentViewEntry entry)
        {
            base.OnEntryToBeCreated(entry);
            entry.onComponentSelected += Entry_onComponentSelected;
            entry.UpdateActiveScene(_activeScene);
            // A new entry opens or stays closed according to the state remembered for its
            // component type.
            entry.ToggleExpand(_componentsExpandedHash.Contains(entry.value.GetType()));
        }

        protected override void OnEntryToBeDestroyed(DetailsEntityComponentViewEntry entry)
        {
            // The entry is detached from the scene before the base class destroys it.
            entry.UpdateActiveScene(null);
            base.OnEntryToBeDestroyed(entry);
            entry.onComponentSelected -= Entry_onComponentSelected;
        }

        private void Entry_onComponentSelected(object sender, EntityComponent e)
        {
            DetailsEntityComponentViewEntry componentViewEntry = sender as DetailsEntityComponentViewEntry;
            // Copies the entry's current IsExpanded into the set by adding or removing its
            // component type.
            if (componentViewEntry.IsExpanded)
            {
                if (_componentsExpandedHash.Contains(componentViewEntry.value.GetType()) == false)
                {
                    _componentsExpandedHash.Add(componentViewEntry.value.GetType());
                }
            }
            else
            {
                if (_componentsExpandedHash.Contains(componentViewEntry.value.GetType()))
                {
                    _componentsExpandedHash.Remove(componentViewEntry.value.GetType());
                }
            }
        }
    }
}
