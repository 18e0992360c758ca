/*
 * Specializes the generic entry instancer for export clip entries and adds no members of its own.
 */
#region

using Assets.Studio2.Scripts.Views.SceneView.UI.LACS;
using Studio2.Scripts.Models;

#endregion

namespace Studio2.Scripts.Views.ExporterView.UI;

public class ExportClipsManager : EntryGenericInstancer<ExportClipEntry>
{
}
