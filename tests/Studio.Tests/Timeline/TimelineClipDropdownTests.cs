/*
 * Tests the timeline's clip dropdown with a take that holds three ActorClips. Two clips are bound
 * to the base class's actor and one to a new random guid. The dropdown panel and timeline are
 * built before the scene opens, and the timeline's dropdown field is hooked to the generic
 * dropdown panel identity. The multi-clip take is then registered, created and made active. The
 * local Choose helper opens the dropdown, picks the single entry whose display name starts with a
 * given prefix, and ticks after each step. Picking the clip whose actor is not in the scene leaves
 * the shown clip unchanged.
 */
using System.Linq;
using System.Threading.Tasks;
using Assets.Studio2.Scripts.UI.Dropdowns.GenericDropdown;
using Assets.Studio2.Scripts.Views.SceneView.UI.LACS.LACSTimeline;
using Entities.Animation;
using Entities.Animation.Actions;
using Entities.Animation.Layers;
using Entities.Animation.ClipPlayer;
using AnimationClip = Entities.Animation.AnimationClip;
using EntityTypes;
using Studio.Scripts.Jalvorix.UI.Panels.FloatingPanels;
using Jalvorix.Smartsuit.Studio;
using StudioRuntimes;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Studio.Tests.Timeline
{
    public class TimelineClipDropdownTests : TimelineTestBase
    {
        [Fact]
        public async Task Choosing_another_clip_of_a_multi_clip_take_in_the_timeline_s_dropdown_makes_it_the_shown_clip_unless_its_actor_is_missing()
        {
            GenericDropdownPanel dropdown = null;
            LacsTimelineView timeline = null;
            await RecordTake(() =>
            {
                dropdown = DropdownPanel();
                timeline = Timeline();
                var field = Scene.Get<GenericDropdownField>(timeline, "_clipSelectionDropdown");
                // The hook is added by hand and given the generic dropdown identity, so the
                // field's open request is tied to that floating panel; Choose then looks for
                // entries under the dropdown built just above.
                field.hookRequest = field.gameObject.AddComponent<FloatingPanelHookOnRequest>();
                field.hookRequest.identity = FloatingPanelIdentity.GENERIC_DROPDOWN_PANEL;
            });
            var clips = new[] { "First", "Second", "Orphan" }.Select(n => new ActorClip(n, n == "Orphan" ? System.Guid.NewGuid() : Actor.guid)).ToList(); // Orphan's actor is not in the scene
            // Each clip gets the same Suit-role body layer that RecordTake uses, here holding an
            // empty TimeAction.
            foreach (var clip in clips) clip.AddLayer(new TimeActionInstanceLayer(new TimeAction(), TimeLong.zero, null, "Body") { role = ActorClip.LayerRole.Suit });
            var take = new ClipGroup("Two clips", clips.Cast<AnimationClip>().ToList());
            // This follows RecordTake's order: register the clip player, create every clip, tick,
            // set the active clip, then tick again.
            ActiveScene.world.AddClipPlayer(take);
            foreach (var clip in clips) await ActiveScene.CreateClip(clip);
            PlayerLoop.Tick();
            ActiveScene.SetActiveClip(take);
            PlayerLoop.Tick();
            // StartsWith is used because the shown name only needs to begin with the clip name.
            Assert.StartsWith("First", timeline.SelectedClipName);

            void Choose(string clip)
            {
                Scene.Get<GenericDropdownField>(timeline, "_clipSelectionDropdown").RequestOpenDropdown();
                PlayerLoop.Tick();
                // Single throws unless exactly one entry with a value matches the prefix. A prefix
                // shared by two clips, or no match at all, therefore fails the test here.
                dropdown.GetComponentsInChildren<DropdownSelectionEntry>().Single(e => e.value != null && e.displayName.StartsWith(clip)).RequestSelect();
                PlayerLoop.Tick();
            }

            Choose("Second");
            Assert.StartsWith("Second", timeline.SelectedClipName);
            // Orphan's actor guid was newly generated and has no entity in the scene, so the
            // choice is not applied and Second stays shown.
            Choose("Orphan");
            Assert.StartsWith("Second", timeline.SelectedClipName);
        }
    }
}
