using System.Linq;
using System.Threading.Tasks;
using Assets.Studio2.Scripts.Views.SceneView.UI.LACS.LACSTimeline;
using EntityTypes;
using Studio2.Scripts.Managers.ShortcutsManager;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Xunit;

namespace Studio.Tests.Timeline
{
    public class TimelineScrubAndRangeTests : TimelineTestBase
    {
        LacsTimelineView timeline;

        async Task ActiveTake()
        {
            await RecordTake(() => timeline = Timeline());
            ShortcutsManager.instance.SetShortcutsPreset(Studio.Tests.Managers.ShippedAssetTests.Preset("Windows"));
            StudioUIManager.uiContextManager.SetMainStudioCanvas(MainStudioCanvas.Scene);
        }

        static void AltScroll(float y)
        {
            Keyboard.current[Key.LeftAlt].SetPressed(true);
            Mouse.current.scroll.SetValue(new Vector2(0, y));
            PlayerLoop.Tick();
            Keyboard.current[Key.LeftAlt].SetPressed(false);
            PlayerLoop.Tick();
        }

        [Fact]
        public async Task Grabbing_the_playhead_pauses_the_take_dragging_it_scrubs_and_alt_scrolling_over_the_timeline_steps_a_frame()
        {
            await ActiveTake();
            var animator = ActiveScene.worldAnimatorController;
            var head = timeline.GetComponentInChildren<LACSPlayHead>();
            var slider = head.GetComponentInChildren<Slider>();
            animator.Play();
            PlayerLoop.Tick();

            Scene.Click(head);
            Assert.False(animator.isPlaying);
            slider.value = 0.5f; // the 0-2 s shown
            PlayerLoop.Tick();
            Assert.Equal(1.0, animator.currentTime.GetSeconds(), 4);
            slider.value = 0.75f;
            PlayerLoop.Tick();
            Assert.Equal(1.5, animator.currentTime.GetSeconds(), 4);
            AltScroll(1); // not over the timeline
            Assert.Equal(1.5, animator.currentTime.GetSeconds(), 4);
            timeline.OnPointerEnter(new PointerEventData(EventSystem.current));
            AltScroll(1);
            Assert.Equal(1.5 + 1 / 60.0, animator.currentTime.GetSeconds(), 4);
            AltScroll(-1);

            Assert.Equal(1.5, animator.currentTime.GetSeconds(), 4);
            Assert.Equal(0.75f, slider.value, 4);
        }

        [Fact]
        public async Task Dragging_the_play_range_s_start_handle_starts_the_take_s_play_range_there_and_brings_the_playhead_into_it()
        {
            await ActiveTake();
            var start = Scene.Get<VisibleAreaBarTransformController>(Scene.Get<VisibleAreaManager>(timeline, "visibleAreaManager"), "leftController");
            var handle = Scene.Get<Studio2.Scripts.Views.SceneView.UI.LACS.LACSTimeline.DragResizeBarLogic.TimelineBarRectResizeHandlerBase>(start, "rightResizeHandlerBase");
            var pointer = new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left, delta = new Vector2(100, 0) };

            handle.OnBeginDrag(pointer);
            handle.OnDrag(pointer);
            Assert.Equal(0, Take.GetPlayRange().start.GetSeconds()); // committed on release
            handle.OnEndDrag(pointer);
            PlayerLoop.Tick();

            Assert.Equal((0.5, 2.0), (Take.GetPlayRange().start.GetSeconds(), Take.GetPlayRange().end.GetSeconds()));
            Assert.Equal(0.5, ActiveScene.worldAnimatorController.currentTime.GetSeconds(), 4);
            ActiveScene.Undo();
            Assert.Equal(0, Take.GetPlayRange().start.GetSeconds());
        }
    }
}
