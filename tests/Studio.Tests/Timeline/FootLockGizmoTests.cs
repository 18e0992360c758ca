/*
 * Checks the foot-lock gizmos drawn for a take's layer. RecordedTake records two seconds from an
 * actor paired with a bare suit entity and returns the take's only layer row. The first fact
 * compares the gizmos with the foot's position, shortens the left lock by dragging its edge, and
 * hides the gizmos from the row. The second fact records without an actor and counts exceptions
 * coming from the gizmo drawer. Gizmos are read from GizmoDrawer's CurrentGizmos, imported
 * statically.
 */
using System.Linq;
using System.Threading.Tasks;
using Assets.Studio2.Scripts.Views.SceneView.UI.LACS.LACSTimeline;
using Assets.Studio2.Scripts.Views.SceneView.UI.LACS.LACSTimeline.LocomotionFilter;
using Entities;
using Entities.Components;
using Entities.Components.LiveInput;
using EntityTypes;
using Studio2.Scripts.Views.SceneView.UI.LACS.LACSTimeline.DragResizeBarLogic;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;
using static GizmoDrawer;

namespace Studio.Tests.Timeline
{
    public class FootLockGizmoTests : TimelineTestBase
    {
        LacsTimelineView timeline;

        /// <summary>A two-second take recorded from the actor standing on its suit (both feet locked throughout), made active on the timeline.</summary>
        async Task<LACSLayerNameEntry> RecordedTake()
        {
            await RecordTake(() => timeline = Timeline());
            // A suit entity with a body capture component but no device behind it is enough to
            // record from; the actor's NewtonComponent is paired with it before recording starts.
            var suit = new Entity("Suit");
            ActiveScene.world.Add(suit);
            Actor.GetComponentInChildren<NewtonComponent>().Pair(suit.AddComponent<BodyCaptureComponent>());
            var animator = ActiveScene.worldAnimatorController;
            // Record must report true; StopRecording at 2 s closes the take.
            Assert.True(await animator.Record(TimeLong.zero, "Walk", null));
            await animator.StopRecording(new TimeLong(2.0), null, false, true);
            PlayerLoop.Tick();
            return Object.FindObjectsOfType<LACSLayerNameEntry>().Single();
        }

        [Fact]
        public async Task The_take_s_foot_locks_show_under_the_feet_follow_a_shortened_lock_and_the_row_s_button_hides_them()
        {
            var row = await RecordedTake();
            // The foot's position is read before the tick that draws the gizmos. The left gizmo
            // must then sit at the foot's X, at a height of 0.003.
            var leftFoot = Actor.GetComponentInChildren<HumanoidComponent>().GetBoneEntity(EntityTypes.Animation.HumanBodyBone.LeftFoot).transform.position;
            PlayerLoop.Tick();
            Assert.Equal(new[] { "foot-lock-gizmo-left", "foot-lock-gizmo-right" }, CurrentGizmos.Keys.OrderBy(k => k));
            var left = CurrentGizmos["foot-lock-gizmo-left"];
            Assert.Equal((Shape.FootLeft, leftFoot.X, 0.003f), (left.shape, left.start.x, left.start.y));

            var lane = timeline.GetComponentsInChildren<FootLocomotionEntryManager>().Single(m => Scene.Get<Foot>(m, "_foot") == Foot.Left);
            var edge = lane.GetComponentInChildren<LocomotionSegmentEntry>().GetComponentsInChildren<TimelineBarRectResizeHandlerBase>().Single(h => h.type == ResizeType.Right);
            // A -200 px drag at 200 px a second moves the left lock's end back by 1 s, from 2 s to
            // 1 s.
            var pointer = new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left, delta = new Vector2(-200, 0) };
            edge.OnBeginDrag(pointer);
            edge.OnDrag(pointer);
            edge.OnEndDrag(pointer);
            // Playback moves to 1.5 s, past the shortened left lock's end, and the assert checks
            // the shapes both gizmos report there.
            ActiveScene.worldAnimatorController.GoTo(new TimeLong(1.5));
            PlayerLoop.Tick();
            Assert.Equal((Shape.FootRight, Shape.FootLeft), (CurrentGizmos["foot-lock-gizmo-left"].shape, CurrentGizmos["foot-lock-gizmo-right"].shape));

            // The row's button hides both gizmos; the tick lets the drawer redraw before
            // CurrentGizmos is checked.
            row.FootGizmosButtonClicked();
            PlayerLoop.Tick();
            Assert.Empty(CurrentGizmos);
        }

        [Fact]
        public async Task A_take_whose_foot_locks_have_no_actor_to_stand_on_draws_no_gizmos_and_raises_no_error()
        {
            var errors = 0;
            // Counts only logged exceptions whose stack trace names the gizmo drawer controller,
            // so other errors during the take do not fail the fact.
            Application.LogCallback count = (_, stack, type) => { if (type == LogType.Exception && stack.Contains(nameof(LocomotionFootGizmosDrawerController))) errors++; };
            Application.logMessageReceived += count;
            await RecordTake(() => Timeline()); // a layer with foot locks but no actor as its target
            // The foot-lock constraint is forced active, so the drawer runs its frames with no
            // actor to draw on.
            FootLocks.isConstraintActive = true;
            PlayerLoop.RunFrames(2);
            // The handler is removed before the asserts, so a failing assert does not leave it
            // attached to the static log event.
            Application.logMessageReceived -= count;

            Assert.Empty(CurrentGizmos);
            Assert.Equal(0, errors);
        }
    }
}
