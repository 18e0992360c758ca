/*
 * Contract for the presenter behind IActorFiltersView. Each filter switch or numeric setting has
 * its own Request method. Besides those calls, implementers set up presenter data and are
 * disposable through IDisposable.
 */
using Studio2.Scripts.StudioApplicationLayer.Presenters.SceneViewPresenters.Filters;
using Studio2.Scripts.StudioContractsLayer.Interfaces.Views;
using System;
namespace Studio2.Scripts.StudioContractsLayer.Interfaces.Presenters {
    public interface IActorFiltersPresenter : IPresenter<IActorFiltersPresenter, IActorFiltersView>, IDisposable {
        public void SetUpPresenterData();

        public void RequestSetLocomotionFilter(bool enableFilter);
        public void RequestSetElevationTracking(bool isEnabled);
        /// <summary>
        /// Step height and tracker snap distance each have an Update and a Commit method taking the
        /// same float, so implementers can treat in-progress and final values differently.
        /// </summary>
        public void RequestUpdateStepHeight(float stepHeight);
        public void RequestCommitStepHeight(float stepHeight);

        public void RequestSetTreadmillFilter(bool enableFilter);

        public void RequestSetKneePopFilter(bool enableFilter);

        public void RequestSetToeBendFilter(bool enableFilter);

        public void RequestSetHandsSmoothingFilter(bool enableFilter);

        public void RequestSetLegacyLocomotionEngine(bool useLegacyEngine);
        public void RequestSetAutoDriftFix(bool autoDriftFix);

        public void RequestSetCoilProPoseStabilization(bool enable);

        public void RequestUpdateTrackerSnapDistance(float stepHeight);

        public void RequestCommitTrackerSnapDistance(float trackerSnapDistance);
    }
}
