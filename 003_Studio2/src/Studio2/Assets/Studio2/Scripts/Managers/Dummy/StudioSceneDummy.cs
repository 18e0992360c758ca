using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Numerics;
using System.Threading.Tasks;
using Entities;
using Entities.Abstractions.Generics;
using Entities.Animation;
using Entities.Animation.Actions;
using Entities.Animation.Actions.LiveActions;
using Entities.Animation.AnimXCurves;
using Entities.Animation.ClipPlayer;
using Entities.Animation.Constraints;
using Entities.Animation.Layers;
using Entities.Animation.TimeTransform;
using Entities.Animator;
using Entities.Components;
using Entities.Components.Animation;
using Entities.Components.LiveInput;
using Entities.Connection;
using Entities.ExposedDetails;
using Entities.ExposedDetails.DetailContainers;
using Entities.ExposedDetails.Methods;
using Entities.Helper;
using Entities.Helper.Enums;
using Entities.Persistence;
using Entities.Persistence.IWorld;
using Entities.Persistence.Notifications;
using Entities.Persistence.Serializer;
using Entities.Pipeline;
using EntitiesExporters.Export;
using EntitiesExporters.Importers.FBX;
using EntitiesUserFunctions;
using EntitiesUserFunctions.Commands;
using EntitiesUserFunctions.Commands.ExposedDetailCommands;
using EntitiesUserFunctions.Commands.LiveInputPairing;
using EntityTypes;
using EntityTypes.CommandApiTypes;
using EntityTypes.Folders;
using GarmeDor.models;
using GarmeDor.models.assets;
using GarmeDor.models.ValueObjects;
using StudioRuntimes;
using StudioRuntimes.FileAPI.Scene;
using StudioRuntimes.Managers;
using StudioRuntimes.TransformHandles;
using StudioRuntimes.Utilities;
using TaskManagement;
using AssetId = GarmeDor.models.ValueObjects.AssetId;
using SceneId = GarmeDor.models.ValueObjects.SceneId;
using StudioFolder = StudioRuntimes.Utilities.StudioFolder;
using TeamId = GarmeDor.models.ValueObjects.TeamId;
using Task = System.Threading.Tasks.Task;
using Studio.LiveStreamFrames;


namespace Assets.Studio2.Scripts.Managers.Dummy
{
    /// <summary>
    /// IStudioScene that implements all stuffs as a dummy. Will be used when megastudio is not wanted to be connected.
    /// </summary>
    public partial class StudioSceneDummy : IStudioScene, IStudioSceneCommands, IStudioCommandStack, IDisposable
    {
        
        /// <summary>
        /// These ids are fixed strings, so all dummy instances report the same team, project and
        /// scene.
        /// </summary>
        private readonly TeamId _dummyTeamId = TeamId.FromString("Dummy team Id");
        private readonly ProjectId _dummyProjectId = ProjectId.FromString("Dummy Project Id");
        private readonly SceneId _dummySceneId = SceneId.FromString("Dummy Scene Id");
        public World world { get; private set; }
        public LiveActionStatePoller LiveActionStatePoller { get; private set; }
        public SceneAPI sceneAPI { get; }
        public bool isSyncing => false;

        public TeamId teamId => _dummyTeamId;
        public ProjectId projectId => _dummyProjectId;
        public SceneId sceneId => _dummySceneId;

        public StudioSceneDummy()
        {
            // Every instance starts from the same file, resolved one level above the Unity data
            // folder. Changes are not written back to it.
            world = WorldSerializer.LoadFromFileWorld(Path.Combine(UnityEngine.Application.dataPath, "../StandaloneAssets/TwoActors_2Recordings_coil.entities"));
        }

        public void Dispose()
        {
            // Disposing the world ends this scene. The instance should not be used afterwards.
            world.Dispose();
        }

        #region Clip Folder

        /// <summary>
        /// Folders live only in memory and start empty for each instance.
        /// </summary>
        public EventList<StudioFolder> ClipFolders { get; private set; } = new();

        #endregion

        #region Commands
        
        private readonly EntitiesCommandManager _entitiesCommandManager = new EntitiesCommandManager(true);
        private ICommand _temporaryCommand;

