using System.Collections.Generic;
using Entities;

namespace Assets.Studio2.Scripts.Views.SceneView
{
    /// <summary>
    /// Implementers must provide both these typed members and the untyped ones inherited from
    /// ISceneElementHandler.
    /// </summary>
    public interface ISceneElementHandler<T, K> : ISceneElementHandler
        where T : ISceneElement where K : ISceneOutlinerItem
    {
        public K CreateSceneItem(T sceneElement);

        public void RemoveSceneItem(K item);

        public K GetSceneItem(T sceneElement);

        public T GetSceneElement(K sceneItem);

        /// <summary>
        /// Returns every item this handler created and has not removed.
        /// </summary>
        public IReadOnlyList<K> GetAllSceneItems();

        public IReadOnlyList<T> GetAllSceneElements();

        /// <summary>
        /// Use only for clicks on the visual representation (Outliner node) of th item.
        /// If you need the context menu from somewhere else, please use INVOKE CONTEXT MENU
        /// in the Selection handler, and get the menu items from 
        /// the ContextMenuManager.GetContextMenuItems(T value) method
        /// </summary>
        public void RequestContextMenu(K item);
    }
}
