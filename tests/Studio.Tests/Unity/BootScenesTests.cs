/*
 * Checks that LoadAllScenes.LoadScenesAsync loads the build scenes after the boot scene. A
 * sceneLoaded handler records each load, with two extra scene names added for the test. The first
 * tick loads Main additively, and Dashboard follows additively on later frames.
 */
using System.Collections.Generic;
using Studio.Tests.Support;
using Studio2.Scripts;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Studio.Tests.Unity
{
    public class BootScenesTests : UnityScene
    {
        [Fact]
        public void LoadScenesAsync_loads_every_scene_after_the_boot_scene_additively_one_a_frame()
        {
            // The finally block removes two entries starting at index 1, which assumes these names
            // land right after a single existing entry.
            SceneManager.ScenesInBuildSettings.AddRange(new[] { "Main", "Dashboard" });
            var loaded = new List<string>();
            // Each load is recorded as name and mode, for example "Main Additive".
            UnityEngine.Events.UnityAction<Scene, LoadSceneMode> onLoaded = (s, m) => loaded.Add($"{s.name} {m}");
            SceneManager.sceneLoaded += onLoaded;
            try
            {
                var loader = Create<LoadAllScenes>();
                var routine = loader.StartCoroutine(loader.LoadScenesAsync());
                PlayerLoop.Tick();
                Assert.Equal(new[] { "Main Additive" }, loaded);
                Assert.True(PlayerLoop.RunUntil(() => loaded.Count == 2, 5));
                Assert.Equal("Dashboard Additive", loaded[1]);
            }
            finally
            {
                SceneManager.sceneLoaded -= onLoaded;
                SceneManager.ScenesInBuildSettings.RemoveRange(1, 2);
            }
        }
    }
}
