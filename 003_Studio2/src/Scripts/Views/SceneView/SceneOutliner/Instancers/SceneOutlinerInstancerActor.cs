/*
 * Outliner section for actors whose rows become drag-and-drop receivers. Its add button shows only
 * when expanded, outside isolation mode, and with create permission.
 */
namespace Assets.Studio2.Scripts.Views.SceneView
{
    public class SceneOutlinerInstancerActor : SceneOutlinerInstancer
    {
        public override StudioRuntimes.Utilities.SceneElementType SceneElementType =>
            StudioRuntimes.Utilities.SceneElementType.Actor;
        public bool ShowAddButton => IsExpanded && !IsInIsolationMode && UserCanCreate;

        protected override void OnEntryToBeCreated(SceneOutlinerEntry entry)
        {
            base.OnEntryToBeCreated(entry);
            entry.SetupDragAndDropReceiver();
        }
    }
}
