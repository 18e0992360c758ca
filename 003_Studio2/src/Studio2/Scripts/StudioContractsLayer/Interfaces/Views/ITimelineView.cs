/*
 * Declares the timeline view's contract. The presenter hands it the selected clip, layers and play
 * range through SetData. It then drives redraws, current-time updates, locomotion state and
 * segments, and clearing of foot gizmos and layers through the other calls.
 */
using Studio2.Scripts.StudioContractsLayer.Interfaces.Presenters;
using System.Collections.Generic;
using Studio2.Scripts.Managers;
using EntityTypes;
using Entities.Abstractions.Generics;
using Entities.Helper;
using StudioRuntimes;
using Studio2.Scripts.Views.SceneView.UI.LACS.LACSTimeline;
using Assets.Studio2.Scripts.Views.SceneView;
using Assets.Studio2.Scripts.Views.SceneView.UI.LACS.LACSTimeline;
using Assets.Studio2.Scripts.Views.SceneView.UI.LACS.LACSTimeline.LACSTimelineMVP;

namespace Studio2.Scripts.StudioContractsLayer.Interfaces.Views
{
	public interface ITimelineView : IView<ITimelineView, ITimelinePresenter>
	{
		/// <summary>
		/// getClips and isMultiClip default to null and false, so a single-clip caller passes only
		/// the first four arguments.
		/// </summary>
		void SetData( string                                 selectedClipName,
		              UIClipMotion                           activeClip,
		              EventList<UILayer>                     getLayers,
		              TimeRangeLong                          getPlayRange,
		              List<UIClipMotion>                     getClips                     = null,
		              bool                                   isMultiClip                  = false );

		void UpdateVisuals();
		void RaiseUIUpdate();
		void RefreshLocomotionData();
		/// <summary>
		/// The scene and the mix panel tracking manager arrive together in one call.
		/// </summary>
		void UpdateActiveScene( IStudioScene activeScene, IStudioMixPanelTrackingManager mixPanelTrackingManager );
		void UpdateTime( TimeLong valueCurrentTime );
		void UpdateLocomotionState( LocomotionFilterArgs locomotionFilterArgs );
        void ClearFootGizmos();
        void ClearLayers();
        /// <summary>
        /// Updates locomotion segments for a single UILayer, whereas ClearLayers drops all layers
        /// at once.
        /// </summary>
        void UpdateLocomotionSegments( UILayer layer, LocomotionSegmentsUpdatedEventArgs EventArgs );
    }
}
