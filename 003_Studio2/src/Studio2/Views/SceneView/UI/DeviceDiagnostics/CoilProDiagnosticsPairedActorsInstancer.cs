/*
 * Instancer for paired-actor rows; UpdateAllEntriesCoilData passes the refresh to each row, which
 * refreshes its own device rows.
 */
using Studio2.Scripts.Models;

namespace Assets.Studio2.Scripts.Views.SceneView.UI.DeviceDiagnostics
{
    public class CoilProDiagnosticsPairedActorsInstancer : SelectListEntryGenericInstancer<CoilProDiagnosticsPairedActorEntry>
    {
        public void UpdateAllEntriesCoilData()
        {
            foreach (CoilProDiagnosticsPairedActorEntry entry in entries)
            {
                entry.UpdateUIValues();
            }
        }
    }
}
