/*
 * Tests CenterPanel keyboard shortcuts against the open scene's history. The panel is created in
 * BeforeSceneOpens. A rename is undone, then redone with the platform's redo chord. Mod+Shift+P
 * turns off the panel's presentation-mode hiding.
 */
using System.Threading.Tasks;
using Assets.Studio2.Scripts.Views.CenterPanelView;
using GarmeDor.models.assets;
using UnityEngine.InputSystem;
using Xunit;

namespace Studio.Tests.UI
{
    public class CenterPanelTests : UiTestBase
    {
        CenterPanel panel;

        protected override void BeforeSceneOpens() => panel = View.Create<CenterPanel>();

        [Fact]
        public async Task Undo_and_redo_keys_step_the_open_scenes_history_and_the_presentation_key_hides_the_panel()
        {
            await OpenScene();
            var actor = await ActiveScene.CreateDefaultAsset(RmpAssetType.Person);
            string name = actor.name;
            ActiveScene.RenameEntity(actor, "Bob");
            // With no clip active, the panel shows the literal text "No Active clip".
            Assert.Equal("No Active clip", panel.ActiveClipName);

            Press(Mod, Key.Z);
            Assert.Equal(name, actor.name);
            // Redo is Mod+Y on Windows and Mod+Shift+Z elsewhere.
            if (System.OperatingSystem.IsWindows()) Press(Mod, Key.Y); else Press(Mod, Key.LeftShift, Key.Z);
            Assert.Equal("Bob", actor.name);
            Assert.True(panel.HideInPresentationMode);
            Press(Mod, Key.LeftShift, Key.P);
            Assert.False(panel.HideInPresentationMode);
        }
    }
}
