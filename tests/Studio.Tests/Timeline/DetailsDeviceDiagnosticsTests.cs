/*
 * Checks the device-diagnostics section of the scene-selection details against simulated devices.
 * ActorWithGloves builds the panel, the section and the diagnostics view, selects a new person
 * actor, then connects a suit and two gloves and pairs each of them with that actor. The three
 * facts then read the diagnostics that result. The right glove's firmware is the only input that
 * varies, and that is how the third fact gets a mismatched glove pair. The helper ticks the player
 * loop twice: once so the connected devices exist in the world before they are looked up, and once
 * so the views react to the pairing.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Assets.Studio2.Scripts.Views.SceneView.RightPanel.SceneSelectionDetails;
using Assets.Studio2.Scripts.Views.SceneView.UI.DeviceDiagnostics;
using Entities.Components;
using Entities.Components.LiveInput;
using Stubs.DeviceService;
using StudioRuntimes;
using UnityEngine;
using Xunit;

namespace Studio.Tests.Timeline
{
    /// <summary>The device diagnostics in the details of a selected actor: the suit and gloves paired with it.</summary>
    public class DetailsDeviceDiagnosticsTests : Devices.DevicesTestBase
    {
        /// <summary>
        /// Returns the diagnostics view and the section that hosts it. Only the right glove's
        /// firmware comes from the caller; the suit and the left glove are connected without one.
        /// </summary>
        async Task<(SceneDeviceDiagnostics diagnostics, SceneSelectionDetailsPanelSection section)> ActorWithGloves(uint rightGloveFirmware)
        {
            await Start(openScene: true);
            var diagnostics = View.Create<SceneDeviceDiagnostics>(d => // its entries as the prefab holds them, their references and theirs
            {
                // Makes three passes over every MonoBehaviour below the view, inactive ones
                // included, so objects added by one pass are filled on the next.
                for (var level = 0; level < 3; level++)
                    foreach (var part in d.GetComponentsInChildren<MonoBehaviour>(true)) Fill(part);
            });
            // The section is given the diagnostics as its content, and the panel lists it as its
            // only section, as the scene file would set them.
            var section = View.Create<SceneSelectionDetailsPanelSection>(s => Scene.Set(s, "_sectionContent", diagnostics));
            View.Create<SceneSelectionDetailsPanel>(p => Scene.Set(p, "_sections", new List<SceneSelectionDetailsPanelSection> { section }));
            var actor = await ActiveScene.CreateDefaultAsset(global::GarmeDor.models.assets.RmpAssetType.Person);
            Presenter.SelectSceneItem(actor);
            Assert.False(section.IsSectionVisible); // nothing paired yet

            var devices = new[] { Connect(SimulatedDeviceKind.Suit, "Suit", usb: false), Connect(SimulatedDeviceKind.GloveLeft, "Left", usb: false),
                Connect(SimulatedDeviceKind.GloveRight, "Right", usb: false, rightGloveFirmware) };
            PlayerLoop.Tick();
            // Single finds the live-input component whose DeviceID matches each connected device
            // and throws if there is none or more than one. Each component found is paired with
            // the actor's NewtonComponent.
            foreach (var device in devices)
                Presenter.PairLiveInputWithActor(actor.GetComponentInChildren<NewtonComponent>(),
                    ActiveScene.world.GetComponents<BaseLiveInputComponent>().Single(c => c.DeviceID == device.DeviceId));
            PlayerLoop.Tick();
            return (diagnostics, section);
        }

        [Fact]
        public async Task Pairing_a_suit_and_gloves_with_the_selected_actor_shows_each_device_s_diagnostics()
        {
            var (diagnostics, section) = await ActorWithGloves(0x01020300);
            Assert.True(section.IsSectionVisible && diagnostics.ShowPairedDeviceHelpLink);
            Assert.True(diagnostics.HasPairedBodyDevice && diagnostics.HasPairedLeftHandDevice && diagnostics.HasPairedRightHandDevice);
            // StartsWith rather than Equal, so the entry's name only has to begin with the name
            // the suit was connected under.
            Assert.StartsWith("Suit", Scene.Get<SmartsuitDiagnosticsEntry>(diagnostics, "bodyDiagnosticsEntry").DeviceName);
            Assert.True(Scene.Get<SmartgloveDiagnosticsEntry>(diagnostics, "leftHandDiagnosticsEntry").IsSmartglove);
            Assert.False(diagnostics.HasInvalidSmartglovesPair);
        }

        [Fact]
        public async Task A_take_opened_with_nothing_selected_shows_the_diagnostics_of_the_suit_it_was_recorded_with()
        {
            var (diagnostics, section) = await ActorWithGloves(0x01020300);
            // The take is recorded from the scene's one actor entity; Single fails the test if the
            // world holds more than one NewtonComponent.
            var take = await RecordTake(ActiveScene.world.GetComponents<NewtonComponent>().Single().entity);
            Presenter.ClearSceneItemSelection();
            // The selection is cleared first, so the section has no selected actor to report, and
            // anything it shows must come from the take made the active clip.
            ActiveScene.SetActiveClip(take);
            PlayerLoop.Tick();

            Assert.True(section.IsSectionVisible && diagnostics.HasPairedBodyDevice);
            Assert.False(diagnostics.ShowPairedDeviceHelpLink); // playback, not live
            Assert.False(Scene.Get<SmartsuitDiagnosticsEntry>(diagnostics, "bodyDiagnosticsEntry").ShowLiveData);
        }

        [Fact]
        public async Task Gloves_of_different_hub_versions_on_the_selected_actor_are_flagged_as_an_invalid_pair_and_reported()
        {
            // Event tracking starts before the helper runs, so the event sent while the gloves are
            // paired is stored and can be read afterwards.
            var events = TrackEvents();
            // Only the right glove's firmware differs from the other two facts.
            var (diagnostics, _) = await ActorWithGloves(0x02000000);
            Assert.True(diagnostics.HasInvalidSmartglovesPair);
            Assert.Contains(events.ReadStored(), e => e.event_name == "invalid_smartglove_pair");

            // A second suit, connected after the gloves were paired; pairing it with the actor
            // must replace the actor's body device.
            var suit = Connect(SimulatedDeviceKind.Suit, "Suit 2", usb: false); // a later pairing with the actor
            PlayerLoop.Tick();
            var actor = ActiveScene.world.GetComponents<NewtonComponent>().Single();
            Presenter.PairLiveInputWithActor(actor, ActiveScene.world.GetComponents<BodyCaptureComponent>().Single(c => c.DeviceID == suit.DeviceId));
            // TryGetPairedBodyCapture must succeed and report the second suit's DeviceID, not the
            // first suit's.
            Assert.True(actor.TryGetPairedBodyCapture(out var body, false, false) && body.device.DeviceID == suit.DeviceId);
        }
    }
}
