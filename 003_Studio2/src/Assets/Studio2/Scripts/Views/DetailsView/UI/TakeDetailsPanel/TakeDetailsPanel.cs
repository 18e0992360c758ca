/*
 * Shows the exposed properties of the active take, an animation clip. When the ScenePresenter
 * reports a new active clip or motion, properties are built for that clip and linked into
 * _takeProperties. _takeProperties is the data source that studioComponentManager receives in
 * Awake; a null clip clears it. The active scene comes from the injected scene manager and is
 * passed to the manager. Remote Take changes refresh values on the main thread.
 */
using System.Collections.Generic;
using Assets.Studio2.Scripts.Views.SceneView;
using Entities.Animation;
using Entities.Connection;
using Entities.ExposedDetails;
using Entities.ExposedDetails.RootContainers;
using Studio2.Scripts.Managers;
using Studio2.Scripts.Models;
using StudioRuntimes;
using StudioRuntimes.Managers;
using UnityEngine;
using AnimationClip = Entities.Animation.AnimationClip;

namespace Studio2.Scripts.Views.DetailsView.UI.TakeDetailsPanel
{
    using Entities.Abstractions.Generics;
    using Views.DetailsView.UI.StudioComponentPropertyEntry;
    using Studio2.Scripts.DependencyInjection;

    public class TakeDetailsPanel : SerializedPropertyBase
    {
        [SerializeField]
        private StudioComponentManager studioComponentManager;

        private readonly LinkedEventList<BaseExposedDetail> _takeProperties = new();
        private AnimationClip _selectedTake;
        private IStudioScene _activeScene;
        public bool IsExpanded { get; private set; } = true;

        [StudioInject(StudioInjectionKey.IStudioSceneManager)]
        private readonly ISceneManager _sceneManager;

        protected override void Awake()
        {
            base.Awake();

            // The manager is given one list instance for the panel's lifetime. Later content
            // changes go through LinkTo and UnLinkAndClear rather than replacing that list.
            studioComponentManager.SetDataSource(_takeProperties);

            _sceneManager.onSceneLoaded += SceneManagerOnonSceneLoaded;
            _sceneManager.onSceneUnloaded += SceneManagerOnonSceneUnloaded;

            // ScenePresenter.instance must exist in both Awake and OnDestroy, because both
            // dereference it.
            ScenePresenter.instance.onActiveClipChanged += ScenePresenter_onActiveClipChanged;
            ScenePresenter.instance.onActiveMotionChanged += ScenePresenter_onActiveMotionChanged;
        }

        private void OnDestroy()
        {
            _sceneManager.onSceneLoaded -= SceneManagerOnonSceneLoaded;
            _sceneManager.onSceneUnloaded -= SceneManagerOnonSceneUnloaded;

            ScenePresenter.instance.onActiveClipChanged -= ScenePresenter_onActiveClipChanged;
            ScenePresenter.instance.onActiveMotionChanged -= ScenePresenter_onActiveMotionChanged;
        }

        private void SceneManagerOnonSceneLoaded(object sender, IStudioScene studioScene)
        {
            _activeScene = studioScene;

            studioComponentManager.UpdateActiveScene(_activeScene);
            studioScene.onRemoteChangesApplied += CurrentScene_onRemoteChangesApplied;
        }

        private void SceneManagerOnonSceneUnloaded(object sender, string e)
        {
            // An unload with no active scene does nothing.
            if (_activeScene != null)
            {
                _activeScene.onRemoteChangesApplied -= CurrentScene_onRemoteChangesApplied;

                studioComponentManager.UpdateActiveScene(null);
                _activeScene = null;
            }
        }

        private void CurrentScene_onRemoteChangesApplied(object sender, SerializedPropertyChange e)
        {
            // Only Take changes refresh here, and the refresh is posted to the main thread because
            // it touches Unity UI.
            AsyncThread.RunOnMainThread(() =>
            {
                var propertyChange = e.GetChangeType();

                if (propertyChange == PropertyChangeObjectType.Take)
                {
                    studioComponentManager.UpdateChildrenValues(e.path);
                    RaiseOnValueChanged();
                }
            });
        }

        private void ScenePresenter_onActiveClipChanged(object sender, ActiveClipChangedEventArgs args)
        {
            SetActiveMotion(args.ActiveMotion);
        }

        private void ScenePresenter_onActiveMotionChanged(object sender, ActiveMotionChangedEventArgs args)
        {
            SetActiveMotion(args.ActiveMotion);
        }

        private void SetActiveMotion(AnimationClip activeMotion)
        {
            _selectedTake = activeMotion;

            if (_selectedTake == null)
            {
                _takeProperties.UnLinkAndClear();
            }
            else
            {
                // Properties are built against the active scene's world, or against null when no
                // scene is loaded. The details are copied into a new list before it is linked as
                // the source.
                var take = ExposedPropertyFactory.GetProperties(_selectedTake, _activeScene?.world);

                EventList<BaseExposedDetail> exposedDetails = new();
                exposedDetails.AddRange(take.exposedDetails);
                _takeProperties.LinkTo(exposedDetails);
            }

            RaiseOnValueChanged();
        }

        /// <summary>
        /// Null when no take is selected.
        /// </summary>
        public string TakeName => _selectedTake?.name;

        /// <summary>
        /// Starts expanded, because IsExpanded defaults to true.
        /// </summary>
        public void ToggleExpanded()
        {
            IsExpanded = !IsExpanded;
            RaiseOnValueChanged();
        }
    }
}
