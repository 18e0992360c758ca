/*
 * Types key sequences one frame per press and one per release into a hide-features manager. The
 * sequence I, D, D, Q, D switches god mode on: it shows the hidden Characterize feature, saves the
 * flag to the prefs file and posts a notification. A sequence broken by W does nothing, and typing
 * the right sequence again switches god mode off.
 */
using System.Linq;
using Entities.Persistence.Notifications;
using Serilog;
using Studio.Tests.Support;
using Studio2.Scripts.Managers;
using Studio2.Scripts.Models;
using UnityEngine;
using Xunit;

namespace Studio.Tests.Managers
{
    public class GodModeTests : UnityScene
    {
        /// <summary>
        /// Each key is held for one frame and released the next, so the manager sees separate
        /// presses.
        /// </summary>
        static void Type(params KeyCode[] keys)
        {
            foreach (var key in keys)
            {
                Input.SetKey(key, true);
                PlayerLoop.Tick();
                Input.SetKey(key, false);
                PlayerLoop.Tick();
            }
        }

        [Fact]
        public void Typing_iddqd_shows_the_hidden_features_and_saves_god_mode_and_a_wrong_key_starts_the_sequence_over()
        {
            using var prefs = new TempPrefs();
            Create<HideFeaturesManager>();
            try
            {
                var characterize = Create<HideFeatureBehaviour>(b => b.developmentFeatureItemsEnum = DevelopmentFeatureItemsEnum.Characterize);
                Assert.False(characterize.gameObject.activeSelf);

                Type(KeyCode.I, KeyCode.D, KeyCode.W, KeyCode.D, KeyCode.Q, KeyCode.D);
                // W after I, D breaks the sequence, so the D, Q, D that follows does not complete
                // it.
                Assert.False(characterize.gameObject.activeSelf);

                Type(KeyCode.I, KeyCode.D, KeyCode.D, KeyCode.Q, KeyCode.D);
                Assert.True(characterize.gameObject.activeSelf);
                Assert.True(StudioPlayerPrefs.LoadFromFile(Log.Logger).isGodModeEnabled);
                Assert.Equal("God Mode enabled", NotificationSystem.notifications.Last().Message);

                Type(KeyCode.I, KeyCode.D, KeyCode.D, KeyCode.Q, KeyCode.D);
                Assert.False(characterize.gameObject.activeSelf);
                Assert.False(StudioRuntimeUnity.playerPrefs.isGodModeEnabled);
            }
            finally { HideFeaturesManager.developmentFeatures.Clear(); }
        }
    }
}
