/*
 * Tests TimelinePlayheadManager over a LACSPlayHead. Clicking the head raises a pause request and
 * reports a scrub at 0. A slider change is reported only after the head has been given a value
 * through SetSliderValue. Finally, UpdateVisuals with a time of 1.5 seconds writes the label
 * "1.5s".
 */
using Assets.Studio2.Scripts.Views.SceneView.UI.LACS.LACSTimeline;
using EntityTypes;
using Studio.Tests.Support;
using TMPro;
using UnityEngine.UI;
using Xunit;

namespace Studio.Tests.Timeline
{
    public class TimelinePlayheadTests : UnityScene
    {
        [Fact]
        public void Pressing_the_playhead_pauses_and_a_scrub_is_reported_once_per_time_the_player_sets()
        {
            var head = Create<LACSPlayHead>();
            var header = Create<TimelinePlayheadManager>(m => Set(m, "playHead", head));
            bool paused = false;
            float? scrubbed = null;
            header.onPauseRequest += (_, _) => paused = true;
            header.onPlayHeadChanged += (_, t) => scrubbed = t;
            var slider = head.GetComponentInChildren<Slider>();

            Click(head);
            Assert.True(paused);
            Assert.Equal(0f, scrubbed);
            // Setting the slider directly, without a prior SetSliderValue, is not reported, so
            // scrubbed stays at 0.
            slider.value = 0.5f;
            Assert.Equal(0f, scrubbed);
            // After SetSliderValue(0.5), the next slider change (0.75) is reported as a scrub.
            head.SetSliderValue(0.5f);
            slider.value = 0.75f;
            Assert.Equal(0.75f, scrubbed);

            header.UpdateVisuals(300f, 40f, new TimeLong(1.5));
            Assert.Equal("1.5s", head.GetComponentInChildren<TextMeshProUGUI>().text);
        }
    }
}
