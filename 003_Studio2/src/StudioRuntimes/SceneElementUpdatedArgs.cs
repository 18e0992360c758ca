using System;
using Entities;

namespace StudioRuntimes
{
    /// <summary>A scene element's stored data (name, metadata) changed.</summary>
    public class SceneElementUpdatedArgs : EventArgs
    {
        public ISceneElement SceneElement { get; }

        public SceneElementUpdatedArgs(ISceneElement sceneElement)
        {
            SceneElement = sceneElement;
        }
    }
}
