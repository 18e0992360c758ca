/*
 * Holds one open scene: the Entities world with its two animator controllers, a command stack for
 * undoable edits mirrored by a visible history list, and the scene's elements and folders as
 * assets of the team API. Edits go through Do, Undo and Redo, which run the command, update that
 * command's history row and then write the world to the local file. Elements are created or
 * removed in the world first and then as assets, and each asset request marks its id on the
 * SceneAPI as a local change; other users' changes come back through the SceneAPI's asset event.
 * Two maps keyed by element guid, one to the element's asset and one to its folder id, are shared
 * by the element, folder and history code, and SetAssets fills them after construction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Entities;
using Entities.Abstractions.Generics;
using Entities.Animation;
using Entities.Animation.Actions;
using Entities.Animation.Actions.LiveActions;
using Entities.Animation.AnimXCurves;
using Entities.Animation.ClipPlayer;
using Entities.Animation.Layers;
using Entities.Animator;
using Entities.Components;
using Entities.Components.Animation;
using Entities.Components.LiveInput;
using Entities.ExposedDetails;
using Entities.ExposedDetails.DetailContainers;
using Entities.ExposedDetails.Methods;
using Entities.Helper;
using Entities.Helper.Enums;
using Entities.Persistence;
using Entities.Persistence.Serializer;
using Entities.Pipeline;
using EntitiesExporters.Importers.FBX;
using EntitiesUserFunctions;
using EntitiesUserFunctions.Commands;
using EntitiesUserFunctions.Commands.ExposedDetailCommands;
using EntitiesUserFunctions.Commands.LiveInputPairing;
using EntityTypes;
using EntityTypes.CommandApiTypes;
using EntityTypes.Folders;
using GarmeDor;
using GarmeDor.models;
using GarmeDor.models.assets;
using GarmeDor.models.inputs;
using GarmeDor.models.ValueObjects;
using Serilog;
using Studio.LiveStreamFrames;
using StudioRuntimes.FileAPI.Scene;
using StudioRuntimes.TransformHandles;
using StudioRuntimes.Utilities;

namespace StudioRuntimes.Managers
{
    /// <summary>An open scene over its Entities world. Every edit goes through the command stack (undo/redo) and is
    /// listed in the scene history; scene elements and folders are assets of the team API; the world is kept in the
    /// scene's local file, saved after each change.</summary>
    public class StudioScene : IStudioScene
    {
        private readonly ILogger _logger;
        private readonly TeamApi _teamApi;
        private readonly string _localFilePath;
        private readonly EntitiesCommandManager _commandManager = new EntitiesCommandManager(true);
        /// <summary>
        /// Asset returned by the team API for each element guid. An element with no entry here has
        /// no uploaded asset: its renames and folder moves stay local, and deleting it sends no
        /// request.
        /// </summary>
        private readonly Dictionary<Guid, RmpAsset> _assets = new Dictionary<Guid, RmpAsset>();
        /// <summary>
        /// Folder id of each element that sits in a folder, by element guid; no entry means the
        /// element is at the scene's root. UpdateAssetToFolder writes it before checking _assets,
        /// so elements without an asset get an entry too.
        /// </summary>
        private readonly Dictionary<Guid, FolderId> _assetFolders = new Dictionary<Guid, FolderId>();
        /// <summary>
        /// Links each undoable command to its row in SceneCommands, so Step can turn that row
        /// between undoable and redoable. Rows that Do drops from SceneCommands keep their entry
        /// here.
        /// </summary>
        private readonly Dictionary<ICommand, StudioSceneCommand> _historyEntries = new Dictionary<ICommand, StudioSceneCommand>();
        /// <summary>
        /// Built on the first GetStudioLiveStreamer call; Dispose shuts it down only if it was
        /// built.
        /// </summary>
        private StudioFrameStreamer _liveStreamer;
        /// <summary>
        /// Number of CreateAsset requests in flight. It is raised before the request and lowered in
        /// a finally block, so a create that returns null or throws still lowers it. Deletes,
        /// renames and folder moves are not counted.
        /// </summary>
        private int _pendingUploads;

        public World world { get; }
        public SceneAPI sceneAPI { get; }
        public bool isSyncing => _pendingUploads > 0;
        public TeamId teamId { get; }
        public ProjectId projectId { get; }
        public SceneId sceneId { get; }
        public string name { get; }
        public WorldAnimatorController worldAnimatorController { get; }
        public PostProcessAnimatorController postProcessController { get; }
        /// <summary>
        /// Folder rows of the scene, filled by SetAssets and CreateFolder; FindFolderById searches
        /// only this list, so a folder missing here resolves to null everywhere.
        /// </summary>
        public EventList<StudioFolder> ClipFolders { get; } = new EventList<StudioFolder>();
        /// <summary>
        /// History rows in the order Do added them; rows flagged IsRedoable are the undone ones,
        /// and the next undoable Do removes them.
        /// </summary>
        public EventList<StudioSceneCommand> SceneCommands { get; } = new EventList<StudioSceneCommand>();

        public event EventHandler<CommandAPICalibrationInput> onCalibrateCommand;
        public event EventHandler<CommandAPIRecordingInput> onStartRecordingCommand;
        public event EventHandler<CommandAPIRecordingInput> onStopRecordingCommand;
        public event EventHandler<CommandAPITrackerInput> onTrackerCommand;
        public event EventHandler<CommandAPILiveStreamInput> OnLiveStreamCommand;
        public event EventHandler<StudioSceneCommand> onSceneCommandUpdated;
        public event EventHandler<SerializedPropertyChange> onRemoteChangesApplied;
        public event ActorSkinUpdated onActorRetargetUpdated;
        public event EventHandler<SceneElementFolderChangeArgs> onSceneElementFolderChangeArgs;
        public event EventHandler<SceneElementUpdatedArgs> onSceneElementUpdated;

        /// <summary>
        /// Ids and name come from the scene record, so it must already carry team and project ids.
        /// Both animator controllers are built over the given world here; the SceneAPI is only
        /// created, and subscribing it is left to the caller.
        /// </summary>
        public StudioScene(ILogger logger, TeamApi teamApi, RmpScene scene, World world, string localFilePath)
        {
            _logger = logger.ForContext<StudioScene>();
            _teamApi = teamApi;
            _localFilePath = localFilePath;
            this.world = world;
            teamId = scene.team_id;
            projectId = scene.project_id;
            sceneId = scene.scene_id;
            name = scene.name;
            sceneAPI = new SceneAPI(teamApi, teamId, projectId, sceneId);
            worldAnimatorController = new WorldAnimatorController(world, false);
            postProcessController = new PostProcessAnimatorController(name, world);
            // Remote asset changes reach the handler only once the SceneAPI has been subscribed.
            sceneAPI.onRemoteAssetChanged += SceneAPI_onRemoteAssetChanged;
        }

        /// <summary>Takes in another user's change of an element's asset: its name and folder.</summary>
        private void SceneAPI_onRemoteAssetChanged(object sender, RmpAsset asset)
        {
            // Assets whose id doesn't parse as a guid are ignored, because every map and lookup
            // here is keyed by guid.
            if (!Guid.TryParse(asset.asset_id?.Value, out Guid guid))
                return;
            _assets[guid] = asset;
            // Looks first in folder rows, then among root entities, then among the clips of every
            // clip player; the first match wins. When nothing matches, only the maps are updated
            // below.
            ISceneElement element = ClipFolders.SelectMany(f => f.elements).FirstOrDefault(e => e.guid == guid)
                ?? world.RootEntities.FirstOrDefault<ISceneElement>(e => e.guid == guid)
                ?? world.clipPlayers.SelectMany(p => p.GetClips()).FirstOrDefault(c => c.guid == guid);
            // The previous folder is read from the map before it is overwritten; reading it
            // afterwards would give the new folder and hide the move.
            StudioFolder previous = _assetFolders.TryGetValue(guid, out FolderId previousId) && previousId != null ? FindFolderById(previousId) : null;
            if (asset.folder_id != null)
                _assetFolders[guid] = asset.folder_id;
            else
                _assetFolders.Remove(guid);
            // A folder id that isn't in ClipFolders resolves to null and is handled like no
            // folder.
            StudioFolder folder = asset.folder_id != null ? FindFolderById(asset.folder_id) : null;
            // Only a real change of folder moves the element and raises the folder event; a change
            // of name alone leaves previous equal to folder and skips this block.
            if (element != null && previous != folder)
            {
                previous?.RemoveElementFromFolder(element);
                folder?.AddElementToFolder(element);
                // Add when the element had no folder before, Move otherwise, including a move out
                // to the root where folder is null.
                StudioSceneFolderOperation operation = previous == null ? StudioSceneFolderOperation.Add : StudioSceneFolderOperation.Move;
                onSceneElementFolderChangeArgs?.Invoke(this, new SceneElementFolderChangeArgs(element, folder, operation));
            }
            // Only root entities take the remote name; the rename runs outside the command stack,
            // so it adds no history row and can't be undone here.
            Entity entity = world.RootEntities.FirstOrDefault(e => e.guid == guid);
            if (entity != null && asset.name != null && entity.name != asset.name)
                entity.Rename(asset.name);
            // The raised path is "take/<guid>/name" for takes and "entity/<guid>/name" for every
            // other asset type, and it is raised even when no name changed.
            string kind = asset.AssetType == RmpAssetType.Take ? "take" : "entity";
            onRemoteChangesApplied?.Invoke(this, new SerializedPropertyChange($"{kind}/{guid}/name"));
        }

        /// <summary>Takes in the scene's assets listed by the team API: folders and the ids of its elements.</summary>
        public void SetAssets(IEnumerable<RmpAsset> assets)
        {
            // Deleted assets are skipped, so they become neither folder rows nor map entries.
            foreach (RmpAsset asset in assets.Where(a => !a.is_deleted))
            {
                // Folder assets become rows; for the other assets only the folder id of each
                // element is recorded, and this loop adds no element to a folder row.
                if (asset.AssetType == RmpAssetType.Folder)
                    ClipFolders.Add(new StudioFolder(asset));
                else if (Guid.TryParse(asset.asset_id?.Value, out Guid guid))
                {
                    // A later asset with the same guid replaces the earlier one in the map.
                    _assets[guid] = asset;
                    if (asset.folder_id != null)
                        _assetFolders[guid] = asset.folder_id;
                }
            }
        }

        /// <summary>
        /// Returns the same streamer on every call after the first.
        /// </summary>
        public IStudioLiveStreamer GetStudioLiveStreamer() => _liveStreamer ??= new StudioFrameStreamer(world, _logger);

        #region Command API requests

        /// <summary>
        /// These methods only hand command API inputs to listeners; the scene itself does nothing
        /// with them.
        /// </summary>
        public void RaiseCalibrateCommand(CommandAPICalibrationInput input) => onCalibrateCommand?.Invoke(this, input);
        public void RaiseStartRecordingCommand(CommandAPIRecordingInput input) => onStartRecordingCommand?.Invoke(this, input);
        public void RaiseStopRecordingCommand(CommandAPIRecordingInput input) => onStopRecordingCommand?.Invoke(this, input);
        public void RaiseTrackerCommand(CommandAPITrackerInput input) => onTrackerCommand?.Invoke(this, input);
        public void RaiseLiveStreamCommand(CommandAPILiveStreamInput input) => OnLiveStreamCommand?.Invoke(this, input);
        /// <summary>
        /// Unlike the others, the actor is passed as the first argument in place of this scene.
        /// </summary>
        public void RaiseActorRetargetUpdated(NewtonComponent actor, AnimatableComponent previousTarget, AnimatableComponent newTarget) => onActorRetargetUpdated?.Invoke(actor, previousTarget, newTarget);

        #endregion

        #region Command stack

        public Stack<ICommand> UndoStack => _commandManager.undoStack;
        public Stack<ICommand> RedoStack => _commandManager.redoStack;
        public bool CanUndo => _commandManager.CanUndo;
        public bool CanRedo => _commandManager.CanRedo;

        /// <summary>
        /// Runs the command, then for undoable ones removes every redoable history row and appends
        /// a row for this command. Non-undoable commands leave the history as it is but still save
        /// the world.
        /// </summary>
        public void Do(ICommand command, bool canUndo = true)
        {
            _commandManager.Do(command, canUndo);
            if (canUndo)
            {
                foreach (StudioSceneCommand redoable in SceneCommands.Where(c => c.IsRedoable).ToList())
                    SceneCommands.Remove(redoable);
                // Clicking the row rewinds to this command; the row's name comes from CommandName
                // and its time is local time.
                var entry = new StudioSceneCommand(CommandName(command), DateTime.Now, () => GoToUndoCommand(command));
                _historyEntries[command] = entry;
                SceneCommands.Add(entry);
            }
            SaveLocally();
        }

        /// <summary>
        /// Undo and Redo share Step, which peeks the command to be stepped so it can update that
        /// command's history row.
        /// </summary>
        public void Undo() => Step(_commandManager.undoStack, _commandManager.Undo, true);

        public void Redo() => Step(_commandManager.redoStack, _commandManager.Redo, false);

        /// <summary>
        /// PopStackUntilTarget calls Undo or Redo once per step, so every intermediate command also
        /// gets its history row updated and the world saved.
        /// </summary>
        public void GoToUndoCommand(ICommand targetCommand) => UndoStack.PopStackUntilTarget(targetCommand, Undo, false);

        public void GoToRedoCommand(ICommand targetCommand) => RedoStack.PopStackUntilTarget(targetCommand, Redo, true);

        /// <summary>
        /// Each Undo lowers the stack until CanUndo turns false, which ends the loop.
        /// </summary>
        public void UndoAll()
        {
            while (CanUndo)
                Undo();
        }

        public void RedoAll()
        {
            while (CanRedo)
                Redo();
        }

        /// <summary>
        /// The command is peeked before the step because afterwards it sits on the other stack. The
        /// CanUndo check only guards undoing; redoing relies on the stack count alone.
        /// </summary>
        private void Step(Stack<ICommand> stack, Action step, bool undoing)
        {
            if (stack.Count == 0 || (undoing && !CanUndo))
                return;
            ICommand command = stack.Peek();
            step();
            // Undoing or redoing a rename changes the entity's name without RenameEntity, so every
            // root entity whose name now differs from its asset is sent to the team API. For
            // example, undoing a rename from "Bob" to "Ann" leaves the entity named "Bob" while
            // the asset still says "Ann", and UpdateAssetName sends "Bob".
            if (command is RenameEntityCommand)
                foreach (Entity renamed in world.RootEntities.Where(e => _assets.TryGetValue(e.guid, out RmpAsset a) && a.name != e.name).ToList())
                    UpdateAssetName(renamed);
            if (_historyEntries.TryGetValue(command, out StudioSceneCommand entry))
            {
                // After an undo the row becomes redoable and its action redoes up to this command;
                // after a redo it is undoable again and rewinds to it.
                entry.IsRedoable = undoing;
                entry.Action = undoing ? () => GoToRedoCommand(command) : () => GoToUndoCommand(command);
                onSceneCommandUpdated?.Invoke(this, entry);
            }
            SaveLocally();
        }

        private static string CommandName(ICommand command)
        {
            // Drops the generic arity suffix, then a trailing "Command": "ValueChangeCommand`1"
            // becomes "ValueChangeCommand" and then "ValueChange"; "RenameEntityCommand" becomes
            // "RenameEntity".
            string typeName = command.GetType().Name.Split('`')[0];
            return typeName.EndsWith("Command") ? typeName.Substring(0, typeName.Length - "Command".Length) : typeName;
        }

        #endregion

        #region Commands

        /// <summary>
        /// Each edit below is wrapped in a command and sent through Do, so it is undoable, listed
        /// in the history and saved locally.
        /// </summary>
        public void AddComponent(Entity entity, Type type) => Do(new AddComponentCommand(entity, type));
        public void RemoveComponent(EntityComponent component) => Do(new RemoveComponentCommand(component));
        public void AddToExposedEventListContainer(ExposedEventListContainer container, object value) => Do(new AddToExposedEventListContainerCommand(container, value));
        public void RemoveFromExposedEventListContainer(ExposedEventListContainer container, int value) => Do(new RemoveFromExposedEventListContainerCommand(container, value));
        public void MoveInExposedEventListContainer(ExposedEventListContainer container, int fromValue, int toValue) => Do(new MoveInExposedEventListContainerCommand(container, fromValue, toValue));
        public void SetExposedProperty(ExposedLeaf container, object value) => Do(new SetExposedPropertyCommand(container, value));
        public void ExecuteExposedMethod(BaseExposedMethodContainer method) => Do(new ExposedMethodCommand(method));
        public void ChangeEntityVisibilityState(AnimatableComponent animatableComponent, EntityVisibilityState entityVisibilityState) => Do(new ChangeEntityVisibilityCommand(animatableComponent, entityVisibilityState));
        public void ChangeHumanoidMeshVisibilityState(AnimatableComponent animatableComponent, MeshVisibilityState visibilityState) => Do(new ChangeHumanoidMeshVisibilityCommand(animatableComponent, visibilityState));
        public void CharacterizeEntity(Entity entity) => Do(new CharacterizeCommand(entity));

        /// <summary>
        /// Do renames the entity; the asset name is then sent right away, outside the command.
        /// </summary>
        public void RenameEntity(Entity entity, string name)
        {
            Do(new RenameEntityCommand(entity, name));
            UpdateAssetName(entity);
        }

        public void PairNewtonWithInputDevice(NewtonComponent newtonComponent, BaseLiveInputComponent liveInputComponent) => Do(new PairNewtonWithBodyCaptureCommand(world, newtonComponent, liveInputComponent));
        public void PairNewtonWithInputDevice(NewtonComponent newtonComponent, SmartglovesComponent smartglovesComponent) => Do(new PairNewtonWithSmartglovesCommand(world, newtonComponent, smartglovesComponent));
        public void PairNewtonWithInputDevice(NewtonComponent newtonComponent, FaceCaptureComponent faceCaptureComponent) => Do(new PairNewtonWithFaceCaptureCommand(world, newtonComponent, faceCaptureComponent));
        public void UnpairNewtonFromFaceCapture(NewtonComponent newtonComponent) => Do(new UnpairNewtonFromFaceCaptureCommand(world, newtonComponent));
        public void UnpairNewtonFromLeftSmartglove(NewtonComponent newtonComponent) => Do(new UnpairNewtonFromSmartglovesLeftCommand(world, newtonComponent));
        public void UnpairNewtonFromRightSmartglove(NewtonComponent newtonComponent) => Do(new UnpairNewtonFromSmartglovesRightCommand(world, newtonComponent));
        public void UnpairNewtonFromBodyCapture(NewtonComponent newtonComponent) => Do(new UnpairNewtonFromBodyCaptureCommand(world, newtonComponent));
        public void AddKey(BaseAction parentAction, FloatCurve curve, TimeLong time, float value) => Do(new AddAnimationKeyCommand(parentAction, curve, time, value));
        public void EditBoolCurve(BaseAction action, FloatCurve timeCurve, List<EditCurveOperation> operations) => Do(new EditBoolCurveCommand(action, timeCurve, operations));
        public void PlayRangeChangeCommand(AnimationClip clip, TimeRangeLong newRange) => Do(new PlayRangeChangeCommand(world, clip, newRange));
        public void RangeChangeCommand(AnimationClip clip, BaseLayer layer, TimeRangeLong newRange) => Do(new RangeChangeCommand(clip, layer, newRange));
        public void TrimLayerCommand(AnimationClip clip, BaseTimeActionLayer layer, TimeRangeLong newTrimmedRange) => Do(new TrimLayerCommand(world, clip, layer, newTrimmedRange));

        #endregion

        #region Scene elements

        /// <summary>
        /// Builds an empty clip of the requested type named takeName and creates its take asset
        /// with no folder; the clip is returned whether or not the asset was created.
        /// </summary>
        public async Task<ClipType> CreateAnimationClip<ClipType>(string takeName, bool markActiveTake = false, IProgress<float> progress = null, bool awaitFullUpload = false) where ClipType : AnimationClip, new()
        {
            var clip = new ClipType { name = takeName };
            await CreateClip(clip, null, progress, awaitFullUpload);
            return clip;
        }

        /// <summary>
        /// The folder move happens only after the asset was created, and the result reports only
        /// the creation.
        /// </summary>
        public async Task<bool> CreateClip(AnimationClip clip, StudioFolder folder = null, IProgress<float> progress = null, bool awaitFullUpload = false)
        {
            bool created = await CreateClipAsset(clip, progress, awaitFullUpload);
            if (created && folder != null)
                await UpdateAssetToFolder(clip, folder);
            return created;
        }

        public Task<bool> CreateClipAsset(BaseClip clip, IProgress<float> progress = null, bool awaitFullUpload = false) =>
            CreateAsset(clip, RmpAssetType.Take, progress, awaitFullUpload);

        /// <summary>
        /// Person assets get an entity with an actor profile; the other types get an entity with a
        /// transform, named after the asset type's enum name. On a failed upload null is returned,
        /// though the entity has already been added to the world.
        /// </summary>
        public async Task<Entity> CreateDefaultAsset(RmpAssetType assetType, StudioFolder folder = null, IProgress<float> progress = null, bool awaitFullUpload = false)
        {
            Entity entity = assetType == RmpAssetType.Person
                ? EntityFactory.CreateEntityWithActorProfile()
                : EntityFactory.CreateEntityWithTransform(assetType.ToString());
            if (!await CreateSceneElementEntity(entity, assetType, progress, awaitFullUpload))
                return null;
            if (folder != null)
                await UpdateAssetToFolder(entity, folder);
            return entity;
        }

        public Task<bool> CreateSceneElementEntity(Entity entity, RmpAssetType assetType, IProgress<float> progress = null, bool awaitFullUpload = false)
        {
            // The entity is added only when it isn't a root yet, so creating the asset again for
            // an entity already in the world doesn't add it twice.
            if (!world.RootEntities.Contains(entity))
                world.AddEntityAsRoot(entity);
            return CreateAsset(entity, assetType, progress, awaitFullUpload);
        }

        /// <summary>Reads an FBX file (as Studio exports them) and adds its root entity, characterized, as a scene element of the
        /// asset type: one change on the command stack, whose undo takes the element out again. The file's take is left out:
        /// the outliner's takes are takes of actors.</summary>
        public async Task<bool> ImportFBXFile(string fbxFilePath, FbxImporterOptions fbxImporterOptions, RmpAssetType assetType)
        {
            // Only the first root entity of the file's world is used; it is characterized by
            // calling the command's Do directly, so that step stays off the command stack.
            Entity entity = (await new FbxImporter().ReadWorldAsync(fbxFilePath, fbxImporterOptions)).RootEntities[0];
            new CharacterizeCommand(entity).Do();
            Task<bool> synced = null;
            // The lambda runs with true when the command is done and with false when it is undone,
            // creating or deleting the element; synced keeps the task of the last run, and this
            // method awaits it.
            Do(new ValueChangeCommand<bool>(added => synced = added ? CreateSceneElementEntity(entity, assetType) : DeleteSceneElementEntity(entity), false, true));
            return await synced;
        }

        public SceneElementMetadata GetSceneElementMetadata(ISceneElement sceneElement)
        {
            if (!_assets.TryGetValue(sceneElement.guid, out RmpAsset asset))
                return new SceneElementMetadata(null, DateTime.UtcNow, DateTime.UtcNow); // not uploaded yet: made here, now
            // The creation and change times are Unix milliseconds turned into UTC; the creator id
            // is null when the asset has none.
            return new SceneElementMetadata(asset.created_by?.Value, DateTimeOffset.FromUnixTimeMilliseconds(asset.created_at).UtcDateTime,
                DateTimeOffset.FromUnixTimeMilliseconds(asset.last_modified).UtcDateTime);
        }

        public async Task<bool> DeleteSceneElementEntity(Entity entity)
        {
            // When the world doesn't hold the entity, false is returned and the asset is left
            // alone.
            if (!world.Remove(entity))
                return false;
            return await DeleteAsset(entity);
        }

        public async Task<bool> DeleteSceneElementLACS(BaseClip sceneElement)
        {
            // Removes the clip player whose guid equals the clip's guid, if there is one; the
            // asset is deleted either way.
            if (world.clipPlayers.FirstOrDefault(p => p.guid == sceneElement.guid) is IClipPlayer player)
                world.clipPlayers.Remove(player);
            return await DeleteAsset(sceneElement);
        }

        /// <summary>
        /// Live actions only lose their asset; nothing is removed from the world.
        /// </summary>
        public Task<bool> DeleteSceneElementLACS(BaseLiveAction sceneElement) => DeleteAsset(sceneElement.guid);

        public Task<bool> DeleteSceneElement(ISceneElement sceneElement)
        {
            // Cases are tried in order, and an element of any other type deletes nothing and gives
            // false.
            switch (sceneElement)
            {
                case Entity entity: return DeleteSceneElementEntity(entity);
                case BaseClip clip: return DeleteSceneElementLACS(clip);
                case BaseLiveAction action: return DeleteSceneElementLACS(action);
                case IClipPlayer player:
                    world.clipPlayers.Remove(player);
                    return DeleteAsset(player);
                default: return Task.FromResult(false);
            }
        }

        public int GetUnsyncedDataCount() => _pendingUploads;

        /// <summary>An actor paired to a live body capture device has not been calibrated yet.</summary>
        public bool ActorCalibrationNeeded() =>
            world.GetComponents<NewtonComponent>().Any(n => n.TryGetPairedBodyCapture(out _, true) && !n.isCalibrated);

        public bool IsCurrentlySyncingChanges() => isSyncing;

        /// <summary>
        /// The element's guid becomes the asset id, so later lookups in _assets by guid find it.
        /// The id is marked as a local change before the request; on success the asset is cached,
        /// the world saved and the update event raised.
        /// </summary>
        private async Task<bool> CreateAsset(ISceneElement element, RmpAssetType assetType, IProgress<float> progress, bool awaitFullUpload)
        {
            _pendingUploads++;
            try
            {
                var input = new RmpCreateAsset(assetType)
                {
                    team_id = teamId, project_id = projectId, scene_id = sceneId, asset_id = AssetId.FromGuid(element.guid), name = element.name,
                };
                // The type string is filled from the enum, upper-cased, only when the input's
                // constructor left it null.
                input.asset_type ??= assetType.ToString().ToUpperInvariant();
                sceneAPI.MarkLocalChange(input.asset_id);
                RmpAsset asset = await _teamApi.CreateAsset(input);
                if (asset == null)
                    return false;
                _assets[element.guid] = asset;
                progress?.Report(1f);
                SaveLocally();
                onSceneElementUpdated?.Invoke(this, new SceneElementUpdatedArgs(element));
                return true;
            }
            finally
            {
                _pendingUploads--;
            }
        }

        private Task<bool> DeleteAsset(ISceneElement element) => DeleteAsset(element.guid);

        private async Task<bool> DeleteAsset(Guid guid)
        {
            // Saves first, since callers have already taken the element out of the world. An
            // element with no cached asset counts as deleted and gives true; otherwise false only
            // when the API returns null.
            SaveLocally();
            if (!_assets.Remove(guid, out RmpAsset asset))
                return true;
            sceneAPI.MarkLocalChange(asset.asset_id);
            return await _teamApi.DeleteAsset(new RmpAssetInput { team_id = teamId, project_id = projectId, scene_id = sceneId, asset_id = asset.asset_id }) != null;
        }

        /// <summary>
        /// The cached name is updated and the request sent without awaiting it, so the update event
        /// fires before the API answers. Elements without an asset are left as they are.
        /// </summary>
        private void UpdateAssetName(ISceneElement element)
        {
            if (!_assets.TryGetValue(element.guid, out RmpAsset asset))
                return;
            asset.name = element.name;
            sceneAPI.MarkLocalChange(asset.asset_id);
            _ = _teamApi.UpdateAsset(new RmpAssetInput { team_id = teamId, project_id = projectId, scene_id = sceneId, asset_id = asset.asset_id, name = element.name });
            onSceneElementUpdated?.Invoke(this, new SceneElementUpdatedArgs(element));
        }

        #endregion

        #region Folders

        /// <summary>
        /// The folder asset gets a new guid as its id. When the API returns null, nothing is added
        /// and null is returned; the category is kept only on the local row.
        /// </summary>
        public async Task<FolderId> CreateFolder(string folderName, string folderPath, FolderCategory folderCategory = FolderCategory.Media)
        {
            RmpAsset asset = await _teamApi.CreateAsset(new RmpCreateAsset(RmpAssetType.Folder)
            {
                team_id = teamId, project_id = projectId, scene_id = sceneId, asset_id = AssetId.FromGuid(Guid.NewGuid()),
                name = folderName, folder_path = folderPath,
            });
            if (asset == null)
                return null;
            var folder = new StudioFolder(asset, folderCategory);
            ClipFolders.Add(folder);
            return folder.folderId;
        }

        /// <summary>
        /// Each delete starts without being awaited, so they run side by side; deleteContents stays
        /// false, so the elements are moved to the root, not deleted.
        /// </summary>
        public void DeleteAllFolders()
        {
            foreach (StudioFolder folder in ClipFolders.ToList())
                DeleteFolder(folder).FireAndForgetExecute();
        }

        /// <summary>
        /// Works on a copy of the elements, because each move or delete takes the element out of
        /// folder.elements. Every element is awaited before the row is removed and the folder asset
        /// deleted.
        /// </summary>
        public async Task DeleteFolder(StudioFolder folder, bool deleteContents = false)
        {
            foreach (ISceneElement element in folder.elements.ToList())
            {
                if (deleteContents)
                    await DeleteSceneElement(element);
                else
                    await UpdateAssetToFolder(element, null);
            }
            ClipFolders.Remove(folder);
            await _teamApi.DeleteAsset(new RmpAssetInput { team_id = teamId, project_id = projectId, scene_id = sceneId, asset_id = folder.asset.asset_id });
        }

        /// <summary>
        /// Moves each element to the root, then clears the row; the folder itself and its asset
        /// stay.
        /// </summary>
        public async Task EmptyFolderContents(StudioFolder folder)
        {
            foreach (ISceneElement element in folder.elements.ToList())
                await UpdateAssetToFolder(element, null);
            folder.EmptyContents();
        }

        /// <summary>
        /// Null for elements at the root or never placed in a folder.
        /// </summary>
        public FolderId GetFolderIdForAsset(ISceneElement sceneElement) =>
            _assetFolders.TryGetValue(sceneElement.guid, out FolderId folderId) ? folderId : null;

        public Task<bool> UpdateAssetsToFolders(List<ISceneElement> sceneElements, StudioFolder folder) => UpdateAssetsToFolder(sceneElements, folder);

        public async Task<bool> UpdateAssetsToFolder(List<ISceneElement> sceneElements, StudioFolder folder)
        {
            foreach (ISceneElement element in sceneElements)
                await UpdateAssetToFolder(element, folder);
            return true;
        }

        /// <summary>Moves an element into folder, or out of any folder when folder is null.</summary>
        public async Task UpdateAssetToFolder(ISceneElement sceneElement, StudioFolder folder)
        {
            // The previous folder is resolved before anything changes; an id not in ClipFolders
            // gives null, and the event then reports Add.
            StudioFolder previous = IsInFolder(sceneElement, out FolderId previousId) ? FindFolderById(previousId) : null;
            previous?.RemoveElementFromFolder(sceneElement);
            if (folder == null)
                _assetFolders.Remove(sceneElement.guid);
            else
            {
                folder.AddElementToFolder(sceneElement);
                _assetFolders[sceneElement.guid] = folder.folderId;
            }

            // Local state changes first; only elements with a cached asset send a request, and
            // that request is awaited.
            if (_assets.TryGetValue(sceneElement.guid, out RmpAsset asset))
            {
                sceneAPI.MarkLocalChange(asset.asset_id);
                asset.folder_id = folder?.folderId;
                await _teamApi.UpdateAsset(new RmpAssetInput
                {
                    team_id = teamId, project_id = projectId, scene_id = sceneId, asset_id = asset.asset_id, folder_id = folder?.folderId,
                });
            }

            // Out of a folder to the scene's root is a move to no folder: the outliner takes the clip out of the folder's row.
            StudioSceneFolderOperation operation = previous == null ? StudioSceneFolderOperation.Add : StudioSceneFolderOperation.Move;
            onSceneElementFolderChangeArgs?.Invoke(this, new SceneElementFolderChangeArgs(sceneElement, folder, operation));
        }

        /// <summary>
        /// The local name is set whatever the API answers; the row is refreshed from the asset only
        /// when the update returned an asset.
        /// </summary>
        public async Task RenameFolder(string newName, StudioFolder folder, IProgress<float> progress = null)
        {
            RmpAsset updated = await _teamApi.UpdateAsset(new RmpAssetInput
            {
                team_id = teamId, project_id = projectId, scene_id = sceneId, asset_id = folder.asset.asset_id, name = newName,
            });
            folder.asset.name = newName;
            if (updated != null)
                folder.UpdateFolder(folder.asset);
            progress?.Report(1f);
        }

        /// <summary>
        /// Matches on folder id alone.
        /// </summary>
        public StudioFolder FindFolderById(FolderId folderId, FolderCategory category = FolderCategory.Legacy) =>
            ClipFolders.FirstOrDefault(f => f.folderId == folderId);

        public bool IsInFolder(ISceneElement sceneElement, out FolderId folderId) =>
            _assetFolders.TryGetValue(sceneElement.guid, out folderId) && folderId != null;

        #endregion

        /// <summary>Keeps the world in the scene's local file, so the scene opens offline as it was left.</summary>
        public void SaveLocally()
        {
            // Without a local path the scene keeps no file and nothing is written.
            if (_localFilePath == null)
                return;
            try
            {
                // Creates the scenes folder when it doesn't exist yet, as on a scene's first save.
                System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(_localFilePath));
                WorldSerializer.SaveToFileWorld(_localFilePath, world);
            }
            catch (Exception e)
            {
                // Failures are logged, not thrown, so Do, Step and Dispose carry on after a failed
                // save.
                _logger.Error(e, "Failed to save the scene {SceneId} locally", sceneId?.Value);
            }
        }

        /// <summary>
        /// Saves while the world is still whole, then stops the streamer and the SceneAPI, disposes
        /// the animator controller, and disposes the world last, since the controller was built
        /// over it.
        /// </summary>
        public void Dispose()
        {
            SaveLocally();
            _liveStreamer?.ShutdownLiveStreamingService();
            sceneAPI.Dispose();
            worldAnimatorController.Dispose();
            world.Dispose();
        }
    }
}
