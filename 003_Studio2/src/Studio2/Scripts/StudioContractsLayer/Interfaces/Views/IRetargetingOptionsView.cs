/*
 * Declares the retargeting options view: besides exposing its presenter, it only needs to accept a
 * RetargetingOptionsData object to display.
 */
using Studio2.Scripts.StudioApplicationLayer.Presenters.SceneViewPresenters.Filters;
using Studio2.Scripts.StudioContractsLayer.Interfaces.Presenters;

namespace Studio2.Scripts.StudioContractsLayer.Interfaces.Views
{
	public interface IRetargetingOptionsView : IView<IRetargetingOptionsView, IRetargetingOptionsPresenter>
	{
		void SetRetargetingOptionsData(RetargetingOptionsData data);
	}
}
