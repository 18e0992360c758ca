/*
 * Inspector helper that serializes a world to a file in the persistent data folder, using the
 * active scene's world when none is given. _sceneManager is filled through the StudioInject
 * attribute, so injection must have run before either method is called.
 */
using System.IO;
using Entities.Persistence.Serializer;
using Studio2.Scripts.DependencyInjection;
using StudioRuntimes;
using StudioRuntimes.Managers;
using UnityEngine;

namespace Studio2.Scripts.Helpers
{
    public class WorldToFileHelper : InjectableMonoBehaviour
    {
        [StudioInject(StudioInjectionKey.IStudioSceneManager)]
        private readonly ISceneManager _sceneManager;
        
        #region Buttons
        [CustomInspector.Button()]
        public void SaveCurrentWorldToFile()
        {
            // Inspector button entry point; it always saves the active scene's world.
            var w = _sceneManager.GetActiveIStudioScene().world;
            SaveToFile(w);
        }
        #endregion
        
        public void SaveToFile(Entities.Persistence.World world)
        {
            // A null argument falls back to the active scene's world.
            if (world == null) world = _sceneManager.GetActiveIStudioScene().world;

            var path = StudioRuntimeUnity.persistentDataPath;
            
            // The world's name is used as the file name as it stands, with no extension added.
            // Only an empty or null name gets "exportedWorld.entities".
            var fileName = string.IsNullOrEmpty(world.Name)
                ? "exportedWorld.entities"
                : world.Name;
            fileName ??= "";

            WorldSerializer.SaveWorldResource(Path.Combine(path, fileName), world);
        }

    }
}
