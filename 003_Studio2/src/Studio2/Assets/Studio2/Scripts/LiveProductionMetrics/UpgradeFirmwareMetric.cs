/*
 * Times a firmware upgrade and posts one success, failure or cancellation event that holds only
 * the elapsed milliseconds. Initiate starts a stopwatch container that also subscribes to
 * application exit. Closing the application mid-upgrade therefore posts a cancellation with
 * UserClosedApplication. Each outcome method finalizes the container, which unsubscribes and stops
 * the clock, and then clears it. A second outcome call without a new Initiate dereferences null.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;

namespace Studio2.Scripts.LiveProductionMetrics
{
    public class UpgradeFirmwareMetric : BaseOperationLiveProductionMetric
    {
        private const string EVENT_NAME = "upgrade_firmware";
        private const int EVENT_VERSION = 1;

        private UpgradeFirmwareMetricEventContainer upgradeFirmwareMetricEventContainer;

        public UpgradeFirmwareMetric(Dictionary<string, object> baseProperties) : base(baseProperties) { }

        /// <summary>
        /// The lambda is created once and stored in the container, so the exact delegate added to
        /// the exit event can be removed later.
        /// </summary>
        public void Initiate() { upgradeFirmwareMetricEventContainer = new UpgradeFirmwareMetricEventContainer((arg1, arg2) => StudioRuntimeUnity_onApplicationExit(arg1, arg2)); }

        public Task Succeeded()
        {
            var refinedProperties = upgradeFirmwareMetricEventContainer.FinalizeEvent();
            upgradeFirmwareMetricEventContainer = null;
            return PostSuccess(EVENT_NAME, EVENT_VERSION, refinedProperties);
        }

        public Task Failed(Exception exception)
        {
            var refinedProperties = upgradeFirmwareMetricEventContainer.FinalizeEvent();
            upgradeFirmwareMetricEventContainer = null;
            return PostFailure(EVENT_NAME, EVENT_VERSION, exception, refinedProperties);
        }

        public Task Cancelled(OperationCancelledReason reason)
        {
            var refinedProperties = upgradeFirmwareMetricEventContainer.FinalizeEvent();
            upgradeFirmwareMetricEventContainer = null;
            return PostCancelled(EVENT_NAME, EVENT_VERSION, reason, refinedProperties);
        }

        private Task StudioRuntimeUnity_onApplicationExit(object arg1, EventArgs arg2) { return Cancelled(OperationCancelledReason.UserClosedApplication); }

        private class UpgradeFirmwareMetricEventContainer
        {
            private readonly Func<object, EventArgs, Task> _onApplicationExitCallback;
            private readonly Stopwatch _stopWatch = new();

            public UpgradeFirmwareMetricEventContainer(Func<object, EventArgs, Task> onApplicationExitCallback)
            {
                _onApplicationExitCallback = onApplicationExitCallback;
                _stopWatch.Start();
                StudioRuntimeUnity.onApplicationExit += _onApplicationExitCallback;
            }

            public Dictionary<string, object> FinalizeEvent()
            {
                // Unsubscribing first means an application exit that comes after the outcome is
                // recorded no longer calls Cancelled on a cleared container.
                StudioRuntimeUnity.onApplicationExit -= _onApplicationExitCallback;
                _stopWatch.Stop();

                return new Dictionary<string, object>
                {
                    {"time_ms", _stopWatch.Elapsed.TotalMilliseconds}
                };
            }
        }
    }
}
