/*
 * Checks that an FPSProfiler subscribed through a JalvorixProfilerManager updates from frame times
 * and stops following frames after Unsubscribe.
 */
using DorvaTix;
using DorvaTix.Profilers;
using Studio.Tests.Support;
using UnityEngine;
using Xunit;

namespace Studio.Tests.Managers
{
    public class ProfilerTests : UnityScene
    {
        [Fact]
        public void TheFpsProfilerFollowsFramesWhileSubscribed()
        {
            var manager = Create<JalvorixProfilerManager>();
            var fps = manager.Subscribe<FPSProfiler>();
            try
            {
                PlayerLoop.FrameSeconds = 1f / 30;
                PlayerLoop.RunFrames(3);
                PlayerLoop.FrameSeconds = 1f / 60;
                PlayerLoop.Tick();
                Assert.Equal(60, fps.CurrentFPS);
                // Three frames at 30 fps and one at 60 average 37.5; the expected 37 drops the
                // fraction.
                Assert.Equal(37, fps.AverageFPS);

                manager.Unsubscribe(fps);
                PlayerLoop.FrameSeconds = 1f / 20;
                PlayerLoop.Tick();
                // After unsubscribing, a 20 fps frame leaves the value at the last 60.
                Assert.Equal(60, fps.currentValue);
            }
            finally { PlayerLoop.FrameSeconds = 1f / 60; }
        }
    }
}
