/*
 * Checks that a scene history entry takes the scene back to just after its command and shows its
 * text. The scene is built without a runtime over a world with one entity renamed twice.
 */
using System;
using Assets.Studio2.Scripts.Views.SceneView.RightPanel.SceneHistory;
using Entities;
using Entities.Persistence;
using GarmeDor.models;
using Serilog;
using Studio.Tests.Support;
using StudioRuntimes;
using StudioRuntimes.Managers;
using Xunit;

namespace Studio.Tests.Timeline
{
    public class SceneHistoryEntryTests : UnityScene
    {
        [Fact]
        public void Clicking_an_earlier_history_entry_goes_back_to_just_after_it_and_the_entry_shows_its_edit()
        {
            var world = new World();
            var actor = new Entity("Actor");
            world.Add(actor);
            var scene = new StudioScene(Log.Logger, null, new RmpScene { name = "Scene" }, world, null);
            scene.RenameEntity(actor, "Bob");
            scene.RenameEntity(actor, "Alice");
            var entry = Create<SceneHistoryEntry>();
            // Command 0 is the rename to Bob.
            entry.InitializeData(scene.SceneCommands[0]);

            // RefreshUI(true) shows the command name in bold.
            entry.RefreshUI(true);
            Assert.Equal("<b>RenameEntity</b>", entry.EntryText);
            entry.InvokeEntryAction();

            Assert.Equal("Bob", actor.name);
            // The rename to Alice is undone and left for redo.
            Assert.True(scene.SceneCommands[1].IsRedoable);
        }

        [Fact]
        public void An_entry_without_an_action_refuses_the_click()
        {
            var entry = Create<SceneHistoryEntry>();
            // A command with no action behind it.
            entry.InitializeData(new StudioSceneCommand("Imported", DateTime.Now, null));

            Assert.Throws<NotImplementedException>(entry.InvokeEntryAction);
        }
    }
}
