/*
 * Boots the whole Studio for each test from a new temporary run folder, seeded with a previous
 * run's log and a local settings file, and waits for the splash to report that initialization is
 * complete. Helpers sign a new user in through the runtime's login API, run frames until pending
 * async work is done, and find free loopback ports. The tests drive the booted runtime through
 * listener restarts after settings change, log rotation, the lost-connection notice and the quit
 * sequence. Dispose tears the boot down, resets the static fields it left set, and deletes the
 * folder.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Reflection;
using System.Threading.Tasks;
using Entities.Persistence.Notifications;
using Example;
using UnityEngine;
using Xunit;

namespace Studio.Tests.Managers
{
    /// <summary>Studio started as the example starts it; what the boot set globally is put back afterwards.</summary>
    [Collection("Unity")]
    public class BootedStudioTests : IDisposable
    {
        /// <summary>
        /// xunit makes a new instance for each test, so each test gets its own folder, and no two
        /// tests share logs or settings.
        /// </summary>
        readonly string runFolder = Directory.CreateTempSubdirectory("studio-booted-").FullName;
        internal readonly StudioBoot boot;

        public BootedStudioTests()
        {
            // The private static lazy environment is replaced before the boot reads it, so the run
            // uses the production environment.
            typeof(Studio2Environment).GetField("s_lazyEnvironment", BindingFlags.NonPublic | BindingFlags.Static)
                .SetValue(null, new Lazy<global::GarmeDor.models.auth.AuthEnvironment>(() => global::GarmeDor.models.auth.AuthEnvironment.PRODUCTION));
            Directory.CreateDirectory(Path.Combine(runFolder, "data", "LocalHost", "logs"));
            // Its text is what the log rotation test expects to read back from studio_prev.log.
            File.WriteAllText(Path.Combine(runFolder, "data", "LocalHost", "logs", "studio.log"), "the last run"); // left by the last run
            // A 0.3 second check interval lets the lost-connection test see the drop well within
            // its 10 second wait.
            File.WriteAllText(Path.Combine(runFolder, "data", "LocalHost", "settings.local.json"), "{\"InternetConnectivityManager\":{\"IntervalSeconds\":0.3}}");
            boot = StudioBoot.Start(runFolder);
            // Frames run for up to 60 seconds until the splash lists the completion line; while
            // there is no splash yet, the condition counts as not met.
            if (boot.RunUntil(() => boot.Splash?.ProgressLines.Contains("INITIALIZATION COMPLETE") == true, TimeSpan.FromSeconds(60)))
                return;
            // The progress lines are copied before Dispose tears down the boot that holds the
            // splash.
            string progress = string.Join("\n", boot.Splash?.ProgressLines ?? Array.Empty<string>());
            Dispose(); // xunit does not dispose a test class whose constructor failed
            Assert.Fail("The boot did not finish:\n" + progress);
        }

        public void Dispose()
        {
            boot.Dispose();
            StudioRuntimeUnity.mixPanelTrackingManager = null; // its events folder goes with the run folder
            // Both the main thread id and the quit flag are static, so they are reset to -1 and
            // false; otherwise a later boot in the same process would see this run's values.
            typeof(AsyncThread).GetField("s_mainThreadId", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, -1);
            typeof(Application).GetProperty(nameof(Application.HasQuit)).SetValue(null, false);
            ((System.Collections.IList)typeof(Studio2.Scripts.UI.MessageBox.ErrorPopupPanel).GetField("s_errorsInAwake", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Clear(); // a signed-in run's motion library load reports one
            // Deleted last, after the boot that writes into the folder has been disposed.
            Directory.Delete(runFolder, true);
        }

        /// <summary>Runs frames until the job ends, and gives its result.</summary>
        internal T Run<T>(Task<T> job) { Assert.True(boot.RunUntil(() => job.IsCompleted, TimeSpan.FromSeconds(10))); return job.Result; }

        /// <summary>The dashboard scene's UI manager on the object given, and a new user signed up with the sign-in stand-in and signed in
        /// through StudioRuntimeUnity, as the login form does, its team selected.</summary>
        internal (global::GarmeDor.Authentication auth, string email) SignIn(GameObject ui)
        {
            // The object is inactive while the manager is added, so its private config can be set
            // before the component wakes when the object is activated again.
            ui.SetActive(false);
            typeof(StudioUIManager).GetField("_config", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(ui.AddComponent<StudioUIManager>(), new StudioUIManager.StudioUIManagerConfig());
            ui.SetActive(true);
            PlayerLoop.Tick();
            var auth = new global::GarmeDor.Authentication(Serilog.Log.Logger, global::GarmeDor.models.auth.AuthEnvironment.LocalHost);
            // A new GUID in each address keeps this sign-up from clashing with users made by
            // earlier tests.
            string email = $"user-{Guid.NewGuid():N}@studio.example";
            Run(auth.SignUp(new global::GarmeDor.models.auth.SignUpParams { email = email, password = PASSWORD }, default));
            // The verification code is the one the store last issued, which is the code for the
            // sign-up just made.
            Run(auth.VerifyEmail(email, Stubs.Cognito.UserPoolStore.LastIssuedCode, default));
            Assert.True(Run(StudioRuntimeUnity.loginAPI.SignIn(email, PASSWORD)));
            // Sign-in returns before a team is chosen, so frames run until the UI config's
            // selected team is set.
            Assert.True(boot.RunUntil(() => StudioUIManager.config.selectedTeam.Value != null, TimeSpan.FromSeconds(10)));
            return (auth, email);
        }

        /// <summary>Runs frames a while, for the runtime's work started by a sign-in or team change (the dashboard, the device access) to end
        /// before the test does (xunit waits for the async handlers it started).</summary>
        internal void Settle()
        {
            // When there is no context, or it has no such field, pending is null and the condition
            // never holds; the wait then simply runs frames for 1 second instead of up to 20.
            var context = System.Threading.SynchronizationContext.Current; // xunit's, counting the async handlers started under it
            var pending = context?.GetType().GetField("operationCount", BindingFlags.NonPublic | BindingFlags.Instance);
            boot.RunUntil(() => pending != null && (int)pending.GetValue(context) == 0, TimeSpan.FromSeconds(pending == null ? 1 : 20));
        }

        internal const string PASSWORD = "Passw0rdOne";

        /// <summary>
        /// Binding to port 0 lets the OS pick a free port; the socket closes on return, so the port
        /// is only likely to still be free when a test uses it.
        /// </summary>
        internal static int FreePort(bool udp = false)
        {
            using var socket = new Socket(AddressFamily.InterNetwork, udp ? SocketType.Dgram : SocketType.Stream, udp ? ProtocolType.Udp : ProtocolType.Tcp);
            socket.Bind(new IPEndPoint(IPAddress.Loopback, 0));
            return ((IPEndPoint)socket.LocalEndPoint).Port;
        }

        [Fact]
        public void Changing_the_command_api_or_trigger_port_or_adding_a_golem_port_in_the_settings_restarts_those_listeners()
        {
            var ui = new GameObject("ui");
            SignIn(ui);
            // The team gets trigger message access on the backend, and the teams are then reloaded
            // so the runtime sees the entitlement before the trigger listener is switched on.
            boot.Backend.TeamEntitlements[StudioRuntimeUnity.selectedTeamId.Value] = Newtonsoft.Json.Linq.JObject.Parse("{\"plan\":\"STARTER\",\"access_recording_trigger_messages\":true}");
            var teams = ((StudioRuntimes.FileAPI.Team.TeamAPI)StudioRuntimeUnity.teamAPI).LoadTeams();
            Assert.True(boot.RunUntil(() => teams.IsCompleted, TimeSpan.FromSeconds(10)));
            var settings = StudioRuntimeUnity.studioSettingsOptions;
            // Each port comes from its own bind: one TCP port for the command API, and UDP ports
            // for the golem listener and both trigger ports.
            int oldPort = settings.commandApiPort.Value, newPort = FreePort(), golemPort = FreePort(udp: true), oldTrigger = FreePort(udp: true), newTrigger = FreePort(udp: true);
            settings.UDPTriggerMessagesPort.Value = oldTrigger;
            settings.IsReceiveUDPTriggerMessagesEnabled.Value = true;

            settings.UDPTriggerMessagesPort.Value = newTrigger; // froze the main thread: the new port was never bound
            settings.commandApiPort.Value = newPort;
            settings.sonyGolemListenPorts.Add(golemPort);
            // Binding the old trigger port works, so the old listener has let it go; binding the
            // new one throws, so the new listener holds it.
            new UdpClient(new IPEndPoint(IPAddress.Loopback, oldTrigger)).Dispose();
            Assert.Throws<SocketException>(() => new UdpClient(new IPEndPoint(IPAddress.Loopback, newTrigger)));

            using var http = new HttpClient();
            // A wrong key on the new port gets 401, which shows the command API answers there,
            // while a request to the old port fails to connect.
            var answer = http.PostAsync($"http://127.0.0.1:{newPort}/v1/wrong-key/recording/start", new StringContent("{}")).Result;
            Assert.Equal(HttpStatusCode.Unauthorized, answer.StatusCode);
            Assert.ThrowsAny<Exception>(() => http.PostAsync($"http://127.0.0.1:{oldPort}/v1/wrong-key/recording/start", new StringContent("{}")).Result);
            Assert.Throws<SocketException>(() => new UdpClient(new IPEndPoint(IPAddress.Loopback, golemPort)));
            // Removing the UI and then settling lets the async handlers started by the sign-in end
            // before xunit checks them.
            UnityEngine.Object.DestroyImmediate(ui);
            Settle();
        }

        [Fact]
        public void The_last_runs_log_is_kept_as_the_previous_log_and_this_run_logs_anew()
        {
            Serilog.Log.Information("a line of this run");
            // CloseAndFlush writes out the buffered line and releases the log file so it can be
            // read.
            Serilog.Log.CloseAndFlush();
            Assert.Equal("the last run", File.ReadAllText(Path.Combine(StudioRuntimeUnity.LogFilePath, "studio_prev.log")));
            Assert.Contains("a line of this run", File.ReadAllText(Path.Combine(StudioRuntimeUnity.LogFilePath, "studio.log")));
        }

        [Fact]
        public void Losing_the_connection_to_the_servers_tells_the_user()
        {
            Assert.DoesNotContain(NotificationSystem.notifications, n => n.Message == "Internet connection lost");
            // With the backend gone the servers cannot be reached, and the 0.3 second interval set
            // in the constructor lets the check notice this within 10 seconds.
            boot.Backend.Dispose();
            Assert.True(boot.RunUntil(() => NotificationSystem.notifications.Any(n => n.Message == "Internet connection lost"), TimeSpan.FromSeconds(10)));
            // Removed so the static notification list does not carry this notice into later tests.
            NotificationSystem.RemoveNotification(NotificationSystem.notifications.First(n => n.Message == "Internet connection lost"));
        }

        [Fact]
        public void Closing_the_window_waits_for_the_exit_work_then_posts_the_quit_analytics_and_quits()
        {
            var ui = new GameObject("ui");
            SignIn(ui);
            var exitWork = new TaskCompletionSource();
            // The handler returns a task that stays pending until SetResult, which holds the exit
            // open.
            Func<object, EventArgs, Task> onExit = (_, _) => exitWork.Task;
            StudioRuntimeUnity.onApplicationExit += onExit;
            try
            {
                Application.Quit();
                // The condition is never true, so this is a fixed 200 ms of frames.
                boot.RunUntil(() => false, TimeSpan.FromMilliseconds(200));
                Assert.False(Application.HasQuit); // refused while the exit work runs

                exitWork.SetResult();
                Assert.True(boot.RunUntil(() => Application.HasQuit, TimeSpan.FromSeconds(10)));
                // Each of these analytics events must have reached the backend by the time the
                // quit went through.
                foreach (string name in new[] { "logcount_event", "internetconnectivity_drops", "session_end" })
                    Assert.Contains(boot.Backend.TrackedEvents.ToArray(), e => (string)e["event_name"] == name);
            }
            finally { StudioRuntimeUnity.onApplicationExit -= onExit; UnityEngine.Object.DestroyImmediate(ui); }
        }
    }
}
