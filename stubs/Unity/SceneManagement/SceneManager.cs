// Stands in for UnityEngine.SceneManagement: the scenes in build settings are a list the host fills (no
// scene files are written; index 0 is the boot scene, already loaded). Loading one raises sceneLoaded,
// for an async load in the next frame, when its operation completes.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Additive = 1 }

    public struct Scene
    {
        internal int buildIndex;
        public string name => buildIndex >= 0 && buildIndex < SceneManager.ScenesInBuildSettings.Count ? SceneManager.ScenesInBuildSettings[buildIndex] : null;
    }

    public static class SceneManager
    {
        /// <summary>Scene names by build index, as the build settings would list them.</summary>
        public static readonly List<string> ScenesInBuildSettings = new List<string> { "Boot" };

        public static int sceneCountInBuildSettings => ScenesInBuildSettings.Count;
        public static event UnityEngine.Events.UnityAction<Scene, LoadSceneMode> sceneLoaded;

        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode) => Loaded(Checked(sceneBuildIndex), mode);

        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode)
        {
            var index = Checked(sceneBuildIndex);
            var op = new AsyncOperation();
            Coroutines.Run(Next(op, () => Loaded(index, mode)));
            return op;
        }

        static System.Collections.IEnumerator Next(AsyncOperation op, Action done)
        {
            yield return null;
            done();
            op.Complete();
        }

        static int Checked(int index)
            => index >= 0 && index < ScenesInBuildSettings.Count ? index : throw new ArgumentException($"Scene with build index {index} is not in the build settings");

        static void Loaded(int index, LoadSceneMode mode)
        {
            sceneLoaded?.Invoke(new Scene { buildIndex = index }, mode);
        }
    }
}
