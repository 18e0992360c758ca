using Entities.Abstractions.Generics;

namespace Assets.Studio2.Scripts.Views.SceneView
{
    public interface ISceneOutlinerFolder : ISceneOutlinerItem
    {
        public EventList<ISceneOutlinerItem> FolderItems { get; }
        /// <summary>
        /// Items added here appear in FolderItems, whose EventList reports changes.
        /// </summary>
        public void AddChildItem(ISceneOutlinerItem clip);
        /// <summary>
        /// Be careful when calling remove. This could mean the removing of the item from a Folder,
        /// The deletion of the item from the scene, or other
        /// </summary>
        public void RemoveChildItem(ISceneOutlinerItem clip);
    }
}
