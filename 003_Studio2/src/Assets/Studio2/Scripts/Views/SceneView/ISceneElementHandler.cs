/*
 * Disposable handler that binds to the active scene and an outliner view, creates and removes
 * outliner items for scene elements, and looks up either side of that pairing. It also routes
 * context menu requests and renames, and can clear its dictionaries.
 */
using System;
using Entities;
using StudioRuntimes;
using Studio2.Scripts.StudioContractsLayer.Interfaces.Views;

namespace Assets.Studio2.Scripts.Views.SceneView
{
    public interface ISceneElementHandler : IDisposable
    {
        public void SetActiveScene(IStudioScene scene);

        public void SetView(ISceneOutlinerView view);

        public void ClearDictionaries();

        public ISceneOutlinerItem CreateSceneItem(ISceneElement sceneElement);

        public void RemoveSceneItem(ISceneOutlinerItem item);

        public ISceneOutlinerItem GetSceneItem(ISceneElement sceneElement);

        public ISceneElement GetSceneElement(ISceneOutlinerItem sceneItem);

        public void RequestContextMenu(ISceneOutlinerItem item);

        public void RenameSceneElement(RenameEntryArgs args);
    }
}
