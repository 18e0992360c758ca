/*
 * Outliner section for characters whose rows act as drag-and-drop senders. Its add button shows
 * when expanded and creation is allowed, even in isolation mode.
 */
namespace Assets.Studio2.Scripts.Views.SceneView
{
    public class SceneOutlinerInstancerCharacter : SceneOutlinerInstancer
    {
        public override StudioRuntimes.Utilities.SceneElementType SceneElementType =>
            StudioRuntimes.Utilities.SceneElementType.Character;
        public bool ShowAddButton => IsExpanded && UserCanCreate;

        protected override void OnEntryToBeCreated(SceneOutlinerEntry entry)
        {
            base.OnEntryToBeCreated(entry);
            entry.SetupDragAndDropSender();
        }
    }
}
