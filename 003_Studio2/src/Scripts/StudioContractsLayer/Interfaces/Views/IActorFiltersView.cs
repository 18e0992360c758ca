/*
 * View contract paired with IActorFiltersPresenter; it receives filter state as one
 * ActorFiltersData value.
 */
using Studio2.Scripts.StudioApplicationLayer.Presenters.SceneViewPresenters.Filters;
using Studio2.Scripts.StudioContractsLayer.Interfaces.Presenters;

namespace Studio2.Scripts.StudioContractsLayer.Interfaces.Views
{
    public interface IActorFiltersView : IView<IActorFiltersView, IActorFiltersPresenter>
    {
        void SetActorFiltersData(ActorFiltersData data);
    }
}