        /// <summary>
        /// Executes the provided command through the command manager.
        /// </summary>
        /// <param name="command">Command provided.</param>
        /// <param name="canUndo">If command can be undone. E.g. Commands like deletion, haven't the ability to be undone.</param>
        public void Do(ICommand command, bool canUndo = true)
        {
            _entitiesCommandManager.Do(command, canUndo);
        }
        public EventList<StudioSceneCommand> SceneCommands { get; } = new();


        
        #region Updates

        public event EventHandler<CommandAPICalibrationInput> onCalibrateCommand;
        public event EventHandler<CommandAPIRecordingInput> onStartRecordingCommand;
        public event EventHandler<CommandAPIRecordingInput> onStopRecordingCommand;
        public event EventHandler<CommandAPITrackerInput> onTrackerCommand;
        public event EventHandler<CommandAPILiveStreamInput> OnLiveStreamCommand;
        public event EventHandler<SerializedPropertyChange> onRemoteChangesApplied;
        public event EventHandler<StudioSceneCommand> onSceneCommandUpdated;
        public event ActorSkinUpdated onActorRetargetUpdated;
        public event EventHandler<SceneElementFolderChangeArgs> onSceneElementFolderChangeArgs;
        public event EventHandler<SceneElementUpdatedArgs> onSceneElementUpdated;

        #endregion

        #endregion

        #region IStudioCommands
        #region Clip

        public void AddComponent(Entity entity, Type type)
        {
            //Handle commands
            Do(new AddComponentCommand(entity, type));
        }

        public void AddConstraintΤοSelectedEntity(BaseClip clip, Type type, AnimatableComponent targetAnimatable, EntityComponent targetComponent,
            AnimatableComponent sourceAnimatable, EntityComponent sourceComponent)
        {
            Do(new AddConstraintToSelectedEntityCommand(clip, type, targetAnimatable, targetComponent, sourceAnimatable, sourceComponent));
        }

        public void AddToExposedEventListContainer(ExposedEventListContainer container, object value)
        {
            Do(new AddToExposedEventListContainerCommand(container, value));
        }

        public void ChangeEntityVisibilityState(AnimatableComponent animatableComponent,
            EntityVisibilityState entityVisibilityState)
        {
            Do(new ChangeEntityVisibilityCommand(animatableComponent, entityVisibilityState));
        }

        public void ChangeHumanoidMeshVisibilityState(AnimatableComponent animatableComponent, MeshVisibilityState visibilityState)
        {
            Do(new ChangeHumanoidMeshVisibilityCommand(animatableComponent, visibilityState));
        }

        public void CharacterizeEntity(Entity entity)
        {
            Do(new CharacterizeCommand(entity));
        }

        public Task<ClipType> CreateAnimationClip<ClipType>(string takeName, bool markActiveTake = false, IProgress<float> progress = null, 
            bool awaitFullUpload = false) where ClipType : AnimationClip, new()
        {
            var newTake = new ClipType();
            newTake.name = takeName;
            
            // The clip is only constructed and named, not added to the world. Callers pass it to
            // CreateClip to add it.
            if (markActiveTake)
                world.SetActiveClip(newTake);

            return Task.FromResult(newTake);
        }

        /// <summary>
        /// Will create a new clip provided
        /// </summary>
        /// <param name="clip">Clip to be added</param>
        /// <param name="folder">Folder where to add. If not provided will be found automatically</param>
        /// <param name="progress">Progress to be reported to by calling function.</param>
        /// <param name="awaitFullUpload">If progress to be reported has to do with upload progress and not just creation progress.</param>
        /// <returns>Returns boolean if process completed successfully.</returns>
        public async Task<bool> CreateClip(AnimationClip clip, StudioFolder folder = null, IProgress<float> progress = null, bool awaitFullUpload = false)
        {
            // An empty name is rejected before anything is added to the world.
            if(string.IsNullOrEmpty(clip.name))
                throw new ArgumentException("Clip name cannot be null or empty");
            return await CreateClipAsset(clip, progress, awaitFullUpload);
        }
        #endregion
        
        #region Entity

        public Task<bool> CreateClipAsset(BaseClip clip, IProgress<float> progress = null, bool awaitFullUpload = false)
        {
            // The clip is flagged as syncing before it enters the world, and nothing here marks it
            // complete.
            clip.SetIsSyncing(true);
            world.Add(clip);
            // The literal is never empty, so this always completes synchronously with true.
            return Task.FromResult(!string.IsNullOrEmpty("Demo asset ID"));
        }
        public Task<bool> CreateClipGroup(ClipGroup clipGroup, StudioFolder folder = null, bool markActive = false, IProgress<float> progress = null)
        {
            clipGroup.SetIsSyncing(true);
            world.Add(clipGroup);
            return Task.FromResult(!string.IsNullOrEmpty("Demo asset ID"));
        }

