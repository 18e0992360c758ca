/*
 * Outliner item that reports its current folder and can be moved into another folder.
 */
namespace Assets.Studio2.Scripts.Views.SceneView
{
    public interface ISupportsFolder : ISceneOutlinerItem
    {
        public ISceneOutlinerFolder CurrentFolder { get; }

        public void SetFolder(ISceneOutlinerFolder folder);
    }
}
