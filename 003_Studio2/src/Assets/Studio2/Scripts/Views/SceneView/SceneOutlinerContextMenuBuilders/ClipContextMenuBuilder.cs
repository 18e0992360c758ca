/*
 * Builds the outliner context menu for an animation clip. Which items appear depends on whether
 * the clip is the presenter's active clip. The active clip offers only rename, return to the live
 * scene and removal. Any other clip also gets view/edit, an export toggle, target-actor choices
 * for its motions and folder moves. Retarget submenus list every actor in the scene and disable
 * those already targeted within the same clip. Folder moves run asynchronously: tracking is
 * reported only after the move succeeds, and failures are logged with Serilog.
 */
using System;
using System.Collections.Generic;
using EntityTypes.Folders;
using System.Linq;
using Entities.Abstractions.Generics;
using Entities.Abstractions.Helper;
using Entities.Animation;
using Entities.Animation.ClipPlayer;
using Serilog;
using ILogger = Serilog.ILogger;
using Studio2.Scripts.Models.Sources.ContextMenu;
using StudioRuntimes;
using StudioRuntimes.Utilities;

namespace Assets.Studio2.Scripts.Views.SceneView.SceneOutlinerContextMenuBuilders
{
    public class ClipContextMenuBuilder : ContextMenuBuilderBase
    {
        private readonly UIClip _uiClip;
        private readonly IClipPlayer _clip;
        /// <summary>
        /// Clip folders in the scene; each becomes one entry in the move-to-folder submenu.
        /// </summary>
        private readonly IReadOnlyList<StudioFolder> _clipFoldersInScene;
        /// <summary>
        /// Actors offered as targets for every motion of the clip.
        /// </summary>
        private readonly IReadOnlyList<UIActor> _actorsInScene;
        private readonly ILogger _logger;

        public ClipContextMenuBuilder(UIClip uiClip,
                                      IClipPlayer clip,
                                      IStudioScene activeScene,
                                      IReadOnlyList<StudioFolder> clipFoldersInScene,
                                      IReadOnlyList<UIActor> actorsInScene) : base(activeScene)
        {
            _logger = Logger.GetLogger<ClipContextMenuBuilder>();
            _uiClip = uiClip;
            _clip = clip;
            _clipFoldersInScene = clipFoldersInScene;
            _actorsInScene = actorsInScene;
        }

        public override List<IContextMenuItem> GetContextMenuItems()
        {
            // Reference comparison against the presenter's active clip, read once when the menu is
            // built, so the items reflect the state at opening time.
            var isActiveClip = ScenePresenter.instance.ActiveClip == _clip;
            var isSelectedForExport = _uiClip.IsSelectedForExport;

            var contextMenuItems = new List<IContextMenuItem>
            {
                new ContextMenuItem("Rename", () => { _uiClip.RaiseOnStartRenameRequested(); })
            };

            if (isActiveClip)
            {
                // The method group is bound now and invoked on click.
                contextMenuItems.Add(new ContextMenuItem("Return to live scene", ScenePresenter.instance.DeselectActiveClip));
            }
            else
            {
                contextMenuItems.Add(new ContextMenuItem("View/edit clip", () => { ScenePresenter.instance.SetActiveClip(_uiClip); }));
                // The label follows the flag read above: a clip already selected for export shows
                // 'Remove from export list', and the click toggles it off.
                contextMenuItems.Add(new ContextMenuItem(isSelectedForExport ? "Remove from export list" : "Add to export list", _uiClip.ToggleIsSelectedForExport));
                contextMenuItems.Add(new ContextMenuDivider(string.Empty));

                contextMenuItems.AddRange(GetRetargetMenuItems(_uiClip, _actorsInScene));
                contextMenuItems.Add(GetMoveToFolderMenuItem(_clip, _clipFoldersInScene));
            }

            contextMenuItems.Add(new ContextMenuDivider(string.Empty));
            contextMenuItems.Add(new ContextMenuItem("Remove from scene",
                                                     () =>
                                                     {
                                                         ScenePresenter.instance.RequestRemoveClip(_clip);
                                                     },
                                                     StudioSceneHelper.CanBeDeleted(_uiClip.ItemType, ActiveScene),
                                                     shortcutKeyName: "delete"));

            return contextMenuItems;
        }

        /// <summary>
        /// With exactly one motion, the actor list sits directly under 'Set target actor'.
        /// Otherwise each motion gets its own submenu under 'Set target actors'. With zero motions
        /// the loop adds nothing, so that parent is disabled because submenus is empty.
        /// </summary>
        private List<IContextMenuItem> GetRetargetMenuItems(UIClip clip, IEnumerable<UIActor> actorsInScene)
        {
            var returnMenuItems = new List<IContextMenuItem>();

            if (clip.ClipMotions.Count() == 1)
            {
                returnMenuItems.Add(new ContextMenuItem("Set target actor",
                                                        null,
                                                        true,
                                                        GetRetargetOptionsForClipMotion(clip.ClipMotions.First(), clip, actorsInScene)));
                return returnMenuItems;
            }

            var submenus = new EventList<IContextMenuItem>();

            foreach (var clipMotion in clip.ClipMotions)
            {
                var motionName = clipMotion.Name;

                // Motions without a target get a rich-text warning appended, for example a motion
                // named Walk shows 'Walk <b>(No target Actor!)</b>'.
                if (!clipMotion.HasTargetActor)
                {
                    motionName += " <b>(No target Actor!)</b>";
                }

                submenus.Add(new ContextMenuItem(motionName,
                                                 null,
                                                 true,
                                                 GetRetargetOptionsForClipMotion(clipMotion, clip, actorsInScene)));
            }

            returnMenuItems.Add(new ContextMenuItem("Set target actors",
                                                    null,
                                                    submenus.Count > 0,
                                                    submenus));

            return returnMenuItems;
        }

