/*
 * Result flag for a trial subscription attempt, plus an error message.
 */
using GarmeDor.models.ValueObjects;

namespace GarmeDor.models
{
    public class RmpTrialSubscription
    {
        public bool result { get; set; }
        public string error_message { get; set; }
    }
}
