/*
 * Checks which playback head slider changes are reported as times. Clicks and user moves are
 * expected to be reported, but moves made before the player catches up and moves pushed by the
 * player through SetSliderValue are not.
 */
using System.Collections.Generic;
using Studio.Tests.Support;
using Studio2.Scripts.Views.PlaybackView.UI;
using UnityEngine.UI;
using Xunit;

namespace Studio.Tests.Views3D
{
    public class PlaybackHeadTests : UnityScene
    {
        [Fact]
        public void Pressing_and_dragging_the_head_report_one_time_a_frame_of_the_player()
        {
            var head = Create<PlaybackHead>();
            var slider = head.GetComponentInChildren<Slider>();
            var times = new List<float>();
            int clicks = 0;
            head.onAnimationTimeUpdated += (_, t) => times.Add(t);
            head.onPlaybackHeadClicked += (_, _) => clicks++;

            // The click is reported once and also reports the time 0, the first value in the list.
            Click(head);
            slider.value = 0.5f; // dragged on before the player caught up: not reported yet
            head.SetSliderValue(0.25f); // the player moves the head
            slider.value = 0.75f;
            Assert.Equal(1, clicks);
            // The dragged 0.5 is dropped and the player's 0.25 is not reported, so only 0.75
            // follows the click's 0.
            Assert.Equal(new[] { 0f, 0.75f }, times);
        }
    }
}
