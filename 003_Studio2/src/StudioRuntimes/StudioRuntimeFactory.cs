/*
 * Builds one StudioRuntime from the caller's logger, environment, data path, device managers and
 * stores, then subscribes the event reactions that keep it running after construction. The
 * signed-in user's token is never copied: the team API client, Mixpanel persistence and the
 * library asset downloader all call one delegate that reads the current session each time, so
 * later sign-ins need no rewiring. Reactions that start async loads are not awaited; they go
 * through Report so that failures reach the error reporter. CreateMotionLibraryManager expects a
 * runtime built here, since it reads its team client, downloader, team API and error reporter.
 */
using System;
using System.IO;
using DeviceLibrary.USB;
using DeviceLibrary.WiFi;
using GarmeDor;
using GarmeDor.models.auth;
using Serilog;
using Stubs.DeviceService;
using Algolia.Search.Clients;
using Jalvorix.Configuration;
using JalvorixSession;
using JalvorixSession.Interfaces;
using StudioRuntimes.FileAPI.Dashboard;
using StudioRuntimes.FileAPI.Team;
using StudioRuntimes.Login;
using StudioRuntimes.Managers;
using StudioRuntimes.Mixpanel;
using StudioRuntimes.Receivers;
using StudioRuntimes.Syncing;
using StudioRuntimes.Utilities;

namespace StudioRuntimes
{
    /// <summary>Builds the runtime: GarmeDor's clients (the team API carrying the signed-in user's token), the managers
    /// over them, the device managers over the device service, and the reactions between them (sign-in loads the
    /// teams; a team change loads its dashboard and asks this device's access; sign-out closes everything).</summary>
    public static class StudioRuntimeFactory
    {
        public static StudioRuntime CreateStudioRuntime(ILogger logger, AuthEnvironment env, string dataPath, WiFiManager wifiManager, USBManager usbManager,
            IInternetConnectivityManager connectivityManager, IErrorReporter errorReporter, RegistryStore keyValueStore)
        {
            var authentication = new Authentication(logger, env);
            var teamApiClient = new TeamApi(logger, env);
            // A delegate rather than a value, so each request reads the current session; it yields
            // null while no one is signed in.
            teamApiClient.AuthToken = () => authentication.Session?.idToken;
            // The Mixpanel field is static, so the runtime created most recently decides the token
            // source for the whole process.
            MixpanelEventPersistenceSystem.AuthToken = teamApiClient.AuthToken;

            var login = new LoginController(logger, authentication, teamApiClient, keyValueStore);
            var teamAPI = new TeamAPI(logger, teamApiClient);
            // The user's role in the new team, before the reactions to the team's plan (the commercial manager's) read it.
            teamAPI.onTeamChanged += (_, _) => { if (teamAPI.teamData.teamMembers.Find(m => m.userId == login.user?.userId) is { } self) login.SetUserRole(self.role); };
            var dashboardAPI = new DashboardAPI(logger, teamApiClient);
            // Declared before it is built so that SceneSyncing's lookup can capture it; lookups
            // give null until the next line assigns it, and for unknown ids.
            SceneManager sceneManager = null;
            var sceneSyncing = new SceneSyncing(logger, teamApiClient, id => sceneManager?.GetSceneFromId(id)?.world);
            sceneManager = new SceneManager(logger, teamApiClient, dashboardAPI, sceneSyncing, dataPath);
            var commercialManager = new CommercialManager(teamApiClient, teamAPI, env);
            var deviceManager = new JalvorixDeviceManager(wifiManager, usbManager, sceneManager);

            var runtime = new StudioRuntime(logger)
            {
                teamApiClient = teamApiClient,
                environment = env,
                scenes = sceneManager,
                jalvorixUrls = new JalvorixUrls(env),
                loginController = login,
                teamAPIImplementation = teamAPI,
                dashboardAPIImplementation = dashboardAPI,
                sceneSyncing = sceneSyncing,
                syncFrameworkManager = new SyncFrameworkManager(connectivityManager, login, sceneSyncing),
                commercialManager = commercialManager,
                session = new StudioSession(teamApiClient, commercialManager),
                deviceLimitManager = new DeviceLimitManager(logger, teamApiClient, null, null),
                InfoManager = new InfoManager(teamApiClient, teamAPI),
                PresetsManager = new PresetsManager(teamApiClient, teamAPI, commercialManager),
                incidentManager = new IncidentManager(teamApiClient),
                ConnectivityManager = connectivityManager,
                JalvorixDeviceManager = deviceManager,
                InputPairingManager = new InputPairingManager(commercialManager, deviceManager),
                remoteApiDeviceManager = new RemoteApiDeviceManager(DeviceService.Instance),
                ReceiversManager = new ReceiversManager(usbManager, wifiManager),
                sceneAssetDownloader = new SceneAssetDownloader(teamApiClient, Path.Combine(dataPath, "thumbnails")),
                libraryAssetDownloader = new LibraryAssetDownloader(env, teamApiClient.AuthToken),
                errorReporter = errorReporter,
            };

            // Read lazily, so the login controller always sees the team currently selected.
            login.selectedTeam = () => teamAPI.selectedTeamId;
            // Loading the teams is started and not awaited; a failure goes to the error reporter.
            login.onUserLoginSuccess += (_, _) => Report(errorReporter, teamAPI.LoadTeams());
            login.onUserLogout += (_, _) =>
            {
                // Scenes are disposed before the team data is cleared.
                sceneManager.Dispose();
                teamAPI.Clear();
            };
            // Subscribed after the role handler, so handlers run in that order and the role is set
            // before the dashboard and device checks start.
            teamAPI.onTeamChanged += (_, args) => Report(errorReporter, OnTeamChanged(runtime, args));
            // A device revocation request signs the user out.
            runtime.deviceLimitManager.onRevokeDeviceRequest += (_, _) => login.SignOut();
            // Listening starts last, once the runtime and all its reactions exist.
            runtime.remoteApiDeviceManager.StartListening();
            return runtime;
        }

