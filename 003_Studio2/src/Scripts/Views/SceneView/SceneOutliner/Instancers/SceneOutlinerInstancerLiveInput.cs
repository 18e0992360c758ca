/*
 * Outliner section for live inputs. Its rows are drag-and-drop senders, and the section is visible
 * only while no clip is active.
 */
namespace Assets.Studio2.Scripts.Views.SceneView
{
    public class SceneOutlinerInstancerLiveInput : SceneOutlinerInstancer
    {
        public override StudioRuntimes.Utilities.SceneElementType SceneElementType =>
            StudioRuntimes.Utilities.SceneElementType.LiveInput;

        protected override void OnEntryToBeCreated(SceneOutlinerEntry entry)
        {
            base.OnEntryToBeCreated(entry);
            entry.SetupDragAndDropSender();
        }

        public override void SetActiveClip(UIClip activeClip)
        {
            base.SetActiveClip(activeClip);
            IsVisible = activeClip == null;
        }
    }
}