        /// <summary>
        /// Create a new scene asset with the provided asset type.
        /// </summary>
        /// <param name="assetType">Asset type provided.</param>
        /// <param name="folder">Folder where to add. If not provided will be found automatically</param>
        /// <param name="progress">Progress to be reported to by calling function.</param>
        /// <param name="awaitFullUpload">If progress to be reported has to do with upload progress and not just creation progress.</param>
        /// <returns>The created asset entity, null if creation was unsuccessful.</returns>
        public async Task<Entity> CreateDefaultAsset(RmpAssetType assetType, StudioFolder folder = null, IProgress<float> progress = null,
            bool awaitFullUpload = false)
        {
            Entity assetEntity;

            // Asset Type
            switch (assetType)
            {
                case RmpAssetType.Person:
                    assetEntity = EntityFactory.CreateEntityWithActorProfile();
                    break;
                case RmpAssetType.Model: //note: fallthrough
                case RmpAssetType.Prop:
                    assetEntity = EntityFactory.CreateCubeWorld("Cube").RootEntities.First();
                    break;
                default:
                    assetEntity = EntityFactory.CreateEntityWithTransform(assetType.ToString());
                    break;
            }

            // Common behaviour
            assetEntity.Rename(string.Format("{0}", assetType));
            // The IfNotExist form keeps this step valid whichever factory branch ran. Adding the
            // component unconditionally could attach a second one.
            assetEntity.AddComponentIfNotExist<AnimatableComponent>();

            // Asset type behaviour
            switch (assetType)
            {
                // Camera and Light reach this point through the default factory branch, so they
                // carry only a transform before their component is added.
                case RmpAssetType.Camera:
                    assetEntity.AddComponent<CameraComponent>();
                    break;
                case RmpAssetType.Light:
                    assetEntity.AddComponent<LightComponent>();
                    break;
                default:
                    break;
            }
            
            // The root is returned rather than the entity itself, which matters for the cube
            // branch where the entity came out of another world. Progress is not forwarded.
            // Because CreateSceneElementEntity always yields true here, the null result is never
            // produced.
            return await CreateSceneElementEntity(assetEntity, assetType, null, awaitFullUpload) ? assetEntity.root : null;
        }

        /// <summary>
        /// Get metadata of scene element. Only works in actual sessions.
        /// </summary>
        /// <param name="sceneElement">Scene element to get.</param>
        /// <returns>Metadata of scene element, default data if session is currently in offline mode.</returns>
        public SceneElementMetadata GetSceneElementMetadata(ISceneElement sceneElement)
        {
            // The dummy has no session, so only the default metadata is returned.
            return default;
        }
        
        /// <summary>
        /// Creates a new entity in the scene.
        /// </summary>
        /// <param name="entity">Entity to add to the scene.</param>
        /// <param name="assetType">Asset type of entity.</param>
        /// <param name="progress">Progress to be reported to by calling function.</param>
        /// <param name="awaitFullUpload">If progress to be reported has to do with upload progress and not just creation progress.</param>
        /// <returns>Task returning boolean value if creation wasn't successful.</returns>
        public Task<bool> CreateSceneElementEntity(Entity entity, RmpAssetType assetType, IProgress<float> progress = null, bool awaitFullUpload = false)
        {
            // The entity is added as a root before it is flagged, so it is already in the world
            // when it reports syncing.
            world.AddEntityAsRoot(entity);
            entity.SetIsSyncing(true);
            
            // Progress goes 0.2 and then 1, and only when a reporter is supplied.
            if(progress != null)
                progress.Report(0.2f);
            
            var asset_id = "Demo Asset ID";
            
            if(progress != null)
                progress.Report(1f);

            return Task.FromResult(!string.IsNullOrEmpty(asset_id));
        }
        
        

