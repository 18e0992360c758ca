/*
 * Holds the managers the views use and owns the local listeners: the Command API, the Sony motion
 * sensor receivers keyed by port, and the UDP trigger messages, whose received start or stop
 * becomes a recording command on the active scene. Plan entitlements are read from the commercial
 * manager at each call, and they gate trigger messages, scene syncing and export formats and
 * options. Scene copies go through the team API for the record and through the sync service for
 * the world, and exports queue on a scheduler.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DeviceLibrary.USB;
using DeviceLibrary.WiFi;
using Entities.Abstractions.Remote;
using Entities.Components;
using Entities.Helper;
using EntitiesExporters.Export;
using EntityTypes.CommandApiTypes;
using GarmeDor;
using GarmeDor.models;
using GarmeDor.models.auth;
using GarmeDor.models.inputs;
using GarmeDor.models.ValueObjects;
using JalvorixSession.Interfaces;
using JalvorixSession.models;
using Serilog;
using StudioRuntimes.CommandApi;
using StudioRuntimes.Exceptions;
using StudioRuntimes.FileAPI.Dashboard;
using StudioRuntimes.FileAPI.Team;
using StudioRuntimes.JalvorixDevices;
using StudioRuntimes.Login;
using StudioRuntimes.Managers;
using StudioRuntimes.Receivers;
using StudioRuntimes.Syncing;
using TaskManagement;

namespace StudioRuntimes
{
    /// <summary>The program's runtime: the managers the views reach, the listeners (Command API, receivers, trigger
    /// messages) and the jobs across them (scenes, export, calibration). Built by <see cref="StudioRuntimeFactory"/>.</summary>
    public class StudioRuntime : IDisposable
    {
        private readonly ILogger _logger;
        /// <summary>
        /// Keyed by the port passed to StartNewSonyGolemReceiver, which ignores a port already
        /// present, so each such port has at most one receiver.
        /// </summary>
        private readonly Dictionary<int, SonyGolemReceiver> _golemReceivers = new Dictionary<int, SonyGolemReceiver>();
        private readonly TriggerMessages _triggerMessages = new TriggerMessages();
        private StudioCommandApi _commandApi;

        internal TeamApi teamApiClient { get; init; }
        internal AuthEnvironment environment { get; init; }
        internal SceneManager scenes { get; init; }

        public JalvorixUrls jalvorixUrls { get; init; }
        public LoginController loginController { get; init; }
        public ILoginAPI loginAPI => loginController;
        public TeamAPI teamAPIImplementation { get; init; }
        public ITeamAPI teamAPI => teamAPIImplementation;
        public DashboardAPI dashboardAPIImplementation { get; init; }
        public IDashboardAPI dashboardAPI => dashboardAPIImplementation;
        public ISceneManager sceneManager => scenes;
        public SceneSyncing sceneSyncing { get; init; }
        public ISyncFrameworkManager syncFrameworkManager { get; init; }
        public CommercialManager commercialManager { get; init; }
        public ICommercialManager CommercialManager => commercialManager;
        public StudioSession session { get; init; }
        public DeviceLimitManager deviceLimitManager { get; init; }
        public IInfoManager InfoManager { get; init; }
        public IPresetsManager PresetsManager { get; init; }
        public IIncidentManager incidentManager { get; init; }
        public IInternetConnectivityManager ConnectivityManager { get; init; }
        public IJalvorixDeviceManager JalvorixDeviceManager { get; init; }
        public IInputPairingManager InputPairingManager { get; init; }
        public RemoteApiDeviceManager remoteApiDeviceManager { get; init; }
        public IRemoteApiDeviceManager remoteDeviceManager => remoteApiDeviceManager;
        public ReceiversManager ReceiversManager { get; init; }
        public ISceneAssetDownloader sceneAssetDownloader { get; init; }
        public ILibraryAssetDownloader libraryAssetDownloader { get; init; }
        /// <summary>
        /// Null until InitializeMotionLibrary is called.
        /// </summary>
        public IMotionLibraryManager motionLibraryManager { get; private set; }
        public ITaskScheduler exportClipScheduler { get; } = new SequentialTaskScheduler();
        public IErrorReporter errorReporter { get; init; }

        /// <summary>
        /// Set only by the Mark methods below, which do not check the current state.
        /// </summary>
        public bool isRecording { get; private set; }
        public bool isCalibrating { get; private set; }
        /// <summary>
        /// Null while the Command API is not open.
        /// </summary>
        public int? commandApiPort => _commandApi?.port;
        public IEnumerable<int> sonyGolemPorts => _golemReceivers.Keys;
        public TriggerMessages triggerMessages => _triggerMessages;

        internal StudioRuntime(ILogger logger)
        {
            _logger = logger.ForContext<StudioRuntime>();
            // Received triggers arrive on the trigger listener's receive loop, not on the main
            // thread.
            _triggerMessages.onTriggerReceived += TriggerMessages_onTriggerReceived;
        }

        #region Listeners

        /// <summary>Opens the Command API on the loopback port; requests must carry the key.</summary>
        public void StartCommandApi(string key, int port)
        {
            // Any open API is disposed before a new one is made, so at most one is held.
            StopCommandApi();
            _commandApi = new StudioCommandApi(_logger, scenes, key, port);
            // The remote device manager is given the port the API now uses.
            remoteApiDeviceManager.commandApiPort = port;
        }

        public void StopCommandApi()
        {
            _commandApi?.Dispose();
            _commandApi = null;
        }

        public void StartNewSonyGolemReceiver(int port)
        {
            // A port already in use by a receiver here is ignored and the existing receiver kept.
            if (_golemReceivers.ContainsKey(port))
                return;
            var receiver = new SonyGolemReceiver();
            // Blocks until the socket is bound; a bind failure comes out of Wait as an
            // AggregateException, and the receiver is then not stored.
            receiver.Start(port).Wait();
            _golemReceivers[port] = receiver;
        }

        public void StopAllSonyGolemReceivers()
        {
            foreach (SonyGolemReceiver receiver in _golemReceivers.Values)
                receiver.Dispose();
            // Cleared after disposal, so the same ports can be opened again.
            _golemReceivers.Clear();
        }

        /// <summary>Sending and receiving UDP recording triggers are entitlements of the plan.</summary>
        public void StartTriggerMessages(bool send, bool receive, int port)
        {
            // Without the entitlement both sending and receiving are off; the trigger listener is
            // stopped, but the port is still recorded.
            bool entitled = CommercialManager.GetSelectedTeamEntitlementsOrDefault().AccessRecordingTriggerMessages;
            _triggerMessages.Start(send && entitled, receive && entitled, port).Wait();
        }

        public void StopTriggerMessages() => _triggerMessages.Stop().Wait();

        private void TriggerMessages_onTriggerReceived(bool start, string name)
        {
            // A trigger with no active StudioScene is ignored.
            if (scenes.GetActiveStudioScene() is not StudioScene scene)
                return;
            // The name in the message becomes the recording's file name, and it is null when the
            // message had none.
            var input = new CommandAPIRecordingInput { filename = name };
            if (start)
                scene.RaiseStartRecordingCommand(input);
            else
                scene.RaiseStopRecordingCommand(input);
        }

        #endregion

        #region Recording and calibration

        public void MarkStartRecording()
        {
            isRecording = true;
            // The active scene's name is sent as the take name, or null with no active scene;
            // nothing is sent unless sending was enabled.
            _triggerMessages.SendRecording(true, scenes.GetActiveStudioScene()?.name);
        }

        public void MarkStopRecording()
        {
            isRecording = false;
            _triggerMessages.SendRecording(false, scenes.GetActiveStudioScene()?.name);
        }

        public void MarkCalibrating(bool calibrating) => isCalibrating = calibrating;

        /// <summary>Calibrates the actor when its paired devices allow it, and lights the paired suit's ring green.</summary>
        public Task CalibrateActor(IStudioCommandStack studioScene, NewtonComponent newtonComponent, CommandAPICalibrationInput calibrationInput)
        {
            // A refused calibration throws with the component's reason before anything is marked.
            if (!newtonComponent.IsCalibrationAllowed(out string reason))
                throw new InvalidOperationException(reason);
            newtonComponent.MarkCalibrated();
            foreach (var input in newtonComponent.GetPairedDevices())
            {
                // Devices without an ID, or not known to the device manager, are skipped; 0, 255,
                // 0 is full green in red, green, blue.
                if (input.DeviceID != null && JalvorixDeviceManager.TryGetDevice(input.DeviceID, out IJalvorixDevice device))
                    JalvorixDeviceManager.SetRingLed(device, 0, 255, 0);
            }
            // All the work is done synchronously, so the task is already completed.
            return Task.CompletedTask;
        }

        #endregion

        #region Scenes

        /// <summary>
        /// Syncing happens only if both the caller asks for it and the plan does not disable it:
        /// sync true with DisableSyncing true opens the scene unsynced.
        /// </summary>
        public Task<IStudioScene> OpenScene(TeamId teamId, ProjectId projectId, SceneId sceneId, IProgress<float> progress, bool sync, bool isNew) =>
            scenes.OpenScene(teamId, projectId, sceneId, progress, sync && !CommercialManager.GetSelectedTeamEntitlementsOrDefault().DisableSyncing, isNew);

        public void UnloadScene(SceneId sceneId) => scenes.UnloadScene(sceneId);

        public Task<bool> IsSceneAvailableOffline(RmpScene scene) => Task.FromResult(scenes.IsSceneAvailableOffline(scene.scene_id));

        public Task SyncDashboard(TeamId teamId) => dashboardAPIImplementation.Load(teamId);

        /// <summary>Copies a scene (its assets by the team API, its world by the file store) to a project.</summary>
        public async Task<RmpScene> CopyScene(RmpScene sourceScene, string newName, TeamId teamId, ProjectId newProjectId, UserId newCreatedBy)
        {
            // A source scene without a team id is taken to belong to teamId.
            RmpScene copy = await teamApiClient.CopyScene(new RmpCopySceneInput
            {
                team_id = sourceScene.team_id ?? teamId, project_id = sourceScene.project_id, scene_id = sourceScene.scene_id,
                target_team_id = teamId, target_project_id = newProjectId, target_scene_name = newName, target_scene_created_by = newCreatedBy,
            }, true);
            // The world of a scene loaded here is used as it is; otherwise it is downloaded. With
            // no world at all, only the server-side copy is made.
            var world = scenes.GetSceneFromId(sourceScene.scene_id)?.world
                        ?? await sceneSyncing.Download(sourceScene.team_id ?? teamId, sourceScene.project_id, sourceScene.scene_id);
            if (world != null)
                await sceneSyncing.Upload(copy.team_id ?? teamId, copy.project_id, copy.scene_id, world);
            return copy;
        }

        /// <summary>Copies a sample scene into the team's sample scenes project, made when the team has none.</summary>
        public async Task<RmpScene> CopySampleScene(RmpScene rmpScene, TeamId teamId, IProgress<float> progress = null)
        {
            // The team's first sample project is used, or one is created by its sample name.
            RmpProject project = dashboardAPIImplementation.dashboardData.projects.FirstOrDefault(p => p.IsSampleProject())
                                 ?? await dashboardAPIImplementation.CreateProject(teamId, RmpProject.SAMPLE_PROJECT_NAME);
            return await CopySampleSceneToProject(teamId, project.project_id, rmpScene, progress);
        }

        public async Task<RmpScene> CopySampleSceneToProject(TeamId teamId, ProjectId projectId, RmpScene rmpScene, IProgress<float> progress = null)
        {
            // The copy is credited to the signed-in user, or to null when nobody is signed in;
            // progress is reported only once, at the end.
            RmpScene copy = await CopyScene(rmpScene, rmpScene.name, teamId, projectId, loginAPI.user?.userId);
            progress?.Report(1f);
            return copy;
        }

        #endregion

        #region Export

        /// <summary>Queues the export of the task's clips of the scene; the file format must be one the team's plan
        /// entitles to (else the job fails with EntitlementAccessViolationException).</summary>
        public Task ScheduleExportTask(IStudioScene scene, ExportTask task, Progress<float> progressor, CancellationTokenSource cTokenSource,
            Action onTaskInitiated = null, Action onTaskCompleted = null, Action onTaskCancelled = null, Action<Exception> onExceptionThrown = null)
        {
            // Entitlements are captured when the job is queued, not when it runs.
            IPlanEntitlements entitlements = CommercialManager.GetSelectedTeamEntitlementsOrDefault();
            return exportClipScheduler.Schedule(async token =>
            {
                try
                {
                    // Formats are compared by name, because the entitlement list and the options
                    // store the format as separate values.
                    if (!entitlements.AccessExportFileFormats.Any(f => f.ToString() == task.Options.Format.ToString()))
                        throw new EntitlementAccessViolationException($"Exporting {task.Options.Format} is not part of the team's plan");
                    onTaskInitiated?.Invoke();
                    ClipExporter.Export(scene.world, task, progressor, token);
                    onTaskCompleted?.Invoke();
                }
                catch (OperationCanceledException)
                {
                    onTaskCancelled?.Invoke();
                }
                catch (Exception e) when (onExceptionThrown != null)
                {
                    _logger.Error(e, "Export failed");
                    onExceptionThrown(e);
                }
                // The export itself runs synchronously on whatever thread the scheduler runs the
                // job on.
                await Task.CompletedTask;
            }, cTokenSource.Token);
        }

        /// <summary>Puts the options back to what the plan allows: an entitled format, and the default advanced and
        /// skeleton options when those are not entitled.</summary>
        public void ResetExportOptionsToActiveTeamEntitlementsDefaults(ref ExportOptions options)
        {
            IPlanEntitlements entitlements = CommercialManager.GetSelectedTeamEntitlementsOrDefault();
            var defaults = new ExportOptions();
            // Null options start from the defaults.
            ExportOptions reset = options ?? defaults;
            // Without advanced options, a fresh object keeps only the format and the skeleton
            // fields, and everything else takes its default.
            if (!entitlements.AccessExportAdvancedOptions)
                reset = new ExportOptions { Format = reset.Format, SkeletonPreset = reset.SkeletonPreset, SkeletonTarget = reset.SkeletonTarget, NamingSet = reset.NamingSet };
            if (!entitlements.AccessExportSkeletonPresetOverrides)
            {
                reset.SkeletonPreset = defaults.SkeletonPreset;
                reset.SkeletonTarget = defaults.SkeletonTarget;
                reset.NamingSet = defaults.NamingSet;
            }
            // An empty allowed list leaves the format alone. With allowed formats A then B and a
            // current format C, the format becomes A.
            string[] allowed = entitlements.AccessExportFileFormats.Select(f => f.ToString()).ToArray();
            if (allowed.Length > 0 && !allowed.Contains(reset.Format.ToString()))
                reset.Format = Enum.Parse<ExportFormats>(allowed[0]);
            // When options were non-null and advanced options are entitled, reset is the caller's
            // own object, so the changes above were made on it in place.
            options = reset;
        }

        #endregion

        #region Team URLs

        public string GetCreateTeamUrl() => JalvorixUrls.GetEnvironmentUrl(environment) + "/teams/create";

        /// <summary>
        /// With no selected team the id is empty, and the path reads /teams//settings.
        /// </summary>
        public string GetCurrentTeamSettingsUrl() => $"{JalvorixUrls.GetEnvironmentUrl(environment)}/teams/{teamAPI.selectedTeamId?.Value}/settings";

        public string GetCurrentTeamAdminUrl() => $"{JalvorixUrls.GetEnvironmentUrl(environment)}/teams/{teamAPI.selectedTeamId?.Value}/admin";

        #endregion

        public void InitializeMotionLibrary(ILogger logger, AuthEnvironment env)
        {
            // Replaces any manager made by an earlier call.
            motionLibraryManager = StudioRuntimeFactory.CreateMotionLibraryManager(logger, env, this);
        }

        public void Dispose()
        {
            // Listeners stop first, so no trigger or command reaches the scenes while they are
            // disposed; the login controller goes last.
            StopCommandApi();
            StopAllSonyGolemReceivers();
            _triggerMessages.Dispose();
            scenes.Dispose();
            remoteApiDeviceManager.StopListening();
            (ConnectivityManager as IDisposable)?.Dispose();
            loginController.Dispose();
        }
    }
}
