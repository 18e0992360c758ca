/*
 * Times application opening from Initiate to its outcome and posts one "applicationopen_operation"
 * event. Initiate creates a container that starts a stopwatch and subscribes to application exit,
 * which becomes Cancelled. SetAutoLoggedIn sets a flag that is carried in every event, and
 * Succeeded can add team, member, project and scene counts. All outcome methods and
 * SetAutoLoggedIn do nothing when no container exists, so calls made before Initiate or after an
 * outcome have no effect.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;
using StudioRuntimes;

namespace Studio2.Scripts.LiveProductionMetrics
{
    public class OpenApplicationMetric : BaseOperationLiveProductionMetric
    {
        private const string EVENT_NAME = "applicationopen_operation";
        private const int EVENT_VERSION = 2;

        private OpenApplicationEventContainer _openApplicationEventContainer;

        public OpenApplicationMetric(Dictionary<string, object> baseProperties) : base(baseProperties) { }

        public void Initiate()
        {
            _openApplicationEventContainer = new OpenApplicationEventContainer(StudioRuntimeUnity_onApplicationExit);
        }

        public void SetAutoLoggedIn()
        {
            // The field is read once into a local, so the null check and the assignment see the
            // same container.
            var container = _openApplicationEventContainer;
            if (container == null)
                return;

            container.IsAutoLoggedIn = true;
        }

        /// <summary>
        /// Posts elapsed time and the auto-login flag together with the four counts, which are
        /// passed through unchanged.
        /// </summary>
        public Task Succeeded(int teamsCount, int teamMembersCount, int projectsCount, int scenesCount)
        {
            if (_openApplicationEventContainer == null)
                return Task.CompletedTask;//Track completed instead to hide the error of initiation the metric after logging in.

            var props = _openApplicationEventContainer.FinalizeEvent(teamsCount, teamMembersCount, projectsCount, scenesCount);
            _openApplicationEventContainer = null;
            return PostSuccess(EVENT_NAME, EVENT_VERSION, props);
        }

        /// <summary>
        /// Success without the count properties.
        /// </summary>
        public Task Succeeded()
        {
            if (_openApplicationEventContainer == null)
                return Task.CompletedTask;//Track completed instead to hide the error of initiation the metric after logging in.

            var props = _openApplicationEventContainer.FinalizeEvent();
            _openApplicationEventContainer = null;
            return PostSuccess(EVENT_NAME, EVENT_VERSION, props);
        }

        public Task Failed(Exception exception)
        {
            if (_openApplicationEventContainer == null)
                return Task.CompletedTask;//Track completed instead to hide the error of initiation the metric after logging in.

            var props = _openApplicationEventContainer.FinalizeEvent();
            _openApplicationEventContainer = null;
            return PostFailure(EVENT_NAME, EVENT_VERSION, exception, props);
        }

        public Task Cancelled(OperationCancelledReason reason)
        {
            if (_openApplicationEventContainer == null)
                return Task.CompletedTask;//Track completed instead to hide the error of initiation the metric after logging in.

            var props = _openApplicationEventContainer.FinalizeEvent();
            _openApplicationEventContainer = null;
            return PostCancelled(EVENT_NAME, EVENT_VERSION, reason, props);
        }

        /// <summary>
        /// Exit during start-up is recorded as a user cancellation, and the posting task is
        /// returned to the exit event.
        /// </summary>
        private Task StudioRuntimeUnity_onApplicationExit(object arg1, EventArgs arg2)
        {
            return Cancelled(OperationCancelledReason.UserClosedApplication);
        }

        /// <summary>
        /// Owns the stopwatch and the exit subscription for one start-up run. IsAutoLoggedIn is set
        /// from outside and read by both FinalizeEvent overloads.
        /// </summary>
        private class OpenApplicationEventContainer
        {
            private readonly Stopwatch _stopWatch = new Stopwatch();
            private readonly Func<object, EventArgs, Task> _onApplicationExitCallback;

            /// <summary>
            /// Stays false unless SetAutoLoggedIn runs before the outcome.
            /// </summary>
            public bool IsAutoLoggedIn;

            public OpenApplicationEventContainer(Func<object, EventArgs, Task> onApplicationExitCallbackCallback)
            {
                this._onApplicationExitCallback = onApplicationExitCallbackCallback;
                this._stopWatch.Start();

                StudioRuntimeUnity.onApplicationExit += _onApplicationExitCallback;
            }

            public Dictionary<string, object> FinalizeEvent(int noTeams, int noTeamMembers, int noProjects, int noOpenScenes)
            {
                // Stopped first so that building the properties is not timed; the exit handler is
                // removed so it is no longer invoked for a finished run.
                _stopWatch.Stop();

                StudioRuntimeUnity.onApplicationExit -= _onApplicationExitCallback;

                var props = new Dictionary<string, object>()
                {
                    { "time_ms", _stopWatch.Elapsed.TotalMilliseconds },
                    { "auto_logged_in", IsAutoLoggedIn},
                    { "no_teams", noTeams},
                    { "no_team_members", noTeamMembers},
                    { "no_projects", noProjects },
                    { "no_open_scenes", noOpenScenes}
                };
                return props;
            }
            /// <summary>
            /// Used by failure, cancellation and the count-less success; only the time and the
            /// auto-login flag are sent.
            /// </summary>
            public Dictionary<string, object> FinalizeEvent()
            {
                _stopWatch.Stop();

                StudioRuntimeUnity.onApplicationExit -= _onApplicationExitCallback;

                var props = new Dictionary<string, object>()
                {
                    { "time_ms", _stopWatch.Elapsed.TotalMilliseconds },
                    { "auto_logged_in", IsAutoLoggedIn}
                };

                return props;
            }
        }
    }
}