        public Task<bool> DeleteSceneElementEntity(Entity entity)
        {
            // Get the root of the object.
            var rootEntity = entity.root;

            if (rootEntity is null)
                throw new Exception("Cannot delete scene asset. Root component not found for entity:" + entity.name);

            #region Remove Pairings
                // Pairings are looked up on the entity that was passed in, not on its root. The
                // unpair commands run directly through their own Do, so they never reach the undo
                // stack and this deletion cannot be undone. They run before the root is removed,
                // while the world still holds both sides of each pairing.
                if (entity.TryGetComponent<NewtonComponent>(out var newtonComponent))
                {
                    if (newtonComponent.TryGetPairedBodyCapture(out _))
                        new UnpairNewtonFromBodyCaptureCommand(world, newtonComponent).Do();

                    if (newtonComponent.TryGetPairedSmartgloveLeft(out _))
                        new UnpairNewtonFromSmartglovesLeftCommand(world, newtonComponent).Do();

                    if (newtonComponent.TryGetPairedSmartgloveRight(out _))
                        new UnpairNewtonFromSmartglovesRightCommand(world, newtonComponent).Do();

                    if (newtonComponent.TryGetPairedFaceCapture(out _))
                        new UnpairNewtonFromFaceCaptureCommand(world, newtonComponent).Do();
                }

            #endregion

            // Removing the root takes the whole hierarchy with it, even when a child entity was
            // passed in.
            world.Remove(rootEntity);
            
            // Completion is marked after removal so observers see the element gone before it
            // reports done.
            rootEntity.SetSyncingComplete();
            NotificationSystem.Log($"Deleted \"{entity.name}\" successfully.");
            
            return Task.FromResult(true);
        }
        #endregion
        
        #region LACS

        public async Task<bool> DeleteSceneElementLACS(BaseClip sceneElement)
        {
            return await BaseDeleteSceneElementLACS(sceneElement);
        }
        
        private Task<bool> BaseDeleteSceneElementLACS(ISceneElement sceneElement)
        {
            // Entities are rejected because their removal also has to clear device pairings, which
            // DeleteSceneElementEntity handles.
            if (sceneElement is Entity)
            {
                throw new NotSupportedException("Entites must be deleted through method:DeleteSceneElementEntity");
            }

            // Deletion requires the element to report syncing complete. Otherwise this throws, so
            // elements left in the syncing state by CreateClipAsset or CreateClipGroup cannot be
            // deleted through here until they are completed.
            if (!sceneElement.IsSyncingComplete())
            {
                throw new Exception(
                    $"Trying to delete a SceneElement:{sceneElement.name}, typeof:{sceneElement.GetType()} before is fully synced.");
            }

            world.Remove(sceneElement);
            // Syncing is set and then completed straight after removal, so the removed element
            // ends in the completed state.
            sceneElement.SetIsSyncing(true);
            sceneElement.SetSyncingComplete();
            return Task.FromResult(true);
        }

        public async Task<bool> DeleteSceneElementLACS(BaseLiveAction sceneElement)
        {
            return await BaseDeleteSceneElementLACS(sceneElement);
        }

        public async Task<bool> DeleteSceneElementLACS(ClipGroup sceneElement)
        {
            return await BaseDeleteSceneElementLACS(sceneElement);
        }
        #endregion L

        #region Generic
        #region General

        public void ExecuteExposedMethod(BaseExposedMethodContainer method)
        {
            var command = ExposedMethodManager.CreateMethodCommand(method);

            // A method without a matching command is silently ignored and adds nothing to the undo
            // stack.
            if(command != null)
                Do(command);
        }
        
        /// <summary>
        /// Get count of all unsynced data like remote created entities.
        /// </summary>
        /// <returns>A count of unsynced elements.</returns>
        public int GetUnsyncedDataCount()
        {
            // Nothing is ever pending, so this is always zero.
            return 0;
        }

