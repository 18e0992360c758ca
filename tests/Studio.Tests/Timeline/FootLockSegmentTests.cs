/*
 * Tests the left foot lane's lock segments. TakeWithALeftLock adds the detector, finds the left
 * lane and clicks it 200 px from its left edge, which at 200 px a second makes a lock from 1 s to
 * 1.5 s. Choose opens a segment's context menu with a right click and runs one item by its title.
 * Locks reads the lane's current segments. The lane and menu fields are set by the helper, so the
 * helper runs before either of the others.
 */
using System.Linq;
using System.Threading.Tasks;
using Assets.Studio2.Scripts.Views.SceneView.UI.LACS.LACSTimeline;
using EntityTypes;
using Studio2.Scripts.Views.ContextMenuView;
using Studio2.Scripts.Views.SceneView.UI.LACS.LACSTimeline.DragResizeBarLogic;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace Studio.Tests.Timeline
{
    public class FootLockSegmentTests : TimelineTestBase
    {
        ContextMenuPanel menu;
        FootLocomotionEntryManager lane;

        /// <summary>The take with foot-lock detection (as a recorded one has, so edits are kept) and a left lock added by clicking its lane at 1 s.</summary>
        async Task<LocomotionSegmentEntry> TakeWithALeftLock()
        {
            LacsTimelineView timeline = null;
            await RecordTake(() => { menu = Built<ContextMenuPanel>(); timeline = Timeline(); });
            Take.GetClips().Single().GetLayers().Single().action.constraints.Add(new Entities.Animation.Constraints.LocomotionConstraint());
            lane = timeline.GetComponentsInChildren<FootLocomotionEntryManager>().Single(m => Scene.Get<Foot>(m, "_foot") == Foot.Left);
            var rect = (RectTransform)lane.transform;
            // 200 px from the left edge is 1 s; when the pivot is centered, rect.position minus
            // half the width is that edge.
            lane.OnPointerClick(new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left, position = (Vector2)rect.position + new Vector2(200 - rect.rect.width / 2, 0) });
            PlayerLoop.Tick();
            return Assert.Single(lane.GetComponentsInChildren<LocomotionSegmentEntry>());
        }

        void Choose(LocomotionSegmentEntry segment, string item)
        {
            // The right click goes to the segment's own context-menu component, which fills the
            // shared menu panel whose items are searched next.
            segment.GetComponentInChildren<RightClickContextMenu>().OnPointerClick(new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Right });
            menu.MenuItems.Single(i => i.Title == item).Action();
            // The tick lets the lane rebuild its segment entries before Locks is read.
            PlayerLoop.Tick();
        }

        LocomotionSegmentEntry[] Locks() => lane.GetComponentsInChildren<LocomotionSegmentEntry>();

        [Fact]
        public async Task A_foot_lock_s_menu_splits_it_in_two_undoably_and_removes_it()
        {
            var segment = await TakeWithALeftLock(); // 1-1.5 s

            Choose(segment, "Split segment");
            Assert.Equal(2, Locks().Length);
            // Both halves of the split still lock the foot, at 1.1 s and at 1.4 s.
            Assert.Equal((1f, 1f), (FootLocks.leftFootLock.Evaluate(new TimeLong(1.1)), FootLocks.leftFootLock.Evaluate(new TimeLong(1.4))));
            ActiveScene.Undo();
            // After the undo the lane needs a frame to show the single lock again, which is then
            // removed through the same menu.
            PlayerLoop.Tick();
            Choose(Assert.Single(Locks()), "Remove segment");

            Assert.Empty(Locks());
            Assert.Equal(0f, FootLocks.leftFootLock.Evaluate(new TimeLong(1.2)));
        }

        [Fact]
        public async Task Dragging_a_foot_lock_s_end_scrubs_to_it_and_lengthens_the_lock_on_release()
        {
            var segment = await TakeWithALeftLock(); // 1-1.5 s
            var edge = segment.GetComponentsInChildren<TimelineBarRectResizeHandlerBase>().Single(h => h.type == ResizeType.Right);
            // A delta of 60 px is 0.3 s at 200 px a second, which moves the lock's end from 1.5 s
            // to 1.8 s.
            var pointer = new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left, delta = new Vector2(60, 0) };

            edge.OnBeginDrag(pointer);
            edge.OnDrag(pointer);
            Assert.Equal(1.8, ActiveScene.worldAnimatorController.currentTime.GetSeconds(), 4); // 60 pixels at 200 a second
            // While dragging, only the playhead moves; the curve at 1.7 s stays unlocked until the
            // drag ends.
            Assert.Equal(0f, FootLocks.leftFootLock.Evaluate(new TimeLong(1.7)));
            edge.OnEndDrag(pointer);
            PlayerLoop.Tick();

            Assert.Equal(1f, FootLocks.leftFootLock.Evaluate(new TimeLong(1.7)));
            Assert.Equal(1.8, Assert.Single(Locks()).value.segmentRange.end.GetSeconds(), 4);
            // Undo takes back the lengthening as one step, so 1.7 s is unlocked again.
            ActiveScene.Undo();
            Assert.Equal(0f, FootLocks.leftFootLock.Evaluate(new TimeLong(1.7)));
        }
    }
}
