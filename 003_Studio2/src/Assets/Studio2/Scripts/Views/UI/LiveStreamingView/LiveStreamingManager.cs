/*
 * Lists the live streaming targets stored in player prefs as entries and keeps each entry in step
 * with the active scene and the team's livestreaming entitlement. Awake subscribes to scene and
 * entitlement changes, reads the current entitlement, then binds the filtered data source, and
 * OnDestroy unsubscribes. Every created entry is wired for start and stop events and given the
 * logger, entitlement, scene and tracking manager. Start and stop add or remove the item in the UI
 * config's forward list and count toward the user rating prompt. Unloading a scene stops streaming
 * entries, and a toggle saves the paired-input-only option and pushes it to the streamer.
 */
using System;
using System.Collections.Generic;
using Assets.Studio2.Scripts.Managers;
using Assets.Studio2.Scripts.Views.SceneView.UI.CommercialFlows;
using Assets.Studio2.Scripts.Views.UserRatingView;
using Entities.Abstractions.Generics;
using Entities.Abstractions.Helper;
using EntityTypes.CommandApiTypes;
using Jalvorix.Smartsuit.Studio;
using Serilog;
using Studio.LiveStreamFrames.Structs;
using Studio2.Scripts;
using Studio2.Scripts.DependencyInjection;
using Studio2.Scripts.FilteredEventLists.Rules;
using Studio2.Scripts.Managers;
using Studio2.Scripts.Models;
using Studio2.Scripts.UI.MessageBox;
using UnityEngine;
using StudioRuntimes;
using StudioRuntimes.Exceptions;
using StudioRuntimes.FileAPI.Team;
using StudioRuntimes.LiveStreaming;
using StudioRuntimes.Managers;

namespace Assets.Studio2.Scripts.Views.UI.LiveStreamingView
{
    public class LiveStreamingManager : EntryGenericInstancer<LiveStreamingTargetEntry>, ISerializedProperty
    {
        public event EventHandler onValueChanged;
        /// <summary>
        /// Null while no scene is loaded; set on scene load and cleared on unload.
        /// </summary>
        private IStudioScene _activeScene;
        private Serilog.ILogger _logger;

        [StudioInject(StudioInjectionKey.IStudioSceneManager)]
        private readonly ISceneManager _sceneManager;

        [StudioInject(StudioInjectionKey.ICommercialManager)]
        private readonly ICommercialManager _commercialManager;

        [StudioInject(StudioInjectionKey.IMixPanelTrackingManager)]
        private readonly IStudioMixPanelTrackingManager _mixPanelTrackingManager;

        private LiveForwardItemsListRule _listRule = new();

        public bool AccessLiveStreaming { get; private set; }
        public bool AreSettingsExpanded { get; private set; }

        /// <summary>
        /// Read from player prefs on each access, so it always shows the saved toggle.
        /// </summary>
        public bool StreamOnlyPairedLiveInput => StudioRuntimeUnity.playerPrefs.LiveForwarderOptions.doStreamOnlyPairedLiveInput;

        protected override void Awake()
        {
            base.Awake();
            _logger = Entities.Abstractions.Helper.Logger.GetLogger<LiveStreamingManager>().WithUnityContext(this);
            _sceneManager.onSceneLoaded += SceneManager_onSceneLoaded;
            _sceneManager.onSceneUnloaded += SceneManager_onSceneUnloaded;
            _commercialManager.onSelectedTeamEntitlementsChanged += CommercialManager_onSelectedTeamEntitlementsChanged;
            // Reads entitlements before the data source is bound, so entries built from it are
            // initialized with the team's value and not the default false.
            SetCommercialManagerValues(_commercialManager.GetSelectedTeamEntitlementsOrDefault());
            SetFilterRule(_listRule);
            SetDataSource(StudioRuntimeUnity.playerPrefs.liveForwardItems);
            // Restores the saved expanded state of the settings section, defaulting to collapsed.
            AreSettingsExpanded = StudioRuntimeUnity.playerPrefs.GetCollapsibleSectionState(CollapsibleSections.LIVESTREAMING_SETTINGS, false);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            _sceneManager.onSceneLoaded -= SceneManager_onSceneLoaded;
            _sceneManager.onSceneUnloaded -= SceneManager_onSceneUnloaded;
            _commercialManager.onSelectedTeamEntitlementsChanged -= CommercialManager_onSelectedTeamEntitlementsChanged;
        }

