using Assets.Studio2.Scripts.Managers;
using Assets.Studio2.Scripts.Views.SceneView;
using Entities;
using Entities.Abstractions;
using Entities.Abstractions.Helper;
using Entities.Animation.ClipPlayer;
using Jalvorix.Smartsuit.Studio;
using Studio2.Scripts.DependencyInjection;
using Studio2.Scripts.Managers;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Studio2.Scripts.Views.RecordedClipRatingPanel
{
    /// <summary>
    /// Floating panel that can be opened and closed as a result of user actions or program demands
    /// This panel is intentionally not a <see cref="FloatingPanelSerializedProperty"/>. Being a FullscreenFloating, IsSerialized needs to be false, and I wanted to avoid more special cases in the code. Also, the system does not really offer a way to configure if the panel is serialized or not at runtime. To keep things simple, this panel is now a normal FloatingPanel and just manages it's opening/closing state with its hardcopy stored in the playerPrefs. For an example implementaion of the <see cref="FloatingPanelSerializedProperty"/>, refer to the <see cref="LiveStreamingTargetConnectionsPanel"/>.
    /// </summary>
    public class RecordedClipRatingPanel : FloatingPanel
    {
        #region fields

        /// <summary>
        /// _random.Next(MAX_PROBABILITY) yields 0..99. At 40 the panel opens on draws 0..40, which
        /// is 41 of 100.
        /// </summary>
        private const int MAX_PROBABILITY = 100;

        private const int INITIAL_PROBABILITY = 40;

        private const int PROBABILITY_INCREASE_STEP = 10;

        [SerializeField]
        private GameObject RatingsContainer;

        [SerializeField]
        private GameObject ResponseContainer;

        private IClipPlayer _clipBeingRated;

        private List<Guid> _clipsToRate = new List<Guid>();

        private int _probabilityToShow = INITIAL_PROBABILITY;

        private System.Random _random = new System.Random();

        [StudioInject(StudioInjectionKey.IMixPanelTrackingManager)]
        private IStudioMixPanelTrackingManager _mixPanelTrackingManager = default;

        private Serilog.ILogger _logger;

        #endregion fields

        #region dynamic_methods

        public override FloatingPanelIdentity Identity =>
            FloatingPanelIdentity.RECORDED_CLIP_RATING_PANEL;

        protected override void Awake()
        {
            base.Awake();
            _logger = Entities.Abstractions.Helper.Logger.GetLogger<RecordedClipRatingPanel>().WithUnityContext(this);
            // Subscribed in Awake and released in OnDestroy, so the panel reacts while hidden too.
            StudioUIManager.uiContextManager.IsInClipIsolationMode.onValueChanged += IsInClipIsolationMode_onValueChanged;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            StudioUIManager.uiContextManager.IsInClipIsolationMode.onValueChanged -= IsInClipIsolationMode_onValueChanged;
        }

        protected override void OnPanelClose()
        {
            base.OnPanelClose();

            ResetPanel();
        }

        private void IsInClipIsolationMode_onValueChanged(object sender, bool isInIsolationMode)
        {
            // Any isolation change closes a visible panel, and closing resets the probability.
            if (IsVisible)
            {
                CloseFloatingPanel();
                return;
            }


            // Opening is attempted only when entering isolation mode with user feedback enabled.
            if (isInIsolationMode && StudioRuntimeUnity.playerPrefs.studioSettingsOptions.IsUserFeedbackEnabled)
            {
                TryOpenFloatingPanel();
            }
        }

        public void AddClipToBeRated(Guid clipGuid)
        {
            // Duplicates are allowed. Each rating removes only one occurrence.
            _clipsToRate.Add(clipGuid);
        }

        /// <summary>
        /// Opens panel asking users to rate the clip after clip play isolation
        /// <para> Uses probability controll to avoid spamming </para>
        /// <para> Open probability increases with each isolate-clip-play </para>
        /// </summary>
        private void TryOpenFloatingPanel()
        {
            // Only clips registered through AddClipToBeRated qualify. Other clips neither open the
            // panel nor raise the probability.
            if (ScenePresenter.instance.ActiveClip == null ||
                !_clipsToRate.Contains(ScenePresenter.instance.ActiveClip.guid))
                return;

            if (_random.Next(MAX_PROBABILITY) <= _probabilityToShow)
            {
                _clipBeingRated = ScenePresenter.instance.ActiveClip;
                OpenFloatingPanel();
            }

            // Grows after every qualifying attempt. Starting at 40 with steps of 10, it reaches
            // 100 after six misses, and then every draw passes.
            _probabilityToShow += PROBABILITY_INCREASE_STEP;
        }

        private IEnumerator OnClipRated()
        {
            RatingsContainer.SetActive(false);
            ResponseContainer.SetActive(true);

            // The response stays up for 2 seconds of scaled game time before closing.
            yield return new WaitForSeconds(2);

            CloseFloatingPanel();
        }

        private void ResetPanel()
        {
            _clipBeingRated = null;
            // Reset on every close, so the probability only accumulates across attempts that did
            // not open the panel.
            _probabilityToShow = INITIAL_PROBABILITY;

            RatingsContainer.SetActive(true);
            ResponseContainer.SetActive(false);
        }

        public void RateRecordedClip(bool positiveRating)
        {
            // Started before the null check, so the response shows and the panel closes even when
            // no clip is being rated.
            StartCoroutine(OnClipRated());

            if (_clipBeingRated == null)
            {
                _logger.Error("Rated clip is empty or isn't contained in the clipsToRate list");
                return;
            }

            // The rated clip is dropped so it is not offered again.
            if (_clipsToRate.Contains(_clipBeingRated.guid))
                _clipsToRate.Remove(_clipBeingRated.guid);

            _mixPanelTrackingManager.TrackRecordedClipRating(_clipBeingRated, positiveRating);
        }

        #endregion dynamic_methods
    }
}
