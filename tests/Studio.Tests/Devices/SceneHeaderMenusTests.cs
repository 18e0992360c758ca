/*
 * Checks the scene header bar for a selected actor through the left-click context menu it opens.
 * The pairing menu lists the suit and a left glove, pairs the glove, ticks both, unpairs all, and
 * is disabled while recording. The retargeting menu is disabled without characters and retargets
 * to the one picked. The visibility menu sets the actor to ghosted. Open clicks a bar button and
 * returns the menu's titles, and Pick selects one of them.
 */
using System.Linq;
using System.Threading.Tasks;
using Assets.Studio2.Scripts.Views.HelpAndSupportView.KeyboardShortcuts;
using Entities.Components;
using Entities.Components.Animation;
using Entities.Helper;
using Entities.Helper.Enums;
using GarmeDor.models.assets;
using Studio2.Scripts.Views.ContextMenuView;
using Studio2.Scripts.Views.SceneView.UI.SceneHeader;
using Stubs.DeviceService;
using UnityEngine;
using Xunit;

namespace Studio.Tests.Devices
{
    /// <summary>The scene header's bar for the selected actor: its pairing, retargeting and visibility menus.</summary>
    public class SceneHeaderMenusTests : DevicesTestBase
    {
        SceneHeaderContextualMenuController header;
        LeftClickContextMenuPanel menu;

        /// <summary>
        /// Runs before Start(openScene: true) opens the scene, so the header and menu panel exist
        /// by the time the actor is created and selected.
        /// </summary>
        protected override void BeforeSceneOpens()
        {
            base.BeforeSceneOpens();
            // The menu manager clones ContextMenuViewEntry from a prefab, and each entry's
            // ShortcutKeysManager clones KeyEntry from its own. Both templates live under the
            // inactive assets object.
            menu = View.Create<LeftClickContextMenuPanel>(p => Scene.Set(p.GetComponentInChildren<ContextMenuViewManager>(true), "prefabSource", Prefab<ContextMenuViewEntry>(
                e => Scene.Set(e.GetComponentInChildren<ShortcutKeysManager>(true), "prefabSource", Prefab<KeyEntry>().gameObject)).gameObject));
            header = View.Create<SceneHeaderContextualMenuController>();
        }

        /// <summary>Clicks the bar's button of that menu; the titles it shows.</summary>
        string[] Open(string button)
        {
            // The button is the header's private LeftClickContextMenu field with this name. A
            // renamed field makes this lookup fail.
            Click(Scene.Get<LeftClickContextMenu>(header, button));
            return menu.GetComponentsInChildren<ContextMenuViewEntry>().Select(e => e.Title).ToArray();
        }

        /// <summary>Picks the open menu's item whose title starts so (a device's title ends in its id).</summary>
        void Pick(string title)
        {
            // Single throws if no title, or more than one title, starts with the text given. The
            // frame tick lets the selection apply before the test asserts.
            menu.GetComponentsInChildren<ContextMenuViewEntry>().Single(e => e.Title.StartsWith(title)).SelectEntry();
            PlayerLoop.Tick();
        }

        [Fact]
        public async Task The_pairing_menu_pairs_a_glove_to_the_selected_actor_and_unpairs_all_but_is_off_while_recording()
        {
            var (actor, _) = await PairedSelectedActor();
            Connect(SimulatedDeviceKind.GloveLeft, "Left glove", usb: false);
            // One frame lets the header see the new glove before the button state is read.
            PlayerLoop.Tick();
            Assert.True(header.IsPairingButtonEnabled);

            // Splitting at the first " (" drops the device id that follows the name. The check
            // then holds whatever id Connect generated.
            Assert.Equal(new[] { "Suit", "Left glove" }, Open("_liveInputPairingContextMenu").Select(t => t.Split(" (")[0]));
            Assert.True(header.IsPairingPanelOpen);
            Pick("Left glove");
            var newton = actor.GetComponentInChildren<NewtonComponent>();
            Assert.True(newton.TryGetPairedSmartgloveLeft(out _, false));
            Assert.False(menu.IsVisible);
            // The menu is opened again because picking an entry closed it.
            Open("_liveInputPairingContextMenu"); // both ticked now
            // The first two entries are the suit and the glove, both now paired.
            Assert.All(menu.GetComponentsInChildren<ContextMenuViewEntry>().Take(2), e => Assert.True(e.IsSelected));
            Pick("Unpair all devices");
            // After "Unpair all devices", the glove and the suit are both unpaired.
            Assert.False(newton.TryGetPairedSmartgloveLeft(out _, false) || newton.TryGetPairedBodyCapture(out _, false, false));

            // Recording is reset in finally, so a failed assertion doesn't leave the shared UI
            // context recording for later tests.
            StudioUIManager.uiContextManager.SetIsRecording(true);
            try
            {
                Assert.False(header.IsPairingButtonEnabled);
                Assert.Equal("Live input pairing not allowed while recording", header.PairingButtonTooltipText);
            }
            finally { StudioUIManager.uiContextManager.SetIsRecording(false); }
        }

        [Fact]
        public async Task The_retargeting_menu_lists_the_characters_and_retargets_the_actor_to_the_one_picked_but_is_off_with_none()
        {
            await Start(openScene: true);
            var actor = await ActiveScene.CreateDefaultAsset(RmpAssetType.Person);
            Presenter.SelectSceneItem(actor);
            PlayerLoop.Tick();
            Assert.False(header.IsRetargetingButtonEnabled);
            Assert.Equal("No Characters added to the scene", header.RetargetingButtonTooltipText);

            // A character needs HumanoidComponent and AnimatableComponent. Once it is added as a
            // Character scene element, the retargeting button turns on.
            var character = new Entities.Entity("Robot");
            character.AddComponent<HumanoidComponent>();
            character.AddComponent<AnimatableComponent>();
            await ActiveScene.CreateSceneElementEntity(character, RmpAssetType.Character);
            PlayerLoop.Tick();
            Assert.True(header.IsRetargetingButtonEnabled);
            Assert.Equal(new[] { "Robot" }, Open("_retargetingContextMenu"));
            Pick("Robot");
            Assert.True(actor.IsRetargetedToCharacter(out var target) && target == character);
            Assert.False(menu.IsVisible);
            Assert.False(header.IsRetargetingPanelOpen);
        }

        [Fact]
        public async Task The_visibility_menu_ghosts_the_selected_actor()
        {
            await Start(openScene: true);
            var actor = await ActiveScene.CreateDefaultAsset(RmpAssetType.Person);
            Assets.Studio2.Scripts.Views.Entities3DView.EntityVisualizer.Instance.GetEntityGameObject(actor).AddComponent<SkinnedMeshRenderer>(); // the Newton mesh (its resource ships empty here)
            Presenter.SelectSceneItem(actor);
            PlayerLoop.Tick();
            Assert.True(header.IsVisibilityButtonVisible);

            var titles = Open("_visibilityContextMenu");
            Assert.Equal(new[] { "Mesh", "Body only" }, titles.Take(2));
            // Everything after the "Actor" heading is compared as a whole sequence. This checks
            // that each state is listed exactly once and in this order.
            Assert.Equal(new[] { "Shown", "Ghosted", "Hidden", "Mesh hidden" }, titles.SkipWhile(t => t != "Actor").Skip(1)); // each once
            Pick("Ghosted");
            // Picking "Ghosted" sets the actor's visibility state to Semi.
            Assert.Equal(EntityVisibilityState.Semi, actor.GetComponent<AnimatableComponent>().entityVisibilityState);
        }
    }
}