        /// <summary>The motion library over the search service (settings MotionLibrary.SearchApplicationId, SearchApiKey,
        /// SearchIndex) and the team API; it loads the selected team's store data, and again on each team change.</summary>
        internal static IMotionLibraryManager CreateMotionLibraryManager(ILogger logger, AuthEnvironment env, StudioRuntime runtime)
        {
            ISettings settings = SettingsManager.Current;
            // Application id and key have no fallback; only the index name below defaults, to
            // "motion_library".
            var searchClient = new SearchClient(settings.GetValue<string>("MotionLibrary.SearchApplicationId"), settings.GetValue<string>("MotionLibrary.SearchApiKey"));
            var manager = new MotionLibraryManager(runtime.teamApiClient, runtime.libraryAssetDownloader, searchClient,
                settings.GetValue("MotionLibrary.SearchIndex", "motion_library"), JalvorixUrls.GetTeamCdnUrl(env));
            // The team change event only covers later changes, so an already selected team is
            // loaded here.
            if (runtime.teamAPI.selectedTeamId != null)
                Report(runtime.errorReporter, manager.InitializeAndLoad(runtime.teamAPI.selectedTeamId, null));
            runtime.teamAPI.onTeamChanged += (_, args) => Report(runtime.errorReporter, manager.InitializeAndLoad(args.Team.team_id, null));
            return manager;
        }

        /// <summary>A new team: its dashboard, and this device's access to it (refused past the plan's device limit).</summary>
        private static async System.Threading.Tasks.Task OnTeamChanged(StudioRuntime runtime, TeamChangedEventArgs args)
        {
            // The dashboard is loaded before the device access check, so a refused device still
            // has the dashboard loaded.
            await runtime.dashboardAPIImplementation.Load(args.Team.team_id);
            // A null result means access was refused; the user's device entry for this team, or
            // the default when none matches, goes with the max-devices event.
            if (await runtime.deviceLimitManager.InvokeDeviceAccess(runtime.loginAPI.user.userId, args.Team.team_id) == null)
                runtime.loginController.RaiseTeamMaxDevicesReached((await runtime.loginController.ListUserDevices()).Find(d => d.team_id == args.Team.team_id));
        }

        /// <summary>
        /// Async void lets callers start it without awaiting; the task is already running, and
        /// awaiting it rethrows its exception here, where it is caught, reported and not rethrown.
        /// </summary>
        private static async void Report(IErrorReporter errorReporter, System.Threading.Tasks.Task task)
        {
            try
            {
                await task;
            }
            catch (Exception e)
            {
                errorReporter.ReportError(e);
            }
        }
    }
}
