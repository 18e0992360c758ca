/*
 * Keeps the scene history rows in step with the list. After any row is created or destroyed, or
 * when asked, it filters the data source again and marks at most one row, the last undoable one,
 * as the latest action.
 */
using System.Linq;
using Studio2.Scripts.Models;

namespace Assets.Studio2.Scripts.Views.SceneView.RightPanel.SceneHistory
{
    public class SceneHistoryInstancer : EntryGenericInstancer<SceneHistoryEntry>
    {
        protected override void OnEntryToBeCreated(SceneHistoryEntry entry)
        {
            base.OnEntryToBeCreated(entry);
            
            RefreshAllEntries();
        }

        protected override void OnEntryToBeDestroyed(SceneHistoryEntry entry)
        {
            base.OnEntryToBeDestroyed(entry);

            RefreshAllEntries();
        }

        public void RefreshAllEntries()
        {
            FilterDataSource();

            // Example: commands [A undoable, B undoable, C not undoable] mark only B. If no
            // command is undoable, latestAction is null and every row gets false.
            var latestAction = entries.LastOrDefault(x => x.value.IsUndoable);
            foreach(SceneHistoryEntry entry in entries)
            {
                var isLatestAction = entry == latestAction;
                entry.RefreshUI(isLatestAction);
            }
        }
    }
}
