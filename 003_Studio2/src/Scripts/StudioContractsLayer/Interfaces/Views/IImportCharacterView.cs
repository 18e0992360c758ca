/*
 * View contract paired with IImportCharacterPresenter. It shows an import state with an optional
 * message, null by default, and can close the import panel.
 */
using Assets.Studio2.Scripts.Views.SceneView.Import.ImportCharacter;
using Studio2.Scripts.StudioContractsLayer.Interfaces.Presenters;

namespace Studio2.Scripts.StudioContractsLayer.Interfaces.Views {
    public interface IImportCharacterView : IView<IImportCharacterView, IImportCharacterPresenter> {
        void SetImportState(ImportState state, string message = null);

        void CloseImportCharacterPanel();
    }
}