        /// <summary>
        /// Import an fbx file to megastudio users Media library through API call.
        /// </summary>
        /// <param name="fbxFilePath">Path of the fbx file.</param>
        /// <param name="fbxImporterOptions">FBX importer options.</param>
        /// <param name="assetType">Asset type of the imported file.</param>
        /// <returns>True if import process was successful.</returns>
        public async Task<bool> ImportFBXFile(string fbxFilePath, FbxImporterOptions fbxImporterOptions, RmpAssetType assetType)
        {
            var importer = new FbxImporter();
            var result = await importer.ReadWorldAsync(fbxFilePath, fbxImporterOptions);
            // Only the first root of the imported world becomes a scene element. Any other roots
            // are not added.
            var entity = result.RootEntities[0];
            
            var clipPlayers = result.animation.sceneAnimationClips.ToList();
            // The entity task is started before the clips are created and awaited only after them.
            // Because CreateSceneElementEntity completes synchronously here, the entity is already
            // in the world when the first clip is added.
            var createSceneAssetTask = CreateSceneElementEntity(entity, assetType);

            // Clips are created one at a time, in the order the importer returned them. Players
            // that are neither AnimationClip nor ClipGroup are skipped, and the method still
            // returns true.
            foreach (var clipPlayer in clipPlayers)
            {
                switch (clipPlayer)
                {
                    case AnimationClip animationClip:
                        await CreateClip(animationClip);
                        break;

                    case ClipGroup clipGroup:
                        await CreateClipGroup(clipGroup);
                        break;

                    default: break;
                }
            }

            await createSceneAssetTask;

            return true;
        }
        
        public bool ActorCalibrationNeeded()
        {
            return false;
        }
        public bool IsCurrentlySyncingChanges()
        {
            return false;
        }

        public async Task<bool> DeleteSceneElement(ISceneElement sceneElement)
        {
            // The body runs on a thread-pool thread. IClipPlayer is tested first, so an element
            // matching both types is removed as a clip player. Entities are only taken out of the
            // root list, with no unpairing.
            return await Task.Run(() =>
            {
                if (sceneElement is IClipPlayer cp)
                {
                    world.animation.Remove(cp);
                    return true;
                }

                if (sceneElement is Entity e)
                {
                    world.RootEntities.Remove(e);
                    return true;
                }
                
                return false;
            });
        }
        
        public void MoveInExposedEventListContainer(ExposedEventListContainer container, int fromValue, int toValue)
        {
            Do(new MoveInExposedEventListContainerCommand(container, fromValue, toValue));
        }

        /// <summary>
        /// Must follow StartMovingMultipleKeys. Until then the temporary command is null and the
        /// cast call throws. Each call forwards the deltas to the command created by the most
        /// recent start.
        /// </summary>
        public void MoveMultipleKeys(TimeLong timeDifference, float valueDifference)
        {
            ((MoveMultipleAnimationKeysCommand)_temporaryCommand).Move(timeDifference, valueDifference);
        }
        public void PairNewtonWithInputDevice(NewtonComponent newtonComponent, BaseLiveInputComponent liveInputComponent)
        {
            Do(new PairNewtonWithBodyCaptureCommand(world, newtonComponent, liveInputComponent));
        }

        public void PairNewtonWithInputDevice(NewtonComponent newtonComponent, SmartglovesComponent smartglovesComponent)
        {
            Do(new PairNewtonWithSmartglovesCommand(world, newtonComponent, smartglovesComponent));
        }

        public void PairNewtonWithInputDevice(NewtonComponent newtonComponent, FaceCaptureComponent faceCaptureComponent)
        {
            Do(new PairNewtonWithFaceCaptureCommand(world, newtonComponent, faceCaptureComponent));
        }

        public void PlayRangeChangeCommand(AnimationClip clip, TimeRangeLong newRange)
        {
            Do(new PlayRangeChangeCommand(world, clip, newRange));
        }

        public void RangeChangeCommand(AnimationClip clip,BaseLayer layer, TimeRangeLong newRange)
        {
            Do(new RangeChangeCommand(clip, layer, newRange));
        }

        public void Redo()
        {
           _entitiesCommandManager.Redo();
        }

        public void RemoveComponent(EntityComponent component)
        {
            Do(new RemoveComponentCommand(component));
        }

        public void RemoveFromExposedEventListContainer(ExposedEventListContainer container, int value)
        {
            Do(new RemoveFromExposedEventListContainerCommand(container, value));
        }

        public void RenameClip(AnimationClip clip, string name)
        {
            Do(new RenameClipCommand(clip, name));
        }

        public void RenameClipGroup(ClipGroup clipGroup, string name)
        {
            Do(new RenameClipGroupCommand(clipGroup, name));
        }

        public void RenameEntity(Entity entity, string name)
        {
            Do(new RenameEntityCommand(entity, name));
        }
        
