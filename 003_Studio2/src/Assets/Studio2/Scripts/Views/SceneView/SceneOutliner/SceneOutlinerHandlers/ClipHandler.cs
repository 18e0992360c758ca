/*
 * Manages outliner items for clip players and delegates their per-clip motion children to a
 * ClipMotionHandler that it builds and owns. Creating an item builds its motion items and hooks
 * the rename, export-selection and value-update events. It also assigns target actors and computes
 * export warnings. Removal unhooks those events, detaches the item from any folder and removes its
 * motion items. Guid lookups first try the clip player's own id and then fall back to the id of
 * one of its animation clips. Motion changes and export-selection changes are re-raised from this
 * handler, so outside code listens in one place.
 */
using System;
using System.Linq;
using Assets.Studio2.Scripts.UI.DragAndDrop;
using Assets.Studio2.Scripts.Views.SceneView.SceneOutlinerContextMenuBuilders;
using Entities.Animation;
using Entities.Animation.ClipPlayer;
using EntitiesExporters.Export;
using StudioRuntimes;
using StudioRuntimes.Utilities;
using Serilog;
using Studio2.Scripts.Managers;

namespace Assets.Studio2.Scripts.Views.SceneView
{
    public class ClipHandler : BaseSceneElementHandler<IClipPlayer, UIClip>
    {
        private readonly ActorHandler _actorHandler;
        private readonly ClipFolderHandler _clipFolderHandler;
        private readonly ClipMotionHandler _motionHandler;
        private readonly Func<ExportOptions> _getExportOptions;

        public event EventHandler<ClipMotionChangedArgs> onClipMotionChanged;
        public event EventHandler<UIClip> onClipSelectedForExportChanged;

        public ClipHandler(ActorHandler actorHandler, ClipFolderHandler clipFolderHandler, Func<ExportOptions> getExportOptions, IStudioMixPanelTrackingManager mixPanelTrackingManager, ILogger logger) : base(mixPanelTrackingManager, logger)
        {
            _actorHandler = actorHandler;
            _clipFolderHandler = clipFolderHandler;
            _getExportOptions = getExportOptions;

            // The motion handler shares the ActorHandler, so motion target actors resolve to the
            // same UIActor items the outliner shows.
            _motionHandler = new ClipMotionHandler(actorHandler, mixPanelTrackingManager, logger);
        }

        public override void SetActiveScene(IStudioScene scene)
        {
            // The unsubscribe happens only when a scene was active, and the subscribe below
            // happens only when the new scene is non-null. Switching from one scene to another
            // therefore leaves exactly one subscription, and switching to null leaves none.
            if (ActiveScene != null)
            {
                _motionHandler.onClipMotionChanged -= MotionHandler_onClipMotionChanged;
            }

            base.SetActiveScene(scene);

            if (ActiveScene != null)
            {
                _motionHandler.onClipMotionChanged += MotionHandler_onClipMotionChanged;
            }
        }

        private void MotionHandler_onClipMotionChanged(object sender, ClipMotionChangedArgs e)
        {
            // The event is re-raised with this handler as sender, so listeners never see the
            // internal motion handler.
            onClipMotionChanged?.Invoke(this, e);
        }

        public override void ClearDictionaries()
        {
            base.ClearDictionaries();
            // Also clears the motion handler's maps; otherwise motion items from the previous
            // scene would stay registered.
            _motionHandler.ClearDictionaries();
        }

        public override UIClip CreateSceneItem(IClipPlayer sceneElement)
        {
            var uiClip = base.CreateSceneItem(sceneElement);

            sceneElement.onClipPlayerRenamed += Clip_onClipPlayerRenamed;
            uiClip.onSelectedForExportChanged += UiClip_onSelectedForExportChanged;
            uiClip.onValueUpdated += UiClip_onValueUpdated;

            // Target actors are resolved for every motion of the new clip item.
            foreach (var uiClipMotion in uiClip.ClipMotions)
            {
                _motionHandler.SetTargetActors(uiClipMotion);
            }

            // The initial export-warning check uses the default raiseOnValueUpdated of true.
            UpdateClipCanExportState(uiClip);

            return uiClip;
        }

        protected override UIClip SceneItemConstructor(IClipPlayer sceneElement)
        {
            var senderArgs = new DragAndDropSenderInitializationArgs(DragAndDropObjectType.CLIP, clipPlayer: sceneElement);

            // ToList forces the lazy Select in CreateUIClipMotions, so each motion item is created
            // and registered exactly once here instead of on every enumeration.
            return new UIClip(sceneElement, senderArgs, _motionHandler.CreateUIClipMotions(sceneElement).ToList());
        }

        public override void RemoveSceneItem(UIClip item)
        {
            var clipPlayer = GetSceneElement(item);
            clipPlayer.onClipPlayerRenamed -= Clip_onClipPlayerRenamed;

            //Remove from folder, should it be a part of a folder
            if (ActiveScene.IsInFolder(clipPlayer, out var folderId))
            {
                _clipFolderHandler.GetSceneItem(folderId).RemoveChildItem(item);
            }

            // Uses the clipPlayer captured above, so motion items are removed before the base
            // removal of the clip item.
            _motionHandler.RemoveUIClipMotions(clipPlayer);
            base.RemoveSceneItem(item);

            item.onSelectedForExportChanged -= UiClip_onSelectedForExportChanged;
            item.onValueUpdated -= UiClip_onValueUpdated;
        }

