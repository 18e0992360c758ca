/*
 * Measures one apply-network-settings operation and reports its outcome as the
 * apply_network_operation event, version 1. Initiate starts a container that times the operation
 * and listens for application exit. One of Succeeded, Failed or Cancelled then finalizes the
 * container, clears the field and posts through the base class, which adds the status. Closing the
 * application mid-operation goes through the exit handler into Cancelled with
 * UserClosedApplication.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;
using Studio2.Scripts.Managers;

namespace Studio2.Scripts.LiveProductionMetrics
{
    public class ApplyWiFiSettingsMetric : BaseOperationLiveProductionMetric
    {
        private const string EVENT_NAME = "apply_network_operation";
        private const int EVENT_VERSION = 1;
        
        private ApplyWiFiSettingsEventContainer applyWiFiSettingsEventContainer;

        public ApplyWiFiSettingsMetric(Dictionary<string, object> baseProperties) : base(baseProperties) { }

        public void Initiate(bool autoConnect)
        {
            applyWiFiSettingsEventContainer = new ApplyWiFiSettingsEventContainer(StudioRuntimeUnity_onApplicationExit, autoConnect);
        }
        
        /// <summary>
        /// Requires a prior Initiate. After any outcome call the container is null, so a second
        /// outcome call without a new Initiate throws NullReferenceException.
        /// </summary>
        public Task Succeeded()
        {
            var eventProperties = applyWiFiSettingsEventContainer.FinalizeEvent();
            applyWiFiSettingsEventContainer = null;
            
            return PostSuccess(EVENT_NAME, EVENT_VERSION, eventProperties);
        }

        public Task Failed(Exception exception)
        {
            var eventProperties = applyWiFiSettingsEventContainer.FinalizeEvent();
            applyWiFiSettingsEventContainer = null;
            
            return PostFailure(EVENT_NAME, EVENT_VERSION, exception, eventProperties);
        }

        public Task Cancelled(OperationCancelledReason reason)
        {
            var eventProperties = applyWiFiSettingsEventContainer.FinalizeEvent();
            applyWiFiSettingsEventContainer = null;
            
            return PostCancelled(EVENT_NAME, EVENT_VERSION, reason, eventProperties);
        }

        private Dictionary<string, object> BuildEventProperties(TimeSpan time)
        {
            return new Dictionary<string, object>{ {"time_ms", time.TotalMilliseconds}};
        }
        
        /// <summary>
        /// Returns the posting task to whoever raises the exit event.
        /// </summary>
        private Task StudioRuntimeUnity_onApplicationExit(object arg1, EventArgs arg2)
        {
            return Cancelled(OperationCancelledReason.UserClosedApplication);
        }

        private class ApplyWiFiSettingsEventContainer
        {
            private readonly Func<object, EventArgs, Task> _onApplicationExitCallback;
            private readonly bool _autoConnect;
            private readonly Stopwatch stopwatch = new Stopwatch();

            public ApplyWiFiSettingsEventContainer(Func<object, EventArgs, Task> onApplicationExitCallback, bool autoConnect)
            {
                _onApplicationExitCallback = onApplicationExitCallback;
                _autoConnect = autoConnect;
                // Subscribing here and unsubscribing in FinalizeEvent with the same stored
                // delegate keeps the handler attached only while the operation runs.
                StudioRuntimeUnity.onApplicationExit += _onApplicationExitCallback;
                stopwatch.Start();
            }

            public Dictionary<string, object> FinalizeEvent()
            {
                StudioRuntimeUnity.onApplicationExit -= _onApplicationExitCallback;
                stopwatch.Stop();

                // For example, 1523.4 ms elapsed with autoConnect true gives time_ms 1523.4 and
                // auto_connect true.
                return new Dictionary<string, object> { { "time_ms", stopwatch.Elapsed.TotalMilliseconds }, {"auto_connect", _autoConnect} };
            }
        }
    }
}
