/*
 * Checks that moving the playback speed slider both raises onPlaybackSpeedChanged with the speed
 * multiplier and updates the panel's speed text.
 */
using Assets.Studio2.Scripts.Views.SceneView.UI.FloatingPanels;
using Studio.Tests.Support;
using Xunit;

namespace Studio.Tests.SceneView
{
    public class PlaybackSpeedPanelTests : UnityScene
    {
        [Fact]
        public void Dragging_the_speed_slider_reports_the_multiplier_and_shows_it_as_text()
        {
            var panel = Create<PlaybackSpeedFloatingPanel>();
            float reported = 0;
            panel.onPlaybackSpeedChanged += (_, speed) => reported = speed;

            // A slider value of -2 reports a multiplier of 0.5, shown as "0.5x".
            panel.OnSliderValueChanged(-2);
            Assert.Equal(0.5f, reported);
            Assert.Equal("0.5x", panel.PlaybackSpeedText);

            // A slider value of 40 shows as "4x".
            panel.OnSliderValueChanged(40);
            Assert.Equal("4x", panel.PlaybackSpeedText);
        }
    }
}
