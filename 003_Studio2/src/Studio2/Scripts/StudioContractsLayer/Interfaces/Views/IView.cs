/*
 * Base contract for every view: the self-referencing constraints force each view type and its
 * presenter type to name each other.
 */
using Studio2.Scripts.StudioContractsLayer.Interfaces.Presenters;


namespace Studio2.Scripts.StudioContractsLayer.Interfaces.Views
{
	public interface IView<TView, out TPresenter>
		where TView : IView<TView, TPresenter>
		where TPresenter : IPresenter<TPresenter, TView>
	{
		TPresenter Presenter { get;}
	}
}
