/*
 * Outliner section for generic entities that keeps the base behavior unchanged apart from its
 * element type.
 */
namespace Assets.Studio2.Scripts.Views.SceneView
{
    public class SceneOutlinerInstancerGenericEntities : SceneOutlinerInstancer
    {
        public override StudioRuntimes.Utilities.SceneElementType SceneElementType =>
            StudioRuntimes.Utilities.SceneElementType.GenericEntity;
    }
}
