using Studio2.Scripts.StudioContractsLayer.Interfaces.Views;

namespace Studio2.Scripts.StudioContractsLayer.Interfaces.Presenters {
    /// <summary>
    /// Applies to every Presenter. MVP design pattern
    /// </summary>
    public interface IPresenter<TPresenter, out TView> 
        where TPresenter : IPresenter<TPresenter, TView> 
        where TView : IView<TView, TPresenter> {

        /// <summary>
        /// TView is declared out, so this can only be a getter; a settable view would not compile.
        /// </summary>
        TView View { get; }
    }

}
