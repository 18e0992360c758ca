/*
 * Outliner item whose camera-follow state can be read and set.
 */
namespace Assets.Studio2.Scripts.Views.SceneView
{
    public interface IHasCameraFollow : ISceneOutlinerItem
    {
        bool IsFollowedByCamera { get; }

        void SetIsFollowedByCamera(bool isFollowedByCamera);
    }
}
