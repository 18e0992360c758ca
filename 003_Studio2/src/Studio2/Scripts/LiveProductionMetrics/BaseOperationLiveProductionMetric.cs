/*
 * Adds an outcome layer to live production metrics. Success, failure and cancelled posts all
 * funnel into PostOperation, which builds a fresh property set and hands it to PostEvent.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using Entities.Extensions;
using Studio2.Scripts.Managers;

namespace Studio2.Scripts.LiveProductionMetrics
{
    public abstract class BaseOperationLiveProductionMetric : BaseLiveProductionMetric
    {
        private enum OperationStatus
        {
            [Description("success")]
            Success,
            [Description("failure")]
            Failure,
            [Description("cancelled")]
            Cancelled
        }
        
        public enum OperationCancelledReason
        {
            UserClosedApplication,
            UserCancelledOperation,
            UserClosedScene
        }
        
        public BaseOperationLiveProductionMetric(Dictionary<string,object> baseProperties) : base(baseProperties) { }
        
        protected Task PostSuccess(string eventName, int eventVersion, Dictionary<string, object> eventProperties)
        {
            return PostOperation(eventName, eventVersion, OperationStatus.Success, eventProperties);
        }
        
        protected Task PostFailure(string eventName, int eventVersion, Exception exception, Dictionary<string,object> eventProperties)
        {
            // AppendExceptionProperties works on the caller's dictionary. The error field holds
            // the innermost exception's type name, so an InvalidOperationException wrapping an
            // IOException gives "IOException".
            eventProperties.AppendExceptionProperties(exception);
            return PostOperation(eventName, eventVersion, OperationStatus.Failure, eventProperties,exception.GetBaseException().GetType().Name);
        }
        
        protected Task PostCancelled(string eventName, int eventVersion, OperationCancelledReason reason, Dictionary<string, object> eventProperties)
        {
            // The reason's ToFriendlyString text becomes the error field.
            return PostOperation(eventName, eventVersion, OperationStatus.Cancelled, eventProperties, reason.ToFriendlyString());
        }

        private Task PostOperation(string eventName, int eventVersion, OperationStatus status, Dictionary<string,object> eventProperties, string error = null)
        {
            // Copies the base properties so this post does not modify the shared base dictionary.
            var finalizedEventProperties = new Dictionary<string, object>(GetBaseProperties());
            finalizedEventProperties.Add("status",status.ToFriendlyString());
            
            // Success posts carry no error field.
            if (error != null)
            {
                finalizedEventProperties.Add("error",error);
            }
            
            foreach (var customProperty in eventProperties)
            {
                // Dictionary.Add throws ArgumentException on a duplicate key, so custom properties
                // must not reuse a base property name, "status" or, when it is set, "error".
                finalizedEventProperties.Add(customProperty.Key, customProperty.Value);
            }
            
            return PostEvent(eventName, eventVersion, finalizedEventProperties);
        }
    }
}