        /// <summary>
        /// Will retry to sync an element that has failed creation
        /// </summary>
        /// <param name="sceneElement">Element to retry</param>
        /// <exception cref="Exception">Will throw an exception if trying to re-sync element that hasn't failed at first to create.</exception>
        public async Task RetrySyncingFailedElement(ISceneElement sceneElement)
        {
            // Only elements flagged as failed may be retried. Any other element throws.
            if (!sceneElement.isSyncingFailed)
                throw new Exception("Trying to re-sync an element that hasn't failed:" + sceneElement.name);
            
            // Every entity is re-created as a Person, whatever its original type was. Elements
            // that are not an entity, a clip or a live action are left as they are.
            if (sceneElement is Entity entity)
                await CreateSceneElementEntity(entity, RmpAssetType.Person);
            else if (sceneElement is AnimationClip clip)
                await CreateClip(clip);
            else if (sceneElement is BaseLiveAction action)
                await CreateAction(action);
        }

        public void SetActiveConstraint(IActorClip clip, bool active , Type type)
        {
            Do(new SetActiveConstraintCommand(clip, type, active));
        }

        /// <summary>
        /// This fixes the constraint type to ToeBendConstraint.
        /// </summary>
        public void SetActiveToeBend(IActorClip clip, bool active)
        {
            Do(new SetActiveConstraintCommand(clip, typeof(ToeBendConstraint), active));
        }

        /// <summary>
        /// This fixes the constraint type to TreadmillConstraint.
        /// </summary>
        public void SetActiveTreadmill(IActorClip clip, bool active)
        {
            Do(new SetActiveConstraintCommand(clip, typeof(TreadmillConstraint), active));
        }

        public void SetExposedProperty(ExposedLeaf container, object value)
        {
            Do(new SetExposedPropertyCommand(container, value));
        }

        #endregion
        
        public void ActiveMoveKey(BaseAction parentAction, FloatCurve curve, int index, TimeLong time, float value)
        {
        }

        /// <summary>
        /// Adds a new key to the curve.
        /// </summary>
        /// <param name="parentAction">Parent action.</param>
        /// <param name="curve">Curve of the key.</param>
        /// <param name="time">Time of the key.</param>
        /// <param name="value">Value of the key.</param>
        public void AddKey(BaseAction parentAction, FloatCurve curve, TimeLong time, float value)
        {
            _entitiesCommandManager.Do(new AddAnimationKeyCommand(parentAction, curve, time, value));
        }

        /// <summary>
        /// Removes a key from the curve.
        /// </summary>
        /// <param name="parentAction">Parent action.</param>
        /// <param name="curve">Curve of the key.</param>
        /// <param name="index">Index of the key.</param>
        public void RemoveKey(BaseAction parentAction, FloatCurve curve, int index)
        {
        }

        /// <summary>
        /// Edits the provided bool curve based on the provided set of operations.
        /// </summary>
        /// <param name="action">Action to be edited.</param>
        /// <param name="timeCurve">Time curve to be edited.</param>
        /// <param name="operations">Operations provided.</param>
        public void EditBoolCurve(BaseAction action, FloatCurve timeCurve, List<EditCurveOperation> operations)
        {
        }

        /// <summary>
        /// Start moving the selected key.
        /// </summary>
        /// <param name="action">Action to be edited.</param>
        /// <param name="curve">Curve to be edited.</param>
        /// <param name="key">Key to be edited.</param>
        public void StartMovingMultipleKeys(BaseAction action, FloatCurve curve, KeyInfo[] key)
        {
            // Replaces any earlier move command. The command is only kept here and is not passed
            // to Do, so moves made through it are not put on the undo stack by this class.
            _temporaryCommand = new MoveMultipleAnimationKeysCommand(action, curve, key);
        }

        #region session

        public void TimeTransformChangeCommand(AnimationClip clip, BaseTimeActionLayer layer, BaseTimeTransform newTimeTransform)
        {
            Do(new TimeTransformChangeCommand(world, clip, layer, newTimeTransform));
        }

        public void TrimLayerCommand(AnimationClip clip, BaseTimeActionLayer layer, TimeRangeLong newTrimmedRange)
        {
            Do(new TrimLayerCommand(world, clip, layer, newTrimmedRange));
        }

        public void Undo()
        {
            _entitiesCommandManager.Undo();
        }

        public void UnpairNewtonFromFaceCapture(NewtonComponent newtonComponent)
        {
            Do(new UnpairNewtonFromFaceCaptureCommand(world, newtonComponent));
        }

