/*
 * Additively loads every scene in build settings except build index 0, either all in one call or
 * one after another inside a coroutine.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;

namespace Studio2.Scripts
{
    /// <summary>
    ///     This script loads all scenes at the beginning of the game code
    /// </summary>
    public class LoadAllScenes : MonoBehaviour
    {
        public void LoadScenes()
        {
            OnDemandRendering.renderFrameInterval = 1;
            int sceneCount = SceneManager.sceneCountInBuildSettings;
            // Starting at 1 skips build index 0, and additive mode keeps the scenes already
            // loaded; with only one scene in build settings the loop does nothing.
            for (int i = 1; i < sceneCount; i++)
            {
                SceneManager.LoadScene(i, LoadSceneMode.Additive);
            }
        }

        public IEnumerator LoadScenesAsync()
        {
            OnDemandRendering.renderFrameInterval = 1;
            int totalScenes = SceneManager.sceneCountInBuildSettings;
            for (int index = 1; index < totalScenes; index++)
            {
                AsyncOperation operation = SceneManager.LoadSceneAsync(index, LoadSceneMode.Additive);
                // Yielding the operation makes the coroutine wait for this scene to finish before
                // starting the next, so scenes load in build order.
                yield return operation;
            }
        }

        public bool IsSceneLoaded(string sceneName_no_extention)
        {
            return false;
        }
    }
}