        public override UIClip GetSceneItem(Guid guid)
        {
            try
            {
                // If the Guid is not a clip player id, the catch treats it as an animation clip id
                // and returns the item of the player that owns that clip.
                return base.GetSceneItem(guid);
            }
            catch
            {
                //Get scene element from motion, in case we are using the motions guid
                var clip = GetSceneElement(guid);
                return GetSceneItem(clip);
            }
        }

        public override IClipPlayer GetSceneElement(Guid guid)
        {
            try
            {
                return base.GetSceneElement(guid);
            }
            catch
            {
                // Scans every player's clips; First throws InvalidOperationException when no clip
                // has this Guid, so a Guid that matches nothing still fails.
                return GetAllSceneElements().First(x => x.GetClips().Any(y => y.guid == guid));
            }
        }

        public UIClipMotion GetUIClipMotion(Guid guid)
        {
            return _motionHandler.GetSceneItem(guid);
        }

        public UIClipMotion GetUIClipMotion(AnimationClip clip)
        {
            return _motionHandler.GetSceneItem(clip);
        }

        public AnimationClip GetAnimationClip(Guid guid)
        {
            return _motionHandler.GetSceneElement(guid);
        }

        public AnimationClip GetAnimationClip(UIClipMotion clipMotion)
        {
            return _motionHandler.GetSceneElement(clipMotion);
        }

        private void Clip_onClipPlayerRenamed(object sender, string e)
        {
            var clipPlayer = sender as IClipPlayer;
            // Takes the name from the clip player rather than from the event argument.
            GetSceneItem(clipPlayer.guid).SetName(clipPlayer.name);
        }

        private void UiClip_onSelectedForExportChanged(object sender, bool e)
        {
            // Only the UIClip is forwarded, and the bool is dropped, so listeners read the
            // selection state from the item.
            onClipSelectedForExportChanged?.Invoke(this, sender as UIClip);
        }

        public override void RenameSceneElement(RenameEntryArgs renameArgs)
        {
            UIClip uiClip = renameArgs.Entry as UIClip;
            var clipPlayer = GetSceneElement(uiClip.Guid);

            // Default clips are renamed through their first valid clip and groups as a ClipGroup;
            // any other clip type throws NotImplementedException naming the type.
            switch (clipPlayer.clipType)
            {
                case ClipType.Default:
                    ActiveScene.RenameClip(clipPlayer.GetFirstValidClip(), renameArgs.NewName);
                    break;
                case ClipType.Group:
                    ActiveScene.RenameClipGroup(clipPlayer as ClipGroup, renameArgs.NewName);
                    break;
                default:
                    throw new NotImplementedException(clipPlayer.clipType.ToString());
            }
        }

        private void UiClip_onValueUpdated(object sender, EventArgs e)
        {
            // Passing false keeps this refresh, which runs in response to onValueUpdated, from
            // raising onValueUpdated again and re-entering this method.
            UpdateClipCanExportState(sender as UIClip, raiseOnValueUpdated: false);
        }

        /// <summary>
        /// Updates the cannot export reason of the clip to match it's current export validity
        /// </summary>
        private void UpdateClipCanExportState(UIClip uiClip, bool raiseOnValueUpdated = true)
        {
            var clip = GetSceneElement(uiClip);
            // Export options are read through the delegate on every call, so the current settings
            // apply.
            var exportWarnings = StudioClipHelper.GetExportWarnings(clip, _getExportOptions());
            uiClip.SetCannotExportReason(exportWarnings, raiseOnValueUpdated);
        }

        protected override ContextMenuBuilderBase GetContextMenuBuilder(UIClip item)
        {
            // Folders and actor items are gathered at the moment the menu is built.
            return new ClipContextMenuBuilder(item, GetSceneElement(item), ActiveScene, _clipFolderHandler.GetAllSceneElements(), _actorHandler.GetAllSceneItems());
        }

        /// <summary>
        /// Removes actor from clips if their ClipMotion has them as the TargetActor
        /// </summary>
        /// <param name="removedActor"></param>
        public void RemoveTargetActorFromClips(UIActor removedActor)
        {
            // Only items whose motions contain the removed actor are changed.
            var affectedClips = GetAllSceneItems().Where(x => x.ContainsActor(removedActor));
            foreach (var affectedUiClip in affectedClips)
            {
                affectedUiClip.RemoveActor(removedActor);
            }
        }

        public bool TryGetClipMotionByTargetActor(UIClip clip, UIActor targetActor, out UIClipMotion matchedMotion)
        {
            // Actors are compared by reference and only the first match is kept; with no match the
            // method returns false and matchedMotion is null.
            matchedMotion = clip.ClipMotions.FirstOrDefault(x => x.TargetActor == targetActor);
            return matchedMotion != null;
        }
    }
}
