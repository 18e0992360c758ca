/*
 * Instancer for coil diagnostic entries; its one method re-reads coil status for every current
 * entry, and each entry then raises its own change notification.
 */
using Entities.Components.LiveInput;
using Studio2.Scripts.Models;

namespace Assets.Studio2.Scripts.Views.SceneView.UI.DeviceDiagnostics
{
    public class CoilProDiagnosticsPairedDevicesInstancer : SelectListEntryGenericInstancer<CoilProDiagnosticsPairedDeviceEntry>
    {
        public void UpdateAllEntriesCoilData()
        {
            foreach (var entry in entries)
            {
                entry.UpdateUIValues();
            }
        }
    }
}