        /// <summary>
        /// Builds one entry per scene actor. The motion's own target is shown disabled with
        /// '(current target)'. An actor already used by a motion of the same clip is shown disabled
        /// with that motion's name. Any other actor is clickable and retargets this motion. An
        /// empty actor list yields a single disabled placeholder, so the submenu is never empty.
        /// </summary>
        private EventList<IContextMenuItem> GetRetargetOptionsForClipMotion(UIClipMotion motion, UIClip parentClip, IEnumerable<UIActor> actorsInScene)
        {
            var subMenuItems = new EventList<IContextMenuItem>();

            foreach (var actor in actorsInScene)
            {
                ContextMenuItem contextMenuItem = null;

                // The current-target check comes first, so the presenter lookup below only runs
                // for actors this motion does not already target.
                if (actor == motion.TargetActor)
                {
                    contextMenuItem = new ContextMenuItem($"{actor.Name} (current target)", null, false);
                }
                else if (ScenePresenter.instance.ClipHandler.TryGetClipMotionByTargetActor(parentClip, actor, out var clipMotion))
                {
                    contextMenuItem = new ContextMenuItem($"{actor.Name} (used by {clipMotion.Name})", null, false);
                }
                else
                {
                    contextMenuItem = new ContextMenuItem($"{actor.Name}", () => { ScenePresenter.instance.SetClipMotionActorTarget(motion, actor); });
                }

                subMenuItems.Add(contextMenuItem);
            }

            if (subMenuItems.Count == 0)
            {
                subMenuItems.Add(new ContextMenuItem("No actors in scene", null, false));
            }

            return subMenuItems!;
        }

        /// <summary>
        /// Resolves the clip's current folder only if the scene reports one. Every folder gets an
        /// entry, disabled when it is the current folder, and 'Remove from folder' is appended only
        /// when the clip is in a folder. The parent is enabled only when at least one folder
        /// exists.
        /// </summary>
        private IContextMenuItem GetMoveToFolderMenuItem(IClipPlayer clip, IEnumerable<StudioFolder> foldersInScene)
        {
            // A direct cast, so a clip that is not an ISceneElement throws InvalidCastException
            // here.
            var sceneElement = (Entities.ISceneElement)clip;

            StudioFolder currentFolder = null;
            var isInFolder = false;

            if (ActiveScene.IsInFolder(sceneElement, out var folderId))
            {
                currentFolder = ActiveScene.FindFolderById(folderId, FolderCategory.Clips);
                isInFolder = true;
            }

            var subMenuItems = new EventList<IContextMenuItem>();
            var hasAnyFolder = foldersInScene.Count() != 0;

            foreach (var folder in foldersInScene)
            {
                var isCurrentFolder = folder == currentFolder;
                // A null folder name becomes an empty label.
                subMenuItems.Add(new ContextMenuItem(folder.name ?? string.Empty,
                                                     async () =>
                                                     {
                                                         try
                                                         {
                                                             await ActiveScene.UpdateAssetToFolder(sceneElement, folder);
                                                             // Runs only after the await succeeds and reports
                                                             // whether the clip was in a folder before and that
                                                             // it is in one now.
                                                             StudioRuntimeUnity.mixPanelTrackingManager!.TrackClipFolderMoved(isInFolder, true);
                                                         }
                                                         catch (Exception ex)
                                                         {
                                                             // Exceptions from the move or the tracking call are
                                                             // logged here and not rethrown.
                                                             _logger.Error(ex, "Failed to move {@SceneElement} to {@Folder}", sceneElement, folder);
                                                         }
                                                     },
                                                     interactable: !isCurrentFolder));
            }

            if (isInFolder)
            {
                subMenuItems.Add(new ContextMenuItem("Remove from folder",
                                                     async () =>
                                                     {
                                                         try
                                                         {
                                                             // Passing null as the folder clears the clip's
                                                             // folder assignment.
                                                             await ActiveScene.UpdateAssetToFolder(sceneElement, null);
                                                             StudioRuntimeUnity.mixPanelTrackingManager!.TrackClipFolderMoved(true, false);
                                                         }
                                                         catch (Exception ex)
                                                         {
                                                             _logger.Error(ex, "Failed to remove {SceneElement} from folder", sceneElement?.name);
                                                         }
                                                     }));
            }

            // The parent's own action does nothing; only its submenu entries act.
            return new ContextMenuItem("Move to folder", () => { }, hasAnyFolder, subMenuItems);
        }
    }
}
