using System;
using System.Collections.Generic;
using System.Net;
using Assets.Studio2.Scripts.Views.SceneView.UI.CommercialFlows;
using Assets.Studio2.Scripts.Views.LiveStreamingView.UI;
using Entities.Abstractions.Helper;
using EntityTypes.CommandApiTypes;
using Jalvorix.Smartsuit.Studio;
using Serilog;
using Studio.LiveStreamFrames.Structs;
using Studio.Scripts.Jalvorix.UI.Panels.FloatingPanels;
using Studio2.Scripts.Managers;
using Studio2.Scripts.UI.MessageBox;
using UnityEngine;
using StudioRuntimes;
using StudioRuntimes.Exceptions;
using StudioRuntimes.LiveStreaming;

namespace Assets.Studio2.Scripts.Views.UI.LiveStreamingView
{
    /// <summary>
    /// One row per streaming target. It starts and stops streaming to that target's included
    /// connections through the scene's live streamer, gated by the livestreaming entitlement. It
    /// opens the shared connections settings panel for its item.
    /// </summary>
    public class LiveStreamingTargetEntry : DataViewEntryWithProperty<LiveStreamingItem>
    {
        public event EventHandler<LiveStreamingItem> onLiveStreamingStart;
        public event EventHandler<LiveStreamingItem> onLiveStreamingStop;
        protected override string ViewName => value.name;
        public string EntryTargetName => value.name;
        /// <summary>
        /// Falls back to the default sprite when the icon mapped for this target is null.
        /// </summary>
        public Sprite TargetSprite => StudioIconManager.Config.liveStreamingIcons.livestreamingPlugins[value.target] ?? StudioIconManager.Config.defaultSprite;

        public bool IsStreaming { get; private set; }
        public bool IsHovered { get; private set; }

        [SerializeField]
        private FloatingPanelHookOnRequest panelHook;

        private bool _accessLiveStreaming;
        private LiveStreamingTargetConnectionsPanel _settingsPanel;
        private IStudioScene _activeScene;
        private IStudioMixPanelTrackingManager _mixPanelTrackingManager;
        /// <summary>
        /// Set only when streaming starts, from the UI config's text for this item.
        /// </summary>
        public string ActiveStreamingTargets { get; private set; } = "";
        private Serilog.ILogger _logger;
        

        protected override void OnEntryStart()
        {
            base.OnEntryStart();
            panelHook.onPanelOpened += PanelHook_onPanelOpened;
        }

        public override void OnEntryDestroyed()
        {
            base.OnEntryDestroyed();
            panelHook.onPanelOpened -= PanelHook_onPanelOpened;
        }

        private void PanelHook_onPanelOpened(object sender, FloatingPanel panel)
        {
            // The settings panel is looked up and initialized once per entry, then reused on later
            // opens.
            if (_settingsPanel == null)
            {
                _settingsPanel = FloatingPanel.Get<LiveStreamingTargetConnectionsPanel>(FloatingPanelIdentity.LIVE_STREAM_POPUP_SETTINGS_PANEL);
                _settingsPanel.Initialize(_mixPanelTrackingManager);
            }
            _settingsPanel.SetEntryData(value);
            // Subscribed on every open and removed in the close handler, so each open adds exactly
            // one close callback.
            _settingsPanel.onPanelClose += SettingsPanel_onPanelClose;
        }

        private void SettingsPanel_onPanelClose(object sender, EventArgs e)
        {
            _settingsPanel.ClearEntryData();
            _settingsPanel.onPanelClose -= SettingsPanel_onPanelClose;
            // Saves player prefs after the panel closes, so connection edits made in the panel are
            // written out.
            StudioRuntimeUnity.playerPrefs.Save();
            RaiseOnValueChanged();
        }

        public void UpdateActiveScene(IStudioScene studioScene)
        {
            // Only the COMMAND_API target listens to the scene's command stream. The old scene is
            // unhooked before the new one is hooked, so repeated scene changes do not stack
            // handlers.
            var hasCommandAPI = value.target == LiveStreamingTarget.COMMAND_API;
            if (hasCommandAPI && _activeScene != null)
            {
                _activeScene.OnLiveStreamCommand -= OnLiveStreamCommand;
            }
            _activeScene = studioScene;
            if (hasCommandAPI && _activeScene != null)
            {
                _activeScene.OnLiveStreamCommand += OnLiveStreamCommand;
            }
        }

        private void OnLiveStreamCommand(object sender, CommandAPILiveStreamInput input)
        {
            // Ignores commands that match the current state. For example, an enable while already
            // streaming does nothing.
            if (IsStreaming == input.Enabled)
            {
                return;
            }
            // With no included connection the command is dropped, for starting and stopping alike.
            if (HasConnections())
            {
                SetStreamingStatus(input.Enabled);
            }
        }

        public void SetLivestreamAvailable(bool livestreamingAvailable)
        {
            _accessLiveStreaming = livestreamingAvailable;
        }

