using System;

namespace StudioRuntimes.Managers
{
    /// <summary>Whether the backend can be reached, and when that changes.</summary>
    public interface IInternetConnectivityManager
    {
        /// <summary>
        /// The argument is the new value of hasInternetConnectivity.
        /// </summary>
        event EventHandler<bool> onInternetConnectivityChanged;
        bool hasInternetConnectivity { get; }
    }
}
