/*
 * Presenter contract for character import: request a file import, try to close the window,
 * dispose.
 */
using Studio2.Scripts.StudioContractsLayer.Interfaces.Views;

namespace Studio2.Scripts.StudioContractsLayer.Interfaces.Presenters {
    public interface IImportCharacterPresenter : IPresenter<IImportCharacterPresenter, IImportCharacterView> {
        void RequestImportFile();

        public void TryClosingWindow();

        public void Dispose();
    }
}
