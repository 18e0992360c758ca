/*
 * Brings together what views need from an open scene. It inherits the undoable edit commands and
 * the undo/redo stack, and adds the entity world, the cloud ids and the SceneAPI. It raises events
 * for Command API requests and for remote and element changes. Creating, deleting and moving
 * clips, assets and folders are asynchronous, and many of these calls report success as a bool.
 * The interface is IDisposable.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Entities;
using Entities.Abstractions.Generics;
using Entities.Animation;
using Entities.Animation.Actions.LiveActions;
using Entities.Animator;
using Entities.Persistence;
using EntityTypes.CommandApiTypes;
using EntityTypes.Folders;
using GarmeDor.models;
using GarmeDor.models.assets;
using GarmeDor.models.ValueObjects;
using StudioRuntimes.FileAPI.Scene;
using StudioRuntimes.Utilities;

namespace StudioRuntimes
{
    /// <summary>An open scene: its world of entities, clips and folders, its link to the cloud and the Command API
    /// requests addressed to it.</summary>
    public interface IStudioScene : IStudioSceneCommands, IStudioCommandStack, IDisposable
    {
        World world { get; }
        SceneAPI sceneAPI { get; }
        bool isSyncing { get; }
        TeamId teamId { get; }
        ProjectId projectId { get; }
        SceneId sceneId { get; }
        WorldAnimatorController worldAnimatorController { get; }
        /// <summary>Detects the foot locks of recorded layers again after their motion or filters change.</summary>
        PostProcessAnimatorController postProcessController { get; }
        EventList<StudioFolder> ClipFolders { get; }
        EventList<StudioSceneCommand> SceneCommands { get; }

        /// <summary>
        /// These five events carry the inputs of Command API requests: calibration, recording start
        /// and stop, tracker, and live stream.
        /// </summary>
        event EventHandler<CommandAPICalibrationInput> onCalibrateCommand;
        event EventHandler<CommandAPIRecordingInput> onStartRecordingCommand;
        event EventHandler<CommandAPIRecordingInput> onStopRecordingCommand;
        event EventHandler<CommandAPITrackerInput> onTrackerCommand;
        event EventHandler<CommandAPILiveStreamInput> OnLiveStreamCommand;
        event EventHandler<StudioSceneCommand> onSceneCommandUpdated;
        event EventHandler<SerializedPropertyChange> onRemoteChangesApplied;
        event ActorSkinUpdated onActorRetargetUpdated;
        event EventHandler<SceneElementFolderChangeArgs> onSceneElementFolderChangeArgs;
        event EventHandler<SceneElementUpdatedArgs> onSceneElementUpdated;

        /// <summary>
        /// Generic over the clip type. The new() constraint lets the implementation build the clip
        /// itself, so the caller supplies only the take name. awaitFullUpload defaults to false
        /// here and on the other create methods.
        /// </summary>
        Task<ClipType> CreateAnimationClip<ClipType>(string takeName, bool markActiveTake = false, IProgress<float> progress = null, bool awaitFullUpload = false) where ClipType : AnimationClip, new();
        /// <summary>
        /// Unlike CreateAnimationClip, this takes a clip the caller has already built, plus an
        /// optional folder that is null by default.
        /// </summary>
        Task<bool> CreateClip(AnimationClip clip, StudioFolder folder = null, IProgress<float> progress = null, bool awaitFullUpload = false);
        Task<bool> CreateClipAsset(BaseClip clip, IProgress<float> progress = null, bool awaitFullUpload = false);
        /// <summary>
        /// Returns the created entity rather than a bool, built for the given asset type.
        /// </summary>
        Task<Entity> CreateDefaultAsset(RmpAssetType assetType, StudioFolder folder = null, IProgress<float> progress = null, bool awaitFullUpload = false);
        Task<bool> CreateSceneElementEntity(Entity entity, RmpAssetType assetType, IProgress<float> progress = null, bool awaitFullUpload = false);
        SceneElementMetadata GetSceneElementMetadata(ISceneElement sceneElement);
        Task<bool> DeleteSceneElementEntity(Entity entity);
        /// <summary>
        /// Two overloads, one for clips and one for live actions; DeleteSceneElement takes any
        /// ISceneElement.
        /// </summary>
        Task<bool> DeleteSceneElementLACS(BaseClip sceneElement);
        Task<bool> DeleteSceneElementLACS(BaseLiveAction sceneElement);
        Task<bool> DeleteSceneElement(ISceneElement sceneElement);
        int GetUnsyncedDataCount();
        bool ActorCalibrationNeeded();
        bool IsCurrentlySyncingChanges();

        /// <summary>
        /// Returns the new folder's id; the category defaults to Media.
        /// </summary>
        Task<FolderId> CreateFolder(string folderName, string folderPath, FolderCategory folderCategory = FolderCategory.Media);
        void DeleteAllFolders();
        Task DeleteFolder(StudioFolder folder, bool deleteContents = false);
        Task EmptyFolderContents(StudioFolder folder);
        FolderId GetFolderIdForAsset(ISceneElement sceneElement);
        Task<bool> UpdateAssetsToFolders(List<ISceneElement> sceneElements, StudioFolder folder);
        Task<bool> UpdateAssetsToFolder(List<ISceneElement> sceneElements, StudioFolder folder);
        Task UpdateAssetToFolder(ISceneElement sceneElement, StudioFolder folder);
        Task RenameFolder(string newName, StudioFolder folder, IProgress<float> progress = null);
        /// <summary>
        /// The category defaults to Legacy, not Media as in CreateFolder, so a lookup that relies
        /// on both defaults passes a different category from the one the folder was created with.
        /// </summary>
        StudioFolder FindFolderById(FolderId folderId, FolderCategory category = FolderCategory.Legacy);
        /// <summary>
        /// Try-style: the bool says whether the element is in a folder, and folderId gives that
        /// folder when it is.
        /// </summary>
        bool IsInFolder(ISceneElement sceneElement, out FolderId folderId);
    }
}