        public void UnpairNewtonFromLeftSmartglove(NewtonComponent newtonComponent)
        {
            Do(new UnpairNewtonFromSmartglovesLeftCommand(world, newtonComponent));
        }

        public void UnpairNewtonFromRightSmartglove(NewtonComponent newtonComponent)
        {
            Do(new UnpairNewtonFromSmartglovesRightCommand(world, newtonComponent));
        }

        public void UnpairNewtonFromBodyCapture(NewtonComponent newtonComponent)
        {
            Do(new UnpairNewtonFromBodyCaptureCommand(world, newtonComponent));
        }
        #endregion
        #endregion
        #endregion
        #region Folders

        #region Folders
        
        /// <summary>
        /// Will create a new folder with the provided parameters, for an scene element.
        /// </summary>
        /// <param name="folderName">Folder name.</param>
        /// <param name="folderPath">Relative folder path.</param>
        /// <param name="folderCategory">Folder category</param>
        /// <returns>The folder id of the created folder.</returns>
        public async Task<FolderId> CreateFolder(string folderName, string folderPath, FolderCategory folderCategory = FolderCategory.Media)
        {
            StudioFolder folder = null;
            
            // ClipFolders is modified on a thread-pool thread. The folder is read back only after
            // the await, so it is always assigned by the time it is returned.
            await Task.Run(() =>
            {
                // A fresh GUID per call keeps folder ids unique even when names and paths repeat.
                var folderId = AssetId.FromGuid(Guid.NewGuid());
                var asset = new RmpAsset()
                {
                    name = folderName,
                    folder_path = folderPath,
                    asset_id = folderId
                };

                folder = new StudioFolder(asset);

                ClipFolders.Add(folder);
            });
            
            return folder.folderId;
        }

        public void DeleteAllFolders()
        {
            ClipFolders.Clear();
        }

        /// <summary>
        /// Deletes a folder and its content, if bool is set to true.
        /// </summary>
        /// <param name="folder">Folder to be deleted.</param>
        /// <param name="deleteContents">If contents to be deleted will and removed.</param>
        public async Task DeleteFolder(StudioFolder folder, bool deleteContents = false)
        {
            await Task.Run(() =>
            {
                if (ClipFolders.Contains(folder))
                {
                    // With deleteContents false, the folder is emptied before it is dropped. With
                    // true, it is dropped with its contents untouched. Folders not in ClipFolders
                    // are ignored.
                    if (!deleteContents)
                    {
                        folder.EmptyContents();
                    }
                    ClipFolders.Remove(folder);
                }
            });
        }

        public async Task EmptyFolderContents(StudioFolder folder)
        {
            await Task.Run(() =>
            {
                folder.EmptyContents();
            });
        }

        /// <summary>
        /// Get folder id of scene element provided.
        /// Will look on the local studio2 generated elements.
        /// </summary>
        /// <param name="sceneElement">Scene element to find folder id of.</param>
        /// <returns>Returned Folder id, the default value if nothing is found.</returns>
        public FolderId GetFolderIdForAsset(ISceneElement sceneElement)
        {
            foreach (var folder in ClipFolders)
            {
                if (folder.Contains(sceneElement))
                {
                    return folder.folderId;
                }
            }

            // A miss here yields FolderId.EmptyFolderId, while IsInFolder reports a miss with a
            // null id.
            return FolderId.EmptyFolderId;
        }

        /// <summary>
        /// Elements are moved one after another, and the result is always true.
        /// </summary>
        public async Task<bool> UpdateAssetsToFolders(List<ISceneElement> sceneElements, StudioFolder folder)
        {
            foreach (var sceneElement in sceneElements)
            {
                await UpdateAssetToFolder(sceneElement, folder);
            }

            return true;
        }

        /// <summary>
        /// Update an asset to folder.
        /// This will first search the list of scene folders to find, then remove from the folder and add to the new folder..
        /// </summary>
        /// <param name="sceneElement">Scene element to be added.</param>
        /// <param name="folder">Folder to be added to.</param>
        public async Task UpdateAssetToFolder(ISceneElement sceneElement, StudioFolder folder)
        {
            await Task.Run(() =>
            {
                // The element is first removed from the folder it is already in, and only the
                // first match is used. With a null target folder, the call just takes the element
                // out of its folder.
                if (IsInFolder(sceneElement, out var id))
                {
                    // We found the folder.
                    FindFolderById(id, FolderCategory.Legacy).RemoveElementFromFolder(sceneElement);
                }

                folder?.AddElementToFolder(sceneElement);
            });
        }

