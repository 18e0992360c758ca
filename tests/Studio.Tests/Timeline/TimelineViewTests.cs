/*
 * Drives the timeline view of a freshly recorded take through simulated input and pointer events,
 * then checks what it shows and what it changes in the take. Each test first awaits ActiveTake,
 * which records the take, captures the timeline, selects the Windows shortcut preset and makes the
 * scene canvas the main one. Press and AltScroll change keyboard and mouse state around
 * PlayerLoop.Tick calls so that a frame reads the input. Drag sends one begin, drag and end cycle
 * straight to a handle's drag interfaces. Several edits are then walked back with Undo and Redo.
 */
using System.Linq;
using System.Threading.Tasks;
using Assets.Studio2.Scripts.Views.SceneView.UI.LACS;
using Assets.Studio2.Scripts.Views.SceneView.UI.LACS.LACSTimeline;
using EntityTypes;
using Entities.Animation.Layers;
using Entities.Helper;
using Studio2.Scripts.Managers.ShortcutsManager;
using StudioRuntimes;
using Studio2.Scripts.Views.SceneView.UI.LACS.LACSTimeline.DragResizeBarLogic;
using UnityEngine.EventSystems;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;
using UnityEngine.UI;

namespace Studio.Tests.Timeline
{
    public class TimelineViewTests : TimelineTestBase
    {
        /// <summary>
        /// Assigned inside the RecordTake callback, so it stays null until ActiveTake has been
        /// awaited.
        /// </summary>
        LacsTimelineView timeline;

        /// <summary>
        /// The preset and the main canvas are set after recording, so every key-driven test below
        /// runs with the Windows bindings and the scene canvas active.
        /// </summary>
        async Task ActiveTake()
        {
            await RecordTake(() => timeline = Timeline());
            ShortcutsManager.instance.SetShortcutsPreset(Studio.Tests.Managers.ShippedAssetTests.Preset("Windows"));
            StudioUIManager.uiContextManager.SetMainStudioCanvas(MainStudioCanvas.Scene);
        }

        /// <summary>
        /// A tick after each change lets one frame read the key down and the next read it up.
        /// Without the first tick, the press and the release would fall in the same frame.
        /// </summary>
        static void Press(Key key)
        {
            Keyboard.current[key].SetPressed(true);
            PlayerLoop.Tick();
            Keyboard.current[key].SetPressed(false);
            PlayerLoop.Tick();
        }

        /// <summary>
        /// Only the first three grid labels are compared, so whole-second labels 0, 1 and 2 are
        /// expected at the start of the ruler, however many labels follow.
        /// </summary>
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

        /// <summary>
        /// The take starts fully zoomed out, so zooming out is disabled. Equals zooms in and Minus
        /// zooms out, and the percentage must come back to its starting value within three
        /// decimals.
        /// </summary>
        [Fact]
        public async Task Zooming_in_with_its_key_shows_less_of_the_take_and_out_gives_it_back()
        {
            await ActiveTake();
            var whole = timeline.ZoomLevelPercentage;
            Assert.True(timeline.CanZoomIn);
            Assert.False(timeline.CanZoomOut);

            Press(Key.Equals);
            Assert.True(timeline.ZoomLevelPercentage < whole);
            Assert.True(timeline.CanZoomOut);
            Press(Key.Minus);

            Assert.Equal(whole, timeline.ZoomLevelPercentage, 3);
        }

        [Fact]
        public async Task The_play_range_start_key_starts_the_take_s_play_range_at_the_playhead_but_never_after_its_end()
        {
            await ActiveTake();
            ActiveScene.worldAnimatorController.GoTo(new TimeLong(0.5));
            // The tick lets the timeline take up the new playhead time before the key press reads
            // it.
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
    
        /// <summary>
        /// Applies the pixel delta on x only, through begin, drag and end in that order, then ticks
        /// so the released edit is applied.
        /// </summary>
        static void Drag(Component handle, float pixels)
        {
            var pointer = new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left, delta = new Vector2(pixels, 0) };
            ((IBeginDragHandler)handle).OnBeginDrag(pointer);
            ((IDragHandler)handle).OnDrag(pointer);
            ((IEndDragHandler)handle).OnEndDrag(pointer);
            PlayerLoop.Tick();
        }

        /// <summary>
        /// The numbers imply 200 pixels per second in this view. Dragging +100 px moves the layer
        /// start from 0 to 0.5 s, which shifts the end from 2.0 to 2.5 s. Dragging the right edge
        /// by -50 px then trims the end to 2.25 s.
        /// </summary>
        [Fact]
        public async Task Dragging_a_layer_bar_moves_the_layer_in_time_and_dragging_its_right_edge_trims_it()
        {
            await ActiveTake();
            var layer = Take.GetClips().Single().GetLayers().Single();
            var entry = timeline.GetComponentInChildren<LACSLayerEntry>();

            Drag(entry.GetComponentInChildren<TimelineBarRectDragableObject>(), 100);
            Assert.Equal(0.5, layer.range.start.GetSeconds(), 2);
            // Action time at the new start is still 0, so the drag shifted the layer instead of
            // cutting into its action.
            Assert.Equal(0, layer.ToActionTime(layer.range.start).GetSeconds(), 2);
            Drag(entry.GetComponentsInChildren<TimelineBarRectResizeHandlerBase>().Single(h => h.type == ResizeType.Right), -50);

            Assert.Equal(2.25, ((BaseTimeActionLayer)layer).range.end.GetSeconds(), 2);
            // The first Undo reverts the trim and gives back the 2.5 s end left by the move. The
            // second reverts the move, after which layer time 0.5 maps to action time 0.5 again.
            ActiveScene.Undo();
            Assert.Equal(2.5, layer.range.end.GetSeconds(), 2);
            ActiveScene.Undo();
            Assert.Equal((0f, 0.5f), (layer.range.start.GetSeconds(), layer.ToActionTime(new TimeLong(0.5)).GetSeconds()));
            // Redo reapplies only the move, so the layer start again maps to action time 0.
            ActiveScene.Redo();
            Assert.Equal(0, layer.ToActionTime(layer.range.start).GetSeconds(), 2);
        }
    
