using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

namespace Studio.Tests.Managers
{
    /// <summary>The analytics event the started Studio posts to the backend when a shortcut fires its bound action.</summary>
    public class ShortcutAnalyticsTests : ManagersScene
    {
        readonly BootedStudioTests booted = new BootedStudioTests();
        readonly GameObject ui = new GameObject("ui");

        public override void Dispose() { base.Dispose(); UnityEngine.Object.DestroyImmediate(ui); booted.Dispose(); }

        /// <summary>
        /// ToArray takes a snapshot, since the backend may add events while they are scanned. The
        /// properties arrive as a JSON string.
        /// </summary>
        bool Tracked(string action) => booted.boot.Backend.TrackedEvents.ToArray().Any(e =>
            (string)e["event_name"] == "shortcut_action_fired" && (string)JObject.Parse((string)e["event_properties"])["shortcut_action_name"] == action);

        [Fact]
        public void A_shortcut_firing_its_bound_action_is_tracked_by_name_and_one_bound_to_nothing_is_not()
        {
            booted.SignIn(ui);
            int undone = 0;
            // The subscription is kept so it can be removed before the test ends.
            var undo = StudioRuntimeUnity.shortcutsManager.SubscribeToKeyboardShortcut("undo", () => undone++); // as the scene's centre panel binds it

            Press(Ctrl, Key.Z);
            Press(Key.Escape); // close-popup, with no popup open to bind it
            Assert.Equal(1, undone);
            Assert.True(booted.boot.RunUntil(() => Tracked("undo"), TimeSpan.FromSeconds(15))); // the stored events are posted every 5 s
            // Checked after undo was posted, so any event for close-popup would have been posted
            // too.
            Assert.False(Tracked("close-popup"));
            StudioRuntimeUnity.shortcutsManager.UnsubscribeFrom(undo);
            booted.Settle();
        }
    }
}
