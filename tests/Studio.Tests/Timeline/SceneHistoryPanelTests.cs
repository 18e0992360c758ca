/*
 * Lists the scene's edits in the history panel and steps through them with undo and redo buttons.
 * The current entry is shown in bold, so after an undo the bold moves from the last entry to the
 * one before it.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Assets.Studio2.Scripts.Views.SceneView.RightPanel.SceneHistory;
using GarmeDor.models.assets;
using Studio.Tests.Support;
using UnityEngine.UI;
using Xunit;

namespace Studio.Tests.Timeline
{
    public class SceneHistoryPanelTests : SceneTestBase
    {
        [Fact]
        public async Task The_history_lists_the_scene_s_edits_and_the_undo_and_redo_buttons_step_through_them()
        {
            SceneHistoryPanel panel = null;
            await OpenScene(() =>
            {
                panel = View.Create<SceneHistoryPanel>(p => Scene.Set(p.GetComponentInChildren<SceneHistoryInstancer>(true), "prefabSource", View.Prefab<SceneHistoryEntry>().gameObject));
                // Before the scene has opened, nothing can be undone and UndoLatest throws.
                Assert.False(panel.CanUndo);
                Assert.Throws<NullReferenceException>(panel.UndoLatest);
            });
            var (undo, redo) = (View.Create<Button>(), View.Create<Button>());
            undo.onClick.AddListener(panel.UndoLatest);
            redo.onClick.AddListener(panel.RedoLatest);
            var actor = await ActiveScene.CreateDefaultAsset(RmpAssetType.Person);
            ActiveScene.RenameEntity(actor, "Bob");
            ActiveScene.RenameEntity(actor, "Alice");
            UnityEngine.PlayerLoop.RunFrames(2);
            var entries = panel.GetComponentsInChildren<SceneHistoryEntry>();
            // Only the two renames at the end are checked; entries listed before them are not.
            Assert.Equal(new[] { "RenameEntity", "<b>RenameEntity</b>" }, entries.Select(e => e.EntryText).TakeLast(2));

            Scene.Click(undo);
            Assert.Equal("Bob", actor.name);
            Assert.Equal("<b>RenameEntity</b>", entries[^2].EntryText);
            Assert.True(panel.CanRedo);
            Scene.Click(redo);

            Assert.Equal("Alice", actor.name);
            Assert.False(panel.CanRedo);
        }
    }
}
