/*
 * Drives the character import panel end to end. The Character section's add button opens the
 * panel, and a file path is fed through Console input ahead of each import click. A real FBX is
 * produced first by exporting a small world holding a Robot entity, a Hips child and a wave clip.
 * Next to it sits a text file that only has the .fbx extension. The bad file must fail without
 * adding a row, while the exported one must add a Robot character, visualized in 3D, that Undo
 * removes again.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Assets.Studio2.Scripts.Views.Entities3DView;
using Assets.Studio2.Scripts.Views.SceneView.Entries;
using Assets.Studio2.Scripts.Views.SceneView.Import.ImportCharacter;
using Entities;
using Entities.Animation;
using Entities.Animation.Actions;
using Entities.Animation.ClipPlayer;
using Entities.Animation.Layers;
using Entities.Persistence;
using EntitiesExporters.Export;
using EntityTypes;
using StudioRuntimes.Utilities;
using Xunit;

namespace Studio.Tests.SceneView
{
    public class ImportCharacterTests : OutlinerTestBase
    {
        [Fact]
        public async Task The_characters_plus_opens_the_import_panel_that_imports_an_FBX_Studio_exported_as_a_character_but_not_another_file()
        {
            await OpenScene();
            var panel = View.Create<ImportCharacterPanel>();
            // The import button and the state text are fetched from the panel by their field
            // names.
            var (button, state) = (Scene.Get<UnityEngine.UI.Button>(panel, "_importButton"), Scene.Get<TMPro.TMP_Text>(panel, "_stateText"));
            var dir = Directory.CreateTempSubdirectory("studio-import-").FullName;
            var source = new World();
            var robot = new Entity("Robot");
            new Entity("Hips").SetParent(robot);
            source.Add(robot);
            var clip = new AnimationClip("wave", robot.guid);
            clip.AddLayer(new TimeActionInstanceLayer(new TimeAction(), TimeLong.zero));
            source.AddClipPlayer(new ClipGroup("wave", new[] { clip }));
            var fbx = ClipExporter.Export(source, new ExportTask { ExportDirectory = dir, FileName = "robot", ClipGuidsToExport = new[] { source.clipPlayers[0].guid },
                Options = new ExportOptions { Format = ExportFormats.FBX } })[0];
            File.WriteAllText(Path.Combine(dir, "notes.fbx"), "not an FBX");

            Sections[SceneElementType.Character].RaiseOnAddButtonPressed();
            Assert.True(panel.IsVisible);
            // Each click is preceded by Console.SetIn with the path that import attempt should
            // use.
            Console.SetIn(new StringReader(Path.Combine(dir, "notes.fbx")));
            Click(button);
            // Waiting for the button to become interactable again marks the end of the failed
            // attempt before its message is read.
            await Until(() => button.interactable);
            Assert.StartsWith("Failed: ", state.text);
            Assert.Empty(Rows<SceneOutlinerCharacterEntry>(SceneElementType.Character));

            Console.SetIn(new StringReader(fbx));
            Click(button);
            // A close attempt while the import is running must leave the panel open. The panel
            // then closes by itself once the import finishes.
            panel.TryClosingFloatingPanel();
            Assert.True(panel.IsVisible);
            await Until(() => !panel.IsVisible);
            Assert.False(panel.IsVisible);
            Assert.Equal("Robot", Rows<SceneOutlinerCharacterEntry>(SceneElementType.Character).Single().displayName);
            Assert.NotNull(EntityVisualizer.Instance.FindVisualizedEntity(ActiveScene.world.RootEntities.Single(e => e.name == "Robot")));
            ActiveScene.Undo();
            UnityEngine.PlayerLoop.Tick();
            Assert.Empty(Rows<SceneOutlinerCharacterEntry>(SceneElementType.Character));
            Directory.Delete(dir, true);
        }
    }
}
