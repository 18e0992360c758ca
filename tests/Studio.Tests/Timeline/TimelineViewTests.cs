using System.Linq;
using System.Threading.Tasks;
using Assets.Studio2.Scripts.Views.SceneView.UI.LACS.LACSTimeline;
using EntityTypes;
using Studio2.Scripts.Managers.ShortcutsManager;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

namespace Studio.Tests.Timeline
{
    public class TimelineViewTests : TimelineTestBase
    {
        LacsTimelineView timeline;

        async Task ActiveTake()
        {
            await RecordTake(() => timeline = Timeline());
            ShortcutsManager.instance.SetShortcutsPreset(Studio.Tests.Managers.ShippedAssetTests.Preset("Windows"));
            StudioUIManager.uiContextManager.SetMainStudioCanvas(MainStudioCanvas.Scene);
        }

        static void Press(Key key)
        {
            Keyboard.current[key].SetPressed(true);
            PlayerLoop.Tick();
            Keyboard.current[key].SetPressed(false);
            PlayerLoop.Tick();
        }

        [Fact]
        public async Task The_active_take_shows_its_layer_bar_name_and_a_second_ruler()
        {
            await ActiveTake();

            Assert.Equal("Take", timeline.SelectedClipPlayerName);
            Assert.Equal("Body", Assert.Single(timeline.GetComponentsInChildren<LACSLayerNameEntry>()).LayerName);
            Assert.Single(timeline.GetComponentsInChildren<LACSLayerEntry>());
            var ruler = timeline.GetComponentsInChildren<TimelineGridEntry>().Select(e => e.ShownTime).ToList();
            Assert.Equal(new[] { "0", "1", "2" }, ruler.Take(3));
        }

        [Fact]
        public async Task Zooming_in_with_its_key_shows_less_of_the_take_and_out_gives_it_back()
        {
            await ActiveTake();
            var whole = timeline.ZoomLevelPercentage;

            Press(Key.Equals);
            Assert.True(timeline.ZoomLevelPercentage < whole);
            Press(Key.Minus);

            Assert.Equal(whole, timeline.ZoomLevelPercentage, 3);
        }

        [Fact]
        public async Task The_play_range_start_key_starts_the_take_s_play_range_at_the_playhead_but_never_after_its_end()
        {
            await ActiveTake();
            ActiveScene.worldAnimatorController.GoTo(new TimeLong(0.5));
            PlayerLoop.Tick();

            Press(Key.I);
            Assert.Equal(0.5, Take.GetPlayRange().start.GetSeconds(), 3);
            ActiveScene.worldAnimatorController.GoTo(new TimeLong(1.5));
            PlayerLoop.Tick();
            Press(Key.O);
            Assert.Equal(1.5, Take.GetPlayRange().end.GetSeconds(), 3);
            ActiveScene.worldAnimatorController.GoTo(new TimeLong(0.2));
            PlayerLoop.Tick();
            Press(Key.O);

            Assert.Equal(Take.GetPlayRange().start, Take.GetPlayRange().end);
        }
    }
}
