/*
 * Tests the Fill segment item of the left foot lane's context menu. A left click adds a lock
 * first. Each fill is then requested by right-clicking the lane at a given time and running the
 * menu item, and the lane's segments and the foot-lock curve are checked after each one.
 */
using System.Linq;
using System.Threading.Tasks;
using Assets.Studio2.Scripts.Views.SceneView.UI.LACS.LACSTimeline;
using EntityTypes;
using Studio2.Scripts.Views.ContextMenuView;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace Studio.Tests.Timeline
{
    public class FootLockFillTests : TimelineTestBase
    {
        [Fact]
        public async Task Fill_segment_on_the_foot_lane_before_a_lock_locks_the_foot_from_the_start_up_to_it_but_not_inside_it()
        {
            ContextMenuPanel menu = null;
            LacsTimelineView timeline = null;
            await RecordTake(() => { menu = Built<ContextMenuPanel>(); timeline = Timeline(); });
            // The detector is added to the layer before the lane is used, as a recorded take's
            // layer has one.
            Take.GetClips().Single().GetLayers().Single().action.constraints.Add(new Entities.Animation.Constraints.LocomotionConstraint());
            var lane = timeline.GetComponentsInChildren<FootLocomotionEntryManager>().Single(m => Scene.Get<Foot>(m, "_foot") == Foot.Left);
            var rect = (RectTransform)lane.transform;
            // Times map to lane pixels at 200 per second from the lane's left edge. When the pivot
            // is centered, rect.position minus half the width is that edge, so 0.5 s lands 100 px
            // in and 1 s lands 200 px in.
            void ClickLane(PointerEventData.InputButton button, float seconds) => lane.OnPointerClick(new PointerEventData(EventSystem.current)
                { button = button, position = (Vector2)rect.position + new Vector2(seconds * 200 - rect.rect.width / 2, 0) });
            void Fill(float seconds)
            {
                ClickLane(PointerEventData.InputButton.Right, seconds);
                menu.MenuItems.Single(i => i.Title == "Fill segment").Action();
                PlayerLoop.Tick();
            }
            ClickLane(PointerEventData.InputButton.Left, 1f); // a lock 1-1.5 s
            PlayerLoop.Tick();

            // Assert.Single also checks that the lane holds exactly one segment, so a fill must
            // merge with the lock rather than add a second segment.
            double Start() => Assert.Single(lane.GetComponentsInChildren<LocomotionSegmentEntry>()).value.segmentRange.start.GetSeconds();

            Fill(1.2f); // inside the lock: nothing to fill
            Assert.Equal(1.0, Start(), 3);
            // From 0.5 s the fill runs back to the start of the take. The segment then spans 0 to
            // 1.5 s: its start is 0, the curve's last key stays at 1.5 s, and the foot is locked
            // at 1 s.
            Fill(0.5f);

            Assert.Equal(0.0, Start(), 3);
            Assert.Equal(1.5, FootLocks.leftFootLock.GetKeyTime(FootLocks.leftFootLock.keyCount - 1).GetSeconds(), 3);
            Assert.Equal(1f, FootLocks.leftFootLock.Evaluate(new TimeLong(1.0)));
        }
    }
}