        /// <summary>
        /// The click is offset from the lane rect's position by 200 px minus half its width, which
        /// puts it 200 px from the left edge, at about 1 s. The lock is expected to hold at 1.05 s.
        /// A second click on the same spot falls inside that lock and must leave the key count
        /// unchanged.
        /// </summary>
        [Fact]
        public async Task Clicking_an_empty_foot_lane_adds_a_foot_lock_there_but_not_inside_one()
        {
            await ActiveTake();
            Take.GetClips().OfType<Entities.Animation.AnimationClip>().Single().GetLayers().First().action.constraints.Add(new Entities.Animation.Constraints.LocomotionConstraint()); // detection, as a recorded take has: an edit is kept
            // The left-foot lane is found by reading its private _foot field.
            var lane = timeline.GetComponentsInChildren<FootLocomotionEntryManager>().Single(m => Scene.Get<Foot>(m, "_foot") == Foot.Left);
            var rect = (RectTransform)lane.transform;
            var click = new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left, position = (Vector2)rect.position + new Vector2(200 - rect.rect.width / 2, 0) };

            lane.OnPointerClick(click);
            PlayerLoop.Tick();
            // The left lock curve reads 1 at 1.05 s, and its key count is stored to show that the
            // repeat click adds nothing.
            Assert.Equal(1f, FootLocks.leftFootLock.Evaluate(new TimeLong(1.05)));
            var keys = FootLocks.leftFootLock.keyCount;
            Assert.Single(lane.GetComponentsInChildren<LocomotionSegmentEntry>());
            lane.OnPointerClick(click);

            Assert.Equal(keys, FootLocks.leftFootLock.keyCount);
        }
    
        /// <summary>
        /// The warning is checked after RenameClipGroup, not directly after the option changes.
        /// With BVH and no body skeleton, nothing is left to export, which produces the skeleton
        /// warning text.
        /// </summary>
        [Fact]
        public async Task The_take_s_export_row_warns_when_the_options_leave_nothing_to_export_and_its_remove_button_deselects_it()
        {
            await ActiveTake();
            var clip = Presenter.ClipHandler.GetSceneItem(Take);
            clip.SetIsSelectedForExport(true);
            var row = View.Create<ExportClipEntry>();
            row.InitializeData(clip);
            Assert.False(row.ShowWarning);
            var options = StudioRuntimeUnity.playerPrefs.ExportOptions;
            options.Format = EntitiesExporters.Export.ExportFormats.BVH;
            options.ExportBodySkeleton = false;
            ActiveScene.RenameClipGroup((Entities.Animation.ClipPlayer.ClipGroup)Take, "Walk");
            Assert.True(row.ShowWarning);
            Assert.Equal("Choose the body skeleton to export.", row.WarningText);

            // A separate Button with RemoveClipFromExports as its listener carries the click,
            // which must clear the clip's export selection.
            var remove = View.Create<UnityEngine.UI.Button>();
            remove.onClick.AddListener(row.RemoveClipFromExports);
            Scene.Click(remove);
            Assert.False(clip.IsSelectedForExport);
        }

        /// <summary>
        /// Holds left Alt through one tick with the given vertical scroll, then releases Alt and
        /// ticks again, so each call is one alt-scroll frame.
        /// </summary>
        static void AltScroll(float y)
        {
            Keyboard.current[Key.LeftAlt].SetPressed(true);
            Mouse.current.scroll.SetValue(new Vector2(0, y));
            PlayerLoop.Tick();
            Keyboard.current[Key.LeftAlt].SetPressed(false);
            PlayerLoop.Tick();
        }

        /// <summary>
        /// The slider spans the 2 s shown, so 0.5 gives 1.0 s and 0.75 gives 1.5 s. Alt-scroll
        /// steps only after the pointer has entered the timeline, moving one 1/60 s frame per
        /// notch. Scrolling back returns the time to 1.5 s and the slider to 0.75.
        /// </summary>
        [Fact]
        public async Task Grabbing_the_playhead_pauses_the_take_dragging_it_scrubs_and_alt_scrolling_over_the_timeline_steps_a_frame()
        {
            await ActiveTake();
            var animator = ActiveScene.worldAnimatorController;
            var head = timeline.GetComponentInChildren<LACSPlayHead>();
            var slider = head.GetComponentInChildren<Slider>();
            animator.Play();
            PlayerLoop.Tick();

            // Clicking the playhead must pause the playback started just above.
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

        /// <summary>
        /// The left visible-area controller and its right resize handle are reached through private
        /// fields. Dragging 100 px moves the play range start to 0.5 s only on release and pulls
        /// the playhead from 0 to 0.5 s. One Undo puts the start back at 0.
        /// </summary>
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
