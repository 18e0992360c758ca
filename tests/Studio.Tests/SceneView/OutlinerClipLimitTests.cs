using System.Threading.Tasks;
using Assets.Studio2.Scripts.Views.SceneView.SceneOutliner;
using Assets.Studio2.Scripts.Views.SceneView;
using GarmeDor.models.assets;
using Jalvorix.Configuration;
using Xunit;

namespace Studio.Tests.SceneView
{
    public class OutlinerClipLimitTests : OutlinerTestBase
    {
        [Fact]
        public async Task The_clips_bar_counts_the_scenes_recorded_minutes_and_at_the_limit_recording_is_refused()
        {
            // 120 seconds shows as "2 minutes" in the bar.
            SettingsManager.AddJson("{\"FeatureFlags\":{\"MaxSceneClipsDurationSeconds\":120}}"); // a two-minute cap; the settings go at the test's end
            await OpenScene();
            var bar = Scene.Get<SceneClipLengthInfoController>(Outliner, "_sceneClipLengthInfoController");
            Assert.Equal("0 of 2 minutes used", bar.SceneClipsTotalDurationText);

            var actor = await ActiveScene.CreateDefaultAsset(RmpAssetType.Person);
            await RecordTake(actor, seconds: 60);
            Assert.Equal("1 of 2 minutes used", bar.SceneClipsTotalDurationText);
            // 60 of 120 seconds is 0.5, compared to two decimal places.
            Assert.Equal(0.5f, bar.SceneClipsTotalDurationPercentageUsed, 2);
            Assert.Equal(RecordingAllowedStates.ALLOWED, Presenter.RecordingAllowedState);

            await RecordTake(actor, "Take 2", 60);
            // 60 + 60 = 120 seconds, exactly the cap; reaching it is enough to refuse recording.
            Assert.Equal(RecordingAllowedStates.MAX_CLIPS_DURATION_REACHED, Presenter.RecordingAllowedState);
            Assert.StartsWith("It is currently not possible to record more than 2 minutes of clips in a scene.", Presenter.GetRecordingAllowedStateDescription());
            Assert.Equal("2 of 2 minutes used", bar.SceneClipsTotalDurationText);
        }
    }
}
