/*
 * Base for metrics that carry a fixed set of base properties and send their events through
 * StudioRuntimeUnity.mixPanelTrackingManager.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Entities.Abstractions.Helper;
using Studio2.Scripts.Managers;

namespace Studio2.Scripts.LiveProductionMetrics
{
    public abstract class BaseLiveProductionMetric
    {
        private readonly Dictionary<string,object> _baseProperties;

        public BaseLiveProductionMetric(Dictionary<string,object> baseProperties)
        {
            _baseProperties = baseProperties;
        }

        protected Dictionary<string,object> GetBaseProperties()
        {
            return _baseProperties;
        }
        
        protected async Task PostEvent(string eventName, int eventVersion, Dictionary<string,object> eventProperties)
        {
            // Stamps the event version and a created_at time onto the caller's dictionary through
            // TryAddProperty; created_at is UTC Unix milliseconds stored as a string.
            eventProperties.TryAddProperty("event_version", eventVersion);
            eventProperties.TryAddProperty("created_at", DateTimeOffset.UtcNow.ToUnixTimeMilliseconds().ToString());
            
            try
            {
                await  StudioRuntimeUnity.mixPanelTrackingManager.TrackLiveProductionMetric(eventName, eventProperties);
            }
            catch (Exception e)
            {
                // A tracking failure is logged with the event name and properties and is not
                // rethrown, so awaiting callers do not see it.
                Logger.GetLogger<BaseLiveProductionMetric>().Error(e, "Failed to send live production metric {EventName} with {@EventProperties}",eventName, eventProperties);
            }
        }
    }
}
