using System;
using Entities;
using StudioRuntimes.Utilities;

namespace StudioRuntimes
{
    /// <summary>A scene element was put in, moved to or taken out of a folder.</summary>
    public class SceneElementFolderChangeArgs : EventArgs
    {
        public ISceneElement element { get; }
        public StudioFolder destination { get; }
        public StudioSceneFolderOperation operation { get; }

        public SceneElementFolderChangeArgs(ISceneElement element, StudioFolder destination, StudioSceneFolderOperation operation)
        {
            this.element = element;
            this.destination = destination;
            this.operation = operation;
        }
    }
}