        public void SetStreamingStatus(bool isStreaming)
        {
            // Without entitlement the paywall opens and nothing else happens, even for a stop
            // request.
            if (!_accessLiveStreaming)
            {
                FloatingPanel.Get<GenericPaywallFloatingPanel>(FloatingPanelIdentity.COMMERCIAL_FLOWS_GENERIC_MODAL).SetPaywallTypeAndOpen(GenericPaywallTypes.LIVESTREAMING, "livestreaming_entry_toggle");
                return;
            }
            if (isStreaming)
            {
                StartStreaming();
            }
            else
            {
                StopStreaming();
            }
        }

        public void ToggleHovered(bool hovered)
        {
            IsHovered = hovered;
            RaiseOnValueChanged();
        }

        public bool HasConnections()
        {
            // Returns at the first included item; an empty list, or one with no included items,
            // gives false.
            foreach (LiveStreamingConnectionItem item in value.liveStreamingConnectionItems)
            {
                if (item.isIncluded)
                {
                    return true;
                }
            }
            return false;
        }

        public void StopStreaming()
        {
            // The streamer call is skipped when no scene is set, but the entry is still marked
            // stopped and the stop is still reported.
            _activeScene?.GetStudioLiveStreamer().StopLiveStreamingTo(value.target);
            IsStreaming = false;
            // The manager removes the item from the UI config's forward list in response.
            onLiveStreamingStop?.Invoke(this, value);
            _mixPanelTrackingManager.TrackLiveStreamStop(value.target);
            RaiseOnValueChanged();
        }

        private void StartStreaming()
        {
            if (!_accessLiveStreaming)
            {
                ErrorPopupPanel.ShowMessage(ErrorCode.ENTITLEMENT_MISSING, new EntitlementAccessViolationException("Livestreaming entitlement not available"));
                return;
            }
            // Sends the deduplicated endpoints built from the included connections; an IP that
            // does not parse throws before anything is started.
            _activeScene.GetStudioLiveStreamer().StartLiveStreamingTo(value.target, GetEndPoints());
            Entities.Persistence.IWorld.IWorldOfEntities world = _activeScene.world;
            MixpanelLivestreamingData data = new()
            {
                Target = value.target,
                ConnectionItems = value.liveStreamingConnectionItems,
                IsLiveScene = !StudioUIManager.uiContextManager.IsInClipIsolationMode.Value,
                WorldData = MixpanelPropertiesBuilder.GetMixpanelWorldData(world, _activeScene.GetStudioLiveStreamer().GetLiveStreamExposedEntityOptions())
            };
            _mixPanelTrackingManager.TrackLiveStreamStart(data);
            // The streaming flag and start event follow the streamer call and tracking, so a throw
            // above leaves the entry marked as not streaming.
            IsStreaming = true;
            onLiveStreamingStart?.Invoke(this, value);
            ActiveStreamingTargets = StudioUIManager.config.GetTextForLiveStreamingItem(value);
            RaiseOnValueChanged();
        }

        /// <summary>
        /// Builds one endpoint per distinct IP and port, in list order. Example: included items (A,
        /// 14043, RJSON_3_0_LZ4) and (A, 14043, RJSON_3_0) give a single endpoint with
        /// RJSON_3_0_LZ4, because the second matches the same IPEndPoint. Excluded items are
        /// skipped.
        /// </summary>
        private HashSet<LiveStreamEndPoint> GetEndPoints()
        {
            HashSet<LiveStreamEndPoint> endPoints = new();
            // IPEndPoint equality compares address and port only, so the data format plays no part
            // in deduplication.
            HashSet<IPEndPoint> dedupPoints = new();
            foreach (LiveStreamingConnectionItem item in value.liveStreamingConnectionItems)
            {
                if (item.isIncluded)
                {
                    // IPAddress.Parse throws FormatException on an invalid IP string, which ends
                    // the whole build.
                    IPEndPoint endPoint = new IPEndPoint(IPAddress.Parse(item.ip), item.port);

                    if (!dedupPoints.Contains(endPoint))
                    {
                        endPoints.Add(new LiveStreamEndPoint(IPAddress.Parse(item.ip), item.port, item.dataFormat));
                        dedupPoints.Add(endPoint);
                    }
                }
            }
            return endPoints;
        }

        /// <summary>
        /// Called by the manager when the entry is created. Entitlement is set before the scene, so
        /// a COMMAND_API entry can act on commands as soon as it is hooked.
        /// </summary>
        public void Initialize(Serilog.ILogger logger, bool accessLiveStreaming, IStudioScene activeScene, IStudioMixPanelTrackingManager mixPanelTrackingManager)
        {
            _logger = logger;
            _mixPanelTrackingManager = mixPanelTrackingManager;
            SetLivestreamAvailable(accessLiveStreaming);
            UpdateActiveScene(activeScene);
        }
        
        public bool FaceCaptureSupported => value.isSupportingFaceCapture;
        public bool SmartGlovesSupported => value.isSupportingSmartGloves;
        public bool SmartSuitSupported => value.isSupportingSmartSuit;
        public bool RetargetingSupported => value.isSupportingRetargeting;

        public bool EntryHasConnections => HasConnections();

        /// <summary>
        /// Goes through the entitlement check, so an entry without access opens the paywall rather
        /// than toggling.
        /// </summary>
        public void ToggleStreamingStatus()
        {
            SetStreamingStatus(!IsStreaming);
        }
    }
}
