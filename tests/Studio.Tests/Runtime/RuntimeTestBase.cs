/*
 * Base class for runtime tests. Each test instance gets its own temp data folder and builds
 * runtimes from the connectivity, WiFi, USB and registry managers placed there. Each runtime gets
 * the instance as its error reporter, so any exception a runtime reports during the test fails it
 * at Dispose. SignedInRuntime and OpenNewScene build on each other: a new account, a signed-in
 * runtime with its dashboard loaded, then a new project and scene opened as the active one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using DeviceLibrary.USB;
using DeviceLibrary.WiFi;
using GarmeDor.models.auth;
using Jalvorix.Configuration;
using Stubs.Cognito;
using Studio.Tests.GarmeDor;
using StudioRuntimes;
using StudioRuntimes.Managers;
using StudioRuntimes.Utilities;
using Xunit;

namespace Studio.Tests.Runtime
{
    /// <summary>A runtime built by StudioRuntimeFactory against the cloud stand-in, in a fresh data folder.</summary>
    public abstract class RuntimeTestBase : CloudTestBase, IErrorReporter
    {
        /// <summary>
        /// The GUID makes the folder unique per test instance, so the runtimes of one test share it
        /// while different tests do not.
        /// </summary>
        protected readonly string DataPath = Path.Combine(Path.GetTempPath(), "studio-rt-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Runtimes may report from other threads, so every access goes through a lock on this
        /// list.
        /// </summary>
        protected readonly List<Exception> Errors = new List<Exception>();
        private readonly List<StudioRuntime> _runtimes = new List<StudioRuntime>();

        /// <summary>
        /// Every construction adds a 60-second connectivity interval to the shared settings;
        /// NewRuntime reads that section back.
        /// </summary>
        protected RuntimeTestBase() => SettingsManager.AddJson("{\"InternetConnectivityManager\":{\"IntervalSeconds\":60}}");

        public void ReportError(Exception exception) { lock (Errors) Errors.Add(exception); }

        protected async Task<StudioRuntime> NewRuntime()
        {
            var settings = SettingsManager.Current;
            var connectivity = await InternetConnectivityManager.CreateAndStartAsync(Logger, InternetConnectivityManager.Configuration.Get(settings, "InternetConnectivityManager"));
            var wifi = await WiFiManager.CreateAsync(settings, DataPath, Path.Combine(DataPath, "logs"), false);
            var usb = new USBManager(Logger, settings, Path.Combine(DataPath, "usb"), Path.Combine(DataPath, "Firmware"));
            // Passing this makes ReportError collect every error the runtime reports.
            var runtime = StudioRuntimeFactory.CreateStudioRuntime(Logger, AuthEnvironment.LocalHost, DataPath, wifi, usb, connectivity, this,
                new RegistryStore(Path.Combine(DataPath, "registry.json")));
            _runtimes.Add(runtime);
            return runtime;
        }

        /// <summary>A new user signed in through the runtime, with the dashboard of their team loaded.</summary>
        protected async Task<(StudioRuntime runtime, string email)> SignedInRuntime(string givenName = null, string familyName = null)
        {
            var email = NewEmail();
            var auth = NewAuth();
            await auth.SignUp(new SignUpParams { email = email, password = PASSWORD, givenName = givenName, familyName = familyName }, Ct);
            // The account is verified with the code the user pool store issued last, so the
            // sign-in below is accepted.
            await auth.VerifyEmail(email, UserPoolStore.LastIssuedCode, Ct);
            var runtime = await NewRuntime();
            // The completion source is hooked up before SignIn, so a load raised during sign-in is
            // not missed; TrySetResult ignores any later raises.
            var loaded = new TaskCompletionSource<bool>();
            runtime.dashboardAPI.onDashboardDataLoaded += (_, _) => loaded.TrySetResult(true);
            Assert.True(await runtime.loginAPI.SignIn(email, PASSWORD));
            await Within(loaded);
            return (runtime, email);
        }

        /// <summary>A new scene of a new project, opened (and active) in a signed-in runtime.</summary>
        protected async Task<(StudioRuntime runtime, IStudioScene scene)> OpenNewScene()
        {
            var (runtime, _) = await SignedInRuntime();
            var project = await runtime.dashboardAPI.CreateProject(runtime.teamAPI.selectedTeamId, "P");
            var rmpScene = await runtime.dashboardAPI.CreateScene(runtime.teamAPI.selectedTeamId, project.project_id, "S");
            var scene = await runtime.OpenScene(rmpScene.team_id, project.project_id, rmpScene.scene_id, null, true, true);
            // The opened scene must also be the one the scene manager reports as active.
            Assert.Same(scene, runtime.sceneManager.GetActiveIStudioScene());
            return (runtime, scene);
        }

        public override void Dispose()
        {
            // The errors of the test's run: work that the disposal below cuts short (a dashboard still loading) fails by design.
            Exception[] errors;
            // Errors are copied before the runtimes are disposed, so failures of work that
            // disposal cuts short are not counted. The assertion comes after base.Dispose, so all
            // cleanup runs even when it fails.
            lock (Errors) errors = Errors.ToArray();
            foreach (var runtime in _runtimes)
                runtime.Dispose();
            base.Dispose();
            Assert.Empty(errors);
        }
    }
}
