using System;

namespace StudioRuntimes.Exceptions
{
    /// <summary>The selected team's plan does not entitle to what was asked.</summary>
    public class EntitlementAccessViolationException : Exception
    {
        public EntitlementAccessViolationException(string message) : base(message)
        {
        }
    }
}