        /// <summary>
        /// Will rename folder provided.
        /// </summary>
        /// <param name="newName">New provided name.</param>
        /// <param name="folder">Studio folder to rename.</param>
        /// <param name="progress">Progress to be reported to by calling function.</param>
        public async Task RenameFolder(string newName, StudioFolder folder, IProgress<float> progress = null)
        {
            await Task.Run(() =>
            {
                if (ClipFolders.Contains(folder))
                {
                    // The replacement asset carries only the new name and the existing path. No
                    // asset_id is set on it.
                    var asset = new RmpAsset()
                    {
                        name = newName,
                        folder_path = folder.folderPath
                    };

                    folder.UpdateFolder(asset);
                }
            });
        }
        #endregion

        #region obsolete

        /// <summary>
        /// Will return a folder based on the provided id
        /// </summary>
        /// <param name="folderId">Id of folder to find</param>
        /// <param name="category">Category of folder to be found.</param>
        /// <returns>Folder with provided id. If not found will return null</returns>
        public StudioFolder FindFolderById(FolderId folderId, FolderCategory category = FolderCategory.Legacy)
        {
            foreach (var folder in ClipFolders)
            {
                if (folder.folderId == folderId)
                {
                    return folder;
                }
            }

            return null;
        }

        /// <summary>
        /// This behaves the same as UpdateAssetsToFolders.
        /// </summary>
        public async Task<bool> UpdateAssetsToFolder(List<ISceneElement> sceneElements, StudioFolder folder)
        {
            foreach (var sceneElement in sceneElements)
            {
                await UpdateAssetToFolder(sceneElement, folder);
            }

            return true;
        }

        /// <summary>
        /// Returns whether provided scene element is in folder.
        /// </summary>
        /// <param name="sceneElement">Scene element provided.</param>
        /// <param name="folderId">Returned Folder id</param>
        /// <returns>True if in folder. False otherwise.</returns>
        public bool IsInFolder(ISceneElement sceneElement, out FolderId folderId)
        {
            foreach (var folder in ClipFolders)
            {
                if (folder.Contains(sceneElement))
                {
                    folderId = folder.folderId;
                        return true;
                }
            }

            // The out parameter must be assigned on every path, so a miss sets it to null.
            folderId = null;
            return false;
        }
        #endregion
        #endregion

        /// <summary>
        /// A new controller is built on every access. Callers should keep the instance if they need
        /// its state.
        /// </summary>
        public WorldAnimatorController worldAnimatorController => new WorldAnimatorController(world, false);
        /// <summary>
        /// This also returns a fresh instance per access.
        /// </summary>
        public PostProcessAnimatorController postProcessController => new PostProcessAnimatorController("Studio Scene Dummy Post Process");

        /// <summary>
        /// This exposes the manager's live stack, so popping it changes undo history directly.
        /// </summary>
        public Stack<ICommand> UndoStack => _entitiesCommandManager.undoStack;

        public Stack<ICommand> RedoStack => _entitiesCommandManager.redoStack;

        public bool CanUndo => _entitiesCommandManager.CanUndo;

        public bool CanRedo => _entitiesCommandManager.CanRedo;

        public void GoToUndoCommand(ICommand targetCommand)
        {
            // Undo is invoked repeatedly until the target command is reached. Whether the initial
            // command may also be undone follows the manager's own setting.
            UndoStack.PopStackUntilTarget(targetCommand, Undo, _entitiesCommandManager.AllowUndoInitialCommand);
        }

        public void GoToRedoCommand(ICommand targetCommand)
        {
            // Redo always lets the stack be popped down to and including the target.
            RedoStack.PopStackUntilTarget(targetCommand, Redo, true);
        }

        public void UndoAll()
        {
            // This loop ends only because each Undo pops one command from UndoStack. An Undo that
            // leaves the stack unchanged would loop forever.
            while (UndoStack.Count > 0)
                Undo();
        }

        public void RedoAll()
        {
            // Like UndoAll, this relies on each Redo shrinking RedoStack.
            while (RedoStack.Count > 0)
                Redo();
        }
    }
}
