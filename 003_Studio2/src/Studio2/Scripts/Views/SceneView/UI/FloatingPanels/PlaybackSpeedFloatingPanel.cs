/*
 * Floating panel model for timeline playback speed: it keeps the slider position, turns it into a
 * speed multiplier and display text, and closes on the close-popup shortcut while it is open,
 * since it subscribes on open and unsubscribes on close.
 */
using System;
using Jalvorix.Smartsuit.Studio;
using Studio2.Scripts.Utilities;

namespace Assets.Studio2.Scripts.Views.SceneView.UI.FloatingPanels
{
    public class PlaybackSpeedFloatingPanel : FloatingPanelSerializedProperty
    {
        public override FloatingPanelIdentity Identity => FloatingPanelIdentity.TIMELINE_PLAYBACK_SPEED_PANEL;


        protected override void OnPanelOpen()
        {
            base.OnPanelOpen();
            StudioRuntimeUnity.shortcutsManager.SubscribeToKeyboardShortcut("close-popup", CloseFloatingPanel);
        }

        protected override void OnPanelClose()
        {
            base.OnPanelClose();
            StudioRuntimeUnity.shortcutsManager.UnsubscribeFromKeyboardShortcut("close-popup", CloseFloatingPanel);
        }

        /// <summary>
        /// Sets the slider from outside: it refreshes bound UI through RaiseOnValueChanged but does
        /// not fire onPlaybackSpeedChanged.
        /// </summary>
        public void UpdateSliderValue(float sliderValue)
        {
            SliderValue = sliderValue;
            RaiseOnValueChanged();
        }

        /// <summary>
        /// The slider value is cast to int before the lookup, so 2.7 is treated as 2.
        /// </summary>
        private float _playbackSpeedMultiplier =>
            global::Studio2.Scripts.Views.PlaybackView.UI.PlaybackSpeedUtilities.GetPlaybackSpeedMultiplier(
                (int)SliderValue);


        #region UI Properties

        public string PlaybackSpeedText =>
            global::Studio2.Scripts.Views.PlaybackView.UI.PlaybackSpeedUtilities.GetPlaybackSpeedString(
                _playbackSpeedMultiplier);

        public float SliderValue { get; private set; }

        #endregion

        #region UI Actions

        public event EventHandler<float> onPlaybackSpeedChanged;

        /// <summary>
        /// Handles slider input: it fires onPlaybackSpeedChanged with the new multiplier but does
        /// not call RaiseOnValueChanged.
        /// </summary>
        public void OnSliderValueChanged(float sliderValue)
        {
            SliderValue = sliderValue;
            onPlaybackSpeedChanged?.Invoke(this, _playbackSpeedMultiplier);
        }

        #endregion
    }
}