        protected override void OnEntryToBeCreated(LiveStreamingTargetEntry entry)
        {
            base.OnEntryToBeCreated(entry);
            entry.onLiveStreamingStart += Entry_onLiveStreamingStart;
            entry.onLiveStreamingStop += Entry_onLiveStreamingStop;
            // Passes the current scene, which may be null when no scene is loaded, so the entry
            // can hook scene commands at once.
            entry.Initialize(_logger, AccessLiveStreaming, _activeScene, _mixPanelTrackingManager);
        }

        protected override void OnEntryToBeDestroyed(LiveStreamingTargetEntry entry)
        {
            base.OnEntryToBeDestroyed(entry);
            entry.onLiveStreamingStart -= Entry_onLiveStreamingStart;
            entry.onLiveStreamingStop -= Entry_onLiveStreamingStop;
        }

        private void SceneManager_onSceneLoaded(object sender, IStudioScene studioScene)
        {
            _activeScene = studioScene;
            foreach (LiveStreamingTargetEntry entry in entries)
            {
                entry.UpdateActiveScene(_activeScene);
            }
            // Applies the saved paired-input-only option to the new scene's streamer, which would
            // otherwise not reflect the toggle made while no scene was loaded.
            _activeScene.GetStudioLiveStreamer().SetLiveStreamOnlyPairedLiveInput(StudioRuntimeUnity.playerPrefs.LiveForwarderOptions.doStreamOnlyPairedLiveInput);
        }

        private void SceneManager_onSceneUnloaded(object sender, string e)
        {
            foreach (LiveStreamingTargetEntry entry in entries)
            {
                // Entries drop the scene before they are stopped, so StopStreaming below finds no
                // scene and only resets each entry's state, raises its stop event and tracks the
                // stop.
                entry.UpdateActiveScene(null);
            }
            _activeScene = null;
            StopForwardingLiveStreamingEntries();
        }

        private void CommercialManager_onSelectedTeamEntitlementsChanged(object sender, IPlanEntitlements entitlements)
        {
            SetCommercialManagerValues(entitlements);
        }

        private void Entry_onLiveStreamingStart(object sender, LiveStreamingItem e)
        {
            StudioUIManager.config.liveForwardItems.Add(e);
            UserRatingPanel.TrackActionAndTryShowPanel(UserRatingActions.LIVESTREAMING_START);
        }

        private void Entry_onLiveStreamingStop(object sender, LiveStreamingItem e)
        {
            StudioUIManager.config.liveForwardItems.Remove(e);
            UserRatingPanel.TrackActionAndTryShowPanel(UserRatingActions.LIVESTREAMING_END);
        }

        private void SetCommercialManagerValues(IPlanEntitlements entitlements)
        {
            // Stored so that entries created later receive the same value in Initialize.
            AccessLiveStreaming = entitlements.AccessLiveStreaming;
            foreach (LiveStreamingTargetEntry entry in entries)
            {
                entry.SetLivestreamAvailable(AccessLiveStreaming);
            }
            // Notifies bound views even when only entries changed.
            RaiseOnValueChanged();
        }

        private void StopForwardingLiveStreamingEntries()
        {
            foreach (LiveStreamingTargetEntry entry in entries)
            {
                // Only entries that are streaming are stopped, so idle entries raise no stop event
                // or tracking.
                if (entry.IsStreaming)
                {
                    entry.StopStreaming();
                }
            }
        }

        public void ToggleSettingsExpanded()
        {
            // Player prefs flips the stored state and returns the new one, which becomes the
            // source for AreSettingsExpanded.
            AreSettingsExpanded = StudioRuntimeUnity.playerPrefs.ToggleCollapsibleSection(CollapsibleSections.LIVESTREAMING_SETTINGS);
            RaiseOnValueChanged();
        }

        public void ToggleStreamOnlyPairedLiveInput()
        {
            StudioRuntimeUnity.playerPrefs.LiveForwarderOptions.doStreamOnlyPairedLiveInput = !StudioRuntimeUnity.playerPrefs.LiveForwarderOptions.doStreamOnlyPairedLiveInput;
            // Saved before it is applied, so the choice persists even with no active scene; in
            // that case the next scene load applies it.
            StudioRuntimeUnity.playerPrefs.Save();
            _activeScene?.GetStudioLiveStreamer().SetLiveStreamOnlyPairedLiveInput(StudioRuntimeUnity.playerPrefs.LiveForwarderOptions.doStreamOnlyPairedLiveInput);
            RaiseOnValueChanged();
        }

        private void RaiseOnValueChanged() => onValueChanged?.Invoke(this, EventArgs.Empty);
    }
}
