/*
 * Declares the scene outliner panel's contract toward its presenter. The presenter pushes item,
 * selection, clip and panel-state changes into the view through these calls. Drops onto clip
 * folders go the other way: the presenter registers one async handler that the view invokes.
 */
using Assets.Studio2.Scripts.Views.SceneView;
using Studio2.Scripts.StudioContractsLayer.Interfaces.Presenters;
using System;
using System.Threading.Tasks;
using Assets.Studio2.Scripts.UI.DragAndDrop;

namespace Studio2.Scripts.StudioContractsLayer.Interfaces.Views
{
	public interface ISceneOutlinerView : IView<ISceneOutlinerView, ISceneOutlinerPresenter>
	{
		void                Teardown();
		void                SetShowPanel( bool showPanel );
		void                UpdateOutlinerSections();
		void                AddOutlinerItem( ISceneOutlinerItem item );
		void                RemoveOutlinerItem( ISceneOutlinerItem item );
		/// <summary>
		/// The handler receives the drop event arguments and the target UIClipFolder, and returns a
		/// Task the view can await.
		/// </summary>
		void                SetClipSectionDragAndDropReceiverCallback( Func<DragAndDropOperationEventArgs, UIClipFolder, Task> dragAndDropReceivedCallback );
		void                UnloadAndReset();
		void                SetIsExportPanelOpen( bool isExportPanelOpen );
		void                SetActiveClip( UIClip activeClip );
		void                UpdateClipLengthLimitInfo( UpdateClipLengthLimitEventArgs args );
		void                SelectItem( ISceneOutlinerItem item );
		void                DeselectItem( ISceneOutlinerItem item );
        /// <summary>
        /// Secondary selection carries a Relationship value. Unlike primary selection, it has no
        /// per-item deselect and is cleared only as a whole through SecondaryDeselectAll.
        /// </summary>
        void                SecondarySelectSceneOutlinerItem( ISceneOutlinerItem item, Relationship relationship );
        void                SecondaryDeselectAll();
        void                SetUserCanCreate( bool userCanCreate );
		void                ItemFolderChanged( ItemFolderChangedEventArgs args );
	}
}
